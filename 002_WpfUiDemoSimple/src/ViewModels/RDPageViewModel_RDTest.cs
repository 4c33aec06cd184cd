/*
 * Sends outgoing data over the link chosen by SelectCommunicate: modes 0 and 1 go through
 * mDASModule, mode 3 through classic CAN frames of up to 8 bytes, mode 4 through CAN FD frames of
 * up to 64 bytes, and mode 2 through mTCPServerSOEM with a slave-id prefix. SendCommand is the
 * entry point for typed text, SendConfigData reuses two of the same paths, and the two timeUpload
 * senders build a fixed three-byte frame. Each CAN sender tries chnHandle[0] first and tries
 * chnHandle[1] only when the first channel reports zero frames. On mode 2, a DCPM command is
 * handed to a background thread. That thread sends twelve sub-commands, then rebuilds the replies
 * gathered in mIsEthercatDcpm into one response for ReceiveText.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Wpf.Ui.Demo.Simple.Common;
using Wpf.Ui.Demo.Simple.Models;
using sriModernUI;
using Application = System.Windows.Application;
using Wpf.Ui.Demo.Simple.Views.Control;
using System.Threading;
using System.Windows.Threading;

namespace Wpf.Ui.Demo.Simple.ViewModels
{
    public partial class RDPageViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Builds one classic CAN frame with three data bytes and transmits it. Returns true if
        /// either channel accepted it. Returns false on an empty ID, on zero frames sent, or on any
        /// exception, which is swallowed. With flag set, bytes 1 and 2 carry the low 16 bits of
        /// timeUpload, high byte first: 0x1234 gives 8A 12 34, while 70000 (0x11170) gives 8A 11 70
        /// because bits above 16 are dropped.
        /// </summary>
        private bool SendCanData(bool flag, uint timeUpload)
        {
            try
            {
                // The dialog follows the current UI language, and the method returns before any
                // unmanaged memory is allocated.
                if (string.IsNullOrEmpty(SendframeID))
                {
                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                        new MessageBoxDialog("错误", "发送帧ID不能为空").ShowDialog();
                    else
                        new MessageBoxDialog("Error", "The sending frame ID cannot be empty").ShowDialog();
                    return false;
                }
                // The converted ID goes to MakeCanId with all three flag arguments zero, so the
                // frame ID equals the converted value unchanged.
                int canId = ConvertStringToNumber(SendframeID);

                ZLGCAN.ZCAN_Transmit_Data ZCAN_Transmit_data = new ZLGCAN.ZCAN_Transmit_Data();
                // The buffer holds exactly one transmit struct and is released in the finally
                // block, so it is freed even when marshalling or the transmit call throws.
                IntPtr m_pSend = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(ZLGCAN.ZCAN_Transmit_Data)));
                UInt32 Retwrite = 0;
                UInt32 Retwrite1 = 0;

                try
                {
                    ZCAN_Transmit_data.frame = new ZLGCAN.can_frame();
                    ZCAN_Transmit_data.transmit_type = 0;

                    ZCAN_Transmit_data.frame.can_id = MakeCanId((uint)canId, 0, 0, 0);
                    ZCAN_Transmit_data.frame.can_dlc = 0x3;
                    ZCAN_Transmit_data.frame.__pad |= 0x20;
                    // The array is 8 bytes long, but only the first three bytes are sent because
                    // can_dlc is 3.
                    ZCAN_Transmit_data.frame.data = new byte[8];

                    if (flag)
                    {
                        ZCAN_Transmit_data.frame.data[0] = 0x8A;
                        ZCAN_Transmit_data.frame.data[1] = (byte)((timeUpload & 0xff00) >> 8);
                        ZCAN_Transmit_data.frame.data[2] = (byte)(timeUpload & 0xff);
                    }
                    else
                    {
                        ZCAN_Transmit_data.frame.data[0] = 0x8A;
                        ZCAN_Transmit_data.frame.data[1] = 0x00;
                        ZCAN_Transmit_data.frame.data[2] = 0x00;
                    }

                    // The driver reads the frame from the unmanaged pointer, so the filled struct,
                    // including its data array, must be copied there before the transmit call.
                    Marshal.StructureToPtr(ZCAN_Transmit_data, m_pSend, true);

                    // The return value is unsigned, so the `<= 0` test is true only for zero. The
                    // second channel is tried only then, so at most one channel accepts the frame
                    // per call.
                    Retwrite = ZLGCAN.ZCAN_Transmit(chnHandle[0], m_pSend, 1);
                    if(Retwrite <= 0)
                    {
                        Retwrite1 = ZLGCAN.ZCAN_Transmit(chnHandle[1], m_pSend, 1);
                    }
                    
                    Console.WriteLine("发送 {0} 帧CAN报文", Retwrite);
                }
                finally
                {
                    Marshal.FreeHGlobal(m_pSend);
                }
                // Reaching this point with both counts zero falls through to the final return
                // false.
                if(Retwrite > 0 || Retwrite1 > 0)
                {
                    return true;
                }

            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Sends the same three-byte frame as SendCanData, but as a CAN FD frame on
        /// CanFdSendframeID. It uses len 3 and a 64-byte data array, and follows the same channel
        /// fallback and the same return rules.
        /// </summary>
        private bool SendCanData_FD(bool flag, uint timeUpload)
        {
            try
            {
                if (string.IsNullOrEmpty(CanFdSendframeID))
                {
                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                        new MessageBoxDialog("错误", "发送帧ID不能为空").ShowDialog();
                    else
                        new MessageBoxDialog("Error", "The sending frame ID cannot be empty").ShowDialog();
                    return false;
                }
                int canId = ConvertStringToNumber(CanFdSendframeID);

                ZLGCAN.ZCAN_TransmitFD_Data ZCANFDData = new ZLGCAN.ZCAN_TransmitFD_Data();
                UInt32 Retwrite = 0;
                UInt32 Retwrite1 = 0;

                IntPtr m_pSend = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(ZLGCAN.ZCAN_TransmitFD_Data)));

                try
                {
                    ZCANFDData.frame = new ZLGCAN.canfd_frame();
                    ZCANFDData.transmit_type = 0;

                    ZCANFDData.frame.can_id = MakeCanId((uint)canId, 0, 0, 0);
                    // Only the first three of the 64 data bytes are sent.
                    ZCANFDData.frame.len = 0x3;
                    ZCANFDData.frame.flags |= 0x02; //BRS
                    ZCANFDData.frame.data = new byte[64];
                    if (flag)
                    {
                        ZCANFDData.frame.data[0] = 0x8A;
                        ZCANFDData.frame.data[1] = (byte)((timeUpload & 0xff00) >> 8);
                        ZCANFDData.frame.data[2] = (byte)(timeUpload & 0xff);
                    }
                    else
                    {
                        ZCANFDData.frame.data[0] = 0x8A;
                        ZCANFDData.frame.data[1] = 0x00;
                        ZCANFDData.frame.data[2] = 0x00;
                    }

                    Marshal.StructureToPtr(ZCANFDData, m_pSend, true);

                    // As in the classic sender, chnHandle[1] is tried only when chnHandle[0]
                    // reports zero frames.
                    Retwrite = ZLGCAN.ZCAN_TransmitFD(chnHandle[0], m_pSend, 1);
                    if(Retwrite <= 0)
                    {
                        Retwrite1 = ZLGCAN.ZCAN_TransmitFD(chnHandle[1], m_pSend, 1);
                    }
                    Console.WriteLine("发送 {0} 帧CAN报文", Retwrite);
                }
                finally
                {
                    Marshal.FreeHGlobal(m_pSend);
                }
                if (Retwrite > 0 || Retwrite1 > 0)
                {
                    return true;
                }

            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Splits the UTF-8 bytes of dataStr into classic can_frame records of at most 8 bytes
        /// each, all on SendframeID, and passes them to the driver in one batch call. Returns true
        /// if either channel reports at least one frame sent.
        /// </summary>
        private bool SendCanFdData(string dataStr)
        {
            try
            {
                if (string.IsNullOrEmpty(SendframeID))
                {
                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                        new MessageBoxDialog("错误", "发送帧ID不能为空").ShowDialog();
                    else
                        new MessageBoxDialog("Error", "The sending frame ID cannot be empty").ShowDialog();
                    return false;
                }
                int canId = ConvertStringToNumber(SendframeID);

                byte[] dataBuffer = System.Text.Encoding.UTF8.GetBytes(dataStr);
                // SendCount grows by the full byte count before transmission, so it counts the
                // bytes even when the transmit later fails.
                SendCount += dataBuffer.Length;
                int singleCount = 8;
                // Example: 20 bytes give ceil(20/8) = 3 frames carrying 8, 8 and 4 bytes. An empty
                // string gives 0 frames.
                int sendCount = (int)Math.Ceiling((double)dataBuffer.Length / singleCount);

                // The array holds structs, so each element is filled in place through can_data[i]
                // without a separate copy.
                ZLGCAN.ZCAN_Transmit_Data[] can_data = new ZLGCAN.ZCAN_Transmit_Data[sendCount];

                // 分配足够的内存空间
                IntPtr pSend = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(ZLGCAN.ZCAN_Transmit_Data)) * sendCount);
                UInt32 realSendCount = 0;
                UInt32 realSendCount1 = 0;
                try
                {
                // The unmanaged buffer holds sendCount structs back to back, so frame i is written
                // at pSend plus i times the struct size.
                for (int i = 0; i < sendCount; i++)
                {
                    // 1. 对每一帧进行初始化和填充
                    can_data[i].frame = new ZLGCAN.can_frame();
                    can_data[i].transmit_type = 0;
                    can_data[i].frame.can_id = MakeCanId((uint)canId, 0, 0, 0);
                    int offset = i * singleCount;
                    // Every frame carries 8 bytes except possibly the last, which takes the
                    // remainder; in the 20-byte example the third frame has 20 - 16 = 4.
                    int length = Math.Min(singleCount, dataBuffer.Length - offset);
                    // can_dlc carries the real byte count, so a short final frame is sent with
                    // fewer bytes, and its unused data bytes stay zero.
                    can_data[i].frame.can_dlc = (byte)length;
                    can_data[i].frame.__pad |= 0x20;

                    can_data[i].frame.data = new byte[8];
                    for (int j = 0; j < length; j++)
                    {
                        can_data[i].frame.data[j] = dataBuffer[offset + j];
                    }

                    // 2. 将当前帧从托管内存复制到分配的非托管内存中
                    Marshal.StructureToPtr(can_data[i], pSend + i * Marshal.SizeOf(typeof(ZLGCAN.ZCAN_Transmit_Data)), true);
                }
                // The whole batch goes in one call, and the second channel is tried only when the
                // first reports zero frames.
                realSendCount = ZLGCAN.ZCAN_Transmit(chnHandle[0], pSend, (UInt32)sendCount);
                if (realSendCount <= 0)
                {
                    realSendCount1 = ZLGCAN.ZCAN_Transmit(chnHandle[1], pSend, (UInt32)sendCount);
                }
                }
                finally
                {
                    Marshal.FreeHGlobal(pSend);
                }

                // A partial send still counts as success: any nonzero count returns true, even if
                // it is below sendCount.
                if (realSendCount <= 0 && realSendCount1 <= 0)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                // The exception text is written to the console and the method returns false.
                Console.WriteLine(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Works like SendCanFdData but uses CAN FD frames of up to 64 bytes on CanFdSendframeID
        /// with the BRS flag set. Example: 100 bytes give ceil(100/64) = 2 frames, with len 64 and
        /// 36.
        /// </summary>
        private bool SendCanFdData_FD(string dataStr)
        {
            try
            {
                if (string.IsNullOrEmpty(CanFdSendframeID))
                {
                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                        new MessageBoxDialog("错误", "发送帧ID不能为空").ShowDialog();
                    else
                        new MessageBoxDialog("Error", "The sending frame ID cannot be empty").ShowDialog();
                    return false;
                }
                int canId = ConvertStringToNumber(CanFdSendframeID);

                byte[] dataBuffer = System.Text.Encoding.UTF8.GetBytes(dataStr);
                SendCount += dataBuffer.Length;
                int singleCount = 64;
                int sendCount = (int)Math.Ceiling((double)dataBuffer.Length / singleCount);

                ZLGCAN.ZCAN_TransmitFD_Data[] can_data = new ZLGCAN.ZCAN_TransmitFD_Data[sendCount];

                // 分配足够的内存空间
                IntPtr pSend = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(ZLGCAN.ZCAN_TransmitFD_Data)) * sendCount);
                UInt32 realSendCount = 0;
                UInt32 realSendCount1 = 0;
                try
                {
                for (int i = 0; i < sendCount; i++)
                {
                    // 1. 对每一帧进行初始化和填充
                    can_data[i].frame = new ZLGCAN.canfd_frame();
                    can_data[i].transmit_type = 0;
                    can_data[i].frame.can_id = MakeCanId((uint)canId, 0, 0, 0);
                    int offset = i * singleCount;
                    int length = Math.Min(singleCount, dataBuffer.Length - offset);
                    // len is set to the raw remainder, so the last frame in the 100-byte example
                    // gets len 36.
                    can_data[i].frame.len = (byte)length;
                    can_data[i].frame.flags |= 0x02; //BRS

                    can_data[i].frame.data = new byte[64];
                    for (int j = 0; j < length; j++)
                    {
                        can_data[i].frame.data[j] = dataBuffer[offset + j];
                    }

                    // 2. 将当前帧从托管内存复制到分配的非托管内存中
                    Marshal.StructureToPtr(can_data[i], pSend + i * Marshal.SizeOf(typeof(ZLGCAN.ZCAN_TransmitFD_Data)), true);
                }
                // The same fallback rule applies: chnHandle[1] is used only when chnHandle[0]
                // reports zero frames.
                realSendCount = ZLGCAN.ZCAN_TransmitFD(chnHandle[0], pSend, (UInt32)sendCount);
                if (realSendCount <= 0)
                {
                    realSendCount1 = ZLGCAN.ZCAN_TransmitFD(chnHandle[1], pSend, (UInt32)sendCount);
                }
                }
                finally
                {
                    Marshal.FreeHGlobal(pSend);
                }

                if (realSendCount <= 0 && realSendCount1 <= 0)
                {
                    return false;
                }
                else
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
        /// Picks the send path from SelectCommunicate and the protocol selection for that mode. On
        /// a failed CAN or mDASModule send it clears IsAutoSend and shows an error in the current
        /// language.
        /// </summary>
        private void SendCommand(object o)
        {
            // Empty text returns silently, with no dialog.
            if (string.IsNullOrEmpty(_SendText))
                return;
            // Modes 0 and 1 are handled only when SelectProtocol is "Default". Otherwise none of
            // the later branches match 0 or 1, so nothing is sent.
            if (SelectCommunicate == 0 || SelectCommunicate == 1)
            {
                if (SelectProtocol == "Default")
                {
                    string str = "";
                    // Hex input is converted by HexToString and sent without a newline. Plain text
                    // gets Environment.NewLine appended unless it already ends with one.
                    if (IsHexSend)
                    {
                        str = HexToString(_SendText, null);
                    }
                    else
                    {
                        str = _SendText;
                        if (!str.EndsWith(Environment.NewLine))
                            str += Environment.NewLine;
                    }
                    byte[] buff = System.Text.Encoding.UTF8.GetBytes(str);
                    SendCount += buff.Length;
                    // Failure clears IsAutoSend before the dialog, so no further automatic sends
                    // follow this one.
                    if (!mDASModule.OnSend(buff))  //发送失败
                    {
                        IsAutoSend = false;
                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                            new MessageBoxDialog("错误", "发送失败").ShowDialog();
                        else
                            new MessageBoxDialog("Error", "fail in send").ShowDialog();
                    }
                    return;
                }
            }
            // Mode 3 sends through SendCanFdData, which splits the text into 8-byte classic frames
            // and updates SendCount itself.
            if (SelectCommunicate == 3 && SelectCanProtol == "Default")//CAN FD
            {
                string str = "";
                if (IsHexSend)
                {
                    str = HexToString(_SendText, null);
                }
                else
                {
                    str = _SendText;
                    if (!str.EndsWith(Environment.NewLine))
                        str += Environment.NewLine;
                }

                if (!SendCanFdData(str))  //发送失败
                {
                    IsAutoSend = false;
                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                        new MessageBoxDialog("错误", "发送失败").ShowDialog();
                    else
                        new MessageBoxDialog("Error", "fail in send").ShowDialog();
                }

            }
            else if (SelectCommunicate == 4 && SelectCanFDProtol == "Default")//CAN FD
            {
                // Mode 4 with "Default" uses the same text preparation but sends 64-byte CAN FD
                // frames through SendCanFdData_FD.
                string str = "";
                if (IsHexSend)
                {
                    str = HexToString(_SendText, null);
                }
                else
                {
                    str = _SendText;
                    if (!str.EndsWith(Environment.NewLine))
                        str += Environment.NewLine;
                }

                if (!SendCanFdData_FD(str))  //发送失败
                {
                    IsAutoSend = false;
                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                        new MessageBoxDialog("错误", "发送失败").ShowDialog();
                    else
                        new MessageBoxDialog("Error", "fail in send").ShowDialog();
                }
            }

            else if (SelectCommunicate == 2)
            {
                // Mode 2 sends only when mIsRealTime is false; otherwise the text is ignored.
                if (!mIsRealTime)
                {
                    // The acquisition card check runs before any text is built, and a failure ends
                    // the method after the dialog.
                    if (!CheckEthercatSensor(false))
                    {
                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                            new MessageBoxDialog("错误", "未识别到Northwind采集卡!").ShowDialog();
                        else
                            new MessageBoxDialog("Error", "Unrecognized Northwind acquisition card").ShowDialog();
                        return;
                    }
                    string str = "";
                    if (IsHexSend)
                    {
                        str = HexToString(_SendText, null);
                    }
                    else
                    {
                        str = _SendText;
                    }
                    // Text is sent only when mSlaveId is positive; otherwise it is dropped without
                    // a message.
                    if (mSlaveId > 0)
                    {
                       
                        // DCPM commands are diverted before the newline and slave-id prefix are
                        // added, because the background thread builds and prefixes its own
                        // sub-commands. The flag is set and mIsEthercatDcpm cleared first, so the
                        // thread later parses only replies gathered after this point.
                        if (str.Contains("AT+DCPM="))
                        {
                            mIsEthercatDcpmFlag = true;
                            mIsEthercatDcpm = "";
                            ParameterizedThreadStart parStart = new ParameterizedThreadStart(OnSendDCPMThreadFunction);
                            Thread threadSend = new Thread(parStart);
                            threadSend.IsBackground = true;
                            threadSend.Start(str);
                            return;
                        }
                        if (!IsHexSend)
                        {
                            if (!str.EndsWith(Environment.NewLine))
                                str += Environment.NewLine;
                        }
                        // Each TCP message is prefixed with the slave id and a colon; for example,
                        // slave 3 with "AT" and a newline becomes "3:AT" and a newline.
                        str = mSlaveId.ToString() + ":" + str;
                        byte[] buff = System.Text.Encoding.UTF8.GetBytes(str);
                        SendCount += buff.Length;
                        mTCPServerSOEM.OnTcpSeverSend(buff);
                    }
                }
            }
        }


        /// <summary>
        /// Rebuilds one DCPM reply from twelve sub-command replies of the form
        /// ACK+DCPMCn=(values)$OK by transposing them: value i of sub-commands 1 to 12 becomes row
        /// i. Returns false with an empty result when there are no matches or not exactly twelve
        /// distinct sub-command numbers.
        /// </summary>
        public bool ConvertSubCommandsToOriginal(string combinedResponse, out string result)
        {

            // 清理输入字符串，去掉控制字符
            combinedResponse = combinedResponse.Replace("\0", "");  // 移除空字符
            // Removing NUL, LF and CR first keeps line breaks and padding out of the captured
            // values, so replies that arrive split over several lines still match.
            combinedResponse = combinedResponse.Replace("\n", "");  // 移除换行符
            combinedResponse = combinedResponse.Replace("\r", "");  // 移除回车符

            // 初始化输出参数
            result = "";

            // Group 1 captures the sub-command number and group 2 the text inside the parentheses;
            // whitespace is allowed between "$" and "OK". Example: "ACK+DCPMC3=(1.0,2.0)$OK"
            // yields "3" and "1.0,2.0".
            MatchCollection matches = Regex.Matches(combinedResponse, @"ACK\+DCPMC(\d+)=\(([^)]+)\)\$\s*OK");

            if (matches.Count == 0)
            {
                return false;
            }

            // 用SortedDictionary保证子指令顺序正确
            var subCommandData = new SortedDictionary<int, List<string>>();

            foreach (Match match in matches)
            {
                // The pattern has two capture groups, so Groups.Count is 3 for every match.
                if (match.Groups.Count >= 3)
                {
                    int subCommandNum = int.Parse(match.Groups[1].Value);
                    var values = match.Groups[2].Value.Split(',').Select(v => v.Trim()).ToList();
                    // A repeated sub-command number overwrites the earlier values, so the last
                    // reply wins. The sorted keys keep sub-commands in ascending order.
                    subCommandData[subCommandNum] = values;
                }
            }

            // Exactly twelve distinct numbers are required; eleven or thirteen make the method
            // return false.
            if (subCommandData.Count != 12)
            {
                return false;
            }

            // The row count comes from sub-command 1. Shorter lists are padded with "0.000000",
            // and values beyond that count in longer lists are dropped.
            int columns = subCommandData[1].Count;
            int totalSubCommands = 12;

            // 构建原始矩阵（行数×12列）
            var originalMatrix = new List<List<string>>();
            for (int i = 0; i < columns; i++)
            {
                var rowData = new List<string>();
                for (int subCmd = 1; subCmd <= totalSubCommands; subCmd++)
                {
                    if (subCommandData.ContainsKey(subCmd) && i < subCommandData[subCmd].Count)
                    {
                        rowData.Add(subCommandData[subCmd][i]);
                    }
                    else
                    {
                        rowData.Add("0.000000"); // 默认值
                    }
                }
                originalMatrix.Add(rowData);
            }

            // 构建返回字符串
            var sb = new StringBuilder();
            sb.Append("ACK+DCPM=");

            // Rows are joined with ";", and only the last is followed by "$OK\r\n". Example:
            // C1=(a1,a2) through C12=(l1,l2) gives
            // "ACK+DCPM=(a1,b1,...,l1);(a2,b2,...,l2)$OK\r\n". The pattern needs non-empty values,
            // so there is always at least one row.
            for (int i = 0; i < originalMatrix.Count; i++)
            {
                string rowContent = string.Join(",", originalMatrix[i]);
                sb.Append($"({rowContent})");

                if (i < originalMatrix.Count - 1)
                {
                    sb.Append(";");
                }
                else
                {
                    sb.Append("$OK\r\n");
                }
            }

            result = sb.ToString();
            return true;
        }

        /// <summary>
        /// Runs on the background thread started by SendCommand and takes the raw DCPM text. A "?"
        /// selects the read path and anything else the write path. UI updates and dialogs are
        /// marshalled through the dispatcher because this thread is not the UI thread.
        /// </summary>
        private void OnSendDCPMThreadFunction(object str)
        {
            string temp = str as string;
            if (temp.Contains("?"))    //读取参数
            {
                string buff = "";
                // Sends "AT+DCPMC1=?" through "AT+DCPMC12=?", each with the slave-id prefix and
                // CRLF, spaced 150 ms apart.
                for (int i = 1; i < 13; i++)
                {
                    buff = "AT+DCPMC" + i.ToString() + "=?\r\n";
                    buff = mSlaveId.ToString() + ":" + buff;
                    byte[] outBuf = System.Text.Encoding.UTF8.GetBytes(buff);
                    // Dispatcher.Invoke runs the SendCount update on the UI thread and blocks
                    // until it finishes; the `?.` skips it when Application.Current is null.
                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => SendCount += outBuf.Length));
                    mTCPServerSOEM.OnTcpSeverSend(outBuf);
                    Thread.Sleep(150);
                }
                // After a 100 ms wait following the last query, the flag is cleared before
                // mIsEthercatDcpm is parsed.
                Thread.Sleep(100);
                mIsEthercatDcpmFlag = false;
                Thread.Sleep(10);
                string OutStr = "";
                // When all twelve replies parse, the rebuilt response is shown. Otherwise the raw
                // gathered text is appended, so the user still sees what arrived.
                if (ConvertSubCommandsToOriginal(mIsEthercatDcpm, out OutStr))
                {
                    string origResponse = OutStr;
                    // 在主线程更新UI字段
                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        ReceiveText += origResponse;
                    }));
                }
                else
                {
                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        ReceiveText += mIsEthercatDcpm;
                    }));
                }
                // Returning here means the closing delay and flag reset at the end of the method
                // run only on the write path.
                return;
            }
            else   //写参数
            {
                // Each validation failure below shows a dialog on the UI thread, clears
                // mIsEthercatDcpmFlag and returns before anything is sent.
                int equalIndex = temp.IndexOf('=');
                if (equalIndex == -1)
                {
                    // 缺少等号错误
                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                            new MessageBoxDialog("错误", "无效的AT指令格式").ShowDialog();
                        else
                            new MessageBoxDialog("Error", "Invalid AT instruction format").ShowDialog();
                    }));
                    mIsEthercatDcpmFlag = false;
                    return;
                }
                string paramData = temp.Substring(equalIndex + 1).Trim();
                if (string.IsNullOrWhiteSpace(paramData))
                {
                    // 空数据错误
                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                            new MessageBoxDialog("错误", "AT指令数据部分为空").ShowDialog();
                        else
                            new MessageBoxDialog("Error", "The AT command data section is empty").ShowDialog();
                    }));
                    mIsEthercatDcpmFlag = false;
                    return;
                }
                // Rows are separated by ";", and empty entries are removed, so a trailing ";" is
                // tolerated. Example: "AT+DCPM=(1,...,12);(13,...,24)" gives two rows.
                string[] rowGroups = paramData.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                if (rowGroups.Length == 0)
                {
                    // 无有效数据行错误
                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                            new MessageBoxDialog("错误", "未找到有效数据行").ShowDialog();
                        else
                            new MessageBoxDialog("Error", "No valid data row found").ShowDialog();
                    }));
                    mIsEthercatDcpmFlag = false;
                    return;
                }
                // 逐行处理数据
                var originalData = new List<List<string>>();
                foreach (var row in rowGroups)
                {
                    // Trim('(', ')') strips parentheses only at the ends of the row.
                    string trimmedRow = row.Trim().Trim('(', ')').Trim();

                    if (!string.IsNullOrEmpty(trimmedRow))
                    {
                        string[] values = trimmedRow.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        // Empty fields are removed before counting, so "1,,2" counts as two
                        // values; every row must end up with exactly twelve.
                        if (values.Length != 12)
                        {
                            Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                    new MessageBoxDialog("错误", "数据格式错误").ShowDialog();
                                else
                                    new MessageBoxDialog("Error", "data in wrong format").ShowDialog();
                            }));
                            mIsEthercatDcpmFlag = false;
                            return;
                        }
                        originalData.Add(values.Select(v => v.Trim()).ToList());
                    }
                }
                // 2. 数据矩阵转置
                int columns = originalData.Count;
                // 固定12列（A~L）
                int subCommands = 12;
                // The result is twelve lists, and list k holds value k of every row; two input
                // rows give twelve lists of two values each.
                var transposed = new List<List<string>>();
                for (int subCmd = 0; subCmd < subCommands; subCmd++)
                {
                    var column = new List<string>();
                    for (int row = 0; row < columns; row++)
                    {
                        column.Add(originalData[row][subCmd]);
                    }
                    transposed.Add(column);
                }
                // 生成AT指令列表
                var atCommands = new List<string>();
                for (int i = 0; i < transposed.Count; i++)
                {
                    string dataStr = string.Join(",", transposed[i]);

                    // Example: a first column with values 1.5 and 2.5 gives "AT+DCPMC1=(1.5,2.5)".
                    string cmd = $"AT+DCPMC{i + 1}=({dataStr})";
                    int atCommandLength = cmd.Length;

                    // Commands of up to 76 characters go out unchanged.
                    if (atCommandLength <= 76)
                    {
                        atCommands.Add(cmd);
                    }
                    else if (atCommandLength > 76 && atCommandLength < 95 && transposed[i].Count >= 6)
                    {
                        // For 77 to 94 characters with at least six values, the command is
                        // shortened to exactly 76 characters. It drops the last character of
                        // values 6, 5, ... 1 in rounds. subStrings is the same list as
                        // transposed[i], so the values change in place.
                        var subStrings = transposed[i];
                        // The excess is counted in string characters (cmd.Length), not UTF-8
                        // bytes.
                        int remainingBytes = atCommandLength - 76;
                        // An excess of 1 to 6 needs one partial pass. Example: length 80 gives
                        // excess 4, so values 6, 5, 4 and 3 each lose one character, giving 76.
                        if (remainingBytes < 7)
                        {
                            for (int j = 0; j < 6; j++)
                            {
                                subStrings[5 - j] = subStrings[5 - j].Substring(0, subStrings[5 - j].Length - 1);
                                remainingBytes--;
                                if (remainingBytes == 0)
                                    break;
                            }        
                        }
                        else if (remainingBytes < 13)
                        {
                            // An excess of 7 to 12 takes one full pass over the six values, then a
                            // partial pass. Example: excess 9 trims all six values once, then
                            // values 6, 5 and 4 a second time.
                            for (int j = 0; j < 6; j++)
                            {
                                subStrings[5 - j] = subStrings[5 - j].Substring(0, subStrings[5 - j].Length - 1);
                                remainingBytes--;
                            }
                            for (int j = 0; j < 6; j++)
                            {
                                subStrings[5 - j] = subStrings[5 - j].Substring(0, subStrings[5 - j].Length - 1);
                                remainingBytes--;
                                if (remainingBytes == 0)
                                    break;
                            }
                        }
                        else if (remainingBytes < 19)
                        {
                            // An excess of 13 to 18 takes two full passes, then a partial one. The
                            // range tops out at 18 because shorter commands were required to be
                            // under 95 characters.
                            for (int j = 0; j < 6; j++)
                            {
                                subStrings[5 - j] = subStrings[5 - j].Substring(0, subStrings[5 - j].Length - 1);
                                remainingBytes--;
                            }
                            for (int j = 0; j < 6; j++)
                            {
                                subStrings[5 - j] = subStrings[5 - j].Substring(0, subStrings[5 - j].Length - 1);
                                remainingBytes--;
                            }
                            for (int j = 0; j < 6; j++)
                            {
                                subStrings[5 - j] = subStrings[5 - j].Substring(0, subStrings[5 - j].Length - 1);
                                remainingBytes--;
                                if (remainingBytes == 0)
                                    break;
                            }
                        }
                        // The trimmed values are rejoined, so the rebuilt command is exactly 76
                        // characters.
                        dataStr = string.Join(",", subStrings);
                        cmd = $"AT+DCPMC{i + 1}=({dataStr})";
                        atCommands.Add(cmd);

                    }
                    else
                    {
                        // A length of 95 or more, or 77 to 94 with fewer than six values, aborts
                        // the write. Commands are sent only after all twelve are built, so none
                        // goes out.
                        Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                new MessageBoxDialog("错误", "数据长度异常").ShowDialog();
                            else
                                new MessageBoxDialog("Error", "Abnormal data length").ShowDialog();
                        }));
                        mIsEthercatDcpmFlag = false;
                        return;
                    }
                }

                // Each command gets the slave-id prefix and CRLF and is sent 150 ms after the
                // previous one.
                for (int i = 0; i < atCommands.Count; i++)
                {
                    string buff = atCommands[i] + "\r\n";
                    buff = mSlaveId.ToString() + ":" + buff;
                    byte[] outBuf = System.Text.Encoding.UTF8.GetBytes(buff);
                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => SendCount += outBuf.Length));
                    mTCPServerSOEM.OnTcpSeverSend(outBuf);
                    Thread.Sleep(150);
                }

                string OutStr = "";

                // Unlike the read path, the flag is still set while parsing here. A complete reply
                // set raises mIsEthercatDcpmEndFlag, sends "AT+DCPMCE" and shows the rebuilt
                // response; otherwise the raw text is shown.
                if (ConvertSubCommandsToOriginal(mIsEthercatDcpm, out OutStr))
                {
                    mIsEthercatDcpmEndFlag = true;
                    string buff = "AT+DCPMCE\r\n";
                    buff = mSlaveId.ToString() + ":" + buff;
                    byte[] outBuf = System.Text.Encoding.UTF8.GetBytes(buff);
                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => SendCount += outBuf.Length));
                    mTCPServerSOEM.OnTcpSeverSend(outBuf);


                    // 在主线程更新UI字段
                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        ReceiveText += OutStr;
                    }));
                }
                else
                {
                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        ReceiveText += mIsEthercatDcpm;
                    }));
                }

            }
            // The write path ends by waiting 300 ms and then clearing both flags.
            Thread.Sleep(300);
            mIsEthercatDcpmFlag = false;
            mIsEthercatDcpmEndFlag = false;
            Thread.Sleep(10);
        }


        /// <summary>
        /// Builds a CAN ID by ORing flag bits into the given id. A nonzero eff sets bit 31, rtr bit
        /// 30 and err bit 29. Example: id 0x123 with eff 1 gives 0x80000123; with all three flags
        /// zero the id is returned unchanged.
        /// </summary>
        private static UInt32 MakeCanId(UInt32 id, int eff, int rtr, int err)
        {
            UInt32 uEff = (UInt32)((Convert.ToBoolean(eff)) ? 1 : 0);
            UInt32 uRtr = (UInt32)((Convert.ToBoolean(rtr)) ? 1 : 0);
            UInt32 uErr = (UInt32)((Convert.ToBoolean(err)) ? 1 : 0);
            return id | (uEff << 31) | (uRtr << 30) | (uErr << 29);
        }


        /// <summary>
        /// Sends text as is, with no newline appended. Modes 0 and 1 use mDASModule whatever the
        /// protocol setting, and mode 3 uses classic CAN frames only with "Default". Every other
        /// mode, including 2 and 4, returns false without sending.
        /// </summary>
        public bool SendConfigData(string data)
        {
            bool flag = false;
            if (SelectCommunicate == 0 || SelectCommunicate == 1)
            {
                byte[] buff = System.Text.Encoding.UTF8.GetBytes(data);
                // The bytes are counted before the send, whether or not it succeeds.
                SendCount += buff.Length;
                flag = mDASModule.OnSend(buff);
            }
            if (SelectCommunicate == 3 && SelectCanProtol == "Default")
            {
                flag = SendCanFdData(data);
            }
            return flag;
        }


        /// <summary>
        /// Sets IsEnabled on every entry in CheckBoxItems; DisableChannel below is the exact
        /// reverse.
        /// </summary>
        private void EnableChannel()
        {
            foreach (CheckBoxItem checkBoxItem in CheckBoxItems)
            {
                checkBoxItem.IsEnabled = true;
            }
        }

        private void DisableChannel()
        {
            foreach (CheckBoxItem checkBoxItem in CheckBoxItems)
            {
                checkBoxItem.IsEnabled = false;
            }
        }

        /// <summary>
        /// Kills every process with the given name, as Process.GetProcessesByName matches it. A
        /// failure on one process is logged and the loop moves on, and the outer catch handles a
        /// failed lookup.
        /// </summary>
        public void KillProcessByName(string processName)
        {
            try
            {
                // 获取所有相同名称的进程
                Process[] processes = Process.GetProcessesByName(processName);

                foreach (Process process in processes)
                {
                    try
                    {
                        process.Kill(); // 终止进程
                        // WaitForExit(100) waits at most 100 ms per process and does not guarantee
                        // the process has exited before the loop continues.
                        process.WaitForExit(100); // 等待进程退出
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"无法终止进程 {process.ProcessName}: {ex.Message}");
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"查找进程时出错: {ex.Message}");
            }
            Thread.Sleep(10);
        }


    }
}
