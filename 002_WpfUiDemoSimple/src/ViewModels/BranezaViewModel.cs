/*
 * Runs an operator page for three servo axes. The constructor starts a background loop that wakes
 * every 200 ms: while disconnected it refreshes the adapter list, and while connected it
 * republishes the three working MotorInfo objects and relabels them. ConnectOrStop opens or closes
 * the controller handle using the IPv4 address mapped to the selected adapter. The connection flag
 * it sets gates the start and stop commands, which build one text line per axis from that axis's
 * target and speed. Incoming status data fill the working copies, and OnSetMenuLanguage turns each
 * axis's status enum and the connect caption into Chinese or English text.
 */
using cszmcaux;
using weldeTia;
using sriModernUI;
using sriModernUI.Presentation;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using Wpf.Ui.Demo.Simple.Common;
using Wpf.Ui.Demo.Simple.Models;
using Wpf.Ui.Demo.Simple.ViewModels;
using Wpf.Ui.Demo.Simple.Views.Control;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using Timer = System.Threading.Timer;

namespace Wpf.Ui.Demo.Simple.ViewModels;
/// <summary>
/// View model for the axis page; every bindable property raises PropertyChanged with its own name
/// so the view re-reads it, and the adapter choice and input value are written to the config file
/// as they change.
/// </summary>
public class BranezaViewModel : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;
    /// <summary>
    /// Setters in this class pass nameof explicitly, so CallerMemberName only matters for calls
    /// made with no argument.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string propertyName = null!)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Bound to the page's buttons; the constructor assigns all three with a CanExecute that always
    /// returns true, so enabling depends only on IsEnableRealTime and the connection checks inside
    /// each action.
    /// </summary>
    public CommandBaseClass? mConnectOrStopCommand { get; set; }
    public CommandBaseClass? mStartRealTimeCommand { get; set; }
    public CommandBaseClass? mStopRealTimeCommand { get; set; }
    /// <summary>
    /// Holds the descriptions of Ethernet and Wi-Fi adapters that have an IPv4 address;
    /// LoadNetworkAdapters runs on a background thread, so it changes this collection only through
    /// the dispatcher.
    /// </summary>
    public ObservableCollection<string> AdapterNames { get; set; } = new ObservableCollection<string>();
    public Dictionary<string, string> mnetCardsMap = new Dictionary<string, string>();
    /// <summary>
    /// Maps adapter description to its current IPv4 address; ConnectOrStop looks up the selected
    /// adapter here, and a missing or null key throws, which is caught there and shown as a
    /// connection failure.
    /// </summary>
    public Dictionary<string, string> mIpMap = new Dictionary<string, string>();

    /// <summary>
    /// True only after ZAux_OpenEth returned 0; the start and stop commands and the polling thread
    /// all branch on it.
    /// </summary>
    private bool mConnectFlag;
    /// <summary>
    /// Loop condition of OnWorkThreadFunction; StopRealTime clears it so that loop ends at its next
    /// check.
    /// </summary>
    private bool mRealTimeFlag;

    public IniParserHelper? mIniParserHelper;
    LanguageManager mLanguageManager;
    /// <summary>
    /// Each Tick calls StopRealTime, which stops this timer first, so a started timer fires at most
    /// once.
    /// </summary>
    private DispatcherTimer? mRealTimeTimer;
    private int mTcp_SERVER_PORT;
    /// <summary>
    /// Backing objects for Motor1–Motor3. ClearStatus and the polling loop assign the mMotorTemp
    /// objects to Motor1–Motor3, after which each Motor property and its working copy refer to the
    /// same object.
    /// </summary>
    private MotorInfo _motor1 = new MotorInfo(1);
    private MotorInfo _motor2 = new MotorInfo(2);
    private MotorInfo _motor3 = new MotorInfo(3);
   
    
    /// <summary>
    /// Working copies written by OnSOEMDataReceived and ClearStatus and published to the view
    /// through Motor1–Motor3.
    /// </summary>
    private MotorInfo mMotorTemp1 ;
    private MotorInfo mMotorTemp2 ;
    private MotorInfo mMotorTemp3 ;
    /// <summary>
    /// Controller handle filled by ZAux_OpenEth and passed back to ZAux_Close on disconnect.
    /// </summary>
    private IntPtr g_handle;

    /// <summary>
    /// Order matters here: the language manager is fetched before OnSetMenuLanguage uses it, and
    /// the config helper is set before ReadIniFile and before any setter that writes to it.
    /// ReadIniFile also runs before the polling thread starts, so the saved adapter is already
    /// selected when the first adapter scan checks whether it still exists.
    /// </summary>
    public BranezaViewModel()
    {
        // The working copies are the shown objects, so the targets and speeds that ReadIniFile loads
        // are still there after connecting.
        mMotorTemp1 = _motor1;
        mMotorTemp2 = _motor2;
        mMotorTemp3 = _motor3;
        IsEnableRealTime = true;
        // Shared helper owned by MainWindow; the SelectedBranezaAdapter and RealTimeBranezaInput
        // setters write through it, so it must be non-null before they are first assigned.
        mIniParserHelper = MainWindow.mIniParserHelper;

        mConnectFlag = false;
        mRealTimeFlag = false;
        mLanguageManager = AppearanceManager.Current.GetLanguageManager();
        // Sets the initial caption in the current language; OnSetMenuLanguage later converts it
        // only if it holds one of the four known captions.
        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
            ConnectText = "连接";
        else
            ConnectText = "Connect";
        OnSetMenuLanguage();

        // The handler re-runs OnSetMenuLanguage through the dispatcher, so both the caption and
        // the axis texts follow later language switches.
        mLanguageManager.OnChangeLanguage += OnChangeLanguage;

        mConnectOrStopCommand = new CommandBaseClass()
        {
            DoExecute = ConnectOrStop,
            DoCanExecute = (o) => true
        };

        mStartRealTimeCommand = new CommandBaseClass()
        {
            DoExecute = StartRealTime,
            DoCanExecute = (o) => true
        };

        mStopRealTimeCommand = new CommandBaseClass()
        {
            DoExecute = StopRealTime,
            DoCanExecute = (o) => true
        };

        mRealTimeTimer = new DispatcherTimer();
        mRealTimeTimer.Tick += RealTimeTimer_Tick;


        ReadIniFile();
        // Background thread, so its endless loop does not keep the process alive after the window
        // closes.
        Thread startTimerThread = new Thread(OnStartTimerThreadFunction);
        startTimerThread.IsBackground = true;
        startTimerThread.Start();

    }
    /// <summary>
    /// StopRealTime stops this timer before doing anything else, so the tick cannot repeat.
    /// </summary>
    void RealTimeTimer_Tick(object sender, EventArgs e)
    {
        // 停止定时器
        StopRealTime(null);
    }
    /// <summary>
    /// Builds one command line per axis in the form "axis:63,target,speed" plus CRLF, as UTF-8
    /// bytes. For example, axis 1 with target 5000 and speed 1000 gives "1:63,5000,1000\r\n". When
    /// no controller is connected, it shows a localized error dialog instead.
    /// </summary>
    private void StartRealTime(object o)
    {
        if (mConnectFlag)
        {

            ushort pos2 = 63;
            // Runs for axes 1, 2 and 3 only, so the default branch of the switch is never taken.
            for(int i = 1;i<4;i++)
            {
                string cmd = i.ToString() + ":" + pos2.ToString() + ",";
                switch (i)
                {
                    case 1:
                        cmd = cmd + Motor1.Targetlocation.ToString() + ","
                       + Motor1.Runningspeed.ToString();
                        break;
                    case 2:
                        cmd = cmd + Motor2.Targetlocation.ToString() + ","
                       + Motor2.Runningspeed.ToString();
                        break;
                    case 3:
                        cmd = cmd + Motor3.Targetlocation.ToString() + ","
                       + Motor3.Runningspeed.ToString();
                        break;
                    default:
                        break;
                }
                // CRLF ends each command line.
                cmd += "\r\n";
                byte[]  sendMsg= Encoding.UTF8.GetBytes(cmd);

            }

            // The early return is what keeps the error dialog below from showing when connected.
            return;
        }
        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
        {
            new MessageBoxDialog("错误", "请先连接设备").ShowDialog();
        }
        else
        {
            new MessageBoxDialog("Error", "Please connect the device first").ShowDialog();
        }
        
    }
    /// <summary>
    /// Stops the timer in every case, even when disconnected. When connected, it clears
    /// mRealTimeFlag, waits briefly, then builds "axis:59,0,0" plus CRLF for each of the three axes
    /// and re-enables the real-time control.
    /// </summary>
    private void StopRealTime(object o)
    {
        mRealTimeTimer.Stop();
        if (mConnectFlag)
        {
            mRealTimeFlag = false;
            // Each pass of OnWorkThreadFunction ends with a 1000 µs delay, so this 5 ms pause on
            // the calling thread spans several passes, giving the loop time to see the cleared
            // flag.
            Thread.Sleep(5);
            ushort pos2 = 59;
            for (int i = 1; i < 4; i++)
            {
                string cmd = i.ToString() + ":" + pos2.ToString() + ",";
                // The stop command carries zero for both the target and the speed fields, e.g.
                // "2:59,0,0\r\n" for axis 2.
                cmd = cmd + "0" + ","
               + "0";
                cmd += "\r\n";
                byte[] sendMsg = Encoding.UTF8.GetBytes(cmd);
                // Set on every pass of the loop; the setter raises PropertyChanged only the first
                // time, when the value actually changes.
                IsEnableRealTime = true;

            }

            return;
        }

        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
        {
            new MessageBoxDialog("错误", "请先连接设备").ShowDialog();
        }
        else
        {
            new MessageBoxDialog("Error", "Please connect the device first").ShowDialog();
        }
    }
    /// <summary>
    /// Turns one status record into display values and stores them in the working copy picked by
    /// SlaveId. Ids other than 1–3 are ignored, and the result is always true. The view sees the
    /// new values when the polling loop next republishes the copies, at most about 200 ms later.
    /// </summary>
    private bool OnSOEMDataReceived(MotorInfoData data)
    {
        string statusValue = "";
        // Codes 0, 1, 2, 3, 4 and 8 get their own names; 16 and every unlisted code, such as 5 or
        // 9, both become "ERROR".
        switch (data.Status)
        {
            case 0:
                statusValue = "NONE";
                break;
            case 1:
                statusValue = "INIT";
                break;
            case 2:
                statusValue = "PreOP";
                break;
            case 3:
                statusValue = "BOOT";
                break;
            case 4:
                statusValue = "SAFE_OP";
                break;
            case 8:
                statusValue = "OP";
                break;
            case 16:
                statusValue = "ERROR";
                break;
            default:
                statusValue = "ERROR";
                break;
        }
        switch (data.SlaveId)
        {
            case 1:
                {
                    mMotorTemp1.CommunicationStatus = statusValue;
                    mMotorTemp1.Statusword = data.Statusword;
                    // The enum is derived from the statusword here, but it is only turned into
                    // text later by OnSetMenuLanguage.
                    mMotorTemp1.MotorStatusEnum = MotorStatusExtensions.GetStatus(data.Statusword);
                    mMotorTemp1.PositionFeedback = data.PositionActualValue.ToString();
                    mMotorTemp1.PositionActualValue = data.PositionActualValue;
                    // X4 gives at least four uppercase hex digits, so 255 becomes "0x00FF".
                    mMotorTemp1.ErrorCode = "0x" + data.ErrorCode.ToString("X4");
                }
                break;
            case 2:
                {
                    mMotorTemp2.CommunicationStatus = statusValue;
                    mMotorTemp2.Statusword = data.Statusword;
                    mMotorTemp2.MotorStatusEnum = MotorStatusExtensions.GetStatus(data.Statusword);
                    mMotorTemp2.PositionFeedback = data.PositionActualValue.ToString();
                    mMotorTemp2.PositionActualValue = data.PositionActualValue;
                    mMotorTemp2.ErrorCode = "0x" + data.ErrorCode.ToString("X4");
                }
                break;
            case 3:
                {
                    mMotorTemp3.CommunicationStatus = statusValue;
                    mMotorTemp3.Statusword = data.Statusword;
                    mMotorTemp3.MotorStatusEnum = MotorStatusExtensions.GetStatus(data.Statusword);
                    mMotorTemp3.PositionFeedback = data.PositionActualValue.ToString();
                    mMotorTemp3.PositionActualValue = data.PositionActualValue;
                    mMotorTemp3.ErrorCode = "0x" + data.ErrorCode.ToString("X4");
                }
                break;
            default:
                break;
        }
       
        return true;
    } 
    /// <summary>
    /// Repeats while mRealTimeFlag is true. For each axis whose statusword has bit 10 (value 1024)
    /// set, it builds a move command whose sign depends on the current position. A positive
    /// position gets a negative target and any other position a positive one. For example, with
    /// target 5000 and speed 1000, position 1200 gives "1:63,-5000,1000\r\n", while position 0 or
    /// -300 gives "1:63,5000,1000\r\n".
    /// </summary>
    void OnWorkThreadFunction()
    {
        while (mRealTimeFlag)
        {
            // Tests bit 10 of the statusword; any statusword with that bit clear skips this axis
            // for the pass.
            bool bMotorStatus1 = (mMotorTemp1.Statusword & 1024) != 0;
            int nStatus1 = mMotorTemp1.Statusword;
            if (bMotorStatus1 && bMotorStatus1)
            {
                // Zero counts as not positive, so an axis sitting at 0 takes the positive target.
                if (mMotorTemp1.PositionActualValue > 0)
                {
                    ushort pos2 = 63;
                    string interpolation_movement_single = "1:" + pos2.ToString() + ",";
                    // Math.Abs followed by negation forces a negative value whatever sign the
                    // configured target has, e.g. both 5000 and -5000 become -5000.
                    interpolation_movement_single = interpolation_movement_single + (Math.Abs(Motor1.Targetlocation) * -1).ToString() + ","
                      + Motor1.Runningspeed.ToString();
                    interpolation_movement_single += "\r\n";

                    byte[] msg = Encoding.UTF8.GetBytes(interpolation_movement_single);
                }
                else
                {
                    ushort pos2 = 63;
                    string interpolation_movement_single = "1:" + pos2.ToString() + ",";
                    interpolation_movement_single = interpolation_movement_single + Math.Abs(Motor1.Targetlocation).ToString() + ","
                      + Math.Abs(Motor1.Runningspeed).ToString();
                    interpolation_movement_single += "\r\n";
                    byte[] msg = Encoding.UTF8.GetBytes(interpolation_movement_single);
                }
            }

            bool bMotorStatus2 = (mMotorTemp2.Statusword & 1024) != 0;
            int nStatus2 = mMotorTemp2.Statusword;
            if (bMotorStatus2 && bMotorStatus2)
            {
                if (mMotorTemp2.PositionActualValue > 0)
                {
                    ushort pos2 = 63;
                    string interpolation_movement_single = "2:" + pos2.ToString() + ",";
                    interpolation_movement_single = interpolation_movement_single + (Math.Abs(Motor2.Targetlocation) * -1).ToString() + ","
                      + Motor2.Runningspeed.ToString();
                    interpolation_movement_single += "\r\n";

                    byte[] msg = Encoding.UTF8.GetBytes(interpolation_movement_single);
                }
                else
                {
                    ushort pos2 = 63;
                    string interpolation_movement_single = "2:" + pos2.ToString() + ",";
                    interpolation_movement_single = interpolation_movement_single + Math.Abs(Motor2.Targetlocation).ToString() + ","
                      + Motor2.Runningspeed.ToString();
                    interpolation_movement_single += "\r\n";
                    byte[] msg = Encoding.UTF8.GetBytes(interpolation_movement_single);
                }
            }

            bool bMotorStatus3 = (mMotorTemp3.Statusword & 1024) != 0;
            int nStatus3 = mMotorTemp3.Statusword;
            if (bMotorStatus3 && bMotorStatus3)
            {
                if (mMotorTemp3.PositionActualValue > 0)
                {
                    ushort pos2 = 63;
                    string interpolation_movement_single = "3:" + pos2.ToString() + ",";
                    interpolation_movement_single = interpolation_movement_single + (Math.Abs(Motor3.Targetlocation) * -1).ToString() + ","
                      + Motor3.Runningspeed.ToString();
                    interpolation_movement_single += "\r\n";

                    byte[] msg = Encoding.UTF8.GetBytes(interpolation_movement_single);
                }
                else
                {
                    ushort pos2 = 63;
                    string interpolation_movement_single = "3:" + pos2.ToString() + ",";
                    interpolation_movement_single = interpolation_movement_single + Math.Abs(Motor3.Targetlocation).ToString() + ","
                      + Motor3.Runningspeed.ToString();
                    interpolation_movement_single += "\r\n";
                    byte[] msg = Encoding.UTF8.GetBytes(interpolation_movement_single);
                }
            }

            // Pauses about 1000 µs between passes, which bounds how quickly the loop reacts to a
            // cleared mRealTimeFlag.
            MicrosecondDelay.DelayMicroseconds(1000);
        }
    }
    private void OnStartTcpServerThreadFunction()
    {
        

    }
    /// <summary>
    /// Scans the PC's Ethernet and Wi-Fi adapters for IPv4 addresses and diffs them against
    /// AdapterNames. It removes adapters that vanished, adds new ones, refreshes the addresses of
    /// the rest, and then keeps the selection valid. Any exception is swallowed, so a failed scan
    /// leaves the list as it was and the next poll, 200 ms later, tries again.
    /// </summary>
    private void LoadNetworkAdapters()
    {
        try
        {
            List<string> adapterIps = new List<string>();
            Dictionary<string, string> currentIps = new Dictionary<string, string>();
            var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces()
             .Where(n => n.NetworkInterfaceType == NetworkInterfaceType.Ethernet || n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211);

            foreach (var nic in networkInterfaces)
            {
                var ipProperties = nic.GetIPProperties();

                foreach (var unicastIpInfo in ipProperties.UnicastAddresses)
                {
                    // An adapter with several IPv4 addresses is listed once per address in
                    // adapterIps, and its last address overwrites the others in currentIps.
                    if (unicastIpInfo.Address.AddressFamily == AddressFamily.InterNetwork) // IPv4
                    {
                        adapterIps.Add(nic.Description);
                        currentIps[nic.Description] = unicastIpInfo.Address.ToString();
                    }
                }
            }

            // ToList takes a snapshot before the loop, because the loop removes items from
            // AdapterNames.
            var removeElems = AdapterNames.Except(adapterIps).ToList();

            foreach (var adapter in removeElems)
            {
                // The collection is bound to the view, so changes are made on the UI thread;
                // Invoke waits, so the removal is done before the next step runs.
                Application.Current?.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    AdapterNames.Remove(adapter);
                }));
                mIpMap.Remove(adapter);
            }
            // Except yields each description once, so an adapter with two IPv4 addresses is still
            // added only once.
            var addElems = adapterIps.Except(AdapterNames);

            foreach (var adapter in addElems)
            {
                Application.Current?.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    AdapterNames.Add(adapter);
                }));
                // Every added description came from the same scan as currentIps, so this lookup
                // always finds a key.
                mIpMap[adapter] = currentIps[adapter];
            }

            // Refreshes the address of adapters that stayed present, so an address change on the
            // same adapter reaches ConnectOrStop.
            foreach (var pair in mIpMap)
            {
                mIpMap[pair.Key] = currentIps[pair.Key];
            }
            // Falls back to the first adapter when the saved one is gone, e.g. saved "X" with a
            // list of ["A","B"] selects "A". Through the setter, that choice is also written to
            // the config file. An empty list clears the selection instead.
            if (!AdapterNames.Contains(SelectedBranezaAdapter) && AdapterNames.Count() > 0)
            {
                Application.Current?.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    SelectedBranezaAdapter = AdapterNames[0];
                }));
            }
            else if (AdapterNames.Count() == 0 && !string.IsNullOrEmpty(SelectedBranezaAdapter))
            {
                Application.Current?.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    SelectedBranezaAdapter = "";
                }));
            }


        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Tries startPort, startPort+1 and onward, for at most maxAttempts ports, and returns the
    /// first one IsTcpPortAvailable accepts, or -1. For example, starting at 65530 with the default
    /// 100 attempts checks only 65530–65535 before the range check stops the loop and -1 is
    /// returned.
    /// </summary>
    public int FindNextAvailableUdpPort(int startPort, int maxAttempts = 100)
    {
        for (int i = 0; i < maxAttempts; i++)
        {
            int port = startPort + i;
            if (port > 65535) break; // 端口号不能超过65535

            if (IsTcpPortAvailable(port))
            {
                return port; // 找到可用端口
            }
        }
        return -1; // 未找到可用端口
    }
    /// <summary>
    /// Returns false outside 1–65535, and false when any active TCP listener on any local address
    /// uses the port. Other socket kinds are not checked, and the answer is only a snapshot that
    /// can change right after it is taken.
    /// </summary>
    public bool IsTcpPortAvailable(int port)
    {
        if (port < 1 || port > 65535)
            return false; // 无效端口

        // 检查 TCP 是否已占用
        IPGlobalProperties ipProps = IPGlobalProperties.GetIPGlobalProperties();
        foreach (IPEndPoint endpoint in ipProps.GetActiveTcpListeners())
        {
            if (endpoint.Port == port)
                return false; // 该端口已被占用
        }

        return true;
    }

    /// <summary>
    /// Blanks the displayed status fields of all three working copies and sets their enum to
    /// Unknown, leaving Statusword and PositionActualValue as they were. It then publishes the
    /// copies as Motor1–Motor3 so the bindings refresh, and relabels, which turns Unknown into an
    /// empty status text.
    /// </summary>
    public void ClearStatus()
    {
        mMotorTemp1.ErrorCode = "";
        mMotorTemp1.MotorStatusEnum = MotorStatus.Unknown;
        mMotorTemp1.Operatingstatus = "";
        mMotorTemp1.CommunicationStatus = "";
        mMotorTemp1.PositionFeedback = "";

        mMotorTemp2.ErrorCode = "";
        mMotorTemp2.MotorStatusEnum = MotorStatus.Unknown;
        mMotorTemp2.Operatingstatus = "";
        mMotorTemp2.CommunicationStatus = "";
        mMotorTemp2.PositionFeedback = "";

        mMotorTemp3.ErrorCode = "";
        mMotorTemp3.MotorStatusEnum = MotorStatus.Unknown;
        mMotorTemp3.Operatingstatus = "";
        mMotorTemp3.CommunicationStatus = "";
        mMotorTemp3.PositionFeedback = "";

        Motor1 = mMotorTemp1;
        Motor2 = mMotorTemp2;
        Motor3 = mMotorTemp3;

        OnSetMenuLanguage();
    }
    /// <summary>
    /// Toggles the connection. Disconnecting closes the handle, resets the caption and clears
    /// mConnectFlag. Connecting first clears the displayed status so values from the previous
    /// session are not shown, then opens the controller at the address mapped to the selected
    /// adapter. Only a return code of 0 counts as success and sets the flag; any other code or an
    /// exception leaves the flag false and shows a localized dialog.
    /// </summary>
    private void ConnectOrStop(object o)
    {
        if (mConnectFlag)
        {
            zmcaux.ZAux_Close(g_handle);
            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
            {
                ConnectText = "连接";
            }
            else
            {
                ConnectText = "Connect";
            }
            mConnectFlag = false;
        }
        else
        {
            // Runs before the attempt, so the status is blank even when the connection fails.
            ClearStatus();
            try
            {
                // Indexing throws when no adapter is selected or its entry is missing from mIpMap;
                // the catch below reports that like any other failure.
                if (zmcaux.ZAux_OpenEth(mIpMap[SelectedBranezaAdapter],out g_handle ) != 0)
                {
                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                    {
                        new MessageBoxDialog("错误", "控制器连接失败").ShowDialog();
                    }
                    else
                    {
                        new MessageBoxDialog("Error", "Controller connection failed").ShowDialog();
                    }
                }
                else
                {
                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                    {
                        ConnectText = "断开";
                    }
                    else
                    {
                        ConnectText = "Disconnect";
                    }
                    mConnectFlag = true;
                }
            }
            catch (Exception ex)
            {
                // Appends the exception message so the dialog tells a lookup failure apart from a
                // refused connection.
                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                {
                    new MessageBoxDialog("错误", "控制器连接失败, error:"+ex.Message).ShowDialog();
                }
                else
                {
                    new MessageBoxDialog("Error", "Controller connection failed, error:" + ex.Message).ShowDialog();
                }
            }
            
        }
    }
    /// <summary>
    /// Loads the saved settings, falling back to 5000 for each target and 1000 for each speed. The
    /// target and speed keys carry the axis number, as MotorInfo writes them. The two setters used
    /// here write their values straight back to the file.
    /// </summary>
    public void ReadIniFile()
    {
        SelectedBranezaAdapter = mIniParserHelper.ReadString("Config", "SelectedBranezaAdapter", "");
        RealTimeBranezaInput = mIniParserHelper.ReadInt("Config", "RealTimeBranezaInput", 0);

        Motor1.Targetlocation = mIniParserHelper.ReadInt("Config", "Targetlocation1", 5000);
        Motor1.Runningspeed = mIniParserHelper.ReadInt("Config", "Runningspeed1", 1000);
        Motor2.Targetlocation = mIniParserHelper.ReadInt("Config", "Targetlocation2", 5000);
        Motor2.Runningspeed = mIniParserHelper.ReadInt("Config", "Runningspeed2", 1000);
        Motor3.Targetlocation = mIniParserHelper.ReadInt("Config", "Targetlocation3", 5000);
        Motor3.Runningspeed = mIniParserHelper.ReadInt("Config", "Runningspeed3", 1000);
    }

    /// <summary>
    /// Converts the caption only when it holds one of the known captions, then maps each axis's
    /// status enum to text in the current language. An enum value with no case leaves that axis's
    /// text unchanged. It always returns true.
    /// </summary>
    public bool OnSetMenuLanguage()
    {
        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
        {
            if (ConnectText == "Connect")
                ConnectText = "连接";
            else if (ConnectText == "Disconnect")
                ConnectText = "断开";
            // The three switches are identical except for the axis; a new MotorStatus value needs
            // a case in all six switches to get a label.
            switch (Motor1.MotorStatusEnum)
            {
                case MotorStatus.Unknown:
                    Motor1.Operatingstatus = "";
                    break;
                case MotorStatus.NotReadyToSwitchOn:
                    Motor1.Operatingstatus = "未准备好";
                    break;
                case MotorStatus.SwitchOnDisabled:
                    Motor1.Operatingstatus = "启动失效";
                    break;
                case MotorStatus.ReadyToSwitchOn:
                    Motor1.Operatingstatus = "准备好";
                    break;
                case MotorStatus.SwitchedOn:
                    Motor1.Operatingstatus = "启动";
                    break;
                case MotorStatus.OperationEnabled:
                    Motor1.Operatingstatus = "操作使能";
                    break;
                case MotorStatus.QuickStopActive:
                    Motor1.Operatingstatus = "快速停机有效";
                    break;
                case MotorStatus.FaultReactionActive:
                    Motor1.Operatingstatus = "快故障反应有效速停机有效";
                    break;
                case MotorStatus.Fault:
                    Motor1.Operatingstatus = "故障";
                    break;
            }
                switch (Motor2.MotorStatusEnum)
            {
                case MotorStatus.Unknown:
                    Motor2.Operatingstatus = "";
                    break;
                case MotorStatus.NotReadyToSwitchOn:
                    Motor2.Operatingstatus = "未准备好";
                    break;
                case MotorStatus.SwitchOnDisabled:
                    Motor2.Operatingstatus = "启动失效";
                    break;
                case MotorStatus.ReadyToSwitchOn:
                    Motor2.Operatingstatus = "准备好";
                    break;
                case MotorStatus.SwitchedOn:
                    Motor2.Operatingstatus = "启动";
                    break;
                case MotorStatus.OperationEnabled:
                    Motor2.Operatingstatus = "操作使能";
                    break;
                case MotorStatus.QuickStopActive:
                    Motor2.Operatingstatus = "快速停机有效";
                    break;
                case MotorStatus.FaultReactionActive:
                    Motor2.Operatingstatus = "快故障反应有效速停机有效";
                    break;
                case MotorStatus.Fault:
                    Motor2.Operatingstatus = "故障";
                    break;
            }

            switch (Motor3.MotorStatusEnum)
            {
                case MotorStatus.Unknown:
                    Motor3.Operatingstatus = "";
                    break;
                case MotorStatus.NotReadyToSwitchOn:
                    Motor3.Operatingstatus = "未准备好";
                    break;
                case MotorStatus.SwitchOnDisabled:
                    Motor3.Operatingstatus = "启动失效";
                    break;
                case MotorStatus.ReadyToSwitchOn:
                    Motor3.Operatingstatus = "准备好";
                    break;
                case MotorStatus.SwitchedOn:
                    Motor3.Operatingstatus = "启动";
                    break;
                case MotorStatus.OperationEnabled:
                    Motor3.Operatingstatus = "操作使能";
                    break;
                case MotorStatus.QuickStopActive:
                    Motor3.Operatingstatus = "快速停机有效";
                    break;
                case MotorStatus.FaultReactionActive:
                    Motor3.Operatingstatus = "快故障反应有效速停机有效";
                    break;
                case MotorStatus.Fault:
                    Motor3.Operatingstatus = "故障";
                    break;
            }
        }
        else
        {
            // Mirror of the Chinese branch: the caption is swapped only if it holds a Chinese
            // caption, and each enum gets its English label.
            if (ConnectText == "连接")
                ConnectText = "Connect";
            else if (ConnectText == "断开")
                ConnectText = "Disconnect";
            switch (Motor1.MotorStatusEnum)    
            {
                case MotorStatus.Unknown:
                    Motor1.Operatingstatus = ""; 
                    break;
                case MotorStatus.NotReadyToSwitchOn:
                    Motor1.Operatingstatus = "Not Ready to Switch on";
                    break;
                case MotorStatus.SwitchOnDisabled:
                    Motor1.Operatingstatus = "Switch on Disabled";
                    break;
                case MotorStatus.ReadyToSwitchOn:
                    Motor1.Operatingstatus = "Ready to Switch on";
                    break;
                case MotorStatus.SwitchedOn:
                    Motor1.Operatingstatus = "Switched on";
                    break;
                case MotorStatus.OperationEnabled:
                    Motor1.Operatingstatus = "Operation Enabled";
                    break;
                case MotorStatus.QuickStopActive:
                    Motor1.Operatingstatus = "Quick Stop Active";
                    break;
                case MotorStatus.FaultReactionActive:
                    Motor1.Operatingstatus = "Fault Reaction Active";
                    break;
                case MotorStatus.Fault:
                    Motor1.Operatingstatus = "Fault"; 
                    break;
            }
            switch (Motor2.MotorStatusEnum)
            {
                case MotorStatus.Unknown:
                    Motor2.Operatingstatus = "";
                    break;
                case MotorStatus.NotReadyToSwitchOn:
                    Motor2.Operatingstatus = "Not Ready to Switch on";
                    break;
                case MotorStatus.SwitchOnDisabled:
                    Motor2.Operatingstatus = "Switch on Disabled";
                    break;
                case MotorStatus.ReadyToSwitchOn:
                    Motor2.Operatingstatus = "Ready to Switch on";
                    break;
                case MotorStatus.SwitchedOn:
                    Motor2.Operatingstatus = "Switched on";
                    break;
                case MotorStatus.OperationEnabled:
                    Motor2.Operatingstatus = "Operation Enabled";
                    break;
                case MotorStatus.QuickStopActive:
                    Motor2.Operatingstatus = "Quick Stop Active";
                    break;
                case MotorStatus.FaultReactionActive:
                    Motor2.Operatingstatus = "Fault Reaction Active";
                    break;
                case MotorStatus.Fault:
                    Motor2.Operatingstatus = "Fault";
                    break;
            }

            switch (Motor3.MotorStatusEnum)
            {
                case MotorStatus.Unknown:
                    Motor3.Operatingstatus = "";
                    break;
                case MotorStatus.NotReadyToSwitchOn:
                    Motor3.Operatingstatus = "Not Ready to Switch on";
                    break;
                case MotorStatus.SwitchOnDisabled:
                    Motor3.Operatingstatus = "Switch on Disabled";
                    break;
                case MotorStatus.ReadyToSwitchOn:
                    Motor3.Operatingstatus = "Ready to Switch on";
                    break;
                case MotorStatus.SwitchedOn:
                    Motor3.Operatingstatus = "Switched on";
                    break;
                case MotorStatus.OperationEnabled:
                    Motor3.Operatingstatus = "Operation Enabled";
                    break;
                case MotorStatus.QuickStopActive:
                    Motor3.Operatingstatus = "Quick Stop Active";
                    break;
                case MotorStatus.FaultReactionActive:
                    Motor3.Operatingstatus = "Fault Reaction Active";
                    break;
                case MotorStatus.Fault:
                    Motor3.Operatingstatus = "Fault";
                    break;
            }
        }

        return true;
    }

    /// <summary>
    /// Invoke is synchronous, so the relabeling is done before this returns. When
    /// Application.Current is null, nothing is relabeled and it still returns true.
    /// </summary>
    public bool OnChangeLanguage(SYSTEM_LANGUAGE language)
    {
        Application.Current?.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
        {
            OnSetMenuLanguage();
        }));
        return true;
    }


    /// <summary>
    /// Wakes every 200 ms and does nothing while MainWindow.G_PageIndex is 3. When connected, it
    /// republishes the working copies as Motor1–Motor3 and relabels them. The setters raise
    /// PropertyChanged even for the same object, which makes the bindings re-read the changed
    /// fields. When disconnected, it rescans the adapters instead. The loop never exits.
    /// </summary>
    private void OnStartTimerThreadFunction()
    {
        while (true)
        {
            Thread.Sleep(200);
            if (MainWindow.G_PageIndex != 3)
            {
                if (mConnectFlag)
                {
                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                    {
                        Motor1 = mMotorTemp1;
                        Motor2 = mMotorTemp2;
                        Motor3 = mMotorTemp3;
                        OnSetMenuLanguage();
                    }));
                }
                else
                {
                    LoadNetworkAdapters();
                }
            }
        }
    }

    /// <summary>
    /// A changed value is written to the config file at once and then announced; assigning the same
    /// value writes nothing.
    /// </summary>
    public string SelectedBranezaAdapter
    {
        get => _SelectedBranezaAdapter;
        set
        {
            if (_SelectedBranezaAdapter != value)
            {
                _SelectedBranezaAdapter = value;
                mIniParserHelper.WriteString("Config", "SelectedBranezaAdapter", _SelectedBranezaAdapter);
                OnPropertyChanged(nameof(SelectedBranezaAdapter));
            }
        }
    }
    /// <summary>
    /// Raises PropertyChanged only on an actual change, so repeated relabeling passes with the same
    /// caption cause no view updates.
    /// </summary>
    public string ConnectText
    {
        get => _ConnectText;
        set
        {
            if (ConnectText != value)
            {
                _ConnectText = value;
                OnPropertyChanged(nameof(ConnectText));
            }
        }
    }
    /// <summary>
    /// Raises PropertyChanged on every assignment, even of the same object, which is what lets the
    /// polling loop refresh the view.
    /// </summary>
    public MotorInfo Motor1
    {
        get => _motor1;
        set
        {
            _motor1 = value;
            OnPropertyChanged(nameof(Motor1));
        }
    }
    public MotorInfo Motor2
    {
        get => _motor2;
        set
        {
            _motor2 = value;
            OnPropertyChanged(nameof(Motor2));
        }
    }
    public MotorInfo Motor3
    {
        get => _motor3;
        set
        {
            _motor3 = value;
            OnPropertyChanged(nameof(Motor3));
        }
    }
    private string _SelectedBranezaAdapter;
    private string _ConnectText;


    /// <summary>
    /// Writes to the config file on every assignment, including ReadIniFile's load and repeats of
    /// the same value.
    /// </summary>
    public int RealTimeBranezaInput
    {
        get => _RealTimeBranezaInput;
        set
        {
            _RealTimeBranezaInput = value;
            mIniParserHelper.WriteInt("Config", "RealTimeBranezaInput", _RealTimeBranezaInput);
            OnPropertyChanged(nameof(RealTimeBranezaInput));
        }
    }
    private int _RealTimeBranezaInput;
    /// <summary>
    /// Raises PropertyChanged only when the value changes.
    /// </summary>
    public bool IsEnableRealTime
    {
        get => _IsEnableRealTime;
        set
        {
            if (IsEnableRealTime != value)
            {
                _IsEnableRealTime = value;
                OnPropertyChanged(nameof(IsEnableRealTime));
            }
        }
    }
    private bool _IsEnableRealTime;
}
