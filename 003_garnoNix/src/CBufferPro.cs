using System;
using System.Threading;

namespace garnoNix
{
    /// <summary>
    /// A single-writer, single-reader ring of cloned items: Write only moves the write index and
    /// Read only moves the read index, each published with Interlocked.Exchange after the slots are
    /// filled or copied.
    /// </summary>
    public class CircularBuffer<T> where T : class, ICloneable
    {
        public Guid mGuid;
        string mName;

        private T[] mBuffer;
        private long mBufferSize;  // 버퍼의 Length
        private long mWIndex;  // 쓰기 Index
        private long mRIndex;  // 읽기 Index

        public long mTotalWCount;  // 총 쓴 카운트
        public long mTotalRCount;  // 총 읽은 카운트
        /// <summary>
        /// Returns false for a size of 0 or less and leaves earlier state as it was; calling it
        /// again drops everything stored and resets the totals.
        /// </summary>
        public bool Init(int bufferMaxSize, string name = "")
        {
            this.mGuid = Guid.NewGuid();
            if (bufferMaxSize <= 0)
            {
                return false;
            }

            // 관련 변수 초기화
            mWIndex = 0;
            mRIndex = 0;
            mBufferSize = bufferMaxSize;
            mBuffer = new T[mBufferSize];
            mTotalWCount = 0;
            mTotalRCount = 0;
            this.mName = name;

            return true;
        }

        /// <summary>
        /// Length runs from 0 to size - 1; when the write index has wrapped behind the read index,
        /// size 8, read 6 and write 2 gives (8 - 6) + 2 = 4.
        /// </summary>
        public long GetLength()
        {
            long nLength = 0;

            // 쓰기 Index, 읽기 Index 참조
            long nWIndex = Interlocked.Read(ref mWIndex);
            long nRIndex = Interlocked.Read(ref mRIndex);

            // 데이터 길이 구하기
            if (nWIndex == nRIndex) nLength = 0;
            else if (nWIndex > nRIndex) nLength = (nWIndex - nRIndex);
            else nLength = (mBufferSize - nRIndex) + nWIndex;

            return nLength;
        }

        public long GetLength(out long wIndex, out long rIndex)
        {
            long nLength = 0;

            // 쓰기 Index, 읽기 Index 참조
            wIndex = Interlocked.Read(ref mWIndex);
            rIndex = Interlocked.Read(ref mRIndex);

            // 데이터 길이 구하기
            if (wIndex == rIndex) nLength = 0;
            else if (wIndex > rIndex) nLength = (wIndex - rIndex);
            else nLength = (mBufferSize - rIndex) + wIndex;

            return nLength;
        }

        /// <summary>
        /// Both indexes are reset together, so this is only consistent while neither the writer nor
        /// the reader is active.
        /// </summary>
        public bool Clear()
        {
            // 초기화하므로 User Lock 작업 불필요

            // 쓰기, 읽기 Index 0 대입
            Interlocked.Exchange(ref mWIndex, 0);
            Interlocked.Exchange(ref mRIndex, 0);

            return true;
        }

        public bool Clear(int clearLen)
        {
            if (clearLen < 0)
            {
                return false;
            }
            else if (clearLen == 0)
            {
                return true;
            }

            long nWIndex;
            long nRIndex;
            // 버퍼 길이 얻기
            long nLength = GetLength(out nWIndex, out nRIndex);
            // Asking to discard more than is stored empties the buffer by resetting both indexes
            // to 0.
            if (clearLen > nLength)
            {
                return Clear();
            }

            // 다음 읽기 Index 구하기
            long nNextRIndex = (nRIndex + clearLen) % mBufferSize;

            Interlocked.Exchange(ref mRIndex, nNextRIndex);
            return true;
        }

