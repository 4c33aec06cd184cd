/*
 * Frames payloads into length-prefixed, checksummed packets and parses incoming bytes back into
 * them. Callers enqueue through PacketTransferSendToBuffer into one of three queues chosen by
 * protocol, and a background Tx thread drains the ACK, AT and real-time queues in turn and hands
 * frames to NetworkManager.OnSend. Datagrams from the NetworkManager.DatagramReceived subscription
 * are reassembled byte by byte and checked. Each is then delivered to OnReceivedPacket at once
 * (real-time), matched against the AT packet in flight (ACK), or written to the Rx buffer that a
 * second thread reads (AT). RunPacketTransfer starts both threads and Stop ends them.
 */
using System;
using System.Threading;
using zenmeNo;
using renroNo;

namespace welvoRia
{
	public class PacketTransfer
	{
		/// <summary>
		/// Receives the sender id, the protocol byte and a payload trimmed to its exact length;
		/// returning false makes PacketTransferReceived report failure.
		/// </summary>
		public delegate bool ReceivedPacketDelegate(byte id, byte protocol, byte[] data);

		private NetworkManager mNetworkManager = null;

		private Thread mThreadTx = null;

		/// <summary>
		/// Signalled to ask the Tx thread to leave its loop; it starts signalled and the thread
		/// resets it on entry.
		/// </summary>
		private ManualResetEvent mIsStopEventTx = new ManualResetEvent(true);

		/// <summary>
		/// Set by the Tx thread when it exits, normally or through an exception; Stop waits on it
		/// for up to one second.
		/// </summary>
		private ManualResetEvent mIsStopedEventTx = new ManualResetEvent(true);

		private Thread mThreadRx = null;

		/// <summary>
		/// Rx counterparts of the two Tx events, used the same way.
		/// </summary>
		private ManualResetEvent mIsStopEventRx = new ManualResetEvent(true);

		private ManualResetEvent mIsStopedEventRx = new ManualResetEvent(true);

		/// <summary>
		/// Supplies separate locks for receiving, enqueueing, network send and network receive.
		/// Some paths nest them: an AT packet parsed under the network-receive lock queues its ACK
		/// under the send-to-buffer lock.
		/// </summary>
		private PacketTransferMutex mPacketTransferMutex = null;

		private PacketTransferRxBuffer mPacketTransferRxBuffer = null;

		/// <summary>
		/// Queue for protocol 255 (acknowledgement) frames.
		/// </summary>
		private PacketTransferTxBuffer mPacketTransferTxBufferACK = null;

		/// <summary>
		/// Queue for protocol 128 to 254 frames, which go through the AT send state machine.
		/// </summary>
		private PacketTransferTxBuffer mPacketTransferTxBufferAT = null;

		/// <summary>
		/// Queue for protocol 0 to 127 frames, sent once with no acknowledgement.
		/// </summary>
		private PacketTransferTxBuffer mPacketTransferTxBufferRealTime = null;

		private PacketTransferCheckSum mPacketTransferCheckSumTx = null;

		private PacketTransferCheckSum mPacketTransferCheckSumRx = null;

		private string mPacketTransferCheckSumTypeName;

		private int mPacketTransferPacketLenMax;

		private int mPacketTransferBufferLenMax;

		/// <summary>
		/// Checksum bytes appended to each frame: 4, 2 or 1 depending on the checksum type.
		/// </summary>
		private int mPacketTransferCheckSumByteLen;

		private bool mPacketTransferIsRunning;

		/// <summary>
		/// When true, the Tx thread drains the ACK queue, and every received AT packet queues an
		/// ACK back to its sender.
		/// </summary>
		private bool mPacketTransferIsNeedAckTx;

		/// <summary>
		/// When true, a sent AT packet waits in state 1 for an ACK before the next one is taken;
		/// when false it counts as done once sent.
		/// </summary>
		private bool mPacketTransferIsNeedAckRx;

		/// <summary>
		/// Parser progress flags: 0xAA seen, 0x55 seen, length high byte seen, length low byte
		/// seen. They are cleared together when a frame completes or its length is rejected.
		/// </summary>
		private bool mPacketTransferDatagramReceivedIsHadHeadAA;

		private bool mPacketTransferDatagramReceivedIsHadHead55;

		private bool mPacketTransferDatagramReceivedIsHadLenH;

		private bool mPacketTransferDatagramReceivedIsHadLenL;

		/// <summary>
		/// Count of bytes stored after the four-byte prefix of the frame being assembled.
		/// </summary>
		private int mPacketTransferDatagramReceivedPacketLen;

		/// <summary>
		/// Holds the frame being assembled, laid out exactly as sent, so offsets 2 and 3 hold the
		/// length and the payload area starts at 4.
		/// </summary>
		private byte[] mPacketTransferDatagramReceivedBuffer;

		/// <summary>
		/// Number and arrival time of the last accepted AT packet; a repeat of the same number
		/// within two seconds is dropped.
		/// </summary>
		private ushort mPacketTransferReceivedATPacketNo;

