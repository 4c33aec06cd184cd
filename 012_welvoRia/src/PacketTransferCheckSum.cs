/*
 * Computes and verifies the trailing check value of a frame, with the algorithm chosen by name:
 * CRC32 (4 bytes), CRC16 (2 bytes) or an 8-bit byte sum (1 byte). Any other name falls back to
 * CRC32. Filling and checking follow the same rule: the value covers every byte from offset 0 up
 * to itself and occupies the last bytes of the given length.
 */
using System;
using zenmeNo;

namespace welvoRia
{
	public class PacketTransferCheckSum
	{
		/// <summary>
		/// 1 is CRC32, 2 is CRC16 and 3 is SUM; the fill and check dispatchers return false for any
		/// other value.
		/// </summary>
		private int mCheckSumType;

		private int mCheckSumByteLen;

		public PacketTransferCheckSum(string checkSumName)
		{
			PacketTransferCheckSumInit(checkSumName);
		}

		private bool PacketTransferCheckSumInit(string checkSumName)
		{
			// Names are compared after ToUpper, so "crc16" also selects CRC16.
			if (checkSumName.ToUpper() == "CRC32")
			{
				mCheckSumType = 1;
				mCheckSumByteLen = 4;
			}
			else if (checkSumName.ToUpper() == "CRC16")
			{
				mCheckSumType = 2;
				mCheckSumByteLen = 2;
			}
			else if (checkSumName.ToUpper() == "SUM")
			{
				mCheckSumType = 3;
				mCheckSumByteLen = 1;
			}
			else
			{
				mCheckSumType = 1;
				mCheckSumByteLen = 4;
			}
			return true;
		}

		private bool PacketTransferCheckSumRelese()
		{
			return true;
		}

		public int GetPacketTransferCheckSumByteLen()
		{
			return mCheckSumByteLen;
		}

		public bool PacketTransferFillPacketDataCheckSum(ref byte[] packet, int packetLen)
		{
			if (mCheckSumType == 1)
			{
				return PacketTransferFillPacketDataCheckSum_CRC32(ref packet, packetLen);
			}
			if (mCheckSumType == 2)
			{
				return PacketTransferFillPacketDataCheckSum_CRC16(ref packet, packetLen);
			}
			if (mCheckSumType == 3)
			{
				return PacketTransferFillPacketDataCheckSum_SUM(ref packet, packetLen);
			}
			return false;
		}

		private bool PacketTransferFillPacketDataCheckSum_CRC32(ref byte[] packet, int packetLen)
		{
			// BitConverter.GetBytes follows the machine byte order, so on little-endian hosts the
			// lowest CRC byte is stored first, and the check compares bytes in that same order.
			byte[] bytes = BitConverter.GetBytes(CRC.GetCRC32(packet, 0u, (uint)(packetLen - 4)));
			packet[packetLen - 4] = bytes[0];
			packet[packetLen - 3] = bytes[1];
			packet[packetLen - 2] = bytes[2];
			packet[packetLen - 1] = bytes[3];
			return true;
		}

		private bool PacketTransferFillPacketDataCheckSum_CRC16(ref byte[] packet, int packetLen)
		{
			byte[] bytes = BitConverter.GetBytes(CRC.GetCRC16(packet, 0u, (uint)(packetLen - 2)));
			packet[packetLen - 2] = bytes[0];
			packet[packetLen - 1] = bytes[1];
			return true;
		}

		private bool PacketTransferFillPacketDataCheckSum_SUM(ref byte[] packet, int packetLen)
		{
			// The addition wraps at 256; for example bytes 200 and 100 give 44.
			byte b = 0;
			for (int i = 0; i < packetLen - 1; i++)
			{
				b = (byte)(b + packet[i]);
			}
			packet[packetLen - 1] = b;
			return true;
		}

		public bool PacketTransferCheckPacketDataCheckSum(ref byte[] packet, int packetLen)
		{
			if (mCheckSumType == 1)
			{
				return PacketTransferCheckPacketDataCheckSum_CRC32(ref packet, packetLen);
			}
			if (mCheckSumType == 2)
			{
				return PacketTransferCheckPacketDataCheckSum_CRC16(ref packet, packetLen);
			}
			if (mCheckSumType == 3)
			{
				return PacketTransferCheckPacketDataCheckSum_SUM(ref packet, packetLen);
			}
			return false;
		}

		private bool PacketTransferCheckPacketDataCheckSum_CRC32(ref byte[] packet, int packetLen)
		{
			// Recomputes the CRC over the same span and compares it byte by byte with the stored
			// value.
			byte[] bytes = BitConverter.GetBytes(CRC.GetCRC32(packet, 0u, (uint)(packetLen - 4)));
			if (packet[packetLen - 4] != bytes[0])
			{
				return false;
			}
			if (packet[packetLen - 3] != bytes[1])
			{
				return false;
			}
			if (packet[packetLen - 2] != bytes[2])
			{
				return false;
			}
			if (packet[packetLen - 1] != bytes[3])
			{
				return false;
			}
			return true;
		}

		private bool PacketTransferCheckPacketDataCheckSum_CRC16(ref byte[] packet, int packetLen)
		{
			byte[] bytes = BitConverter.GetBytes(CRC.GetCRC16(packet, 0u, (uint)(packetLen - 2)));
			if (packet[packetLen - 2] != bytes[0])
			{
				return false;
			}
			if (packet[packetLen - 1] != bytes[1])
			{
				return false;
			}
			return true;
		}

		private bool PacketTransferCheckPacketDataCheckSum_SUM(ref byte[] packet, int packetLen)
		{
			// Repeats the wrapping sum used when filling and compares it with the last byte.
			byte b = 0;
			for (int i = 0; i < packetLen - 1; i++)
			{
				b = (byte)(b + packet[i]);
			}
			if (packet[packetLen - 1] != b)
			{
				return false;
			}
			return true;
		}
	}
}
