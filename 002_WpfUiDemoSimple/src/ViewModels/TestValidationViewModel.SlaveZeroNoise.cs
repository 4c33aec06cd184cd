/*
 * Three worker routines each record one slave's samples during a test and then summarise them per
 * channel. Each routine takes double arrays from that slave's concurrent queue in
 * mAutoTestDataQueue. When slaveInfo.aver is above 1 it collapses groups of samples into one
 * value. It writes numbered rows to timestamped text files under AutoSave, starting a new file
 * once a file reaches about 6 MB. When the shared mControlTestFlag goes false, it computes
 * per-channel statistics, writes a CSV, adds error entries to mErrorInfoList under _lockObj, and
 * finally sets the slave's mThreadStopFlag entry.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using Wpf.Ui.Demo.Simple.Common;
using Wpf.Ui.Demo.Simple.Models;
using sriModernUI;

namespace Wpf.Ui.Demo.Simple.ViewModels
{
    public partial class TestValidationViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Records one slave-level error entry with the slave's name and project. It takes _lockObj
        /// like every other add to mErrorInfoList in these routines, so concurrent workers do not
        /// corrupt the shared list.
        /// </summary>
        private void AddSlaveErrorInfo(SlaveInfo slaveInfo, string info)
        {
            ErrorInfo errorInfo = new ErrorInfo();
            errorInfo.Name = slaveInfo.Name;
            errorInfo.projectName = slaveInfo.projectName;
            errorInfo.info = info;
            lock (_lockObj)
            {
                mErrorInfoList.Add(errorInfo);
            }
        }

        /// <summary>
        /// Zero-check worker. It logs every saved row and tracks two per-channel conditions across
        /// the whole run: spikes inside a sliding window, and long monotonic or flat runs of pair
        /// means. It then writes mean, population standard deviation and peak-to-peak per channel
        /// to zero.csv. Unlike the other two workers, it drains the queue after the stop flag
        /// clears.
        /// </summary>
        private void DealSlaveZeroThreadFunction(object info)
        {
            // info must be a SlaveInfo; the as-cast yields null otherwise, and the next line would
            // throw.
            SlaveInfo slaveInfo = info as SlaveInfo;
            // Output goes under rootDir\Name\projectName; the CSV lands there, and the raw text
            // files go in its AutoSave subfolder.
            string directoryPath = slaveInfo.rootDir + "\\" + slaveInfo.Name + "\\" + slaveInfo.projectName;
            string autoSaveDirectory = directoryPath + "\\AutoSave";

            // 确保AutoSave目录存在
            if (!Directory.Exists(autoSaveDirectory))
            {
                Directory.CreateDirectory(autoSaveDirectory);
            }

            // These per-channel collections are declared outside the file loop, so averaging,
            // windows, flags and statistics carry on across file rotations and cover the whole
            // run.
            Dictionary<int, List<double>> mCH_Datas = new Dictionary<int, List<double>>();
            Dictionary<int, List<double>> mAverData = new Dictionary<int, List<double>>();
            // The group counter also survives rotation, so a group of slaveInfo.aver samples can
            // straddle two files.
            int mCount = 0;

            Dictionary<int, List<double>> mAverData2 = new Dictionary<int, List<double>>();
            // Abnormal and rise flags only ever move from false to true, so a single detection
            // anywhere in the run is reported at the end.
            Dictionary<int, bool> mAbnormalFlag = new Dictionary<int, bool>();
            Dictionary<int, List<double>> mAverData3 = new Dictionary<int, List<double>>();
            Dictionary<int, List<double>> mAverData4 = new Dictionary<int, List<double>>();

            Dictionary<int, bool> mKeepRiseFlag = new Dictionary<int, bool>();
            // Each pass opens one new file; a pass ends when the file hits the size limit or when
            // stopping, and the loop condition then decides whether another file is started.
            while (mControlTestFlag)
            {
                // The name has one-second resolution and StreamWriter(path) creates or overwrites
                // the file at that path.
                string filePath = autoSaveDirectory + "\\" + "iDASRD Channel Data " + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".txt";
                using (StreamWriter sw = new StreamWriter(filePath))
                {
                    // totalSize tracks bytes written to this file only and is compared against the
                    // 6 MB limit below.
                    long totalSize = 0;
                    string channelName = "";
                    // The header joins mChannelName entries with ';', one per entry of
                    // mChannalIndexList. For example, names A, B and C give "A;B;C".
                    for (int i = 0; i < mChannalIndexList.Count; i++)
                    {
                        channelName += mChannelName[i];
                        if (i < mChannalIndexList.Count - 1)
                        {
                            channelName += ";";
                        }
                    }
                    sw.WriteLine(channelName);

                    totalSize += System.Text.Encoding.UTF8.GetByteCount(channelName);
                    // NewLine.Length counts characters, which equals bytes for the ASCII line
                    // break.
                    totalSize += Environment.NewLine.Length;
                    sw.Flush();

                    // Row numbers restart at 0 in every new file.
                    int mIndex = 0;

                    while (true)
                    {
                        // Once stopping is requested, this routine keeps dequeuing until the queue
                        // is empty and only then leaves, so samples already queued still reach the
                        // file and statistics.
                        if (!mControlTestFlag)
                        {
                            if (mAutoTestDataQueue[slaveInfo.Com].IsEmpty)
                            {
                                sw.Flush();
                                break;
                            }
                        }


                        // An empty queue is polled every 1 ms rather than blocking.
                        if (mAutoTestDataQueue[slaveInfo.Com].IsEmpty)
                        {
                            System.Threading.Thread.Sleep(1);
                            continue;
                        }


                        // The dequeue can still fail after the emptiness check; the routine then
                        // retries after the same 1 ms pause.
                        if (!mAutoTestDataQueue[slaveInfo.Com].TryDequeue(out double[] datas))
                        {
                            System.Threading.Thread.Sleep(1);
                            continue;
                        }

                        bool isSave = true;
                        // Worked example with aver = 4: mCount goes 1, 2, 3, 0 on samples 1–4, so
                        // only sample 4, then 8, 12 and so on produce a row. The row value is the
                        // mean of the samples held since the last saved row, and the sample
                        // arriving at the save point itself is used only when nothing is held.
                        if (slaveInfo.aver > 1)
                        {
                            mCount = (mCount + 1) % slaveInfo.aver;
                            if (mCount != 0)
                            {
                                isSave = false; // 不是一组中的第一次，不保存 
                            }
                        }


                        if (isSave)
                        {
                            // A saved row starts as "index="; the loop below appends
                            // comma-separated channel values, e.g. "0=1.000000,2.500000".
                            channelName = mIndex.ToString() + "="; // 新的一行
                        }
                        for (int i = 0; i < datas.Length; i++)
                        {
                            // Channel state is created the first time an index appears, keyed by
                            // position in the sample array. All collections therefore share the
                            // same keys 0..n-1.
                            if (!mCH_Datas.ContainsKey(i))
                            {
                                mCH_Datas[i] = new List<double>();
                                mAverData[i] = new List<double>();
                                mAverData2[i] = new List<double>();
                                mAbnormalFlag[i] = false;
                                mAverData3[i] = new List<double>();
                                mKeepRiseFlag[i] = false;
                                mAverData4[i] = new List<double>();
                            }
                            // The channel value starts as the raw sample and is replaced by the
                            // group mean when earlier samples were held.
                            double aver = datas[i];
                            if (isSave)
                            {
                                // 计算平均值
                                if (mAverData[i].Count > 0)
                                {
                                    aver = mAverData[i].Average();
                                    mAverData[i].Clear();
                                }
                            }
                            else
                            {
                                // Held samples only feed the next mean; continue skips detection,
                                // statistics and row text for this channel.
                                mAverData[i].Add(datas[i]);
                                continue;
                            }
                            // The same saved value feeds the spike window (mAverData2) and the
                            // pair buffer used by the trend check (mAverData4).
                            mAverData2[i].Add(aver);
                            mAverData4[i].Add(aver);
                            //做跳变点，异常点检测
                            if (mAverData2[i].Count >= slaveInfo.thresholdCount)
                            {
                                // Channels 0–2 use slaveInfo.threshold and channels 3 and above
                                // use slaveInfo.thresholdLJ; both branches otherwise run the same
                                // check.
                                double temp = slaveInfo.threshold;
                                if (i > 2)
                                {
                                    temp = slaveInfo.thresholdLJ;

                                    // Windows whose max minus min is 0.5 or less are not examined.
                                    // For example, values between 1.0 and 1.4 (range 0.4) never
                                    // reach DetectSpikesByStdDev.
                                    if (mAverData2[i].Max() - mAverData2[i].Min() > 0.5)
                                    {
                                        var r = DetectSpikesByStdDev(mAverData2[i], temp);
                                        if (r.Count > 0)
                                        {
                                            // Any non-empty result from DetectSpikesByStdDev
                                            // latches the channel as abnormal for the rest of the
                                            // run.
                                            mAbnormalFlag[i] = true;
                                        }
                                    }
                                }
                                else
                                {
                                    if (mAverData2[i].Max() - mAverData2[i].Min() > 0.5)
                                    {
                                        var r = DetectSpikesByStdDev(mAverData2[i], temp);
                                        if (r.Count > 0)
                                        {
                                            mAbnormalFlag[i] = true;
                                        }
                                    }
                                }
                                // Dropping the oldest value leaves thresholdCount − 1 entries, so
                                // each new saved value is checked in a window of exactly
                                // thresholdCount values.
                                mAverData2[i].RemoveAt(0);
                            }
                            //无输入
                            if (mAverData4[i].Count >= 2)
                            {
                                // Saved values are taken in pairs; each pair's mean becomes one
                                // entry of mAverData3, so mAverData3 grows once per two saved
                                // rows.
                                double maver = mAverData4[i].Average();
                                mAverData3[i].Add(maver);
                                // The trend window holds testSampRate × 1.5 pair means. With
                                // testSampRate = 100, it fills after 150 means, which is 300 saved
                                // rows.
                                if (mAverData3[i].Count >= slaveInfo.testSampRate * 1.5)
                                {
                                    // If any of IsStrictlyIncreasing, IsNonDecreasing or IsEqual
                                    // reports true for the full window, the channel is latched;
                                    // the oldest mean is then dropped so the window slides by one.
                                    if (IsStrictlyIncreasing(mAverData3[i]) || IsNonDecreasing(mAverData3[i]) || IsEqual(mAverData3[i]))
                                    {
                                        mKeepRiseFlag[i] = true;
                                    }
                                    mAverData3[i].RemoveAt(0);
                                }
                                mAverData4[i].Clear();
                            }

                            // Every saved value is kept here for the end-of-run mean, deviation
                            // and peak-to-peak.
                            mCH_Datas[i].Add(aver);

                            // F6 fixes six decimals in the text row, e.g. 0.1234567 becomes
                            // 0.123457.
                            channelName += aver.ToString("F6");

                            if (i < datas.Length - 1)
                            {
                                channelName += ",";
                            }
                        }

                        if (isSave)
                        {
                            mIndex++;
                            // 将日志信息写入文件
                            sw.WriteLine(channelName);
                            // The row's size is counted in UTF-8 bytes, including the line break,
                            // to match what the writer produces.
                            totalSize += System.Text.Encoding.UTF8.GetByteCount(channelName + Environment.NewLine);
                            sw.Flush();

                            //文件大小达到阈值，结束
                            if (totalSize >= 6 * 1024 * 1024)
                            {
                                // Reaching 6 × 1024 × 1024 = 6291456 bytes ends this file. If
                                // stopping was already requested, the outer loop does not start
                                // another file, so any samples still queued are left unread.
                                break;
                            }
                        }
                    }
                }
            }


            // 保存统计信息
            string calcRes = "";
            try
            {
                // mCH_Datas is empty only when no sample was ever dequeued; that case yields a
                // single "No data" entry instead of statistics.
                if (mCH_Datas.Count > 0)
                {
                    // Indexing by position works because channel keys were created contiguously
                    // from 0, and every flag dictionary has the same keys.
                    for (int i = 0; i < mCH_Datas.Count; i++)
                    {
                        // The trend and spike conditions are reported separately, so one channel
                        // can add two error entries, named slave name plus "_" plus channel name.
                        if (mKeepRiseFlag[i])
                        {
                            var em = new ErrorInfo();
                            em.Name = slaveInfo.Name + "_" + mChannelName[i];
                            em.projectName = slaveInfo.projectName;
                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CN)
                                em.info = "数据3秒内持续不变/变大/变小";
                            else
                                em.info = "Data anomaly";
                            lock (_lockObj)
                            {
                                mErrorInfoList.Add(em);
                            }
                        }
                        if (mAbnormalFlag[i])  //单ch
                        {
                            var em = new ErrorInfo();
                            em.Name = slaveInfo.Name + "_" + mChannelName[i];
                            em.projectName = slaveInfo.projectName;
                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CN)
                                em.info = "存在有跳变点";
                            else
                                em.info = "There are jump points";
                            lock (_lockObj)
                            {
                                mErrorInfoList.Add(em);
                            }
                        }
                        // A channel can exist with no saved values when its only samples were held
                        // for averaging; such a channel adds nothing to calcRes.
                        if (mCH_Datas[i].Count > 0)
                        {
                            CalcDataModel data = new CalcDataModel();
                            data.Name = mChannelName[i];
                            double avg = mCH_Datas[i].Average();
                            // Population standard deviation is computed by
                            // CalculatePopulationStdDev from the saved values and their mean.
                            double stdDev = CalculatePopulationStdDev(mCH_Datas[i].ToArray(), avg);
                            data.AverageValue = avg.ToString("F6");
                            data.StandardDeviation = stdDev.ToString("F6");
                            data.PeakToPeak = (mCH_Datas[i].Max() - mCH_Datas[i].Min()).ToString("F6");

                            // Each channel adds "name,mean,stddev,peak-to-peak" to calcRes, with
                            // ';' between channels. For example:
                            // "A,1.000000,0.010000,0.040000;B,...".
                            calcRes += data.Name + "," + data.AverageValue + "," + data.StandardDeviation + "," + data.PeakToPeak;
                            if (i < mCH_Datas.Count - 1)
                            {
                                calcRes += ";";
                            }
                        }
                    }
                }
                else //没有数据
                {
                    // The no-data entry names the slave, not a channel.
                    var em = new ErrorInfo();
                    em.Name = slaveInfo.Name;
                    em.projectName = slaveInfo.projectName;
                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CN)
                        em.info = "没有数据";
                    else
                        em.info = "No data";
                    lock (_lockObj)
                    {
                        mErrorInfoList.Add(em);
                    }
                }
            }
            catch (Exception ex)
            {
            }

            // 将统计信息保存到CSV文件
            string csvFilePath = directoryPath + "\\" + "zero.csv";
            try
            {
                // Opening with StreamWriter(path) replaces any zero.csv left by an earlier run in
                // the same project folder.
                using (StreamWriter sw = new StreamWriter(csvFilePath))
                {
                    // 添加CSV表头
                    string header = "名称,平均值,标准差,差值";
                    sw.WriteLine(header);
                    // RemoveEmptyEntries drops the empty piece left when a skipped empty channel
                    // followed a trailing ';', so no blank CSV lines appear.
                    var rl = calcRes.Split(';', StringSplitOptions.RemoveEmptyEntries);
                    foreach (string str in rl)
                    {
                        sw.WriteLine(str);
                    }

                    sw.Flush();
                }
            }
            catch (Exception ex)
            {
                // A failure to write zero.csv is reported as a slave-level error carrying the
                // exception's message.
                AddSlaveErrorInfo(slaveInfo, ex.Message);
            }
            // Set last, after the CSV attempt and all error entries, so whoever checks
            // mThreadStopFlag sees a finished run.
            mThreadStopFlag[slaveInfo.Com] = true;
        }

        /// <summary>
        /// Noise worker. It uses the same queue handling, grouping and file rotation as the zero
        /// worker, but performs no spike or trend detection. It reports peak-to-peak and a value
        /// derived from it per channel in noise.csv.
        /// </summary>
        private void DealSlaveNoiseThreadFunction(object info)
        {
            SlaveInfo slaveInfo = info as SlaveInfo;
            string directoryPath = slaveInfo.rootDir + "\\" + slaveInfo.Name + "\\" + slaveInfo.projectName;
            string autoSaveDirectory = directoryPath + "\\AutoSave";

            // 确保AutoSave目录存在
            if (!Directory.Exists(autoSaveDirectory))
            {
                Directory.CreateDirectory(autoSaveDirectory);
            }

            // Only the row values and the averaging buffers are kept per channel here; there are
            // no flags.
            Dictionary<int, List<double>> mCH_Datas = new Dictionary<int, List<double>>();
            Dictionary<int, List<double>> mAverData = new Dictionary<int, List<double>>();
            int mCount = 0;
            while (mControlTestFlag)
            {
                string filePath = autoSaveDirectory + "\\" + "iDASRD Channel Data " + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".txt";
                using (StreamWriter sw = new StreamWriter(filePath))
                {
                    long totalSize = 0;
                    string channelName = "";
                    for (int i = 0; i < mChannalIndexList.Count; i++)
                    {
                        channelName += mChannelName[i];
                        if (i < mChannalIndexList.Count - 1)
                        {
                            channelName += ";";
                        }
                    }
                    sw.WriteLine(channelName);

                    totalSize += System.Text.Encoding.UTF8.GetByteCount(channelName);
                    totalSize += Environment.NewLine.Length;
                    sw.Flush();

                    int mIndex = 0;

                    while (true)
                    {
                        // This worker stops at once when the flag clears, without draining the
                        // queue first, so samples still queued are not logged or counted.
                        if (!mControlTestFlag)
                        {
                            sw.Flush();
                            break;
                        }


                        if (mAutoTestDataQueue[slaveInfo.Com].IsEmpty)
                        {
                            System.Threading.Thread.Sleep(1);
                            continue;
                        }


                        if (!mAutoTestDataQueue[slaveInfo.Com].TryDequeue(out double[] datas))
                        {
                            System.Threading.Thread.Sleep(1);
                            continue;
                        }

                        bool isSave = true;
                        // Grouping works as in the zero worker: with aver = 4, rows come on
                        // samples 4, 8, 12 and so on, each from the held samples' mean.
                        if (slaveInfo.aver > 1)
                        {
                            mCount = (mCount + 1) % slaveInfo.aver;
                            if (mCount != 0)
                            {
                                isSave = false; // 不是一组中的第一次，不保存 
                            }
                        }


                        if (isSave)
                        {
                            channelName = mIndex.ToString() + "="; // 新的一行
                        }
                        for (int i = 0; i < datas.Length; i++)
                        {
                            if (!mCH_Datas.ContainsKey(i))
                            {
                                mCH_Datas[i] = new List<double>();
                                mAverData[i] = new List<double>();
                            }
                            double aver = datas[i];
                            if (isSave)
                            {
                                // 计算平均值
                                if (mAverData[i].Count > 0)
                                {
                                    aver = mAverData[i].Average();
                                    mAverData[i].Clear();
                                }
                            }
                            else
                            {
                                mAverData[i].Add(datas[i]);
                                continue;
                            }

                            // Each saved value is retained for the peak-to-peak at the end of the
                            // run.
                            mCH_Datas[i].Add(aver);

                            channelName += aver.ToString("F6");

                            if (i < datas.Length - 1)
                            {
                                channelName += ",";
                            }
                        }

                        if (isSave)
                        {
                            mIndex++;
                            // 将日志信息写入文件
                            sw.WriteLine(channelName);
                            totalSize += System.Text.Encoding.UTF8.GetByteCount(channelName + Environment.NewLine);
                            sw.Flush();

                            //文件大小达到阈值，结束
                            if (totalSize >= 6 * 1024 * 1024)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            // 保存统计信息
            string calcRes = "";
            try
            {
                if (mCH_Datas.Count > 0)
                {
                    for (int i = 0; i < mCH_Datas.Count; i++)
                    {
                        if (mCH_Datas[i].Count > 0)
                        {
                            CalcDataModel data = new CalcDataModel();
                            data.Name = mChannelName[i];
                            // Peak-to-peak spans all saved values of the run, across every file.
                            double peakv = mCH_Datas[i].Max() - mCH_Datas[i].Min();
                            // The Rms column is peak-to-peak divided by 6.6. For example, a
                            // peak-to-peak of 0.033 gives 0.005.
                            double rmsv = peakv / 6.6;
                            
                            data.PeakToPeak = peakv.ToString("F6");
                            data.Rms = rmsv.ToString("F6");
                            calcRes += data.Name + "," + data.PeakToPeak + "," + data.Rms;

                            // Separators follow the same rule as zero.csv, and the split below
                            // removes any resulting empty piece.
                            if (i < mCH_Datas.Count - 1)
                            {
                                calcRes += ";";
                            }
                        }
                    }
                }
                else //没有数据
                {
                    var em = new ErrorInfo();
                    em.Name = slaveInfo.Name;
                    em.projectName = slaveInfo.projectName;
                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CN)
                        em.info = "没有数据";
                    else
                        em.info = "No data";
                    lock (_lockObj)
                    {
                        mErrorInfoList.Add(em);
                    }
                }
            }
            catch (Exception ex)
            {
            }

            // 将统计信息保存到CSV文件
            string csvFilePath = directoryPath + "\\" + "noise.csv";
            try
            {
                // The noise.csv header has three columns, matching the name, peak-to-peak and Rms
                // pieces in calcRes.
                using (StreamWriter sw = new StreamWriter(csvFilePath))
                {
                    // 添加CSV表头
                    string header = "名称,峰峰值,Rms";
                    sw.WriteLine(header);
                    var rl = calcRes.Split(';', StringSplitOptions.RemoveEmptyEntries);
                    foreach (string str in rl)
                    {
                        sw.WriteLine(str);
                    }

                    sw.Flush();
                }
            }
            catch (Exception ex)
            {
            }
            // Marks this slave's worker as finished after the CSV attempt.
            mThreadStopFlag[slaveInfo.Com] = true;
        }

        /// <summary>
        /// Keep-loading worker. It matches the zero worker in grouping, spike window and
        /// statistics, with three differences: its trend window is half of testSampRate, it stops
        /// without draining the queue, and it reports at most one error per channel, trend taking
        /// precedence over spikes. Its results go to KeepLoading.csv.
        /// </summary>
        private void DealKeepLoadingThreadFunction(object info)
        {
            SlaveInfo slaveInfo = info as SlaveInfo;
            string directoryPath = slaveInfo.rootDir + "\\" + slaveInfo.Name + "\\" + slaveInfo.projectName;
            string autoSaveDirectory = directoryPath + "\\AutoSave";

            // 确保AutoSave目录存在
            if (!Directory.Exists(autoSaveDirectory))
            {
                Directory.CreateDirectory(autoSaveDirectory);
            }

            Dictionary<int, List<double>> mCH_Datas = new Dictionary<int, List<double>>();
            Dictionary<int, List<double>> mAverData = new Dictionary<int, List<double>>();
            int mCount = 0;

            // These collections are created per channel exactly as in the zero worker, and their
            // flags also latch for the whole run.
            Dictionary<int, List<double>> mAverData2 = new Dictionary<int, List<double>>();
            Dictionary<int, bool> mAbnormalFlag = new Dictionary<int, bool>();
            Dictionary<int, List<double>> mAverData3 = new Dictionary<int, List<double>>();

            Dictionary<int, bool> mKeepRiseFlag = new Dictionary<int, bool>();
            Dictionary<int, List<double>> mAverData4 = new Dictionary<int, List<double>>();
            while (mControlTestFlag)
            {
                string filePath = autoSaveDirectory + "\\" + "iDASRD Channel Data " + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".txt";
                using (StreamWriter sw = new StreamWriter(filePath))
                {
                    long totalSize = 0;
                    string channelName = "";
                    for (int i = 0; i < mChannalIndexList.Count; i++)
                    {
                        channelName += mChannelName[i];
                        if (i < mChannalIndexList.Count - 1)
                        {
                            channelName += ";";
                        }
                    }
                    sw.WriteLine(channelName);

                    totalSize += System.Text.Encoding.UTF8.GetByteCount(channelName);
                    totalSize += Environment.NewLine.Length;
                    sw.Flush();

                    int mIndex = 0;

                    while (true)
                    {
                        // As in the noise worker, the stop request is honoured immediately, and
                        // any samples still queued are not processed.
                        if (!mControlTestFlag)
                        {
                            sw.Flush();
                            break;
                        }


                        if (mAutoTestDataQueue[slaveInfo.Com].IsEmpty)
                        {
                            System.Threading.Thread.Sleep(1);
                            continue;
                        }


                        if (!mAutoTestDataQueue[slaveInfo.Com].TryDequeue(out double[] datas))
                        {
                            System.Threading.Thread.Sleep(1);
                            continue;
                        }

                        bool isSave = true;
                        if (slaveInfo.aver > 1)
                        {
                            mCount = (mCount + 1) % slaveInfo.aver;
                            if (mCount != 0)
                            {
                                isSave = false; // 不是一组中的第一次，不保存 
                            }
                        }


                        if (isSave)
                        {
                            channelName = mIndex.ToString() + "="; // 新的一行
                        }
                        for (int i = 0; i < datas.Length; i++)
                        {
                            if (!mCH_Datas.ContainsKey(i))
                            {
                                mCH_Datas[i] = new List<double>();
                                mAverData[i] = new List<double>();
                                mAverData2[i] = new List<double>();
                                mAbnormalFlag[i] = false;
                                mAverData3[i] = new List<double>();
                                mKeepRiseFlag[i] = false;
                                mAverData4[i] = new List<double>();
                            }
                            double aver = datas[i];
                            if (isSave)
                            {
                                // 计算平均值
                                if (mAverData[i].Count > 0)
                                {
                                    aver = mAverData[i].Average();
                                    mAverData[i].Clear();
                                }
                            }
                            else
                            {
                                mAverData[i].Add(datas[i]);
                                continue;
                            }
                            mAverData2[i].Add(aver);
                            mAverData4[i].Add(aver);
                            //做跳变点，异常点检测
                            if (mAverData2[i].Count >= slaveInfo.thresholdCount)
                            {
                                // Channels 0–2 compare against threshold and channels 3 and above
                                // against thresholdLJ, each gated by the same 0.5 range test
                                // before DetectSpikesByStdDev.
                                double temp = slaveInfo.threshold;
                                if (i > 2)
                                {
                                    temp = slaveInfo.thresholdLJ;

                                    if (mAverData2[i].Max() - mAverData2[i].Min() > 0.5)
                                    {
                                        var r = DetectSpikesByStdDev(mAverData2[i], temp);
                                        if (r.Count > 0)
                                        {
                                            mAbnormalFlag[i] = true;
                                        }
                                    }
                                }
                                else
                                {
                                    if (mAverData2[i].Max() - mAverData2[i].Min() > 0.5)
                                    {
                                        var r = DetectSpikesByStdDev(mAverData2[i], temp);
                                        if (r.Count > 0)
                                        {
                                            mAbnormalFlag[i] = true;
                                        }
                                    }
                                }
                                mAverData2[i].RemoveAt(0);
                            }
                            //无输入
                            if (mAverData4[i].Count >= 2)
                            {
                                double maver = mAverData4[i].Average();
                                mAverData3[i].Add(maver);
                                // The trend window here is testSampRate / 2 pair means, a third of
                                // the zero worker's window. For example, with 100 it is 50 means,
                                // i.e. 100 saved rows.
                                if (mAverData3[i].Count >= slaveInfo.testSampRate / 2)
                                {
                                    if (IsStrictlyIncreasing(mAverData3[i]) || IsNonDecreasing(mAverData3[i]) || IsEqual(mAverData3[i]))
                                    {
                                        mKeepRiseFlag[i] = true;
                                    }
                                    mAverData3[i].RemoveAt(0);
                                }
                                mAverData4[i].Clear();
                            }

                            mCH_Datas[i].Add(aver);

                            channelName += aver.ToString("F6");

                            if (i < datas.Length - 1)
                            {
                                channelName += ",";
                            }
                        }

                        if (isSave)
                        {
                            mIndex++;
                            // 将日志信息写入文件
                            sw.WriteLine(channelName);
                            totalSize += System.Text.Encoding.UTF8.GetByteCount(channelName + Environment.NewLine);
                            sw.Flush();

                            //文件大小达到阈值，结束
                            if (totalSize >= 6 * 1024 * 1024)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            // 保存统计信息
            string calcRes = "";
            try
            {
                if (mCH_Datas.Count > 0)
                {
                    for (int i = 0; i < mCH_Datas.Count; i++)
                    {
                        // Because the spike report is an else-if, a channel flagged for a trend
                        // never also reports jump points, so each channel adds at most one error
                        // entry.
                        if (mKeepRiseFlag[i])
                        {
                            var em = new ErrorInfo();
                            em.Name = slaveInfo.Name + "_" + mChannelName[i];
                            em.projectName = slaveInfo.projectName;
                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CN)
                                em.info = "数据异常";
                            else
                                em.info = "Data anomaly";
                            lock (_lockObj)
                            {
                                mErrorInfoList.Add(em);
                            }
                        }
                        else if (mAbnormalFlag[i])  //单ch，只报一次错
                        {
                            var em = new ErrorInfo();
                            em.Name = slaveInfo.Name + "_" + mChannelName[i];
                            em.projectName = slaveInfo.projectName;
                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CN)
                                em.info = "存在有跳变点";
                            else
                                em.info = "There are jump points";
                            lock (_lockObj)
                            {
                                mErrorInfoList.Add(em);
                            }
                        }


                        // The statistics row has the same layout as zero.csv: name, mean,
                        // population standard deviation and peak-to-peak.
                        if (mCH_Datas[i].Count > 0)
                        {
                            CalcDataModel data = new CalcDataModel();
                            data.Name = mChannelName[i];
                            double avg = mCH_Datas[i].Average();
                            double stdDev = CalculatePopulationStdDev(mCH_Datas[i].ToArray(), avg);
                            data.AverageValue = avg.ToString("F6");
                            data.StandardDeviation = stdDev.ToString("F6");
                            data.PeakToPeak = (mCH_Datas[i].Max() - mCH_Datas[i].Min()).ToString("F6");

                            calcRes += data.Name + "," + data.AverageValue + "," + data.StandardDeviation + "," + data.PeakToPeak;
                            if (i < mCH_Datas.Count - 1)
                            {
                                calcRes += ";";
                            }
                        }
                    }
                }
                else //没有数据
                {
                    var em = new ErrorInfo();
                    em.Name = slaveInfo.Name;
                    em.projectName = slaveInfo.projectName;
                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CN)
                        em.info = "没有数据";
                    else
                        em.info = "No data";
                    lock (_lockObj)
                    {
                        mErrorInfoList.Add(em);
                    }
                }
            }
            catch (Exception ex)
            {
            }

            // 将统计信息保存到CSV文件
            string csvFilePath = directoryPath + "\\" + "KeepLoading.csv";
            try
            {
                // KeepLoading.csv is overwritten on each run and uses the same header as zero.csv.
                using (StreamWriter sw = new StreamWriter(csvFilePath))
                {
                    // 添加CSV表头
                    string header = "名称,平均值,标准差,差值";
                    sw.WriteLine(header);
                    var rl = calcRes.Split(';', StringSplitOptions.RemoveEmptyEntries);
                    foreach (string str in rl)
                    {
                        sw.WriteLine(str);
                    }
                    sw.Flush();
                }
            }
            catch (Exception ex)
            {
            }
            // The finished flag is set after the CSV attempt, matching the other two workers.
            mThreadStopFlag[slaveInfo.Com] = true;
        }
    }
}
