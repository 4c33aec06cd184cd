/*
 * Builds the state behind a sensor data-acquisition page and runs its background work. The
 * constructor creates the collections, commands, dispatcher timers, and the channel name and unit
 * maps. It hooks the language and module events, then starts two background threads: one polls
 * timers and connection lists, the other runs the UDP server function. Several members are static,
 * so every instance shares them and each new instance replaces what the previous one set. A test
 * loop, run on a thread of its own by whoever calls it, waits for a startup message and starts a
 * realtime run on the UI thread. Afterwards it scans the six saved channels for all-zero rows and
 * frozen channels.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using ClosedXML.Excel;
using Microsoft.Win32;
using pelmeNex;
using telnoDex;
using sriModernUI;
using sriModernUI.Presentation;
using cyvaTro;
using Wpf.Ui.Demo.Simple.Common;
using Wpf.Ui.Demo.Simple.Models;

namespace Wpf.Ui.Demo.Simple.ViewModels
{
    public partial class RDPageViewModel : INotifyPropertyChanged
    {
        private LogManager mLogManager;
        private DASModule mDASModule;
        /// <summary>
        /// Static, and reassigned in the constructor from the main window's static parser, so this
        /// page and the main window share one settings object.
        /// </summary>
        public static IniParserHelper mIniParserHelper;

        private string _PauseShowText;
        private string _ConnectText;
        private bool mPauseFlag;
        /// <summary>
        /// Static flag read by the test loop, which blocks while it is true and treats the realtime
        /// run as finished once it reads false.
        /// </summary>
        public static bool mIsRealTime;
        private int mSlaveId;
        private TCPServerSOEM mTCPServerSOEM;

        #region 字段
        private readonly object _lockObj = new object();
        public Dictionary<string, string> mIpMap = new Dictionary<string, string>();
        public Dictionary<string, string> mnetCardsMap = new Dictionary<string, string>();
        private LanguageManager mLanguageManager;

        private bool mConnectFlag;
        private string _ReceiveText;
        private int _ReceiveCount;
        private bool _IsHexReceive;
        private string _SendText;
        private int _SendCount;
        private bool _IsHexSend;
        private bool _IsSendNewLine;
        private bool _IsSendNewLineEnable;
        private bool _IsAutoSend;
        private string _AutoSendTime;
        private string _selectedIp;
        private string _selectedAdapter;
        private string _selectedNetworkCard;
        private int _LpPort;
        private int _TpPort;
        private int _SelectCommunicate;
        private string _selectedCOM;
        private string _SelectBaudRate;
        private string _SendframeID;
        private string _FxFyframeID;
        private string _FzMxframeID;
        private string _MyMzframeID;

        private string _SelectCanBaudRate;
        private string _SelectCanFDNominalBaudRate;
        private string _SelectCanFDataBaudRate;
        private string _CanFdSendframeID;
        private string _CanFdFxFyframeID;
        private string _CanFdFzMxframeID;
        private string _CanFdMyMzframeID;
        private string _SelectParityBit;
        private string _SelectSB;
        private string _SelectDB;
        private bool _IsEnableCommunicate;
        private Brush _RealTimeBtnColor;

        private string _selectUnit;
        private int _SampRate;
        private bool _IsEnableRealTime;
        private bool _IsEnableStopRealTime;
        private bool _IsEnableSampRate;
        private bool _IsEnableUnit;
        private bool _IsEnableFM;
        private string _InPutFM;
        private bool _IsEnableSkip;
        private bool _IsEnableRealTimeInput;
        private int _RealTimeInput;
        private int _SkipInput;
        private int _CrcErrorCount;
        private string _selectOpenFile;
        private string _selectProtocol;
        private string _selectTypeNet;
        private string _selectCanProtol;
        private string _selectCanFDProtol;
        private string _selectTypeCAN;
        private bool _IsEnableTypeNet;

        private int _PointPerPackage;
        private bool _IsEnableProtocol;

        private bool _IsEnableCANType;

        private string _ErrorMsg;
        private bool _AutoSave;
        private int _DebugSampRateCount;
        private int _CalcSampRate;
        private bool _IsSet485SampRate;
        private Visibility _IsVisibaleProtocol;
        private Visibility _IsVisibaleCanProtocol;
        private Visibility _IsVisibaleCanFDProtocol;
        private bool _IsEnableCheckChannel;
        #endregion

        #region 属性

        /// <summary>
        /// 属性改变通知事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// 属性改变通知: 通知UI界面刷新
        /// </summary>
        /// <param name="propertyName"></param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call raises nothing when no handler is subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// 以太网适配器名称
        /// </summary>
        public ObservableCollection<string> AdapterNames { get; set; }
        /// <summary>
        /// 网卡IPv4列表
        /// </summary>
        public ObservableCollection<string> NetCardsNames { get; set; }
        /// <summary>
        /// Ip地址列表
        /// </summary>
        public ObservableCollection<string> TargetHostList { get; set; }
        /// <summary>
        /// 协议类型列表
        /// </summary>
        public ObservableCollection<string> mProtocolList { get; set; }
        /// <summary>
        /// Can类型列表
        /// </summary>
        public ObservableCollection<string> mCanTypeList { get; set; }
        public ObservableCollection<string> mSlavesList { get; set; }
        public ObservableCollection<XmlBinModel> mShowXmlBinModelList { get; set; }
        /// <summary>
        /// Static, so every constructor call replaces the collection that earlier instances and
        /// bindings were holding.
        /// </summary>
        public static ObservableCollection<CheckBoxItem> CheckBoxItems { get; set; }

        public CommandBaseClass mConnectOrStopCommand { get; set; }
        public CommandBaseClass mSendCommand { get; set; }
        public CommandBaseClass mClearSendCommand { get; set; }
        public CommandBaseClass mPauseShowCommand { get; set; }
        public CommandBaseClass mClearReceiveCommand { get; set; }
        public CommandBaseClass mSaveShowCommand { get; set; }
        public CommandBaseClass mSaveWavesCommand { get; set; }
        public CommandBaseClass mSaveValueCommand { get; set; }
        public CommandBaseClass mOpenFileCommand { get; set; }
        public CommandBaseClass mSelectXmlFileCommand { get; set; }
        public CommandBaseClass mUpdateXmlFileCommand { get; set; }
        public CommandBaseClass mUpdateFirmwareeCommand { get; set; }
        public CommandBaseClass mCompareXmlFileCommand { get; set; }
        public CommandBaseClass mSendFileCommand { get; set; }
        public CommandBaseClass mStartRealTimeCommand { get; set; }
        public CommandBaseClass mStopRealTimeCommand { get; set; }
        public CommandBaseClass mAdjZeroCommand { get; set; }
        public CommandBaseClass mDiscoveriDASCommand { get; set; }

        /// <summary>
        /// Static like CheckBoxItems, and replaced with a new empty collection on each
        /// construction.
        /// </summary>
        public static ObservableCollection<RealDataItem> mRealDataList { get; set; }
        public ObservableCollection<string> mPortNames { get; set; }
        public ObservableCollection<string> mOpenFileList { get; set; }

        private Dictionary<int, List<double>> mVppMap { get; set; }
        private Dictionary<int, List<double>> mCalcZeroMap { get; set; }
        /// <summary>
        /// Keyed by channel number. The test loop reads keys 1 to 6 and expects each list to be at
        /// least as long as channel 1's list.
        /// </summary>
        public static Dictionary<int, List<double>> G_SaveData { get; set; }

        public event EventHandler<string> DataReceived;

        public int mMaxChannelNum = 99;
        public int mCacheCount = 200;

        private string _selectedSlave;
        private string _selectedXmlFilePath;
        private string _slaveStatus;
        private XmlBinModel _SelectXmlBin;
        private int _ShowPointCount;

        public Dictionary<int, ConcurrentQueue<double[]>> mAutoTestDataQueue = new Dictionary<int, ConcurrentQueue<double[]>>();
        public Dictionary<int, List<double>> mInitDirectionData = new Dictionary<int, List<double>>();
        public Dictionary<int, List<double>> mInitAggravateData = new Dictionary<int, List<double>>();
        public Dictionary<int, List<double>> mEndAggravateData = new Dictionary<int, List<double>>();
        public Dictionary<int, List<DirectionResultItem>> mDirectionResult = new Dictionary<int, List<DirectionResultItem>>();

        private readonly object _lockDirectionObj = new object();
        private readonly object _lockIncreaseWeightObj = new object();
        private int mPanckCount = 1;

        private List<DateTime> T = new List<DateTime>();

        private Dictionary<string, List<double>> tempData = new Dictionary<string, List<double>>();

        private Dictionary<string, List<double>> avgTempData = new Dictionary<string, List<double>>();

        private Dictionary<int, int> mTimeRecevieCount = new Dictionary<int, int>();
        /// <summary>
        /// Built from the local clock at construction, keeping only year, month and day, so it
        /// holds midnight of that day.
        /// </summary>
        private DateTime baseTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0, 0);  // 初始基准时间 0ms

        // 上一次的值
        private string mIsEthercatDcpm = "";
        private string mIsEthercatCheck = "";
        private string mIsEthercatSID = "";
        private string mLastReceviceStr = "";

        private Dictionary<int, bool> mThreadStopFlag = new Dictionary<int, bool>();

        /// <summary>
        /// None of these timers is started in the constructor, and only the receive and real-value
        /// timers get an interval there.
        /// </summary>
        private DispatcherTimer mAutoSendTimer;
        private DispatcherTimer mRealTimeTimer;
        private DispatcherTimer mTestValidationTimer;
        private DispatcherTimer mRealValueUpdateTimer;
        private DispatcherTimer mRecevieTimer;
        private DispatcherTimer mTestDllTestTimer;

        private int mRecevieCount;
        private int mRecevieNum;
        private DateTime mStartTime;
        private bool mTestAdjZero;
        private double mPackTime;
        private double moverflowCount;
        private int mLastPackNo;
        private int mFirstPackNo;
        private string mTestAutoSaveDir;

        private bool mIsEthercatDcpmFlag;
        private bool mIsEthercatDcpmEndFlag;
        private bool mIsEthercatCheckFlag;
        private bool mIsEthercatSIDFlag;
        private bool mReceviceOKflag;
        private bool mCheckflag;

        private bool mIsCommunicateTestFlag;

        private int UDP_SERVER_PORT = 8888;
        private ConcurrentQueue<RealtimePlotData> mRealtimeDataDataQueue;
        private ConcurrentQueue<AutoRealtimePlotData> mAutoSvaeRealtimeDataDataQueue;

        Dictionary<string, RealtimePlotData> mapRealtimePlotData = new Dictionary<string, RealtimePlotData>();
        Dictionary<string, List<double>> mapRealtimeListData = new Dictionary<string, List<double>>();
        Dictionary<string, int> mapIndexList = new Dictionary<string, int>();

        private ConcurrentQueue<CanAllData> mCanAllDataQueue;

        public List<ErrorInfo> mErrorInfoList;
        public ControlCylinder485 mControlCylinder485;
        TemperatureSensor mTemperatureSensor;

        private int mFxFyDataId;
        private int mFzMxDataId;
        private int mMyMzDataId;

        Dictionary<ushort, ForceTorqueDataFloat> mSlavesDataTemp;
        /// <summary>
        /// Used as a two-step lookup: a channel number from 1 to 6 gives a name in mMapDisplayName,
        /// and that name gives a unit here. For example, 4 gives MX, which gives Nm.
        /// </summary>
        Dictionary<string, string> mMapDisplayUnit;
        Dictionary<int, string> mMapDisplayName;
        private ConcurrentQueue<RealtimeData> mCalcDataQueue;
        private ConcurrentQueue<byte[]> mDataItemQueue;
        private bool m485ACKFlag;
        private bool mClearCanDataFlag;
        public bool mTestFlag;
        public bool mTestErrorFlag;
        public string mWriteTestFileName;
        private TimeDataPloter mOnlineDataPloter;
        /// <summary>
        /// Static and replaced with an empty list each time an instance is constructed.
        /// </summary>
        public static List<int> G_ChannalIndexList;
        public List<ChannelData> mFileChannelData;

        Dictionary<string, double> mDecouplingSetting6CHRealValue;
        Dictionary<string, double> mDecouplingSetting12CHRealValue;

        public int mPlotShowCount;
        public bool mFirstPack;

        public Dictionary<string, System.Windows.Media.Color> mchannelCoclor;

        private string mLastSelectUnit;
        private string mLastSelectProtocol;
        int m20SampleCounter = 0;
        int m20SkipInterval;
        int mInputSampleCounter = 0;
        int mInputSkipInterval;

        #endregion

        #region 构造函数
        /// <summary>
        /// Every collection and queue is created before event handlers are attached and before
        /// either background thread starts. Static members are reset here on every construction.
        /// </summary>
        public RDPageViewModel(LogManager logManager)
        {
            mSlavesDataTemp = new Dictionary<ushort, ForceTorqueDataFloat>();
            InitchannelCoclor();
            CrcErrorCount = 0;
            mTemperatureSensor = new TemperatureSensor();
            mShowXmlBinModelList = new ObservableCollection<XmlBinModel>();
            mCanAllDataQueue = new ConcurrentQueue<CanAllData>();
            mDataItemQueue = new ConcurrentQueue<byte[]>();
            IsVisibaleProtocol = Visibility.Visible;
            mErrorInfoList = new List<ErrorInfo>();
            mFirstPack = true;
            mLogManager = logManager;
            mDASModule = new DASModule();
            CheckBoxItems = new ObservableCollection<CheckBoxItem>();
            mRealDataList = new ObservableCollection<RealDataItem>();
            mPortNames = new ObservableCollection<string>();
            AdapterNames = new ObservableCollection<string>();
            mSlavesList = new ObservableCollection<string>();
            NetCardsNames = new ObservableCollection<string>();
            TargetHostList = new ObservableCollection<string>();
            mOpenFileList = new ObservableCollection<string>();
            mRealtimeDataDataQueue = new ConcurrentQueue<RealtimePlotData>();
            mAutoSvaeRealtimeDataDataQueue = new ConcurrentQueue<AutoRealtimePlotData>();
            mVppMap = new Dictionary<int, List<double>>();
            mCalcZeroMap = new Dictionary<int, List<double>>();
            G_SaveData = new Dictionary<int, List<double>>();
            mFileChannelData = new List<ChannelData>();
            mDecouplingSetting6CHRealValue = new Dictionary<string, double>();
            mDecouplingSetting12CHRealValue = new Dictionary<string, double>();
            mCalcDataQueue = new ConcurrentQueue<RealtimeData>();

            G_ChannalIndexList = new List<int>();
            string path = $"{AppDomain.CurrentDomain.BaseDirectory}Config\\config.ini";
            // Takes the main window's static parser rather than creating one, so settings written
            // by either side are seen by both.
            mIniParserHelper = MainWindow.mIniParserHelper;

            #region 初始化命令

            // Each command pairs an execute action with a can-execute check. Only Send and
            // SendFile depend on ConnectFlag; all the others return true unconditionally.
            this.mConnectOrStopCommand = new CommandBaseClass();
            this.mConnectOrStopCommand.DoExecute = new Action<object>(ConnectOrStop);
            this.mConnectOrStopCommand.DoCanExecute = (o) => { return true; };

            this.mSendCommand = new CommandBaseClass();
            this.mSendCommand.DoExecute = new Action<object>(SendCommand);
            this.mSendCommand.DoCanExecute = (o) => { return ConnectFlag; };

            this.mClearSendCommand = new CommandBaseClass();
            this.mClearSendCommand.DoExecute = new Action<object>(ClearSend);
            this.mClearSendCommand.DoCanExecute = (o) => { return true; };


            this.mPauseShowCommand = new CommandBaseClass();
            this.mPauseShowCommand.DoExecute = new Action<object>(PauseShow);
            this.mPauseShowCommand.DoCanExecute = (o) => { return true; };

            this.mClearReceiveCommand = new CommandBaseClass();
            this.mClearReceiveCommand.DoExecute = new Action<object>(ClearReceive);
            this.mClearReceiveCommand.DoCanExecute = (o) => { return true; };

            this.mSaveShowCommand = new CommandBaseClass();
            this.mSaveShowCommand.DoExecute = new Action<object>(SaveShow);
            this.mSaveShowCommand.DoCanExecute = (o) => { return true; };

            this.mOpenFileCommand = new CommandBaseClass();
            this.mOpenFileCommand.DoExecute = new Action<object>(OpenFile);
            this.mOpenFileCommand.DoCanExecute = (o) => { return true; };


            this.mSelectXmlFileCommand = new CommandBaseClass();
            this.mSelectXmlFileCommand.DoExecute = new Action<object>(SelectXmlFile);
            this.mSelectXmlFileCommand.DoCanExecute = (o) => { return true; };



            this.mUpdateXmlFileCommand = new CommandBaseClass();
            this.mUpdateXmlFileCommand.DoExecute = new Action<object>(UpdateXmlFile);
            this.mUpdateXmlFileCommand.DoCanExecute = (o) => { return true; };


            this.mUpdateFirmwareeCommand = new CommandBaseClass();
            this.mUpdateFirmwareeCommand.DoExecute = new Action<object>(UpdateFirmware);
            this.mUpdateFirmwareeCommand.DoCanExecute = (o) => { return true; };



            this.mCompareXmlFileCommand = new CommandBaseClass();
            this.mCompareXmlFileCommand.DoExecute = new Action<object>(CompareXmlFile);
            this.mCompareXmlFileCommand.DoCanExecute = (o) => { return true; };


            this.mSendFileCommand = new CommandBaseClass();
            this.mSendFileCommand.DoExecute = new Action<object>(SendFile);
            this.mSendFileCommand.DoCanExecute = (o) => { return ConnectFlag; };

            this.mStartRealTimeCommand = new CommandBaseClass();
            this.mStartRealTimeCommand.DoExecute = new Action<object>(StartRealTime);
            this.mStartRealTimeCommand.DoCanExecute = (o) => { return true; };

            this.mStopRealTimeCommand = new CommandBaseClass();
            this.mStopRealTimeCommand.DoExecute = new Action<object>(StopRealTime);
            this.mStopRealTimeCommand.DoCanExecute = (o) => { return true; };

            this.mAdjZeroCommand = new CommandBaseClass();
            this.mAdjZeroCommand.DoExecute = new Action<object>(AdjZero);
            this.mAdjZeroCommand.DoCanExecute = (o) => { return true; };

            this.mSaveWavesCommand = new CommandBaseClass();
            this.mSaveWavesCommand.DoExecute = new Action<object>(SaveWaves);
            this.mSaveWavesCommand.DoCanExecute = (o) => { return true; };

            this.mSaveValueCommand = new CommandBaseClass();
            this.mSaveValueCommand.DoExecute = new Action<object>(SaveValue);
            this.mSaveValueCommand.DoCanExecute = (o) => { return true; };

            this.mDiscoveriDASCommand = new CommandBaseClass();
            this.mDiscoveriDASCommand.DoExecute = new Action<object>(DiscoveriDAS);
            this.mDiscoveriDASCommand.DoCanExecute = (o) => { return true; };

            #endregion

            // Fixed option lists of plain strings, so any code comparing a selected protocol or
            // CAN type has to match these spellings exactly.
            mProtocolList = new ObservableCollection<string>() { "M3612T1", "RS485_A6", "RS485_A10", "RS485_A11", "RS485_Stream", "RS485_ACK", "Default" };
            mCanTypeList = new ObservableCollection<string>() { "USBCANFD_200U", "USBCAN_2E_U" };

            // A DispatcherTimer raises Tick on the dispatcher of the thread that creates it, here
            // the thread running this constructor, so tick handlers run on that thread.
            mAutoSendTimer = new DispatcherTimer();
            mRealTimeTimer = new DispatcherTimer();
            mRecevieTimer = new DispatcherTimer();
            mRealValueUpdateTimer = new DispatcherTimer();

            mAutoSendTimer.Tick += Timer_Tick;
            mRealTimeTimer.Tick += RealTimeTimer_Tick;
            mRecevieTimer.Tick += RecevieTimer_Tick;
            // The receive timer ticks once a second and the real-value timer every 200 ms, five
            // updates a second. The auto-send and realtime timers get no interval here.
            mRecevieTimer.Interval = TimeSpan.FromSeconds(1);
            mRealValueUpdateTimer.Tick += RealValueUpdateTimer_Tick;
            mRealValueUpdateTimer.Interval = TimeSpan.FromMilliseconds(200);

            PauseShowText = "Pause Show";

            mMapDisplayName = new Dictionary<int, string>();
            mMapDisplayName[1] = "FX";
            mMapDisplayName[2] = "FY";
            mMapDisplayName[3] = "FZ";
            mMapDisplayName[4] = "MX";
            mMapDisplayName[5] = "MY";
            mMapDisplayName[6] = "MZ";

            mMapDisplayUnit = new Dictionary<string, string>();
            mMapDisplayUnit["FX"] = "N";
            mMapDisplayUnit["FY"] = "N";
            mMapDisplayUnit["FZ"] = "N";
            mMapDisplayUnit["MX"] = "Nm";
            mMapDisplayUnit["MY"] = "Nm";
            mMapDisplayUnit["MZ"] = "Nm";

            mConnectFlag = false;
            mPauseFlag = false;
            IsSendNewLineEnable = true;
            IsEnableProtocol = true;
            IsEnableCANType = true;
            IsEnableStopRealTime = true;
            mLanguageManager = AppearanceManager.Current.GetLanguageManager();
            // The connect caption is chosen once from the current language. Later switches arrive
            // through OnChangeLanguage, which is subscribed below.
            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
            {
                ConnectText = "连接";
            }
            else
            {
                ConnectText = "Connect";
            }

            // Applies the current menu language before subscribing, so the page is labelled even
            // if the language never changes afterwards.
            OnSetMenuLanguage();
            mLanguageManager.OnChangeLanguage += OnChangeLanguage;
            // Module events are attached right after the module is created, before the constructor
            // returns and before any command can reach the module.
            mDASModule.DatagramReceived += OnDatagramReceived;
            mDASModule.SensorDataReceived += OnSensorDataReceivedNew;
            // A background thread, so it never keeps the process alive on exit. It loops for the
            // life of the application.
            Thread udpServerThread = new Thread(OnStartTimerThreadFunction);
            udpServerThread.IsBackground = true;
            udpServerThread.Start();
            // Settings are read after the polling thread has started, so the thread's first ticks
            // can run before the ini values are loaded.
            ReadIniFile();
            mTestValidationTimer = new DispatcherTimer();
            // The test timers forward their ticks through lambdas and are created without an
            // interval and left stopped.
            mTestValidationTimer.Tick += (s, e) => DealTestValidationTimer();
            mTestDllTestTimer = new DispatcherTimer();
            mTestDllTestTimer.Tick += (s, e) => DealDllTestTimer();
            IsEnableCommunicate = true;
            EnableReal();
            IsEnableTypeNet = true;
            // The colour string is parsed with WPF's ColorConverter and wrapped in a solid brush
            // for the realtime button.
            RealTimeBtnColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#036EB7"));
            // Clearing the shared static flag here also clears it for any other instance, or for a
            // test loop already waiting on it.
            mIsRealTime = false;
            InitDecouplingSetting(false);
            Init485();
            // The second background thread starts last, after the decoupling values and the 485
            // setup have been initialised.
            Thread udpServerThread1 = new Thread(OnStartUdpServerThreadFunction);
            udpServerThread1.IsBackground = true;
            udpServerThread1.Start();
        }
        #endregion
        /// <summary>
        /// Empties the same list GetErrorList hands out, so a list a caller already holds becomes
        /// empty as well.
        /// </summary>
        public void ClearError()
        {
            mErrorInfoList.Clear();
        }

        /// <summary>
        /// Returns the live list, not a copy, so callers see later additions and clears.
        /// </summary>
        public List<ErrorInfo> GetErrorList()
        {
            return mErrorInfoList;
        }

        #region 线程函数
        /// <summary>
        /// An endless loop meant for a dedicated thread; it never returns and polls every 1 ms. The
        /// counters are declared outside the loop, so they accumulate over every run since the
        /// call, and each summary line prints these running totals.
        /// </summary>
        public void OnTestThreadFunction()
        {
            int zeroErrorCount = 0;
            int sameErrorCount = 0;
            while (true)
            {
                // A run starts only when connected and the received text contains the startup
                // string. Because ReceiveText is cleared after each run, the same message cannot
                // trigger twice.
                if (mConnectFlag && !string.IsNullOrEmpty(ReceiveText) && ReceiveText.Contains("System Init OK"))
                {
                    Thread.Sleep(50);
                    mLogManager.WriteInfor(ReceiveText);
                    mLogManager.WriteInfor("start RealTime");
                    // Invoke is synchronous, so StartRealTime has finished on the UI thread before
                    // the wait below begins. When there is no current Application, the
                    // null-conditional skips the call entirely.
                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        StartRealTime(null);
                    }));
                    // Waits in 1 ms steps while the shared flag is true. If the flag is already
                    // false when Invoke returns, there is no wait at all.
                    while (mIsRealTime)
                    {
                        Thread.Sleep(1);
                    }
                    mLogManager.WriteInfor("end RealTime");
                    Thread.Sleep(50);
                    // Clearing the text on the UI thread re-arms the trigger for the next startup
                    // message.
                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        ReceiveText = "";
                    }));
                    // Reads keys 1 to 6 of G_SaveData and indexes every list by channel 1's count.
                    // A missing key or a shorter list throws here and ends this thread.
                    if (G_SaveData[1].Count > 0)
                    {
                        mLogManager.WriteInfor("Write Data start ===================================");
                        for (int i = 0; i < G_SaveData[1].Count; i++)
                        {
                            // Each value is written with eight decimals; for example, 0.5 becomes
                            // 0.50000000.
                            string strLog = "CH1:" + G_SaveData[1][i].ToString("F8")
                                + ", CH2:" + G_SaveData[2][i].ToString("F8")
                                + ", CH3:" + G_SaveData[3][i].ToString("F8")
                                + ", CH4:" + G_SaveData[4][i].ToString("F8")
                                + ", CH5:" + G_SaveData[5][i].ToString("F8")
                                + ", CH8:" + G_SaveData[6][i].ToString("F8");
                            mLogManager.WriteInfor(strLog);
                            // A row counts only when all six channels are exactly zero. For
                            // example, 0, 0, 0, 0, 0, 0.00001 is not counted.
                            if (G_SaveData[1][i] == 0 && G_SaveData[2][i] == 0 && G_SaveData[3][i] == 0 && G_SaveData[4][i] == 0 && G_SaveData[5][i] == 0 && G_SaveData[6][i] == 0)
                            {
                                zeroErrorCount++;
                                mLogManager.WriteInfor("zeroErrorCount++1111111111111111111");
                            }
                        }
                        // Adds at most one per run, however many channels are frozen. A channel
                        // holding zero or one sample also counts, because AllExactSame returns
                        // true for those.
                        if (AllExactSame(G_SaveData[1]) || AllExactSame(G_SaveData[2]) || AllExactSame(G_SaveData[3])
                            || AllExactSame(G_SaveData[4]) || AllExactSame(G_SaveData[5]) || AllExactSame(G_SaveData[6]))
                        {
                            sameErrorCount++;
                            mLogManager.WriteInfor("sameErrorCount++1111111111111111111");
                        }
                        mLogManager.WriteInfor("Write Data end =================================== " +
                            "zeroErrorCount:" + zeroErrorCount + ", sameErrorCount:" + sameErrorCount);
                    }
                }
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// 检查列表中是否所有数值都完全相同
        /// </summary>
        /// <param name="list">待检查列表</param>
        /// <returns>true：全部相同；false：存在差异</returns>
        public bool AllExactSame(List<double> list)
        {
            // 空列表/单元素列表视为“全部相同”
            if (list == null || list.Count <= 1)
                return true;

            // 取第一个值作为基准
            double first = list[0];

            // 遍历后续所有值，比较是否等于基准
            for (int i = 1; i < list.Count; i++)
            {
                // Uses Equals rather than ==, so two NaN values compare equal. For example, {2.0,
                // 2.0, 2.0} gives true, while {2.0, 2.0, 2.1} stops at index 2 and returns false.
                if (!list[i].Equals(first))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Polls every 150 ms for the life of the application. While the page index is not 2, it
        /// refreshes timers on each tick and reloads the port, adapter and card lists every third
        /// tick, about every 450 ms.
        /// </summary>
        private void OnStartTimerThreadFunction()
        {
            int num = 0;
            while (true)
            {
                Thread.Sleep(150);
                if (MainWindow.G_PageIndex != 2)
                {
                    RefreshTimer();
                    num++;
                    // The counter reaches 3 only after three consecutive ticks on a page other
                    // than 2, because the else branch resets it.
                    if (num == 3)
                    {
                        num = 0;
                        // The lists are reloaded only while not connected, so they do not change
                        // under an open connection.
                        if (!ConnectFlag)
                        {
                            RefreshPortList();
                            LoadNetworkAdapters();
                            LoadNetworkCards();
                        }
                    }
                }
                else
                {
                    // Because of this reset, after leaving page 2 it takes three full ticks, about
                    // 450 ms, before the lists reload again.
                    num = 0;
                }
            }
        }
        #endregion
    }
}
