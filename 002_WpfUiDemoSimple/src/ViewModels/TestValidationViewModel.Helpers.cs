/*
 * Drives the operator-facing steps of the validation workflow. Modal weight prompts gate the start
 * of a multi-run test in mRDPageViewModel. Per-slave zero and load readings become six-axis
 * entries of mIncreaseWeightDataMap. Other steps start and stop the keep-loading test, pick the
 * communication type and protocol by list position, and save a communication screenshot with its
 * result. The increase-weight helpers work on whatever SelectIncreaseWeightIndex and
 * SelectSlaveData hold, so they set those first and then call CalcIncreaseWeight. Each change to
 * the test flags is followed by OnSetMenuLanguage, and results are saved on SelectTestRecordModel
 * through SqliteHelper.
 */
using Google.Protobuf;
using Microsoft.Win32;
using MySql.Data.MySqlClient;
using pelmeNex;
using weldeTia;
using cyvaTro;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net.Sockets;
using System.Runtime;
using System.Threading;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Wpf.Ui.Demo.Simple.Common;
using Wpf.Ui.Demo.Simple.DataAccess;
using Wpf.Ui.Demo.Simple.Models;
using Wpf.Ui.Demo.Simple.Views.Control;
using Wpf.Ui.Demo.Simple.Views.Pages;
using ClosedXML.Excel;

namespace Wpf.Ui.Demo.Simple.ViewModels
{
    public partial class TestValidationViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// 六分力名称
        /// </summary>
        private static readonly string[] AxisNames = { "FX", "FY", "FZ", "MX", "MY", "MZ" };

        #region MultipleTest
        /// <summary>
        /// 提示添加砝码后开始多次测试
        /// </summary>
        private void StartMultipleTestAfterWeightTip(MultipleTestInfo multipleTestInfo)
        {
            // ShowDialog is modal, so StartMultipleTest runs only after the operator closes the
            // prompt; the language check only picks the text.
            if (mLanguageManager.mLanguage == sriModernUI.SYSTEM_LANGUAGE.CHINESE)
            {
                new MessageBoxDialog("提示", "请添加砝码").ShowDialog();
            }
            else
            {
                new MessageBoxDialog("Tip", "Please add weights").ShowDialog();
            }
            Thread.Sleep(100);
            mRDPageViewModel.StartMultipleTest(multipleTestInfo);
        }
        #endregion

        #region 增重测试
        /// <summary>
        /// 提示添加指定重量的砝码
        /// </summary>
        private void ShowAddWeightTip(int increaseWeightIndex)
        {
            // The stored ActualWeight of the entry is divided by 9.805 and shown with two
            // decimals, e.g. 98.05 gives "10.00"; the index must already be a key of
            // mIncreaseWeightDataMap.
            string weight = (mIncreaseWeightDataMap[increaseWeightIndex].ActualWeight / 9.805).ToString("F2");
            if (mLanguageManager.mLanguage == sriModernUI.SYSTEM_LANGUAGE.CHINESE)
            {
                new MessageBoxDialog("提示", "请添加" + weight + "KG 砝码，添加后再点击确认").ShowDialog();
                // Returning here keeps the English dialog from also appearing after the Chinese
                // one.
                return;
            }
            new MessageBoxDialog("Tip", "Please add " + weight + "KG weights, add and then click confirm").ShowDialog();
        }

        /// <summary>
        /// 根据多次测试的首末数据填充增重数据
        /// </summary>
        private void FillIncreaseWeightData(Dictionary<int, List<double>> initData, Dictionary<int, List<double>> endData, int increaseWeightIndex)
        {
            // initData and endData are keyed by integer slave id. Each name in mSlavesDataList is
            // matched to its ids through mSlavesIdName, and an id is used only when both the first
            // and the last readings contain it. For example, with mSlavesIdName {1:"A", 2:"B"} and
            // readings only for id 1, just slave A gets an entry. A name mapped by two ids is
            // added twice.
            foreach (string slaveName in mSlavesDataList)
            {
                foreach (KeyValuePair<int, string> idName in mSlavesIdName)
                {
                    if (idName.Value == slaveName && initData.ContainsKey(idName.Key) && endData.ContainsKey(idName.Key))
                    {
                        AddIncreaseWeightData(slaveName, increaseWeightIndex, initData[idName.Key], endData[idName.Key]);
                    }
                }
            }
        }