		private DateTime mPacketTransferReceivedATDateTime;

		/// <summary>
		/// Next packet number per class; each wraps from 65535 to 0 after a successful enqueue.
		/// </summary>
		private ushort mPacketTransferSendingPacketNoAT;

		private ushort mPacketTransferSendingPacketNoACK;

		private ushort mPacketTransferSendingPacketNoRealTime;

		/// <summary>
		/// Scratch area in which every outgoing frame is built before being written to its queue;
		/// all callers share it, so building happens under the send-to-buffer lock.
		/// </summary>
		private byte[] mPacketTransferSendPacketMakeBuffer;

		/// <summary>
		/// Copy of the AT frame in flight, kept so that retries can resend it.
		/// </summary>
		private byte[] mPacketTransferSendingATPacketBuffer;

		private ushort mPacketTransferSendingATPacketBufferLen;

		/// <summary>
		/// Written by the receive path when a matching ACK arrives and read by the Tx thread, so
		/// this state crosses threads.
		/// </summary>
		private bool mPacketTransferSendingATPacketIsHadAck;

		/// <summary>
		/// 0 takes the next AT packet, 1 waits for its ACK, 2 resends it.
		/// </summary>
		private int mPacketTransferSendingATPacketState;

		private int mPacketTransferSendingATPacketRetryCount;

		/// <summary>
		/// Number that an incoming ACK must equal to complete the AT packet in flight.
		/// </summary>
		private ushort mPacketTransferSendingATPacketNo;

		private DateTime mPacketTransferSendingATPacketTime;

		/// <summary>
		/// Bytes before the payload: 0xAA, 0x55, a big-endian length, a big-endian packet number,
		/// the id and the protocol. The length counts everything after those first four bytes, so a
		/// whole frame is the length plus 4, or dataLen + 8 + checksum length.
		/// </summary>
		private int PACKET_HEAD_LEN = 8;

		/// <summary>
		/// May be null, in which case delivered payloads are accepted and discarded.
		/// </summary>
		public ReceivedPacketDelegate OnReceivedPacket;

		/// <summary>
		/// Init runs before the subscription so that buffers and parser state exist before the
		/// first datagram can be handled; Delegate.Combine keeps any handlers already attached.
		/// </summary>
		public PacketTransfer(NetworkManager networkManager, int packetLenMax = 1024, int bufferLenMax = 1024, string checksumName = "CRC32")
		{
			mPacketTransferPacketLenMax = packetLenMax;
			mPacketTransferBufferLenMax = bufferLenMax;
			mPacketTransferCheckSumTypeName = checksumName;
			Init(mPacketTransferPacketLenMax, mPacketTransferBufferLenMax, mPacketTransferCheckSumTypeName);
			mNetworkManager = networkManager;
			mNetworkManager.DatagramReceived = (NetworkManager.DatagramReceivedDelegate)Delegate.Combine(mNetworkManager.DatagramReceived, new NetworkManager.DatagramReceivedDelegate(OnNetworkManagerDatagramReceived));
		}

		/// <summary>
		/// Sizes every buffer to packetLenMax and puts each counter and state machine at its start.
		/// The checksum length is taken from the Tx checksum object so frame sizes match the chosen
		/// algorithm.
		/// </summary>
		private bool Init(int packetLenMax = 1024, int bufferLenMax = 1024, string checksum = "CRC32")
		{
			mPacketTransferMutex = new PacketTransferMutex();
			mPacketTransferCheckSumTx = new PacketTransferCheckSum(checksum);
			mPacketTransferCheckSumRx = new PacketTransferCheckSum(checksum);
			mPacketTransferCheckSumByteLen = mPacketTransferCheckSumTx.GetPacketTransferCheckSumByteLen();
			mPacketTransferIsNeedAckTx = false;
			mPacketTransferIsNeedAckRx = false;
			mPacketTransferIsRunning = false;
			mPacketTransferRxBuffer = new PacketTransferRxBuffer(this, packetLenMax, bufferLenMax, checksum);
			mPacketTransferTxBufferACK = new PacketTransferTxBuffer(packetLenMax, bufferLenMax);
			mPacketTransferTxBufferAT = new PacketTransferTxBuffer(packetLenMax, bufferLenMax);
			mPacketTransferTxBufferRealTime = new PacketTransferTxBuffer(packetLenMax, bufferLenMax);
			mPacketTransferDatagramReceivedIsHadHeadAA = false;
			mPacketTransferDatagramReceivedIsHadHead55 = false;
			mPacketTransferDatagramReceivedIsHadLenH = false;
			mPacketTransferDatagramReceivedIsHadLenL = false;
			mPacketTransferDatagramReceivedPacketLen = 0;
			mPacketTransferDatagramReceivedBuffer = new byte[mPacketTransferPacketLenMax];
			if (mPacketTransferDatagramReceivedBuffer != null)
			{
				Array.Clear(mPacketTransferDatagramReceivedBuffer, 0, mPacketTransferPacketLenMax);
			}
			mPacketTransferReceivedATPacketNo = 0;
			mPacketTransferReceivedATDateTime = DateTime.MinValue;
			mPacketTransferSendingPacketNoAT = 0;
			mPacketTransferSendingPacketNoACK = 0;
			mPacketTransferSendingPacketNoRealTime = 0;
			mPacketTransferSendPacketMakeBuffer = new byte[mPacketTransferPacketLenMax];
			if (mPacketTransferSendPacketMakeBuffer != null)
			{
				Array.Clear(mPacketTransferSendPacketMakeBuffer, 0, mPacketTransferPacketLenMax);
			}
			mPacketTransferSendingATPacketBuffer = new byte[mPacketTransferPacketLenMax];
			if (mPacketTransferSendingATPacketBuffer != null)
			{
				Array.Clear(mPacketTransferSendingATPacketBuffer, 0, mPacketTransferPacketLenMax);
			}
			mPacketTransferSendingATPacketBufferLen = 0;
			mPacketTransferSendingATPacketIsHadAck = false;
			mPacketTransferSendingATPacketRetryCount = 0;
			mPacketTransferSendingATPacketState = 0;
			mPacketTransferSendingATPacketRetryCount = 0;
			mPacketTransferSendingATPacketNo = 0;
			mPacketTransferSendingATPacketTime = DateTime.Now;
			return true;
		}

