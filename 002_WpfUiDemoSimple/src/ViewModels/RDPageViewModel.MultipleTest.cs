/*
 * Runs the automatic multi-slave tests on the real-time view model. It switches the TCP server
 * into auto-test mode, starts real-time acquisition, and reads sample rows per slave from the
 * ConcurrentQueue entries in mAutoTestDataQueue, keyed by the ids in MultipleTestInfo.IdNameMap.
 * GetDirectionInitData and GetAggravateInitData take a short fixed-length capture, save it under a
 * Before folder and keep per-slave averages of the first six columns as baselines.
 * StartMultipleTest instead starts one background worker per slave, chosen by the project name.
 * The zero worker shown here loops while mTestFlag is true, reports problems into mErrorInfoList
 * under _lockObj, writes zero.csv and then marks its id in mThreadStopFlag, which GetThreadState
 * polls.
 */
using sriModernUI;
using renroNo;
using cyvaTro;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Wpf.Ui.Demo.Simple.Common;
using Wpf.Ui.Demo.Simple.Models;
using Wpf.Ui.Demo.Simple.Views.Control;
using Wpf.Ui.Demo.Simple.Views.Pages;


namespace Wpf.Ui.Demo.Simple.ViewModels
{
    public partial class RDPageViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Resizes the live plot's FIFO so it holds the configured display duration of samples. For
        /// example, 10 s at a SampRate of 1000 gives a capacity of 10000 points. The work runs
        /// synchronously on the UI dispatcher, and it is skipped when Application.Current is null.
        /// </summary>
        public void TestResetPloter()
        {
            Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                mOnlineDataPloter.SetFifoCapacity(SystemSettingsViewModel.G_Realtimecurvedisplayduration * SampRate);
            }));
        }
        /// <summary>
        /// Ends a manual test by stopping the validation timer and the connection, then clearing
        /// mTestFlag. The optional save goes to a background thread so the caller does not wait for
        /// file output.
        /// </summary>
        public void TestStop(bool isSaveData = false)
        {
            mTestValidationTimer.Stop();
            TestConnectOrStop();
            mTestFlag = false;
            if (isSaveData)
            {
                // The result of CopyDictionary is passed as the thread argument, so
                // OnWriteTestDataThreadFunction works from this value instead of reading the live
                // fields.
                var buffer = CopyDictionary();
                var thread = new Thread(OnWriteTestDataThreadFunction) { IsBackground = true };
                thread.Start(buffer);
                // Gives the writer thread a short head start before the auto-save state below is
                // reset.
                Thread.Sleep(10);
            }

            // Auto-save is turned off on every stop, whether or not data was saved.
            mTestAutoSaveDir = "";
            AutoSave = false;
        }
        /// <summary>
        /// Leaves exactly one channel checked: the entry whose channelIndex matches is checked and
        /// all others are cleared. If no entry matches, every channel ends up unchecked.
        /// </summary>
        public void TestSetLineVisible(int ChannelIndex)
        {
            for (int i = 0; i < mRealDataList.Count; i++)
            {
                if (mRealDataList[i].channelIndex == ChannelIndex)
                {
                    mRealDataList[i].IsChecked = true;
                }
                else
                {
                    mRealDataList[i].IsChecked = false;
                }
            }
        }
        /// <summary>
        /// The cylinder helpers pass straight through to mControlCylinder485 and return its success
        /// flags.
        /// </summary>
        public bool StartControlCylinder(string com)
        {
            return mControlCylinder485.Start(com);
        }
        public void StopControlCylinder(string com)
        {
            mControlCylinder485.Stop();
        }
        public bool SetTestLocation()
        {
            return mControlCylinder485.SetCylinder();
        }
        public bool ResetTestLocation()
        {
            return mControlCylinder485.ResetCylinder();
        }
        /// <summary>
        /// Captures a baseline before a direction test. It resets the queues, runs real-time
        /// acquisition in auto-test mode for about two seconds, then stops and drains each slave's
        /// queue into a file. It appends the average of columns 0 to 5 to mInitDirectionData under
        /// that slave's id. It returns false only if real-time start fails.
        /// </summary>
        public bool GetDirectionInitData(MultipleTestInfo multipleTestInfo)
        {
            // One fresh queue is created per slave id, so the drain loop below only sees rows from
            // this capture.
            mInitDirectionData.Clear();
            mAutoTestDataQueue.Clear();
            foreach (var item in multipleTestInfo.IdNameMap)
            {
                mAutoTestDataQueue[item.Key] = new ConcurrentQueue<double[]>();
            }

            bool error = false;
            // Stopping any running session and starting a new one happen on the UI dispatcher
            // thread. SampRate is set before the start so the acquisition uses the test's sampling
            // frequency.
            Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                if (mIsRealTime)
                {
                    StopRealTime(null);
                }
                mTCPServerSOEM.SetIsAutoTest(true);
                SampRate = multipleTestInfo.SamplingFrequency;
                error = TestStartRealTime(true);
            }));

            // The flag holds TestStartRealTime's result, so false here means the start failed.
            // Auto-test mode is switched back off before returning.
            if (!error)
            {
                mTCPServerSOEM.SetIsAutoTest(false);
                return false;
            }


            // The blocking sleep is the capture window. Rows collected in the queues during these
            // 2000 ms form the baseline.
            Thread.Sleep(2000);
            mTCPServerSOEM.SetIsAutoTest(false);
            Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                StopRealTime(null);
            }));
            // A short pause after stopping, before the queues are drained.
            Thread.Sleep(10);

            // Each slave gets its own file and its own set of averages.
            foreach (var item in mAutoTestDataQueue)
            {
                Dictionary<int, List<double>> recordData = new Dictionary<int, List<double>>();
                // The path is RootDir\<slave name>\<Project>\<testDirection>\AutoSave\Before.
                // CreateDirectory also builds any missing parent folders.
                string saveDir = multipleTestInfo.RootDir + "\\" + multipleTestInfo.IdNameMap[item.Key] + "\\" + multipleTestInfo.Project + "\\" + multipleTestInfo.testDirection + "\\AutoSave\\Before";
                Directory.CreateDirectory(saveDir);
                // The timestamp has one-second resolution and becomes part of the file name.
                string saveFilePath = saveDir + "\\iDASRD Channel Data " + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".txt";
                using (StreamWriter writer = new StreamWriter(saveFilePath))
                {
                    // The header line lists the CheckBoxContent of every channel, joined with
                    // semicolons.
                    string header = "";
                    for (int i = 0; i < mRealDataList.Count(); i++)
                    {
                        header += mRealDataList[i].CheckBoxContent;
                        if (i < mRealDataList.Count() - 1)
                        {
                            header += ";";
                        }
                    }
                    writer.WriteLine(header);
                    writer.Flush();

                    // The queue is drained until it reports empty. Acquisition was stopped above,
                    // so an empty queue ends the capture. A failed TryDequeue only waits 1 ms and
                    // tries again.
                    for (int data_index = 0; ;)
                    {
                        if (mAutoTestDataQueue[item.Key].IsEmpty)
                        {
                            break;
                        }
                        if (mAutoTestDataQueue[item.Key].TryDequeue(out var buffer))
                        {
                            // Each data line is "<row index>=<values>" with comma-separated
                            // values. AD Count units print whole numbers (F0); other units print
                            // six decimals, e.g. "0=1.234567,0.500000".
                            header = data_index.ToString() + "=";
                            for (int i = 0; i < buffer.Length; i++)
                            {
                                if (!recordData.ContainsKey(i))
                                {
                                    recordData[i] = new List<double>();
                                }
                                // Every column's values are kept in recordData[i] so they can be
                                // averaged after the file is written.
                                recordData[i].Add(buffer[i]);
                                if (this.SelectUnit == "AD Count")
                                {
                                    header += buffer[i].ToString("F0");
                                    if (i < buffer.Length - 1)
                                    {
                                        header += ",";
                                    }
                                }
                                else
                                {
                                    header += buffer[i].ToString("F6");
                                    if (i < buffer.Length - 1)
                                    {
                                        header += ",";
                                    }
                                }
                            }
                            writer.WriteLine(header);
                            data_index++;
                        }
                        else
                        {
                            Thread.Sleep(1);
                        }
                    }
                    writer.Flush();
                }
                // Averages are only stored when at least one row arrived. Each stored list then
                // holds six values in column order 0 to 5.
                if (recordData.Count > 0)
                {
                    if (!mInitDirectionData.ContainsKey(item.Key))
                    {
                        mInitDirectionData[item.Key] = new List<double>();
                    }
                    for (int i = 0; i < 6; i++)
                    {
                        mInitDirectionData[item.Key].Add(recordData[i].Average());
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Same capture-and-average flow as GetDirectionInitData, with three differences: the
        /// window is 3000 ms, the folder level below Project is IncreaseWeightIndex, and the
        /// averages go to mInitAggravateData.
        /// </summary>
        public bool GetAggravateInitData(MultipleTestInfo multipleTestInfo)
        {
            mInitAggravateData.Clear();
            mAutoTestDataQueue.Clear();
            foreach (var item in multipleTestInfo.IdNameMap)
            {
                mAutoTestDataQueue[item.Key] = new ConcurrentQueue<double[]>();
            }

            bool error = false;
            Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                if (mIsRealTime)
                {
                    StopRealTime(null);
                }
                mTCPServerSOEM.SetIsAutoTest(true);
                SampRate = multipleTestInfo.SamplingFrequency;
                error = TestStartRealTime(true);
            }));
            if (!error)
            {
                mTCPServerSOEM.SetIsAutoTest(false);
                return false;
            }

            // The capture window for the weight baseline is 3000 ms.
            Thread.Sleep(3000);
            Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                StopRealTime(null);
            }));
            // Here auto-test mode is cleared after real time is stopped. The direction baseline
            // clears it before stopping.
            mTCPServerSOEM.SetIsAutoTest(false);

            Thread.Sleep(10);

            foreach (var item in mAutoTestDataQueue)
            {
                Dictionary<int, List<double>> recordData = new Dictionary<int, List<double>>();
                string saveDir = multipleTestInfo.RootDir + "\\" + multipleTestInfo.IdNameMap[item.Key] + "\\" + multipleTestInfo.Project + "\\" + multipleTestInfo.IncreaseWeightIndex.ToString() + "\\AutoSave\\Before";
                Directory.CreateDirectory(saveDir);
                string saveFilePath = saveDir + "\\iDASRD Channel Data " + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".txt";
                using (StreamWriter writer = new StreamWriter(saveFilePath))
                {
                    string header = "";
                    for (int i = 0; i < mRealDataList.Count(); i++)
                    {
                        header += mRealDataList[i].CheckBoxContent;
                        if (i < mRealDataList.Count() - 1)
                        {
                            header += ";";
                        }
                    }
                    writer.WriteLine(header);
                    writer.Flush();

                    for (int data_index = 0; ;)
                    {
                        if (mAutoTestDataQueue[item.Key].IsEmpty)
                        {
                            break;
                        }
                        if (mAutoTestDataQueue[item.Key].TryDequeue(out var buffer))
                        {
                            header = data_index.ToString() + "=";
                            for (int i = 0; i < buffer.Length; i++)
                            {
                                if (!recordData.ContainsKey(i))
                                {
                                    recordData[i] = new List<double>();
                                }
                                recordData[i].Add(buffer[i]);
                                if (this.SelectUnit == "AD Count")
                                {
                                    header += buffer[i].ToString("F0");
                                    if (i < buffer.Length - 1)
                                    {
                                        header += ",";
                                    }
                                }
                                else
                                {
                                    header += buffer[i].ToString("F6");
                                    if (i < buffer.Length - 1)
                                    {
                                        header += ",";
                                    }
                                }
                            }
                            writer.WriteLine(header);
                            data_index++;
                        }
                        else
                        {
                            Thread.Sleep(1);
                        }
                    }
                    writer.Flush();
                }
                if (recordData.Count > 0)
                {
                    if (!mInitAggravateData.ContainsKey(item.Key))
                    {
                        mInitAggravateData[item.Key] = new List<double>();
                    }
                    // Appends the averages of columns 0 to 5 to this slave's baseline list.
                    for (int i = 0; i < 6; i++)
                    {
                        mInitAggravateData[item.Key].Add(recordData[i].Average());
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns true only when every registered slave worker has set its flag. It also returns
        /// true when mThreadStopFlag is empty.
        /// </summary>
        public bool GetThreadState()
        {
            foreach (var item in mThreadStopFlag)
            {
                if (item.Value == false)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Stops the statistics timer, leaves auto-test mode and stops real time. Clearing
        /// mTestFlag is what makes the worker loops such as DealSlaveZeroThreadFunction leave their
        /// capture loop.
        /// </summary>
        public void StopMultipleTest()
        {
            mTestDllTestTimer.Stop();
            mTCPServerSOEM.SetIsAutoTest(false);
            StopRealTime(null);
            mTestFlag = false;
        }

        /// <summary>
        /// Clears the stored direction results. StartMultipleTest only adds a list for ids that are
        /// missing, so results otherwise build up across runs.
        /// </summary>
        public void ClearDirectionData()
        {
            mDirectionResult.Clear();
        }
        /// <summary>
        /// Sets up and starts a multi-slave test. Steps in order: reset the queues and stop any
        /// real-time session, apply the test settings, create one queue per slave, start
        /// acquisition in auto-test mode, set mTestFlag, check the temperature sensor if needed,
        /// and start one worker thread per slave. Returns false if real-time start or the sensor
        /// check fails.
        /// </summary>
        public bool StartMultipleTest(MultipleTestInfo multipleTestInfo)
        {
            mAutoTestDataQueue.Clear();
            if (RDPageViewModel.mIsRealTime)
            {
                StopRealTime(null);
            }
            // SkipInput takes the test's averaging count, which the zero worker uses to combine
            // samples. The unit is forced to ENG, so workers that check for AD Count format with
            // six decimals.
            SampRate = multipleTestInfo.SamplingFrequency;
            SkipInput = multipleTestInfo.aver;
            SelectUnit = "ENG";
            RealTimeInput = 0;
            AutoSave = false;
            foreach (var item in multipleTestInfo.IdNameMap)
            {
                mAutoTestDataQueue[item.Key] = new ConcurrentQueue<double[]>();
            }
            // Auto-test mode is enabled before starting real time and reverted if the start fails.
            mTCPServerSOEM.SetIsAutoTest(true);
            if (!TestStartRealTime(true))
            {
                mTCPServerSOEM.SetIsAutoTest(false);
                return false;
            }

            // The flag is set before any worker starts, because the workers loop only while it is
            // true.
            mTestFlag = true;

            // mEndAggravateData and mThreadStopFlag are rebuilt below for the slaves of this run.
            mEndAggravateData.Clear();
            mThreadStopFlag.Clear();

            // A temperature test with a sensor needs the sensor's first reading before any slave
            // worker starts.
            if (multipleTestInfo.Project == "Temperature" && multipleTestInfo.IsWithTemperatureSensor)
            {
                if (mTemperatureSensor.Start(ConfigTestConmunicateViewModel.G_TemperatureCOM))
                {
                    DateTime s_time = DateTime.Now;
                    // Polls every 1 ms for the sensor's mHasData and gives up after 3000 ms. On
                    // timeout it shows a bilingual error dialog, calls StopMultipleTest to undo
                    // the start above, and returns false.
                    while (true)
                    {
                        if (mTemperatureSensor.mHasData)
                        {
                            break;
                        }
                        if ((DateTime.Now - s_time).TotalMilliseconds > 3000)
                        {
                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                            {
                                MessageBoxDialog mMessageBoxDialog = new MessageBoxDialog("错误", "温度传感器连接失败,COM:" + ConfigTestConmunicateViewModel.G_TemperatureCOM);
                                mMessageBoxDialog.ShowDialog();
                            }
                            else
                            {
                                MessageBoxDialog mMessageBoxDialog = new MessageBoxDialog("Error", "Temperature sensor connection failed, COM:" + ConfigTestConmunicateViewModel.G_TemperatureCOM);
                                mMessageBoxDialog.ShowDialog();
                            }
                            StopMultipleTest();
                            return false;
                        }
                        Thread.Sleep(1);
                    }
                    // Once the sensor reports data, a separate thread checks temperature
                    // thresholds and receives the full MultipleTestInfo.
                    var thread2 = new Thread(CheckTemperatureWithThresholdSensorThreadFunction) { IsBackground = true };
                    thread2.Start(multipleTestInfo);
                }
                else
                {
                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                    {
                        MessageBoxDialog mMessageBoxDialog = new MessageBoxDialog("错误", "温度传感器连接失败,COM:" + ConfigTestConmunicateViewModel.G_TemperatureCOM);
                        mMessageBoxDialog.ShowDialog();
                    }
                    else
                    {
                        MessageBoxDialog mMessageBoxDialog = new MessageBoxDialog("Error", "Temperature sensor connection failed, COM:" + ConfigTestConmunicateViewModel.G_TemperatureCOM);
                        mMessageBoxDialog.ShowDialog();
                    }
                    StopMultipleTest();
                    return false;
                }

            }

            // Each slave gets a result list (created only if missing), a stop flag reset to false,
            // and its own SlaveInfo copy of the test parameters, which is handed to its worker
            // thread.
            foreach (var idnamepair in multipleTestInfo.IdNameMap)
            {
                if (!mDirectionResult.ContainsKey(idnamepair.Key))
                {
                    mDirectionResult[idnamepair.Key] = new List<DirectionResultItem>();
                }
                mThreadStopFlag[idnamepair.Key] = false;
                SlaveInfo mSlaveInfo = new SlaveInfo();
                mSlaveInfo.Id = idnamepair.Key;
                mSlaveInfo.Name = idnamepair.Value;
                mSlaveInfo.rootDir = multipleTestInfo.RootDir;
                mSlaveInfo.projectName = multipleTestInfo.Project;
                mSlaveInfo.threshold = multipleTestInfo.threshold;
                mSlaveInfo.thresholdLJ = multipleTestInfo.thresholdLJ;
                mSlaveInfo.testSampRate = multipleTestInfo.SamplingFrequency;
                mSlaveInfo.IncreaseWeightIndex = multipleTestInfo.IncreaseWeightIndex;
                mSlaveInfo.testDirection = multipleTestInfo.testDirection;
                mSlaveInfo.thresholdCount = multipleTestInfo.thresholdCount;
                mSlaveInfo.aver = multipleTestInfo.aver;
                mSlaveInfo.IsHighTemperature = multipleTestInfo.IsHighTemperature;


                // The project name selects the worker. A name that matches no case starts no
                // thread, and that slave's stop flag stays false.
                switch (mSlaveInfo.projectName)
                {
                    case "Zero":
                        var thread2 = new Thread(DealSlaveZeroThreadFunction) { IsBackground = true };
                        thread2.Start(mSlaveInfo);
                        break;
                    case "Noise":
                        var thread3 = new Thread(DealSlaveNoiseThreadFunction) { IsBackground = true };
                        thread3.Start(mSlaveInfo);
                        break;
                    case "KeepLoading":
                        var thread = new Thread(DealKeepLoadingThreadFunction) { IsBackground = true };
                        thread.Start(mSlaveInfo);
                        break;
                    // Temperature tests use the sensor-aware worker only when a sensor is
                    // attached.
                    case "Temperature":
                        if (multipleTestInfo.IsWithTemperatureSensor)
                        {
                            var thread5 = new Thread(DealTemperatureWithSensorThreadFunction) { IsBackground = true };
                            thread5.Start(mSlaveInfo);
                        }
                        else
                        {
                            var thread5 = new Thread(DealTemperatureThreadFunction) { IsBackground = true };
                            thread5.Start(mSlaveInfo);
                        }
                        break;
                    case "Direction":
                        var thread4 = new Thread(DealSlaveDirectionThreadFunction) { IsBackground = true };
                        thread4.Start(mSlaveInfo);

                        break;
                    case "IncreaseWeight":
                        // The end-data list for IncreaseWeight is created before the worker
                        // starts, so the worker can add to it.
                        mEndAggravateData[idnamepair.Key] = new List<double>();
                        var thread6 = new Thread(DealSlaveIncreaseWeightThreadFunction) { IsBackground = true };
                        thread6.Start(mSlaveInfo);
                        break;
                    default:
                        break;
                }
            }
            // The statistics timer is not started for temperature tests with a sensor. Otherwise
            // it is started only for a positive StatisticsTimeLength.
            if (multipleTestInfo.Project != "Temperature" || !multipleTestInfo.IsWithTemperatureSensor)
            {
                if (multipleTestInfo.StatisticsTimeLength > 0)
                {
                    // The interval is one second longer than the statistics length, e.g. 60 gives
                    // 61 s. StopMultipleTest stops this timer.
                    mTestDllTestTimer.Interval = TimeSpan.FromSeconds(multipleTestInfo.StatisticsTimeLength + 1);
                    mTestDllTestTimer.Start();
                }
            }
            return true;
        }


        /// <summary>
        /// Returns the indices of values outside mean ± threshold × sample standard deviation.
        /// Example: [0,0,0,0,10] has mean 2 and std dev √20 ≈ 4.47. With threshold 3 the upper
        /// bound is about 15.4, so nothing is flagged. With threshold 1.5 it is about 8.7, so index
        /// 4 is flagged.
        /// </summary>
        public List<int> DetectSpikesByStdDev(List<double> data, double threshold = 3.0)
        {
            List<int> spikeIndices = new List<int>();

            // Fewer than two values give no spread to measure, so the result is an empty list.
            // This guard also keeps the n−1 divisor in CalculateStdDev nonzero.
            if (data == null || data.Count < 2)
                return spikeIndices;

            // 计算均值
            double mean = data.Average();

            // 计算标准差
            double stdDev = CalculateStdDev(data, mean);

            // 计算阈值范围
            double upperThreshold = mean + threshold * stdDev;
            double lowerThreshold = mean - threshold * stdDev;

            // 标记超出阈值的点
            for (int i = 0; i < data.Count; i++)
            {
                // The comparison is strict, so a value lying exactly on a bound is not a spike.
                if (data[i] > upperThreshold || data[i] < lowerThreshold)
                {
                    spikeIndices.Add(i);
                }
            }

            return spikeIndices;
        }

        /// <summary>
        /// Sample standard deviation: the squared deviations are summed and divided by Count−1.
        /// Callers must pass at least two values. For [1,3] with mean 2 it gives √((1+1)/1) ≈
        /// 1.414.
        /// </summary>
        private double CalculateStdDev(List<double> data, double mean)
        {
            double sumSquaredDiffs = 0;
            foreach (double value in data)
            {
                sumSquaredDiffs += Math.Pow(value - mean, 2);
            }
            return Math.Sqrt(sumSquaredDiffs / (data.Count - 1));
        }

        /// <summary>
        /// Records one error for a slave under its name and project. The list is shared by all
        /// worker threads, so it is only changed inside _lockObj.
        /// </summary>
        private void AddSlaveErrorInfo(SlaveInfo slaveInfo, string info)
        {
            ErrorInfo mErrorInfo = new ErrorInfo();
            mErrorInfo.Name = slaveInfo.Name;
            mErrorInfo.projectName = slaveInfo.projectName;
            mErrorInfo.info = info;
            lock (_lockObj)
            {
                mErrorInfoList.Add(mErrorInfo);
            }
        }

        /// <summary>
        /// Zero-drift worker for one slave. While mTestFlag is true it takes rows from its queue,
        /// optionally averages groups of SkipInput samples, and writes them to rotating files. For
        /// each column it tracks jump points and rising trends. When the test stops it reports
        /// errors, writes per-column mean, standard deviation and peak-to-peak to zero.csv, and
        /// sets its stop flag.
        /// </summary>
        private void DealSlaveZeroThreadFunction(object info)
        {
            SlaveInfo mSlaveInfo = info as SlaveInfo;
            // Results go to RootDir\<slave name>\<project>. The raw logs go to its AutoSave
            // subfolder.
            string resultDir = mSlaveInfo.rootDir + "\\" + mSlaveInfo.Name + "\\" + mSlaveInfo.projectName;


            string saveDir = resultDir + "\\AutoSave";
            if (!System.IO.Directory.Exists(saveDir))
            {
                System.IO.Directory.CreateDirectory(saveDir);
            }

            // All of these dictionaries are keyed by column index and filled on first sight of a
            // column. mAllData keeps every recorded value, mAver holds skipped samples waiting to
            // be averaged, and data is the sliding spike window.
            Dictionary<int, List<double>> mAllData = new Dictionary<int, List<double>>();
            Dictionary<int, List<double>> mAver = new Dictionary<int, List<double>>();
            int sampIndex = 0;

            Dictionary<int, List<double>> data = new Dictionary<int, List<double>>();
            Dictionary<int, bool> mHasJumpDot = new Dictionary<int, bool>();

            // latest6Data gathers recorded values in pairs, averageData keeps the last ten pair
            // averages, and IsIncremental records whether any such window looked rising or flat.
            Dictionary<int, List<double>> latest6Data = new Dictionary<int, List<double>>();
            Dictionary<int, List<double>> averageData = new Dictionary<int, List<double>>();
            Dictionary<int, bool> IsIncremental = new Dictionary<int, bool>();

            // Each pass of this loop writes one log file. A file ends at the 6 MiB limit, which
            // starts a new timestamped file, or when mTestFlag is cleared.
            while (mTestFlag)
            {

                string saveFilePath = saveDir + "\\iDASRD Channel Data " + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".txt";
                using (StreamWriter writer = new StreamWriter(saveFilePath))
                {
                    long fileLength = 0;
                    string header = "";
                    for (int i = 0; i < mRealDataList.Count(); i++)
                    {
                        header += mRealDataList[i].CheckBoxContent;
                        if (i < mRealDataList.Count() - 1)
                        {
                            header += ";";
                        }
                    }
                    writer.WriteLine(header);
                    // fileLength counts the UTF-8 bytes of each line plus the newline length, so
                    // the size limit tracks the file without asking the file system.
                    fileLength += (Encoding.UTF8.GetByteCount(header) + Environment.NewLine.Length);
                    writer.Flush();

                    for (int data_index = 0; ;)
                    {
                        // mTestFlag is checked before each row, so stopping the test ends the
                        // current file and then the outer loop.
                        if (!mTestFlag)
                        {
                            writer.Flush();
                            break;
                        }
                        // An empty queue just waits 1 ms. Unlike the baseline capture, the worker
                        // keeps waiting for more data until the test stops.
                        if (mAutoTestDataQueue[mSlaveInfo.Id].IsEmpty)
                        {
                            Thread.Sleep(1);
                            continue;
                        }
                        if (mAutoTestDataQueue[mSlaveInfo.Id].TryDequeue(out var buffer))
                        {
                            bool is_record = true;
                            // With SkipInput = n > 1 only every n-th sample is recorded. sampIndex
                            // runs 1, 2, …, 0, so with n = 3 the first two samples of each group
                            // are held in mAver and the third is recorded.
                            if (SkipInput > 1)
                            {
                                sampIndex = (sampIndex + 1) % SkipInput;
                                if (sampIndex != 0)
                                {
                                    is_record = false;
                                }
                            }
                            if (is_record)
                            {
                                header = data_index.ToString() + "=";
                            }
                            // Every column is processed per row. When the row is not recorded, the
                            // loop only buffers the values and skips all statistics and
                            // formatting.
                            for (int data_each_index = 0; data_each_index < buffer.Length; data_each_index++)
                            {
                                if (!mAllData.ContainsKey(data_each_index))
                                {
                                    mAllData[data_each_index] = new List<double>();
                                    mAver[data_each_index] = new List<double>();
                                    data[data_each_index] = new List<double>();
                                    mHasJumpDot[data_each_index] = false;
                                    averageData[data_each_index] = new List<double>();
                                    IsIncremental[data_each_index] = false;
                                    latest6Data[data_each_index] = new List<double>();
                                }
                                double sampDataValue = buffer[data_each_index];
                                // A recorded sample is averaged with the held samples of its
                                // group. For SkipInput = 3 and samples a, b, c, the value used is
                                // (a+b+c)/3. mAver is then emptied for the next group.
                                if (is_record)
                                {

                                    if (mAver[data_each_index].Count > 0)
                                    {
                                        mAver[data_each_index].Add(buffer[data_each_index]);
                                        sampDataValue = (mAver[data_each_index].Average());
                                        mAver[data_each_index].Clear();
                                    }
                                }
                                else
                                {
                                    mAver[data_each_index].Add(buffer[data_each_index]);
                                    continue;
                                }


                                // After averaging, each value feeds the spike window, the pair
                                // collector and the full history.
                                data[data_each_index].Add(sampDataValue);
                                latest6Data[data_each_index].Add(sampDataValue);
                                // Once the window holds thresholdCount values, a jump is flagged
                                // when the window's range exceeds 0.5 and DetectSpikesByStdDev
                                // finds a spike. The oldest value is then dropped, so the window
                                // slides by one value per sample. A flag, once set, stays set.
                                if (data[data_each_index].Count >= mSlaveInfo.thresholdCount)
                                {
                                    double thresh = mSlaveInfo.threshold;
                                    // Columns 0 to 2 use threshold. Columns from index 3 up use
                                    // thresholdLJ.
                                    if (data_each_index > 2)
                                    {
                                        thresh = mSlaveInfo.thresholdLJ;
                                        if ((data[data_each_index].Max() - data[data_each_index].Min() > 0.5 && DetectSpikesByStdDev(data[data_each_index], thresh).Count > 0))
                                        {
                                            mHasJumpDot[data_each_index] = true;
                                        }
                                    }
                                    else if ((data[data_each_index].Max() - data[data_each_index].Min() > 0.5 && DetectSpikesByStdDev(data[data_each_index], thresh).Count > 0))
                                    {
                                        mHasJumpDot[data_each_index] = true;
                                    }
                                    data[data_each_index].RemoveAt(0);
                                }
                                // Every two recorded values are replaced by their mean in
                                // averageData. When ten such means are collected, the column is
                                // marked as incremental if any of the three trend checks passes,
                                // and the oldest mean is dropped. With thresholds of this kind,
                                // ten pair averages span twenty samples.
                                if (latest6Data[data_each_index].Count >= 2)
                                {
                                    averageData[data_each_index].Add(latest6Data[data_each_index].Average());
                                    if (averageData[data_each_index].Count >= 10)
                                    {
                                        if (IsStrictlyIncreasing(averageData[data_each_index]) || IsNonDecreasing(averageData[data_each_index]) || IsEqual(averageData[data_each_index]))
                                        {
                                            IsIncremental[data_each_index] = true;
                                        }
                                        averageData[data_each_index].RemoveAt(0);
                                    }
                                    latest6Data[data_each_index].Clear();
                                }
                                // mAllData keeps every recorded value for the final statistics. It
                                // grows for the whole test and is not cut when files rotate.
                                mAllData[data_each_index].Add(sampDataValue);


                                // The row text uses the averaged value: F0 for AD Count, otherwise
                                // F6.
                                if (this.SelectUnit == "AD Count")
                                {
                                    header += sampDataValue.ToString("F0");
                                    if (data_each_index < buffer.Length - 1)
                                    {
                                        header += ",";
                                    }
                                }
                                else
                                {
                                    header += sampDataValue.ToString("F6");
                                    if (data_each_index < buffer.Length - 1)
                                    {
                                        header += ",";
                                    }
                                }

                            }
                            // data_index counts only recorded rows within the current file. The
                            // line is flushed at once, so the file holds everything written so far
                            // even while the test is running.
                            if (is_record)
                            {
                                data_index++;
                                writer.WriteLine(header);
                                fileLength += (Encoding.UTF8.GetByteCount(header) + Environment.NewLine.Length);
                                writer.Flush();
                                // 6 × 1024 × 1024 = 6,291,456 bytes. Reaching it closes this file,
                                // and the outer loop opens a new one if the test is still running.
                                if (fileLength >= 6 * 1024 * 1024)
                                {
                                    break;
                                }
                            }
                        }
                        else
                        {
                            Thread.Sleep(1);
                        }
                    }
                }

            }

            // The result is built as "name,mean,stddev,peak-to-peak" entries joined with ';', then
            // split again into CSV rows below.
            string result = "";
            try
            {
                if (mAllData.Count > 0)
                {
                    // Columns are walked by index from 0 to mAllData.Count−1. Each index is also
                    // used to look up its name in mRealDataList.
                    for (int result_index = 0; result_index < mAllData.Count; result_index++)
                    {
                        // A rising or flat trend is reported with priority. A jump point is
                        // reported only when the column was not marked as incremental.
                        if (IsIncremental[result_index])
                        {
                            ErrorInfo mErrorInfo = new ErrorInfo();
                            mErrorInfo.Name = mSlaveInfo.Name + "_" + mRealDataList[result_index].CheckBoxContent;
                            mErrorInfo.projectName = mSlaveInfo.projectName;
                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                            {
                                mErrorInfo.info = "数据异常";
                            }
                            else
                            {
                                mErrorInfo.info = "Data anomaly";
                            }
                            lock (_lockObj)
                            {
                                mErrorInfoList.Add(mErrorInfo);
                            }
                        }
                        else if (mHasJumpDot[result_index])
                        {
                            ErrorInfo mErrorInfo = new ErrorInfo();
                            mErrorInfo.Name = mSlaveInfo.Name + "_" + mRealDataList[result_index].CheckBoxContent;
                            mErrorInfo.projectName = mSlaveInfo.projectName;
                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                            {
                                mErrorInfo.info = "存在有跳变点";
                            }
                            else
                            {
                                mErrorInfo.info = "There are jump points";
                            }
                            lock (_lockObj)
                            {
                                mErrorInfoList.Add(mErrorInfo);
                            }
                        }

                        // Statistics are the mean, a population standard deviation from
                        // CalculatePopulationStdDev, and max − min.
                        if (mAllData[result_index].Count > 0)
                        {
                            CalcDataModel mCalcDataModel = new CalcDataModel();
                            mCalcDataModel.Name = mRealDataList[result_index].CheckBoxContent;
                            double mean = mAllData[result_index].Average();
                            double sd_1 = CalculatePopulationStdDev(mAllData[result_index].ToArray(), mean);
                            // Whole-number formatting is used only when the protocol is Default
                            // and the unit is AD Count. StartMultipleTest sets the unit to ENG, so
                            // a run started there formats with F6.
                            if (this.SelectProtocol == "Default" && this.SelectUnit == "AD Count")
                            {
                                mCalcDataModel.AverageValue = mean.ToString("F0");
                                mCalcDataModel.StandardDeviation = sd_1.ToString("F0");
                                mCalcDataModel.PeakToPeak = (mAllData[result_index].Max() - mAllData[result_index].Min()).ToString("F0");
                            }
                            else
                            {
                                mCalcDataModel.AverageValue = mean.ToString("F6");
                                mCalcDataModel.StandardDeviation = sd_1.ToString("F6");
                                mCalcDataModel.PeakToPeak = (mAllData[result_index].Max() - mAllData[result_index].Min()).ToString("F6");
                            }
                            result += mCalcDataModel.Name + "," + mCalcDataModel.AverageValue + "," + mCalcDataModel.StandardDeviation + "," + mCalcDataModel.PeakToPeak;
                            if (result_index < mRealDataList.Count - 1)
                            {
                                result += ";";
                            }
                        }
                    }
                }
                else
                {
                    // No column was ever seen, meaning the queue gave no rows, so a single "No
                    // data" error is recorded for the slave.
                    ErrorInfo mErrorInfo = new ErrorInfo();
                    mErrorInfo.Name = mSlaveInfo.Name;
                    mErrorInfo.projectName = mSlaveInfo.projectName;
                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                    {
                        mErrorInfo.info = "没有数据";
                    }
                    else
                    {
                        mErrorInfo.info = "No data";
                    }
                    lock (_lockObj)
                    {
                        mErrorInfoList.Add(mErrorInfo);
                    }
                }

            }
            catch (Exception)
            {
                // Any exception while building the statistics is turned into a single
                // calculation-failed error for the slave. The CSV is still written with whatever
                // result text was built.
                AddSlaveErrorInfo(mSlaveInfo, mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE ? "结果计算失败" : "Result calculation failed");
            }

            // zero.csv is overwritten for each run. Its first row is a fixed header, followed by
            // one line per column entry.
            string fileName = resultDir + "\\zero.csv";
            try
            {
                using (StreamWriter writer = new StreamWriter(fileName))
                {
                    string header = "名称,平均值,标准差,差值";
                    writer.WriteLine(header);

                    // Empty entries are dropped, so a trailing ';' or an empty result leaves only
                    // the header line.
                    var results = result.Split(';', StringSplitOptions.RemoveEmptyEntries);
                    foreach (var item in results)
                    {
                        writer.WriteLine(item);
                    }
                    writer.Flush();
                }
            }
            catch (Exception)
            {
                AddSlaveErrorInfo(mSlaveInfo, mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE ? "结果保存失败" : "Failed to save results");
            }

            // Marking this id as finished happens last, after both result steps, so GetThreadState
            // only reports completion once zero.csv has been written or its failure recorded.
            mThreadStopFlag[mSlaveInfo.Id] = true;

        }

    }
}
