/*
 * Runs the direction, keep-loading and zero/zero-drift tests of the test-validation view model,
 * and writes their output under the application's Test folder. That folder is keyed by the
 * selected record's Id and, when slave devices are listed, also by the selected slave. The
 * direction routine walks the six channels in fixed order and skips any channel with neither flag
 * set. For each channel it waits on the shared MainWindow capture flag for a screenshot, judges
 * the direction from that channel's buffered samples, and finally stores the joined verdicts in
 * the record through SqliteHelper. The keep-loading and zero start methods act as toggles: a call
 * while running raises stop flags; otherwise they validate inputs, clear old output, start a
 * recording through mRDPageViewModel.ExecuteTest on the UI thread and start a background checking
 * thread. The save methods turn semicolon-separated result strings into CSV files, and all UI work
 * is marshalled with Dispatcher.Invoke.
 */
using System;
using weldeTia;
using System.Threading;
using System.Windows.Controls;
using cyvaTro;
using System.ComponentModel;
using Wpf.Ui.Demo.Simple.Views.Pages;
using sriModernUI;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using Wpf.Ui.Demo.Simple.Models;
using gallaRo;
using pelmeNex;
using Wpf.Ui.Demo.Simple.DataAccess;
using Wpf.Ui.Demo.Simple.Views.Control;

