/*
 * Puts incoming packets back in order by their 16-bit sequence number, using a ring of slots, and
 * passes them on in order to PacketTransfer.PacketTransferReceived. A packet's number is read
 * big-endian from bytes 4 and 5, and bytes 6 and 7 carry the sender and receiver IDs. The payload
 * follows an 8-byte header, and a checksum of the configured length ends the packet. A writer
 * stores each packet in the slot its number maps to, relative to the read slot, and leaves gaps
 * for packets still missing. The reader delivers up to the first gap and remembers the last number
 * it delivered, which lets writers drop repeats.
 */
namespace welvoRia
{
    public class PacketTransferRxBuffer
    {
        private PacketTransfer mPacketTransfer;
        private PacketTransferCheckSum mPacketTransferCheckSum;

        /// <summary>
        /// mRxPacketLenMax is the size of every slot and work array, so a write whose packetLen
        /// exceeds it makes Array.Copy throw.
        /// </summary>
        int mRxPacketLenMax;
        int mRxBufferLenMax;
        int mRxCheckSumByteLen;

        /// <summary>
        /// Slots from mRxBufferIndexR (inclusive) to mRxBufferIndexW (exclusive), wrapping at
        /// mRxBufferLenMax, are pending. A pending slot whose mRxBufferLen entry is 0 is a gap
        /// waiting for a missing packet.
        /// </summary>
        byte[][] mRxBuffer;
        int[] mRxBufferLen;
        int mRxBufferIndexR;
        int mRxBufferIndexW;

        /// <summary>
        /// Set to the time a slot is filled, and back to DateTime.MinValue when the slot is
        /// cleared.
        /// </summary>
        DateTime[] mRxBufferReceivedDateTime;

        /// <summary>
        /// The same array is cleared and refilled for every delivered packet, so a
        /// PacketTransferReceived handler must copy any payload it keeps.
        /// </summary>
        byte[] mRxCurrentPacketData;
        byte[] mRxSendingPacketACK;

        /// <summary>
        /// Number of the last delivered packet. It is -1 before any delivery and after a reset, and
        /// while it is -1 no packet counts as old.
        /// </summary>
        int mRxBufferDonePacketNo;

        Mutex mRxBufferMutex;

        int PACKET_HEAD_LEN = 8;

        /// <summary>
        /// The checksum is used here only for its byte length, which is subtracted from each packet
        /// to find the payload length.
        /// </summary>
        public PacketTransferRxBuffer(PacketTransfer packetTransfer, int packetLenMax, int bufferLenMax, string checkSumName)
        {
            mPacketTransfer = packetTransfer;
            mPacketTransferCheckSum = new PacketTransferCheckSum(checkSumName);
            int checkSumByteLen = mPacketTransferCheckSum.GetPacketTransferCheckSumByteLen();
            PacketTransferRxBufferInit(packetLenMax, bufferLenMax, checkSumByteLen);
        }

        private bool PacketTransferRxBufferInit(int packetLenMax, int bufferLenMax, int checkSumByteLen)
        {
            mRxPacketLenMax = packetLenMax;
            mRxBufferLenMax = bufferLenMax;
            mRxCheckSumByteLen = checkSumByteLen;

            mRxBuffer = new byte[mRxBufferLenMax][];
            if (mRxBuffer != null)
            {
                for (int i = 0; i < mRxBufferLenMax; i++)
                {
                    mRxBuffer[i] = new byte[mRxPacketLenMax];
                    if (mRxBuffer[i] != null)
                    {
                        Array.Clear(mRxBuffer[i], 0, mRxPacketLenMax);
                    }
                }
            }

            mRxBufferLen = new int[mRxBufferLenMax];
            if (mRxBufferLen != null)
            {
                Array.Clear(mRxBufferLen, 0, mRxBufferLenMax);
            }
            mRxBufferIndexR = 0;
            mRxBufferIndexW = 0;

            mRxBufferReceivedDateTime = new DateTime[mRxBufferLenMax];
            if (mRxBufferReceivedDateTime != null)
            {
                for (int i = 0; i < mRxBufferLenMax; i++)
                {
                    mRxBufferReceivedDateTime[i] = DateTime.MinValue;
                }
            }

            mRxCurrentPacketData = new byte[mRxPacketLenMax];
            if (mRxCurrentPacketData != null)
            {
                Array.Clear(mRxCurrentPacketData, 0, mRxPacketLenMax);
            }

            mRxSendingPacketACK = new byte[mRxPacketLenMax];
            if (mRxSendingPacketACK != null)
            {
                Array.Clear(mRxSendingPacketACK, 0, mRxPacketLenMax);
            }

            mRxBufferDonePacketNo = -1;

            mRxBufferMutex = new Mutex(false);
            return true;
        }

