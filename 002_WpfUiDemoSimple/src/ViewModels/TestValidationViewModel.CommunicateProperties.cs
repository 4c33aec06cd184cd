/*
 * Holds the settings a test page binds to: serial port, Ethernet, CAN and CAN FD parameters, panel
 * visibilities and test-mode flags. Most setters write the new value straight to storage through
 * mIniParserHelper under the "Test" section. Connection settings use a key built from
 * SelectedItem.Name, SelectedProtolItem.Name and a suffix, so each item/protocol pair keeps its
 * own values, while the FxFy/FzMx/MyMz frame IDs, the network card and the auto-test flags use
 * fixed keys shared by every pair. Persisting setters update the backing field, then store it,
 * then raise PropertyChanged, so bound controls hear of a change only after it is saved.
 * SelectSlaveData also calls SwitchData, and IsHighTemperature calls SwitchRecord once mInitFlag
 * is set, while the static fields hold device, channel handle and run state shared by all
 * instances.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Net.NetworkInformation;
using System.Windows;
using static System.Net.Mime.MediaTypeNames;
using System.Windows.Controls;
using telnoDex;
using System.IO.Ports;
using pelmeNex;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using ClosedXML.Excel;
using System.Windows.Shapes;
using Rectangle = System.Windows.Shapes.Rectangle;
using SciChart.Data.Model;
using Wpf.Ui.Demo.Simple.Common;
using Wpf.Ui.Demo.Simple.Models;
using Wpf.Ui.Demo.Simple.Views.Control;
using Wpf.Ui.Demo.Simple.DataAccess;
using MySql.Data.MySqlClient;

namespace Wpf.Ui.Demo.Simple.ViewModels
{
    public partial class TestValidationViewModel : INotifyPropertyChanged
    {
       
        #region public
        public static uint deviceType = 41; // 设备类型
        public static IntPtr mDevHandle = IntPtr.Zero; // 设备句柄
        public static IntPtr[] chnHandle = new IntPtr[3]; // 通道句柄列表
        public static int chn_max = 2; // 设备的can通道总数量
        /// <summary>
        /// Being volatile, every read fetches the current value rather than a cached one, so a loop
        /// polling this flag on another thread sees a false written elsewhere; it starts true, so
        /// such loops keep running until something clears it.
        /// </summary>
        public static volatile bool isRunning = true; // 运行标识
        public static uint isMerge = 1; // 合并接收标识
        #endregion 

        #region property
        /// <summary>
        /// Like the other Visibility properties here, this only notifies bindings and is never
        /// persisted; the inequality check means assigning the same Visibility raises no
        /// PropertyChanged.
        /// </summary>
        public Visibility IsVisibaleSerialPort
        {
            get => _IsVisibaleSerialPort;
            set
            {
                if (IsVisibaleSerialPort != value)
                {
                    _IsVisibaleSerialPort = value;
                    OnPropertyChanged(nameof(IsVisibaleSerialPort));
                }
            }
        }
        public Visibility IsVisibaleEthernet
        {
            get => _IsVisibaleEthernet;
            set
            {
                if (IsVisibaleEthernet != value)
                {
                    _IsVisibaleEthernet = value;
                    OnPropertyChanged(nameof(IsVisibaleEthernet));
                }
            }
        }
        public Visibility IsVisibaleEthercat
        {
            get => _IsVisibaleEthercat;
            set
            {
                if (IsVisibaleEthercat != value)
                {
                    _IsVisibaleEthercat = value;
                    OnPropertyChanged(nameof(IsVisibaleEthercat));
                }
            }
        }
        public Visibility IsVisibaleCan
        {
            get => _IsVisibaleCan;
            set
            {
                if (IsVisibaleCan != value)
                {
                    _IsVisibaleCan = value;
                    OnPropertyChanged(nameof(IsVisibaleCan));
                }
            }
        }
        public Visibility IsVisibaleCanFD
        {
            get => _IsVisibaleCanFD;
            set
            {
                if (IsVisibaleCanFD != value)
                {
                    _IsVisibaleCanFD = value;
                    OnPropertyChanged(nameof(IsVisibaleCanFD));
                }
            }
        }

        /// <summary>
        /// The saved key is per item and protocol: with SelectedItem.Name "A" and
        /// SelectedProtolItem.Name "B" the port is written under "ABSelectedCOM". A null or empty
        /// value is not written, so assigning an empty string leaves the last saved port in storage
        /// even though the field changes and bindings are notified.
        /// </summary>
        public string SelectedCOMCommunicate
        {
            get => _selectedCOMCommunicate;
            set
            {
                if (SelectedCOMCommunicate != value)
                {
                    _selectedCOMCommunicate= value;
                    if (!string.IsNullOrEmpty(value) && SelectedItem != null && SelectedProtolItem != null)
                    {
                        mIniParserHelper.WriteString("Test", SelectedItem.Name + SelectedProtolItem.Name + "SelectedCOM", _selectedCOMCommunicate);                       
                    }
                    OnPropertyChanged(nameof(SelectedCOMCommunicate));
                }
            }
        }
        /// <summary>
        /// Unlike the port, an empty or null baud rate is still written; storage is skipped only
        /// when either selection is null, and then the new value lives only in memory.
        /// </summary>
        public string SelectBaudRateCommunicate
        {
            get => _SelectBaudRateCommunicate;
            set
            {
                if (SelectBaudRateCommunicate != value)
                {
                    _SelectBaudRateCommunicate= value;
                    if (SelectedItem != null && SelectedProtolItem != null)
                    {
                        mIniParserHelper.WriteString("Test", SelectedItem.Name + SelectedProtolItem.Name + "SelectBaudRate", _SelectBaudRateCommunicate);
                    }                    
                    OnPropertyChanged(nameof(SelectBaudRateCommunicate));
                }
            }
        }
        /// <summary>
        /// A value set while nothing is selected reaches the screen but not storage, and a later
        /// identical assignment is ignored by the inequality check, so it is not saved then either.
        /// </summary>
        public string SelectParityBitCommunicate
        {
            get => _SelectParityBitCommunicate;
            set
            {
                if (SelectParityBitCommunicate != value)
                {
                    _SelectParityBitCommunicate= value;
                    if (SelectedItem != null && SelectedProtolItem != null)
                    {
                        mIniParserHelper.WriteString("Test", SelectedItem.Name + SelectedProtolItem.Name + "SelectParityBit", _SelectParityBitCommunicate);
                    }                    
                    OnPropertyChanged(nameof(SelectParityBitCommunicate));
                }
            }
        }
        public string SelectSBCommunicate
        {
            get => _SelectSBCommunicate;
            set
            {
                if (SelectSBCommunicate != value)
                {
                    _SelectSBCommunicate= value;
                    if (SelectedItem != null && SelectedProtolItem != null)
                    {
                        mIniParserHelper.WriteString("Test", SelectedItem.Name + SelectedProtolItem.Name + "SelectSB", _SelectSBCommunicate);
                    }
                    
                    OnPropertyChanged(nameof(SelectSBCommunicate));
                }
            }
        }
        public string SelectDBCommunicate
        {
            get => _SelectDBCommunicate;
            set
            {
                if (SelectDBCommunicate != value)
                {
                    _SelectDBCommunicate= value;
                    if (SelectedItem != null && SelectedProtolItem != null)
                    {
                        mIniParserHelper.WriteString("Test", SelectedItem.Name + SelectedProtolItem.Name + "SelectDB", _SelectDBCommunicate);
                    }                    
                    OnPropertyChanged(nameof(SelectDBCommunicate));
                }
            }
        }
        public string SelectTypeNet
        {
            get => _selectTypeNet;
            set
            {
                if (SelectTypeNet != value)
                {
                    _selectTypeNet = value;
                    if (SelectedItem != null && SelectedProtolItem != null)
                    {
                        mIniParserHelper.WriteString("Test", SelectedItem.Name + SelectedProtolItem.Name + "SelectTypeNet", _selectTypeNet);
                    }                    
                    OnPropertyChanged(nameof(SelectTypeNet));
                }
            }
        }
        /// <summary>
        /// Compares against the backing field rather than the property, which reads the same value;
        /// empty values are kept out of storage, as with the COM port.
        /// </summary>
        public string SelectedAdapter
        {
            get => _selectedAdapter;
            set
            {
                if (_selectedAdapter != value)
                {
                    _selectedAdapter = value;
                    if (!string.IsNullOrEmpty(value) && SelectedItem != null && SelectedProtolItem != null)
                    {
                        mIniParserHelper.WriteString("Test", SelectedItem.Name + SelectedProtolItem.Name + "SelectedAdapter", _selectedAdapter);
                    }                    
                    OnPropertyChanged(nameof(SelectedAdapter));
                }
            }
        }

        /// <summary>
        /// Ports are saved as integers through WriteInt, under keys ending in "LpPort" and
        /// "TpPort"; like the other per-pair settings, nothing is saved while no item or protocol
        /// is selected.
        /// </summary>
        public int LpPort
        {
            get => _LpPort;
            set
            {
                if (LpPort != value)
                {
                    _LpPort = value;
                    if (SelectedItem != null && SelectedProtolItem != null)
                    {
                        mIniParserHelper.WriteInt("Test", SelectedItem.Name + SelectedProtolItem.Name + "LpPort", _LpPort);
                    }
                    OnPropertyChanged(nameof(LpPort));
                }
            }
        }

        public int TpPort
        {
            get => _TpPort;
            set
            {
                if (TpPort != value)
                {
                    _TpPort = value;
                    if (SelectedItem != null && SelectedProtolItem != null)
                    {
                        mIniParserHelper.WriteInt("Test", SelectedItem.Name + SelectedProtolItem.Name + "TpPort", _TpPort);
                    }                    
                    OnPropertyChanged(nameof(TpPort));
                }
            }
        }
        /// <summary>
        /// There is no equality check here, so every assignment, even of the same address, rewrites
        /// storage and raises PropertyChanged; bindings that push the same text again cause
        /// repeated writes.
        /// </summary>
        public string SelectedIp
        {
            get => _selectedIp;
            set
            {
                _selectedIp = value;
                if (SelectedItem != null && SelectedProtolItem != null)
                {
                    mIniParserHelper.WriteString("Test", SelectedItem.Name + SelectedProtolItem.Name + "SelectedIp", _selectedIp);
                }
                OnPropertyChanged(nameof(SelectedIp));
            }
        }
        /// <summary>
        /// The key is fixed, not prefixed by item and protocol names, so one network card choice is
        /// shared by all pairs; null or empty values are not written.
        /// </summary>
        public string SelectedNetworkCard
        {
            get => _selectedNetworkCard;
            set
            {
                if (_selectedNetworkCard != value)
                {
                    _selectedNetworkCard = value;
                    if (!string.IsNullOrEmpty(value))
                    {                                            
                        mIniParserHelper.WriteString("Test", "SelectedNetworkCard", _selectedNetworkCard);                        
                    }                    
                    OnPropertyChanged(nameof(SelectedNetworkCard));
                }
            }
        }
        /// <summary>
        /// Stored per item/protocol pair, like the serial settings, so each pair can keep a
        /// different CAN baud rate.
        /// </summary>
        public string SelectCanBaudRate
        {
            get => _SelectCanBaudRate;
            set
            {
                if (SelectCanBaudRate != value)
                {
                    _SelectCanBaudRate= value;
                    if (SelectedItem != null && SelectedProtolItem != null)
                    {
                        mIniParserHelper.WriteString("Test", SelectedItem.Name + SelectedProtolItem.Name + "SelectCanBaudRate", _SelectCanBaudRate);
                    }
                    OnPropertyChanged(nameof(SelectCanBaudRate));
                }
            }
        }
        /// <summary>
        /// Per pair, whereas the three frame IDs that follow use fixed keys shared by all pairs.
        /// </summary>
        public string SendframeID
        {
            get => _SendframeID;
            set
            {
                if (SendframeID != value)
                {
                    _SendframeID = value;
                    if (SelectedItem != null && SelectedProtolItem != null)
                    {
                        mIniParserHelper.WriteString("Test", SelectedItem.Name + SelectedProtolItem.Name + "SendframeID", _SendframeID);
                    }
                    OnPropertyChanged(nameof(SendframeID));
                }
            }
        }       
        /// <summary>
        /// With a constant key this needs no selection check, so every change is saved, empty
        /// strings included.
        /// </summary>
        public string FxFyframeID
        {
            get => _FxFyframeID;
            set
            {
                if (FxFyframeID != value)
                {
                    _FxFyframeID = value;
                    mIniParserHelper.WriteString("Test", "FxFyframeID", _FxFyframeID);
                    OnPropertyChanged(nameof(FxFyframeID));
                }
            }
        }
        public string FzMxframeID
        {
            get => _FzMxframeID;
            set
            {
                if (FzMxframeID != value)
                {
                    _FzMxframeID = value;
                    mIniParserHelper.WriteString("Test", "FzMxframeID", _FzMxframeID);
                    OnPropertyChanged(nameof(FzMxframeID));
                }
            }
        }
        
        public string MyMzframeID
        {
            get => _MyMzframeID;
            set
            {
                if (MyMzframeID != value)
                {
                    _MyMzframeID = value;
                    mIniParserHelper.WriteString("Test", "MyMzframeID", _MyMzframeID);
                    OnPropertyChanged(nameof(MyMzframeID));
                }
            }
        }
        /// <summary>
        /// The CAN FD nominal and data rates are kept under separate per-pair keys and can be
        /// changed independently.
        /// </summary>
        public string SelectCanFDNominalBaudRate
        {
            get => _SelectCanFDNominalBaudRate;
            set
            {
                if (SelectCanFDNominalBaudRate != value)
                {
                    _SelectCanFDNominalBaudRate= value;
                    if (SelectedItem != null && SelectedProtolItem != null)
                    {
                        mIniParserHelper.WriteString("Test", SelectedItem.Name + SelectedProtolItem.Name + "SelectCanFDNominalBaudRate", _SelectCanFDNominalBaudRate);
                    }
                    OnPropertyChanged(nameof(SelectCanFDNominalBaudRate));
                }
            }
        }
        public string SelectCanFDataBaudRate
        {
            get => _SelectCanFDataBaudRate;
            set
            {
                if (SelectCanFDataBaudRate != value)
                {
                    _SelectCanFDataBaudRate= value;
                    if (SelectedItem != null && SelectedProtolItem != null)
                    {
                        mIniParserHelper.WriteString("Test", SelectedItem.Name + SelectedProtolItem.Name + "SelectCanFDataBaudRate", _SelectCanFDataBaudRate);
                    }
                    OnPropertyChanged(nameof(SelectCanFDataBaudRate));
                }
            }
        }
        /// <summary>
        /// Per pair like SendframeID, while CanFdFxFyframeID and its two siblings below use fixed
        /// keys and are saved on every change.
        /// </summary>
        public string CanFdSendframeID
        {
            get => _CanFdSendframeID;
            set
            {
                if (CanFdSendframeID != value)
                {
                    _CanFdSendframeID = value;
                    if (SelectedItem != null && SelectedProtolItem != null)
                    {
                        mIniParserHelper.WriteString("Test", SelectedItem.Name + SelectedProtolItem.Name + "CanFdSendframeID", _CanFdSendframeID);
                    }
                    OnPropertyChanged(nameof(CanFdSendframeID));
                }
            }
        }
        public string CanFdFxFyframeID
        {
            get => _CanFdFxFyframeID;
            set
            {
                if (CanFdFxFyframeID != value)
                {
                    _CanFdFxFyframeID = value;
                    mIniParserHelper.WriteString("Test", "CanFdFxFyframeID", _CanFdFxFyframeID);
                    OnPropertyChanged(nameof(CanFdFxFyframeID));
                }
            }
        }
        public string CanFdFzMxframeID
        {
            get => _CanFdFzMxframeID;
            set
            {
                if (CanFdFzMxframeID != value)
                {
                    _CanFdFzMxframeID = value;
                    mIniParserHelper.WriteString("Test", "CanFdFzMxframeID", _CanFdFzMxframeID);
                    OnPropertyChanged(nameof(CanFdFzMxframeID));
                }
            }
        }
        public string CanFdMyMzframeID
        {
            get => _CanFdMyMzframeID;
            set
            {
                if (CanFdMyMzframeID != value)
                {
                    _CanFdMyMzframeID = value;
                    mIniParserHelper.WriteString("Test", "CanFdMyMzframeID", _CanFdMyMzframeID);
                    OnPropertyChanged(nameof(CanFdMyMzframeID));
                }
            }
        }
        /// <summary>
        /// Display switch only; it and IsVisibaleCanFDProtocol are not persisted.
        /// </summary>
        public Visibility IsVisibaleCanProtocol
        {
            get => _IsVisibaleCanProtocol;
            set
            {
                if (IsVisibaleCanProtocol != value)
                {
                    _IsVisibaleCanProtocol = value;
                    OnPropertyChanged(nameof(IsVisibaleCanProtocol));
                }
            }
        }
        public Visibility IsVisibaleCanFDProtocol
        {
            get => _IsVisibaleCanFDProtocol;
            set
            {
                if (IsVisibaleCanFDProtocol != value)
                {
                    _IsVisibaleCanFDProtocol = value;
                    OnPropertyChanged(nameof(IsVisibaleCanFDProtocol));
                }
            }
        }
        /// <summary>
        /// The key is built without the null guard the other per-pair setters use, so SelectedItem
        /// and SelectedProtolItem must both be non-null before this is assigned, or reading .Name
        /// throws NullReferenceException before PropertyChanged is raised.
        /// </summary>
        public string SelectTypeCAN
        {
            get => _selectTypeCAN;
            set
            {
                if (SelectTypeCAN != value)
                {
                    _selectTypeCAN = value;
                    mIniParserHelper.WriteString("Test", SelectedItem.Name + SelectedProtolItem.Name + "SelectTypeCAN", _selectTypeCAN);                    
                    OnPropertyChanged(nameof(SelectTypeCAN));
                }
            }
        }
        /// <summary>
        /// The auto-test flags are stored with WriteBool under fixed keys, so they are shared by
        /// every item and protocol.
        /// </summary>
        public bool IsDiretionAutoTest
        {
            get => _IsDiretionAutoTest;
            set
            {
                if (IsDiretionAutoTest != value)
                {
                    _IsDiretionAutoTest = value;
                    mIniParserHelper.WriteBool("Test", "IsDiretionAutoTest", _IsDiretionAutoTest);
                    OnPropertyChanged(nameof(IsDiretionAutoTest));
                }
            }
        }
        public bool IsAggravateAutoTest
        {
            get => _IsAggravateAutoTest;
            set
            {
                if (IsAggravateAutoTest != value)
                {
                    _IsAggravateAutoTest = value;
                    mIniParserHelper.WriteBool("Test", "IsAggravateAutoTest", _IsAggravateAutoTest);
                    OnPropertyChanged(nameof(IsAggravateAutoTest));
                }
            }
        }
        /// <summary>
        /// There is no equality check, so assigning the current value again still runs SwitchData;
        /// null or empty skips SwitchData but still stores the value and notifies. SwitchData runs
        /// before PropertyChanged, so handlers of the notification see the state it leaves.
        /// </summary>
        public string SelectSlaveData
        {
            get => _selectSlaveData;
            set
            {
                _selectSlaveData = value;
                if (!string.IsNullOrEmpty(value))
                {
                    SwitchData();
                }                
                OnPropertyChanged(nameof(SelectSlaveData));
            }
        }
        /// <summary>
        /// Not persisted; only notifies bindings, as does VisibaleTemperatureZJRX below.
        /// </summary>
        public Visibility VisibaleTemperatureDefault
        {
            get => _VisibaleTemperatureDefault;
            set
            {
                if (VisibaleTemperatureDefault != value)
                {
                    _VisibaleTemperatureDefault = value;
                    OnPropertyChanged(nameof(VisibaleTemperatureDefault));
                }
            }
        }
        public Visibility VisibaleTemperatureZJRX
        {
            get => _VisibaleTemperatureZJRX;
            set
            {
                if (VisibaleTemperatureZJRX != value)
                {
                    _VisibaleTemperatureZJRX = value;
                    OnPropertyChanged(nameof(VisibaleTemperatureZJRX));
                }
            }
        }
        /// <summary>
        /// Stored under "IsDefaultTemperatureTest", which drops the leading "m" of the property
        /// name; the value written is read back through the getter after assignment, and with no
        /// equality check every set writes and notifies.
        /// </summary>
        public int mIsDefaultTemperatureTest
        {
            get => _mIsDefaultTemperatureTest;
            set
            {
                _mIsDefaultTemperatureTest = value;  
                mIniParserHelper.WriteInt("Test", "IsDefaultTemperatureTest", mIsDefaultTemperatureTest);
                OnPropertyChanged(nameof(mIsDefaultTemperatureTest));
            
            }
        }
        /// <summary>
        /// Persists first, then calls SwitchRecord with the current SelectTestRecordModel only when
        /// mInitFlag is true; while mInitFlag is false the flag is saved and announced without
        /// SwitchRecord running. SwitchRecord finishes before PropertyChanged fires.
        /// </summary>
        public bool IsHighTemperature
        {
            get => _IsHighTemperature;
            set
            {
                if (IsHighTemperature != value)
                {
                    _IsHighTemperature = value;
                    mIniParserHelper.WriteBool("Test", "IsHighTemperature", _IsHighTemperature);
                    if (mInitFlag)
                    {
                        SwitchRecord(SelectTestRecordModel);
                    }
                    OnPropertyChanged(nameof(IsHighTemperature));
                }
            }
        }
        #endregion
        
    }
}
