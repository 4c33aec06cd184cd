/*
 * Prepares and starts real-time acquisition. It returns true once the acquisition state is set up,
 * or false after a localized dialog explains why not. It first forces SkipInput to at least 1,
 * sizes the plot FIFO and clears the auto-save queue and the per-channel lists. Only when
 * ConnectFlag is set does it branch on SelectCommunicate into serial/Ethernet, EtherCAT, CAN and
 * CAN FD paths; serial/Ethernet, CAN and CAN FD then split on a protocol selection into a Default
 * path, which rebuilds the channel list and restarts the mDASModule protocol, and another path
 * that keeps the existing channels. Every path checks the sample rate, derives mPackTime,
 * mPanckCount and mCacheCount from SampRate and SkipInput, and clears the buffers and receive
 * statistics; each successful path ends with DisableChannel and DisEnableReal. Most dialogs are
 * suppressed while mIsCommunicateTestFlag is set, and any exception clears mIsRealTime and returns
 * false.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics.Eventing.Reader;
using System.Drawing.Imaging;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using sriModernUI;
using Wpf.Ui.Demo.Simple.Common;
using Wpf.Ui.Demo.Simple.Models;
using Wpf.Ui.Demo.Simple.ViewModels;
using Wpf.Ui.Demo.Simple.Views.Control;

namespace Wpf.Ui.Demo.Simple.ViewModels
{
    public partial class RDPageViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Returns true once real-time state is ready, and resetZero decides whether per-channel
        /// zero offsets survive the start. With resetZero true, the non-decoupling Default paths
        /// rebuild mRealDataList from the INI file, and the other paths clear each item's Offset.
        /// With false, existing items and their Offset are kept and only the readings are zeroed.
        /// The two decoupling branches clear Offset whatever resetZero is.
        /// </summary>
        private bool TestStartRealTime(bool resetZero)
        {

            // SkipInput is the divisor in the FIFO size and in every Freq calculation below, so it
            // is raised to at least 1 before anything else. This change stays even when the start
            // is rejected later.
            if (SkipInput <= 0)
            {
                SkipInput = 1;
            }
            // The FIFO holds the display duration times the samples per second left after
            // skipping. Example: duration 10, SampRate 1000 and SkipInput 4 give 10 × 250 = 2500
            // points. When SampRate is zero or smaller than SkipInput, the capacity set by an
            // earlier run is left as it was.
            if (SampRate > 0&&SampRate >= SkipInput)
            {
                mOnlineDataPloter.SetFifoCapacity(SystemSettingsViewModel.G_Realtimecurvedisplayduration * (SampRate / SkipInput));
            }
            // The auto-save queue is emptied before any validation, so even a start that fails
            // afterwards throws away rows still waiting from the previous run.
            mAutoSvaeRealtimeDataDataQueue.Clear();
            // baseTime becomes midnight of the current local day, with hour, minute, second and
            // millisecond all zero.
            baseTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0, 0);
            try
            {
                // These two loops empty each per-channel list but keep its key. The non-decoupling
                // Default paths later replace the maps entirely, while the other paths go on using
                // the existing keys.
                foreach (KeyValuePair<int, List<double>> item in mVppMap)
                {
                    item.Value.Clear();
                }
                foreach (KeyValuePair<int, List<double>> item in mCalcZeroMap)
                {
                    item.Value.Clear();
                }

                // Nothing is configured unless a device connection is flagged; otherwise control
                // goes to the else near the end, which only shows a connect-first message.
                if (ConnectFlag)
                {                   
                    // Serial port and Ethernet share one path. SelectProtocol then chooses between
                    // the Default protocol, which reconfigures mDASModule and the device, and any
                    // other protocol, handled in the else branch without device commands.
                    if (SelectCommunicate == (int)CommunicateType.SerialPort || SelectCommunicate == (int)CommunicateType.Ethernet)
                    {
                        if (SelectProtocol == "Default")
                        {
                            // The channel list is rebuilt from the checkbox rows in their display
                            // order, taking only rows that are checked and not flagged
                            // IsSelectRow. This order fixes the position indexes used below for
                            // mVppMap, mCalcZeroMap and mRealDataList.
                            G_ChannalIndexList.Clear();
                            foreach (CheckBoxItem item in CheckBoxItems)
                            {
                                if (!item.IsSelectRow && item.IsChecked)
                                {
                                    G_ChannalIndexList.Add(item.ChannelIndex);
                                }
                            }
                            // With no channel checked, the start is refused by the matching else
                            // further down, before any device command is sent.
                            if (G_ChannalIndexList.Count > 0)
                            {
                                // Points per package must lie between 1 and 1024 inclusive, so 0
                                // and 1025 both fail. The check comes before anything is sent to
                                // the device.
                                if (PointPerPackage > 1024 || PointPerPackage < 1)
                                {
                                    // mIsCommunicateTestFlag only silences the dialog: the method
                                    // still returns false, so a test caller sees just the result.
                                    if (!mIsCommunicateTestFlag)
                                    {
                                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                            new MessageBoxDialog("错误", "每包点数范围为1--1024").ShowDialog();
                                        else
                                            new MessageBoxDialog("Error", "PointPerPackage range is 1--1024 ").ShowDialog();
                                    }
                                    return false;
                                }
                                // A sample rate of zero or below is rejected here because
                                // mPackTime and Freq further down divide by it.
                                if(SampRate<=0)
                                {
                                    if (!mIsCommunicateTestFlag)
                                    {
                                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                            new MessageBoxDialog("错误", "采样率需要大于0").ShowDialog();
                                        else
                                            new MessageBoxDialog("Error", "The sampling rate needs to be greater than 0 ").ShowDialog();
                                    }
                                    return false;
                                }
                                // While the static ExportDataDialog.ExportFlag is set, starting is
                                // refused, so the buffers cleared below are left untouched until
                                // the flag drops.
                                if (ExportDataDialog.ExportFlag)
                                {
                                    if (!mIsCommunicateTestFlag)
                                    {
                                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                            new MessageBoxDialog("警告", "请等待保存数据完成").ShowDialog();
                                        else
                                            new MessageBoxDialog("Warning", "Please wait for the completion of saving data").ShowDialog();
                                    }
                                    return false;
                                }

                                // The protocol is stopped and restarted with a size of selected
                                // channels times points per package; 3 channels at 200 points give
                                // 600. A 10 ms sleep separates the stop from the restart.
                                mDASModule.OnStopNeworkProtocol();
                                Thread.Sleep(10);
                                if (!mDASModule.OnRunNewworkProtocol(SelectUnit, SelectProtocol, G_ChannalIndexList.Count() * PointPerPackage, false))
                                {
                                    // This failure dialog is shown even when
                                    // mIsCommunicateTestFlag is set, unlike the other dialogs on
                                    // this path.
                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                        new MessageBoxDialog("错误", "RunNewworkProtocol failure").ShowDialog();
                                    else
                                        new MessageBoxDialog("Error", "RunNewworkProtocol failure").ShowDialog();
                                    return false;
                                }
                                // GETSD STOP is sent before the rate is set, and the start is
                                // abandoned if it fails. responseData is declared here through the
                                // out parameter and is reused by the SMPR call below without being
                                // read.
                                if (!mDASModule.SendCommand("GETSD", "STOP", out string responseData, 0))
                                {
                                    if (!mIsCommunicateTestFlag)
                                    {
                                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                            new MessageBoxDialog("错误", "Send GETSD STOP failure").ShowDialog();
                                        else
                                            new MessageBoxDialog("Error", "Send GETSD STOP failure").ShowDialog();
                                    }
                                    return false;
                                }
                                Thread.Sleep(200);//适当延时保证相应的指令没有"余热"
                                // The skip and sample counters, the receive counters, the
                                // timestamp list and CalcSampRate are zeroed, so figures from an
                                // earlier run do not mix into the new one.
                                m20SkipInterval = 0;
                                m20SampleCounter = 0;
                                mInputSampleCounter = 0;
                                m20SkipInterval = 0;
                                m20SampleCounter = 0;
                                mInputSampleCounter = 0;
                                mRecevieCount = 0;
                                mTimeRecevieCount.Clear();
                                mRecevieNum = 0;
                                CalcSampRate = 0;

                                // SMPR carries SampRate as decimal text, so 2000 is sent as
                                // "2000". If it fails, the start stops with the counters above
                                // already cleared.
                                if (!mDASModule.SendCommand("SMPR", SampRate.ToString(), out responseData, 2))
                                {
                                    if (!mIsCommunicateTestFlag)
                                    {
                                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                            new MessageBoxDialog("错误", "设置采样率失败").ShowDialog();
                                        else
                                            new MessageBoxDialog("Error", "Set SampRate failure").ShowDialog();
                                    }

                                    return false;
                                }
                                // mInputSkipInterval takes the SkipInput value after it has been
                                // raised to at least 1.
                                if (SkipInput <= 0)
                                {
                                    SkipInput = 1;
                                }
                                mInputSkipInterval = SkipInput;
                                // Freq is the rate left after skipping, and it picks mPanckCount:
                                // above 50 it is Freq / 10, above 20 it is 2, otherwise 1.
                                // Example: SampRate 1000 and SkipInput 2 give Freq 500 and
                                // mPanckCount 50; SampRate 30 with SkipInput 1 gives 2; SampRate
                                // 20 gives 1.
                                var Freq = SampRate / SkipInput;

                                if (Freq > 50)
                                {
                                    mPanckCount = Freq / 10;
                                }
                                else if (Freq > 20)
                                {
                                    mPanckCount = 2;
                                }
                                else
                                {
                                    mPanckCount = 1;
                                }
                                // mCacheCount starts equal to the mPanckCount just chosen.
                                mCacheCount = mPanckCount;
                                // mPackTime is 1000 divided by SampRate in floating point, so a
                                // rate of 500 gives 2.0 and a rate of 3 gives about 333.33.
                                mPackTime = 1000.0 / SampRate;
                                // moverflowCount restarts at zero. The plotter is reinitialised
                                // here, whereas the non-Default paths call ClearPloter instead.
                                moverflowCount = 0.0;
                                mOnlineDataPloter.InitPloter();
                                // T, tempData and avgTempData are emptied and ClearCalcData runs
                                // before mFirstPack is raised, so the first packet of the new run
                                // meets empty buffers.
                                T.Clear();
                                tempData.Clear();
                                avgTempData.Clear();
                                ClearCalcData();
                                mFirstPack = true;
                                //12CH六通道解耦设置
                                if (DecouplingSetting6CHViewModel.G_EnableDecouplingSetting6CH)
                                {
                                    // In 6-channel decoupling mode, the keys CH1 through CH24 are
                                    // set to 0.0, because i runs from 1 while below 25.
                                    for (int i = 1; i < 25; ++i)
                                    {
                                        mDecouplingSetting6CHRealValue["CH" + i.ToString()] = 0.0;
                                    }
                                    // In decoupling mode, G_SaveData, mVppMap and mCalcZeroMap are
                                    // emptied in place rather than rebuilt, so their keys from the
                                    // previous run remain.
                                    foreach (KeyValuePair<int, List<double>> item in G_SaveData)
                                    {
                                        item.Value.Clear();
                                    }
                                    foreach (KeyValuePair<int, List<double>> item in mVppMap)
                                    {
                                        item.Value.Clear();
                                    }
                                    foreach (KeyValuePair<int, List<double>> item in mCalcZeroMap)
                                    {
                                        item.Value.Clear();
                                    }
                                    // All five readings of each existing item go to zero, Offset
                                    // included, whatever resetZero says.
                                    foreach (RealDataItem item in mRealDataList)
                                    {
                                        item.Vpp = 0.0;
                                        item.Value = 0.0;
                                        item.Offset = 0.0;
                                        item.OringinValue = 0.0;
                                        item.CalcValue = 0.0;
                                    }
                                }
                                else if (DecouplingSetting12CHViewModel.G_EnableDecouplingSetting12CH)
                                {
                                    // 12-channel decoupling resets the keys CH1 through CH12 and
                                    // otherwise matches the 6-channel branch, again zeroing Offset
                                    // regardless of resetZero.
                                    for (int i = 1; i < 13; ++i)
                                    {
                                        mDecouplingSetting12CHRealValue["CH" + i.ToString()] = 0.0;
                                    }
                                    foreach (KeyValuePair<int, List<double>> item in G_SaveData)
                                    {
                                        item.Value.Clear();
                                    }
                                    foreach (KeyValuePair<int, List<double>> item in mVppMap)
                                    {
                                        item.Value.Clear();
                                    }
                                    foreach (KeyValuePair<int, List<double>> item in mCalcZeroMap)
                                    {
                                        item.Value.Clear();
                                    }
                                    foreach (RealDataItem item in mRealDataList)
                                    {
                                        item.Vpp = 0.0;
                                        item.Value = 0.0;
                                        item.Offset = 0.0;
                                        item.OringinValue = 0.0;
                                        item.CalcValue = 0.0;
                                    }
                                }
                                else
                                {
                                    // Without decoupling, the three maps are rebuilt from the new
                                    // channel list. Example: channels 2 and 5 give mVppMap and
                                    // mCalcZeroMap keys 0 and 1, by position, but G_SaveData keys
                                    // 2 and 5, by channel number.
                                    mVppMap.Clear();
                                    mCalcZeroMap.Clear();
                                    G_SaveData.Clear();
                                    // Only when resetZero is set is mRealDataList emptied and
                                    // repopulated, which drops every stored Offset.
                                    if (resetZero)
                                    {
                                        mRealDataList.Clear();
                                    }
                                    for (int i = 0; i < G_ChannalIndexList.Count(); i++)
                                    {
                                        if (resetZero)
                                        {
                                            // Each new item's visibility is read from the DisPlay
                                            // section of the INI file under the key CHn, with true
                                            // as the default.
                                            bool isShow = mIniParserHelper.ReadBool("DisPlay", "CH" + G_ChannalIndexList[i].ToString(), true);
                                            RealDataItem realDataItem = new RealDataItem
                                            {
                                                CalcValue = 0,
                                                channelIndex = G_ChannalIndexList[i],
                                                Value = 0,
                                                Vpp = 0,
                                                Offset = 0,
                                            };
                                            realDataItem.CheckBoxContent = "CH" + G_ChannalIndexList[i].ToString();
                                            realDataItem.IsChecked = isShow;
                                            // The colour is looked up in mchannelCoclor with the
                                            // same CHn text, so that table needs an entry for
                                            // every channel that can be selected.
                                            realDataItem.ShowColor = mchannelCoclor[realDataItem.CheckBoxContent];
                                            mRealDataList.Add(realDataItem);
                                        }
                                        else
                                        {
                                            // When offsets are kept, items are reused by position.
                                            // mRealDataList must therefore already hold at least
                                            // as many items as selected channels, in the same
                                            // order. An index past its end throws, and the catch
                                            // below reports it. Offset is deliberately left as it
                                            // is.
                                            mRealDataList[i].CalcValue = 0;
                                            mRealDataList[i].Value = 0;
                                            mRealDataList[i].Vpp = 0;
                                        }

                                        // Fresh empty lists are stored for each position and
                                        // channel, replacing the ones cleared above.
                                        mVppMap[i] = new List<double>();
                                        mCalcZeroMap[i] = new List<double>();
                                        G_SaveData[G_ChannalIndexList[i]] = new List<double>();
                                    }
                                }
                                // mLastSelectUnit records the unit this run was configured with.
                                mLastSelectUnit = SelectUnit;

                                // mIsRealTime goes true before StartRealTimeNew is called and is
                                // set back to false if that call fails.
                                mIsRealTime = true;

                                // Every item is then marked checked, so each channel starts
                                // visible even if the INI value read above was false.
                                foreach (RealDataItem item in mRealDataList)
                                {
                                    item.IsChecked = true;
                                }
                                // StartRealTimeNew receives the channel numbers as an array,
                                // InPutFM, and the points per package as text. Auto-save, the
                                // timers and the UI lock are engaged only when it succeeds.
                                if (mDASModule.StartRealTimeNew(SelectUnit, G_ChannalIndexList.ToArray(), InPutFM, PointPerPackage.ToString()))
                                {
                                    if (AutoSave)
                                    {
                                        StartAuto();
                                    }
                                    // With RealTimeInput above zero, mRealTimeTimer gets that many
                                    // seconds as its interval and is started; zero or less leaves
                                    // it untouched.
                                    if (RealTimeInput > 0)
                                    {
                                        mRealTimeTimer.Interval = TimeSpan.FromSeconds(RealTimeInput);
                                        mRealTimeTimer.Start();
                                    }
                                    // On success, mRecevieTimer and mRealValueUpdateTimer are
                                    // started, then DisableChannel and DisEnableReal run.
                                    mRecevieTimer.Start();
                                    mRealValueUpdateTimer.Start();
                                    DisableChannel();
                                    DisEnableReal();
                                }
                                else
                                {
                                    mIsRealTime = false;
                                    if (!mIsCommunicateTestFlag)
                                    {
                                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                            new MessageBoxDialog("错误", "通信失败").ShowDialog();
                                        else
                                            new MessageBoxDialog("Error", "communication failure").ShowDialog();
                                    }
                                    return false;
                                }
                                return true;
                            }
                            else
                            {
                                // Reached when no usable channel row is checked; the device has
                                // not been contacted yet on this path.
                                if (!mIsCommunicateTestFlag)
                                {
                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                        new MessageBoxDialog("错误", "至少选择一个频道").ShowDialog();
                                    else
                                        new MessageBoxDialog("Error", "Select at least one channel").ShowDialog();
                                }
                                return false;
                            }
                        }
                        else
                        {       
                            // The non-Default serial/Ethernet path sends nothing to mDASModule and
                            // keeps the current channel list and mRealDataList. It only resets
                            // buffers, statistics and timers.
                            if (ExportDataDialog.ExportFlag)
                            {
                                if (!mIsCommunicateTestFlag)
                                {
                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                        new MessageBoxDialog("错误", "请等待导出完成").ShowDialog();
                                    else
                                        new MessageBoxDialog("Warning", "Please wait for the export to complete").ShowDialog();
                                }
                                return false;
                            }
                            // Readings are cleared before the sample-rate check, so a rejected
                            // start still leaves every item's Vpp, Value, CalcValue and
                            // OringinValue at zero.
                            mOnlineDataPloter.ClearPloter();
                            foreach (KeyValuePair<int, List<double>> item in G_SaveData)
                            {
                                item.Value.Clear();
                            }
                            foreach (RealDataItem item in mRealDataList)
                            {
                                item.Vpp = 0.0;
                                item.Value = 0.0;
                                item.CalcValue = 0.0;
                                if (resetZero)
                                {
                                    // Offset is cleared only when resetZero is set, so a start
                                    // with false keeps the zero point.
                                    item.Offset = 0.0;
                                }
                                item.OringinValue = 0.0;
                            }
                            if (SkipInput <= 0)
                            {
                                SkipInput = 1;
                            }
                            // The rate check sits after the resets on this path, but it still
                            // comes before any division by SampRate.
                            if (SampRate <= 0)
                            {
                                if (!mIsCommunicateTestFlag)
                                {
                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                        new MessageBoxDialog("错误","采样率需要大于0").ShowDialog();
                                    else
                                        new MessageBoxDialog("Error", "The sampling rate needs to be greater than 0 ").ShowDialog();
                                }

                                return false;
                            }
                            // mPackTime and mPanckCount follow the same rules as the Default path.
                            // mInputSkipInterval is not updated here, so it keeps the value of an
                            // earlier Default start.
                            mPackTime = 1000.0 / SampRate;
                            var Freq = SampRate / SkipInput;

                            if ( Freq> 50)
                            {
                                mPanckCount = Freq / 10;
                            }
                            else if (Freq > 20)
                            {
                                mPanckCount = 2;
                            }
                            else
                            {
                                mPanckCount = 1;
                            }
                            mCacheCount = mPanckCount;
                            mFirstPack = true;
                            // m20SkipInterval and moverflowCount restart at zero. The plot was
                            // already cleared above, so InitPloter is not called on this path.
                            m20SkipInterval = 0;
                            moverflowCount = 0.0;


                            T.Clear();
                            tempData.Clear();
                            avgTempData.Clear();
                            ClearCalcData();

                            // The receive statistics restart from zero, as on the Default path.
                            mInputSampleCounter = 0;
                            m20SampleCounter = 0;
                            mRecevieCount = 0;
                            mTimeRecevieCount.Clear();
                            mRecevieNum = 0;
                            CalcSampRate = 0;

                            // mIsRealTime is set without any device call to confirm it, so this
                            // path returns true once the timers are started.
                            mIsRealTime = true;
                            if (AutoSave)
                            {
                                StartAuto();
                            }
                            // As on the Default path, RealTimeInput above zero sets and starts
                            // mRealTimeTimer, and the receive and update timers start regardless.
                            if (RealTimeInput > 0)
                            {
                                mRealTimeTimer.Interval = TimeSpan.FromSeconds(RealTimeInput);
                                mRealTimeTimer.Start();
                            }
                            mRecevieTimer.Start();
                            mRealValueUpdateTimer.Start();
                            DisableChannel();
                            DisEnableReal();
                           
                            return true;
                        }
                    }
                    else if (SelectCommunicate == (int)CommunicateType.Ethercat)
                    {
                        // EtherCAT refuses to start during an export, then clears the plot and
                        // readings the same way as the non-Default serial path before it checks
                        // the rate.
                        if (ExportDataDialog.ExportFlag)
                        {
                            if (!mIsCommunicateTestFlag)
                            {
                                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                    new MessageBoxDialog("错误", "请等待导出完成").ShowDialog();
                                else
                                    new MessageBoxDialog("Warning", "Please wait for the export to complete").ShowDialog();
                            }
                            return false;
                        }
                        mOnlineDataPloter.ClearPloter();
                        foreach (KeyValuePair<int, List<double>> item in G_SaveData)
                        {
                            item.Value.Clear();
                        }
                        foreach (RealDataItem item in mRealDataList)
                        {
                            item.Vpp = 0.0;
                            item.Value = 0.0;
                            item.CalcValue = 0.0;
                            // Offset is cleared only when resetZero is set.
                            if (resetZero)
                            {
                                item.Offset = 0.0;
                            }
                            item.OringinValue = 0.0;
                        }
                        if (SkipInput <= 0)
                        {
                            SkipInput = 1;
                        }
                        if (SampRate <= 0)
                        {
                            if (!mIsCommunicateTestFlag)
                            {
                                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                    new MessageBoxDialog("错误","采样率需要大于0").ShowDialog();
                                else
                                    new MessageBoxDialog("Error","The sampling rate needs to be greater than 0 ").ShowDialog();
                            }
                            return false;
                        }
                        // mPackTime, Freq, mPanckCount and mCacheCount follow the rules described
                        // for the Default serial path, for example SampRate 1000 with SkipInput 1
                        // gives mPanckCount 100.
                        mPackTime = 1000.0 / SampRate;
                        var Freq = SampRate / SkipInput;
                        if (Freq > 50)
                        {
                            mPanckCount = Freq / 10;
                        }
                        else if (Freq > 20)
                        {
                            mPanckCount = 2;
                        }
                        else
                        {
                            mPanckCount = 1;
                        }
                        mCacheCount = mPanckCount;
                        mFirstPack = true;
                        m20SkipInterval = 0;
                        moverflowCount = 0.0;


                        T.Clear();
                        tempData.Clear();
                        avgTempData.Clear();
                        ClearCalcData();


                        // The sample and receive counters restart at zero before the slaves are
                        // checked.
                        mInputSampleCounter = 0;
                        m20SampleCounter = 0;

                        mRecevieCount = 0;
                        mTimeRecevieCount.Clear();
                        mRecevieNum = 0;
                        CalcSampRate = 0;




                        // Each slave in mSlavesList is checked in turn with a 1-based mSlaveId.
                        // The first one CheckEthercatSensor rejects ends the start, and its number
                        // appears in the message. An empty slave list skips the loop and carries
                        // on.
                        for (int slaveIndex = 0; slaveIndex < mSlavesList.Count; slaveIndex++)
                        {
                            mSlaveId = slaveIndex + 1;
                            if (!CheckEthercatSensor(true))
                            {
                                // SelectedSlave is assigned to itself before the failure dialog,
                                // and again after the receive text is built.
                                SelectedSlave = SelectedSlave;

                                if (!mIsCommunicateTestFlag)
                                {
                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                        new MessageBoxDialog("错误", "未识别到Northwind采集卡, mSlaveId:" + mSlaveId.ToString()).ShowDialog();
                                    else
                                        new MessageBoxDialog("Error", "Unrecognized Northwind acquisition card, mSlaveId:" + mSlaveId.ToString()).ShowDialog();
                                }
                                return false;
                            }
                        }

                        // ReceiveCount grows by the character count of mIsEthercatCheck, and the
                        // same text is appended to ReceiveText, as hex or as plain text depending
                        // on IsHexReceive.
                        ReceiveCount += mIsEthercatCheck.Length;
                        // GetEncoding("GBK") resolves only when a code-page encoding provider is
                        // available; otherwise it throws, and the catch below reports it.
                        byte[] asciiData = Encoding.GetEncoding("GBK").GetBytes(mIsEthercatCheck);
                        string recevieText = "";

                        if (IsHexReceive)
                        {
                            // Convert.ToHexString yields two uppercase hex digits per byte, so the
                            // length is even and each segment below is exactly two characters.
                            // Bytes 0x0A and 0xFF become "0AFF", then "0A FF", and "0A FF " once
                            // the trailing space is added.
                            string hexString = Convert.ToHexString(asciiData);
                            StringBuilder formattedHexString = new StringBuilder();

                            for (int i = 0; i < hexString.Length; i += 2)
                            {
                                if (i > 0)
                                    formattedHexString.Append(' '); // 添加空格分隔符
                                int bytesRemaining = hexString.Length - i;
                                int bytesInSegment = Math.Min(2, bytesRemaining);

                                formattedHexString.Append(hexString.Substring(i, bytesInSegment));
                            }
                            formattedHexString.Append(' ');

                            recevieText = formattedHexString.ToString();
                        }
                        else
                        {
                            // In text mode, the bytes are decoded back with the same encoding and
                            // NUL characters are removed before the text is appended.
                            recevieText = Encoding.GetEncoding("GBK").GetString(asciiData);
                            recevieText = recevieText.Replace("\0", string.Empty);
                        }
                        ReceiveText += recevieText;

                        SelectedSlave = SelectedSlave;

                        // The rate command for the TCP server is "0:" plus SampRate plus CRLF,
                        // encoded as UTF-8, so SampRate 1000 sends the bytes of "0:1000\r\n".
                        string sendText = "0:" + SampRate.ToString()+"\r\n";
                        byte[] newsendData = Encoding.UTF8.GetBytes(sendText);

                        bool sendOk = mTCPServerSOEM.OnTcpSeverSend(newsendData);
                        // SetIsStopUploadData(false) is called whether or not the send succeeded.
                        mTCPServerSOEM.SetIsStopUploadData(false);
                        if (sendOk)
                        {
                            mIsRealTime = true;
                            if (AutoSave)
                            {
                                StartAuto();
                            }
                            // With RealTimeInput above zero, WaiteOpThread runs on a background
                            // thread with the value passed as its boxed argument, in place of
                            // mRealTimeTimer. Being a background thread, it does not keep the
                            // process alive. This path starts mRealValueUpdateTimer but not
                            // mRecevieTimer.
                            if (RealTimeInput > 0)
                            {
                                Thread thread2 = new Thread(WaiteOpThread) { IsBackground = true };
                                thread2.Start(RealTimeInput);
                            }
                            mRealValueUpdateTimer.Start();
                            DisableChannel();
                            DisEnableReal();
                            return true;
                        }
                        else
                        {
                            // A failed send leaves mIsRealTime untouched, since this path sets it
                            // only on success.
                            if (!mIsCommunicateTestFlag)
                            {
                                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                    new MessageBoxDialog("错误","通信失败").ShowDialog();
                                else
                                    new MessageBoxDialog("Error","communication failure").ShowDialog();
                            }
                            return false;
                        }
                    }
                    else if (SelectCommunicate == (int)CommunicateType.Can)
                    {
                        // CAN needs SendframeID for both protocols, so it is checked before the
                        // protocol choice.
                        if (String.IsNullOrEmpty(SendframeID))
                        {
                            if (!mIsCommunicateTestFlag)
                            {
                                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                    new MessageBoxDialog("错误", "发送帧ID不能为空").ShowDialog();
                                else
                                    new MessageBoxDialog("Error", "The sending frame ID cannot be empty").ShowDialog();
                            }
                            return false;
                        }

                        // The CAN Default path follows the serial Default path, but it always
                        // passes "Default" to OnRunNewworkProtocol and sends neither GETSD nor
                        // SMPR.
                        if (SelectCanProtol == "Default")
                        {
                            // The channel list is rebuilt from the checked rows that are not
                            // flagged IsSelectRow. Its order sets the position keys of the maps
                            // below.
                            G_ChannalIndexList.Clear();
                            foreach (CheckBoxItem item in CheckBoxItems)
                            {
                                if (!item.IsSelectRow && item.IsChecked)
                                {
                                    G_ChannalIndexList.Add(item.ChannelIndex);
                                }
                            }
                            if (G_ChannalIndexList.Count > 0)
                            {
                                // The same limits apply as on serial: 1 to 1024 points per
                                // package, and a positive rate.
                                if (PointPerPackage > 1024 || PointPerPackage < 1)
                                {
                                    if (!mIsCommunicateTestFlag)
                                    {
                                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                            new MessageBoxDialog("错误", "每包点数范围为1--1024").ShowDialog();
                                        else
                                            new MessageBoxDialog("Error", "PointPerPackage range is 1--1024 ").ShowDialog();
                                    }
                                    return false;
                                }
                                if (SampRate <= 0)
                                {
                                    if (!mIsCommunicateTestFlag)
                                    {
                                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                            new MessageBoxDialog("错误", "采样率需要大于0").ShowDialog();
                                        else
                                            new MessageBoxDialog("Error", "The sampling rate needs to be greater than 0 ").ShowDialog();
                                    }
                                    return false;
                                }
                                if (ExportDataDialog.ExportFlag)
                                {
                                    if (!mIsCommunicateTestFlag)
                                    {
                                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                            new MessageBoxDialog("警告", "请等待保存数据完成").ShowDialog();
                                        else
                                            new MessageBoxDialog("Warning", "Please wait for the completion of saving data").ShowDialog();
                                    }
                                    return false;
                                }
                                // The buffer size is again channels times points per package; for
                                // example, 6 channels at 100 points give 600.
                                mDASModule.OnStopNeworkProtocol();
                                Thread.Sleep(10);
                                if (!mDASModule.OnRunNewworkProtocol(SelectUnit, "Default", G_ChannalIndexList.Count() * PointPerPackage, false))
                                {
                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                        new MessageBoxDialog("错误", "RunNewworkProtocol failure").ShowDialog();
                                    else
                                        new MessageBoxDialog("Error", "RunNewworkProtocol failure").ShowDialog();
                                    return false;
                                }

                                // The counters are cleared and mLastReceviceStr is emptied, so the
                                // previous run's last received string does not carry over.
                                m20SkipInterval = 0;
                                m20SampleCounter = 0;
                                mInputSampleCounter = 0;
                                mRecevieCount = 0;
                                mTimeRecevieCount.Clear();
                                mRecevieNum = 0;
                                CalcSampRate = 0;
                                mLastReceviceStr = "";


                                if (SkipInput < 1)
                                {
                                    SkipInput = 1;
                                }
                                mInputSkipInterval = SkipInput;

                                // Freq divides by mInputSkipInterval, just copied from SkipInput,
                                // so mPanckCount comes out as on the other paths: Freq 200 gives
                                // 20, Freq 40 gives 2.
                                var Freq = SampRate / mInputSkipInterval;
                                if (Freq > 50)
                                {
                                    mPanckCount = Freq / 10;
                                }
                                else if (Freq > 20)
                                {
                                    mPanckCount = 2;
                                }
                                else
                                {
                                    mPanckCount = 1;
                                }
                                mCacheCount = mPanckCount;
                                mPackTime = 1000.0 / SampRate;
                                moverflowCount = 0.0;
                                mOnlineDataPloter.InitPloter();

                                Thread.Sleep(50);//给定时器waistop的时间

                                T.Clear();
                                tempData.Clear();
                                avgTempData.Clear();
                                ClearCalcData();
                                mFirstPack = true;

                                // The decoupling resets and the rebuilding of the channel maps
                                // below match the serial Default path. Offset is zeroed in both
                                // decoupling modes, and mRealDataList is rebuilt only when
                                // resetZero is set.
                                if (DecouplingSetting6CHViewModel.G_EnableDecouplingSetting6CH)
                                {
                                    for (int i = 1; i < 25; ++i)
                                    {
                                        mDecouplingSetting6CHRealValue["CH" + i.ToString()] = 0.0;
                                    }
                                    foreach (KeyValuePair<int, List<double>> item in G_SaveData)
                                    {
                                        item.Value.Clear();
                                    }
                                    foreach (KeyValuePair<int, List<double>> item in mVppMap)
                                    {
                                        item.Value.Clear();
                                    }
                                    foreach (KeyValuePair<int, List<double>> item in mCalcZeroMap)
                                    {
                                        item.Value.Clear();
                                    }
                                    foreach (RealDataItem item in mRealDataList)
                                    {
                                        item.Vpp = 0.0;
                                        item.Value = 0.0;
                                        item.Offset = 0.0;
                                        item.OringinValue = 0.0;
                                        item.CalcValue = 0.0;
                                    }
                                }
                                else if (DecouplingSetting12CHViewModel.G_EnableDecouplingSetting12CH)
                                {
                                    for (int i = 1; i < 13; ++i)
                                    {
                                        mDecouplingSetting12CHRealValue["CH" + i.ToString()] = 0.0;
                                    }
                                    foreach (KeyValuePair<int, List<double>> item in G_SaveData)
                                    {
                                        item.Value.Clear();
                                    }
                                    foreach (KeyValuePair<int, List<double>> item in mVppMap)
                                    {
                                        item.Value.Clear();
                                    }
                                    foreach (KeyValuePair<int, List<double>> item in mCalcZeroMap)
                                    {
                                        item.Value.Clear();
                                    }
                                    foreach (RealDataItem item in mRealDataList)
                                    {
                                        item.Vpp = 0.0;
                                        item.Value = 0.0;
                                        item.Offset = 0.0;
                                        item.OringinValue = 0.0;
                                        item.CalcValue = 0.0;
                                    }
                                }
                                else
                                {
                                    mVppMap.Clear();
                                    mCalcZeroMap.Clear();
                                    G_SaveData.Clear();
                                    if (resetZero)
                                    {
                                        mRealDataList.Clear();
                                    }
                                    for (int i = 0; i < G_ChannalIndexList.Count(); i++)
                                    {
                                        if (resetZero)
                                        {
                                            // Visibility and colour come from the INI DisPlay
                                            // section and mchannelCoclor, keyed by CHn, as on the
                                            // serial path.
                                            bool isShow = mIniParserHelper.ReadBool("DisPlay", "CH" + G_ChannalIndexList[i].ToString(), true);
                                            RealDataItem realDataItem = new RealDataItem
                                            {
                                                CalcValue = 0,
                                                channelIndex = G_ChannalIndexList[i],
                                                Value = 0,
                                                Vpp = 0,
                                                Offset = 0,
                                            };
                                            realDataItem.CheckBoxContent = "CH" + G_ChannalIndexList[i].ToString();
                                            realDataItem.IsChecked = isShow;
                                            realDataItem.ShowColor = mchannelCoclor[realDataItem.CheckBoxContent];
                                            mRealDataList.Add(realDataItem);
                                        }
                                        else
                                        {
                                            // Reuse by position needs mRealDataList to hold an
                                            // item for every selected channel; Offset is kept.
                                            mRealDataList[i].CalcValue = 0;
                                            mRealDataList[i].Value = 0;
                                            mRealDataList[i].Vpp = 0;
                                        }

                                        mVppMap[i] = new List<double>();
                                        mCalcZeroMap[i] = new List<double>();
                                        G_SaveData[G_ChannalIndexList[i]] = new List<double>();
                                    }
                                }
                                // This path records mLastSelectUnit and locks the channel
                                // controls. It neither sets mIsRealTime nor starts any timer or
                                // auto-save in this method before returning true.
                                mLastSelectUnit = SelectUnit;
                                DisableChannel();
                                DisEnableReal();
                                return true;
                            }
                            else
                            {
                                if (!mIsCommunicateTestFlag)
                                {
                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                        new MessageBoxDialog("错误", "至少选择一个频道").ShowDialog();
                                    else
                                        new MessageBoxDialog("Error", "Select at least one channel").ShowDialog();
                                }
                                return false;
                            }
                        }
                        else
                        {
                            // The other CAN protocol needs three hex frame IDs, and each is
                            // checked for null or empty before any state is changed.
                            if (String.IsNullOrEmpty(FxFyframeID))
                            {
                                if (!mIsCommunicateTestFlag)
                                {
                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                        new MessageBoxDialog("错误", "发送帧ID不能为空").ShowDialog();
                                    else
                                        new MessageBoxDialog("Error", "The FxFy frame ID cannot be empty").ShowDialog();
                                }
                                return false;
                            }
                            if (String.IsNullOrEmpty(FzMxframeID))
                            {
                                if (!mIsCommunicateTestFlag)
                                {
                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                        new MessageBoxDialog("错误", "发送帧ID不能为空").ShowDialog();
                                    else
                                        new MessageBoxDialog("Error", "The sending frame ID cannot be empty").ShowDialog();
                                }
                                return false;
                            }
                            if (String.IsNullOrEmpty(MyMzframeID))
                            {
                                if (!mIsCommunicateTestFlag)
                                {
                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                        new MessageBoxDialog("错误", "发送帧ID不能为空").ShowDialog();
                                    else
                                        new MessageBoxDialog("Error", "The sending frame ID cannot be empty").ShowDialog();
                                }
                                return false;
                            }
                            // Convert.ToInt32 with base 16 reads the IDs as hexadecimal, so "181"
                            // becomes 385. Text that is not hex throws a FormatException, which
                            // the catch below turns into an error dialog.
                            mFxFyDataId = Convert.ToInt32(FxFyframeID, 16);
                            mFzMxDataId = Convert.ToInt32(FzMxframeID, 16);
                            mMyMzDataId = Convert.ToInt32(MyMzframeID, 16);
                            // The plot and saved data are cleared, and readings are zeroed before
                            // the rate is validated.
                            mOnlineDataPloter.ClearPloter();
                            foreach (KeyValuePair<int, List<double>> item in G_SaveData)
                            {
                                item.Value.Clear();
                            }
                            foreach (RealDataItem item in mRealDataList)
                            {
                                item.Vpp = 0.0;
                                item.Value = 0.0;
                                if (resetZero)
                                {
                                    item.Offset = 0.0;
                                }
                                item.CalcValue = 0.0;
                                item.OringinValue = 0.0;
                            }
                            if (SkipInput <= 0)
                            {
                                SkipInput = 1;
                            }
                            if (SampRate <= 0)
                            {
                                if (!mIsCommunicateTestFlag)
                                {
                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                        new MessageBoxDialog("错误", "采样率需要大于0").ShowDialog();
                                    else
                                        new MessageBoxDialog("Error", "The sampling rate needs to be greater than 0 ").ShowDialog();
                                }
                                return false;
                            }

                            // This path also rejects rates above 1000, so the accepted rates are 1
                            // to 1000 inclusive.
                            if (SampRate > 1000)
                            {
                                if (!mIsCommunicateTestFlag)
                                {
                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                        new MessageBoxDialog("错误", "采样率不能大于1000").ShowDialog();
                                    else
                                        new MessageBoxDialog("Error", "The sampling rate cannot exceed 1000 ").ShowDialog();
                                }
                                return false;
                            }
                            // At the upper limit of 1000, mPackTime is 1.0; at 1 it is 1000.0.
                            mPackTime = 1000.0 / SampRate;

                            var Freq = SampRate / SkipInput;
                            if (Freq > 50)
                            {
                                mPanckCount = Freq / 10;
                            }
                            else if (Freq > 20)
                            {
                                mPanckCount = 2;
                            }
                            else
                            {
                                mPanckCount = 1;
                            }
                            mCacheCount = mPanckCount;
                            mFirstPack = true;
                            moverflowCount = 0.0;

                            T.Clear();
                            tempData.Clear();
                            avgTempData.Clear();
                            ClearCalcData();


                            mInputSampleCounter = 0;
                            m20SampleCounter = 0;
                            mRecevieCount = 0;
                            mTimeRecevieCount.Clear();
                            mRecevieNum = 0;
                            CalcSampRate = 0;

                            // mLastSelectProtocol takes SelectProtocol, the selector the
                            // serial/Ethernet paths read. The VPP and zero lists are then emptied
                            // in place, keeping their keys.
                            mLastSelectProtocol = SelectProtocol;

                            foreach (KeyValuePair<int, List<double>> item in mVppMap)
                            {
                                item.Value.Clear();
                            }
                            foreach (KeyValuePair<int, List<double>> item in mCalcZeroMap)
                            {
                                item.Value.Clear();
                            }
                            // Like the CAN Default path, this returns true without setting
                            // mIsRealTime or starting timers here.
                            DisableChannel();
                            DisEnableReal();
                           
                            return true;
                        }
                    }
                    else if (SelectCommunicate == (int)CommunicateType.CanFD)
                    {
                        // CAN FD follows the CAN layout, with its own send frame ID and protocol
                        // selector checked first.
                        if (String.IsNullOrEmpty(CanFdSendframeID))
                        {
                            if (!mIsCommunicateTestFlag)
                            {
                                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                    new MessageBoxDialog("错误", "发送帧ID不能为空").ShowDialog();
                                else
                                    new MessageBoxDialog("Error", "The sending frame ID cannot be empty").ShowDialog();
                            }
                            return false;
                        }
                        if (SelectCanFDProtol == "Default")
                        {
                            G_ChannalIndexList.Clear();
                            foreach (CheckBoxItem item in CheckBoxItems)
                            {
                                if (!item.IsSelectRow && item.IsChecked)
                                {
                                    G_ChannalIndexList.Add(item.ChannelIndex);
                                }
                            }
                            if (G_ChannalIndexList.Count > 0)
                            {
                                if (PointPerPackage > 1024 || PointPerPackage < 1)
                                {
                                    if (!mIsCommunicateTestFlag)
                                    {
                                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                            new MessageBoxDialog("错误", "每包点数范围为1--1024").ShowDialog();
                                        else
                                            new MessageBoxDialog("Error", "PointPerPackage range is 1--1024 ").ShowDialog();
                                    }
                                    return false;
                                }
                                if (SampRate <= 0)
                                {
                                    if (!mIsCommunicateTestFlag)
                                    {
                                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                            new MessageBoxDialog("错误", "采样率需要大于0").ShowDialog();
                                        else
                                            new MessageBoxDialog("Error", "The sampling rate needs to be greater than 0 ").ShowDialog();
                                    }
                                    return false;
                                }
                                if (ExportDataDialog.ExportFlag)
                                {
                                    if (!mIsCommunicateTestFlag)
                                    {
                                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                            new MessageBoxDialog("警告", "请等待保存数据完成").ShowDialog();
                                        else
                                            new MessageBoxDialog("Warning", "Please wait for the completion of saving data").ShowDialog();
                                    }
                                    return false;
                                }
                                mDASModule.OnStopNeworkProtocol();
                                Thread.Sleep(10);
                                // The last argument to OnRunNewworkProtocol is true here, where
                                // the serial and CAN Default paths pass false.
                                if (!mDASModule.OnRunNewworkProtocol(SelectUnit, "Default", G_ChannalIndexList.Count() * PointPerPackage, true))
                                {
                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                        new MessageBoxDialog("错误", "RunNewworkProtocol failure").ShowDialog();
                                    else
                                        new MessageBoxDialog("Error", "RunNewworkProtocol failure").ShowDialog();
                                    return false;
                                }

                                // The counters and the last received string are reset as on the
                                // CAN Default path.
                                m20SkipInterval = 0;
                                m20SampleCounter = 0;
                                mInputSampleCounter = 0;
                                mRecevieCount = 0;
                                mTimeRecevieCount.Clear();
                                mRecevieNum = 0;
                                CalcSampRate = 0;
                                mLastReceviceStr = "";


                                if (SkipInput < 1)
                                {
                                    SkipInput = 1;
                                }
                                mInputSkipInterval = SkipInput;

                                // SampRate 500 with mInputSkipInterval 5 gives Freq 100 and
                                // mPanckCount 10.
                                var Freq = SampRate /  mInputSkipInterval ;
                                if (Freq > 50)
                                {
                                    mPanckCount = Freq / 10;
                                }
                                else if (Freq > 20)
                                {
                                    mPanckCount = 2;
                                }
                                else
                                {
                                    mPanckCount = 1;
                                }
                                mCacheCount = mPanckCount;
                                mPackTime = 1000.0 / SampRate;
                                moverflowCount = 0.0;
                                mOnlineDataPloter.InitPloter();

                                Thread.Sleep(50);//给定时器waistop的时间

                                T.Clear();
                                tempData.Clear();
                                avgTempData.Clear();
                                ClearCalcData();
                                mFirstPack = true;

                                // The decoupling and channel-map handling below matches the CAN
                                // Default path step for step.
                                if (DecouplingSetting6CHViewModel.G_EnableDecouplingSetting6CH)
                                {
                                    for (int i = 1; i < 25; ++i)
                                    {
                                        mDecouplingSetting6CHRealValue["CH" + i.ToString()] = 0.0;
                                    }
                                    foreach (KeyValuePair<int, List<double>> item in G_SaveData)
                                    {
                                        item.Value.Clear();
                                    }
                                    foreach (KeyValuePair<int, List<double>> item in mVppMap)
                                    {
                                        item.Value.Clear();
                                    }
                                    foreach (KeyValuePair<int, List<double>> item in mCalcZeroMap)
                                    {
                                        item.Value.Clear();
                                    }
                                    foreach (RealDataItem item in mRealDataList)
                                    {
                                        item.Vpp = 0.0;
                                        item.Value = 0.0;
                                        item.Offset = 0.0;
                                        item.OringinValue = 0.0;
                                        item.CalcValue = 0.0;
                                    }
                                }
                                else if (DecouplingSetting12CHViewModel.G_EnableDecouplingSetting12CH)
                                {
                                    for (int i = 1; i < 13; ++i)
                                    {
                                        mDecouplingSetting12CHRealValue["CH" + i.ToString()] = 0.0;
                                    }
                                    foreach (KeyValuePair<int, List<double>> item in G_SaveData)
                                    {
                                        item.Value.Clear();
                                    }
                                    foreach (KeyValuePair<int, List<double>> item in mVppMap)
                                    {
                                        item.Value.Clear();
                                    }
                                    foreach (KeyValuePair<int, List<double>> item in mCalcZeroMap)
                                    {
                                        item.Value.Clear();
                                    }
                                    foreach (RealDataItem item in mRealDataList)
                                    {
                                        item.Vpp = 0.0;
                                        item.Value = 0.0;
                                        item.Offset = 0.0;
                                        item.OringinValue = 0.0;
                                        item.CalcValue = 0.0;
                                    }
                                }
                                else
                                {
                                    mVppMap.Clear();
                                    mCalcZeroMap.Clear();
                                    G_SaveData.Clear();
                                    if (resetZero)
                                    {
                                        mRealDataList.Clear();
                                    }
                                    for (int i = 0; i < G_ChannalIndexList.Count(); i++)
                                    {
                                        if (resetZero)
                                        {
                                            bool isShow = mIniParserHelper.ReadBool("DisPlay", "CH" + G_ChannalIndexList[i].ToString(), true);
                                            RealDataItem realDataItem = new RealDataItem
                                            {
                                                CalcValue = 0,
                                                channelIndex = G_ChannalIndexList[i],
                                                Value = 0,
                                                Vpp = 0,
                                                Offset=0,
                                            };
                                            realDataItem.CheckBoxContent = "CH" + G_ChannalIndexList[i].ToString();
                                            realDataItem.IsChecked = isShow;
                                            realDataItem.ShowColor = mchannelCoclor[realDataItem.CheckBoxContent];
                                            mRealDataList.Add(realDataItem);
                                        }
                                        else
                                        {
                                            mRealDataList[i].CalcValue = 0;
                                            mRealDataList[i].Value = 0;
                                            mRealDataList[i].Vpp = 0;
                                        }

                                        mVppMap[i] = new List<double>();
                                        mCalcZeroMap[i] = new List<double>();
                                        G_SaveData[G_ChannalIndexList[i]] = new List<double>();
                                    }
                                }
                                // As on CAN, this path returns true with only state prepared and
                                // the controls locked; no timer is started here.
                                mLastSelectUnit = SelectUnit;
                                DisableChannel();
                                DisEnableReal();
                                return true;
                            }
                            else
                            {
                                if (!mIsCommunicateTestFlag)
                                {
                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                        new MessageBoxDialog("错误", "至少选择一个频道").ShowDialog();
                                    else
                                        new MessageBoxDialog("Error", "Select at least one channel").ShowDialog();
                                }
                                return false;
                            }
                        }
                        else
                        {
                            // The other CAN FD protocol reads its own three ID strings, but it
                            // stores them in the same mFxFyDataId, mFzMxDataId and mMyMzDataId
                            // fields used by CAN.
                            if (String.IsNullOrEmpty(CanFdFxFyframeID))
                            {
                                if (!mIsCommunicateTestFlag)
                                {
                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                        new MessageBoxDialog("错误", "FxFy帧ID不能为空").ShowDialog();
                                    else
                                        new MessageBoxDialog("Error", "The FxFy frame ID cannot be empty").ShowDialog();
                                }
                                return false;
                            }
                            if (String.IsNullOrEmpty(CanFdFzMxframeID))
                            {
                                if (!mIsCommunicateTestFlag)
                                {
                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                        new MessageBoxDialog("错误", "FzMx帧ID不能为空").ShowDialog();
                                    else
                                        new MessageBoxDialog("Error", "The FzMx frame ID cannot be empty").ShowDialog();
                                }
                                return false;
                            }
                            if (String.IsNullOrEmpty(CanFdMyMzframeID))
                            {
                                if (!mIsCommunicateTestFlag)
                                {
                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                        new MessageBoxDialog("错误", "MyMz帧ID不能为空").ShowDialog();
                                    else
                                        new MessageBoxDialog("Error", "The MyMz frame ID cannot be empty").ShowDialog();
                                }
                                return false;
                            }
                            // The hex parsing follows the CAN rules: "1A0" becomes 416, and text
                            // that is not hex ends in the catch.
                            mFxFyDataId = Convert.ToInt32(CanFdFxFyframeID, 16);
                            mFzMxDataId = Convert.ToInt32(CanFdFzMxframeID, 16);
                            mMyMzDataId = Convert.ToInt32(CanFdMyMzframeID, 16);
                            mOnlineDataPloter.ClearPloter();
                            foreach (KeyValuePair<int, List<double>> item in G_SaveData)
                            {
                                item.Value.Clear();
                            }
                            // Offset is cleared only with resetZero; the other readings always go
                            // to zero here.
                            foreach (RealDataItem item in mRealDataList)
                            {
                                item.Vpp = 0.0;
                                item.Value = 0.0;
                                if (resetZero)
                                {
                                    item.Offset = 0.0;
                                }
                                item.CalcValue = 0.0;
                                item.OringinValue = 0.0;
                            }
                            if (SkipInput <= 0)
                            {
                                SkipInput = 1;
                            }
                            if (SampRate <= 0)
                            {
                                if (!mIsCommunicateTestFlag)
                                {
                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                        new MessageBoxDialog("错误", "采样率需要大于0").ShowDialog();
                                    else
                                        new MessageBoxDialog("Error", "The sampling rate needs to be greater than 0 ").ShowDialog();
                                }
                                return false;
                            }

                            // As on CAN, rates from 1 to 1000 are accepted.
                            if (SampRate > 1000)
                            {
                                if (!mIsCommunicateTestFlag)
                                {
                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                        new MessageBoxDialog("错误", "采样率不能大于1000").ShowDialog();
                                    else
                                        new MessageBoxDialog("Error", "The sampling rate cannot exceed 1000 ").ShowDialog();
                                }
                                return false;
                            }
                            mPackTime = 1000.0 / SampRate;


                            var Freq = SampRate / SkipInput;
                            if (Freq > 50)
                            {
                                mPanckCount = Freq / 10;
                            }
                            else if (Freq > 20)
                            {
                                mPanckCount = 2;
                            }
                            else
                            {
                                mPanckCount = 1;
                            }
                            mCacheCount = mPanckCount;
                            mFirstPack = true;
                            moverflowCount = 0.0;

                            T.Clear();
                            tempData.Clear();
                            avgTempData.Clear();
                            ClearCalcData();

                            mInputSampleCounter = 0;
                            m20SampleCounter = 0;
                            mRecevieCount = 0;
                            mTimeRecevieCount.Clear();
                            mRecevieNum = 0;
                            CalcSampRate = 0;

                            // As on the CAN frame-ID path, SelectProtocol is recorded and the
                            // per-channel lists are emptied before the UI is locked; nothing is
                            // started here.
                            mLastSelectProtocol = SelectProtocol;

                            foreach (KeyValuePair<int, List<double>> item in mVppMap)
                            {
                                item.Value.Clear();
                            }
                            foreach (KeyValuePair<int, List<double>> item in mCalcZeroMap)
                            {
                                item.Value.Clear();
                            }
                            DisableChannel();
                            DisEnableReal();
                            return true;
                        }
                    }
                }
                else
                {
                    // Without a connection, the only effects are the resets made at the top of the
                    // method and this message.
                    if (!mIsCommunicateTestFlag)
                    {
                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                            new MessageBoxDialog("错误", "请先连接设备").ShowDialog();
                        else
                            new MessageBoxDialog("Error", "Please connect the device first").ShowDialog();
                    }
                    return false;
                }

            }
            catch (Exception ex)
            {
                // Any exception from a device call, hex parse, encoding lookup or list index lands
                // here. mIsRealTime is cleared even if a branch above had already set it, and
                // ex.Message is shown as it is under a localized title.
                mIsRealTime = false;
                if (!mIsCommunicateTestFlag)
                {
                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                        new MessageBoxDialog("错误", ex.Message).ShowDialog();
                    else
                        new MessageBoxDialog("Error", ex.Message).ShowDialog();
                }
                return false;
            }
            // Reached only when connected and SelectCommunicate matches none of the four handled
            // types. It returns true without further changes beyond the resets at the top.
            return true;
        }

    }

}
