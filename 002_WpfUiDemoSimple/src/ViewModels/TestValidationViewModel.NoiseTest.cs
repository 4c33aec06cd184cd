/*
 * Runs the noise test and the temperature-default statistics pass, validates and saves the
 * selected test record, and exports a record's result folder. StartNoiseTest and
 * StartCommunicateTest work as toggles. A call while a test runs only raises a stop flag. A first
 * call validates the record through CheckParam, starts the measurement and launches a background
 * watcher thread. The two watchers here poll shared stop flags and mRDPageViewModel.mTestFlag,
 * wait on MainWindow.SwithCaptureFlag, derive per-channel statistics from
 * RDPageViewModel.G_SaveData, and save a result string and a bitmap under Test\<record Id>. They
 * add to UI-bound collections and reset flags through Dispatcher.Invoke.
 */
using ClosedXML.Excel;
using MySql.Data.MySqlClient;
using telnoDex;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using Wpf.Ui.Demo.Simple.DataAccess;
using Wpf.Ui.Demo.Simple.Models;
using Wpf.Ui.Demo.Simple.Views.Control;

namespace Wpf.Ui.Demo.Simple.ViewModels
{
    public partial class TestValidationViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Runs on a worker thread and waits in stages: first for the acquisition to end
        /// (mRDPageViewModel.mTestFlag going false), then for the capture flag, and only then
        /// computes statistics and saves results. At either polling stage, a set
        /// mTemperatureDefaultStopFlag or mAutoStopFlag stops the acquisition and returns without
        /// saving anything.
        /// </summary>
        private void OnCheckTemperatureDefaultTestThreadFunction()
        {
            // Polls every millisecond while the acquisition runs; the stop itself goes through
            // TestStop inside a dispatcher call, not on this thread.
            while (mRDPageViewModel.mTestFlag)
            {
                if (mTemperatureDefaultStopFlag || mAutoStopFlag)
                {
                    // Dispatcher.Invoke is synchronous, so the worker returns only after the
                    // UI-side cleanup has finished; if Application.Current is null, the cleanup is
                    // skipped entirely.
                    System.Windows.Application.Current?.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        mRDPageViewModel.TestStop(false);
                        mTemperatureTestFlag = false;
                        mAutoTestFlag = false;
                        OnSetMenuLanguage();
                    }));
                    return;
                }
                System.Threading.Thread.Sleep(1);
            }

            // An acquisition that ended with mTestErrorFlag set gets the same cleanup as a manual
            // stop and produces no statistics, result string or image.
            if (mRDPageViewModel.mTestErrorFlag)
            {
                System.Windows.Application.Current?.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    mRDPageViewModel.TestStop(false);
                    mTemperatureTestFlag = false;
                    mAutoTestFlag = false;
                    OnSetMenuLanguage();
                }));
                return;
            }

            // Handshake: the flag is raised and nothing inside the loop clears it, so the wait
            // ends only when another thread resets it; MainWindow.gCaptureBitmapSource is read
            // only after that. The stop flags are still honoured while waiting.
            MainWindow.SwithCaptureFlag = true;
            while (MainWindow.SwithCaptureFlag)
            {
                if (mTemperatureDefaultStopFlag || mAutoStopFlag)
                {
                    System.Windows.Application.Current?.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        mRDPageViewModel.TestStop(false);
                        mTemperatureTestFlag = false;
                        mAutoTestFlag = false;
                        OnSetMenuLanguage();
                    }));
                    return;
                }
                System.Threading.Thread.Sleep(1);
            }
            // Builds one entry per channel that has samples, as
            // Name,Average,StdDev,PeakToPeak,First,End, with entries separated by ';'.
            string result = "";
            try
            {


                // Samples are looked up through channelIndex, so G_SaveData is indexed by channel
                // and not by position in mRealDataList; channels with no samples are skipped.
                for (int cj = 0; cj < RDPageViewModel.mRealDataList.Count; cj++)
                {
                    if (RDPageViewModel.G_SaveData[RDPageViewModel.mRealDataList[cj].channelIndex].Count > 0)
                    {
                        CalcDataModel noise = new CalcDataModel();
                        noise.Name = RDPageViewModel.mRealDataList[cj].CheckBoxContent;
                        // Worked example: samples 10, 12, 14 give average 12, peak-to-peak 14 - 10
                        // = 4, first 10 and end 14. The standard deviation comes from
                        // CalculatePopulationStdDev, given the samples and this mean.
                        double averageValue = RDPageViewModel.G_SaveData[RDPageViewModel.mRealDataList[cj].channelIndex].Average();
                        double standardDeviation = CalculatePopulationStdDev(RDPageViewModel.G_SaveData[RDPageViewModel.mRealDataList[cj].channelIndex].ToArray(), averageValue);
                        // Raw AD counts print as whole numbers (F0, so 12.4 gives "12"); any other
                        // protocol or unit keeps six decimals (F6, so 12.4 gives "12.400000").
                        if (mRDPageViewModel.SelectProtocol == "Default" && mRDPageViewModel.SelectUnit == "AD Count")
                        {
                            noise.AverageValue = averageValue.ToString("F0");
                            noise.StandardDeviation = standardDeviation.ToString("F0");
                            noise.PeakToPeak = (RDPageViewModel.G_SaveData[RDPageViewModel.mRealDataList[cj].channelIndex].Max() - RDPageViewModel.G_SaveData[RDPageViewModel.mRealDataList[cj].channelIndex].Min()).ToString("F0");
                            noise.FirstValue = RDPageViewModel.G_SaveData[RDPageViewModel.mRealDataList[cj].channelIndex][0].ToString("F0");
                            noise.EndValue = RDPageViewModel.G_SaveData[RDPageViewModel.mRealDataList[cj].channelIndex][RDPageViewModel.G_SaveData[RDPageViewModel.mRealDataList[cj].channelIndex].Count - 1].ToString("F0");
                        }
                        else
                        {
                            noise.AverageValue = averageValue.ToString("F6");
                            noise.StandardDeviation = standardDeviation.ToString("F6");
                            noise.PeakToPeak = (RDPageViewModel.G_SaveData[RDPageViewModel.mRealDataList[cj].channelIndex].Max() - RDPageViewModel.G_SaveData[RDPageViewModel.mRealDataList[cj].channelIndex].Min()).ToString("F6");
                            noise.FirstValue = RDPageViewModel.G_SaveData[RDPageViewModel.mRealDataList[cj].channelIndex][0].ToString("F6");
                            noise.EndValue = RDPageViewModel.G_SaveData[RDPageViewModel.mRealDataList[cj].channelIndex][RDPageViewModel.G_SaveData[RDPageViewModel.mRealDataList[cj].channelIndex].Count - 1].ToString("F6");
                        }
                        // The separator goes before every entry but the first, so skipped channels
                        // leave no empty fields: two channels A and B give "A,...;B,...".
                        if (result.Length > 0)
                        {
                            result += ";";
                        }
                        result += (noise.Name + "," + noise.AverageValue + "," + noise.StandardDeviation + "," + noise.PeakToPeak + "," + noise.FirstValue + "," + noise.EndValue);
                        // The model is added to the bound list on the UI thread; noise is declared
                        // inside the loop, so each queued add refers to its own instance.
                        System.Windows.Application.Current?.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                        {
                            mTemperatureDefaultList.Add(noise);
                        }));
                    }
                }
            }
            catch (Exception)
            {


            }
            // Runs even when the statistics loop threw, so whatever entries were built before the
            // exception are saved, which may be an empty string.
            SaveTemperatureDefaultResult(result);
            SqliteHelper.Instance.UpdateTestRecord(SelectTestRecordModel);
            // Results for a record go under <app folder>\Test\<Id>\Temperature, or under
            // Test\<Id>\Multiple\<SelectSlaveData>\Temperature when mSlavesDataList has entries;
            // ExportData later copies the whole Test\<Id> tree.
            string savePath = AppDomain.CurrentDomain.BaseDirectory + "Test\\" + SelectTestRecordModel.Id.ToString() + "\\Temperature";
            if (mSlavesDataList.Count > 0)
            {
                savePath = AppDomain.CurrentDomain.BaseDirectory + "Test\\" + SelectTestRecordModel.Id.ToString() + "\\Multiple\\" + SelectSlaveData + "\\Temperature";
            }
            Directory.CreateDirectory(savePath);
            // The captured frame is kept in ImageSourceTemperature and encoded from there.
            ImageSourceTemperature = MainWindow.gCaptureBitmapSource;
            System.Threading.Thread.Sleep(100);
            string filePath = savePath + "\\Temperature.bmp";
            try
            {
                // Encoding runs on the UI thread. The encoder is picked from the file extension,
                // so the fixed Temperature.bmp name takes the BMP branch, and unrecognised
                // extensions fall back to PNG. FileMode.Create overwrites an earlier image of the
                // same record.
                System.Windows.Application.Current?.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    System.Windows.Media.Imaging.BitmapEncoder encoder = null;
                    if (encoder == null)
                    {
                        string extension = Path.GetExtension(filePath).ToLower();
                        switch (extension)
                        {
                            case ".jpg":
                            case ".jpeg":
                                encoder = new System.Windows.Media.Imaging.JpegBitmapEncoder();
                                break;
                            case ".bmp":
                                encoder = new System.Windows.Media.Imaging.BmpBitmapEncoder();
                                break;
                            case ".gif":
                                encoder = new System.Windows.Media.Imaging.GifBitmapEncoder();
                                break;
                            case ".tif":
                            case ".tiff":
                                encoder = new System.Windows.Media.Imaging.TiffBitmapEncoder();
                                break;
                            default:
                                encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
                                break;
                        }
                    }
                    encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(ImageSourceTemperature));
                    using (FileStream fileStream = new FileStream(filePath, FileMode.Create))
                    {
                        encoder.Save(fileStream);
                    }
                    // Completion re-enables input, clears the running flag and sets
                    // mTemperatureDefaultCompeleteFlag. Dispatcher.Invoke rethrows exceptions from
                    // the delegate, and the catch below sets the same three flags, so an encode or
                    // write failure still ends the run as complete.
                    IsEnableTextBox = true;
                    mTemperatureTestFlag = false;
                    mTemperatureDefaultCompeleteFlag = true;
                    OnSetMenuLanguage();
                }));
            }
            catch (Exception)
            {
                System.Windows.Application.Current?.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    IsEnableTextBox = true;
                    mTemperatureTestFlag = false;
                    mTemperatureDefaultCompeleteFlag = true;
                    OnSetMenuLanguage();
                }));

            }

        }

        /// <summary>
        /// Validates the selected record and persists it before a test starts. It returns false,
        /// after showing a dialog, when the model is empty or a database insert or update fails. A
        /// record with Id 0 is treated as new and inserted; any other Id is updated in place. In
        /// both branches the sampling settings of row 0 of mShowTestRecordModelList are written to
        /// the TestDefault ini section.
        /// </summary>
        public bool CheckParam()
        {
            if (string.IsNullOrEmpty(SelectTestRecordModel.Model))
            {
                if (mLanguageManager.mLanguage == sriModernUI.SYSTEM_LANGUAGE.CHINESE)
                {
                    MessageBoxDialog messageBox = new MessageBoxDialog("错误", "请输入传感器型号");
                    messageBox.ShowDialog();
                }
                else
                {
                    MessageBoxDialog messageBox = new MessageBoxDialog("Error", "Please enter the sensor model");
                    messageBox.ShowDialog();
                }
                return false;
            }
            if (string.IsNullOrEmpty(SelectTestRecordModel.SerialNumber))
            {

                SelectTestRecordModel.SerialNumber = "";
            }
            // The test name is model + "SN" + serial: model X1 with serial 7 gives X1SN7, and with
            // no serial just X1SN.
            SelectTestRecordModel.TestName = SelectTestRecordModel.Model + "SN" + SelectTestRecordModel.SerialNumber;
            if (SelectTestRecordModel.Id == 0)
            {
                // The new list row is built from the selection through the TestRecordModel
                // constructor. The database insert is given SelectTestRecordModel, and the
                // returned Id is stored on this row, which becomes the selection below.
                TestRecordModel record = new TestRecordModel(SelectTestRecordModel);
                record.IncreaseWeightDataStr = SaveIncreaseWeight(false);
                // Row 0 of mShowTestRecordModelList holds the defaults row; its model and sampling
                // settings go to the TestDefault ini section before the insert.
                mShowTestRecordModelList[0].Model = SelectTestRecordModel.Model;
                mIniParserHelper.WriteInt("TestDefault", "ZeroValueSamplingFrequency", mShowTestRecordModelList[0].ZeroValueSamplingFrequency);
                mIniParserHelper.WriteInt("TestDefault", "ZeroValueStatisticsTimeLength", mShowTestRecordModelList[0].ZeroValueStatisticsTimeLength);
                mIniParserHelper.WriteInt("TestDefault", "NoiseSamplingFrequency", mShowTestRecordModelList[0].NoiseSamplingFrequency);
                mIniParserHelper.WriteInt("TestDefault", "NoiseStatisticsTimeLength", mShowTestRecordModelList[0].NoiseStatisticsTimeLength);
                mIniParserHelper.WriteInt("TestDefault", "KeepLoadingSamplingFrequency", mShowTestRecordModelList[0].KeepLoadingSamplingFrequency);
                mIniParserHelper.WriteInt("TestDefault", "KeepLoadingStatisticsTimeLength", mShowTestRecordModelList[0].KeepLoadingStatisticsTimeLength);
                mIniParserHelper.WriteString("TestDefault", "Model", mShowTestRecordModelList[0].Model);
                record.Id = SqliteHelper.Instance.InsertTestRecord(SelectTestRecordModel);
                // A negative Id from InsertTestRecord means the insert failed; nothing has been
                // added to the lists yet, so returning false leaves them unchanged.
                if (record.Id < 0)
                {
                    if (mLanguageManager.mLanguage == sriModernUI.SYSTEM_LANGUAGE.CHINESE)
                    {
                        MessageBoxDialog messageBox = new MessageBoxDialog("错误", "生成记录失败");
                        messageBox.ShowDialog();
                    }
                    else
                    {
                        MessageBoxDialog messageBox = new MessageBoxDialog("Error", "Record generation failed");
                        messageBox.ShowDialog();
                    }
                    return false;
                }
                // Notes are written to Test\<new Id>\notes.txt; a write failure only shows a
                // dialog, and the record is still kept.
                if (!String.IsNullOrEmpty(NotesText))
                {
                    string savePath = AppDomain.CurrentDomain.BaseDirectory + "Test\\" + record.Id.ToString();
                    Directory.CreateDirectory(savePath);
                    string filePath = savePath + "\\notes.txt";
                    try
                    {
                        File.WriteAllText(filePath, NotesText);
                    }
                    catch (Exception)
                    {
                        if (mLanguageManager.mLanguage == sriModernUI.SYSTEM_LANGUAGE.CHINESE)
                        {
                            MessageBoxDialog messageBox = new MessageBoxDialog("错误", "保存失败");
                            messageBox.ShowDialog();
                        }
                        else
                        {
                            MessageBoxDialog messageBox = new MessageBoxDialog("Error", "Save failed");
                            messageBox.ShowDialog();
                        }
                    }
                }
                // New records go first in mTestRecordModelList but at index 1 of
                // mShowTestRecordModelList, because index 0 stays the defaults row. The selection
                // is taken from index 1 before row 0 is replaced by a fresh model that keeps only
                // Operator and Model.
                mTestRecordModelList.Insert(0, record);
                mShowTestRecordModelList.Insert(1, record);
                SelectTestRecordModel = mShowTestRecordModelList[1];
                // TestTime is stamped after the insert, so the UpdateTestRecord call below is what
                // stores it.
                SelectTestRecordModel.TestTime = DateTime.Now;
                mShowTestRecordModelList[0] = new TestRecordModel();
                mShowTestRecordModelList[0].Operator = SelectTestRecordModel.Operator;
                mShowTestRecordModelList[0].Model = SelectTestRecordModel.Model;
                SqliteHelper.Instance.UpdateTestRecord(SelectTestRecordModel);
            }
            else
            {
                // For an existing record the increase-weight string is replaced only when
                // mIncreaseWeightDataMap has entries, so an empty map keeps the stored string.
                if (mIncreaseWeightDataMap.Count > 0)
                {
                    SelectTestRecordModel.IncreaseWeightDataStr = SaveIncreaseWeight(false);
                }
                // Here the copy runs the other way from the new-record branch: the record's
                // sampling settings go into row 0 and from there to the ini file.
                mShowTestRecordModelList[0].ZeroValueSamplingFrequency = SelectTestRecordModel.ZeroValueSamplingFrequency;
                mShowTestRecordModelList[0].ZeroValueStatisticsTimeLength = SelectTestRecordModel.ZeroValueStatisticsTimeLength;
                mShowTestRecordModelList[0].NoiseSamplingFrequency = SelectTestRecordModel.NoiseSamplingFrequency;
                mShowTestRecordModelList[0].NoiseStatisticsTimeLength = SelectTestRecordModel.NoiseStatisticsTimeLength;
                mShowTestRecordModelList[0].KeepLoadingSamplingFrequency = SelectTestRecordModel.KeepLoadingSamplingFrequency;
                mShowTestRecordModelList[0].KeepLoadingStatisticsTimeLength = SelectTestRecordModel.KeepLoadingStatisticsTimeLength;
                mShowTestRecordModelList[0].Model = SelectTestRecordModel.Model;
                mIniParserHelper.WriteInt("TestDefault", "ZeroValueSamplingFrequency", mShowTestRecordModelList[0].ZeroValueSamplingFrequency);
                mIniParserHelper.WriteInt("TestDefault", "ZeroValueStatisticsTimeLength", mShowTestRecordModelList[0].ZeroValueStatisticsTimeLength);
                mIniParserHelper.WriteInt("TestDefault", "NoiseSamplingFrequency", mShowTestRecordModelList[0].NoiseSamplingFrequency);
                mIniParserHelper.WriteInt("TestDefault", "NoiseStatisticsTimeLength", mShowTestRecordModelList[0].NoiseStatisticsTimeLength);
                mIniParserHelper.WriteInt("TestDefault", "KeepLoadingSamplingFrequency", mShowTestRecordModelList[0].KeepLoadingSamplingFrequency);
                mIniParserHelper.WriteInt("TestDefault", "KeepLoadingStatisticsTimeLength", mShowTestRecordModelList[0].KeepLoadingStatisticsTimeLength);
                mIniParserHelper.WriteString("TestDefault", "Model", mShowTestRecordModelList[0].Model);
                // UpdateDataEvent is raised on the UI thread and waited for before the record is
                // written to the database.
                System.Windows.Application.Current?.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    UpdateDataEvent?.Invoke();
                }));
                SelectTestRecordModel.TestTime = System.DateTime.Now;
                // A negative return from UpdateTestRecord is treated as failure; row 0 and the ini
                // file have already been changed by then.
                if (SqliteHelper.Instance.UpdateTestRecord(SelectTestRecordModel) < 0)
                {
                    if (mLanguageManager.mLanguage == sriModernUI.SYSTEM_LANGUAGE.CHINESE)
                    {
                        MessageBoxDialog messageBox = new MessageBoxDialog("错误", "更新记录失败");
                        messageBox.ShowDialog();
                    }
                    else
                    {
                        MessageBoxDialog messageBox = new MessageBoxDialog("Error", "Update failed");
                        messageBox.ShowDialog();
                    }
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Copies every file of sourceDir into targetDir, creating targetDir when it does not
        /// exist, then recurses into each subdirectory, so the whole tree is mirrored. Files
        /// already in the target that are absent from the source are kept. With overwrite false, an
        /// existing file of the same name makes FileInfo.CopyTo throw, and a nonexistent sourceDir
        /// makes GetFiles throw DirectoryNotFoundException.
        /// </summary>
        public void CopyDirectory(string sourceDir, string targetDir, bool overwrite = true)
        {
            DirectoryInfo dirInfo = new DirectoryInfo(sourceDir);
            DirectoryInfo targetDirInfo = new DirectoryInfo(targetDir);

            if (!targetDirInfo.Exists)
            {
                targetDirInfo.Create();
            }

            // 复制文件
            foreach (FileInfo file in dirInfo.GetFiles())
            {
                string targetFilePath = Path.Combine(targetDirInfo.FullName, file.Name);
                file.CopyTo(targetFilePath, overwrite);
            }

            // 递归复制子目录
            foreach (DirectoryInfo subDir in dirInfo.GetDirectories())
            {
                string targetSubDir = Path.Combine(targetDirInfo.FullName, subDir.Name);
                CopyDirectory(subDir.FullName, targetSubDir, overwrite);
            }
        }

        /// <summary>
        /// Copies the selected record's folder Test\&lt;Id&gt; to a folder the user picks; a record
        /// with Id 0 or without that folder only gets the no-data dialog.
        /// </summary>
        public void ExportData(object o)
        {
            string sourceDir = AppDomain.CurrentDomain.BaseDirectory + "Test\\" + SelectTestRecordModel.Id.ToString();
            if (Directory.Exists(sourceDir) && SelectTestRecordModel.Id != 0)
            {
                using (System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog())
                {
                    dlg.RootFolder = Environment.SpecialFolder.Desktop; // 设置根文件夹
                    dlg.ShowNewFolderButton = true; // 显示新建文件夹按钮
                    if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        string testifPath = AppDomain.CurrentDomain.BaseDirectory + "Test\\" + SelectTestRecordModel.Id.ToString() + "\\Multiple";
                        // The destination is named TestName_Id, for example X1SN7_42 for record
                        // 42. A record with a Multiple subfolder is named Model_Multiple_ plus
                        // TestTime as yyyy-MM-dd_HH-mm-ss instead, and a null TestTime leaves just
                        // Model_Multiple_.
                        string savePath = dlg.SelectedPath + "\\" + SelectTestRecordModel.TestName + "_" + SelectTestRecordModel.Id.ToString();
                        if (Directory.Exists(testifPath))
                        {
                            savePath = dlg.SelectedPath + "\\" + SelectTestRecordModel.Model + "_Multiple_" + SelectTestRecordModel.TestTime?.ToString("yyyy-MM-dd_HH-mm-ss");
                        }

                        // CopyDirectory is called with overwrite left at true, so exporting the
                        // same record twice to the same place replaces the earlier files.
                        CopyDirectory(sourceDir, savePath);
                    }
                }
            }
            else
            {
                if (mLanguageManager.mLanguage == sriModernUI.SYSTEM_LANGUAGE.CHINESE)
                {
                    MessageBoxDialog messageBox = new MessageBoxDialog("错误", "没有测试数据");
                    messageBox.ShowDialog();
                }
                else
                {
                    MessageBoxDialog messageBox = new MessageBoxDialog("Error", "No test data available");
                    messageBox.ShowDialog();
                }
                return;
            }
        }

        /// <summary>
        /// Works as a start/stop toggle. While a noise test runs, it only clears mNoiseTestFlag and
        /// sets mNoiseStopFlag; OnCheckNoiseTestThreadFunction polls that flag and performs the
        /// stop. Otherwise it validates the record and the noise settings, prepares the output
        /// folder, starts the acquisition and hands monitoring to a background thread.
        /// </summary>
        public void StartNoiseTest(object o)
        {
            if (mNoiseTestFlag)
            {
                mNoiseTestFlag = false;
                System.Windows.Application.Current?.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    OnSetMenuLanguage();
                }));
                mNoiseStopFlag = true;
                return;
            }
            else
            {
                // CheckParam may insert a new record, which gives SelectTestRecordModel the Id
                // used in the save path below.
                if (!CheckParam())
                {
                    IsEnableTextBox = true;
                    mNoiseTestFlag = false;
                    return;
                }
                // Both the statistics time length and the sampling frequency must be positive;
                // either failing shows a dialog and returns without touching the stop flags.
                if (SelectTestRecordModel.NoiseStatisticsTimeLength <= 0)
                {
                    System.Windows.Application.Current?.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        if (mLanguageManager.mLanguage == sriModernUI.SYSTEM_LANGUAGE.CHINESE)
                        {
                            MessageBoxDialog messageBox = new MessageBoxDialog("错误", "噪声测试时间不能小于等于0");
                            messageBox.ShowDialog();
                        }
                        else
                        {
                            MessageBoxDialog messageBox = new MessageBoxDialog("Error", "The noise test time must be greater than 0");
                            messageBox.ShowDialog();
                        }
                        IsEnableTextBox = true;
                    }));
                    mNoiseTestFlag = false;
                    return;
                }
                if (SelectTestRecordModel.NoiseSamplingFrequency <= 0)
                {
                    System.Windows.Application.Current?.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        if (mLanguageManager.mLanguage == sriModernUI.SYSTEM_LANGUAGE.CHINESE)
                        {
                            MessageBoxDialog messageBox = new MessageBoxDialog("错误", "噪声测试采样频率需要大于0");
                            messageBox.ShowDialog();
                        }
                        else
                        {
                            MessageBoxDialog messageBox = new MessageBoxDialog("Error", "The sampling frequency for noise testing needs to be greater than 0");
                            messageBox.ShowDialog();
                        }
                    }));
                    IsEnableTextBox = true;
                    mNoiseTestFlag = false;
                    return;
                }
                // Old noise rows and the old image are cleared on the UI thread before the new run
                // starts.
                System.Windows.Application.Current?.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    mNoiseDataModelList.Clear();
                    ImageSourceNoise = null;
                }));

                string savePath = AppDomain.CurrentDomain.BaseDirectory + "Test\\" + SelectTestRecordModel.Id.ToString() + "\\Noise";
                if (mSlavesDataList.Count > 0)
                {
                    savePath = AppDomain.CurrentDomain.BaseDirectory + "Test\\" + SelectTestRecordModel.Id.ToString() + "\\Multiple\\" + SelectSlaveData + "\\Noise";
                }
                Directory.CreateDirectory(savePath);
                string autoSaveDir = "";
                string fileName = savePath + "\\Noise.txt";
                // With AutoSave, the AutoSave folder is emptied of files (subfolders are left
                // alone) and recreated, and errors while deleting are ignored. The appended
                // backslash makes autoSaveDir end with a separator before it goes to ExecuteTest;
                // without AutoSave an empty string is passed.
                if (AutoSave)
                {
                    autoSaveDir = savePath + "\\AutoSave";

                    try
                    {
                        if (Directory.Exists(autoSaveDir))
                        {
                            foreach (string file in Directory.EnumerateFiles(autoSaveDir))
                            {
                                File.Delete(file);
                            }
                        }

                    }
                    catch (Exception)
                    {


                    }
                    Directory.CreateDirectory(autoSaveDir);
                    autoSaveDir += "\\";
                }

                // Deleting the old file means no earlier Noise.txt remains at the path handed to
                // ExecuteTest.
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
                // mAutoStopFlag is cleared before starting; a set flag would make the watcher stop
                // the new run at its first poll.
                mAutoStopFlag = false;
                bool ret = false;
                // ExecuteTest runs on the UI thread, and ret is read only after the synchronous
                // Invoke returns. PreSetCommunicateConfig is called only outside an auto test.
                System.Windows.Application.Current?.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    if (!mAutoTestFlag)
                    {
                        PreSetCommunicateConfig();
                    }
                    ret = mRDPageViewModel.ExecuteTest(SelectTestRecordModel.NoiseStatisticsTimeLength, SelectTestRecordModel.NoiseSamplingFrequency, fileName, false, true, 600, autoSaveDir, false);
                }));

                // On success the stop flag is cleared before the watcher thread starts, so it does
                // not see a stale stop request. As a background thread, the watcher does not keep
                // the process alive on exit.
                if (ret)
                {
                    mNoiseTestFlag = true;
                    System.Windows.Application.Current?.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        OnSetMenuLanguage();
                    }));
                    mNoiseStopFlag = false;
                    new System.Threading.Thread(new System.Threading.ThreadStart(OnCheckNoiseTestThreadFunction))
                    {
                        IsBackground = true
                    }.Start();
                    return;
                }
            }
            // Reached only when ExecuteTest returns false. The noise and auto flags are cleared
            // and mAutoStopFlag is set, which the watchers in this file treat as a stop request.
            mNoiseTestFlag = false;
            mAutoTestFlag = false;
            mAutoStopFlag = true;
        }

        /// <summary>
        /// The same toggle as StartNoiseTest, for the communication test: a call while it runs only
        /// sets mCommunicateStopFlag. Outside an auto test, a start first clears CommunicateResult
        /// and saves that to the database, clears the list and image, and loads the configuration.
        /// When mHasConmunicateConfigFlag is false after SetCommunicateConfig, a dialog is shown
        /// and nothing starts. During an auto test these steps are skipped.
        /// </summary>
        public void StartCommunicateTest(object o)
        {

            if (mCommunicateTestFlag)
            {
                mCommunicateTestFlag = false;
                System.Windows.Application.Current?.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    OnSetMenuLanguage();
                }));
                mCommunicateStopFlag = true;
                return;
            }
            if (!CheckParam())
            {
                IsEnableTextBox = true;
                mCommunicateTestFlag = false;
                return;
            }
            if (!mAutoTestFlag)
            {
                SelectTestRecordModel.CommunicateResult = "";
                SqliteHelper.Instance.UpdateTestRecord(SelectTestRecordModel);
                mCommunicateList.Clear();
                ClearCommunicateImage();
                SetCommunicateConfig();
                if (!mHasConmunicateConfigFlag)
                {
                    System.Windows.Application.Current?.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        if (mLanguageManager.mLanguage == sriModernUI.SYSTEM_LANGUAGE.CHINESE)
                        {
                            MessageBoxDialog messageBox = new MessageBoxDialog("错误", "没有通信测试项");
                            messageBox.ShowDialog();
                        }
                        else
                        {
                            MessageBoxDialog messageBox = new MessageBoxDialog("Error", "No communication test items");
                            messageBox.ShowDialog();
                        }
                    }));
                    return;
                }
            }

            IsEnableTextBox = false;
            mCommunicateTestFlag = true;
            System.Windows.Application.Current?.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                OnSetMenuLanguage();
            }));
            // The stop flag is cleared before OnCheckCommunicateTestThreadFunction starts, as in
            // StartNoiseTest, after SetCommunicateTestStatus(true) has been passed to
            // mRDPageViewModel.
            mCommunicateStopFlag = false;
            mRDPageViewModel.SetCommunicateTestStatus(true);
            new System.Threading.Thread(new System.Threading.ThreadStart(OnCheckCommunicateTestThreadFunction))
            {
                IsBackground = true
            }.Start();
        }

        /// <summary>
        /// Background watcher for a noise run, started by StartNoiseTest. It goes through the same
        /// stages as the temperature watcher (acquisition end, error check, capture handshake) but
        /// computes only peak-to-peak and an RMS estimate per channel. The whole body sits in one
        /// try, so any exception clears the flags, including mAutoTestFlag, and shows its message
        /// in a dialog; mNoiseCompeleteFlag is set only on the success path.
        /// </summary>
        private void OnCheckNoiseTestThreadFunction()
        {
            try
            {
                while (mRDPageViewModel.mTestFlag)
                {
                    if (mNoiseStopFlag || mAutoStopFlag)
                    {
                        System.Windows.Application.Current?.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                        {
                            mRDPageViewModel.TestStop(false);
                            mNoiseTestFlag = false;
                            mAutoTestFlag = false;
                            OnSetMenuLanguage();
                        }));
                        return;
                    }
                    System.Threading.Thread.Sleep(1);
                }

                // An acquisition ending with mTestErrorFlag set produces no results and leaves
                // mNoiseCompeleteFlag unset.
                if (mRDPageViewModel.mTestErrorFlag)
                {
                    System.Windows.Application.Current?.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        mRDPageViewModel.TestStop(false);
                        mNoiseTestFlag = false;
                        mAutoTestFlag = false;
                        OnSetMenuLanguage();
                    }));
                    return;
                }

                // The same handshake as in the temperature watcher: the loop ends only when
                // another thread clears the flag, and the stop flags still end the run while it
                // waits.
                MainWindow.SwithCaptureFlag = true;
                while (MainWindow.SwithCaptureFlag)
                {
                    if (mNoiseStopFlag || mAutoStopFlag)
                    {
                        System.Windows.Application.Current?.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                        {
                            mRDPageViewModel.TestStop(false);
                            mNoiseTestFlag = false;
                            mAutoTestFlag = false;
                            OnSetMenuLanguage();
                        }));
                        return;
                    }
                    System.Threading.Thread.Sleep(1);
                }

                string result = "";
                for (int cj = 0; cj < RDPageViewModel.mRealDataList.Count; cj++)
                {
                    if (RDPageViewModel.G_SaveData[RDPageViewModel.mRealDataList[cj].channelIndex].Count > 0)
                    {
                        CalcDataModel noiseDataModel = new CalcDataModel();
                        noiseDataModel.Name = RDPageViewModel.mRealDataList[cj].CheckBoxContent;
                        // RMS is estimated from peak-to-peak as (max - min) / 6.6; for example,
                        // min 100 and max 103.3 give peak-to-peak 3.3 and RMS 0.5, stored as
                        // "0.500000". Peak-to-peak follows the F0/F6 rule by unit, while RMS is
                        // always F6.
                        double maxToMin = RDPageViewModel.G_SaveData[RDPageViewModel.mRealDataList[cj].channelIndex].Max() - RDPageViewModel.G_SaveData[RDPageViewModel.mRealDataList[cj].channelIndex].Min();
                        double rms = maxToMin / 6.6;
                        if (mRDPageViewModel.SelectProtocol == "Default" && mRDPageViewModel.SelectUnit == "AD Count")
                        {
                            noiseDataModel.PeakToPeak = maxToMin.ToString("F0");
                        }
                        else
                        {
                            noiseDataModel.PeakToPeak = maxToMin.ToString("F6");
                        }
                        noiseDataModel.Rms = rms.ToString("F6");
                        // Entries are Name,PeakToPeak,Rms. A ';' is appended after an entry unless
                        // it comes from the last channel in mRealDataList, so channels A and B
                        // give "A,3.300000,0.500000;B,...".
                        result += (noiseDataModel.Name + "," + noiseDataModel.PeakToPeak + "," + noiseDataModel.Rms);
                        if (cj < RDPageViewModel.mRealDataList.Count - 1)
                        {
                            result += ";";
                        }
                        System.Windows.Application.Current?.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                        {
                            mNoiseDataModelList.Add(noiseDataModel);
                        }));

                    }
                }

                // The record is written again and the output folder created before SaveNoiseResult
                // runs. The folder layout matches the one StartNoiseTest prepared, including
                // Multiple\<SelectSlaveData> when mSlavesDataList has entries.
                SqliteHelper.Instance.UpdateTestRecord(SelectTestRecordModel);
                string savePath = AppDomain.CurrentDomain.BaseDirectory + "Test\\" + SelectTestRecordModel.Id.ToString() + "\\Noise";
                if (mSlavesDataList.Count > 0)
                {
                    savePath = AppDomain.CurrentDomain.BaseDirectory + "Test\\" + SelectTestRecordModel.Id.ToString() + "\\Multiple\\" + SelectSlaveData + "\\Noise";
                }
                Directory.CreateDirectory(savePath);
                SaveNoiseResult(result);
                // ImageSourceNoise takes the frame read after the handshake and is encoded to
                // Noise.bmp on the UI thread, overwriting any earlier image; the extension switch
                // picks BMP for this name.
                ImageSourceNoise = MainWindow.gCaptureBitmapSource;
                System.Threading.Thread.Sleep(100);
                string filePath = savePath + "\\Noise.bmp";
                System.Windows.Application.Current?.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    System.Windows.Media.Imaging.BitmapEncoder encoder = null;
                    if (encoder == null)
                    {
                        string extension = Path.GetExtension(filePath).ToLower();
                        switch (extension)
                        {
                            case ".jpg":
                            case ".jpeg":
                                encoder = new System.Windows.Media.Imaging.JpegBitmapEncoder();
                                break;
                            case ".bmp":
                                encoder = new System.Windows.Media.Imaging.BmpBitmapEncoder();
                                break;
                            case ".gif":
                                encoder = new System.Windows.Media.Imaging.GifBitmapEncoder();
                                break;
                            case ".tif":
                            case ".tiff":
                                encoder = new System.Windows.Media.Imaging.TiffBitmapEncoder();
                                break;
                            default:
                                encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
                                break;
                        }
                    }
                    encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(ImageSourceNoise));
                    using (FileStream fileStream = new FileStream(filePath, FileMode.Create))
                    {
                        encoder.Save(fileStream);
                    }


                    // The completion flags are set inside the same Invoke, after the file is
                    // written. An exception from the encode or write comes out of Invoke into the
                    // catch below, so mNoiseCompeleteFlag stays false in that case.
                    IsEnableTextBox = true;
                    mNoiseTestFlag = false;
                    OnSetMenuLanguage();
                    mNoiseCompeleteFlag = true;
                }));

            }
            catch (Exception ex)
            {
                System.Windows.Application.Current?.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    IsEnableTextBox = true;
                    mNoiseTestFlag = false;
                    mAutoTestFlag = false;
                    OnSetMenuLanguage();
                    if (mLanguageManager.mLanguage == sriModernUI.SYSTEM_LANGUAGE.CHINESE)
                    {
                        MessageBoxDialog messageBox = new MessageBoxDialog("错误", ex.Message);
                        messageBox.ShowDialog();
                    }
                    else
                    {
                        MessageBoxDialog messageBox = new MessageBoxDialog("Error", ex.Message);
                        messageBox.ShowDialog();
                    }
                }));
            }
        }
    }
}
