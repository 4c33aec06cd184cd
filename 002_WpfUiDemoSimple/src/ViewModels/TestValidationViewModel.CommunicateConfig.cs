/*
 * Builds a two-level map of communication settings from INI values under the "Test" section and
 * hands one of those settings to mRDPageViewModel. SetCommunicateConfig clears
 * mConmunicateConfigMap and mHasConmunicateConfigFlag. Then, for each of Items[0] to Items[4] that
 * is selected, it adds an inner dictionary under a group key (SerialPort, Ethernet, Ethercat, CAN,
 * CANFD) and fills it with one CommunicateConfig per protocol whose INI enable flag is on.
 * PreSetCommunicateConfig calls SetCommunicateConfig first, then picks one entry, marks it with
 * IsExecute, sets mCommunicatePictureName from its group and protocol, and passes it on. The map,
 * the flag and the picture name are state shared with the rest of the partial class.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Controls;
using Wpf.Ui.Controls;
using System.Xml.Serialization;
using System.ComponentModel;
using Wpf.Ui.Demo.Simple.Common;
using System.Windows;

namespace Wpf.Ui.Demo.Simple.ViewModels
{
    public partial class TestValidationViewModel : INotifyPropertyChanged
    {
        ///<summary>
        /// 设置通讯参数
        ///</summary>
        public void SetCommunicateConfig()
        {
            // The flag is reset before the rebuild, so it ends true only if this call adds at
            // least one config, not because of an earlier call.
            mHasConmunicateConfigFlag = false;
            // Clearing first means a group or protocol deselected since the last call leaves no
            // stale entry that PreSetCommunicateConfig could still pick.
            mConmunicateConfigMap.Clear();


            // Items is read by fixed position: 0 is the serial group, 1 Ethernet, 2 EtherCAT, 3
            // CAN and 4 CAN FD, so it must hold at least five entries in that order. Comparing
            // with true means only an explicit true selects a group.
            if (this.Items[0].IsSelected == true)
            {
                // The inner dictionary is created as soon as the group is selected, even if no
                // protocol flag below is on. The group key can then exist with no entries, and
                // PreSetCommunicateConfig still sees the key as present.
                mConmunicateConfigMap["SerialPort"] = new Dictionary<string, CommunicateConfig>();
                // Every protocol block below follows one pattern. An INI boolean enables it,
                // falling back to false when missing. The settings are then read from keys built
                // from group, protocol and field name. All serial values stay strings here; none
                // is parsed or range-checked.
                if (mIniParserHelper.ReadBool("Test", "IsSelectSerialPortDefault", false))
                {
                    // A fresh object per protocol is needed because each one is stored and later
                    // marked independently through IsExecute.
                    CommunicateConfig tempCommunicateConfig = new CommunicateConfig();
                    tempCommunicateConfig.communicateType = CommunicateType.SerialPort;
                    tempCommunicateConfig.serialPortEthernetProtocol = "Default";
                    // An empty string is the fallback when no COM port has been saved for this
                    // protocol.
                    tempCommunicateConfig.serialPortConfig.PortName = mIniParserHelper.ReadString("Test", "SerialPortDefaultSelectedCOM", "");
                    // With no saved values the default protocol ends up at "115200" baud, parity
                    // "None", one stop bit and eight data bits.
                    tempCommunicateConfig.serialPortConfig.BaudRate = mIniParserHelper.ReadString("Test", "SerialPortDefaultSelectBaudRate", "115200");              
                    tempCommunicateConfig.serialPortConfig.ParityBit = mIniParserHelper.ReadString("Test", "SerialPortDefaultSelectParityBit", "None");
                    tempCommunicateConfig.serialPortConfig.SB = mIniParserHelper.ReadString("Test", "SerialPortDefaultSelectSB", "1");
                    tempCommunicateConfig.serialPortConfig.DB = mIniParserHelper.ReadString("Test", "SerialPortDefaultSelectDB", "8");
                    // The protocol name is used both as the inner key and as
                    // serialPortEthernetProtocol. The picture name later built from the field
                    // therefore matches the key, e.g. "SerialPort_Default".
                    mConmunicateConfigMap["SerialPort"]["Default"] = tempCommunicateConfig;
                    // The flag is set inside each enabled block rather than on group selection, so
                    // a selected group with no enabled protocol does not count as configured.
                    this.mHasConmunicateConfigFlag = true;
                }

               

                // M3612T1 falls back to "460800" baud with "Even" parity, unlike the default
                // protocol's "115200" and "None".
                if (mIniParserHelper.ReadBool("Test", "IsSelectSerialPortM3612T1", false))
                {
                    CommunicateConfig tempCommunicateConfig = new CommunicateConfig();
                    tempCommunicateConfig.communicateType = CommunicateType.SerialPort;
                    tempCommunicateConfig.serialPortEthernetProtocol = "M3612T1";
                    tempCommunicateConfig.serialPortConfig.PortName = mIniParserHelper.ReadString("Test", "SerialPortM3612T1SelectedCOM", "");
                    tempCommunicateConfig.serialPortConfig.BaudRate = mIniParserHelper.ReadString("Test", "SerialPortM3612T1SelectBaudRate", "460800");
                    tempCommunicateConfig.serialPortConfig.ParityBit = mIniParserHelper.ReadString("Test", "SerialPortM3612T1SelectParityBit", "Even");
                    tempCommunicateConfig.serialPortConfig.SB = mIniParserHelper.ReadString("Test", "SerialPortM3612T1SelectSB", "1");
                    tempCommunicateConfig.serialPortConfig.DB = mIniParserHelper.ReadString("Test", "SerialPortM3612T1SelectDB", "8");
                    mConmunicateConfigMap["SerialPort"]["M3612T1"] = tempCommunicateConfig;
                    this.mHasConmunicateConfigFlag = true;
                }           
                // RS485_A6 falls back to "230400" baud with even parity, one stop bit and eight
                // data bits.
                if (mIniParserHelper.ReadBool("Test", "IsSelectSerialPortRS485_A6", false))
                {
                    CommunicateConfig tempCommunicateConfig = new CommunicateConfig();
                    tempCommunicateConfig.communicateType = CommunicateType.SerialPort;
                    tempCommunicateConfig.serialPortEthernetProtocol = "RS485_A6";
                    tempCommunicateConfig.serialPortConfig.PortName = mIniParserHelper.ReadString("Test", "SerialPortRS485_A6SelectedCOM", "");
                    tempCommunicateConfig.serialPortConfig.BaudRate = mIniParserHelper.ReadString("Test", "SerialPortRS485_A6SelectBaudRate", "230400");
                    tempCommunicateConfig.serialPortConfig.ParityBit = mIniParserHelper.ReadString("Test", "SerialPortRS485_A6SelectParityBit", "Even");
                    tempCommunicateConfig.serialPortConfig.SB = mIniParserHelper.ReadString("Test", "SerialPortRS485_A6SelectSB", "1");
                    tempCommunicateConfig.serialPortConfig.DB = mIniParserHelper.ReadString("Test", "SerialPortRS485_A6SelectDB", "8");
                    mConmunicateConfigMap["SerialPort"]["RS485_A6"] = tempCommunicateConfig;
                    this.mHasConmunicateConfigFlag = true;
                }

                // RS485_A10 and RS485_A11 share the same fallbacks: "460800" baud, "Even" parity,
                // one stop bit, eight data bits.
                if (mIniParserHelper.ReadBool("Test", "IsSelectSerialPortRS485_A10", false))
                {
                    CommunicateConfig tempCommunicateConfig = new CommunicateConfig();
                    tempCommunicateConfig.communicateType = CommunicateType.SerialPort;
                    tempCommunicateConfig.serialPortEthernetProtocol = "RS485_A10";
                    tempCommunicateConfig.serialPortConfig.PortName = mIniParserHelper.ReadString("Test", "SerialPortRS485_A10SelectedCOM", "");
                    tempCommunicateConfig.serialPortConfig.BaudRate = mIniParserHelper.ReadString("Test", "SerialPortRS485_A10SelectBaudRate", "460800");
                    tempCommunicateConfig.serialPortConfig.ParityBit = mIniParserHelper.ReadString("Test", "SerialPortRS485_A10SelectParityBit", "Even");
                    tempCommunicateConfig.serialPortConfig.SB = mIniParserHelper.ReadString("Test", "SerialPortRS485_A10SelectSB", "1");
                    tempCommunicateConfig.serialPortConfig.DB = mIniParserHelper.ReadString("Test", "SerialPortRS485_A10SelectDB", "8");
                    mConmunicateConfigMap["SerialPort"]["RS485_A10"] = tempCommunicateConfig;
                    this.mHasConmunicateConfigFlag = true;
                }

                if (mIniParserHelper.ReadBool("Test", "IsSelectSerialPortRS485_A11", false))
                {
                    CommunicateConfig tempCommunicateConfig = new CommunicateConfig();
                    tempCommunicateConfig.communicateType = CommunicateType.SerialPort;
                    tempCommunicateConfig.serialPortEthernetProtocol = "RS485_A11";
                    tempCommunicateConfig.serialPortConfig.PortName = mIniParserHelper.ReadString("Test", "SerialPortRS485_A11SelectedCOM", "");
                    tempCommunicateConfig.serialPortConfig.BaudRate = mIniParserHelper.ReadString("Test", "SerialPortRS485_A11SelectBaudRate", "460800");
                    tempCommunicateConfig.serialPortConfig.ParityBit = mIniParserHelper.ReadString("Test", "SerialPortRS485_A11SelectParityBit", "Even");
                    tempCommunicateConfig.serialPortConfig.SB = mIniParserHelper.ReadString("Test", "SerialPortRS485_A11SelectSB", "1");
                    tempCommunicateConfig.serialPortConfig.DB = mIniParserHelper.ReadString("Test", "SerialPortRS485_A11SelectDB", "8");
                    mConmunicateConfigMap["SerialPort"]["RS485_A11"] = tempCommunicateConfig;
                    this.mHasConmunicateConfigFlag = true;
                }

                // RS485_Stream uses the same "230400" baud fallback as RS485_A6.
                if (mIniParserHelper.ReadBool("Test", "IsSelectSerialPortRS485_Stream", false))
                {
                    CommunicateConfig tempCommunicateConfig = new CommunicateConfig();
                    tempCommunicateConfig.communicateType = CommunicateType.SerialPort;
                    tempCommunicateConfig.serialPortEthernetProtocol = "RS485_Stream";
                    tempCommunicateConfig.serialPortConfig.PortName = mIniParserHelper.ReadString("Test", "SerialPortRS485_StreamSelectedCOM", "");
                    tempCommunicateConfig.serialPortConfig.BaudRate = mIniParserHelper.ReadString("Test", "SerialPortRS485_StreamSelectBaudRate", "230400");
                    tempCommunicateConfig.serialPortConfig.ParityBit = mIniParserHelper.ReadString("Test", "SerialPortRS485_StreamSelectParityBit", "Even");
                    tempCommunicateConfig.serialPortConfig.SB = mIniParserHelper.ReadString("Test", "SerialPortRS485_StreamSelectSB", "1");
                    tempCommunicateConfig.serialPortConfig.DB = mIniParserHelper.ReadString("Test", "SerialPortRS485_StreamSelectDB", "8");
                    mConmunicateConfigMap["SerialPort"]["RS485_Stream"] = tempCommunicateConfig;
                    this.mHasConmunicateConfigFlag = true;
                }
            }




            // The Ethernet group uses the same protocol names as the serial group. A protocol
            // enabled on both links therefore appears under two group keys as two separate
            // objects.
            if (this.Items[1].IsSelected == true)
            {
                mConmunicateConfigMap["Ethernet"] = new Dictionary<string, CommunicateConfig>();
                // Ethernet entries fill ethernetConfig instead of serialPortConfig, and the
                // protocol name again goes into serialPortEthernetProtocol.
                if (mIniParserHelper.ReadBool("Test", "IsSelectEthernetDefault", false))
                {
                    CommunicateConfig tempCommunicateConfig = new CommunicateConfig();
                    tempCommunicateConfig.communicateType = CommunicateType.Ethernet;
                    tempCommunicateConfig.serialPortEthernetProtocol = "Default";
                    // The link type string falls back to "TCP Client". The local adapter and
                    // target address fall back to empty strings.
                    tempCommunicateConfig.ethernetConfig.ethernetType = mIniParserHelper.ReadString("Test", "EthernetDefaultSelectTypeNet", "TCP Client");
                    tempCommunicateConfig.ethernetConfig.LocalAddr = mIniParserHelper.ReadString("Test", "EthernetDefaultSelectedAdapter", "");
                    // Ports are read as integers, unlike the serial fields, with 4008 as the
                    // fallback for both the local and the target side.
                    tempCommunicateConfig.ethernetConfig.LocalPort = mIniParserHelper.ReadInt("Test", "EthernetDefaultLpPort", 4008);
                    tempCommunicateConfig.ethernetConfig.TargetAddr = mIniParserHelper.ReadString("Test", "EthernetDefaultSelectedIp", "");
                    tempCommunicateConfig.ethernetConfig.TargetPort = mIniParserHelper.ReadInt("Test", "EthernetDefaultTpPort", 4008);
                    mConmunicateConfigMap["Ethernet"]["Default"] = tempCommunicateConfig;
                    this.mHasConmunicateConfigFlag = true;
                }

                // Same layout as the default block. Only the key prefix and the stored protocol
                // name differ, and the fallbacks are identical.
                if (mIniParserHelper.ReadBool("Test", "IsSelectEthernetM3612T1", false))
                {
                    CommunicateConfig tempCommunicateConfig = new CommunicateConfig();
                    tempCommunicateConfig.communicateType = CommunicateType.Ethernet;
                    tempCommunicateConfig.serialPortEthernetProtocol = "M3612T1";
                    tempCommunicateConfig.ethernetConfig.ethernetType = mIniParserHelper.ReadString("Test", "EthernetM3612T1SelectTypeNet", "TCP Client");
                    tempCommunicateConfig.ethernetConfig.LocalAddr = mIniParserHelper.ReadString("Test", "EthernetM3612T1SelectedAdapter", "");
                    tempCommunicateConfig.ethernetConfig.LocalPort = mIniParserHelper.ReadInt("Test", "EthernetM3612T1LpPort", 4008);
                    tempCommunicateConfig.ethernetConfig.TargetAddr = mIniParserHelper.ReadString("Test", "EthernetM3612T1SelectedIp", "");
                    tempCommunicateConfig.ethernetConfig.TargetPort = mIniParserHelper.ReadInt("Test", "EthernetM3612T1TpPort", 4008);
                    mConmunicateConfigMap["Ethernet"]["M3612T1"] = tempCommunicateConfig;
                    this.mHasConmunicateConfigFlag = true;
                }

                if (mIniParserHelper.ReadBool("Test", "IsSelectEthernetRS485_A6", false))
                {
                    CommunicateConfig tempCommunicateConfig = new CommunicateConfig();   
                    tempCommunicateConfig.communicateType = CommunicateType.Ethernet;
                    tempCommunicateConfig.serialPortEthernetProtocol = "RS485_A6";
                    tempCommunicateConfig.ethernetConfig.ethernetType = mIniParserHelper.ReadString("Test", "EthernetRS485_A6SelectTypeNet", "TCP Client");
                    tempCommunicateConfig.ethernetConfig.LocalAddr = mIniParserHelper.ReadString("Test", "EthernetRS485_A6SelectedAdapter", "");
                    tempCommunicateConfig.ethernetConfig.LocalPort = mIniParserHelper.ReadInt("Test", "EthernetRS485_A6LpPort", 4008);
                    tempCommunicateConfig.ethernetConfig.TargetAddr = mIniParserHelper.ReadString("Test", "EthernetRS485_A6SelectedIp", "");
                    tempCommunicateConfig.ethernetConfig.TargetPort = mIniParserHelper.ReadInt("Test", "EthernetRS485_A6TpPort", 4008);
                    mConmunicateConfigMap["Ethernet"]["RS485_A6"] = tempCommunicateConfig;
                    this.mHasConmunicateConfigFlag = true;
                }

                if (mIniParserHelper.ReadBool("Test", "IsSelectEthernetRS485_A10", false))
                {
                    CommunicateConfig tempCommunicateConfig = new CommunicateConfig();
                    tempCommunicateConfig.communicateType = CommunicateType.Ethernet;
                    tempCommunicateConfig.serialPortEthernetProtocol = "RS485_A10";
                    tempCommunicateConfig.ethernetConfig.ethernetType = mIniParserHelper.ReadString("Test", "EthernetRS485_A10SelectTypeNet", "TCP Client");
                    tempCommunicateConfig.ethernetConfig.LocalAddr = mIniParserHelper.ReadString("Test", "EthernetRS485_A10SelectedAdapter", "");
                    tempCommunicateConfig.ethernetConfig.LocalPort = mIniParserHelper.ReadInt("Test", "EthernetRS485_A10LpPort", 4008);
                    tempCommunicateConfig.ethernetConfig.TargetAddr = mIniParserHelper.ReadString("Test", "EthernetRS485_A10SelectedIp", "");
                    tempCommunicateConfig.ethernetConfig.TargetPort = mIniParserHelper.ReadInt("Test", "EthernetRS485_A10TpPort", 4008);
                    mConmunicateConfigMap["Ethernet"]["RS485_A10"] = tempCommunicateConfig;
                    this.mHasConmunicateConfigFlag = true;
                }

                if (mIniParserHelper.ReadBool("Test", "IsSelectEthernetRS485_A11", false))
                {
                    CommunicateConfig tempCommunicateConfig = new CommunicateConfig();
                    tempCommunicateConfig.communicateType = CommunicateType.Ethernet;
                    tempCommunicateConfig.serialPortEthernetProtocol = "RS485_A11";
                    tempCommunicateConfig.ethernetConfig.ethernetType = mIniParserHelper.ReadString("Test", "EthernetRS485_A11SelectTypeNet", "TCP Client");
                    tempCommunicateConfig.ethernetConfig.LocalAddr = mIniParserHelper.ReadString("Test", "EthernetRS485_A11SelectedAdapter", "");
                    tempCommunicateConfig.ethernetConfig.LocalPort = mIniParserHelper.ReadInt("Test", "EthernetRS485_A11LpPort", 4008);
                    tempCommunicateConfig.ethernetConfig.TargetAddr = mIniParserHelper.ReadString("Test", "EthernetRS485_A11SelectedIp", "");
                    tempCommunicateConfig.ethernetConfig.TargetPort = mIniParserHelper.ReadInt("Test", "EthernetRS485_A11TpPort", 4008);
                    mConmunicateConfigMap["Ethernet"]["RS485_A11"] = tempCommunicateConfig;
                    this.mHasConmunicateConfigFlag = true;
                }

                if (mIniParserHelper.ReadBool("Test", "IsSelectEthernetRS485_Stream", false))
                {
                    CommunicateConfig tempCommunicateConfig = new CommunicateConfig();
                    tempCommunicateConfig.communicateType = CommunicateType.Ethernet;
                    tempCommunicateConfig.serialPortEthernetProtocol = "RS485_Stream";
                    tempCommunicateConfig.ethernetConfig.ethernetType = mIniParserHelper.ReadString("Test", "EthernetRSRS485_StreamSelectTypeNet", "TCP Client");
                    tempCommunicateConfig.ethernetConfig.LocalAddr = mIniParserHelper.ReadString("Test", "EthernetRSRS485_StreamSelectedAdapter", "");
                    tempCommunicateConfig.ethernetConfig.LocalPort = mIniParserHelper.ReadInt("Test", "EthernetRSRS485_StreamLpPort", 4008);
                    tempCommunicateConfig.ethernetConfig.TargetAddr = mIniParserHelper.ReadString("Test", "EthernetRS485_StreamSelectedIp", "");
                    tempCommunicateConfig.ethernetConfig.TargetPort = mIniParserHelper.ReadInt("Test", "EthernetRS485_StreamTpPort", 4008);
                    mConmunicateConfigMap["Ethernet"]["RS485_Stream"] = tempCommunicateConfig;
                    this.mHasConmunicateConfigFlag = true;
                }
            }

            // EtherCAT has no protocol flags. Selecting the group always adds exactly one
            // "Default" entry and sets the flag, even when no network card name is stored and the
            // empty-string fallback is used.
            if (this.Items[2].IsSelected == true)
            {
                mConmunicateConfigMap["Ethercat"] = new Dictionary<string, CommunicateConfig>();
                CommunicateConfig tempCommunicateConfig = new CommunicateConfig();
                tempCommunicateConfig.communicateType = CommunicateType.Ethercat;
                // Only the network card name is assigned on this object. The serial, Ethernet and
                // CAN sub-settings are not touched here.
                tempCommunicateConfig.EhercatWorkCard = mIniParserHelper.ReadString("Test", "SelectedNetworkCard", "");
                mConmunicateConfigMap["Ethercat"]["Default"] = tempCommunicateConfig;
                this.mHasConmunicateConfigFlag = true;
            }




            // CAN offers two protocols, Default and M8232B3, each with its own INI enable flag.
            if (this.Items[3].IsSelected == true)
            {
                mConmunicateConfigMap["CAN"] = new Dictionary<string, CommunicateConfig>();

                if (mIniParserHelper.ReadBool("Test", "IsSelectCANDefault", false))
                {
                    CommunicateConfig tempCommunicateConfig = new CommunicateConfig();
                    tempCommunicateConfig.communicateType = CommunicateType.Can;
                    // canType comes from the SelectTypeCAN property rather than the INI file. The
                    // value it holds at call time is captured into each CAN config built in this
                    // call.
                    tempCommunicateConfig.canConfig.canType = SelectTypeCAN;
                    tempCommunicateConfig.canConfig.Protocol = "Default";
                    // Bit rate and frame ID stay strings, e.g. "1Mbps" and "0x80", and are not
                    // parsed here.
                    tempCommunicateConfig.canConfig.CanBaudRate = mIniParserHelper.ReadString("Test", "CANDefaultSelectCanBaudRate", "1Mbps");
                    tempCommunicateConfig.canConfig.SendframeID = mIniParserHelper.ReadString("Test", "CANDefaultSendframeID", "0x80");
                    mConmunicateConfigMap["CAN"]["Default"] = tempCommunicateConfig;
                    this.mHasConmunicateConfigFlag = true;
                }
                // M8232B3 fills the same fields as Default, plus three extra frame IDs.
                if (mIniParserHelper.ReadBool("Test", "IsSelectCANM8232B3", false))
                {
                    CommunicateConfig tempCommunicateConfig = new CommunicateConfig();
                    tempCommunicateConfig.communicateType = CommunicateType.Can;
                    tempCommunicateConfig.canConfig.canType = SelectTypeCAN;
                    tempCommunicateConfig.canConfig.Protocol = "M8232B3";
                    tempCommunicateConfig.canConfig.CanBaudRate = mIniParserHelper.ReadString("Test", "CANM8232B3SelectCanBaudRate", "1Mbps");
                    tempCommunicateConfig.canConfig.SendframeID = mIniParserHelper.ReadString("Test", "CANM8232B3SendframeID", "0x80");
                    // The three extra frame IDs fall back to "0x291", "0x292" and "0x293". Their
                    // INI keys carry no CAN or protocol prefix, unlike the send frame ID key
                    // above.
                    tempCommunicateConfig.canConfig.FxFyframeID = mIniParserHelper.ReadString("Test", "FxFyframeID", "0x291");
                    tempCommunicateConfig.canConfig.FzMxframeID = mIniParserHelper.ReadString("Test", "FzMxframeID", "0x292");
                    tempCommunicateConfig.canConfig.MyMzframeID = mIniParserHelper.ReadString("Test", "MyMzframeID", "0x293");
                    mConmunicateConfigMap["CAN"]["M8232B3"] = tempCommunicateConfig;
                    this.mHasConmunicateConfigFlag = true;
                }
            }



            // CAN FD settings go into canFDConfig. Unlike CAN, they carry no canType.
            if (this.Items[4].IsSelected == true)
            {
                mConmunicateConfigMap["CANFD"] = new Dictionary<string, CommunicateConfig>();

                if (mIniParserHelper.ReadBool("Test", "IsSelectCANFDDefault", false))
                {
                    CommunicateConfig tempCommunicateConfig = new CommunicateConfig();
                    tempCommunicateConfig.communicateType = CommunicateType.CanFD;
                    tempCommunicateConfig.canFDConfig.Protocol = "Default";
                    // CAN FD has two rates: a nominal one falling back to "1Mbps" and a data one
                    // falling back to "5Mbps".
                    tempCommunicateConfig.canFDConfig.NominalBaudRate = mIniParserHelper.ReadString("Test", "CANDefaultSelectCanFDNominalBaudRate", "1Mbps");
                    tempCommunicateConfig.canFDConfig.DataBaudRate = mIniParserHelper.ReadString("Test", "CANDefaultSelectCanFDataBaudRate", "5Mbps");
                    tempCommunicateConfig.canFDConfig.SendframeID = mIniParserHelper.ReadString("Test", "CANDefaultCanFdSendframeID", "0x80");
                    mConmunicateConfigMap["CANFD"]["Default"] = tempCommunicateConfig;
                    this.mHasConmunicateConfigFlag = true;
                }

                if (mIniParserHelper.ReadBool("Test", "IsSelectCANFDM8232B3", false))
                {
                    CommunicateConfig tempCommunicateConfig = new CommunicateConfig();
                    tempCommunicateConfig.communicateType = CommunicateType.CanFD;
                    tempCommunicateConfig.canFDConfig.Protocol = "M8232B3";
                    tempCommunicateConfig.canFDConfig.NominalBaudRate = mIniParserHelper.ReadString("Test", "CANM8232B3SelectCanFDNominalBaudRate", "1Mbps");
                    tempCommunicateConfig.canFDConfig.DataBaudRate = mIniParserHelper.ReadString("Test", "CANM8232B3SelectCanFDataBaudRate", "5Mbps");
                    tempCommunicateConfig.canFDConfig.SendframeID = mIniParserHelper.ReadString("Test", "CANM8232B3CanFdSendframeID", "0x80");
                    // These keys carry a CanFd prefix, so they are stored apart from the CAN frame
                    // IDs but share the same fallback values.
                    tempCommunicateConfig.canFDConfig.FxFyframeID = mIniParserHelper.ReadString("Test", "CanFdFxFyframeID", "0x291");
                    tempCommunicateConfig.canFDConfig.FzMxframeID = mIniParserHelper.ReadString("Test", "CanFdFzMxframeID", "0x292");
                    tempCommunicateConfig.canFDConfig.MyMzframeID = mIniParserHelper.ReadString("Test", "CanFdMyMzframeID", "0x293");
                    mConmunicateConfigMap["CANFD"]["M8232B3"] = tempCommunicateConfig;
                    this.mHasConmunicateConfigFlag = true;
                }
            }
        }
      
        ///<summary>
        /// 预先值设置通讯参数
        ///</summary>
        public void PreSetCommunicateConfig()
        {
            // The map is rebuilt on every call, so IsExecute marks set on objects from an earlier
            // call are dropped along with the old map.
            SetCommunicateConfig();
            // When nothing was enabled, control goes straight to the done label.
            // mCommunicatePictureName and the page view model are then left untouched.
            if (this.mHasConmunicateConfigFlag == true)
            {
                // Selection order: a SerialPort "Default" entry wins when present. Otherwise the
                // first entry not yet marked, across all groups, is used.
                if (this.mConmunicateConfigMap.ContainsKey("SerialPort"))
                {
                    // This entry is taken without checking its IsExecute value, unlike the search
                    // paths below.
                    if (this.mConmunicateConfigMap["SerialPort"].ContainsKey("Default"))
                    {
                        // Setting a field through the indexer like this only compiles for a
                        // reference type. The mark is therefore stored on the same object the map
                        // holds.
                        this.mConmunicateConfigMap["SerialPort"]["Default"].IsExecute = true;
                        // The name follows the same group-underscore-protocol format the searches
                        // below build.
                        this.mCommunicatePictureName = "SerialPort_Default";
                        // The page view model receives the same instance that stays in the map.
                        mRDPageViewModel.SetCommunicateConfig(this.mConmunicateConfigMap["SerialPort"]["Default"]);
                    }
                    else
                    {
                        // Reached when the SerialPort group was selected but its Default protocol
                        // was not enabled. The search covers every group, not just SerialPort, in
                        // the enumeration order of the outer and inner dictionaries. An empty
                        // inner dictionary contributes nothing and is passed over.
                        foreach (KeyValuePair<String, Dictionary<String, CommunicateConfig>> itme in this.mConmunicateConfigMap)
                        {
                            foreach (KeyValuePair<String, CommunicateConfig> kv in itme.Value)
                            {
                                // An entry already marked is skipped, so the first unmarked one in
                                // enumeration order is chosen.
                                if (kv.Value.IsExecute == false)
                                {
                                    // The entry is marked before the switch, so it stays recorded
                                    // as taken even when no case matches.
                                    kv.Value.IsExecute = true;
                                    // The picture name joins group and protocol: a CAN entry with
                                    // Protocol "M8232B3" gives "CAN_M8232B3". EtherCAT always
                                    // gives the fixed name "Ethercat". With no default case, any
                                    // other type keeps the previous picture name but is still
                                    // passed on.
                                    switch (kv.Value.communicateType)
                                    {
                                        case CommunicateType.SerialPort:
                                            // Serial and Ethernet entries both keep their protocol
                                            // in serialPortEthernetProtocol, so those two cases
                                            // read the same field.
                                            this.mCommunicatePictureName = "SerialPort_" + kv.Value.serialPortEthernetProtocol;
                                            break;
                                        case CommunicateType.Ethernet:
                                            this.mCommunicatePictureName = "Ethernet_" + kv.Value.serialPortEthernetProtocol;
                                            break;                                        
                                        case CommunicateType.Ethercat:
                                            this.mCommunicatePictureName = "Ethercat";
                                            break;
                                        case CommunicateType.Can:
                                            // CAN and CAN FD keep the protocol inside their own
                                            // sub-configs, so these cases read canConfig and
                                            // canFDConfig instead.
                                            this.mCommunicatePictureName = "CAN_" + kv.Value.canConfig.Protocol;
                                            break;
                                        case CommunicateType.CanFD:
                                            this.mCommunicatePictureName = "CANFD_" + kv.Value.canFDConfig.Protocol;
                                            break;
                                    }
                                    // Only the chosen entry reaches the page view model; the rest
                                    // stay in the map unmarked.
                                    mRDPageViewModel.SetCommunicateConfig(kv.Value);
                                    // goto leaves both nested foreach loops at once, so at most
                                    // one config is handed over per call. A break here would only
                                    // leave the inner loop and the outer loop would keep
                                    // searching.
                                    goto done;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // No SerialPort group was selected, so the same first-unmarked search runs
                    // over the groups that were.
                    foreach (KeyValuePair<String, Dictionary<String, CommunicateConfig>> itme in this.mConmunicateConfigMap)
                    {
                        foreach (KeyValuePair<String, CommunicateConfig> kv in itme.Value)
                        {
                            if (kv.Value.IsExecute == false)
                            {
                                kv.Value.IsExecute = true;
                                // This switch has the same mapping as the one above. Both copies
                                // must change together to keep picture names consistent between
                                // the two paths.
                                switch (kv.Value.communicateType)
                                {
                                    case CommunicateType.SerialPort:
                                        this.mCommunicatePictureName = "SerialPort_" + kv.Value.serialPortEthernetProtocol;
                                        break;
                                    case CommunicateType.Ethernet:
                                        this.mCommunicatePictureName = "Ethernet_" + kv.Value.serialPortEthernetProtocol;
                                        break;
                                    case CommunicateType.Ethercat:
                                        this.mCommunicatePictureName = "Ethercat";
                                        break;
                                    case CommunicateType.Can:
                                        this.mCommunicatePictureName = "CAN_" + kv.Value.canConfig.Protocol;
                                        break;
                                    case CommunicateType.CanFD:
                                        this.mCommunicatePictureName = "CANFD_" + kv.Value.canFDConfig.Protocol;
                                        break;
                                }
                                // As above, the handed-over object is the one still held in the
                                // map, now marked.
                                mRDPageViewModel.SetCommunicateConfig(kv.Value);
                                // Exits both loops after the first match, just as in the branch
                                // above.
                                goto done;
                            }
                        }
                    }
                }
            }

            // Every path ends here, including no enabled configs and no unmarked entry found.
            // Thread.Sleep blocks the calling thread for about ten milliseconds before the method
            // returns.
            done:
            Thread.Sleep(10);
        }
    }
}
