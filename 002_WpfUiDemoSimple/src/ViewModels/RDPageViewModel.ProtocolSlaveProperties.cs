/*
 * Bindable settings and display state for the RD page. Each setter stores its backing field, and
 * many also write the new value into the "Config" section through mIniParserHelper before raising
 * PropertyChanged. Choosing a CAN FD protocol or a CAN type also calls SwitchSelectCommunicate,
 * and the CAN FD choice shows or hides its protocol panel. Choosing a slave turns its name into a
 * 1-based id that is stored and passed to mTCPServerSOEM. Static fields hold device handles and
 * flags shared by every instance, and small helper methods start sampling, clear the receive area
 * or show a temperature-port error.
 */
using sriModernUI;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO.Ports;
using System.Net.Sockets;
using System.Reflection.Emit;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms.Design;
using System.Windows.Threading;
using Wpf.Ui.Demo.Simple.Common;
using Wpf.Ui.Demo.Simple.Models;
using Wpf.Ui.Demo.Simple.Views.Control;
using Application = System.Windows.Application;
using Binding = System.Windows.Data.Binding;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using MessageBox = System.Windows.MessageBox;
using Task = System.Threading.Tasks.Task;

namespace Wpf.Ui.Demo.Simple.ViewModels
{
    public partial class RDPageViewModel : INotifyPropertyChanged
    {
        #region 需要监听的属性
        /// <summary>
        /// The value is saved and SwitchSelectCommunicate runs before the visibility change and the
        /// notification, so that call runs with the field already holding the new value. Only the
        /// exact string "Default" collapses the CAN FD panel; any other value, null included, makes
        /// it visible.
        /// </summary>
        public string? SelectCanFDProtol
        {
            get => _selectCanFDProtol;
            set
            {
                if (this.SelectCanFDProtol != value)
                {
                    this._selectCanFDProtol = value;
                    mIniParserHelper.WriteString("Config", "SelectCanFDProtol", _selectCanFDProtol);

                    SwitchSelectCommunicate();
                    if (this._selectCanFDProtol == "Default")
                    {
                        IsVisibaleCanFDProtocol = System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        IsVisibaleCanFDProtocol = System.Windows.Visibility.Visible;
                    }

                    OnPropertyChanged(nameof(SelectCanFDProtol));
                }
            }
        }
        /// <summary>
        /// Saved under the key SelectTypeCAN, then SwitchSelectCommunicate is called with the field
        /// already updated; assigning the current value skips the write, the call and the
        /// notification.
        /// </summary>
        public string? SelectTypeCAN
        {
            get => _selectTypeCAN;
            set
            {
                if (this.SelectTypeCAN != value)
                {
                    this._selectTypeCAN = value;
                    mIniParserHelper.WriteString("Config", "SelectTypeCAN", _selectTypeCAN);

                    SwitchSelectCommunicate();
                    OnPropertyChanged(nameof(SelectTypeCAN));
                }
            }
        }
        public bool IsEnableTypeNet
        {
            get => _IsEnableTypeNet;
            set
            {
                if (this.IsEnableTypeNet != value)
                {
                    this._IsEnableTypeNet = value;
                    OnPropertyChanged(nameof(IsEnableTypeNet));
                }
            }
        }
        /// <summary>
        /// Unlike the guarded setters, this one writes the INI file and notifies on every
        /// assignment, even when the value is unchanged. The data handler divides each package's
        /// value count by this number on the default protocol, so it must not be zero when such
        /// data arrives.
        /// </summary>
        public int PointPerPackage
        {
            get => _PointPerPackage;
            set
            {
                _PointPerPackage = value;
                mIniParserHelper.WriteInt("Config", "PointPerPackage", _PointPerPackage);

                OnPropertyChanged(nameof(PointPerPackage));
            }
        }
        public bool IsEnableProtocol
        {
            get => _IsEnableProtocol;
            set
            {
                if (this.IsEnableProtocol != value)
                {
                    this._IsEnableProtocol = value;
                    OnPropertyChanged(nameof(IsEnableProtocol));
                }
            }
        }
        public bool IsEnableCANType
        {
            get => _IsEnableCANType;
            set
            {
                if (this.IsEnableCANType != value)
                {
                    this._IsEnableCANType = value;
                    OnPropertyChanged(nameof(IsEnableCANType));
                }
            }
        }