namespace Wpf.Ui.Demo.Simple.ViewModels
{
    public partial class TestValidationViewModel : INotifyPropertyChanged
    {
        #region 方向性测试
        //1 X轴正向比较2 X轴负向比较3 Y轴正向比较4 Y轴负向比较5 Z轴正向比较6 Z轴负向比较
        private void OnDiretionTestThreadFunction()
        {
            // Screenshots go to Test\<Id>\Diretion under the application base directory;
            // CreateDirectory does nothing when the folder already exists, so repeated runs reuse
            // it.
            string diretionPath = AppDomain.CurrentDomain.BaseDirectory + "Test\\" + SelectTestRecordModel.Id + "\\Diretion";
            Directory.CreateDirectory(diretionPath);
            // Stops the running test on the UI thread first. Invoke is synchronous, so the channel
            // steps below begin only after TestStop(true) has returned. If Application.Current is
            // null the call is skipped and the steps run anyway.
            System.Windows.Application.Current?.Dispatcher.Invoke(DispatcherPriority.Send, new Action(() =>
            {
                mRDPageViewModel.TestStop(true);
            }));

            //X轴正向比较
            if (FXNegative || FXPositive)
            {
                string fileName;
                // Passes channel index 1 to TestSetLineVisible before the capture; the same index
                // is used below to read G_SaveData, so plot line and verdict refer to the same
                // channel.
                mRDPageViewModel.TestSetLineVisible(1);
                // Raising SwithCaptureFlag requests a capture. This thread then polls every
                // millisecond until other code clears the flag, and only then reads
                // MainWindow.gCaptureBitmapSource. If the flag is never cleared, this loop never
                // ends and the remaining channels are not tested.
                MainWindow.SwithCaptureFlag = true;
                while (MainWindow.SwithCaptureFlag)
                {
                    Thread.Sleep(1);
                }

                // The file name checks the Negative flag first, while the verdict below checks the
                // Positive flag first. With both flags set, the file is named FX_Negative_... and
                // the entry is FX+.
                if (FXNegative)
                {
                    fileName = "FX_Negative_" + mTestDiretionTime + ".bmp";
                }
                else
                {
                    fileName = "FX_Positive_" + mTestDiretionTime + ".bmp";
                }

                // The full path joins the Diretion folder and the name, e.g.
                // ...\Test\<Id>\Diretion\FX_Positive_<mTestDiretionTime>.bmp.
                string filePath = diretionPath + "\\" + fileName;
                // Saving, adding to ImageDiretion and reading G_SaveData all happen on the UI
                // thread. The screenshot entry is added even when the channel has no samples.
                System.Windows.Application.Current?.Dispatcher.Invoke(DispatcherPriority.Send, new Action(() =>
                {
                    SaveBitmap(filePath, MainWindow.gCaptureBitmapSource);
                    CommunicateScreenshotModel cModel = new();
                    cModel.FilePath = filePath;
                    cModel.FileName = fileName;
                    cModel.ImageData = MainWindow.gCaptureBitmapSource;
                    ImageDiretion.Add(cModel);
                    // When key 1 is missing or its list is empty, no FX verdict is added, and the
                    // stored result string simply lacks FX.
                    if (RDPageViewModel.G_SaveData.ContainsKey(1) && RDPageViewModel.G_SaveData[1].Count > 0)
                    {
                        double mainV = RDPageViewModel.G_SaveData[1][0]; // 初始值

                        NameValueModel n = new();
                        // Direction is taken from whichever extreme strays farther from the first
                        // sample. Example: samples 0, 5, -2 give |5-0| = 5 > |-2-0| = 2, so
                        // movement counts as positive: FX+ is recorded as true, FX- as false. A
                        // tie, including a flat list, falls into the else branch and counts as
                        // negative.
                        if (Math.Abs(RDPageViewModel.G_SaveData[1].Max() - mainV) > Math.Abs(RDPageViewModel.G_SaveData[1].Min() - mainV))
                        {
                            if (FXPositive)
                            {
                                n.Name = "FX+";
                                n.Result = true;
                            }
                            else
                            {
                                n.Name = "FX-";
                                n.Result = false;
                            }

                            mDiretionList.Add(n);
                            
                        }
                        else // 小于
                        {
                            // Negative movement: the verdict is true only when the positive flag
                            // is off, so FX- passes and FX+ fails.
                            if (FXPositive)
                            {
                                n.Name = "FX+";
                                n.Result = false;
                            }
                            else
                            {
                                n.Name = "FX-";
                                n.Result = true;
                            }
                            mDiretionList.Add(n);
                        }                       
                    }
                }));
            }

            //Y轴正向比较
            if (FYNegative || FYPositive)
            {
                string fileName;
                // Same steps as FX, using index 2 both for the plot line and for the G_SaveData
                // entry. File names start with FY_.
                mRDPageViewModel.TestSetLineVisible(2);
                MainWindow.SwithCaptureFlag = true;
                while (MainWindow.SwithCaptureFlag)
                {
                    Thread.Sleep(1);
                }

                // As for FX, Negative decides the file name first while the verdict checks
                // FYPositive first.
                if (FYNegative)
                {
                    fileName = "FY_Negative_" + mTestDiretionTime + ".bmp";
                }
                else
                {
                    fileName = "FY_Positive_" + mTestDiretionTime + ".bmp";
                }

                string filePath = diretionPath + "\\" + fileName;
                System.Windows.Application.Current?.Dispatcher.Invoke(DispatcherPriority.Send, new Action(() =>
                {
                    SaveBitmap(filePath, MainWindow.gCaptureBitmapSource);
                    CommunicateScreenshotModel cModel = new();
                    cModel.FilePath = filePath;
                    cModel.FileName = fileName;
                    cModel.ImageData = MainWindow.gCaptureBitmapSource;
                    ImageDiretion.Add(cModel);
                    // No key 2 or no samples means no FY verdict, though the FY screenshot is
                    // still saved and listed.
                    if (RDPageViewModel.G_SaveData.ContainsKey(2) && RDPageViewModel.G_SaveData[2].Count > 0)
                    {
                        double mainV = RDPageViewModel.G_SaveData[2][0]; // 初始值

                        NameValueModel n = new();
                        // Same rule as FX. Example: first value 10, max 11, min 4 gives 1 against
                        // 6, so the else branch runs and FY- passes while FY+ fails.
                        if (Math.Abs(RDPageViewModel.G_SaveData[2].Max() - mainV) > Math.Abs(RDPageViewModel.G_SaveData[2].Min() - mainV))
                        {
                            if (FYPositive)
                            {
                                n.Name = "FY+";
                                n.Result = true;
                            }
                            else
                            {
                                n.Name = "FY-";
                                n.Result = false;
                            }

                            mDiretionList.Add(n);
                        }
                        else // 小于
                        {
                            if (FYPositive)
                            {
                                n.Name = "FY+";
                                n.Result = false;
                            }
                            else
                            {
                                n.Name = "FY-";
                                n.Result = true;
                            }
                            mDiretionList.Add(n);
                        }
                    }
                }));
            }

            //Z轴正向比较
            if (FZNegative || FZPositive)
            {
                string fileName;
                // Same steps with index 3 for FZ; the wait on SwithCaptureFlag again blocks this
                // thread until the capture is done.
                mRDPageViewModel.TestSetLineVisible(3);
                MainWindow.SwithCaptureFlag = true;
                while (MainWindow.SwithCaptureFlag)
                {
                    Thread.Sleep(1);
                }

                if (FZNegative)
                {
                    fileName = "FZ_Negative_" + mTestDiretionTime + ".bmp";
                }
                else
                {
                    fileName = "FZ_Positive_" + mTestDiretionTime + ".bmp";
                }

                string filePath = diretionPath + "\\" + fileName;
                System.Windows.Application.Current?.Dispatcher.Invoke(DispatcherPriority.Send, new Action(() =>
                {
                    SaveBitmap(filePath, MainWindow.gCaptureBitmapSource);
                    CommunicateScreenshotModel cModel = new();
                    cModel.FilePath = filePath;
                    cModel.FileName = fileName;
                    cModel.ImageData = MainWindow.gCaptureBitmapSource;
                    ImageDiretion.Add(cModel);
                    if (RDPageViewModel.G_SaveData.ContainsKey(3) && RDPageViewModel.G_SaveData[3].Count > 0)
                    {
                        double mainV = RDPageViewModel.G_SaveData[3][0]; // 初始值

                        NameValueModel n = new();
                        // Positive movement only when the maximum is strictly farther from the
                        // first sample than the minimum; equal distances count as negative.
                        if (Math.Abs(RDPageViewModel.G_SaveData[3].Max() - mainV) > Math.Abs(RDPageViewModel.G_SaveData[3].Min() - mainV))
                        {
                            if (FZPositive)
                            {
                                n.Name = "FZ+";
                                n.Result = true;
                            }
                            else
                            {
                                n.Name = "FZ-";
                                n.Result = false;
                            }

                            mDiretionList.Add(n);
                        }
                        else // 小于
                        {
                            if (FZPositive)
                            {
                                n.Name = "FZ+";
                                n.Result = false;
                            }
                            else
                            {
                                n.Name = "FZ-";
                                n.Result = true;
                            }

                            mDiretionList.Add(n);
                        }
                    }
                }));
            }

            //mx
            if (MXNegative || MXPositive)
            {
                string fileName;
                // Moment channels follow the same scheme; index 4 pairs with the MX name and the
                // MX file prefix.
                mRDPageViewModel.TestSetLineVisible(4);
                MainWindow.SwithCaptureFlag = true;
                while (MainWindow.SwithCaptureFlag)
                {
                    Thread.Sleep(1);
                }

                if (MXNegative)
                {
                    fileName = "MX_Negative_" + mTestDiretionTime + ".bmp";
                }
                else
                {
                    fileName = "MX_Positive_" + mTestDiretionTime + ".bmp";
                }

                string filePath = diretionPath + "\\" + fileName;
                System.Windows.Application.Current?.Dispatcher.Invoke(DispatcherPriority.Send, new Action(() =>
                {
                    SaveBitmap(filePath, MainWindow.gCaptureBitmapSource);
                    CommunicateScreenshotModel cModel = new();
                    cModel.FilePath = filePath;
                    cModel.FileName = fileName;
                    cModel.ImageData = MainWindow.gCaptureBitmapSource;
                    ImageDiretion.Add(cModel);
                    if (RDPageViewModel.G_SaveData.ContainsKey(4) && RDPageViewModel.G_SaveData[4].Count > 0)
                    {
                        double mainV = RDPageViewModel.G_SaveData[4][0]; // 初始值

                        NameValueModel n = new();
                        // Verdict for channel 4 follows the same max/min comparison against the
                        // first sample.
                        if (Math.Abs(RDPageViewModel.G_SaveData[4].Max() - mainV) > Math.Abs(RDPageViewModel.G_SaveData[4].Min() - mainV))
                        {
                            if (MXPositive)
                            {
                                n.Name = "MX+";
                                n.Result = true;
                            }
                            else
                            {
                                n.Name = "MX-";
                                n.Result = false;
                            }

                            mDiretionList.Add(n);
                        }
                        else // 小于
                        {
                            if (MXPositive)
                            {
                                n.Name = "MX+";
                                n.Result = false;
                            }
                            else
                            {
                                n.Name = "MX-";
                                n.Result = true;
                            }

                            mDiretionList.Add(n);
                        }
                    }
                }));
            }

            // my
            if (MYNegative || MYPositive)
            {
                // For MY the file name is built after the wait instead of before; the order does
                // not change the result, as nothing in between reads the name.
                mRDPageViewModel.TestSetLineVisible(5);
                MainWindow.SwithCaptureFlag = true;
                while (MainWindow.SwithCaptureFlag)
                {
                    Thread.Sleep(1);
                }


                string fileName;
                if (MYNegative)
                {
                    fileName = "MY_Negative_" + mTestDiretionTime + ".bmp";
                }
                else
                {
                    fileName = "MY_Positive_" + mTestDiretionTime + ".bmp";
                }

                string filePath = diretionPath + "\\" + fileName;
                System.Windows.Application.Current?.Dispatcher.Invoke(DispatcherPriority.Send, new Action(() =>
                {
                    SaveBitmap(filePath, MainWindow.gCaptureBitmapSource);
                    CommunicateScreenshotModel cModel = new();
                    cModel.FilePath = filePath;
                    cModel.FileName = fileName;
                    cModel.ImageData = MainWindow.gCaptureBitmapSource;
                    ImageDiretion.Add(cModel);
                    if (RDPageViewModel.G_SaveData.ContainsKey(5) && RDPageViewModel.G_SaveData[5].Count > 0)
                    {
                        double mainV = RDPageViewModel.G_SaveData[5][0]; // 初始值

                        NameValueModel n = new();
                        // Channel 5 verdict: true when the observed direction matches the flag
                        // chosen, MY+ for positive movement, MY- otherwise.
                        if (Math.Abs(RDPageViewModel.G_SaveData[5].Max() - mainV) > Math.Abs(RDPageViewModel.G_SaveData[5].Min() - mainV))
                        {
                            if (MYPositive)
                            {
                                n.Name = "MY+";
                                n.Result = true;
                            }
                            else
                            {
                                n.Name = "MY-";
                                n.Result = false;
                            }

                            mDiretionList.Add(n);
                        }
                        else // 小于
                        {
                            if (MYPositive)
                            {
                                n.Name = "MY+";
                                n.Result = false;
                            }
                            else
                            {
                                n.Name = "MY-";
                                n.Result = true;
                            }

                            mDiretionList.Add(n);
                        }
                    }
                }));

            }

            // mz
            if (MZNegative || MZPositive)
            {
                string fileName;
                // Last channel, index 6 for MZ, handled the same way as the others.
                mRDPageViewModel.TestSetLineVisible(6);

                MainWindow.SwithCaptureFlag = true;
                while (MainWindow.SwithCaptureFlag)
                {
                    Thread.Sleep(1);
                }

                if (MZNegative)
                {
                    fileName = "MZ_Negative_" + mTestDiretionTime + ".bmp";
                }
                else
                {
                    fileName = "MZ_Positive_" + mTestDiretionTime + ".bmp";
                }

                string filePath = diretionPath + "\\" + fileName;
                System.Windows.Application.Current?.Dispatcher.Invoke(DispatcherPriority.Send, new Action(() =>
                {
                    SaveBitmap(filePath, MainWindow.gCaptureBitmapSource);
                    CommunicateScreenshotModel cModel = new();
                    cModel.FilePath = filePath;
                    cModel.FileName = fileName;
                    cModel.ImageData = MainWindow.gCaptureBitmapSource;
                    ImageDiretion.Add(cModel);
                    if (RDPageViewModel.G_SaveData.ContainsKey(6) && RDPageViewModel.G_SaveData[6].Count > 0)
                    {
                        double mainV = RDPageViewModel.G_SaveData[6][0]; // 初始值

                        NameValueModel n = new();
                        // Channel 6 verdict, decided by the same comparison as the earlier
                        // channels.
                        if (Math.Abs(RDPageViewModel.G_SaveData[6].Max() - mainV) > Math.Abs(RDPageViewModel.G_SaveData[6].Min() - mainV))
                        {
                            if (MZPositive)
                            {
                                n.Name = "MZ+";
                                n.Result = true;
                            }
                            else
                            {
                                n.Name = "MZ-";
                                n.Result = false;
                            }

                            mDiretionList.Add(n);
                        }
                        else // 小于
                        {
                            if (MZPositive)
                            {
                                n.Name = "MZ+";
                                n.Result = false;
                            }
                            else
                            {
                                n.Name = "MZ-";
                                n.Result = true;
                            }

                            mDiretionList.Add(n);
                        }
                    }
                }));
            }

            // Joins the verdicts as Name,Result pairs with ';' between them and none at the end;
            // bool prints as True or False. Example: FX+,True;MZ-,False. An empty list gives an
            // empty string.
            string diretionStr = "";
            for (int i = 0; i < mDiretionList.Count; i++)
            {
                diretionStr += mDiretionList[i].Name + "," + mDiretionList[i].Result;
                if (i < mDiretionList.Count - 1)
                {
                    diretionStr += ";";
                }
            }
            // The string goes onto the selected record, and UpdateTestRecord then writes that
            // record through SqliteHelper. This call runs on the calling thread, outside the
            // dispatcher.
            SelectTestRecordModel.DiretionDataStr = diretionStr;
            SqliteHelper.Instance.UpdateTestRecord(SelectTestRecordModel);

            // On the UI thread, re-enables the direction control and text boxes, clears
            // mDiretionTestFlag, refreshes menu text and resets the plot. This happens only after
            // all requested channels are done.
            System.Windows.Application.Current?.Dispatcher.Invoke(DispatcherPriority.Send, new Action(() =>
            {
                IsEnableDiretion = true;
                mDiretionTestFlag = false;
                OnSetMenuLanguage();
                IsEnableTextBox = true;
                mRDPageViewModel.TestResetPloter();
            }));
        }
        #endregion

