/*
 * Wraps payloads in frames and sends them through a NetworkManager, then rebuilds frames from the
 * incoming byte stream. Each frame is AA 55, a big-endian length, a sequence number, an id, a
 * protocol byte, the payload and a trailing checksum. PacketTransferSend calls
 * PacketTransferSendData, then PacketTransferSendPacketData, then PacketTransferNetworkSend, which
 * ends in NetworkManager.OnSend; each stage takes its own mutex. Incoming chunks pass a
 * byte-by-byte parser. A verified frame is either an ACK that wakes a waiting sender, a protocol
 * of 0x80 or above that is queued for the background Rx thread, or a lower protocol passed
 * straight to DatagramReceived. Run must be called before queued frames can be delivered.
 */
using renroNo;
using System;
using System.Collections.Concurrent;
using System.Threading;


namespace vallaTro
{
    public class PacketTransfer
    {

        /// <summary>
        /// Supplies incoming byte chunks through its DatagramReceived event and takes outgoing
        /// frames through OnSend.
        /// </summary>
        private NetworkManager mNetworkManager;
        /// <summary>
        /// Holds the stage mutexes used by every send and receive method; each Init call replaces
        /// it with a new instance.
        /// </summary>
        private PacketTransferMutex mPacketTransferMutex;
        /// <summary>
        /// Outgoing and incoming frames use separate checksum objects, both built in Init from the
        /// same checksum name.
        /// </summary>
        private PacketTransferCheckSum mPacketTransferCheckSumTx;
        private PacketTransferCheckSum mPacketTransferCheckSumRx;
        private string mCheckSumTypeName = "";
        /// <summary>
        /// Length of the send, receive and ACK buffers, and so the largest whole frame, header and
        /// checksum included.
        /// </summary>
        private int mPacketLenMax;
        /// <summary>
        /// Trailing checksum size taken from the Tx checksum object: 4 for CRC32, 2 for CRC16, 1
        /// for SUM.
        /// </summary>
        private int mCheckSumByteLen;
        /// <summary>
        /// Reused buffer for outgoing frames; every send rebuilds it in place, which is why frame
        /// building runs under the Tx mutex.
        /// </summary>
        private byte[]? mDatagramSendingPacket;

        // 接收相关字段
        private byte[]? mDatagramReceivedBuffer;
        /// <summary>
        /// ACK frames are built in this separate buffer, so answering on the receive path leaves
        /// the sender's frame in mDatagramSendingPacket untouched.
        /// </summary>
        private byte[]? mRxSendingPacketACK;
        /// <summary>
        /// Stamped into bytes 4-5 of frames with protocol 0x80 or above, and compared with incoming
        /// ACKs; it advances after each such send.
        /// </summary>
        private ushort mPacketTransferSendingPacketNo;
        /// <summary>
        /// Reset before a reliable frame goes out and set by the receive path when an ACK with the
        /// matching number arrives.
        /// </summary>
        private ManualResetEvent mPacketTransferSendingHadAckEvent;
        /// <summary>
        /// These four flags and mDatagramReceivedPacketLen are the parser state; it persists
        /// between calls, so one frame may span several network chunks.
        /// </summary>
        private bool mDatagramReceivedIsHadHeadAA;
        private bool mDatagramReceivedIsHadHead55;
        private bool mDatagramReceivedIsHadLenH;
        private bool mDatagramReceivedIsHadLenL;
        /// <summary>
        /// Number of bytes stored so far after the 4-byte prefix (index 4 onward) of the frame
        /// being assembled.
        /// </summary>
        private int mDatagramReceivedPacketLen;
        /// <summary>
        /// Number and arrival time of the last accepted reliable frame, used to drop repeats;
        /// starting at MinValue makes the first frame pass the 2-second test.
        /// </summary>
        private ushort mPacketTransferReceivedPacketNo;
        private DateTime mPacketTransferReceivedDateTime;
        /// <summary>
        /// Carries reliable frames from the parsing thread to the Rx thread; Run creates it, so it
        /// is null before then.
        /// </summary>
        private ConcurrentQueue<RxData> mRxDataQueue;
        private Thread mThreadRx;
        /// <summary>
        /// Stop request and stopped report for the Rx thread; both start signalled and the thread
        /// resets them when it begins.
        /// </summary>
        private ManualResetEvent mIsStopEventRx = new ManualResetEvent(true);
        private ManualResetEvent mIsStopedEventRx = new ManualResetEvent(true);

