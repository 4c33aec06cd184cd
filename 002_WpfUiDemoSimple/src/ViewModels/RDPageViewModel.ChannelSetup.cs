/*
 * Rebuilds the channel list shown on the real-time page (mRealDataList) and the per-channel
 * buffers that go with it (mVppMap, mCalcZeroMap, G_SaveData, G_ChannalIndexList), according to
 * the communication mode in SelectCommunicate and the selected protocol. It also polls network
 * interfaces and serial ports and brings the bound name collections and selections in line with
 * them, marshalling every collection change onto the UI dispatcher. InitOnlineChart starts two
 * endless background threads that form a pipeline: raw samples from mCalcDataQueue are grouped per
 * channel name into RealtimePlotData batches and put on mRealtimeDataDataQueue, and the second
 * thread takes those batches and draws them on the UI thread. The SOEM callbacks turn per-slave
 * force/torque frames into one combined sample row or into per-slave queues.
 */
using cyvaTro;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Wpf.Ui.Demo.Simple.Common;
using Wpf.Ui.Demo.Simple.Models;

namespace Wpf.Ui.Demo.Simple.ViewModels
{
    public partial class RDPageViewModel : INotifyPropertyChanged
    {

        /// <summary>
        /// Acts only for communication modes 0 and 1, and otherwise just sets the unit. "Default"
        /// hands the rebuild to InitDecouplingSetting and returns without touching SelectUnit. The
        /// two RS485 protocols cut the list down to one MZ channel. Any other new protocol rebuilds
        /// the six standard channels, but only when the old protocol was one of those three. If the
        /// switch is between two other protocols, the list is left as it is.
        /// </summary>
        public void ChangeProtocol(string oldProtocol, string newProtocol)
        {
             if (SelectCommunicate == 0 || SelectCommunicate == 1)
             {
                if (newProtocol == "Default")
                {
                  if (mOnlineDataPloter != null)
                  {
                        mOnlineDataPloter.ClearPloter();
                  }
                  // Passing true makes the inner protocol test of InitDecouplingSetting pass
                  // whatever SelectProtocol holds. Modes 0 and 1 also pass its outer test, so the
                  // list is always rebuilt here.
                  InitDecouplingSetting(true);
                  return;
                }
                else if (newProtocol == "RS485_Stream" || newProtocol == "RS485_ACK")
                {
                    if (mOnlineDataPloter != null)
                    {
                        mOnlineDataPloter.ClearPloter();
                    }
                    // The display list and every per-channel buffer are emptied together so that
                    // no buffer keeps an entry for a channel that is no longer listed.
                    mRealDataList.Clear();
                    G_ChannalIndexList.Clear();
                    mVppMap.Clear();
                    mCalcZeroMap.Clear();
                    G_SaveData.Clear();
                    // One channel with channel number 1 and label "MZ", checked by default. Its
                    // colour is looked up by that label.
                    RealDataItem realDataItem = new RealDataItem
                    {
                         CalcValue = 0d,
                         channelIndex = 1,
                         Value = 0d,
                         Vpp = 0,
                         Offset = 0,
                         CheckBoxContent = "MZ",
                         IsChecked = true,
                         ShowColor = mchannelCoclor["MZ"]
                    };
                    mRealDataList.Add(realDataItem);
                    G_ChannalIndexList.Add(1);
                    // The Vpp and zero maps are keyed by list position (0), while G_SaveData is
                    // keyed by the channel number taken from G_ChannalIndexList (1).
                    mVppMap[0] = new List<double>();
                    mCalcZeroMap[0] = new List<double>();
                    G_SaveData[G_ChannalIndexList[0]] = new List<double>();
                    SelectUnit = "ENG";
                    return;
                }
                else if (oldProtocol == "Default" || oldProtocol == "RS485_Stream" || oldProtocol == "RS485_ACK")
                {
                    if (mOnlineDataPloter != null)
                    {
                        mOnlineDataPloter.ClearPloter();
                    }
                    mRealDataList.Clear();
                    G_ChannalIndexList.Clear();
                    mVppMap.Clear();
                    mCalcZeroMap.Clear();
                    G_SaveData.Clear();
                    // Six channels numbered 1 to 6, labelled from mMapDisplayName[1..6] and all
                    // checked. For example, i = 2 gives channel number 3 with label
                    // mMapDisplayName[3], stored at key 2 in the Vpp and zero maps and at key 3 in
                    // G_SaveData.
                    for (int i = 0; i < 6; i++)
                    {
                        RealDataItem realDataItem = new RealDataItem
                        {
                            CalcValue = 0d,
                            channelIndex = i + 1,
                            Value = 0d,
                            Vpp = 0,
                            Offset = 0,
                            CheckBoxContent = mMapDisplayName[i + 1],
                            IsChecked = true,
                            ShowColor = mchannelCoclor[mMapDisplayName[i + 1]]
                        };
                        mRealDataList.Add(realDataItem);
                        G_ChannalIndexList.Add(i + 1);
                        mVppMap[i] = new List<double>();
                        mCalcZeroMap[i] = new List<double>();
                        G_SaveData[G_ChannalIndexList[i]] = new List<double>();
                    }
                }
                SelectUnit = "ENG";
            }
            else
            {
                SelectUnit = "ENG";
            }
        }

