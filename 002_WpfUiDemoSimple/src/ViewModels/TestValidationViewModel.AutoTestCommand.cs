/*
 * Start and stop handler for automatic testing: a press while a test runs only clears
 * mAutoTestFlag, refreshes the menu text and raises mAutoStopFlag. Otherwise, once CheckParam
 * passes, it looks for a plugin DLL named after the selected record's model in the Dll folder.
 * With a plugin it asks for communication settings, clears protocol selections in the UI and in
 * the Test section of the INI, and starts OnDllAutoTestThreadFunction with the DLL path. Without
 * one it asks whether to continue, requires at least one test option, picks a communication
 * configuration when that test is chosen, and starts OnAutoTestThreadFunction; both threads are
 * background threads.
 */
using sriModernUI;
using Wpf.Ui.Demo.Simple.Common;
using Wpf.Ui.Demo.Simple.DataAccess;
using Wpf.Ui.Demo.Simple.Models;
using Wpf.Ui.Demo.Simple.Views.Control;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

namespace Wpf.Ui.Demo.Simple.ViewModels
{
    public partial class TestValidationViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// 自动测试
        /// </summary>
        /// <param name="o"></param>
        public void AutoTest(object o)
        {
            // mAutoTestFlag is the running state, so the same command starts and stops; stopping
            // returns at once and does not touch records or threads.
            if (mAutoTestFlag)  //测试中，按下停止按钮
            {
                mAutoTestFlag = false;       //测试按钮变为开始
                OnSetMenuLanguage();
                mAutoStopFlag = true;
                return;
            }

            ///开启测试，先检测参数
            if (!CheckParam()) return;

            ///弹出对话框，选择自动测试项
            string model_path = AppDomain.CurrentDomain.BaseDirectory + "Dll\\" + SelectTestRecordModel.Model + ".dll";
            // The plugin path is BaseDirectory plus Dll\ plus the model plus .dll, so a model X
            // gives Dll\X.dll.
            if (System.IO.File.Exists(model_path))   //存在对应的dll插件
            {
                // ShowDialog returns bool?, and .Value throws if it is null; any result but true
                // cancels the start before anything is changed.
                if (!new ConfigTestConmunicateDialog().ShowDialog().Value) return;
                if (ItemsProtol.Count > 0 )
                {
                    foreach (var s in ItemsProtol)  s.IsSelected = false;
                }
                // Every protocol in Items is unselected, and for SerialPort, Ethernet and CAN each
                // listed IsSelect key in the Test section is written false; other names only lose
                // IsSelected.
                foreach (var protocol in Items)
                {
                    protocol.IsSelected = false;
                    bool selected = mIniParserHelper.ReadBool("Test", "IsSelect" + protocol.Name, false);
                    switch (protocol.Name)
                    {
                        case "SerialPort":
                            mIniParserHelper.WriteBool("Test", "IsSelectSerialPortM3612T1", false);
                            mIniParserHelper.WriteBool("Test", "IsSelectSerialPortRS485_A6", false);
                            mIniParserHelper.WriteBool("Test", "IsSelectSerialPortRS485_A10", false);
                            mIniParserHelper.WriteBool("Test", "IsSelectSerialPortRS485_A11", false);
                            mIniParserHelper.WriteBool("Test", "IsSelectSerialPortRS485_Stream", false);
                            mIniParserHelper.WriteBool("Test", "IsSelectSerialPortDefault", false);
                            break;
                        case "Ethernet":
                            mIniParserHelper.WriteBool("Test", "IsSelectEthernetM3612T1", false);
                            mIniParserHelper.WriteBool("Test", "IsSelectEthernetRS485_A6", false);
                            mIniParserHelper.WriteBool("Test", "IsSelectEthernetRS485_A11", false);
                            mIniParserHelper.WriteBool("Test", "IsSelectEthernetRS485_Stream", false);
                            mIniParserHelper.WriteBool("Test", "IsSelectEthernetDefault", false);
                            break;
                        case "CAN":
                            mIniParserHelper.WriteBool("Test", "IsSelectCANDefault", false);
                            mIniParserHelper.WriteBool("Test", "IsSelectCANM8232B3", false);
                            break;
                    }
                }
                // Items[0] throws on an empty list. The record is saved and errors and slave data
                // are cleared before the thread starts, and model_path is the thread's only
                // argument.
                SelectedItem = Items[0];
                mAutoTestFlag = true;           //测试按钮变为结束
                OnSetMenuLanguage();
                mAutoStopFlag = false;
                SqliteHelper.Instance.UpdateTestRecord(SelectTestRecordModel);
                mRDPageViewModel.ClearError();
                mSlavesDataList.Clear();
                SelectSlaveData = "";
                Thread testThread = new Thread(new ParameterizedThreadStart(OnDllAutoTestThreadFunction));
                testThread.IsBackground = true;
                testThread.Start(model_path);
            }
            else
            {              
                // This language check compares with CHINESE_SIMPLIFIED. Declining the prompt, or
                // having none of the four AutoTest flags nor KeepLoadingAutoSave set, returns
                // before any state changes.
                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE_SIMPLIFIED)
                {
                    if (!new AskDialog("没有该型号的自动测试插件，是否继续？").ShowDialog().Value) return;
                    if (!IsNoiseAutoTest && !IsZeroAutoTest && !IsCommunicateAutoTest && !IsTemperatureAutoTest && !KeepLoadingAutoSave)
                    {
                        new MessageBoxDialog("错误", "没有自动测试项，请检查").ShowDialog();
                        return;
                    }
                }
                else
                {
                    if (!new AskDialog("There is no automatic testing plugin for this model, is it okay to continue?").ShowDialog().Value) return;
                    if (!IsNoiseAutoTest && !IsZeroAutoTest && !IsCommunicateAutoTest && !IsTemperatureAutoTest && !KeepLoadingAutoSave)
                    {
                        new MessageBoxDialog("Error", "There are no automatic test items, please check").ShowDialog();
                        return;
                    }
                }

                // With the communication test selected, its old result, list and image are cleared
                // and the record saved before a configuration is chosen.
                if (IsCommunicateAutoTest
                    && (KeepLoadingAutoSave || IsNoiseAutoTest || IsZeroAutoTest || IsCommunicateAutoTest || IsTemperatureAutoTest))
                {
                    SelectTestRecordModel.CommunicateResult = "";
                    SqliteHelper.Instance.UpdateTestRecord(SelectTestRecordModel);
                    mCommunicateList.Clear();
                    ClearCommunicateImage();

                    // The choice below reads mHasConmunicateConfigFlag and mConmunicateConfigMap
                    // after SetCommunicateConfig has run.
                    SetCommunicateConfig();
                    if (mHasConmunicateConfigFlag)
                    {
                        ///优先执行串口默认配置
                        if (mConmunicateConfigMap.ContainsKey("SerialPort"))
                        {
                            // A Default entry under SerialPort always wins: it is marked executed,
                            // its picture name is SerialPort_Default, and it is passed to
                            // mRDPageViewModel.
                            if (mConmunicateConfigMap["SerialPort"].ContainsKey("Default"))
                            {
                                mConmunicateConfigMap["SerialPort"]["Default"].IsExecute = true;
                                mCommunicatePictureName = "SerialPort_Default";
                                mRDPageViewModel.SetCommunicateConfig(mConmunicateConfigMap["SerialPort"]["Default"]);
                            }
                            else
                            {
                                // Otherwise the first entry in dictionary enumeration order with
                                // IsExecute false is marked executed and applied, and configSet
                                // breaks both loops after one pick; if every entry is already
                                // executed, none is applied. An Ethernet entry with protocol
                                // RS485_A6 gets the picture name Ethernet_RS485_A6, while Ethercat
                                // has no suffix.
                                bool configSet = false;
                                foreach (KeyValuePair<string, Dictionary<string, CommunicateConfig>> pair in mConmunicateConfigMap)
                                {
                                    foreach (KeyValuePair<string, CommunicateConfig> pair2 in pair.Value)
                                    {
                                        if(false == pair2.Value.IsExecute)
                                        {
                                            pair2.Value.IsExecute = true;
                                            switch (pair2.Value.communicateType)
                                            {
                                                case CommunicateType.SerialPort:
                                                    mCommunicatePictureName = "SerialPort_" + pair2.Value.serialPortEthernetProtocol;
                                                    break;
                                                case CommunicateType.Ethernet:
                                                    mCommunicatePictureName = "Ethernet_" + pair2.Value.serialPortEthernetProtocol;
                                                    break;
                                                case CommunicateType.Ethercat:
                                                    mCommunicatePictureName = "Ethercat";
                                                    break;
                                                case CommunicateType.Can:
                                                    mCommunicatePictureName = "CAN_" + pair2.Value.canConfig.Protocol;
                                                    break;
                                            }
                                            mRDPageViewModel.SetCommunicateConfig(pair2.Value);
                                            configSet = true;
                                            break;
                                        }
                                    }
                                    if (configSet) break;
                                }
                            }
                        }
                        else
                        {
                            // The same first-unexecuted pick applies when the map has no
                            // SerialPort key.
                            bool configSet = false;
                            foreach (KeyValuePair<string, Dictionary<string, CommunicateConfig>> pair in mConmunicateConfigMap)
                            {
                                foreach (KeyValuePair<string, CommunicateConfig> pair2 in pair.Value)
                                {
                                    if (false == pair2.Value.IsExecute)
                                    {
                                        pair2.Value.IsExecute = true;
                                        switch (pair2.Value.communicateType)
                                        {
                                            case CommunicateType.SerialPort:
                                                mCommunicatePictureName = "SerialPort_" + pair2.Value.serialPortEthernetProtocol;
                                                break;
                                            case CommunicateType.Ethernet:
                                                mCommunicatePictureName = "Ethernet_" + pair2.Value.serialPortEthernetProtocol;
                                                break;
                                            case CommunicateType.Ethercat:
                                                mCommunicatePictureName = "Ethercat";
                                                break;
                                            case CommunicateType.Can:
                                                mCommunicatePictureName = "CAN_" + pair2.Value.canConfig.Protocol;
                                                break;
                                        }
                                        mRDPageViewModel.SetCommunicateConfig(pair2.Value);
                                        configSet = true;
                                        break;
                                    }
                                }
                                if (configSet) break;
                            }

                        }
                    }
                    else
                    {
                        // Without any configuration an error is shown and the method returns
                        // before the flags are set, so no test starts.
                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE_SIMPLIFIED)
                            new MessageBoxDialog("错误", "没有通信测试项").ShowDialog();
                        else
                            new MessageBoxDialog("Error", "No communication test items").ShowDialog();
                        return;
                    }
                }
                else if(IsCommunicateAutoTest)
                {
                    ClearCommunicateImage();
                }

                // Text boxes are locked and both flags set before the thread starts, so the button
                // and menu already show the running state; OnAutoTestThreadFunction takes no
                // argument.
                IsEnableTextBox = false;
                mAutoStopFlag = false;
                mAutoTestFlag = true;
                
                OnSetMenuLanguage();
                ///开始循环步骤
                Thread testThread = new Thread(OnAutoTestThreadFunction);
                testThread.IsBackground = true;
                testThread.Start();
            }
        }
    }
}
