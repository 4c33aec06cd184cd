/*
 * Holds six unnamed, process-local mutexes and gives each one a lock/unlock pair. Every pair goes
 * through the same two helpers, so a lock waits at most one second and returns false instead of
 * blocking forever. The constructor creates all six, so the pairs can be used as soon as the
 * object exists. A static sleep helper is shared with the receive and transmit buffers, whose
 * write loops pause 1 ms between attempts.
 */
namespace welvoRia
{
    public class PacketTransferMutex
    {
        /// <summary>
        /// Each field is reached only through its own Lock/UnLock pair below; none is shared
        /// between pairs.
        /// </summary>
        private Mutex mCheckSumFillMutex = null;
        private Mutex mCheckSumCheckMutex = null;
        private Mutex mPacketTransferSendToBufferMutex = null;
        private Mutex mPacketTransferReceiveMutex = null;
        private Mutex mPacketTransferNetworkSendMutex = null;
        private Mutex mPacketTransferNetworkReceiveMutex = null;

        public PacketTransferMutex()
        {
            PacketTransferMutexInit();
        }
        public bool PacketTransferMutexInit()
        {
            PacketTransferThreadMutexInit(out mCheckSumFillMutex);
            PacketTransferThreadMutexInit(out mCheckSumCheckMutex);
            PacketTransferThreadMutexInit(out mPacketTransferSendToBufferMutex);
            PacketTransferThreadMutexInit(out mPacketTransferReceiveMutex);
            PacketTransferThreadMutexInit(out mPacketTransferNetworkSendMutex);
            PacketTransferThreadMutexInit(out mPacketTransferNetworkReceiveMutex);
            return true;
        }

        public bool PacketTransferMutexRelese()
        {
            return true;
        }

        /// <summary>
        /// The false argument means the calling thread does not own the new mutex, so the first
        /// WaitOne on it succeeds at once.
        /// </summary>
        public bool PacketTransferThreadMutexInit(out Mutex mutex)
        {
            mutex = new Mutex(false);
            return true;
        }

        /// <summary>
        /// False means a null mutex or no ownership within 1000 ms. True means this thread now owns
        /// the mutex. A Mutex is re-entrant for its owner, so each true needs its own unlock.
        /// </summary>
        public bool PacketTransferThreadMutexLock(Mutex? mutex)
        {
            if (mutex == null) { return false; }
            if (mutex.WaitOne(1000) == false) { return false; }
            return true;
        }

        /// <summary>
        /// ReleaseMutex throws if the calling thread does not own the mutex. Call this only after a
        /// lock on the same thread returned true.
        /// </summary>
        public bool PacketTransferThreadMutexUnLock(Mutex? mutex)
        {
            if (mutex == null) { return false; }
            mutex.ReleaseMutex();
            return true;
        }

        /// <summary>
        /// Both buffer classes call this with 1 to pace their two-second write retry loops.
        /// </summary>
        public static bool PacketTransferThreadSleep(int dwMilliseconds)
        {
            Thread.Sleep(dwMilliseconds);
            return true;
        }


        /// <summary>
        /// A true from any lock below must be matched by the same pair's unlock, on the same
        /// thread.
        /// </summary>
        public bool PacketTransferCheckSumFillMutexLock()
        {
            return PacketTransferThreadMutexLock(mCheckSumFillMutex);
        }

        public bool PacketTransferCheckSumFillMutexUnLock()
        {
            return PacketTransferThreadMutexUnLock(mCheckSumFillMutex);
        }

        public bool PacketTransferCheckSumCheckMutexLock()
        {
            return PacketTransferThreadMutexLock(mCheckSumCheckMutex);
        }

        public bool PacketTransferCheckSumCheckMutexUnLock()
        {
            return PacketTransferThreadMutexUnLock(mCheckSumCheckMutex);
        }

        public bool PacketTransferSendToBufferMutexLock()
        {
            return PacketTransferThreadMutexLock(mPacketTransferSendToBufferMutex);
        }

        public bool PacketTransferSendToBufferMutexUnLock()
        {
            return PacketTransferThreadMutexUnLock(mPacketTransferSendToBufferMutex);
        }



        public bool PacketTransferReceiveMutexLock()
        {
            return PacketTransferThreadMutexLock(mPacketTransferReceiveMutex);
        }

        public bool PacketTransferReceiveMutexUnLock()
        {
            return PacketTransferThreadMutexUnLock(mPacketTransferReceiveMutex);
        }

        public bool PacketTransferNetworkSendMutexLock()
        {
            return PacketTransferThreadMutexLock(mPacketTransferNetworkSendMutex);
        }

        public bool PacketTransferNetworkSendMutexUnLock()
        {
            return PacketTransferThreadMutexUnLock(mPacketTransferNetworkSendMutex);
        }

        public bool PacketTransferNetworkReceiveMutexLock()
        {
            return PacketTransferThreadMutexLock(mPacketTransferNetworkReceiveMutex);
        }

        public bool PacketTransferNetworkReceiveMutexUnLock()
        {
            return PacketTransferThreadMutexUnLock(mPacketTransferNetworkReceiveMutex);
        }
    }
}