        /// <summary>
        /// Runs only for modes 0 and 1, or mode 3 with the CAN protocol set to "Default". The
        /// single '|' evaluates both operands, and the rebuild happens when SelectProtocol is
        /// "Default", when flag is true, or when the CAN protocol is "Default". The layout depends
        /// on which decoupling view model is enabled, and the 6CH one wins if both are. If neither
        /// is enabled, the list and buffers are cleared and left empty.
        /// </summary>
        public void InitDecouplingSetting(bool flag)
        {
            if (SelectCommunicate == 0 || SelectCommunicate == 1 || (SelectCommunicate == 3 && SelectCanProtol == "Default"))
            {
                if (SelectProtocol == "Default" | flag || SelectCanProtol == "Default")
                {
                   mRealDataList.Clear();
                   mVppMap.Clear();
                   mCalcZeroMap.Clear();
                   G_SaveData.Clear();
                    // In the 6CH layout the first 28 entries of CheckBoxItems are enabled and
                    // every later one is disabled.
                    if (DecouplingSetting6CHViewModel.G_EnableDecouplingSetting6CH)
                    {                      
                        for (int j = 0; j < CheckBoxItems.Count(); j++)
                        {
                            if (j < 28)
                            {
                                CheckBoxItems[j].IsEnabled = true;
                            }
                            else
                            {
                                CheckBoxItems[j].IsEnabled = false;
                            }
                        }
                        // Builds 24 channels in four groups of six: i 1–6 → DA1–DA6, 7–12 →
                        // DB1–DB6, 13–18 → DC1–DC6, 19–24 → DD1–DD6. For example, i = 14 gives
                        // "DC2". Each checked state is read from the "DisPlay" INI section under
                        // the channel label and defaults to false.
                        for (int i = 1; i < 25; i++)
                        {                        
                            if (i < 7)
                            {
                                bool check = mIniParserHelper.ReadBool("DisPlay", "DA" + i.ToString(), false);
                                RealDataItem realDataItem = new RealDataItem
                                {
                                    CalcValue = 0d,
                                    channelIndex = i,
                                    Value = 0d,
                                    Vpp = 0,
                                    Offset = 0,
                                    CheckBoxContent = "DA" + i.ToString(),
                                    IsChecked = check,
                                };
                                // The colour is looked up by the label just built, so
                                // mchannelCoclor needs an entry for every DA/DB/DC/DD label.
                                realDataItem.ShowColor = mchannelCoclor[realDataItem.CheckBoxContent];
                                mRealDataList.Add(realDataItem);
                            }
                            else if (i < 13)
                            {
                                bool check = mIniParserHelper.ReadBool("DisPlay", "DB" + (i - 6).ToString(), false);
                                RealDataItem realDataItem = new RealDataItem
                                {
                                     CalcValue = 0d,
                                    channelIndex = i,
                                    Value = 0d,
                                    Vpp = 0,
                                    Offset = 0,
                                    CheckBoxContent = "DB" + (i - 6).ToString(),
                                    IsChecked = check,
                                };
                                realDataItem.ShowColor = mchannelCoclor[realDataItem.CheckBoxContent];
                                mRealDataList.Add(realDataItem);
                            }
                            else if (i < 19)
                            {
                                bool check = mIniParserHelper.ReadBool("DisPlay", "DC" + (i - 12).ToString(), false);
                                RealDataItem realDataItem = new RealDataItem
                                {
                                    CalcValue = 0d,
                                    channelIndex = i,
                                    Value = 0d,
                                    Vpp = 0,
                                    Offset = 0,
                                    CheckBoxContent = "DC" + (i - 12).ToString(),
                                    IsChecked = check,
                                };
                                realDataItem.ShowColor = mchannelCoclor[realDataItem.CheckBoxContent];
                                mRealDataList.Add(realDataItem);
                            }
                            else
                            {
                                bool check = mIniParserHelper.ReadBool("DisPlay", "DD" + (i - 18).ToString(), false);
                                RealDataItem realDataItem = new RealDataItem
                                {
                                    CalcValue = 0d,
                                    channelIndex = i,
                                    Value = 0d,
                                    Vpp = 0,
                                    Offset = 0,
                                    CheckBoxContent = "DD" + (i - 18).ToString(),
                                    IsChecked = check,
                                };
                                realDataItem.ShowColor = mchannelCoclor[realDataItem.CheckBoxContent];
                                mRealDataList.Add(realDataItem);
                            }
                            // In this layout all three buffers use the channel number 1–24 as key.
                            // The six-channel paths instead key mVppMap and mCalcZeroMap from 0.
                            mVppMap[i] = new List<double>();
                            mCalcZeroMap[i] = new List<double>();
                            G_SaveData[i] = new List<double>();
                        }
                    }
                    else if (DecouplingSetting12CHViewModel.G_EnableDecouplingSetting12CH)
                    {
                        // The 12CH layout enables only the first 14 checkbox items.
                        for (int j = 0; j < CheckBoxItems.Count(); j++)
                        {
                            if (j < 14)
                            {
                                CheckBoxItems[j].IsEnabled = true;
                            }
                            else
                            {
                                CheckBoxItems[j].IsEnabled = false;
                            }
                        }
                        // Builds 18 channels: i 1–12 → CH1–CH12 and i 13–18 → DP1–DP6. For
                        // example, i = 15 gives "DP3". The checked states come from the INI file
                        // in the same way as in the 6CH layout.
                        for (int i = 1; i < 19; i++)
                        {
                            
                            if (i < 13)
                            {
                                bool check = mIniParserHelper.ReadBool("DisPlay", "CH" + i.ToString(), false);
                                RealDataItem realDataItem = new RealDataItem
                                {
                                     CalcValue = 0d,  
                                    channelIndex = i,
                                    Value = 0d,
                                    Vpp = 0,
                                    Offset = 0,
                                    CheckBoxContent = "CH" + i.ToString(),
                                    IsChecked = check,
                                };
                                realDataItem.ShowColor = mchannelCoclor[realDataItem.CheckBoxContent];
                                mRealDataList.Add(realDataItem);
                            }
                            else
                            {
                                bool check = mIniParserHelper.ReadBool("DisPlay", "DP" + (i - 12).ToString(), false);
                                RealDataItem realDataItem = new RealDataItem
                                {
                                    CalcValue = 0d, 
                                    channelIndex = i,
                                    Value = 0d,
                                    Vpp = 0,
                                    Offset = 0,
                                    CheckBoxContent = "DP" + (i - 12).ToString(),
                                    IsChecked = check,
                                };
                                realDataItem.ShowColor = mchannelCoclor[realDataItem.CheckBoxContent];
                                mRealDataList.Add(realDataItem);
                            }
                            mVppMap[i] = new List<double>();
                            mCalcZeroMap[i] = new List<double>();
                            G_SaveData[i] = new List<double>();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the six-channel layout with checked states restored from the INI file. This
        /// happens for mode 0/1 with any protocol other than Default, RS485_Stream and RS485_ACK,
        /// or for mode 3 with a CAN protocol other than "Default". In every other case it leaves
        /// the current list as InitDecouplingSetting built it. Unlike ChangeProtocol, it does not
        /// clear the plotter.
        /// </summary>
        private void Init485()
        {
            if (SelectCommunicate == 0 || SelectCommunicate == 1)
            {
                if (SelectProtocol != "Default" && SelectProtocol != "RS485_Stream" && SelectProtocol != "RS485_ACK")
                {
                   mRealDataList.Clear();
                   mVppMap.Clear();
                   mCalcZeroMap.Clear();
                   G_ChannalIndexList.Clear();
                   G_SaveData.Clear();
                    for (int i = 0; i < 6; i++)
                    {
                        // The saved checked state is keyed by the display name, so a channel keeps
                        // its check mark across rebuilds.
                        bool check = mIniParserHelper.ReadBool("DisPlay", mMapDisplayName[i + 1], false);
                        RealDataItem realDataItem = new RealDataItem
                        {
                            CalcValue = 0d,
                            channelIndex = i + 1,
                            Value = 0d,
                            Vpp = 0,
                            Offset = 0,
                            CheckBoxContent = mMapDisplayName[i + 1],
                            IsChecked = check,
                            ShowColor = mchannelCoclor[mMapDisplayName[i + 1]]
                        };
                        mRealDataList.Add(realDataItem);
                        G_ChannalIndexList.Add(i + 1);
                        mVppMap[i] = new List<double>();
                        mCalcZeroMap[i] = new List<double>();
                        G_SaveData[G_ChannalIndexList[i]] = new List<double>();
                    }
                }
            }
            else if (SelectCommunicate == 3)
            {
                // Mode 3 uses the same six-channel layout as the serial modes once a non-default
                // CAN protocol is chosen.
                if (SelectCanProtol != "Default")
                {
                    mRealDataList.Clear();
                    mVppMap.Clear();
                    mCalcZeroMap.Clear();
                    G_ChannalIndexList.Clear();
                    G_SaveData.Clear();
                    for (int i = 0; i < 6; i++)
                    {
                        bool check = mIniParserHelper.ReadBool("DisPlay", mMapDisplayName[i + 1], false);
                        RealDataItem realDataItem = new RealDataItem
                        {
                            CalcValue = 0d,
                            channelIndex = i + 1,
                            Value = 0d,
                            Vpp = 0,
                            Offset = 0,
                            CheckBoxContent = mMapDisplayName[i + 1],
                            IsChecked = check,
                            ShowColor = mchannelCoclor[mMapDisplayName[i + 1]]
                        };
                        mRealDataList.Add(realDataItem);
                        G_ChannalIndexList.Add(i + 1);
                        mVppMap[i] = new List<double>();
                        mCalcZeroMap[i] = new List<double>();
                        G_SaveData[G_ChannalIndexList[i]] = new List<double>();
                    }
                }
            }
        }

        //网卡更新
        private void LoadNetworkCards()
        {
            // Any exception, including from the interface query, ends this refresh silently, and
            // the lists stay as they were until the next call.
            try
            {
                List<string> adapterInfo = new List<string>();
                Dictionary<string, string> netcardId = new Dictionary<string, string>();
                foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // Only Ethernet interfaces are taken, keyed by their Description.
                    if (networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback && networkInterface.NetworkInterfaceType ==NetworkInterfaceType.Ethernet) 
                    {
                        string npfName = networkInterface.Id;
                        // The interface Id has its surrounding braces trimmed and is then
                        // re-wrapped into a capture device path. For example, Id "{X}" becomes
                        // "\Device\NPF_{X}".
                        string okname = npfName.Trim(new char[] { '{', '}' });
                        string results = "\\Device\\NPF_{" + okname + "}";
                        // Add throws if two Ethernet interfaces share a Description, and the catch
                        // below then abandons the whole refresh.
                        netcardId.Add(networkInterface.Description, results);
                        adapterInfo.Add(networkInterface.Description);
                    }
                }
                // ToList takes a snapshot of the names to remove so that NetCardsNames can be
                // changed while looping.
                IEnumerable<string> removedAdapters = NetCardsNames.Except(adapterInfo).ToList();
                foreach (var adapter in removedAdapters)
                {
                    // NetCardsNames is bound to the UI, so it is changed through a synchronous
                    // dispatcher call. The plain map is updated on the calling thread.
                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, () => NetCardsNames.Remove(adapter));
                    mnetCardsMap.Remove(adapter);
                }
                IEnumerable<string> newAdapters = adapterInfo.Except(NetCardsNames);
                foreach (var adapter in newAdapters)
                {
                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, () => NetCardsNames.Add(adapter));
                    mnetCardsMap[adapter] = netcardId[adapter];
                }
                // Replaces the device path of every adapter still present with the one from this
                // scan, so a kept adapter whose Id changed gets the new path.
                foreach (var pair in mnetCardsMap)
                {
                    mnetCardsMap[pair.Key] = netcardId[pair.Key];
                }
                // Keeps the selection valid: it falls back to the first card when the current one
                // vanished, or to an empty string when no cards remain.
                if (!NetCardsNames.Contains(SelectedNetworkCard) && NetCardsNames.Count() > 0)
                {
                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, () => SelectedNetworkCard = NetCardsNames[0]);
                }
                else if (NetCardsNames.Count() == 0 && !string.IsNullOrEmpty(SelectedNetworkCard))
                {
                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, () => SelectedNetworkCard = "");
                }
            }
            catch (Exception)
            {
            }
        }
        //网口更新
        private void LoadNetworkAdapters()
        {
            // Does the same diff-and-sync as LoadNetworkCards, but for Ethernet and Wi-Fi
            // interfaces with an IPv4 address, keeping the address per Description in mIpMap.
            try
            {
                List<string> adapterInfo = new List<string>();
                Dictionary<string, string> ipaddr = new Dictionary<string, string>();
                foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet || networkInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                    {
                        foreach (var ip in networkInterface.GetIPProperties().UnicastAddresses)
                        {
                            // An interface with several IPv4 addresses is added once per address.
                            // Except collapses the duplicates, and ipaddr keeps the last address
                            // seen.
                            if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                            {
                                adapterInfo.Add(networkInterface.Description);
                                ipaddr[networkInterface.Description] = ip.Address.ToString();
                            }
                        }
                    }
                }
                // Snapshot of the vanished adapters, taken before AdapterNames is changed.
                IEnumerable<string> removedAdapters = AdapterNames.Except(adapterInfo).ToList();
                foreach (var adapter in removedAdapters)
                {
                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, () => AdapterNames.Remove(adapter));
                    mIpMap.Remove(adapter);
                }
                IEnumerable<string> newAdapters = adapterInfo.Except(AdapterNames);
                foreach (var adapter in newAdapters)
                {
                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, () => AdapterNames.Add(adapter));
                    mIpMap[adapter] = ipaddr[adapter];
                }
                // Brings the stored IPv4 address of each remaining adapter up to date, for example
                // after the address of an adapter changes.
                foreach (var pair in mIpMap)
                {
                    mIpMap[pair.Key] = ipaddr[pair.Key];
                }
                // The same selection fallback as for network cards: first entry, or empty when
                // none are left.
                if (!AdapterNames.Contains(SelectedAdapter) && AdapterNames.Count() > 0)
                {
                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, () => SelectedAdapter = AdapterNames[0]);
                }
                else if (AdapterNames.Count() == 0 && !string.IsNullOrEmpty(SelectedAdapter))
                {
                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, () => SelectedAdapter = "");
                }
            }            
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Pushes each channel's check state to the plot as line visibility, but only once a
        /// plotter exists and G_SaveData has buffers. It then polls the status of the selected
        /// slave. Exceptions are swallowed so that a periodic caller keeps running.
        /// </summary>
        private void RefreshTimer()
        {
            try
            {
                foreach (var item in mRealDataList)
                {
                    if (mOnlineDataPloter != null && G_SaveData.Count>0)
                    {
                        Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, () =>
                        {
                            mOnlineDataPloter.SetLineVisible(item.CheckBoxContent, item.IsChecked);
                            // UpdateRange runs once per channel here, after each visibility
                            // change.
                            mOnlineDataPloter.UpdateRange(true);
                        });
                    }
                }
                if (mSlavesList.Count > 0)
                {
                    // slavesId is the 1-based position of SelectedSlave in mSlavesList, and the
                    // last match wins. For example, the third entry gives 3. It stays 0 when the
                    // selection is not in the list, and then no status is queried.
                    int slavesId = 0;
                    for (int i = 0; i < mSlavesList.Count; i++)
                    {
                        if (mSlavesList[i] == SelectedSlave)
                        {
                            slavesId = i + 1;
                        }
                    }
                    if (slavesId > 0)
                    {
                        Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, () =>
                        {
                            // The status and error text are read inside the UI dispatcher call, so
                            // the bound properties are assigned on the UI thread.
                            SlaveStatus = mTCPServerSOEM.GetSlaveStatus(slavesId);
                            ErrorMsg = mDASModule.GetErrorMsg();
                        });
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same diff pattern for serial ports: names gone from SerialPort.GetPortNames are removed
        /// and new ones appended, so existing entries keep their order. Unlike the network
        /// refreshes, this one has no try/catch.
        /// </summary>
        private void RefreshPortList()
        {
            string[] ports = SerialPort.GetPortNames();
            List<string> portList = mPortNames.ToList();
            IEnumerable<string> removedPorts = portList.Except(ports).ToList();
            foreach (var port in removedPorts)
            {
                Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, () => mPortNames.Remove(port));
            }
            IEnumerable<string> newPorts = ports.Except(portList);
            foreach (var port in newPorts)
            {
                Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, () => mPortNames.Add(port));
            }
            // Selects the first port if the current one disappeared, or clears the selection when
            // no ports remain.
            if (!mPortNames.Contains(SelectedCOM) && mPortNames.Count() > 0)
            {
                Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, () => SelectedCOM = mPortNames[0]);
            }
            else if (mPortNames.Count() == 0 && !string.IsNullOrEmpty(SelectedCOM))
            {
                Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, () => SelectedCOM = "");
            }
        }
        /// <summary>
        /// Builds count random test rows: Value in [0, 10), Vpp in [0, 5) and Offset in [-5, 5),
        /// each rounded to two decimals, with a random check state and labels CH1..CHcount.
        /// channelIndex and ShowColor keep their defaults, and count 0 returns an empty collection.
        /// </summary>
        public ObservableCollection<RealDataItem> GenerateVirtualData(int count)
        {
            var random = new Random();
            var data = new ObservableCollection<RealDataItem>();
            for (int i = 0; i < count; i++)
            {
                data.Add(new RealDataItem
                {
                    Value = Math.Round(random.NextDouble() * 10, 2),
                    Vpp = Math.Round(random.NextDouble() * 5, 2),
                    Offset = Math.Round(random.NextDouble() * 10 - 5, 2),
                    IsChecked = random.Next(2) == 0,
                    CheckBoxContent = $"CH{i + 1}"
                });
            }
            return data;
        }
        public void SetReceiveEmpty()
        {
            ReceiveText = "";
        }

        /// <summary>
        /// The plot buffer length is the display duration from the system settings multiplied by
        /// SampRate. For example, 10 and 1000 give 10000 points. Each call starts a fresh pair of
        /// endless background threads, which do not keep the process alive on exit.
        /// </summary>
        public  bool InitOnlineChart(Grid onlineChartGrid)
        {
            mOnlineDataPloter = new TimeDataPloter();
            mOnlineDataPloter.Init("DataPloter", onlineChartGrid, SystemSettingsViewModel.G_Realtimecurvedisplayduration * SampRate); 
            mOnlineDataPloter.SetLegendeLeftMargin(0, Orientation.Vertical, HorizontalAlignment.Left, VerticalAlignment.Top);
            mOnlineDataPloter.InitPloter();
            
            Thread thread = new Thread(OnLineDataPloterThreadFunction);
            thread.IsBackground = true;
            thread.Start();

            Thread threadCalc = new Thread(OnCalcDataPloterThreadFunction);
            threadCalc.IsBackground = true;
            threadCalc.Start();
            return true;
        }
        /// <summary>
        /// Consumer loop for finished batches. It sleeps 1 ms when the queue is empty. Invoke
        /// blocks until the UI thread has drawn the batch, so drawing speed limits how fast the
        /// queue drains.
        /// </summary>
        void OnLineDataPloterThreadFunction()
        {
            while (true)
            {
                RealtimePlotData realtimePlotData;
                if (mRealtimeDataDataQueue.IsEmpty)
                {
                    Thread.Sleep(1);
                    continue;
                }

                // The second check covers a dequeue that fails even after IsEmpty reported items.
                if (!mRealtimeDataDataQueue.TryDequeue(out realtimePlotData))
                {
                    Thread.Sleep(1);
                    continue;
                }
                Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, () =>
                {
                    // The line colour is looked up by the batch name, so every name that reaches
                    // this queue needs an entry in mchannelCoclor.
                    mOnlineDataPloter.PlotDataWithCoclor(realtimePlotData.Name, realtimePlotData.T, realtimePlotData.Unit, realtimePlotData.Data, realtimePlotData.Data.Length,mchannelCoclor[realtimePlotData.Name], true);
                });
            }
        }
     
        /// <summary>
        /// Spins on a Stopwatch instead of sleeping, which keeps one core busy for the whole wait.
        /// It returns the time actually elapsed, which is never below the requested value. For
        /// example, asking for 0.5 returns slightly more than 0.5.
        /// </summary>
        public static double delayUs(double time)  //time单位毫秒
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            do
            {

            } while (sw.Elapsed.TotalMilliseconds < time);
            sw.Stop();
            return sw.Elapsed.TotalMilliseconds;
        }

        /// <summary>
        /// Drops pending raw samples and all partially filled per-name batches. Batches already
        /// handed to mRealtimeDataDataQueue are not touched and will still be drawn.
        /// </summary>
        private void ClearCalcData()
        {          
            mCalcDataQueue.Clear();
            mapRealtimePlotData.Clear();
            mapRealtimeListData.Clear();
            mapIndexList.Clear();
            mAutoSvaeRealtimeDataDataQueue.Clear();            
        }
        /// <summary>
        /// Producer loop. Each raw sample is appended to a batch for its channel name, and the
        /// batch is created on first sight with that name's unit.
        /// </summary>
        void OnCalcDataPloterThreadFunction()
        {
            while (true)
            {
                if (mCalcDataQueue.IsEmpty)
                {
                    Thread.Sleep(1);
                    continue;
                }               
                RealtimeData realtimeData;
                if (!mCalcDataQueue.TryDequeue(out realtimeData))
                {
                    Thread.Sleep(1);
                    continue;
                }
                if (!mapRealtimePlotData.ContainsKey(realtimeData.Name))
                {
                    mapRealtimePlotData[realtimeData.Name] = new RealtimePlotData();
                    mapRealtimePlotData[realtimeData.Name].Name = realtimeData.Name;
                    mapRealtimePlotData[realtimeData.Name].Unit = realtimeData.Unit;
                }
                if (!mapRealtimeListData.ContainsKey(realtimeData.Name))
                {
                    mapRealtimeListData[realtimeData.Name] = new List<double>();
                }          
                if (!mapIndexList.ContainsKey(realtimeData.Name))
                {
                    mapIndexList[realtimeData.Name] = 0;
                }
                double data1 = realtimeData.Data;

                // The threshold is read once per sample. A value of 0 is treated as 1, so every
                // sample is then sent on its own.
                var cacheCount = mCacheCount;
                if (cacheCount == 0)
                {
                    cacheCount = 1;
                }
                mapRealtimePlotData[realtimeData.Name].DateTimeList.Add(realtimeData.T);
                mapRealtimePlotData[realtimeData.Name].DataList.Add(data1);
                // When the batch holds cacheCount points, its lists are frozen into arrays and it
                // is queued for drawing. For example, with mCacheCount 5, every fifth sample of
                // "DA1" sends a 5-point batch.
                if (mapRealtimePlotData[realtimeData.Name].DateTimeList.Count >= cacheCount)
                {
                    mapRealtimePlotData[realtimeData.Name].Data = mapRealtimePlotData[realtimeData.Name].DataList.ToArray();
                    mapRealtimePlotData[realtimeData.Name].T = mapRealtimePlotData[realtimeData.Name].DateTimeList.ToArray();
                    mRealtimeDataDataQueue.Enqueue(mapRealtimePlotData[realtimeData.Name]);
                    // The queued object is removed from the map so that the next sample for this
                    // name starts a new batch, rather than changing one the plot thread may be
                    // reading.
                    mapRealtimePlotData.Remove(realtimeData.Name);
                }
            }
        }
        /// <summary>
        /// Re-enables the group of real-time controls that DisEnableReal turns off. Both methods
        /// set the same seven flags.
        /// </summary>
        private void EnableReal()
        {
            IsEnableRealTime = true;
            IsEnableSampRate = true;
            IsEnableUnit = true;
            IsEnableFM = true;
            IsEnableSkip = true;
            IsEnableRealTimeInput = true;
            IsEnableTypeNet = true;
        }

        private void DisEnableReal()
        {
            IsEnableRealTime = false;
            IsEnableSampRate = false;
            IsEnableUnit = false;
            IsEnableFM = false;
            IsEnableSkip = false;
            IsEnableRealTimeInput = false;
            IsEnableTypeNet = false;
        }

        /// <summary>
        /// Three cases. CAN (3) or CAN FD (4) with a real, non-default protocol fixes six checked
        /// channels and hides the protocol choice. Mode 2 empties the channel list. Any other case
        /// reopens channel selection and rebuilds the list.
        /// </summary>
        public void SwitchSelectCommunicate()
        {
             // The null checks make an unset CAN protocol fall through to the last branch,
             // together with "Default".
             if ((SelectCommunicate == 3 && SelectCanProtol != "Default" && SelectCanProtol!=null) || (SelectCommunicate == 4 && SelectCanFDProtol != "Default" && SelectCanFDProtol != null))
             {
                IsEnableCheckChannel = false;
                IsVisibaleProtocol = Visibility.Hidden;

                if (mOnlineDataPloter != null)
                {
                    mOnlineDataPloter.ClearPloter();
                }
                mRealDataList.Clear();
                G_ChannalIndexList.Clear();
                mVppMap.Clear();
                mCalcZeroMap.Clear();
                G_SaveData.Clear();
                // Six channels with labels from mMapDisplayName. All are checked here instead of
                // restored from the INI file, because the checkboxes are disabled in this mode.
                for (int i = 0; i < 6; i++)
                {
                    RealDataItem realDataItem = new RealDataItem
                    {
                        CalcValue = 0d,
                        channelIndex = i + 1,
                        Value = 0d,
                        Vpp = 0,
                        Offset = 0,
                        CheckBoxContent = mMapDisplayName[i + 1],
                        IsChecked = true,
                        ShowColor = mchannelCoclor[mMapDisplayName[i + 1]]
                    };
                    mRealDataList.Add(realDataItem);
                    G_ChannalIndexList.Add(i + 1);
                    mVppMap[i] = new List<double>();
                    mCalcZeroMap[i] = new List<double>();
                    G_SaveData[G_ChannalIndexList[i]] = new List<double>();
                }
            }
            else if(SelectCommunicate==2)
            {
                IsEnableCheckChannel = false;                
                IsVisibaleProtocol = Visibility.Hidden;
                if (mOnlineDataPloter != null)
                {
                    mOnlineDataPloter.ClearPloter();
                }
                mRealDataList.Clear();
                G_ChannalIndexList.Clear();
                mVppMap.Clear();
                mCalcZeroMap.Clear();
                G_SaveData.Clear();
            }
            else
            {
                IsEnableCheckChannel = true;
                IsVisibaleProtocol = Visibility.Visible;
                // InitDecouplingSetting runs first, and Init485 then overwrites its result when a
                // non-default protocol is active. For mode 4 with "Default", neither call matches,
                // so the existing list stays.
                InitDecouplingSetting(false);
                Init485();
            }
        }

        /// <summary>
        /// Stores the latest frame per SlaveId, and a repeated frame from the same slave replaces
        /// the earlier one. Once as many slaves have reported as are listed, it flattens Fx, Fy,
        /// Fz, Mx, My, Mz for slaves 1..N in order and sends one row. For example, 2 slaves give 12
        /// values. The row carries the current time and the DataNo of the frame that completed it.
        /// </summary>
        private bool OnSOEMDataReceived(ForceTorqueDataFloat data)
        {
            mSlavesDataTemp[data.SlaveId] = data;
            if (mSlavesDataTemp.Count >= mSlavesList.Count)
            {
                List<object> datas = new List<object>();
                // Reads slave ids 1 to mSlavesList.Count, so the SlaveId values stored above are
                // expected to be numbered the same way.
                for (ushort i = 1; i <= mSlavesList.Count; i++)
                {
                    datas.Add(mSlavesDataTemp[i].Fx);
                    datas.Add(mSlavesDataTemp[i].Fy);
                    datas.Add(mSlavesDataTemp[i].Fz);
                    datas.Add(mSlavesDataTemp[i].Mx);
                    datas.Add(mSlavesDataTemp[i].My);
                    datas.Add(mSlavesDataTemp[i].Mz);
                }
                OnSensorDataReceivedNew("", DateTime.Now, datas, "", data.DataNo);
                // Clearing the cache starts the next row from nothing, so every row holds a new
                // frame from each slave.
                mSlavesDataTemp.Clear();
            }
            return true;
        }

        /// <summary>
        /// Queues each frame as a six-element array in the order Fx, Fy, Fz, Mx, My, Mz, in the
        /// queue that belongs to its SlaveId. Nothing is combined across slaves here.
        /// </summary>
        private bool OnSOEMSlavesDataReceived(ForceTorqueDataFloat data)
        {
            Double[] d = new Double[6];
            d[0] = data.Fx;
            d[1] = data.Fy;
            d[2] = data.Fz;
            d[3] = data.Mx;
            d[4] = data.My;
            d[5] = data.Mz;
            mAutoTestDataQueue[data.SlaveId].Enqueue(d);

            return true;
        }
    }
}
