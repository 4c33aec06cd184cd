/*
 * Handles the settings side of the test view model. It refreshes the network-card and adapter
 * lists, rebuilds the protocol choices for the selected communication type, persists check-box
 * selections to the ini file, and switches button captions between Chinese and English.
 * ReadIniFile loads saved values through mIniParserHelper. When the non-default temperature mode
 * is configured, it also starts two background threads. One thread reads 7-byte frames from
 * mSerialPort into mDataItemQueue; the other dequeues them, decodes a temperature and adds a row
 * to DataTable. Bound collections are edited through the dispatcher, and the selection handlers
 * write each change back under the Test section.
 */
namespace Wpf.Ui.Demo.Simple.ViewModels
{
    using Microsoft.Win32;
    using pelmeNex;
    using sriModernUI;
    using renroNo;
    using cyvaTro;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.IO.Ports;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Media3D;
    using System.Windows.Threading;
    using System.Xml.Serialization;
    using Wpf.Ui.Demo.Simple.Common;
    using Wpf.Ui.Demo.Simple.DataAccess;
    using Wpf.Ui.Demo.Simple.Models;

    public partial class TestValidationViewModel : INotifyPropertyChanged
    {     
        /// <summary>
        /// Synchronises NetCardsNames and mnetCardsMap with the machine's Ethernet interfaces. Each
        /// description maps to a device path built from the interface GUID, for example Id {ABC}
        /// becomes \Device\NPF_{ABC}.
        /// </summary>
        private void LoadNetworkCards()
        {
            try
            {
                // 获取本地计算机上的网络接口列表
                List<string> adapters = new List<string>();
                Dictionary<string, string> networkCardsMapTemp = new Dictionary<string, string>();
                NetworkInterface[] _arrNetworkInterface = NetworkInterface.GetAllNetworkInterfaces();
                for (int i = 0; i < _arrNetworkInterface.Length; i++)
                {
                    // 判断是否为有线以太网口
                    if (_arrNetworkInterface[i].NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    {
                        continue;
                    }

                    // Only Ethernet-type interfaces are kept. Loopback is skipped first, and
                    // wireless or other types are ignored.
                    if (_arrNetworkInterface[i].NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                    {
                        // 获取本地网卡唯一标识符(GUID)
                        string guid = _arrNetworkInterface[i].Id.Trim('{', '}');
                        // 构造设备实例路径字符串（Winpcap的NPF驱动支持的）
                        string devicepath = "\\Device\\NPF_{" + guid + "}";
                        // Dictionary.Add throws if two interfaces share a description. The empty
                        // catch below then abandons the rest of the refresh.
                        networkCardsMapTemp.Add(_arrNetworkInterface[i].Description, devicepath);
                        adapters.Add(_arrNetworkInterface[i].Description);
                    }
                }

               // ToList materialises the stale names before the loop, so removing entries from
               // NetCardsNames does not disturb the sequence being iterated.
               List<string> removeAdapters = NetCardsNames.Except(adapters).ToList();
                foreach (var adapter in removeAdapters)
                {
                    // NetCardsNames is edited on the UI thread, while mnetCardsMap is edited
                    // directly on the calling thread.
                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        NetCardsNames.Remove(adapter);
                    }));
                    mnetCardsMap.Remove(adapter);
                }

                // 添加新的项
                IEnumerable<string> addAdapters = adapters.Except(NetCardsNames);
                // addAdapters is lazy, so the Except is evaluated against NetCardsNames only when
                // this loop starts, which is after the removals.
                foreach (var adapter in addAdapters)
                {
                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        NetCardsNames.Add(adapter);
                    }));
                    mnetCardsMap[adapter] = networkCardsMapTemp[adapter];
                }

                // Refreshes every remaining device path from the fresh scan, so a description
                // whose GUID changed gets its new path.
                foreach (var pair in mnetCardsMap)
                {
                    mnetCardsMap[pair.Key] = networkCardsMapTemp[pair.Key];
                }
            }
            catch (Exception)
            {
            }

            // After the refresh, restores the card saved in the ini file. This happens only when
            // nothing is selected yet and the Ethercat type is active.
            if (string.IsNullOrEmpty(SelectedNetworkCard) && SelectedItem != null && SelectedItem.Name == "Ethercat")
            {
                string networkCard = mIniParserHelper.ReadString("Test", "SelectedNetworkCard", "");
                if (!string.IsNullOrEmpty(networkCard))
                {
                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        SelectedNetworkCard = networkCard;
                    }));
                }
            }
        }


        /// <summary>
        /// Uses the same sync pattern for AdapterNames and mIpMap, but over Ethernet and Wi-Fi
        /// interfaces, mapping each description to an IPv4 address.
        /// </summary>
        private void LoadNetworkAdapters()
        {
            try
            {
                List<string> adapters = new List<string>();
                Dictionary<string, string> mTemp = new Dictionary<string, string>();
                NetworkInterface[] _arrNetworkInterface = NetworkInterface.GetAllNetworkInterfaces();
                for (int i = 0; i < _arrNetworkInterface.Length; i++)
                {
                    // 判断是否为有线以太网口
                    if (_arrNetworkInterface[i].NetworkInterfaceType == NetworkInterfaceType.Ethernet || 
                        _arrNetworkInterface[i].NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                    {
                        IPInterfaceProperties adapterProperties = _arrNetworkInterface[i].GetIPProperties();
                        foreach (var address in adapterProperties.UnicastAddresses)
                        {
                            if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                // A description is added once per IPv4 address, so an interface
                                // with two such addresses appears twice in adapters, while mTemp
                                // keeps the last address.
                                adapters.Add(_arrNetworkInterface[i].Description);
                                mTemp[_arrNetworkInterface[i].Description] = address.Address.ToString();
                            }
                        }
                    }
                }


                // 移除不再存在的项
               List<string> removeAdapters = AdapterNames.Except(adapters).ToList();
                foreach (var adapter in removeAdapters)
                {
                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        AdapterNames.Remove(adapter);
                    }));

                    // 从IP字典中移除对应的IP地址
                    mIpMap.Remove(adapter);
                }

                // 添加新的项
                IEnumerable<string> addAdapters = adapters.Except(AdapterNames);
                foreach (var adapter in addAdapters)
                {
                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        AdapterNames.Add(adapter);
                    }));
                    mIpMap[adapter] = mTemp[adapter];
                }

                // 修改IP地址
                foreach (var pair in mIpMap)
                {
                    mIpMap[pair.Key] = mTemp[pair.Key];
                }
            }
            catch (Exception)
            {
            }

            // The saved adapter key combines the type and protocol names. For example, Ethernet
            // with protocol Default reads EthernetDefaultSelectedAdapter.
            if (string.IsNullOrEmpty(SelectedAdapter) && SelectedItem != null && SelectedItem.Name == "Ethernet" && SelectedProtolItem != null)
            {
                string adapterName = mIniParserHelper.ReadString("Test", SelectedItem.Name + SelectedProtolItem.Name + "SelectedAdapter", "");
                if (!string.IsNullOrEmpty(adapterName))
                {
                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        SelectedAdapter = adapterName;
                    }));
                }
            }
        }


        //*
           //* 更新内容显示
           //* 
        private void UpdateDetailContent()
        {
            // Hides every type-specific panel and clears ItemsProtol first, then rebuilds the
            // protocol list for the selected type. Only the Ethercat case makes a panel visible
            // here.
            if (SelectedItem == null)
            {
                return;
            }

            IsVisibaleSerialPort = Visibility.Hidden;
            IsVisibaleEthernet = Visibility.Hidden;
            IsVisibaleEthercat = Visibility.Hidden;
            IsVisibaleCan = Visibility.Hidden;
            IsVisibaleCanProtocol = Visibility.Hidden;
            ItemsProtol.Clear();          
            switch (SelectedItem.Name)
            {
                case "SerialPort":
                    {
                        CommunicateItemViewModel item1 = new CommunicateItemViewModel();
                        item1.Name = "M3612T1";
                        // Each protocol's check state is read from the key IsSelect + type +
                        // protocol name, which is the key that OnItemSelected and
                        // OnProtolItemSelected write.
                        item1.IsSelected = mIniParserHelper.ReadBool("Test", "IsSelectSerialPortM3612T1", false);
                        ItemsProtol.Add(item1);

                        CommunicateItemViewModel item2 = new CommunicateItemViewModel();
                        item2.Name = "RS485_A6";
                        item2.IsSelected = mIniParserHelper.ReadBool("Test", "IsSelectSerialPortRS485_A6", false);
                        ItemsProtol.Add(item2);

                        CommunicateItemViewModel item3 = new CommunicateItemViewModel();
                        item3.Name = "RS485_A10";
                        item3.IsSelected = mIniParserHelper.ReadBool("Test", "IsSelectSerialPortRS485_A10", false);
                        ItemsProtol.Add(item3);

                        CommunicateItemViewModel item4 = new CommunicateItemViewModel();
                        item4.Name = "RS485_A11";
                        item4.IsSelected = mIniParserHelper.ReadBool("Test", "IsSelectSerialPortRS485_A11", false);
                        ItemsProtol.Add(item4);

                        CommunicateItemViewModel item5 = new CommunicateItemViewModel();
                        item5.Name = "RS485_Stream";
                        item5.IsSelected = mIniParserHelper.ReadBool("Test", "IsSelectSerialPortRS485_Stream", false);
                        ItemsProtol.Add(item5);

                        CommunicateItemViewModel item6 = new CommunicateItemViewModel();
                        item6.Name = "Default";
                        item6.IsSelected = mIniParserHelper.ReadBool("Test", "IsSelectSerialPortDefault", false);
                        ItemsProtol.Add(item6);

                        // The first checked protocol in list order becomes SelectedProtolItem, and
                        // with none checked the first item is chosen. For example, if only
                        // RS485_A10 and Default are checked, RS485_A10 is selected.
                        if (item1.IsSelected)
                        {
                            SelectedProtolItem = item1;
                        }                     
                        else if (item2.IsSelected)
                        {
                            SelectedProtolItem = item2;
                        }
                        else if (item3.IsSelected)
                        {
                            SelectedProtolItem = item3;
                        }
                        else if (item4.IsSelected)
                        {
                            SelectedProtolItem = item4;
                        }
                        else if (item5.IsSelected)
                        {
                            SelectedProtolItem = item5;
                        }
                        else if (item6.IsSelected)
                        {
                            SelectedProtolItem = item6;
                        }
                        else
                        {
                            SelectedProtolItem = item1;
                        }
                        break;
                    }
                // Ethernet offers the same six protocols as SerialPort but reads the
                // IsSelectEthernet keys.
                case "Ethernet":
                    {
                        CommunicateItemViewModel item1 = new CommunicateItemViewModel();
                        item1.Name = "M3612T1";
                        item1.IsSelected = mIniParserHelper.ReadBool("Test", "IsSelectEthernetM3612T1", false);
                        ItemsProtol.Add(item1);

                        CommunicateItemViewModel item2 = new CommunicateItemViewModel();
                        item2.Name = "RS485_A6";
                        item2.IsSelected = mIniParserHelper.ReadBool("Test", "IsSelectEthernetRS485_A6", false);
                        ItemsProtol.Add(item2);

                        CommunicateItemViewModel item3 = new CommunicateItemViewModel();
                        item3.Name = "RS485_A10";
                        item3.IsSelected = mIniParserHelper.ReadBool("Test", "IsSelectEthernetRS485_A10", false);
                        ItemsProtol.Add(item3);

                        CommunicateItemViewModel item4 = new CommunicateItemViewModel();
                        item4.Name = "RS485_A11";
                        item4.IsSelected = mIniParserHelper.ReadBool("Test", "IsSelectEthernetRS485_A11", false);
                        ItemsProtol.Add(item4);

                        CommunicateItemViewModel item5 = new CommunicateItemViewModel();
                        item5.Name = "RS485_Stream";
                        item5.IsSelected = mIniParserHelper.ReadBool("Test", "IsSelectEthernetRS485_Stream", false);
                        ItemsProtol.Add(item5);

                        CommunicateItemViewModel item6 = new CommunicateItemViewModel();
                        item6.Name = "Default";
                        item6.IsSelected = mIniParserHelper.ReadBool("Test", "IsSelectEthernetDefault", false);
                        ItemsProtol.Add(item6);

                        if (item1.IsSelected)
                        {
                            SelectedProtolItem = item1;
                        }                       
                        else if (item2.IsSelected)
                        {
                            SelectedProtolItem = item2;
                        }
                        else if (item3.IsSelected)
                        {
                            SelectedProtolItem = item3;
                        }
                        else if (item4.IsSelected)
                        {
                            SelectedProtolItem = item4;
                        }
                        else if (item5.IsSelected)
                        {
                            SelectedProtolItem = item5;
                        }
                        else if (item6.IsSelected)
                        {
                            SelectedProtolItem = item6;
                        }
                        else
                        {
                            SelectedProtolItem = item1;
                        }
                        break;
                    }

                case "Ethercat":
                    // Ethercat adds no protocol items, so SelectedProtolItem keeps whatever it
                    // held before.
                    IsVisibaleEthercat = Visibility.Visible;
                    break;
                case "CAN":
                    // CAN and CANFD each offer Default and M8232B3, and fall back to Default when
                    // neither is checked.
                    CommunicateItemViewModel cantTem1 = new CommunicateItemViewModel();
                    cantTem1.Name = "Default";
                    cantTem1.IsSelected = mIniParserHelper.ReadBool("Test", "IsSelectCANDefault", false);
                    ItemsProtol.Add(cantTem1);

                    CommunicateItemViewModel cantTem2 = new CommunicateItemViewModel();
                    cantTem2.Name = "M8232B3";
                    cantTem2.IsSelected = mIniParserHelper.ReadBool("Test", "IsSelectCANM8232B3", false);
                    ItemsProtol.Add(cantTem2);
                    if (cantTem1.IsSelected)
                    {
                        SelectedProtolItem = cantTem1;
                    }
                    else if (cantTem2.IsSelected)
                    {
                        SelectedProtolItem = cantTem2;
                    }
                    else
                    {
                        SelectedProtolItem = cantTem1;
                    }
                    break;
                case "CANFD":
                    CommunicateItemViewModel cantfdTem1 = new CommunicateItemViewModel();
                    cantfdTem1.Name = "Default";
                    cantfdTem1.IsSelected = mIniParserHelper.ReadBool("Test", "IsSelectCANFDDefault", false);
                    ItemsProtol.Add(cantfdTem1);

                    CommunicateItemViewModel cantfdTem2 = new CommunicateItemViewModel();
                    cantfdTem2.Name = "M8232B3";
                    cantfdTem2.IsSelected = mIniParserHelper.ReadBool("Test", "IsSelectCANFDM8232B3", false);
                    ItemsProtol.Add(cantfdTem2);
                    if (cantfdTem1.IsSelected)
                    {
                        SelectedProtolItem = cantfdTem1;
                    }
                    else if (cantfdTem2.IsSelected)
                    {
                        SelectedProtolItem = cantfdTem2;
                    }
                    else
                    {
                        SelectedProtolItem = cantfdTem1;
                    }
                    break;
            }
        }

        /// <summary>
        /// Persists the type's check state under IsSelect + name. Unchecking a type also unchecks
        /// every item in ItemsProtol and persists each one.
        /// </summary>
        public void OnItemSelected(CommunicateItemViewModel selectedItem)
        {
            SelectedItem = selectedItem;
            mIniParserHelper.WriteBool("Test", "IsSelect" + SelectedItem.Name, SelectedItem.IsSelected);
            if (SelectedItem.IsSelected == false)
            {
                if (ItemsProtol.Count > 0)
                {
                    foreach (CommunicateItemViewModel temp in ItemsProtol)
                    {
                        temp.IsSelected = false;
                        mIniParserHelper.WriteBool("Test", "IsSelect" + SelectedItem.Name + temp.Name, temp.IsSelected);
                    }
                }
            }
        }

        /// <summary>
        /// Stores the protocol's check state, then keeps the parent type consistent. Checking a
        /// protocol checks the type, and unchecking the last checked protocol unchecks the type.
        /// </summary>
        public void OnProtolItemSelected(CommunicateItemViewModel selectedItem)
        {
            SelectedProtolItem = selectedItem;
            if (selectedItem != null)
            {
                if (SelectedProtolItem != null)
                {
                    // The key is IsSelect + type name + protocol name, for example
                    // IsSelectSerialPortDefault, which matches what UpdateDetailContent reads.
                    mIniParserHelper.WriteBool("Test", "IsSelect" + SelectedItem.Name + SelectedProtolItem.Name, SelectedProtolItem.IsSelected);
                }
            }

            if (SelectedProtolItem.IsSelected == true)
            {
                if (SelectedItem != null)
                {
                    SelectedItem.IsSelected = true;
                    mIniParserHelper.WriteBool("Test", "IsSelect" + SelectedItem.Name, SelectedItem.IsSelected);
                }
            }
            else
            {
                if (SelectedItem == null)
                {
                    return;
                }

                // flag stays true only if no item in ItemsProtol is still checked.
                bool flag = true;
                foreach (CommunicateItemViewModel temp in ItemsProtol)
                {
                    if (temp.IsSelected)
                    {
                        flag = false;
                        break;
                    }
                }

                if (flag)
                {
                    SelectedItem.IsSelected = false;
                    mIniParserHelper.WriteBool("Test", "IsSelect" + SelectedItem.Name, SelectedItem.IsSelected);
                }
            }
        }

        public bool OnChangeLanguage(SYSTEM_LANGUAGE language)
        {
            // The caption text follows the current mLanguageManager.mLanguage. Both updates run on
            // the UI thread, and the method returns true.
            Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                OnSetMenuLanguage();
                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                {
                    ConnectText = "连接";
                }
                else
                {
                    ConnectText = "Connect";
                }
            }));
      
         
            return true;
        }

       
        //*
        //* 设置菜单语言类型
        //* @return bool
        //* 
        public bool OnSetMenuLanguage()
        {
            // 中文模式
            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
            {
                // Each test button shows the stop caption while its run flag is set and the start
                // caption otherwise. The auto button and the two loading buttons have their own
                // start captions.
                if (mNoiseTestFlag)
                {
                    BtnNoiseText = stopTestChinese;
                }
                else
                {
                    BtnNoiseText = startTestChinese;
                }

                if (mCommunicateTestFlag)
                {
                    BtnCommunicateText = stopTestChinese;
                }
                else
                {
                    BtnCommunicateText = startTestChinese;
                }

                if (mZeroTestFlag)
                {
                    BtnZeroText = stopTestChinese;
                }
                else
                {
                    BtnZeroText = startTestChinese;
                }

                if (mDiretionTestFlag)
                {
                    BtnDiretionText = stopTestChinese;
                }
                else
                {
                    BtnDiretionText = startTestChinese;
                }

                if (mTemperatureTestFlag)
                {
                    BtnTemperatureText = stopTestChinese;
                }
                else
                {
                    BtnTemperatureText = startTestChinese;
                }

                if (mKeepLoadingTestFlag)
                {
                    BtnKeepLoadingText = stopTestChinese;
                }
                else
                {
                    BtnKeepLoadingText = startTestChinese;
                }

                if (mAutoTestFlag)
                {
                    BtnAutoText = stopTestChinese;
                }
                else
                {
                    BtnAutoText = startAutoTestChinese;
                }

                if (mStartIncreaseWeightBeforeTestFlag)
                {
                    BtnIncreaseWeightBeforText = stopTestChinese;
                }
                else
                {
                    BtnIncreaseWeightBeforText = beforeloadingTestChinese;
                }

                if (mStartIncreaseWeightAfterTestFlag)
                {
                    BtnIncreaseWeightAfterText = stopTestChinese;
                }
                else
                {
                    BtnIncreaseWeightAfterText = afterloadingTestChinese;
                }
            }
            else
            {
                // 英文模式
                if (mNoiseTestFlag)
                {
                    // The English branch mirrors the Chinese one, flag for flag, using the English
                    // captions.
                    BtnNoiseText = stopTestEnglish;
                }
                else
                {
                    BtnNoiseText = startTestEnglish;
                }

                if (mCommunicateTestFlag)
                {
                    BtnCommunicateText = stopTestEnglish;
                }
                else
                {
                    BtnCommunicateText = startTestEnglish;
                }

                if (mZeroTestFlag)
                {
                    BtnZeroText = stopTestEnglish;
                }
                else
                {
                    BtnZeroText = startTestEnglish;
                }

                if (mDiretionTestFlag)
                {
                    BtnDiretionText = stopTestEnglish;
                }
                else
                {
                    BtnDiretionText = startTestEnglish;
                }

                if (mTemperatureTestFlag)
                {
                    BtnTemperatureText = stopTestEnglish;
                }
                else
                {
                    BtnTemperatureText = startTestEnglish;
                }

                if (mKeepLoadingTestFlag)
                {
                    BtnKeepLoadingText = stopTestEnglish;
                }
                else
                {
                    BtnKeepLoadingText = startTestEnglish;
                }

                if (mAutoTestFlag)
                {
                    BtnAutoText = stopTestEnglish;
                }
                else
                {
                    BtnAutoText = startAutoTestEnglish;
                }

                if (mStartIncreaseWeightBeforeTestFlag)
                {
                    BtnIncreaseWeightBeforText = stopTestEnglish;
                }
                else
                {
                    BtnIncreaseWeightBeforText = beforeloadingTestTestEnglish;
                }

                if (mStartIncreaseWeightAfterTestFlag)
                {
                    BtnIncreaseWeightAfterText = stopTestEnglish;
                }
                else
                {
                    BtnIncreaseWeightAfterText = afterloadingTestTestEnglish;
                }
            }

            // Returns true on every path.
            return true;
        }

        public void CalcTemperaturePP()
        {
            // Appends one name and value entry per series in mTemperatureDataMap, holding max
            // minus min to six decimals. For example, 20.1, 20.4 and 19.9 give 0.500000. Entries
            // already in mTemperaturePeakToPeakPList are kept.
            if (mTemperatureDataMap.Count > 0)
            {
                foreach (var item in mTemperatureDataMap)
                {
                    NameValueModel tempItem = new NameValueModel();
                    tempItem.Name = item.Key;
                    tempItem.Value = (item.Value.Max() - item.Value.Min()).ToString("F6");
                    mTemperaturePeakToPeakPList.Add(tempItem);
                }
            }
        }

        /// <summary>
        /// Consumer loop that never exits. It sleeps 1 ms while the queue is empty, and it uses
        /// only 7-byte frames whose first byte is 1 and second byte is 4; any other frame is
        /// dropped.
        /// </summary>
        private void OnDataThreadFunction()
        {
            while (true)
            {
                if (mDataItemQueue.IsEmpty)
                {
                    Thread.Sleep(1);
                    continue;
                }

                if (mDataItemQueue.TryDequeue(out byte[] data))
                {
                    if (data.Length == 7)
                    {
                        if (data[0] == 1)
                        {
                            if (data[1] == 4)
                            {
                                // Bytes 3 and 4 form a big-endian signed 16-bit value in tenths.
                                // For example, 0x01 0x2C gives 300, which is 30.0, and 0xFF 0x9C
                                // gives -100, which is -10.0.
                                short tempShort = (short)((data[3] << 8) | (data[4]));
                                double dataDouble = (double)tempShort / 10;
                                Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                {
                                    // Columns are created once, on the first frame: a Temperature
                                    // column plus one for each entry in
                                    // RDPageViewModel.mRealDataList at that moment.
                                    if (DataTable.Columns.Count == 0)
                                    {
                                        DataTable.Columns.Add("Temperature", typeof(string));
                                        foreach (var temp in RDPageViewModel.mRealDataList)
                                        {
                                            DataTable.Columns.Add(temp.CheckBoxContent, typeof(string));
                                            Thread.Sleep(2);
                                        }
                                    }

                                    var row = DataTable.NewRow();
                                    row[("Temperature")] = dataDouble.ToString("F1");

                                    // mTemperatureDataMap accumulates every reading per column,
                                    // which CalcTemperaturePP later reduces to peak-to-peak
                                    // values.
                                    if (!mTemperatureDataMap.ContainsKey("Temperature"))
                                    {
                                        mTemperatureDataMap["Temperature"] = new List<double>();
                                    }

                                    mTemperatureDataMap["Temperature"].Add(dataDouble);

                                    foreach (var temp in RDPageViewModel.mRealDataList)
                                    {
                                        // Each row records the current live value of every channel
                                        // to six decimals, beside the temperature to one decimal.
                                        row[(temp.CheckBoxContent)] = temp.Value.ToString("F6");
                                        if (!mTemperatureDataMap.ContainsKey(temp.CheckBoxContent))
                                        {
                                            mTemperatureDataMap[temp.CheckBoxContent] = new List<double>();
                                        }

                                        mTemperatureDataMap[temp.CheckBoxContent].Insert(0, temp.Value);
                                    }

                                    // Keeps at most 100 rows with the newest on top. Once 100
                                    // exist, the last and oldest row is removed before the new row
                                    // is inserted at index 0.
                                    if (DataTable.Rows.Count >= 100)
                                    {
                                        DataTable.Rows.RemoveAt(DataTable.Rows.Count - 1);
                                    }

                                    DataTable.Rows.InsertAt(row, 0);
                                    // An out-of-range temperature ends a running temperature test.
                                    // It stops acquisition and the polling timer, computes
                                    // peak-to-peak, writes the results and resets the caption and
                                    // flags, all inside this UI-thread Invoke.
                                    if (SelectTestRecordModel.IsLimitTemperature)
                                    {
                                        if (dataDouble < SelectTestRecordModel.MinTemperature || dataDouble > SelectTestRecordModel.MaxTemperature)
                                        {
                                            if (mTemperatureTestFlag)
                                            {
                                                // 温度监控停止
                                                mRDPageViewModel.TestStop(false);
                                                mSerialPortTimer.Stop();
                                                CalcTemperaturePP();
                                                WriteTemperature();
                                                BtnTemperatureText = mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE ? startTestChinese : startTestEnglish;
                                                mTemperatureTestFlag = false;
                                                IsEnableTextBox = true;
                                            }
                                        }
                                    }
                                }));
                            }
                        }
                    }
                }
                else
                {
                    Thread.Sleep(1);
                }
            }

        }

        /// <summary>
        /// Producer loop that never exits. It waits until the port is connected, exists, is open
        /// and has more than 6 bytes buffered, then reads exactly one 7-byte frame and queues it.
        /// </summary>
        private void OnSerialPortDataReceivedThreadFunction()
        {
            while (true)
            {
                try
                {
                    if (!mConnectFlag)
                    {
                        Thread.Sleep(1);
                        continue;
                    }

                    if (mSerialPort == null)
                    {
                        Thread.Sleep(1);
                        continue;

                    }

                    if (!mSerialPort.IsOpen)
                    {
                        Thread.Sleep(1);
                        continue;
                    }

                    if (mSerialPort.BytesToRead <= 6)
                    {
                        Thread.Sleep(1);
                        continue;
                    }

                    byte[] data = new byte[7];
                    if (data == null)
                    {
                        Thread.Sleep(1);
                        continue;
                    }

                    if (data.Length < 7)
                    {
                        Thread.Sleep(1);
                        continue;
                    }

                    int offset = 0;
                    while (offset < 7)
                    {
                        // SerialPort.Read may return fewer bytes than requested, so offset
                        // advances until the frame is full.
                        offset += mSerialPort.Read(data, offset, 7 - offset);
                    }
                    // A new array is allocated for each frame, so a queued frame is never
                    // overwritten by the next read.
                    mDataItemQueue.Enqueue(data);
                }
                catch (Exception)
                {
                    // Any read or port error is swallowed, and the loop retries after 1 ms.
                    Thread.Sleep(1);
                }
            }
        }

        //*
           //* 读取配置文件信息
           //*
        public void ReadIniFile()
        {
            string iniPath = AppDomain.CurrentDomain.BaseDirectory + "Config\\config.ini";
            // Uses the ini helper held by MainWindow, so this view model reads and writes the same
            // settings store as the main window.
            mIniParserHelper = MainWindow.mIniParserHelper;

            // Serial defaults when the keys are absent: 9600 baud, no parity, one stop bit and
            // eight data bits.
            SelectBaudRate = mIniParserHelper.ReadString("Test", "SelectBaudRate", "9600");
            SelectParityBit = mIniParserHelper.ReadString("Test", "SelectParityBit", "None");
            SelectSB = mIniParserHelper.ReadString("Test", "SelectSB", "1");
            SelectDB = mIniParserHelper.ReadString("Test", "SelectDB", "8");
            SelectedCOM = mIniParserHelper.ReadString("Test", "SelectedCOM", "");
            IsNoiseAutoTest = mIniParserHelper.ReadBool("Test", "IsNoiseAutoTest", true);
            // AutoSave and KeepLoadingAutoSave are set on directly rather than read from the file.
            AutoSave = true;
            IsZeroAutoTest = mIniParserHelper.ReadBool("Test", "IsZeroAutoTest", true);
            IsTemperatureAutoTest = mIniParserHelper.ReadBool("Test", "IsTemperatureAutoTest", true);
            IsDiretionAutoTest= mIniParserHelper.ReadBool("Test", "IsDiretionAutoTest", true);
            IsAggravateAutoTest = mIniParserHelper.ReadBool("Test", "IsAggravateAutoTest", true);
            KeepLoadingAutoSave = true;
            IsCommunicateAutoTest = mIniParserHelper.ReadBool("Test", "IsCommunicateAutoTest", true);
            IsKeepLoadingAutoTest = mIniParserHelper.ReadBool("Test", "IsKeepLoadingAutoTest", true);
            IsHighTemperature = mIniParserHelper.ReadBool("Test", "IsHighTemperature", true);
            mInitIndex = mIniParserHelper.ReadInt("Test", "InitIndex", 0);
            bool isFindTestDefaultRecord = false;
            // The first record in mShowTestRecordModelList receives the TestDefault values, for
            // example 200 and 5 when the keys are absent. That record must exist, or the indexing
            // throws.
            mShowTestRecordModelList[0].ZeroValueSamplingFrequency = mIniParserHelper.ReadInt("TestDefault", "ZeroValueSamplingFrequency", 200);
            mShowTestRecordModelList[0].ZeroValueStatisticsTimeLength = mIniParserHelper.ReadInt("TestDefault", "ZeroValueStatisticsTimeLength", 5);
            mShowTestRecordModelList[0].NoiseSamplingFrequency = mIniParserHelper.ReadInt("TestDefault", "NoiseSamplingFrequency", 200);
            mShowTestRecordModelList[0].NoiseStatisticsTimeLength = mIniParserHelper.ReadInt("TestDefault", "NoiseStatisticsTimeLength", 5);
            mShowTestRecordModelList[0].KeepLoadingSamplingFrequency = mIniParserHelper.ReadInt("TestDefault", "KeepLoadingSamplingFrequency", 200);
            mShowTestRecordModelList[0].KeepLoadingStatisticsTimeLength = mIniParserHelper.ReadInt("TestDefault", "KeepLoadingStatisticsTimeLength", 5);
            mShowTestRecordModelList[0].Model = mIniParserHelper.ReadString("TestDefault", "Model", "");
            // Selects the record whose Id equals the saved InitIndex, and falls back to the first
            // record when no Id matches.
            foreach (var item in mShowTestRecordModelList)
            {
                if (item.Id == mInitIndex)
                {
                    SelectTestRecordModel = item;
                    isFindTestDefaultRecord = true;
                    break;
                }
            }

            if (!isFindTestDefaultRecord)
            {
                SelectTestRecordModel = mShowTestRecordModelList[0];
            }

            // TargetIpList is slash-separated and empty segments are dropped, so a/b/ gives two
            // hosts.
            string[] tempList = mIniParserHelper.ReadString("Config", "TargetIpList", "").Split("/", StringSplitOptions.RemoveEmptyEntries);
            if (tempList.Length > 0)
            {
                foreach (string temp in tempList)
                {
                    TargetHostList.Add(temp);
                }
            }

            CommunicateItemViewModel item1 = new CommunicateItemViewModel();
            item1.Name = "SerialPort";
            item1.IsSelected = mIniParserHelper.ReadBool("Test", "IsSelectSerialPort", false);
            Items.Add(item1);

            CommunicateItemViewModel item2 = new CommunicateItemViewModel();
            item2.Name = "Ethernet";
            item2.IsSelected = mIniParserHelper.ReadBool("Test", "IsSelectEthernet", false);
            Items.Add(item2);

            CommunicateItemViewModel item3 = new CommunicateItemViewModel();
            item3.Name = "Ethercat";
            item3.IsSelected = mIniParserHelper.ReadBool("Test", "IsSelectEthercat", false);
            Items.Add(item3);

            CommunicateItemViewModel item4 = new CommunicateItemViewModel();
            item4.Name = "CAN";
            item4.IsSelected = mIniParserHelper.ReadBool("Test", "IsSelectCAN", false);
            Items.Add(item4);

            CommunicateItemViewModel item5 = new CommunicateItemViewModel();
            item5.Name = "CANFD";
            item5.IsSelected = mIniParserHelper.ReadBool("Test", "IsSelectCANFD", false);
            Items.Add(item5);
            // Uses the same first-checked-wins rule as the protocol lists, with SerialPort chosen
            // when no type is checked.
            if (item1.IsSelected)
            {
                SelectedItem = item1;
            }
            else if (item2.IsSelected)
            {
                SelectedItem = item2;
            }
            else if (item3.IsSelected)
            {
                SelectedItem = item3;
            }
            else if (item4.IsSelected)
            {
                SelectedItem = item4;
            }
            else if(item5.IsSelected)
            {
                SelectedItem = item5;
            }
            else
            {
                SelectedItem = item1;
            }

            // Any value other than 1 selects the alternate temperature panel and starts the
            // producer and consumer threads. As background threads, they do not keep the process
            // alive at exit.
            mIsDefaultTemperatureTest = mIniParserHelper.ReadInt("Test", "IsDefaultTemperatureTest", 1);
            if (mIsDefaultTemperatureTest == 1)
            {
                VisibaleTemperatureDefault = Visibility.Visible;
                VisibaleTemperatureZJRX = Visibility.Hidden;
            }
            else
            {
                VisibaleTemperatureDefault = Visibility.Hidden;
                VisibaleTemperatureZJRX = Visibility.Visible;
                Thread dataThread = new Thread(OnDataThreadFunction);
                dataThread.IsBackground = true;
                dataThread.Start();

                Thread serialPortThread = new Thread(OnSerialPortDataReceivedThreadFunction);
                serialPortThread.IsBackground = true;
                serialPortThread.Start();
            }

        }

        private void SerialPortTimer()
        {
            // Sends a fixed 8-byte request frame, so mSerialPort must be set and open when this
            // runs.
            byte[] send = new byte[] { 0x01, 0x04, 0x04, 0x00, 0x00, 0x01, 0x30, 0xFA};
            mSerialPort.Write(send, 0, send.Length);
        }

        private void SerialPortHelper_DataReceived(object sender, string data)
        {
            // While mSendFlag is set, appends incoming text to ReceiveText and mLastRecevice. For
            // a saved record with a non-zero Id, it also appends to ReceiveConfigStr, with a
            // database update per chunk.
            if (mSendFlag)
            {
                if (SelectTestRecordModel != null)
                {
                    if (SelectTestRecordModel.Id != 0)
                    {
                        SelectTestRecordModel.ReceiveConfigStr += data;
                        SqliteHelper.Instance.UpdateTestRecord(SelectTestRecordModel);
                    }
                }

                ReceiveText += data;
                mLastRecevice += data;
            }

            // A CRLF anywhere in the accumulated text ends the capture by clearing mSendFlag and
            // emptying the buffer.
            if (mLastRecevice.Contains("\r\n"))
            {
                mSendFlag = false;
                mLastRecevice = "";
            }
        }

    }
}
