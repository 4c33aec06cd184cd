/*
 * Computes and verifies a frame's trailing checksum, chosen once by name: CRC32 (4 bytes), CRC16
 * (2 bytes) or an 8-bit byte sum (1 byte). Fill writes the checksum into the last bytes of the
 * given length. Check recomputes it over the same span and compares byte by byte, so both ends
 * must use the same name. Each algorithm covers every frame byte from index 0 up to the checksum.
 */
using zenmeNo;
using quararelThemis;
using System;
using System.Text;

namespace vallaTro
{
    public class PacketTransferCheckSum
    {
        /// <summary>
        /// Stays 0 when the name matches none of the three choices, as does mCheckSumByteLen.
        /// </summary>
        private int mCheckSumType;
        private int mCheckSumByteLen;

        public PacketTransferCheckSum(string checkSumName)
        {
            PacketTransferCheckSumInit(checkSumName);
        }

        private bool PacketTransferCheckSumInit(string checkSumName)
        {
            // Matching is case-insensitive through ToUpper, so "crc16" selects CRC16.
            if (checkSumName.ToUpper() == "CRC32")
            {
                mCheckSumType = (int)PacketTransferCheckSumEnum.PACKET_TRANSFER_CHECK_CRC32;
                mCheckSumByteLen = 4;
            }
            else if (checkSumName.ToUpper() == "CRC16")
            {
                mCheckSumType = (int)PacketTransferCheckSumEnum.PACKET_TRANSFER_CHECK_CRC16;
                mCheckSumByteLen = 2;
            }
            else if (checkSumName.ToUpper() == "SUM")
            {
                mCheckSumType = (int)PacketTransferCheckSumEnum.PACKET_TRANSFER_CHECK_SUM;
                mCheckSumByteLen = 1;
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

        /// <summary>
        /// packetLen is the full frame length, checksum bytes included; returns false when the type
        /// matches none of the three branches.
        /// </summary>
        public bool PacketTransferFillPacketDataCheckSum(ref byte[] packet, int packetLen)
        {
            if (mCheckSumType == (int)PacketTransferCheckSumEnum.PACKET_TRANSFER_CHECK_CRC32)
            {
                return PacketTransferFillPacketDataCheckSum_CRC32(ref packet, packetLen);
            }
            else if (mCheckSumType == (int)PacketTransferCheckSumEnum.PACKET_TRANSFER_CHECK_CRC16)
            {
                return PacketTransferFillPacketDataCheckSum_CRC16(ref packet, packetLen);
            }
            else if (mCheckSumType == (int)PacketTransferCheckSumEnum.PACKET_TRANSFER_CHECK_SUM)
            {
                return PacketTransferFillPacketDataCheckSum_SUM(ref packet, packetLen);
            }
            else
            {
                return false;
            }
        }

        private bool PacketTransferFillPacketDataCheckSum_CRC32(ref byte[] packet, int packetLen)
        {
            // CRC over bytes 0 through packetLen-5, stored in BitConverter's byte order, which
            // follows the host's endianness (low byte first on little-endian machines).
            byte[] data = BitConverter.GetBytes(CRC.GetCRC32(packet, 0, (uint)(packetLen - 4)));
            packet[packetLen - 4] = data[0];
            packet[packetLen - 3] = data[1];
            packet[packetLen - 2] = data[2];
            packet[packetLen - 1] = data[3];
            return true;
        }

        private bool PacketTransferFillPacketDataCheckSum_CRC16(ref byte[] packet, int packetLen)
        {
            // Only the first two bytes of the BitConverter result are written, covering bytes 0
            // through packetLen-3.
            byte[] data = BitConverter.GetBytes(CRC.GetCRC16(packet, 0, (uint)(packetLen - 2)));
            packet[packetLen - 2] = data[0];
            packet[packetLen - 1] = data[1];
            return true;
        }

        private bool PacketTransferFillPacketDataCheckSum_SUM(ref byte[] packet, int packetLen)
        {
            byte sum = 0;
            // Byte addition wraps modulo 256; for example AA + 55 + 01 = 0x100, stored as 00.
            for (int i = 0; i < packetLen - 1; i++)
            {
                sum += packet[i];
            }
            packet[packetLen - 1] = sum;
            return true;
        }

        public bool PacketTransferCheckPacketDataCheckSum(ref byte[] packet, int packetLen)
        {
            if (mCheckSumType == (int)PacketTransferCheckSumEnum.PACKET_TRANSFER_CHECK_CRC32)
            {
                return PacketTransferCheckPacketDataCheckSum_CRC32(ref packet, packetLen);
            }
            else if (mCheckSumType == (int)PacketTransferCheckSumEnum.PACKET_TRANSFER_CHECK_CRC16)
            {
                return PacketTransferCheckPacketDataCheckSum_CRC16(ref packet, packetLen);
            }
            else if (mCheckSumType == (int)PacketTransferCheckSumEnum.PACKET_TRANSFER_CHECK_SUM)
            {
                return PacketTransferCheckPacketDataCheckSum_SUM(ref packet, packetLen);
            }
            else
            {
                return false;
            }
        }

        private bool PacketTransferCheckPacketDataCheckSum_CRC32(ref byte[] packet, int packetLen)
        {
            // Recomputed exactly as the fill method does, so sender and receiver must share host
            // byte order for BitConverter to match.
            byte[] data = BitConverter.GetBytes(CRC.GetCRC32(packet, 0, (uint)(packetLen - 4)));
            if (packet[packetLen - 4] != data[0])
            {
                return false;
            }
            if (packet[packetLen - 3] != data[1])
            {
                return false;
            }
            if (packet[packetLen - 2] != data[2])
            {
                return false;
            }
            if (packet[packetLen - 1] != data[3])
            {
                return false;
            }
            return true;
        }

        private bool PacketTransferCheckPacketDataCheckSum_CRC16(ref byte[] packet, int packetLen)
        {
            byte[] data = BitConverter.GetBytes(CRC.GetCRC16(packet, 0, (uint)(packetLen - 2)));
            if (packet[packetLen - 2] != data[0])
            {
                return false;
            }
            if (packet[packetLen - 1] != data[1])
            {
                return false;
            }

            return true;
        }

        private bool PacketTransferCheckPacketDataCheckSum_SUM(ref byte[] packet, int packetLen)
        {
            // Same wrapping sum as the fill method, compared with the last byte.
            byte sum = 0;
            for (int i = 0; i < packetLen - 1; i++)
            {
                sum += packet[i];
            }
            if (packet[packetLen - 1] != sum)
            {
                return false;
            }
            return true;
        }
    }
}