		/// <summary>
		/// Unsubscribes and drops the working buffers, after which incoming datagrams, new sends
		/// and new AT packets are refused by their null-buffer checks. Delegate.Remove works with a
		/// fresh delegate because delegates compare equal by target and method. Clearing
		/// mPacketTransferIsRunning idles the threads without ending them; Stop ends them.
		/// </summary>
		public bool RelesePacketTransfer()
		{
			mPacketTransferIsRunning = false;
			if (mNetworkManager != null)
			{
				mNetworkManager.DatagramReceived = (NetworkManager.DatagramReceivedDelegate)Delegate.Remove(mNetworkManager.DatagramReceived, new NetworkManager.DatagramReceivedDelegate(OnNetworkManagerDatagramReceived));
			}
			mPacketTransferDatagramReceivedIsHadHeadAA = false;
			mPacketTransferDatagramReceivedIsHadHead55 = false;
			mPacketTransferDatagramReceivedIsHadLenH = false;
			mPacketTransferDatagramReceivedIsHadLenL = false;
			mPacketTransferDatagramReceivedPacketLen = 0;
			if (mPacketTransferDatagramReceivedBuffer != null)
			{
				Array.Clear(mPacketTransferDatagramReceivedBuffer, 0, mPacketTransferPacketLenMax);
				mPacketTransferDatagramReceivedBuffer = null;
			}
			mPacketTransferReceivedATPacketNo = 0;
			mPacketTransferReceivedATDateTime = DateTime.Now;
			mPacketTransferSendingPacketNoAT = 0;
			mPacketTransferSendingPacketNoACK = 0;
			mPacketTransferSendingPacketNoRealTime = 0;
			if (mPacketTransferSendPacketMakeBuffer != null)
			{
				Array.Clear(mPacketTransferSendPacketMakeBuffer, 0, mPacketTransferPacketLenMax);
				mPacketTransferSendPacketMakeBuffer = null;
			}
			if (mPacketTransferSendingATPacketBuffer != null)
			{
				Array.Clear(mPacketTransferSendingATPacketBuffer, 0, mPacketTransferPacketLenMax);
				mPacketTransferSendingATPacketBuffer = null;
			}
			mPacketTransferSendingATPacketBufferLen = 0;
			mPacketTransferSendingATPacketIsHadAck = false;
			mPacketTransferSendingATPacketRetryCount = 0;
			mPacketTransferSendingATPacketState = 0;
			mPacketTransferSendingATPacketRetryCount = 0;
			mPacketTransferSendingATPacketNo = 0;
			mPacketTransferSendingATPacketTime = DateTime.Now;
			if (mPacketTransferMutex != null)
			{
				mPacketTransferMutex.PacketTransferMutexRelese();
			}
			return true;
		}

		/// <summary>
		/// Both loops start before mPacketTransferIsRunning is raised, so each idles in 10 ms
		/// sleeps until the flag is set.
		/// </summary>
		public bool RunPacketTransfer()
		{
			mThreadTx = new Thread(PacketTransferThreadFunctionTx);
			mThreadTx.IsBackground = true;
			mThreadTx.Start();
			mThreadRx = new Thread(PacketTransferThreadFunctionRx);
			mThreadRx.IsBackground = true;
			mThreadRx.Start();
			mPacketTransferIsRunning = true;
			return true;
		}

