/*
 * Queues outgoing packets first-in first-out in a fixed ring of slots, each allocated at the
 * maximum packet size. A writer copies a packet into the write slot and advances the write index,
 * retrying for up to two seconds while the ring is full. The sender picks from the read slot and
 * advances the read index. All index changes through write and pick happen under one mutex with a
 * one-second wait. A picked packet is handed out as the slot's own array, not as a copy.
 */
namespace welvoRia
{
    public class PacketTransferTxBuffer
    {
        /// <summary>
        /// A write whose packetLen exceeds mTxPacketLenMax makes Array.Copy into the slot throw.
        /// </summary>
        int mTxPacketLenMax;
        int mTxBufferLenMax;
        /// <summary>
        /// Slots from mTxBufferIndexR (inclusive) to mTxBufferIndexW (exclusive), wrapping at
        /// mTxBufferLenMax, hold unsent packets, with their lengths in mTxBufferLen.
        /// </summary>
        byte[][] mTxBuffer;
        int[] mTxBufferLen;
        int mTxBufferIndexR;
        int mTxBufferIndexW;

        Mutex mTxBufferMutex;

        public PacketTransferTxBuffer(int packetLenMax, int bufferLenMax)
        {
            PacketTransferTxBufferInit(packetLenMax, bufferLenMax);
        }

        private bool PacketTransferTxBufferInit(int packetLenMax, int bufferLenMax)
        {
            mTxPacketLenMax = packetLenMax;
            mTxBufferLenMax = bufferLenMax;

            mTxBuffer = new byte[mTxBufferLenMax][];
            if (mTxBuffer != null)
            {
                for (int i = 0; i < mTxBufferLenMax; i++)
                {
                    mTxBuffer[i] = new byte[mTxPacketLenMax];
                    if (mTxBuffer[i] != null)
                    {
                        Array.Clear(mTxBuffer[i], 0, mTxPacketLenMax);
                    }
                }
            }

            mTxBufferLen = new int[mTxBufferLenMax];
            if (mTxBufferLen != null)
            {
                Array.Clear(mTxBufferLen, 0, mTxBufferLenMax);
            }
            mTxBufferIndexR = 0;
            mTxBufferIndexW = 0;

            mTxBufferMutex = new Mutex(false);
            return true;
        }

        /// <summary>
        /// Clears and then drops the slot arrays, and zeroes both indices.
        /// </summary>
        private bool PacketTransferTxBufferRelese()
        {
            if (mTxBuffer != null)
            {
                for (int i = 0; i < mTxBufferLenMax; i++)
                {
                    Array.Clear(mTxBuffer[i], 0, mTxPacketLenMax);
                }
                mTxBuffer = null;
            }
            if (mTxBufferLen != null)
            {
                Array.Clear(mTxBufferLen, 0, mTxBufferLenMax);
                mTxBufferLen = null;
            }
            mTxBufferIndexR = 0;
            mTxBufferIndexW = 0;
            return true;
        }


        /// <summary>
        /// Empties the queue by zeroing every slot, length and index, but keeps the arrays
        /// allocated. This also clears any packet returned by an earlier pick.
        /// </summary>
        public bool PacketTransferTxBufferATReset()
        {
            if (mTxBuffer != null)
            {
                for (int i = 0; i < mTxBufferLenMax; i++)
                {
                    if (mTxBuffer[i] != null)
                    {
                        Array.Clear(mTxBuffer[i], 0, mTxPacketLenMax);
                    }
                }
            }
            if (mTxBufferLen != null)
            {
                Array.Clear(mTxBufferLen, 0, mTxBufferLenMax);
            }
            mTxBufferIndexR = 0;
            mTxBufferIndexW = 0;

            return true;
        }

        /// <summary>
        /// Counts queued slots across the wrap. For example, with 5 slots, W=1 and R=3 give (5-3)+1
        /// = 3.
        /// </summary>
        public int GetTxBufferCount(out int indexW, out int indexR)
        {
            int count;
            int wIndex = mTxBufferIndexW;
            int rIndex = mTxBufferIndexR;
            if (wIndex >= rIndex)
            {
                count = wIndex - rIndex;
            }
            else
            {
                // (wIndex < rIndex)
                count = (mTxBufferLenMax - rIndex) + wIndex;
            }
            indexW = wIndex;
            indexR = rIndex;
            return count;
        }