        /// <summary>
        /// Writes all of min(data.Length, dataLen) items or none; returns the number written, or 0
        /// when uninitialised, given nothing, or short of room.
        /// </summary>
        public long Write(T[] data, int dataLen)
        {
            // 미초기화시 리턴
            if (mBuffer == null) return 0;

            // 쓰기 길이와 버퍼 사이즈 확인
            long nWriteLen = Math.Min(data.Length, dataLen);
            if (nWriteLen <= 0)
            {
                return 0;
            }
            // Capping at the buffer size never lets a write through, since at most size - 1 slots
            // are free.
            if (nWriteLen > mBufferSize)
            {
                nWriteLen = mBufferSize;
            }

            // 남은 공간 구하기
            long nWIndex;
            long nRIndex;

            long nLength = GetLength(out nWIndex, out nRIndex);
            // One slot is always kept empty so that equal indexes mean empty, never full; a buffer
            // of size 8 holds at most 7 items.
            long nRemainLen = (mBufferSize - nLength - 1);

            // 쓸 수 있는 공간이 없음
            if (nWriteLen > nRemainLen)
            {
                return 0;
            }

            // 데이터 넣기
            for (int i = 0; i < nWriteLen; i++)
            {
                // Each item is stored as a clone, so later changes to the caller's objects do not
                // reach the buffer.
                mBuffer[nWIndex] = (T)(data[i].Clone());
                nWIndex++;

                if (nWIndex >= mBufferSize)
                {
                    nWIndex = 0;
                }
            }

            // 쓰기 Index 참조만 갱신
            Interlocked.Exchange(ref mWIndex, nWIndex);
            // The total is updated after the write index is published, and without Interlocked, so
            // a reader on another thread can see new data before the count reflects it.
            mTotalWCount += nWriteLen;

            return nWriteLen;
        }

        // 원형 버퍼에 데이터 1개 쓰기
        public int Write(T data)
        {
            // 미초기화시 리턴
            if (mBuffer == null) return 0;

            // 남은 공간 구하기
            long nWIndex, nRIndex;
            long nLength = GetLength(out nWIndex, out nRIndex);
            long nRemainLen = (mBufferSize - nLength - 1);

            // 쓸 수 있는 공간이 없음
            if (1 > nRemainLen)
            {
                return 0;
            }

            mBuffer[nWIndex] = (T)(data.Clone());
            nWIndex++;

            if (nWIndex >= mBufferSize)
            {
                nWIndex = 0;
            }

            // 쓰기 Index 참조만 갱신
            Interlocked.Exchange(ref mWIndex, nWIndex);
            mTotalWCount++;

            return 1;
        }

        // 원형 버퍼에서 Read를 시도
        public T[] Read(int readLen = 0, bool delData = true)
        {
            // 미초기화시 리턴
            if (mBuffer == null) return null;

            // 데이터 길이 구하기
            long nWIndex, nRIndex;
            long nLength = GetLength(out nWIndex, out nRIndex);

            // 읽어 올 크기 구하기
            long nReadLen = 0;
            if (readLen <= 0)
            {
                nReadLen = nLength;
            }
            else
            {
                nReadLen = Math.Min(nLength, readLen);
            }

            if (nReadLen <= 0) return null;

            // 읽기 버퍼 생성
            T[] buffer = new T[nReadLen];

            // 버퍼에 데이터 복사
            for (int i = 0; i < nReadLen; i++)
            {
                buffer[i] = (T)(mBuffer[nRIndex].Clone());
                nRIndex++;

                if (nRIndex >= mBufferSize)
                {
                    nRIndex = 0;
                }
            }

            // When delData is false the read index stays put, so the same items can be read again,
            // yet mTotalRCount below still grows by the count returned.
            if (delData)
            {
                // 읽은 값을 버퍼에서 제거
                Interlocked.Exchange(ref mRIndex, nRIndex);
            }

            mTotalRCount += nReadLen;

            return buffer;
        }

        // 원형 버퍼에서 Read를 시도
        public T[] ReadTry(int readLen = 0)
        {
            return Read(readLen, false);
        }
    }

    /// <summary>
    /// Byte form of the same ring, copying runs with Buffer.BlockCopy instead of cloning each item.
    /// </summary>
    public class CircularBufferByte
    {
        public Guid mGuid;
        string mName;

        private byte[] mBuffer;
        private long mBufferSize;  // 버퍼의 Length
        private long mWIndex;  // 쓰기 Index
        private long mRIndex;  // 읽기 Index

