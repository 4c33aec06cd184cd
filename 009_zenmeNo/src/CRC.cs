namespace zenmeNo
{
    // 校验码: checksums of data[start .. start+len) for the protocol parsers and the packet transfer.
    // Data outside the array (or no array) gives 0.
    public class CRC
    {
        // CRC-32/MPEG-2 (as a microcontroller's CRC unit computes it): polynomial 0x04C11DB7, highest bit first,
        // start 0xFFFFFFFF, no final XOR. It differs from the zlib CRC-32 that the parsers name "ZLibCRC32".
        public static uint GetCRC32(byte[] data, uint start, uint len)
        {
            if (data == null || (ulong)start + len > (ulong)data.Length)
                return 0;

            uint crc = 0xFFFFFFFF;
            for (uint i = start; i < start + len; i++)
            {
                crc ^= (uint)data[i] << 24;
                for (int j = 0; j < 8; j++)
                    crc = (crc & 0x80000000) != 0 ? (crc << 1) ^ 0x04C11DB7 : crc << 1;
            }
            return crc;
        }

        // CRC-16/MODBUS (polynomial 0xA001 reflected, start 0xFFFF), the CRC-16 of the RS-485 devices.
        // Written little-endian, its low byte goes first, as Modbus sends it.
        public static ushort GetCRC16(byte[] data, uint start, uint len)
        {
            if (data == null || (ulong)start + len > (ulong)data.Length)
                return 0;

            ushort crc = 0xFFFF;
            for (uint i = start; i < start + len; i++)
            {
                crc ^= data[i];
                for (int j = 0; j < 8; j++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }

        // The same CRC-16/MODBUS with its low byte first (high half of the value): what a big-endian
        // UInt16 field reads from a frame that carries the CRC in Modbus order.
        public static ushort GetCRC16_LowFirst(byte[] data, uint start, uint len)
        {
            ushort crc = GetCRC16(data, start, len);
            return (ushort)((crc << 8) | (crc >> 8));
        }

        // CRC-8 (polynomial 0x07, highest bit first, start 0) of the first len bytes.
        public static byte MyCRC_GetCRC8(byte[] data, byte len)
        {
            if (data == null || len > data.Length)
                return 0;

            byte crc = 0;
            for (int i = 0; i < len; i++)
            {
                crc ^= data[i];
                for (int j = 0; j < 8; j++)
                    crc = (crc & 0x80) != 0 ? (byte)((crc << 1) ^ 0x07) : (byte)(crc << 1);
            }
            return crc;
        }
    }
}
