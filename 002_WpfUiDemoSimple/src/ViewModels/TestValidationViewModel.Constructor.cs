/*
 * Sets up the test-validation view model: the constructor creates the CAN data module and its
 * receive queue, follows language changes, fills empty collections, and loads stored test records
 * from SQLite with a blank record in front. It then binds each UI command to its handler, reads
 * the ini settings, starts a refresh thread and a TCP client thread, and creates two dispatcher
 * timers. Those timers get their Tick handlers here but are not started here. mInitFlag stays
 * false until the last step of the constructor, so code that checks it can tell a finished
 * instance from one still being built. The other methods restore saved settings for each interface
 * and protocol pair, clear selections, open images, discover devices and match scanned model and
 * serial numbers to records.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using Wpf.Ui.Demo.Simple.Models;
using telnoDex;
using Wpf.Ui.Demo.Simple.DataAccess;
using Wpf.Ui.Demo.Simple.ViewModels;
using System.Net.Sockets;
using System.IO.Ports;
using renroNo;
using Wpf.Ui.Demo.Simple.Common;
using Wpf.Ui.Demo.Simple.ViewModels;
using Wpf.Ui.Demo.Simple.Views.Pages;
using MySqlX.XDevAPI.Relational;
using System.Net.Sockets;
using Wpf.Ui.Demo.Simple.DataAccess;
using Wpf.Ui.Demo.Simple.Models;
using pelmeNex;
using Path = System.IO.Path;
using Wpf.Ui.Demo.Simple.Common;
using Wpf.Ui.Demo.Simple.DataAccess;
using sriModernUI;
using sriModernUI.Presentation;
using System.Collections.Concurrent;
using System.Diagnostics;
using Microsoft.Win32;
using SciChart.Charting.Model.DataSeries;
using Wpf.Ui.Demo.Simple.Models;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using Wpf.Ui.Demo.Simple.Views.Control;
using weldeTia;

namespace Wpf.Ui.Demo.Simple.ViewModels
{
    public partial class TestValidationViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Top-level communication interfaces; the code compares their Name with "SerialPort",
        /// "Ethernet", "CAN", "CANFD" and "Ethercat". ClearSelection reads Items[0], so this list
        /// must hold at least one item before that command runs.
        /// </summary>
        public ObservableCollection<CommunicateItemViewModel> Items { get; set; } = new ObservableCollection<CommunicateItemViewModel>();
        /// <summary>
        /// Protocol entries for the chosen interface; their Name, such as "Default" or "M8232B3",
        /// is joined to the interface name to build ini keys.
        /// </summary>
        public ObservableCollection<CommunicateItemViewModel> ItemsProtol { get; set; } = new ObservableCollection<CommunicateItemViewModel>();
        private ObservableCollection<CommunicateScreenshotModel> _imageCollection = new ObservableCollection<CommunicateScreenshotModel>();
        private ObservableCollection<CommunicateScreenshotModel> _imageDiretion = new ObservableCollection<CommunicateScreenshotModel>();
        private string startTestChinese = "开始测试";
        private string startTestEnglish = "Start test";
        private string stopTestChinese = "停止测试";
        private string stopTestEnglish = "Stop test";
        private string startAutoTestChinese = "自动测试";
        private string startAutoTestEnglish = "Auto test";
        private string beforeloadingTestChinese = "加载前测试";
        private string beforeloadingTestTestEnglish = "Test before loading";
        private string afterloadingTestChinese = "加载后测试";
        private string afterloadingTestTestEnglish = "Test after loading";
        /// <summary>
        /// Maps adapter name to IP text. DiscoveriDAS reads it with the indexer, so every adapter
        /// name that can be selected must be a key here, or a KeyNotFoundException is thrown.
        /// </summary>
        public Dictionary<string, string> mIpMap = new Dictionary<string, string>();
        public Dictionary<string, string> mnetCardsMap = new Dictionary<string, string>();
        public Dictionary<string, Dictionary<string, CommunicateConfig>> mConmunicateConfigMap = new Dictionary<string, Dictionary<string, CommunicateConfig>>();
        private string mCommunicatePictureName = "";
        private string mLastRecevice = "";
        private string mLastReceviceStr = "";
        private int mPointPerPackage = 10;
        private Dictionary<int, double> m485Multiple = new Dictionary<int, double>();
        private Dictionary<string, string> mSidMap = new Dictionary<string, string>();
        /// <summary>
        /// One ConcurrentQueue of sample arrays per key; the queues themselves can be filled and
        /// drained from different threads without the lock objects below.
        /// </summary>
        public Dictionary<string, ConcurrentQueue<double[]>> mAutoTestDataQueue = new Dictionary<string, ConcurrentQueue<double[]>>();
        public Dictionary<string, List<double>> mInitDirectionData = new Dictionary<string, List<double>>();
        public Dictionary<string, List<double>> mInitAggravateData = new Dictionary<string, List<double>>();
        public Dictionary<string, List<double>> mEndAggravateData = new Dictionary<string, List<double>>();
        public Dictionary<string, List<DirectionResultItem>> mDirectionResult = new Dictionary<string, List<DirectionResultItem>>();
        /// <summary>
        /// Filled in the constructor with display names for channel keys 0 to 98.
        /// </summary>
        public Dictionary<int, string> mChannelName = new Dictionary<int, string>();
        private Dictionary<string, bool> mThreadStopFlag = new Dictionary<string, bool>();
        /// <summary>
        /// Readonly, so each lock object keeps the same monitor identity for the life of the
        /// instance.
        /// </summary>
        private readonly object _lockObj = new object();
        private readonly object _lockDirectionObj = new object();
        private readonly object _lockIncreaseWeightObj = new object();
        public List<ErrorInfo> mErrorInfoList = new List<ErrorInfo>();
        private List<string> mComList = new List<string>();
        /// <summary>
        /// Same text as the default used for SendframeID when the ini has no stored value.
        /// </summary>
        private string mTestSendframeID = "0x80";
        /// <summary>
        /// Needs AppearanceManager.Current and SqliteHelper.Instance to be usable, because it reads
        /// from both before anything else is shown. The order matters: each collection is created
        /// before the code that fills it, and settings are read before the background threads
        /// start.
        /// </summary>
        public TestValidationViewModel(LogManager logManager)
        {
            // Set false first and true only at the end, so property setters that run during
            // construction can see that setup is still in progress.
            mInitFlag = false;

            mLogManager = logManager;

            mCanDASModule = new DASModule();
            // Sensor data events from the CAN module are routed to OnSensorDataReceivedNew; the
            // handler is attached before the module is switched to CAN mode.
            mCanDASModule.SensorDataReceived += OnSensorDataReceivedNew;
            mCanDASModule.SetIsCanDevice(true);
            mCanAllDataQueue = new ConcurrentQueue<CanAllData>();
            // The language manager must exist before OnSetMenuLanguage applies the current
            // language once. The subscription on the next line keeps later language switches in
            // step.
            mLanguageManager = AppearanceManager.Current.GetLanguageManager();
            
            OnSetMenuLanguage();
            mLanguageManager.OnChangeLanguage += new LanguageManager.ChangeLanguageDelegate(OnChangeLanguage);

            mTemperatureDataMap = new Dictionary<string, List<double>>();

            DataTable = new System.Data.DataTable();
            mSlavesDataList = new ObservableCollection<string>();

            mDASModuleMap = new Dictionary<string, DASModule>();

            mIncreaseWeightDataMap = new Dictionary<int, IncreaseWeightConfigModel>();
            mIncreaseWeightIndexList = new ObservableCollection<int>();

            mTemperaturePeakToPeakPList = new ObservableCollection<NameValueModel>();

            mCommunicateList = new ObservableCollection<NameValueModel>();
            mDirectionList = new ObservableCollection<NameValueModel>();
            mTemperatureIndexList = new ObservableCollection<int>();
            mIncreaseWeightModelList = new ObservableCollection<IncreaseWeightModel>();

            mZeroValueList = new ObservableCollection<CalcDataModel>();
            mTemperatureDefaultList = new ObservableCollection<CalcDataModel>();
            mKeepLoadingList = new ObservableCollection<CalcDataModel>();

            // The stored records are read once here and then copied into the display list below.
            mTestRecordModelList = SqliteHelper.Instance.GetAllTestRecords();

            mNoiseDataModelList = new ObservableCollection<CalcDataModel>();
            mShowTestRecordModelList = new ObservableCollection<TestRecordModel>();

            mDiretionList = new ObservableCollection<NameValueModel>();
            mDataItemQueue = new ConcurrentQueue<byte[]>();

            // A blank record goes in at index 0 ahead of the stored ones, so the display list
            // always has an entry. For example, 3 stored records give a list of 4.
            mShowTestRecordModelList.Add(new TestRecordModel());
            foreach (TestRecordModel t1 in mTestRecordModelList)
            {
                mShowTestRecordModelList.Add(t1);
            }

            mAutoTestFlag = false;
            mNoiseTestFlag = false;
            mZeroTestFlag = false;
            mCommunicatePortNames = new ObservableCollection<string>();
            AdapterNames = new ObservableCollection<string>();
            TargetHostList = new ObservableCollection<string>();
            NetCardsNames = new ObservableCollection<string>();
            // The two CAN adapter types offered; UpdateProtolContent falls back to the first one
            // when no type is stored.
            mCanTypeList = new ObservableCollection<string>() { "USBCANFD_200U", "USBCAN_2E_U" };
            // Every command below uses a CanExecute that always returns true, so no command is
            // ever disabled by this logic. This one expects the image file path as its parameter.
            OpenImageCommand = new CommandBaseClass();
            OpenImageCommand.DoExecute = OpenImageWithSystemApp;
            OpenImageCommand.DoCanExecute = o => { return true; };

            mDiscoveriDASCommand = new CommandBaseClass();
            mDiscoveriDASCommand.DoExecute = DiscoveriDAS;
            mDiscoveriDASCommand.DoCanExecute = o => { return true; };
            
            mClearSelectionCommand = new CommandBaseClass();
            mClearSelectionCommand.DoExecute = ClearSelection;
            mClearSelectionCommand.DoCanExecute = o => { return true; };

            mResetTestCommand = new CommandBaseClass();
            mResetTestCommand.DoExecute = ResetTest;
            mResetTestCommand.DoCanExecute = o => { return true; };

            mGenerateReportCommand = new CommandBaseClass();
            mGenerateReportCommand.DoExecute = GenerateReport;
            mGenerateReportCommand.DoCanExecute = o => { return true; };

            mStartNoiseTestCommand = new CommandBaseClass();
            mStartNoiseTestCommand.DoExecute = StartNoiseTest;
            mStartNoiseTestCommand.DoCanExecute = o => { return true; };

            mStartCommunicateTestCommand = new CommandBaseClass();
            mStartCommunicateTestCommand.DoExecute = StartCommunicateTest;
            mStartCommunicateTestCommand.DoCanExecute = o => { return true; };


            mExportDataCommand = new CommandBaseClass();
            mExportDataCommand.DoExecute = ExportData;
            mExportDataCommand.DoCanExecute = o => { return true; };

            mAutoTestCommand = new CommandBaseClass();
            mAutoTestCommand.DoExecute = AutoTest;
            mAutoTestCommand.DoCanExecute = o => { return true; };

            mStartZeroValueTestCommand = new CommandBaseClass();
            mStartZeroValueTestCommand.DoExecute = StartZeroValueTest;
            mStartZeroValueTestCommand.DoCanExecute = o => { return true; };

            mStartKeepLoadingTestCommand = new CommandBaseClass();
            mStartKeepLoadingTestCommand.DoExecute = StartKeepLoadingTest;
            mStartKeepLoadingTestCommand.DoCanExecute = o => { return true; };

            // 方向偏差
            mStartDiretionTestCommand = new CommandBaseClass();
            mStartDiretionTestCommand.DoExecute = StartDiretionTest;
            mStartDiretionTestCommand.DoCanExecute = o => { return true; };

            // 增重加载前测试
            mStartIncreaseWeightBeforeTestCommand = new CommandBaseClass();
            mStartIncreaseWeightBeforeTestCommand.DoExecute = StartIncreaseWeightBeforeTest;
            mStartIncreaseWeightBeforeTestCommand.DoCanExecute = o => { return true; };
            
            // 增重加载后测试
            mStartIncreaseWeightAfterTestCommand = new CommandBaseClass();
            mStartIncreaseWeightAfterTestCommand.DoExecute = StartIncreaseWeightAfterTest;
            mStartIncreaseWeightAfterTestCommand.DoCanExecute = o => { return true; };


            mAddIncreaseWeightCommand = new CommandBaseClass();
            mAddIncreaseWeightCommand.DoExecute = AddIncreaseWeight;
            mAddIncreaseWeightCommand.DoCanExecute = o => { return true; };

            mAddTemperatureTestCommand = new CommandBaseClass();
            mAddTemperatureTestCommand.DoExecute = AddTemperatureTest;
            mAddTemperatureTestCommand.DoCanExecute = o => { return true; };

            mDeleteIncreaseWeightCommand = new CommandBaseClass();
            mDeleteIncreaseWeightCommand.DoExecute = DeleteIncreaseWeight;
            mDeleteIncreaseWeightCommand.DoCanExecute = o => { return true; };

            mDeleteTemperatureTestCommand = new CommandBaseClass();
            mDeleteTemperatureTestCommand.DoExecute = DeleteTemperatureTest;
            mDeleteTemperatureTestCommand.DoCanExecute = o => { return true; };

            mTemperatureTestCommand = new CommandBaseClass();
            mTemperatureTestCommand.DoExecute = StartTemperatureTest;
            mTemperatureTestCommand.DoCanExecute = o => { return true; };

            mTemperatureDefaultTestCommand = new CommandBaseClass();
            mTemperatureDefaultTestCommand.DoExecute = StartTemperatureDefaultTest;
            mTemperatureDefaultTestCommand.DoCanExecute = o => { return true; };

            mAddImageCommand = new CommandBaseClass();
            mAddImageCommand.DoExecute = BtnAddImage;
            mAddImageCommand.DoCanExecute = o => { return true; };

            mDeleteImageCommand = new CommandBaseClass();
            mDeleteImageCommand.DoExecute = DeleteImage;
            mDeleteImageCommand.DoCanExecute = o => { return true; };

            mDeleteDiretionImageCommand = new CommandBaseClass();
            mDeleteDiretionImageCommand.DoExecute = DeleteDiretionImage;
            mDeleteDiretionImageCommand.DoCanExecute = o => { return true; };

            mDeleteAllDiretionImageCommand = new CommandBaseClass();
            mDeleteAllDiretionImageCommand.DoExecute = DeleteAllDiretionImage;
            mDeleteAllDiretionImageCommand.DoCanExecute = o => { return true; };

            mConnectOrStopCommand = new CommandBaseClass();
            mConnectOrStopCommand.DoExecute = ConnectOrStop;
            mConnectOrStopCommand.DoCanExecute = o => { return true; };

            mSendConfigCommand = new CommandBaseClass();
            mSendConfigCommand.DoExecute = SendConfig;
            mSendConfigCommand.DoCanExecute = o => { return true; };

            mSelectAllDirectionsCommand = new CommandBaseClass();
            mSelectAllDirectionsCommand.DoExecute = SelectAllDirections;
            mSelectAllDirectionsCommand.DoCanExecute = o => { return true; };

            mCancelAllDirectionsCommand = new CommandBaseClass();
            mCancelAllDirectionsCommand.DoExecute = CancelAllDirections;
            mCancelAllDirectionsCommand.DoCanExecute = o => { return true; };

            mSaveNotesCommand = new CommandBaseClass();
            mSaveNotesCommand.DoExecute = SaveNotes;
            mSaveNotesCommand.DoCanExecute = o => { return true; };
            // Created after the commands but before ReadIniFile, so any port names the settings
            // refer to have a collection to go into.
            mPortNames = new ObservableCollection<string>();
            
            SelectedTabIndex = 0;
            
            IsEnableTextBox = true;
            mNoiseTestFlag = false;
            mZeroTestFlag = false;
            mStartIncreaseWeightBeforeTestFlag = false;
            mDiretionTestFlag = false;
            mTemperatureTestFlag = false;

            mNoiseStopFlag = false;
            mZeroStopFlag = false;

            IsEnableDiretion = true;
            mConnectFlag = false;
            IsEnableCommunicate = true;
            // Runs after every collection exists and before either thread starts, so the loaded
            // values are already in place when the refresh loop and the TCP client begin.
            ReadIniFile();
            // A background thread so its endless loop does not keep the process alive when the
            // window closes.
            Thread mTimerThreadShow = new Thread(OnStartTimerThreadFunction);
            mTimerThreadShow.IsBackground = true;
            mTimerThreadShow.Start();


            // No Interval and no Start here, so Tick does not fire until other code starts the
            // timer. A DispatcherTimer raises Tick on the thread that created it, which is the UI
            // thread in this case.
            mSerialPortTimer = new DispatcherTimer();
            mSerialPortTimer.Tick += (s, e) =>
            {
                SerialPortTimer();
            };

            mSlavesIdName = new Dictionary<int, string>();



            // The TCP client is created on its own background thread, so the constructor does not
            // wait for the connection.
            Thread mTcpClientControlThreadShow = new Thread(OnStartTcpClientControlThreadFunction);
            mTcpClientControlThreadShow.IsBackground = true;
            mTcpClientControlThreadShow.Start();


            // Must be created before SetChannalIndexList, which clears it and refills it; the
            // default of 6 gives 1 through 6.
            mChannalIndexList = new List<int>();
            SetChannalIndexList(6);


            //CH
            for (int i = 0; i < 99; i++)
            {
                // Key 0 becomes "CH1" and key 98 becomes "CH99", so display names are one-based
                // while the keys are zero-based.
                mChannelName[i] = "CH" + (i + 1).ToString();
            }
            // Like the serial port timer, this timer only has its handler attached here; starting
            // it is left to other code.
            mTaskTimer = new DispatcherTimer();
            mTaskTimer.Tick += (s, e) =>
            {
                Timer_Elapsed();
            };

            // Set last, so the flag signals that every field above is ready.
            mInitFlag = true;
        }

        /// <summary>
        /// Rebuilds the list as one-based indexes; for example, a length of 4 gives 1, 2, 3, 4. A
        /// length of 0 or less leaves the list empty.
        /// </summary>
        public void SetChannalIndexList(int length = 6)
        {
            mChannalIndexList.Clear();
            for (int i = 1; i <= length; i++)
            {
                mChannalIndexList.Add(i);
            }
        }
        /// <summary>
        /// tcpClientControl is assigned on this background thread, so UI code that runs right after
        /// construction may still find it null. The host and port are fixed literals here.
        /// </summary>
        private void OnStartTcpClientControlThreadFunction()
        {
            tcpClientControl = new TcpClientControl();
            tcpClientControl.OnRunTCPClient("192.168.0.7", 8234, "", 0);
        }
        /// <summary>
        /// Builds the record name as model + "SN" + sn; for example, "A1" and "123" give "A1SN123".
        /// Every record is checked, so if several match, the last match ends up selected. If none
        /// match, ResetTest(null) runs first, and the model and serial number are written into
        /// whatever SelectTestRecordModel it leaves, so ResetTest must leave a non-null record.
        /// </summary>
        public void SetScanData(string model, string sn)
        {
            string name = model + "SN" + sn;
            bool isExist = false;
            foreach (TestRecordModel t1 in mShowTestRecordModelList)
            {
                if (t1.TestName == name)
                {
                    isExist = true;
                    SelectTestRecordModel = t1;
                }
            }
            if (!isExist)
            {
                ResetTest(null);
                SelectTestRecordModel.Model = model;
                SelectTestRecordModel.SerialNumber = sn;
            }
        }

        /// <summary>
        /// Runs on a background thread, so RefreshTimer is called off the UI thread roughly every
        /// 389 ms, and only while MainWindow.G_PageIndex is 1. The loop has no exit; it ends only
        /// when the process ends.
        /// </summary>
        private void OnStartTimerThreadFunction()
        {

            while (true)
            {
                Thread.Sleep(389);
                if (MainWindow.G_PageIndex == 1)
                {
                    RefreshTimer();
                }

            }

        }
        /// <summary>
        /// 调用系统默认应用打开图片
        /// </summary>
        private void OpenImageWithSystemApp(object o)
        {
            // A parameter that is not a string becomes null and returns at once, just like an
            // empty path.
            string imagePath = o as string;
            if (string.IsNullOrEmpty(imagePath))
            {
                return;
            }

            if (!File.Exists(imagePath))
            {
                return;
            }

            try
            {
                // UseShellExecute = true hands the path to the shell, which opens the file with
                // its associated application; without it, the image file would be started as an
                // executable. Any exception from the launch, such as a file type with no
                // associated application, is caught and ignored.
                Process.Start(new ProcessStartInfo(imagePath) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Clears IsSelected on every protocol and interface item and resets the stored selection
        /// flags for each protocol of SerialPort, Ethernet and CAN. It then selects the first
        /// interface.
        /// </summary>
        private void ClearSelection(object o)
        {
            if (this.ItemsProtol.Count > 0)
            {
                foreach (CommunicateItemViewModel item in ItemsProtol)
                {
                    item.IsSelected = false;
                }
            }
            foreach (CommunicateItemViewModel item in Items)
            {
                item.IsSelected = false;
                bool isVisibale1 = mIniParserHelper.ReadBool("Test", "IsSelect" + item.Name, false);
                switch (item.Name)
                {
                    // Keys take the form "IsSelect" + interface + protocol, for example
                    // "IsSelectSerialPortDefault". Interfaces that fall to default, such as
                    // Ethercat and CANFD, have no flags cleared here.
                    case "SerialPort":
                        mIniParserHelper.WriteBool("Test", "IsSelectSerialPortM3612T1", false);
                        mIniParserHelper.WriteBool("Test", "IsSelectSerialPortRS485_A6", false);
                        mIniParserHelper.WriteBool("Test", "IsSelectSerialPortRS485_A10", false);
                        mIniParserHelper.WriteBool("Test", "IsSelectSerialPortRS485_A11", false);
                        mIniParserHelper.WriteBool("Test", "IsSelectSerialPortRS485_Stream", false);
                        mIniParserHelper.WriteBool("Test", "IsSelectSerialPortDefault", false);
                        break;
                    case "Ethernet":
                        mIniParserHelper.WriteBool("Test", "IsSelectEthernetM3612T1", false);
                        mIniParserHelper.WriteBool("Test", "IsSelectEthernetRS485_A6", false);
                        mIniParserHelper.WriteBool("Test", "IsSelectEthernetRS485_A10", false);
                        mIniParserHelper.WriteBool("Test", "IsSelectEthernetRS485_A11", false);
                        mIniParserHelper.WriteBool("Test", "IsSelectEthernetRS485_Stream", false);
                        mIniParserHelper.WriteBool("Test", "IsSelectEthernetDefault", false);
                        break;
                    case "CAN":
                        mIniParserHelper.WriteBool("Test", "IsSelectCANDefault", false);
                        mIniParserHelper.WriteBool("Test", "IsSelectCANM8232B3", false);
                        break;
                    default:
                        break;
                }
            }
            // Throws ArgumentOutOfRangeException if Items is empty.
            SelectedItem = Items[0];
        }

        /// <summary>
        /// 发现设备
        /// </summary>
        private void DiscoveriDAS(object o)
        {
            // Does nothing when no adapter is selected. The dialog is given that adapter's IP from
            // mIpMap and the current TpPort.
            if (!string.IsNullOrEmpty(SelectedAdapter))
            {
                string ipList = "";
                DiscoveriDASDialog dialog = new DiscoveriDASDialog(mIpMap[SelectedAdapter], TpPort);
                if (dialog.ShowDialog() == true)
                {
                    // Runs only when the dialog returns true. Found hosts replace the list and are
                    // joined with "/"; for example, two hosts A and B are saved as "A/B". The
                    // first host becomes the selected IP.
                    SelectedIp = "";
                    TargetHostList.Clear();
                    if (dialog.ExistIpList.Count() > 0)
                    {
                        for (int i = 0; i < dialog.ExistIpList.Count(); i++)
                        {
                            TargetHostList.Add(dialog.ExistIpList[i]);
                            ipList += dialog.ExistIpList[i];
                            if (i < dialog.ExistIpList.Count() - 1)
                            {
                                ipList += "/";
                            }
                        }
                        SelectedIp = TargetHostList[0];
                    }

                    // When nothing is found, SelectedIp stays "" and an empty string is written,
                    // which replaces any list saved earlier.
                    mIniParserHelper.WriteString("Config", "TargetIpList", ipList);
                }
            }

        }
        /// <summary>
        /// Shows the settings panel for the chosen interface and loads its saved values. Most keys
        /// are interface name + protocol name + setting, for example "SerialPort" + "Default" +
        /// "SelectBaudRate". The first block needs both an interface and a protocol selected; the
        /// Ethercat block below needs only the interface.
        /// </summary>
        private void UpdateProtolContent()
        {
            if (SelectedItem != null && SelectedProtolItem != null)
            {
                // All panels are collapsed first, so after the switch only the chosen interface's
                // panel is visible. The CAN and CAN FD protocol sub-panels appear only for the
                // "M8232B3" protocol.
                IsVisibaleSerialPort = Visibility.Collapsed;
                IsVisibaleEthernet = Visibility.Collapsed;
                IsVisibaleEthercat = Visibility.Collapsed;
                IsVisibaleCan = Visibility.Collapsed;
                IsVisibaleCanProtocol = Visibility.Collapsed;
                IsVisibaleCanFD = Visibility.Collapsed;
                IsVisibaleCanFDProtocol = Visibility.Collapsed;
                switch (SelectedItem.Name)
                {
                    case "SerialPort":

                        // An empty stored port becomes null, so no COM port is preselected.
                        string selectedCOM = mIniParserHelper.ReadString("Test", SelectedItem.Name + SelectedProtolItem.Name + "SelectedCOM", "");
                        if (!string.IsNullOrEmpty(selectedCOM))
                            SelectedCOMCommunicate = selectedCOM;
                        else
                            SelectedCOMCommunicate = null;
                        SelectSBCommunicate = mIniParserHelper.ReadString("Test", SelectedItem.Name + SelectedProtolItem.Name + "SelectSB", "1");
                        SelectDBCommunicate = mIniParserHelper.ReadString("Test", SelectedItem.Name + SelectedProtolItem.Name + "SelectDB", "8");
                        // The Default protocol falls back to 115200 baud with no parity, and other
                        // protocols fall back to 460800 baud with even parity. A stored value
                        // always overrides these defaults.
                        if (SelectedProtolItem.Name == "Default")
                        {
                            SelectBaudRateCommunicate = mIniParserHelper.ReadString("Test", SelectedItem.Name + SelectedProtolItem.Name + "SelectBaudRate", "115200");
                            SelectParityBitCommunicate = mIniParserHelper.ReadString("Test", SelectedItem.Name + SelectedProtolItem.Name + "SelectParityBit", "None");
                        }
                        else
                        {
                            SelectBaudRateCommunicate = mIniParserHelper.ReadString("Test", SelectedItem.Name + SelectedProtolItem.Name + "SelectBaudRate", "460800");
                            SelectParityBitCommunicate = mIniParserHelper.ReadString("Test", SelectedItem.Name + SelectedProtolItem.Name + "SelectParityBit", "Even");
                        }
                        IsVisibaleSerialPort = Visibility.Visible;
                        break;
                    case "Ethernet":
                        // With nothing stored, Ethernet falls back to TCP Client and port 4008 for
                        // both the local and target ports.
                        SelectTypeNet = mIniParserHelper.ReadString("Test", SelectedItem.Name + SelectedProtolItem.Name + "SelectTypeNet", "TCP Client");
                        string adapter = mIniParserHelper.ReadString("Test", SelectedItem.Name + SelectedProtolItem.Name + "SelectedAdapter", "");
                        if (!string.IsNullOrEmpty(adapter))
                            SelectedAdapter = adapter;
                        else
                            SelectedAdapter = null;

                        LpPort = mIniParserHelper.ReadInt("Test", SelectedItem.Name + SelectedProtolItem.Name + "LpPort", 4008);
                        SelectedIp = mIniParserHelper.ReadString("Test", SelectedItem.Name + SelectedProtolItem.Name + "SelectedIp", "");
                        TpPort = mIniParserHelper.ReadInt("Test", SelectedItem.Name + SelectedProtolItem.Name + "TpPort", 4008);
                        IsVisibaleEthernet = Visibility.Visible;
                        break;
                    case "Ethercat":
                        IsVisibaleEthercat = Visibility.Visible;
                        break;
                    case "CAN":
                        SelectTypeCAN = mIniParserHelper.ReadString("Test", SelectedItem.Name + SelectedProtolItem.Name + "SelectTypeCAN", "USBCANFD_200U");
                        SelectCanBaudRate = mIniParserHelper.ReadString("Test", SelectedItem.Name + SelectedProtolItem.Name + "SelectCanBaudRate", "1Mbps");
                        
                        SendframeID = mIniParserHelper.ReadString("Test", SelectedItem.Name + SelectedProtolItem.Name + "SendframeID", "0x80");
                        // These three frame IDs use fixed keys with no interface or protocol
                        // prefix, so every CAN protocol shares them. CAN FD keeps its own set
                        // under the CanFd keys.
                        FxFyframeID = mIniParserHelper.ReadString("Test", "FxFyframeID", "0x291");
                        FzMxframeID = mIniParserHelper.ReadString("Test", "FzMxframeID", "0x292");
                        MyMzframeID = mIniParserHelper.ReadString("Test", "MyMzframeID", "0x293");
                        if (SelectedProtolItem.Name == "M8232B3")
                        {
                            IsVisibaleCanProtocol = Visibility.Visible;
                        }
                        IsVisibaleCan = Visibility.Visible;

                        break;
                    case "CANFD":
                        SelectCanFDNominalBaudRate = mIniParserHelper.ReadString("Test", SelectedItem.Name + SelectedProtolItem.Name + "SelectCanFDNominalBaudRate", "1Mbps");
                        SelectCanFDataBaudRate = mIniParserHelper.ReadString("Test", SelectedItem.Name + SelectedProtolItem.Name + "SelectCanFDataBaudRate", "5Mbps");

                        CanFdSendframeID = mIniParserHelper.ReadString("Test", SelectedItem.Name + SelectedProtolItem.Name + "CanFdSendframeID", "0x80");
                        CanFdFxFyframeID = mIniParserHelper.ReadString("Test", "CanFdFxFyframeID", "0x291");
                        CanFdFzMxframeID = mIniParserHelper.ReadString("Test", "CanFdFzMxframeID", "0x292");
                        CanFdMyMzframeID = mIniParserHelper.ReadString("Test", "CanFdMyMzframeID", "0x293");
                        if (SelectedProtolItem.Name == "M8232B3")
                        {
                            IsVisibaleCanFDProtocol = Visibility.Visible;
                        }
                        IsVisibaleCanFD = Visibility.Visible;
                        break;
                }
            }
            ;
            // Runs even when no protocol is selected, unlike the block above. The network card is
            // read from the single "SelectedNetworkCard" key, and an empty value leaves no card
            // selected.
            if (SelectedItem != null && SelectedItem.Name == "Ethercat")
            {
                IsVisibaleSerialPort = Visibility.Collapsed;
                IsVisibaleEthernet = Visibility.Collapsed;
                IsVisibaleEthercat = Visibility.Collapsed;
                IsVisibaleCan = Visibility.Collapsed;
                IsVisibaleCanProtocol = Visibility.Collapsed;
                string selNetworkCard = mIniParserHelper.ReadString("Test", "SelectedNetworkCard", "");
                if (!string.IsNullOrEmpty(selNetworkCard))
                    SelectedNetworkCard = selNetworkCard;
                else
                    SelectedNetworkCard = null;
                IsVisibaleEthercat = Visibility.Visible;
            }
        }
    }
}