		/// <summary>
		/// Signals each thread and waits up to one second for it to report exit, Tx first and then
		/// Rx, so the call may take about two seconds. It returns true even if a wait times out.
		/// </summary>
		public bool Stop()
		{
			mPacketTransferIsRunning = false;
			ManualResetEvent manualResetEvent = mIsStopEventTx;
			manualResetEvent.Set();
			ManualResetEvent manualResetEvent2 = mIsStopedEventTx;
			manualResetEvent2.WaitOne(1000);
			ManualResetEvent manualResetEvent3 = mIsStopEventRx;
			manualResetEvent3.Set();
			ManualResetEvent manualResetEvent4 = mIsStopedEventRx;
			manualResetEvent4.WaitOne(1000);
			return true;
		}

		/// <summary>
		/// Polls in a loop: it exits when asked, idles at 10 ms while not running, and otherwise
		/// reads from the Rx buffer, sleeping 1 ms only when nothing was read.
		/// </summary>
		public void PacketTransferThreadFunctionRx()
		{
			try
			{
				mIsStopEventRx.Reset();
				mIsStopedEventRx.Reset();
				while (true)
				{
					if (mIsStopEventRx.WaitOne(0))
					{
						mIsStopedEventRx.Set();
						break;
					}
					if (!mPacketTransferIsRunning)
					{
						Thread.Sleep(10);
						continue;
					}
					if (mPacketTransferRxBuffer != null && !mPacketTransferRxBuffer.PacketTransferRxBufferRead())
					{
						Thread.Sleep(1);
					}
				}
			}
			catch
			{
				// Any exception ends the thread but still signals exit, so Stop does not wait out
				// its timeout.
				mIsStopedEventRx.Set();
			}
		}

		/// <summary>
		/// Each pass gives one turn to the ACK queue (only when acknowledgements are enabled), then
		/// the AT state machine, then the real-time queue. The 1 ms sleep happens only when none of
		/// them reports work, so the loop keeps spinning while traffic flows.
		/// </summary>
		public void PacketTransferThreadFunctionTx()
		{
			try
			{
				mIsStopEventTx.Reset();
				mIsStopedEventTx.Reset();
				while (true)
				{
					if (mIsStopEventTx.WaitOne(0))
					{
						mIsStopedEventTx.Set();
						break;
					}
					if (!mPacketTransferIsRunning)
					{
						Thread.Sleep(10);
						continue;
					}
					bool flag = false;
					if (mPacketTransferIsNeedAckTx && PacketTransferThreadFunctionTxACK())
					{
						flag = true;
					}
					if (PacketTransferThreadFunctionTxAT())
					{
						flag = true;
					}
					if (PacketTransferThreadFunctionTxRealTime())
					{
						flag = true;
					}
					if (!flag)
					{
						Thread.Sleep(1);
					}
				}
			}
			catch
			{
				mIsStopedEventTx.Set();
			}
		}

		/// <summary>
		/// Returns true when an entry was taken even if it was empty, so an empty entry still
		/// counts as work and skips the sleep.
		/// </summary>
		private bool PacketTransferThreadFunctionTxACK()
		{
			if (mPacketTransferTxBufferACK == null)
			{
				return false;
			}
			if (!mPacketTransferTxBufferACK.PacketTransferTxBufferPickSendPacket(out var packet, out var packetLen, out var _))
			{
				return false;
			}
			if (packet == null)
			{
				return true;
			}
			if (packetLen <= 0)
			{
				return true;
			}
			return PacketTransferThreadFunctionTxPacket(packet, packetLen);
		}

		/// <summary>
		/// Dispatches on mPacketTransferSendingATPacketState; any other value returns true and
		/// changes nothing.
		/// </summary>
		private bool PacketTransferThreadFunctionTxAT()
		{
			if (mPacketTransferSendingATPacketState == 0)
			{
				return PacketTransferThreadFunctionTxATStateNormal();
			}
			if (mPacketTransferSendingATPacketState == 1)
			{
				return PacketTransferThreadFunctionTxATStateWaiteACK();
			}
			if (mPacketTransferSendingATPacketState == 2)
			{
				return PacketTransferThreadFunctionTxATStateRetry();
			}
			return true;
		}

		/// <summary>
		/// Takes the next AT frame, keeps a copy for retries and reads its number from bytes 4 and
		/// 5 (for example 0x01 0x2C gives 300), which an incoming ACK must match.
		/// </summary>
		private bool PacketTransferThreadFunctionTxATStateNormal()
		{
			if (mPacketTransferTxBufferAT == null)
			{
				return false;
			}
			if (!mPacketTransferTxBufferAT.PacketTransferTxBufferPickSendPacket(out var packet, out var packetLen, out var _))
			{
				return false;
			}
			if (packet == null)
			{
				return false;
			}
			if (packetLen <= 0)
			{
				return false;
			}
			if (mPacketTransferSendingATPacketBuffer == null)
			{
				return false;
			}
			Array.Clear(mPacketTransferSendingATPacketBuffer, 0, mPacketTransferPacketLenMax);
			Array.Copy(packet, mPacketTransferSendingATPacketBuffer, packetLen);
			mPacketTransferSendingATPacketBufferLen = (ushort)packetLen;
			mPacketTransferSendingATPacketNo = (ushort)(mPacketTransferSendingATPacketBuffer[4] * 256 + mPacketTransferSendingATPacketBuffer[5]);
			mPacketTransferSendingATPacketIsHadAck = false;
			// After a successful send the packet is finished at once when no ACK is expected;
			// otherwise the clock starts and state 1 waits. A failed send goes straight to retry.
			if (PacketTransferThreadFunctionTxPacket(mPacketTransferSendingATPacketBuffer, mPacketTransferSendingATPacketBufferLen))
			{
				if (!mPacketTransferIsNeedAckRx)
				{
					mPacketTransferSendingATPacketIsHadAck = false;
					mPacketTransferSendingATPacketRetryCount = 0;
					mPacketTransferSendingATPacketState = 0;
					return true;
				}
				mPacketTransferSendingATPacketTime = DateTime.Now;
				mPacketTransferSendingATPacketState = 1;
				return true;
			}
			mPacketTransferSendingATPacketState = 2;
			return false;
		}

