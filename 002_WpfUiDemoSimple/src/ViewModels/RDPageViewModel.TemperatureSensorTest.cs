/*
 * Runs a per-slave temperature test worker that drains that slave's sample queue while mTestFlag
 * stays set, writes rotating text logs, and once the flag clears writes a per-channel summary CSV,
 * pushing jump and no-data alarms to mErrorInfoList under _lockObj. Timer handlers end a test by
 * clearing mTestFlag, which is what makes such worker loops exit. They may also snapshot
 * G_SaveData for a background thread that writes the checked channels to mWriteTestFileName. Small
 * helpers compute a population standard deviation and compare neighbouring list values.
 * InitchannelCoclor fills the channel-name-to-colour map, and ReadIniFile restores settings,
 * builds the 98-entry channel checkbox grid and picks the load-map bin file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using sriModernUI;
using Wpf.Ui.Demo.Simple.Common;
using Wpf.Ui.Demo.Simple.Models;
using Color = System.Windows.Media.Color;


namespace Wpf.Ui.Demo.Simple.ViewModels;

/// <summary>
/// 实时数据页面
/// </summary>
public partial class RDPageViewModel : INotifyPropertyChanged
{   

        /// <summary>
        /// Worker body for one slave, started with a SlaveInfo argument. It returns only after
        /// mTestFlag goes false, and at the very end it signals completion through mThreadStopFlag
        /// for that slave's Id.
        /// </summary>
        private void DealTemperatureWithSensorThreadFunction(object info)
        {
            SlaveInfo localInfo= info as SlaveInfo;
            // Output folder is rootDir\Name\projectName, with "_Low" appended for a
            // low-temperature run, so high and low runs of one project keep separate logs and
            // summaries.
            string subDir = localInfo.rootDir + "\\" + localInfo.Name + "\\" + localInfo.projectName;
            if (!localInfo.IsHighTemperature)
            {
                subDir += "_Low";
            }
            string autoSaveDir = subDir  + "\\AutoSave";
            //将数据自动保存到指定目录下的autoSaveDir文件夹中
            if (!Directory.Exists(autoSaveDir))
            {
                // CreateDirectory also creates any missing parent folders, so the whole subDir
                // chain exists after this call.
                Directory.CreateDirectory(autoSaveDir);
            }
            // checkchannelData keeps every value fed to the statistics per channel for the final
            // summary, plus the temperature readings under key 6. tempchannelData buffers the
            // samples skipped by decimation until the next kept sample.
            Dictionary<int, List<double>> checkchannelData = new Dictionary<int, List<double>>();
            Dictionary<int, List<double>> tempchannelData = new Dictionary<int, List<double>>();
            int skipCount = 0;
            // checkData is a sliding window per channel used for jump detection, and isJump is a
            // sticky per-channel flag set once any window shows a spike. These are declared
            // outside the file loop, so the statistics cover the whole run across file rotations.
            Dictionary<int, List<double>> checkData = new Dictionary<int, List<double>>();
            Dictionary<int, bool> isJump= new Dictionary<int, bool> ();
            Dictionary<int, List<double>> checktempchannelData = new Dictionary<int, List<double>>();
            Dictionary<int, List<double>> checkchanneltempchannelData = new Dictionary<int, List<double>>();
            Dictionary<int, bool> isaddtempJump = new Dictionary<int, bool>();

            while (mTestFlag)
            {
                // Each pass opens a new file named by the current time to the second. The inner
                // loop breaks when the size limit is reached, the using block closes the file, and
                // the outer loop opens the next one while the test still runs.
                using (StreamWriter dataWrite = new StreamWriter(autoSaveDir + @"\iDASRD Channel Data " + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".txt"))
                {
                    // 6 MiB, that is 6 * 1024 * 1024 = 6,291,456 bytes.
                    long limitFileSize = 6 * 1024 * 1024;//6M

                    //限制大小
                    long currFileSize = 0;

                    string outStr = "";
                    // The header lists the CheckBoxContent of every entry in mRealDataList joined
                    // by ';', then ";Temp" for the sensor column, for example "CH1;CH2;Temp".
                    int commonDataLen = mRealDataList.Count();
                    for (int index = 0; index < commonDataLen; ++index)
                    {
                        outStr += mRealDataList[index].CheckBoxContent;
                        if (index < commonDataLen - 1)
                        {
                            outStr += ";";
                        }
                    }

                    outStr += ";Temp";
                    dataWrite.WriteLine(outStr);
                    //计算写入文件大小
                    currFileSize += Encoding.UTF8.GetByteCount(outStr) + Environment.NewLine.Length;
                    dataWrite.Flush();
                    int dataCount = 0;
                    // The inner loop polls the queue and sleeps 1 ms when it is empty or when
                    // TryDequeue fails. It leaves only when mTestFlag clears or the file reaches
                    // the size limit.
                    while (true)
                    {
                       
                            if (!mTestFlag)
                            {
                                dataWrite.Flush();
                                break;
                            }
                            if (mAutoTestDataQueue[localInfo.Id].IsEmpty)
                            {
                                Thread.Sleep(1);
                                continue;
                            }
                            double[] data;
                            if (!mAutoTestDataQueue[localInfo.Id].TryDequeue(out data))
                            {
                                Thread.Sleep(1);
                                continue;
                            }
                            // When the sensor reports a false status, the sample has already been
                            // dequeued, so it is dropped without being logged, counted or
                            // buffered.
                            if(mTemperatureSensor.GetStatus())
                            {
                                bool isAdd = true;
                                // Decimation: with SkipInput = 3, skipCount runs 1, 2, 0, so two
                                // samples are buffered and the third is kept. With SkipInput of 1
                                // or less, every sample is kept.
                                if (SkipInput > 1)
                                {
                                    skipCount = (skipCount + 1) % SkipInput;
                                    if (skipCount != 0)
                                    {
                                        isAdd = false;
                                    }
                                }
                                if (isAdd)
                                {
                                    // dataCount advances only on kept rows, so the row prefix
                                    // numbers written lines starting at 0 in each file run.
                                    outStr = dataCount.ToString()+"=";
                                }
                                for (int index = 0; index < data.Length; ++index)
                                {
                                    // Per-channel state is created lazily the first time a channel
                                    // index appears, so the set of channels comes from the sample
                                    // lengths seen.
                                    if (!checkchannelData.ContainsKey(index))
                                    {
                                        checkchannelData[index] = new List<double>();
                                        tempchannelData[index] = new List<double>();
                                        checkData[index] = new List<double>();
                                        isJump[index] = false;
                                        checkchanneltempchannelData[index] = new List<double>();
                                        isaddtempJump[index] = false;
                                        checktempchannelData[index] = new List<double>();
                                    }
                                    double tempData= data[index];
                                    if (isAdd)
                                    {
                                        // On a kept sample, the value fed to the statistics is the
                                        // average of the buffered skipped samples and does not
                                        // include the current one. For example, buffered 10 and 12
                                        // give 11 even if the current sample is 20. With an empty
                                        // buffer, the current sample is used.
                                        if (tempchannelData[index].Count > 0)
                                        {
                                            tempData = tempchannelData[index].Average();
                                            tempchannelData[index].Clear();
                                        }
                                    }
                                    else
                                    {
                                        // Skipped samples only feed the buffer. Because isAdd is
                                        // false for every channel of this sample, continue leaves
                                        // outStr untouched and no row is written.
                                        tempchannelData[index].Add(data[index]);
                                        continue;
                                    }
                                    checkData[index].Add(tempData);
                                    // Once the window holds thresholdCount values it is tested and
                                    // then its oldest value is removed. Every later sample is
                                    // therefore tested against a window of exactly thresholdCount
                                    // values.
                                    if (checkData[index].Count >= localInfo.thresholdCount)
                                    {
                                        double threshold = localInfo.threshold;
                                        // Channels 0 to 2 use threshold and higher channels use
                                        // thresholdLJ. Either way, a jump needs a window range
                                        // above 0.5 and at least one spike reported by
                                        // DetectSpikesByStdDev.
                                        if (index > 2)
                                        {
                                            threshold = localInfo.thresholdLJ;
                                            if ((checkData[index].Max() - checkData[index].Min() > 0.5) && DetectSpikesByStdDev(checkData[index], threshold).Count > 0)
                                            {
                                                isJump[index] = true;
                                            }
                                        }
                                        else
                                        {
                                            if ((checkData[index].Max() - checkData[index].Min() > 0.5) && DetectSpikesByStdDev(checkData[index], threshold).Count > 0)
                                            {
                                                isJump[index] = true;
                                            }
                                        }
                                        checkData[index].RemoveAt(0);
                                    }
                                    checkchannelData[index].Add(tempData);
                                    // The log row holds the raw current sample for each channel,
                                    // while checkData and checkchannelData hold the averaged
                                    // value. AD Count values are written with no decimals and
                                    // every other unit with six.
                                    if(SelectUnit == "AD Count")
                                    {
                                        outStr += data[index].ToString("F0");
                                        if (index < data.Length - 1)
                                        {
                                            outStr += ",";
                                        }
                                    }
                                    else
                                    {
                                        outStr += data[index].ToString("F6");
                                        if (index < data.Length - 1)
                                        {
                                            outStr += ",";
                                        }
                                    }
                                    
                                }
                                if (isAdd)
                                {
                                    // The temperature series lives under key 6 in checkchannelData
                                    // and is read once per kept row, so it has one value per
                                    // written line.
                                    if (!checkchannelData.ContainsKey(6))
                                    {
                                        checkchannelData[6] = new List<double>();
                                    }
                                    double tempData = mTemperatureSensor.GetTemperatureData();
                                    checkchannelData[6].Add(tempData);
                                    // A finished row looks like "5=1.000000,2.000000,23.500000":
                                    // row number, channel values, then temperature.
                                    outStr += "," + tempData.ToString("F6");
                                    dataCount++;
                                    dataWrite.WriteLine(outStr);
                                    //计算写入文件大小
                                    currFileSize += Encoding.UTF8.GetByteCount(outStr) + Environment.NewLine.Length;
                                    dataWrite.Flush();
                                    // The limit is checked after writing, so a file can exceed 6
                                    // MiB by up to one row.
                                    if (currFileSize >= limitFileSize)
                                    {
                                        //换文件
                                        break;
                                    }
                                }
                            }
                      
                    }
                }
                continue;
            }
            string strWrite = "";
            try
            {
                // The summary pass runs once after the test stops. It walks keys 0 to Count-1 of
                // checkchannelData in order, so it needs those keys to run contiguously from 0.
                if (checkchannelData.Count > 0)
                {
                    for (int index = 0; index < checkchannelData.Count; ++index)
                    {
                        // Only the first six keys can raise a jump alarm, named after the slave
                        // and the channel, and the language setting picks the message text.
                        // mErrorInfoList is shared, so additions happen under _lockObj.
                        if (index < 6 && isJump[index])
                        {
                            //添加突变报警                            
                            ErrorInfo errorInfo = new ErrorInfo();
                            errorInfo.Name = localInfo.Name + "_" + mRealDataList[index].CheckBoxContent;
                            errorInfo.projectName = localInfo.projectName;
                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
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
                        // Each summary record holds name, mean, population standard deviation, max
                        // minus min, first value and last value. Keys from 6 upward are labelled
                        // "Temp".
                        if (checkchannelData[index].Count > 0)
                        {
                            CalcDataModel temp = new CalcDataModel();
                            if (index < 6)
                            {
                                temp.Name = mRealDataList[index].CheckBoxContent;
                            }
                            else
                            {
                                temp.Name = "Temp";
                            }
                            double avgValue = checkchannelData[index].Average();
                            double stdValue = CalculatePopulationStdDev(checkchannelData[index].ToArray(),avgValue);
                            // The no-decimal format here also requires SelectProtocol "Default",
                            // whereas the per-row log checks only SelectUnit.
                            if (SelectProtocol == "Default" && SelectUnit == "AD Count")
                            {
                                temp.AverageValue = avgValue.ToString("F0");
                                temp.StandardDeviation = stdValue.ToString("F0");
                                temp.PeakToPeak = (checkchannelData[index].Max() - checkchannelData[index].Min()).ToString("F0");
                                temp.FirstValue = checkchannelData[index][0].ToString("F0");
                                temp.EndValue = checkchannelData[index][checkchannelData[index].Count - 1].ToString("F0");
                            }
                            else
                            {
                                temp.AverageValue = avgValue.ToString("F6");
                                temp.StandardDeviation = stdValue.ToString("F6");
                                temp.PeakToPeak = (checkchannelData[index].Max() - checkchannelData[index].Min()).ToString("F6");
                                temp.FirstValue = checkchannelData[index][0].ToString("F6");
                                temp.EndValue = checkchannelData[index][checkchannelData[index].Count - 1].ToString("F6");
                            }
                            // Records are concatenated with ';' and split again when the CSV is
                            // written, so a record must not itself contain ';'.
                            strWrite +=
                            temp.Name + ',' + temp.AverageValue + ',' +
                            temp.StandardDeviation + ',' +
                            temp.PeakToPeak + ',' +
                            temp.FirstValue + ',' +
                            temp.EndValue;
                            // The separator is added while index is below the mRealDataList count.
                            // The later split uses RemoveEmptyEntries, so a trailing separator
                            // leaves no blank CSV line.
                            if (index < mRealDataList.Count)
                            {
                                strWrite += ";";
                            }
                        }
                    }
                }
                else
                {
                    //添加突变报警
                    ErrorInfo errorInfo = new ErrorInfo();
                    // When no kept samples exist at all, a single "No data" alarm is raised for
                    // the slave instead of any records.
                    errorInfo.Name = localInfo.Name;
                    errorInfo.projectName = localInfo.projectName;
                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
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
                // Failures in the summary step are reported for this slave and do not stop the CSV
                // write. The CSV then holds whatever records were built before the exception.
                AddSlaveErrorInfo(localInfo, ex.Message);
            }
            // Temperature.csv sits in subDir, beside the AutoSave folder, and is overwritten on
            // every run. StreamWriter writes UTF-8 by default.
            string csvFileName = subDir + @"\" + "Temperature.csv";
            try
            {
                using (StreamWriter csvWriter = new StreamWriter(csvFileName))
                {
                    // 写入 CSV 文件的标题行
                    string headerLine = "名称,平均值,标准差,差值,初始值,最终值";
                    // Fixed header row naming the six columns in the same order as each record.
                    csvWriter.WriteLine(headerLine);

                    // 写入数据行
                    foreach (string dataLine in strWrite.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        csvWriter.WriteLine(dataLine);
                    }

                    csvWriter.Flush();
                }
            }
            catch (Exception ex)
            {
                AddSlaveErrorInfo(localInfo, ex.Message);
            }
            // Set last, after both writers are disposed, and reached even when either step failed.
            mThreadStopFlag[localInfo.Id] = true;
        }

        /// <summary>
        /// 获取冷热加载数据
        /// </summary>
        /// <param name="initData">起始加载</param>
        /// <param name="endData">稳定时加载</param>
        public void GetIncreaseWeightData(out Dictionary<int, List<double>> initData, out Dictionary<int, List<double>> endData)
        {
            // Assigns the field references themselves, so callers get the live dictionaries and
            // any change they make is seen here.
            initData = mInitAggravateData;
            endData = mEndAggravateData;
        }

        public void GetDirectionData(out Dictionary<int, List<DirectionResultItem>> directionResult)
        {
            // Same as above: the caller receives the live mDirectionResult dictionary, not a copy.
            directionResult = mDirectionResult;
        }
        /// <summary>
        /// Returns false only when an element is smaller than the one before it. Equal neighbours
        /// pass, and empty or one-element lists return true.
        /// </summary>
        private bool IsStrictlyIncreasing(List<double> list)
        {
            for (int i = 1; i < list.Count; i++)
            {
                if (list[i] < list[i - 1])
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Returns false only when an element is larger than the one before it, so it accepts
        /// sequences such as 5, 5, 3. Empty and single-element lists return true.
        /// </summary>
        private bool IsNonDecreasing(List<double> list)
        {
            for (int i = 1; i < list.Count; i++)
            {
                if (list[i] > list[i - 1])  // 递减判断（允许相等）
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Uses exact double equality, so 0.1 + 0.2 and 0.3 compare unequal. Empty or
        /// single-element lists count as equal.
        /// </summary>
        private bool IsEqual(List<double> list)
        {
            for (int i = 1; i < list.Count; i++)
            {
                if (list[i] != list[i - 1])
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Population form, dividing by N rather than N-1, with the mean supplied by the caller so
        /// it is not recomputed. Example: {1, 3} with mean 2 gives sqrt((1 + 1) / 2) = 1. Empty
        /// input returns 0.
        /// </summary>
        public double CalculatePopulationStdDev(double[] data,double mean)
        {
            if (data.Length == 0) return 0.0;

            double sumSquaredDifferences = 0.0;
            foreach (var value in data)
            {
                var difference = value - mean;
                sumSquaredDifferences += difference * difference;
            }

            return Math.Sqrt(sumSquaredDifferences / data.Length);
        }
        private void DealTestValidationTimer()
        {
            // Stopping the timer first keeps this handler from firing again while the test is torn
            // down.
            mTestValidationTimer.Stop();
            //运行
            TestConnectOrStop();
            //数据写入到文件中
            mTestFlag = false;
            // mTestFlag was cleared just above, which makes the temperature worker loops exit. The
            // snapshot write runs only when no auto-save directory is set. The copy taken here is
            // what the writer thread sees, even if G_SaveData keeps changing.
            if (string.IsNullOrEmpty(mTestAutoSaveDir))
            {
                Dictionary<int, List<double>> tempData = CopyDictionary();
                // Background thread, so it does not keep the process alive on exit. It gets the
                // copied dictionary as its parameter.
                Thread thread = new(OnWriteTestDataThreadFunction);
                thread.IsBackground = true;
                thread.Start(tempData);
                Thread.Sleep(10);

            }
            // Clearing mTestAutoSaveDir and AutoSave after the check means the next test starts
            // without an auto-save directory unless one is set again.
            mTestAutoSaveDir = "";
            //重置AutoSave状态
            AutoSave = false;
        }

        private void DealDllTestTimer()
        {
            // Stops the timer, turns off auto-test mode on mTCPServerSOEM and stops real-time
            // acquisition before clearing mTestFlag.
            mTestDllTestTimer.Stop();
            mTCPServerSOEM.SetIsAutoTest(false);
            StopRealTime(null);
            mTestFlag = false;
        }

        /// <summary>
        /// Copies each list into a new List&lt;double&gt;, so later appends to G_SaveData do not
        /// change the snapshot. Returns null when G_SaveData is null.
        /// </summary>
        public Dictionary<int, List<double>> CopyDictionary()
        {
            Dictionary<int, List<double>> temp;
           
            temp = G_SaveData;
            if (temp == null) return null;
            return temp.ToDictionary(pair => pair.Key, pair => new List<double>(pair.Value));
        }

        private void OnWriteTestDataThreadFunction(object param)
        {
            // param is the CopyDictionary snapshot, keyed by channelIndex values rather than by
            // positions in mRealDataList.
            Dictionary<int, List<double>> tempData = (Dictionary<int, List<double>>)param;
            // The file name, protocol and unit are read once at thread start, so later changes to
            // those fields do not alter this file's format.
            string writeTestFileName = mWriteTestFileName;
            string tempLastSelectProtocol = mLastSelectProtocol;
            string tempLastSelectUnit = mLastSelectUnit;
            try
            {
                // validIndexList holds positions in mRealDataList used for the header names, and
                // realChannelIndex holds the matching channelIndex keys into tempData. Both follow
                // mRealDataList order for the checked items.
                List<int> validIndexList = new List<int>();
                List<int> realChannelIndex = new List<int>();
                //计算勾选数量
                for (int i = 0; i < mRealDataList.Count(); i++) 
                {
                    if (mRealDataList[i].IsChecked) 
                    {
                        realChannelIndex.Add(mRealDataList[i].channelIndex);
                        validIndexList.Add(i);
                    } 
                }
                int validNameNum = validIndexList.Count();
                string outStr = "";
                using (StreamWriter dataWrite = new StreamWriter(writeTestFileName))
                {
                    // With no checked channel, the file is still created but left empty.
                    if (validNameNum > 0)
                    {
                        
                        for (int index = 0; index < validNameNum; ++index)
                        {
                            outStr += mRealDataList[validIndexList[index]].CheckBoxContent;
                            if (index < validNameNum - 1)
                            {
                                outStr += ";";
                            }
                        }
                        dataWrite.WriteLine(outStr);
                        // The row count comes from the last checked channel's list, and each row
                        // reads index i from every checked channel, so every checked list needs at
                        // least that many values.
                        int count = tempData[realChannelIndex[realChannelIndex.Count() - 1]].Count();
                        if(count>0) 
                        {
                            //直接将TestData写入到文件中
                            for (int i = 0; i < count; ++i)
                            {
                                // Rows look like "0=12,15" for AD Count under the Default
                                // protocol, with six decimals otherwise, using the protocol and
                                // unit captured at thread start.
                                outStr = i.ToString() + "=";
                                for (int k = 0; k < validNameNum; ++k)
                                {
                                    if (tempLastSelectProtocol == "Default" && tempLastSelectUnit == "AD Count")
                                    {
                                        outStr += tempData[realChannelIndex[k]][i].ToString("F0");
                                    }
                                    else
                                    {
                                        outStr += tempData[realChannelIndex[k]][i].ToString("F6");
                                    }
                                        
                                    if (k < validNameNum - 1)
                                    {
                                        outStr += ",";
                                    }
                                }
                                dataWrite.WriteLine(outStr);

                                //每写入1000行执行一次Flush操作
                                if (i % 1000 == 0)
                                {
                                    // i % 1000 == 0 flushes at rows 0, 1000, 2000 and so on. The
                                    // Flush after the loop writes out the remainder.
                                    dataWrite.Flush();
                                }
                            }
                        }
                        dataWrite.Flush();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the write and is kept only in a local, so a partial file can
                // remain with no error surfaced.
                string strError = ex.Message;
            }
        }

      
        ///给不同通道赋不同颜色，按照上位机的配色方案赋色
        public void InitchannelCoclor()
        {
            // Replaces the whole map on every call, so earlier entries are discarded.
            mchannelCoclor = new Dictionary<string, System.Windows.Media.Color>();
            mchannelCoclor["CH1"] = System.Windows.Media.Color.FromRgb(255, 0, 0);    //红
            mchannelCoclor["CH2"] = System.Windows.Media.Color.FromRgb(0, 255, 0);    //绿
            mchannelCoclor["CH3"] = System.Windows.Media.Color.FromRgb(0, 0, 255);    //蓝
            mchannelCoclor["CH4"] = System.Windows.Media.Color.FromRgb(128, 0, 128);    //紫
            mchannelCoclor["CH5"] = System.Windows.Media.Color.FromRgb(128, 128, 0);    //橄榄色
            mchannelCoclor["CH6"] = System.Windows.Media.Color.FromRgb(0, 0, 128);    //深蓝

            mchannelCoclor["CH7"] = System.Windows.Media.Color.FromRgb(255, 128, 64);    //橘色
            mchannelCoclor["CH8"] = System.Windows.Media.Color.FromRgb(0, 0, 0);    //黑色
            mchannelCoclor["CH9"] = System.Windows.Media.Color.FromRgb(128, 0, 0);    //栗色
            mchannelCoclor["CH10"] = System.Windows.Media.Color.FromRgb(128, 0, 255);    //淡紫色
            mchannelCoclor["CH11"] = System.Windows.Media.Color.FromRgb(0, 128, 128);    //凫灰色
            mchannelCoclor["CH12"] = System.Windows.Media.Color.FromRgb(128, 168, 255);    //石蓝

            mchannelCoclor["CH13"] = System.Windows.Media.Color.FromRgb(0, 128, 0);    //深绿
            mchannelCoclor["CH14"] = System.Windows.Media.Color.FromRgb(255, 255, 0);    //黄
            mchannelCoclor["CH15"] = System.Windows.Media.Color.FromRgb(255, 0, 255);    //紫红
            mchannelCoclor["CH16"] = System.Windows.Media.Color.FromRgb(0, 255, 255);    //青色
            mchannelCoclor["CH17"] = System.Windows.Media.Color.FromRgb(128, 0, 0);    //深红
            mchannelCoclor["CH18"] = System.Windows.Media.Color.FromRgb(128, 0, 255);    //深紫


            mchannelCoclor["CH19"] = System.Windows.Media.Color.FromRgb(255, 0, 0);    //红
            mchannelCoclor["CH20"] = System.Windows.Media.Color.FromRgb(0, 255, 0);    //绿
            mchannelCoclor["CH21"] = System.Windows.Media.Color.FromRgb(0, 0, 255);    //蓝
            mchannelCoclor["CH22"] = System.Windows.Media.Color.FromRgb(128, 0, 128);    //紫
            mchannelCoclor["CH23"] = System.Windows.Media.Color.FromRgb(128, 128, 0);    //橄榄色
            mchannelCoclor["CH24"] = System.Windows.Media.Color.FromRgb(0, 0, 128);    //深蓝

            // CH25 to CH84 reuse the first 24 colours cyclically, using i % 24 with 0 mapped to
            // 24. So CH30 takes CH6's colour and CH48 takes CH24's.
            for (int i = 25; i < 85; i++)
            {
                int index = i % 24 == 0 ? 24 : i % 24;
                mchannelCoclor["CH" + (i).ToString()] = mchannelCoclor["CH" + index.ToString()];
                mchannelCoclor["CH" + (i).ToString()] = mchannelCoclor["CH" + index.ToString()];
            }

            // The DA, DB, DC, DD and DP groups of six and the FX to MZ names get their own
            // entries, reusing colours from the CH table.
            mchannelCoclor["DA1"] = System.Windows.Media.Color.FromRgb(255, 0, 0);    //红
            mchannelCoclor["DA2"] = System.Windows.Media.Color.FromRgb(0, 255, 0);    //绿
            mchannelCoclor["DA3"] = System.Windows.Media.Color.FromRgb(0, 0, 255);    //蓝
            mchannelCoclor["DA4"] = System.Windows.Media.Color.FromRgb(128, 0, 128);    //紫
            mchannelCoclor["DA5"] = System.Windows.Media.Color.FromRgb(128, 128, 0);    //橄榄色
            mchannelCoclor["DA6"] = System.Windows.Media.Color.FromRgb(0, 0, 128);    //深蓝

            mchannelCoclor["DB1"] = System.Windows.Media.Color.FromRgb(255, 128, 64);    //橘色
            mchannelCoclor["DB2"] = System.Windows.Media.Color.FromRgb(0, 0, 0);    //黑色
            mchannelCoclor["DB3"] = System.Windows.Media.Color.FromRgb(128, 0, 0);    //栗色
            mchannelCoclor["DB4"] = System.Windows.Media.Color.FromRgb(128, 0, 255);    //淡紫色
            mchannelCoclor["DB5"] = System.Windows.Media.Color.FromRgb(0, 128, 128);    //凫灰色
            mchannelCoclor["DB6"] = System.Windows.Media.Color.FromRgb(128, 168, 255);    //石蓝

            mchannelCoclor["DC1"] = System.Windows.Media.Color.FromRgb(0, 128, 0);    //深绿
            mchannelCoclor["DC2"] = System.Windows.Media.Color.FromRgb(255, 255, 0);    //黄
            mchannelCoclor["DC3"] = System.Windows.Media.Color.FromRgb(255, 0, 255);    //紫红
            mchannelCoclor["DC4"] = System.Windows.Media.Color.FromRgb(0, 255, 255);    //青色
            mchannelCoclor["DC5"] = System.Windows.Media.Color.FromRgb(128, 0, 0);    //深红
            mchannelCoclor["DC6"] = System.Windows.Media.Color.FromRgb(128, 0, 255);    //深紫

            mchannelCoclor["DD1"] = System.Windows.Media.Color.FromRgb(255, 0, 0);    //红
            mchannelCoclor["DD2"] = System.Windows.Media.Color.FromRgb(0, 255, 0);    //绿
            mchannelCoclor["DD3"] = System.Windows.Media.Color.FromRgb(0, 0, 255);    //蓝
            mchannelCoclor["DD4"] = System.Windows.Media.Color.FromRgb(128, 0, 128);    //紫
            mchannelCoclor["DD5"] = System.Windows.Media.Color.FromRgb(128, 128, 0);    //橄榄色
            mchannelCoclor["DD6"] = System.Windows.Media.Color.FromRgb(0, 0, 128);    //深蓝

            mchannelCoclor["DP1"] = System.Windows.Media.Color.FromRgb(0, 128, 0);    //深绿
            mchannelCoclor["DP2"] = System.Windows.Media.Color.FromRgb(255, 255, 0);    //黄
            mchannelCoclor["DP3"] = System.Windows.Media.Color.FromRgb(255, 0, 255);    //紫红
            mchannelCoclor["DP4"] = System.Windows.Media.Color.FromRgb(0, 255, 255);    //青色
            mchannelCoclor["DP5"] = System.Windows.Media.Color.FromRgb(128, 0, 0);    //深红
            mchannelCoclor["DP6"] = System.Windows.Media.Color.FromRgb(128, 0, 255);    //深紫

            mchannelCoclor["FX"] = System.Windows.Media.Color.FromRgb(255, 0, 0);    //红
            mchannelCoclor["FY"] = System.Windows.Media.Color.FromRgb(0, 255, 0);    //绿
            mchannelCoclor["FZ"] = System.Windows.Media.Color.FromRgb(0, 0, 255);    //蓝
            mchannelCoclor["MX"] = System.Windows.Media.Color.FromRgb(128, 0, 128);    //紫
            mchannelCoclor["MY"] = System.Windows.Media.Color.FromRgb(128, 128, 0);    //橄榄色
            mchannelCoclor["MZ"] = System.Windows.Media.Color.FromRgb(0, 0, 128);    //深蓝
        }
        /// <summary>
        /// 读取备份ini文件
        /// </summary>
        public void ReadIniFile()
        {
            // The last argument is the default used when the key is missing. The value is clamped
            // to at least 1.
            DebugSampRateCount = mIniParserHelper.ReadInt("Config", "DebugSampRateCount", 5);
            if (DebugSampRateCount < 1)
            {
                DebugSampRateCount = 1;
            }
            LpPort = mIniParserHelper.ReadInt("Config", "LpPort", 4008);
            TpPort = mIniParserHelper.ReadInt("Config", "TpPort", 4008);
            SampRate = mIniParserHelper.ReadInt("Config", "SampRate", 200);
            // SkipInput is the decimation factor used by the temperature worker. A stored 0
            // becomes 1, while a negative value stays as read; the worker only decimates when the
            // factor is above 1, so both keep every sample.
            SkipInput = mIniParserHelper.ReadInt("Config", "SkipInput", 0);
            if(SkipInput == 0)//为了兼容之前升级采样率时只升级了下位机，没升级SkipInput数据归档问题 SkipInput默认为1
            {
                SkipInput = 1;
            }

            RealTimeInput = mIniParserHelper.ReadInt("Config", "RealTimeInput", 0);
            mMaxChannelNum = mIniParserHelper.ReadInt("Config", "MaxChannelNum", 99);
            SelectCanProtol = mIniParserHelper.ReadString("Config", "SelectCanProtol", "Default");
            SelectCanFDProtol = mIniParserHelper.ReadString("Config", "SelectCanFDProtol", "Default");
            SelectProtocol = mIniParserHelper.ReadString("Config", "SelectProtocol", "Default");

            SelectedSlave = mIniParserHelper.ReadString("Config", "SelectedSlave", "");
            PointPerPackage = mIniParserHelper.ReadInt("Config", "PointPerPackage", 10);
            InPutFM = mIniParserHelper.ReadString("Config", "InPutFM", "");
            SelectCommunicate = mIniParserHelper.ReadInt("Config", "SelectCommunicate", 0);
            SelectBaudRate = mIniParserHelper.ReadString("Config", "SelectBaudRate", "115200");
            SelectCanBaudRate = mIniParserHelper.ReadString("Config", "SelectCanBaudRate", "1Mbps");
            SelectCanFDNominalBaudRate= mIniParserHelper.ReadString("Config", "SelectCanFDNominalBaudRate", "1Mbps");
            SelectCanFDataBaudRate = mIniParserHelper.ReadString("Config", "SelectCanFDataBaudRate", "5Mbps");
            SelectParityBit = mIniParserHelper.ReadString("Config", "SelectParityBit", "None");
            SelectSB = mIniParserHelper.ReadString("Config", "SelectSB", "1");
            SelectDB = mIniParserHelper.ReadString("Config", "SelectDB", "8");
            SendframeID = mIniParserHelper.ReadString("Config", "SendframeID", "0x80");
            FxFyframeID = mIniParserHelper.ReadString("Config", "FxFyframeID", "0x291");

            FzMxframeID = mIniParserHelper.ReadString("Config", "FzMxframeID", "0x292");
            MyMzframeID = mIniParserHelper.ReadString("Config", "MyMzframeID", "0x293");
            CanFdSendframeID = mIniParserHelper.ReadString("Config", "CanFdSendframeID", "0x80");
            CanFdFxFyframeID = mIniParserHelper.ReadString("Config", "CanFdFxFyframeID", "0x291");
            CanFdFzMxframeID = mIniParserHelper.ReadString("Config", "CanFdFzMxframeID", "0x292");
            CanFdMyMzframeID = mIniParserHelper.ReadString("Config", "CanFdMyMzframeID", "0x293");
            SelectTypeNet = mIniParserHelper.ReadString("Config", "SelectTypeNet", "TCP Client");
            SelectTypeCAN = mIniParserHelper.ReadString("Config", "SelectTypeCAN", "USBCANFD_200U");

            SelectUnit = mIniParserHelper.ReadString("Config", "SelectUnit", "ENG");

            SelectedXmlFilePath = mIniParserHelper.ReadString("Config", "SelectedXmlFilePath", "");
            IsHexReceive = mIniParserHelper.ReadBool("Config", "IsHexReceive", false);
            IsHexSend = mIniParserHelper.ReadBool("Config", "IsHexSend", false);
            AutoSave = mIniParserHelper.ReadBool("Config", "AutoSave", false);
            // Not read from the ini file; always set to true on load.
            IsSet485SampRate = true;
            AutoSendTime = mIniParserHelper.ReadString("Config", "AutoSendTime", "100");
            SelectedAdapter = mIniParserHelper.ReadString("Config", "SelectedAdapter", "");
            SelectedNetworkCard = mIniParserHelper.ReadString("Config", "SelectedNetworkCard", "");
            SelectedCOM = mIniParserHelper.ReadString("Config", "SelectedCOM", "");
            SelectOpenFile = mIniParserHelper.ReadString("Config", "SelectOpenFile", "");
            SelectedIp = mIniParserHelper.ReadString("Config", "SelectedIp", "");
            // TargetIpList and FilePathList are stored '/'-separated, and empty pieces are
            // dropped. Entries are appended to the existing collections rather than replacing
            // them.
            string[] list = mIniParserHelper.ReadString("Config", "TargetIpList","").Split("/", StringSplitOptions.RemoveEmptyEntries);
            if (list.Length != 0)
            {
                foreach(string item in list)
                {
                    TargetHostList.Add(item);
                }
            }
            string[] openFileList = mIniParserHelper.ReadString("Config", "FilePathList", "").Split("/", StringSplitOptions.RemoveEmptyEntries);
            if (openFileList.Length != 0)
            {
                foreach (string item in openFileList)
                {
                    mOpenFileList.Add(item);
                }
            }
            // A remembered selected file is cleared when the list of opened files is empty.
            if(mOpenFileList.Count() == 0)
            {
                SelectOpenFile = "";
            }
            // Builds 98 checkbox entries. Every index divisible by 7 (7, 14, ... 98) is a "Row"
            // item and the rest are channels, giving 14 rows and CH1 to CH84. Each channel's state
            // comes from key CHn in section Default.
            int chanNum = 1;
            bool allChecked = true;
            for (int index = 1; index <= 98; index++)
            {
                if(index > 1 && index %7 == 0)
                {
                    var chanItem = new CheckBoxItem
                    {
                        DisplayName = "Row",
                        IsEnabled = true,
                        IsSelectRow = true,
                        CheckBoxIndex = index
                    };
                    // A Row item starts checked only if all six channels since the previous Row
                    // were checked. allChecked is then reset for the next group.
                    chanItem.IsChecked = allChecked;
                    CheckBoxItems.Add(chanItem);
                    allChecked = true;
                }
                else
                {
                    bool isChecked = mIniParserHelper.ReadBool("Default", $"CH{chanNum}", false);
                    if (!isChecked)
                    {
                        allChecked = false;
                    }

                    var chanItem = new CheckBoxItem
                    {
                        DisplayName = $"CH{chanNum}",
                        IsEnabled = true,
                        IsSelectRow = false,
                        ChannelIndex = chanNum,
                        CheckBoxIndex = index
                    };
                    chanItem.IsChecked = isChecked;
                    CheckBoxItems.Add(chanItem);
                    chanNum++;
                }
            }
            InitCheckBox = true;

            //读取载荷映射文件夹
            string xmlBinPath = AppDomain.CurrentDomain.BaseDirectory + @"xmlBin";
            // The xmlBin folder beside the executable is created if missing. Every .bin file in it
            // or its subfolders becomes an entry named by its file name without extension.
            if (!Directory.Exists(xmlBinPath))
            {
                Directory.CreateDirectory(xmlBinPath);
            }
            string[] fileEntries = Directory.GetFiles(xmlBinPath, "*.bin", SearchOption.AllDirectories);
            foreach (var fileEntry in fileEntries)
            {
                XmlBinModel tempModel = new XmlBinModel();
                //文件名字 不带后缀
                tempModel.FileName = Path.GetFileNameWithoutExtension(fileEntry);
                tempModel.FilePath = fileEntry;
                mShowXmlBinModelList.Add(tempModel);
            }
            // Selection: the first entry when no name is saved, otherwise the entry whose FileName
            // matches the saved name, falling back to the first. If several share that name, the
            // last match wins. With no .bin files, SelectXmlBin is left unchanged.
            string defLoadPath = mIniParserHelper.ReadString("Config", "SelectXmlBin", "");
            if (mShowXmlBinModelList.Count > 0)
            {
                if (string.IsNullOrEmpty(defLoadPath))
                {
                    SelectXmlBin = mShowXmlBinModelList[0];
                    return;    
                }
                bool existFlag = false;
                foreach (var fileEntry in mShowXmlBinModelList)
                {
                    if(defLoadPath == fileEntry.FileName)
                    {
                        SelectXmlBin = fileEntry;
                        existFlag = true;
                    }
                }
                if(!existFlag)
                {
                    SelectXmlBin = mShowXmlBinModelList[0];
                }
            }
        }
    }