        public long mTotalWCount;  // 총 쓴 카운트
        public long mTotalRCount;  // 총 읽은 카운트

        // 생성자
        public CircularBufferByte()
        {
            this.mGuid = Guid.NewGuid();
        }
        public bool Init(int bufferMaxSize, string name = "")
        {
            if (bufferMaxSize <= 0)
            {
                return false;
            }

            // 관련 변수 초기화
            mWIndex = 0;
            mRIndex = 0;
            mTotalWCount = 0;
            mTotalRCount = 0;

            mBufferSize = bufferMaxSize;
            mBuffer = new byte[mBufferSize];

            this.mName = name;

            return true;
        }

        // 버퍼 데이터 길이 알아오기
        public long GetLength()
        {
            long nLength = 0;

            // 쓰기 Index, 읽기 Index 참조
            long nWIndex = Interlocked.Read(ref mWIndex);
            long nRIndex = Interlocked.Read(ref mRIndex);

            // 데이터 길이 구하기
            if (nWIndex == nRIndex) nLength = 0;
            else if (nWIndex > nRIndex) nLength = (nWIndex - nRIndex);
            else nLength = (mBufferSize - nRIndex) + nWIndex;

            return nLength;
        }

        // 버퍼 데이터 길이 알아오기 (버퍼의 인덱스도 알아옴)
        public long GetLength(out long wIndex, out long rIndex)
        {
            long nLength = 0;

            // 쓰기 Index, 읽기 Index 참조
            wIndex = Interlocked.Read(ref mWIndex);
            rIndex = Interlocked.Read(ref mRIndex);

            // 데이터 길이 구하기
            if (wIndex == rIndex) nLength = 0;
            else if (wIndex > rIndex) nLength = (wIndex - rIndex);
            else nLength = (mBufferSize - rIndex) + wIndex;

            return nLength;
        }

        // 버퍼 완전 비우기
        public bool Clear()
        {
            // 초기화하므로 User Lock 작업 불필요

            // 쓰기, 읽기 Index 0 대입
            Interlocked.Exchange(ref mWIndex, 0);
            Interlocked.Exchange(ref mRIndex, 0);

            return true;
        }

        //  버퍼에서 데이터 삭제
        public bool Clear(int clearLen)
        {
            if (clearLen < 0)
            {
                return false;
            }
            else if (clearLen == 0)
            {
                return true;
            }

            long nWIndex;
            long nRIndex;
            // 버퍼 길이 얻기
            long nLength = GetLength(out nWIndex, out nRIndex);

            if (clearLen > nLength)
            {
                return Clear();
            }

            // 다음 읽기 Index 구하기
            long nNextRIndex = (nRIndex + clearLen) % mBufferSize;

            Interlocked.Exchange(ref mRIndex, nNextRIndex);
            return true;
        }

        // 원형 버퍼에 nLength 만큼 쓰기 
        // Write Length 보다 버퍼의 여유가 없으면 실패 return 0
        public long Write(byte[] data, int dataLen)
        {
            // 미초기화시 리턴
            if (mBuffer == null) return 0;

            // 쓰기 길이와 버퍼 사이즈 확인
            long nWriteLen = Math.Min(data.Length, dataLen);
            if (nWriteLen <= 0)
            {
                return 0;
            }
            if (nWriteLen > mBufferSize)
            {
                nWriteLen = mBufferSize;
            }

            // 남은 공간 구하기
            long nWIndex;
            long nRIndex;

            long nLength = GetLength(out nWIndex, out nRIndex);
            // With one slot kept free, size 8 with 3 bytes stored leaves 8 - 3 - 1 = 4 bytes of
            // room; a longer write is refused whole and nothing is copied.
            long nRemainLen = (mBufferSize - nLength - 1);

            // 쓸 수 있는 공간이 없음
            if (nWriteLen > nRemainLen)
            {
                return 0;
            }

            // 데이터 넣기
            long nNextWIndex = 0;
            // Data that would run past the end is split in two copies: size 8, write index 6 and 4
            // bytes gives 2 bytes at 6..7 and 2 bytes at 0..1, ending at index 2.
            if (nWIndex + nWriteLen <= mBufferSize)
            {
                Buffer.BlockCopy(data, 0, mBuffer, (int)nWIndex, (int)nWriteLen);
                // The modulo turns an index that lands exactly on the end back to 0.
                nNextWIndex = (nWIndex + nWriteLen) % mBufferSize;
            }
            else
            {
                long nFirstUpdateSize = mBufferSize - nWIndex;
                long nSecondUpdateSize = nWriteLen - nFirstUpdateSize;

                Buffer.BlockCopy(data, 0, mBuffer, (int)nWIndex, (int)nFirstUpdateSize);
                Buffer.BlockCopy(data, (int)nFirstUpdateSize, mBuffer, 0, (int)nSecondUpdateSize);
                nNextWIndex = (nWIndex + nWriteLen) % mBufferSize;
            }

            // 쓰기 Index 참조만 갱신
            Interlocked.Exchange(ref mWIndex, nNextWIndex);
            mTotalWCount += nWriteLen;

            return nWriteLen;
        }

