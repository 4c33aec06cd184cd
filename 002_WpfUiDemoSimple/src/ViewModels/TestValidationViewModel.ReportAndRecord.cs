/*
 * Builds Excel reports for the selected test record and reloads a saved record's files and strings
 * into the view model's bound lists and images. GenerateReport asks the user for a target path and
 * hands it to a background thread. That thread picks one of two ExcelHelper writers, depending on
 * whether a "Multiple" subfolder exists under the record's Test folder. The auto-write variants
 * write into the record folder itself and then open the result with the shell. SwitchRecord fills
 * mSlavesDataList and SelectSlaveData, and the writers read these later, together with
 * SelectTestRecordModel, to build their paths.
 */
using Microsoft.Win32;
using sriModernUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Media.Imaging;
using Wpf.Ui.Demo.Simple.Common;
using Wpf.Ui.Demo.Simple.Models;
using Wpf.Ui.Demo.Simple.Views.Control;

namespace Wpf.Ui.Demo.Simple.ViewModels
{
    public partial class TestValidationViewModel : INotifyPropertyChanged
    {

        //生成报告
        public void GenerateReport(object o)
        {
            // CheckParam runs first, so an invalid parameter set stops here before the
            // missing-data check or any dialog is shown.
            if (!CheckParam())
            {
                return;
            }
            // A null TestTime is treated as a record that was never run, so the user gets a
            // message in the current UI language instead of a report.
            if (SelectTestRecordModel.TestTime is null)
            {
                if (mLanguageManager.mLanguage is SYSTEM_LANGUAGE.CHINESE)
                {
                    MessageBoxDialog dlg = new MessageBoxDialog("错误", "没有测试数据");
                    dlg.ShowDialog();
                }
                else
                {
                    MessageBoxDialog dlg = new MessageBoxDialog("Error", "No test data available");
                    dlg.ShowDialog();
                }
                return;
            }
            // The suggested file name is TestName, an underscore and the current local time. The
            // time format uses dashes and underscores instead of colons and spaces, so the result
            // stays a valid Windows file name.
            string fileName = SelectTestRecordModel.TestName + "_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".xlsx";
            SaveFileDialog sfd = new SaveFileDialog
            {
                Filter = "XLSX (*.xlsx)|*.xlsx",
                DefaultExt = "xlsx",
                Title = "Save As",
                FileName = fileName
            };
            // ShowDialog returns a nullable bool, so cancelling or closing the dialog (false or
            // null) writes nothing.
            if (sfd.ShowDialog() == true)
            {
                // The write runs on its own thread so the UI stays responsive. IsBackground lets
                // the process exit without waiting for it. The thread reads SelectTestRecordModel
                // when it runs, not when the user clicked, so a selection change in between
                // affects what gets written.
                Thread onWriteDataThread = new Thread(new ParameterizedThreadStart(OnWriteDataThreadFunction));
                onWriteDataThread.IsBackground = true;
                onWriteDataThread.Start(sfd.FileName);
            }
        }

        /// <summary>
        /// Thread entry for a user-chosen path; obj must be the string passed to Start in
        /// GenerateReport.
        /// </summary>
        private void OnWriteDataThreadFunction(object obj)
        {
            string filePath = (string)obj;
            ExcelHelper excelHelper = new ExcelHelper();

            // The record folder is "<BaseDirectory>Test\<Id>". For Id 7 the checked folder is
            // "<BaseDirectory>Test\7\Multiple".
            string filePath1 = AppDomain.CurrentDomain.BaseDirectory + "Test" + "\\" + SelectTestRecordModel.Id.ToString() + "\\Multiple";
            try
            {
                // A Multiple folder marks a record with per-slave data, and such records are
                // written by WriteDllExcel. The return keeps WriteExcel from also writing the same
                // path.
                if (System.IO.Directory.Exists(filePath1))
                { 
                    excelHelper.WriteDllExcel(filePath, SelectTestRecordModel);
                    return;
                }
                // Single-record case: WriteExcel gets an empty string as its third argument,
                // whereas the auto-write path passes the record folder there.
                excelHelper.WriteExcel(filePath, SelectTestRecordModel, "");
            }
            catch (Exception ex)
            {
                // Errors from either writer end up here, so a failed write never escapes the
                // thread.
                ShowSaveResultError(ex);
            }
        }

