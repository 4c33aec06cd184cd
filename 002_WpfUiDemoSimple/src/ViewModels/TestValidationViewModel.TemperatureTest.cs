/*
 * Runs the measurement test sequence and handles manual start, stop and delete commands for the
 * temperature-drift, temperature-collection and increase-weight tests. OnAutoTestThreadFunction
 * runs on a worker thread and steps through the noise, zero, keep-loading, temperature-drift,
 * direction, aggravate and communication stages in turn. For each stage it switches the tab on the
 * UI thread, calls that stage's Start method and then polls the stage's running flag until it
 * clears. The stages and the manual commands share state through plain boolean flags such as
 * mAutoTestFlag, mAutoStopFlag and each test's Test, Stop and Compelete flags, and these are read
 * across threads. UI and model updates are sent through Dispatcher.Invoke at ContextIdle priority,
 * and results are written below the application's base directory under Test\<record Id>\.
 */
using weldeTia;
using pelmeNex;
using telnoDex;
using sriModernUI;
using renroNo;
using cyvaTro;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using Wpf.Ui.Demo.Simple.DataAccess;
using Wpf.Ui.Demo.Simple.Models;
using Wpf.Ui.Demo.Simple.Views.Control;

namespace Wpf.Ui.Demo.Simple.ViewModels
{
    /// <summary>
    /// 验证测试实现
    /// </summary>
    public partial class TestValidationViewModel : INotifyPropertyChanged
    {
        #region 自动测试
        /// <summary>
        /// 自动测试线程
        /// </summary>
        public void OnAutoTestThreadFunction()
        {
            // Every stage follows the same pattern. If its Is...AutoTest box is ticked and the run
            // is still live, the tab is switched, the stage's flags are cleared, its Start method
            // is called and this thread polls the stage's running flag every millisecond. If the
            // box is unticked, the stage's complete flag is set to true so the chain moves on to
            // the next stage.
            if (IsNoiseAutoTest && mAutoTestFlag)
            {
                // Invoke is synchronous, so the tab switch finishes before the test starts.
                // Because of the ?. operator, nothing is dispatched when there is no current
                // Application.
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    SelectedTabIndex = 4;
                }, System.Windows.Threading.DispatcherPriority.ContextIdle);
                // Both flags are cleared before the start call. If StartNoiseTest leaves
                // mNoiseTestFlag false, the wait loop below ends at once.
                mNoiseCompeleteFlag = false;
                mNoiseTestFlag = false;
                StartNoiseTest(null);
            }
            else
            {
                mNoiseCompeleteFlag = true;
            }
            // Clearing mAutoTestFlag from another thread ends this wait and every other stage wait
            // in this method, so the sequence can be cancelled.
            while (mNoiseTestFlag && mAutoTestFlag)
            {
                Thread.Sleep(1);
            }
            // When noise was ticked, only code outside this method can set mNoiseCompeleteFlag to
            // true. If it stays false, every later stage is skipped, the communication stage
            // included, and control goes straight to the data-writing check at the end.
            if (mNoiseCompeleteFlag)
            {
                mZeroCompeleteFlag = false;
                mZeroTestFlag = false;
                // Unlike the later stages, the zero stage's completion check below does not stop
                // at this point; mAutoTestFlag is tested again before each following stage starts.
                if (IsZeroAutoTest && mAutoTestFlag)
                {
                    Application.Current?.Dispatcher.Invoke(() =>
                    {
                        IsEnableTextBox = false;
                        SelectedTabIndex = 3;
                    }, System.Windows.Threading.DispatcherPriority.ContextIdle);
                    // StartZeroValueTest is called from this worker thread. The tab switch above
                    // has already disabled the inputs through IsEnableTextBox.
                    StartZeroValueTest(null);
                }
                else
                {
                    mZeroCompeleteFlag = true;
                }

                while (mZeroTestFlag && mAutoTestFlag)
                {
                    Thread.Sleep(1);
                }
                // From here on, each stage also needs the run to still be live, not only the
                // previous stage to be complete.
                if (mZeroCompeleteFlag && mAutoTestFlag)
                {
                    mKeepLoadingCompeleteFlag = false;
                    mKeepLoadingTestFlag = false;
                    if (IsKeepLoadingAutoTest)
                    {
                        Application.Current?.Dispatcher.Invoke(() =>
                        {
                            IsEnableTextBox = false;
                            SelectedTabIndex = 5;
                        }, System.Windows.Threading.DispatcherPriority.ContextIdle);
                        StartKeepLoadingTest(null);
                    }
                    else
                    {
                        mKeepLoadingCompeleteFlag = true;
                    }
                    while (mKeepLoadingTestFlag && mAutoTestFlag)
                    {
                        Thread.Sleep(1);
                    }
                    if (mKeepLoadingCompeleteFlag && mAutoTestFlag)
                    {
                        // mTemperatureTestFlag is also the running flag of StartTemperatureTest,
                        // so a manual temperature collection and the drift stage cannot both be
                        // tracked at once.
                        mTemperatureDefaultCompeleteFlag = false;
                        mTemperatureTestFlag = false;
                        if (IsTemperatureAutoTest && mAutoTestFlag)
                        {
                            Application.Current?.Dispatcher.Invoke(() =>
                            {
                                IsEnableTextBox = false;
                                SelectedTabIndex = 6;
                            }, System.Windows.Threading.DispatcherPriority.ContextIdle);
                            // On success StartTemperatureDefaultTest sets mTemperatureTestFlag to
                            // true and starts a checking thread, so the loop below waits for it.
                            // On an ExecuteTest failure it clears mAutoTestFlag, which ends the
                            // whole run. If one of its parameter checks fails instead, it returns
                            // with mAutoTestFlag untouched. In that case direction and aggravate
                            // are skipped, but communication still runs.
                            StartTemperatureDefaultTest(null);
                        }
                        else
                        {
                            mTemperatureDefaultCompeleteFlag = true;
                        }

                        while (mTemperatureTestFlag && mAutoTestFlag)
                        {
                            Thread.Sleep(1);
                        }

                        // Direction and aggravate run only when the drift stage reports complete.
                        if (mTemperatureDefaultCompeleteFlag && mAutoTestFlag)
                        {
                            if (IsDiretionAutoTest)
                            {
                                mDiretionTestFlag = false;
                                mDiretionCompeleteFlag = false;
                                Application.Current?.Dispatcher.Invoke(() =>
                                {
                                    IsEnableTextBox = false;
                                    // Tab indices do not follow run order: direction uses tab 8
                                    // and aggravate uses tab 7.
                                    SelectedTabIndex = 8;
                                }, System.Windows.Threading.DispatcherPriority.ContextIdle);
                                StartDiretionTest(null);
                            }
                            else
                            {
                                mDiretionCompeleteFlag = true;
                            }

                            while (mDiretionTestFlag && mAutoTestFlag)
                            {
                                Thread.Sleep(1);
                            }

                            if (mDiretionCompeleteFlag && mAutoTestFlag)
                            {
                                if (IsAggravateAutoTest)
                                {
                                    // No Start method is called for the aggravate stage. This
                                    // thread sets mIncreaseWeightTestFlag itself and hands the
                                    // work to OnCheckAggravateTestThreadFunction on a background
                                    // thread. The loop below ends only when that flag goes false
                                    // or the run is cancelled.
                                    mIncreaseWeightTestFlag = true;
                                    mIncreaseWeightCompeleteFlag = false;
                                    Application.Current?.Dispatcher.Invoke(() =>
                                    {
                                        IsEnableTextBox = false;
                                        SelectedTabIndex = 7;
                                    }, System.Windows.Threading.DispatcherPriority.ContextIdle);

                                    Thread checkAggravateTestThread = new Thread(OnCheckAggravateTestThreadFunction)
                                    {
                                        IsBackground = true
                                    };
                                    checkAggravateTestThread.Start();
                                }

                                while (mIncreaseWeightTestFlag && mAutoTestFlag)
                                {
                                    Thread.Sleep(1);
                                }
                            }
                        }
                    }
                }

                // Communication runs whenever noise completed and the run is live, even if the
                // zero or later stages did not complete.
                if (mAutoTestFlag)
                {
                    mCommunicateTestFlag = false;
                    if (IsCommunicateAutoTest)
                    {
                        if (mAutoTestFlag)
                        {
                            // The screenshot is taken only when at least one of the noise, zero,
                            // keep-loading or temperature stages was ticked. StartCommunicateTest
                            // is still called below either way.
                            if (IsNoiseAutoTest || IsZeroAutoTest || IsKeepLoadingAutoTest || IsTemperatureAutoTest)
                            {
                                Application.Current?.Dispatcher.Invoke(() =>
                                {
                                    SelectedTabIndex = 2;
                                }, System.Windows.Threading.DispatcherPriority.ContextIdle);
                                // The capture starts at least one second after the switch to tab
                                // 2.
                                Thread.Sleep(1000);
                                // For record Id 12 the picture goes to
                                // <base>\Test\12\Communication\<mCommunicatePictureName>.bmp.
                                // CreateDirectory does nothing if the folder already exists.
                                string dir1 = System.AppDomain.CurrentDomain.BaseDirectory + "Test\\" + SelectTestRecordModel.Id.ToString() + "\\Communication";
                                Directory.CreateDirectory(dir1);
                                string fileName = dir1 + "\\" + mCommunicatePictureName + ".bmp";

                                // This is a handshake: setting SwithCaptureFlag asks MainWindow
                                // for a capture, and this thread spins until the flag is cleared
                                // before reading gCaptureBitmapSource. This loop does not check
                                // mAutoTestFlag, so cancelling the run does not end it.
                                MainWindow.SwithCaptureFlag = true;
                                while (MainWindow.SwithCaptureFlag)
                                {
                                    Thread.Sleep(1);
                                }

                                Application.Current?.Dispatcher.Invoke(() =>
                                {
                                    // Encoding, saving and adding to ImageCollection all run
                                    // inside this UI-thread Invoke, together with the bitmap read.
                                    BitmapSource bitmap = MainWindow.gCaptureBitmapSource;

                                    BitmapEncoder encoder = null;
                                    if (encoder == null)
                                    {
                                        // The encoder is chosen from the file extension, and any
                                        // extension not listed gets PNG. The fileName built above
                                        // always ends in ".bmp", so BmpBitmapEncoder is used.
                                        string ext = Path.GetExtension(fileName).ToLower();
                                        switch (ext)
                                        {
                                            case ".jpg":
                                            case ".jpeg":
                                                encoder = new JpegBitmapEncoder();
                                                break;
                                            case ".bmp":
                                                encoder = new BmpBitmapEncoder();
                                                break;
                                            case ".gif":
                                                encoder = new GifBitmapEncoder();
                                                break;
                                            case ".tif":
                                            case ".tiff":
                                                encoder = new TiffBitmapEncoder();
                                                break;
                                            default:
                                                encoder = new PngBitmapEncoder();
                                                break;
                                        }
                                    }
                                    encoder.Frames.Add(BitmapFrame.Create(bitmap));
                                    // FileMode.Create overwrites a picture of the same name from
                                    // an earlier run.
                                    using (FileStream fs = new FileStream(fileName, FileMode.Create))
                                    {
                                        encoder.Save(fs);
                                    }
                                    // The record is saved once here, after the image is written,
                                    // and again below after CommunicateResult is set.
                                    SqliteHelper.Instance.UpdateTestRecord(SelectTestRecordModel);

                                    CommunicateScreenshotModel communicateScreenshotModel = new CommunicateScreenshotModel();
                                    communicateScreenshotModel.FilePath = fileName;
                                    communicateScreenshotModel.FileName = mCommunicatePictureName;
                                    communicateScreenshotModel.ImageData = bitmap;
                                    ImageCollection.Add(communicateScreenshotModel);

                                    NameValueModel nameValue = new NameValueModel();
                                    nameValue.Name = mCommunicatePictureName;
                                    if (mRDPageViewModel.GetCommunicateResult())
                                    {
                                        nameValue.CommunicateResult = 0;   //成功
                                    }
                                    else
                                    {
                                        nameValue.CommunicateResult = 2;   //失败
                                    }
                                    // The stored value is "name,code;", for example "Comm,2;" for
                                    // a failed check. The assignment replaces any earlier value
                                    // rather than appending to it.
                                    SelectTestRecordModel.CommunicateResult = mCommunicatePictureName + "," + nameValue.CommunicateResult.ToString() + ";";
                                    SqliteHelper.Instance.UpdateTestRecord(SelectTestRecordModel);
                                    mCommunicateList.Add(nameValue);
                                }, System.Windows.Threading.DispatcherPriority.ContextIdle);
                            }
                        }

                        // StartCommunicateTest is called after the screenshot, so the picture
                        // shows the state before the communication test.
                        StartCommunicateTest(null);
                    }
                    while (mCommunicateTestFlag && mAutoTestFlag)
                    {
                        Thread.Sleep(1);
                    }
                }
            }
            // Test data is written only when the run reached this point without being cancelled.
            // mAutoTestFlag is cleared afterwards in every case, which marks the sequence as
            // finished for the other methods that read it.
            if (mAutoTestFlag)
            {
                //开启写入测试数据线程
                Thread autoThread = new Thread(OnAutoWriteDataThreadFunction)
                {
                    IsBackground = true
                };
                autoThread.Start();
            }
            mAutoTestFlag = false;