        /// <summary>
        /// The ring is full at mTxBufferLenMax-1 packets. The one empty slot keeps full apart from
        /// empty, where W equals R.
        /// </summary>
        public bool IsTxBufferFull(out int indexW, out int indexR)
        {
            if (GetTxBufferCount(out indexW, out indexR) >= (mTxBufferLenMax - 1))
            {
                // Buffer Full
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false only after two seconds of failed attempts, caused by a full ring or lock
        /// timeouts, with 1 ms between attempts.
        /// </summary>
        public bool PacketTransferTxBufferWrite(byte[] packet, int packetLen)
        {
            var ss = DateTime.Now;
            do
            {
                if (PacketTransferTxBufferWriteTry(packet, packetLen))
                {
                    return true;
                }
                PacketTransferMutex.PacketTransferThreadSleep(1);
            } while ((DateTime.Now - ss).TotalSeconds < 2);
            return false;
        }

        public bool PacketTransferTxBufferWriteTry(byte[] packet, int packetLen)
        {
            if (!PacketTransferTxBufferMutexLock()) { return false; }
            bool result;
            try
            {
                // The finally releases the mutex even if the copy throws.
                result = PacketTransferTxBufferWriteTryMutex(packet, packetLen);
            }
            finally
            {
                PacketTransferTxBufferMutexUnLock();
            }

            return result;
        }
        public bool PacketTransferTxBufferWriteTryMutex(byte[] packet, int packetLen)
        {
            int wIndex, rIndex;

            if (IsTxBufferFull(out wIndex, out rIndex))
            {
                return false;
            }
            if (mTxBuffer != null)
            {
                // Clearing first leaves the bytes after packetLen at zero when a shorter packet
                // reuses a slot.
                Array.Clear(mTxBuffer[wIndex], 0, mTxPacketLenMax);
            }
            if (mTxBuffer != null)
            {
                Array.Copy(packet, mTxBuffer[wIndex], packetLen);
            }
            if (mTxBufferLen != null)
            {
                mTxBufferLen[wIndex] = packetLen;
            }
            mTxBufferIndexW = (wIndex + 1) % mTxBufferLenMax;

            return true;
        }


        public bool PacketTransferTxBufferPickSendPacket(out byte[] packet, out int packetLen, out int indexRinBuffer)
        {
            // On a lock timeout it returns false, with a null packet and zero length and index.
            if (!PacketTransferTxBufferMutexLock())
            {
                packet = null;
                packetLen = 0;
                indexRinBuffer = 0;
                return false;
            }
            bool result = PacketTransferTxBufferPickSendPacketMutex(out packet, out packetLen, out indexRinBuffer);
            PacketTransferTxBufferMutexUnLock();
            return result;
        }

        /// <summary>
        /// Returns the slot array itself. Writes stop once count reaches mTxBufferLenMax-1, so the
        /// slot just behind R is never written. The picked bytes therefore stay intact until the
        /// next pick. For example, with 4 slots, after picking slot 0, writes can use only slots 1,
        /// 2 and 3.
        /// </summary>
        public bool PacketTransferTxBufferPickSendPacketMutex(out byte[] packet, out int packetLen, out int indexRinBuffer)
        {
            packet = null;
            packetLen = 0;
            indexRinBuffer = 0;
            int count, wIndex, rIndex;
            count = GetTxBufferCount(out wIndex, out rIndex);
            if (count <= 0)
            {
                return false;
            }
            int indexR = rIndex;
            if (mTxBufferLen == null) { return false; }
            packetLen = mTxBufferLen[indexR];
            indexRinBuffer = indexR;
            if (mTxBuffer == null) { return false; }
            packet = mTxBuffer[indexR];
            mTxBufferIndexR = (rIndex + 1) % mTxBufferLenMax;
            return true;
        }

        /// <summary>
        /// False, from a null mutex or a one-second timeout, means the caller must not unlock.
        /// </summary>
        public bool PacketTransferTxBufferMutexLock()
        {
            if (mTxBufferMutex == null) { return false; }
            if (mTxBufferMutex.WaitOne(1000) == false) { return false; }
            return true;
        }

        /// <summary>
        /// ReleaseMutex throws unless the calling thread holds the mutex.
        /// </summary>
        public bool PacketTransferTxBufferMutexUnLock()
        {
            if (mTxBufferMutex == null) { return false; }
            mTxBufferMutex.ReleaseMutex();
            return true;
        }
    }
}
