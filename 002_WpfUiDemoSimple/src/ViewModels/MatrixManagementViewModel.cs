/*
 * Drives a serial-port page. The user picks a port, opens it, sends a text command and collects
 * the device's reply. That reply, or a typed matrix, can be stored as a record for a serial number
 * in MySQL; the records are then reloaded and the reply is checked against them. A background
 * thread polls the system's serial ports every half second while disconnected and syncs mPortNames
 * on the UI thread, while incoming serial data is appended to ReceviceACK through the
 * NewDataReceived event. mConnectFlag is the shared state that links the connect toggle, the send
 * path and the polling thread. The port, serial number and device number are loaded from the ini
 * file at start and written back whenever they change, and every prompt appears in Chinese or
 * English according to the language manager.
 */
using System;
using Wpf.Ui.Demo.Simple.DataAccess;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Linq;
using System.Windows.Controls;
using Wpf.Ui.Demo.Simple.Common;
using static System.Net.WebRequestMethods;
using System.Windows;
using System.Threading;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Windows.Media.TextFormatting;
using System.IO.Ports;
using System.Linq;
using Wpf.Ui.Demo.Simple.Views.Pages;
using Wpf.Ui.Demo.Simple.Views.Control;
using System.Text;
using sriModernUI;
using Wpf.Ui.Demo.Simple;
using System.Windows.Threading;



namespace Wpf.Ui.Demo.Simple.ViewModels
{
    public class MatrixManagementViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Shares MainWindow's ini helper, so the values persisted by the setters below land in the
        /// same file the rest of the program reads.
        /// </summary>
        public Wpf.Ui.Demo.Simple.Common.IniParserHelper mIniParserHelper = MainWindow.mIniParserHelper;
        private sriModernUI.LanguageManager mLanguageManager;
        /// <summary>
        /// True only between a successful Open and the next Close in ConnectOrStop; SendCommand
        /// refuses to write while it is false, and the polling thread refreshes the port list only
        /// while it is false.
        /// </summary>
        private bool mConnectFlag = false;
        private SerialPortsManage mSerialPortsManage;
        private string _selectedCOM;
        private string _InputSid;
        private string _InputDeviceNum;
        /// <summary>
        /// The record the page highlights; after every reload it is set to mDataList[0], and
        /// CompareMatrix moves it to whichever record matched.
        /// </summary>
        private MatrixRecord _SelectRecord;
        private string _ConnectText;
        private string _InputMatrix;
        private string _InputCommand;
        /// <summary>
        /// Accumulated device reply: cleared at the start of every send, grown chunk by chunk by
        /// the serial event, and used as the source for WriteToDataBase and CompareMatrix.
        /// </summary>
        private string _ReceviceACK;
        private ObservableCollection<MatrixRecord> _mDataList;
        public event PropertyChangedEventHandler? PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public ObservableCollection<string> mPortNames { get; set; }
        public CommandBaseClass mConnectOrStopCommand { get; set; }
        public CommandBaseClass mSendCommand { get; set; }
        public CommandBaseClass mWriteToDataBaseCommand { get; set; }
        public CommandBaseClass mCompareCommand { get; set; }
        public CommandBaseClass mReadCommand { get; set; }
        public CommandBaseClass mAddDataCommand { get; set; }

