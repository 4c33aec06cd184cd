/*
 * Starts data acquisition for a measurement device and handles the text it sends back, over either
 * an EtherCAT link or CAN / CAN FD. For EtherCAT, text commands go through mTCPServerSOEM to a
 * helper process that StartSRI_Ethercat launches. For CAN and CAN FD, the Send* helpers are used.
 * OnDatagramReceived is the receive path: while mIsEthercatDcpmFlag, mIsEthercatCheckFlag or
 * mIsEthercatSIDFlag is raised, it diverts reply text into the matching buffer for a waiting
 * method to inspect; otherwise it counts bytes, feeds the display and raises DataReceived. The
 * Waite* methods take a boxed int number of seconds, block with Thread.Sleep, and reach timers,
 * controls and dialogs only through Dispatcher.Invoke. They share mIsRealTime, mTestFlag and
 * mTestErrorFlag with the rest of the class.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using sriModernUI;
using Wpf.Ui.Demo.Simple.Views.Control;

namespace Wpf.Ui.Demo.Simple.ViewModels
{
    public partial class RDPageViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Sends "0:0" and waits 40 ms, then stops upload and raises mIsEthercatCheckFlag so that
        /// OnDatagramReceived collects replies into mIsEthercatCheck. It then sends either a
        /// set-rate command or a query. With the default it sends, for example with mSlaveId 1 and
        /// SampRate 1000, "1:AT+SMPR=1000\r\n"; otherwise it sends "1:AT+SMPR=?\r\n". The result
        /// depends only on text that arrives within the fixed 210 ms wait.
        /// </summary>
        private bool CheckEthercatSensor(bool IsDefault = true)       // EtherCat采样率检查
        {
            string step1 = "0:0\r\n";
            byte[] asciiData = System.Text.Encoding.UTF8.GetBytes(step1);
            mTCPServerSOEM.OnTcpSeverSend(asciiData);
            Thread.Sleep(40); 

            mTCPServerSOEM.SetIsStopUploadData(true);
            // The flag is raised and the buffer emptied before step2 is sent, so that the reply to
            // step2 is captured and no older text is mixed into it.
            mIsEthercatCheckFlag = true; 
            mIsEthercatCheck = "";    
            string step2 = "";
            if (IsDefault)
            {
                step2 = mSlaveId.ToString() + ":AT+SMPR=" + SampRate.ToString() + "\r\n";
            }
            else
            {
                step2 = mSlaveId.ToString() + ":AT+SMPR=?\r\n";
            }

            byte[] asciiData1 = System.Text.Encoding.UTF8.GetBytes(step2);
            mTCPServerSOEM.OnTcpSeverSend(asciiData1);

            Thread.Sleep(210);
            // Lowering the flag returns OnDatagramReceived to its normal path, so text arriving
            // after the 210 ms window does not reach mIsEthercatCheck.
            mIsEthercatCheckFlag = false;
            // The check succeeds only when the collected text contains both "SMPR" and "OK". A
            // reply that has only one of them, or no reply in time, gives false.
            if (mIsEthercatCheck == "" || (!mIsEthercatCheck.Contains("SMPR") || !mIsEthercatCheck.Contains("OK")))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The three capture flags are tested in a fixed order, so at most one buffer receives a
        /// given packet. Only the Dcpm capture still adds to ReceiveCount. Check and SID capture
        /// neither count bytes nor raise DataReceived. The method returns false only when an
        /// exception is caught, and true otherwise.
        /// </summary>
        public bool OnDatagramReceived(string client, byte[] data, bool isStream)
        {
            try
            {
                if (mIsEthercatDcpmFlag)
                {
                    // Once mIsEthercatDcpmEndFlag is set, further packets are still counted but
                    // are no longer appended to mIsEthercatDcpm.
                    if (!mIsEthercatDcpmEndFlag)
                    {
                        // Encoding.GetEncoding("GBK") works on .NET Core only after the code-pages
                        // encoding provider has been registered. If it throws, the catch below
                        // logs the exception and returns false.
                        mIsEthercatDcpm += System.Text.Encoding.GetEncoding("GBK").GetString(data);
                    }
                    ReceiveCount += data.Length;
                    return true;
                }
                if (mIsEthercatCheckFlag)
                {
                    mIsEthercatCheck += System.Text.Encoding.GetEncoding("GBK").GetString(data);
                    return true;
                }
                if (mIsEthercatSIDFlag)
                {
                    mIsEthercatSID += System.Text.Encoding.GetEncoding("GBK").GetString(data);
                    return true;
                }
                ReceiveCount += data.Length;
                // Display text is added only when the user has not paused the display and
                // real-time acquisition is off. DataReceived below is raised in both cases.
                if (!mPauseFlag && !mIsRealTime)
                {
                    // Because of the outer ||, this is true when SelectCommunicate is 3 with
                    // SelectCanProtol "Default", or SelectCommunicate is 2, or SelectProtocol is
                    // "Default", whichever of the three holds.
                    if ((SelectCommunicate == 3 && SelectCanProtol == "Default") ||
                        (SelectCommunicate == 2 || SelectProtocol == "Default"))
                    {
                        string temoMessage = "";
                        if (IsHexReceive)
                        {
                            // Convert.ToHexString gives two uppercase characters per byte, so the
                            // length is always even and each step copies one pair. For example,
                            // bytes 0x0A 0xFF give "0AFF", which becomes "0A FF ". The trailing
                            // space keeps consecutive packets apart in ReceiveText. An empty
                            // packet adds a single space.
                            string hexString1 = Convert.ToHexString(data);
                            StringBuilder separatedHex1 = new StringBuilder();
                            for (int i = 0; i < hexString1.Length; i += 2)
                            {
                                if (i > 0)
                                {
                                    separatedHex1.Append(' ');
                                }

                                int remaining1 = hexString1.Length - i;
                                int length1 = Math.Min(2, remaining1);
                                separatedHex1.Append(hexString1.Substring(i, length1));
                            }
                            separatedHex1.Append(' ');
                            temoMessage = separatedHex1.ToString();
                        }
                        else
                        {
                            temoMessage = System.Text.Encoding.GetEncoding("GBK").GetString(data);
                            // NUL characters are removed so that zero padding in a packet does not
                            // show up in the display text.
                            temoMessage = temoMessage.Replace("\0", string.Empty);
                        }

                        ReceiveText += temoMessage;
                    }
                }
                // Subscribers always get the GBK-decoded text with NULs removed, even when the
                // display shows hex.
                var message = System.Text.Encoding.GetEncoding("GBK").GetString(data);
                message = message.Replace("\0", string.Empty);
                // 触发数据接收事件
                DataReceived?.Invoke(this, message);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The language argument is not read. OnSetMenuLanguage uses mLanguageManager.mLanguage, so
        /// that value must already be updated. Dispatcher.Invoke runs the update synchronously on
        /// the UI thread. If Application.Current is null, nothing is updated, but the method still
        /// returns true.
        /// </summary>
        public bool OnChangeLanguage(SYSTEM_LANGUAGE language)      // 语言切换
        {
            Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                OnSetMenuLanguage();
            }));
            return true;
        }

        /// <summary>
        /// Switches ConnectText and PauseShowText between their Chinese and English forms. A text
        /// is replaced only when it exactly matches one of the known strings of the other language;
        /// any other text is left as it is. Every language other than lCHINESE gets the English
        /// strings.
        /// </summary>
        public bool OnSetMenuLanguage()                             // 设置菜单语言
        {
            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.lCHINESE)
            {
                if (ConnectText == "Connect")
                {
                    ConnectText = "连接";
                }
                else if (ConnectText == "Disconnect")
                {
                    ConnectText = "断开";
                }

                if (PauseShowText == "Continue Show")
                {
                    PauseShowText = "继续显示";
                }
                else if (PauseShowText == "Pause Show")
                {
                    PauseShowText = "暂停显示";
                }
            }
            else
            {
                if (ConnectText == "连接")
                {
                    ConnectText = "Connect";
                }
                else if (ConnectText == "断开")
                {
                    ConnectText = "Disconnect";
                }

                if (PauseShowText == "继续显示")
                {
                    PauseShowText = "Continue Show";
                }
                else if (PauseShowText == "暂停显示")
                {
                    PauseShowText = "Pause Show";
                }
            }
            return true;
        }

        /// <summary>
        /// o must be a boxed int, or the cast throws. The loop polls about every millisecond until
        /// the slave reports "OP", then starts the receive timer once and returns. In test mode it
        /// also starts mTestValidationTimer with time seconds. Outside test mode it starts
        /// mRealTimeTimer, but only when time &gt; 0. If mIsRealTime becomes false before "OP" is
        /// reached, the thread ends without starting any timer.
        /// </summary>
        private void WaiteOpThread(object o)                        // EtherCat状态监测线程
        {
            int time = (int)o;
            while (mIsRealTime)
            {
                if (mTCPServerSOEM.GetSlaveStatus(mSlaveId) == "OP")
                {
                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        mRecevieTimer.Start();
                        if (mTestFlag == true)
                        {
                            mTestValidationTimer.Interval = TimeSpan.FromSeconds(time);
                            mTestValidationTimer.Start();
                        }
                        else
                        {
                            if (time > 0)
                            {
                                mRealTimeTimer.Interval = TimeSpan.FromSeconds(time);
                                mRealTimeTimer.Start();
                            }
                        }
                    }));
                    return;
                }
                // The 1 ms sleep keeps the polling loop from spinning at full CPU. Each wait may
                // last longer, depending on the system timer resolution.
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Runs as a worker: it sends GETSD=STOP, waits 200 ms, sends the sample rate, waits for
        /// confirmation, then sends the GETSD start command. Each failure shows an error dialog
        /// (unless mIsCommunicateTestFlag suppresses it), re-enables the channel and real-time
        /// controls, and sets mTestErrorFlag and clears mTestFlag before returning. Failures before
        /// the final send leave mIsRealTime unchanged.
        /// </summary>
        private void WaiteCanDefaultThread(object o)
        {
            //标志位置起
            mReceviceOKflag = false;
            // mReceviceOKflag is cleared above and nothing here sets it true, so the wait loop
            // below ends early only when other code raises it after the SMPR command is sent.
            mCheckflag = true;
            int time = (int)o;
            bool flag = SendCanFdData("AT+GETSD=STOP\r\n");
            if (!flag)
            {
                if (!mIsCommunicateTestFlag)
                {
                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.lCHINESE)
                        {
                            MessageBoxDialog messageBoxDialog = new MessageBoxDialog("错误", "Send GETSD STOP failure");
                            messageBoxDialog.ShowDialog();
                        }
                        else
                        {
                            MessageBoxDialog messageBoxDialog = new MessageBoxDialog("Error", "Send GETSD STOP failure");
                            messageBoxDialog.ShowDialog();
                        }
                        EnableChannel();
                        EnableReal();
                    }));
                }
                mTestErrorFlag = true;
                mTestFlag = false;
                return;
            }
            // Leaves 200 ms between the STOP command and the sample-rate command.
            Thread.Sleep(200);

            flag = SendCanFdData("AT+SMPR=" + SampRate.ToString() + "\r\n");
            if (!flag)
            {
                if (!mIsCommunicateTestFlag)
                {
                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.lCHINESE)
                        {
                            MessageBoxDialog messageBoxDialog = new MessageBoxDialog("错误", "设置采样率失败");
                            messageBoxDialog.ShowDialog();
                        }
                        else
                        {
                            MessageBoxDialog messageBoxDialog = new MessageBoxDialog("Error", "Set SampRate failure");
                            messageBoxDialog.ShowDialog();
                        }
                        EnableChannel();
                        EnableReal();
                    }));
                }
                mTestErrorFlag = true;
                mTestFlag = false;
                return;
            }
            // sum counts loop passes. The wait fails once sum exceeds 3000, after about 3001
            // checks each followed by a sleep of at least 1 ms, so the timeout lasts at least
            // about 3 seconds.
            int sum = 0;
            while (true)
            {
                if (sum > 3000)
                {
                    if (!mIsCommunicateTestFlag)
                    {
                        Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.lCHINESE)
                            {
                                MessageBoxDialog messageBoxDialog = new MessageBoxDialog("错误", "设置采样率失败");
                                messageBoxDialog.ShowDialog();
                            }
                            else
                            {
                                MessageBoxDialog messageBoxDialog = new MessageBoxDialog("Error", "Set SampRate failure");
                                messageBoxDialog.ShowDialog();
                            }
                            EnableChannel();
                            EnableReal();
                        }));
                    }
                    mTestErrorFlag = true;
                    mTestFlag = false;
                    return;
                }
                ++sum;
                if (mReceviceOKflag != false)
                {
                    break;
                }
                Thread.Sleep(1);
            }

            // mIsRealTime is set before the start command is sent. The failure branch on the UI
            // thread resets it.
            mIsRealTime = true;
            // Maps the selected unit to one letter: ENG→E, MV/V→V, MV→M, AD Count→C. Any other
            // value keeps the default E.
            string unit = "E";
            if (SelectUnit == "ENG")
            {
                unit = "E";
            }
            else if (SelectUnit == "MV/V")
            {
                unit = "V";
            }
            else if (SelectUnit == "MV")
            {
                unit = "M";
            }
            else if (SelectUnit == "AD Count")
            {
                unit = "C";
            }
            // Builds the channel list with two-digit indexes. For example, G_ChannalIndexList {1,
            // 12} gives "(A01,A12)". An index of 100 or more prints all its digits. An empty list
            // leaves just "(".
            string channalStr = "(";
            for (int i = 0; i < G_ChannalIndexList.Count; i++)
            {
                channalStr += "A";
                channalStr += G_ChannalIndexList[i].ToString("D2");
                if (i == (G_ChannalIndexList.Count - 1))
                {
                    channalStr += ")";
                }
                else
                {
                    channalStr += ",";
                }
            }
            string getCommand = "";
            // For example, channels (A01,A12), unit V, PointPerPackage 10 and an empty InPutFM
            // send "AT+GETSD=(A01,A12);V;10;\r\n". With InPutFM "abc", the command ends "10;(abc)"
            // instead of ";".
            if (InPutFM == "")
            {
                getCommand = channalStr + ";" + unit + ";" + PointPerPackage.ToString() + ";";
            }
            else
            {
                getCommand = channalStr + ";" + unit + ";" + PointPerPackage.ToString() + ";(" + InPutFM + ")";
            }
            flag = SendCanFdData("AT+GETSD=" + getCommand.ToString() + "\r\n");
            // flag is read inside the lambda, and Invoke waits for it to finish. On success it
            // starts auto-save and the timers, then locks the channel controls. On failure it
            // undoes mIsRealTime and the test state, and unlocks the controls.
            Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                if (flag)
                {
                    if (AutoSave)
                    {
                        StartAuto();
                    }
                    // The real-time timer runs only when RealTimeInput is positive; zero or
                    // negative means there is no timed stop from this path.
                    if (RealTimeInput > 0)
                    {
                        mRealTimeTimer.Interval = TimeSpan.FromSeconds(RealTimeInput);
                        mRealTimeTimer.Start();
                    }
                    mRecevieTimer.Start();
                    mRealValueUpdateTimer.Start();
                    DisableChannel();
                    DisEnableReal();
                    // The validation timer starts only during a test and only when time is
                    // positive.
                    if (mTestFlag == true && time > 0)
                    {
                        mTestValidationTimer.Interval = TimeSpan.FromSeconds(time);
                        mTestValidationTimer.Start();
                    }
                }
                else
                {
                    mIsRealTime = false;
                    mTestErrorFlag = true;
                    mTestFlag = false;
                    EnableChannel();
                    EnableReal();
                    if (!mIsCommunicateTestFlag)
                    {
                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.lCHINESE)
                        {
                            MessageBoxDialog messageBoxDialog = new MessageBoxDialog("错误", "通信失败");
                            messageBoxDialog.ShowDialog();
                        }
                        else
                        {
                            MessageBoxDialog messageBoxDialog = new MessageBoxDialog("Error", "communication failure");
                            messageBoxDialog.ShowDialog();
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Follows the same steps, timings and state changes as WaiteCanDefaultThread but sends
        /// through SendCanFdData_FD. A change to one of the two usually has to be made in the other
        /// as well.
        /// </summary>
        private void WaiteCanDefaultThread_FD(object o)
        {
            //标志位置起
            mReceviceOKflag = false;
            mCheckflag = true;
            int time = (int)o;
            bool flag = SendCanFdData_FD("AT+GETSD=STOP\r\n");
            if (!flag)
            {
                if (!mIsCommunicateTestFlag)
                {
                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.lCHINESE)
                        {
                            MessageBoxDialog messageBoxDialog = new MessageBoxDialog("错误", "Send GETSD STOP failure");
                            messageBoxDialog.ShowDialog();
                        }
                        else
                        {
                            MessageBoxDialog messageBoxDialog = new MessageBoxDialog("Error", "Send GETSD STOP failure");
                            messageBoxDialog.ShowDialog();
                        }
                        EnableChannel();
                        EnableReal();
                    }));
                }
                mTestErrorFlag = true;
                mTestFlag = false;
                return;
            }
            Thread.Sleep(200);

            flag = SendCanFdData_FD("AT+SMPR=" + SampRate.ToString() + "\r\n");
            if (!flag)
            {
                if (!mIsCommunicateTestFlag)
                {
                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.lCHINESE)
                        {
                            MessageBoxDialog messageBoxDialog = new MessageBoxDialog("错误", "设置采样率失败");
                            messageBoxDialog.ShowDialog();
                        }
                        else
                        {
                            MessageBoxDialog messageBoxDialog = new MessageBoxDialog("Error", "Set SampRate failure");
                            messageBoxDialog.ShowDialog();
                        }
                        EnableChannel();
                        EnableReal();
                    }));
                }
                mTestErrorFlag = true;
                mTestFlag = false;
                return;
            }
            // Same bounded wait as in the non-FD version: more than 3000 passes of at least 1 ms
            // each before it reports failure.
            int sum = 0;
            while (true)
            {
                if (sum > 3000)
                {
                    if (!mIsCommunicateTestFlag)
                    {
                        Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.lCHINESE)
                            {
                                MessageBoxDialog messageBoxDialog = new MessageBoxDialog("错误", "设置采样率失败");
                                messageBoxDialog.ShowDialog();
                            }
                            else
                            {
                                MessageBoxDialog messageBoxDialog = new MessageBoxDialog("Error", "Set SampRate failure");
                                messageBoxDialog.ShowDialog();
                            }
                            EnableChannel();
                            EnableReal();
                        }));
                    }
                    mTestErrorFlag = true;
                    mTestFlag = false;
                    return;
                }
                ++sum;
                if (mReceviceOKflag != false)
                {
                    break;
                }
                Thread.Sleep(1);
            }

            mIsRealTime = true;
            string unit = "E";
            if (SelectUnit == "ENG")
            {
                unit = "E";
            }
            else if (SelectUnit == "MV/V")
            {
                unit = "V";
            }
            else if (SelectUnit == "MV")
            {
                unit = "M";
            }
            else if (SelectUnit == "AD Count")
            {
                unit = "C";
            }
            // Builds the same "(A01,A12)"-style list as the non-FD version.
            string channalStr = "(";
            for (int i = 0; i < G_ChannalIndexList.Count; i++)
            {
                channalStr += "A";
                channalStr += G_ChannalIndexList[i].ToString("D2");
                if (i == (G_ChannalIndexList.Count - 1))
                {
                    channalStr += ")";
                }
                else
                {
                    channalStr += ",";
                }
            }
            string getCommand = "";
            if (InPutFM == "")
            {
                getCommand = channalStr + ";" + unit + ";" + PointPerPackage.ToString() + ";";
            }
            else
            {
                getCommand = channalStr + ";" + unit + ";" + PointPerPackage.ToString() + ";(" + InPutFM + ")";
            }
            flag = SendCanFdData_FD("AT+GETSD=" + getCommand.ToString() + "\r\n");
            Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                if (flag)
                {
                    if (AutoSave)
                    {
                        StartAuto();
                    }
                    if (RealTimeInput > 0)
                    {
                        mRealTimeTimer.Interval = TimeSpan.FromSeconds(RealTimeInput);
                        mRealTimeTimer.Start();
                    }
                    mRecevieTimer.Start();
                    mRealValueUpdateTimer.Start();
                    DisableChannel();
                    DisEnableReal();
                    if (mTestFlag == true && time > 0)
                    {
                        mTestValidationTimer.Interval = TimeSpan.FromSeconds(time);
                        mTestValidationTimer.Start();
                    }
                }
                else
                {
                    mIsRealTime = false;
                    mTestErrorFlag = true;
                    mTestFlag = false;
                    EnableChannel();
                    EnableReal();
                    if (!mIsCommunicateTestFlag)
                    {
                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.lCHINESE)
                        {
                            MessageBoxDialog messageBoxDialog = new MessageBoxDialog("错误", "通信失败");
                            messageBoxDialog.ShowDialog();
                        }
                        else
                        {
                            MessageBoxDialog messageBoxDialog = new MessageBoxDialog("Error", "communication failure");
                            messageBoxDialog.ShowDialog();
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// This path sets mIsRealTime before the first send and does not wait on mReceviceOKflag.
        /// It calls SendCanData twice with mPackTime, first with false and then with true. If the
        /// first call fails, mIsRealTime is reset on this worker thread. If the second fails, it is
        /// reset inside the UI dispatch.
        /// </summary>
        private void WaiteCanM8232B3Thread(object o)
        {
            mIsRealTime = true;
            int time = (int)o;
            // The uint cast of mPackTime is unchecked by default, so a negative value would wrap
            // to a large number.
            bool flag = SendCanData(false, (uint)mPackTime);
            if (flag == false)
            {
                mIsRealTime = false;
                if (!mIsCommunicateTestFlag)
                {
                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.lCHINESE)
                        {
                            MessageBoxDialog messageBoxDialog = new MessageBoxDialog("错误", "通信失败");
                            messageBoxDialog.ShowDialog();
                        }
                        else
                        {
                            MessageBoxDialog messageBoxDialog = new MessageBoxDialog("Error", "communication failure");
                            messageBoxDialog.ShowDialog();
                        }
                        EnableChannel();
                        EnableReal();
                    }));
                }
                mTestErrorFlag = true;
                mTestFlag = false;
                return;
            }
            // Between the two sends, mCanAllDataQueue is emptied, and mClearCanDataFlag is false
            // for about 30 ms and then true for 30 ms more. Any other reader of the flag sees this
            // window, and the second send comes only after it.
            mCanAllDataQueue.Clear();
            mClearCanDataFlag = false;
            Thread.Sleep(30);
            mClearCanDataFlag = true;
            Thread.Sleep(30);
            flag = SendCanData(true, (uint)mPackTime);
            // Success runs the same UI start-up as the default path: auto-save, optional real-time
            // timer, receive and value-update timers, locked controls, and the test timer when
            // time > 0.
            if (flag)
            {
                Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    if (AutoSave)
                    {
                        StartAuto();
                    }
                    if (RealTimeInput > 0)
                    {
                        mRealTimeTimer.Interval = TimeSpan.FromSeconds(RealTimeInput);
                        mRealTimeTimer.Start();
                    }

                    mRecevieTimer.Start();
                    mRealValueUpdateTimer.Start();
                    DisableChannel();
                    DisEnableReal();
                    if (mTestFlag == true && time > 0)
                    {
                        mTestValidationTimer.Interval = TimeSpan.FromSeconds(time);
                        mTestValidationTimer.Start();
                    }
                }));
            }
            else
            {
                Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    mIsRealTime = false;
                    mTestErrorFlag = true;
                    mTestFlag = false;
                    EnableChannel();
                    EnableReal();
                    if (!mIsCommunicateTestFlag)
                    {
                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.lCHINESE)
                        {
                            MessageBoxDialog messageBoxDialog = new MessageBoxDialog("错误", "通信失败");
                            messageBoxDialog.ShowDialog();
                        }
                        else
                        {
                            MessageBoxDialog messageBoxDialog = new MessageBoxDialog("Error", "communication failure");
                            messageBoxDialog.ShowDialog();
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// Same sequence as WaiteCanM8232B3Thread but through SendCanData_FD, so the two should be
        /// kept in step.
        /// </summary>
        private void WaiteCanM8232B3Thread_FD(object o)
        {
            mIsRealTime = true;
            int time = (int)o;
            bool flag = SendCanData_FD(false, (uint)mPackTime);
            if (flag == false)
            {
                mIsRealTime = false;
                if (!mIsCommunicateTestFlag)
                {
                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.lCHINESE)
                        {
                            MessageBoxDialog messageBoxDialog = new MessageBoxDialog("错误", "通信失败");
                            messageBoxDialog.ShowDialog();
                        }
                        else
                        {
                            MessageBoxDialog messageBoxDialog = new MessageBoxDialog("Error", "communication failure");
                            messageBoxDialog.ShowDialog();
                        }
                        EnableChannel();
                        EnableReal();
                    }));
                }
                mTestErrorFlag = true;
                mTestFlag = false;
                return;
            }
            // The same queue clear and 30 ms + 30 ms flag window as in the non-FD version happen
            // before the second send.
            mCanAllDataQueue.Clear();
            mClearCanDataFlag = false;
            Thread.Sleep(30);
            mClearCanDataFlag = true;
            Thread.Sleep(30);
            flag = SendCanData_FD(true, (uint)mPackTime);
            if (flag)
            {
                Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    if (AutoSave)
                    {
                        StartAuto();
                    }
                    if (RealTimeInput > 0)
                    {
                        mRealTimeTimer.Interval = TimeSpan.FromSeconds(RealTimeInput);
                        mRealTimeTimer.Start();
                    }

                    mRecevieTimer.Start();
                    mRealValueUpdateTimer.Start();
                    DisableChannel();
                    DisEnableReal();
                    if (mTestFlag == true && time > 0)
                    {
                        mTestValidationTimer.Interval = TimeSpan.FromSeconds(time);
                        mTestValidationTimer.Start();
                    }
                }));
            }
            else
            {
                Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    mIsRealTime = false;
                    mTestErrorFlag = true;
                    mTestFlag = false;
                    EnableChannel();
                    EnableReal();
                    if (!mIsCommunicateTestFlag)
                    {
                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.lCHINESE)
                        {
                            MessageBoxDialog messageBoxDialog = new MessageBoxDialog("错误", "通信失败");
                            messageBoxDialog.ShowDialog();
                        }
                        else
                        {
                            MessageBoxDialog messageBoxDialog = new MessageBoxDialog("Error", "communication failure");
                            messageBoxDialog.ShowDialog();
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// Sends "-1:0\r\n" through the same channel as the "0:0" command in CheckEthercatSensor,
        /// then pauses 10 ms before the caller goes on.
        /// </summary>
        private void StopTcpClient()                                // 停止客户端
        {
            string step1 = "-1:0\r\n";
            byte[] asciiData = System.Text.Encoding.UTF8.GetBytes(step1);
            mTCPServerSOEM.OnTcpSeverSend(asciiData);
            Thread.Sleep(10);
        }

        /// <summary>
        /// Stops the client, resets mTCPServerSOEM, and sets its slave id from the mSlaveId field.
        /// It then starts SRI_Ethercat.exe from the application's base directory without a window.
        /// The arguments are the mnetCardsMap entry for the selected card and UDP_SERVER_PORT,
        /// separated by a space. If the executable is missing, nothing is started and the method
        /// still returns true.
        /// </summary>
        private bool StartSRI_Ethercat(int sampRate, int SlaveId = 0)
        {
            StopTcpClient();
            mTCPServerSOEM.ClearStatus();
            mTCPServerSOEM.SetSlaveId(mSlaveId);

            string strPath = AppDomain.CurrentDomain.BaseDirectory + "SRI_Ethercat.exe";
            if (File.Exists(strPath))
            {
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = strPath,
                    Arguments = mnetCardsMap[SelectedNetworkCard] + " " + UDP_SERVER_PORT.ToString(),
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                };
                using Process consoleProcess = new Process
                {
                    StartInfo = startInfo
                };
                consoleProcess.Start();
                // The success check counts every running process named SRI_Ethercat, including any
                // started earlier. The objects are disposed right away because only their number
                // is used.
                Process[] processes = Process.GetProcessesByName("SRI_Ethercat");
                foreach (Process p in processes)
                {
                    p.Dispose();
                }
                // Returns false only when the executable exists but no process with that name is
                // found after Start.
                if (processes.Length == 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Trims the input, then reads it as hex if it starts with "0x" or "0X", and as decimal
        /// otherwise. For example, " 0x1A " gives 26 and "42" gives 42. A hex value above 7FFFFFFF
        /// wraps negative, so "0xFFFFFFFF" gives -1. Invalid digits make Convert throw
        /// FormatException, and a null input throws at Trim.
        /// </summary>
        public int ConvertStringToNumber(string input)          // 字符串转十六进制或十进制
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
    }
}
