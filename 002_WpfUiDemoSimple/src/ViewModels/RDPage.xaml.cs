/*
 * Handles the user actions of a test validation view model: sending configuration text to a device
 * through the RD page view model, opening and closing a serial port to a temperature sensor,
 * keeping COM port lists in step with the ports the system reports, and saving, importing and
 * deleting screenshot images under the application's Test folder for the selected test record.
 * SendConfig connects first when mRDPageViewModel is not connected, taking a serial, Ethernet or
 * CAN configuration from mConmunicateConfigMap, and appends each sent text to the selected test
 * record before storing it through SqliteHelper. The sensor port lives in mSerialPort with
 * mConnectFlag as its state, and both ConnectOrStop and CloseWindow work on them. Images are kept
 * in two collections, ImageCollection for communication shots and ImageDiretion for direction
 * shots, with files written to matching subfolders that gain a Multiple level when slave data
 * exist.
 */
using Microsoft.Win32;
using telnoDex;
using gallaRo;
using sriModernUI;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection.PortableExecutable;
using System.Security.Cryptography;
using System.Threading;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Wpf.Ui.Demo.Simple.Common;
using Wpf.Ui.Demo.Simple.DataAccess;
using Wpf.Ui.Demo.Simple.Models;
using Wpf.Ui.Demo.Simple.ViewModels;
using Wpf.Ui.Demo.Simple.Views.Control;
using Wpf.Ui.Demo.Simple.Views.Pages;

