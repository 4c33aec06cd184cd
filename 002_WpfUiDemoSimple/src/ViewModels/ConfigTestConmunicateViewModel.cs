/*
 * Backs a settings page that lists serial ports, wired network cards and IPv4-capable adapters,
 * and loads and saves the station's test communication settings through a shared INI helper. The
 * constructor reads every INI value into static G_ fields. Init copies those statics into the
 * bindable properties and then rescans hardware, which may replace saved selections that no longer
 * exist. SaveData copies the properties back into the statics and writes them to the INI file. The
 * discovery command looks up the selected adapter's IPv4 address in mIpMap, runs a device search
 * dialog and stores the hosts it finds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using Wpf.Ui.Demo.Simple.Common;
using gallaRo;
using telnoDex;
using renroNo;

namespace Wpf.Ui.Demo.Simple.ViewModels
{
    /// <summary>
    /// Exposes bindable properties that each raise PropertyChanged by name, so their string names
    /// must match the property names exactly.
    /// </summary>
    public class ConfigTestConmunicateViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for one property; the null check makes it a no-op when nothing is
        /// bound.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Serial port names, kept in sync in place by RefreshPortList so bound controls keep the
        /// same collection instance.
        /// </summary>
        public ObservableCollection<String> mPortNames { get; set; }

        /// <summary>
        /// Descriptions of wired Ethernet interfaces; LoadNetworkCards keeps it in step with the
        /// keys of mnetCardsMap.
        /// </summary>
        public ObservableCollection<String> NetCardsNames { get; set; }

        /// <summary>
        /// Descriptions of Ethernet and Wi-Fi interfaces that have an IPv4 address;
        /// LoadNetworkAdapters keeps it in step with the keys of mIpMap.
        /// </summary>
        public ObservableCollection<String> AdapterNames { get; set; }

        /// <summary>
        /// Hosts found by the last discovery run; it is cleared at the start of every run.
        /// </summary>
        public ObservableCollection<String> TargetHostList { get; set; }

        /// <summary>
        /// Runs DiscoveriDAS, wired up in the constructor.
        /// </summary>
        public CommandBaseClass mDiscoveriDASCommand { get; set; }

        public ObservableCollection<String> mCanTypeList { get; set; }

        /// <summary>
        /// Taken from MainWindow's static helper, so that helper must already exist before this
        /// view model is built.
        /// </summary>
        public IniParserHelper mIniParserHelper;

        // 使用Dictionary存储网卡名字和网卡号的映射关系
        public Dictionary<string, string> mnetCardsMap = new Dictionary<string, string>();
        // 使用Dictionary存储网卡名字和IP的映射关系
        public Dictionary<string, string> mIpMap = new Dictionary<string, string>();

        public ConfigTestConmunicateViewModel()
        {
            mPortNames = new ObservableCollection<String>();
            // The default CAN type read in ReadIniFile is the first entry here.
            mCanTypeList = new ObservableCollection<String>() {"USBCANFD_200U", "USBCAN_2E_U" };
            NetCardsNames = new ObservableCollection<String>();
            AdapterNames = new ObservableCollection<String>();
            TargetHostList = new ObservableCollection<String>();
            // Must be assigned before ReadIniFile runs on the last line, because every read goes
            // through this helper.
            mIniParserHelper = MainWindow.mIniParserHelper;
            mDiscoveriDASCommand = new CommandBaseClass();
            mDiscoveriDASCommand.DoExecute = DiscoveriDAS;
            // Always enabled, so discovery can start with no adapter selected; see the lookup in
            // DiscoveriDAS.
            mDiscoveriDASCommand.DoCanExecute = o => { return true; };
            ReadIniFile();
        }

        /// <summary>
        /// Fills only the static G_ fields, not the bound properties, so nothing on screen changes
        /// until Init copies them across. Each read falls back to the default shown when the key is
        /// missing.
        /// </summary>
        public void ReadIniFile()
        {
            G_selectedSerialportCOM = mIniParserHelper.ReadString("TestConfig", "SelectedSerialportCOM", "");
            G_selected485COM = mIniParserHelper.ReadString("TestConfig", "Selected485COM", "");
            G_selectedNetworkCard = mIniParserHelper.ReadString("TestConfig", "SelectedNetworkCard", "");
            // Frame ids are kept as text, such as "0x80", and are not parsed or checked here.
            G_SendframeID = mIniParserHelper.ReadString("TestConfig", "SendframeID","0x80");                
            G_FxFyframeID = mIniParserHelper.ReadString("TestConfig", "FxFyframeID","0x291"); 
            G_FzMxframeID = mIniParserHelper.ReadString("TestConfig", "FzMxframeID", "0x292");
            G_MyMzframeID = mIniParserHelper.ReadString("TestConfig", "MyMzframeID","0x293");  
            G_selectedAdapter = mIniParserHelper.ReadString("TestConfig", "SelectedAdapter", "");
            G_selectedIp = mIniParserHelper.ReadString("TestConfig", "SelectedIp", "");
            G_SelectTypeCAN = mIniParserHelper.ReadString("TestConfig", "SelectTypeCAN", "USBCANFD_200U");
            G_TestSensorNum = mIniParserHelper.ReadInt("TestConfig", "TestSensorNum", 1);
            G_selectedCylinderCOM = mIniParserHelper.ReadString("TestConfig", "SelectedCylinderCOM", "");
            G_TemperatureCOM = mIniParserHelper.ReadString("TestConfig", "SelectedTemperatureCOM", "");
            G_IsAutoConfigParams = mIniParserHelper.ReadBool("TestConfig", "IsAutoConfigParams", true);
            G_TestAver = mIniParserHelper.ReadInt("TestConfig", "TestAver", 1);
        }

        /// <summary>
        /// Opens the discovery dialog on the selected adapter's address and, on success, replaces
        /// the host list and selection with every host found, selecting the first, and writes the
        /// joined list to the INI file. A cancelled dialog or an unknown adapter changes nothing.
        /// </summary>
        private void DiscoveriDAS(object o)
        {
            string tempip = "";
            // The lookup needs SelectedAdapter to be a key in mIpMap; LoadNetworkAdapters makes
            // that hold whenever at least one adapter exists, and an empty or unknown name ends
            // the run without opening the dialog.
            string adapterIp;
            if (SelectedAdapter == null || !mIpMap.TryGetValue(SelectedAdapter, out adapterIp))
            {
                return;
            }
            var discoveriDASDialog = new Views.Control.DiscoveriDASDialog(adapterIp, 4008);
            if (discoveriDASDialog.ShowDialog().Value)
            {
                SelectedIp = "";
                TargetHostList.Clear();
                if (discoveriDASDialog.ExistIpList.Count() > 0)
                {
                    for (int i = 0; i < discoveriDASDialog.ExistIpList.Count(); i++)
                    {
                        TargetHostList.Add(discoveriDASDialog.ExistIpList[i]);
                        // Builds a slash-separated list: hosts A, B and C give "A/B/C", and one
                        // host gives just "A" with no separator.
                        tempip += discoveriDASDialog.ExistIpList[i];
                        if (i < discoveriDASDialog.ExistIpList.Count()-1)
                        {
                            tempip += "/";
                        }
                    }
                    // Takes the first found host as the selection.
                    SelectedIp = TargetHostList[0];                    
                }
                // A dialog that found nothing stores an empty string.
                mIniParserHelper.WriteString("Config", "TargetIpList", tempip);
            }
        }

        /// <summary>
        /// Meant to run after ReadIniFile has filled the statics; otherwise every property gets a
        /// default value.
        /// </summary>
        public void Init()
        {
            SelectedSerialportCOM = G_selectedSerialportCOM;
            Selected485COM = G_selected485COM;
            SelectedCylinderCOM = G_selectedCylinderCOM;
            SelectedNetworkCard = G_selectedNetworkCard;       
            SendframeID = G_SendframeID;                       
            FxFyframeID = G_FxFyframeID;                        
            FzMxframeID = G_FzMxframeID;                       
            MyMzframeID = G_MyMzframeID;                       
            SelectedAdapter = G_selectedAdapter;
            SelectedIp = G_selectedIp;
            SelectTypeCAN = G_SelectTypeCAN;         
            TestSensorNum = G_TestSensorNum;        
            SelectedTemperatureCOM = G_TemperatureCOM;
            IsAutoConfigParams = G_IsAutoConfigParams;
            TestAver = G_TestAver;
            // The rescans come after the saved selections are restored so each one can test the
            // saved name against the hardware present now and replace it if missing.
            RefreshPortList();
            LoadNetworkCards();
            LoadNetworkAdapters();
        }

        /// <summary>
        /// Updates the statics first, then writes each value to the TestConfig section; a null
        /// string is written as empty text.
        /// </summary>
        public void SaveData()
        {
            G_selectedSerialportCOM = SelectedSerialportCOM;
            G_selected485COM = Selected485COM;
            G_selectedNetworkCard = SelectedNetworkCard;
            G_SendframeID = SendframeID;
            G_FxFyframeID = FxFyframeID;
            G_FzMxframeID = FzMxframeID;
            G_MyMzframeID = MyMzframeID;
            G_selectedAdapter = SelectedAdapter;
            G_selectedIp = SelectedIp;
            G_SelectTypeCAN = SelectTypeCAN;
            G_TestSensorNum = TestSensorNum;
            G_selectedCylinderCOM = SelectedCylinderCOM;
            G_TemperatureCOM = SelectedTemperatureCOM;
            G_IsAutoConfigParams = IsAutoConfigParams;
            G_TestAver = TestAver;
            mIniParserHelper.WriteString("TestConfig", "SelectedSerialportCOM", SelectedSerialportCOM ?? "");
            mIniParserHelper.WriteString("TestConfig", "Selected485COM",Selected485COM ?? "");
            mIniParserHelper.WriteString("TestConfig", "SelectedNetworkCard", SelectedNetworkCard ?? "");
            mIniParserHelper.WriteString("TestConfig", "SendframeID", _SendframeID ?? "");
            mIniParserHelper.WriteString("TestConfig", "FxFyframeID", FxFyframeID ?? "");
            mIniParserHelper.WriteString("TestConfig", "FzMxframeID", FzMxframeID ?? "");
            mIniParserHelper.WriteString("TestConfig", "MyMzframeID", MyMzframeID ?? "");
            mIniParserHelper.WriteString("TestConfig", "SelectedAdapter", SelectedAdapter ?? "");
            mIniParserHelper.WriteString("TestConfig", "SelectedIp", SelectedIp ?? "");
            // The G_ values used from here on were just copied from the properties above, so they
            // hold the same data.
            mIniParserHelper.WriteInt("TestConfig", "TestSensorNum", G_TestSensorNum);
            mIniParserHelper.WriteString("TestConfig", "SelectTypeCAN", G_SelectTypeCAN);
            mIniParserHelper.WriteString("TestConfig", "SelectedCylinderCOM", G_selectedCylinderCOM ?? "");
            mIniParserHelper.WriteString("TestConfig", "SelectedTemperatureCOM", G_TemperatureCOM ?? "");
            mIniParserHelper.WriteBool("TestConfig", "IsAutoConfigParams", G_IsAutoConfigParams);
            mIniParserHelper.WriteInt("TestConfig", "TestAver", G_TestAver);            
        }

        /// <summary>
        /// Syncs mPortNames with the ports the system reports now, removing vanished names and
        /// adding new ones rather than rebuilding the list.
        /// </summary>
        private void RefreshPortList()
        {
            string[] ArrayPortName = SerialPort.GetPortNames();
            // A snapshot of the list before any changes, so both set differences compare against
            // the same starting state.
            List<string> searchedArrayPortName = mPortNames.ToList();

            // Except also removes duplicates, so each name is handled once.
            var removePorts = searchedArrayPortName.Except(ArrayPortName).ToList();
            foreach (var port in removePorts)
            {
                mPortNames.Remove(port);
            }

            var addPorts = ArrayPortName.Except(searchedArrayPortName);
            foreach (var port in addPorts)
            {
                mPortNames.Add(port);
            }

            // Keeps the saved port if it is still present; otherwise picks the first one. For
            // example, saved "COM3" with ports COM1 and COM4 becomes COM1; with no ports the
            // selection becomes empty.
            if (!mPortNames.Contains(SelectedSerialportCOM) && mPortNames.Count() > 0)
            {
                SelectedSerialportCOM = mPortNames[0];
            }
            else if (mPortNames.Count() == 0)
            {
                SelectedSerialportCOM = "";
            }
        }

        /// <summary>
        /// Scans wired Ethernet interfaces and maps each description to a device name built from
        /// the interface id, then syncs NetCardsNames and mnetCardsMap with the scan.
        /// </summary>
        private void LoadNetworkCards()
        {
            List<string> temp_NetCardsNames = new List<string>();
            Dictionary<string, string> temp_mnetCardsMap = new Dictionary<string, string>();
            foreach (System.Net.NetworkInformation.NetworkInterface adapter in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                if (adapter.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback)
                {
                    // Only Ethernet interfaces are kept here; Wi-Fi is left out, unlike in
                    // LoadNetworkAdapters.
                    if (adapter.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Ethernet)
                    {
                        // Trimming the braces keeps them from being doubled: an id "{X}" gives
                        // "\Device\NPF_{X}".
                        string set_guid_str = adapter.Id.Trim('{', '}');
                        string temp_net_id = "\\Device\\NPF_{" + set_guid_str + "}";

                        // Dictionary.Add throws ArgumentException if two Ethernet interfaces
                        // report the same description.
                        temp_mnetCardsMap.Add(adapter.Description, temp_net_id);
                        temp_NetCardsNames.Add(adapter.Description);
                    }
                }
            }

            // ToList is needed because the loop removes from NetCardsNames, which the lazy Except
            // query would otherwise still be reading.
            var removePorts = NetCardsNames.Except(temp_NetCardsNames).ToList();
            foreach (var port in removePorts)
            {
                NetCardsNames.Remove(port);
                mnetCardsMap.Remove(port);
            }

            var addPorts = temp_NetCardsNames.Except(NetCardsNames);
            foreach (var port in addPorts)
            {
                NetCardsNames.Add(port);
                mnetCardsMap[port] = temp_mnetCardsMap[port];
            }

            // 更新存量网卡的网卡号
            foreach (var net in mnetCardsMap)
            {
                // After the removals every remaining key was seen in this scan, as long as the
                // map's keys match NetCardsNames, so the lookup finds it and refreshes the device
                // name.
                mnetCardsMap[net.Key] = temp_mnetCardsMap[net.Key];
            }

            // The same rule as for serial ports: keep a present selection, otherwise take the
            // first card, or clear it when none exist.
            if (!NetCardsNames.Contains(SelectedNetworkCard) && NetCardsNames.Count() > 0)
            {
                SelectedNetworkCard = NetCardsNames[0];
            }
            else if (NetCardsNames.Count() == 0)
            {
                SelectedNetworkCard = "";
            }
        }

        /// <summary>
        /// Scans Ethernet and Wi-Fi interfaces for IPv4 addresses and maps each description to one
        /// address, then syncs AdapterNames and mIpMap with the scan.
        /// </summary>
        private void LoadNetworkAdapters()
        {
            List<string> temp_AdapterNames = new List<string>();
            Dictionary<string, string> temp_mIpMap = new Dictionary<string, string>();
            foreach (System.Net.NetworkInformation.NetworkInterface adapter in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                if (adapter.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Ethernet ||
                    adapter.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211)
                {
                    foreach (var ip in adapter.GetIPProperties().UnicastAddresses)
                    {
                        // Only IPv4 addresses count; an interface with only IPv6 addresses does
                        // not appear at all.
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            // An interface with two IPv4 addresses is added twice here and the map
                            // keeps the last address; the later Except drops the duplicate name.
                            temp_AdapterNames.Add(adapter.Description);
                            temp_mIpMap[adapter.Description] = ip.Address.ToString();
                        }
                    }
                }
            }

            // ToList materializes the query before the loop removes from AdapterNames.
            var removePorts = AdapterNames.Except(temp_AdapterNames).ToList();
            foreach (var adapter in removePorts)
            {
                AdapterNames.Remove(adapter);
                mIpMap.Remove(adapter);
            }

            var addPorts = temp_AdapterNames.Except(AdapterNames);
            foreach (var adapter in addPorts)
            {
                AdapterNames.Add(adapter);
                mIpMap[adapter] = temp_mIpMap[adapter];
            }

            // 更新存量网卡的IP地址
            foreach (var net in mIpMap)
            {
                // Every remaining key came from this scan, so each entry takes the interface's
                // current address.
                mIpMap[net.Key] = temp_mIpMap[net.Key];
            }

            // Keeps a present adapter selection, otherwise takes the first one, or clears it when
            // none exist.
            if (!AdapterNames.Contains(SelectedAdapter) && AdapterNames.Count() > 0)
            {
                SelectedAdapter = AdapterNames[0];
            }
            else if (AdapterNames.Count() == 0)
            {
                SelectedAdapter = "";
            }
        }


        /// <summary>
        /// Backing fields for the bound properties below.
        /// </summary>
        private string _selectedSerialportCOM;
        private string _selected485COM;
        private string _selectedNetworkCard;
        private string _SendframeID;
        private string _FxFyframeID;
        private string _FzMxframeID;
        private string _MyMzframeID;
        private string _selectedAdapter;
        private string _selectedIp;
        private string _selectTypeCAN;
        private int _testSensorNum;
        private string _selectedCylinderCOM;
        private string _selectedTemperatureCOM;
        private bool _IsAutoConfigParams;
        private int _testAver;

        /// <summary>
        /// Static, so every instance shares them; they hold the values last read from or saved to
        /// the INI file, and Init and SaveData copy between them and the properties.
        /// </summary>
        public static string G_selectedSerialportCOM;
        public static string G_selected485COM; 
        public static string G_selectedNetworkCard; 
        public static string G_SendframeID; 
        public static string G_FxFyframeID; 
        public static string G_FzMxframeID; 
        public static string G_MyMzframeID;
        public static string G_selectedAdapter;
        public static string G_selectedIp;
        public static string G_SelectTypeCAN;
        public static int G_TestSensorNum;
        public static string G_selectedCylinderCOM;
        public static string G_TemperatureCOM;
        public static bool G_IsAutoConfigParams;
        public static int G_TestAver;


        /// <summary>
        /// This setter and those like it notify only when the value really changes, so Init
        /// assigning an unchanged value raises no event.
        /// </summary>
        public string SelectedSerialportCOM
        {
            get { return _selectedSerialportCOM; }
            set
            {
                if (SelectedSerialportCOM != value)
                {
                    _selectedSerialportCOM = value;
                    OnPropertyChanged("SelectedSerialportCOM");
                }
            }
        }

        public string Selected485COM
        {
            get { return _selected485COM; }
            set
            {
                if (Selected485COM != value)
                {
                    _selected485COM = value;
                    OnPropertyChanged("Selected485COM");
                }
            }
        }

        public string SelectedNetworkCard
        {
            get { return _selectedNetworkCard; }
            set
            {
                if (_selectedNetworkCard != value)
                {
                    _selectedNetworkCard = value;
                    OnPropertyChanged("SelectedNetworkCard");
                }
            }
        }

        public string SendframeID
        {
            get { return _SendframeID; }
            set
            {
                if (SendframeID != value)
                {
                    _SendframeID = value;
                    OnPropertyChanged("SendframeID");
                }
            }
        }

        public string FxFyframeID
        { 
            get { return _FxFyframeID; }
            set 
            {
                if (FxFyframeID != value)
                {
                    _FxFyframeID = value;
                    OnPropertyChanged("FxFyframeID");
                }
            } 
        }

        public string FzMxframeID
        {
            get { return _FzMxframeID; }
            set
            {
                if (FzMxframeID != value)
                {
                    _FzMxframeID = value;
                    OnPropertyChanged("FzMxframeID");
                }
            }
        }

        public string MyMzframeID
        {
            get { return _MyMzframeID; }
            set
            {
                if (MyMzframeID != value)
                {
                    _MyMzframeID = value;
                    OnPropertyChanged("MyMzframeID");
                }
            }
        }

        public string SelectedAdapter
        {
            get { return _selectedAdapter; }
            set
            {
                if (_selectedAdapter != value)
                {
                    _selectedAdapter = value;
                    OnPropertyChanged("SelectedAdapter");
                }
            }
        }

        /// <summary>
        /// Unlike the other setters, this one has no equality check and raises PropertyChanged on
        /// every assignment, even the same value.
        /// </summary>
        public string SelectedIp
        {
            get { return _selectedIp; }
            set
            {
                _selectedIp = value;
                OnPropertyChanged("SelectedIp");
            }
        }

        public string SelectTypeCAN
        {
            get { return _selectTypeCAN; }
            set
            {
                if (SelectTypeCAN != value)
                {
                    _selectTypeCAN = value;
                    OnPropertyChanged("SelectTypeCAN");
                }
            }
        }

        /// <summary>
        /// Not range-checked here; ReadIniFile falls back to 1 when the key is missing.
        /// </summary>
        public int TestSensorNum
        {
            get { return _testSensorNum; }
            set
            {
                if (TestSensorNum != value)
                {
                    _testSensorNum = value;
                    OnPropertyChanged("TestSensorNum");
                }
            }
        }

        public string SelectedCylinderCOM
        {
            get { return _selectedCylinderCOM; }
            set
            {
                if (SelectedCylinderCOM != value)
                {
                    _selectedCylinderCOM = value;
                    OnPropertyChanged("SelectedCylinderCOM");
                }
            }
        }

        public string SelectedTemperatureCOM
        {
            get { return _selectedTemperatureCOM; }
            set
            {
                if (SelectedTemperatureCOM != value)
                {
                    _selectedTemperatureCOM = value;
                    OnPropertyChanged("SelectedTemperatureCOM");
                }
            }
        }

        /// <summary>
        /// ReadIniFile defaults this to true when the key is missing.
        /// </summary>
        public bool IsAutoConfigParams
        {
            get { return _IsAutoConfigParams; }
            set
            {
                if (IsAutoConfigParams != value)
                {
                    _IsAutoConfigParams = value;
                    OnPropertyChanged("IsAutoConfigParams");
                }
            }
        }

        /// <summary>
        /// Not range-checked here; ReadIniFile falls back to 1 when the key is missing.
        /// </summary>
        public int TestAver
        {
            get { return _testAver; }
            set
            {
                if (TestAver != value)
                {
                    _testAver = value;
                    OnPropertyChanged("TestAver");
                }
            }
        }
    }
}
