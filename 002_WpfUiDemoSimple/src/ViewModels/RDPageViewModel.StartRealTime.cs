/*
 * Starts a real-time acquisition run for the selected link. It first clears counters, queues and
 * per-channel results left from the previous run and sizes the plot FIFO. It then branches on
 * SelectCommunicate: 0 and 1 drive mDASModule, 2 talks to slaves through mTCPServerSOEM, 3 uses
 * CAN settings and 4 uses CAN FD settings. Links 0/1, 3 and 4 each split into a "Default" protocol
 * path and another path. Each path validates the settings, and the first failed check shows a
 * MessageBoxDialog in the current language and returns, so any state already reset stays reset. On
 * success a path starts timers, a background thread, or both, and calls DisableChannel and
 * DisEnableReal; any exception is caught at the end.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics.Metrics;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.Intrinsics.Arm;
using System.Text;
using System.Threading;
using System.Windows;
using sriModernUI;
using Wpf.Ui.Demo.Simple.Models;
using Wpf.Ui.Demo.Simple.Views.Control;

namespace Wpf.Ui.Demo.Simple.ViewModels
{
    public partial class RDPageViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Blocks its caller until it returns. The DAS Default path alone sleeps 10 + 200 + 50 ms,
        /// and each error is shown through a modal ShowDialog call before the method returns.
        /// </summary>
        private void StartRealTime(object o) 
        {
            // These resets happen before any validation. A start that fails a later check
            // therefore still leaves CrcErrorCount at 0 and mSlavesDataTemp and the auto-save
            // queue empty.
            CrcErrorCount = 0;
            mSlavesDataTemp.Clear();

            mAutoSvaeRealtimeDataDataQueue.Clear();
            // baseTime is today's date at 00:00:00.000 local time, built from DateTime.Now. A
            // start at 14:35 and one at 09:10 on the same day give the same baseTime, so it
            // depends only on the date.
            baseTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0, 0);
            // Forces SkipInput to at least 1 before anything divides by it. The FIFO size below
            // and the outputRate values in links 0/1, 2, 3 and 4 all divide SampRate by SkipInput,
            // either directly or through mInputSkipInterval.
            if (SkipInput <= 0)
            {
                SkipInput = 1;
            }
            // The FIFO is resized only when the integer quotient SampRate / SkipInput is at least
            // 1, and it holds G_Realtimecurvedisplayduration times that many points. For example,
            // duration 10, SampRate 1000 and SkipInput 3 give 10 * 333 = 3330. With SampRate 0, or
            // SampRate below SkipInput, the previous capacity stays.
            if (SampRate > 0 && SampRate >= SkipInput)
            {
                mOnlineDataPloter.SetFifoCapacity(SystemSettingsViewModel.G_Realtimecurvedisplayduration * (SampRate / SkipInput));
            }


            // Everything below runs inside one try block. An exception from any helper, device
            // call or dictionary access is caught at the end of the method and reported with its
            // message.
            try
            {
                    // Empties every list in mVppMap and mCalcZeroMap but keeps their keys. Code
                    // that looks a list up by position still finds one; the Default paths replace
                    // both maps later when no decoupling mode is on.
                    foreach (KeyValuePair<int, List<double>> item in mVppMap)
                    {
                        item.Value.Clear();
                    }
                    foreach (KeyValuePair<int, List<double>> item in mCalcZeroMap)
                    {
                        item.Value.Clear();
                    }
                         

                    // Nothing starts unless ConnectFlag is true; otherwise the connect-first
                    // message at the end is the only further effect. A SelectCommunicate value
                    // outside 0 to 4 matches no branch, and the method ends without a message.
                    if (ConnectFlag==true)
                    {
                        // Links 0 and 1 share one path through mDASModule. SelectProtocol then
                        // picks either the "Default" packet protocol, handled here, or any other
                        // protocol, handled in the else part further down.
                        if (SelectCommunicate == 0 || SelectCommunicate == 1)
                        {
                            if (SelectProtocol == "Default")
                            {
                                // Rebuilds the channel list from the check boxes. An item counts
                                // only if it is checked and is not the IsSelectRow row.
                                G_ChannalIndexList.Clear();
                                foreach (var item in CheckBoxItems)
                                {
                                    if (!item.IsSelectRow && item.IsChecked)
                                    {
                                        G_ChannalIndexList.Add(item.ChannelIndex);
                                    }
                                }
                                // Ascending order fixes each channel's position. For example,
                                // checks on 5, 2 and 7 give [2, 5, 7], so channel 5 sits at
                                // position 1 for mVppMap and mCalcZeroMap below.
                                G_ChannalIndexList.Sort();
                                if (G_ChannalIndexList.Count > 0)
                                {
                                    // PointPerPackage must lie between 1 and 1024, both ends
                                    // allowed. It is later multiplied by the channel count for
                                    // OnRunNewworkProtocol, so 3 channels at 1024 points pass
                                    // 3072.
                                    if (PointPerPackage < 1 || PointPerPackage > 1024)
                                    {
                                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                        {
                                            new MessageBoxDialog("错误", "每包点数范围为1--1024").ShowDialog();
                                        }
                                        else
                                        {
                                            new MessageBoxDialog("Error", "PointPerPackage range is 1--1024 ").ShowDialog();
                                        }
                                        return;
                                    }

                                    // SampRate must be positive because both outputRate and
                                    // mPackTime divide by it further down.
                                    if (SampRate <= 0)
                                    {

                                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                        {
                                            new MessageBoxDialog("错误", "采样率需要大于0").ShowDialog();
                                        }
                                        else
                                        {
                                            new MessageBoxDialog("Error", "The sampling rate needs to be greater than 0 ").ShowDialog();
                                        }
                                        return;
                                    }

                                    if (SampRate <= 0)
                                    {

                                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                        {
                                            new MessageBoxDialog("错误", "采样率需要大于0").ShowDialog();
                                        }
                                        else
                                        {
                                            new MessageBoxDialog("Error", "The sampling rate needs to be greater than 0 ").ShowDialog();
                                        }
                                        return;
                                    }
                                    {
                                        // The export check comes before any device call. A start
                                        // refused while ExportDataDialog.ExportFlag is set leaves
                                        // the network protocol and the device untouched.
                                        if (ExportDataDialog.ExportFlag == true)
                                        {
                                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                            {
                                                new MessageBoxDialog("警告", "请等待保存数据完成").ShowDialog();
                                            }
                                            else
                                            {
                                                new MessageBoxDialog("Warning", "Please wait for the completion of saving data").ShowDialog();
                                            }

                                            return;
                                        }

                                        // Stops any running network protocol, pauses 10 ms, then
                                        // restarts it with SelectUnit and SelectProtocol. The
                                        // third argument is the channel count times
                                        // PointPerPackage; for example, 4 channels * 256 = 1024. A
                                        // false return ends the start with an error message.
                                        mDASModule.OnStopNeworkProtocol();
                                        Thread.Sleep(10);
                                        if (mDASModule.OnRunNewworkProtocol(SelectUnit, SelectProtocol, G_ChannalIndexList.Count() * PointPerPackage) == false)
                                        {
                                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                            {
                                                new MessageBoxDialog("错误", "RunNewworkProtocol failure").ShowDialog();
                                            }
                                            else
                                            {
                                                new MessageBoxDialog("Error", "RunNewworkProtocol failure").ShowDialog();
                                            }
                                            return;
                                        }

                                        // Sends the GETSD command with the argument STOP and
                                        // requires a true return. retStr receives the reply and is
                                        // reused by the SMPR call below; the 200 ms sleep then
                                        // separates the two commands.
                                        if (!mDASModule.SendCommand("GETSD", "STOP", out string retStr))
                                        {
                                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                            {
                                                new MessageBoxDialog("错误", "Send GETSD STOP failure").ShowDialog();
                                            }
                                            else
                                            {
                                                new MessageBoxDialog("Error", "Send GETSD STOP failure").ShowDialog();
                                            }
                                            return;
                                        }
                                        Thread.Sleep(200);

                                        // Clears the arrival counters, mTimeRecevieCount and
                                        // moverflowCount, and sets CalcSampRate back to 0. This
                                        // happens before the rate is sent, so the new run counts
                                        // from zero.
                                        m20SkipInterval = 0;
                                        m20SampleCounter = 0;
                                        mInputSampleCounter = 0;
                                        mRecevieCount = 0;
                                        mTimeRecevieCount.Clear();
                                        mRecevieNum = 0;
                                        CalcSampRate = 0;
                                        moverflowCount = 0;
                                        // Sends SMPR with SampRate as decimal text (2000 becomes
                                        // "2000") and 2 as the extra argument. On a false return
                                        // the set-rate error is shown and the start stops, with
                                        // the counters above already cleared.
                                        if (!this.mDASModule.SendCommand("SMPR", SampRate.ToString(), out retStr, 2))
                                        {
                                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                            {
                                                new MessageBoxDialog("错误", "设置采样率失败").ShowDialog();
                                            }
                                            else
                                            {
                                                new MessageBoxDialog("Error", "Set SampRate failure").ShowDialog();
                                            }
                                            return;
                                        }

                                        // outputRate is the integer rate after skipping, SampRate
                                        // / SkipInput. mPanckCount follows three bands: above 50
                                        // it is outputRate / 10 (1000 / 2 = 500 gives 50), from 21
                                        // to 50 it is 2 (for example 40), and at 20 or below it is
                                        // 1 (for example 100 / 10 = 10).
                                        mInputSkipInterval = SkipInput;
                                        int outputRate = SampRate / mInputSkipInterval;
                                        if (outputRate > 50)
                                        {
                                            mPanckCount = outputRate / 10;
                                        }
                                        else if (outputRate > 20)
                                        {
                                            mPanckCount = 2;
                                        }
                                        else
                                        {
                                            mPanckCount = 1;
                                        }
                                        // mCacheCount starts equal to mPanckCount on this path,
                                        // unlike the non-Default DAS path, which fixes it at 200.
                                        mCacheCount = mPanckCount;
                                        // mPackTime is 1000.0 / SampRate as a double: 1000 gives
                                        // 1.0 and 300 gives about 3.333. It uses the raw SampRate,
                                        // not outputRate.
                                        mPackTime = 1000.0 / SampRate;
                                        moverflowCount = 0;
                                        // InitPloter runs after the FIFO capacity was set at the
                                        // top of the method. The 50 ms pause comes before the
                                        // sample buffers T, tempData, avgTempData and the
                                        // ClearCalcData state are emptied.
                                        mOnlineDataPloter.InitPloter();

                                        Thread.Sleep(50);

                                        T.Clear();
                                        tempData.Clear();
                                        avgTempData.Clear();
                                        ClearCalcData();

                                        // mFirstPack is set back to true only once every buffer
                                        // for the new run is empty.
                                        mFirstPack = true;

                                        // With 6-channel decoupling on, the existing channel
                                        // layout is kept. Entries CH1 to CH24 of
                                        // mDecouplingSetting6CHRealValue are zeroed, since i runs
                                        // from 1 to 24. mRealDataList is not rebuilt from the
                                        // channels just selected; its items are only reset.
                                        if (DecouplingSetting6CHViewModel.G_EnableDecouplingSetting6CH == true)
                                        {
                                            for (int i = 1; i < 25; i++)
                                            {
                                                mDecouplingSetting6CHRealValue["CH" + i.ToString()] = 0;
                                            }

                                            // G_SaveData, mVppMap and mCalcZeroMap keep their keys
                                            // and have only their lists emptied, so they still
                                            // match the item layout of the previous run.
                                            foreach (var item in G_SaveData)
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

                                            // Each existing RealDataItem has Vpp, Value, Offset,
                                            // OringinValue and CalcValue reset to 0, so the
                                            // display starts from zero for every channel.
                                            foreach (RealDataItem item1 in mRealDataList)
                                            {
                                                item1.Vpp = 0;
                                                item1.Value = 0;
                                                item1.Offset = 0;
                                                item1.OringinValue = 0;
                                                item1.CalcValue = 0;
                                            }
                                        }
                                        else if (DecouplingSetting12CHViewModel.G_EnableDecouplingSetting12CH == true)
                                        {
                                            // The 12-channel mode does the same in-place reset but
                                            // zeroes only CH1 to CH12 of
                                            // mDecouplingSetting12CHRealValue. The 6-channel flag
                                            // is tested first, so it takes precedence when both
                                            // are set.
                                            for (int i = 1; i < 13; i++)
                                            {
                                                mDecouplingSetting12CHRealValue["CH" + i.ToString()] = 0;
                                            }

                                            foreach (var item in G_SaveData)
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

                                            foreach (RealDataItem item1 in mRealDataList)
                                            {
                                                item1.Vpp = 0;
                                                item1.Value = 0;
                                                item1.Offset = 0;
                                                item1.OringinValue = 0;
                                                item1.CalcValue = 0;
                                            }
                                        }
                                        else
                                        {
                                            // Without decoupling, all per-channel collections are
                                            // rebuilt from G_ChannalIndexList. Channels that are
                                            // no longer selected disappear from the list, the maps
                                            // and G_SaveData.
                                            mVppMap.Clear();
                                            mCalcZeroMap.Clear();
                                            G_SaveData.Clear();
                                          
                                            mRealDataList.Clear();

                                      
                                            for (int i = 0; i < G_ChannalIndexList.Count(); i++)
                                            {
                                                // Each item is labelled CH followed by its channel
                                                // index. IsChecked comes from ReadBool on the
                                                // DisPlay section under that same label, with true
                                                // passed as the third argument. The label also looks
                                                // up the item's colour in mchannelCoclor.
                                                RealDataItem dataItem = new RealDataItem
                                                {
                                                    channelIndex = G_ChannalIndexList[i],
                                                    CheckBoxContent = "CH" + G_ChannalIndexList[i].ToString(),
                                                    IsChecked = mIniParserHelper.ReadBool("DisPlay", "CH" + G_ChannalIndexList[i].ToString(), true),
                                                    CalcValue = 0,
                                                    Value = 0,
                                                    Vpp = 0,
                                                    Offset = 0
                                                };
                                                dataItem.ShowColor = mchannelCoclor[dataItem.CheckBoxContent];
                                                mRealDataList.Add(dataItem);
                                                // mVppMap and mCalcZeroMap are keyed by position i,
                                                // while G_SaveData is keyed by the channel index.
                                                // For channels [2, 5] the two maps get keys 0 and 1,
                                                // and G_SaveData gets keys 2 and 5.
                                                mVppMap[i] = new List<double>();
                                                mCalcZeroMap[i] = new List<double>();
                                                G_SaveData[G_ChannalIndexList[i]] = new List<double>();
                                            }

                                           
                                        }


                                        // mLastSelectUnit records the unit used for this run.
                                        // mIsRealTime is set to true before StartRealTimeNew, so
                                        // it is already true while the device starts; it goes back
                                        // to false if that call returns false or if anything
                                        // throws.
                                        mLastSelectUnit = SelectUnit;
                                        mIsRealTime = true;
                                        // StartRealTimeNew receives the unit, the sorted channel
                                        // indices as an array, InPutFM, and PointPerPackage as
                                        // text. Only a true return starts auto-save, the timers
                                        // and the UI lock-out.
                                        if (mDASModule.StartRealTimeNew(SelectUnit, G_ChannalIndexList.ToArray(), InPutFM, PointPerPackage.ToString()))
                                        {
                                            // StartAuto runs only when AutoSave is set, and always
                                            // before any timer starts.
                                            if (AutoSave)
                                            {
                                                StartAuto();
                                            }
                                            // mRealTimeTimer starts only for a positive
                                            // RealTimeInput, with an interval of that many whole
                                            // seconds; TimeSpan(0, 0, 30) is 30 s. With 0 or less
                                            // it is not started.
                                            if (RealTimeInput > 0)
                                            {
                                                mRealTimeTimer.Interval = new TimeSpan(0, 0, RealTimeInput);
                                                mRealTimeTimer.Start();
                                            }

                                            // mRecevieTimer and mRealValueUpdateTimer start on
                                            // every successful DAS Default start, whatever the
                                            // settings above.
                                            mRecevieTimer.Start();



                                            mRealValueUpdateTimer.Start();

                                            // DisableChannel and DisEnableReal run last, once the
                                            // device and timers have started.
                                            DisableChannel();
                                            DisEnableReal();


                                        }
                                        else
                                        {
                                            // After a failed StartRealTimeNew the timers stay
                                            // stopped and auto-save is not begun, but every buffer
                                            // and list reset above stays reset.
                                            mIsRealTime = false;
                                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                            {
                                                new MessageBoxDialog("错误", "通信失败").ShowDialog();
                                            }
                                            else
                                            {
                                                new MessageBoxDialog("Error", "communication failure").ShowDialog();
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Reached when no eligible channel is checked; nothing has
                                    // been sent to the device at this point.
                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                    {
                                        new MessageBoxDialog("错误", "至少选择一个频道").ShowDialog();
                                    }
                                    else
                                    {
                                        new MessageBoxDialog("Error", "Select at least one channel").ShowDialog();
                                    }

                                }
                            }
                            else
                            {
                                // Non-Default protocols on links 0 and 1 skip channel selection,
                                // OnRunNewworkProtocol and the GETSD and SMPR commands. The export
                                // check comes first, then the plot is cleared and the saved values
                                // are zeroed.
                                if (ExportDataDialog.ExportFlag == true)
                                {
                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                    {
                                        new MessageBoxDialog("错误", "请等待导出完成").ShowDialog();
                                    }
                                    else
                                    {
                                        new MessageBoxDialog("Warning", "Please wait for the export to complete").ShowDialog();
                                    }

                                    return;
                                }
                                mOnlineDataPloter.ClearPloter();

                                foreach (var item in G_SaveData)
                                {
                                    item.Value.Clear();
                                }
                                foreach (RealDataItem item1 in mRealDataList)
                                {
                                    item1.Vpp = 0;
                                    item1.Value = 0;
                                    item1.Offset = 0;
                                    item1.OringinValue = 0;
                                    item1.CalcValue = 0;
                                }



                                // SampRate is checked only after the plot and values were cleared,
                                // so a bad rate still leaves them cleared.
                                if (SampRate <= 0)
                                {

                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                    {
                                        new MessageBoxDialog("错误", "采样率需要大于0").ShowDialog();
                                    }
                                    else
                                    {
                                        new MessageBoxDialog("Error", "The sampling rate needs to be greater than 0 ").ShowDialog();
                                    }
                                    return;
                                }

                                // This path fixes mCacheCount at 200 and does not set mPanckCount
                                // or mInputSkipInterval. Those two keep the values from an earlier
                                // start, or their initial values if there was none.
                                mPackTime = 1000.0 / SampRate;
                                mCacheCount = 200;

                                mFirstPack = true;

                                m20SkipInterval = 0;
                                moverflowCount = 0;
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
                                // The DAS module's own CRC error count is reset here, in addition
                                // to CrcErrorCount at the top. mIsRealTime becomes true before
                                // auto-save and the timers, and no later call on this path sets it
                                // back.
                                mDASModule.ResetCrcErrorCount();
                                mIsRealTime = true;
                                if (AutoSave)
                                {
                                    StartAuto();
                                }

                                // Only the RS485_ACK protocol gets a worker.
                                // OnWorkRS485ACKThreadFunction runs on a new background thread,
                                // which does not keep the process alive at exit, and it starts
                                // before the timers.
                                if (SelectProtocol == "RS485_ACK")
                                {
                                    Thread ThreadWork = new Thread(new ThreadStart(OnWorkRS485ACKThreadFunction))
                                    {
                                        IsBackground = true
                                    };
                                    ThreadWork.Start();
                                }
                                // Timer start-up matches the Default path: mRealTimeTimer only for
                                // a positive RealTimeInput, and the other two timers always.
                                if (RealTimeInput > 0)
                                {
                                    mRealTimeTimer.Interval = new TimeSpan(0, 0, RealTimeInput);
                                    mRealTimeTimer.Start();
                                }

                                mRecevieTimer.Start();



                                mRealValueUpdateTimer.Start();

                                DisableChannel();
                                DisEnableReal();
                            }
                        }
                        else if (SelectCommunicate == 2)
                        {
                            // Link 2 has no protocol choice and takes no channel list from the
                            // check boxes. It checks for a running export, clears the plot and
                            // values, and then requires a positive SampRate.
                            if (ExportDataDialog.ExportFlag == true)
                            {
                                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                {
                                    new MessageBoxDialog("错误", "请等待导出完成").ShowDialog();
                                }
                                else
                                {
                                    new MessageBoxDialog("Warning", "Please wait for the export to complete").ShowDialog();
                                }

                                return;
                            }
                            mOnlineDataPloter.ClearPloter();

                            foreach (var item in G_SaveData)
                            {
                                item.Value.Clear();
                            }
                            foreach (RealDataItem item1 in mRealDataList)
                            {
                                item1.Vpp = 0;
                                item1.Value = 0;
                                item1.Offset = 0;
                                item1.OringinValue = 0;
                                item1.CalcValue = 0;
                            }

                            if (SampRate <= 0)
                            {

                                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                {
                                    new MessageBoxDialog("错误", "采样率需要大于0").ShowDialog();
                                }
                                else
                                {
                                    new MessageBoxDialog("Error", "The sampling rate needs to be greater than 0 ").ShowDialog();
                                }
                                return;
                            }


                            // mPackTime and mPanckCount use the same formulas as the Default
                            // paths, but outputRate divides by SkipInput directly and
                            // mInputSkipInterval is left as it was. For example, SampRate 200 and
                            // SkipInput 4 give 50, which is not above 50, so mPanckCount is 2.
                            mPackTime = 1000.0 / SampRate;

                            int outputRate = SampRate / SkipInput;
  
                            if (outputRate > 50)
                            {
                                mPanckCount = outputRate / 10;
                            }
                            else if (outputRate > 20)
                            {
                                mPanckCount = 2;
                            }
                            else
                            {
                                mPanckCount = 1;
                            }

                        

                            // mCacheCount follows mPanckCount here, as on the Default paths.
                            mCacheCount = mPanckCount;

                            mFirstPack = true;

                            m20SkipInterval = 0;
                            moverflowCount = 0;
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


                            // Checks each slave in mSlavesList in order, using 1-based ids: three
                            // slaves give ids 1, 2 and 3. The first slave for which
                            // CheckEthercatSensor(true) returns false stops the start with a
                            // message naming its id. With an empty list no check runs and the
                            // start goes on.
                            for (int i = 0; i < mSlavesList.Count; i++)
                            {
                                mSlaveId = i + 1;

                                if (!CheckEthercatSensor(true))
                                {
                                    // SelectedSlave is assigned its own current value, which runs
                                    // its setter again without changing the value, before the
                                    // error is shown.
                                    SelectedSlave = SelectedSlave;
                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                    {
                                        new MessageBoxDialog("错误", "未识别到Zentrix采集卡, mSlaveId:" + mSlaveId.ToString()).ShowDialog();
                                    }
                                    else
                                    {
                                        new MessageBoxDialog("Error", "Unrecognized Zentrix acquisition card, mSlaveId:" + mSlaveId.ToString()).ShowDialog();
                                    }
                                    return;
                                }
                            }
                  

                            {
                                // ReceiveCount grows by the length of mIsEthercatCheck in
                                // characters, not in encoded bytes.
                                ReceiveCount += mIsEthercatCheck.Length;
                                // On .NET 5 and later, GetEncoding("GBK") works only after a
                                // code-pages encoding provider has been registered; otherwise it
                                // throws into the catch block below.
                                var strBytes = Encoding.GetEncoding("GBK").GetBytes(mIsEthercatCheck);
                                string text = "";
                                if (IsHexReceive)
                                {
                                    // In hex mode the bytes are shown as upper-case hex pairs with
                                    // a space between them and a trailing space. For example,
                                    // bytes 0x4F 0x4B become "4F 4B ".
                                    string hexString = Convert.ToHexString(strBytes);
                                    // 格式化为 HH CC PP SS LL
                                    StringBuilder formattedHex = new StringBuilder();
                                    // Walks the hex string two characters at a time and adds a
                                    // space before every pair except the first. sliceLen is capped
                                    // by the remaining length, so Substring never reads past the
                                    // end.
                                    for (int i = 0; i < hexString.Length; i += 2)
                                    {
                                        if (i > 0) formattedHex.Append(' ');

                                        // 处理最后一字节可能为单字符的情况
                                        int remaining = hexString.Length - i;
                                        int sliceLen = Math.Min(2, remaining);
                                        formattedHex.Append(hexString.Substring(i, sliceLen));
                                    }
                                    formattedHex.Append(' ');
                                    text = formattedHex.ToString();
                                }
                                else
                                {
                                    // In text mode the GBK bytes are decoded back into a string,
                                    // and every NUL character is removed before the text is
                                    // appended.
                                    text = Encoding.GetEncoding("GBK").GetString(strBytes);
                                    text = text.Replace("\0", string.Empty); // 移除所有空字符
                                }
                                // ReceiveText keeps growing with each start on this path, because
                                // the new text is appended rather than replacing the old.
                                ReceiveText = ReceiveText + text;
                                SelectedSlave = SelectedSlave;
                                // The start request sent over TCP is "0:" followed by the rate and
                                // CRLF; SampRate 1000 gives "0:1000\r\n". It is sent as UTF-8
                                // bytes.
                                string data2 = "0:" + SampRate.ToString() + "\r\n";
                                byte[] reData2 = Encoding.UTF8.GetBytes(data2);
                                bool isOK = mTCPServerSOEM.OnTcpSeverSend(reData2);

                                // SetIsStopUploadData(false) runs whether or not the send
                                // succeeded; only isOK decides between starting the run and
                                // showing the communication error.
                                mTCPServerSOEM.SetIsStopUploadData(false);
                                if (isOK)
                                {
                                    // This path sets mIsRealTime only after a successful send,
                                    // then starts auto-save if it is enabled.
                                    mIsRealTime = true;
                                    if (AutoSave)
                                    {
                                        StartAuto();
                                    }
 

                                    // WaiteOpThread runs on a background thread and receives
                                    // RealTimeInput as its boxed argument. On this path
                                    // mRealTimeTimer and mRecevieTimer are not started by this
                                    // method.
                                    Thread mBaceThread = new Thread(WaiteOpThread)
                                    {
                                        IsBackground = true
                                    };
                                    mBaceThread.Start(RealTimeInput);


   
                                    // mRealValueUpdateTimer is the only timer this path starts,
                                    // and the UI lock-out follows it.
                                    mRealValueUpdateTimer.Start();

                                    DisableChannel();
                                    DisEnableReal();
                                }
                                else
                                {
                                    // A failed send leaves mIsRealTime unchanged and starts
                                    // nothing. The plot, values and counters reset above stay
                                    // reset.
                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                    {
                                        new MessageBoxDialog("错误", "通信失败").ShowDialog();
                                    }
                                    else
                                    {
                                        new MessageBoxDialog("Error", "communication failure").ShowDialog();
                                    }
                                }
                            }
                        }
                        else if (SelectCommunicate == 3)
                        {
                            // Link 3 needs a SendframeID before anything else; the text is only
                            // tested for null or empty here. SelectCanProtol then chooses between
                            // the Default packet path and the path keyed by three frame IDs.
                            if (string.IsNullOrEmpty(SendframeID) == true)
                            {
                                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                {
                                    new MessageBoxDialog("错误", "发送帧ID不能为空").ShowDialog();
                                }
                                else
                                {
                                    new MessageBoxDialog("Error", "The sending frame ID cannot be empty").ShowDialog();
                                }
                                return;
                            }
                            if (SelectCanProtol == "Default")
                            {
                                // Channel selection, sorting, and the PointPerPackage and SampRate
                                // checks are the same as on the DAS Default path.
                                G_ChannalIndexList.Clear();
                                foreach (var item in CheckBoxItems)
                                {
                                    if (!item.IsSelectRow && item.IsChecked)
                                    {
                                        G_ChannalIndexList.Add(item.ChannelIndex);
                                    }
                                }
                                G_ChannalIndexList.Sort();
                                if (G_ChannalIndexList.Count > 0)
                                {
                                    if (PointPerPackage < 1 || PointPerPackage > 1024)
                                    {
                                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                        {
                                            new MessageBoxDialog("错误", "每包点数范围为1--1024").ShowDialog();
                                        }
                                        else
                                        {
                                            new MessageBoxDialog("Error", "PointPerPackage range is 1--1024 ").ShowDialog();
                                        }
                                        return;
                                    }

                                    if (SampRate <= 0)
                                    {

                                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                        {
                                            new MessageBoxDialog("错误", "采样率需要大于0").ShowDialog();
                                        }
                                        else
                                        {
                                            new MessageBoxDialog("Error", "The sampling rate needs to be greater than 0 ").ShowDialog();
                                        }
                                        return;
                                    }
                                    {
                                        // The export check again comes before the protocol
                                        // restart, so a refused start leaves the device protocol
                                        // alone.
                                        if (ExportDataDialog.ExportFlag == true)
                                        {
                                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                            {
                                                new MessageBoxDialog("警告", "请等待保存数据完成").ShowDialog();
                                            }
                                            else
                                            {
                                                new MessageBoxDialog("Warning", "Please wait for the completion of saving data").ShowDialog();
                                            }

                                            return;
                                        }

                                        mDASModule.OnStopNeworkProtocol();
                                        Thread.Sleep(10);
                                        // Always passes the literal "Default" to
                                        // OnRunNewworkProtocol, whatever SelectProtocol holds. No
                                        // GETSD or SMPR command follows on this path.
                                        if (mDASModule.OnRunNewworkProtocol(SelectUnit, "Default", G_ChannalIndexList.Count() * PointPerPackage) == false)
                                        {
                                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                            {
                                                new MessageBoxDialog("错误", "RunNewworkProtocol failure").ShowDialog();
                                            }
                                            else
                                            {
                                                new MessageBoxDialog("Error", "RunNewworkProtocol failure").ShowDialog();
                                            }
                                            return;
                                        }


                                        m20SkipInterval = 0;
                                        m20SampleCounter = 0;
                                        mInputSampleCounter = 0;
                                        mRecevieCount = 0;
                                        mTimeRecevieCount.Clear();
                                        mRecevieNum = 0;
                                        CalcSampRate = 0;
                                        // mLastReceviceStr is emptied along with the usual
                                        // counters, so text kept from an earlier run does not
                                        // carry into this one.
                                        mLastReceviceStr = "";

                                        // Keeps the divisor at least 1 before outputRate is
                                        // computed. For example, SampRate 25 and SkipInput 1 give
                                        // 25, which falls in the 21 to 50 band, so mPanckCount is
                                        // 2.
                                        if (SkipInput < 1)
                                        {
                                            SkipInput = 1;
                                        }

                                        mInputSkipInterval = SkipInput;
                                        int outputRate = SampRate / mInputSkipInterval;
                                        if (outputRate > 50)
                                        {
                                            mPanckCount = outputRate / 10;
                                        }
                                        else if (outputRate > 20)
                                        {
                                            mPanckCount = 2;
                                        }
                                        else
                                        {
                                            mPanckCount = 1;
                                        }
                                        mCacheCount= mPanckCount;
                                        mPackTime = 1000.0 / SampRate;
                                        moverflowCount = 0;
                                        // As on the DAS Default path, InitPloter and a 50 ms pause
                                        // come before the sample buffers are emptied.
                                        mOnlineDataPloter.InitPloter();

                                        Thread.Sleep(50);

                                        T.Clear();
                                        tempData.Clear();
                                        avgTempData.Clear();
                                        ClearCalcData();

                                        mFirstPack = true;

                                        // The decoupling and channel-list handling that follows is
                                        // the same as on the DAS Default path: 6-channel first,
                                        // then 12-channel, otherwise a rebuild from the selected
                                        // channels.
                                        if (DecouplingSetting6CHViewModel.G_EnableDecouplingSetting6CH == true)
                                        {
                                            for (int i = 1; i < 25; i++)
                                            {
                                                mDecouplingSetting6CHRealValue["CH" + i.ToString()] = 0;
                                            }

                                            foreach (var item in G_SaveData)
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
                                            foreach (RealDataItem item1 in mRealDataList)
                                            {
                                                item1.Vpp = 0;
                                                item1.Value = 0;
                                                item1.Offset = 0;
                                                item1.OringinValue = 0;
                                                item1.CalcValue = 0;
                                            }
                                        }
                                        else if (DecouplingSetting12CHViewModel.G_EnableDecouplingSetting12CH == true)
                                        {
                                            for (int i = 1; i < 13; i++)
                                            {
                                                mDecouplingSetting12CHRealValue["CH" + i.ToString()] = 0;
                                            }

                                            foreach (var item in G_SaveData)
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
                                            foreach (RealDataItem item1 in mRealDataList)
                                            {
                                                item1.Vpp = 0;
                                                item1.Value = 0;
                                                item1.Offset = 0;
                                                item1.OringinValue = 0;
                                                item1.CalcValue = 0;
                                            }
                                        }
                                        else
                                        {
                                            mVppMap.Clear();
                                            mCalcZeroMap.Clear();
                                            G_SaveData.Clear();

                                            mRealDataList.Clear();

                                            // The rebuild again keys mVppMap and mCalcZeroMap by
                                            // position and G_SaveData by channel index.
                                            for (int i = 0; i < G_ChannalIndexList.Count(); i++)
                                            {
                                                RealDataItem dataItem = new RealDataItem
                                                {
                                                    channelIndex = G_ChannalIndexList[i],
                                                    CheckBoxContent = "CH" + G_ChannalIndexList[i].ToString(),
                                                    IsChecked = mIniParserHelper.ReadBool("DisPlay", "CH" + G_ChannalIndexList[i].ToString(), true),
                                                    CalcValue = 0,
                                                    Value = 0,
                                                    Vpp = 0,
                                                    Offset = 0
                                                };
                                                dataItem.ShowColor = mchannelCoclor[dataItem.CheckBoxContent];
                                                mRealDataList.Add(dataItem);
                                                mVppMap[i] = new List<double>();
                                                mCalcZeroMap[i] = new List<double>();
                                                G_SaveData[G_ChannalIndexList[i]] = new List<double>();
                                            }

                                
                                        }

                                        // This path does not set mIsRealTime or start any timer.
                                        // DisableChannel and DisEnableReal run first, and then
                                        // WaiteCanDefaultThread starts on a background thread with
                                        // the boxed argument 0.
                                        mLastSelectUnit = SelectUnit;
                                      


                                        DisableChannel();
                                        DisEnableReal();

                                        Thread mBaceThread = new Thread(WaiteCanDefaultThread)
                                        {
                                            IsBackground = true
                                        };
                                        mBaceThread.Start(0);


                                    }
                                }
                                else
                                {
                                    // Reached when no eligible channel is checked, before any
                                    // protocol call.
                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                    {
                                        new MessageBoxDialog("错误", "至少选择一个频道").ShowDialog();
                                    }
                                    else
                                    {
                                        new MessageBoxDialog("Error", "Select at least one channel").ShowDialog();
                                    }

                                }
                            }
                            else
                            {

                                // The alternative CAN path needs all three frame IDs, FxFy, FzMx
                                // and MyMz, each tested for null or empty in that order; the first
                                // missing one ends the start.
                                if (string.IsNullOrEmpty(FxFyframeID) == true)
                                {
                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                    {
                                        new MessageBoxDialog("错误", "发送帧ID不能为空").ShowDialog();
                                    }
                                    else
                                    {
                                        new MessageBoxDialog("Error", "The FxFy frame ID cannot be empty").ShowDialog();
                                    }
                                    return;
                                }
                                if (string.IsNullOrEmpty(FzMxframeID) == true)
                                {
                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                    {
                                        new MessageBoxDialog("错误", "发送帧ID不能为空").ShowDialog();
                                    }
                                    else
                                    {
                                        new MessageBoxDialog("Error", "The sending frame ID cannot be empty").ShowDialog();
                                    }
                                    return;
                                }
                                if (string.IsNullOrEmpty(MyMzframeID) == true)
                                {
                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                    {
                                        new MessageBoxDialog("错误", "发送帧ID不能为空").ShowDialog();
                                    }
                                    else
                                    {
                                        new MessageBoxDialog("Error", "The sending frame ID cannot be empty").ShowDialog();
                                    }
                                    return;
                                }
                                // ConvertStringToNumber turns each ID text into the stored data ID
                                // before the export check runs.
                                mFxFyDataId = ConvertStringToNumber(FxFyframeID);
                                mFzMxDataId = ConvertStringToNumber(FzMxframeID);
                                mMyMzDataId = ConvertStringToNumber(MyMzframeID);
                                if (ExportDataDialog.ExportFlag == true)
                                {
                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                    {
                                        new MessageBoxDialog("错误", "请等待导出完成").ShowDialog();
                                    }
                                    else
                                    {
                                        new MessageBoxDialog("Warning", "Please wait for the export to complete").ShowDialog();
                                    }

                                    return;
                                }
                                // The plot is cleared and values zeroed before the rate checks, as
                                // on the other non-Default paths.
                                mOnlineDataPloter.ClearPloter();

                                foreach (var item in G_SaveData)
                                {
                                    item.Value.Clear();
                                }
                                foreach (RealDataItem item1 in mRealDataList)
                                {
                                    item1.CalcValue = 0;
                                    item1.Vpp = 0;
                                    item1.Value = 0;
                                    item1.Offset = 0;
                                    item1.OringinValue = 0;
                                }

                                if (SampRate <= 0)
                                {

                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                    {
                                        new MessageBoxDialog("错误", "采样率需要大于0").ShowDialog();
                                    }
                                    else
                                    {
                                        new MessageBoxDialog("Error", "The sampling rate needs to be greater than 0 ").ShowDialog();
                                    }
                                    return;
                                }

                                // This path also caps SampRate at 1000, so only 1 to 1000 is
                                // accepted; 1000 itself passes and 1001 is refused.
                                if (SampRate>1000)
                                {
                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                    {
                                        new MessageBoxDialog("错误", "采样率不能大于1000").ShowDialog();
                                    }
                                    else
                                    {
                                        new MessageBoxDialog("Error", "The sampling rate cannot exceed 1000 ").ShowDialog();
                                    }
                                    return;
                                }


                                // mInputSkipInterval takes SkipInput directly, which is at least 1
                                // from the top. For example, SampRate 1000 and SkipInput 1 give
                                // outputRate 1000 and mPanckCount 100, while SampRate 500 and
                                // SkipInput 10 give 50 and mPanckCount 2.
                                mPackTime = 1000.0 / SampRate;
                                mInputSkipInterval = SkipInput;


                                {
                                    int outputRate = SampRate / mInputSkipInterval;

                                    if (outputRate>50)
                                    {
                                        mPanckCount = outputRate / 10;
                                    }
                                    else if (outputRate>20)
                                    {
                                        mPanckCount = 2;
                                    }
                                    else
                                    {
                                        mPanckCount = 1;
                                    }

                                    mCacheCount = mPanckCount;

                                    mFirstPack = true;


                                    moverflowCount = 0;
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
                                    // mLastSelectProtocol records the current SelectProtocol
                                    // value.
                                    mLastSelectProtocol = SelectProtocol;


                      


                                    // The Vpp and zero lists are emptied in place. This path does
                                    // not rebuild mRealDataList, G_SaveData or the maps, and it
                                    // calls neither OnRunNewworkProtocol nor InitPloter.
                                    foreach (KeyValuePair<int, List<double>> item in mVppMap)
                                    {
                                        item.Value.Clear();
                                    }
                                    foreach (KeyValuePair<int, List<double>> item in mCalcZeroMap)
                                    {
                                        item.Value.Clear();
                                    }

                                    // The UI lock-out happens before WaiteCanM8232B3Thread starts
                                    // on a background thread with argument 0; mIsRealTime is not
                                    // changed here.
                                    DisableChannel();
                                    DisEnableReal();
                                    Thread mBaceThread = new Thread(WaiteCanM8232B3Thread)
                                    {
                                        IsBackground = true
                                    };
                                    mBaceThread.Start(0);
                                }
                                




                            }
                        }
                        else if (SelectCommunicate == 4)
                        {
                            // Link 4 follows link 3 but uses the CAN FD settings: CanFdSendframeID
                            // must be non-empty, and SelectCanFDProtol chooses the path.
                            if (string.IsNullOrEmpty(CanFdSendframeID) == true)
                            {
                                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                {
                                    new MessageBoxDialog("错误", "发送帧ID不能为空").ShowDialog();
                                }
                                else
                                {
                                    new MessageBoxDialog("Error", "The sending frame ID cannot be empty").ShowDialog();
                                }
                                return;
                            }
                            if (SelectCanFDProtol == "Default")
                            {
                                // Channel selection and the range checks are the same as on the
                                // CAN Default path.
                                G_ChannalIndexList.Clear();
                                foreach (var item in CheckBoxItems)
                                {
                                    if (!item.IsSelectRow && item.IsChecked)
                                    {
                                        G_ChannalIndexList.Add(item.ChannelIndex);
                                    }
                                }
                                G_ChannalIndexList.Sort();
                                if (G_ChannalIndexList.Count > 0)
                                {
                                    if (PointPerPackage < 1 || PointPerPackage > 1024)
                                    {
                                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                        {
                                            new MessageBoxDialog("错误", "每包点数范围为1--1024").ShowDialog();
                                        }
                                        else
                                        {
                                            new MessageBoxDialog("Error", "PointPerPackage range is 1--1024 ").ShowDialog();
                                        }
                                        return;
                                    }

                                    if (SampRate <= 0)
                                    {

                                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                        {
                                            new MessageBoxDialog("错误", "采样率需要大于0").ShowDialog();
                                        }
                                        else
                                        {
                                            new MessageBoxDialog("Error", "The sampling rate needs to be greater than 0 ").ShowDialog();
                                        }
                                        return;
                                    }



                                    {
                                        if (ExportDataDialog.ExportFlag == true)
                                        {
                                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                            {
                                                new MessageBoxDialog("警告", "请等待保存数据完成").ShowDialog();
                                            }
                                            else
                                            {
                                                new MessageBoxDialog("Warning", "Please wait for the completion of saving data").ShowDialog();
                                            }

                                            return;
                                        }

                                        mDASModule.OnStopNeworkProtocol();
                                        Thread.Sleep(10);
                                        // Passes an extra true to OnRunNewworkProtocol. Otherwise
                                        // the restart and the size argument match the CAN path;
                                        // for example, 6 channels * 100 = 600.
                                        if (mDASModule.OnRunNewworkProtocol(SelectUnit, "Default", G_ChannalIndexList.Count() * PointPerPackage,true) == false)
                                        {
                                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                            {
                                                new MessageBoxDialog("错误", "RunNewworkProtocol failure").ShowDialog();
                                            }
                                            else
                                            {
                                                new MessageBoxDialog("Error", "RunNewworkProtocol failure").ShowDialog();
                                            }
                                            return;
                                        }


                                        m20SkipInterval = 0;
                                        m20SampleCounter = 0;
                                        mInputSampleCounter = 0;
                                        mRecevieCount = 0;
                                        mTimeRecevieCount.Clear();
                                        mRecevieNum = 0;
                                        CalcSampRate = 0;
                                        // mLastReceviceStr is emptied here as on the CAN Default
                                        // path, along with the counters.
                                        mLastReceviceStr = "";

                                        // The same divisor guard and band rule as link 3 apply.
                                        // For example, SampRate 2000 and SkipInput 5 give 400, so
                                        // mPanckCount is 40.
                                        if (SkipInput < 1)
                                        {
                                            SkipInput = 1;
                                        }

                                        mInputSkipInterval = SkipInput;
                                        int outputRate = SampRate / mInputSkipInterval;
                                        if (outputRate > 50)
                                        {
                                            mPanckCount = outputRate / 10;
                                        }
                                        else if (outputRate > 20)
                                        {
                                            mPanckCount = 2;
                                        }
                                        else
                                        {
                                            mPanckCount = 1;
                                        }
                                        mCacheCount = mPanckCount;
                                        mPackTime = 1000.0 / SampRate;
                                        moverflowCount = 0;
                                        // InitPloter, the 50 ms pause and the buffer clearing run
                                        // in the same order as on the other Default paths.
                                        mOnlineDataPloter.InitPloter();

                                        Thread.Sleep(50);

                                        T.Clear();
                                        tempData.Clear();
                                        avgTempData.Clear();
                                        ClearCalcData();

                                        mFirstPack = true;

                                        // The decoupling and channel-list handling that follows is
                                        // the same as on link 3.
                                        if (DecouplingSetting6CHViewModel.G_EnableDecouplingSetting6CH == true)
                                        {
                                            for (int i = 1; i < 25; i++)
                                            {
                                                mDecouplingSetting6CHRealValue["CH" + i.ToString()] = 0;
                                            }

                                            foreach (var item in G_SaveData)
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

                                            foreach (RealDataItem item1 in mRealDataList)
                                            {
                                                item1.Vpp = 0;
                                                item1.Value = 0;
                                                item1.Offset = 0;
                                                item1.OringinValue = 0;
                                                item1.CalcValue = 0;
                                            }
                                        }
                                        else if (DecouplingSetting12CHViewModel.G_EnableDecouplingSetting12CH == true)
                                        {
                                            for (int i = 1; i < 13; i++)
                                            {
                                                mDecouplingSetting12CHRealValue["CH" + i.ToString()] = 0;
                                            }

                                            foreach (var item in G_SaveData)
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
                                            foreach (RealDataItem item1 in mRealDataList)
                                            {
                                                item1.Vpp = 0;
                                                item1.Value = 0;
                                                item1.Offset = 0;
                                                item1.OringinValue = 0;
                                                item1.CalcValue = 0;
                                            }
                                        }
                                        else
                                        {
                                            mVppMap.Clear();
                                            mCalcZeroMap.Clear();
                                            G_SaveData.Clear();

                                            mRealDataList.Clear();


                                            // The rebuild again keys mVppMap and mCalcZeroMap by
                                            // position and G_SaveData by channel index.
                                            for (int i = 0; i < G_ChannalIndexList.Count(); i++)
                                            {
                                                RealDataItem dataItem = new RealDataItem
                                                {
                                                    channelIndex = G_ChannalIndexList[i],
                                                    CheckBoxContent = "CH" + G_ChannalIndexList[i].ToString(),
                                                    IsChecked = mIniParserHelper.ReadBool("DisPlay", "CH" + G_ChannalIndexList[i].ToString(), true),
                                                    CalcValue = 0,
                                                    Value = 0,
                                                    Vpp = 0,
                                                    Offset = 0
                                                };
                                                dataItem.ShowColor = mchannelCoclor[dataItem.CheckBoxContent];
                                                mRealDataList.Add(dataItem);
                                                mVppMap[i] = new List<double>();
                                                mCalcZeroMap[i] = new List<double>();
                                                G_SaveData[G_ChannalIndexList[i]] = new List<double>();
                                            }

                                        }

                                        mLastSelectUnit = SelectUnit;


                                        DisableChannel();
                                        DisEnableReal();

                                        // WaiteCanDefaultThread_FD takes over from here on a
                                        // background thread with argument 0. As on link 3, this
                                        // method sets no mIsRealTime flag and starts no timer.
                                        Thread mBaceThread = new Thread(WaiteCanDefaultThread_FD)
                                        {
                                            IsBackground = true
                                        };
                                        mBaceThread.Start(0);


                                    }
                                  
                                }
                                else
                                {
                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                    {
                                        new MessageBoxDialog("错误", "至少选择一个频道").ShowDialog();
                                    }
                                    else
                                    {
                                        new MessageBoxDialog("Error", "Select at least one channel").ShowDialog();
                                    }

                                }
                            }
                            else
                            {

                                // The FD alternative path reads the CanFd frame ID settings, with
                                // a separate message for each missing ID, and stores them in the
                                // same mFxFyDataId, mFzMxDataId and mMyMzDataId fields as link 3.
                                if (string.IsNullOrEmpty(CanFdFxFyframeID) == true)
                                {
                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                    {
                                        new MessageBoxDialog("错误", "FxFy帧ID不能为空").ShowDialog();
                                    }
                                    else
                                    {
                                        new MessageBoxDialog("Error", "The FxFy frame ID cannot be empty").ShowDialog();
                                    }
                                    return;
                                }
                                if (string.IsNullOrEmpty(CanFdFzMxframeID) == true)
                                {
                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                    {
                                        new MessageBoxDialog("错误", "FzMx帧ID不能为空").ShowDialog();
                                    }
                                    else
                                    {
                                        new MessageBoxDialog("Error", "The FzMx frame ID cannot be empty").ShowDialog();
                                    }
                                    return;
                                }
                                if (string.IsNullOrEmpty(CanFdMyMzframeID) == true)
                                {
                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                    {
                                        new MessageBoxDialog("错误", "MyMz帧ID不能为空").ShowDialog();
                                    }
                                    else
                                    {
                                        new MessageBoxDialog("Error", "The MyMz frame ID cannot be empty").ShowDialog();
                                    }
                                    return;
                                }
                                mFxFyDataId = ConvertStringToNumber(CanFdFxFyframeID);
                                mFzMxDataId= ConvertStringToNumber(CanFdFzMxframeID);
                                mMyMzDataId = ConvertStringToNumber(CanFdMyMzframeID);
                                if (ExportDataDialog.ExportFlag == true)
                                {
                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                    {
                                        new MessageBoxDialog("错误", "请等待导出完成").ShowDialog();
                                    }
                                    else
                                    {
                                        new MessageBoxDialog("Warning", "Please wait for the export to complete").ShowDialog();
                                    }

                                    return;
                                }
                      
                                // The plot is cleared and values zeroed before the rate checks, so
                                // a rejected rate still leaves them cleared.
                                mOnlineDataPloter.ClearPloter();

                                foreach (var item in G_SaveData)
                                {
                                    item.Value.Clear();
                                }
                                foreach (RealDataItem item1 in mRealDataList)
                                {
                                    item1.CalcValue = 0;
                                    item1.Vpp = 0;
                                    item1.Value = 0;
                                    item1.Offset = 0;
                                    item1.OringinValue = 0;
                                }

                                if (SampRate <= 0)
                                {

                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                    {
                                        new MessageBoxDialog("错误", "采样率需要大于0").ShowDialog();
                                    }
                                    else
                                    {
                                        new MessageBoxDialog("Error", "The sampling rate needs to be greater than 0 ").ShowDialog();
                                    }
                                    return;
                                }

                                // SampRate is again limited to 1 to 1000 on this path.
                                if (SampRate > 1000)
                                {
                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                    {
                                        new MessageBoxDialog("错误", "采样率不能大于1000").ShowDialog();
                                    }
                                    else
                                    {
                                        new MessageBoxDialog("Error", "The sampling rate cannot exceed 1000 ").ShowDialog();
                                    }
                                    return;
                                }


                                // mInputSkipInterval is copied from SkipInput before outputRate is
                                // computed. For example, SampRate 800 and SkipInput 2 give 400, so
                                // mPanckCount is 40.
                                mPackTime = 1000.0 / SampRate;
                                mInputSkipInterval = SkipInput;


                                {
                                    int outputRate = SampRate / mInputSkipInterval;

                                    if (outputRate>50)
                                    {
                                        mPanckCount = outputRate / 10;
                                    }
                                    else if (outputRate>20)
                                    {
                                        mPanckCount = 2;
                                    }
                                    else
                                    {
                                        mPanckCount = 1;
                                    }

                                    mCacheCount = mPanckCount;

                                    mFirstPack = true;


                                    moverflowCount = 0;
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
                                    // mLastSelectProtocol records SelectProtocol here too, as on
                                    // link 3.
                                    mLastSelectProtocol = SelectProtocol;




    
                                    // Only the list contents are emptied; the keys and
                                    // mRealDataList from the previous run stay in place.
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
                                    // WaiteCanM8232B3Thread_FD runs on a background thread with
                                    // argument 0, after the UI lock-out.
                                    Thread mBaceThread = new Thread(WaiteCanM8232B3Thread_FD)
                                    {
                                        IsBackground = true
                                    };
                                    mBaceThread.Start(0);
                                }

                            }
                        }
                             
                    }
                    else
                    {
                        // Reached when ConnectFlag is false; only the resets at the top of the
                        // method have taken effect.
                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                        {
                            new MessageBoxDialog("错误", "请先连接设备").ShowDialog();
                        }
                        else
                        {
                            new MessageBoxDialog("Error", "Please connect the device first").ShowDialog();
                        }
                    }
             
            }
            catch (Exception e)
            {
                // Any exception sets mIsRealTime to false, including on paths that had not set it.
                // The exception's Message is shown under the English title Error regardless of the
                // language setting.
                mIsRealTime = false;

                new MessageBoxDialog("Error", e.Message).ShowDialog();
            }
         
   
        }

}
}
