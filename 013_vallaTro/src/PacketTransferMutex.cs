/*
 * Wraps six unnamed System.Threading.Mutex objects, one per stage of PacketTransfer's send and
 * receive paths, behind lock and unlock pairs. Each lock waits at most one second and reports a
 * timeout as false. Each unlock releases the mutex, which must happen on the thread that locked
 * it. After PacketTransferMutexRelese closes and nulls them, every lock and unlock returns false.
 */
using System.Threading;

namespace vallaTro
{
    public class PacketTransferMutex
    {
        //线程实例化  
        private Mutex mPacketTransferSendMutex;
        /// <summary>
        /// The send and receive pair guard whole sends and user callbacks, Tx and Rx guard frame
        /// building and parsing, and the network pair guards NetworkManager sends and incoming
        /// chunks.
        /// </summary>
        private Mutex mPacketTransferReceiveMutex;
        private Mutex mTxMutex;
        private Mutex mRxMutex;
        private Mutex mNetworkSendMutex;
        private Mutex mNetworkReceiveMutex;

        public PacketTransferMutex()
        {
            PacketTransferMutexInit();
        }




        public bool PacketTransferMutexInit()
        {
            PacketTransferThreadMutexInit(out mPacketTransferSendMutex);
            PacketTransferThreadMutexInit(out mPacketTransferReceiveMutex);
            PacketTransferThreadMutexInit(out mTxMutex);
            PacketTransferThreadMutexInit(out mRxMutex);
            PacketTransferThreadMutexInit(out mNetworkSendMutex);
            PacketTransferThreadMutexInit(out mNetworkReceiveMutex);
            return true;
        }

        public bool PacketTransferMutexRelese()
        {
            // The null-conditional Close tolerates a second call; nulling each field makes later
            // lock calls return false instead of using a closed handle.
            mPacketTransferSendMutex?.Close();
            mPacketTransferSendMutex = null;
            mPacketTransferReceiveMutex?.Close();
            mPacketTransferReceiveMutex = null;
            mTxMutex?.Close();
            mTxMutex = null;
            mRxMutex?.Close();
            mRxMutex = null;
            mNetworkSendMutex?.Close();
            mNetworkSendMutex = null;
            mNetworkReceiveMutex?.Close();
            mNetworkReceiveMutex = null;
            return true;
        }

        /// <summary>
        /// Creates an unnamed mutex that starts unowned, so it is private to this process.
        /// </summary>
        public bool PacketTransferThreadMutexInit(out Mutex mutex)
        {
            mutex = new Mutex();
            return true;
        }

        public bool PacketTransferThreadMutexLock(Mutex mutex)
        {
            // One-second timeout: the caller gets false instead of blocking indefinitely.
            if (mutex.WaitOne(1000) == false)
            {
                return false;
            }
            return true;
        }

        public bool PacketTransferThreadMutexUnLock(Mutex mutex)
        {
            // By Mutex rules this throws if the calling thread does not own the mutex.
            mutex.ReleaseMutex();
            return true;
        }

        /// <summary>
        /// Static so the Rx thread can use it for its 1 ms idle poll without an instance.
        /// </summary>
        public static bool PacketTransferThreadSleep(int dwMilliseconds)
        {
            Thread.Sleep(dwMilliseconds);
            return true;
        }


        public bool PacketTransferSendMutexLock()
        {
            if (mPacketTransferSendMutex == null)
            {
                return false;
            }
            return PacketTransferThreadMutexLock(mPacketTransferSendMutex);
        }

        public bool PacketTransferSendMutexUnLock()
        {
            if (mPacketTransferSendMutex == null)
            {
                return false;
            }
            return PacketTransferThreadMutexUnLock(mPacketTransferSendMutex);
        }

        public bool PacketTransferReceiveMutexLock()
        {
            if (mPacketTransferReceiveMutex == null)
            {
                return false;
            }
            return PacketTransferThreadMutexLock(mPacketTransferReceiveMutex);
        }

        public bool PacketTransferReceiveMutexUnLock()
        {
            if (mPacketTransferReceiveMutex == null)
            {
                return false;
            }
            return PacketTransferThreadMutexUnLock(mPacketTransferReceiveMutex);
        }

        public bool PacketTransferTxMutexLock()
        {
            if (mTxMutex == null)
            {
                return false;
            }
            return PacketTransferThreadMutexLock(mTxMutex);
        }

        public bool PacketTransferTxMutexUnLock()
        {
            if (mTxMutex == null)
            {
                return false;
            }
            return PacketTransferThreadMutexUnLock(mTxMutex);
        }

        public bool PacketTransferRxMutexLock()
        {
            if (mRxMutex == null)
            {
                return false;
            }
            return PacketTransferThreadMutexLock(mRxMutex);
        }

        public bool PacketTransferRxMutexUnLock()
        {
            if (mRxMutex == null)
            {
                return false;
            }
            return PacketTransferThreadMutexUnLock(mRxMutex);
        }

        /* PacketTransferNetworkSend */
        public bool PacketTransferNetworkSendMutexLock()
        {
            if (mNetworkSendMutex == null)
            {
                return false;
            }
            return PacketTransferThreadMutexLock(mNetworkSendMutex);
        }

        public bool PacketTransferNetworkSendMutexUnLock()
        {
            if (mNetworkSendMutex == null)
            {
                return false;
            }
            return PacketTransferThreadMutexUnLock(mNetworkSendMutex);
        }

        public bool PacketTransferNetworkReceiveMutexLock()
        {
            if (mNetworkReceiveMutex == null)
            {
                return false;
            }
            return PacketTransferThreadMutexLock(mNetworkReceiveMutex);
        }

        public bool PacketTransferNetworkReceiveMutexUnLock()
        {
            if (mNetworkReceiveMutex == null)
            {
                return false;
            }
            return PacketTransferThreadMutexUnLock(mNetworkReceiveMutex);
        }
    }
}