        /// <summary>
        /// 根据加载前后的数据填充增重数据
        /// </summary>
        private void FillIncreaseWeightDataFromAggravate(int increaseWeightIndex)
        {
            // Same matching as FillIncreaseWeightData, but the before and after readings come from
            // mInitAggravateData and mEndAggravateData, looked up by those string keys of mSidMap
            // whose value is the slave name.
            foreach (string slaveName in mSlavesDataList)
            {
                foreach (KeyValuePair<string, string> sid in mSidMap)
                {
                    if (sid.Value == slaveName && mInitAggravateData.ContainsKey(sid.Key) && mEndAggravateData.ContainsKey(sid.Key))
                    {
                        AddIncreaseWeightData(slaveName, increaseWeightIndex, mInitAggravateData[sid.Key], mEndAggravateData[sid.Key]);
                    }
                }
            }
        }

        /// <summary>
        /// 添加一组六分力的零点和加载值并计算
        /// </summary>
        private void AddIncreaseWeightData(string slaveName, int increaseWeightIndex, IList<double> zeroData, IList<double> loadData)
        {
            // The slave and index are selected first because the list access below and
            // CalcIncreaseWeight both read SelectIncreaseWeightIndex.
            SelectSlaveData = slaveName;
            SelectIncreaseWeightIndex = increaseWeightIndex;
            // Both lists must hold at least six values in FX, FY, FZ, MX, MY, MZ order; extra
            // values are ignored and fewer throw. Each call appends six models without clearing
            // the list.
            for (int i = 0; i < AxisNames.Length; i++)
            {
                IncreaseWeightModel model = new IncreaseWeightModel
                {
                    Name = AxisNames[i],
                    Zero = zeroData[i],
                    Load = loadData[i]
                };
                mIncreaseWeightDataMap[SelectIncreaseWeightIndex].IncreaseWeightModelList.Add(model);
            }
            // CalcIncreaseWeight derives the errors for the selected index and then saves the
            // whole map through SaveIncreaseWeight.
            CalcIncreaseWeight();
        }
        #endregion

        #region 保载测试
        /// <summary>
        /// 开始保载测试
        /// </summary>
        private void StartKeepLoadingTest(string[] groups, string dir)
        {
            // Assigns the property its own value, so the current slave passes through its setter
            // again.
            SelectSlaveData = SelectSlaveData;
            mKeepLoadingTestFlag = true;
            OnSetMenuLanguage();
            mKeepLoadingStopFlag = false;
            SelectedTabIndex = 5;
            // The averaging count defaults to the global G_TestAver; in auto-config mode
            // groups[0], groups[1] and groups[2] replace the sampling frequency, the statistics
            // length and the count.
            int aver = ConfigTestConmunicateViewModel.G_TestAver;
            if (ConfigTestConmunicateViewModel.G_IsAutoConfigParams)
            {
                SelectTestRecordModel.KeepLoadingSamplingFrequency = Convert.ToInt32(groups[0]);
                SelectTestRecordModel.KeepLoadingStatisticsTimeLength = Convert.ToInt32(groups[1]);
                aver = Convert.ToInt32(groups[2]);
            }
            // groups[3] to groups[5] are read in every mode, so groups needs at least six numeric
            // strings; a non-numeric one throws FormatException before the test starts.
            double threshold = Convert.ToDouble(groups[3]);
            double thresholdLJ = Convert.ToDouble(groups[4]);
            int thresholdCount = Convert.ToInt32(groups[5]);
            // The record's keep-loading settings, including any just taken from groups, go into
            // the run together with the slave id map and the project name "KeepLoading".
            MultipleTestInfo multipleTestInfo = new MultipleTestInfo
            {
                StatisticsTimeLength = SelectTestRecordModel.KeepLoadingStatisticsTimeLength,
                SamplingFrequency = SelectTestRecordModel.KeepLoadingSamplingFrequency,
                RootDir = dir,
                IdNameMap = mSlavesIdName,
                Project = "KeepLoading",
                aver = aver,
                threshold = threshold,
                thresholdLJ = thresholdLJ,
                thresholdCount = thresholdCount
            };
            mRDPageViewModel.StartMultipleTest(multipleTestInfo);
        }

