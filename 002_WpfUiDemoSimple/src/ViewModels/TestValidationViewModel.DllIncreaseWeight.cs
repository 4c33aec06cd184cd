/*
 * Runs two background test procedures for this partial view model: an incremental-weight test that
 * runs one acquisition round per selected weight index, and a keep-loading test that runs a single
 * round. Each method parses a parameter string passed as the thread argument and clears the
 * per-slave output folders under the selected test record's Multiple directory. It pushes UI state
 * changes onto the WPF dispatcher, then starts the acquisition. When defaultCommunicateType is
 * "Ethercat" it starts it through mRDPageViewModel; otherwise it uses this class's own serial-port
 * methods. It then polls shared flags with 1 ms sleeps until the acquisition ends or a stop flag
 * is raised. Stop and error exits set both mIsStopTask and mIsCompelteTask, while a normal finish
 * sets only mIsCompelteTask, so other code can tell how the task ended.
 */
using telnoDex;
using sriModernUI;
using Wpf.Ui.Demo.Simple.Common;
using Wpf.Ui.Demo.Simple.Models;
using Wpf.Ui.Demo.Simple.Views.Control;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Threading;

namespace Wpf.Ui.Demo.Simple.ViewModels
{
    public partial class TestValidationViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Expects a string shaped like "frequency,timeLength,aver;fileText": the part before the
        /// first ';' holds three integers and the second part is saved verbatim. For example,
        /// "1000,5,10;abc" gives sampleFrequency 1000, sampleTimeLength 5, aver 10 and writes "abc"
        /// into each slave's IncreaseWeight.txt. Any groups after the second are ignored. The
        /// method blocks its thread for the whole test, so it is meant to run on a worker thread
        /// and never on the dispatcher thread.
        /// </summary>
        public void OnDllIncreaseWeightThreadFunction(object str)
        {
            Thread.Sleep(100);
            string paramStr = str as string;
            // Filled inside a dispatcher call further down, so the test loop walks a copy of
            // mIncreaseWeightIndexList taken on the UI thread rather than the live list.
            List<int> increaseWeightIndexList = new List<int>();
            // BaseDirectory plus "Test\<record id>\Multiple". For example, record id 7 yields
            // "...\Test\7\Multiple", and each slave gets its own subfolder beneath it.
            string rootDir = AppDomain.CurrentDomain.BaseDirectory + "Test\\" + SelectTestRecordModel.Id.ToString() + "\\Multiple";
            // Empty entries are dropped, so "1000,5,10;" yields a single group and ends at the
            // parameter-error dialog at the bottom of the method.
            var groups = paramStr.Split(';', StringSplitOptions.RemoveEmptyEntries);
            if (groups.Length > 1)
            {
                // At least three comma fields are required, and extra fields are ignored.
                // Convert.ToInt32 throws a FormatException on non-numeric text, and nothing in
                // this method catches it.
                var sttGroups = groups[0].Split(',', StringSplitOptions.RemoveEmptyEntries);
                if (sttGroups.Length > 2)
                {
                    int sampleFrequency = Convert.ToInt32(sttGroups[0]);
                    int sampleTimeLength = Convert.ToInt32(sttGroups[1]);
                    int aver = Convert.ToInt32(sttGroups[2]);
                    // Exact, case-sensitive comparison. Any other value, including "ethercat",
                    // takes the serial-port branch below.
                    if (defaultCommunicateType == "Ethercat")
                    {
                        // Removes each slave's previous IncreaseWeight folder and its contents.
                        // The exception is swallowed, so a missing folder (for example on the
                        // first run) does not stop the test.
                        foreach (var item in mSlavesIdName)
                        {
                            string testFileDir = rootDir + "\\" + item.Value + "\\" + "IncreaseWeight";
                            try
                            {
                                Directory.Delete(testFileDir, true);
                            }
                            catch (Exception)
                            {
                            }
                        }
                        // Short pause between deleting the folders and creating them again.
                        Thread.Sleep(10);
                        foreach (var item in mSlavesIdName)
                        {
                            string testFileDir = rootDir + "\\" + item.Value + "\\" + "IncreaseWeight";
                            // Recreates the folder and overwrites IncreaseWeight.txt with the text
                            // after the ';' for every slave name in mSlavesIdName.
                            if (!Directory.Exists(testFileDir))
                            {
                                Directory.CreateDirectory(testFileDir);
                            }
                            File.WriteAllText(testFileDir + "\\" + "IncreaseWeight.txt", groups[1]);
                        }
                        // Invoke is synchronous, so the flags, the tab switch to index 7 and the
                        // index copy are all finished before the loop below reads
                        // increaseWeightIndexList. Assigning SelectSlaveData to itself sends the
                        // value through its property setter again.
                        Application.Current?.Dispatcher.Invoke(() =>
                        {
                            mIncreaseWeightTestFlag = true;
                            OnSetMenuLanguage();
                            mStartIncreaseWeightStopFlag = false;
                            SelectedTabIndex = 7;
                            SelectSlaveData = SelectSlaveData;
                            foreach (var item in mIncreaseWeightIndexList)
                            {
                                increaseWeightIndexList.Add(item);
                            }
                        });
                        // One acquisition round per index, in list order. If the copied list is
                        // empty, no round runs and the method goes straight to the completion
                        // block.
                        foreach (var increaseWeightIndex in increaseWeightIndexList)
                        {
                            // Every round reuses the same frequency, time length and aver; only
                            // the test direction and the index change between rounds.
                            MultipleTestInfo info = new MultipleTestInfo();
                            info.StatisticsTimeLength = sampleTimeLength;
                            info.SamplingFrequency = sampleFrequency;
                            info.RootDir = rootDir;
                            info.IdNameMap = mSlavesIdName;
                            info.Project = "IncreaseWeight";
                            info.testDirection = mIncreaseWeightDataMap[increaseWeightIndex].TestDirection;
                            info.IncreaseWeightIndex = increaseWeightIndex;
                            info.aver = aver;
                            // If the initial read fails, the error block below ends the whole
                            // method, and the remaining indices are not run.
                            if (mRDPageViewModel.GetAggravateInitData(info))
                            {
                                // ShowDialog is modal and runs inside a synchronous Invoke, so the
                                // worker waits here until the operator closes the prompt. The 100
                                // ms sleep and StartMultipleTest then run on the UI thread before
                                // the worker continues.
                                Application.Current?.Dispatcher.Invoke(() =>
                                {
                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese)
                                    {
                                        MessageBoxDialog d = new MessageBoxDialog("提示", "请添加砝码");
                                        d.ShowDialog();
                                    }
                                    else
                                    {
                                        MessageBoxDialog d = new MessageBoxDialog("Tip", "Please add weights");
                                        d.ShowDialog();
                                    }
                                    Thread.Sleep(100);
                                    mRDPageViewModel.StartMultipleTest(info);
                                });
                                // First wait: spins while the RD page reports its test as running
                                // and checks the stop flags about every millisecond. If mTestFlag
                                // is already false, the loop is skipped.
                                while (mRDPageViewModel.mTestFlag)
                                {
                                    if (mStartIncreaseWeightStopFlag || mAutoStopFlag)
                                    {
                                        // A stop request ends the method: the acquisition is
                                        // halted, the test and auto flags are cleared, and the
                                        // task is marked as both stopped and complete. The current
                                        // round's data is not collected, and later indices are not
                                        // run.
                                        Application.Current?.Dispatcher.Invoke(() =>
                                        {
                                            mRDPageViewModel.StopMultipleTest();
                                            mIncreaseWeightTestFlag = false;
                                            mAutoTestFlag = false;
                                            OnSetMenuLanguage();
                                            mIsStopTask = true;
                                            mIsCompelteTask = true;
                                        });
                                        return;
                                    }
                                    else
                                    {
                                        Thread.Sleep(1);
                                    }
                                }
                                // Second wait: after the test flag drops, keeps polling until
                                // GetThreadState returns true, while still honouring the stop
                                // flags. Only then are the results read.
                                while (true)
                                {
                                    if (mRDPageViewModel.GetThreadState())
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        if (mStartIncreaseWeightStopFlag || mAutoStopFlag)
                                        {
                                            Application.Current?.Dispatcher.Invoke(() =>
                                            {
                                                mRDPageViewModel.StopMultipleTest();
                                                mIncreaseWeightTestFlag = false;
                                                mAutoTestFlag = false;
                                                OnSetMenuLanguage();
                                                mIsStopTask = true;
                                                mIsCompelteTask = true;
                                            });
                                            return;
                                        }
                                        else
                                        {
                                            Thread.Sleep(1);
                                        }

                                    }
                                }
                                // Both dictionaries are keyed by slave id, and each list is read
                                // by channel position 0 to 5 below.
                                mRDPageViewModel.GetIncreaseWeightData(out Dictionary<int, List<double>> initData, out Dictionary<int, List<double>> endData);
                                // Runs on the UI thread because it changes the bound selection
                                // properties and the model lists. A slave gets results only when
                                // its name in mSlavesDataList matches a value in mSlavesIdName and
                                // its id is present in both initData and endData.
                                Application.Current?.Dispatcher.Invoke(() =>
                                {
                                    foreach (var item in mSlavesDataList)
                                    {
                                        foreach (var item2 in mSlavesIdName)
                                        {
                                            if (item2.Value == item)
                                            {
                                                if (initData.ContainsKey(item2.Key) && endData.ContainsKey(item2.Key))
                                                {
                                                    // Setting SelectIncreaseWeightIndex first means the
                                                    // map lookup below uses that property, which now
                                                    // equals this round's increaseWeightIndex.
                                                    SelectSlaveData = item;
                                                    SelectIncreaseWeightIndex = increaseWeightIndex;
                                                    // Maps channel position to name: 0 FX, 1 FY, 2 FZ, 3
                                                    // MX, 4 MY, 5 MZ. For ii = 2, the model is named
                                                    // "FZ" with Zero = initData[id][2] and Load =
                                                    // endData[id][2]. Each list must hold at least six
                                                    // values, or the indexer throws.
                                                    for (int ii = 0; ii < 6; ii++)
                                                    {
                                                        IncreaseWeightModel model = new IncreaseWeightModel();
                                                        switch (ii)
                                                        {
                                                            case 0:
                                                                model.Name = "FX";
                                                                break;
                                                            case 1:
                                                                model.Name = "FY";
                                                                break;
                                                            case 2:
                                                                model.Name = "FZ";
                                                                break;
                                                            case 3:
                                                                model.Name = "MX";
                                                                break;
                                                            case 4:
                                                                model.Name = "MY";
                                                                break;
                                                            case 5:
                                                                model.Name = "MZ";
                                                                break;
                                                        }
                                                        model.Zero = initData[item2.Key][ii];
                                                        model.Load = endData[item2.Key][ii];
                                                        // Appends without clearing the list first, so each
                                                        // matched slave adds six more models to the same
                                                        // index's entry.
                                                        this.mIncreaseWeightDataMap[this.SelectIncreaseWeightIndex].IncreaseWeightModelList.Add(model);
                                                    }
                                                    // Runs once per matched slave, after that slave's
                                                    // six models have been added.
                                                    this.CalcIncreaseWeight();
                                                }
                                            }
                                        }
                                    }
                                });

                            }
                            else
                            {
                                // The initial read failed: shows an error dialog, clears the test
                                // and auto flags, marks the task stopped and complete, and
                                // returns, so no later index is tested.
                                Application.Current?.Dispatcher.Invoke(() =>
                                {
                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese)
                                    {
                                        MessageBoxDialog d = new MessageBoxDialog("错误", "ethercat通信异常");
                                        d.ShowDialog();
                                    }
                                    else
                                    {
                                        MessageBoxDialog d = new MessageBoxDialog("Error", "EtherCAT communication exception");
                                        d.ShowDialog();
                                    }
                                    mIncreaseWeightTestFlag = false;
                                    mAutoTestFlag = false;
                                    OnSetMenuLanguage();
                                    mIsStopTask = true;
                                    mIsCompelteTask = true;
                                });
                                return;
                            }
                        }
                      
                    }
                    else
                    {
                        // Same folder preparation as the Ethercat branch, but the slave names come
                        // from mSidMap. The test info below still passes mSlavesIdName as its
                        // IdNameMap.
                        foreach (var item in mSidMap)
                        {
                            string testFileDir = rootDir + "\\" + item.Value + "\\" + "IncreaseWeight";
                            try
                            {
                                Directory.Delete(testFileDir, true);
                            }
                            catch (Exception)
                            {
                            }
                        }
                        Thread.Sleep(10);
                        foreach (var item in mSidMap)
                        {
                            string testFileDir = rootDir + "\\" + item.Value + "\\" + "IncreaseWeight";
                            if (!Directory.Exists(testFileDir))
                            {
                                Directory.CreateDirectory(testFileDir);
                            }
                            File.WriteAllText(testFileDir + "\\" + "IncreaseWeight.txt", groups[1]);
                        }
                        Application.Current?.Dispatcher.Invoke(() =>
                        {
                            mIncreaseWeightTestFlag = true;
                            OnSetMenuLanguage();
                            mStartIncreaseWeightStopFlag = false;
                            SelectedTabIndex = 7;
                            SelectSlaveData = SelectSlaveData;
                            foreach (var item in mIncreaseWeightIndexList)
                            {
                                increaseWeightIndexList.Add(item);
                            }
                        });
                        // Same per-index loop as above, but it drives this class's own serial-port
                        // test methods and result fields instead of mRDPageViewModel.
                        foreach (var increaseWeightIndex in increaseWeightIndexList)
                        {
                            MultipleTestInfo info = new MultipleTestInfo();
                            info.StatisticsTimeLength = sampleTimeLength;
                            info.SamplingFrequency = sampleFrequency;
                            info.RootDir = rootDir;
                            info.IdNameMap = mSlavesIdName;
                            info.Project = "IncreaseWeight";
                            info.testDirection = mIncreaseWeightDataMap[increaseWeightIndex].TestDirection;
                            info.IncreaseWeightIndex = increaseWeightIndex;
                            info.aver = aver;
                            // Uses this class's own GetAggravateInitData rather than the RD page
                            // view model's.
                            if (GetAggravateInitData(info))
                            {
                                // The prompt shows ActualWeight divided by 9.805 with two
                                // decimals. For example, an ActualWeight of 49.025 is shown as
                                // "5.00". As above, the modal dialog holds the worker until it is
                                // closed.
                                Application.Current?.Dispatcher.Invoke(() =>
                                {
                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese)
                                    {
                                        MessageBoxDialog d = new MessageBoxDialog("提示", "请添加" + (mIncreaseWeightDataMap[increaseWeightIndex].ActualWeight / 9.805).ToString("F2") + "KG " + "砝码，添加后再点击确认");
                                        d.ShowDialog();
                                    }
                                    else
                                    {
                                        MessageBoxDialog d = new MessageBoxDialog("Tip", "Please add "+ (mIncreaseWeightDataMap[increaseWeightIndex].ActualWeight / 9.805).ToString("F2")+ "weights, add and then click confirm");
                                        d.ShowDialog();
                                    }
                                });
                                // Unlike the Ethercat branch, the sleep and the test start run on
                                // the worker thread, after the prompt has been dismissed.
                                Thread.Sleep(100);
                                StartMultiSerialPortTest(info);
                                // Waits on this class's mControlTestFlag instead of the RD page's
                                // mTestFlag; the stop handling is the same.
                                while (mControlTestFlag)
                                {
                                    if (mStartIncreaseWeightStopFlag || mAutoStopFlag)
                                    {
                                        Application.Current?.Dispatcher.Invoke(() =>
                                        {
                                            StopMultipleTest();
                                            mIncreaseWeightTestFlag = false;
                                            mAutoTestFlag = false;
                                            OnSetMenuLanguage();
                                            mIsStopTask = true;
                                            mIsCompelteTask = true;
                                        });
                                        return;
                                    }
                                    else
                                    {
                                        Thread.Sleep(1);
                                    }
                                }
                                // Polls this class's GetThreadState until it returns true, still
                                // honouring the stop flags.
                                while (true)
                                {
                                    if (GetThreadState())
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        if (mStartIncreaseWeightStopFlag || mAutoStopFlag)
                                        {
                                            Application.Current?.Dispatcher.Invoke(() =>
                                            {
                                                StopMultipleTest();
                                                mIncreaseWeightTestFlag = false;
                                                mAutoTestFlag = false;
                                                OnSetMenuLanguage();
                                                mIsStopTask = true;
                                                mIsCompelteTask = true;
                                            });
                                            return;
                                        }
                                        else
                                        {
                                            Thread.Sleep(1);
                                        }

                                    }
                                }
                                // Results come from the mInitAggravateData and mEndAggravateData
                                // fields instead of out parameters, and slave names are matched
                                // through mSidMap.
                                Application.Current?.Dispatcher.Invoke(() =>
                                {
                                    foreach (var item in mSlavesDataList)
                                    {
                                        foreach (var item2 in mSidMap)
                                        {
                                            if (item2.Value == item)
                                            {
                                                if (mInitAggravateData.ContainsKey(item2.Key) && mEndAggravateData.ContainsKey(item2.Key))
                                                {
                                                    SelectSlaveData = item;
                                                    SelectIncreaseWeightIndex = increaseWeightIndex;
                                                    for (int ii = 0; ii < 6; ii++)
                                                    {
                                                        IncreaseWeightModel model = new IncreaseWeightModel();
                                                        switch (ii)
                                                        {
                                                            case 0:
                                                                model.Name = "FX";
                                                                break;
                                                            case 1:
                                                                model.Name = "FY";
                                                                break;
                                                            case 2:
                                                                model.Name = "FZ";
                                                                break;
                                                            case 3:
                                                                model.Name = "MX";
                                                                break;
                                                            case 4:
                                                                model.Name = "MY";
                                                                break;
                                                            case 5:
                                                                model.Name = "MZ";
                                                                break;
                                                        }
                                                        // Same channel mapping as the Ethercat branch: for
                                                        // example, ii = 4 gives "MY", with Zero and Load
                                                        // taken from position 4 of each list.
                                                        model.Zero = mInitAggravateData[item2.Key][ii];
                                                        model.Load = mEndAggravateData[item2.Key][ii];
                                                        this.mIncreaseWeightDataMap[this.SelectIncreaseWeightIndex].IncreaseWeightModelList.Add(model);
                                                    }
                                                    this.CalcIncreaseWeight();
                                                }
                                            }
                                        }
                                    }
                                });

                            }
                            else
                            {
                                // Stops the serial-port test before showing the error, then clears
                                // the flags and ends the method, so later indices are skipped.
                                Application.Current?.Dispatcher.Invoke(() =>
                                {
                                    StopMultipleTest();
                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese)
                                    {
                                        MessageBoxDialog d = new MessageBoxDialog("错误", "ethercat通信异常");
                                        d.ShowDialog();
                                    }
                                    else
                                    {
                                        MessageBoxDialog d = new MessageBoxDialog("Error", "EtherCAT communication exception");
                                        d.ShowDialog();
                                    }
                                    mIncreaseWeightTestFlag = false;
                                    mAutoTestFlag = false;
                                    OnSetMenuLanguage();
                                    mIsStopTask = true;
                                    mIsCompelteTask = true;
                                });
                                return;
                            }
                        }
                    }
                    
                    // Reached after all indices finish, or at once when the index list was empty.
                    // Clears only the increase-weight flag and marks the task complete;
                    // mIsStopTask and mAutoTestFlag are left unchanged.
                    Application.Current?.Dispatcher.Invoke(() =>
                    {
                        SelectSlaveData = SelectSlaveData;
                        mIncreaseWeightTestFlag = false;
                        OnSetMenuLanguage();
                        mIsCompelteTask = true;
                    });
                    return;
                }
                // Reached when the part before ';' has fewer than three fields: shows the raw
                // parameter string in an error and marks the task stopped and complete.
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese)
                    {
                        MessageBoxDialog d = new MessageBoxDialog("错误", "加重测试参数错误: " + paramStr);
                        d.ShowDialog();
                    }
                    else
                    {
                        MessageBoxDialog d = new MessageBoxDialog("Error", "Error in weighting test parameters: " + paramStr);
                        d.ShowDialog();
                    }
                    mIncreaseWeightTestFlag = false;
                    mAutoTestFlag = false;
                    OnSetMenuLanguage();
                    mIsStopTask = true;
                    mIsCompelteTask = true;
                });
                return;
            }
            // Reached when the string has no second group after ';'. It switches to tab 7 and
            // waits 100 ms on the UI thread before showing the same parameter error.
            Application.Current?.Dispatcher.Invoke(() =>
            {
                SelectedTabIndex = 7;
                Thread.Sleep(100);
                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese)
                {
                    MessageBoxDialog d = new MessageBoxDialog("错误", "加重测试参数错误: " + paramStr);
                    d.ShowDialog();
                }
                else
                {
                    MessageBoxDialog d = new MessageBoxDialog("Error", "Error in weighting test parameters: " + paramStr);
                    d.ShowDialog();
                }
                mIncreaseWeightTestFlag = false;
                mAutoTestFlag = false;
                OnSetMenuLanguage();
                mIsStopTask = true;
                mIsCompelteTask = true;
            });
        }

        /// <summary>
        /// Expects at least six comma-separated fields: frequency, statistics time length, aver,
        /// threshold, thresholdLJ and threshold count, for example "2000,10,5,0.5,1.2,3". The first
        /// three are used only when G_IsAutoConfigParams is set; otherwise the record's stored
        /// frequency and time length and G_TestAver are used. Fields 3 to 5 are parsed in every
        /// case.
        /// </summary>
        public void OnDllKeepLoadingThreadFunction(object str)
        {
            Thread.Sleep(100);
            string paramStr = str as string;
            var groups = paramStr.Split(',', StringSplitOptions.RemoveEmptyEntries);
            // Same root layout as the increase-weight test, but a KeepLoading subfolder is used
            // for each slave.
            string rootDir = AppDomain.CurrentDomain.BaseDirectory + "Test\\" + SelectTestRecordModel.Id.ToString() + "\\Multiple";
            // More than five fields are required. Any fields after the sixth are ignored.
            if (groups.Length > 5)
            {
                if (defaultCommunicateType == "Ethercat")
                {
                    // Clears each slave's old KeepLoading folder and ignores failures such as a
                    // missing folder. The folders are not recreated here.
                    foreach (var item in mSlavesIdName)
                    {
                        string testFileDir = rootDir + "\\" + item.Value + "\\" + "KeepLoading";
                        try
                        {
                            Directory.Delete(testFileDir, true);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    // In the Ethercat branch, the parsing, the info setup and StartMultipleTest
                    // all run inside this dispatcher call, so a format error in the parameters
                    // arises on the UI thread.
                    Application.Current?.Dispatcher.Invoke(() =>
                    {
                        SelectSlaveData = SelectSlaveData;
                        mKeepLoadingTestFlag = true;
                        OnSetMenuLanguage();
                        mKeepLoadingStopFlag = false;
                        SelectedTabIndex = 5;
                        // Defaults to the global aver value and is overridden by field 2 only in
                        // auto-config mode.
                        int aver = ConfigTestConmunicateViewModel.G_TestAver;
                        if (ConfigTestConmunicateViewModel.G_IsAutoConfigParams)
                        {
                            // Auto-config writes the frequency and time length into the selected
                            // record, so the info fields below read back the newly parsed values.
                            // For example, "2000,10,..." stores 2000 and 10.
                            this.SelectTestRecordModel.KeepLoadingSamplingFrequency = Convert.ToInt32(groups[0]);
                            this.SelectTestRecordModel.KeepLoadingStatisticsTimeLength = Convert.ToInt32(groups[1]);
                            aver = Convert.ToInt32(groups[2]);
                        }
                        double threshold = Convert.ToDouble(groups[3]);
                        double thresholdLJ = Convert.ToDouble(groups[4]);
                        int thresholdCount = Convert.ToInt32(groups[5]);
                        MultipleTestInfo info = new MultipleTestInfo();
                        info.StatisticsTimeLength = SelectTestRecordModel.KeepLoadingStatisticsTimeLength;
                        info.SamplingFrequency = SelectTestRecordModel.KeepLoadingSamplingFrequency;
                        info.RootDir = rootDir;
                        info.IdNameMap = mSlavesIdName;
                        info.Project = "KeepLoading";
                        info.aver = aver;
                        info.threshold = threshold;
                        info.thresholdLJ = thresholdLJ;
                        info.thresholdCount= thresholdCount;
                        mRDPageViewModel.StartMultipleTest(info);
                    });
                    // Waits while the RD page's test is running and checks the keep-loading and
                    // auto stop flags about every millisecond.
                    while (mRDPageViewModel.mTestFlag)
                    {
                        if (mKeepLoadingStopFlag || mAutoStopFlag)
                        {
                            // Stop request: halts the acquisition, clears the keep-loading and
                            // auto flags, marks the task stopped and complete, and returns.
                            Application.Current?.Dispatcher.Invoke(() =>
                            {
                                mRDPageViewModel.StopMultipleTest();
                                mKeepLoadingTestFlag = false;
                                mAutoTestFlag = false;
                                OnSetMenuLanguage();
                                mIsStopTask = true;
                                mIsCompelteTask = true;
                            });
                            return;
                        }
                        else
                        {
                            Thread.Sleep(1);
                        }
                    }
                    // After the test flag drops, waits until GetThreadState returns true before
                    // the method reports completion, and still honours the stop flags.
                    while (true)
                    {
                        if (mRDPageViewModel.GetThreadState())
                        {
                            break;
                        }
                        else
                        {
                            if (mKeepLoadingStopFlag || mAutoStopFlag)
                            {
                                Application.Current?.Dispatcher.Invoke(() =>
                                { 
                                    mRDPageViewModel.StopMultipleTest();
                                    mKeepLoadingTestFlag = false;
                                    mAutoTestFlag = false;
                                    OnSetMenuLanguage();
                                    mIsStopTask = true;
                                    mIsCompelteTask = true;
                                });
                                return;
                            }
                            else
                            {
                                Thread.Sleep(1);
                            }

                        }
                    }
                }
                else
                {
                    // Serial-port branch: the same folder cleanup, but slave names come from
                    // mSidMap.
                    foreach (var item in mSidMap)
                    {
                        string testFileDir = rootDir + "\\" + item.Value + "\\" + "KeepLoading";
                        try
                        {
                            Directory.Delete(testFileDir, true);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    // Declared outside the lambda so that the auto-config assignment inside the
                    // synchronous Invoke is visible when info.aver is set afterwards.
                    int aver = ConfigTestConmunicateViewModel.G_TestAver;
                    Application.Current?.Dispatcher.Invoke(() =>
                    {
                        // Only the UI state and the optional auto-config values are handled on the
                        // dispatcher here. The parsing and the test start stay on the worker
                        // thread.
                        SelectSlaveData = SelectSlaveData;
                        mKeepLoadingTestFlag = true;
                        OnSetMenuLanguage();
                        mKeepLoadingStopFlag = false;
                        SelectedTabIndex = 5;
                        
                        if (ConfigTestConmunicateViewModel.G_IsAutoConfigParams)
                        {
                            this.SelectTestRecordModel.KeepLoadingSamplingFrequency = Convert.ToInt32(groups[0]);
                            this.SelectTestRecordModel.KeepLoadingStatisticsTimeLength = Convert.ToInt32(groups[1]);
                            aver = Convert.ToInt32(groups[2]);
                        }
                    });
                    // Parsed on the worker thread after the dispatcher call returns. A
                    // FormatException here is not caught.
                    double threshold = Convert.ToDouble(groups[3]);
                    double thresholdLJ = Convert.ToDouble(groups[4]);
                    int thresholdCount = Convert.ToInt32(groups[5]);
                    MultipleTestInfo info = new MultipleTestInfo();
                    // Read after the dispatcher call, so these fields already reflect any
                    // auto-configured values.
                    info.StatisticsTimeLength = SelectTestRecordModel.KeepLoadingStatisticsTimeLength;
                    info.SamplingFrequency = SelectTestRecordModel.KeepLoadingSamplingFrequency;
                    info.RootDir = rootDir;
                    info.IdNameMap = mSlavesIdName;
                    info.Project = "KeepLoading";
                    info.aver = aver;
                    info.threshold = threshold;
                    info.thresholdLJ = thresholdLJ;
                    info.thresholdCount = thresholdCount;
                    // Starts the serial-port acquisition directly from the worker thread.
                    StartMultiSerialPortTest(info);
                    // Waits on this class's mControlTestFlag, with the same stop handling as the
                    // Ethercat branch.
                    while (mControlTestFlag)
                    {
                        if (mKeepLoadingStopFlag || mAutoStopFlag)
                        {
                            Application.Current?.Dispatcher.Invoke(() =>
                            {
                                StopMultipleTest();
                                mKeepLoadingTestFlag = false;
                                mAutoTestFlag = false;
                                OnSetMenuLanguage();
                                mIsStopTask = true;
                                mIsCompelteTask = true;
                            });
                            return;
                        }
                        else
                        {
                            Thread.Sleep(1);
                        }
                    }
                    // Waits until this class's GetThreadState returns true, still checking the
                    // stop flags on each pass.
                    while (true)
                    {
                        if (GetThreadState())
                        {
                            break;
                        }
                        else
                        {
                            if (mKeepLoadingStopFlag || mAutoStopFlag)
                            {
                                Application.Current?.Dispatcher.Invoke(() =>
                                {
                                    StopMultipleTest();
                                    mKeepLoadingTestFlag = false;
                                    mAutoTestFlag = false;
                                    OnSetMenuLanguage();
                                    mIsStopTask = true;
                                    mIsCompelteTask = true;
                                });
                                return;
                            }
                            else
                            {
                                Thread.Sleep(1);
                            }

                        }
                    }
                }
                // Normal finish for both branches: clears the keep-loading flag and marks the task
                // complete, while mIsStopTask and mAutoTestFlag are left unchanged.
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    SelectSlaveData = SelectSlaveData;
                    mKeepLoadingTestFlag = false;
                    OnSetMenuLanguage();
                mIsCompelteTask = true;
                });
            }
            else
            {
                // Fewer than six fields: shows the raw parameter string in an error, clears the
                // flags, and marks the task stopped and complete without starting any test.
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese)
                    {
                        MessageBoxDialog d = new MessageBoxDialog("错误", "持续加载测试参数错误: " + paramStr);
                        d.ShowDialog();
                    }
                    else
                    {
                        MessageBoxDialog d = new MessageBoxDialog("Error", "Error in keep loading test parameters: " + paramStr);
                        d.ShowDialog();
                    }
                    mKeepLoadingTestFlag = false;
                    mAutoTestFlag = false;
                    OnSetMenuLanguage();
                    mIsStopTask = true;
                    mIsCompelteTask = true;
                });
            }

        }
    }
}