        /// <summary>
        /// Writes the report next to the record's data and opens it. For Id 7 and TestName "T1" the
        /// target is Test\7\T1.xlsx. If a slave "S2" is selected it becomes
        /// Test\7\Multiple\S2\S2.xlsx instead.
        /// </summary>
        private void OnAutoWriteDataThreadFunction()
        {
            string structPath = AppDomain.CurrentDomain.BaseDirectory + "Test" + "\\" + SelectTestRecordModel.Id.ToString() + "";
            string excelPath = structPath + "\\" + SelectTestRecordModel.TestName + ".xlsx";

            // Any entry in mSlavesDataList switches to the per-slave folder. This relies on
            // SwitchRecord having set SelectSlaveData to one of those names.
            if (mSlavesDataList.Count > 0)
            {
                structPath = AppDomain.CurrentDomain.BaseDirectory + "Test" + "\\" + SelectTestRecordModel.Id.ToString() + "\\Multiple\\" + SelectSlaveData + "";
                excelPath = structPath + "\\" + SelectSlaveData + ".xlsx";
            }

            // The old file is removed so the writer starts from nothing. This delete is outside
            // the try blocks, so a locked file throws to the caller instead of reaching
            // ShowSaveResultError.
            if (File.Exists(excelPath))
            {
                File.Delete(excelPath);
            }
            ExcelHelper excelHelper = new ExcelHelper();
            try
            {
                // structPath is passed as the data folder, so the writer reads from the same
                // folder the report lands in.
                excelHelper.WriteExcel(excelPath, SelectTestRecordModel, structPath);
            }
            catch (Exception ex)
            {
                ShowSaveResultError(ex);
                // Returning here keeps Excel from opening a file that was not written.
                return;
            }

            try
            {
                // UseShellExecute hands the path to the shell, which opens it with the application
                // registered for .xlsx. Any launch failure is swallowed, and the file stays on
                // disk.
                Process proc = new Process();
                proc.StartInfo = new System.Diagnostics.ProcessStartInfo(excelPath)
                {
                    UseShellExecute = true
                };
                proc.Start();
            }
            catch (Exception ex)
            {
            }
        }