        public string ErrorMsg
        {
            get => _ErrorMsg;
            set
            {
                if (this.ErrorMsg != value)
                {
                    this._ErrorMsg = value;
                    OnPropertyChanged(nameof(ErrorMsg));
                }
            }
        }
        /// <summary>
        /// Saved as a bool. The data handler reads it each time a block fills, to decide whether a
        /// copy of the block is queued for saving.
        /// </summary>
        public bool AutoSave
        {
            get => _AutoSave;
            set
            {
                if (this.AutoSave != value)
                {
                    this._AutoSave = value;
                    mIniParserHelper.WriteBool("Config", "AutoSave", _AutoSave);
                    OnPropertyChanged(nameof(AutoSave));
                }
            }
        }
        /// <summary>
        /// Written to the INI file and notified on every assignment, changed or not.
        /// </summary>
        public int DebugSampRateCount
        {
            get => _DebugSampRateCount;
            set
            {
                _DebugSampRateCount = value;
                mIniParserHelper.WriteInt("Config", "DebugSampRateCount", _DebugSampRateCount);
                OnPropertyChanged(nameof(DebugSampRateCount));
            }
        }
        public int CalcSampRate
        {
            get => _CalcSampRate;
            set
            {
                if (this.CalcSampRate != value)
                {
                    this._CalcSampRate = value;
                    OnPropertyChanged(nameof(CalcSampRate));
                }
            }
        }

        public bool IsSet485SampRate
        {
            get => _IsSet485SampRate;
            set
            {
                if (this.IsSet485SampRate != value)
                {
                    this._IsSet485SampRate = value;
                    OnPropertyChanged(nameof(IsSet485SampRate));
                }
            }
        }
        /// <summary>
        /// Static, so one value is shared by every RDPageViewModel instance.
        /// </summary>
        public static bool InitCheckBox = false;
        public System.Windows.Visibility IsVisibaleProtocol
        {
            get => this._IsVisibaleProtocol;
            set
            {
                if (this._IsVisibaleProtocol != value)
                {
                    this._IsVisibaleProtocol = value;
                    OnPropertyChanged(nameof(IsVisibaleProtocol));
                }
            }
        }
        public System.Windows.Visibility IsVisibaleCanProtocol
        {
            get => this._IsVisibaleCanProtocol;
            set
            {
                if (this.IsVisibaleCanProtocol != value)
                {
                    this._IsVisibaleCanProtocol = value;
                    OnPropertyChanged(nameof(IsVisibaleCanProtocol));
                }
            }
        }
        public System.Windows.Visibility IsVisibaleCanFDProtocol
        {
            get => this._IsVisibaleCanFDProtocol;
            set
            {
                if (this.IsVisibaleCanFDProtocol != value)
                {
                    this._IsVisibaleCanFDProtocol = value;
                    OnPropertyChanged(nameof(IsVisibaleCanFDProtocol));
                }
            }
        }

        /// <summary>
        /// Maps the chosen name to its 1-based position in mSlavesList. If the name occurs more
        /// than once, the last match wins, and if it is absent the id is 0. Example: list [A, B, C]
        /// with value "B" gives id 2. The id is stored and sent only when the value is non-empty
        /// and the list has entries. The name is saved and notified in every case.
        /// </summary>
        public string? SelectedSlave
        {
            get => _selectedSlave;
            set
            {
                _selectedSlave = value;

                if (!string.IsNullOrEmpty(_selectedSlave) && mSlavesList.Count > 0)
                {
                    int id = 0;
                    for (int i = 0; i < mSlavesList.Count; i++)
                    {
                        if (mSlavesList[i] == _selectedSlave)
                        {
                            id = i + 1;
                        }
                    }
                    mSlaveId = id;
                    mTCPServerSOEM.SetSlaveId(id);
                }

                mIniParserHelper.WriteString("Config", "SelectedSlave", _selectedSlave);
                OnPropertyChanged(nameof(SelectedSlave));
            }
        }

