/*
 * Declares the state of a partial WPF view model: running, stop and completion flags for each
 * test, device and communication handles, timers, queues, bindable collections and commands.
 * Change notification goes through OnPropertyChanged, which raises PropertyChanged with a property
 * name so the view reads that value again. Only ImageCollection, ImageDiretion and
 * mIncreaseWeightModelList notify when replaced. The other collections are auto-properties, so
 * once the view has bound, it sees items added to the existing ObservableCollection but not a
 * newly assigned one. Two parameterless events let subscribers reset the data source or refresh
 * data.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.IO.Ports;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Win32;
using weldeTia;
using pelmeNex;
using telnoDex;
using sriModernUI;
using Wpf.Ui;
using Wpf.Ui.Demo.Simple.Common;
using Wpf.Ui.Demo.Simple.Models;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using ComboBox = System.Windows.Controls.ComboBox;
using CommandBase = Wpf.Ui.Demo.Simple.Common.CommandBaseClass;
using ListBoxItem = System.Windows.Controls.ListBoxItem;
using MessageBox = System.Windows.MessageBox;
using Page = System.Windows.Controls.Page;
using Path = System.IO.Path;
using Size = System.Windows.Size;

namespace Wpf.Ui.Demo.Simple.ViewModels
{
    public partial class TestValidationViewModel: INotifyPropertyChanged
    {
        private RDPageViewModel mRDPageViewModel;
        /// <summary>
        /// Each test kind has its own running flag (…TestFlag), stop-request flag (…StopFlag) and
        /// completion flag (…CompeleteFlag). All start false. Communication has no completion flag
        /// here. The increase-weight test has separate Before and After running and stop flags plus
        /// a plain stop flag.
        /// </summary>
        private bool mAutoTestFlag=false;
        private bool mNoiseTestFlag = false;
        private bool mCommunicateTestFlag = false;
        private bool mZeroTestFlag = false;
        private bool mKeepLoadingTestFlag = false;
        private bool mDiretionTestFlag = false;
        private bool mIncreaseWeightTestFlag = false;
        private bool mStartIncreaseWeightBeforeTestFlag = false;
        private bool mStartIncreaseWeightAfterTestFlag = false;
        private bool mTemperatureTestFlag = false;
        private bool mSendFlag = false;
        private bool mNoiseStopFlag = false;
        private bool mCommunicateStopFlag = false;
        private bool mZeroStopFlag = false;
        private bool mKeepLoadingStopFlag = false;
        private bool mDiretionStopFlag = false;
        private bool mAutoStopFlag = false;
        private bool mNoiseCompeleteFlag = false;
        private bool mStartIncreaseWeightBeforeStopFlag = false;
        private bool mStartIncreaseWeightAfterStopFlag = false;
        private bool mStartIncreaseWeightStopFlag = false;
        private bool mTemperatureDefaultStopFlag = false;
        private bool mZeroCompeleteFlag = false;
        private bool mKeepLoadingCompeleteFlag = false;
        private bool mDiretionCompeleteFlag = false;
        private bool mIncreaseWeightCompeleteFlag = false;
        private bool mTemperatureDefaultCompeleteFlag = false;
        private int mInitIndex;
        private string mTestDiretionTime;
        private bool mConnectFlag;
        /// <summary>
        /// A DispatcherTimer raises Tick on the UI dispatcher thread, so its handlers may change
        /// bound collections directly. A slow handler blocks the UI for as long as it runs.
        /// </summary>
        private DispatcherTimer mRefreshTimer;
        public IniParserHelper mIniParserHelper;
        private DispatcherTimer mSerialPortTimer;
        /// <summary>
        /// SerialPort raises DataReceived on a secondary thread, not the UI thread, so bytes read
        /// there must be handed over before they reach bound properties.
        /// </summary>
        private SerialPort mSerialPort;
        /// <summary>
        /// A ConcurrentQueue allows enqueue and dequeue from different threads without a lock. An
        /// example is a port reader adding byte arrays while a UI-thread timer tick drains them.
        /// </summary>
        private ConcurrentQueue<byte[]> mDataItemQueue;
        private LanguageManager mLanguageManager;
        public Dictionary<int, string> mSlavesIdName;
        private bool mHasConmunicateConfigFlag=false;
        private Assembly mDllAssembly;
        /// <summary>
        /// Held as dynamic alongside an Assembly, so its members are reached late-bound. A wrong
        /// member name fails at run time, not at compile time.
        /// </summary>
        private dynamic mExecuteTestClass;
        private TcpClientControl tcpClientControl;
        /// <summary>
        /// String keys are compared case-sensitively by the default comparer, and Add throws on a
        /// duplicate key.
        /// </summary>
        public Dictionary<string, DASModule> mDASModuleMap;
        private DispatcherTimer mTaskTimer;
        private LogManager mLogManager;
        private bool mInitFlag=false;
        private bool mIsCompelteTask=false;
        private bool mIsStopTask=false;
        private string defaultCommunicateType;
        private string defaultCommunicateProtol;
        /// <summary>
        /// The same thread-safe queue pattern as mDataItemQueue, but for CanAllData items.
        /// </summary>
        private ConcurrentQueue<CanAllData> mCanAllDataQueue;
        /// <summary>
        /// These are three ids, one for each of the FxFy, FzMx and MyMz frame groups. They pair
        /// with the three frame-ID strings kept for CAN and for CAN FD further down.
        /// </summary>
        private int mFxFyDataId;
        private int mFzMxDataId;
        private int mMyMzDataId;
        private bool mClearCanDataFlag;     
        private bool mReceviceOKflag = false;
        private bool mCheckflag = false;
        private bool mIsTestRealTime;
        private int mTestCommunicate;
        private string mTestCanFDProtol;
        private string mTestCanProtol;
        private string mTestProtol;
        public List<int> mChannalIndexList;
                
        /// <summary>
        /// Public, unlike the other flags, so code outside this class can read or set it.
        /// </summary>
        public bool mControlTestFlag = false;
        private DASModule mCanDASModule;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// A public field, not a property, so WPF bindings cannot reach it. Writing to it raises no
        /// change notification.
        /// </summary>
        public TestRecordModel _SelectTestRecordModel;
        /// <summary>
        /// The null-conditional Invoke makes this a no-op when nothing has subscribed. The name
        /// must match the property exactly or the binding will not refresh, which is why callers
        /// pass nameof.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// These are ObservableCollection auto-properties. Adding or removing items notifies the
        /// view, but assigning a new collection after binding does not.
        /// </summary>
        public ObservableCollection<CalcDataModel> mNoiseDataModelList { get; set; }
        public ObservableCollection<CalcDataModel> mZeroValueList { get; set; }
        public ObservableCollection<CalcDataModel> mKeepLoadingList { get; set; }
        public ObservableCollection<CalcDataModel> mTemperatureDefaultList { get; set; }
        public ObservableCollection<string> mPortNames { get; set; }
        public ObservableCollection<NameValueModel> mDiretionList { get; set; }
        public ObservableCollection<NameValueModel> mTemperaturePeakToPeakPList { get; set; }
        public ObservableCollection<NameValueModel> mCommunicateList { get; set; }
        public ObservableCollection<NameValueModel> mDirectionList { get; set; }
        /// <summary>
        /// Three separate record collections of the same model type. Records must be added to
        /// whichever one the view is bound to for them to appear.
        /// </summary>
        public ObservableCollection<TestRecordModel> mTestRecordModelList { get; set; }
        public ObservableCollection<TestRecordModel> mShowTestRecordModelList { get; set; }
        public ObservableCollection<TestRecordModel> FilteredList{ get; set; }
        /// <summary>
        /// Commands are plain auto-properties with no notification, so each must be assigned before
        /// the view binds to it.
        /// </summary>
        public CommandBase mResetTestCommand { get; set; }
        public CommandBase mGenerateReportCommand { get; set; }
        public CommandBase mStartNoiseTestCommand { get; set; }
        public CommandBase mStartZeroValueTestCommand { get; set; }
        public CommandBase mStartKeepLoadingTestCommand { get; set; }
        public CommandBase mStartDiretionTestCommand { get; set; }
        public CommandBase mStartIncreaseWeightBeforeTestCommand { get; set; }
        public CommandBase mStartIncreaseWeightAfterTestCommand { get; set; }
        public CommandBase mStartCommunicateTestCommand { get; set; }
        public CommandBase mAddIncreaseWeightCommand { get; set; }
        public CommandBase mAddTemperatureTestCommand { get; set; }
        public CommandBase mDeleteIncreaseWeightCommand { get; set; }
        public CommandBase mDeleteTemperatureTestCommand { get; set; }
        public CommandBase mTemperatureTestCommand { get; set; }
        public CommandBase mTemperatureDefaultTestCommand { get; set; }
        public CommandBase mAutoTestCommand{ get; set; }
        public CommandBase mExportDataCommand { get; set; }
        public CommandBase mAddImageCommand { get; set; }
        public CommandBase mDeleteImageCommand { get; set; }
        public CommandBase mDeleteDiretionImageCommand { get; set; }
        public CommandBase mDeleteAllDiretionImageCommand { get; set; }
        public CommandBase mSelectAllDirectionsCommand { get; set; }
        public CommandBase mCancelAllDirectionsCommand { get; set; }
        public CommandBase mConnectOrStopCommand { get; set; }
        public CommandBase mSendConfigCommand { get; set; }
        public CommandBase mSaveNotesCommand { get; set; }
        public CommandBase mClearSelectionCommand { get; set; }
        /// <summary>
        /// A BitmapSource created off the UI thread must be frozen before a bound Image can show
        /// it.
        /// </summary>
        private BitmapSource _imageSourceNoise;
        private BitmapSource _imageSourceZeroValue;
        private BitmapSource _imageSourceKeepLoading;
        private BitmapSource _imageSourceTemperature;
        private int _selectedTabIndex;
        private bool _IsEnableTextBox;
        private bool _IsEnableDiretion;
        private CommunicateScreenshotModel _SelectImage;
        private CommunicateScreenshotModel _SelectDiretionImage;
        /// <summary>
        /// Serial settings are held as strings, as a ComboBox supplies them. SerialPort takes
        /// BaudRate and DataBits as ints and Parity and StopBits as enums, so each must be parsed
        /// before it is applied.
        /// </summary>
        private string _selectedCOM;
        private string _SelectBaudRate;
        private string _SelectParityBit;
        private string _SelectSB;
        private string _SelectDB;
        private bool _IsEnableCommunicate;
        private bool _AutoSave;
        private bool _KeepLoadingAutoSave;
        private string _ConnectText;
        private int _SelectIncreaseWeightIndex;
        private int _SelectTemperatureIndex = -1;
        private double _FullScale;
        private double _LoadingError;
        private double _FullScaleError;
        private double _SelfError;
        private double _ActualWeight;
        private string _SendText;
        private string _ReceiveText;
        private DataTable _dataTable;
        private string _NotesText;
        private bool _IsNoiseAutoTest;
        private bool _IsZeroAutoTest;
        private bool _IsTemperatureAutoTest;
        private bool _IsCommunicateAutoTest;
        private bool _IsKeepLoadingAutoTest;
        private CommunicateItemViewModel _selectedItem;
        private CommunicateItemViewModel _selectedProtolItem;
        /// <summary>
        /// There is one Visibility value per communication type (serial, Ethernet, EtherCAT, CAN,
        /// CAN FD). These are independent fields, so the code that sets them decides which panels
        /// show together.
        /// </summary>
        private Visibility _IsVisibaleSerialPort;
        private Visibility _IsVisibaleEthernet;
        private Visibility _IsVisibaleEthercat;
        private Visibility _IsVisibaleCan;
        private Visibility _IsVisibaleCanFD;
        /// <summary>
        /// A second, separate set of serial settings with the Communicate suffix. Changing one set
        /// does not change the other.
        /// </summary>
        private string _selectedCOMCommunicate;
        private string _SelectBaudRateCommunicate;
        private string _SelectParityBitCommunicate;
        private string _SelectSBCommunicate;
        private string _SelectDBCommunicate;
        private string _selectTypeNet;
        private string _selectedAdapter;
        /// <summary>
        /// These are ints, so port text from the view must be parsed. A TCP or UDP port is valid
        /// only from 0 to 65535.
        /// </summary>
        private int _LpPort;
        private int _TpPort;
        private string _selectedIp;
        private string _selectedNetworkCard;
        /// <summary>
        /// CAN and CAN FD frame IDs and baud rates are kept as strings and must be converted to
        /// numbers before any frame uses them.
        /// </summary>
        private string _SelectCanBaudRate;
        private string _SendframeID;
        private string _FxFyframeID;
        private string _FzMxframeID;
        private string _MyMzframeID;
        private string _SelectCanFDNominalBaudRate;
        private string _SelectCanFDataBaudRate;
        private string _CanFdSendframeID;
        private string _CanFdFxFyframeID;
        private string _CanFdFzMxframeID;
        private string _CanFdMyMzframeID;
        private Visibility _IsVisibaleCanProtocol;
        private Visibility _IsVisibaleCanFDProtocol;
        private string _selectTypeCAN;
        private bool _IsDiretionAutoTest;
        private bool _IsAggravateAutoTest;
        private string _selectSlaveData;
        public ObservableCollection<string> AdapterNames { get; set; }
        public ObservableCollection<string> mCommunicatePortNames { get; set; }
        public ObservableCollection<string> TargetHostList { get; set; }
        public ObservableCollection<string> NetCardsNames { get; set; }
        public ObservableCollection<string> mCanTypeList { get; set; }
        public ObservableCollection<string> mSlavesDataList { get; set; }
        /// <summary>
        /// Separate Visibility values for the default temperature panel and the ZJRX panel. Like
        /// the communication panels, both can be set independently.
        /// </summary>
        private Visibility _VisibaleTemperatureDefault;
        private Visibility _VisibaleTemperatureZJRX;
        private int _mIsDefaultTemperatureTest=1;
        private bool _IsHighTemperature;

        /// <summary>
        /// The private setter means only this class can assign the command, so it has to be created
        /// here before the view binds.
        /// </summary>
        public ICommand CheckBoxCheckedCommand { get; private set; }
        public CommandBase OpenImageCommand { get; set; }
        public CommandBase mDiscoveriDASCommand { get; set; }
        /// <summary>
        /// The setter raises notification even when the same instance is assigned again, since
        /// there is no equality check. Reassigning the same collection therefore forces bindings to
        /// reread it.
        /// </summary>
        public ObservableCollection<CommunicateScreenshotModel> ImageCollection
        {
            get
            {
                return _imageCollection;
            }
            set
            {
                _imageCollection = value;
                OnPropertyChanged(nameof(ImageCollection));
            }
        }
        public ObservableCollection<CommunicateScreenshotModel> ImageDiretion
        {
            get
            {
                return _imageDiretion;
            }
            set
            {
                _imageDiretion = value;
                OnPropertyChanged(nameof(ImageDiretion));
            }
        }
        public ObservableCollection<int> mIncreaseWeightIndexList { get; set; }
        public ObservableCollection<int> mTemperatureIndexList { get; set; }
        /// <summary>
        /// This backing store is itself a public auto-property. Assigning it directly skips the
        /// notification that mIncreaseWeightModelList raises, so the view keeps showing the old
        /// collection.
        /// </summary>
        public ObservableCollection<IncreaseWeightModel> _mIncreaseWeightModelList { get; set; }
        /// <summary>
        /// Replace the list through this property so that bound controls switch to the new
        /// collection.
        /// </summary>
        public ObservableCollection<IncreaseWeightModel> mIncreaseWeightModelList
        {
            get
            {
                return _mIncreaseWeightModelList;
            }
            set
            {
                _mIncreaseWeightModelList = value;
                OnPropertyChanged(nameof(mIncreaseWeightModelList));
            }
        }
        /// <summary>
        /// Int keys are unique. Assigning through the indexer overwrites an existing entry, while
        /// Add with an existing key throws.
        /// </summary>
        public Dictionary<int, IncreaseWeightConfigModel> mIncreaseWeightDataMap { get; set; }
        /// <summary>
        /// Each key maps to its own List of doubles, and a missing key's list must be created
        /// before values can be added. The indexer throws KeyNotFoundException for an absent key,
        /// whereas TryGetValue does not.
        /// </summary>
        public  Dictionary<string, List<double>> mTemperatureDataMap { get; set; }

        // 添加回调事件
        public event Action ResetDataSourceEvent;       
        /// <summary>
        /// These events carry no arguments and have no subscribers by default, so they must be
        /// raised with a null check. Subscribers run synchronously on the raising thread, so an
        /// event whose handlers touch the view must be raised on the UI thread.
        /// </summary>
        public event Action UpdateDataEvent;
      
    }
}