            // The inputs are re-enabled and the menu text refreshed on the UI thread, whether the
            // run finished or was cancelled.
            Application.Current?.Dispatcher.Invoke(() =>
            {
                IsEnableTextBox = true;
                OnSetMenuLanguage();
            }, System.Windows.Threading.DispatcherPriority.ContextIdle);
        }
        #endregion

        #region notes
        /// <summary>
        /// 保存备注
        /// </summary>
        /// <param name="o"></param>
        public void SaveNotes(object o)
        {
            // NotesText is read before CheckParam. Empty or null notes leave any existing
            // notes.txt as it is.
            string notes = NotesText;
            if (!CheckParam())
            {
                return;
            }
            if (!string.IsNullOrEmpty(notes))
            {
                NotesText = notes;
                // Notes are stored in <base>\Test\<Id>\notes.txt, and WriteAllText replaces the
                // whole file.
                string dir = System.AppDomain.CurrentDomain.BaseDirectory + "Test\\" + SelectTestRecordModel.Id.ToString();
                Directory.CreateDirectory(dir);
                string fileName = dir + "\\notes.txt";
                try
                {
                    File.WriteAllText(fileName, NotesText);
                }
                catch (Exception)
                {

                    // The exception is discarded and only a localized "save failed" dialog is
                    // shown.
                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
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
        }
        #endregion

        #region 温度漂移
        /// <summary>
        /// 开始温度漂移测试
        /// </summary>
        /// <param name="o"></param>
        public void StartTemperatureDefaultTest(object o)
        {
            // The method toggles. While a drift test runs, a second call acts as Stop: it raises
            // mTemperatureDefaultStopFlag and mAutoStopFlag for the threads that poll them;
            // OnIncreaseWeightBeforeTestThreadFunction is one of these.
            if (mTemperatureTestFlag)
            {
                mTemperatureTestFlag = false;
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    OnSetMenuLanguage();
                }, System.Windows.Threading.DispatcherPriority.ContextIdle);
                mTemperatureDefaultStopFlag = true;
                mAutoStopFlag = true;
                return;
            }
            // When CheckParam fails, IsEnableTextBox is set directly from the calling thread. The
            // two checks below set it inside a dispatcher call instead.
            if (!CheckParam())
            {
                IsEnableTextBox = true;
                mTemperatureTestFlag = false;
                return;
            }
            // Both the sampling rate and the statistics time length must be positive. A value of 0
            // or less shows a localized error and leaves the test not running.
            if (SelectTestRecordModel.TemperatureSamplingFrequency <= 0)
            {
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                    {
                        MessageBoxDialog messageBox = new MessageBoxDialog("错误", "温漂采样率需要大于0");
                        messageBox.ShowDialog();
                    }
                    else
                    {
                        MessageBoxDialog messageBox = new MessageBoxDialog("Error", "Temperature drift sampling rate needs to be greater than 0");
                        messageBox.ShowDialog();
                    }
                    IsEnableTextBox = true;
                }, System.Windows.Threading.DispatcherPriority.ContextIdle);
                mTemperatureTestFlag = false;
                return;
            }

            if (SelectTestRecordModel.TemperatureStatisticsTimeLength <= 0)
            {
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                    {
                        MessageBoxDialog messageBox = new MessageBoxDialog("错误", "温漂测试时间需要大于0");
                        messageBox.ShowDialog();
                    }
                    else
                    {
                        MessageBoxDialog messageBox = new MessageBoxDialog("Error", "The temperature drift test time needs to be greater than 0");
                        messageBox.ShowDialog();
                    }
                    IsEnableTextBox = true;
                }, System.Windows.Threading.DispatcherPriority.ContextIdle);
                mTemperatureTestFlag = false;
                return;
            }

            // Earlier drift results and the drift image are cleared before the new run starts.
            Application.Current?.Dispatcher.Invoke(() =>
            {
                mTemperatureDefaultList.Clear();
                ImageSourceTemperature = null;
            }, System.Windows.Threading.DispatcherPriority.ContextIdle);

            // With no slaves the folder is Test\<Id>\Temperature. With slaves it is
            // Test\<Id>\Multiple\<SelectSlaveData>\Temperature.
            string dir = System.AppDomain.CurrentDomain.BaseDirectory + "Test\\" + SelectTestRecordModel.Id.ToString() + "\\Temperature";
            if (mSlavesDataList.Count > 0)
            {
                dir = System.AppDomain.CurrentDomain.BaseDirectory + "Test\\" + SelectTestRecordModel.Id.ToString() + "\\Multiple\\" + SelectSlaveData + "\\Temperature";
            }
            Directory.CreateDirectory(dir);
            bool testResult = false;
            string autoSaveDir = "";
            string fileName = dir + "\\Temperature.txt";
            // With AutoSave on, files directly inside the AutoSave folder are deleted (subfolders
            // are left) and delete errors are ignored. A trailing backslash is then added so the
            // path can serve as a file-name prefix. With AutoSave off, an empty string is passed.
            if (AutoSave)
            {
                autoSaveDir = dir + "\\AutoSave";
                try
                {
                    if (Directory.Exists(autoSaveDir))
                    {
                        string[] files = Directory.EnumerateFiles(autoSaveDir).ToArray();
                        foreach (string file in files)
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
            // An old Temperature.txt is removed so the output file holds only this run's data.
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
            // mAutoStopFlag is reset before starting so a stop left over from an earlier run does
            // not end this one.
            mAutoStopFlag = false;
            Application.Current?.Dispatcher.Invoke(() =>
            {
                // PreSetCommunicateConfig runs only for manual starts; an auto run skips it.
                if (!mAutoTestFlag)
                {
                    PreSetCommunicateConfig();
                }
                // testResult is assigned inside the closure. This is reliable because Invoke
                // returns only after the lambda has run.
                testResult = mRDPageViewModel.ExecuteTest(SelectTestRecordModel.TemperatureStatisticsTimeLength, SelectTestRecordModel.TemperatureSamplingFrequency, fileName, false, true, 600, autoSaveDir, false);
            }, System.Windows.Threading.DispatcherPriority.ContextIdle);

            // On success the flag is set and OnCheckTemperatureDefaultTestThreadFunction watches
            // the test on a background thread. The early return keeps the failure resets below
            // from running.
            if (testResult)
            {
                mTemperatureTestFlag = true;
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    OnSetMenuLanguage();
                }, System.Windows.Threading.DispatcherPriority.ContextIdle);
                mTemperatureDefaultStopFlag = false;
                Thread checkTemperatureDefaultTestThread = new Thread(OnCheckTemperatureDefaultTestThreadFunction)
                {
                    IsBackground = true
                };
                checkTemperatureDefaultTestThread.Start();
                return;
            }
            // If ExecuteTest fails, the drift test is marked stopped and mAutoTestFlag is cleared
            // as well, which ends any auto sequence in progress.
            mTemperatureTestFlag = false;
            mTemperatureDefaultStopFlag = true;
            mAutoTestFlag = false;
            mAutoStopFlag = true;
        }
        #endregion

        #region 温度采集
        /// <summary>
        /// 开始温度测试
        /// </summary>
        /// <param name="o"></param>
        public void StartTemperatureTest(object o)
        {
            // The method toggles. A second call stops acquisition and the sampling timer, then
            // computes peak-to-peak values before WriteTemperature. That order matters because
            // TemperaturePP.csv is written from the list CalcTemperaturePP fills.
            if (mTemperatureTestFlag)
            {
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    mRDPageViewModel.TestStop(false);
                }, System.Windows.Threading.DispatcherPriority.ContextIdle);
                mSerialPortTimer.Stop();
                CalcTemperaturePP();
                WriteTemperature();
                mTemperatureTestFlag = false;
                OnSetMenuLanguage();
                IsEnableTextBox = true;
            }
            else
            {
                // If there is no connection, one connect attempt is made through ConnectOrStop. If
                // that still leaves no connection, the method returns without a message.
                if (!mConnectFlag)
                {
                    ConnectOrStop(null);
                    if (!mConnectFlag)
                    {
                        return;
                    }
                }
                if (!CheckParam())
                {
                    IsEnableTextBox = true;
                    return;
                }
                // TemperatureInterval is used below as milliseconds for the timer, so 0 or a
                // negative value is rejected here.
                if (SelectTestRecordModel.TemperatureInterval <= 0)
                {
                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                    {
                        MessageBoxDialog messageBox = new MessageBoxDialog("错误", "温度测试间隔需要大于0");
                        messageBox.ShowDialog();
                    }
                    else
                    {
                        MessageBoxDialog messageBox = new MessageBoxDialog("Error", "The temperature test interval needs to be greater than 0");
                        messageBox.ShowDialog();
                    }
                    return;
                }
                if (SelectTestRecordModel.TemperatureSamplingFrequency <= 0)
                {
                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                    {
                        MessageBoxDialog messageBox = new MessageBoxDialog("错误", "温度测试采样频率需要大于0");
                        messageBox.ShowDialog();
                    }
                    else
                    {
                        MessageBoxDialog messageBox = new MessageBoxDialog("Error", "The sampling frequency for temperature testing needs to be greater than 0");
                        messageBox.ShowDialog();
                    }
                    return;
                }
                // Each temperature test index has its own folder,
                // Test\<Id>\Temperature\<SelectTemperatureIndex>. An existing folder is deleted
                // recursively, errors are ignored, and the folder is recreated below. Unlike the
                // drift test, there is no per-slave path.
                string dir = System.AppDomain.CurrentDomain.BaseDirectory + "Test\\" + SelectTestRecordModel.Id.ToString() + "\\Temperature\\" + SelectTemperatureIndex.ToString();
                if (Directory.Exists(dir))
                {
                    try
                    {
                        Directory.Delete(dir, true);
                    }
                    catch (Exception)
                    {

                    }
                }
                if (DataTable.Rows.Count != 0)
                {
                    DataTable.Rows.Clear();
                }
                if (DataTable.Columns.Count != 0)
                {
                    DataTable.Columns.Clear();
                }
                // The peak list and the data map are emptied so the CSV files written on stop hold
                // only this run's samples.
                mTemperaturePeakToPeakPList.Clear();
                mTemperatureDataMap.Clear();
                bool testResult = false;
                Directory.CreateDirectory(dir);
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    if (!mAutoTestFlag)
                    {
                        PreSetCommunicateConfig();
                    }

                    // Where the drift test passes its time length, this call passes 0. The run
                    // then continues until StartTemperatureTest is called again.
                    testResult = mRDPageViewModel.ExecuteTest(0, SelectTestRecordModel.TemperatureSamplingFrequency, dir + "\\Temperature.txt", false, true, 600, "", false);
                }, System.Windows.Threading.DispatcherPriority.ContextIdle);
                if (testResult)
                {
                    SqliteHelper.Instance.UpdateTestRecord(SelectTestRecordModel);
                    // With TemperatureInterval 500, the timer ticks every 500 ms until the stop
                    // branch calls Stop.
                    mSerialPortTimer.Interval = TimeSpan.FromMilliseconds(SelectTestRecordModel.TemperatureInterval);
                    mSerialPortTimer.Start();
                    mTemperatureTestFlag = true;
                    OnSetMenuLanguage();
                    IsEnableTextBox = false;
                }
            }
        }
        /// <summary>
        /// 写入温度数据
        /// </summary>
        private void WriteTemperature()
        {
            // The writer thread starts only when the data map has entries. A non-empty peak list
            // alone is not written.
            if (mTemperatureDataMap.Count > 0)
            {
                Thread writeTemperatureThread = new Thread(OnWriteTemperatureThreadFunction)
                {
                    IsBackground = true
                };
                writeTemperatureThread.Start();
            }
        }
        /// <summary>
        /// 写入温度数据
        /// </summary>
        public void OnWriteTemperatureThreadFunction()
        {
            try
            {
                // The folder is rebuilt from SelectTemperatureIndex at the time this thread runs,
                // matching the folder used by StartTemperatureTest.
                string dir = System.AppDomain.CurrentDomain.BaseDirectory + "Test\\" + SelectTestRecordModel.Id.ToString() + "\\Temperature\\" + SelectTemperatureIndex.ToString();
                Directory.CreateDirectory(dir);

                if (mTemperaturePeakToPeakPList.Count > 0)
                {
                    // TemperaturePP.csv has a "Name,Value" header and one row per peak-to-peak
                    // entry. StreamWriter replaces an existing file.
                    using (System.IO.StreamWriter sw = new System.IO.StreamWriter(dir + "\\TemperaturePP.csv"))
                    {
                        string headStr = "Name,Value";
                        sw.WriteLine(headStr);
                        headStr = "";
                        for (int i = 0; i < mTemperaturePeakToPeakPList.Count; i++)
                        {
                            headStr += mTemperaturePeakToPeakPList[i].Name + "," + mTemperaturePeakToPeakPList[i].Value;
                            sw.WriteLine(headStr);
                            headStr = "";
                        }
                        sw.Flush();
                    }
                }

                if (mTemperatureDataMap.Count > 0)
                {
                    using (System.IO.StreamWriter sw = new System.IO.StreamWriter(dir + "\\Temperature.csv"))
                    {
                        string headStr = "";
                        // Column order follows the map's enumeration order. The header is the keys
                        // joined with commas, with no trailing comma.
                        List<string> matchList = new List<string>();
                        foreach (var item in mTemperatureDataMap)
                        {
                            matchList.Add(item.Key);
                        }
                        for (int i = 0; i < matchList.Count; i++)
                        {
                            headStr += matchList[i];
                            if (i < matchList.Count - 1)
                            {
                                headStr += ",";
                            }
                        }
                        sw.WriteLine(headStr);

                        headStr = "";
                        // The row count comes from the first key's list, so every other column
                        // needs at least that many values. For example, 3 Temperature values give
                        // 3 data rows.
                        int dataNum = mTemperatureDataMap[matchList[0]].Count;
                        for (int j = 0; j < dataNum; j++)
                        {
                            for (int i = 0; i < matchList.Count; i++)
                            {
                                // The "Temperature" column gets one decimal place and all other
                                // columns get six. For example, 25.34 is written as 25.3 and
                                // 0.1234567 as 0.123457.
                                if (matchList[i] == "Temperature")
                                {
                                    headStr += mTemperatureDataMap[matchList[i]][j].ToString("F1");
                                }
                                else
                                {
                                    headStr += mTemperatureDataMap[matchList[i]][j].ToString("F6");
                                }
                                if (i < matchList.Count - 1)
                                {
                                    headStr += ",";
                                }
                            }
                            sw.WriteLine(headStr);
                            headStr = "";
                        }

                        sw.Flush();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from creating the folder or writing either file is reported
                // through ShowSaveResultError, and the write stops.
                ShowSaveResultError(ex);
            }
        }
        #endregion

        #region 加重
        /// <summary>
        /// 开始加重前测试
        /// </summary>
        /// <param name="o"></param>
        public void StartIncreaseWeightBeforeTest(object o)
        {
            // The method toggles on mStartIncreaseWeightBeforeTestFlag. The first call starts the
            // pre-load measurement and a second call requests a stop.
            if (!mStartIncreaseWeightBeforeTestFlag)
            {
                if (!CheckParam())
                {
                    IsEnableTextBox = true;
                    mStartIncreaseWeightBeforeTestFlag = false;
                    return;
                }
                // The current input values are copied into the entry for
                // SelectIncreaseWeightIndex. This indexes the map directly, so that entry has to
                // exist already.
                mIncreaseWeightDataMap[SelectIncreaseWeightIndex].ActualWeight = ActualWeight;
                mIncreaseWeightDataMap[SelectIncreaseWeightIndex].FullScale = FullScale;
                mIncreaseWeightDataMap[SelectIncreaseWeightIndex].FX = FXWeight;
                mIncreaseWeightDataMap[SelectIncreaseWeightIndex].FY = FYWeight;
                mIncreaseWeightDataMap[SelectIncreaseWeightIndex].FZ = FZWeight;
                mIncreaseWeightDataMap[SelectIncreaseWeightIndex].MX = MXWeight;
                mIncreaseWeightDataMap[SelectIncreaseWeightIndex].MY = MYWeight;
                mIncreaseWeightDataMap[SelectIncreaseWeightIndex].MZ = MZWeight;

                // Results go to Test\<Id>\IncreaseWeight\<index>, or to
                // Test\<Id>\Multiple\<SelectSlaveData>\IncreaseWeight\<index> when slaves are
                // present.
                string dir = System.AppDomain.CurrentDomain.BaseDirectory + "Test\\" + SelectTestRecordModel.Id.ToString() + "\\IncreaseWeight\\" + SelectIncreaseWeightIndex.ToString();
                if (mSlavesDataList.Count > 0)
                {
                    dir = System.AppDomain.CurrentDomain.BaseDirectory + "Test\\" + SelectTestRecordModel.Id.ToString() + "\\Multiple\\" + SelectSlaveData + "\\IncreaseWeight\\" + SelectIncreaseWeightIndex.ToString();
                }
                Directory.CreateDirectory(dir);
                bool testResult = false;
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    if (!mAutoTestFlag)
                    {
                        PreSetCommunicateConfig();
                    }
                    // This is a fixed-length measurement with the constant arguments shown,
                    // written to Before.txt. testResult is valid because Invoke is synchronous.
                    testResult = mRDPageViewModel.ExecuteTest(5, 200, dir + "\\Before.txt", true, true, 600, "", false);
                }, System.Windows.Threading.DispatcherPriority.ContextIdle);

                // Only a successful start locks the inputs and starts the watcher thread. On
                // failure the start flag stays false.
                if (testResult)
                {
                    mStartIncreaseWeightBeforeStopFlag = false;
                    IsEnableTextBox = false;
                    mStartIncreaseWeightBeforeTestFlag = true;
                    OnSetMenuLanguage();

                    Thread increaseWeightBeforeThread = new Thread(OnIncreaseWeightBeforeTestThreadFunction)
                    {
                        IsBackground = true
                    };
                    increaseWeightBeforeThread.Start();
                }
            }
            else
            {
                // The stop branch raises mStartIncreaseWeightBeforeStopFlag, and
                // OnIncreaseWeightBeforeTestThreadFunction reacts to it by calling TestStop.
                mStartIncreaseWeightBeforeTestFlag = false;
                OnSetMenuLanguage();
                mStartIncreaseWeightBeforeStopFlag = true;
            }
        }
        /// <summary>
        /// The thread polls mRDPageViewModel.mTestFlag every millisecond. A stop request, or an
        /// error once the test ends, stops the test and returns without saving. Otherwise each
        /// channel's samples are averaged into zero values and then saved.
        /// </summary>
        private void OnIncreaseWeightBeforeTestThreadFunction()
        {
            while (mRDPageViewModel.mTestFlag)
            {
                // mAutoStopFlag, which StartTemperatureDefaultTest raises when a drift test is
                // stopped, also ends this measurement.
                if (mStartIncreaseWeightBeforeStopFlag || mAutoStopFlag)
                {
                    Application.Current?.Dispatcher.Invoke(() =>
                    {
                        mRDPageViewModel.TestStop(false);
                        mStartIncreaseWeightBeforeTestFlag = false;
                        IsEnableTextBox = true;
                        OnSetMenuLanguage();
                    }, System.Windows.Threading.DispatcherPriority.ContextIdle);
                    return;
                }
                Thread.Sleep(1);
            }
            if (mRDPageViewModel.mTestErrorFlag)
            {
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    mRDPageViewModel.TestStop(false);
                    mStartIncreaseWeightBeforeTestFlag = false;
                    IsEnableTextBox = true;
                    OnSetMenuLanguage();
                }, System.Windows.Threading.DispatcherPriority.ContextIdle);
                return;
            }
            // Channels with no saved samples are skipped. For samples 1.0, 2.0 and 3.0 the Zero
            // value becomes 2.0.
            for (int i = 0; i < RDPageViewModel.mRealDataList.Count; i++)
            {
                if (RDPageViewModel.G_SaveData[RDPageViewModel.mRealDataList[i].channelIndex].Count > 0)
                {
                    // Entries are matched by the name GetMapping returns. A channel whose mapped
                    // name is not yet in the list gets a new IncreaseWeightModel.
                    string name = GetMapping(RDPageViewModel.mRealDataList[i].CheckBoxContent);
                    bool isExsit = false;

                    for (int j = 0; j < mIncreaseWeightDataMap[SelectIncreaseWeightIndex].IncreaseWeightModelList.Count; j++)
                    {
                        IncreaseWeightModel increaseWeightModel = mIncreaseWeightDataMap[SelectIncreaseWeightIndex].IncreaseWeightModelList[j];
                        if (increaseWeightModel.Name == name)
                        {
                            // The lambda uses the loop variable i. It still holds the current
                            // value because Invoke waits for the lambda to finish before the loop
                            // moves on.
                            Application.Current?.Dispatcher.Invoke(() =>
                            {
                                increaseWeightModel.Zero = RDPageViewModel.G_SaveData[RDPageViewModel.mRealDataList[i].channelIndex].Average();
                            }, System.Windows.Threading.DispatcherPriority.ContextIdle);
                            isExsit = true;
                            break;
                        }
                    }
                    if (!isExsit)
                    {
                        IncreaseWeightModel increaseWeightModel = new IncreaseWeightModel();
                        increaseWeightModel.Name = name;
                        increaseWeightModel.Zero = RDPageViewModel.G_SaveData[RDPageViewModel.mRealDataList[i].channelIndex].Average();
                        Application.Current?.Dispatcher.Invoke(() =>
                        {
                            mIncreaseWeightDataMap[SelectIncreaseWeightIndex].IncreaseWeightModelList.Add(increaseWeightModel);
                        }, System.Windows.Threading.DispatcherPriority.ContextIdle);
                    }
                }
            }
            // SaveIncreaseWeight(true) stores the new zero values before the flags are reset.
            // IsEnableTextBox is set from this worker thread, not through the dispatcher.
            SaveIncreaseWeight(true);
            mStartIncreaseWeightBeforeTestFlag = false;
            mStartIncreaseWeightBeforeStopFlag = false;
            Application.Current?.Dispatcher.Invoke(() =>
            {
                OnSetMenuLanguage();
            }, System.Windows.Threading.DispatcherPriority.ContextIdle);
            IsEnableTextBox = true;
        }
        /// <summary>
        /// 删除加重测试数据
        /// </summary>
        /// <param name="o"></param>
        public void DeleteIncreaseWeight(object o)
        {
            // At least one test index must remain, so deletion is refused when only one is left.
            if (mIncreaseWeightIndexList.Count == 1)
            {
                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                {
                    MessageBoxDialog messageBox = new MessageBoxDialog("错误", "测试次数不能小于1");
                    messageBox.ShowDialog();
                }
                else
                {
                    MessageBoxDialog messageBox = new MessageBoxDialog("Error", "The number of tests cannot be less than 1");
                    messageBox.ShowDialog();
                }
                return;
            }
            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
            {
                AskDialog askMessageBox = new AskDialog("是否删除？");
                if (askMessageBox.ShowDialog() == true)
                {
                    // The selected index is removed from both the list and the map, and the first
                    // remaining index is selected. The data is then saved and the record reloaded
                    // through SwitchRecord. The English branch below does the same with an English
                    // prompt.
                    mIncreaseWeightIndexList.Remove(SelectIncreaseWeightIndex);
                    mIncreaseWeightDataMap.Remove(SelectIncreaseWeightIndex);
                    SelectIncreaseWeightIndex = mIncreaseWeightIndexList[0];
                    SaveIncreaseWeight(true);
                    SwitchRecord(SelectTestRecordModel);
                }
            }
            else
            {
                AskDialog askMessageBox = new AskDialog("Do you want to delete data?");
                if (askMessageBox.ShowDialog() == true)
                {
                    mIncreaseWeightIndexList.Remove(SelectIncreaseWeightIndex);
                    mIncreaseWeightDataMap.Remove(SelectIncreaseWeightIndex);
                    SelectIncreaseWeightIndex = mIncreaseWeightIndexList[0];
                    SaveIncreaseWeight(true);
                    SwitchRecord(SelectTestRecordModel);
                }
            }
        }
        #endregion

        #region 温漂采集
        /// <summary>
        /// 删除温度测试
        /// </summary>
        /// <param name="o"></param>
        public void DeleteTemperatureTest(object o)
        {
            // As with increase weight, at least one temperature test index must remain.
            if (mTemperatureIndexList.Count == 1)
            {
                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                {
                    MessageBoxDialog messageBox = new MessageBoxDialog("错误", "测试次数不能小于1");
                    messageBox.ShowDialog();
                }
                else
                {
                    MessageBoxDialog messageBox = new MessageBoxDialog("Error", "The number of tests cannot be less than 1");
                    messageBox.ShowDialog();
                }
                return;
            }
            string message = "";
            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
            {
                message = "是否删除？";
            }
            else
            {
                message = "Do you want to delete data?";
            }
            AskDialog askMessageBox = new AskDialog(message);
            if (askMessageBox.ShowDialog() == true)
            {
                // The remaining indices are saved as a comma-joined string; for example, removing
                // 2 from [1, 2, 3] stores "1,3". Only the index list changes; the index's folder
                // under Test\<Id>\Temperature is left on disk.
                mTemperatureIndexList.Remove(SelectTemperatureIndex);
                string str = "";
                for (int i = 0; i < mTemperatureIndexList.Count; i++)
                {
                    str += mTemperatureIndexList[i].ToString();
                    if (i < mTemperatureIndexList.Count - 1)
                    {
                        str += ",";
                    }
                }
                SelectTestRecordModel.TemperatureIndexStr = str;
                SqliteHelper.Instance.UpdateTestRecord(SelectTestRecordModel);
                // Selection moves to the first remaining index after the record has been saved.
                SelectTemperatureIndex = mTemperatureIndexList[0];
            }
        }
        #endregion
    }
}