        public string? SelectedXmlFilePath
        {
            get => _selectedXmlFilePath;
            set
            {
                if (this.SelectedXmlFilePath != value)
                {
                    this._selectedXmlFilePath = value;
                    mIniParserHelper.WriteString("Config", "SelectedXmlFilePath", _selectedXmlFilePath);
                    OnPropertyChanged(nameof(SelectedXmlFilePath));
                }
            }
        }

        public string SlaveStatus
        {
            get => _slaveStatus;
            set
            {
                if (this.SlaveStatus != value)
                {
                    this._slaveStatus = value;
                    OnPropertyChanged(nameof(SlaveStatus));
                }
            }
        }

        private void StartRealSample()
        {
            StartRealTime(null);
        }

        //清空接收区
        private void ClearReceiveText()
        {
            ReceiveText = "";
        }
        // 原始数据区下对应的Slave
        public XmlBinModel? SelectXmlBin
        {
            // Only a non-null selection is saved, and only by its FileName. Assigning null updates
            // the field and notifies but leaves the previously saved name in the INI file.
            get => _SelectXmlBin;
            set
            {
                if (this.SelectXmlBin != value)
                {
                    this._SelectXmlBin = value;
                    if (value != null)
                    {
                        mIniParserHelper.WriteString("Config", "SelectXmlBin", _SelectXmlBin.FileName);
                    }
                    OnPropertyChanged(nameof(SelectXmlBin));
                }
            }
        }
        //开启温度
        private void OpenTemperature()
        {
            // Shows a modal error dialog naming the port in
            // ConfigTestConmunicateViewModel.G_TemperatureCOM. The text is Chinese when the UI
            // language is CHINESE and English otherwise.
            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                new MessageBoxDialog("错误", "温度传感器断开,COM:" + ConfigTestConmunicateViewModel.G_TemperatureCOM).ShowDialog();
            else
                new MessageBoxDialog("Error", "Temperature sensor disconnected, COM:" + ConfigTestConmunicateViewModel.G_TemperatureCOM).ShowDialog();
        }

        /// <summary>
        /// Saved and notified on every assignment, with no equality check.
        /// </summary>
        public int ShowPointCount
        {
            get => _ShowPointCount;
            set
            {
                _ShowPointCount = value;
                mIniParserHelper.WriteInt("Config", "ShowPointCount", _ShowPointCount);

                OnPropertyChanged(nameof(ShowPointCount));
            }
        }
        /// <summary>
        /// Static device state shared across instances: a type code, a device handle starting at
        /// IntPtr.Zero, three channel-handle slots, a channel limit and a merge flag.
        /// </summary>
        public static uint deviceType = 41u;
        public static IntPtr mDevHandle = IntPtr.Zero;
        public static IntPtr[] chnHandle = new IntPtr[3];
        public static int chn_max = 2;
        /// <summary>
        /// Declared volatile so that a write made on one thread is seen by reads on another thread
        /// without a cached copy.
        /// </summary>
        public static volatile bool isRunning = true;
        public static uint isMerge = 1u;
        // 添加CheckBox选中状态属性
        public bool IsEnableCheckChannel
        {
            get => _IsEnableCheckChannel;
            set
            {
                if (this.IsEnableCheckChannel != value)
                {
                    this._IsEnableCheckChannel = value;
                    OnPropertyChanged(nameof(IsEnableCheckChannel));
                }
            }
        }
        #endregion
    }
}
