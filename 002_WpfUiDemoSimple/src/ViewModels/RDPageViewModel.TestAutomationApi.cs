/*
 * Gives external test code a way to drive the page's acquisition. It can start the SOEM server on
 * a free port starting at 8888 and read or apply the communication settings. It can read EtherCAT
 * slave serial numbers, run a timed or open-ended test and pick the active channels. Calls that
 * change the connection first close any open one through TestConnectOrStop, which is used as a
 * toggle: called while ConnectFlag is set it disconnects, otherwise it connects and returns
 * whether that worked. Several steps wait on fixed sleeps for device replies instead of waiting on
 * a signal.
 */
using System;
using System.ComponentModel;
using Wpf.Ui.Demo.Simple.Common;
using System.Linq;
using System.Windows.Controls;
using Wpf.Ui.Demo.Simple.Models;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;
using System.Windows.Markup;
using System.Windows;
using System.Security.AccessControl;
using sriModernUI;
using System.Windows.Interop;
using System.Text.RegularExpressions;
using pelmeNex;
using Wpf.Ui.Demo.Simple.Views.Control;
using System.Net.Sockets;
using System.Threading.Channels;
using System.Text;
using System.Text.Json;
using ClosedXML.Excel;
using System.Collections.Concurrent;

namespace Wpf.Ui.Demo.Simple.ViewModels
{
    public partial class RDPageViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Subscribes all three handlers before Start so no early datagram is missed, then waits
        /// one second before stopping the TCP client.
        /// </summary>
        private void OnStartUdpServerThreadFunction()
        {
            mTCPServerSOEM = new TCPServerSOEM();
            mTCPServerSOEM.SOEMDataDataReceived += OnSOEMDataReceived;
            mTCPServerSOEM.SOEMSlavesDataReceived += OnSOEMSlavesDataReceived;
            mTCPServerSOEM.DatagramReceived += OnDatagramReceived;
            UDP_SERVER_PORT = FindNextAvailableUdpPort(8888);
            mTCPServerSOEM.Start(UDP_SERVER_PORT);
            System.Threading.Thread.Sleep(1000);
            StopTcpClient();
        }
        /// <summary>
        /// Tries startPort, startPort+1 and so on, up to maxAttempts ports, stopping early past
        /// 65535. Returns -1 if none is free. For example, startPort 65500 tests only 65500 to
        /// 65535 (36 ports) before giving up. Each candidate is tested with IsTcpPortAvailable.
        /// </summary>
        public int FindNextAvailableUdpPort(int startPort, int maxAttempts = 100)
        {
            for (int i = 0; i < maxAttempts; i++)
            {
                int port = startPort + i;
                if (port > 65535)
                {
                    break;
                }

                if (IsTcpPortAvailable(port))
                {
                    return port;
                }
            }

            return -1;
        }
        /// <summary>
        /// Judges a port free if a UdpClient can bind to it. The client is disposed at once, so the
        /// port is released again before this returns.
        /// </summary>
        public bool IsUdpPortAvailable(int port)
        {
            if (port < 1 || port > 65535)
                return false;

            try
            {
                using (var udpClient = new UdpClient(port))
                {
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// Only ports with an active TCP listener count as taken. Ports used just by established
        /// connections or UDP sockets still report as available. Values outside 1 to 65535 are
        /// rejected before the system is queried.
        /// </summary>
        public bool IsTcpPortAvailable(int port)
        {
            if (port < 1 || port > 65535)
                return false;

            var ipGlobalProperties = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties();
            var tcpConnections = ipGlobalProperties.GetActiveTcpListeners();

            foreach (var endpoint in tcpConnections)
            {
                if (endpoint.Port == port)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Only stores the flag; nothing else in this method reads or acts on it.
        /// </summary>
        public void SetCommunicateTestStatus(bool flag)
        {
            mIsCommunicateTestFlag = flag;
        }
        /// <summary>
        /// Reports success as soon as any entry of G_SaveData holds at least one item. An empty
        /// dictionary, or one whose lists are all empty, gives false.
        /// </summary>
        public bool GetCommunicateResult()
        {
            bool res = false;
            foreach (var kvp in G_SaveData)
            {
                if(kvp.Value.Count > 0)
                {
                    res = true;
                    break;
                }
            }
            return res;
        }
        /// <summary>
        /// The server is stopped first, then the TCP client; an open acquisition is closed and its
        /// serial port cleared only when ConnectFlag is set.
        /// </summary>
        public void CloseWindow()
        {
            mTCPServerSOEM.Stop();
            System.Threading.Thread.Sleep(1);
            StopTcpClient();
            if (ConnectFlag)
            {
                TestConnectOrStop();
                mDASModule.ClearSerialPort();
            }
        }
        /// <summary>
        /// Maps the SelectCommunicate index back to a CommunicateType. Only serial port and
        /// Ethernet carry SelectProtocol, and only CAN carries its protocol name. An index outside
        /// 0 to 4 returns the config exactly as newly constructed.
        /// </summary>
        public CommunicateConfig GetCommunicateConfig()
        {
            CommunicateConfig config = new CommunicateConfig();
            switch (SelectCommunicate)
            {
                case 0:
                    config.communicateType = CommunicateType.SerialPort;
                    config.serialPortEthernetProtocol = SelectProtocol;
                    break;
                case 1:
                    config.communicateType = CommunicateType.Ethernet;
                    config.serialPortEthernetProtocol = SelectProtocol;
                    break;
                case 2:
                    config.communicateType = CommunicateType.Ethercat;
                    break;
                case 3:
                    config.communicateType = CommunicateType.Can;
                    config.canConfig.Protocol = SelectCanProtol;
                    break;
                case 4:
                    config.communicateType = CommunicateType.CanFD;
                    break;
            }

            return config;
        }

        /// <summary>
        /// Sends "0:0" to the server, then stops data upload so replies can be read, then queries
        /// each slave in turn. Slaves are addressed from 1, so the first slave gets "1:AT+SID=?".
        /// </summary>
        public bool GetSlaveEthercatSn(ref Dictionary<int, string> idNameMap)
        {
            string data = "0:0\r\n";
            byte[] bytes = Encoding.UTF8.GetBytes(data);
            mTCPServerSOEM.OnTcpSeverSend(bytes);
            Thread.Sleep(50);
            mTCPServerSOEM.SetIsStopUploadData(true);
            List<string> snCodeList = new List<string>();
            mIsEthercatSIDFlag = true;
            // mIsEthercatSID is cleared before each query and read after a 150 ms wait. If it is
            // still empty, that slave is reported and the method returns false. Entries already
            // written to idNameMap stay there.
            for (int i=0;i< mSlavesList.Count; ++i)
            {
                mIsEthercatSID = "";
                string cmd = (i + 1).ToString() + ":" + "AT+SID=?\r\n";
                byte[] byteData = Encoding.UTF8.GetBytes(cmd);
                mTCPServerSOEM.OnTcpSeverSend(byteData);
                Thread.Sleep(150);
                if (String.IsNullOrEmpty(mIsEthercatSID))
                {
                    // Dispatcher.Invoke blocks this thread until the user closes the dialog; the
                    // message text follows the current UI language.
                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                    {
                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.ZH_CN)
                        {
                            new MessageBoxDialog("错误", "获取传感器SN号失败：" + mSlavesList[i]).ShowDialog();
                        }
                        else
                        {
                            new MessageBoxDialog("Error", "Failed to obtain sensor SN number:"+mSlavesList[i]).ShowDialog();
                        }
                    }));
                    return false;
                }
                // Takes the shortest text between "SID=" and the next "$". For example, a reply
                // "SID=AB12$OK" yields "AB12", stored under that slave's 1-based number.
                string pattern = @"SID=(.*?)\$";
                Match match = Regex.Match(mIsEthercatSID, pattern);
                if (match.Success)
                {
                    string extractedString = match.Groups[1].Value;
                    // Two slaves reporting the same serial number abort the whole read, because
                    // idNameMap must map each slave to a distinct number.
                    if (snCodeList.Contains(extractedString))
                    {
                        mIsEthercatSIDFlag = false;
                        Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                        {
                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.ZH_CN)
                            {
                                new MessageBoxDialog("错误", "传感器SN号重复：" + mSlavesList[i]).ShowDialog();
                            }
                            else
                            {
                                new MessageBoxDialog("Error", "Sensor SN number repeated:" + mSlavesList[i]).ShowDialog();
                            }
                        }));
                        return false;
                    }
                    snCodeList.Add(extractedString);
                    idNameMap[i + 1] = extractedString;
                }
                else
                {
                    // A reply that lacks the SID=...$ form is treated the same as no reply.
                    mIsEthercatSIDFlag = false;
                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                    {
                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.ZH_CN)
                        {
                            new MessageBoxDialog("错误", "获取传感器SN号失败：" + mSlavesList[i]).ShowDialog();
                        }
                        else
                        {
                            new MessageBoxDialog("Error", "Failed to obtain sensor SN number:" + mSlavesList[i]).ShowDialog();
                        }
                    }));
                    return false;
                }
            }
            mIsEthercatSIDFlag = false;
            return true;
        }
        /// <summary>
        /// An open connection is closed first so the following TestConnectOrStop always opens a new
        /// one. A non-empty autoSaveDir turns AutoSave on; this method never turns it off. If
        /// real-time start fails, the connection is closed again and false is returned.
        /// </summary>
        public bool ExecuteTest(int time,int testSampRate, string fileName, bool adjzero,bool resetZero,int fifoCapacity,string autoSaveDir = "",bool ShowError = false)
        {
            mWriteTestFileName = fileName;
            mTestAutoSaveDir = autoSaveDir;
            RealTimeInput = 0;
            mTestErrorFlag = false;
            if (ConnectFlag)
            {
                TestConnectOrStop();
            }
            if (!string.IsNullOrEmpty(mTestAutoSaveDir))
            {
                AutoSave = true;
            }
            if (TestConnectOrStop())
            {
                mTestAdjZero = adjzero;
                SampRate = testSampRate;
                if (!TestStartRealTime(resetZero))
                {
                    TestConnectOrStop();
                    return false;
                }
                mTestFlag = true;
                //time为0，表示一致采集
                if (SelectCommunicate == 2)
                {
                    // EtherCAT starts a stop-wait thread only for a positive time.
                    if (time > 0)
                    {
                        Thread thread = new Thread(WaiteOpThread) { IsBackground = true };
                        thread.Start(time);
                    }
                }
                else if (SelectCommunicate == 3)
                {
                    // CAN and CAN FD always start a background thread, even when time is 0, and
                    // pass time on to it. The thread is chosen by whether the selected protocol is
                    // "Default".
                    if(SelectCanProtol == "Default")
                    {
                        Thread thread = new Thread(WaiteCanDefaultThread) { IsBackground = true };
                        thread.Start(time);
                    }
                    else
                    {
                        Thread thread = new Thread(WaiteCanM8232B3Thread) { IsBackground = true };
                        thread.Start(time);
                    }                  
                }
                else if (SelectCommunicate == 4)
                {
                    if (SelectCanFDProtol == "Default")
                    {
                        Thread thread = new Thread(WaiteCanDefaultThread_FD) { IsBackground = true };
                        thread.Start(time);
                    }
                    else
                    {
                        Thread thread = new Thread(WaiteCanM8232B3Thread_FD) { IsBackground = true };
                        thread.Start(time);
                    }
                }
                else if (time > 0)
                {
                    // Serial and Ethernet tests use the dispatcher timer; with time 0 no timer is
                    // started, so acquisition continues until stopped elsewhere.
                    mTestValidationTimer.Interval = TimeSpan.FromSeconds(time);
                    mTestValidationTimer.Start();
                }
                return true;
            }
            return false;
        }
        public void SetCommunicateConfig(CommunicateConfig communicateConfig)
        {
            //采集中修改通讯配置，停止采集
            if (ConnectFlag)
            {
                TestConnectOrStop();
            }
            // Each type sets SelectCommunicate to the same index GetCommunicateConfig reads, so a
            // config read back after setting keeps its type. Only that type's fields are copied;
            // settings of the other types are left unchanged. The CAN FD branch does not set
            // SelectCanFDProtol. An unknown type changes nothing beyond the stop above.
            switch (communicateConfig.communicateType)
            {
                case CommunicateType.SerialPort:
                    SelectCommunicate = 0;
                    SelectProtocol = communicateConfig.serialPortEthernetProtocol;
                    SelectedCOM = communicateConfig.serialPortConfig.PortName;
                    SelectBaudRate = communicateConfig.serialPortConfig.BaudRate;
                    SelectParityBit = communicateConfig.serialPortConfig.ParityBit;
                    SelectSB = communicateConfig.serialPortConfig.SB;
                    SelectDB = communicateConfig.serialPortConfig.DB;
                    break;
                case CommunicateType.Ethernet:
                    SelectCommunicate = 1;
                    SelectProtocol = communicateConfig.serialPortEthernetProtocol;
                    SelectTypeNet = communicateConfig.ethernetConfig.ethernetType;
                    SelectedAdapter = communicateConfig.ethernetConfig.LocalAddr;
                    LpPort = communicateConfig.ethernetConfig.LocalPort;
                    SelectedIp = communicateConfig.ethernetConfig.TargetAddr;
                    TpPort = communicateConfig.ethernetConfig.TargetPort;
                    break;
                case CommunicateType.Ethercat:
                    SelectCommunicate = 2;
                    SelectedNetworkCard = communicateConfig.EhercatWorkCard;
                    break;
                case CommunicateType.Can:
                    SelectCommunicate = 3;
                    SelectTypeCAN = communicateConfig.canConfig.canType;
                    SelectCanProtol = communicateConfig.canConfig.Protocol;
                    SelectCanBaudRate = communicateConfig.canConfig.CanBaudRate;
                    SendframeID = communicateConfig.canConfig.SendframeID;
                    FxFyframeID = communicateConfig.canConfig.FxFyframeID;
                    FzMxframeID = communicateConfig.canConfig.FzMxframeID;
                    MyMzframeID = communicateConfig.canConfig.MyMzframeID;
                    break;
                case CommunicateType.CanFD:
                    SelectCommunicate = 4;
                    SelectCanFDNominalBaudRate = communicateConfig.canFDConfig.NominalBaudRate;
                    SelectCanFDataBaudRate = communicateConfig.canFDConfig.DataBaudRate;
                    CanFdSendframeID = communicateConfig.canFDConfig.SendframeID;
                    CanFdFxFyframeID = communicateConfig.canFDConfig.FxFyframeID;
                    CanFdFzMxframeID = communicateConfig.canFDConfig.FzMxframeID;
                    CanFdMyMzframeID = communicateConfig.canFDConfig.MyMzframeID;
                    break;
            }
            return;
        }
        /// <summary>
        /// Unchecks every item, then checks the first chnum in list order. For example, chnum 3
        /// checks items 0, 1 and 2. A value of 0 or less leaves all unchecked. chnum must not
        /// exceed the number of items.
        /// </summary>
        public void SetChannel(int chnum)
        {
            foreach (var item in CheckBoxItems)
            {
                item.IsChecked = false;
            }
            for (int i=0;i< chnum; ++i)
            {
                CheckBoxItems[i].IsChecked = true;
            }
        }
    }
}
