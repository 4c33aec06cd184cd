/*
 * Declares P/Invoke bindings to the native zlgcan.dll. They cover device and channel lifecycle
 * (open, init, start, reset, close), classic and FD transmit and receive, the pending-frame count,
 * and string-keyed settings through ZCAN_SetValue. The structs mirror native memory layout and are
 * copied to and from unmanaged buffers with Marshal, so field order, types and array sizes must
 * stay as they are. All functions use stdcall and return raw uint or handle values.
 */
using System.Runtime.InteropServices;

namespace Wpf.Ui.Demo.Simple.Common
{
    /// <summary>
    /// The USB-CAN(FD) adapter's native API (zlgcan.dll): the functions, constants, enums and
    /// structs the Home and Test Validation pages use.
    /// </summary>
    public static class ZLGCAN
    {
        public const uint ZCAN_USBCAN_2E_U = 21;
        public const uint ZCAN_USBCANFD_200U = 41;

        public enum ZCAN_ERR_CODE : uint
        {
            /// <summary>
            /// Callers cast results to this enum and treat only 1 as success, so any other value
            /// counts as failure.
            /// </summary>
            ZCAN_FAILED = 0,
            ZCAN_SUCCESS = 1,
        }

        public enum ZCAN_CANFD_TYPE : uint
        {
            TYPE_CAN = 0,
            TYPE_CANFD = 1,
        }

        public enum ZCAN_CANFD_Work_Mode : byte
        {
            WORK_MODE_NORMAL = 0,
            WORK_MODE_LISTEN_ONLY = 1,
        }

        /// <summary>
        /// This bit is tested in a received frame's status byte (__pad for classic frames, flags
        /// for FD) to pick out frames flagged as transmitted.
        /// </summary>
        public enum ZCAN_FRAME_STATUS : byte
        {
            FRAME_STATUS_TX = 0x20,
        }

        /// <summary>
        /// Marshals to 16 bytes: three uints followed by four single bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct ZCAN_CAN_CONFIG
        {
            public uint acc_code;
            public uint acc_mask;
            public uint reserved;
            public byte filter;
            public byte timing0;
            public byte timing1;
            public byte mode;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct ZCAN_CANFD_CONFIG
        {
            public uint acc_code;
            public uint acc_mask;
            public uint abit_timing;
            public uint dbit_timing;
            public uint brp;
            public byte filter;
            public byte mode;
            public ushort pad;
            public uint reserved;
        }

        /// <summary>
        /// Overlays the classic and FD configs at offset 0, so the union is as large as the 28-byte
        /// FD struct, and writing one member changes the other's bytes. can.mode sits at byte 15
        /// and canfd.mode at byte 21.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct ZCAN_CONFIG
        {
            [FieldOffset(0)] public ZCAN_CAN_CONFIG can;
            [FieldOffset(0)] public ZCAN_CANFD_CONFIG canfd;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct ZCAN_CHANNEL_INIT_CONFIG
        {
            /// <summary>
            /// With the 28-byte union after the uint, this struct marshals to 32 bytes.
            /// </summary>
            public uint can_type;
            public ZCAN_CONFIG config;
        }

        /// <summary>
        /// Marshals to 16 bytes: a 4-byte id, four single bytes and 8 data bytes fixed by
        /// SizeConst.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct can_frame
        {
            public uint can_id;
            public byte can_dlc;
            public byte __pad;
            public byte __res0;
            public byte __res1;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] data;
        }

        /// <summary>
        /// Marshals to 72 bytes: a 4-byte id, four single bytes and a 64-byte data array. The
        /// receive code uses len as the count of payload bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct canfd_frame
        {
            public uint can_id;
            public byte len;
            public byte flags;
            public byte __res0;
            public byte __res1;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] data;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct ZCAN_Transmit_Data
        {
            public can_frame frame;
            public uint transmit_type;
        }

        /// <summary>
        /// The ulong timestamp aligns to 8, which makes each record 24 bytes. Receive buffers are
        /// sized as multiples of this.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct ZCAN_Receive_Data
        {
            public can_frame frame;
            public ulong timestamp;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct ZCAN_TransmitFD_Data
        {
            public canfd_frame frame;
            public uint transmit_type;
        }

        /// <summary>
        /// Each record is 80 bytes: the 72-byte frame plus the 8-byte timestamp.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct ZCAN_ReceiveFD_Data
        {
            public canfd_frame frame;
            public ulong timestamp;
        }

        [DllImport("zlgcan.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ZCAN_OpenDevice(uint device_type, uint device_index, uint reserved);

        [DllImport("zlgcan.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern uint ZCAN_CloseDevice(IntPtr device_handle);

        [DllImport("zlgcan.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ZCAN_InitCAN(IntPtr device_handle, uint can_index, IntPtr pInitConfig);

        [DllImport("zlgcan.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern uint ZCAN_StartCAN(IntPtr channel_handle);

        [DllImport("zlgcan.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern uint ZCAN_ResetCAN(IntPtr channel_handle);

        [DllImport("zlgcan.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern uint ZCAN_Transmit(IntPtr channel_handle, IntPtr pTransmit, uint len);

        [DllImport("zlgcan.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern uint ZCAN_TransmitFD(IntPtr channel_handle, IntPtr pTransmit, uint len);

        [DllImport("zlgcan.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern uint ZCAN_GetReceiveNum(IntPtr channel_handle, uint type);

        [DllImport("zlgcan.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern uint ZCAN_Receive(IntPtr channel_handle, IntPtr data, uint len, int wait_time);

        [DllImport("zlgcan.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern uint ZCAN_ReceiveFD(IntPtr channel_handle, IntPtr data, uint len, int wait_time);

        /// <summary>
        /// Settings are addressed by path strings such as "0/baud_rate", and both strings are
        /// marshalled as ANSI.
        /// </summary>
        [DllImport("zlgcan.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern uint ZCAN_SetValue(IntPtr device_handle, string path, string value);
    }
}