        /// <summary>
        /// Clears slot bytes, lengths and timestamps. Unlike PacketTransferRxBufferReset, it keeps
        /// both indices and the last delivered number.
        /// </summary>
        private bool PacketTransferRxBufferRelese()
        {
            for (int i = 0; i < mRxBufferLenMax; i++)
            {
                if (mRxBuffer != null)
                {
                    Array.Clear(mRxBuffer[i], 0, mRxPacketLenMax);
                }
            }
            if (mRxBufferLen != null)
            {
                Array.Clear(mRxBufferLen, 0, mRxBufferLenMax);
            }
            if (mRxBufferReceivedDateTime == null) { return false; }
            for (int i = 0; i < mRxBufferLenMax; i++)
            {
                mRxBufferReceivedDateTime[i] = DateTime.MinValue;
            }

            if (mRxCurrentPacketData != null)
            {
                Array.Clear(mRxCurrentPacketData, 0, mRxPacketLenMax);
            }
            if (mRxSendingPacketACK != null)
            {
                Array.Clear(mRxSendingPacketACK, 0, mRxPacketLenMax);
            }

            return true;
        }

        /// <summary>
        /// Returns the ring to its constructed state. The write path calls this when an old packet
        /// numbered 0 arrives, so that packet starts a new run.
        /// </summary>
        private bool PacketTransferRxBufferReset()
        {
            if (mRxBuffer != null)
            {
                for (int i = 0; i < mRxBufferLenMax; i++)
                {
                    if (mRxBuffer[i] != null)
                    {
                        Array.Clear(mRxBuffer[i], 0, mRxPacketLenMax);
                    }
                }
            }
            if (mRxBufferLen != null)
            {
                Array.Clear(mRxBufferLen, 0, mRxBufferLenMax);
            }
            mRxBufferIndexR = 0;
            mRxBufferIndexW = 0;
            if (mRxBufferReceivedDateTime != null)
            {
                for (int i = 0; i < mRxBufferLenMax; i++)
                {
                    mRxBufferReceivedDateTime[i] = DateTime.MinValue;
                }
            }

            if (mRxCurrentPacketData != null)
            {
                Array.Clear(mRxCurrentPacketData, 0, mRxPacketLenMax);
            }

            if (mRxSendingPacketACK != null)
            {
                Array.Clear(mRxSendingPacketACK, 0, mRxPacketLenMax);
            }

            mRxBufferDonePacketNo = -1;

            return true;
        }

        /// <summary>
        /// Counts pending slots across the wrap. For example, with 8 slots, W=2 and R=6 give
        /// (8-6)+2 = 4. It takes no lock, so a caller outside the mutex gets only a snapshot.
        /// </summary>
        public int GetRxBufferCount(out int indexW, out int indexR)
        {
            int count;
            int wIndex = mRxBufferIndexW;
            int rIndex = mRxBufferIndexR;
            if (wIndex >= rIndex)
            {
                count = wIndex - rIndex;
            }
            else
            {
                // (wIndex < rIndex)
                count = (mRxBufferLenMax - rIndex) + wIndex;
            }
            indexW = wIndex;
            indexR = rIndex;
            return count;
        }

        public bool IsRxBufferFull(out int indexW, out int indexR)
        {
            // One slot stays unused at the limit, because W equal to R already means empty.
            if (GetRxBufferCount(out indexW, out indexR) >= (mRxBufferLenMax - 1))
            {
                // Buffer Full
                return true;
            }
            return false;
        }

        /// <summary>
        /// Retries every millisecond for up to two seconds while an attempt fails. An attempt fails
        /// on a lock timeout, on a packet too far ahead of the read slot, or when its slot holds a
        /// different number.
        /// </summary>
        public bool PacketTransferRxBufferWrite(byte[] packet, int packetLen)
        {
            var ss = DateTime.Now;
            do
            {
                if (PacketTransferRxBufferWriteTry(packet, packetLen))
                {
                    return true;
                }
                PacketTransferMutex.PacketTransferThreadSleep(1);
            } while ((DateTime.Now - ss).TotalSeconds < 2);
            return false;
        }

