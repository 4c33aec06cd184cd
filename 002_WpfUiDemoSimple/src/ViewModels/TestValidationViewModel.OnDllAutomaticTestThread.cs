/*
 * Runs one automatic test session driven by a model DLL loaded at run time: it creates the DLL's
 * ModelDll.ExecuteTest object and reads its channel count, cylinder use and communication
 * settings. Those settings are mirrored into bound selection properties on the UI thread. Then
 * either an EtherCAT link or a set of serial sensor modules behind a TCP-controlled board is
 * opened. A polling loop pulls task numbers from the DLL and starts one worker thread per task,
 * waiting on the shared mIsCompelteTask flag before fetching the next. At the end, links are
 * closed, results shown or written, and the load context unloaded.
 */
using MySql.Data.MySqlClient;
using pelmeNex;
using telnoDex;
using sriModernUI;
using Wpf.Ui.Demo.Simple.Common;
using Wpf.Ui.Demo.Simple.Views.Control;
using Microsoft.Data.Sqlite;
using System;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.Intrinsics;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using System.Windows.Threading;

namespace Wpf.Ui.Demo.Simple.ViewModels
{
    public partial class TestValidationViewModel : INotifyPropertyChanged
    {
        #region
        /// <summary>
        /// Expects obj to be the model DLL path as a string. All UI work goes through
        /// Dispatcher.Invoke, which blocks this thread until the UI action finishes. Each early
        /// return and the normal end clear mAutoTestFlag and call OnSetMenuLanguage on the UI
        /// thread. Paths taken after the DLL is loaded also drop mExecuteTestClass and mDllAssembly
        /// and unload the context.
        /// </summary>
        public void OnDllAutoTestThreadFunction(object obj)
        {
            int Index;
            // Holds two values in turn. First it is the Multiple folder created before the task
            // loop. Then it is overwritten by each path that GetTask returns.
            string TestPath;
            List<string> ListParams = null;
            // Built from the base directory, the record Id and the Model name. For example, Id 5
            // and Model A1 give Test\5\A1.xlsx under the application folder.
            string fileName = AppDomain.CurrentDomain.BaseDirectory + "Test\\" + SelectTestRecordModel.Id.ToString() + "\\" + SelectTestRecordModel.Model + ".xlsx";
            try
            {
                // The workbook from an earlier run is removed up front. If File.Delete throws, for
                // instance because the file is open elsewhere, the run is abandoned before any DLL
                // is loaded.
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
            }
            catch (Exception ex)
            {
                Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                    {
                        new MessageBoxDialog("错误", "请关闭文件:" + fileName).ShowDialog();
                    }
                    else
                    {
                        new MessageBoxDialog("Error", "Please close the file :" + fileName).ShowDialog();
                    }
                    mAutoTestFlag = false;
                    OnSetMenuLanguage();
                }));
                // Nothing has been loaded yet, so there is no context to unload on this path.
                return;
            }

            // Cleared before the session starts so that a stop request left from an earlier run
            // does not end the task loop at once.
            mIsStopTask = false;
            string ModelDllPath = obj as string;
            // The assembly goes into its own load context so it can be released again. Every exit
            // after this point calls loadContext.Unload.
            var loadContext = new Common.PluginLoadContext(ModelDllPath);
            mDllAssembly = loadContext.LoadFromAssemblyPath(ModelDllPath);
            // The type is looked up by its full name. GetType returns null when the DLL has no
            // such type, which leads to the abort below.
            Type executeTestType = mDllAssembly.GetType("ModelDll.ExecuteTest");
            if (executeTestType == null)
            {
                Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                    {
                        new MessageBoxDialog("错误", "ModelDll 实例创建失败").ShowDialog();
                    }
                    else
                    {
                        new MessageBoxDialog("Error", "Failed to create a dll instance").ShowDialog();
                    }
                    mAutoTestFlag = false;
                    OnSetMenuLanguage();
                }));
                loadContext.Unload();
                return;
            }
            // mExecuteTestClass receives a plain object, and Init, GetChannelCount and the later
            // calls are resolved at run time. The plugin type must therefore provide methods with
            // these names and signatures.
            mExecuteTestClass = Activator.CreateInstance(executeTestType);

            if (mExecuteTestClass == null)
            {
                Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                    {
                        new MessageBoxDialog("错误", "无法创建ExecuteTest实例").ShowDialog();
                    }
                    else
                    {
                        new MessageBoxDialog("Error", "Unable to create an instance of ExecuteTest").ShowDialog();
                    }
                    mAutoTestFlag = false;
                    OnSetMenuLanguage();
                }));
                // References to the plugin are cleared before Unload, because a collectible load
                // context can only be freed once nothing refers to its types.
                mDllAssembly = null;
                loadContext.Unload();
                return;
            }
            // Init runs before any other query. The channel count fills mChannalIndexList, whose
            // Count is later passed to OnRunNewworkProtocol for each sensor module.
            mExecuteTestClass.Init();
            int cylinderCount = mExecuteTestClass.GetChannelCount();
            SetChannalIndexList(cylinderCount);
            bool isUseCylinder = mExecuteTestClass.GetIsUseCylinder();
            // When the DLL asks for the cylinder, it must first be opened on G_selectedCylinderCOM
            // and then moved to its reset position. Either failure aborts the run. The same port
            // is later excluded from the sensor port list.
            if (isUseCylinder)
            {
                if (mRDPageViewModel.StartControlCylinder(ConfigTestConmunicateViewModel.G_selectedCylinderCOM))
                {
                    if (!mRDPageViewModel.ResetTestLocation())
                    {
                        Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                            {
                                new MessageBoxDialog("错误", "控制气缸复位失败，请检查").ShowDialog();
                            }
                            else
                            {
                                new MessageBoxDialog("Error", "The control cylinder failed to reset. Please check").ShowDialog();
                            }
                            mAutoTestFlag = false;
                            OnSetMenuLanguage();
                        }));
                        mExecuteTestClass = null;
                        mDllAssembly = null;
                        loadContext.Unload();
                        return;
                    }
                }
                else
                {
                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                        {
                            new MessageBoxDialog("错误", "控制气缸失败，请检查 " + ConfigTestConmunicateViewModel.G_selectedCylinderCOM).ShowDialog();
                        }
                        else
                        {
                            new MessageBoxDialog("Error", "Failed to control the cylinder. Please check " + ConfigTestConmunicateViewModel.G_selectedCylinderCOM).ShowDialog();
                        }
                        mAutoTestFlag = false;
                        OnSetMenuLanguage();
                    }));
                    mExecuteTestClass = null;
                    mDllAssembly = null;
                    loadContext.Unload();
                    return;
                }
            }
            // Reset before parsing. If the DLL returns no entries, both stay empty and the run
            // ends in the unsupported-protocol branch further down.
            defaultCommunicateType = "";
            defaultCommunicateProtol = "";
            mExecuteTestClass.GetCommunicateConfig(out ListParams);
            // Per-run collections are emptied here, so the error list shown at the end only holds
            // errors from this session.
            m485Multiple.Clear();
            mSidMap.Clear();
            mErrorInfoList.Clear();
            bool isConnect = false;
            if (ListParams.Count > 0)
            {
                // Parsing runs on the UI thread because it changes bound properties and item
                // selection. Invoke is synchronous, so SetCommunicateConfig below sees the
                // finished values.
                Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, () =>
                {
                    for (int i = 0; i < ListParams.Count; i++)
                    {
                        // Each entry is a comma-separated record whose first field is the link
                        // type. Because empty fields are dropped, a blank field shifts the later
                        // indexes. For example, "SerialPort,,9600" splits into just two parts.
                        string[] communicateParaStr = ListParams[i].Split(',', StringSplitOptions.RemoveEmptyEntries);
                        // Only the first entry sets the default type and protocol used to open the
                        // link. An Ethercat entry has no protocol field, so "Default" is assumed.
                        if (i == 0)
                        {
                            defaultCommunicateType = communicateParaStr[0];
                            if (defaultCommunicateType == "Ethercat")
                            {
                                defaultCommunicateProtol = "Default";
                            }
                            else
                            {
                                defaultCommunicateProtol = communicateParaStr[1];
                            }
                        }
                        // Each entry selects its matching item in Items and protocol in
                        // ItemsProtol. With several entries, the last one processed leaves
                        // SelectedItem set, while the default link still comes from the first.
                        switch (communicateParaStr[0])
                        {
                            case "Ethercat":
                                {
                                    foreach (var item in Items)
                                    {
                                        if (item.Name == "Ethercat")
                                        {
                                            item.IsSelected = true;
                                            SelectedItem = item;
                                            SelectedNetworkCard = ConfigTestConmunicateViewModel.G_selectedNetworkCard;
                                            break;
                                        }
                                    }
                                    break;
                                }

                            case "SerialPort":
                                {
                                    foreach (var item in Items)
                                    {
                                        if (item.Name == "SerialPort")
                                        {
                                            item.IsSelected = true;
                                            SelectedItem = item;
                                            // For serial entries, field 1 is the protocol name, 2
                                            // the baud rate, 3 the parity, 4 the data bits and 5
                                            // the stop bits.
                                            foreach (var protolItem in ItemsProtol)
                                            {
                                                if (protolItem.Name == communicateParaStr[1])
                                                {
                                                    protolItem.IsSelected = true;
                                                    SelectedProtolItem = protolItem;
                                                    // The "Default" protocol uses the general serial
                                                    // port. Any other protocol uses the port configured
                                                    // for 485.
                                                    if (protolItem.Name == "Default")
                                                    {
                                                        SelectedCOMCommunicate = ConfigTestConmunicateViewModel.G_selectedSerialportCOM;
                                                    }
                                                    else
                                                    {
                                                        SelectedCOMCommunicate = ConfigTestConmunicateViewModel.G_selected485COM;
                                                        // The six multipliers in fields 6 to 11 are read
                                                        // only when the record has at least 12 fields.
                                                        // Otherwise m485Multiple stays as cleared above.
                                                        if (protolItem.Name.Contains("485") && communicateParaStr.Length > 11)
                                                        {
                                                            m485Multiple[0] = Convert.ToDouble(communicateParaStr[6]);
                                                            m485Multiple[1] = Convert.ToDouble(communicateParaStr[7]);
                                                            m485Multiple[2] = Convert.ToDouble(communicateParaStr[8]);
                                                            m485Multiple[3] = Convert.ToDouble(communicateParaStr[9]);
                                                            m485Multiple[4] = Convert.ToDouble(communicateParaStr[10]);
                                                            m485Multiple[5] = Convert.ToDouble(communicateParaStr[11]);
                                                        }
                                                    }
                                                    SelectBaudRateCommunicate = communicateParaStr[2];
                                                    SelectParityBitCommunicate = communicateParaStr[3];
                                                    SelectDBCommunicate = communicateParaStr[4];
                                                    SelectSBCommunicate = communicateParaStr[5];
                                                    // Persists the selection under section "Test" with a
                                                    // key joined from item and protocol names, for
                                                    // example IsSelectSerialPortDefault.
                                                    mIniParserHelper.WriteBool("Test", "IsSelect" + SelectedItem.Name + protolItem.Name, protolItem.IsSelected);
                                                    break;
                                                }
                                            }
                                            break;
                                        }
                                    }
                                    break;
                                }
                            case "Ethernet":
                                {
                                    foreach (var item in Items)
                                    {
                                        if (item.Name == "Ethernet")
                                        {
                                            item.IsSelected = true;
                                            SelectedItem = item;
                                            foreach (var protolItem in ItemsProtol)
                                            {
                                                // For Ethernet, field 2 sets SelectTypeNet, and
                                                // fields 3 and 4 go to LpPort and TpPort through
                                                // Convert.ToInt32, which throws on non-numeric text.
                                                // Adapter and IP come from the global configuration.
                                                if (protolItem.Name == communicateParaStr[1])
                                                {
                                                    protolItem.IsSelected = true;
                                                    SelectedProtolItem = protolItem;
                                                    SelectTypeNet = communicateParaStr[2];
                                                    SelectedAdapter = ConfigTestConmunicateViewModel.G_selectedAdapter;
                                                    LpPort = Convert.ToInt32(communicateParaStr[3]);
                                                    TpPort = Convert.ToInt32(communicateParaStr[4]);
                                                    SelectedIp = ConfigTestConmunicateViewModel.G_selectedIp;
                                                    mIniParserHelper.WriteBool("Test", "IsSelect" + SelectedItem.Name + protolItem.Name, protolItem.IsSelected);
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    break;
                                }
                            case "CAN":
                                {
                                    foreach (var item in Items)
                                    {
                                        if (item.Name == "CAN")
                                        {
                                            item.IsSelected = true;
                                            SelectedItem = item;
                                            foreach (var protolItem in ItemsProtol)
                                            {
                                                // For CAN, only the baud rate comes from the record,
                                                // in field 2. The CAN type is taken from the global
                                                // configuration.
                                                if (protolItem.Name == communicateParaStr[1])
                                                {
                                                    protolItem.IsSelected = true;
                                                    SelectedProtolItem = protolItem;
                                                    SelectCanBaudRate = communicateParaStr[2];
                                                    SelectTypeCAN = ConfigTestConmunicateViewModel.G_SelectTypeCAN;
                                                    mIniParserHelper.WriteBool("Test", "IsSelect" + SelectedItem.Name + protolItem.Name, protolItem.IsSelected);
                                                    break;
                                                }
                                            }
                                            break;
                                        }
                                    }
                                    break;
                                }
                            case "CANFD":
                                {
                                    foreach (var item in Items)
                                    {
                                        if (item.Name == "CANFD")
                                        {
                                            item.IsSelected = true;
                                            SelectedItem = item;
                                            foreach (var protolItem in ItemsProtol)
                                            {
                                                // For CANFD, field 2 holds the nominal baud rate and
                                                // field 3 the data baud rate.
                                                if (protolItem.Name == communicateParaStr[1])
                                                {
                                                    protolItem.IsSelected = true;
                                                    SelectedProtolItem = protolItem;
                                                    SelectCanFDNominalBaudRate = communicateParaStr[2];
                                                    SelectCanFDataBaudRate = communicateParaStr[3];
                                                    mIniParserHelper.WriteBool("Test", "IsSelect" + SelectedItem.Name + protolItem.Name, protolItem.IsSelected);
                                                    break;
                                                }
                                            }
                                            break;
                                        }
                                    }
                                    break;
                                }
                        }
                    }
                });
            }
            // Applies the properties just set on the UI thread. After this, the default link is
            // opened according to defaultCommunicateType.
            SetCommunicateConfig();
            mLogManager.WriteInfor("defaultCommunicateType:" + defaultCommunicateType);
            if (defaultCommunicateType == "Ethercat")
            {
                Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, () =>
                {
                    // The picture name joins type and protocol, for example Ethercat_Default. The
                    // same pair selects the entry in mConmunicateConfigMap.
                    mCommunicatePictureName = defaultCommunicateType + "_" + defaultCommunicateProtol;
                    mRDPageViewModel.SetCommunicateConfig(mConmunicateConfigMap[defaultCommunicateType][defaultCommunicateProtol]);
                    // isConnect is written inside the UI-thread lambda and read again after Invoke
                    // returns. This works only because Invoke waits for the lambda to finish.
                    isConnect = mRDPageViewModel.TestConnectOrStop();
                    if (!isConnect)
                    {
                        mAutoTestFlag = false;
                        OnSetMenuLanguage();
                    }
                });
                if (!isConnect)
                {
                    mExecuteTestClass = null;
                    mDllAssembly = null;
                    loadContext.Unload();
                    return;
                }
                // Marks this configuration as the one in use once the connection succeeded.
                mConmunicateConfigMap[defaultCommunicateType][defaultCommunicateProtol].IsExecute = true;
            }
            else if (defaultCommunicateType == "SerialPort")
            {
                // An existing TCP link to the control board is kept and only its status cleared.
                // Otherwise the client is stopped and restarted on a fixed endpoint, and a failed
                // restart aborts the run.
                if (tcpClientControl.GetTcpStatus())
                {
                    mLogManager.WriteInfor("ClearStatus");
                    tcpClientControl.ClearStatus();
                }
                else
                {
                    mLogManager.WriteInfor("OnStopTCPClient,OnRunTCPClient");
                    tcpClientControl.OnStopTCPClient();
                    if (!tcpClientControl.OnRunTCPClient("192.168.0.7", 8234, "", 0))
                    {
                        Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                            {
                                new MessageBoxDialog("错误", "多路控制板网络异常!").ShowDialog();
                            }
                            else
                            {
                                new MessageBoxDialog("Error", "Network anomaly of multi-channel control board").ShowDialog();
                            }
                            mAutoTestFlag = false;
                            OnSetMenuLanguage();
                        }));
                        mExecuteTestClass = null;
                        mDllAssembly = null;
                        loadContext.Unload();
                        return;
                    }
                }
                // Short pauses separate the board reconnect, the state commands and the serial
                // port opening that follow.
                Thread.Sleep(50);
                bool isUseIsolationGND = mExecuteTestClass.GetIsUseIsolationGND();
                mLogManager.WriteInfor("isUseIsolationGND:" + isUseIsolationGND.ToString());
                int num = 0;
                // Walks indexes 63 down to 32, taking even indexes when isolated ground is used
                // and odd ones otherwise, so at most 16 are set. With G_TestSensorNum 3 and
                // isolation, indexes 62, 60 and 58 are set and logged as 63, 61 and 59.
                if (isUseIsolationGND)
                {
                    for (int i = 63; i >= 32; i--)
                    {
                        if (i % 2 == 0)
                        {
                            tcpClientControl.SetState(i, 1);
                            mLogManager.WriteInfor("SetState Num:" + (i + 1).ToString());
                            num++;
                            if (num >= ConfigTestConmunicateViewModel.G_TestSensorNum)
                            {
                                break;
                            }
                        }
                    }
                }
                else
                {
                    for (int i = 63; i >= 32; i--)
                    {
                        if (i % 2 != 0)
                        {
                            tcpClientControl.SetState(i, 1);
                            mLogManager.WriteInfor("SetState Num:" + (i + 1).ToString());
                            num++;
                            if (num >= ConfigTestConmunicateViewModel.G_TestSensorNum)
                            {
                                break;
                            }
                        }
                    }
                }
                Thread.Sleep(50);
                // Records serial as the active link and keeps the default protocol for later use.
                mTestCommunicate = 1;
                mTestProtol = defaultCommunicateProtol;
                // Candidate sensor ports are all system serial ports except the 485 port and the
                // cylinder port. There must be at least G_TestSensorNum of them or the run stops.
                string[] A_arrayNames = SerialPort.GetPortNames();
                mDASModuleMap.Clear();
                mComList.Clear();
                List<string> comList = new List<string>();
                foreach (string name in A_arrayNames)
                {
                    if ((name != ConfigTestConmunicateViewModel.G_selected485COM) && (name != ConfigTestConmunicateViewModel.G_selectedCylinderCOM))
                    {
                        comList.Add(name);
                    }
                }
                if (comList.Count < ConfigTestConmunicateViewModel.G_TestSensorNum)
                {
                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                        {
                            new MessageBoxDialog("错误", "传感器数量：" + ConfigTestConmunicateViewModel.G_TestSensorNum.ToString() + " 大于可用串口数量 " + comList.Count.ToString()).ShowDialog();
                        }
                        else
                        {
                            new MessageBoxDialog("Error", "Number of sensors: " + ConfigTestConmunicateViewModel.G_TestSensorNum.ToString() + ", Number of available serial ports:" + comList.Count.ToString()).ShowDialog();
                        }
                        mAutoTestFlag = false;
                        OnSetMenuLanguage();
                    }));
                    mExecuteTestClass = null;
                    mDllAssembly = null;
                    loadContext.Unload();
                    return;
                }
                // Sorts by the number after the first three characters, so COM3 comes before COM10
                // rather than after it as in text order. Names that are too short or not numeric
                // get int.MaxValue and go last, and OrderBy keeps their original order.
                comList = comList
                 .OrderBy(portName =>
                 {
                     if (int.TryParse(portName.Length > 3 ? portName.Substring(3) : null, out int num))
                     {
                         return num;
                     }
                     return int.MaxValue;
                 })
                 .ToList();
                // The first G_TestSensorNum sorted ports each get a new DASModule wired to
                // OnSensorDataReceivedNew. For example, with ports COM1, COM3, COM4 and COM10, 485
                // on COM1 and two sensors, COM3 and COM4 are used. mComList keeps the same order.
                for (int i = 0; i < ConfigTestConmunicateViewModel.G_TestSensorNum; i++)
                {
                    mDASModuleMap[comList[i]] = new pelmeNex.DASModule();
                    mDASModuleMap[comList[i]].SensorDataReceived += OnSensorDataReceivedNew;
                    mComList.Add(comList[i]);
                }
                List<string> errorList = new List<string>();
                foreach (var kvp in mDASModuleMap)
                {
                    string mParityBit = "";
                    // Turns the configured parity name into the value passed to RunSerialPort.
                    // Unknown names fall back to the same value as None.
                    switch (mConmunicateConfigMap[defaultCommunicateType][defaultCommunicateProtol].serialPortConfig.ParityBit)
                    {
                        case "None":
                            mParityBit = "无";
                            break;
                        case "Odd":
                            mParityBit = "奇";
                            break;
                        case "Even":
                            mParityBit = "偶";
                            break;
                        case "Mark":
                            mParityBit = "标志";
                            break;
                        case "Space":
                            mParityBit = "空格";
                            break;
                        default:
                            mParityBit = "无";
                            break;
                    }
                    // Each module opens its port with the shared serial settings, then starts its
                    // protocol with the channel count from the DLL. If the protocol fails to
                    // start, the port is listed as an error and a message is shown.
                    if (kvp.Value.RunSerialPort(kvp.Key, Convert.ToInt32(mConmunicateConfigMap[defaultCommunicateType][defaultCommunicateProtol].serialPortConfig.BaudRate),
                        mConmunicateConfigMap[defaultCommunicateType][defaultCommunicateProtol].serialPortConfig.SB,
                        Convert.ToInt32(mConmunicateConfigMap[defaultCommunicateType][defaultCommunicateProtol].serialPortConfig.DB), mParityBit))
                    {
                        if (!kvp.Value.OnRunNewworkProtocol("ENG", "Default", mChannalIndexList.Count, false))
                        {
                            Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                {
                                    new MessageBoxDialog("错误", "RunNewworkProtocol failure").ShowDialog();
                                }
                                else
                                {
                                    new MessageBoxDialog("Error", "RunNewworkProtocol failure").ShowDialog();
                                }
                                mAutoTestFlag = false;
                                OnSetMenuLanguage();
                            }));
                            errorList.Add(kvp.Key);
                        }
                        // Sent to each module whose port opened, whether or not its protocol
                        // started.
                        kvp.Value.SendCommand("GETSD", "STOP", out string A_rx, 0);
                    }
                    else
                    {
                        errorList.Add(kvp.Key);
                    }
                }
                // Failed port names are joined with commas, for example "COM3,COM4". All modules
                // are stopped, including those that opened, before the run is abandoned.
                if (errorList.Count > 0)
                {
                    string str = "";
                    for (int i = 0; i < errorList.Count; i++)
                    {
                        str += errorList[i];
                        if (i < errorList.Count - 1)
                        {
                            str += ",";
                        }
                    }
                    foreach (var kvp in mDASModuleMap)
                    {
                        kvp.Value.OnStopNeworkProtocol();
                        kvp.Value.StopSerialPort();
                    }
                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                        {
                            new MessageBoxDialog("错误", str + " 打开串口失败").ShowDialog();
                        }
                        else
                        {
                            new MessageBoxDialog("Error", str + " open failed").ShowDialog();
                        }
                        mAutoTestFlag = false;
                        OnSetMenuLanguage();
                    }));
                    mExecuteTestClass = null;
                    mDllAssembly = null;
                    loadContext.Unload();
                    return;
                }
                // Marks the serial configuration as in use only after every sensor port opened.
                mConmunicateConfigMap[defaultCommunicateType][defaultCommunicateProtol].IsExecute = true;
            }
            else
            {
                // Reached for any default type other than Ethercat or SerialPort, including the
                // empty type left when the DLL gave no settings.
                Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                    {
                        new MessageBoxDialog("错误", "不支持默认协议：" + defaultCommunicateType).ShowDialog();
                    }
                    else
                    {
                        new MessageBoxDialog("Error", "Default protocol is not supported" + defaultCommunicateType).ShowDialog();
                    }
                    mAutoTestFlag = false;
                    OnSetMenuLanguage();
                }));
                mExecuteTestClass = null;
                mDllAssembly = null;
                loadContext.Unload();
                return;
            }
            // True while a dispatched task is running, meaning the loop waits for mIsCompelteTask
            // instead of fetching the next task.
            bool isTask = false;
            TestPath = AppDomain.CurrentDomain.BaseDirectory + "Test\\" + SelectTestRecordModel.Id.ToString() + "\\" + "Multiple";
            if (!Directory.Exists(TestPath))
            {
                Directory.CreateDirectory(TestPath);
            }
            // Cleared once per session, before the first task starts.
            mSlavesIdName.Clear();
            // Polls about once per millisecond. It ends when mIsStopTask is set or the DLL hands
            // out a negative task index.
            while (true)
            {
                if (mIsStopTask)
                {
                    break;
                }
                if (isTask)
                {
                    // The loop only moves on once mIsCompelteTask turns true. A started task
                    // thread must therefore set it, or the loop can only end through mIsStopTask.
                    if (mIsCompelteTask)
                    {
                        isTask = false;
                    }
                }
                else
                {
                    // TestPath is replaced here by the path the DLL gives for this task, and that
                    // path is handed to the task thread.
                    mExecuteTestClass.GetTask(out Index, out TestPath);
                    if (Index < 0)
                    {
                        break;
                    }
                    isTask = true;
                    // Cleared before dispatch so that a completion left over from the previous
                    // task is not mistaken for this one.
                    mIsCompelteTask = false;
                    // An index with no case below leaves isTask set and mIsCompelteTask false. The
                    // loop then waits until the flag is set elsewhere or a stop is requested.
                    switch ((TaskType)Index)
                    {
                        case TaskType.Zero:
                            if (IsZeroAutoTest)
                            {
                                new Thread(new ParameterizedThreadStart(OnDllZeroThreadFunction)) { IsBackground = true }.Start(TestPath);
                            }
                            else
                            {
                                // A task type switched off in the UI is marked complete at once,
                                // so the next loop pass fetches the following task.
                                mIsCompelteTask = true;
                            }
                            break;
                        case TaskType.Noise:
                            if (IsNoiseAutoTest)
                            {
                                new Thread(new ParameterizedThreadStart(OnDllNoiseThreadFunction)) { IsBackground = true }.Start(TestPath);
                            }
                            else
                            {
                                mIsCompelteTask = true;
                            }
                            break;
                        case TaskType.KeepLoad:
                            if (IsKeepLoadingAutoTest)
                            {
                                new Thread(new ParameterizedThreadStart(OnDllKeepLoadingThreadFunction)) { IsBackground = true }.Start(TestPath);
                            }
                            else
                            {
                                mIsCompelteTask = true;
                            }
                            break;
                        case TaskType.Intensify:
                            if (IsAggravateAutoTest)
                            {
                                new Thread(new ParameterizedThreadStart(OnDllIncreaseWeightThreadFunction)) { IsBackground = true }.Start(TestPath);
                            }
                            else
                            {
                                mIsCompelteTask = true;
                            }
                            break;
                        case TaskType.Direction:
                            if (IsDiretionAutoTest)
                            {
                                new Thread(new ParameterizedThreadStart(OnDllDirectionThreadFunction)) { IsBackground = true }.Start(TestPath);
                            }
                            else
                            {
                                mIsCompelteTask = true;
                            }
                            break;
                        case TaskType.ReadSn:
                            // Serial number reading is not gated by a UI switch and takes no path
                            // argument.
                            new Thread(new ThreadStart(OnReadThreadFunction)) { IsBackground = true }.Start();
                            break;
                        case TaskType.Temperature:
                            if (IsTemperatureAutoTest)
                            {
                                new Thread(new ParameterizedThreadStart(OnDllTemperatureThreadFunction)) { IsBackground = true }.Start(TestPath);
                            }
                            else
                            {
                                mIsCompelteTask = true;
                            }
                            break;
                        case TaskType.Communication:
                            if (IsCommunicateAutoTest)
                            {
                                new Thread(new ParameterizedThreadStart(OnDllCommunicationThreadFunction)) { IsBackground = true }.Start(TestPath);
                            }
                            else
                            {
                                mIsCompelteTask = true;
                            }
                            break;
                    }
                }
                Thread.Sleep(1);
            }
            // Runs for every exit from the task loop, so all sensor modules are stopped whether
            // the sequence finished or was stopped.
            foreach (var kvp in mDASModuleMap)
            {
                kvp.Value.OnStopNeworkProtocol();
                kvp.Value.StopSerialPort();
            }
            Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                // For EtherCAT, the same TestConnectOrStop call used to open the link is issued
                // again here on the UI thread.
                if (defaultCommunicateType == "Ethercat")
                {
                    mRDPageViewModel.TestConnectOrStop();
                }
                mAutoTestFlag = false;
                OnSetMenuLanguage();
            }));
            // Results are shown and written only when neither mAutoStopFlag nor mIsStopTask was
            // set. EtherCAT errors come from the RD page, serial errors from mErrorInfoList. The
            // dialogs open with Show, so the UI thread is not held.
            if (!mAutoStopFlag)
            {
                if (!mIsStopTask)
                {
                    if (defaultCommunicateType == "Ethercat")
                    {
                        List<ErrorInfo> errorInfo = mRDPageViewModel.GetErrorList();
                        if (errorInfo.Count > 0)
                        {
                            Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                new ErrorInfoDialog(errorInfo).Show();
                            }));
                        }
                    }
                    else
                    {
                        if (mErrorInfoList.Count > 0)
                        {
                            Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                new ErrorInfoDialog(mErrorInfoList).Show();
                            }));
                        }
                    }
                    new Thread(new ThreadStart(OnDllAutoWriteDataThreadFunction)) { IsBackground = true }.Start();
                }
            }
            // Reset so the next session starts without the flag. The plugin references are then
            // dropped before the load context is unloaded.
            mAutoStopFlag = false;
            mExecuteTestClass = null;
            mDllAssembly = null;
            loadContext.Unload();
        }


        #endregion
    }
}