        /// <summary>
        /// Header bytes before the payload: AA, 55, length high, length low, sequence high,
        /// sequence low, id, protocol.
        /// </summary>
        private int PACKET_HEAD_LEN = 8;
        /// <summary>
        /// mIsNeedAckTx makes this side answer reliable frames with an ACK; mIsNeedAckRx makes a
        /// sender wait for one. The constructor sets both to false.
        /// </summary>
        private bool mIsNeedAckTx = false;
        private bool mIsNeedAckRx = false;
        /// <summary>
        /// Receives each payload trimmed to its exact length; this class does not use the bool it
        /// returns.
        /// </summary>
        public delegate bool DatagramReceivedDelegate(byte id, byte protocol, byte[] data);
        public DatagramReceivedDelegate? DatagramReceived;


        public PacketTransfer(NetworkManager networkManager, int packetLenMax = 1024, int bufferLenMax = 1024, string checksumName = "CRC32")
        {
            // Assigned before Init because Init sizes all three buffers from this field, not from
            // its own parameter.
            mPacketLenMax = packetLenMax;
            mCheckSumTypeName = checksumName;
            Init(packetLenMax, checksumName);

            mNetworkManager = networkManager;
            // The subscription is made after Init, so the first incoming chunk already finds the
            // parser state, buffers and mutexes in place.
            mNetworkManager.DatagramReceived += OnNetworkManagerDatagramReceived;

            mIsNeedAckTx = false;
            mIsNeedAckRx = false;

        }

        public bool Run()
        {
            // Init runs again here, so buffers, sequence numbers, parser flags and duplicate
            // tracking all start fresh; the background flag keeps the thread from holding the
            // process open.
            Init(mPacketLenMax, mCheckSumTypeName);
            mRxDataQueue = new ConcurrentQueue<RxData>();
            mThreadRx = new Thread(PacketTransferThreadFunctionRx);
            mThreadRx.IsBackground = true;
            mThreadRx.Start();
            return true;
        }

        public bool Stop()
        {
            // Asks the Rx thread to leave its loop and waits at most one second for it to report
            // that it stopped.
            mIsStopEventRx.Set();
            mIsStopedEventRx.WaitOne(1000);
            return false;
        }

        /// <summary>
        /// The checksum name selects the algorithm; buffer sizes come from mPacketLenMax.
        /// </summary>
        private bool Init(int packetLenMax = 1024, string checksum = "CRC32")
        {


            mPacketTransferMutex = new PacketTransferMutex();

            mPacketTransferCheckSumTx = new PacketTransferCheckSum(checksum);
            mPacketTransferCheckSumRx = new PacketTransferCheckSum(checksum);

            mCheckSumByteLen = mPacketTransferCheckSumTx.GetPacketTransferCheckSumByteLen();

            mDatagramSendingPacket = new byte[mPacketLenMax];
            if (mDatagramSendingPacket != null)
            {
                Array.Clear(mDatagramSendingPacket, 0, mPacketLenMax);
            }

            //  接受
            mDatagramReceivedBuffer = new byte[mPacketLenMax];
            if (mDatagramReceivedBuffer != null)
            {
                Array.Clear(mDatagramReceivedBuffer, 0, mPacketLenMax);
            }
            mRxSendingPacketACK = new byte[mPacketLenMax];
            if (mRxSendingPacketACK != null)
            {
                Array.Clear(mRxSendingPacketACK, 0, mPacketLenMax);
            }
            // After this reset, the first reliable frame sent carries number 0 and the first
            // reliable frame received is always accepted.
            mPacketTransferSendingPacketNo = 0;
            mPacketTransferSendingHadAckEvent = new ManualResetEvent(false);

            mDatagramReceivedIsHadHeadAA = false;
            mDatagramReceivedIsHadHead55 = false;
            mDatagramReceivedIsHadLenH = false;
            mDatagramReceivedIsHadLenL = false;
            mDatagramReceivedPacketLen = 0;
            mPacketTransferReceivedPacketNo = 0;
            mPacketTransferReceivedDateTime = DateTime.MinValue;

            return true;
        }