		/// <summary>
		/// Returns to state 0 once the receive path has flagged the ACK, and moves to retry after
		/// more than 2000 ms without it. Returns false while waiting so the Tx loop may sleep.
		/// </summary>
		private bool PacketTransferThreadFunctionTxATStateWaiteACK()
		{
			if (mPacketTransferSendingATPacketIsHadAck)
			{
				mPacketTransferSendingATPacketIsHadAck = false;
				mPacketTransferSendingATPacketRetryCount = 0;
				mPacketTransferSendingATPacketState = 0;
				return true;
			}
			if ((DateTime.Now - mPacketTransferSendingATPacketTime).TotalMilliseconds > 2000.0)
			{
				mPacketTransferSendingATPacketState = 2;
				return false;
			}
			return false;
		}

		/// <summary>
		/// The count rises before the test, so entries 1 to 3 resend and the fourth entry drops the
		/// packet, which gives at most four transmissions. Dropping returns to state 0 so the next
		/// queued AT packet can go.
		/// </summary>
		private bool PacketTransferThreadFunctionTxATStateRetry()
		{
			mPacketTransferSendingATPacketRetryCount++;
			if (mPacketTransferSendingATPacketRetryCount > 3)
			{
				mPacketTransferSendingATPacketBufferLen = 0;
				mPacketTransferSendingATPacketNo = 0;
				mPacketTransferSendingATPacketRetryCount = 0;
				mPacketTransferSendingATPacketState = 0;
				return false;
			}
			mPacketTransferSendingATPacketIsHadAck = false;
			if (PacketTransferThreadFunctionTxPacket(mPacketTransferSendingATPacketBuffer, mPacketTransferSendingATPacketBufferLen))
			{
				if (!mPacketTransferIsNeedAckRx)
				{
					mPacketTransferSendingATPacketIsHadAck = false;
					mPacketTransferSendingATPacketRetryCount = 0;
					mPacketTransferSendingATPacketState = 0;
					return true;
				}
				mPacketTransferSendingATPacketTime = DateTime.Now;
				mPacketTransferSendingATPacketState = 1;
				return true;
			}
			mPacketTransferSendingATPacketState = 2;
			return false;
		}

		/// <summary>
		/// Real-time frames are sent once, with no acknowledgement or retry.
		/// </summary>
		private bool PacketTransferThreadFunctionTxRealTime()
		{
			if (mPacketTransferTxBufferRealTime == null)
			{
				return false;
			}
			if (!mPacketTransferTxBufferRealTime.PacketTransferTxBufferPickSendPacket(out var packet, out var packetLen, out var _))
			{
				return false;
			}
			if (packet == null)
			{
				return false;
			}
			if (packetLen <= 0)
			{
				return false;
			}
			return PacketTransferThreadFunctionTxPacket(packet, packetLen);
		}

		private bool PacketTransferThreadFunctionTxPacket(byte[] packet, int packetLen)
		{
			if (packet == null)
			{
				return false;
			}
			if (packetLen <= 0)
			{
				return false;
			}
			return PacketTransferNetworkSend(packet, packetLen);
		}

		/// <summary>
		/// Delivers a payload to OnReceivedPacket under the receive lock; try/finally frees the
		/// lock even if the handler throws. Real-time packets arrive here directly from the network
		/// receive path.
		/// </summary>
		public bool PacketTransferReceived(byte id, byte protocol, byte[] data, int dataLen)
		{
			if (mPacketTransferMutex == null)
			{
				return false;
			}
			mPacketTransferMutex.PacketTransferReceiveMutexLock();
			try
			{
				return PacketTransferReceivedMutex(id, protocol, data, dataLen);
			}
			finally
			{
				mPacketTransferMutex.PacketTransferReceiveMutexUnLock();
			}
		}