        /// <summary>
        /// 准备保载测试，返回平均次数
        /// </summary>
        private int PrepareKeepLoadingTest(string[] groups, int aver)
        {
            // Does the same state and tab setup as StartKeepLoadingTest without starting a run. It
            // returns the passed aver, or groups[2] when auto-config is on, and reads only
            // groups[0] to groups[2].
            SelectSlaveData = SelectSlaveData;
            mKeepLoadingTestFlag = true;
            OnSetMenuLanguage();
            mKeepLoadingStopFlag = false;
            SelectedTabIndex = 5;
            if (ConfigTestConmunicateViewModel.G_IsAutoConfigParams)
            {
                SelectTestRecordModel.KeepLoadingSamplingFrequency = Convert.ToInt32(groups[0]);
                SelectTestRecordModel.KeepLoadingStatisticsTimeLength = Convert.ToInt32(groups[1]);
                aver = Convert.ToInt32(groups[2]);
            }
            return aver;
        }

        /// <summary>
        /// 停止采集页的多次测试并结束保载任务
        /// </summary>
        private void StopKeepLoadingPageTest()
        {
            // Stops the run through mRDPageViewModel, whereas StopKeepLoadingTest calls this view
            // model's StopMultipleTest. Both then clear the keep-loading and auto-test flags and
            // mark the task stopped and complete.
            mRDPageViewModel.StopMultipleTest();
            mKeepLoadingTestFlag = false;
            mAutoTestFlag = false;
            OnSetMenuLanguage();
            mIsStopTask = true;
            mIsCompelteTask = true;
        }

        /// <summary>
        /// 停止多次测试并结束保载任务
        /// </summary>
        private void StopKeepLoadingTest()
        {
            StopMultipleTest();
            mKeepLoadingTestFlag = false;
            mAutoTestFlag = false;
            OnSetMenuLanguage();
            mIsStopTask = true;
            mIsCompelteTask = true;
        }

        /// <summary>
        /// 保载测试完成
        /// </summary>
        private void CompleteKeepLoadingTest()
        {
            // Unlike the stop methods, completion leaves mAutoTestFlag and mIsStopTask untouched
            // and only marks the task complete.
            SelectSlaveData = SelectSlaveData;
            mKeepLoadingTestFlag = false;
            OnSetMenuLanguage();
            mIsCompelteTask = true;
        }
        #endregion

        #region 通信测试
        /// <summary>
        /// 选择串口通信及其协议
        /// </summary>
        private void SelectSerialPortCommunicate(CommunicateConfig config)
        {
            // Items is addressed by position: 0 here, 1 for Ethernet, 3 for CAN and 4 for CANFD.
            // The short sleep separates the communication change from the protocol selection that
            // follows.
            SelectedItem = Items[0];
            Thread.Sleep(10);
            SelectSerialPortEthernetProtocol(config.serialPortEthernetProtocol);
        }

        /// <summary>
        /// 选择网口通信及其协议
        /// </summary>
        private void SelectEthernetCommunicate(CommunicateConfig config)
        {
            SelectedItem = Items[1];
            Thread.Sleep(10);
            SelectSerialPortEthernetProtocol(config.serialPortEthernetProtocol);
        }