        #region 保持加载测试
        public void StartKeepLoadingTest(object o)
        {
            // Acts as a toggle; o is not read. While a test runs, the call only lowers
            // mKeepLoadingTestFlag, refreshes menu text and raises mKeepLoadingStopFlag; nothing
            // here waits for recording to end.
            if (mKeepLoadingTestFlag)
            {
                mKeepLoadingTestFlag = false;
                System.Windows.Application.Current?.Dispatcher.Invoke(DispatcherPriority.Send, new Action(() =>
                {
                    OnSetMenuLanguage();
                }));
                mKeepLoadingStopFlag = true;
            }
            else
            {
                // Each failed check re-enables text boxes and returns with the test flag cleared,
                // so the next call tries to start again rather than stop.
                if (!CheckParam())
                {
                    IsEnableTextBox = true;
                    mKeepLoadingTestFlag = false;
                    return;
                }

                // A zero or negative sampling rate is rejected with a message in the current
                // language. The dialog is modal, so Invoke returns only after the user closes it.
                if (SelectTestRecordModel.KeepLoadingSamplingFrequency <= 0)
                {
                    System.Windows.Application.Current?.Dispatcher.Invoke(DispatcherPriority.Send, new Action(() =>
                    {
                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.LANG_SC)
                        {
                            MessageBoxDialog mb = new MessageBoxDialog("错误", "保持加载采样率需要大于0");
                            mb.ShowDialog();
                        }
                        else
                        {
                            MessageBoxDialog mb = new MessageBoxDialog("Error", "Keep loading sampling rate needs to be greater than 0");
                            mb.ShowDialog();
                        }
                        IsEnableTextBox = true;
                    }));
                    mKeepLoadingTestFlag = false;
                    return;
                }

                // The same check applies to the statistics time length, with its own message.
                if (SelectTestRecordModel.KeepLoadingStatisticsTimeLength <= 0)
                {
                    System.Windows.Application.Current?.Dispatcher.Invoke(DispatcherPriority.Send, new Action(() =>
                    {
                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.LANG_SC)
                        {
                            MessageBoxDialog mb = new MessageBoxDialog("错误", "保持加载测试时间需要大于0");
                            mb.ShowDialog();
                        }
                        else
                        {
                            MessageBoxDialog mb = new MessageBoxDialog("Error", "Keep loading test time needs to be greater than 0");
                            mb.ShowDialog();
                        }
                        IsEnableTextBox = true;
                    }));
                    mKeepLoadingTestFlag = false;
                    return;
                }

