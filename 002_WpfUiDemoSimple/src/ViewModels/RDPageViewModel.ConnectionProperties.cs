/*
 * Part of the RDPageViewModel view-model. It rebuilds the channel list after a decoupling dialog,
 * runs the timer handlers that poll, stop real-time upload, refresh displayed values and estimate
 * the receive rate, and converts text to and from spaced hex. Most bindable properties follow one
 * pattern: compare, store the backing field, write the value to the INI "Config" section under the
 * property's own name where it is persisted, then raise PropertyChanged. Several setters chain
 * into shared state. IsHexSend and IsHexReceive rewrite the current text, IsAutoSend starts or
 * stops mAutoSendTimer and toggles IsEnableRealTime, and SelectCommunicate and SelectCanProtol
 * call SwitchSelectCommunicate. The tick handlers read mConnectFlag, mIsRealTime, SelectUnit and
 * the shared data collections that the rest of the class fills.
 */
using telnoDex;
using gallaRo;
using sriModernUI;
using renroNo;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Data.Common;
using System.Linq;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Reflection.Metadata;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Wpf.Ui.Demo.Simple.Models;
using Wpf.Ui.Demo.Simple.Views.Control;
using Wpf.Ui.Demo.Simple.Views.Pages;


namespace Wpf.Ui.Demo.Simple.ViewModels;
public partial class RDPageViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Opens the 6-channel dialog for index 0 or the 12-channel dialog for index 1, and does
    /// nothing for any other index. The channel layout is rebuilt only when the dialog returns true
    /// and its view-model's static update flag is set.
    /// </summary>
    public void SetDecouplingSetting(int index)
    {
        // Decoupling can only be configured under the "Default" protocol. Any other value shows a
        // Chinese or English message, depending on mLanguageManager, and returns before any dialog
        // opens.
        if (SelectProtocol != "Default")
        {
            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
            {
                MessageBoxDialog md = new MessageBoxDialog("错误", "请选择默认协议");
                md.ShowDialog();
            }
            else
            {
                MessageBoxDialog md = new MessageBoxDialog("Warning", "Please select the default protocol");
                md.ShowDialog();
            }

            return;
        }
        if (index == 0)
        {
            bool? result = new DecouplingSetting6CH().ShowDialog();
            // Both the dialog result and
            // DecouplingSetting6CHViewModel.G_UpdateDecouplingSetting6CH must be true. Closing
            // with OK but no update leaves the plot and channel data untouched.
            if (result.Value && DecouplingSetting6CHViewModel.G_UpdateDecouplingSetting6CH)
            {
                // The plotter, the channel list and all three per-channel maps are emptied
                // together, so no entry keyed by an old channel index survives into the new
                // layout.
                mOnlineDataPloter.ClearPloter();
                mRealDataList.Clear();
                mVppMap.Clear();
                mCalcZeroMap.Clear();
                G_SaveData.Clear();
                if (DecouplingSetting6CHViewModel.G_EnableDecouplingSetting6CH)
                {
                    // With decoupling enabled, only the first 28 checkboxes stay usable. Every
                    // later one is unchecked as well as disabled, so a hidden selection cannot
                    // stay active.
                    for (int i = 0; i < CheckBoxItems.Count(); i++)
                    {
                        if (i < 28)
                        {
                            CheckBoxItems[i].IsEnabled = true;
                        }
                        else
                        {
                            CheckBoxItems[i].IsChecked = false;
                            CheckBoxItems[i].IsEnabled = false;
                        }

                    }

                    // Builds 24 items with channelIndex 1 to 24, in four groups of six named DA,
                    // DB, DC and DD. Each group restarts numbering at 1 by subtracting the group
                    // start. For example, i = 14 falls in the 13–18 branch and becomes "DC" + (14
                    // − 12) = "DC2".
                    for (int i = 1; i < 25; i++)
                    {
                        if (i < 7)
                        {
                            RealDataItem data = new RealDataItem
                            {
                                channelIndex = i,
                                Value = 0,
                                Vpp = 0,
                                Offset = 0,
                                CalcValue = 0,
                                CheckBoxContent = "DA" + i
                            };
                            data.IsChecked = false;
                            // The display colour is looked up in mchannelCoclor by the generated
                            // name, so every name produced here (DA1 to DD6) has to be a key
                            // there.
                            data.ShowColor = mchannelCoclor[data.CheckBoxContent];
                            mRealDataList.Add(data);
                        }
                        else if (i >= 7 && i < 13)
                        {
                            RealDataItem data = new RealDataItem
                            {
                                CalcValue = 0,
                                channelIndex = i, Value = 0,
                                Vpp = 0, Offset = 0,
                                CheckBoxContent = "DB" + (i - 6)
                            };
                            data.IsChecked = false;
                            data.ShowColor = mchannelCoclor[data.CheckBoxContent];
                            mRealDataList.Add(data);
                        }
                        else if (i >= 13 && i < 19)
                        {
                            RealDataItem data = new RealDataItem
                            {
                                CalcValue = 0,
                                channelIndex = i,
                                Value = 0,
                                Vpp = 0,
                                Offset = 0,
                                CheckBoxContent = "DC" + (i - 12)
                            };
                            data.IsChecked = false;
                            data.ShowColor = mchannelCoclor[data.CheckBoxContent];
                            mRealDataList.Add(data);
                        }
                        else if (i >= 19 && i < 25)
                        {
                            RealDataItem data = new RealDataItem
                            {
                                CalcValue = 0,
                                channelIndex = i,
                                Value = 0,
                                Vpp = 0,
                                Offset = 0,
                                CheckBoxContent = "DD" + (i - 18)
                            };
                            data.IsChecked = false;
                            data.ShowColor = mchannelCoclor[data.CheckBoxContent];
                            mRealDataList.Add(data);
                        }
                        // Each channel index gets a fresh entry in mVppMap, mCalcZeroMap and
                        // G_SaveData. The keys therefore match the channelIndex values of the
                        // rebuilt list exactly.
                        mVppMap[i] = new();
                        mCalcZeroMap[i] = new();
                        G_SaveData[i] = new();
                    }
                }
                else
                {
                    // With decoupling disabled, all checkboxes are re-enabled. mRealDataList was
                    // cleared above and is not refilled in this branch, so it stays empty here.
                    foreach (var item in CheckBoxItems)
                    {
                        item.IsEnabled = true;
                    }
                }
            }
        }
        else if (index == 1)
        {
            // Same flow as index 0, but gated by the 12-channel view-model's static update and
            // enable flags.
            bool? result = new DecouplingSetting12CH().ShowDialog();
            if (result.Value && DecouplingSetting12CHViewModel.G_UpdateDecouplingSetting12CH)
            {
                mOnlineDataPloter.ClearPloter();
                mRealDataList.Clear();
                mVppMap.Clear();
                mCalcZeroMap.Clear();
                G_SaveData.Clear();
                if (DecouplingSetting12CHViewModel.G_EnableDecouplingSetting12CH)
                {
                    // In 12-channel mode only the first 14 checkboxes remain enabled. The rest are
                    // unchecked and disabled.
                    for (int i = 0; i < CheckBoxItems.Count(); i++)
                    {
                        if (i < 14)
                        {
                            CheckBoxItems[i].IsEnabled = true;
                        }
                        else
                        {
                            CheckBoxItems[i].IsChecked = false;
                            CheckBoxItems[i].IsEnabled = false;
                        }
                    }

                    // Builds 18 items. Indices 1 to 12 are named CH1 to CH12, and indices 13 to 18
                    // are named DP1 to DP6 by subtracting 12. For example, i = 15 becomes "DP3".
                    for (int i = 1; i < 19; i++)
                    {
                        if (i < 13)
                        {
                            RealDataItem data = new RealDataItem
                            {
                                CalcValue = 0,
                                channelIndex = i,
                                Value = 0,
                                Vpp = 0,
                                Offset = 0,
                                CheckBoxContent = "CH" + i
                            };
                            data.IsChecked = false;
                            data.ShowColor = mchannelCoclor[data.CheckBoxContent];
                            mRealDataList.Add(data);
                        }
                        else
                        {
                            RealDataItem data = new RealDataItem
                            {
                                CalcValue = 0,
                                channelIndex = i,
                                Value = 0,
                                Vpp = 0,
                                Offset = 0,
                                CheckBoxContent = "DP" + (i - 12)
                            };
                            data.IsChecked = false;
                            data.ShowColor = mchannelCoclor[data.CheckBoxContent];
                            mRealDataList.Add(data);
                        }
                        // The per-channel maps are re-created for keys 1 to 18, matching the items
                        // just added.
                        mVppMap[i] = new();
                        mCalcZeroMap[i] = new();
                        G_SaveData[i] = new();
                    }
                }
                else
                {
                    foreach (var item in CheckBoxItems)
                    {
                        item.IsEnabled = true;
                    }
                }
            }
        }
    }


    //发送周期性命令函数
    private void Timer_Tick(object sender, EventArgs e)
    {
        // The periodic command is sent only while connected. When disconnected, each tick does
        // nothing.
        if (mConnectFlag)
        {
            SendCommand(null);
        }
    }
    //实时上传定时器
    private void RealTimeTimer_Tick(object sender, EventArgs e)
    {
        // Both timers are stopped first, so this handler cannot re-enter and receive-rate counting
        // stops while the upload is shut down.
        mRealTimeTimer.Stop();
        mRecevieTimer.Stop();
        // The stop request depends on SelectCommunicate. Values 0 and 1 send GETSD STOP through
        // mDASModule under the "Default" protocol. Value 3 uses SelectCanProtol and value 4 uses
        // SelectCanFDProtol, each sending the AT+GETSD=STOP text for "Default". Any other value
        // only clears mIsRealTime.
        if (SelectCommunicate == 0 || SelectCommunicate == 1)
        {
            if (SelectProtocol == "Default")
            {
                mDASModule.SendCommand("GETSD", "STOP", out string str);
            }
            else
            {
                // Under a non-default protocol on values 0 and 1, no stop command is sent.
                // Clearing mIsRealTime is the only action taken here.
                mIsRealTime = false;
            }
        }
        else if (SelectCommunicate == 3)
        {
            if (SelectCanProtol == "Default")
            {
                SendCanFdData("AT+GETSD=STOP\r\n");
            }
            else
            {
                SendCanData(false, (uint)mPackTime);
            }
        }
        else if (SelectCommunicate == 4)
        {
            if (SelectCanFDProtol == "Default")
            {
                SendCanFdData_FD("AT+GETSD=STOP\r\n");
            }
            else
            {
                SendCanData_FD(false, (uint)mPackTime);
            }
        }
        else
        {
            mIsRealTime = false;
        }
        // Blocks for one package time plus 100 ms before the buffered data is collected. For
        // example, mPackTime = 1 and PointPerPackage = 50 give (int)(50) + 100 = 150 ms.
        Thread.Sleep((int)(mPackTime * PointPerPackage) + 100);
        // mIsRealTime is cleared after the wait on every path, including the paths that already
        // cleared it above.
        mIsRealTime = false;
        // Buffered data is flushed only when T holds at least one entry. Otherwise nothing is
        // queued, and the collections are not cleared here.
        if (T.Count() > 0)
        {
            AutoRealtimePlotData allrealtimeData = new AutoRealtimePlotData();
            // ToArray makes a new array, so the queued data keeps its own copy after T and
            // tempData are cleared below.
            allrealtimeData.T = T.ToArray();
            foreach (KeyValuePair<string, List<double>> pair in tempData)
            {
                // Each tempData key becomes one RealtimePlotData carrying the current SelectUnit
                // and its own copy of T. The same arrays are also gathered into allrealtimeData
                // under the same key.
                RealtimePlotData realtimeData = new RealtimePlotData()
                {
                    Name = pair.Key,
                    Unit = SelectUnit,
                    T = T.ToArray(),
                    Data = pair.Value.ToArray()
                };
                mRealtimeDataDataQueue.Enqueue(realtimeData);
                allrealtimeData.Data[pair.Key] = pair.Value.ToArray();
            }

            // The combined snapshot goes to the auto-save queue only when AutoSave is on. The
            // per-channel plot entries are queued either way.
            if (AutoSave)
            {
                mAutoSvaeRealtimeDataDataQueue.Enqueue(allrealtimeData);
            }
            // T, tempData and avgTempData are cleared together, so the next real-time session
            // starts from empty buffers.
            T.Clear();
            tempData.Clear();
            avgTempData.Clear();

        }
        // Re-enabling the controls happens last, after the stop request, the wait and the flush
        // are done.
        EnableReal();
        EnableChannel();
    }

    private void RealValueUpdateTimer_Tick(object sender, EventArgs e)
    {
        // The CRC error count is refreshed only while mDASModule exists. Because the CrcErrorCount
        // setter has no equality check, it raises PropertyChanged on every such tick.
        if (mDASModule != null)
        {
            CrcErrorCount = mDASModule.GetCrcErrorCount();
        }
        foreach (RealDataItem item in mRealDataList)
        {
            // "AD Count" values are shown as whole numbers and every other unit with four
            // decimals. For example, 1234.56 shows as "1235" or "1234.5600". Value, Vpp and Offset
            // use the same format.
            if (SelectUnit == "AD Count")
            {
                item.ShowValue = item.Value.ToString("F0");
                item.ShowVpp = item.Vpp.ToString("F0");
                item.ShowOffset = item.Offset.ToString("F0");
            }
            else
            {
                item.ShowValue = item.Value.ToString("F4");
                item.ShowVpp = item.Vpp.ToString("F4");
                item.ShowOffset = item.Offset.ToString("F4");
            }
        }
    }
    private void RecevieTimer_Tick(object sender, EventArgs e)
    {
        // mRecevieCount holds the count since the last tick. It is stored under the
        // pre-incremented slot key, so keys run from 1 to DebugSampRateCount. Resetting
        // mRecevieNum to 0 makes the next tick reuse key 1, so older slots are overwritten in a
        // ring.
        mTimeRecevieCount[++mRecevieNum] = mRecevieCount;
        mRecevieCount = 0;
        if (mRecevieNum >= DebugSampRateCount)
        {
            mRecevieNum = 0;
        }

        // The rate is the integer average over all stored slots. The assignment just above
        // guarantees at least one slot, so the divisor is never zero. For example, slots holding
        // 100, 120 and 110 give 330 / 3 = 110.
        int sum = 0;
        foreach (var item in mTimeRecevieCount)
        {
            sum += item.Value;
        }
        CalcSampRate = sum / mTimeRecevieCount.Count();
        // mCacheCount is a tenth of the averaged rate when that rate is above 20, and 1 otherwise.
        // For example, 110 gives 11 and 15 gives 1.
        if (CalcSampRate > 20)
        {
            mCacheCount = CalcSampRate / 10;
        }
        else
        {
            mCacheCount = 1;
        }

    }
    /// <summary>
    /// Converts text to uppercase hex byte pairs separated by single spaces and ending with a
    /// trailing space. Null or empty input returns an empty string, and encoding defaults to UTF-8.
    /// For example, "AB" becomes "41 42 ".
    /// </summary>
    public static string StringToHex(string input, Encoding encoding = null)
    {
        if (string.IsNullOrEmpty(input))
        {
            return "";
        }
        // Text containing "AT+" gets Environment.NewLine appended, unless it already ends with it,
        // so the hex includes the line ending. On Windows, "AT+A" becomes "41 54 2B 41 0D 0A ".
        if (input.Contains("AT+")&&!input.EndsWith(Environment.NewLine))
        {
            input += Environment.NewLine;
        }
        if (input == null) return "";
        if (encoding == null) encoding = Encoding.UTF8; // 默认使用UTF-8编码

        // Convert.ToHexString emits two uppercase hex digits per byte with no separators. The loop
        // below then inserts a space before every pair except the first.
        string hex = Convert.ToHexString(encoding.GetBytes(input));
        StringBuilder formattedHex = new StringBuilder();

        for (int i = 0; i < hex.Length; i += 2)
        {
            if (i > 0) formattedHex.Append(' ');
            int end = hex.Length - i;
            int count = Math.Min(2, end);
            formattedHex.Append(hex.Substring(i, count));
        }
        // The trailing space is dropped again by HexToString, which strips every space, so a
        // hex-to-text round trip still works.
        formattedHex.Append(' ');
        return formattedHex.ToString();
    }

    /// <summary>
    /// Reverses StringToHex: spaces are removed, each two-digit pair is parsed as one byte, and the
    /// bytes are decoded with UTF-8 by default. For example, "41 42 " returns "AB". Null returns
    /// "", and any input that cannot be decoded is returned unchanged.
    /// </summary>
    public static string HexToString(string hex, Encoding encoding = null)
    {
        string input = hex;
        try
        {
            if (hex == null) return "";
            if (encoding == null) encoding = Encoding.UTF8; // 默认使用UTF-8编码

            hex = hex.Replace(" ", ""); // 去掉空格
            // An odd digit count after removing spaces cannot form whole bytes. For example, "414"
            // is returned as-is rather than decoded.
            if (hex.Length % 2 != 0) return input; // 确保长度为偶数

            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                // Convert.ToByte with base 16 throws on a non-hex pair such as "ZZ". The catch
                // below turns that into returning the original text.
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return encoding.GetString(bytes);
        }
        catch (Exception)
        {
            return input;
        }
    }

    /// <summary>
    /// Rewrites SendText in place when the hex-send mode flips. Plain text becomes spaced hex, and
    /// hex becomes text again. Text that is not valid hex is left unchanged by HexToString.
    /// </summary>
    private void UpdateSendTextDisplay()
    {
        if (IsHexSend)
        {
            SendText = StringToHex(SendText);
        }
        else
        {
            SendText = HexToString(SendText);
        }
    }

    // 根据当前显示模式更新接收文本框中的文本
    private void UpdateReceiveTextDisplay()
    {
        // Same in-place conversion as for SendText, applied to the receive box when IsHexReceive
        // flips.
        if (IsHexReceive)
        {
            ReceiveText = StringToHex(ReceiveText);
        }
        else
        {
            ReceiveText = HexToString(ReceiveText);
        }
    }
    //暂停区数据
    public string PauseShowText
    {
        // PauseShowText, ConnectText, ReceiveText, ReceiveCount, SendText and SendCount only store
        // and notify. They are not written to the INI file.
        get { return _PauseShowText; }
        set
        {
            if (PauseShowText != value)
            {
                _PauseShowText = value;
                OnPropertyChanged("PauseShowText");
            }
        }
    }
    //连接按钮文本
    public string ConnectText
    {
        get { return _ConnectText; }
        set
        {
            if (ConnectText != value)
            {
                _ConnectText = value;
                OnPropertyChanged("ConnectText");
            }

        }
    }
    //连接状态
    public bool ConnectFlag
    {
        get { return mConnectFlag; }
        set
        {
            // mConnectFlag is the field Timer_Tick and IsAutoSend read directly, so assigning it
            // without this setter would skip the notifications below.
            if (ConnectFlag != value)
            {
                mConnectFlag = value;
                OnPropertyChanged("ConnectFlag");
                // The send and send-file commands are told to re-evaluate their CanExecute, so
                // command-bound buttons enable or disable as the connection changes.
                mSendCommand.RaiseCanExecuteChanged();
                mSendFileCommand.RaiseCanExecuteChanged();
            }
        }
    }


    public string? ReceiveText
    {
        get { return _ReceiveText; }
        set
        {
            if (ReceiveText != value)
            {
                _ReceiveText = value;
                OnPropertyChanged("ReceiveText");
            }
        }
    }
    public int ReceiveCount
    {
        get { return _ReceiveCount; }
        set
        {
            if (ReceiveCount != value)
            {
                _ReceiveCount = value;
                OnPropertyChanged("ReceiveCount");
            }
        }
    }

    public bool IsHexReceive
    {
        get { return _IsHexReceive; }
        set
        {
            if (IsHexReceive != value)
            {
                _IsHexReceive = value;
                // The INI write happens before the conversion, so the stored mode matches the new
                // value even if the text cannot be converted.
                mIniParserHelper.WriteBool("Config", "IsHexReceive", _IsHexReceive);
                OnPropertyChanged("IsHexReceive");
                // Runs only on a real change. Setting the same mode twice does not convert the
                // text twice.
                UpdateReceiveTextDisplay();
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
                OnPropertyChanged("SendText");
            }
        }
    }

    public int SendCount
    {
        get { return _SendCount; }
        set
        {
            if (SendCount != value)
            {
                _SendCount = value;
                OnPropertyChanged("SendCount");
            }
        }
    }

    public bool IsHexSend
    {
        get { return _IsHexSend; }
        set
        {
            if (IsHexSend != value)
            {
                _IsHexSend = value;
                mIniParserHelper.WriteBool("Config", "IsHexSend", _IsHexSend);
                OnPropertyChanged("IsHexSend");
                // In hex mode the append-newline option is switched off and disabled. Leaving hex
                // mode only re-enables the option and does not re-check it.
                if (_IsHexSend)
                {
                    IsSendNewLine = false;
                    IsSendNewLineEnable = false;
                }
                else
                {
                    IsSendNewLineEnable = true;
                }
                // The existing SendText is converted after the newline option is updated, so it
                // always matches the mode just stored.
                UpdateSendTextDisplay();
            }
        }
    }

    public bool IsSendNewLine
    {
        get { return _IsSendNewLine; }
        set
        {
            if (IsSendNewLine != value)
            {
                _IsSendNewLine = value;
                OnPropertyChanged("IsSendNewLine");
            }
        }
    }

    public bool IsSendNewLineEnable
    {
        get { return _IsSendNewLineEnable; }
        set
        {
            if (IsSendNewLineEnable != value)
            {
                _IsSendNewLineEnable = value;
                OnPropertyChanged("IsSendNewLineEnable");
            }
        }
    }

    private bool IsValidInput(string input)
    {
        // Accepts only integers above zero. For example, "250" passes, while "0", "-5", "abc" and
        // "" fail.
        return int.TryParse(input, out int value) && value > 0;
    }

    public bool IsAutoSend
    {
        get { return _IsAutoSend; }
        set
        {
            // Only turning auto-send on is validated, in a fixed order: a positive-integer
            // AutoSendTime, then a live connection, then real-time upload not running. Each later
            // check runs only while value is still true, so at most one message box appears.
            if (value)
            {
                if (!IsValidInput(AutoSendTime))
                {
                    value = false;
                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                    {
                        MessageBoxDialog md = new MessageBoxDialog("错误", "需输入大于0的整数");
                        md.ShowDialog();
                    }
                    else
                    {
                        MessageBoxDialog md = new MessageBoxDialog("Error", "You need to input an integer greater than 0");
                        md.ShowDialog();
                    }
                }

                if (value && !mConnectFlag)
                {
                    value = false;
                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                    {
                        MessageBoxDialog md = new MessageBoxDialog("错误", "请先连接设备");
                        md.ShowDialog();
                    }
                    else
                    {
                        MessageBoxDialog md = new MessageBoxDialog("Error", "Please connect the device first");
                        md.ShowDialog();
                    }
                }
                if (value && mIsRealTime)
                {
                    value = false;
                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                    {
                        MessageBoxDialog md = new MessageBoxDialog("错误", "请先停止实时上传");
                        md.ShowDialog();
                    }
                    else
                    {
                        MessageBoxDialog md = new MessageBoxDialog("Error", "Please stop Realtime first");
                        md.ShowDialog();
                    }
                }
            }
            // value may have been forced to false above. In that case the request ends up turning
            // auto-send off.
            _IsAutoSend = value;

            if (_IsAutoSend)
            {
                // While auto-send runs, the real-time control is disabled, so the two cannot run
                // together.
                IsEnableRealTime = false;
                // 转换 AutoSendTime 为整数
                int.TryParse(AutoSendTime, out int interval);

                // 设置定时器间隔
                mAutoSendTimer.Interval = TimeSpan.FromMilliseconds(interval);

                // 启动定时器
                mAutoSendTimer.Start();
            }
            else
            {
                // Any false assignment, including a rejected attempt, re-enables the real-time
                // control and stops the timer.
                IsEnableRealTime = true;
                // 停止定时器
                mAutoSendTimer.Stop();
            }
            // Notification is raised on every assignment, even a rejected one, so a bound toggle
            // moves back to off after a failed attempt.
            OnPropertyChanged("IsAutoSend");
        }
    }
    public string AutoSendTime
    {
        get { return _AutoSendTime; }
        set
        {
            // No equality check: every assignment rewrites the INI value and notifies, even when
            // the text has not changed. The text is only checked when auto-send is turned on.
            _AutoSendTime = value;
            mIniParserHelper.WriteString("Config", "AutoSendTime", _AutoSendTime);
            OnPropertyChanged("AutoSendTime");
        }
    }

    public string SelectedIp
    {
        get { return _selectedIp; }
        set
        {
            // Like AutoSendTime, this setter writes and notifies on every assignment. It does not
            // validate the address.
            _selectedIp = value;
            mIniParserHelper.WriteString("Config", "SelectedIp", _selectedIp);
            OnPropertyChanged("SelectedIp");
        }
    }
    private bool IsValidIp(string ip)
    {
        string ipPattern = @"^(\d{1,3}\.){3}\d{1,3}$";
        return Regex.IsMatch(ip, ipPattern);
    }
    public string SelectedAdapter
    {
        get { return _selectedAdapter; }
        set
        {
            // This setter and SelectedNetworkCard compare against the backing field rather than
            // the property. The result is the same because each getter returns that field
            // unchanged.
            if (_selectedAdapter != value)
            {
                _selectedAdapter = value;
                mIniParserHelper.WriteString("Config", "SelectedAdapter", _selectedAdapter);
                OnPropertyChanged("SelectedAdapter");
            }
        }
    }

    public string SelectedNetworkCard
    {
        get { return _selectedNetworkCard; }
        set
        {
            if (_selectedNetworkCard != value)
            {
                _selectedNetworkCard = value;
                mIniParserHelper.WriteString("Config", "SelectedNetworkCard", _selectedNetworkCard);
                OnPropertyChanged("SelectedNetworkCard");
            }
        }
    }

    public int LpPort
    {
        get { return _LpPort; }
        set
        {
            // LpPort and TpPort are stored with WriteInt, so the INI holds them as integers,
            // unlike the string-based settings below.
            if (LpPort != value)
            {
                _LpPort = value;
                mIniParserHelper.WriteInt("Config", "LpPort", _LpPort);
                OnPropertyChanged("LpPort");
            }
        }
    }
    public int TpPort
    {
        get { return _TpPort; }
        set
        {
            if (TpPort != value)
            {
                _TpPort = value;
                mIniParserHelper.WriteInt("Config", "TpPort", _TpPort);
                OnPropertyChanged("TpPort");
            }
        }
    }

    public int SelectCommunicate
    {
        get { return _SelectCommunicate; }
        set
        {
            if (SelectCommunicate != value)
            {
                // The field and the INI value are updated before SwitchSelectCommunicate runs, so
                // that call sees the new selection through SelectCommunicate. The change is
                // announced to bindings only afterwards.
                _SelectCommunicate = value;
                mIniParserHelper.WriteInt("Config", "SelectCommunicate", _SelectCommunicate);
                SwitchSelectCommunicate();
                OnPropertyChanged("SelectCommunicate");
            }
        }
    }

    public string SelectedCOM
    {
        get { return _selectedCOM; }
        set
        {
            if (_selectedCOM != value)
            {
                _selectedCOM = value;
                mIniParserHelper.WriteString("Config", "SelectedCOM", _selectedCOM);
                OnPropertyChanged("SelectedCOM");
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
                mIniParserHelper.WriteString("Config", "SelectBaudRate", _SelectBaudRate);
                OnPropertyChanged("SelectBaudRate");
            }
        }
    }

    public string SendframeID
    {
        get { return _SendframeID; }
        set
        {
            // The frame-ID, CAN, CAN FD and serial-line settings below are plain strings,
            // persisted and notified only when they change. Nothing here parses or checks them.
            if (SendframeID != value)
            {
                _SendframeID = value;
                mIniParserHelper.WriteString("Config", "SendframeID", _SendframeID);
                OnPropertyChanged("SendframeID");
            }
        }
    }

    public string FxFyframeID
    {
        get { return _FxFyframeID; }
        set
        {
            if (FxFyframeID != value)
            {
                _FxFyframeID = value;
                mIniParserHelper.WriteString("Config", "FxFyframeID", _FxFyframeID);
                OnPropertyChanged("FxFyframeID");
            }
        }
    }

    public string FzMxframeID
    {
        get { return _FzMxframeID; }
        set
        {
            if (FzMxframeID != value)
            {
                _FzMxframeID = value;
                mIniParserHelper.WriteString("Config", "FzMxframeID", _FzMxframeID);
                OnPropertyChanged("FzMxframeID");
            }
        }
    }

    public string MyMzframeID
    {
        get { return _MyMzframeID; }
        set
        {
            if (MyMzframeID != value)
            {
                _MyMzframeID = value;
                mIniParserHelper.WriteString("Config", "MyMzframeID", _MyMzframeID);
                OnPropertyChanged("MyMzframeID");
            }
        }
    }

    public string SelectCanBaudRate
    {
        get { return _SelectCanBaudRate; }
        set
        {
            if (SelectCanBaudRate != value)
            {
                _SelectCanBaudRate = value;
                mIniParserHelper.WriteString("Config", "SelectCanBaudRate", _SelectCanBaudRate);
                OnPropertyChanged("SelectCanBaudRate");
            }
        }
    }

    public string SelectCanFDNominalBaudRate
    {
        get { return _SelectCanFDNominalBaudRate; }
        set
        {
            if (SelectCanFDNominalBaudRate != value)
            {
                _SelectCanFDNominalBaudRate = value;
                mIniParserHelper.WriteString("Config", "SelectCanFDNominalBaudRate", _SelectCanFDNominalBaudRate);
                OnPropertyChanged("SelectCanFDNominalBaudRate");
            }
        }
    }

    public string SelectCanFDataBaudRate
    {
        get { return _SelectCanFDataBaudRate; }
        set
        {
            if (SelectCanFDataBaudRate != value)
            {
                _SelectCanFDataBaudRate = value;
                mIniParserHelper.WriteString("Config", "SelectCanFDataBaudRate", _SelectCanFDataBaudRate);
                OnPropertyChanged("SelectCanFDataBaudRate");
            }
        }
    }

    public string CanFdSendframeID
    {
        get { return _CanFdSendframeID; }
        set
        {
            if (CanFdSendframeID != value)
            {
                _CanFdSendframeID = value;
                mIniParserHelper.WriteString("Config", "CanFdSendframeID", _CanFdSendframeID);
                OnPropertyChanged("CanFdSendframeID");
            }
        }
    }

    public string CanFdFxFyframeID
    {
        get { return _CanFdFxFyframeID; }
        set
        {
            if (CanFdFxFyframeID != value)
            {
                _CanFdFxFyframeID = value;
                mIniParserHelper.WriteString("Config", "CanFdFxFyframeID", _CanFdFxFyframeID);
                OnPropertyChanged("CanFdFxFyframeID");
            }
        }
    }

    public string CanFdFzMxframeID
    {
        get { return _CanFdFzMxframeID; }
        set
        {
            if (CanFdFzMxframeID != value)
            {
                _CanFdFzMxframeID = value;
                mIniParserHelper.WriteString("Config", "CanFdFzMxframeID", _CanFdFzMxframeID);
                OnPropertyChanged("CanFdFzMxframeID");
            }
        }
    }

    public string CanFdMyMzframeID
    {
        get { return _CanFdMyMzframeID; }
        set
        {
            if (CanFdMyMzframeID != value)
            {
                _CanFdMyMzframeID = value;
                mIniParserHelper.WriteString("Config", "CanFdMyMzframeID", _CanFdMyMzframeID);
                OnPropertyChanged("CanFdMyMzframeID");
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
                mIniParserHelper.WriteString("Config", "SelectParityBit", _SelectParityBit);
                OnPropertyChanged("SelectParityBit");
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
                mIniParserHelper.WriteString("Config", "SelectSB", _SelectSB);
                OnPropertyChanged("SelectSB");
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
                mIniParserHelper.WriteString("Config", "SelectDB", _SelectDB);
                OnPropertyChanged("SelectDB");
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
                // IsEnableCommunicate and the other IsEnable flags below are runtime UI state
                // only. They are not saved to the INI file.
                _IsEnableCommunicate = value;
                OnPropertyChanged("IsEnableCommunicate");
            }
        }
    }
    public Brush RealTimeBtnColor
    {
        get { return _RealTimeBtnColor; }
        set
        {
            // Brush does not overload ==, so this compares references. Assigning a new brush of
            // the same colour still raises the notification.
            if (_RealTimeBtnColor != value)
            {
                _RealTimeBtnColor = value;
                OnPropertyChanged("RealTimeBtnColor");
            }
        }
    }

    public string SelectUnit
    {
        get { return _selectUnit; }
        set
        {
            if (SelectUnit != value)
            {
                // SelectUnit drives the value formatting in RealValueUpdateTimer_Tick and is
                // copied into each queued RealtimePlotData, so changing it mid-session affects
                // both.
                _selectUnit = value;
                mIniParserHelper.WriteString("Config", "SelectUnit", _selectUnit);
                OnPropertyChanged("SelectUnit");
            }
        }
    }

    public int SampRate
    {
        get { return _SampRate; }
        set
        {
            // Only SampRate is persisted here. The receive-side estimate is kept separately in
            // CalcSampRate by RecevieTimer_Tick.
            if (SampRate != value)
            {
                _SampRate = value;
                mIniParserHelper.WriteInt("Config", "SampRate", _SampRate);
                OnPropertyChanged("SampRate");
            }
        }
    }
    public bool IsEnableRealTime
    {
        get { return _IsEnableRealTime; }
        set
        {
            if (IsEnableRealTime != value)
            {
                _IsEnableRealTime = value;
                OnPropertyChanged("IsEnableRealTime");
            }
        }
    }
    public bool IsEnableStopRealTime
    {
        get { return _IsEnableStopRealTime; }
        set
        {
            if (IsEnableStopRealTime != value)
            {
                _IsEnableStopRealTime = value;
                OnPropertyChanged("IsEnableStopRealTime");
            }
        }
    }
    public bool IsEnableSampRate
    {
        get { return _IsEnableSampRate; }
        set
        {
            if (IsEnableSampRate != value)
            {
                _IsEnableSampRate = value;
                OnPropertyChanged("IsEnableSampRate");
            }
        }
    }

    public bool IsEnableUnit
    {
        get { return _IsEnableUnit; }
        set
        {
            if (IsEnableUnit != value)
            {
                _IsEnableUnit = value;
                OnPropertyChanged("IsEnableUnit");
            }
        }
    }

    public bool IsEnableFM
    {
        get { return _IsEnableFM; }
        set
        {
            if (IsEnableFM != value)
            {
                _IsEnableFM = value;
                OnPropertyChanged("IsEnableFM");
            }
        }
    }

    public string InPutFM
    {
        get { return _InPutFM; }
        set
        {
            if (InPutFM != value)
            {
                // InPutFM is stored as raw text, exactly as entered.
                _InPutFM = value;
                mIniParserHelper.WriteString("Config", "InPutFM", _InPutFM);
                OnPropertyChanged("InPutFM");
            }
        }
    }

    public bool IsEnableSkip
    {
        get { return _IsEnableSkip; }
        set
        {
            if (IsEnableSkip != value)
            {
                _IsEnableSkip = value;
                OnPropertyChanged("IsEnableSkip");
            }
        }
    }
    public bool IsEnableRealTimeInput
    {
        get { return _IsEnableRealTimeInput; }
        set
        {
            if (IsEnableRealTimeInput != value)
            {
                _IsEnableRealTimeInput = value;
                OnPropertyChanged("IsEnableRealTimeInput");
            }
        }
    }

    public int RealTimeInput
    {
        get { return _RealTimeInput; }
        set
        {
            // No equality check: every assignment writes the INI value and notifies, even when
            // unchanged.
            _RealTimeInput = value;
            mIniParserHelper.WriteInt("Config", "RealTimeInput", _RealTimeInput);
            OnPropertyChanged("RealTimeInput");
        }
    }

    public int SkipInput
    {
        get { return _SkipInput; }
        set
        {
            if (SkipInput != value)
            {
                _SkipInput = value;
                mIniParserHelper.WriteInt("Config", "SkipInput", _SkipInput);
                OnPropertyChanged("SkipInput");
            }
        }
    }
    public int CrcErrorCount
    {
        get { return _CrcErrorCount; }
        set
        {
            // Assigned on each RealValueUpdateTimer_Tick while mDASModule exists, so without a
            // guard the binding refreshes on every tick.
            _CrcErrorCount = value;
            OnPropertyChanged("CrcErrorCount");
        }
    }


    public string? SelectOpenFile
    {
        get { return _selectOpenFile; }
        set
        {
            if (SelectOpenFile != value)
            {
                // A null path is passed straight to WriteString. The property type allows null.
                _selectOpenFile = value;
                mIniParserHelper.WriteString("Config", "SelectOpenFile", _selectOpenFile);
                OnPropertyChanged("SelectOpenFile");
            }
        }
    }
    public string? SelectProtocol
    {
        get { return _selectProtocol; }
        set
        {
            if (SelectProtocol != value)
            {
                // ChangeProtocol is called with the old and new names before the field changes, so
                // during that call _selectProtocol still holds the previous protocol.
                ChangeProtocol(_selectProtocol, value);
                _selectProtocol = value;
                mIniParserHelper.WriteString("Config", "SelectProtocol", _selectProtocol);
                OnPropertyChanged("SelectProtocol");
            }
        }
    }
    public void SetSelectProtocol()
    {
        // Reloads the protocol from the INI file, using "Default" when none is stored. Because the
        // setter checks for change, reloading the current value does not call ChangeProtocol
        // again.
        SelectProtocol = mIniParserHelper.ReadString("Config", "SelectProtocol", "Default");
    }

    public string? SelectTypeNet
    {
        get { return _selectTypeNet; }
        set
        {
            if (SelectTypeNet != value)
            {
                // SelectTypeNet is only persisted and notified. No other behaviour is triggered by
                // changing it here.
                _selectTypeNet = value;
                mIniParserHelper.WriteString("Config", "SelectTypeNet", _selectTypeNet);
                OnPropertyChanged("SelectTypeNet");
            }
        }
    }

    public string SelectCanProtol
    {
        get { return _selectCanProtol; }
        set
        {
            if (SelectCanProtol != value)
            {
                _selectCanProtol = value;
                mIniParserHelper.WriteString("Config", "SelectCanProtol", _selectCanProtol);
                // SwitchSelectCommunicate runs after the new CAN protocol is stored, so it sees
                // the updated value.
                SwitchSelectCommunicate();
                // The protocol-specific CAN panel is hidden for "Default" and shown for any other
                // protocol name.
                if (_selectCanProtol == "Default")
                {
                    IsVisibaleCanProtocol = Visibility.Collapsed;    
                }
                else
                {
                    IsVisibaleCanProtocol = Visibility.Visible;
                }
                OnPropertyChanged("SelectCanProtol");
            }
        }
    }
}