        /// <summary>
        /// Zeroes the three buffers but keeps them allocated, so the object can still be used
        /// afterwards.
        /// </summary>
        public bool RelesePacketTransfer()
        {
            if (mDatagramSendingPacket != null)
            {
                Array.Clear(mDatagramSendingPacket, 0, mPacketLenMax);
            }

            if (mDatagramReceivedBuffer != null)
            {
                Array.Clear(mDatagramReceivedBuffer, 0, mPacketLenMax);
            }

            if (mRxSendingPacketACK != null)
            {
                Array.Clear(mRxSendingPacketACK, 0, mPacketLenMax);
            }

            return true;
        }

        //!< /*!< 发送数据 */
        public bool PacketTransferSendData(byte id, byte protocol, byte[] data, int dataLen)
        {
            // A zero or negative length reports success without sending anything.
            if (dataLen <= 0)
            {
                return true;
            }

            // Largest payload that fits one frame, for example 1024 - 8 - 4 = 1012 bytes with
            // CRC32, or 1015 with SUM; longer data is refused, not split.
            int packetDataMaxLen = mPacketLenMax - PACKET_HEAD_LEN - mCheckSumByteLen;

            if (dataLen > packetDataMaxLen)
            {
                return false;
            }

            return PacketTransferSendPacketData(id, protocol, data, dataLen);
        }

        public bool PacketTransferSendPacketData(byte id, byte protocol, byte[] data, int dataLen)
        {
            if (mPacketTransferMutex == null)
            {
                return false;
            }

            // The Tx mutex keeps the shared frame buffer, the sequence number and the ACK event
            // consistent while one frame is built, sent and possibly waited on.
            mPacketTransferMutex.PacketTransferTxMutexLock();
            bool ret = PacketTransferSendPacketDataMutex(id, protocol, data, dataLen);
            mPacketTransferMutex.PacketTransferTxMutexUnLock();

            return ret;
        }