        /// <summary>
        /// Variant for per-slave records: the report is named after the record's Model and goes
        /// directly into Test\&lt;Id&gt;, for example Test\7\&lt;Model&gt;.xlsx.
        /// </summary>
        private void OnDllAutoWriteDataThreadFunction()
        {
            string excelPath = AppDomain.CurrentDomain.BaseDirectory + "Test" + "\\" + SelectTestRecordModel.Id.ToString() + "\\" + SelectTestRecordModel.Model + ".xlsx";
            try
            {
                // Unlike the other auto path, a failed delete here is caught and stops the write,
                // so a locked report is never half-overwritten.
                if (File.Exists(excelPath))
                {
                    File.Delete(excelPath);
                }
            }
            catch (Exception ex)
            {
                // The dialog is marshalled through the application's Dispatcher because this
                // method can run off the UI thread. The null-conditional means no message is shown
                // if there is no current Application.
                System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                {
                    MessageBoxDialog dlg = mLanguageManager.mLanguage is SYSTEM_LANGUAGE.CHINESE
                        ? new MessageBoxDialog("错误", ex.Message)
                        : new MessageBoxDialog("Error", ex.Message);
                    dlg.ShowDialog();
                });
                return;
            }
            ExcelHelper excelHelper = new ExcelHelper();
            try
            {
                // WriteDllExcel gets only the path and the record, with no folder argument.
                excelHelper.WriteDllExcel(excelPath, SelectTestRecordModel);
            }
            catch (Exception ex)
            {
                ShowSaveResultError(ex);
                return;
            }
            try
            {
                // Same shell launch as the single-record path; failures to open are ignored.
                Process proc = new Process();
                proc.StartInfo = new System.Diagnostics.ProcessStartInfo(excelPath)
                {
                    UseShellExecute = true
                };
                proc.Start();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Listeners of ResetDataSourceEvent run before the selection changes. Selecting index 0
        /// requires mShowTestRecordModelList to hold at least one entry.
        /// </summary>
        public void ResetTest(object o)
        {
            ResetDataSourceEvent?.Invoke();
            SelectTestRecordModel = mShowTestRecordModelList[0];
        }

        /// <summary>
        /// Connects to the RD page view model's DataReceived event. Each call adds another
        /// subscription, so calling it twice delivers every event twice. If no manager is returned,
        /// nothing is subscribed.
        /// </summary>
        public void Init()
        {
            var viewModelsManager = brameBex.Managers.SystemHelper.GetViewModelsManager(false);
            if (viewModelsManager != null)
            {
                mRDPageViewModel = viewModelsManager.GetRDPageViewModel();
                mRDPageViewModel.DataReceived += SerialPortHelper_DataReceived;
            }
        }

        /// <summary>
        /// 转换测试记录
        /// </summary>
        public void SwitchRecord(TestRecordModel testRecordModel)
        {
            if (testRecordModel != null)
            {
                // The record Id is stored in the INI file under section Test, key InitIndex, so
                // the same record can be picked again later.
                mIniParserHelper.WriteInt("Test", "InitIndex", testRecordModel.Id);
                mSlavesDataList.Clear();
                ReceiveText = testRecordModel.ReceiveConfigStr;
                // Clearing mSendFlag and replacing ReceiveText happen before any file is read, so
                // they apply even when the Multiple branch returns early.
                mSendFlag = false;
                //加载测试记录数据   
                string temp = AppDomain.CurrentDomain.BaseDirectory + "Test" + "\\";
                // The folder comes from SelectTestRecordModel's Id, while the INI entry,
                // ReceiveText and the strings parsed below come from the parameter. Both are
                // expected to name the same record.
                string structPath = temp + SelectTestRecordModel.Id.ToString();

                NotesText = "";
                // NotesText is cleared first, so a missing or unreadable notes.txt leaves an empty
                // box rather than the previous record's notes.
                string notesFilePath = $"{structPath}\\notes.txt";
                if (File.Exists(notesFilePath))
                {
                    try
                    {
                        NotesText = System.IO.File.ReadAllText(notesFilePath);
                    }
                    catch (Exception e)
                    {

                    }
                }

                string structPath1 = structPath + "\\Multiple";
                // Each subfolder of Multiple is taken as one slave, named by the folder name.
                if (System.IO.Directory.Exists(structPath1))
                {
                    structPath = structPath1;
                    DirectoryInfo di = new DirectoryInfo(structPath1);
                    DirectoryInfo[] fileInfos = di.GetDirectories();
                    foreach (var file in fileInfos)
                    {
                        mSlavesDataList.Add(file.Name);
                    }

                    // The first slave becomes the selection; an empty folder leaves
                    // SelectSlaveData as an empty string.
                    if (mSlavesDataList.Count > 0)
                    {
                        SelectSlaveData = mSlavesDataList[0];
                    }
                    else
                    {
                        SelectSlaveData = "";
                    }
                    // In the per-slave case loading stops here. The communication, noise, zero,
                    // temperature, image and weight collections below are not cleared or refilled
                    // in this branch.
                    return;
                }

                mCommunicateList.Clear();
                // CommunicateResult holds "name,code" pairs separated by semicolons. For example,
                // "CH1,1;CH2,0" gives two entries, CH1 with 1 and CH2 with 0. Each entry needs a
                // second field that parses as an integer, otherwise indexing or Convert throws.
                if (!string.IsNullOrEmpty(testRecordModel.CommunicateResult))
                {
                    foreach (var result in testRecordModel.CommunicateResult.Split(';', StringSplitOptions.RemoveEmptyEntries))
                    {
                        string[] tempEntries = result.Split(',', StringSplitOptions.RemoveEmptyEntries);
                        var communicateModel = new NameValueModel();
                        communicateModel.Name = tempEntries[0].Trim();
                        communicateModel.CommunicateResult = Convert.ToInt32(tempEntries[1].Trim());
                        mCommunicateList.Add(communicateModel);
                    }
                }

                //噪声值
                mNoiseDataModelList.Clear();
                {
                    // In noise.csv the first line is a header and is skipped. Each data row needs
                    // at least three non-empty fields. For example, "Fx,0.12,0.03" gives Name Fx,
                    // PeakToPeak 0.12 and Rms 0.03. Because empty fields are removed, a blank cell
                    // shifts the later columns left.
                    string noisePath = structPath + "\\Noise\\noise.csv";
                    if (File.Exists(noisePath))
                    {
                        var csvDataList = File.ReadAllLines(noisePath);
                        if (csvDataList.Length > 1)
                        {
                            for (int i = 1; i < csvDataList.Length; i++)
                            {
                                var lineInfo = csvDataList[i].Split(',', StringSplitOptions.RemoveEmptyEntries);
                                if (lineInfo.Length > 2)
                                {
                                    var calcDataModel = new CalcDataModel();
                                    calcDataModel.Name = lineInfo[0].Trim();
                                    calcDataModel.PeakToPeak = lineInfo[1].Trim();
                                    calcDataModel.Rms = lineInfo[2].Trim();
                                    mNoiseDataModelList.Add(calcDataModel);
                                }
                            }
                        }
                    }

                    // The image is reset before loading so a record without Noise.bmp does not
                    // keep showing the previous record's picture.
                    ImageSourceNoise = null;
                    {
                        var path2 = structPath + "\\Noise\\Noise.bmp";
                        if (File.Exists(path2))
                        {
                            System.Windows.Media.Imaging.BitmapImage bmp = new System.Windows.Media.Imaging.BitmapImage();
                            bmp.BeginInit();
                            bmp.UriSource = new Uri(path2, UriKind.Absolute);
                            // With OnLoad the bitmap is fully decoded at EndInit and the file is
                            // released, so the .bmp can be overwritten or deleted while it is
                            // displayed.
                            bmp.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                            bmp.EndInit();
                            this.ImageSourceNoise = bmp;
                        }
                    }

                    //归零值
                    mZeroValueList.Clear();
                    ImageSourceZeroValue = null;
                    {
                        // zero.csv rows need at least four fields: name, average, standard
                        // deviation and peak-to-peak. Shorter rows are skipped.
                        string path = structPath + "\\Zero\\zero.csv";
                        if (File.Exists(path))
                        {
                            var csvDataList = File.ReadAllLines(path);
                            if (csvDataList.Length > 1)
                            {
                                for (int i = 1; i < csvDataList.Length; i++)
                                {
                                    var lineInfo = csvDataList[i].Split(',', StringSplitOptions.RemoveEmptyEntries);
                                    if (lineInfo.Length > 3)
                                    {
                                        var calcDataModel = new CalcDataModel();
                                        calcDataModel.Name = lineInfo[0].Trim();
                                        calcDataModel.AverageValue = lineInfo[1].Trim();
                                        calcDataModel.StandardDeviation = lineInfo[2].Trim();
                                        calcDataModel.PeakToPeak = lineInfo[3].Trim();
                                        mZeroValueList.Add(calcDataModel);
                                    }
                                }
                            }
                        }

                        var path2 = structPath + "\\Zero\\Zero.bmp";
                        if (File.Exists(path2))
                        {
                            System.Windows.Media.Imaging.BitmapImage bmp = new System.Windows.Media.Imaging.BitmapImage();
                            bmp.BeginInit();
                            bmp.UriSource = new Uri(path2, UriKind.Absolute);
                            bmp.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                            bmp.EndInit();
                            this.ImageSourceZeroValue = bmp;
                        }
                    }

                    //持载零点
                    mKeepLoadingList.Clear();
                    ImageSourceKeepLoading = null;
                    {
                        // keepLoading.csv uses the same four-column layout and skipping rules as
                        // zero.csv.
                        string path = structPath + "\\KeepLoading\\keepLoading.csv";
                        if (File.Exists(path))
                        {
                            var csvDataList = File.ReadAllLines(path);
                            if (csvDataList.Length > 1)
                            {
                                for (int i = 1; i < csvDataList.Length; i++)
                                {
                                    var lineInfo = csvDataList[i].Split(',', StringSplitOptions.RemoveEmptyEntries);
                                    if (lineInfo.Length > 3)
                                    {
                                        var calcDataModel = new CalcDataModel();
                                        calcDataModel.Name = lineInfo[0].Trim();
                                        calcDataModel.AverageValue = lineInfo[1].Trim();
                                        calcDataModel.StandardDeviation = lineInfo[2].Trim();
                                        calcDataModel.PeakToPeak = lineInfo[3].Trim();
                                        mKeepLoadingList.Add(calcDataModel);
                                    }
                                }
                            }
                        }

                        var path2 = structPath + "\\KeepLoading\\KeepLoading.bmp";
                        if (File.Exists(path2))
                        {
                            System.Windows.Media.Imaging.BitmapImage bmp = new System.Windows.Media.Imaging.BitmapImage();
                            bmp.BeginInit();
                            bmp.UriSource = new Uri(path2, UriKind.Absolute);
                            bmp.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                            bmp.EndInit();
                            this.ImageSourceKeepLoading = bmp;
                        }
                    }

                    //温度默认值
                    mTemperatureDefaultList.Clear();
                    ImageSourceTemperature = null;
                    {
                        // Temperature.csv uses the same first four columns. A row with six or more
                        // fields also fills FirstValue and EndValue from columns five and six.
                        string path = structPath + "\\Temperature\\Temperature.csv";
                        if (File.Exists(path))
                        {
                            var csvDataList = File.ReadAllLines(path);
                            if (csvDataList.Length > 1)
                            {
                                for (int i = 1; i < csvDataList.Length; i++)
                                {
                                    var lineInfo = csvDataList[i].Split(',', StringSplitOptions.RemoveEmptyEntries);
                                    if (lineInfo.Length > 3)
                                    {
                                        var calcDataModel = new CalcDataModel();
                                        calcDataModel.Name = lineInfo[0].Trim();
                                        calcDataModel.AverageValue = lineInfo[1].Trim();
                                        calcDataModel.StandardDeviation = lineInfo[2].Trim();
                                        calcDataModel.PeakToPeak = lineInfo[3].Trim();
                                        if (lineInfo.Length > 5)
                                        {
                                            calcDataModel.FirstValue = lineInfo[4].Trim();
                                            calcDataModel.EndValue = lineInfo[5].Trim();
                                        }
                                        mTemperatureDefaultList.Add(calcDataModel);
                                    }
                                }
                            }
                        }

                        var path2 = structPath + "\\Temperature\\Temperature.bmp";
                        if (File.Exists(path2))
                        {
                            System.Windows.Media.Imaging.BitmapImage bmp = new System.Windows.Media.Imaging.BitmapImage();
                            bmp.BeginInit();
                            bmp.UriSource = new Uri(path2, UriKind.Absolute);
                            bmp.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                            bmp.EndInit();
                            this.ImageSourceTemperature = bmp;
                        }

                        mTemperatureIndexList.Clear();

                        // TemperatureIndexStr is a comma-separated list of integers. For example,
                        // "3,5,9" fills the list with 3, 5 and 9 and selects 3. A non-numeric
                        // entry makes Convert.ToInt32 throw.
                        if (!string.IsNullOrEmpty(testRecordModel.TemperatureIndexStr))
                        {
                            var tempData = testRecordModel.TemperatureIndexStr.Split(',', StringSplitOptions.RemoveEmptyEntries);
                            if (tempData.Length > 0)
                            {
                                foreach (var data in tempData)
                                {
                                    mTemperatureIndexList.Add(Convert.ToInt32(data));
                                }
                                SelectTemperatureIndex = mTemperatureIndexList[0];
                            }
                        }
                    }

                    //通信图像
                    ImageCollection.Clear();
                    {
                        string CommunicatePath = structPath + "\\" + "Communication";
                        if (System.IO.Directory.Exists(CommunicatePath))
                        {
                            // Every file in the Communication folder is treated as an image,
                            // whatever its extension, and its display name is the file name
                            // without extension. Directory.GetFiles does not guarantee any order.
                            string[] tempfiles = System.IO.Directory.GetFiles(CommunicatePath);
                            if (tempfiles.Length > 0)
                            {
                                string[] tempFileNames = tempfiles.Select(f => Path.GetFileNameWithoutExtension(f)).ToArray();
                                for (int i = 0; i < tempfiles.Length; i++)
                                {
                                    var model = new CommunicateScreenshotModel();
                                    model.FilePath = tempfiles[i];
                                    model.FileName = tempFileNames[i];
                                    // A file that fails to decode is skipped silently, so
                                    // ImageCollection can hold fewer entries than the folder has
                                    // files.
                                    try
                                    {
                                        BitmapImage bmpImg = new BitmapImage();
                                        bmpImg.BeginInit();
                                        bmpImg.UriSource = new Uri(tempfiles[i], UriKind.Absolute);
                                        bmpImg.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                                        bmpImg.EndInit();
                                        model.ImageData = bmpImg;
                                        ImageCollection.Add(model);
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                }
                            }
                        }
                    }

                    //方向
                    mDiretionList.Clear();
                    ImageDiretion.Clear();
                    // All twelve direction flags are reset to false, and nothing in this method
                    // sets them back to true.
                    FXPositive = false;
                    FXNegative = false;

                    FYPositive = false;
                    FYNegative = false;

                    FZPositive = false;
                    FZNegative = false;

                    MXPositive = false;
                    MXNegative = false;
                    
                    MYPositive = false;
                    MYNegative = false;

                    MZPositive = false;
                    MZNegative = false;

                    {
                        // The folder name is spelled "Diretion" and must match the folder on disk
                        // exactly. Its files load the same way as the communication images, and
                        // failures are skipped the same way.
                        string path = structPath + "\\" + "Diretion";
                        if (System.IO.Directory.Exists(path))
                        {
                            string[] tempfiles = System.IO.Directory.GetFiles(path);
                            if (tempfiles.Length > 0)
                            {
                                string[] tempFileNames = tempfiles.Select(f => Path.GetFileNameWithoutExtension(f)).ToArray();
                                for (int i = 0; i < tempfiles.Length; i++)
                                {
                                    var model = new CommunicateScreenshotModel();
                                    model.FilePath = tempfiles[i];
                                    model.FileName = tempFileNames[i];
                                    try
                                    {
                                        BitmapImage bmpImg = new BitmapImage();
                                        bmpImg.BeginInit();
                                        bmpImg.UriSource = new Uri(tempfiles[i], UriKind.Absolute);
                                        bmpImg.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                                        bmpImg.EndInit();
                                        model.ImageData = bmpImg;
                                        ImageDiretion.Add(model);
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                }
                            }
                        }
                        mIncreaseWeightIndexList.Clear();
                        mIncreaseWeightModelList.Clear();
                        mIncreaseWeightDataMap.Clear();

                        // IncreaseWeightDataStr holds groups separated by '/'. Each group is
                        // "header:rows", where the header is
                        // "id,axis,fullScale,loadingError,fullScaleError,selfError,actualWeight"
                        // and each row is "name,zero,load,actualLoading,selfError", with rows
                        // separated by ';'.
                        if (!string.IsNullOrEmpty(SelectTestRecordModel.IncreaseWeightDataStr))
                        {
                            var params2 = SelectTestRecordModel.IncreaseWeightDataStr.Split('/', StringSplitOptions.RemoveEmptyEntries);
                            foreach (var param in params2)
                            {
                                var tempvalues1 = param.Split(':', StringSplitOptions.RemoveEmptyEntries);
                                if (tempvalues1.Length >= 1)
                                {
                                    var item1 = tempvalues1[0].Split(',', StringSplitOptions.None);
                                    // The id is parsed before the header length is checked, so
                                    // every group must start with an integer, even when its header
                                    // is too short to be used.
                                    int id = Convert.ToInt32(item1[0]);

                                    // For example, the header "1,FX,100,0.1,0.2,0.3,50" yields id
                                    // 1 with FX set, FullScale 100, LoadingError 0.1,
                                    // FullScaleError 0.2, SelfError 0.3 and ActualWeight 50. A
                                    // repeated id is added to the index list again but shares one
                                    // config. Its axis flags accumulate, and its numbers are
                                    // overwritten by the later header.
                                    if (item1.Length >= 7)
                                    {
                                        mIncreaseWeightIndexList.Add(id);
                                        if (!mIncreaseWeightDataMap.ContainsKey(id))
                                        {
                                            mIncreaseWeightDataMap[id] = new IncreaseWeightConfigModel();
                                        }
                                        // An axis name other than the six listed sets no flag, but
                                        // the numeric fields are still stored.
                                        switch (item1[1])
                                        {
                                            case "FX":
                                                mIncreaseWeightDataMap[id].FX = true;
                                                break;
                                            case "FY":
                                                mIncreaseWeightDataMap[id].FY = true;
                                                break;
                                            case "FZ":
                                                mIncreaseWeightDataMap[id].FZ = true;
                                                break;
                                            case "MX":
                                                mIncreaseWeightDataMap[id].MX = true;
                                                break;
                                            case "MY":
                                                mIncreaseWeightDataMap[id].MY = true;
                                                break;
                                            case "MZ":
                                                mIncreaseWeightDataMap[id].MZ = true;
                                                break;
                                        }

                                        mIncreaseWeightDataMap[id].FullScale = Convert.ToDouble(item1[2]);
                                        mIncreaseWeightDataMap[id].LoadingError = Convert.ToDouble(item1[3]);
                                        mIncreaseWeightDataMap[id].FullScaleError = Convert.ToDouble(item1[4]);
                                        mIncreaseWeightDataMap[id].SelfError = Convert.ToDouble(item1[5]);
                                        mIncreaseWeightDataMap[id].ActualWeight = Convert.ToDouble(item1[6]);
                                    }


                                    if (tempvalues1.Length > 1)
                                    {
                                        // Rows are split with None, so an empty row (from a
                                        // trailing ';') yields fewer than five fields and is
                                        // skipped. For example, "p1,0,49.9,50,0.2" adds row p1
                                        // with Zero 0, Load 49.9, ActualLoading 50 and SelfError
                                        // 0.2. Rows are added to the config for id, which only the
                                        // seven-field header branch above creates.
                                        var tempvalues2 = tempvalues1[1].Split(';', StringSplitOptions.None);
                                        if (tempvalues2.Length > 0)
                                        {
                                            foreach (var tempvalue2 in tempvalues2)
                                            {
                                                var subItem = tempvalue2.Split(',', StringSplitOptions.None);
                                                if (subItem.Length > 4)
                                                {
                                                    IncreaseWeightModel increaseWeightModel = new IncreaseWeightModel();
                                                    increaseWeightModel.Name = subItem[0];
                                                    increaseWeightModel.Zero = Convert.ToDouble(subItem[1]);
                                                    increaseWeightModel.Load = Convert.ToDouble(subItem[2]);
                                                    increaseWeightModel.ActualLoading = Convert.ToDouble(subItem[3]);
                                                    increaseWeightModel.SelfError = Convert.ToDouble(subItem[4]);
                                                    mIncreaseWeightDataMap[id].IncreaseWeightModelList.Add(increaseWeightModel);
                                                }
                                            }
                                        }

                                    }
                                }
                            }

                            // The first parsed id becomes the selected index. If no header had
                            // seven fields, the selection is left unchanged.
                            if (mIncreaseWeightIndexList.Count > 0)
                            {
                                SelectIncreaseWeightIndex = mIncreaseWeightIndexList[0];
                            }
                        }
                    }

                }
            }
        }
    }
}
