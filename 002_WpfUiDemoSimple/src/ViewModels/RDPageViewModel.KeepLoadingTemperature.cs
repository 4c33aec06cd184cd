/*
 * Runs the worker threads of a test for one slave, found by its Id. Two workers drain the slave's
 * sample queue into rolling text logs while tracking spike and trend flags for each channel. When
 * the test ends they write a CSV summary and report anomalies. A third worker watches a
 * temperature sensor and clears the shared mTestFlag when the reading leaves its range or the
 * sensor drops, which ends the logging loops as well. Logging workers label channels by position
 * in mRealDataList, add findings to mErrorInfoList under _lockObj, and set mThreadStopFlag for
 * their slave when done.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using Wpf.Ui.Demo.Simple.Models;
using DataGrid = System.Windows.Controls.DataGrid;
using Wpf.Ui.Demo.Simple.Views.Pages;
using Wpf.Ui.Demo.Simple.Common;
using System.Reflection.PortableExecutable;
using sriModernUI;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.IO.Ports;
using static Wpf.Ui.Demo.Simple.ViewModels.ConfigTestConmunicateViewModel;
using ClosedXML;
using System.Windows.Threading;
using System.Data.SqlTypes;
using System.Runtime.InteropServices.ComTypes;
using Application = System.Windows.Application;
using static System.Resources.ResXFileRef;
using Wpf.Ui.Demo.Simple.Views.Control;

namespace Wpf.Ui.Demo.Simple.ViewModels
{
    public partial class RDPageViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// 扫描异常数据--处理线程
        /// </summary>
        /// <param name="info"></param>
        private void DealKeepLoadingThreadFunction(object info)
        {
            // The thread argument must be a SlaveInfo; any other object leaves sInfo null and the
            // path building below throws before any file is made.
            var sInfo = info as SlaveInfo;
            //主目录 + \001 + \项目名称
            string baseDir = sInfo.rootDir + "\\" + sInfo.Name + "\\" + sInfo.projectName;
            //主目录 + \001 + \项目名称 + \AutoSave
            string saveDir = baseDir + "\\AutoSave";
            // Logs go to rootDir\Name\projectName\AutoSave, created on first use; the summary CSV
            // later goes one level up, in baseDir.
            if (!Directory.Exists(saveDir))
            {
                Directory.CreateDirectory(saveDir);
            }
            // Channel state is keyed by channel index from 0 and declared outside both loops, so
            // flags and statistics carry over when the log rolls to a new file. channelDatas holds
            // a sliding window of up to 10 pair-averages for the trend check.
            var channelDatas = new Dictionary<int, List<double>>();
            // Raw readings of skipped samples, averaged into the next written sample and then
            // cleared.
            var channelN = new Dictionary<int, List<double>>();
            int skipInput = 0;
            // Sliding window of written values for the spike check, never longer than
            // thresholdCount.
            var channelValue = new Dictionary<int, List<double>>();
            // Latched spike flag: once set to true it stays true for the rest of the run.
            var channelJump = new Dictionary<int, bool>();
            // Every written value of each channel, kept for the final average, deviation and
            // peak-to-peak.
            var channelValue1 = new Dictionary<int, List<double>>();
            // Collects written values two at a time; each full pair becomes one entry in
            // channelDatas.
            var channelDatas11 = new Dictionary<int, List<double>>();
            // Latched trend flag, set when the 10-average window passes any of the three ordering
            // checks; the report prefers it over the spike flag.
            var channelDatas22 = new Dictionary<int, bool>();
            // Each pass opens a new log file; a pass ends when the file reaches the size limit or
            // mTestFlag goes false.
            while (mTestFlag)
            {
                // File names carry the time to the second, so each rollover normally starts a new
                // file.
                using (StreamWriter writer = new StreamWriter(saveDir + "\\iDASRD" + " Channel Data " + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".txt"))
                {
                    long current_file_size = 0;
                    string headerLine = "";
                    // The header joins channel names from mRealDataList with ';', while data lines
                    // separate values with ','.
                    int count1 = mRealDataList.Count();
                    for (int k = 0; k < count1; k++)
                    {
                        headerLine += mRealDataList[k].CheckBoxContent;
                        if (k < count1 - 1)
                        {
                            headerLine += ";";
                        }
                    }
                    writer.WriteLine(headerLine);
                    // The running size counts UTF-8 bytes plus the newline characters, which
                    // equals the bytes written when the line ending is ASCII.
                    current_file_size += Encoding.UTF8.GetByteCount(headerLine) + Environment.NewLine.Length;
                    writer.Flush();
                    long n = 0;
                    // Reads one sample array per pass and sleeps 1 ms when nothing is queued, so
                    // the thread does not spin.
                    while (mTestFlag)
                    {
                        if (mTestFlag == false)
                        {
                            writer.Flush();
                            break;
                        }

                        if (mAutoTestDataQueue[sInfo.Id].IsEmpty)
                        {
                            Thread.Sleep(1);
                            continue;
                        }
                        // TryDequeue can still fail after the emptiness check, so that case waits
                        // and retries the same way.
                        if (!mAutoTestDataQueue[sInfo.Id].TryDequeue(out var result))
                        {
                            Thread.Sleep(1);
                            continue;
                        }
                        bool writeFlag = true;
                        // With SkipInput N above 1, only every Nth sample writes a line. For N = 3
                        // the counter runs 1, 2, 0: samples 1 and 2 are buffered and sample 3
                        // writes. SkipInput 0 or 1 writes every sample, and the guard keeps the
                        // modulo from dividing by zero.
                        if (SkipInput > 1)
                        {
                            skipInput = (skipInput + 1) % (SkipInput);
                            if (skipInput != 0)
                            {
                                writeFlag = false;
                            }
                        }
                        // Only a written sample starts a new line, reusing headerLine with the
                        // running line number n as prefix; skipped samples leave it untouched.
                        if (writeFlag)
                        {
                            headerLine = n.ToString() + "=";
                        }
                        // The array length sets the channel count; a channel seen for the first
                        // time gets fresh state here.
                        for (int i = 0; i < result.Length; i++)
                        {
                            if (!channelDatas.ContainsKey(i))
                            {
                                channelDatas[i] = new List<double>();
                                channelN[i] = new List<double>();
                                channelValue[i] = new List<double>();
                                channelJump[i] = false;
                                channelValue1[i] = new List<double>();
                                channelDatas22[i] = false;
                                channelDatas11[i] = new List<double>();
                            }
                            double temp_result = result[i];
                            // With readings buffered, the written value is their average. For
                            // SkipInput 3 that is the mean of samples 1 and 2, and sample 3's own
                            // reading is not used. With nothing buffered, the raw reading stands.
                            if (writeFlag)//取平均值
                            {
                                if (channelN[i].Count > 0)
                                {
                                    temp_result = channelN[i].Average();
                                    channelN[i].Clear();
                                }
                            }
                            else//累加求平均
                            {
                                // Skipped samples only buffer their reading and take no part in
                                // the spike, trend or statistics steps below.
                                channelN[i].Add(result[i]);
                                continue;
                            }
                            channelValue[i].Add(temp_result);
                            channelDatas11[i].Add(temp_result);
                            // The spike check runs once the window holds thresholdCount values.
                            // With thresholdCount 5, the fifth written value checks values 1-5 and
                            // the window drops to 4; the sixth then checks values 2-6.
                            if (channelValue[i].Count >= sInfo.thresholdCount)
                            {
                                //误差阈值---当超过标准差的绝对值s的数据点会被认为是异常数据
                                double threshold = sInfo.threshold;
                                // Channels 0 to 2 use threshold; every later channel uses
                                // thresholdLJ.
                                if (i > 2)
                                {
                                    threshold = sInfo.thresholdLJ;
                                }
                                // A window whose range is 0.5 or less is never tested, so small
                                // wiggles cannot set the flag whatever the threshold.
                                if (channelValue[i].Max() - channelValue[i].Min() > 0.5)
                                {
                                    if (DetectSpikesByStdDev(channelValue[i], threshold).Count > 0)
                                    {
                                        channelJump[i] = true;
                                    }
                                }
                                // Dropping the oldest value slides the window by one for each
                                // written sample.
                                channelValue[i].RemoveAt(0);
                            }

                            // Every two written values give one average. Ten averages need 20
                            // written values, so the first trend check comes at the 20th written
                            // value and then after every second one.
                            if (channelDatas11[i].Count >= 2)
                            {
                                channelDatas[i].Add(channelDatas11[i].Average());
                                if (channelDatas[i].Count >= 10)
                                {
                                    if (IsStrictlyIncreasing(channelDatas[i]) || IsNonDecreasing(channelDatas[i]) || IsEqual(channelDatas[i]))
                                    {
                                        channelDatas22[i] = true;
                                    }
                                    // Removing the oldest average holds the window at 9 between
                                    // checks, so each new average triggers a check.
                                    channelDatas[i].RemoveAt(0);
                                }
                                channelDatas11[i].Clear();
                            }
                            // Kept before formatting so the summary sees exactly the values that
                            // were logged.
                            channelValue1[i].Add(temp_result);
                            // Log precision here depends only on SelectUnit: whole numbers for AD
                            // Count, six decimals otherwise. The CSV summary also needs the
                            // Default protocol before it uses whole numbers.
                            if (SelectUnit == "AD Count")
                            {
                                headerLine += temp_result.ToString("F0");
                                if (i < result.Length - 1)
                                {
                                    headerLine += ",";
                                }
                            }
                            else
                            {
                                headerLine += temp_result.ToString("F6");
                                if (i < result.Length - 1)
                                {
                                    headerLine += ",";
                                }
                            }
                        }

                        if (writeFlag)
                        {
                            n += 1;
                            writer.WriteLine(headerLine);
                            current_file_size += Encoding.UTF8.GetByteCount(headerLine) + Environment.NewLine.Length;
                            writer.Flush();
                            // At 6,291,456 bytes the inner loop ends and the using block closes
                            // the file. The outer loop then opens the next file if the test is
                            // still running.
                            if (current_file_size >= 6 * 1024 * 1024)//6MB
                            {
                                break;
                            }
                        }
                    }
                }
            }
            // Summary records are joined with ';' here and split again when the CSV is written.
            string saveText = "";
            try
            {
                // Keys exist once any sample was dequeued, even a skipped one. An empty dictionary
                // means the slave sent nothing and yields a single No data entry.
                if (channelValue1.Count() > 0)
                {
                    // Keys run from 0 to Count-1 without gaps because the channel loop added them
                    // in order, so i indexes every dictionary. It also indexes mRealDataList,
                    // which must have at least as many entries as there are channels.
                    for (int i = 0; i < channelValue1.Count(); i++)
                    {
                        // A channel gets at most one error. When both flags are set, the trend
                        // flag is reported in place of the spike flag.
                        if (channelDatas22[i])
                        {
                            ErrorInfo errorInfo = new ErrorInfo();
                            errorInfo.Name = sInfo.Name + "_" + mRealDataList[i].CheckBoxContent;
                            errorInfo.projectName = sInfo.projectName;
                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CH)
                            {
                                errorInfo.info = "数据异常";
                            }
                            else
                            {
                                errorInfo.info = "Data anomaly";
                            }
                            // mErrorInfoList is shared with other threads, hence the lock around
                            // each Add.
                            lock (_lockObj)
                            {
                                mErrorInfoList.Add(errorInfo);
                            }
                        }
                        else if (channelJump[i])
                        {
                            ErrorInfo errorInfo = new ErrorInfo();
                            errorInfo.Name = sInfo.Name + "_" + mRealDataList[i].CheckBoxContent;
                            errorInfo.projectName = sInfo.projectName;
                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CH)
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

                        // A channel whose samples were all skipped has an empty list and gets no
                        // summary record.
                        if (channelValue1[i].Count > 0)
                        {
                            CalcDataModel calcDataModel = new CalcDataModel();
                            calcDataModel.Name = mRealDataList[i].CheckBoxContent;
                            var average = channelValue1[i].Average();
                            // The mean is computed once and passed in, together with a copy of the
                            // values.
                            var StdDev = CalculatePopulationStdDev(channelValue1[i].ToArray(), average);
                            if (SelectProtocol == "Default" && SelectUnit == "AD Count")
                            {
                                calcDataModel.AverageValue = average.ToString("F0");
                                calcDataModel.StandardDeviation = StdDev.ToString("F0");
                                calcDataModel.PeakToPeak = (channelValue1[i].Max() - channelValue1[i].Min()).ToString("F0");
                            }
                            else
                            {
                                calcDataModel.AverageValue = average.ToString("F6");
                                calcDataModel.StandardDeviation = StdDev.ToString("F6");
                                calcDataModel.PeakToPeak = (channelValue1[i].Max() - channelValue1[i].Min()).ToString("F6");
                            }
                            // Record layout is name,average,deviation,peak-to-peak. The separator
                            // is decided by position in mRealDataList, and any empty piece is
                            // dropped by the split later.
                            saveText += calcDataModel.Name + "," + calcDataModel.AverageValue + "," + calcDataModel.StandardDeviation + "," + calcDataModel.PeakToPeak;
                            if (i < mRealDataList.Count - 1)
                            {
                                saveText += ";";
                            }
                        }
                    }
                }
                else
                {
                    // With no channel to name, the entry uses only the slave name.
                    ErrorInfo errorInfo = new ErrorInfo();
                    errorInfo.Name = sInfo.Name;
                    errorInfo.projectName = sInfo.projectName;
                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CH)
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
            catch (Exception e)
            {
            }

            // An exception while summarizing is ignored, and the records built before it are still
            // saved. The file in baseDir is overwritten on every run, with columns name, average,
            // standard deviation and difference.
            string filePath = baseDir + "\\KeepLoading.csv";
            try
            {
                using (StreamWriter writer = new StreamWriter(filePath))
                {
                    string title = "名称,平均值,标准差,差值";
                    writer.WriteLine(title);
                    var saveTextTemp = saveText.Split(';', StringSplitOptions.RemoveEmptyEntries);

                    foreach (var item in saveTextTemp)
                    {
                        writer.WriteLine(item);
                    }
                    writer.Flush();
                }
            }
            catch (Exception e)
            {
                // A write error is shown in a dialog on the UI thread; the stop flag below is set
                // either way.
                ShowSaveFailed(filePath, e);
            }

            // Last step: marks this slave's worker as finished in mThreadStopFlag, after the CSV
            // attempt.
            mThreadStopFlag[sInfo.Id] = true;
        }

        /// <summary>
        /// Posts the error dialog to the UI dispatcher without waiting, so the worker finishes
        /// while the dialog is still open. When no Application exists, nothing is shown. The text
        /// follows the current language setting.
        /// </summary>
        private void ShowSaveFailed(string filePath, Exception e)
        {
            Application.Current?.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CH)
                {
                    var dlg = new MessageBoxDialog("错误", "保存失败:" + filePath + "\n" + e.Message);
                    dlg.ShowDialog();
                }
                else
                {
                    var dlg = new MessageBoxDialog("Error", "Save failed: " + filePath + "\n" + e.Message);
                    dlg.ShowDialog();
                }
            }));
        }

		/// <summary>
		/// 扫温度--处理现线程
		/// </summary>
		/// <param name="info"></param>
		private void DealTemperatureThreadFunction(object info)
        {
            // Uses the same SlaveInfo requirement, folders, sampling, decimation and rollover as
            // the keep-loading worker. Only the summary differs.
            var sInfo = info as SlaveInfo;
            //主目录 + \001 + \项目名称
            string baseDir = sInfo.rootDir + "\\" + sInfo.Name + "\\" + sInfo.projectName;
            //主目录 + \001 + \项目名称 + \AutoSave
            string saveDir = baseDir + "\\AutoSave";
            if (!Directory.Exists(saveDir))
            {
                Directory.CreateDirectory(saveDir);
            }
            // Channel state as in the keep-loading worker; it outlives file rollovers because it
            // sits outside both loops.
            var channelDatas = new Dictionary<int, List<double>>();
            var channelN = new Dictionary<int, List<double>>();
            int skipInput = 0;
            var channelValue = new Dictionary<int, List<double>>();
            var channelJump = new Dictionary<int, bool>();
            var channelValue1 = new Dictionary<int, List<double>>();
            var channelDatas11 = new Dictionary<int, List<double>>();
            var channelDatas22 = new Dictionary<int, bool>();

            // Rolls to a new timestamped log each time the 6 MB limit is reached while mTestFlag
            // stays true.
            while (mTestFlag)
            {
                using (StreamWriter writer = new StreamWriter(saveDir + "\\iDASRD" + " Channel Data " + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".txt"))
                {
                    long current_file_size = 0;
                    string headerLine = "";
                    int count1 = mRealDataList.Count();
                    for (int k = 0; k < count1; k++)
                    {
                        headerLine += mRealDataList[k].CheckBoxContent;
                        if (k < count1 - 1)
                        {
                            headerLine += ";";
                        }
                    }
                    writer.WriteLine(headerLine);
                    current_file_size += Encoding.UTF8.GetByteCount(headerLine) + Environment.NewLine.Length;
                    writer.Flush();
                    long n = 0;
                    while (mTestFlag)
                    {
                        if (mTestFlag == false)
                        {
                            writer.Flush();
                            break;
                        }
                        if (mAutoTestDataQueue[sInfo.Id].IsEmpty)
                        {
                            Thread.Sleep(1);
                            continue;
                        }
                        if (!mAutoTestDataQueue[sInfo.Id].TryDequeue(out var result))
                        {
                            Thread.Sleep(1);
                            continue;
                        }
                        // Decimation as before: with SkipInput 4, three samples are buffered and
                        // the fourth writes their average.
                        bool writeFlag = true;
                        if (SkipInput > 1)
                        {
                            skipInput = (skipInput + 1) % (SkipInput);
                            if (skipInput != 0)
                            {
                                writeFlag = false;
                            }
                        }
                        if (writeFlag)
                        {
                            headerLine = n.ToString() + "=";
                        }
                        for (int i = 0; i < result.Length; i++)
                        {
                            if (!channelDatas.ContainsKey(i))
                            {
                                channelDatas[i] = new List<double>();
                                channelN[i] = new List<double>();
                                channelValue[i] = new List<double>();
                                channelJump[i] = false;
                                channelValue1[i] = new List<double>();
                                channelDatas22[i] = false;
                                channelDatas11[i] = new List<double>();
                            }
                            double temp_result = result[i];
                            if (writeFlag)//取平均值
                            {
                                if (channelN[i].Count > 0)
                                {
                                    temp_result = channelN[i].Average();
                                    channelN[i].Clear();
                                }
                            }
                            else//累加求平均
                            {
                                channelN[i].Add(result[i]);
                                continue;
                            }
                            channelValue[i].Add(temp_result);
                            channelDatas11[i].Add(temp_result);
                            // Channels above index 2 use thresholdLJ and lower ones use threshold.
                            // Both branches need a window range above 0.5 before
                            // DetectSpikesByStdDev runs.
                            if (channelValue[i].Count >= sInfo.thresholdCount)
                            {
                                //误差阈值---当超过标准差的绝对值s的数据点会被认为是异常数据
                                double threshold = sInfo.threshold;
                                if (i > 2)
                                {
                                    threshold = sInfo.thresholdLJ;
                                    if (channelValue[i].Max() - channelValue[i].Min() > 0.5)
                                    {
                                        if (DetectSpikesByStdDev(channelValue[i], threshold).Count > 0)
                                        {
                                            channelJump[i] = true;
                                        }
                                    }
                                }
                                else
                                {
                                    if (channelValue[i].Max() - channelValue[i].Min() > 0.5)
                                    {
                                        if (DetectSpikesByStdDev(channelValue[i], threshold).Count > 0)
                                        {
                                            channelJump[i] = true;
                                        }
                                    }
                                }

                                channelValue[i].RemoveAt(0);
                            }

                            // Pair-averages feed the 10-entry trend window, as in the keep-loading
                            // worker.
                            if (channelDatas11[i].Count >= 2)
                            {
                                channelDatas[i].Add(channelDatas11[i].Average());
                                if (channelDatas[i].Count >= 10)
                                {
                                    if (IsStrictlyIncreasing(channelDatas[i]) || IsNonDecreasing(channelDatas[i]) || IsEqual(channelDatas[i]))
                                    {
                                        channelDatas22[i] = true;
                                    }
                                    channelDatas[i].RemoveAt(0);
                                }
                                channelDatas11[i].Clear();
                            }
                            channelValue1[i].Add(temp_result);
                            // Log precision: whole numbers for AD Count, six decimals otherwise.
                            if (SelectUnit == "AD Count")
                            {
                                headerLine += temp_result.ToString("F0");
                                if (i < result.Length - 1)
                                {
                                    headerLine += ",";
                                }
                            }
                            else
                            {
                                headerLine += temp_result.ToString("F6");
                                if (i < result.Length - 1)
                                {
                                    headerLine += ",";
                                }
                            }
                        }

                        if (writeFlag)
                        {
                            n += 1;
                            writer.WriteLine(headerLine);
                            current_file_size += Encoding.UTF8.GetByteCount(headerLine) + Environment.NewLine.Length;
                            writer.Flush();
                            // The 6 MB limit closes this file; the outer loop decides whether
                            // another one opens.
                            if (current_file_size >= 6 * 1024 * 1024)//6MB
                            {
                                break;
                            }
                        }
                    }
                }
            }

            string saveText = "";
            try
            {
                // An empty dictionary means no sample was dequeued at all, which gives one No data
                // entry.
                if (channelValue1.Count() > 0)
                {
                    for (int i = 0; i < channelValue1.Count(); i++)
                    {
                        // Only channels 0 to 5 can raise an error here, and only for jump points;
                        // later channels still get a summary record.
                        if (i < 6)
                        {
                            if (channelJump[i])
                            {
                                ErrorInfo errorInfo = new ErrorInfo();
                                errorInfo.Name = sInfo.Name + "_" + mRealDataList[i].CheckBoxContent;
                                errorInfo.projectName = sInfo.projectName;
                                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CH)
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
                        }

                        // Channels whose samples were all skipped have no written values and are
                        // left out of the CSV.
                        if (channelValue1[i].Count > 0)
                        {
                            CalcDataModel calcDataModel = new CalcDataModel();
                            calcDataModel.Name = mRealDataList[i].CheckBoxContent;
                            var average = channelValue1[i].Average();
                            var StdDev = CalculatePopulationStdDev(channelValue1[i].ToArray(), average);
                            if (SelectProtocol == "Default" && SelectUnit == "AD Count")
                            {
                                calcDataModel.AverageValue = average.ToString("F0");
                                calcDataModel.StandardDeviation = StdDev.ToString("F0");
                                calcDataModel.PeakToPeak = (channelValue1[i].Max() - channelValue1[i].Min()).ToString("F0");
                                // The first and last written values show drift over the run, and
                                // the list is non-empty here, so both indexes are valid. For
                                // values 20.1, 20.4 and 21.0 the record ends with
                                // 20.100000,21.000000.
                                calcDataModel.FirstValue = channelValue1[i][0].ToString("F0");
                                calcDataModel.EndValue = channelValue1[i][channelValue1[i].Count - 1].ToString("F0");
                            }
                            else
                            {
                                calcDataModel.AverageValue = average.ToString("F6");
                                calcDataModel.StandardDeviation = StdDev.ToString("F6");
                                calcDataModel.PeakToPeak = (channelValue1[i].Max() - channelValue1[i].Min()).ToString("F6");
                                calcDataModel.FirstValue = channelValue1[i][0].ToString("F6");
                                calcDataModel.EndValue = channelValue1[i][channelValue1[i].Count - 1].ToString("F6");
                            }
                            // Record layout is name,average,deviation,peak-to-peak,first,last,
                            // matching the six-column header below.
                            saveText += calcDataModel.Name + "," + calcDataModel.AverageValue + "," + calcDataModel.StandardDeviation + "," + calcDataModel.PeakToPeak + "," + calcDataModel.FirstValue + "," + calcDataModel.EndValue;
                            if (i < mRealDataList.Count - 1)
                            {
                                saveText += ";";
                            }
                        }
                    }
                }
                else
                {
                    ErrorInfo errorInfo = new ErrorInfo();
                    errorInfo.Name = sInfo.Name;
                    errorInfo.projectName = sInfo.projectName;
                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CH)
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
            catch (Exception e)
            {
            }

            // Overwrites Temperature.csv in baseDir. A summary exception above is ignored, and the
            // partial text is still saved.
            string filePath = baseDir + "\\Temperature.csv";
            try
            {
                using (StreamWriter writer = new StreamWriter(filePath))
                {
                    string title = "名称,平均值,标准差,差值,初始值,最终值";
                    writer.WriteLine(title);
                    var saveTextTemp = saveText.Split(';', StringSplitOptions.RemoveEmptyEntries);

                    foreach (var item in saveTextTemp)
                    {
                        writer.WriteLine(item);
                    }
                    writer.Flush();
                }
            }
            catch (Exception e)
            {
                ShowSaveFailed(filePath, e);
            }

            // Signals completion for this slave even when the CSV write failed.
            mThreadStopFlag[sInfo.Id] = true;
        }

        /// <summary>
        /// 检查温度传感器是否工作是否超过故障值--处理阈值线程
        /// </summary>
        /// <param name="info"></param>
        private void CheckTemperatureWithThresholdSensorThreadFunction(object info)
        {
            // The argument must be a MultipleTestInfo for the temperature limits; any other object
            // leaves sInfo null, and the range check throws once the sensor reports ready.
            var sInfo = info as MultipleTestInfo;
            while (mTestFlag)
            {
                // A false status is treated as a lost sensor: the user is told, and the watcher
                // stops.
                if(mTemperatureSensor.GetStatus())
                {
                    var temperatue = mTemperatureSensor.GetTemperatureData();
                    // The bounds themselves count as in range: a reading equal to MinTemperature
                    // or MaxTemperature keeps the test running, and anything outside ends the
                    // loop.
                    if(temperatue > sInfo.MaxTemperature || temperatue < sInfo.MinTemperature)
                    {
                        break;
                    }
                }
                else
                {
                    // Without a running Application there is no dispatcher, so the watcher stops
                    // without a message.
                    if (Application.Current == null)
                        break;
                    // Invoke is synchronous and ShowDialog is modal, so this thread waits until
                    // the user closes the dialog before it stops the sensor and the test.
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CH)
                        {
                            var info = new MessageBoxDialog("错误", "温度传感器断开,COM:" + ConfigTestConmunicateViewModel.G_TemperatureCOM);
                            info.ShowDialog();
                        }
                        else
                        {
                            var info = new MessageBoxDialog("Error", "Temperature sensor disconnected, COM:" + ConfigTestConmunicateViewModel.G_TemperatureCOM);
                            info.ShowDialog();
                        }
                    }));
                    break;
                }
                // Polls about once per millisecond while the reading stays in range.
                Thread.Sleep(1);
            }
            // Reached on every exit path, including when another thread cleared mTestFlag first.
            mTemperatureSensor.Stop();
            // Clearing mTestFlag ends the loops of the logging workers, which then write their
            // summaries.
            mTestFlag = false;
        }
    }
}
