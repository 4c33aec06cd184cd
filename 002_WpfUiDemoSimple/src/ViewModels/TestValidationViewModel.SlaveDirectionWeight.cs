/*
 * Runs the per-device worker threads and baseline captures of the validation tests. Each worker
 * drains its device's sample queue in mAutoTestDataQueue, optionally reduces the rate by averaging
 * groups of slaveInfo.aver samples, and writes the samples to size-capped text files; when
 * mControlTestFlag goes false, it turns the collected per-channel values into a result. The
 * temperature worker adds jump and trend checks and a Temperature.csv summary, the direction
 * worker compares channel means against mInitDirectionData, and the weight worker appends channel
 * means to mEndAggravateData. GetDirectionInitData and GetAggravateInitData build those baselines
 * by running acquisition for two seconds through StartRealTime and StopRealTime, then averaging
 * what was queued. Errors go to mErrorInfoList under _lockObj, and every worker ends by setting
 * mThreadStopFlag for its device.
 */
using sriModernUI;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Wpf.Ui.Demo.Simple.Common;
using Wpf.Ui.Demo.Simple.Models;

namespace Wpf.Ui.Demo.Simple.ViewModels
{
    public partial class TestValidationViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Worker for the temperature test, started with a SlaveInfo as its argument. Sample files
        /// go under rootDir\Name\projectName\AutoSave. The per-channel collections declared below
        /// live for the whole run, across every file rotation, so the final statistics cover all
        /// emitted samples and not only those of the last file.
        /// </summary>
        private void DealTemperatureThreadFunction(object info)
        {
            SlaveInfo slaveInfo = info as SlaveInfo;

            string autoTestDir = slaveInfo.rootDir + "\\" + slaveInfo.Name + "\\" + slaveInfo.projectName;
            string autoSaveDir = autoTestDir + "\\" + "AutoSave";
            if (!Directory.Exists(autoSaveDir))
            {
                Directory.CreateDirectory(autoSaveDir);
            }

            // Per-channel state keyed by the channel's position in each sample array and created
            // lazily the first time that position appears. data holds every emitted value for the
            // final statistics, data_aver buffers raw samples between averaged outputs, dataArray
            // is the sliding window for the jump check, and aver_data with inc_data feed the
            // rising-trend check.
            Dictionary<int, List<double>> data = new Dictionary<int, List<double>>();
            Dictionary<int, List<double>> data_aver = new Dictionary<int, List<double>>();
            // One counter is shared by all channels and is not reset when a new file starts, so
            // the averaging cycle carries on across file boundaries.
            int aver_cnt = 0;

            Dictionary<int, List<double>> dataArray = new Dictionary<int, List<double>>();
            Dictionary<int, bool> jumpDetected = new Dictionary<int, bool>();

            Dictionary<int, List<double>> aver_data = new Dictionary<int, List<double>>();
            Dictionary<int, List<double>> inc_data = new Dictionary<int, List<double>>();
            Dictionary<int, bool> IncreaseDetected = new Dictionary<int, bool>();
            // Outer loop, one iteration per output file. When a file reaches about 6 MiB the inner
            // loop breaks and the using block closes the file. If the test is still running, a new
            // file with a fresh timestamp is then opened; clearing mControlTestFlag ends both
            // loops.
            while (mControlTestFlag)
            {
                using (StreamWriter writer = new StreamWriter(autoSaveDir + "\\iDASRD Channel Data " + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".txt"))
                {
                    long write_size = 0;

                    // The header lists one channel name from mChannelName per entry in
                    // mChannalIndexList, joined by ';'. write_size counts UTF-8 bytes plus the
                    // newline length, so the rotation threshold tracks the bytes actually written.
                    string samplingNames = "";
                    for (int i = 0; i < mChannalIndexList.Count; i++)
                    {
                        samplingNames += mChannelName[i];

                        if (i < (mChannalIndexList.Count - 1))
                        {
                            samplingNames += ";";
                        }
                    }
                    writer.WriteLine(samplingNames);
                    write_size += Encoding.UTF8.GetByteCount(samplingNames) + Environment.NewLine.Length;
                    writer.Flush();

                    int indexSample = 0;
                    // Polls the device queue, sleeping 1 ms while it is empty. The only exits are
                    // the stop flag and the size limit further down. indexSample restarts at 0 in
                    // each new file.
                    while (true)
                    {
                        if (!mControlTestFlag)
                        {
                            writer.Flush();
                            break;
                        }

                        if (mAutoTestDataQueue[slaveInfo.Com].IsEmpty)
                        {
                            Thread.Sleep(1);
                            continue;
                        }

                        // IsEmpty and TryDequeue are separate calls, so the dequeue can still fail
                        // if the queue was emptied in between; the loop then waits 1 ms and
                        // retries.
                        if (!mAutoTestDataQueue[slaveInfo.Com].TryDequeue(out var data_item))
                        {
                            Thread.Sleep(1);
                            continue;
                        }

                        // Rate reduction, traced with aver = 3: aver_cnt runs 1, 2, 0, 1, 2, 0.
                        // The first two samples of each cycle are only buffered in data_aver. On
                        // the third, calc_aver is true and the mean of the two buffered values
                        // becomes the emitted value, in place of that third sample's own reading.
                        // With aver of 0 or 1, every sample is emitted unchanged.
                        bool calc_aver = true;
                        if (slaveInfo.aver > 1)
                        {
                            aver_cnt = (aver_cnt + 1) % slaveInfo.aver;
                            if (aver_cnt != 0) { calc_aver = false; }
                        }

                        if (calc_aver)
                        {
                            // Each output line starts with the emitted-sample index and '=', then
                            // the channel values in F6 format separated by commas, e.g.
                            // "12=1.000000,2.500000".
                            samplingNames = indexSample + "=";
                        }
                        for (int i = 0; i < data_item.Length; i++)
                        {
                            // All seven maps receive their entry together, so any key present in
                            // data is present in every other map as well.
                            if (!data.ContainsKey(i))
                            {
                                data[i] = new List<double>();
                                data_aver[i] = new List<double>();
                                dataArray[i] = new List<double>();
                                jumpDetected[i] = false;
                                aver_data[i] = new List<double>();
                                inc_data[i] = new List<double>();
                                IncreaseDetected[i] = false;
                            }

                            double item = data_item[i];
                            // 求滑动平均
                            if (calc_aver)
                            {
                                // When aver is 1 or less nothing is ever buffered, so Count stays
                                // 0 and the raw reading is kept.
                                if (data_aver[i].Count > 0)
                                {
                                    item = data_aver[i].Average();
                                    data_aver[i].Clear();
                                }
                            }
                            else
                            {
                                // The continue skips the jump and trend checks, data and the line
                                // text for this channel, so only emitted values ever reach them.
                                data_aver[i].Add(data_item[i]);
                                continue;
                            }
                            // 跳变检测
                            {
                                // Sliding window of thresholdCount emitted values. Once the window
                                // is full it is tested and its oldest value is dropped, so each
                                // later value is tested against exactly thresholdCount values.
                                // Example with thresholdCount = 50: the 50th value triggers the
                                // first test and the window falls back to 49, then the 51st value
                                // refills it to 50.
                                dataArray[i].Add(item);
                                aver_data[i].Add(item);
                                if (dataArray[i].Count >= slaveInfo.thresholdCount)
                                {
                                    double thresholdValue = slaveInfo.threshold;

                                    // Channels with index above 2 use slaveInfo.thresholdLJ, and
                                    // the first three use slaveInfo.threshold. In both branches
                                    // DetectSpikesByStdDev runs only when the window's
                                    // max-minus-min range exceeds 0.5, so a window spanning 0.5 or
                                    // less never marks a jump. jumpDetected is never reset in this
                                    // method once it is true.
                                    if (i > 2)
                                    {
                                        thresholdValue = slaveInfo.thresholdLJ;
                                        if (dataArray[i].Max() - dataArray[i].Min() > 0.5)
                                        {
                                            var spikes_LJ = DetectSpikesByStdDev(dataArray[i], thresholdValue);
                                            if (spikes_LJ.Count > 0)
                                            {
                                                jumpDetected[i] = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (dataArray[i].Max() - dataArray[i].Min() > 0.5)
                                        {
                                            var spikes_jump = DetectSpikesByStdDev(dataArray[i], thresholdValue);
                                            if (spikes_jump.Count > 0)
                                            {
                                                jumpDetected[i] = true;
                                            }
                                        }
                                    }
                                    dataArray[i].RemoveAt(0);
                                }
                                // Each pair of emitted values is reduced to its mean and pushed
                                // into inc_data. Once ten means exist, they are tested with
                                // IsStrictlyIncreasing, IsNonDecreasing and IsEqual, and any of
                                // these sets IncreaseDetected for good. The oldest mean is then
                                // dropped, so the test slides forward one pair at a time.
                                if (aver_data[i].Count >= 2)
                                {
                                    inc_data[i].Add(aver_data[i].Average());
                                    if (inc_data[i].Count >= 10)
                                    {
                                        if (IsStrictlyIncreasing(inc_data[i]) || IsNonDecreasing(inc_data[i])
                                            || IsEqual(inc_data[i]))
                                        {
                                            IncreaseDetected[i] = true;
                                        }
                                        inc_data[i].RemoveAt(0);
                                    }
                                    aver_data[i].Clear();
                                }

                            }

                            // data keeps every emitted value until the run ends, so its memory
                            // grows with the run length even though the files rotate.
                            data[i].Add(item);
                            samplingNames += item.ToString("F6");

                            if (i < (data_item.Length - 1))
                            {
                                samplingNames += ",";
                            }
                        }

                        // A line is written only for emitted samples and is flushed immediately.
                        // The limit 6 * 1024 * 1024 equals 6,291,456 bytes; the line that crosses
                        // it stays in the current file.
                        if (calc_aver)
                        {
                            indexSample++;
                            writer.WriteLine(samplingNames);
                            write_size += Encoding.UTF8.GetByteCount(samplingNames) + Environment.NewLine.Length;
                            writer.Flush();

                            if (write_size >= (6 * 1024 * 1024))
                            {
                                break;
                            }
                        }
                    }
                }
            }

            // After the run, dataStr collects one "name,average,stddev,peak-to-peak,first,last"
            // record per channel that has values, with records joined by ';', for Temperature.csv.
            string dataStr = "";
            try
            {
                if (data.Count > 0)
                {
                    // Iterating 0 to data.Count - 1 works because keys are created in ascending
                    // array-index order, so they are contiguous from 0. Jump errors are raised
                    // only for the first six channels, named slaveInfo.Name + "_" + channel name,
                    // with the message language chosen by mLanguageManager.mLanguage.
                    for (int i = 0; i < data.Count; i++)
                    {
                        if (i < 6 && jumpDetected[i])
                        {
                            ErrorInfo errorInfo = new ErrorInfo();
                            errorInfo.Name = slaveInfo.Name + "_" + mChannelName[i];
                            errorInfo.projectName = slaveInfo.projectName;
                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.LAN_CHS)
                            {
                                errorInfo.info = "存在有跳变点";
                            }
                            else
                            {
                                errorInfo.info = "There are jump points";
                            }

                            lock (_lockObj)
                            {
                                mErrorInfoList.Add(errorInfo);
                            }
                        }

                        // Example for emitted values 1, 2, 3: AverageValue "2.000000", PeakToPeak
                        // "2.000000", FirstValue "1.000000" and EndValue "3.000000". The standard
                        // deviation comes from CalculatePopulationStdDev, given the values and the
                        // mean already computed.
                        if (data[i].Count > 0)
                        {
                            CalcDataModel item = new CalcDataModel();
                            item.Name = mChannelName[i];
                            double averageValue = data[i].Average();
                            double stdDev = CalculatePopulationStdDev(data[i].ToArray(), averageValue);
                            item.AverageValue = averageValue.ToString("F6");
                            item.StandardDeviation = stdDev.ToString("F6");
                            item.PeakToPeak = (data[i].Max() - data[i].Min()).ToString("F6");
                            item.FirstValue = data[i][0].ToString("F6");
                            item.EndValue = data[i][data[i].Count - 1].ToString("F6");
                            // 拼接字符串
                            dataStr += item.Name + "," + item.AverageValue + "," + item.StandardDeviation + "," + item.PeakToPeak + "," + item.FirstValue + "," + item.EndValue;
                            if (i < (data.Count - 1))
                            {
                                dataStr += ";";
                            }
                        }
                    }
                }
                else
                {
                    // When no sample arrived at all, a single "No data" error is recorded under
                    // the device name, and Temperature.csv is still written below with only its
                    // header.
                    ErrorInfo errorInfo = new ErrorInfo();
                    errorInfo.Name = slaveInfo.Name;
                    errorInfo.projectName = slaveInfo.projectName;
                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.LAN_CHS)
                    {
                        errorInfo.info = "没有数据";
                    }
                    else
                    {
                        errorInfo.info = "No data";
                    }

                    lock (_lockObj)
                    {
                        mErrorInfoList.Add(errorInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception while building the summary is reported through AddSlaveErrorInfo
                // with its message, and dataStr keeps the records built before it.
                AddSlaveErrorInfo(slaveInfo, ex.Message);
            }

            // Temperature.csv sits in autoTestDir beside the AutoSave folder, and StreamWriter
            // replaces any earlier file. The header columns are name, average, standard deviation,
            // difference, initial value and final value. RemoveEmptyEntries drops the empty piece
            // left by a trailing ';'.
            string calcDatas = autoTestDir + "\\" + "Temperature.csv";
            try
            {
                using (StreamWriter writer = new StreamWriter(calcDatas))
                {
                    string resultItem = "名称,平均值,标准差,差值,初始值,最终值";
                    writer.WriteLine(resultItem);

                    var rows = dataStr.Split(';', StringSplitOptions.RemoveEmptyEntries);
                    foreach (var row in rows)
                    {
                        writer.WriteLine(row);
                    }
                    writer.Flush();
                }
            }
            catch (Exception ex)
            {
                AddSlaveErrorInfo(slaveInfo, ex.Message);
            }

            // Set last, after the errors and the CSV are written, so the flag marks that this
            // device's worker has finished all its output.
            mThreadStopFlag[slaveInfo.Com] = true;
        }

        /// <summary>
        /// Worker for one direction of the direction test. It needs the baseline means captured by
        /// GetDirectionInitData for this device. Without them it records a "No init data" error and
        /// a failed DirectionResultItem, sets the stop flag and returns without touching the queue.
        /// </summary>
        private void DealSlaveDirectionThreadFunction(object info)
        {
            SlaveInfo slaveInfo = info as SlaveInfo;
            if (!mInitDirectionData.ContainsKey(slaveInfo.Com))
            {
                ErrorInfo Error_info = new ErrorInfo();
                Error_info.Name = slaveInfo.Name;
                Error_info.projectName = slaveInfo.projectName + "_" + slaveInfo.testDirection;
                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.LAN_CHS)
                {
                    Error_info.info = "没有初始位置数据";
                }
                else
                {
                    Error_info.info = "No init data";
                }

                lock (_lockObj)
                {
                    mErrorInfoList.Add(Error_info);
                }

                DirectionResultItem item1 = new DirectionResultItem();
                item1.testDirection = slaveInfo.testDirection;
                item1.Result = false;

                lock (_lockDirectionObj)
                {
                    // mDirectionResult[slaveInfo.Com] must already hold a list, because this
                    // method only appends to it under _lockDirectionObj.
                    mDirectionResult[slaveInfo.Com].Add(item1);
                }

                mThreadStopFlag[slaveInfo.Com] = true;

                return;
            }
            // After-phase samples go to rootDir\Name\projectName\testDirection\AutoSave\After;
            // GetDirectionInitData writes the matching Before folder for the direction.
            string autoSaveDir = slaveInfo.rootDir + "\\" + slaveInfo.Name + "\\" + slaveInfo.projectName + "\\"
                               + slaveInfo.testDirection + "\\" + "AutoSave" + "\\" + "After";
            Directory.CreateDirectory(autoSaveDir);

            // Same acquisition loop as the temperature worker, without the jump and trend checks.
            // It reduces the rate by slaveInfo.aver, writes one "index=v0,v1,..." line per emitted
            // sample, and starts a new file every 6 MiB while mControlTestFlag stays true.
            Dictionary<int, List<double>> data = new Dictionary<int, List<double>>();
            Dictionary<int, List<double>> data_aver = new Dictionary<int, List<double>>();
            int aver_cnt = 0;
            while (mControlTestFlag)
            {
                using (StreamWriter writer = new StreamWriter(autoSaveDir + "\\iDASRD Channel Data " + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".txt"))
                {
                    long write_size = 0;

                    string samplingNames = "";
                    for (int i = 0; i < mChannalIndexList.Count; i++)
                    {
                        samplingNames += mChannelName[i];

                        if (i < (mChannalIndexList.Count - 1))
                        {
                            samplingNames += ";";
                        }
                    }
                    writer.WriteLine(samplingNames);
                    write_size += Encoding.UTF8.GetByteCount(samplingNames) + Environment.NewLine.Length;
                    writer.Flush();

                    int indexSample = 0;
                    while (true)
                    {
                        if (!mControlTestFlag)
                        {
                            writer.Flush();
                            break;
                        }

                        if (mAutoTestDataQueue[slaveInfo.Com].IsEmpty)
                        {
                            Thread.Sleep(1);
                            continue;
                        }

                        if (!mAutoTestDataQueue[slaveInfo.Com].TryDequeue(out var data_item))
                        {
                            Thread.Sleep(1);
                            continue;
                        }

                        bool calc_aver = true;
                        if (slaveInfo.aver > 1)
                        {
                            aver_cnt = (aver_cnt + 1) % slaveInfo.aver;
                            if (aver_cnt != 0) { calc_aver = false; }
                        }

                        if (calc_aver)
                        {
                            samplingNames = indexSample + "=";
                        }

                        for (int i = 0; i < data_item.Length; i++)
                        {
                            if (!data.ContainsKey(i))
                            {
                                data[i] = new List<double>();
                                data_aver[i] = new List<double>();
                            }

                            // 求滑动平均
                            double item = data_item[i];
                            if (calc_aver)
                            {
                                if (data_aver[i].Count > 0)
                                {
                                    item = data_aver[i].Average();
                                    data_aver[i].Clear();
                                }
                            }
                            else
                            {
                                data_aver[i].Add(data_item[i]);
                                continue;
                            }

                            data[i].Add(item);

                            samplingNames += item.ToString("F6");

                            if (i < (data_item.Length - 1))
                            {
                                samplingNames += ",";
                            }
                        }

                        if (calc_aver)
                        {
                            indexSample++;
                            writer.WriteLine(samplingNames);
                            write_size += Encoding.UTF8.GetByteCount(samplingNames) + Environment.NewLine.Length;
                            writer.Flush();

                            if (write_size >= (6 * 1024 * 1024))
                            {
                                break;
                            }
                        }
                    }
                }
            }

            try
            {
                if (data.Count > 0)
                {
                    DirectionResultItem item = new DirectionResultItem();
                    item.testDirection = slaveInfo.testDirection;

                    // The direction passes when the mean of its axis channel moved more than 5
                    // from the baseline in the tested sign: FX uses channel 0, FY channel 1 and FZ
                    // channel 2. Example: a baseline of 100.0 and a mean of 106.0 give 6.0 > 5, so
                    // FX+ sets Result true, while for FX- the difference is -6.0 and Result is
                    // left unset. A change of exactly 5 does not pass.
                    switch (slaveInfo.testDirection)
                    {
                        case "FX+":
                            if ((data[0].Average() - mInitDirectionData[slaveInfo.Com][0]) > 5)
                            {
                                item.Result = true;
                            }
                            break;
                        case "FX-":
                            if ((mInitDirectionData[slaveInfo.Com][0] - data[0].Average()) > 5)
                            {
                                item.Result = true;
                            }
                            break;
                        case "FY+":
                            if ((data[1].Average() - mInitDirectionData[slaveInfo.Com][1]) > 5)
                            {
                                item.Result = true;
                            }
                            break;
                        case "FY-":
                            if ((mInitDirectionData[slaveInfo.Com][1] - data[1].Average()) > 5)
                            {
                                item.Result = true;
                            }
                            break;
                        case "FZ+":
                            if ((data[2].Average() - mInitDirectionData[slaveInfo.Com][2]) > 5)
                            {
                                item.Result = true;
                            }
                            break;
                        case "FZ-":
                            if ((mInitDirectionData[slaveInfo.Com][2] - data[2].Average()) > 5)
                            {
                                item.Result = true;
                            }
                            break;
                        // MZ+, MZ- and any unlisted direction never set Result, so the item keeps
                        // the Result a new DirectionResultItem starts with.
                        case "MZ+":
                            break;
                        case "MZ-":
                            break;
                        default:
                            break;
                    }


                    // The item is appended whether or not Result was set, so each run that reaches
                    // this point adds exactly one entry for its direction.
                    lock (_lockDirectionObj)
                    {
                        mDirectionResult[slaveInfo.Com].Add(item);
                    }
                }
                else
                {
                    // No emitted samples: a failed result is appended, and a "No data" error is
                    // recorded under the project name suffixed with the direction.
                    DirectionResultItem item = new DirectionResultItem();
                    item.testDirection = slaveInfo.testDirection;
                    item.Result = false;

                    lock (_lockDirectionObj)
                    {
                        mDirectionResult[slaveInfo.Com].Add(item);
                    }

                    ErrorInfo errorInfo = new ErrorInfo();
                    errorInfo.Name = slaveInfo.Name;
                    errorInfo.projectName = slaveInfo.projectName + "_" + slaveInfo.testDirection;
                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.LAN_CHS)
                    {
                        errorInfo.info = "没有测试数据";
                    }
                    else
                    {
                        errorInfo.info = "No data";
                    }
                    lock (_lockObj)
                    {
                        mErrorInfoList.Add(errorInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception here is only written to the console, and no DirectionResultItem is
                // appended for this run.
                Console.WriteLine(ex.Message);

            }

            mThreadStopFlag[slaveInfo.Com] = true;
        }

        /// <summary>
        /// Worker for one step of the weight test. It requires the baseline from
        /// GetAggravateInitData for this device. Without that baseline, the only outputs are a "No
        /// init data" error and the stop flag, and no result entry is produced.
        /// </summary>
        private void DealSlaveIncreaseWeightThreadFunction(object info)
        {
            SlaveInfo slaveInfo = info as SlaveInfo;

            if (!mInitAggravateData.ContainsKey(slaveInfo.Com))
            {
                ErrorInfo Error_info = new ErrorInfo();
                Error_info.Name = slaveInfo.Name;
                Error_info.projectName = slaveInfo.projectName + "_" + slaveInfo.testDirection;
                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.LAN_CHS)
                {
                    Error_info.info = "没有初始位置数据";
                }
                else
                {
                    Error_info.info = "No init data";
                }

                lock (_lockObj)
                {
                    mErrorInfoList.Add(Error_info);
                }

                mThreadStopFlag[slaveInfo.Com] = true;

                return;
            }
            // Samples go under rootDir\Name\projectName\IncreaseWeightIndex\AutoSave\After, with
            // the step index in place of the direction folder.
            string autoSaveDir = slaveInfo.rootDir + "\\" + slaveInfo.Name + "\\" + slaveInfo.projectName + "\\"
                               + slaveInfo.IncreaseWeightIndex.ToString() + "\\" + "AutoSave" + "\\" + "After";
            Directory.CreateDirectory(autoSaveDir);

            // Same acquisition loop and file rotation as the direction worker; only the end-of-run
            // handling differs.
            Dictionary<int, List<double>> data = new Dictionary<int, List<double>>();
            Dictionary<int, List<double>> data_aver = new Dictionary<int, List<double>>();
            int aver_cnt = 0;
            while (mControlTestFlag)
            {
                using (StreamWriter writer = new StreamWriter(autoSaveDir + "\\iDASRD Channel Data " + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".txt"))
                {
                    long write_size = 0;

                    string samplingNames = "";
                    for (int i = 0; i < mChannalIndexList.Count; i++)
                    {
                        samplingNames += mChannelName[i];

                        if (i < (mChannalIndexList.Count - 1))
                        {
                            samplingNames += ";";
                        }
                    }
                    writer.WriteLine(samplingNames);
                    write_size += Encoding.UTF8.GetByteCount(samplingNames) + Environment.NewLine.Length;
                    writer.Flush();

                    int indexSample = 0;
                    while (true)
                    {
                        if (!mControlTestFlag)
                        {
                            writer.Flush();
                            break;
                        }

                        if (mAutoTestDataQueue[slaveInfo.Com].IsEmpty)
                        {
                            Thread.Sleep(1);
                            continue;
                        }

                        if (!mAutoTestDataQueue[slaveInfo.Com].TryDequeue(out var data_item))
                        {
                            Thread.Sleep(1);
                            continue;
                        }

                        bool calc_aver = true;
                        if (slaveInfo.aver > 1)
                        {
                            aver_cnt = (aver_cnt + 1) % slaveInfo.aver;
                            if (aver_cnt != 0) { calc_aver = false; }
                        }

                        if (calc_aver)
                        {
                            samplingNames = indexSample + "=";
                        }

                        for (int i = 0; i < data_item.Length; i++)
                        {
                            if (!data.ContainsKey(i))
                            {
                                data[i] = new List<double>();
                                data_aver[i] = new List<double>();
                            }

                            // 求滑动平均
                            double item = data_item[i];
                            if (calc_aver)
                            {
                                if (data_aver[i].Count > 0)
                                {
                                    item = data_aver[i].Average();
                                    data_aver[i].Clear();
                                }
                            }
                            else
                            {
                                data_aver[i].Add(data_item[i]);
                                continue;
                            }

                            data[i].Add(item);

                            samplingNames += item.ToString("F6");

                            if (i < (data_item.Length - 1))
                            {
                                samplingNames += ",";
                            }
                        }

                        if (calc_aver)
                        {
                            indexSample++;
                            writer.WriteLine(samplingNames);
                            write_size += Encoding.UTF8.GetByteCount(samplingNames) + Environment.NewLine.Length;
                            writer.Flush();

                            if (write_size >= (6 * 1024 * 1024))
                            {
                                break;
                            }
                        }
                    }
                }
            }

            try
            {
                if (data.Count > 0)
                {
                    // Appends the means of channels 0 to 5 to mEndAggravateData[slaveInfo.Com]
                    // under _lockIncreaseWeightObj. The list is created once and is not cleared
                    // here, so repeated runs for the same device add further groups of six values.
                    lock (_lockIncreaseWeightObj)
                    {
                        if (!mEndAggravateData.ContainsKey(slaveInfo.Com))
                        {
                            mEndAggravateData[slaveInfo.Com] = new List<double>();
                        }

                        for (int i = 0; i < 6; i++)
                        {
                            mEndAggravateData[slaveInfo.Com].Add(data[i].Average());
                        }
                    }
                }
                else
                {
                    ErrorInfo errorInfo = new ErrorInfo();
                    errorInfo.Name = slaveInfo.Name;
                    errorInfo.projectName = slaveInfo.projectName + "_" + slaveInfo.testDirection;
                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.LAN_CHS)
                    {
                        errorInfo.info = "没有测试数据";
                    }
                    else
                    {
                        errorInfo.info = "No data";
                    }
                    lock (_lockObj)
                    {
                        mErrorInfoList.Add(errorInfo);
                    }
                }
            }
            catch (Exception)
            {
            }

            // Reached after any exception, which the empty catch discards without a record, so the
            // flag is set on every path that passed the baseline check.
            mThreadStopFlag[slaveInfo.Com] = true;
        }

        /// <summary>
        /// Captures the before-test baseline for a direction test. It drops earlier baselines,
        /// gives every module key in mDASModuleMap a fresh ConcurrentQueue, runs acquisition for
        /// about two seconds, stops it, and then drains each queue into a Before file.
        /// </summary>
        public bool GetDirectionInitData(MultipleTestInfo multipleTestInfo)
        {
            mInitDirectionData.Clear();
            mAutoTestDataQueue.Clear();
            foreach (var item in mDASModuleMap)
            {
                mAutoTestDataQueue[item.Key] = new ConcurrentQueue<double[]>();
            }
            StartRealTime(multipleTestInfo.SamplingFrequency);
            // mIsTestRealTime is set before StopRealTime because StopRealTime sends its stop
            // command only while that flag is true. A 10 ms pause follows the stop before draining
            // begins.
            mIsTestRealTime = true; Thread.Sleep(2000); mIsTestRealTime = true;
            StopRealTime();
            Thread.Sleep(10);
            foreach (var item in mAutoTestDataQueue)
            {
                Dictionary<int, List<double>> data_info = new Dictionary<int, List<double>>();

                // Raw samples, without averaging, are saved under a folder named by
                // mSidMap[item.Key], the project and testDirection.
                string saveDir = multipleTestInfo.RootDir + "\\" + mSidMap[item.Key] + "\\" + multipleTestInfo.Project + "\\" + multipleTestInfo.testDirection + "\\" + "AutoSave" + "\\" + "Before";
                Directory.CreateDirectory(saveDir);
                using (StreamWriter writer = new StreamWriter(saveDir + "\\iDASRD Channel Data " + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".txt"))
                {
                    string samplingNames = "";
                    for (int i = 0; i < mChannalIndexList.Count; i++)
                    {
                        samplingNames += mChannelName[i];

                        if (i < (mChannalIndexList.Count - 1))
                        {
                            samplingNames += ";";
                        }
                    }
                    writer.WriteLine(samplingNames);
                    writer.Flush();

                    int sampleIndex = 0;
                    // Unlike the worker loops, this one ends as soon as the queue is empty instead
                    // of waiting for more samples.
                    while (true)
                    {
                        if (mAutoTestDataQueue[item.Key].IsEmpty)
                        {
                            break;
                        }

                        if (!mAutoTestDataQueue[item.Key].TryDequeue(out var data_item))
                        {
                            Thread.Sleep(1);
                            continue;
                        }

                        samplingNames = sampleIndex + "=";
                        for (int i = 0; i < data_item.Length; i++)
                        {
                            if (!data_info.ContainsKey(i))
                            {
                                data_info[i] = new List<double>();
                            }
                            data_info[i].Add(data_item[i]);
                            samplingNames += data_item[i].ToString("F6");

                            if (i < (data_item.Length - 1))
                            {
                                samplingNames += ",";
                            }
                        }

                        writer.WriteLine(samplingNames);
                        sampleIndex++;
                    }

                    writer.Flush();
                }

                // For a device that delivered samples, the baseline is the mean of channels 0 to 5
                // over the capture; for example, channel 0 readings 99, 100 and 101 give 100. A
                // device with no samples gets no entry, which later makes
                // DealSlaveDirectionThreadFunction report "No init data". The method returns true
                // whenever it does not throw.
                if (data_info.Count > 0)
                {
                    if (!mInitDirectionData.ContainsKey(item.Key))
                    {
                        mInitDirectionData[item.Key] = new List<double>();
                    }

                    for (int i = 0; i < 6; i++)
                    {
                        mInitDirectionData[item.Key].Add(data_info[i].Average());
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Same capture as GetDirectionInitData, but the means go to mInitAggravateData and the
        /// Before folder is named by IncreaseWeightIndex instead of the direction.
        /// DealSlaveIncreaseWeightThreadFunction depends on the entry this creates for its device.
        /// </summary>
        public bool GetAggravateInitData(MultipleTestInfo multipleTestInfo)
        {
            mInitAggravateData.Clear();
            mAutoTestDataQueue.Clear();
            foreach (var item in mDASModuleMap)
            {
                mAutoTestDataQueue[item.Key] = new ConcurrentQueue<double[]>();
            }
            StartRealTime(multipleTestInfo.SamplingFrequency);
            mIsTestRealTime = true;
            Thread.Sleep(2000);
            mIsTestRealTime = true;
            StopRealTime();
            Thread.Sleep(10);
            foreach (var item in mAutoTestDataQueue)
            {
                Dictionary<int, List<double>> data_info = new Dictionary<int, List<double>>();

                string saveDir = multipleTestInfo.RootDir + "\\" + mSidMap[item.Key] + "\\" + multipleTestInfo.Project + "\\" + multipleTestInfo.IncreaseWeightIndex + "\\" + "AutoSave" + "\\" + "Before";
                Directory.CreateDirectory(saveDir);
                using (StreamWriter writer = new StreamWriter(saveDir + "\\iDASRD Channel Data " + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".txt"))
                {
                    string samplingNames = "";
                    for (int i = 0; i < mChannalIndexList.Count; i++)
                    {
                        samplingNames += mChannelName[i];

                        if (i < (mChannalIndexList.Count - 1))
                        {
                            samplingNames += ";";
                        }
                    }
                    writer.WriteLine(samplingNames);
                    writer.Flush();

                    int sampleIndex = 0;
                    while (true)
                    {
                        if (mAutoTestDataQueue[item.Key].IsEmpty)
                        {
                            break;
                        }

                        if (!mAutoTestDataQueue[item.Key].TryDequeue(out var data_item))
                        {
                            Thread.Sleep(1);
                            continue;
                        }

                        samplingNames = sampleIndex + "=";
                        for (int i = 0; i < data_item.Length; i++)
                        {
                            if (!data_info.ContainsKey(i))
                            {
                                data_info[i] = new List<double>();
                            }
                            data_info[i].Add(data_item[i]);
                            samplingNames += data_item[i].ToString("F6");

                            if (i < (data_item.Length - 1))
                            {
                                samplingNames += ",";
                            }
                        }

                        writer.WriteLine(samplingNames);
                        sampleIndex++;
                    }

                    writer.Flush();
                }

                if (data_info.Count > 0)
                {
                    if (!mInitAggravateData.ContainsKey(item.Key))
                    {
                        mInitAggravateData[item.Key] = new List<double>();
                    }

                    for (int i = 0; i < 6; i++)
                    {
                        mInitAggravateData[item.Key].Add(data_info[i].Average());
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns true without reading multipleTestInfo or touching any device.
        /// </summary>
        public bool ResetTestLocation(MultipleTestInfo multipleTestInfo)
        {
            return true;
        }

        /// <summary>
        /// Rates of 100 and above use 10 points per package, and lower rates use 1; e.g. 1000 gives
        /// 10 and 50 gives 1. Commands are sent only when mTestCommunicate is 0 or 1 and
        /// mTestProtol is "Default"; otherwise nothing is sent and the method returns true.
        /// </summary>
        public bool StartRealTime(int SampRate)
        {
            if (SampRate >= 100)
            {
                mPointPerPackage = 10;
            }
            else
            {
                mPointPerPackage = 1;
            }

            try
            {
                if ((mTestCommunicate == 0) || (mTestCommunicate == 1)) //自定义协议
                {
                    if (mTestProtol == "Default")
                    {
                        foreach (var item in mDASModuleMap)
                        {
                            // For each module, and only while at least one channel is selected,
                            // the steps run in order, each only if the previous call returned
                            // true. They stop the network protocol, wait 10 ms, run it with a
                            // package size of channel count × points per package (6 channels at 10
                            // points give 60), send GETSD STOP, wait 100 ms, set the rate with
                            // SMPR, and finally start streaming with the channel indexes.
                            if (mChannalIndexList.Count > 0)
                            {
                                item.Value.OnStopNeworkProtocol();
                                Thread.Sleep(10);

                                string values = null;

                                {
                                    if (item.Value.OnRunNewworkProtocol("ENG", mTestProtol, mChannalIndexList.Count * mPointPerPackage, false))
                                    {
                                        if (item.Value.SendCommand("GETSD", "STOP", out values, 0))
                                        {
                                            Thread.Sleep(100);
                                            if (item.Value.SendCommand("SMPR", SampRate.ToString(), out values, 2))
                                            {
                                                item.Value.StartRealTimeNew("ENG", mChannalIndexList.ToArray(), "", mPointPerPackage.ToString());
                                            }
                                        }
                                    }
                                }

                            }
                        }

                    }
                }
            }
            catch (Exception)
            {

                // Only an exception yields false; a command that returns false just skips the
                // remaining steps for that module, and the method still ends in true.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends GETSD STOP to every module only while mIsTestRealTime is set, then clears the
        /// flag, so further calls do nothing until the flag is set again. The flag is cleared even
        /// when the protocol conditions skip the commands.
        /// </summary>
        public void StopRealTime()
        {
            if (mIsTestRealTime)
            {
                if ((mTestCommunicate == 0) || (mTestCommunicate == 1)) //自定义协议
                {
                    if (mTestProtol == "Default")
                    {


                        foreach (var item in mDASModuleMap)
                        {
                            item.Value.SendCommand("GETSD", "STOP", out string values, 0);
                        }
                    }
                }
                mIsTestRealTime = false;
            }
        }
    }
}