        /// <summary>
        /// Order matters here: ReadIniFile runs after the commands exist and before the serial
        /// manager is hooked up, so the saved port is already in SelectedCOM when the polling
        /// thread first checks whether it still exists.
        /// </summary>
        public MatrixManagementViewModel()
        {
            mDataList = new ObservableCollection<MatrixRecord>();
            mPortNames = new ObservableCollection<string>();

            #region 命令
            mConnectOrStopCommand = new CommandBaseClass();
            mConnectOrStopCommand.DoExecute = ConnectOrStop;
            mConnectOrStopCommand.DoCanExecute = o => true;

            mSendCommand = new CommandBaseClass();
            mSendCommand.DoExecute = SendCommand;
            mSendCommand.DoCanExecute = o => true;

            mWriteToDataBaseCommand = new CommandBaseClass();
            mWriteToDataBaseCommand.DoExecute = WriteToDataBase;
            mWriteToDataBaseCommand.DoCanExecute = o => true;
            mCompareCommand = new CommandBaseClass();
            mCompareCommand.DoExecute = CompareMatrix;
            mCompareCommand.DoCanExecute = o => true;

            mReadCommand = new CommandBaseClass();
            mReadCommand.DoExecute = ReadData;
            mReadCommand.DoCanExecute = o => true;
            mAddDataCommand = new CommandBaseClass();
            mAddDataCommand.DoExecute = AddData;
            mAddDataCommand.DoCanExecute = o => true;
            #endregion
            // Each property set here goes through its setter, which writes the same value straight
            // back to the ini file and raises a change notification.
            ReadIniFile();
            mSerialPortsManage = new SerialPortsManage();
            mSerialPortsManage.NewDataReceived += SerialPortHelper_NewDataReceived;
            // IsBackground lets the process exit even though OnStartTimerThreadFunction never
            // returns.
            Thread mStartTimer = new Thread(OnStartTimerThreadFunction);
            mStartTimer.IsBackground = true;
            mStartTimer.Start();

            mLanguageManager = sriModernUI.Presentation.AppearanceManager.Current.GetLanguageManager();
            // ConnectText starts in the disconnected state; OnSetMenuLanguage keys off these exact
            // strings, so the two must stay identical.
            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
            {
                ConnectText = "连接";
            }
            else
            {

                ConnectText = "Connect";
            }


            OnSetMenuLanguage();
            mLanguageManager.OnChangeLanguage += OnChangeLanguage;
        }
        /// <summary>
        /// Translates ConnectText between the two languages by matching its current literal: for
        /// example "Disconnect" becomes "断开" in Chinese mode. Text that matches none of the four
        /// literals is left unchanged, and the method always returns true.
        /// </summary>
        public bool OnSetMenuLanguage()
        {
            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
            {
                if (ConnectText == "Connect")
                {
                    ConnectText = "连接";
                }
                else if (ConnectText == "Disconnect")
                {
                    ConnectText = "断开";
                }

            }
            else
            {
                if (ConnectText == "连接")
                {
                    ConnectText = "Connect";
                }
                else if (ConnectText == "断开")
                {
                    ConnectText = "Disconnect";
                }
            }
            return true;
        }
        /// <summary>
        /// Runs the translation synchronously on the UI thread, so the ConnectText change and its
        /// notification reach the binding from that thread; if Application.Current is null, nothing
        /// is translated.
        /// </summary>
        public bool OnChangeLanguage(SYSTEM_LANGUAGE language)
        {
            Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                OnSetMenuLanguage();
            }));
            return true;
        }
        /// <summary>
        /// Stores a typed matrix for the current serial number. It validates both inputs, strips
        /// line breaks, inserts the record and reloads every record for that serial number. It then
        /// selects the first record and, if no command is typed yet, derives a query command from
        /// that record's matrix.
        /// </summary>
        private void AddData(object o)
        {
            if (string.IsNullOrEmpty(InputSid))
            {
                MessageBoxDialog mMessageBoxDialog;

                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                {
                    mMessageBoxDialog = new MessageBoxDialog("错误", "请输入序列号");
                    mMessageBoxDialog.ShowDialog();
                }
                else
                {
                    mMessageBoxDialog = new MessageBoxDialog("Error", "Please enter the serial number");
                    mMessageBoxDialog.ShowDialog();
                }
                return;
            }
            if (string.IsNullOrEmpty(InputMatrix))
            {
                MessageBoxDialog mMessageBoxDialog;

                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                {
                    mMessageBoxDialog = new MessageBoxDialog("错误", "请输入新增矩阵");
                    mMessageBoxDialog.ShowDialog();
                }
                else
                {
                    mMessageBoxDialog = new MessageBoxDialog("Error", "Please input the newly added matrix");
                    mMessageBoxDialog.ShowDialog();
                }
                return;
            }
            MatrixRecord mModel = new MatrixRecord();
            // Normalised the same way as a received reply so the stored string can later be
            // compared exactly; for example "ACK+MTX=1,2\r\n" is stored as "ACK+MTX=1,2".
            string Matrix = InputMatrix.Trim()
                           .Replace("\r\n", "")
                           .Replace("\n", "")
                           .Replace("\r", "");
            mModel.SID = InputSid;
            mModel.Matrix = Matrix;
            // A null device number is stored as an empty string; the ini default is "Default".
            mModel.DeviceNumber = InputDeviceNum ?? ""; 
            if (MysqlMatrixHelper.Instance.InsertRecord(mModel))
            {
                // The whole list is replaced from the database rather than the new record being
                // appended, so the page shows exactly what is stored, in the order the helper
                // returns.
                if (MysqlMatrixHelper.Instance.GetAllMatrixRecord(InputSid, out ObservableCollection<MatrixRecord> model))
                {
                    mDataList = model;
                    if (mDataList.Count > 0)
                    {
                        SelectRecord = mDataList[0];
                        // An existing command is never overwritten; a command is derived only when
                        // the box is empty.
                        if (string.IsNullOrEmpty(InputCommand))
                        {

                            string command = ExtractCommand(SelectRecord.Matrix);
                            if (!string.IsNullOrEmpty(command))
                            {
                                InputCommand = "AT+" + command + "=?";
                            }
                        }

                        MessageBoxDialog mMessageBoxDialog;
                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                        {
                            mMessageBoxDialog = new MessageBoxDialog("提示", "新增矩阵成功");
                            mMessageBoxDialog.ShowDialog();
                        }
                        else
                        {
                            mMessageBoxDialog = new MessageBoxDialog("Tip", "The matrix has been successfully added");
                            mMessageBoxDialog.ShowDialog();
                        }
                    }
                }
                else
                {
                    MessageBoxDialog mMessageBoxDialog;

                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                    {
                        mMessageBoxDialog = new MessageBoxDialog("错误", "新增矩阵成功，读取数据库失败，请检查网络连接后读取确认！");
                        mMessageBoxDialog.ShowDialog();
                    }
                    else
                    {
                        mMessageBoxDialog = new MessageBoxDialog("Error", "The matrix has been successfully added, but the database retrieval failed. Please check your network connection and confirm the retrieval");
                        mMessageBoxDialog.ShowDialog();
                    }

                }

            }
            else
            {
                // Reached when the insert itself fails; nothing is reloaded and the list keeps its
                // previous contents.
                MessageBoxDialog mMessageBoxDialog;

                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                {
                    mMessageBoxDialog = new MessageBoxDialog("错误", "新增矩阵失败，请检查网络连接后重试！");
                    mMessageBoxDialog.ShowDialog();
                }
                else
                {
                    mMessageBoxDialog = new MessageBoxDialog("Error", "Failed to add the matrix. Please check your network connection and try again");
                    mMessageBoxDialog.ShowDialog();
                }

            }
        }
        /// <summary>
        /// Returns the text between the "ACK+" prefix and the first '='. For "ACK+MTX=1,2",
        /// startIndex is 4 and endIndex is 7, which gives "MTX". It returns null when the prefix is
        /// missing, when there is no '=', or when the '=' sits directly after the prefix, as in
        /// "ACK+=1".
        /// </summary>
        public string ExtractCommand(string input)
        {
            const string startPattern = "ACK+";
            const char endChar = '=';

            if (input.StartsWith(startPattern) && input.Contains(endChar))
            {
                int startIndex = startPattern.Length;
                int endIndex = input.IndexOf(endChar);
                // The prefix holds no '=', so endIndex is at least 4; this check only rejects the
                // case where it equals 4 and the name would be empty.
                if (endIndex > startIndex)
                {
                    return input.Substring(startIndex, endIndex - startIndex);
                }
            }
            return null;
        }
        /// <summary>
        /// Reloads the stored records for the typed serial number and applies the same first-record
        /// selection and command derivation as the insert paths, without a success message.
        /// </summary>
        private void ReadData(object o)
        {
            if (!string.IsNullOrEmpty(InputSid))
            { 
                if (MysqlMatrixHelper.Instance.GetAllMatrixRecord(InputSid, out ObservableCollection<MatrixRecord> model))
                {
                    mDataList = model;
                    if (mDataList.Count > 0)
                    {
                        SelectRecord = mDataList[0];
                        if (string.IsNullOrEmpty(InputCommand))
                        {
                            string command = ExtractCommand(SelectRecord.Matrix);
                            if (!string.IsNullOrEmpty(command))
                            {
                                // Turns a stored reply header into a query: command "MTX" gives
                                // "AT+MTX=?".
                                InputCommand = "AT+" + command + "=?";
                            }
                        }
                    }
                }
                else
                {
                    MessageBoxDialog mMessageBoxDialog;
                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                    {
                        mMessageBoxDialog = new MessageBoxDialog("错误", "读取数据库失败，请检查网络连接后重试！");
                        mMessageBoxDialog.ShowDialog();
                    }
                    else
                    {
                        mMessageBoxDialog = new MessageBoxDialog("Error", "Failed to read the database. Please check your network connection and try again");
                        mMessageBoxDialog.ShowDialog();
                    }
                }
            }
            else
            {
                MessageBoxDialog mMessageBoxDialog;

                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                {
                    mMessageBoxDialog = new MessageBoxDialog("错误", "请输入序列号！");
                    mMessageBoxDialog.ShowDialog();
                }
                else
                {
                    mMessageBoxDialog = new MessageBoxDialog("Error", "Please enter the serial number");
                    mMessageBoxDialog.ShowDialog();
                }
            }
        }
        /// <summary>
        /// Checks the current reply against the loaded records and stops at the first match. Record
        /// 0 is checked with DataParser.ParseAndCompare and counts as the latest matrix. Every
        /// later record must equal the normalised reply exactly and yields a warning that names its
        /// Index, RecordTime and DeviceNumber.
        /// </summary>
        private void CompareMatrix(object o)
        {
            if (string.IsNullOrEmpty(ReceviceACK))
            {
                MessageBoxDialog mMessageBoxDialog;

                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                {
                    mMessageBoxDialog = new MessageBoxDialog("错误", "当前无数采回复！");
                    mMessageBoxDialog.ShowDialog();
                }
                else
                {
                    mMessageBoxDialog = new MessageBoxDialog("Error", "Currently, there are countless replies");
                    mMessageBoxDialog.ShowDialog();
                }

                return;
            }
            bool flag = false;
            // Line breaks are removed so the reply has the same form as matrices saved by AddData
            // and WriteToDataBase.
            string dest = ReceviceACK.Trim()
                           .Replace("\r\n", "")
                           .Replace("\n", "")
                           .Replace("\r", "");
            if (mDataList.Count > 0)
            {
                for (int i = 0; i < mDataList.Count; i++)
                {
                    // Only the first record goes through the parser; if it is not valid, the loop
                    // continues with plain string equality from index 1 on.
                    if (i == 0)
                    {
                        DataParser mDataParser = new DataParser();   
                        var mResult = mDataParser.ParseAndCompare(mDataList[i].Matrix, dest);
                        if (mResult.IsValid)
                        {
                            SelectRecord = mDataList[0];
                            flag = true;
                            MessageBoxDialog mMessageBoxDialog;

                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                            {
                                mMessageBoxDialog = new MessageBoxDialog("提示", "比对成功!");
                                mMessageBoxDialog.ShowDialog();
                            }
                            else
                            {
                                mMessageBoxDialog = new MessageBoxDialog("Tip", "Match successful");
                                mMessageBoxDialog.ShowDialog();
                            }
                            return;
                        }
                    }
                    else
                    {
                        // An exact, case-sensitive string match; any difference in spacing or
                        // order counts as a mismatch.
                        if (mDataList[i].Matrix == dest)
                        {
                            SelectRecord = mDataList[i];
                            flag = true;
                            MessageBoxDialog mMessageBoxDialog;
                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                            {
                                mMessageBoxDialog = new MessageBoxDialog("警告", "比对成功,但不是最新矩阵，" + "索引:" + SelectRecord.Index.ToString() + "，记录时间:" + SelectRecord.RecordTime + "，设备编号：" + SelectRecord.DeviceNumber);
                                mMessageBoxDialog.ShowDialog();
                            }
                            else
                            {
                                mMessageBoxDialog = new MessageBoxDialog("Warning", "Comparison successful, but not the latest matrix, " + "index:" + SelectRecord.Index.ToString() + ", Recording time:" + SelectRecord.RecordTime + ", Equipment No.:" + SelectRecord.DeviceNumber);
                                mMessageBoxDialog.ShowDialog();
                            }
                            return;
                        }
                    }

                }
            }
            // Reached when the list is empty or no record matched, because every match returns
            // early.
            if (!flag)
            {
                MessageBoxDialog mMessageBoxDialog;
                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                {
                    mMessageBoxDialog = new MessageBoxDialog("错误", "比对失败！");
                    mMessageBoxDialog.ShowDialog();
                }
                else
                {
                    mMessageBoxDialog = new MessageBoxDialog("Error", "Match failed");
                    mMessageBoxDialog.ShowDialog();
                }

            }
        }
        /// <summary>
        /// Saves the device's reply, not the typed matrix, as a new record for the current serial
        /// number. It then reloads and reselects just as AddData does, and reports the outcome.
        /// </summary>
        private void WriteToDataBase(object o)
        {
            if (!string.IsNullOrEmpty(InputSid))
            {
                if (!string.IsNullOrEmpty(ReceviceACK))
                {
                    MatrixRecord mModel = new MatrixRecord();
                    // The stored form has no line breaks, so a later CompareMatrix against the
                    // same reply matches exactly.
                    string Matrix = ReceviceACK.Trim()
                                   .Replace("\r\n", "")
                                   .Replace("\n", "")
                                   .Replace("\r", "");
                    mModel.SID = InputSid;
                    mModel.Matrix = Matrix;
                    mModel.DeviceNumber = InputDeviceNum ?? "";
                    if (MysqlMatrixHelper.Instance.InsertRecord(mModel))
                    {
                        if (MysqlMatrixHelper.Instance.GetAllMatrixRecord(InputSid, out ObservableCollection<MatrixRecord> model))
                        {
                            mDataList = model;
                            if (mDataList.Count > 0)
                            {
                                SelectRecord = mDataList[0];
                                if (string.IsNullOrEmpty(InputCommand))
                                {

                                    string command = ExtractCommand(SelectRecord.Matrix);
                                    if (!string.IsNullOrEmpty(command))
                                    {
                                        InputCommand = "AT+" + command + "=?";
                                    }
                                }

                                MessageBoxDialog mMessageBoxDialog;

                                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                {
                                    mMessageBoxDialog = new MessageBoxDialog("提示", "写入成功");
                                    mMessageBoxDialog.ShowDialog();
                                }
                                else
                                {
                                    mMessageBoxDialog = new MessageBoxDialog("Tip", "Write successful");
                                    mMessageBoxDialog.ShowDialog();
                                }
                            }
                        }
                        else
                        {
                            MessageBoxDialog mMessageBoxDialog;
                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                            {
                                mMessageBoxDialog = new MessageBoxDialog("错误", "写入成功，读取数据库失败，请检查网络连接后读取确认！");
                                mMessageBoxDialog.ShowDialog();
                            }
                            else
                            {
                                mMessageBoxDialog = new MessageBoxDialog("Error", "Write successful, read database failed. Please check the network connection and then read for confirmation");
                                mMessageBoxDialog.ShowDialog();
                            }
                        }

                    }
                    else
                    {
                        MessageBoxDialog mMessageBoxDialog;

                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                        {
                            mMessageBoxDialog = new MessageBoxDialog("错误", "写入数据库失败，请检查网络连接后重试！");
                            mMessageBoxDialog.ShowDialog();
                        }
                        else
                        {
                            mMessageBoxDialog = new MessageBoxDialog("Error", "Failed to write to the database. Please check your network connection and try again");
                            mMessageBoxDialog.ShowDialog();
                        }

                    }
                }
                else
                {
                    MessageBoxDialog mMessageBoxDialog;

                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                    {
                        mMessageBoxDialog = new MessageBoxDialog("错误", "当前无数采回复！");
                        mMessageBoxDialog.ShowDialog();
                    }
                    else
                    {
                        mMessageBoxDialog = new MessageBoxDialog("Error", "Currently, there are countless replies");
                        mMessageBoxDialog.ShowDialog();
                    }
                }
            }
            else
            {
                MessageBoxDialog mMessageBoxDialog;

                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                {
                    mMessageBoxDialog = new MessageBoxDialog("错误", "请输入序列号！");
                    mMessageBoxDialog.ShowDialog();
                }
                else
                {
                    mMessageBoxDialog = new MessageBoxDialog("Error", "Please enter the serial number");
                    mMessageBoxDialog.ShowDialog();
                }
            }
        }
        /// <summary>
        /// Sends the typed command as UTF-8 with a line ending. For example, "AT+MTX=?" goes out as
        /// "AT+MTX=?\r\n" on Windows. A command that already ends with the newline is not doubled.
        /// </summary>
        private void SendCommand(object o)
        {
            // Cleared before anything else, even when disconnected or the command is empty, so the
            // reply box only ever holds data that arrived after the latest send.
            ReceviceACK = "";
            if (mConnectFlag)
            {
                // An empty command sends nothing and shows no message.
                if (!string.IsNullOrEmpty(InputCommand))
                {
                    string content = InputCommand;
                    if (!content.EndsWith(Environment.NewLine))
                    {
                        content += Environment.NewLine;
                    }
                    byte[] data = Encoding.UTF8.GetBytes(content);
                    if (!mSerialPortsManage.Write(data))
                    {
                        MessageBoxDialog mMessageBoxDialog;

                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                        {
                            mMessageBoxDialog = new MessageBoxDialog("错误", "发送失败，请检查连接！");
                            mMessageBoxDialog.ShowDialog();
                        }
                        else
                        {
                            mMessageBoxDialog = new MessageBoxDialog("Error", "Sending failed, please check the connection.");
                            mMessageBoxDialog.ShowDialog();
                        }
                    }
                }
            }
            else
            {
                MessageBoxDialog mMessageBoxDialog;

                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                {
                    mMessageBoxDialog = new MessageBoxDialog("错误", "请先连接串口！");
                    mMessageBoxDialog.ShowDialog();
                }
                else
                {
                    mMessageBoxDialog = new MessageBoxDialog("Error", "Please connect the serial port first");
                    mMessageBoxDialog.ShowDialog();
                }
            }
        }
        /// <summary>
        /// Toggles the connection. When connected, it closes the port and resets the button text.
        /// Otherwise it opens SelectedCOM and, only on success, sets mConnectFlag and changes the
        /// button text to its disconnect form in the current language.
        /// </summary>
        private void ConnectOrStop(object o)
        {
            if (mConnectFlag)
            {
                mSerialPortsManage.Close();
                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                {
                    ConnectText = "连接";
                }
                else
                {

                    ConnectText = "Connect";
                }
                // Clearing the flag lets the polling thread resume refreshing the port list.
                mConnectFlag = false;
                return;
            }
            // An empty SelectedCOM means no port is present, because RefreshPortList clears the
            // selection once the port list becomes empty.
            if (!string.IsNullOrEmpty(SelectedCOM))
            {
                if (mSerialPortsManage.Open(SelectedCOM))
                {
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
                else
                {
                    MessageBoxDialog mMessageBoxDialog;

                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                    {
                        mMessageBoxDialog = new MessageBoxDialog("错误", "串口连接失败！");
                        mMessageBoxDialog.ShowDialog();
                    }
                    else
                    {
                        mMessageBoxDialog = new MessageBoxDialog("Error", "Serial port connection failed");
                        mMessageBoxDialog.ShowDialog();
                    }
                }
            }
            else
            {
                MessageBoxDialog mMessageBoxDialog;

                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                {
                    mMessageBoxDialog = new MessageBoxDialog("错误", "当前没有可用串口！");
                    mMessageBoxDialog.ShowDialog();
                }
                else
                {
                    mMessageBoxDialog = new MessageBoxDialog("Error", "Currently, there is no available serial port");
                    mMessageBoxDialog.ShowDialog();
                }

            }
        }

        /// <summary>
        /// Replies can arrive in several chunks, so each one is appended rather than replacing the
        /// text; every append raises a change notification.
        /// </summary>
        private void SerialPortHelper_NewDataReceived(object sender, string data)
        {
            ReceviceACK += data;
        }
        /// <summary>
        /// Polls twice a second for the life of the process. While a port is open, the list is left
        /// untouched so the connected port is not removed or reselected underneath the connection.
        /// </summary>
        private void OnStartTimerThreadFunction()
        {
            while (true)
            {
                if (!mConnectFlag)
                {
                    RefreshPortList();
                }
                Thread.Sleep(500);
            }

        }
        /// <summary>
        /// Syncs mPortNames with the system's ports by difference instead of rebuilding, so
        /// unchanged entries and the current selection survive. For example, the list {COM1, COM3}
        /// with system ports {COM3, COM4} loses COM1 and gains COM4. Every change to the bound
        /// collection and to SelectedCOM is dispatched to the UI thread.
        /// </summary>
        private void RefreshPortList()
        {
            string[] ports = SerialPort.GetPortNames();
            // A snapshot taken on this thread, so both difference queries see the same list while
            // the removals and additions are applied.
            List<string> list1 = mPortNames.ToList();
            foreach (string port in list1.Except(ports).ToList())
            {
                Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => { mPortNames.Remove(port); }));
            }
            foreach (string port in ports.Except(list1))
            {
                Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => { mPortNames.Add(port); }));
            }
            // Dispatcher.Invoke is synchronous, so the list is already updated here. A selection
            // that disappeared falls back to the first port, and that choice is persisted to the
            // ini through the setter.
            if (!mPortNames.Contains(SelectedCOM) && mPortNames.Count() > 0)
            {
                Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => { SelectedCOM = mPortNames[0]; }));

            }
            else if (mPortNames.Count() == 0 && !string.IsNullOrEmpty(SelectedCOM))
            {
                Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => { SelectedCOM = ""; }));
            }
        }
        /// <summary>
        /// Everything is read from the "MatrixManagement" section. Missing keys give "Default" for
        /// the device number and empty strings for the serial number and port.
        /// </summary>
        public void ReadIniFile()
        {
            InputDeviceNum = mIniParserHelper.ReadString("MatrixManagement", "InputDeviceNum", "Default");
            InputSid = mIniParserHelper.ReadString("MatrixManagement", "InputSid", "");
            SelectedCOM = mIniParserHelper.ReadString("MatrixManagement", "SelectedCOM", "");
        }
        /// <summary>
        /// Every real change is written to the ini immediately, including the automatic choices
        /// that RefreshPortList makes, so the last port seen is the one restored on the next start.
        /// </summary>
        public string SelectedCOM
        {
            get => _selectedCOM;
            set
            {
                if (_selectedCOM != value)
                {
                    _selectedCOM = value;
                    mIniParserHelper.WriteString("MatrixManagement", "SelectedCOM", _selectedCOM);
                    OnPropertyChanged(nameof(SelectedCOM));
                }
            }
        }
        public string InputSid
        {
            get
            {
                return _InputSid;
            }
            set
            {
                // Setting the same value is a no-op, so no ini write and no notification happen.
                if (InputSid != value)
                {
                    _InputSid = value;
                    mIniParserHelper.WriteString("MatrixManagement", "InputSid", _InputSid);
                    OnPropertyChanged(nameof(InputSid));
                }
            }
        }
        public string InputDeviceNum
        {
            get
            {
                return _InputDeviceNum;
            }
            set
            {
                if (InputDeviceNum != value)
                {
                    _InputDeviceNum = value;
                    mIniParserHelper.WriteString("MatrixManagement", "InputDeviceNum", _InputDeviceNum);
                    OnPropertyChanged(nameof(InputDeviceNum));
                }
            }
        }
        public MatrixRecord SelectRecord
        {
            get
            {
                return _SelectRecord;
            }
            set
            {
                if (SelectRecord != value)
                {
                    _SelectRecord = value;
                    OnPropertyChanged(nameof(SelectRecord));
                }
            }
        }
        public string ConnectText
        {
            get
            {
                return _ConnectText;
            }
            set
            {
                if (ConnectText != value)
                {
                    _ConnectText = value;
                    OnPropertyChanged(nameof(ConnectText));
                }
            }
        }
        public string InputMatrix
        {
            get
            {
                return _InputMatrix;
            }
            set
            {
                if (InputMatrix != value)
                {
                    _InputMatrix = value;
                    OnPropertyChanged(nameof(InputMatrix));
                }
            }
        }
        public string InputCommand
        {
            get
            {
                return _InputCommand;
            }
            set
            {
                if (InputCommand != value)
                {
                    _InputCommand = value;
                    OnPropertyChanged(nameof(InputCommand));
                }
            }
        }
        public string ReceviceACK
        {
            get
            {
                return _ReceviceACK;
            }
            set
            {
                if (ReceviceACK != value)
                {
                    _ReceviceACK = value;
                    OnPropertyChanged(nameof(ReceviceACK));
                }
            }
        }
        /// <summary>
        /// The collection is swapped wholesale after each database read, so the notification here
        /// is what makes bound lists show the new records.
        /// </summary>
        public ObservableCollection<MatrixRecord> mDataList
        {
            get => _mDataList;
            set
            {
                if (_mDataList != value)
                {
                    _mDataList = value;
                    OnPropertyChanged(nameof(mDataList));
                }

            }
        }
    }

}
