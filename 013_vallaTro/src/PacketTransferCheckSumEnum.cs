namespace quararelThemis
{
    // 校验方式: the checksum kinds of the packet transfer frame.
    public enum PacketTransferCheckSumEnum : int
    {
        PACKET_TRANSFER_CHECK_CRC32 = 1,
        PACKET_TRANSFER_CHECK_CRC16 = 2,
        PACKET_TRANSFER_CHECK_SUM = 3
    }
}
