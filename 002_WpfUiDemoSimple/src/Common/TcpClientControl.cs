/*
 * Drives a relay board over one TcpClient using Modbus TCP framing. SetState and ClearStatus build
 * a PDU; Request wraps it in the 7-byte header, sends it, reads a reply of the expected length and
 * compares the two. OnRunTCPClient must succeed first. Every socket operation takes one lock, so
 * calls from several threads run one at a time.
 */
using System.Net.Sockets;

namespace Wpf.Ui.Demo.Simple.Common
{
    /// <summary>
    /// 网络继电器板控制（Modbus TCP）：SetState 写单个线圈（功能码 05），ClearStatus 把所有线圈清零（功能码 0F），
    /// 板子的应答与请求一致才算成功。
    /// </summary>
    public class TcpClientControl
    {
        private const int RelayCount = 64;
        private readonly object mLock = new object();
        private TcpClient mTcpClient;
        /// <summary>
        /// Incremented for each request and checked in the reply's first two bytes, which ties a
        /// reply to its request.
        /// </summary>
        private ushort mTransactionId;

        public bool OnRunTCPClient(string remoteIP, int remotePort, string localIP, int localPort)
        {
            lock (mLock)
            {
                try
                {
                    OnStopTCPClient();
                    mTcpClient = string.IsNullOrEmpty(localIP) && localPort == 0
                        ? new TcpClient()
                        : new TcpClient(new System.Net.IPEndPoint(System.Net.IPAddress.Parse(string.IsNullOrEmpty(localIP) ? "0.0.0.0" : localIP), localPort));
                    // Allows the connect 2 seconds; a timeout or exception closes the client and
                    // returns false. The nested OnStopTCPClient call re-enters the lock already
                    // held, which Monitor allows.
                    if (!mTcpClient.ConnectAsync(remoteIP, remotePort).Wait(2000))
                    {
                        OnStopTCPClient();
                        return false;
                    }
                    mTcpClient.ReceiveTimeout = 1000;
                    mTcpClient.SendTimeout = 1000;
                    return true;
                }
                catch
                {
                    OnStopTCPClient();
                    return false;
                }
            }
        }

        public void OnStopTCPClient()
        {
            lock (mLock)
            {
                mTcpClient?.Close();
                mTcpClient = null;
            }
        }

        public bool GetTcpStatus()
        {
            lock (mLock)
            {
                return mTcpClient != null && mTcpClient.Connected;
            }
        }

        /// <summary>继电器 bit 吸合(1)或断开(0)。</summary>
        public bool SetState(int bit, int state)
        {
            // Write Single Coil, where 0xFF00 means on and 0x0000 means off. SetState(3, 1) sends
            // PDU 05 00 03 FF 00, and the board's echo must equal it.
            byte[] pdu = { 0x05, (byte)(bit >> 8), (byte)bit, (byte)(state == 0 ? 0x00 : 0xFF), 0x00 };
            return Request(pdu, pdu);
        }

        /// <summary>所有继电器断开。</summary>
        public bool ClearStatus()
        {
            // Write Multiple Coils from address 0 with quantity 64 and 8 zero data bytes. The
            // reply holds only function, address and quantity, hence the 5-byte expected slice 0F
            // 00 00 00 40.
            byte[] pdu = { 0x0F, 0x00, 0x00, 0x00, RelayCount, RelayCount / 8, 0, 0, 0, 0, 0, 0, 0, 0 };
            return Request(pdu, pdu[..5]);
        }

        private bool Request(byte[] pdu, byte[] expectedReply)
        {
            lock (mLock)
            {
                try
                {
                    if (mTcpClient == null || !mTcpClient.Connected)
                    {
                        return false;
                    }
                    ushort id = ++mTransactionId;
                    // Header layout is transaction id, protocol id 0, length (PDU plus the unit id
                    // byte), then unit id 1. For SetState the frame is 12 bytes and the length
                    // field is 6.
                    byte[] frame = new byte[7 + pdu.Length];
                    frame[0] = (byte)(id >> 8);
                    frame[1] = (byte)id;
                    frame[4] = (byte)((pdu.Length + 1) >> 8);
                    frame[5] = (byte)(pdu.Length + 1);
                    frame[6] = 0x01;
                    pdu.CopyTo(frame, 7);
                    NetworkStream stream = mTcpClient.GetStream();
                    stream.Write(frame, 0, frame.Length);

                    byte[] reply = new byte[7 + expectedReply.Length];
                    int read = 0;
                    // Reads until exactly 7 + expectedReply.Length bytes have arrived. A closed
                    // connection returns false, and a shorter reply waits for the 1000 ms
                    // ReceiveTimeout, whose exception is caught as false.
                    while (read < reply.Length)
                    {
                        int n = stream.Read(reply, read, reply.Length - read);
                        if (n <= 0)
                        {
                            return false;
                        }
                        read += n;
                    }
                    // Only the transaction id and the PDU are compared; the protocol id, length
                    // and unit id in the reply are not checked.
                    return reply[0] == frame[0] && reply[1] == frame[1] && reply.AsSpan(7).SequenceEqual(expectedReply);
                }
                catch
                {
                    return false;
                }
            }
        }
    }
}