		private bool PacketTransferReceivedMutex(byte id, byte protocol, byte[] data, int dataLen)
		{
			if (data == null)
			{
				return false;
			}
			if (dataLen <= 0)
			{
				return false;
			}
			// The handler always gets an array of exactly dataLen bytes: the caller's array when
			// its length already matches, otherwise a trimmed copy.
			if (data.Length == dataLen)
			{
				if (OnReceivedPacket != null && !OnReceivedPacket(id, protocol, data))
				{
					return false;
				}
			}
			else
			{
				byte[] array = new byte[dataLen];
				Array.Copy(data, array, dataLen);
				if (OnReceivedPacket != null && !OnReceivedPacket(id, protocol, array))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Enqueues one payload as a frame. It returns false on null data, a payload too large for
		/// one frame, or a failed queue write.
		/// </summary>
		public bool PacketTransferSendToBuffer(byte id, byte protocol, byte[] data, int dataLen)
		{
			if (mPacketTransferMutex == null)
			{
				return false;
			}
			if (data == null)
			{
				return false;
			}
			mPacketTransferMutex.PacketTransferSendToBufferMutexLock();
			bool result = PacketTransferSendToBufferMutex(id, protocol, data, dataLen);
			mPacketTransferMutex.PacketTransferSendToBufferMutexUnLock();
			return result;
		}

		private bool PacketTransferSendToBufferMutex(byte id, byte protocol, byte[] data, int dataLen)
		{
			// Largest payload that fits one frame; with the defaults and CRC32 this is 1024 - 8 -
			// 4 = 1012 bytes.
			int num = mPacketTransferPacketLenMax - PACKET_HEAD_LEN - mPacketTransferCheckSumByteLen;
			if (dataLen > num)
			{
				return false;
			}
			return PacketTransferSendPacketMake(id, protocol, data, dataLen);
		}

		private bool PacketTransferSendPacketMake(byte id, byte protocol, byte[] data, int dataLen)
		{
			if (mPacketTransferSendPacketMakeBuffer == null)
			{
				return false;
			}
			Array.Clear(mPacketTransferSendPacketMakeBuffer, 0, mPacketTransferPacketLenMax);
			mPacketTransferSendPacketMakeBuffer[0] = 170;
			mPacketTransferSendPacketMakeBuffer[1] = 85;
			// Length field = payload + 4 (number, id, protocol) + checksum, big-endian. For
			// example 10 bytes with CRC32 gives 18, written as 0x00 0x12, and a 22-byte frame.
			mPacketTransferSendPacketMakeBuffer[2] = (byte)((uint)((dataLen + 4 + mPacketTransferCheckSumByteLen) >> 8) & 0xFFu);
			mPacketTransferSendPacketMakeBuffer[3] = (byte)((uint)(dataLen + 4 + mPacketTransferCheckSumByteLen) & 0xFFu);
			ushort num = 0;
			// The protocol selects the class: 255 is ACK, 128 to 254 is AT and 0 to 127 is
			// real-time, each with its own counter and queue.
			if (protocol >= 255)
			{
				num = mPacketTransferSendingPacketNoACK;
			}
			else if (protocol >= 128)
			{
				num = mPacketTransferSendingPacketNoAT;
			}
			else
			{
				num = mPacketTransferSendingPacketNoRealTime;
			}
			mPacketTransferSendPacketMakeBuffer[4] = (byte)((num >> 8) & 0xFF);
			mPacketTransferSendPacketMakeBuffer[5] = (byte)(num & 0xFF);
			mPacketTransferSendPacketMakeBuffer[6] = id;
			mPacketTransferSendPacketMakeBuffer[7] = protocol;
			if (data != null && dataLen > 0)
			{
				Array.Copy(data, 0, mPacketTransferSendPacketMakeBuffer, PACKET_HEAD_LEN, dataLen);
			}
			if (mPacketTransferCheckSumTx == null)
			{
				return false;
			}
			// The checksum covers every byte before it, markers and length included, and fills the
			// last checksum bytes of the frame.
			if (!mPacketTransferCheckSumTx.PacketTransferFillPacketDataCheckSum(ref mPacketTransferSendPacketMakeBuffer, dataLen + PACKET_HEAD_LEN + mPacketTransferCheckSumByteLen))
			{
				return false;
			}
			if (protocol >= 255)
			{
				if (mPacketTransferTxBufferACK == null)
				{
					return false;
				}
				if (!mPacketTransferTxBufferACK.PacketTransferTxBufferWrite(mPacketTransferSendPacketMakeBuffer, dataLen + PACKET_HEAD_LEN + mPacketTransferCheckSumByteLen))
				{
					return false;
				}
				// The counter advances only after the frame is queued, so a rejected write reuses
				// the same number; 65535 wraps to 0.
				if (mPacketTransferSendingPacketNoACK == ushort.MaxValue)
				{
					mPacketTransferSendingPacketNoACK = 0;
				}
				else
				{
					mPacketTransferSendingPacketNoACK++;
				}
			}
			else if (protocol >= 128)
			{
				if (mPacketTransferTxBufferAT == null)
				{
					return false;
				}
				if (!mPacketTransferTxBufferAT.PacketTransferTxBufferWrite(mPacketTransferSendPacketMakeBuffer, dataLen + PACKET_HEAD_LEN + mPacketTransferCheckSumByteLen))
				{
					return false;
				}
				if (mPacketTransferSendingPacketNoAT == ushort.MaxValue)
				{
					mPacketTransferSendingPacketNoAT = 0;
				}
				else
				{
					mPacketTransferSendingPacketNoAT++;
				}
			}
			else
			{
				if (mPacketTransferTxBufferRealTime == null)
				{
					return false;
				}
				if (!mPacketTransferTxBufferRealTime.PacketTransferTxBufferWrite(mPacketTransferSendPacketMakeBuffer, dataLen + PACKET_HEAD_LEN + mPacketTransferCheckSumByteLen))
				{
					return false;
				}
				if (mPacketTransferSendingPacketNoRealTime == ushort.MaxValue)
				{
					mPacketTransferSendingPacketNoRealTime = 0;
				}
				else
				{
					mPacketTransferSendingPacketNoRealTime++;
				}
			}
			return true;
		}

		/// <summary>
		/// Because its state lives in fields between calls, this parser handles frames split across
		/// datagrams or several frames in one. It hunts for 0xAA then 0x55, takes two length bytes,
		/// then stores bytes from offset 4 until the length is reached. Repeated 0xAA bytes keep
		/// waiting for 0x55; any other byte restarts the hunt.
		/// </summary>
		private bool PacketTransferDatagramReceived(byte[] data, int dataLen)
		{
			if (mPacketTransferDatagramReceivedBuffer == null)
			{
				return false;
			}
			for (int i = 0; i < dataLen; i++)
			{
				byte b = data[i];
				if (mPacketTransferDatagramReceivedIsHadHeadAA && mPacketTransferDatagramReceivedIsHadHead55)
				{
					if (mPacketTransferDatagramReceivedIsHadLenH)
					{
						if (mPacketTransferDatagramReceivedIsHadLenL)
						{
							// When the count reaches the length field (18 in the earlier example),
							// length + 4 = 22 bytes are handed on. The parser resets whether or
							// not the frame then passes its checksum.
							mPacketTransferDatagramReceivedBuffer[mPacketTransferDatagramReceivedPacketLen + 4] = b;
							mPacketTransferDatagramReceivedPacketLen++;
							int num = mPacketTransferDatagramReceivedBuffer[2] * 256 + mPacketTransferDatagramReceivedBuffer[3];
							if (mPacketTransferDatagramReceivedPacketLen >= num)
							{
								PacketTransferGetDatagramReceivedPacket(mPacketTransferDatagramReceivedBuffer, num + 4);
								mPacketTransferDatagramReceivedIsHadHeadAA = false;
								mPacketTransferDatagramReceivedIsHadHead55 = false;
								mPacketTransferDatagramReceivedIsHadLenH = false;
								mPacketTransferDatagramReceivedIsHadLenL = false;
								mPacketTransferDatagramReceivedPacketLen = 0;
							}
						}
						else
						{
							mPacketTransferDatagramReceivedPacketLen = 0;
							mPacketTransferDatagramReceivedBuffer[3] = b;
							mPacketTransferDatagramReceivedIsHadLenL = true;
							// Rejects a length whose frame would overflow the buffer or be too
							// short to hold the header and checksum; with 1024 and CRC32, frames
							// of 12 to 1024 bytes pass. A rejection drops back to hunting for
							// 0xAA.
							int fullLen = mPacketTransferDatagramReceivedBuffer[2] * 256 + mPacketTransferDatagramReceivedBuffer[3] + 4;
							if (fullLen > mPacketTransferPacketLenMax || fullLen < PACKET_HEAD_LEN + mPacketTransferCheckSumByteLen)
							{
								mPacketTransferDatagramReceivedIsHadHeadAA = false;
								mPacketTransferDatagramReceivedIsHadHead55 = false;
								mPacketTransferDatagramReceivedIsHadLenH = false;
								mPacketTransferDatagramReceivedIsHadLenL = false;
							}
						}
					}
					else
					{
						mPacketTransferDatagramReceivedPacketLen = 0;
						mPacketTransferDatagramReceivedBuffer[2] = b;
						mPacketTransferDatagramReceivedIsHadLenH = true;
					}
				}
				else if (mPacketTransferDatagramReceivedIsHadHeadAA)
				{
					if (b == 85)
					{
						mPacketTransferDatagramReceivedIsHadHead55 = true;
						mPacketTransferDatagramReceivedBuffer[1] = 85;
					}
					else if (b != 170)
					{
						mPacketTransferDatagramReceivedIsHadHeadAA = false;
					}
				}
				else if (b == 170)
				{
					mPacketTransferDatagramReceivedIsHadHeadAA = true;
					// Clearing on each new 0xAA removes leftovers of an earlier abandoned frame.
					Array.Clear(mPacketTransferDatagramReceivedBuffer, 0, mPacketTransferPacketLenMax);
					mPacketTransferDatagramReceivedBuffer[0] = 170;
				}
			}
			return true;
		}

		/// <summary>
		/// A frame that fails the checksum is dropped with false. Protocol 255 resolves the AT send
		/// in flight. Protocols 128 to 254 may queue an ACK, are filtered for repeats and are
		/// written whole, header included, to the Rx buffer. Lower protocols have their payload cut
		/// out and delivered at once on the calling thread.
		/// </summary>
		private bool PacketTransferGetDatagramReceivedPacket(byte[] packet, int packetLen)
		{
			if (mPacketTransferCheckSumRx == null)
			{
				return false;
			}
			if (!mPacketTransferCheckSumRx.PacketTransferCheckPacketDataCheckSum(ref packet, packetLen))
			{
				return false;
			}
			if (packet[7] == byte.MaxValue)
			{
				return PacketTransferGetDatagramReceivedPacketACK(packet, packetLen);
			}
			if (packet[7] >= 128)
			{
				ushort num = (ushort)(packet[4] * 256 + packet[5]);
				if (mPacketTransferIsNeedAckTx)
				{
					byte b = packet[6];
					// The ACK is queued before the repeat check, so a resent packet is
					// acknowledged again even though it is not passed on twice.
					PacketTransferGetDatagramReceivedPacketSendACKToBuffer(num, b);
				}
				DateTime now = DateTime.Now;
				TimeSpan timeSpan = now - mPacketTransferReceivedATDateTime;
				// The same number as the last AT packet arriving within 2000 ms of it is treated
				// as a resend and dropped, and each such repeat restarts that window.
				if (timeSpan.TotalMilliseconds < 2000.0 && num == mPacketTransferReceivedATPacketNo)
				{
					mPacketTransferReceivedATDateTime = now;
					return true;
				}
				mPacketTransferReceivedATPacketNo = num;
				mPacketTransferReceivedATDateTime = now;
				if (mPacketTransferRxBuffer == null)
				{
					return false;
				}
				return mPacketTransferRxBuffer.PacketTransferRxBufferWrite(packet, packetLen);
			}
			// Payload length = frame - 8 - checksum; a 22-byte CRC32 frame yields 10 bytes, copied
			// from offset 8.
			int num2 = packetLen - PACKET_HEAD_LEN - mPacketTransferCheckSumByteLen;
			byte[] array = new byte[num2];
			Array.Copy(packet, PACKET_HEAD_LEN, array, 0, num2);
			return PacketTransferReceived(packet[6], packet[7], array, num2);
		}

		/// <summary>
		/// Only an ACK whose number equals the AT packet in flight sets the flag that the Tx thread
		/// polls; the id byte is not compared.
		/// </summary>
		private bool PacketTransferGetDatagramReceivedPacketACK(byte[] packet, int packetLen)
		{
			ushort num = (ushort)(packet[4] * 256 + packet[5]);
			if (mPacketTransferSendingATPacketNo == num)
			{
				mPacketTransferSendingATPacketIsHadAck = true;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Setting the ACK counter just before enqueueing makes PacketTransferSendPacketMake stamp
		/// the ACK with the number it answers and echo the sender's id. The empty payload gives a
		/// 12-byte frame with CRC32.
		/// </summary>
		private bool PacketTransferGetDatagramReceivedPacketSendACKToBuffer(ushort packetNo, byte id)
		{
			mPacketTransferSendingPacketNoACK = packetNo;
			return PacketTransferSendToBuffer(id, byte.MaxValue, new byte[0], 0);
		}

		private bool PacketTransferNetworkSend(byte[] packet, int packetLen)
		{
			if (mPacketTransferMutex == null)
			{
				return false;
			}
			mPacketTransferMutex.PacketTransferNetworkSendMutexLock();
			bool result = PacketTransferNetworkSendMutex(packet, packetLen);
			mPacketTransferMutex.PacketTransferNetworkSendMutexUnLock();
			return result;
		}

		private bool PacketTransferNetworkSendMutex(byte[] packet, int packetLen)
		{
			// OnSend always receives an array of exactly packetLen bytes, with a trimmed copy made
			// when the source is larger, as the packetLenMax-sized AT buffer usually is.
			if (packet.Length == packetLen)
			{
				return mNetworkManager.OnSend(packet);
			}
			byte[] array = new byte[packetLen];
			Array.Copy(packet, array, packetLen);
			return mNetworkManager.OnSend(array);
		}

		private bool PacketTransferNetworkReceived(byte[] data, int dataLen)
		{
			if (mPacketTransferMutex == null)
			{
				return false;
			}
			mPacketTransferMutex.PacketTransferNetworkReceiveMutexLock();
			bool result = PacketTransferNetworkReceivedMutex(data, dataLen);
			mPacketTransferMutex.PacketTransferNetworkReceiveMutexUnLock();
			return result;
		}

		private bool PacketTransferNetworkReceivedMutex(byte[] data, int dataLen)
		{
			return PacketTransferDatagramReceived(data, dataLen);
		}

		/// <summary>
		/// Attached to NetworkManager.DatagramReceived. The client and isStream arguments are
		/// ignored, so every sender feeds the same parser state.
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
