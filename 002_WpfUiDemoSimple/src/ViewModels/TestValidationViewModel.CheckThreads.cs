/*
 * Background worker functions for the verification steps of a test record. The keep-loading and
 * zero functions wait for mRDPageViewModel's test to end, unless a stop flag ends them first. They
 * request a screen capture through MainWindow.SwithCaptureFlag and compute per-channel statistics
 * from RDPageViewModel.G_SaveData. Then they save the summary and record and write the bitmap
 * under Test\<record Id>. The communicate function runs each pending entry of
 * mConmunicateConfigMap in turn: it selects interface and protocol, runs a test, saves a
 * screenshot and appends a result code. Most UI-facing changes go through synchronous
 * Dispatcher.Invoke calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Wpf.Ui.Demo.Simple.Common;
using Wpf.Ui.Demo.Simple.DataAccess;
using Wpf.Ui.Demo.Simple.Models;
using Wpf.Ui.Demo.Simple.Views.Control;
using Wpf.Ui.Demo.Simple.Views.Pages;

namespace Wpf.Ui.Demo.Simple.ViewModels
{
    public partial class TestValidationViewModel : INotifyPropertyChanged
    {


        /// <summary>
        /// 静置验证线程函数。
        /// </summary>
        private void OnCheckKeepLoadingTestThreadFunction()
        {
            // First phase: polls every 1 ms while the page's test runs. Either
            // mKeepLoadingStopFlag or mAutoStopFlag stops the test on the dispatcher, clears the
            // keep-loading and auto flags, and refreshes menu text. It then returns without
            // computing or saving anything.
            while (mRDPageViewModel.mTestFlag)
            {
                if (mKeepLoadingStopFlag || mAutoStopFlag)
                {
                    // 异步调用结束测试函数。
                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        // Invoke blocks this worker until the UI thread has run the block. If
                        // Application.Current is null, the block is skipped and only the return
                        // below happens.
                        mRDPageViewModel.TestStop(false);
                        mKeepLoadingTestFlag = false;
                        mAutoTestFlag = false;
                        OnSetMenuLanguage();
                    }));

                    return;
                }

                Thread.Sleep(1);
            }

            // After the test ends on its own, an error flag from the page view model takes the
            // same cleanup path and skips the statistics.
            if (mRDPageViewModel.mTestErrorFlag)
            {
                // 异步调用结束测试函数。
                Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    mRDPageViewModel.TestStop(false);
                    mKeepLoadingTestFlag = false;
                    mAutoTestFlag = false;
                    OnSetMenuLanguage();
                }));

                return;
            }

            // Setting the flag true requests a capture, and this loop waits until it falls back to
            // false. After that, gCaptureBitmapSource is read as the captured image. The stop
            // flags are still honoured while waiting.
            MainWindow.SwithCaptureFlag = true;
            while (MainWindow.SwithCaptureFlag)
            {
                if (mKeepLoadingStopFlag || mAutoStopFlag)
                {
                    // 异步调用结束测试函数。
                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        mRDPageViewModel.TestStop(false);
                        mKeepLoadingTestFlag = false;
                        mAutoTestFlag = false;
                        OnSetMenuLanguage();
                    }));

                    return;
                }

                Thread.Sleep(1);
            }

            // Built as one "Name,average,stddev,peak" record per channel with samples, separated
            // by ';'. For example: "Fx,1.000000,0.100000,0.300000;Fy,…". The separator depends on
            // i rather than on the last channel written. If the last channel has no samples, the
            // string therefore ends with ';'.
            string dataString = "";
            try
            {
                for (int i = 0; i < RDPageViewModel.mRealDataList.Count; i++)
                {
                    // Channels with no saved samples are skipped, because Average, Max and Min
                    // throw on an empty sequence.
                    if (RDPageViewModel.G_SaveData[RDPageViewModel.mRealDataList[i].channelIndex].Count > 0)
                    {
                        CalcDataModel nameValueModel = new CalcDataModel();
                        nameValueModel.Name = RDPageViewModel.mRealDataList[i].CheckBoxContent;
                        double average = RDPageViewModel.G_SaveData[RDPageViewModel.mRealDataList[i].channelIndex].Average();
                        double standardDeviation = CalculatePopulationStdDev(RDPageViewModel.G_SaveData[RDPageViewModel.mRealDataList[i].channelIndex].ToArray(), average);
                        // Only the "Default" protocol with the "AD Count" unit formats whole
                        // numbers; every other combination uses six decimals. An average of
                        // 1234.56 becomes "1235" in the first case and "1234.560000" otherwise.
                        if (mRDPageViewModel.SelectProtocol == "Default" && mRDPageViewModel.SelectUnit == "AD Count")
                        {
                            nameValueModel.AverageValue = average.ToString("F0");
                            nameValueModel.StandardDeviation = standardDeviation.ToString("F0");
                            // Peak-to-peak is Max minus Min of the same samples; samples 10, 12
                            // and 7 give 5.
                            nameValueModel.PeakToPeak = (RDPageViewModel.G_SaveData[RDPageViewModel.mRealDataList[i].channelIndex].Max() - RDPageViewModel.G_SaveData[RDPageViewModel.mRealDataList[i].channelIndex].Min()).ToString("F0");
                        }
                        else
                        {
                            nameValueModel.AverageValue = average.ToString("F6");
                            nameValueModel.StandardDeviation = standardDeviation.ToString("F6");
                            nameValueModel.PeakToPeak = (RDPageViewModel.G_SaveData[RDPageViewModel.mRealDataList[i].channelIndex].Max() - RDPageViewModel.G_SaveData[RDPageViewModel.mRealDataList[i].channelIndex].Min()).ToString("F6");
                        }
                        dataString += nameValueModel.Name + "," + nameValueModel.AverageValue + "," + nameValueModel.StandardDeviation + "," + nameValueModel.PeakToPeak;
                        if (i < RDPageViewModel.mRealDataList.Count - 1)
                        {
                            dataString += ";";
                        }

                        // Each model is added to mKeepLoadingList on the UI thread as soon as it
                        // is computed, so a later failure keeps the rows already added.
                        Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            mKeepLoadingList.Add(nameValueModel);
                        }));
                    }
                }
            }
            catch (Exception)
            {
            }

            // Any exception in the statistics loop is swallowed. A partial, possibly empty,
            // dataString is still saved here and the record updated.
            SaveKeepLoadingResult(dataString);

            // 更新数据。
            SqliteHelper.Instance.UpdateTestRecord(SelectTestRecordModel);

            // 显示结果。
            string directoryPath = AppDomain.CurrentDomain.BaseDirectory + "Test\\" + SelectTestRecordModel.Id.ToString() + "\\KeepLoading";
            // With slaves present, results go to a per-slave folder. Record Id 7 with slave "S1"
            // gives …\Test\7\Multiple\S1\KeepLoading instead of …\Test\7\KeepLoading.
            if (mSlavesDataList.Count > 0)
            {
                directoryPath = AppDomain.CurrentDomain.BaseDirectory + $"Test\\" + SelectTestRecordModel.Id.ToString() + "\\Multiple\\" + SelectSlaveData + "\\KeepLoading";

            }
            // CreateDirectory also creates missing parent folders and does nothing if the folder
            // already exists.
            Directory.CreateDirectory(directoryPath);
            // The capture is stored in ImageSourceKeepLoading, and the dispatcher block below
            // encodes that property. The file therefore holds the same image the property exposes.
            ImageSourceKeepLoading = MainWindow.gCaptureBitmapSource;

            Thread.Sleep(100);

            string filePath = $"{directoryPath}\\KeepLoading.bmp";
            try
            {
                // 异步调用结束测试函数。
                Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    // The encoder is picked from the file extension, with PNG for anything
                    // unlisted. Because filePath always ends in ".bmp", BmpBitmapEncoder is the
                    // one used here.
                    BitmapEncoder encoder = null;
                    if (encoder == null)
                    {
                        string ext = System.IO.Path.GetExtension(filePath).ToLower();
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
                    encoder.Frames.Add(BitmapFrame.Create(ImageSourceKeepLoading));
                    // FileMode.Create overwrites an existing file, so a rerun replaces the earlier
                    // KeepLoading.bmp.
                    using (FileStream stream = new FileStream(filePath, FileMode.Create))
                        encoder.Save(stream);

                    // Only this success path sets mKeepLoadingCompeleteFlag. The catch below
                    // re-enables the text box and clears the test flag but leaves the completion
                    // flag as it was.
                    IsEnableTextBox = true;
                    mKeepLoadingTestFlag = false;
                    mKeepLoadingCompeleteFlag = true;
                    OnSetMenuLanguage();
                }));
            }
            catch (Exception ex)
            {
                // Dispatcher.Invoke rethrows exceptions from its delegate, so an encoding or file
                // write failure above lands here. It is shown in a dialog titled in Chinese or
                // English according to the current language.
                Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    IsEnableTextBox = true;
                    mKeepLoadingTestFlag = false;
                    OnSetMenuLanguage();
                    new MessageBoxDialog(mLanguageManager.mLanguage == sriModernUI.SYSTEM_LANGUAGE.CHINESE ? "错误" : "Error", ex.Message).ShowDialog();
                }));
            }
        }

        /// <summary>
        /// 通信性验证线程函数。
        /// </summary>
        private void OnCheckCommunicateTestThreadFunction()
        {
            // Screenshots go to a Communication folder under the record. Unlike the keep-loading
            // and zero steps, this path has no per-slave variant.
            string directoryPath = AppDomain.CurrentDomain.BaseDirectory + "Test\\" + SelectTestRecordModel.Id.ToString() + "\\Communication";
            Directory.CreateDirectory(directoryPath);

            // Walks every group and config in the map; entries whose IsExecute is already true are
            // skipped without any result being added.
            foreach (var iterMain in mConmunicateConfigMap)
            {
                foreach (var iter in iterMain.Value)
                {
                    if (!iter.Value.IsExecute)
                    {
                        switch (iter.Value.communicateType)
                        {
                            case CommunicateType.SerialPort:
                                {
                                    // The picture name, such as "SerialPort_RS485_A6", becomes
                                    // both the screenshot file name and the label in the result
                                    // string.
                                    mCommunicatePictureName = "SerialPort_" + iter.Value.serialPortEthernetProtocol;

                                    // 异步调用测试函数。
                                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                    {
                                        // Items index 0 to 4 selects serial port, Ethernet,
                                        // EtherCAT, CAN or CAN FD. The protocol is then chosen by
                                        // position in ItemsProtol. The 10 ms sleep blocks the UI
                                        // thread between the two selections.
                                        SelectedItem = this.Items[0];
                                        Thread.Sleep(10);
                                        switch (iter.Value.serialPortEthernetProtocol)
                                        {
                                            case "M3612T1":
                                                SelectedProtolItem = this.ItemsProtol[0];
                                                break;
                                            case "RS485_A6":
                                                SelectedProtolItem = this.ItemsProtol[1];
                                                break;
                                            case "RS485_A10":
                                                SelectedProtolItem = this.ItemsProtol[2];
                                                break;
                                            case "RS485_A11":
                                                SelectedProtolItem = this.ItemsProtol[3];
                                                break;
                                            case "RS485_Stream":
                                                SelectedProtolItem = this.ItemsProtol[4];
                                                break;
                                            case "Default":
                                                SelectedProtolItem = this.ItemsProtol[5];
                                                break;
                                        }
                                    }));


                                }
                                break;
                            case CommunicateType.Ethernet:
                                {
                                    mCommunicatePictureName = "Ethernet_" + iter.Value.serialPortEthernetProtocol;

                                    // 异步调用测试函数。
                                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                    {
                                        SelectedItem = this.Items[1];
                                        Thread.Sleep(10);
                                        switch (iter.Value.serialPortEthernetProtocol)
                                        {
                                            case "M3612T1":
                                                SelectedProtolItem = this.ItemsProtol[0];
                                                break;
                                            case "RS485_A6":
                                                SelectedProtolItem = this.ItemsProtol[1];
                                                break;
                                            case "RS485_A10":
                                                SelectedProtolItem = this.ItemsProtol[2];
                                                break;
                                            case "RS485_A11":
                                                SelectedProtolItem = this.ItemsProtol[3];
                                                break;
                                            case "RS485_Stream":
                                                SelectedProtolItem = this.ItemsProtol[4];
                                                break;
                                            case "Default":
                                                SelectedProtolItem = this.ItemsProtol[5];
                                                break;
                                        }
                                    }));
                                }
                                break;
                            case CommunicateType.Ethercat:
                                {
                                    // EtherCAT has no protocol choice, so only the interface item
                                    // is selected and the name carries no suffix.
                                    mCommunicatePictureName = "Ethercat";

                                    // 异步调用测试函数。
                                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                    {
                                        SelectedItem = this.Items[2];
                                    }));
                                }
                                break;
                            case CommunicateType.Can:
                                {
                                    mCommunicatePictureName = "CAN_" + iter.Value.canConfig.Protocol;

                                    // 异步调用测试函数。
                                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                    {
                                        // For CAN and CAN FD, "Default" selects ItemsProtol[0] and
                                        // "M8232B3" ItemsProtol[1]. For serial port and Ethernet,
                                        // "Default" is ItemsProtol[5]. Any other protocol text
                                        // leaves the protocol selection unchanged.
                                        SelectedItem = this.Items[3];
                                        Thread.Sleep(10);
                                        switch (iter.Value.canConfig.Protocol)
                                        {
                                            case "Default":
                                                SelectedProtolItem = this.ItemsProtol[0];
                                                break;
                                            case "M8232B3":
                                                SelectedProtolItem = this.ItemsProtol[1];
                                                break;
                                        }
                                    }));
                                }
                                break;
                            case CommunicateType.CanFD:
                                {
                                    mCommunicatePictureName = "CANFD_" + iter.Value.canFDConfig.Protocol;

                                    // 异步调用测试函数。
                                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                    {
                                        SelectedItem = this.Items[4];
                                        Thread.Sleep(10);
                                        switch (iter.Value.canFDConfig.Protocol)
                                        {

                                            case "Default":
                                                SelectedProtolItem = this.ItemsProtol[0];
                                                break;
                                            case "M8232B3":
                                                SelectedProtolItem = this.ItemsProtol[1];
                                                break;
                                        }
                                    }));
                                }
                                break;
                        }


                        // Set inside the synchronous Invoke, so its value is final once Invoke
                        // returns. It stays false if Application.Current is null, and the config
                        // is then recorded as failed.
                        bool bRet = false;
                        // 异步调用测试函数。
                        Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            mRDPageViewModel.SetCommunicateConfig(iter.Value);
                            // The UI thread is held for 100 ms between applying the config and
                            // starting the test.
                            Thread.Sleep(100);
                            bRet = mRDPageViewModel.ExecuteTest(20, 100, "", false, true, 600, "", false);
                        }));

                        if (bRet)
                        {
                            // While the test runs, a stop flag stops it and returns at once,
                            // without capturing or recording this config. That return also skips
                            // the final OnSetMenuLanguage call at the end of the method.
                            while (mRDPageViewModel.mTestFlag)
                            {
                                if (mCommunicateStopFlag || mAutoStopFlag)
                                {
                                    // 异步调用结束测试函数。
                                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                    {
                                        mRDPageViewModel.TestStop(false);
                                    }));

                                    mCommunicateTestFlag = false;
                                    IsEnableTextBox = true;
                                    mRDPageViewModel.SetCommunicateTestStatus(false);
                                    return;
                                }

                                Thread.Sleep(1);
                            }

                            // Unlike the keep-loading and zero steps, an error here only stops the
                            // test. The capture and result recording below still run for this
                            // config.
                            if (mRDPageViewModel.mTestErrorFlag)
                            {
                                // 异步调用结束测试函数。
                                Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                {
                                    mRDPageViewModel.TestStop(false);
                                }));
                            }

                            // 显示结果。
                            string filePath = $"{directoryPath}\\{mCommunicatePictureName}.bmp";

                            // This capture wait has no stop-flag check, so it waits for as long as
                            // SwithCaptureFlag stays true.
                            MainWindow.SwithCaptureFlag = true;
                            while (MainWindow.SwithCaptureFlag)
                            {
                                Thread.Sleep(1);
                            }

                            // 异步调用结束测试函数。
                            Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                BitmapSource source = MainWindow.gCaptureBitmapSource;

                                BitmapEncoder encoder = null;
                                if (encoder == null)
                                {
                                    string ext = System.IO.Path.GetExtension(filePath).ToLower();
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
                                encoder.Frames.Add(BitmapFrame.Create(source));
                                using (FileStream stream = new FileStream(filePath, FileMode.Create))
                                    encoder.Save(stream);


                                // The saved screenshot is added to ImageCollection together with
                                // its path, name and image, so it can be listed alongside the file
                                // on disk.
                                CommunicateScreenshotModel model = new CommunicateScreenshotModel();
                                model.FilePath = filePath;
                                model.FileName = mCommunicatePictureName;
                                model.ImageData = source;
                                ImageCollection.Add(model);

                                NameValueModel nameValueModel = new NameValueModel();

                                nameValueModel.Name = mCommunicatePictureName;

                                // The code is 0 when GetCommunicateResult is true and 2 otherwise.
                                // The record string then grows by entries such as "CAN_Default,0;"
                                // or "CAN_M8232B3,2;".
                                if (mRDPageViewModel.GetCommunicateResult())
                                {
                                    nameValueModel.CommunicateResult = 0;
                                }
                                else
                                {
                                    nameValueModel.CommunicateResult = 2;
                                }

                                mCommunicateList.Add(nameValueModel);

                                SelectTestRecordModel.CommunicateResult += mCommunicatePictureName + "," + nameValueModel.CommunicateResult.ToString() + ";";

                                // 更新数据。
                                SqliteHelper.Instance.UpdateTestRecord(SelectTestRecordModel);
                            }));

                            // mCommunicateStopFlag is checked only after a successfully started
                            // test. It breaks the inner loop here, and the check below breaks the
                            // outer loop.
                            if (mCommunicateStopFlag)
                            {
                                break;
                            }
                        }
                        else
                        {
                            // 异步调用测试函数。
                            Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                // A test that failed to start is recorded with code 2 and no
                                // screenshot, and the loop moves on to the next config.
                                NameValueModel nameValueModel = new NameValueModel();

                                nameValueModel.Name = mCommunicatePictureName;

                                nameValueModel.CommunicateResult = 2;

                                mCommunicateList.Add(nameValueModel);

                                SelectTestRecordModel.CommunicateResult += mCommunicatePictureName + "," + nameValueModel.CommunicateResult.ToString() + ";";

                                // 更新数据。
                                SqliteHelper.Instance.UpdateTestRecord(SelectTestRecordModel);
                            }));
                        }
                    }
                }

                if (mCommunicateStopFlag)
                {
                    break;
                }
            }

            // Runs after the loops finish or after a stop-flag break. It is not reached on the
            // early return taken while a test is running.
            mCommunicateTestFlag = false;
            Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                IsEnableTextBox = true;
                mRDPageViewModel.SetCommunicateTestStatus(false);
                OnSetMenuLanguage();
            }));
        }

        /// <summary>
        /// 零位验证线程函数。
        /// </summary>
        private void OnCheckZeroTestThreadFunction()
        {
            // Zero-point counterpart of the keep-loading function with the same flow. It waits for
            // the test, honours mZeroStopFlag or mAutoStopFlag, stops on error, waits for the
            // capture, computes statistics into mZeroValueList, saves via SaveZeroResult and
            // writes Zero.bmp.
            while (mRDPageViewModel.mTestFlag)
            {
                if (mZeroStopFlag || mAutoStopFlag)
                {
                    // 异步调用结束测试函数。
                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        mRDPageViewModel.TestStop(false);
                        mZeroTestFlag = false;
                        mAutoTestFlag = false;
                        OnSetMenuLanguage();
                    }));

                    return;
                }

                Thread.Sleep(1);
            }

            // An error flag takes the same cleanup as a stop request and skips the statistics and
            // file output.
            if (mRDPageViewModel.mTestErrorFlag)
            {
                // 异步调用结束测试函数。
                Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    mRDPageViewModel.TestStop(false);
                    mZeroTestFlag = false;
                    mAutoTestFlag = false;
                    OnSetMenuLanguage();
                }));

                return;
            }

            // Requests a capture and waits for the flag to clear. The stop flags can still end the
            // function here without saving.
            MainWindow.SwithCaptureFlag = true;
            while (MainWindow.SwithCaptureFlag)
            {
                if (mZeroStopFlag || mAutoStopFlag)
                {
                    // 异步调用结束测试函数。
                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        mRDPageViewModel.TestStop(false);
                        mZeroTestFlag = false;
                        mAutoTestFlag = false;
                        OnSetMenuLanguage();
                    }));

                    return;
                }

                Thread.Sleep(1);
            }

            string dataString = "";
            try
            {
                for (int i = 0; i < RDPageViewModel.mRealDataList.Count; i++)
                {
                    if (RDPageViewModel.G_SaveData[RDPageViewModel.mRealDataList[i].channelIndex].Count > 0)
                    {
                        CalcDataModel nameValueModel = new CalcDataModel();
                        nameValueModel.Name = RDPageViewModel.mRealDataList[i].CheckBoxContent;
                        double average = RDPageViewModel.G_SaveData[RDPageViewModel.mRealDataList[i].channelIndex].Average();
                        double standardDeviation = CalculatePopulationStdDev(RDPageViewModel.G_SaveData[RDPageViewModel.mRealDataList[i].channelIndex].ToArray(), average);
                        // Same rule as keep-loading: whole numbers only for "Default" with "AD
                        // Count", six decimals otherwise.
                        if (mRDPageViewModel.SelectProtocol == "Default" && mRDPageViewModel.SelectUnit == "AD Count")
                        {
                            nameValueModel.AverageValue = average.ToString("F0");
                            nameValueModel.StandardDeviation = standardDeviation.ToString("F0");
                            nameValueModel.PeakToPeak = (RDPageViewModel.G_SaveData[RDPageViewModel.mRealDataList[i].channelIndex].Max() - RDPageViewModel.G_SaveData[RDPageViewModel.mRealDataList[i].channelIndex].Min()).ToString("F0");
                        }
                        else
                        {
                            nameValueModel.AverageValue = average.ToString("F6");
                            nameValueModel.StandardDeviation = standardDeviation.ToString("F6");
                            nameValueModel.PeakToPeak = (RDPageViewModel.G_SaveData[RDPageViewModel.mRealDataList[i].channelIndex].Max() - RDPageViewModel.G_SaveData[RDPageViewModel.mRealDataList[i].channelIndex].Min()).ToString("F6");
                        }
                        dataString += nameValueModel.Name + "," + nameValueModel.AverageValue + "," + nameValueModel.StandardDeviation + "," + nameValueModel.PeakToPeak;
                        // The ';' depends on i, not on whether a later channel has samples. If the
                        // final channel is empty, the string can end with a separator.
                        if (i < RDPageViewModel.mRealDataList.Count - 1)
                        {
                            dataString += ";";
                        }
                        Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            mZeroValueList.Add(nameValueModel);
                        }));
                    }
                }
            }
            catch (Exception)
            {
            }

            // Saved even if the statistics loop threw partway, since that exception is swallowed
            // above.
            SaveZeroResult(dataString);

            // 更新数据。
            SqliteHelper.Instance.UpdateTestRecord(SelectTestRecordModel);

            // 显示结果。
            string directoryPath = AppDomain.CurrentDomain.BaseDirectory + "Test\\" + SelectTestRecordModel.Id.ToString() + "\\Zero";
            // Per-slave results use …\Multiple\<slave>\Zero instead of …\Zero under the record
            // folder.
            if (mSlavesDataList.Count > 0)
            {
                directoryPath = AppDomain.CurrentDomain.BaseDirectory + $"Test\\" + SelectTestRecordModel.Id.ToString() + "\\Multiple\\" + SelectSlaveData + "\\Zero";
            }
            Directory.CreateDirectory(directoryPath);
            ImageSourceZeroValue = MainWindow.gCaptureBitmapSource;

            Thread.Sleep(100);

            // The fixed ".bmp" extension makes the encoder switch below pick BmpBitmapEncoder.
            string filePath = $"{directoryPath}\\Zero.bmp";
            try
            {
                // 异步调用结束测试函数。
                Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    BitmapEncoder encoder = null;
                    if (encoder == null)
                    {
                        string ext = System.IO.Path.GetExtension(filePath).ToLower();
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
                    encoder.Frames.Add(BitmapFrame.Create(ImageSourceZeroValue));
                    using (FileStream stream = new FileStream(filePath, FileMode.Create))
                        encoder.Save(stream);

                    IsEnableTextBox = true;
                    mZeroTestFlag = false;
                    // mZeroCompeleteFlag is set only when the image was written without an
                    // exception.
                    mZeroCompeleteFlag = true;
                    OnSetMenuLanguage();
                }));
            }
            catch (Exception ex)
            {
                // A failure inside the dispatcher block is rethrown by Invoke and reported here.
                // The completion flag is left unchanged.
                Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    IsEnableTextBox = true;
                    mZeroTestFlag = false;
                    OnSetMenuLanguage();
                    new MessageBoxDialog(mLanguageManager.mLanguage == sriModernUI.SYSTEM_LANGUAGE.CHINESE ? "错误" : "Error", ex.Message).ShowDialog();
                }));
            }
        }

        /// <summary>
        /// 方向验证线程函数。
        /// </summary>
        private void OnCheckDiretionTestThreadFunction()
        {
        }

        /// <summary>
        /// 慢加载验证线程函数。
        /// </summary>
        private void OnCheckAggravateTestThreadFunction()
        {
        }
    }
}