        public bool PacketTransferRxBufferWriteTry(byte[] packet, int packetLen)
        {
            if (!PacketTransferRxBufferMutexLock()) { return false; }
            bool result = PacketTransferRxBufferWriteTryMutex(packet, packetLen);
            PacketTransferRxBufferMutexUnLock();

            return result;
        }

        /// <summary>
        /// Needs at least 6 bytes in packet, because the number is read from bytes 4 and 5. It also
        /// returns true for packets it drops as already delivered.
        /// </summary>
        public bool PacketTransferRxBufferWriteTryMutex(byte[] packet, int packetLen)
        {
            if (mRxBufferDonePacketNo != -1)
            {
                UInt16 packetRxPacketNo = (UInt16)(packet[4] * 256 + packet[5]);
                bool isRxBufferDonePacket = false;
                {
                    // A packet counts as old if its number is at or below the last delivered one,
                    // or more than 30000 above it. For example, with last delivered 5, packet
                    // 65530 is 65525 ahead, so it is treated as a late repeat.
                    if (packetRxPacketNo <= mRxBufferDonePacketNo)
                    {
                        isRxBufferDonePacket = true;
                    }
                    else
                    {
                        if ((packetRxPacketNo - mRxBufferDonePacketNo) > 30000)
                        {
                            isRxBufferDonePacket = true;
                        }
                    }
                }
                if (isRxBufferDonePacket)
                {
                    // An old packet numbered 0 resets the ring and is then stored as the first of
                    // a new run. This includes 0 arriving right after 65535. Any other old packet
                    // is dropped but reported as handled.
                    if (packetRxPacketNo != 0x0000)
                    {
                        return true;
                    }
                    PacketTransferRxBufferReset();
                }
            }

            int count, wIndex, rIndex;
            count = GetRxBufferCount(out wIndex, out rIndex);
            // With nothing pending, W equals R, so the packet goes into the read slot whatever its
            // number and becomes the base for later numbers.
            if (count <= 0)
            {
                // Empty Buffer
                if (mRxBuffer == null) { return false; }
                Array.Copy(packet, mRxBuffer[wIndex], packetLen);
                if (mRxBufferLen == null) { return false; }
                mRxBufferLen[wIndex] = packetLen;
                if (mRxBufferReceivedDateTime == null) { return false; }
                mRxBufferReceivedDateTime[wIndex] = DateTime.Now;
                mRxBufferIndexW = (wIndex + 1) % mRxBufferLenMax;
            }
            else
            {
                // Some data is in buffer
                if (mRxBuffer == null) { return false; }
                // This is the number expected at the read slot. If that slot is a gap left after
                // deliveries, it is the last delivered number plus one; otherwise it is the number
                // stored there.
                UInt16 lastRxPacketNo = (mRxBufferLen != null && mRxBufferLen[rIndex] == 0 && mRxBufferDonePacketNo != -1)
                    ? (UInt16)(mRxBufferDonePacketNo + 1)
                    : (UInt16)(mRxBuffer[rIndex][4] * 256 + mRxBuffer[rIndex][5]);

                UInt16 packetRxPacketNo = (UInt16)(packet[4] * 256 + packet[5]);
                int diffPacketNoFrom = 0;
                // Distance from the base, modulo 65536. For example, base 65534 and packet 1 give
                // (65536-65534)+1 = 3.
                if (packetRxPacketNo >= lastRxPacketNo)
                {
                    diffPacketNoFrom = (packetRxPacketNo - lastRxPacketNo);
                }
                else
                {
                    diffPacketNoFrom = (65536 - lastRxPacketNo) + packetRxPacketNo;
                }

                // A packet mRxBufferLenMax-2 or more ahead is refused, so the caller's retry loop
                // can succeed once the reader moves the base on.
                if (diffPacketNoFrom >= (mRxBufferLenMax - 2))
                {
                    return false;
                }

                // For example, with 10 slots, R=8 and distance 3, the packet lands in slot 1.
                int indexR = (rIndex + diffPacketNoFrom) % mRxBufferLenMax;
                if (mRxBufferLen == null) { return false; }
                if (mRxBufferLen[indexR] == 0)
                {
                    Array.Copy(packet, mRxBuffer[indexR], packetLen);
                    mRxBufferLen[indexR] = packetLen;
                    if (mRxBufferReceivedDateTime == null) { return false; }
                    mRxBufferReceivedDateTime[indexR] = DateTime.Now;
                }
                else
                {
                    // An occupied slot with the same number is a repeat and counts as success. A
                    // different number fails the write.
                    UInt16 lastFillPacketNo = (UInt16)(mRxBuffer[indexR][4] * 256 + mRxBuffer[indexR][5]);
                    if (packetRxPacketNo != lastFillPacketNo)
                    {
                        // Something wrong.
                        return false;
                    }
                    // Already Received. Nothing to do.
                    return true;
                }
                // W only moves forward, to just past the new packet. For example, R=2, W=3 (count
                // 1) and a packet in slot 5 give 4 > 1, so W becomes 6 and slots 3 and 4 stay
                // gaps. Filling a gap leaves W as it is.
                indexR = (indexR + 1) % mRxBufferLenMax;

                int diffCount;
                if (indexR >= rIndex)
                {
                    diffCount = indexR - rIndex;
                }
                else
                {
                    // (indexR < rIndex)
                    diffCount = (mRxBufferLenMax - rIndex) + indexR;
                }

                if (diffCount > count)
                {
                    mRxBufferIndexW = indexR;
                }
            }
            return true;
        }

