/*
 * Toggles a data-acquisition link on or off for the transport chosen by SelectCommunicate. Mode 0
 * uses a serial port and mode 1 a TCP/UDP socket, both through mDASModule. Mode 2 runs an EtherCAT
 * scan that reports its results through files and an external process. Modes 3 and 4 open CAN
 * devices and start one receive thread per channel plus one processing thread. ConnectFlag picks
 * the direction: connecting resets the sample buffers and counters, opens the link, then locks the
 * settings controls through the IsEnable* properties and sets ConnectText to the stop label, while
 * disconnecting undoes this. The method returns true after a completed toggle and false on any
 * failure, usually after an error dialog that mIsCommunicateTestFlag suppresses.
 */
using telnoDex;
using sriModernUI;
using cyvaTro;
using pelmeNex;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Threading;
using Wpf.Ui.Demo.Simple.Models;
using Wpf.Ui.Demo.Simple.Views.Control;
using System;
using Wpf.Ui.Demo.Simple.Common;

namespace Wpf.Ui.Demo.Simple.ViewModels
{
    public partial class RDPageViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Acts as a single toggle. When ConnectFlag is true it tears down the current link;
        /// otherwise it opens one from the current UI selections. The surrounding try turns any
        /// exception into a dialog and a false result. Anything already changed before the throw
        /// stays changed, such as stopped timers, cleared buffers or a partly opened link.
        /// </summary>
        public bool TestConnectOrStop()
        {
              try
              {
                // Serial-port mode, driven through mDASModule.
                if (SelectCommunicate == 0)
                {
                    // Disconnect order: polling and realtime are stopped and channel controls
                    // re-enabled before the port closes, then the UI flags are restored and the
                    // protocol and value-update timer are stopped.
                    if (ConnectFlag == true)
                    {
                        // 停止开轮询定时器
                        EnableReal();
                        mRecevieTimer.Stop();

                        // StopRealTime is only called when realtime mode is actually active; it is
                        // passed null.
                        if (mIsRealTime == true) StopRealTime(null);
                        EnableChannel();

                        //关闭串口
                        mDASModule.StopSerialPort();
                        // Puts the button text back to the connect label in the current language,
                        // so the next call is read as a connect request.
                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese) ConnectText = "连接"; else ConnectText = "Connect";
                        ConnectFlag = false;

                        // Re-enables the communication and protocol selectors that a successful
                        // connect locks.
                        IsEnableCommunicate = true;
                        IsEnableProtocol = true;
                        mDASModule.OnStopNeworkProtocol();
                        mRealValueUpdateTimer.Stop();
                    }
                    else
                    {                        
                        // Takes today's midnight as the base time, so a connect at 14:30 gets
                        // 00:00:00 of the same day rather than the connect moment.
                        baseTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0,0,0,0);
                        // Without a selected port the connect stops here; with
                        // mIsCommunicateTestFlag set the dialog is skipped but false is still
                        // returned.
                        if (SelectedCOM == null || string.IsNullOrEmpty(SelectedCOM))
                        {
                            if (!mIsCommunicateTestFlag) if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese) new MessageBoxDialog("错误", "请选择串口").ShowDialog(); else new MessageBoxDialog("Error", "Please select at least one serial port").ShowDialog();
                            return false;
                        }

                        // Translates the English parity choice into the Chinese label passed to
                        // RunSerialPort; an unrecognised value falls back to the label for no
                        // parity.
                        String sParity = "";
                        switch (SelectParityBit)
                        {
                            case "None": sParity = "无"; break;
                            case "Odd": sParity = "奇"; break;
                            case "Even": sParity = "偶"; break;
                            case "Mark": sParity = "标志"; break;
                            case "Space": sParity = "空格"; break;
                            default:sParity = "无"; break;
                        }

                        // Clears every buffer and counter before the port opens, so a new session
                        // holds no samples or receive counts from the previous one.
                        T.Clear();
                        tempData.Clear();
                        avgTempData.Clear();
                        ClearCalcData();
                        mInputSampleCounter = 0;
                        m20SampleCounter = 0;
                        mRecevieCount = 0;                        
                        mTimeRecevieCount.Clear();
                        mRecevieNum = 0;

                        // Records which protocol this session was started with.
                        mLastSelectProtocol = SelectProtocol;

                        // Empties each per-channel list but keeps the keys, so the set of channels
                        // is unchanged.
                        foreach (var item in mVppMap)
                        {
                            item.Value.Clear();
                        }

                        foreach (var item in mCalcZeroMap)
                        {
                            item.Value.Clear();
                        }

                        // SelectBaudRate and SelectDB go through Convert.ToInt32, so non-numeric
                        // text throws a FormatException that the outer catch turns into a dialog
                        // and false.
                        if (mDASModule.RunSerialPort(SelectedCOM, Convert.ToInt32(SelectBaudRate), SelectSB, Convert.ToInt32(SelectDB), sParity))
                        {
                            // The protocol starts only after the port is open and is given the
                            // current channel count from G_ChannalIndexList.
                            if (mDASModule.OnRunNewworkProtocol(SelectUnit, SelectProtocol, G_ChannalIndexList.Count(), false) == false)
                            {
                                if (!mIsCommunicateTestFlag) if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese) new MessageBoxDialog("错误", "RunNewworkProtocol failure").ShowDialog(); else new MessageBoxDialog("Error", "RunNewworkProtocol failure").ShowDialog();
                                return false;
                            }

                            // ConnectFlag is set and the selectors are locked only after both the
                            // port and the protocol have started, so any failed attempt leaves
                            // ConnectFlag false and the next call tries to connect again.
                            IsEnableCommunicate = false;
                            ConnectFlag= true;  
                            IsEnableProtocol = false;
                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese) ConnectText = "断开"; else ConnectText = "Stop";
                        }
                        else
                        {
                            if (!mIsCommunicateTestFlag) if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese) new MessageBoxDialog("错误", "串口打开失败").ShowDialog(); else new MessageBoxDialog("Error", "Serial port opening failed").ShowDialog();
                            return false;
                        }
                    }

                }
                else if (SelectCommunicate == 1)
                {
                    // Socket mode: the same teardown as the serial branch, except that the socket
                    // is closed through StopNetworkConnect.
                    if (ConnectFlag == true)
                    {
                        EnableReal();
                        mRecevieTimer.Stop();

                        if (mIsRealTime == true) StopRealTime(null);
                        EnableChannel();

                        // Re-enables the TCP/UDP type selector. The switch maps its text to a
                        // COMMTYPE, and text matching none of the four cases closes nothing.
                        IsEnableTypeNet = true;
                        switch (SelectTypeNet)
                        {
                            case "TCP Client":
                                mDASModule.StopNetworkConnect(COMMTYPE.TCPClient);
                                break;
                            case "TCP Server":
                                mDASModule.StopNetworkConnect(COMMTYPE.TCPServer);
                                break;
                            case "UDP Client":
                                mDASModule.StopNetworkConnect(COMMTYPE.UDPClient);
                                break;
                            case "UDP Server":
                                mDASModule.StopNetworkConnect(COMMTYPE.UDPServer);
                                break;
                        }

                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese) ConnectText = "连接"; else ConnectText = "Connect";
                        ConnectFlag = false;

                        IsEnableCommunicate = true;
                        IsEnableProtocol = true;
                        mDASModule.OnStopNeworkProtocol();
                        mRealValueUpdateTimer.Stop();
                    }
                    else
                    {  
                        // Same base-time rule as in serial mode: today's midnight.
                        baseTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0, 0);
                        // A local adapter is required because its address is looked up in mIpMap
                        // below.
                        if (SelectedAdapter == null||string.IsNullOrEmpty(SelectedAdapter))
                        {
                            if (!mIsCommunicateTestFlag) if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese) new MessageBoxDialog("错误", "请选择本地IP地址").ShowDialog(); else new MessageBoxDialog("Error", "Please select at least one local IP address").ShowDialog();
                           return false;
                        }

                        // bRet stays false if SelectTypeNet matches no case, which leads to the
                        // network-failure dialog.
                        bool bRet = false;                        

                        // Clears the same buffers and counters as the serial connect, so both
                        // modes start from empty state.
                        T.Clear();
                        tempData.Clear();
                        avgTempData.Clear();
                        ClearCalcData();
                        mInputSampleCounter = 0;
                        m20SampleCounter = 0;
                        mRecevieCount = 0;
                        mTimeRecevieCount.Clear();
                        mRecevieNum = 0;
                        mLastSelectProtocol = SelectProtocol;

                        foreach (var item in mVppMap)
                        {
                            item.Value.Clear();
                        }

                        foreach (var item in mCalcZeroMap)
                        {
                            item.Value.Clear();
                        }

                        // Client modes need a target host in SelectedIp, while server modes pass
                        // an empty host. All four modes take their local address from
                        // mIpMap[SelectedAdapter], and a missing key throws KeyNotFoundException
                        // into the outer catch.
                        switch (SelectTypeNet)
                        {
                            case "TCP Client":
                                // An empty target host returns false before any connection is
                                // attempted.
                                if (string.IsNullOrEmpty(SelectedIp))
                                {
                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese)
                                    {
                                        new MessageBoxDialog("错误", "请输入目标地址").ShowDialog();
                                    }
                                    else
                                    {
                                        new MessageBoxDialog("Error", "Please input Targe Host").ShowDialog();
                                    }

                                    return false;
                                }
                                bRet = mDASModule.RunNetworkConnect(COMMTYPE.TCPClient, SelectedIp,TpPort, mIpMap[SelectedAdapter], LpPort);
                                break;
                            case "TCP Server":
                                bRet = mDASModule.RunNetworkConnect(COMMTYPE.TCPServer, "",TpPort, mIpMap[SelectedAdapter], LpPort);
                                break;
                            case "UDP Client":
                                // Same target-host requirement for the UDP client as for the TCP
                                // client.
                                if (string.IsNullOrEmpty(SelectedIp))
                                {
                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese)
                                    {
                                        new MessageBoxDialog("错误", "请输入目标地址").ShowDialog();
                                    }
                                    else
                                    {
                                        new MessageBoxDialog("Error", "Please input Targe Host").ShowDialog();
                                    }

                                    return false;
                                }
                                bRet = mDASModule.RunNetworkConnect(COMMTYPE.UDPClient, SelectedIp,TpPort, mIpMap[SelectedAdapter], LpPort);
                                break;
                            case "UDP Server":
                                bRet = mDASModule.RunNetworkConnect(COMMTYPE.UDPServer, "",TpPort, mIpMap[SelectedAdapter], LpPort);
                                break;
                        }

                        // As in serial mode, the protocol is started only on an open link, and its
                        // failure returns false before any UI flag changes.
                        if (bRet == true)
                        {
                            if (mDASModule.OnRunNewworkProtocol(SelectUnit, SelectProtocol, G_ChannalIndexList.Count(), false) == false)
                            {
                                if (!mIsCommunicateTestFlag) if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese) new MessageBoxDialog("错误", "RunNewworkProtocol failure").ShowDialog(); else new MessageBoxDialog("Error", "RunNewworkProtocol failure").ShowDialog();
                                return false;
                            }

                            IsEnableCommunicate = false;
                            ConnectFlag = true;
                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese) ConnectText = "断开"; else ConnectText = "Stop";
                            // Also locks the TCP/UDP type selector, which disconnect unlocks
                            // again.
                            IsEnableTypeNet = false;
                            IsEnableProtocol = false;
                        }
                        else
                        {
                            if (!mIsCommunicateTestFlag) if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese) new MessageBoxDialog("错误", "网络连接失败！").ShowDialog(); else new MessageBoxDialog("Error", "Network connection failed!").ShowDialog();
                            return false;
                        }

                    }
                }
                else if (SelectCommunicate == 2)
                {
                    // EtherCAT mode, run through StopTcpClient, the scan files and the external
                    // process checked below.
                    if (ConnectFlag == true)
                    {
                        // The client is stopped and realtime marked off before the flush below, so
                        // the buffers are no longer being filled while they are read.
                        StopTcpClient();
                        mIsRealTime = false;

                        // If T holds entries, each tempData series is paired with T.ToArray() into
                        // a RealtimePlotData queued on mRealtimeDataDataQueue. The same series are
                        // also gathered under their keys into one AutoRealtimePlotData.
                        if (T.Count() > 0)
                        {
                            AutoRealtimePlotData autoSave = new AutoRealtimePlotData();
                            autoSave.T = T.ToArray();
                            foreach (var item in tempData)
                            {
                                RealtimePlotData d = new RealtimePlotData() { Name = item.Key, Unit = SelectUnit, T = T.ToArray(), Data = item.Value.ToArray() };
                                mRealtimeDataDataQueue.Enqueue(d);
                                autoSave.Data[item.Key] = item.Value.ToArray();
                            }

                            // The combined record is queued for saving only when AutoSave is true;
                            // the per-series plot records are queued either way.
                            if (AutoSave == true) mAutoSvaeRealtimeDataDataQueue.Enqueue(autoSave);

                            // Cleared only after the queued records hold their own arrays, so the
                            // next connect starts empty.
                            T.Clear();
                            tempData.Clear();
                            avgTempData.Clear();
                        }

                        Thread.Sleep(10);

                        EnableReal();
                        mRecevieTimer.Stop();
                        EnableChannel();
                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese) ConnectText = "连接"; else ConnectText = "Connect";

                        // Besides the usual selectors, this branch also re-enables the realtime,
                        // stop-realtime, sample-rate and skip controls.
                        IsEnableTypeNet = true;
                        ConnectFlag = false;
                        IsEnableCommunicate = true;
                        IsEnableProtocol = true;
                        IsEnableRealTime = true;
                        IsEnableStopRealTime = true;
                        IsEnableSampRate = true;
                        IsEnableSkip = true;

                        mRealValueUpdateTimer.Stop();
                    }
                    else
                    {
                        // Connect path for EtherCAT: check preconditions, reset the session, run
                        // the scan, then rebuild the channel tables from the slaves it found.
                        baseTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0, 0);
                        if (SelectedNetworkCard == null||string.IsNullOrEmpty(SelectedNetworkCard))
                        {
                            if (!mIsCommunicateTestFlag) if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese) new MessageBoxDialog("错误", "请至少选择一个网卡").ShowDialog(); else new MessageBoxDialog("Error", "Please select at least one network card").ShowDialog();
                            return false;
                        }

                        // Refuses to connect while ExportDataDialog.ExportFlag is set; this
                        // warning appears even when mIsCommunicateTestFlag is set.
                        if (ExportDataDialog.ExportFlag == true)
                        {
                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese) new MessageBoxDialog("警告", "请等待保存数据完成").ShowDialog(); else new MessageBoxDialog("Warning", "Please wait for the completion of saving data").ShowDialog();
                            return false;
                        }
                        // The plot is cleared before any check below can fail.
                        mOnlineDataPloter.ClearPloter();

                        // SkipInput is clamped to at least 1, so 0 or -3 becomes 1. SampRate is
                        // not clamped; a non-positive value is rejected.
                        if (SkipInput <= 0) SkipInput = 1;
                        if (SampRate <= 0)
                        {
                            if (!mIsCommunicateTestFlag) if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese) new MessageBoxDialog("错误", "采样率需要大于0").ShowDialog(); else new MessageBoxDialog("Error", "The sampling rate needs to be greater than 0 ").ShowDialog();
                            return false;
                        }
                        // mPackTime is 1000 divided by the sample rate, so SampRate 500 gives 2.0
                        // and SampRate 3 gives about 333.33. The cast keeps the division in
                        // floating point.
                        mPackTime = 1000.0 / (double)SampRate;

                        // Per-session values reset here: mCacheCount to 200, the first-pack flag
                        // on and the overflow count to zero.
                        mCacheCount = 200;
                        mFirstPack = true;
                        moverflowCount = 0.0;
                        T.Clear();
                        tempData.Clear();
                        avgTempData.Clear();
                        ClearCalcData();
                        mInputSampleCounter = 0;
                        m20SampleCounter = 0;
                        mRecevieCount = 0;
                        mTimeRecevieCount.Clear();
                        mRecevieNum = 0;

                        // CalcSampRate restarts at zero for each session.
                        CalcSampRate = 0;
                        mLastSelectProtocol = SelectProtocol;

                        // Both scan files are deleted before the scan starts, so a result left
                        // over from an earlier scan cannot be taken as this one's. The wait loop
                        // below treats the appearance of okFile as the completion signal and reads
                        // the slave list from slaveFile.
                        string slaveFile = AppDomain.CurrentDomain.BaseDirectory + "ethercat.txt";
                        if(File.Exists(slaveFile)) File.Delete(slaveFile);
                        string okFile = AppDomain.CurrentDomain.BaseDirectory + "ethercatScanComplete.txt";
                        if (File.Exists(okFile)) File.Delete(okFile);

                        // mSlavesList is emptied so it holds only the slaves reported by this
                        // scan.
                        mSlavesList.Clear();
                        bool bret = StartSRI_Ethercat(50, 0);
                        if (bret == true)
                        {
                            int waitCnt = 0;                            
                            // Each pass checks okFile, then checks that the external process is
                            // still running, then counts the pass and sleeps 10 ms. After 250
                            // passes without a usable slave list the attempt fails, which takes at
                            // least about 2.5 s. If okFile exists but lists no slaves, polling
                            // continues.
                            while(true)
                            {
                                if (File.Exists(okFile) == true)
                                {
                                    Thread.Sleep(20);
                                    // Waits 20 ms after okFile appears, then reads slaveFile split
                                    // on ';' with empty entries dropped, so "A;B;" yields two
                                    // slaves. A missing slaveFile throws into the outer catch.
                                    string[] slaves = File.ReadAllText(slaveFile).Split(';',StringSplitOptions.RemoveEmptyEntries);
                                    if(slaves.Length > 0)
                                    {
                                        foreach(var slave in slaves)
                                        {
                                            mSlavesList.Add(slave);
                                        }                                           

                                        // The first slave becomes the selection, and every channel
                                        // table is rebuilt from scratch for the slaves found.
                                        SelectedSlave = mSlavesList[0];
                                        mRealDataList.Clear();
                                        G_ChannalIndexList.Clear();
                                        mVppMap.Clear();
                                        mCalcZeroMap.Clear();
                                        G_SaveData.Clear();
                                        // Each slave gets six channels numbered from 1 as i*6+j+1,
                                        // so the second slave (i=1) at slot j=2 becomes CH9.
                                        // mVppMap and mCalcZeroMap are keyed by the zero-based
                                        // i*6+j (8 here), and G_SaveData by the one-based number
                                        // (9).
                                        for (int i = 0; i < mSlavesList.Count; ++i)
                                        {
                                            for (int j = 0; j < 6; ++j)
                                            {
                                                // Each channel's checked state comes from key CHn in
                                                // the DisPlay section, defaulting to checked.
                                                bool bvalue = mIniParserHelper.ReadBool("DisPlay", "CH" + (i * 6 + j + 1).ToString(), true);
                                                RealDataItem item = new RealDataItem()
                                                {
                                                    CheckBoxContent = "CH" + (i * 6 + j + 1).ToString(),
                                                    CalcValue = 0,
                                                    channelIndex = i * 6 + j + 1,
                                                    Value = 0,
                                                    Vpp = 0,
                                                    Offset = 0
                                                };
                                                
                                                item.IsChecked = bvalue;
                                                // The colour is looked up by channel name; a name
                                                // with no entry throws KeyNotFoundException into the
                                                // outer catch.
                                                item.ShowColor = mchannelCoclor[item.CheckBoxContent];
                                                mRealDataList.Add(item);
                                                G_ChannalIndexList.Add(i * 6 + j + 1);

                                                mVppMap[i * 6 + j] =  new List<double>();
                                                mCalcZeroMap[i * 6 + j] = new List<double>();
                                                // Because G_ChannalIndexList was cleared and is
                                                // filled in the same order, index i*6+j is the entry
                                                // added just above.
                                                G_SaveData[G_ChannalIndexList[i * 6 + j]] = new List<double>();
                                            }
                                        }
                                        // Leaves the wait loop once the tables are built;
                                        // execution continues with the UI updates after the loop.
                                        break;
                                    }
                                }

                                // If the external process is not running, the attempt is abandoned
                                // at once without calling StopTcpClient.
                                if (Process.GetProcessesByName("QUARAREL_Ethercat").Length == 0)
                                {
                                    if (!mIsCommunicateTestFlag) if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese) new MessageBoxDialog("错误", "设备未连接").ShowDialog(); else new MessageBoxDialog("Error", "Device not connected").ShowDialog();
                                    return false;
                                }
                                ++waitCnt;
                                // A timeout calls StopTcpClient before returning false, unlike the
                                // exit on a missing process.
                                if(waitCnt > 250)
                                {
                                    if (!mIsCommunicateTestFlag) if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese) new MessageBoxDialog("错误", "设备未连接").ShowDialog(); else new MessageBoxDialog("Error", "Device not connected").ShowDialog();
                                    StopTcpClient();
                                    return false;
                                }
                                Thread.Sleep(10);
                            }

                            // Reached only through the break after a non-empty slave list.
                            IsEnableCommunicate = false;
                            ConnectFlag = true;
                            IsEnableTypeNet = false;
                            IsEnableProtocol = false;
                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese) ConnectText = "断开"; else ConnectText = "Stop";

                        }
                        else
                        {
                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese) new MessageBoxDialog("错误", "设备未连接").ShowDialog(); else new MessageBoxDialog("Error", "Device not connected").ShowDialog();
                            return false;
                        }

                    }
                }                
                else if (SelectCommunicate == 3)
                {
                    // CAN mode for the device type chosen by SelectTypeCAN.
                    if (ConnectFlag == true)
                    {
                        // isRunning is cleared first, before the channels are reset and the device
                        // closed.
                        isRunning = false;
                        
                        EnableReal();
                        mRecevieTimer.Stop();

                        if (mIsRealTime == true) StopRealTime(null);
                        EnableChannel();

                        // Resets every channel handle from 0 to chn_max-1, then closes the device.
                        // A close result other than 1 shows a dialog, but the disconnect still
                        // finishes.
                        for (int i = 0; i < chn_max; i++)
                        {
                            //重置通道
                            ZLGCAN.ZCAN_ResetCAN(chnHandle[i]);
                        }

                        if (ZLGCAN.ZCAN_CloseDevice(mDevHandle) != 1)
                        {
                            if (!mIsCommunicateTestFlag) if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese) new MessageBoxDialog("错误", "关闭设备失败！").ShowDialog(); else new MessageBoxDialog("Error", "Device shutdown failed!").ShowDialog();
                        }

                        EnableReal();
                        mRecevieTimer.Stop();

                        EnableChannel();

                        IsEnableTypeNet = true;
                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese) ConnectText = "连接"; else ConnectText = "Connect";

                        ConnectFlag = false;
                        IsEnableCommunicate = true;
                        IsEnableProtocol = true;

                        mRealValueUpdateTimer.Stop();

                    }
                    else
                    {
                        //打开设备
                        if(SelectTypeCAN== "USBCANFD_200U")
                        {
                            // Any SelectTypeCAN value other than the one tested here opens the
                            // other device type.
                            mDevHandle = ZLGCAN.ZCAN_OpenDevice(ZLGCAN.ZCAN_USBCANFD_200U, 0, 0);
                        }
                        else
                        {
                            mDevHandle = ZLGCAN.ZCAN_OpenDevice(ZLGCAN.ZCAN_USBCAN_2E_U, 0, 0);
                        }
                        // A zero handle means the device did not open; nothing has been started
                        // yet, so false is returned directly.
                        if (mDevHandle == IntPtr.Zero)
                        {
                            if (!mIsCommunicateTestFlag) if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese) new MessageBoxDialog("错误", "连接设备失败！").ShowDialog(); else new MessageBoxDialog("Error", "Failed to connect device!").ShowDialog();
                            return false;
                        }

                        // isRunning is set before any receive thread starts.
                        isRunning = true;
                        if(SelectTypeCAN== "USBCANFD_200U")
                        {
                            for (int i = 0; i < chn_max; i++)
                            {

                                // Channels are initialised one by one. If one fails, isRunning is
                                // cleared, the code waits 100 ms, resets only channels 0 to i-1,
                                // closes the device and returns false. For example, with two
                                // channels and channel 1 failing, only channel 0 is reset.
                                chnHandle[i] = Init_chn_USBCANFD(mDevHandle, i);

                                if (chnHandle[i] == IntPtr.Zero)
                                {
                                    isRunning = false;
                                    //隔100ms让底层线程关闭
                                    Thread.Sleep(100);

                                    for (int j = 0; j < i; j++)
                                    {
                                        ZLGCAN.ZCAN_ResetCAN(chnHandle[j]);
                                    }
                                    ZLGCAN.ZCAN_CloseDevice(mDevHandle);

                                    if (!mIsCommunicateTestFlag) if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese) new MessageBoxDialog("错误", "初始化通道失败").ShowDialog(); else new MessageBoxDialog("Error", "Initialization channel failed!").ShowDialog();

                                    return false;
                                }

                                // The "Default" protocol starts ReceiveThread_CANFD for the
                                // channel; any other value starts ReceiveThread. Each thread gets
                                // its own ThreadParams holding the device handle, channel handle
                                // and channel index, and runs as a background thread, so it does
                                // not keep the process alive.
                                if (SelectCanProtol == "Default")
                                {
                                    ThreadParams tp = new ThreadParams()
                                    {
                                        devHandle = mDevHandle,
                                        chnHandle = chnHandle[i],
                                        chnNum = i
                                    };

                                    //开启接收数据线程                    
                                    Thread RecevieThread = new Thread(ReceiveThread_CANFD) { IsBackground = true };
                                    RecevieThread.Start(tp);
                                }
                                else
                                {
                                    ThreadParams tp = new ThreadParams()
                                    {
                                        devHandle = mDevHandle,
                                        chnHandle = chnHandle[i],
                                        chnNum = i
                                    };
                                    //开启接收数据线程                    
                                    Thread RecevieThread = new Thread(ReceiveThread) { IsBackground = true }; ;
                                    RecevieThread.Start(tp);
                                }
                            }
                        }
                        else
                        {
                            for (int i = 0; i < chn_max; i++)
                            {

                                // Same per-channel setup and rollback as the branch above, but
                                // channels are initialised with Init_chn_USBCAN_E_U.
                                chnHandle[i] = Init_chn_USBCAN_E_U(mDevHandle, i);

                                if (chnHandle[i] == IntPtr.Zero)
                                {
                                    isRunning = false;
                                    //隔100ms让底层线程关闭
                                    Thread.Sleep(100);

                                    for (int j = 0; j < i; j++)
                                    {
                                        ZLGCAN.ZCAN_ResetCAN(chnHandle[j]);
                                    }
                                    ZLGCAN.ZCAN_CloseDevice(mDevHandle);

                                    if (!mIsCommunicateTestFlag) if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese) new MessageBoxDialog("错误", "初始化通道失败").ShowDialog(); else new MessageBoxDialog("Error", "Initialization channel failed!").ShowDialog();

                                    return false;
                                }

                                // Thread choice follows SelectCanProtol exactly as in the branch
                                // above.
                                if (SelectCanProtol == "Default")
                                {
                                    ThreadParams tp = new ThreadParams()
                                    {
                                        devHandle = mDevHandle,
                                        chnHandle = chnHandle[i],
                                        chnNum = i
                                    };

                                    //开启接收数据线程                    
                                    Thread RecevieThread = new Thread(ReceiveThread_CANFD) { IsBackground = true };
                                    RecevieThread.Start(tp);
                                }
                                else
                                {
                                    ThreadParams tp = new ThreadParams()
                                    {
                                        devHandle = mDevHandle,
                                        chnHandle = chnHandle[i],
                                        chnNum = i
                                    };
                                    //开启接收数据线程                    
                                    Thread RecevieThread = new Thread(ReceiveThread) { IsBackground = true }; ;
                                    RecevieThread.Start(tp);
                                }
                            }
                        }

                        // After all receive threads, exactly one processing thread starts:
                        // DealDataThread_CAN for a non-default protocol, or ReceiveThread_CANShow
                        // for "Default".
                        if (SelectCanProtol != "Default")
                        {
                            //启动处理线程
                            Thread handleThread = new Thread(DealDataThread_CAN) { IsBackground = true };
                            handleThread.Start();
                        }
                        else
                        {
                            // mDataItemQueue is emptied before ReceiveThread_CANShow starts, so
                            // the thread sees no items left from a previous session.
                            mDataItemQueue.Clear();
                            Thread handleThread = new Thread(ReceiveThread_CANShow) { IsBackground = true };
                            handleThread.Start();
                        }

                        // The UI is locked and ConnectFlag set only after every channel has
                        // initialised and every thread has started.
                        IsEnableCommunicate = false;
                        ConnectFlag = true;
                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese) ConnectText = "断开"; else ConnectText = "Stop";
                        IsEnableTypeNet = false;
                        IsEnableProtocol = false;

                    }

                }
                else if (SelectCommunicate == 4)
                {
                    // Disconnect for mode 4 matches mode 3: isRunning cleared, channels reset,
                    // device closed, UI unlocked.
                    if (ConnectFlag == true)
                    {                        
                        isRunning = false;
                        
                        EnableReal();
                        mRecevieTimer.Stop();

                        if (mIsRealTime == true) StopRealTime(null);
                        EnableChannel();

                        for (int i = 0; i < chn_max; i++)
                        {
                            //重置通道
                            ZLGCAN.ZCAN_ResetCAN(chnHandle[i]);
                        }

                        if (ZLGCAN.ZCAN_CloseDevice(mDevHandle) != 1)
                        {
                            if (!mIsCommunicateTestFlag) if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese) new MessageBoxDialog("错误", "关闭设备失败！").ShowDialog(); else new MessageBoxDialog("Error", "Device shutdown failed!").ShowDialog();
                        }

                        EnableReal();
                        mRecevieTimer.Stop();

                        EnableChannel();
                        IsEnableTypeNet = true;
                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese) ConnectText = "连接"; else ConnectText = "Connect";

                        ConnectFlag = false;
                        IsEnableCommunicate = true;
                        IsEnableProtocol = true;

                        mRealValueUpdateTimer.Stop();

                    }
                    else
                    {
                        // Mode 4 always opens the device type tested in mode 3, whatever
                        // SelectTypeCAN holds, and initialises channels with Init_chnFd_USBCANFD.
                        mDevHandle = ZLGCAN.ZCAN_OpenDevice(ZLGCAN.ZCAN_USBCANFD_200U, 0, 0);
                        if (mDevHandle == IntPtr.Zero)
                        {
                            if (!mIsCommunicateTestFlag) if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese) new MessageBoxDialog("错误", "连接设备失败！").ShowDialog(); else new MessageBoxDialog("Error", "Failed to connect device!").ShowDialog();
                            return false;
                        }

                        isRunning = true;
                        for (int i = 0; i < chn_max; i++)
                        {

                            // Same rollback on a failed channel as in mode 3: clear isRunning,
                            // wait 100 ms, reset the channels already initialised, close the
                            // device, return false.
                            chnHandle[i] = Init_chnFd_USBCANFD(mDevHandle, i);

                            if (chnHandle[i] == IntPtr.Zero)
                            {                                
                                isRunning = false;
                                Thread.Sleep(100);
                                for (int j = 0; j < i; j++)
                                {
                                    ZLGCAN.ZCAN_ResetCAN(chnHandle[j]);
                                }
                                ZLGCAN.ZCAN_CloseDevice(mDevHandle);

                                if (!mIsCommunicateTestFlag) if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese) new MessageBoxDialog("错误", "初始化通道失败").ShowDialog(); else new MessageBoxDialog("Error", "Initialization channel failed!").ShowDialog();

                                return false;
                            }

                            // Mode 4 sets type = 1 in each ThreadParams and uses the
                            // ReceiveThread_CANFD_FD or ReceiveThread_FD variants.
                            if (SelectCanProtol == "Default")
                            {
                                ThreadParams tp = new ThreadParams()
                                {
                                    devHandle = mDevHandle,
                                    chnHandle = chnHandle[i],
                                    chnNum = i,
                                    type = 1
                                };
                                //开启接收数据线程                    
                                Thread RecevieThread = new Thread(ReceiveThread_CANFD_FD) { IsBackground = true };
                                RecevieThread.Start(tp);
                            }
                            else
                            {
                                ThreadParams tp = new ThreadParams()
                                {
                                    devHandle = mDevHandle,
                                    chnHandle = chnHandle[i],
                                    chnNum = i,
                                    type = 1
                                };
                                //开启接收数据线程                    
                                Thread RecevieThread = new Thread(ReceiveThread_FD) { IsBackground = true };
                                RecevieThread.Start(tp);
                            }
                        }

                        // The processing thread is chosen the same way as in mode 3.
                        if (SelectCanProtol != "Default")
                        {
                            //启动处理线程
                            Thread handleThread = new Thread(DealDataThread_CAN) { IsBackground = true };
                            handleThread.Start();
                        }
                        else
                        {
                            mDataItemQueue.Clear();
                            Thread handleThread = new Thread(ReceiveThread_CANShow) { IsBackground = true };
                            handleThread.Start();
                        }

                        IsEnableCommunicate = false;
                        ConnectFlag = true;
                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese) ConnectText = "断开"; else ConnectText = "Stop";
                        IsEnableTypeNet = false;
                        IsEnableProtocol = false;
                    }

                }

                // Runs after every branch that did not return early, including any
                // SelectCommunicate value that matches no branch.
                OnSetMenuLanguage();
            }
            catch (Exception ex)
            {
                // Any exception from the steps above ends here; the dialog shows its message
                // unless mIsCommunicateTestFlag is set.
                if (!mIsCommunicateTestFlag) if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese) new MessageBoxDialog("错误", ex.Message).ShowDialog(); else new MessageBoxDialog("Error", ex.Message).ShowDialog();
                return false;
            }

            // Returned after a completed connect or disconnect, and also when SelectCommunicate
            // matched no branch.
            return true;
        }
    }
}