                // Clears the previous keep-loading results and image on the UI thread before any
                // file work starts.
                System.Windows.Application.Current?.Dispatcher.Invoke(DispatcherPriority.Send, new Action(() =>
                {
                    mKeepLoadingList.Clear();
                    ImageSourceKeepLoading = null;
                }));

                string keepLoadingPath = AppDomain.CurrentDomain.BaseDirectory + "Test\\" + this.SelectTestRecordModel.Id + "\\KeepLoading";
                // With slaves listed, output moves to
                // Test\<Id>\Multiple\<SelectSlaveData>\KeepLoading, so each selected slave gets
                // its own folder.
                if (mSlavesDataList.Count > 0)
                {
                    keepLoadingPath = AppDomain.CurrentDomain.BaseDirectory + "Test\\" + this.SelectTestRecordModel.Id + "\\" + "Multiple" + "\\" + SelectSlaveData + "\\KeepLoading";
                }
                Directory.CreateDirectory(keepLoadingPath);


                // b carries ExecuteTest's result out of the dispatcher lambda. It stays false if
                // Application.Current is null, which sends the call to the failure branch.
                bool b = false;
                string autoSaveDir = "";
                string fileName = keepLoadingPath + "\\KeepLoading.txt";

                // With auto-save on, files directly inside AutoSave are deleted, subfolders are
                // left alone and delete errors are ignored. The folder is then passed on with a
                // trailing backslash. With auto-save off, ExecuteTest receives an empty string.
                if (KeepLoadingAutoSave)
                {
                    autoSaveDir = keepLoadingPath + "\\AutoSave";
                    try
                    {
                        if (Directory.Exists(autoSaveDir))
                        {
                            foreach (var file in Directory.EnumerateFiles(autoSaveDir))
                            {
                                File.Delete(file);
                            }
                        }
                    }
                    catch (Exception)
                    { }

                    Directory.CreateDirectory(autoSaveDir);

                    autoSaveDir += "\\";
                }