        /// <summary>
        /// PacketTransferReceived runs while this mutex is held, so writers wait until every ready
        /// packet has been handed on.
        /// </summary>
        public bool PacketTransferRxBufferRead()
        {
            PacketTransferRxBufferMutexLock();
            bool result = PacketTransferRxBufferReadMutex();
            PacketTransferRxBufferMutexUnLock();
            return result;
        }

        /// <summary>
        /// Delivers in order from the read slot and stops at the first gap, so later packets wait
        /// until the gap is filled. It returns false when nothing is pending or a packet has no
        /// payload. Packets already delivered in that pass stay delivered.
        /// </summary>
        public bool PacketTransferRxBufferReadMutex()
        {
            int count, wIndex, rIndex;
            count = GetRxBufferCount(out wIndex, out rIndex);
            if (count <= 0)
            {
                return false;
            }

            int lastIndex = -1;
            UInt16 lastPacketRxPacketNo = 0;
            for (int i = 0; i < count; i++)
            {
                int indexR = (rIndex + i) % mRxBufferLenMax;
                if (mRxBufferLen == null) { return false; }
                if (mRxBufferLen[indexR] <= 0)
                {
                    break;
                }

                // For example, 40 bytes with a 2-byte checksum give 40-8-2 = 30 payload bytes.
                int dataLen = mRxBufferLen[indexR] - PACKET_HEAD_LEN - mRxCheckSumByteLen;
                if (dataLen <= 0)
                {
                    return false;
                }

                if (mRxBuffer == null) { return false; }
                if (mRxCurrentPacketData == null) { return false; }
                byte senderID = mRxBuffer[indexR][6];
                byte receiverID = mRxBuffer[indexR][7];
                Array.Clear(mRxCurrentPacketData, 0, mRxPacketLenMax);
                Array.Copy(mRxBuffer[indexR], PACKET_HEAD_LEN, mRxCurrentPacketData, 0, dataLen);
                lastIndex = indexR;
                lastPacketRxPacketNo = (UInt16)(mRxBuffer[indexR][4] * 256 + mRxBuffer[indexR][5]);
                if (mPacketTransfer != null)
                {
                    mPacketTransfer.PacketTransferReceived(senderID, receiverID, mRxCurrentPacketData, dataLen);
                }
                // These updates happen after each packet. If the pass stops at a gap, R rests on
                // that gap, and the next write uses the last delivered number plus one as its
                // base.
                mRxBufferLen[indexR] = 0;
                mRxBufferIndexR = (lastIndex + 1) % mRxBufferLenMax;

                mRxBufferDonePacketNo = lastPacketRxPacketNo;
            }
            return true;
        }



        /// <summary>
        /// False here, from a null mutex or a one-second timeout, means the caller must not unlock.
        /// </summary>
        public bool PacketTransferRxBufferMutexLock()
        {
            if (mRxBufferMutex == null) { return false; }
            if (mRxBufferMutex.WaitOne(1000) == false) { return false; }
            return true;
        }

        /// <summary>
        /// ReleaseMutex throws unless the calling thread holds the mutex.
        /// </summary>
        public bool PacketTransferRxBufferMutexUnLock()
        {
            if (mRxBufferMutex == null) { return false; }
            mRxBufferMutex.ReleaseMutex();
            return true;
        }
    }
}