        /// <summary>
        /// 选择CAN通信及其协议
        /// </summary>
        private void SelectCanCommunicate(CommunicateConfig config)
        {
            SelectedItem = Items[3];
            Thread.Sleep(10);
            SelectCanProtocol(config.canConfig.Protocol);
        }

        /// <summary>
        /// 选择CANFD通信及其协议
        /// </summary>
        private void SelectCanFdCommunicate(CommunicateConfig config)
        {
            SelectedItem = Items[4];
            Thread.Sleep(10);
            SelectCanProtocol(config.canFDConfig.Protocol);
        }

        /// <summary>
        /// Serial and Ethernet share this table of six protocol positions; a string not listed
        /// leaves SelectedProtolItem unchanged.
        /// </summary>
        private void SelectSerialPortEthernetProtocol(string protocol)
        {
            switch (protocol)
            {
                case "M3612T1":
                    SelectedProtolItem = ItemsProtol[0];
                    break;
                case "RS485_A6":
                    SelectedProtolItem = ItemsProtol[1];
                    break;
                case "RS485_A10":
                    SelectedProtolItem = ItemsProtol[2];
                    break;
                case "RS485_A11":
                    SelectedProtolItem = ItemsProtol[3];
                    break;
                case "RS485_Stream":
                    SelectedProtolItem = ItemsProtol[4];
                    break;
                case "Default":
                    SelectedProtolItem = ItemsProtol[5];
                    break;
            }
        }

        /// <summary>
        /// The CAN table differs: "Default" is position 0 here but position 5 in the
        /// serial/Ethernet table, so the two helpers can't be swapped.
        /// </summary>
        private void SelectCanProtocol(string protocol)
        {
            switch (protocol)
            {
                case "Default":
                    SelectedProtolItem = ItemsProtol[0];
                    break;
                case "M8232B3":
                    SelectedProtolItem = ItemsProtol[1];
                    break;
            }
        }

        /// <summary>
        /// 设置通信配置并执行通信测试
        /// </summary>
        private bool ExecuteCommunicateTest(CommunicateConfig config)
        {
            // The configuration is applied before the short pause and the run, and the bool from
            // ExecuteTest is returned unchanged.
            mRDPageViewModel.SetCommunicateConfig(config);
            Thread.Sleep(100);
            return mRDPageViewModel.ExecuteTest(20, 100, "", false, true, 600, "", false);
        }

        /// <summary>
        /// 保存通信测试截图并记录结果
        /// </summary>
        private void SaveCommunicateScreenshot(string filePath)
        {
            // The image is the bitmap held in MainWindow.gCaptureBitmapSource. The encoder follows
            // the file extension without regard to case, and any other extension, including none,
            // is written as PNG.
            BitmapSource bitmap = MainWindow.gCaptureBitmapSource;
            BitmapEncoder encoder;
            switch (Path.GetExtension(filePath).ToLower())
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
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            // FileMode.Create overwrites an existing file at the same path.
            using (FileStream stream = new FileStream(filePath, FileMode.Create))
            {
                encoder.Save(stream);
            }

            CommunicateScreenshotModel screenshot = new CommunicateScreenshotModel
            {
                FilePath = filePath,
                FileName = mCommunicatePictureName,
                ImageData = bitmap
            };
            ImageCollection.Add(screenshot);

            // CommunicateResult is 0 when GetCommunicateResult is true and 2 otherwise.
            NameValueModel result = new NameValueModel
            {
                Name = mCommunicatePictureName,
                CommunicateResult = mRDPageViewModel.GetCommunicateResult() ? 0 : 2
            };
            mCommunicateList.Add(result);

            TestRecordModel record = SelectTestRecordModel;
            // The record accumulates "name,result;" pairs, e.g. a picture named "A" that passed
            // appends "A,0;", and the updated record is written back through SqliteHelper.
            record.CommunicateResult = record.CommunicateResult + mCommunicatePictureName + "," + result.CommunicateResult.ToString() + ";";
            SqliteHelper.Instance.UpdateTestRecord(SelectTestRecordModel);
        }
        #endregion
    }
}
