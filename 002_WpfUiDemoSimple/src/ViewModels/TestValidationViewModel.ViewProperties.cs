/*
 * Holds the test-validation view model's list-trend checks, its CAN and CAN FD transmit helpers,
 * and the bindable properties behind its view. Each send method follows the same path. It parses a
 * frame ID string with ConvertStringToNumber, passes it through MakeCanId, and marshals one or
 * more frames into a single unmanaged buffer. It then hands that buffer to the ZLGCAN transmit
 * call on chnHandle[0], and retries on chnHandle[1] only when the first call reports zero frames.
 * Most property setters raise PropertyChanged only on a real change; some also persist the value
 * to the "Test" INI section or run a refresh method. The force/moment flag setters clear competing
 * flags when one is set true.
 */
using ClosedXML.Excel;
using telnoDex;
using sriModernUI;
using renroNo;
using cyvaTro;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO.Ports;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Windows;
using System.Windows.Media.Imaging;
using Wpf.Ui.Demo.Simple.Common;
using static Wpf.Ui.Demo.Simple.Common.ZLGCAN;
using Wpf.Ui.Demo.Simple.Models;
using Wpf.Ui.Demo.Simple.Views.Control;
namespace Wpf.Ui.Demo.Simple.ViewModels
{
    public partial class TestValidationViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Returns false as soon as any element is smaller than the one before it, so equal
        /// neighbours pass: {1, 2, 2, 3} gives true, {1, 3, 2} gives false. Empty and one-element
        /// lists skip the loop and return true.
        /// </summary>
        private bool IsStrictlyIncreasing(List<double> list)
        {
            for (int i = 1; i < list.Count; i++)
            {
                if (list[i] < list[i - 1])
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Returns false as soon as any element is larger than the one before it, so the list
        /// passes only if it never rises: {5, 5, 3} gives true, {5, 6} gives false. Empty and
        /// one-element lists return true.
        /// </summary>
        private bool IsNonDecreasing(List<double> list)
        {
            for (int i = 1; i < list.Count; i++)
            {
                if (list[i] > list[i - 1])
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Compares neighbours with exact double equality, so values differing only by rounding
        /// (for example 0.1 + 0.2 against 0.3) count as different. A list holding NaN fails,
        /// because NaN never equals itself. Empty and one-element lists return true.
        /// </summary>
        private bool IsEqual(List<double> list)
        {
            for (int i = 1; i < list.Count; i++)
            {
                if (list[i] != list[i - 1])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Always returns true.
        /// </summary>
        private bool StartCanDeviece()
        {
            return true;
        }
        /// <summary>
        /// Sends one classic CAN frame with three data bytes: 0x8A followed by the low 16 bits of
        /// timeUpload, high byte first. When flag is false the two value bytes are zero. Returns
        /// true if either channel accepted the frame. Any exception, such as a frame ID that does
        /// not parse, is written to the console and yields false.
        /// </summary>
        private bool SendCanData(bool flag, uint timeUpload)
        {
            try
            {
                // mTestSendframeID is parsed as hex when it starts with "0x" and as decimal
                // otherwise. A bad or null string throws here, and the outer catch turns that into
                // a false return.
                int id = ConvertStringToNumber(mTestSendframeID);
                ZCAN_Transmit_Data transdata = new ZCAN_Transmit_Data();
                // The unmanaged buffer is allocated before the inner try so that the finally block
                // can always free it, whether or not marshalling or transmitting throws.
                IntPtr pSend = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(ZCAN_Transmit_Data)));
                uint res1 = 0;
                uint res2 = 0;

                try
                {
                    transdata.frame = new can_frame();
                    transdata.transmit_type = 0;
                    // All three flag arguments are zero, so the parsed ID goes into can_id
                    // unchanged.
                    transdata.frame.can_id = MakeCanId((uint)id, 0, 0, 0);
                    transdata.frame.can_dlc = 3;
                    // Sets bit 5 (0x20) of __pad while keeping any bits already present.
                    transdata.frame.__pad = (byte)(transdata.frame.__pad | 0x20);
                    transdata.frame.data = new byte[8];
                    if (flag)
                    {
                        // Worked example: timeUpload = 1000 (0x03E8) gives data bytes 0x8A, 0x03,
                        // 0xE8. Bits above 16 are dropped, so 70000 (0x11170) sends 0x11, 0x70.
                        transdata.frame.data[0] = (byte)0x8A;
                        transdata.frame.data[1] = (byte)((timeUpload & 0xFF00) >> 8);
                        transdata.frame.data[2] = (byte)((timeUpload & 0xFF) >> 0);
                    }
                    else
                    {
                        transdata.frame.data[0] = (byte)0x8A;
                        transdata.frame.data[1] = (byte)0x00;
                        transdata.frame.data[2] = (byte)0x00;
                    }
                    // The final argument true makes StructureToPtr release any previous contents
                    // at pSend before writing. The buffer is freshly allocated here, and the fresh
                    // bytes are copied in anyway.
                    Marshal.StructureToPtr(transdata, pSend, true);
                    // The transmit call returns the number of frames accepted. res1 is unsigned,
                    // so the "<= 0" test below is true only when it is exactly 0, and only then is
                    // chnHandle[1] tried.
                    res1 = ZLGCAN.ZCAN_Transmit(chnHandle[0], pSend, 1);
                    if (res1 <= 0)
                    {
                        res2 = ZLGCAN.ZCAN_Transmit(chnHandle[1], pSend, 1);
                    }
                    // Logs only the first channel's count, so a send that succeeded on the
                    // fallback channel still prints 0.
                    Console.WriteLine("发送 {0} 帧CAN报文", res1);
                }
                finally
                {
                    Marshal.FreeHGlobal(pSend);
                }

                // Success means at least one frame went out on either channel. When res1 is
                // non-zero, res2 stays 0 because the fallback was never attempted.
                if (res1 > 0 || res2 > 0)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return false;
        }
        /// <summary>
        /// CAN FD counterpart of SendCanData, sending the same three-byte 0x8A payload. It takes
        /// its ID from CanFdSendframeID instead of mTestSendframeID, and checks that ID first. An
        /// empty or null ID shows a Chinese or English error dialog, chosen by the current language
        /// setting, and returns false without touching the hardware.
        /// </summary>
        private bool SendCanData_FD(bool flag, uint timeUpload)
        {
            try
            {
                if (string.IsNullOrEmpty(CanFdSendframeID))
                {
                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESS)
                    {
                        new MessageBoxDialog("错误",
                        "发送帧ID不能为空").ShowDialog();
                    }
                    else
                    {
                        new MessageBoxDialog("Error",
                        "The sending frame ID cannot be empty").ShowDialog();
                    }
                    return false;
                }
                int id = ConvertStringToNumber(CanFdSendframeID);
                ZCAN_TransmitFD_Data transdata = new ZCAN_TransmitFD_Data();
                IntPtr pSend = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(ZCAN_TransmitFD_Data)));
                uint res1 = 0;
                uint res2 = 0;

                try
                {
                    transdata.frame = new canfd_frame();
                    transdata.transmit_type = 0;
                    transdata.frame.can_id = MakeCanId((uint)id, 0, 0, 0);
                    // The FD frame carries its byte count in len instead of can_dlc. Only the
                    // first three bytes of the data array are filled.
                    transdata.frame.len = 3;
                    // Sets bit 5 (0x20) of the FD frame's flags field, mirroring the __pad bit set
                    // in the classic CAN version.
                    transdata.frame.flags = (byte)(transdata.frame.flags | 0x20);
                    transdata.frame.data = new byte[8];
                    if (flag)
                    {
                        transdata.frame.data[0] = (byte)0x8A;
                        // Same split as the classic version: timeUpload = 500 (0x01F4) gives 0x8A,
                        // 0x01, 0xF4.
                        transdata.frame.data[1] = (byte)((timeUpload & 0xFF00) >> 8);
                        transdata.frame.data[2] = (byte)((timeUpload & 0xFF) >> 0);
                    }
                    else
                    {
                        transdata.frame.data[0] = (byte)0x8A;
                        transdata.frame.data[1] = (byte)0x00;
                        transdata.frame.data[2] = (byte)0x00;
                    }
                    Marshal.StructureToPtr(transdata, pSend, true);
                    // Uses the FD transmit entry point, falling back to the second channel only
                    // when the first reports zero frames.
                    res1 = ZLGCAN.ZCAN_TransmitFD(chnHandle[0], pSend, 1);
                    if (res1 <= 0)
                    {
                        res2 = ZLGCAN.ZCAN_TransmitFD(chnHandle[1], pSend, 1);
                    }
                    Console.WriteLine("发送 {0} 帧CAN报文", res1);
                }
                finally
                {
                    Marshal.FreeHGlobal(pSend);
                }

                if (res1 > 0 || res2 > 0)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Sends a text string over classic CAN by UTF-8 encoding it and splitting the bytes into
        /// 8-byte frames that all share the same ID from mTestSendframeID. Every frame goes out in
        /// a single transmit call. There is no empty-ID check here, so a blank ID simply fails to
        /// parse and returns false through the catch.
        /// </summary>
        private bool SendCanFdData(string dataStr)
        {
            try
            {
                int id = ConvertStringToNumber(mTestSendframeID);
                // UTF-8 is multibyte for non-ASCII characters, so one Chinese character takes
                // three bytes. A character can therefore be split across two frames.
                byte[] data = Encoding.UTF8.GetBytes(dataStr);
                int maxChunkSize = 8;
                // Worked example: a 20-byte payload gives ceil(20 / 8) = 3 frames, with lengths 8,
                // 8 and 4. An empty string gives zero frames and a zero-size buffer, so zero
                // frames are requested.
                int numberOfChunks = (int)Math.Ceiling((double)data.Length / maxChunkSize);
                ZCAN_Transmit_Data[] transdata = new ZCAN_Transmit_Data[numberOfChunks];

                // One contiguous buffer holds every frame back to back. Frame i starts at i times
                // the struct size, which is the array layout the transmit call reads when given a
                // count.
                IntPtr pSend = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(ZCAN_Transmit_Data)) * numberOfChunks);
                uint res1 = 0;
                uint res2 = 0;
                try
                {

                // 构造CAN数据发送帧
                for (int i = 0; i < numberOfChunks; i++)
                {
                    transdata[i].frame = new can_frame();
                    transdata[i].transmit_type = 0;
                    transdata[i].frame.can_id = MakeCanId((uint)id, 0, 0, 0);
                    int offset = i * maxChunkSize;
                    // Only the last chunk can be short. For 20 bytes, chunk 2 starts at offset 16
                    // and takes Math.Min(8, 4) = 4 bytes.
                    int chunkSize = Math.Min(maxChunkSize, data.Length - offset);
                    transdata[i].frame.can_dlc = (byte)chunkSize;
                    // Sets bit 5 of __pad on every chunk, the same bit the single-frame sender
                    // sets with 0x20.
                    transdata[i].frame.__pad |= (byte)(1 << 5);

                    // The array is always 8 bytes long, so bytes past chunkSize stay zero when the
                    // frame is marshalled.
                    transdata[i].frame.data = new byte[8];
                    for (int j = 0; j < chunkSize; j++)
                    {
                        transdata[i].frame.data[j] = data[offset + j];
                    }

                    // Pointer arithmetic on IntPtr places frame i at its offset. StructureToPtr
                    // copies the frame, so transdata[i] is not used after this.
                    Marshal.StructureToPtr(transdata[i], pSend + (i * Marshal.SizeOf(typeof(ZCAN_Transmit_Data))), true);
                }

                // 发送CAN数据报文
                res1 = ZLGCAN.ZCAN_Transmit(chnHandle[0], pSend, (uint)numberOfChunks);

                if (res1 <= 0)
                {
                    res2 = ZLGCAN.ZCAN_Transmit(chnHandle[1], pSend, (uint)numberOfChunks);
                }
                }
                finally
                {
                    Marshal.FreeHGlobal(pSend);
                }

                // Any non-zero count from either channel counts as success, even when fewer than
                // numberOfChunks frames were accepted.
                if (res1 <= 0 && res2 <= 0)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            return false;
        }
        /// <summary>
        /// CAN FD version of SendCanFdData. It uses CanFdSendframeID, shows the same localized
        /// dialog on an empty ID, and packs the UTF-8 bytes into frames of up to 64 bytes instead
        /// of 8.
        /// </summary>
        private bool SendCanFdData_FD(string dataStr)
        {
            try
            {
                if (string.IsNullOrEmpty(CanFdSendframeID))
                {
                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESS)
                    {
                        new MessageBoxDialog("错误",
                        "发送帧ID不能为空").ShowDialog();
                    }
                    else
                    {
                        new MessageBoxDialog("Error",
                        "The sending frame ID cannot be empty").ShowDialog();
                    }
                    return false;
                }
                int id = ConvertStringToNumber(CanFdSendframeID);
                byte[] data = Encoding.UTF8.GetBytes(dataStr);
                int maxChunkSize = 64;
                // Worked example: 100 bytes gives ceil(100 / 64) = 2 frames, carrying 64 and 36
                // bytes.
                int numberOfChunks = (int)Math.Ceiling((double)data.Length / maxChunkSize);
                ZCAN_TransmitFD_Data[] transdata = new ZCAN_TransmitFD_Data[numberOfChunks];

                IntPtr pSend = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(ZCAN_TransmitFD_Data)) * numberOfChunks);
                uint res1 = 0;
                uint res2 = 0;
                try
                {

                // 构造CAN数据发送帧
                for (int i = 0; i < numberOfChunks; i++)
                {
                    transdata[i].frame = new canfd_frame();
                    transdata[i].transmit_type = 0;
                    transdata[i].frame.can_id = MakeCanId((uint)id, 0, 0, 0);
                    int offset = i * maxChunkSize;
                    int chunkSize = Math.Min(maxChunkSize, data.Length - offset);
                    // The actual chunk length is stored in len, not padded to a fixed size.
                    transdata[i].frame.len = (byte)chunkSize;
                    // Sets bit 1 (0x02) of flags on each FD frame, not the 0x20 bit that
                    // SendCanData_FD sets.
                    transdata[i].frame.flags |= (byte)(1 << 1);
                    // The 64-byte array holds a full FD payload. Unused trailing bytes stay zero.
                    transdata[i].frame.data = new byte[64];
                    for (int j = 0; j < chunkSize; j++)
                    {
                        transdata[i].frame.data[j] = data[offset + j];
                    }

                    Marshal.StructureToPtr(transdata[i], pSend + (i * Marshal.SizeOf(typeof(ZCAN_TransmitFD_Data))), true);
                }

                // 发送CAN数据报文
                res1 = ZLGCAN.ZCAN_TransmitFD(chnHandle[0], pSend, (uint)numberOfChunks);

                if (res1 <= 0)
                {
                    res2 = ZLGCAN.ZCAN_TransmitFD(chnHandle[1], pSend, (uint)numberOfChunks);
                }
                }
                finally
                {
                    Marshal.FreeHGlobal(pSend);
                }

                if (res1 <= 0 && res2 <= 0)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            return false;
        }
        /// <summary>
        /// Returns id with the flag bits ORed in: eff sets bit 31, rtr sets bit 30, and err sets
        /// bit 29. Any non-zero int counts as set. Example: id 0x123 with eff = 1 gives 0x80000123.
        /// The callers here pass zeros, so the ID comes back unchanged. Bits already set at 29 to
        /// 31 in id are kept.
        /// </summary>
        private static uint MakeCanId(uint id, int eff, int rtr, int err)
        {
            uint res = id;
            uint bEff = Convert.ToBoolean(eff) ? (uint)1 : 0;
            uint bRtr = Convert.ToBoolean(rtr) ? (uint)1 : 0;
            uint bErr = Convert.ToBoolean(err) ? (uint)1 : 0;
            res = res | (bEff << 31) | (bRtr << 30) | (bErr << 29);
            return res;
        }
        /// <summary>
        /// Trims the input, then parses it as hex when it starts with "0x" (in any letter case) and
        /// as decimal otherwise. So "0x1A" and " 0X1a " both give 26, and "100" gives 100. Convert
        /// throws FormatException on bad digits and OverflowException when the value does not fit.
        /// A null input throws at Trim. Eight-digit hex with the top bit set comes back negative,
        /// for example 0xFFFFFFFF becomes -1, and the (uint) casts in the senders turn it back into
        /// the original bit pattern.
        /// </summary>
        public int ConvertStringToNumber(string input)
        {
            input = input.Trim();
            if (input.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                return Convert.ToInt32(input.Substring(2), 16);
            }
            else
            {
                return Convert.ToInt32(input, 10);
            }
        }
        /// <summary>
        /// Null is ignored so the current record stays selected. There is no equality check, so
        /// assigning the same record again reruns SwitchRecord. SwitchRecord runs before the change
        /// notification, so bound views see the switched state.
        /// </summary>
        public TestRecordModel SelectTestRecordModel
        {
            get => _SelectTestRecordModel; set
            {
                if (value != null)
                {
                    _SelectTestRecordModel = value;
                    SwitchRecord(value);
                    OnPropertyChanged(nameof(SelectTestRecordModel));
                }
            }
        }

        /// <summary>
        /// Raises PropertyChanged on every assignment, even for the same bitmap, which lets the
        /// view refresh after the source is reassigned. The other three image properties below
        /// behave the same way.
        /// </summary>
        public BitmapSource ImageSourceNoise
        {
            get { return _imageSourceNoise; }
            set
            {
                _imageSourceNoise = value;
                OnPropertyChanged(nameof(ImageSourceNoise));
            }
        }
        public BitmapSource ImageSourceZeroValue
        {
            get { return _imageSourceZeroValue; }
            set
            {
                _imageSourceZeroValue = value;
                OnPropertyChanged(nameof(ImageSourceZeroValue));
            }
        }
        public BitmapSource ImageSourceKeepLoading
        {
            get { return _imageSourceKeepLoading; }
            set
            {
                _imageSourceKeepLoading = value;
                OnPropertyChanged(nameof(ImageSourceKeepLoading));
            }
        }
        public BitmapSource ImageSourceTemperature
        {
            get { return _imageSourceTemperature; }
            set
            {
                _imageSourceTemperature = value;
                OnPropertyChanged(nameof(ImageSourceTemperature));
            }
        }
        public int SelectedTabIndex
        {
            get { return _selectedTabIndex; }
            set
            {
                // Only an actual index change notifies, so assigning the current tab again does
                // nothing.
                if (_selectedTabIndex != value)
                {
                    _selectedTabIndex = value;
                    OnPropertyChanged(nameof(SelectedTabIndex));
                }
            }
        }
        public bool IsEnableTextBox
        {
            get { return _IsEnableTextBox; }
            set
            {
                if (_IsEnableTextBox != value)
                {
                    _IsEnableTextBox = value;
                    OnPropertyChanged(nameof(IsEnableTextBox));
                }
            }
        }

        public bool IsEnableDiretion
        {
            get { return _IsEnableDiretion; }
            set
            {
                // Compares through the getter, which returns the backing field, so this behaves
                // the same as comparing _IsEnableDiretion directly.
                if (IsEnableDiretion != value)
                {
                    _IsEnableDiretion = value;
                    OnPropertyChanged(nameof(IsEnableDiretion));
                }
            }
        }

        public CommunicateScreenshotModel SelectImage
        {
            get { return _SelectImage; }
            set
            {
                // Reference comparison of model objects: a different instance with identical
                // contents still counts as a change.
                if (_SelectImage != value)
                {
                    _SelectImage = value;
                    OnPropertyChanged(nameof(SelectImage));
                }
            }
        }

        public CommunicateScreenshotModel SelectDiretionImage
        {
            get { return _SelectDiretionImage; }
            set
            {
                if (SelectDiretionImage != value)
                {
                    _SelectDiretionImage = value;
                    OnPropertyChanged(nameof(SelectDiretionImage));
                }
            }
        }

        /// <summary>
        /// Private auto-properties serve as backing stores for the button caption properties.
        /// Writing them directly skips the change notification.
        /// </summary>
        private string _BtnNoiseText { get; set; }
        public string BtnNoiseText
        {
            get { return _BtnNoiseText; }
            set
            {
                if (BtnNoiseText != value)
                {
                    _BtnNoiseText = value;
                    OnPropertyChanged(nameof(BtnNoiseText));
                }
            }
        }

        private string _BtnCommunicateText { get; set; }
        public string BtnCommunicateText
        {
            get { return _BtnCommunicateText; }
            set
            {
                if (BtnCommunicateText != value)
                {
                    _BtnCommunicateText = value;
                    OnPropertyChanged(nameof(BtnCommunicateText));
                }
            }
        }
        private string _BtnZeroText { get; set; }
        public string BtnZeroText
        {
            get { return _BtnZeroText; }
            set
            {
                if (BtnZeroText != value)
                {
                    _BtnZeroText = value;
                    OnPropertyChanged(nameof(BtnZeroText));
                }
            }
        }
        private string _BtnIncreaseWeightBeforText { get; set; }
        public string BtnIncreaseWeightBeforText
        {
            get { return _BtnIncreaseWeightBeforText; }
            set
            {
                if (BtnIncreaseWeightBeforText != value)
                {
                    _BtnIncreaseWeightBeforText = value;
                    OnPropertyChanged(nameof(BtnIncreaseWeightBeforText));
                }
            }
        }
        private string _BtnIncreaseWeightAfterText { get; set; }
        public string BtnIncreaseWeightAfterText
        {
            get { return _BtnIncreaseWeightAfterText; }
            set
            {
                if (BtnIncreaseWeightAfterText != value)
                {
                    _BtnIncreaseWeightAfterText = value;
                    OnPropertyChanged(nameof(BtnIncreaseWeightAfterText));
                }
            }
        }

        private string _BtnDriftText { get; set; }
        public string BtnDriftText
        {
            get { return _BtnDriftText; }
            set
            {
                if (BtnDriftText != value)
                {
                    _BtnDriftText = value;
                    OnPropertyChanged(nameof(BtnDriftText));
                }
            }
        }

        private string _BtnDiretionText { get; set; }
        public string BtnDiretionText
        {
            get { return _BtnDiretionText; }
            set
            {
                if (BtnDiretionText != value)
                {
                    _BtnDiretionText = value;
                    OnPropertyChanged(nameof(BtnDiretionText));
                }
            }
        }

        private string _BtnTemperatureText { get; set; }
        public string BtnTemperatureText
        {
            get { return _BtnTemperatureText; }
            set
            {
                if (BtnTemperatureText != value)
                {
                    _BtnTemperatureText = value;
                    OnPropertyChanged(nameof(BtnTemperatureText));
                }
            }
        }
        private string _BtnKeepLoadingText { get; set; }
        public string BtnKeepLoadingText
        {
            get { return _BtnKeepLoadingText; }
            set
            {
                if (BtnKeepLoadingText != value)
                {
                    _BtnKeepLoadingText = value;
                    OnPropertyChanged(nameof(BtnKeepLoadingText));
                }
            }
        }
        private string _BtnAutoText { get; set; }
        public string BtnAutoText
        {
            get { return _BtnAutoText; }
            set
            {
                if (BtnAutoText != value)
                {
                    _BtnAutoText = value;
                    OnPropertyChanged(nameof(BtnAutoText));
                }
            }
        }
        /// <summary>
        /// Setting one of FXWeight, FYWeight, FZWeight, MXWeight, MYWeight or MZWeight to true sets
        /// the other five to false through their own setters. Each one that was true raises its own
        /// notification, which happens before this property's notification. Those nested calls do
        /// not cascade, because setting a flag false clears nothing. Setting a flag false selects
        /// no replacement, so all six can be false at once. The backing properties are public, and
        /// writing them directly skips both the clearing and the notifications.
        /// </summary>
        public bool _FXWeight { get; set; }
        public bool FXWeight
        {
            get { return _FXWeight; }
            set
            {
                if (FXWeight != value)
                {
                    _FXWeight = value;
                    // Only the true case clears the others, which is what keeps at most one of the
                    // six flags set through these setters.
                    if (value)
                    {
                        FYWeight = false;
                        FZWeight = false;
                        MXWeight = false;
                        MYWeight = false;
                        MZWeight = false;
                    }
                    OnPropertyChanged(nameof(FXWeight));
                }
            }
        }
        public bool _FYWeight { get; set; }
        public bool FYWeight
        {
            get { return _FYWeight; }
            set
            {
                if (FYWeight != value)
                {
                    _FYWeight = value;
                    if (value)
                    {
                        FXWeight = false;
                        FZWeight = false;
                        MXWeight = false;
                        MYWeight = false;
                        MZWeight = false;
                    }
                    OnPropertyChanged(nameof(FYWeight));
                }
            }
        }
        public bool _FZWeight { get; set; }
        public bool FZWeight
        {
            get { return _FZWeight; }
            set
            {
                if (FZWeight != value)
                {
                    _FZWeight = value;
                    if (value)
                    {
                        FXWeight = false;
                        FYWeight = false;
                        MXWeight = false;
                        MYWeight = false;
                        MZWeight = false;
                    }
                    OnPropertyChanged(nameof(FZWeight));
                }
            }
        }
        public bool _MXWeight { get; set; }
        public bool MXWeight
        {
            get { return _MXWeight; }
            set
            {
                if (MXWeight != value)
                {
                    _MXWeight = value;
                    if (value)
                    {
                        FXWeight = false;
                        FYWeight = false;
                        FZWeight = false;
                        MYWeight = false;
                        MZWeight = false;
                    }
                    OnPropertyChanged(nameof(MXWeight));
                }
            }
        }
        public bool _MYWeight { get; set; }
        public bool MYWeight
        {
            get { return _MYWeight; }
            set
            {
                if (MYWeight != value)
                {
                    _MYWeight = value;
                    if (value)
                    {
                        FXWeight = false;
                        FYWeight = false;
                        FZWeight = false;
                        MXWeight = false;
                        MZWeight = false;
                    }
                    OnPropertyChanged(nameof(MYWeight));
                }
            }
        }
        public bool _MZWeight { get; set; }
        public bool MZWeight
        {
            get { return _MZWeight; }
            set
            {
                if (MZWeight != value)
                {
                    _MZWeight = value;
                    if (value)
                    {
                        FXWeight = false;
                        FYWeight = false;
                        FZWeight = false;
                        MXWeight = false;
                        MYWeight = false;
                    }
                    OnPropertyChanged(nameof(MZWeight));
                }
            }
        }
        /// <summary>
        /// Positive and negative directions for each axis form a pair. Setting one side true sets
        /// its partner false through the partner's setter, so the partner also notifies. Both sides
        /// may be false at once, and writing the public backing property skips the pairing.
        /// </summary>
        public bool _FXPositive { get; set; }
        public bool FXPositive
        {
            get { return _FXPositive; }
            set
            {
                if (FXPositive != value)
                {
                    _FXPositive = value;
                    if (value)
                    {
                        FXNegative = false;
                    }
                    OnPropertyChanged(nameof(FXPositive));
                }
            }
        }
        public bool _FXNegative { get; set; }
        public bool FXNegative
        {
            get { return _FXNegative; }
            set
            {
                if (FXNegative != value)
                {
                    _FXNegative = value;
                    if (value)
                    {
                        FXPositive = false;
                    }
                    OnPropertyChanged(nameof(FXNegative));
                }
            }
        }
        public bool _FYPositive { get; set; }
        public bool FYPositive
        {
            get { return _FYPositive; }
            set
            {
                if (FYPositive != value)
                {
                    _FYPositive = value;
                    if (value)
                    {
                        FYNegative = false;
                    }
                    OnPropertyChanged(nameof(FYPositive));
                }
            }
        }
        public bool _FYNegative { get; set; }
        public bool FYNegative
        {
            get { return _FYNegative; }
            set
            {
                if (FYNegative != value)
                {
                    _FYNegative = value;
                    if (value)
                    {
                        FYPositive = false;
                    }
                    OnPropertyChanged(nameof(FYNegative));
                }
            }
        }
        public bool _FZPositive { get; set; }
        public bool FZPositive
        {
            get { return _FZPositive; }
            set
            {
                if (FZPositive != value)
                {
                    _FZPositive = value;
                    if (value)
                    {
                        FZNegative = false;
                    }
                    OnPropertyChanged(nameof(FZPositive));
                }
            }
        }
        public bool _FZNegative { get; set; }
        public bool FZNegative
        {
            get { return _FZNegative; }
            set
            {
                if (FZNegative != value)
                {
                    _FZNegative = value;
                    if (value)
                    {
                        FZPositive = false;
                    }
                    OnPropertyChanged(nameof(FZNegative));
                }
            }
        }
        /// <summary>
        /// MX, MY and MZ list Negative before Positive, but they follow the same pairing rule as
        /// the force axes.
        /// </summary>
        public bool _MXNegative { get; set; }
        public bool MXNegative
        {
            get { return _MXNegative; }
            set
            {
                if (MXNegative != value)
                {
                    _MXNegative = value;
                    if (value)
                    {
                        MXPositive = false;
                    }
                    OnPropertyChanged(nameof(MXNegative));
                }
            }
        }
        public bool _MXPositive { get; set; }
        public bool MXPositive
        {
            get { return _MXPositive; }
            set
            {
                if (MXPositive != value)
                {
                    _MXPositive = value;
                    if (value)
                    {
                        MXNegative = false;
                    }
                    OnPropertyChanged(nameof(MXPositive));
                }
            }
        }
        public bool _MYNegative { get; set; }
        public bool MYNegative
        {
            get { return _MYNegative; }
            set
            {
                if (MYNegative != value)
                {
                    _MYNegative = value;
                    if (value)
                    {
                        MYPositive = false;
                    }
                    OnPropertyChanged(nameof(MYNegative));
                }
            }
        }
        public bool _MYPositive { get; set; }
        public bool MYPositive
        {
            get { return _MYPositive; }
            set
            {
                if (MYPositive != value)
                {
                    _MYPositive = value;
                    if (value)
                    {
                        MYNegative = false;
                    }
                    OnPropertyChanged(nameof(MYPositive));
                }
            }
        }
        public bool _MZNegative { get; set; }
        public bool MZNegative
        {
            get { return _MZNegative; }
            set
            {
                if (MZNegative != value)
                {
                    _MZNegative = value;
                    if (value)
                    {
                        MZPositive = false;
                    }
                    OnPropertyChanged(nameof(MZNegative));
                }
            }
        }
        public bool _MZPositive { get; set; }
        public bool MZPositive
        {
            get { return _MZPositive; }
            set
            {
                if (MZPositive != value)
                {
                    _MZPositive = value;
                    if (value)
                    {
                        MZNegative = false;
                    }
                    OnPropertyChanged(nameof(MZPositive));
                }
            }
        }

        /// <summary>
        /// A change writes the new port name to the "Test" section of the INI file before
        /// notifying, so the choice is stored immediately. Reassigning the same value writes
        /// nothing. The serial settings below persist the same way under their own keys.
        /// </summary>
        public string SelectedCOM
        {
            get { return _selectedCOM; }
            set
            {
                if (_selectedCOM != value)
                {
                    _selectedCOM = value;
                    mIniParserHelper.WriteString("Test", "SelectedCOM", _selectedCOM);
                    OnPropertyChanged(nameof(SelectedCOM));
                }
            }
        }
        public string SelectBaudRate
        {
            get { return _SelectBaudRate; }
            set
            {
                if (SelectBaudRate != value)
                {
                    _SelectBaudRate = value;
                    mIniParserHelper.WriteString("Test", "SelectBaudRate", _SelectBaudRate);
                    OnPropertyChanged(nameof(SelectBaudRate));
                }
            }
        }
        public string SelectParityBit
        {
            get { return _SelectParityBit; }
            set
            {
                if (SelectParityBit != value)
                {
                    _SelectParityBit = value;
                    mIniParserHelper.WriteString("Test", "SelectParityBit", _SelectParityBit);
                    OnPropertyChanged(nameof(SelectParityBit));
                }
            }
        }
        public string SelectSB
        {
            get { return _SelectSB; }
            set
            {
                if (SelectSB != value)
                {
                    _SelectSB = value;
                    mIniParserHelper.WriteString("Test", "SelectSB", _SelectSB);
                    OnPropertyChanged(nameof(SelectSB));
                }
            }
        }
        public string SelectDB
        {
            get { return _SelectDB; }
            set
            {
                if (SelectDB != value)
                {
                    _SelectDB = value;
                    mIniParserHelper.WriteString("Test", "SelectDB", _SelectDB);
                    OnPropertyChanged(nameof(SelectDB));
                }
            }
        }
        public bool IsEnableCommunicate
        {
            get { return _IsEnableCommunicate; }
            set
            {
                if (IsEnableCommunicate != value)
                {
                    _IsEnableCommunicate = value;
                    OnPropertyChanged(nameof(IsEnableCommunicate));
                }
            }
        }
        /// <summary>
        /// Persisted through WriteBool on each real change. Assigning the same value again neither
        /// writes nor notifies.
        /// </summary>
        public bool AutoSave
        {
            get { return _AutoSave; }
            set
            {
                if (AutoSave != value)
                {
                    _AutoSave = value;
                    mIniParserHelper.WriteBool("Test", "AutoSave", _AutoSave);
                    OnPropertyChanged(nameof(AutoSave));
                }
            }
        }
        public bool KeepLoadingAutoSave
        {
            get { return _KeepLoadingAutoSave; }
            set
            {
                if (KeepLoadingAutoSave != value)
                {
                    _KeepLoadingAutoSave = value;
                    mIniParserHelper.WriteBool("Test", "KeepLoadingAutoSave", _KeepLoadingAutoSave);
                    OnPropertyChanged(nameof(KeepLoadingAutoSave));
                }
            }
        }
        public string ConnectText
        {
            get { return _ConnectText; }
            set
            {
                if (ConnectText != value)
                {
                    _ConnectText = value;
                    OnPropertyChanged(nameof(ConnectText));
                }
            }
        }
        /// <summary>
        /// There is no change check, so every assignment, including the same index, reruns
        /// UpdateIncreaseWeightIndexUI before notifying.
        /// </summary>
        public int SelectIncreaseWeightIndex
        {
            get { return _SelectIncreaseWeightIndex; }
            set
            {
                _SelectIncreaseWeightIndex = value;
                UpdateIncreaseWeightIndexUI(_SelectIncreaseWeightIndex);
                OnPropertyChanged(nameof(SelectIncreaseWeightIndex));
            }
        }
        /// <summary>
        /// Like SelectIncreaseWeightIndex, every assignment reruns UpdateTemperatureIndexUI, even
        /// when the index is unchanged.
        /// </summary>
        public int SelectTemperatureIndex
        {
            get { return _SelectTemperatureIndex; }
            set
            {
                _SelectTemperatureIndex = value;
                UpdateTemperatureIndexUI(_SelectTemperatureIndex);
                OnPropertyChanged(nameof(SelectTemperatureIndex));
            }
        }
        public double FullScale
        {
            get { return _FullScale; }
            set
            {
                // The double comparison uses !=, so assigning NaN always counts as a change and
                // raises PropertyChanged each time. The error and weight values below compare the
                // same way.
                if (FullScale != value)
                {
                    _FullScale = value;
                    OnPropertyChanged(nameof(FullScale));
                }
            }
        }
        public double LoadingError
        {
            get { return _LoadingError; }
            set
            {
                if (LoadingError != value)
                {
                    _LoadingError = value;
                    OnPropertyChanged(nameof(LoadingError));
                }
            }
        }

        public double FullScaleError
        {
            get { return _FullScaleError; }
            set
            {
                if (FullScaleError != value)
                {
                    _FullScaleError = value;
                    OnPropertyChanged(nameof(FullScaleError));
                }
            }
        }
        public double SelfError
        {
            get { return _SelfError; }
            set
            {
                if (SelfError != value)
                {
                    _SelfError = value;
                    OnPropertyChanged(nameof(SelfError));
                }
            }
        }

        public double ActualWeight
        {
            get { return _ActualWeight; }
            set
            {
                if (ActualWeight != value)
                {
                    _ActualWeight = value;
                    OnPropertyChanged(nameof(ActualWeight));
                }
            }
        }


        public string SendText
        {
            get { return _SendText; }
            set
            {
                if (SendText != value)
                {
                    _SendText = value;
                    OnPropertyChanged(nameof(SendText));
                }
            }
        }
        public string ReceiveText
        {
            get { return _ReceiveText; }
            set
            {
                if (ReceiveText != value)
                {
                    _ReceiveText = value;
                    OnPropertyChanged(nameof(ReceiveText));
                }
            }
        }

        /// <summary>
        /// Notifies on every assignment without comparing, so reassigning the same DataTable
        /// instance still makes bound grids re-read it.
        /// </summary>
        public DataTable DataTable
        {
            get { return _dataTable; }

            set
            {
                _dataTable = value;
                OnPropertyChanged(nameof(DataTable));
            }
        }

        public string NotesText
        {
            get { return _NotesText; }
            set
            {
                if (NotesText != value)
                {
                    _NotesText = value;
                    OnPropertyChanged(nameof(NotesText));
                }
            }
        }

        /// <summary>
        /// Each auto-test switch is written to the "Test" INI section under its own property name
        /// on every real change. This makes the selection survive restarts, provided the values are
        /// read back elsewhere.
        /// </summary>
        public bool IsNoiseAutoTest
        {
            get { return _IsNoiseAutoTest; }
            set
            {
                if (IsNoiseAutoTest != value)
                {
                    _IsNoiseAutoTest = value;
                    mIniParserHelper.WriteBool("Test", "IsNoiseAutoTest", _IsNoiseAutoTest);
                    OnPropertyChanged(nameof(IsNoiseAutoTest));
                }
            }
        }
        public bool IsZeroAutoTest
        {
            get { return _IsZeroAutoTest; }
            set
            {
                if (IsZeroAutoTest != value)
                {
                    _IsZeroAutoTest = value;
                    mIniParserHelper.WriteBool("Test", "IsZeroAutoTest", _IsZeroAutoTest);
                    OnPropertyChanged(nameof(IsZeroAutoTest));
                }
            }
        }
        public bool IsTemperatureAutoTest
        {
            get { return _IsTemperatureAutoTest; }
            set
            {
                if (IsTemperatureAutoTest != value)
                {
                    _IsTemperatureAutoTest = value;
                    mIniParserHelper.WriteBool("Test", "IsTemperatureAutoTest", _IsTemperatureAutoTest);
                    OnPropertyChanged(nameof(IsTemperatureAutoTest));
                }
            }
        }
        public bool IsCommunicateAutoTest
        {
            get { return _IsCommunicateAutoTest; }
            set
            {
                if (IsCommunicateAutoTest != value)
                {
                    _IsCommunicateAutoTest = value;
                    mIniParserHelper.WriteBool("Test", "IsCommunicateAutoTest", _IsCommunicateAutoTest);
                    OnPropertyChanged(nameof(IsCommunicateAutoTest));
                }
            }
        }
        public bool IsKeepLoadingAutoTest
        {
            get { return _IsKeepLoadingAutoTest; }
            set
            {
                if (IsKeepLoadingAutoTest != value)
                {
                    _IsKeepLoadingAutoTest = value;
                    mIniParserHelper.WriteBool("Test", "IsKeepLoadingAutoTest", _IsKeepLoadingAutoTest);
                    OnPropertyChanged(nameof(IsKeepLoadingAutoTest));
                }
            }
        }

        public CommunicateItemViewModel SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // Null and the item already selected are both ignored, so the selection cannot be
                // cleared through this setter. Notification happens first, and UpdateDetailContent
                // then runs for the new item.
                if (_selectedItem != value && value != null)
                {
                    _selectedItem = value;
                    OnPropertyChanged(nameof(SelectedItem));
                    UpdateDetailContent();
                }
            }
        }
        public CommunicateItemViewModel SelectedProtolItem
        {
            get { return _selectedProtolItem; }
            set
            {
                // Unlike SelectedItem, this setter accepts null, so UpdateProtolContent can run
                // with no protocol item selected.
                if (_selectedProtolItem != value)
                {
                    _selectedProtolItem = value;
                    OnPropertyChanged(nameof(SelectedProtolItem));
                    UpdateProtolContent();
                }
            }
        }
    }
}