        // 원형 버퍼에 1 Byte를 쓰기
        public int Write(byte data)
        {
            // 미초기화시 리턴
            if (mBuffer == null) return 0;

            // 남은 공간 구하기
            long nWIndex, nRIndex;
            long nLength = GetLength(out nWIndex, out nRIndex);
            long nRemainLen = (mBufferSize - nLength - 1);

            // 쓸 수 있는 공간이 없음
            if (1 > nRemainLen)
            {
                return 0;
            }

            mBuffer[nWIndex] = data;
            nWIndex++;

            if (nWIndex >= mBufferSize)
            {
                nWIndex = 0;
            }

            // 쓰기 Index 참조만 갱신
            Interlocked.Exchange(ref mWIndex, nWIndex);
            mTotalWCount++;

            return 1;
        }

        // 원형 버퍼에서 Read를 시도
        public byte[] Read(int readLen = 0, bool delData = true)
        {
            // 미초기화시 리턴
            if (mBuffer == null) return null;

            // 데이터 길이 구하기
            long nWIndex, nRIndex;
            long nLength = GetLength(out nWIndex, out nRIndex);

            // 읽어 올 크기 구하기
            long nReadLen = 0;
            if (readLen <= 0)
            {
                nReadLen = nLength;
            }
            else
            {
                nReadLen = Math.Min(nLength, readLen);
            }

            if (nReadLen <= 0) return null;

            // 읽기 버퍼 생성
            byte[] buffer = new byte[nReadLen];

            // 버퍼에 데이터 복사
            if (nRIndex + nReadLen <= mBufferSize)
            {
                Buffer.BlockCopy(mBuffer, (int)nRIndex, buffer, 0, (int)nReadLen);

                if (delData)
                {
                    // 읽은 값을 버퍼에서 제거
                    long nNextRIndex = (nRIndex + nReadLen) % mBufferSize;
                    Interlocked.Exchange(ref mRIndex, nNextRIndex);
                }
            }
            else
            {
                long nFirstUpdateSize = mBufferSize - nRIndex;
                long nSecondUpdateSize = nReadLen - nFirstUpdateSize;

                Buffer.BlockCopy(mBuffer, (int)nRIndex, buffer, 0, (int)nFirstUpdateSize);
                Buffer.BlockCopy(mBuffer, 0, buffer, (int)nFirstUpdateSize, (int)nSecondUpdateSize);

                if (delData)
                {
                    // 읽은 값을 버퍼에서 제거
                    long nNextRIndex = (nRIndex + nReadLen) % mBufferSize;
                    Interlocked.Exchange(ref mRIndex, nNextRIndex);
                }
            }

            // Counted even when delData is false, so peeks add to the total read.
            mTotalRCount += buffer.Length;

            return buffer;
        }

        // 원형 버퍼에서 Read를 시도
        public byte[] ReadTry(int readLen = 0)
        {
            return Read(readLen, false);
        }
    }
}