namespace Wpf.Ui.Demo.Simple.ViewModels
{
    public partial class TestValidationViewModel : INotifyPropertyChanged
    {
        #region 方法
        private void SendConfig(object o)
        {
            // Sends SendText to the device, connecting first if needed; an empty text or a failed
            // CheckParam returns before any flag or connection changes.
            if (string.IsNullOrEmpty(SendText)) return;
            if (!CheckParam()) return;
            // Raised before any attempt; each failure path below lowers it again, so it stays true
            // only after a send that SendConfigData reported as successful.
            mSendFlag = true;
            if (mRDPageViewModel.ConnectFlag)
            {
                //配置发送的信息：注入模式
                string tostr = SendText;
                // The newline is added only when missing, so "A=1" goes out as "A=1" plus
                // Environment.NewLine, while text that already ends in a newline is sent
                // unchanged.
                if (!tostr.EndsWith(Environment.NewLine))
                    tostr += Environment.NewLine;
                if (mRDPageViewModel.SendConfigData(tostr))
                {
                    // Only text that was sent is appended to the record's history, and the whole
                    // record is written back to the database at once.
                    SelectTestRecordModel.SendConfigStr += tostr;
                    SqliteHelper.Instance.UpdateTestRecord(SelectTestRecordModel);
                }
                else
                {
                    mSendFlag = false;
                    // Dialog text follows the current language; any language other than Chinese
                    // gets the English message.
                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                    {
                        new MessageBoxDialog("错误", "发送失败").ShowDialog();
                    }
                    else
                    {
                        new MessageBoxDialog("Error", "Failed to send").ShowDialog();
                    }
                }
            }
            else
            {
                //调用设备
                SetCommunicateConfig();
                // The first of SerialPort, Ethernet or CAN found in the map is used, in that
                // order, and only its Default entry; a map holding both Ethernet and CAN picks
                // Ethernet, and a chosen protocol without a Default entry sets nothing and does
                // not fall through to the next one.
                if (mHasConmunicateConfigFlag)
                {
                    //判断使用哪种协议
                    if (mConmunicateConfigMap.ContainsKey("SerialPort"))
                    {
                        if (mConmunicateConfigMap["SerialPort"].ContainsKey("Default"))
                        {
                            // The chosen entry is marked with IsExecute and
                            // mCommunicatePictureName becomes the protocol name plus _Default
                            // before the config is handed to the RD page view model.
                            mConmunicateConfigMap["SerialPort"]["Default"].IsExecute = true;
                            mCommunicatePictureName = "SerialPort_Default";
                            mRDPageViewModel.SetCommunicateConfig(mConmunicateConfigMap["SerialPort"]["Default"]);
                        }
                    }
                    else if (mConmunicateConfigMap.ContainsKey("Ethernet"))
                    {
                        if (mConmunicateConfigMap["Ethernet"].ContainsKey("Default"))
                        {
                            mConmunicateConfigMap["Ethernet"]["Default"].IsExecute = true;
                            mCommunicatePictureName = "Ethernet_Default";
                            mRDPageViewModel.SetCommunicateConfig(mConmunicateConfigMap["Ethernet"]["Default"]);
                        }
                    }
                    //can通信
                    else if (mConmunicateConfigMap.ContainsKey("CAN"))
                    {
                        if (mConmunicateConfigMap["CAN"].ContainsKey("Default"))
                        {
                            mConmunicateConfigMap["CAN"]["Default"].IsExecute = true;
                            mCommunicatePictureName = "CAN_Default";
                            mRDPageViewModel.SetCommunicateConfig(mConmunicateConfigMap["CAN"]["Default"]);
                        }
                    }
                }
                //发送配置文件，做连接和断开连接
                if (mRDPageViewModel.TestConnectOrStop())
                {
                    //配置发送的信息：注入模式
                    string tostr = SendText;
                    // Same newline rule and record update as the connected branch, run only after
                    // TestConnectOrStop reported a connection.
                    if (!tostr.EndsWith(Environment.NewLine))
                        tostr += Environment.NewLine;
                    if (mRDPageViewModel.SendConfigData(tostr))
                    {
                        SelectTestRecordModel.SendConfigStr += tostr;
                        SqliteHelper.Instance.UpdateTestRecord(SelectTestRecordModel);
                    }
                    else
                    {
                        mSendFlag = false;
                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                        {
                            new MessageBoxDialog("错误", "发送失败").ShowDialog();
                        }
                        else
                        {
                            new MessageBoxDialog("Error", "Failed to send").ShowDialog();
                        }
                    }
                }
                else
                {
                    // The connection failed, so nothing was sent and the test record is left as it
                    // was.
                    mSendFlag = false;
                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                    {
                        new MessageBoxDialog("错误", "连接失败").ShowDialog();
                    }
                    else
                    {
                        new MessageBoxDialog("Error", "Connection failed").ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// Releases the sensor serial port: buffers are discarded and the port closed only while
        /// mConnectFlag is set, then the port object is disposed and the field cleared so a later
        /// ConnectOrStop creates a new SerialPort.
        /// </summary>
        public void CloseWindow()
        {
            try
            {
                if (mConnectFlag)
                {
                    mSerialPort.DiscardInBuffer();
                    mSerialPort.DiscardOutBuffer();
                    mSerialPort.Close();
                }
                // Disposal runs whenever a port object exists, whether or not it was open.
                if (mSerialPort != null)
                {
                    mSerialPort.Dispose(); // 显式调用 Dispose 方法
                    mSerialPort = null;   // 断开与对象的联系
                }
            }
            catch (Exception)
            {
                // Any exception from discarding or closing still ends with the port disposed and
                // the field cleared.
                mSerialPort?.Dispose(); // 显式调用 Dispose 方法
                mSerialPort = null;   // 断开与对象的联系
            }
        }

        private void ConnectOrStop(object o)
        {
            // mConnectFlag is the connection state: when set, this call disconnects; otherwise it
            // configures mSerialPort from the selected COM, baud rate, stop bits, parity and data
            // bits and opens it.
            if (mConnectFlag)
            {
                // A running temperature test is ended first: the RD page test is stopped on the UI
                // thread, the sampling timer halted, and CalcTemperaturePP and WriteTemperature
                // run on what was gathered, before the button text and text box state are
                // restored.
                if (mTemperatureTestFlag)
                {
                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                    {
                        mRDPageViewModel.TestStop(false);
                    }));
                    mSerialPortTimer.Stop();
                    CalcTemperaturePP();
                    WriteTemperature();

                    BtnTemperatureText = "开始测试";
                    mTemperatureTestFlag = false;
                    IsEnableTextBox = true;
                }

                // The flag drops before the port is touched, then the calling thread is blocked
                // for 100 ms before the buffers are discarded and the port closed.
                mConnectFlag = false;
                Thread.Sleep(100);
                try
                {
                    mSerialPort.DiscardInBuffer();
                    mSerialPort.DiscardOutBuffer();
                    mSerialPort.Close();
                }
                catch (Exception)
                {
                    // If discarding or closing throws, the port is disposed and the field cleared,
                    // so the next connect creates a fresh SerialPort.
                    mSerialPort.Dispose(); // 显式调用 Dispose 方法
                    mSerialPort = null;   // 断开与对象的联系
                }
                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                {
                    ConnectText = "连接";
                }
                else
                {
                    ConnectText = "Connect";
                }
            }
            else
            {
                // Maps the English parity name to a Chinese label that the Odd, Even, Mark and
                // Space branches below compare against; an unrecognised name gets the same label
                // as None.
                string parity = "";
                switch (SelectParityBit)
                {
                    case "None":
                        parity = "无";
                        break;
                    case "Odd":
                        parity = "奇";
                        break;
                    case "Even":
                        parity = "偶";
                        break;
                    case "Mark":
                        parity = "标志";
                        break;
                    case "Space":
                        parity = "空格";
                        break;
                    default:
                        parity = "无";
                        break;
                }

                // An existing SerialPort object is reused; a new one is made only when none exists
                // yet or after it was disposed and cleared.
                if (mSerialPort == null)
                {
                    mSerialPort = new SerialPort();
                }
                mSerialPort.PortName = SelectedCOM;
                mSerialPort.BaudRate = Convert.ToInt32(SelectBaudRate);
                // Stop bits "0" is refused with a dialog and the port stays unopened; "1.5" and
                // "1" map directly, and any other value, such as "2", becomes StopBits.Two.
                if (SelectSB == "0")
                {
                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                    {
                        new MessageBoxDialog("错误", "不支持的停止位").ShowDialog();
                    }
                    else
                    {
                        new MessageBoxDialog("Error", "Unsupported stop bits").ShowDialog();
                    }
                    return;
                }
                else if (SelectSB == "1.5")
                {
                    mSerialPort.StopBits = StopBits.OnePointFive;
                }
                else if (SelectSB == "1")
                {
                    mSerialPort.StopBits = StopBits.One;
                }
                else
                {
                    mSerialPort.StopBits = StopBits.Two;
                }
                if (SelectParityBit == "无")
                {
                    mSerialPort.Parity = Parity.None;
                }
                else if (parity == "奇")
                {
                    mSerialPort.Parity = Parity.Odd;
                }
                else if (parity == "偶")
                {
                    mSerialPort.Parity = Parity.Even;
                }
                else if (parity == "标志")
                {
                    mSerialPort.Parity = Parity.Mark;
                }
                else if (parity == "空格")
                {
                    mSerialPort.Parity = Parity.Space;
                }
                else
                {
                    mSerialPort.Parity = Parity.None;
                }
                mSerialPort.DataBits = Convert.ToInt32(SelectDB);
                try
                {
                    // Open and the buffer clearing share one try block; mConnectFlag and the
                    // button text change only after Open succeeds, so a failed open leaves the
                    // disconnected state and shows the exception message.
                    mSerialPort.Open();
                    mSerialPort.DiscardInBuffer();
                    mSerialPort.DiscardOutBuffer();
                    mConnectFlag = true;
                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                    {
                        ConnectText = "断开";
                    }
                    else
                    {
                        ConnectText = "Disconnect";
                    }
                }
                catch (Exception ex)
                {
                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                    {
                        new MessageBoxDialog("错误", "连接温度传感器失败," + ex.Message).ShowDialog();
                    }
                    else
                    {
                        new MessageBoxDialog("Error", "Failed to connect temperature sensor,error:" + ex.Message).ShowDialog();
                    }
                }

            }
        }

        /// <summary>
        /// 刷新串口
        /// </summary>
        private void RefreshTimer()
        {
            try
            {
                // Port and adapter lists are refreshed only while IsEnableTextBox is true, which
                // the stop path of a temperature test sets back; any exception from the refresh is
                // swallowed here.
                if (IsEnableTextBox)
                {
                    RefreshPortList();
                    LoadNetworkAdapters();
                    LoadNetworkCards();
                }

            }
            catch (Exception e)
            {
            }
        }
        // 实时刷新 COM 列表
        private void RefreshPortList()
        {
            // The lists are updated in place rather than replaced, by comparing this snapshot of
            // system port names with mPortNames.
            string[] currentPorts = SerialPort.GetPortNames();

            // 对比并更新列表
            var oldPorts = mPortNames.ToList();
            // For old {COM1, COM3} and current {COM3, COM4}, removed is {COM1} and added is
            // {COM4}, while COM3 is left as it is.
            var removedPorts = oldPorts.Except(currentPorts).ToList();
            var addedPorts = currentPorts.Except(oldPorts).ToList();

            // 遍历并安全更新到 UI 线程防止异常
            foreach (var port in removedPorts)
            {
                // mPortNames changes through the dispatcher, but mCommunicatePortNames changes on
                // the calling thread; with no Application.Current only mPortNames is skipped.
                Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    mPortNames.Remove(port);
                }));
                mCommunicatePortNames.Remove(port);
            }

