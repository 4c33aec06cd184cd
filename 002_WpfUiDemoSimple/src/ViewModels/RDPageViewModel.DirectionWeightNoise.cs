/*
 * Three worker routines each take one slave's sample arrays from a queue while mTestFlag is set.
 * They write reduced rows to size-capped text files under the slave's AutoSave folder and keep the
 * written values per channel in memory. When the flag clears, each routine turns those values into
 * a result: a pass or fail against the initial reading for a direction test, six channel averages
 * for a weight step, or peak-to-peak and RMS figures written to noise.csv. Missing data is
 * reported to mErrorInfoList under _lockObj. Each routine ends by setting its slave's entry in
 * mThreadStopFlag, and takes its SlaveInfo as an object parameter, the shape a
 * ParameterizedThreadStart expects.
 */
using sriModernUI;
using System.Collections.Concurrent;
using System.Collections.Frozen;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using Wpf.Ui.Demo.Simple.Common;
using Wpf.Ui.Demo.Simple.Models;
using MessageBox = System.Windows.MessageBox;

namespace Wpf.Ui.Demo.Simple.ViewModels
{
    public partial class RDPageViewModel : INotifyPropertyChanged
    {
        #region 数据

        #region 其他
        /// <summary>
        /// Runs a direction test for one slave. It needs an initial reading in mInitDirectionData
        /// and records samples until mTestFlag clears. It then checks whether the averaged force
        /// channel moved more than 5 in the tested direction and appends the verdict to
        /// mDirectionResult.
        /// </summary>
        private void DealSlaveDirectionThreadFunction(object info)
        {
            SlaveInfo mSlaveInfo = info as SlaveInfo;
            // Without an initial reading there is nothing to compare against. A failed result and
            // an error are recorded, and the routine returns before any folder or file is created;
            // the stop flag is still set, so the slave reads as finished in mThreadStopFlag.
            if (!mInitDirectionData.ContainsKey(mSlaveInfo.Id))
            {
                ErrorInfo info1 = new ErrorInfo();
                info1.Name = mSlaveInfo.Name;
                info1.projectName = mSlaveInfo.projectName + "_" + mSlaveInfo.testDirection;
                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                {
                    info1.info = "没有初始位置数据";
                }
                else
                {
                    info1.info = "No init data";
                }
                lock (_lockObj)
                {
                    mErrorInfoList.Add(info1);
                }
                DirectionResultItem item1 = new DirectionResultItem();
                item1.testDirection = mSlaveInfo.testDirection;
                item1.Result = false;
                lock (_lockDirectionObj)
                {
                    // Indexes mDirectionResult directly, so an entry for this slave id must
                    // already exist.
                    mDirectionResult[mSlaveInfo.Id].Add(item1);
                }
                mThreadStopFlag[mSlaveInfo.Id] = true;
                return;
            }

            // Per-direction folder; CreateDirectory builds any missing parents and does nothing if
            // the folder already exists.
            string saveFolder = mSlaveInfo.rootDir + "\\" + mSlaveInfo.Name + "\\" + mSlaveInfo.projectName + "\\" + mSlaveInfo.testDirection + "\\AutoSave\\After";
            Directory.CreateDirectory(saveFolder);
            // xData keeps every value that went into a written row, per channel index, for the
            // final verdict; yData holds the samples skipped by the reduction until the next
            // written row averages them.
            Dictionary<int, List<double>> xData = new Dictionary<int, List<double>>();
            Dictionary<int, List<double>> yData = new Dictionary<int, List<double>>();

            // skipCount is declared outside the file loop, so the reduction cycle carries on
            // unbroken across file rotations.
            int skipCount = 0;
            // Each pass of this outer loop opens a new file named by the current second. The inner
            // loop leaves it either when the test stops or when the file reaches the size cap, and
            // a fresh file is then started if the test is still running.
            while (mTestFlag)
            {
                using (var writer = new StreamWriter(saveFolder + "\\iDASRD Channel Data " + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".txt"))
                {
                    long bytesWritten = 0;
                    // Cap of 6 MiB, i.e. 6,291,456 bytes. It is checked only after each data row
                    // is written, so a file can go past it by up to one row.
                    const long maxFileSize = 6 * 1024 * 1024;
                    string name = "";
                    // The header is the CheckBoxContent of every entry in mRealDataList joined
                    // with semicolons, e.g. entries A, B, C give "A;B;C".
                    for (int i = 0; i < mRealDataList.Count(); i++)
                    {
                        name += mRealDataList[i].CheckBoxContent;
                        if (i < mRealDataList.Count() - 1)
                        {
                            name += ";";
                        }
                    }
                    writer.WriteLine(name);
                    // bytesWritten is a running estimate: the UTF-8 byte count of the text plus
                    // the newline length, which is two characters on Windows.
                    bytesWritten += Encoding.UTF8.GetByteCount(name) + Environment.NewLine.Length;
                    writer.Flush();
                    // tableId numbers data rows from 0 within each file and restarts with every
                    // new file.
                    int tableId = 0;
                    while (true)
                    {
                        if (!mTestFlag)
                        {
                            writer.Flush();
                            break;
                        }

                        // Polls the queue and sleeps 1 ms whenever it is empty or TryDequeue
                        // yields nothing.
                        if (mAutoTestDataQueue[mSlaveInfo.Id].IsEmpty)
                        {
                            Thread.Sleep(1);
                        }
                        else
                        {
                            if (!mAutoTestDataQueue[mSlaveInfo.Id].TryDequeue(out var results))
                            {
                                Thread.Sleep(1);
                            }
                            else
                            {
                                // With SkipInput at 3, skipCount goes 1, 2, 0, so the first two
                                // samples are only buffered and the third produces a row. With
                                // SkipInput at 0 or 1, every sample produces a row.
                                bool skipSave = true;
                                if (SkipInput > 1)
                                {
                                    skipCount = (skipCount + 1) % SkipInput;
                                    if (skipCount != 0)
                                    {
                                        skipSave = false;
                                    }
                                }
                                if (skipSave)
                                {
                                    // name is reused as the row buffer; a written row starts with
                                    // its row number and '=', e.g. "4=12,-3,7".
                                    name = tableId + "=";
                                }
                                for (int i = 0; i < results.Length; i++)
                                {
                                    if (!xData.ContainsKey(i))
                                    {
                                        xData[i] = new List<double>();
                                        yData[i] = new List<double>();
                                    }
                                    double temp = results[i];
                                    if (skipSave)
                                    {
                                        // A written row holds the mean of the buffered samples,
                                        // not the current sample, which is dropped: buffered 10
                                        // and 20 followed by 30 gives 15. When nothing is
                                        // buffered, as when the reduction is off, the current
                                        // sample is used as is.
                                        if (yData[i].Count > 0)
                                        {
                                            temp = yData[i].Average();
                                            yData[i].Clear();
                                        }
                                    }
                                    else
                                    {
                                        // Skipped samples are only buffered; continue bypasses the
                                        // xData record and the formatting for this channel.
                                        yData[i].Add(results[i]);
                                        continue;

                                    }
                                    xData[i].Add(temp);
                                    // AD Count values are written with no decimals, any other unit
                                    // with six.
                                    if (SelectUnit == "AD Count")
                                    {
                                        name += $"{temp:F0}";
                                        if (i < results.Length - 1)
                                        {
                                            name += ",";
                                        }
                                    }
                                    else
                                    {
                                        name += $"{temp:F6}";
                                        if (i < results.Length - 1)
                                        {
                                            name += ",";
                                        }
                                    }
                                }
                                // Only rows that were actually built are written; a skipped sample
                                // leaves the file and tableId untouched.
                                if (skipSave)
                                {
                                    tableId++;
                                    writer.WriteLine(name);
                                    bytesWritten += Encoding.UTF8.GetByteCount(name) + Environment.NewLine.Length;
                                    writer.Flush();
                                    // Breaking here closes this file through the using block, and
                                    // the outer loop opens the next one while the test is still
                                    // running.
                                    if (bytesWritten >= maxFileSize)
                                    {
                                        break;
                                    }
                                }

                            }
                        }
                    }
                }
            }
            try
            {
                // xData is empty only if no row was ever written, e.g. the test stopped before any
                // sample arrived or before the first reduction cycle completed.
                if (xData.Count > 0)
                {
                    DirectionResultItem item = new DirectionResultItem();
                    item.testDirection = mSlaveInfo.testDirection;
                    // Channels 0, 1 and 2 are checked for FX, FY and FZ, and the mean of the
                    // written values must move more than 5 from the initial reading in the tested
                    // sign. E.g. FX+ with an initial 100 and a mean of 107 gives 7 and passes,
                    // while a mean of 104 leaves Result unset.
                    switch (mSlaveInfo.testDirection)
                    {
                        case "FX+":
                            if (xData[0].Average() - mInitDirectionData[mSlaveInfo.Id][0] > 5)
                            {
                                item.Result = true;
                            }
                            break;
                        case "FX-":
                            if (mInitDirectionData[mSlaveInfo.Id][0] - xData[0].Average() > 5)
                            {
                                item.Result = true;
                            }
                            break;
                        case "FY+":
                            if (xData[1].Average() - mInitDirectionData[mSlaveInfo.Id][1] > 5)
                            {
                                item.Result = true;
                            }
                            break;
                        case "FY-":
                            if (mInitDirectionData[mSlaveInfo.Id][1] - xData[1].Average() > 5)
                            {
                                item.Result = true;
                            }
                            break;
                        case "FZ+":
                            if (xData[2].Average() - mInitDirectionData[mSlaveInfo.Id][2] > 5)
                            {
                                item.Result = true;
                            }
                            break;
                        case "FZ-":
                            if (mInitDirectionData[mSlaveInfo.Id][2] - xData[2].Average() > 5)
                            {
                                item.Result = true;
                            }
                            break;
                        // MZ and unknown directions set no Result, so the item is added with
                        // whatever Result it starts with.
                        case "MZ+":
                            break;
                        case "MZ-":
                            break;
                        default:
                            break;
                    }
                    // The lock serializes this append with any other user of mDirectionResult.
                    lock (_lockDirectionObj)
                    {
                        mDirectionResult[mSlaveInfo.Id].Add(item);
                    }
                }
                else
                {
                    // A test with no written data is recorded as a failed direction and also logs
                    // an error.
                    DirectionResultItem item = new DirectionResultItem();
                    item.testDirection = mSlaveInfo.testDirection;
                    item.Result = false;
                    lock (_lockDirectionObj)
                    {
                        mDirectionResult[mSlaveInfo.Id].Add(item);
                    }
                    ErrorInfo errorInfo = new ErrorInfo();
                    errorInfo.Name = mSlaveInfo.Name;
                    errorInfo.projectName = mSlaveInfo.projectName + "_" + mSlaveInfo.testDirection;
                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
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
            catch (Exception e)
            {
                // Exceptions during the evaluation, such as a channel or initial value that is not
                // present, are only printed to the console. The stop flag below is still set.
                Console.WriteLine(e.Message);
            }
            // Reached on every path after the initial-data check, so completion is signalled even
            // if the evaluation threw.
            mThreadStopFlag[mSlaveInfo.Id] = true;
        }

        /// <summary>
        /// Records one weight step for a slave. It requires an entry in mInitAggravateData and
        /// saves data the same way as the direction test, into a folder named by
        /// IncreaseWeightIndex. Afterwards it appends the mean of channels 0 to 5 to
        /// mEndAggravateData.
        /// </summary>
        private void DealSlaveIncreaseWeightThreadFunction(object info)
        {
            SlaveInfo mSlaveInfo = info as SlaveInfo;
            // Without an initial reading only an error is logged; unlike the direction test, no
            // result item is added anywhere.
            if (!mInitAggravateData.ContainsKey(mSlaveInfo.Id))
            {
                ErrorInfo info1 = new ErrorInfo();
                info1.Name = mSlaveInfo.Name;
                info1.projectName = mSlaveInfo.projectName + "_" + mSlaveInfo.testDirection;
                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                {
                    info1.info = "没有初始位置数据";
                }
                else
                {
                    info1.info = "No init data";
                }
                lock (_lockObj)
                {
                    mErrorInfoList.Add(info1);
                }
                mThreadStopFlag[mSlaveInfo.Id] = true;
                return;
            }

            // The folder is keyed by IncreaseWeightIndex rather than the test direction, so each
            // weight step gets its own AutoSave tree.
            string saveFolder = mSlaveInfo.rootDir + "\\" + mSlaveInfo.Name + "\\" + mSlaveInfo.projectName + "\\" + mSlaveInfo.IncreaseWeightIndex.ToString() + "\\AutoSave\\After";
            Directory.CreateDirectory(saveFolder);
            Dictionary<int, List<double>> xData = new Dictionary<int, List<double>>();
            Dictionary<int, List<double>> yData = new Dictionary<int, List<double>>();

            int skipCount = 0;
            // Capture, reduction and file rotation below work the same way as in
            // DealSlaveDirectionThreadFunction.
            while (mTestFlag)
            {
                using (var writer = new StreamWriter(saveFolder + "\\iDASRD Channel Data " + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".txt"))
                {
                    long bytesWritten = 0;
                    const long maxFileSize = 6 * 1024 * 1024;
                    string name = "";
                    for (int i = 0; i < mRealDataList.Count(); i++)
                    {
                        name += mRealDataList[i].CheckBoxContent;
                        if (i < mRealDataList.Count() - 1)
                        {
                            name += ";";
                        }
                    }
                    writer.WriteLine(name);
                    bytesWritten += Encoding.UTF8.GetByteCount(name) + Environment.NewLine.Length;
                    writer.Flush();
                    int tableId = 0;
                    while (true)
                    {
                        if (!mTestFlag)
                        {
                            writer.Flush();
                            break;
                        }

                        if (mAutoTestDataQueue[mSlaveInfo.Id].IsEmpty)
                        {
                            Thread.Sleep(1);
                        }
                        else
                        {
                            if (!mAutoTestDataQueue[mSlaveInfo.Id].TryDequeue(out var results))
                            {
                                Thread.Sleep(1);
                            }
                            else
                            {
                                bool skipSave = true;
                                if (SkipInput > 1)
                                {
                                    skipCount = (skipCount + 1) % SkipInput;
                                    if (skipCount != 0)
                                    {
                                        skipSave = false;
                                    }
                                }
                                if (skipSave)
                                {
                                    name = tableId + "=";
                                }
                                for (int i = 0; i < results.Length; i++)
                                {
                                    if (!xData.ContainsKey(i))
                                    {
                                        xData[i] = new List<double>();
                                        yData[i] = new List<double>();
                                    }
                                    double temp = results[i];
                                    if (skipSave)
                                    {
                                        if (yData[i].Count > 0)
                                        {
                                            temp = yData[i].Average();
                                            yData[i].Clear();
                                        }
                                    }
                                    else
                                    {
                                        yData[i].Add(results[i]);
                                        continue;

                                    }
                                    xData[i].Add(temp);
                                    if (SelectUnit == "AD Count")
                                    {
                                        name += $"{temp:F0}";
                                        if (i < results.Length - 1)
                                        {
                                            name += ",";
                                        }
                                    }
                                    else
                                    {
                                        name += $"{temp:F6}";
                                        if (i < results.Length - 1)
                                        {
                                            name += ",";
                                        }
                                    }
                                }
                                if (skipSave)
                                {
                                    tableId++;
                                    writer.WriteLine(name);
                                    bytesWritten += Encoding.UTF8.GetByteCount(name) + Environment.NewLine.Length;
                                    writer.Flush();
                                    if (bytesWritten >= maxFileSize)
                                    {
                                        break;
                                    }
                                }

                            }
                        }
                    }
                }
            }
            try
            {
                if (xData.Count > 0)
                {
                    int index;
                    // _lockIncreaseWeightObj guards mEndAggravateData. The per-slave list is
                    // created on first use and only ever appended to, so each call adds six more
                    // values after any earlier ones.
                    lock (_lockIncreaseWeightObj)
                    {
                        if (!mEndAggravateData.ContainsKey(mSlaveInfo.Id))
                        {
                            mEndAggravateData[mSlaveInfo.Id] = new List<double>();
                        }
                        // Exactly six channels are read. If fewer than six channel keys exist, the
                        // lookup throws and the catch below ends the evaluation, keeping the
                        // averages already appended.
                        for (index = 0; index < 6; index++)
                        {
                            mEndAggravateData[mSlaveInfo.Id].Add(xData[index].Average());
                        }
                    }
                }
                else
                {
                    // The error is reported under the project name plus testDirection.
                    ErrorInfo errorInfo = new ErrorInfo();
                    errorInfo.Name = mSlaveInfo.Name;
                    errorInfo.projectName = mSlaveInfo.projectName + "_" + mSlaveInfo.testDirection;
                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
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
            catch (Exception e)
            {
            }
            // Signals completion on every path after the initial-data check.
            mThreadStopFlag[mSlaveInfo.Id] = true;
        }

        /// <summary>
        /// Measures noise for one slave. It records data under the project's AutoSave folder until
        /// mTestFlag clears, then computes per-channel peak-to-peak and RMS values and writes them
        /// to noise.csv in the project folder. It needs no initial reading.
        /// </summary>
        private void DealSlaveNoiseThreadFunction(object info)
        {
            SlaveInfo mSlaveInfo = info as SlaveInfo;

            // rootDir is also where noise.csv goes. The samples themselves go straight into
            // AutoSave, without the per-test subfolder and After level that the other two routines
            // use.
            string rootDir = mSlaveInfo.rootDir + "\\" + mSlaveInfo.Name + "\\" + mSlaveInfo.projectName;
            string saveFolder = rootDir + "\\AutoSave";

            if (!Directory.Exists(saveFolder))
            {
                Directory.CreateDirectory(saveFolder);
            }
            Dictionary<int, List<double>> xData = new Dictionary<int, List<double>>();

            Dictionary<int, List<double>> yData = new Dictionary<int, List<double>>();

            int skipCount = 0;
            // The capture loop works the same way as in the other two routines.
            while (mTestFlag)
            {
                using (var writer = new StreamWriter(saveFolder + "\\iDASRD Channel Data " + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".txt"))
                {
                    long bytesWritten = 0;
                    const long maxFileSize = 6 * 1024 * 1024;
                    string name = "";
                    for (int i = 0; i < mRealDataList.Count(); i++)
                    {
                        name += mRealDataList[i].CheckBoxContent;
                        if (i < mRealDataList.Count() - 1)
                        {
                            name += ";";
                        }
                    }
                    writer.WriteLine(name);
                    bytesWritten += Encoding.UTF8.GetByteCount(name) + Environment.NewLine.Length;
                    writer.Flush();
                    int tableId = 0;
                    while (true)
                    {
                        if (!mTestFlag)
                        {
                            writer.Flush();
                            break;
                        }

                        if (mAutoTestDataQueue[mSlaveInfo.Id].IsEmpty)
                        {
                            Thread.Sleep(1);
                        }
                        else
                        {
                            if (!mAutoTestDataQueue[mSlaveInfo.Id].TryDequeue(out var results))
                            {
                                Thread.Sleep(1);
                            }
                            else
                            {
                                bool skipSave = true;
                                if (SkipInput > 1)
                                {
                                    skipCount = (skipCount + 1) % SkipInput;
                                    if (skipCount != 0)
                                    {
                                        skipSave = false;
                                    }
                                }
                                if (skipSave)
                                {
                                    name = tableId + "=";
                                }
                                for (int i = 0; i < results.Length; i++)
                                {
                                    if (!xData.ContainsKey(i))
                                    {
                                        xData[i] = new List<double>();
                                        yData[i] = new List<double>();
                                    }
                                    double temp = results[i];
                                    if (skipSave)
                                    {
                                        if (yData[i].Count > 0)
                                        {
                                            temp = yData[i].Average();
                                            yData[i].Clear();
                                        }
                                    }
                                    else
                                    {
                                        yData[i].Add(results[i]);
                                        continue;

                                    }
                                    xData[i].Add(temp);
                                    if (SelectUnit == "AD Count")
                                    {
                                        name += $"{temp:F0}";
                                        if (i < results.Length - 1)
                                        {
                                            name += ",";
                                        }
                                    }
                                    else
                                    {
                                        name += $"{temp:F6}";
                                        if (i < results.Length - 1)
                                        {
                                            name += ",";
                                        }
                                    }
                                }
                                if (skipSave)
                                {
                                    tableId++;
                                    writer.WriteLine(name);
                                    bytesWritten += Encoding.UTF8.GetByteCount(name) + Environment.NewLine.Length;
                                    writer.Flush();
                                    if (bytesWritten >= maxFileSize)
                                    {
                                        break;
                                    }
                                }

                            }
                        }
                    }
                }
            }
            // tempStr collects one "name,peak,rms" record per channel, separated by semicolons,
            // and is split back into lines when noise.csv is written.
            string tempStr = string.Empty;
            try
            {
                if (xData.Count > 0)
                {
                    // Keys in xData were added as 0, 1, 2, ... in order, so iterating from 0 to
                    // Count-1 visits every channel; mRealDataList supplies the name at the same
                    // index.
                    for (int i = 0; i < xData.Count; i++)
                    {
                        if (xData[i].Count > 0)
                        {
                            CalcDataModel model = new CalcDataModel();
                            model.Name = mRealDataList[i].CheckBoxContent;
                            // Peak-to-peak is the maximum minus the minimum of the written values,
                            // and Rms is that divided by 6.6: a max of 12 and a min of -21 give 33
                            // and 5.000000.
                            double tempPeak = xData[i].Max() - xData[i].Min();
                            double tempRms = tempPeak / 6.6;
                            // Peak-to-peak has no decimals only for the Default protocol in AD
                            // Count; Rms always has six.
                            if (SelectProtocol == "Default" && SelectUnit == "AD Count")
                            {
                                model.PeakToPeak = tempPeak.ToString("F0");
                            }
                            else
                            {
                                model.PeakToPeak = tempPeak.ToString("F6");
                            }

                            model.Rms = tempRms.ToString("F6");
                            tempStr += model.Name + "," + model.PeakToPeak + "," + model.Rms;
                            // The separator depends on the length of mRealDataList, so a trailing
                            // ';' can appear; RemoveEmptyEntries on the later split drops the
                            // empty piece.
                            if (i < mRealDataList.Count - 1)
                            {
                                tempStr += ";";
                            }
                        }
                    }
                }
                else
                {
                    // With no data an error is logged and tempStr stays empty, so noise.csv is
                    // still written below, with only its header row.
                    ErrorInfo errorInfo = new ErrorInfo();
                    errorInfo.Name = mSlaveInfo.Name;
                    errorInfo.projectName = mSlaveInfo.projectName;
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
            catch (Exception e)
            {
            }

            // noise.csv is replaced on every run, because a StreamWriter opened on a path
            // overwrites an existing file.
            string noiseFilePath = rootDir + "\\noise.csv";
            try
            {
                using (var writer = new StreamWriter(noiseFilePath))
                {
                    // The header columns are name, peak-to-peak and Rms, in the same order as each
                    // record.
                    string title = "名称,峰峰值,Rms";
                    writer.WriteLine(title);
                    string[] parts = tempStr.Split(';', StringSplitOptions.RemoveEmptyEntries);
                    foreach (string part in parts)
                    {
                        writer.WriteLine(part);
                    }
                    writer.Flush();
                }
            }
            catch (Exception e)
            {
                // Unlike a failure in the evaluation step, a failure to write the CSV is reported
                // through AddSlaveErrorInfo.
                AddSlaveErrorInfo(mSlaveInfo, e.Message);
            }
            // Set after both try blocks, so completion is signalled even if computing or writing
            // the results failed.
            mThreadStopFlag[mSlaveInfo.Id] = true;
        }
        #endregion
        #endregion
    }
}