                // Removes KeepLoading.txt from an earlier run before the new recording starts.
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }

                // Lowered before starting; the failure branch below raises it again.
                mAutoStopFlag = false;
                System.Windows.Application.Current?.Dispatcher.Invoke(DispatcherPriority.Send, new Action(() =>
                {
                    // Communication settings are applied here only when no automatic run is
                    // active, that is, when mAutoTestFlag is false.
                    if (!mAutoTestFlag)
                        PreSetCommunicateConfig();

                    // Starts recording with the statistics time length, the sampling rate and the
                    // KeepLoading.txt path; the remaining constant arguments are passed as they
                    // stand.
                    b = mRDPageViewModel.ExecuteTest(SelectTestRecordModel.KeepLoadingStatisticsTimeLength, SelectTestRecordModel.KeepLoadingSamplingFrequency, fileName, false, true, 600, autoSaveDir, false);

                }));

                // On success the test flag is raised, the stop flag is lowered and a background
                // thread runs OnCheckKeepLoadingTestThreadFunction; a background thread does not
                // keep the process alive at exit.
                if (b)
                {
                    mKeepLoadingTestFlag = true;
                    OnSetMenuLanguage();
                    mKeepLoadingStopFlag = false;
                    Thread checkThread = new Thread(OnCheckKeepLoadingTestThreadFunction);
                    checkThread.IsBackground = true;
                    checkThread.Start();
                }
                else
                {
                    // On failure every run flag is reset: the test flag is cleared, both stop
                    // flags are raised and mAutoTestFlag is cleared.
                    mKeepLoadingTestFlag = false;
                    mKeepLoadingStopFlag = true;
                    mAutoTestFlag = false;
                    mAutoStopFlag = true;
                }


            }
        }
        #endregion


        #region 零点/零漂测试

        public void StartZeroValueTest(object o)
        {
            // Same toggle-and-start flow as StartKeepLoadingTest, but with the zero flags, the
            // zero rate and time, the Zero folder and the AutoSave switch; o is not read.
            if (mZeroTestFlag)
            {
                mZeroTestFlag = false;
                System.Windows.Application.Current?.Dispatcher.Invoke(DispatcherPriority.Send, new Action(() =>
                {
                    OnSetMenuLanguage();
                }));
                mZeroStopFlag = true;
                // Unlike the keep-loading stop, this stop also raises mAutoStopFlag.
                mAutoStopFlag = true;
            }
            else
            {
                if (!CheckParam())
                {
                    IsEnableTextBox = true;
                    mZeroTestFlag = false;
                    return;
                }

                // Rejects a zero or negative zero/zero-drift sampling rate; the modal message
                // blocks until it is closed.
                if (SelectTestRecordModel.ZeroValueSamplingFrequency <= 0)
                {
                    System.Windows.Application.Current?.Dispatcher.Invoke(DispatcherPriority.Send, new Action(() =>
                    {
                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.LANG_SC)
                        {
                            MessageBoxDialog mb = new MessageBoxDialog("错误", "零点/零漂采样率需要大于0");
                            mb.ShowDialog();
                        }
                        else
                        {
                            MessageBoxDialog mb = new MessageBoxDialog("Error", "Zero/zero drift sampling rate needs to be greater than 0");
                            mb.ShowDialog();
                        }
                        IsEnableTextBox = true;
                    }));
                    mZeroTestFlag = false;
                    return;
                }

                // Rejects a zero or negative zero/zero-drift time length in the same way.
                if (SelectTestRecordModel.ZeroValueStatisticsTimeLength <= 0)
                {
                    System.Windows.Application.Current?.Dispatcher.Invoke(DispatcherPriority.Send, new Action(() =>
                    {
                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.LANG_SC)
                        {
                            MessageBoxDialog mb = new MessageBoxDialog("错误", "零点/零漂测试时间需要大于0");
                            mb.ShowDialog();
                        }
                        else
                        {
                            MessageBoxDialog mb = new MessageBoxDialog("Error", "The zero/zero drift test time needs to be greater than 0");
                            mb.ShowDialog();
                        }
                        IsEnableTextBox = true;
                    }));
                    mZeroTestFlag = false;
                    return;
                }

                System.Windows.Application.Current?.Dispatcher.Invoke(DispatcherPriority.Send, new Action(() =>
                {
                    mZeroValueList.Clear();
                    ImageSourceZeroValue = null;
                }));

                // Per-slave layout as in keep-loading: Test\<Id>\Zero, or
                // Test\<Id>\Multiple\<SelectSlaveData>\Zero when slaves are listed.
                string zeroPath = AppDomain.CurrentDomain.BaseDirectory + "Test\\" + this.SelectTestRecordModel.Id + "\\Zero";
                if (mSlavesDataList.Count > 0)
                {
                    zeroPath = AppDomain.CurrentDomain.BaseDirectory + "Test\\" + this.SelectTestRecordModel.Id + "\\" + "Multiple" + "\\" + SelectSlaveData + "\\Zero";
                }
                Directory.CreateDirectory(zeroPath);

                bool b = false;
                string autoSaveDir = "";
                string fileName = zeroPath + "\\Zero.txt";

                // AutoSave, not KeepLoadingAutoSave, decides whether Zero\AutoSave is emptied and
                // passed on.
                if (AutoSave)
                {
                    autoSaveDir = zeroPath + "\\AutoSave";
                    try
                    {
                        if (Directory.Exists(autoSaveDir))
                        {
                            foreach (var file in Directory.EnumerateFiles(autoSaveDir))
                            {
                                File.Delete(file);
                            }
                        }
                    }
                    catch (Exception)
                    { }

                    Directory.CreateDirectory(autoSaveDir);

                    autoSaveDir += "\\";
                }

                // Removes Zero.txt from an earlier run so the recording starts from a fresh file.
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }

                mAutoStopFlag = false;
                System.Windows.Application.Current?.Dispatcher.Invoke(DispatcherPriority.Send, new Action(() =>
                {
                    if (!mAutoTestFlag)
                        PreSetCommunicateConfig();

                    // Same call as for keep-loading, with the zero time length, rate and Zero.txt
                    // path.
                    b = mRDPageViewModel.ExecuteTest(SelectTestRecordModel.ZeroValueStatisticsTimeLength, SelectTestRecordModel.ZeroValueSamplingFrequency, fileName, false, true, 600, autoSaveDir, false);

                }));

                if (b)
                {
                    mZeroTestFlag = true;
                    // Here the menu refresh goes through the dispatcher, and the background thread
                    // runs OnCheckZeroTestThreadFunction.
                    System.Windows.Application.Current?.Dispatcher.Invoke(DispatcherPriority.Send, new Action(() =>
                    {
                        OnSetMenuLanguage();
                    }));
                    mZeroStopFlag = false;
                    Thread checkThread = new Thread(OnCheckZeroTestThreadFunction);
                    checkThread.IsBackground = true;
                    checkThread.Start();
                }
                else
                {
                    // Failure resets the zero flags and the automatic-run flags the same way as in
                    // the keep-loading start.
                    mZeroTestFlag = false;
                    mZeroStopFlag = true;
                    mAutoTestFlag = false;
                    mAutoStopFlag = true;
                }


            }
        }

        // 计算样本总体标准偏差
        public double CalculatePopulationStdDev(double[] data, double mean)
        {
            // An empty array returns 0 instead of the NaN that 0/0 would give; a null array throws
            // when Length is read.
            if (data.Length == 0)
                return 0;

            double sumOfSquares = 0;
            // The mean comes from the caller and is not checked against the data, so a wrong mean
            // gives a larger spread.
            foreach (var value in data)
            {
                double diff = value - mean;
                sumOfSquares += diff * diff;
            }

            // Divides by N, not N-1. Example: data 1 and 3 with mean 2 give squares 1 + 1 = 2,
            // variance 2 / 2 = 1, result 1.
            double variance = sumOfSquares / data.Length;
            return Math.Sqrt(variance);
        }
        #endregion

        public string GetMapping(string input)
        {
            // Input passes through unchanged unless it exactly matches CH1 to CH6,
            // case-sensitively. Those map to FX, FY, FZ, MX, MY, MZ, the same order as the
            // direction test's channel indexes 1 to 6. Example: CH4 gives MX, ch4 stays ch4, and
            // null returns null.
            string result = input;
            switch (input)
            {
                case "CH1":
                    result = "FX";
                    break;
                case "CH2":
                    result = "FY";
                    break;
                case "CH3":
                    result = "FZ";
                    break;
                case "CH4":
                    result = "MX";
                    break;
                case "CH5":
                    result = "MY";
                    break;
                case "CH6":
                    result = "MZ";
                    break;
            }
            return result;
        }

        public void SaveTemperatureDefaultResult(string content)
        {
            // Builds the Temperature folder path the same way as the test folders, switching to
            // the per-slave Multiple layout when slaves are listed.
            string zeroPath = AppDomain.CurrentDomain.BaseDirectory + "Test\\" + this.SelectTestRecordModel.Id + "\\Temperature";
            if (mSlavesDataList.Count > 0)
            {
                zeroPath = AppDomain.CurrentDomain.BaseDirectory + "Test\\" + this.SelectTestRecordModel.Id + "\\" + "Multiple" + "\\" + SelectSlaveData + "\\Temperature";
            }

            string fileName = zeroPath + "\\" + "Temperature.csv";

            try
            {
                // The folder is created inside the try, so a failure there is reported too.
                // StreamWriter(path) overwrites any existing Temperature.csv.
                Directory.CreateDirectory(zeroPath);
                using (StreamWriter writer = new StreamWriter(fileName))
                {
                    // The header has six columns: name, average, standard deviation, difference,
                    // initial value, final value. Each part of content is written below it as one
                    // row, unchanged.
                    string header = "名称,平均值,标准差,差值,初始值,最终值";
                    writer.WriteLine(header);
                    // Entries are split on ';' and empty ones dropped, so "a;;b;" writes two rows,
                    // a and b. Null content throws here and goes to ShowSaveResultError.
                    var parts = content.Split(';', StringSplitOptions.RemoveEmptyEntries);
                    foreach (var part in parts)
                    {
                        writer.WriteLine(part);
                    }

                    writer.Flush();
                }
            }
            catch (Exception ex)
            {
                ShowSaveResultError(ex);
            }
        }

        public void SaveZeroResult(string content)
        {
            // Same folder rule as StartZeroValueTest, so results sit next to Zero.txt.
            string zeroPath = AppDomain.CurrentDomain.BaseDirectory + "Test\\" + this.SelectTestRecordModel.Id + "\\Zero";
            if (mSlavesDataList.Count > 0)
            {
                zeroPath = AppDomain.CurrentDomain.BaseDirectory + "Test\\" + this.SelectTestRecordModel.Id + "\\" + "Multiple" + "\\" + SelectSlaveData + "\\Zero";
            }

            string fileName = zeroPath + "\\" + "Zero.csv";

            try
            {
                // This method does not create the folder. If Zero is missing, StreamWriter throws
                // DirectoryNotFoundException, which is reported through ShowSaveResultError.
                // StartZeroValueTest creates the folder.
                using (StreamWriter writer = new StreamWriter(fileName))
                {
                    string header = "Name,AverageValue,StandardDeviation,Difference";
                    writer.WriteLine(header);
                    // Each non-empty ';' entry becomes one row under the four-column header; the
                    // entries are not checked against the header.
                    var parts = content.Split(';', StringSplitOptions.RemoveEmptyEntries);
                    foreach (var part in parts)
                    {
                        writer.WriteLine(part);
                    }

                    writer.Flush();
                }
            }
            catch (Exception ex)
            {
                ShowSaveResultError(ex);
            }
        }

        public void SaveNoiseResult(string content)
        {
            // Uses a Noise folder under the same per-slave rule; nothing in this method creates
            // that folder.
            string noisePath = AppDomain.CurrentDomain.BaseDirectory + "Test\\" + this.SelectTestRecordModel.Id + "\\Noise";
            if (mSlavesDataList.Count > 0)
            {
                noisePath = AppDomain.CurrentDomain.BaseDirectory + "Test\\" + this.SelectTestRecordModel.Id + "\\" + "Multiple" + "\\" + SelectSlaveData + "\\Noise";
            }

            string fileName = noisePath + "\\" + "Noise.csv";

            try
            {
                // Same write pattern with a three-column header for peak-to-peak and RMS.
                using (StreamWriter writer = new StreamWriter(fileName))
                {
                    string header = "Name,PeakToPeak,Rms";
                    writer.WriteLine(header);
                    var parts = content.Split(';', StringSplitOptions.RemoveEmptyEntries);
                    foreach (var part in parts)
                    {
                        writer.WriteLine(part);
                    }

                    writer.Flush();
                }
            }
            catch (Exception)
            {
            }
        }

        public void SaveKeepLoadingResult(string content)
        {
            // Same folder rule as StartKeepLoadingTest, which creates the folder this CSV goes
            // into.
            string keepLoadingPath = AppDomain.CurrentDomain.BaseDirectory + "Test\\" + this.SelectTestRecordModel.Id + "\\KeepLoading";
            if (mSlavesDataList.Count > 0)
            {
                keepLoadingPath = AppDomain.CurrentDomain.BaseDirectory + "Test\\" + this.SelectTestRecordModel.Id + "\\" + "Multiple" + "\\" + SelectSlaveData + "\\KeepLoading";
            }

            string fileName = keepLoadingPath + "\\" + "KeepLoading.csv";

            try
            {
                using (StreamWriter writer = new StreamWriter(fileName))
                {
                    // Uses the same four-column header as the zero results, with one row per
                    // non-empty ';' entry.
                    string header = "Name,AverageValue,StandardDeviation,Difference";
                    writer.WriteLine(header);
                    var parts = content.Split(';', StringSplitOptions.RemoveEmptyEntries);
                    foreach (var part in parts)
                    {
                        writer.WriteLine(part);
                    }

                    writer.Flush();
                }
            }
            catch (Exception ex)
            {
                ShowSaveResultError(ex);
            }
        }

        private void ShowSaveResultError(Exception ex)
        {
            // Marshals to the UI thread so it can be called from any thread. The modal dialog
            // makes the caller wait until the user closes it. If Application.Current is null,
            // nothing is shown.
            System.Windows.Application.Current?.Dispatcher.Invoke(DispatcherPriority.Send, new Action(() =>
            {
                // The message language follows mLanguageManager, with the exception message
                // appended after the prefix.
                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.LANG_SC)
                {
                    MessageBoxDialog mb = new MessageBoxDialog("错误", "结果保存失败: " + ex.Message);
                    mb.ShowDialog();
                }
                else
                {
                    MessageBoxDialog mb = new MessageBoxDialog("Error", "Failed to save result: " + ex.Message);
                    mb.ShowDialog();
                }
            }));
        }

    }
}