            foreach (var port in addedPorts)
            {
                Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    mPortNames.Add(port);
                }));
                mCommunicatePortNames.Add(port);
            }
            // 保留用户选择
            if (!mPortNames.Contains(SelectedCOM) && mPortNames.Count() > 0)
            {
                // A selected port that vanished is replaced by the first remaining port; when no
                // ports remain at all, the selection is cleared instead.
                Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    SelectedCOM = mPortNames[0];
                }));
            }
            else if (mPortNames.Count() == 0 && !string.IsNullOrEmpty(SelectedCOM))
            {
                Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    SelectedCOM = "";
                }));
            }
            // With no communication port chosen and the SerialPort protocol selected, the port
            // saved in the INI Test section under protocol name plus protocol item name plus
            // "SelectedCOM" is restored, e.g. SerialPort and P1 give key SerialPortP1SelectedCOM;
            // an empty saved value leaves the selection empty.
            if (string.IsNullOrEmpty(SelectedCOMCommunicate) && SelectedItem != null && SelectedItem.Name == "SerialPort" && SelectedProtolItem != null)
            {
                string COMCommunicate = mIniParserHelper.ReadString("Test", SelectedItem.Name + SelectedProtolItem.Name + "SelectedCOM", "");
                if (!string.IsNullOrEmpty(COMCommunicate))
                {
                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                    {
                        SelectedCOMCommunicate = COMCommunicate;
                    }));
                }
            }
        }
        public void CancelAllDirections(object o)
        {
            // Clears all twelve direction flags, both signs of FX, FY, FZ, MX, MY and MZ; the
            // command argument is ignored.
            FXNegative = false;
            FXPositive = false;
            FYPositive = false;
            FYNegative = false;
            FZNegative = false;
            FZPositive = false;
            MXNegative = false;
            MXPositive = false;
            MYPositive = false;
            MYNegative = false;
            MZNegative = false;
            MZPositive = false;
        }
        public void SelectAllDirections(object o)
        {
            // Sets the same twelve direction flags to true; the command argument is ignored.
            FXNegative = true;
            FXPositive = true;
            FYPositive = true;
            FYNegative = true;
            FZNegative = true;
            FZPositive = true;
            MXNegative = true;
            MXPositive = true;
            MYPositive = true;
            MYNegative = true;
            MZNegative = true;
            MZPositive = true;
        }
        //截取图片
        public void SystemAddImage(BitmapSource bitmapSource)
        {
            // Saves a captured bitmap for the selected test record and adds it to the direction or
            // communication gallery; nothing is saved when CheckParam fails.
            if (!CheckParam()) return;
            // The yyyyMMdd_HHmmss_fff timestamp names both the file and the gallery entry, down to
            // milliseconds.
            string currentTime = DateTime.Now.ToString("yyyyMMdd_HHmmss_fff");
            // mDiretionTestFlag chooses the Diretion folder and ImageDiretion list; otherwise the
            // Communication folder and ImageCollection are used.
            if (mDiretionTestFlag)
            {
                //图片保存路径
                string dir = AppDomain.CurrentDomain.BaseDirectory + "Test\\" + SelectTestRecordModel.Id + "\\Diretion";
                // With slave data present the image goes under Multiple plus the selected slave
                // name, so each slave has its own folder per record.
                if (mSlavesDataList.Count > 0)
                {
                    dir = AppDomain.CurrentDomain.BaseDirectory + "Test\\" + SelectTestRecordModel.Id + "\\Multiple\\" + SelectSlaveData + "\\Diretion";
                }

                // CreateDirectory does nothing when the folder already exists, so repeated
                // captures share it.
                Directory.CreateDirectory(dir);
                // 完整路径
                string fullPath = Path.Combine(dir, currentTime + ".bmp");

                //保存图片
                BitmapEncoder encoder = null;
                if (encoder == null)
                {
                    // The encoder follows the file extension; the name built here always ends in
                    // .bmp, so the BMP encoder is the one chosen.
                    var extension = Path.GetExtension(fullPath).ToLower();
                    switch (extension)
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

                encoder.Frames.Add(BitmapFrame.Create(bitmapSource));

                // FileMode.Create overwrites a file of the same name, and the stream is closed
                // before the entry is added to the gallery.
                using (var fileStream = new FileStream(fullPath, FileMode.Create))
                {
                    encoder.Save(fileStream);
                }
                // The in-memory bitmap is kept on the entry, so the gallery shows it without
                // reading the file back.
                CommunicateScreenshotModel model = new CommunicateScreenshotModel();
                model.FilePath = fullPath;
                model.FileName = currentTime;
                model.ImageData = bitmapSource;
                ImageDiretion.Add(model);
            }
            else
            {
                //图片保存路径
                string dir = AppDomain.CurrentDomain.BaseDirectory + "Test\\" + SelectTestRecordModel.Id + "\\Communication";
                // Same steps as the direction branch, writing into the Communication folder and
                // adding to ImageCollection.
                if (mSlavesDataList.Count > 0)
                {
                    dir = AppDomain.CurrentDomain.BaseDirectory + "Test\\" + SelectTestRecordModel.Id + "\\Multiple\\" + SelectSlaveData + "\\Communication";
                }
                Directory.CreateDirectory(dir);
                // 完整路径
                string fullPath = Path.Combine(dir, currentTime + ".bmp");

                //保存图片
                BitmapEncoder encoder = null;
                if (encoder == null)
                {
                    var extension = Path.GetExtension(fullPath).ToLower();
                    switch (extension)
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

                encoder.Frames.Add(BitmapFrame.Create(bitmapSource));

                using (var fileStream = new FileStream(fullPath, FileMode.Create))
                {
                    encoder.Save(fileStream);
                }
                CommunicateScreenshotModel model = new CommunicateScreenshotModel();
                model.FilePath = fullPath;
                model.FileName = currentTime;
                model.ImageData = bitmapSource;
                ImageCollection.Add(model);
            }

        }
        private bool IsFilePathExists(string targetPath)
        {
            // Only ImageCollection is searched, comparing paths without regard to case, so
            // C:\A.png and c:\a.png match; a null or empty collection gives false.
            if (ImageCollection == null || !ImageCollection.Any()) return false;

            return ImageCollection.Any(item =>
                string.Equals(item.FilePath, targetPath, StringComparison.OrdinalIgnoreCase));
        }
        public void ClearCommunicateImage()
        {
            // Deletes each communication image file still on disk, then empties ImageCollection;
            // ImageDiretion and its files are untouched.
            foreach (var item in ImageCollection)
            {
                if (File.Exists(item.FilePath))
                {
                    File.Delete(item.FilePath);
                }
            }
            ImageCollection.Clear();
        }
        public void DeleteImage(object o)
        {
            // After confirmation in the current language, the file is deleted if present and the
            // entry removed; a file already gone still has its entry removed.
            if (SelectImage != null)
            {
                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                {
                    if (new AskDialog("是否删除？").ShowDialog().Value)
                    {
                        if (File.Exists(SelectImage.FilePath))
                        {
                            File.Delete(SelectImage.FilePath);
                        }
                        ImageCollection.Remove(SelectImage);
                        // Clearing the selection afterwards keeps no removed entry selected.
                        SelectImage = null;
                    }
                }
                else
                {
                    if (new AskDialog("Do you want to delete data?").ShowDialog().Value)
                    {
                        if (File.Exists(SelectImage.FilePath))
                        {
                            File.Delete(SelectImage.FilePath);
                        }
                        ImageCollection.Remove(SelectImage);
                        SelectImage = null;
                    }
                }
            }

        }
        public void DeleteDiretionImage(object o)
        {
            // Same flow as DeleteImage, applied to the direction gallery and its selection.
            if (SelectDiretionImage != null)
            {
                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                {
                    if (new AskDialog("是否删除？").ShowDialog().Value)
                    {
                        if (File.Exists(SelectDiretionImage.FilePath))
                        {
                            File.Delete(SelectDiretionImage.FilePath);
                        }
                        ImageDiretion.Remove(SelectDiretionImage);
                        SelectDiretionImage = null;
                    }
                }
                else
                {
                    if (new AskDialog("Do you want to delete data?").ShowDialog().Value)
                    {
                        if (File.Exists(SelectDiretionImage.FilePath))
                        {
                            File.Delete(SelectDiretionImage.FilePath);
                        }
                        ImageDiretion.Remove(SelectDiretionImage);
                        SelectDiretionImage = null;
                    }
                }
            }
        }
        public void DeleteAllDiretionImage(object o)
        {
            // The prompt defaults to Chinese and switches only for English; on confirm each
            // direction file still on disk is deleted before the list and selection are cleared.
            string tip = "是否清空？";
            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.ENGLISH)
            {
                tip = "Do you want to clear the data?";
            }
            if (new AskDialog(tip).ShowDialog().Value)
            {
                foreach (var item in ImageDiretion)
                {
                    if (File.Exists(item.FilePath))
                    {
                        File.Delete(item.FilePath);
                    }
                }
                ImageDiretion.Clear();
                SelectDiretionImage = null;
            }
        }
        public void BtnAddImage(object o)
        {
            // Imports user-chosen images into the record's Communication folder; unlike
            // SystemAddImage it ignores slave data and the direction flag.
            if (!CheckParam()) return;
            // 获取本地 Image 文件夹路径
            string imageFolder = AppDomain.CurrentDomain.BaseDirectory + "Test\\" + SelectTestRecordModel.Id + "\\Communication";
            Directory.CreateDirectory(imageFolder);
            // 打开文件选择对话框
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = "Image Files|*.jpg;*.png;*.bmp;*.gif",
                Multiselect = true // 允许多选
            };

            // ShowDialog returns a nullable bool, and only an explicit true proceeds, so
            // cancelling imports nothing.
            if (openFileDialog.ShowDialog() == true)
            {
                // Each file is copied under its own name; a destination path already listed in
                // ImageCollection, compared without case, is skipped.
                foreach (string filePath in openFileDialog.FileNames)
                {
                    // 获取目标路径
                    string destPath = Path.Combine(imageFolder, Path.GetFileName(filePath));
                    //防止已存在相同
                    if (!IsFilePathExists(destPath))
                    {
                        // 复制文件到 Image 文件夹
                        File.Copy(filePath, destPath);
                        //更新 UI 显示的图片列表

                        var item = new CommunicateScreenshotModel() { FilePath = destPath, FileName = Path.GetFileNameWithoutExtension(filePath) };

                        // The copy is loaded into a BitmapImage; if loading throws, the copy is
                        // deleted so no file is left without a gallery entry.
                        try
                        {
                            BitmapImage imgTemp = new BitmapImage();
                            imgTemp.BeginInit();
                            imgTemp.UriSource = new Uri(destPath, UriKind.Absolute);
                            imgTemp.CacheOption = BitmapCacheOption.OnLoad; // 必须设置，否则文件被锁定
                            imgTemp.EndInit();
                            item.ImageData = imgTemp;
                            // The entry joins the gallery only after its image has loaded.
                            ImageCollection.Add(item);
                        }
                        catch (Exception ex)
                        {
                            if (File.Exists(destPath))
                            {
                                File.Delete(destPath);
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