        /*!< 封装帧并发送。 */
        public bool PacketTransferSendPacketDataMutex(byte id, byte protocol, byte[] data, int dataLen)
        {


            if (mDatagramSendingPacket == null)
            {
                return false;
            }

            Array.Clear(mDatagramSendingPacket, 0, mPacketLenMax);

            mDatagramSendingPacket[0] = 0xAA;
            mDatagramSendingPacket[1] = 0x55;
            // The length counts every byte after the length field: sequence, id and protocol (4
            // bytes), then payload, then checksum. For example, 10 payload bytes with CRC32 give
            // 18 = 0x0012, so bytes 2-3 are 00 12 and the frame is 22 bytes.
            mDatagramSendingPacket[2] = (byte)(((dataLen + 4 + mCheckSumByteLen) >> 8) & 0xFF);
            mDatagramSendingPacket[3] = (byte)(((dataLen + 4 + mCheckSumByteLen) >> 0) & 0xFF);

            // Only protocols 0x80 and above carry a sequence number; lower protocols send 00 00
            // and the receiver neither acknowledges nor deduplicates them.
            if (protocol >= 0x80)
            {
                ushort packetTransferSendingPacketNo = mPacketTransferSendingPacketNo;
                mDatagramSendingPacket[4] = (byte)(((packetTransferSendingPacketNo) >> 8) & 0xFF);
                mDatagramSendingPacket[5] = (byte)(((packetTransferSendingPacketNo) >> 0) & 0xFF);
            }
            else
            {
                mDatagramSendingPacket[4] = 0x00;
                mDatagramSendingPacket[5] = 0x00;
            }

            mDatagramSendingPacket[6] = id;
            mDatagramSendingPacket[7] = protocol;

            // Payload goes right after the 8-byte header; data must hold at least dataLen bytes.
            Array.Copy(data, 0, mDatagramSendingPacket, PACKET_HEAD_LEN, dataLen);
            if (mPacketTransferCheckSumTx == null)
            {
                return false;
            }
            // The checksum covers every byte before it, header included, and is written into the
            // last mCheckSumByteLen bytes of the frame.
            if (!mPacketTransferCheckSumTx.PacketTransferFillPacketDataCheckSum(ref mDatagramSendingPacket, dataLen + PACKET_HEAD_LEN + mCheckSumByteLen))
            {
                return false;
            }

            if (protocol >= 0x80)
            {

                if (mPacketTransferSendingHadAckEvent == null)
                {
                    return false;
                }

                // Resetting before the send keeps a Set left over from an earlier ACK from
                // satisfying this wait.
                mPacketTransferSendingHadAckEvent.Reset();
                bool packetReceivedAck = false;
                // Makes one send attempt. When mIsNeedAckRx is true it waits up to 2 seconds and
                // returns false if no ACK arrives; otherwise success is reported right after the
                // send.
                for (int i = 0; i < 1; i++)
                {
                    if (!PacketTransferNetworkSend(mDatagramSendingPacket, dataLen + PACKET_HEAD_LEN + mCheckSumByteLen))
                    {
                        return false;
                    }
                    if (mIsNeedAckRx)
                    {
                        if (mPacketTransferSendingHadAckEvent.WaitOne(2000))
                        {
                            packetReceivedAck = true;
                            break;
                        }
                        else
                        {
                            packetReceivedAck = false;
                        }
                    }
                    else
                    {
                        packetReceivedAck = true;
                        break;
                    }
                }
                // Reached after a successful network send whether or not an ACK came, so the next
                // reliable frame uses a new number; 65535 + 1 = 65536 % 65536 = 0 wraps back to 0.
                mPacketTransferSendingPacketNo = (ushort)((mPacketTransferSendingPacketNo + 1) % 65536);
                return packetReceivedAck;
            }
            else
            {
                if (!PacketTransferNetworkSend(mDatagramSendingPacket, dataLen + PACKET_HEAD_LEN + mCheckSumByteLen))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Wakes the sender only when the ACK's number equals the one currently being sent; an ACK
        /// for an earlier number returns false and changes nothing.
        /// </summary>
        public bool PacketTransferGetDatagramReceivedPacketACK(byte[] packet, int packetLen)
        {
            // Sequence number is read big-endian from bytes 4-5, as the sender writes it.
            ushort packetTransferReceivedId = (ushort)(packet[4] * 256 + packet[5]);
            if (mPacketTransferSendingPacketNo == packetTransferReceivedId)
            {
                if (mPacketTransferSendingHadAckEvent != null)
                {
                    mPacketTransferSendingHadAckEvent.Set();
                }
            }
            else
            {
                return false;
            }

            return true;
        }


        public bool PacketTransferDatagramReceived(byte[] data, int dataLen)
        {
            if (mPacketTransferMutex == null)
            {
                return false;
            }

            // The Rx mutex protects the parser flags and mDatagramReceivedBuffer from one chunk to
            // the next.
            mPacketTransferMutex.PacketTransferRxMutexLock();
            bool ret = PacketTransferDatagramReceivedMutex(data, dataLen);
            mPacketTransferMutex.PacketTransferRxMutexUnLock();

            return ret;
        }

        /*!< 接收数据并处理，成功时调用解帧并处理 */
        public bool PacketTransferDatagramReceivedMutex(byte[] data, int dataLen)
        {


            // State machine fed one byte at a time: wait for AA, then 55, then length high, then
            // length low, then collect that many bytes from buffer index 4. For example, after AA
            // 55 00 12 it stores 18 bytes at indexes 4-21 and passes 22 to the decoder.
            for (int i = 0; i < dataLen; i++)
            {
                byte readData = data[i];

                if (mDatagramReceivedIsHadHeadAA && mDatagramReceivedIsHadHead55)
                {
                    if (mDatagramReceivedIsHadLenH)
                    {
                        if (mDatagramReceivedIsHadLenL)
                        {
                            if (mDatagramReceivedBuffer == null)
                            {
                                return false;
                            }

                            // The length check made when the frame starts keeps this index at or
                            // below mPacketLenMax - 1.
                            mDatagramReceivedBuffer[mDatagramReceivedPacketLen + 4] = readData;
                            mDatagramReceivedPacketLen++;

                            int length = (mDatagramReceivedBuffer[2] * 256 + mDatagramReceivedBuffer[3]);
                            if (mDatagramReceivedPacketLen >= length)
                            {
                                // Whatever the decoder returns, the parser then resets and looks
                                // for the next AA.
                                PacketTransferGetDatagramReceivedPacket(mDatagramReceivedBuffer, length + 4);

                                mDatagramReceivedIsHadHeadAA = false;
                                mDatagramReceivedIsHadHead55 = false;
                                mDatagramReceivedIsHadLenH = false;
                                mDatagramReceivedIsHadLenL = false;
                                mDatagramReceivedPacketLen = 0;
                            }
                        }
                        else
                        {
                            if (mDatagramReceivedBuffer == null)
                            {
                                return false;
                            }
                            mDatagramReceivedPacketLen = 0;
                            mDatagramReceivedBuffer[3] = readData;
                            mDatagramReceivedIsHadLenL = true;

                            int frameLength = (mDatagramReceivedBuffer[2] * 256 + mDatagramReceivedBuffer[3]);
                            // Rejects lengths too short to hold sequence, id, protocol and
                            // checksum, or too long for the buffer; with CRC32 and 1024 the
                            // accepted range is 8 to 1020. After a rejection the following bytes
                            // are scanned for AA again.
                            if (frameLength < 4 + mCheckSumByteLen || frameLength > mPacketLenMax - 4)
                            {
                                mDatagramReceivedIsHadHeadAA = false;
                                mDatagramReceivedIsHadHead55 = false;
                                mDatagramReceivedIsHadLenH = false;
                                mDatagramReceivedIsHadLenL = false;
                            }
                        }
                    }
                    else
                    {
                        if (mDatagramReceivedBuffer == null)
                        {
                            return false;
                        }
                        mDatagramReceivedPacketLen = 0;
                        mDatagramReceivedBuffer[2] = readData;
                        mDatagramReceivedIsHadLenH = true;
                    }
                }
                else if (mDatagramReceivedIsHadHeadAA)
                {
                    // While AA is latched, every byte other than 55, another AA included, is
                    // skipped and the parser keeps waiting for 55.
                    if (readData == 0x55)
                    {
                        mDatagramReceivedIsHadHead55 = true;
                        if (mDatagramReceivedBuffer == null)
                        {
                            return false;
                        }
                        mDatagramReceivedBuffer[1] = 0x55;
                    }
                }
                else
                {
                    if (readData == 0xAA)
                    {
                        mDatagramReceivedIsHadHeadAA = true;
                        if (mDatagramReceivedBuffer == null)
                        {
                            return false;
                        }

                        // Each new frame starts from a zeroed buffer.
                        Array.Clear(mDatagramReceivedBuffer, 0, mPacketLenMax);
                        mDatagramReceivedBuffer[0] = 0xAA;
                    }
                }
            }

            return true;
        }

        public bool PacketTransferGetDatagramReceivedPacket(byte[] packet, int packetLen)
        {
            //解帧


            if (mPacketTransferCheckSumRx == null)
            {
                return false;
            }

            // A frame that fails its checksum is dropped without an ACK; the check runs on the
            // parser's own buffer in place.
            if (!mPacketTransferCheckSumRx.PacketTransferCheckPacketDataCheckSum(ref packet, packetLen))
            {
                return false;
            }

            // Protocol 0xFF marks an ACK; it is tested first because the 0x80-and-above branch
            // would also take it.
            if (packet[7] == 0xFF)
            {
                return PacketTransferGetDatagramReceivedPacketACK(packet, packetLen);
            }

            if (packet[7] >= 0x80)
            {
                ushort packetTransferReceivedId = (ushort)(packet[4] * 256 + packet[5]);
                // The ACK goes out before the duplicate test, so a repeated frame is acknowledged
                // again although its payload is dropped. It takes only the network-send mutex, not
                // the Tx mutex that a waiting sender holds.
                if (mIsNeedAckTx)
                {
                    byte id = packet[6];
                    PacketTransferSendPacketACK(packetTransferReceivedId, id);
                }

                TimeSpan ts = DateTime.Now - mPacketTransferReceivedDateTime;
                // Drops a repeat of the last reliable number seen within 2 seconds and moves the
                // time forward. For example, number 5 arrives at t, again at t+1.5 s (dropped,
                // time now t+1.5) and again at t+3.0 s (1.5 s later, dropped again); a different
                // number is accepted.
                if (ts.TotalSeconds < 2 && packetTransferReceivedId == mPacketTransferReceivedPacketNo)
                {
                    mPacketTransferReceivedDateTime = DateTime.Now;
                    return true;
                }

                mPacketTransferReceivedPacketNo = packetTransferReceivedId;
                mPacketTransferReceivedDateTime = DateTime.Now;
                // Payload length is frame minus header minus checksum, for example 22 - 8 - 4 =
                // 10.
                int dataLen = packetLen - PACKET_HEAD_LEN - mCheckSumByteLen;

                RxData RxData = new RxData();
                RxData.id = packet[6];
                RxData.protocol = packet[7];
                RxData.data = new byte[dataLen];
                Array.Copy(packet, PACKET_HEAD_LEN, RxData.data, 0, dataLen);

                // Until Run creates the queue, reliable frames stop here with false, after their
                // ACK and duplicate bookkeeping are already done.
                if (mRxDataQueue == null)
                {
                    return false;
                }
                mRxDataQueue.Enqueue(RxData);

                return true;
            }
            else
            {
                // Protocols below 0x80 are delivered on the receiving thread itself, bypassing the
                // queue and the Rx thread.
                int dataLen = packetLen - PACKET_HEAD_LEN - mCheckSumByteLen;
                byte[] data = new byte[dataLen];
                Array.Copy(packet, PACKET_HEAD_LEN, data, 0, dataLen);
                return PacketTransferReceived(packet[6], packet[7], data, dataLen);
            }
        }

        /* PacketTransferSendPacketACK */
        public bool PacketTransferSendPacketACK(ushort packetNo, byte id)
        {

            if (mRxSendingPacketACK == null)
            {
                return false;
            }

            if (mPacketTransferCheckSumRx == null)
            {
                return false;
            }

            // Builds a header-only frame that echoes the sequence number and id with protocol
            // 0xFF, using the Rx checksum object and its own buffer.
            Array.Clear(mRxSendingPacketACK, 0, mPacketLenMax);

            mRxSendingPacketACK[0] = 0xAA;
            mRxSendingPacketACK[1] = 0x55;
            mRxSendingPacketACK[2] = 0x00;
            // Length 4 plus checksum; with CRC32 this is 8, so the whole ACK frame is 12 bytes.
            mRxSendingPacketACK[3] = (byte)(4 + mCheckSumByteLen);
            mRxSendingPacketACK[4] = (byte)((packetNo >> 8) & 0xFF);
            mRxSendingPacketACK[5] = (byte)((packetNo >> 0) & 0xFF);
            mRxSendingPacketACK[6] = id;
            mRxSendingPacketACK[7] = 0xFF;
            if (!mPacketTransferCheckSumRx.PacketTransferFillPacketDataCheckSum(ref mRxSendingPacketACK, PACKET_HEAD_LEN + mCheckSumByteLen))
            {
                return false;
            }
            if (!PacketTransferNetworkSend(mRxSendingPacketACK, (PACKET_HEAD_LEN + mCheckSumByteLen)))
            {
                return false;
            }
            return true;
        }

        /* 解帧线程 */

        public void PacketTransferThreadFunctionRx()
        {
            try
            {


                // The thread resets both events itself to mark that it is running; Stop later sets
                // the stop event and waits for the stopped event.
                mIsStopEventRx.Reset();
                mIsStopedEventRx.Reset();
                while (mIsStopEventRx.WaitOne(0) == false)
                {
                    {
                        if (mRxDataQueue == null)
                        {
                            break;
                        }
                        if (mRxDataQueue.IsEmpty)
                        {
                            // Polls with a 1 ms sleep while the queue is empty.
                            PacketTransferMutex.PacketTransferThreadSleep(1);
                            continue;
                        }

                        // Drains the whole queue before checking the stop event again.
                        while (mRxDataQueue.TryDequeue(out RxData? RxData))
                        {
                            if (RxData == null)
                            {
                                continue;
                            }

                            if (RxData.data == null)
                            {
                                continue;
                            }

                            // A reliable frame with no payload can be queued; it is acknowledged,
                            // but it is skipped here and never reaches DatagramReceived.
                            if (RxData.data.Length <= 0)
                            {
                                continue;
                            }

                            PacketTransferReceived(RxData.id, RxData.protocol, RxData.data, RxData.data.Length);
                        }
                    }
                }
                mIsStopedEventRx.Set();
            }
            catch
            {
                // An exception ends the thread but still signals stopped, so Stop does not wait
                // out its full second.
                mIsStopedEventRx.Set();
            }
        }

        //!<半双工需加互斥锁
        public bool PacketTransferSend(byte id, byte protocol, byte[] data)
        {
            if (mPacketTransferMutex == null)
            {
                return false;
            }

            // The outer send mutex serialises whole PacketTransferSend calls; the Tx and
            // network-send mutexes are taken inside it.
            mPacketTransferMutex.PacketTransferSendMutexLock();
            bool ret = PacketTransferSendMutex(id, protocol, data, data.Length);
            mPacketTransferMutex.PacketTransferSendMutexUnLock();

            return ret;
        }

        public bool PacketTransferSendMutex(byte id, byte protocol, byte[] data, int dataLen)
        {
            return PacketTransferSendData(id, protocol, data, dataLen);
        }

        /*!< 半双工需互斥锁 */
        public bool PacketTransferReceived(byte id, byte protocol, byte[] data, int dataLen)
        {
            if (mPacketTransferMutex == null)
            {
                return false;
            }

            // The receive mutex keeps DatagramReceived callbacks from overlapping when they come
            // from both the receiving thread (protocols below 0x80) and the Rx thread.
            mPacketTransferMutex.PacketTransferReceiveMutexLock();
            bool ret = PacketTransferReceivedMutex(id, protocol, data, dataLen);
            mPacketTransferMutex.PacketTransferReceiveMutexUnLock();

            return ret;
        }

        public bool PacketTransferReceivedMutex(byte id, byte protocol, byte[] data, int dataLen)
        {
            // Passes the array itself when it already has the exact length, otherwise a trimmed
            // copy.
            if (data.Length == dataLen)
            {
                DatagramReceived?.Invoke(id, protocol, data);
            }
            else
            {
                byte[] da = new byte[dataLen];
                Array.Copy(data, da, dataLen);
                DatagramReceived?.Invoke(id, protocol, da);
            }

            return true;
        }

        public bool PacketTransferNetworkSend(byte[] packet, int packetLen)
        {
            if (mPacketTransferMutex == null)
            {
                return false;
            }

            // Data frames and ACKs both pass through this mutex, so their OnSend calls are
            // serialised.
            mPacketTransferMutex.PacketTransferNetworkSendMutexLock();
            bool ret = PacketTransferNetworkSendMutex(packet, packetLen);
            mPacketTransferMutex.PacketTransferNetworkSendMutexUnLock();

            return ret;
        }

        public bool PacketTransferNetworkSendMutex(byte[] packet, int packetLen)
        {
            // OnSend takes a whole array, so a frame shorter than its buffer is copied out first;
            // buffers are mPacketLenMax long, so frames are usually copied.
            if (packet.Length == packetLen)
            {
                return mNetworkManager.OnSend(packet);
            }
            else
            {
                byte[] data = new byte[packetLen];
                Array.Copy(packet, data, packetLen);
                return mNetworkManager.OnSend(data);
            }
        }

        public bool PacketTransferNetworkReceived(byte[] data, int dataLen)
        {
            if (mPacketTransferMutex == null)
            {
                return false;
            }

            mPacketTransferMutex.PacketTransferNetworkReceiveMutexLock();
            bool ret = PacketTransferNetworkReceivedMutex(data, dataLen);
            mPacketTransferMutex.PacketTransferNetworkReceiveMutexUnLock();

            return ret;
        }

        public bool PacketTransferNetworkReceivedMutex(byte[] data, int dataLen)
        {


            return PacketTransferDatagramReceived(data, dataLen);

        }

        /// <summary>
        /// Handles NetworkManager.DatagramReceived. Null or empty chunks return false; client and
        /// isStream are not consulted, so every chunk goes through the same parser.
        /// </summary>
        public bool OnNetworkManagerDatagramReceived(string client, byte[] data, bool isStream)
        {
            if (data == null)
            {
                return false;
            }

            if (data.Length == 0)
            {
                return false;
            }

            return PacketTransferNetworkReceived(data, data.Length);
        }


    }
}
