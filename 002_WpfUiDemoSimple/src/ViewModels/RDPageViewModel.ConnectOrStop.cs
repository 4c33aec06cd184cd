/*
 * Toggles the data-acquisition link for the transport that SelectCommunicate picks: 0 is a serial
 * port, 1 is a TCP or UDP socket, 2 is a helper process named SRI_Ethercat that reports its slaves
 * through files, 3 is a ZLGCAN device in CAN mode and 4 is a ZLGCAN device in CAN FD mode. Each of
 * the five branches reads ConnectFlag, so one call stops an open link and the next call starts
 * one. Stopping winds down the real-time view and timers, releases the link, unlocks the selectors
 * and restores the connect label. Starting validates the user's choices and, for branches 0 to 2,
 * resets shared buffers and counters such as T, tempData, mVppMap and mCalcZeroMap. It then opens
 * the link and, only when the link opens, sets ConnectFlag and the stop label. Every message and
 * label is chosen by mLanguageManager.mLanguage in Chinese or English, and any exception ends in a
 * single error dialog.
 */
using pelmeNex;
using telnoDex;
using sriModernUI;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Printing;
using System.Threading;
using System.Threading.Channels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using Wpf.Ui.Demo.Simple.Common;
using Wpf.Ui.Demo.Simple.Models;
using Wpf.Ui.Demo.Simple.Views.Control;
using Wpf.Ui.Demo.Simple.Views.Pages;
using MessageBox = System.Windows.MessageBox;

namespace Wpf.Ui.Demo.Simple.ViewModels
{
    public partial class RDPageViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Command handler for the connect/stop button. The whole body runs inside one try block.
        /// On each failure path the code shows a dialog and then either carries on with the
        /// teardown or returns early, so ConnectFlag becomes true only once a link has opened.
        /// ShowDialog blocks until the user closes the dialog, so the steps after each dialog wait
        /// for it.
        /// </summary>
        private void ConnectOrStop(object o)
        {
            try
            {
                // Serial branch: stopping closes the port through mDASModule, and starting opens
                // it with the chosen port settings and then starts the protocol layer on top of
                // it.
                if (SelectCommunicate == 0)//串口通信
                {
                    if (ConnectFlag)
                    {
                        // Teardown order: the real-time view and the receive timer stop, and
                        // StopRealTime runs only while mIsRealTime is set. All of this happens
                        // before StopSerialPort, so these steps run while the port is still open.
                        EnableReal();
                        mRecevieTimer.Stop();
                        if (mIsRealTime)
                        {
                            StopRealTime(null);
                        }
                        EnableChannel();

                        // A failed close is only reported. The code below still clears ConnectFlag
                        // and unlocks the selectors, so the UI returns to the disconnected state
                        // either way.
                        if (!mDASModule.StopSerialPort())
                        {
                            if(mLanguageManager.mLanguage== SYSTEM_LANGUAGE.LANGUAGE_CH)
                            {
                                new MessageBoxDialog("错误", "关闭串口失败，请重新插上").ShowDialog();
                            }
                            else
                            {
                                new MessageBoxDialog("Error", "Failed to close the serial port. Please re-plug it").ShowDialog();
                            }

                        }

                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.LANGUAGE_CH)
                        {
                            ConnectText = "连接";
                        }
                        else
                        {
                            ConnectText = "Connect";
                        }
                        // Leaving the connected state makes the communication and protocol
                        // selectors editable again, so a different link or protocol can be chosen
                        // before the next connect.
                        ConnectFlag = false;
                        IsEnableCommunicate = true;
                        IsEnableProtocol = true;

                        // The protocol layer and both timers are stopped after the port has been
                        // closed and the flags have been reset.
                        mDASModule.OnStopNeworkProtocol();
                        mRealTimeTimer.Stop();
                        mRealValueUpdateTimer.Stop();
                    }
                    else
                    {
                        // baseTime becomes today's local midnight: a connect at 14:30:05 gives the
                        // same day at 00:00:00. It is set before validation, so it changes even
                        // when the method returns because no port is selected.
                        baseTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0, 0);

                        // No port selected: report it and return, with ConnectFlag still false and
                        // no buffer cleared.
                        if (String.IsNullOrEmpty(SelectedCOM))
                        {
                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.LANGUAGE_CH)
                            {
                                new MessageBoxDialog("错误", "请至少选择一个串口").ShowDialog();
                            }
                            else
                            {
                                new MessageBoxDialog("Error", "Please select at least one serial port").ShowDialog();
                            }
                            return;
                        }

                        // sb turns the English parity name into the Chinese label passed as the
                        // last argument of RunSerialPort; for example "Odd" yields "奇".
                        string sb = "";
                        switch (SelectParityBit)
                        {
                            case "None":
                                {
                                    sb = "无";
                                    break;
                                }
                            case "Odd":
                                {
                                    sb = "奇";
                                    break;
                                }
                            case "Even":
                                {
                                    sb = "偶";
                                    break;
                                }
                            case "Mark":
                                {
                                    sb = "标志";
                                    break;
                                }
                            case "Space":
                                {
                                    sb = "空格";
                                    break;
                                }
                            // Any other value, including null, falls back to the same label as
                            // "None".
                            default:
                                {
                                    sb = "无";
                                    break;
                                }
                        }

                        // Per-session reset: buffered samples, averages, calculated data, counters
                        // and the measured sample rate are cleared before the port opens, so a new
                        // session does not continue from the previous one. Because this runs
                        // before RunSerialPort, a failed open still leaves the buffers empty.
                        moverflowCount = 0;
                        T.Clear();
                        tempData.Clear();
                        avgTempData.Clear();
                        ClearCalcData();

                        mInputSampleCounter = 0;
                        m20SampleCounter = 0;
                        mRecevieCount = 0;
                        mTimeRecevieCount.Clear();
                        mRecevieNum = 0;
                        CalcSampRate = 0;
                        // mLastSelectProtocol keeps the protocol that was in effect when this
                        // connection started.
                        mLastSelectProtocol = SelectProtocol;
                        // Only the contents of each list are cleared. The channel keys in mVppMap
                        // and mCalcZeroMap stay, whereas the helper-process branch rebuilds both
                        // maps from scratch.
                        foreach (var item in mVppMap)
                        {
                            item.Value.Clear();
                        }
                        foreach (var item in mCalcZeroMap)
                        {
                            item.Value.Clear();
                        }
                        // Baud rate and data bits go through Convert.ToInt32, so text that is not
                        // a number throws and lands in the outer catch with ConnectFlag still
                        // false. SelectSB is passed unchanged, and sb carries the mapped parity
                        // label.
                        if (mDASModule.RunSerialPort(SelectedCOM, Convert.ToInt32(SelectBaudRate), SelectSB, Convert.ToInt32(SelectDB), sb))
                        {
                            // The protocol layer receives the unit, the protocol and the channel
                            // count taken from G_ChannalIndexList. A failure here is only
                            // reported; the connection is still marked active below, because the
                            // port itself did open.
                            if (!mDASModule.OnRunNewworkProtocol(SelectUnit, SelectProtocol, G_ChannalIndexList.Count(), false))
                            {
                                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.LANGUAGE_CH)
                                {
                                    new MessageBoxDialog("错误", "RunNewworkProtocol failure").ShowDialog();
                                }
                                else
                                {
                                    new MessageBoxDialog("Error", "RunNewworkProtocol failure").ShowDialog();
                                }
                            }

                            // While connected, the communication and protocol selectors are locked
                            // and the button shows the stop label.
                            IsEnableCommunicate = false;
                            ConnectFlag = true;
                            IsEnableProtocol = false;
                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.LANGUAGE_CH)
                            {
                                ConnectText = "断开";
                            }
                            else
                            {
                                ConnectText = "Stop";
                            }
                        }
                        else
                        {
                            // The port did not open: the flags stay as they were, so the next call
                            // tries to connect again.
                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.LANGUAGE_CH)
                            {
                                new MessageBoxDialog("警告", "打开串口失败").ShowDialog();
                            }
                            else
                            {
                                new MessageBoxDialog("Error", "Failed to open serial port").ShowDialog();
                            }
                        }
                    }
                }
                else if (SelectCommunicate == 1)
                {
                    // Network branch: SelectTypeNet picks one of four socket roles, each matched
                    // by its exact display text.
                    if (ConnectFlag)
                    {
                        EnableReal();
                        mRecevieTimer.Stop();
                        if (mIsRealTime)
                        {
                            StopRealTime(null);
                        }
                        EnableChannel();
                        // The network type selector is unlocked first, then the socket of the
                        // chosen role is stopped. A SelectTypeNet value that matches none of the
                        // four cases stops nothing, yet the flags below are still reset.
                        IsEnableTypeNet = true;
                        switch (SelectTypeNet)
                        {
                            case "TCP Client":
                                {
                                    mDASModule.StopNetworkConnect(COMMTYPE.TCPClient);
                                    break;
                                }
                            case "TCP Server":
                                {
                                    mDASModule.StopNetworkConnect(COMMTYPE.TCPServer);
                                    break;
                                }
                            case "UDP Client":
                                {
                                    mDASModule.StopNetworkConnect(COMMTYPE.UDPClient);
                                    break;
                                }
                            case "UDP Server":
                                {
                                    mDASModule.StopNetworkConnect(COMMTYPE.UDPServer);
                                    break;
                                }
                        }
                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.LANGUAGE_CH)
                        {
                            ConnectText = "连接";
                        }
                        else
                        {
                            ConnectText = "Connect";
                        }
                        ConnectFlag = false;
                        IsEnableCommunicate = true;
                        IsEnableProtocol = true;

                        // The protocol layer and the value-update timer stop after the socket;
                        // ConnectFlag is already false at this point.
                        mDASModule.OnStopNeworkProtocol();
                        mRealValueUpdateTimer.Stop();
                    }
                    else
                    {
                        // As in the serial branch, baseTime becomes today's midnight before any
                        // validation takes place.
                        baseTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0, 0);

                        // SelectedAdapter is required because it is the key used below to look up
                        // the local address in mIpMap.
                        if (String.IsNullOrEmpty(SelectedAdapter))
                        {
                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.LANGUAGE_CH)
                            {
                                new MessageBoxDialog("错误", "请至少选择一个本地IP地址").ShowDialog();
                            }
                            else
                            {
                                new MessageBoxDialog("Error", "Please select at least one local IP address").ShowDialog();
                            }
                            return;
                        }
                        // ret stays false when SelectTypeNet matches none of the cases, which ends
                        // in the connection-failed dialog.
                        bool ret = false;


                        // Same per-session reset as in the serial branch. It runs before the
                        // target address is checked, so a later early return still leaves the
                        // buffers empty.
                        T.Clear();
                        tempData.Clear();
                        avgTempData.Clear();
                        ClearCalcData();
                        mInputSampleCounter = 0;
                        m20SampleCounter = 0;
                        mRecevieCount = 0;
                        mTimeRecevieCount.Clear();
                        mRecevieNum = 0;
                        CalcSampRate = 0;
                        mLastSelectProtocol = SelectProtocol;
                        foreach (var item in mVppMap)
                        {
                            item.Value.Clear();
                        }
                        foreach (var item in mCalcZeroMap)
                        {
                            item.Value.Clear();
                        }
                        // Client roles need a remote address and pass SelectedIp with TpPort,
                        // while server roles pass an empty remote address. Every role passes the
                        // adapter's local address from mIpMap together with LpPort. Any exception
                        // from the lookup or from the connect call goes to the outer catch.
                        switch (SelectTypeNet)
                        {
                            case "TCP Client":
                                {
                                    // Missing target address: report it and return; ConnectFlag
                                    // stays false.
                                    if (String.IsNullOrEmpty(SelectedIp))
                                    {
                                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.LANGUAGE_CH)
                                        {
                                            new MessageBoxDialog("错误", "请输入目标地址").ShowDialog();
                                        }
                                        else
                                        {
                                            new MessageBoxDialog("Error", "Please enter the target address").ShowDialog();
                                        }
                                        return;
                                    }
                                    ret = mDASModule.RunNetworkConnect(COMMTYPE.TCPClient, SelectedIp, TpPort, mIpMap[SelectedAdapter], LpPort);

                                    break;
                                }
                            case "TCP Server":
                                {
                                    // Server role: only the local address and the ports are given,
                                    // and the remote side is left empty.
                                    ret = mDASModule.RunNetworkConnect(COMMTYPE.TCPServer, "", TpPort, mIpMap[SelectedAdapter], LpPort);
                                    break;
                                }
                            case "UDP Client":
                                {
                                    if (String.IsNullOrEmpty(SelectedIp))
                                    {
                                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.LANGUAGE_CH)
                                        {
                                            new MessageBoxDialog("错误", "请输入目标地址").ShowDialog();
                                        }
                                        else
                                        {
                                            new MessageBoxDialog("Error", "Please enter the target address").ShowDialog();
                                        }
                                        return;
                                    }
                                    ret = mDASModule.RunNetworkConnect(COMMTYPE.UDPClient, SelectedIp, TpPort, mIpMap[SelectedAdapter], LpPort);
                                    break;
                                }
                            case "UDP Server":
                                {
                                    ret = mDASModule.RunNetworkConnect(COMMTYPE.UDPServer, "", TpPort, mIpMap[SelectedAdapter], LpPort);
                                    break;
                                }
                        }


                        // The protocol layer starts only after the socket opens. A protocol
                        // failure is reported, but the connection still counts as active.
                        if (ret)
                        {
                            if (!mDASModule.OnRunNewworkProtocol(SelectUnit, SelectProtocol, G_ChannalIndexList.Count(), false))
                            {
                                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.LANGUAGE_CH)
                                {
                                    new MessageBoxDialog("错误", "RunNewworkProtocol failure").ShowDialog();
                                }
                                else
                                {
                                    new MessageBoxDialog("Error", "RunNewworkProtocol failure").ShowDialog();
                                }
                            }
                            IsEnableCommunicate = false;
                            ConnectFlag = true;
                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.LANGUAGE_CH)
                            {
                                ConnectText = "断开";
                            }
                            else
                            {
                                ConnectText = "Stop";
                            }
                            // Both the network type and protocol selectors stay locked until the
                            // next stop.
                            IsEnableTypeNet = false;
                            IsEnableProtocol = false;

                        }
                        else
                        {
                            // Connect failed: no flag changes and the button keeps its connect
                            // label.
                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.LANGUAGE_CH)
                            {
                                new MessageBoxDialog("错误", "网络连接失败！").ShowDialog();
                            }
                            else
                            {
                                new MessageBoxDialog("Error", "Network connection failed!").ShowDialog();
                            }
                        }
                    }
                }
                else if (SelectCommunicate == 2)
                {
                    // Helper-process branch: stopping flushes any still-buffered samples into the
                    // output queues. Starting launches the helper, waits for its scan to finish
                    // and rebuilds the channel tables from the slaves it reports.
                    if (ConnectFlag)
                    {

                        // The helper link is stopped and real-time mode is cleared before the
                        // flush. Two 10 ms sleeps bracket the flush, blocking the calling thread
                        // for about 20 ms in total.
                        StopTcpClient();

                        mIsRealTime = false;
                        Thread.Sleep(10);
                        // Flush: when T holds samples, each entry in tempData becomes one
                        // RealtimePlotData carrying its own copy of the time axis and its values,
                        // and it is queued on mRealtimeDataDataQueue. The same arrays are gathered
                        // by key into autoData, which is queued for saving only when AutoSave is
                        // set. With T empty, nothing is queued. The buffers are cleared afterwards
                        // so the next session starts empty.
                        if (T.Count() > 0)
                        {
                            AutoRealtimePlotData autoData = new AutoRealtimePlotData();
                            autoData.T = T.ToArray();
                            foreach (var item in tempData)
                            {
                                RealtimePlotData d = new RealtimePlotData()
                                {
                                    Name = item.Key,
                                    Unit = SelectUnit,
                                    T = T.ToArray(),
                                    Data = item.Value.ToArray()
                                };
                                mRealtimeDataDataQueue.Enqueue(d);
                                autoData.Data[item.Key] = item.Value.ToArray();
                            }
                            if (AutoSave)
                            {
                                mAutoSvaeRealtimeDataDataQueue.Enqueue(autoData);
                            }
                            T.Clear();
                            tempData.Clear();
                            avgTempData.Clear();
                        }
                        Thread.Sleep(10);

                        // After the flush, the real-time view and receive timer wind down, and
                        // SetIsStopUploadData(false) is called on mTCPServerSOEM.
                        EnableReal();
                        mRecevieTimer.Stop();
                        mTCPServerSOEM.SetIsStopUploadData(false);

                        EnableChannel();
                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.LANGUAGE_CH)
                        {
                            ConnectText = "连接";
                        }
                        else
                        {
                            ConnectText = "Connect";
                        }
                        // Besides the usual selectors, this branch also re-enables the real-time,
                        // stop-real-time, sample-rate and skip controls.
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
                        // baseTime is set to today's midnight before validation, as in the other
                        // branches.
                        baseTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0, 0);

                        // A network card must be chosen; otherwise report it and return with no
                        // buffer reset.
                        if (String.IsNullOrEmpty(SelectedNetworkCard))
                        {
                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.LANGUAGE_CH)
                            {
                                new MessageBoxDialog("错误", "请至少选择一个网卡").ShowDialog();
                            }
                            else
                            {
                                new MessageBoxDialog("Error", "Please select at least one network card").ShowDialog();
                            }
                            return;
                        }
                        // Connecting is refused while ExportDataDialog.ExportFlag is set, and the
                        // warning asks the user to wait for saving to finish.
                        if (ExportDataDialog.ExportFlag)
                        {
                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.LANGUAGE_CH)
                            {
                                new MessageBoxDialog("警告", "请等待保存数据完成").ShowDialog();
                            }
                            else
                            {
                                new MessageBoxDialog("Warning", "Please wait for the completion of saving data").ShowDialog();
                            }
                            return;
                        }
                        // SkipInput is clamped to at least 1: 0 and -3 both become 1, and larger
                        // values stay as they are.
                        if (SkipInput <= 0)
                        {
                            SkipInput = 1;
                        }

                        // mPackTime is the period of one sample in milliseconds: a SampRate of
                        // 1000 gives 1.0 and 250 gives 4.0. The 1000d literal makes this
                        // floating-point division, so a SampRate of 0 yields infinity rather than
                        // an exception.
                        mPackTime = 1000d / SampRate;
                        // mCacheCount is set to 200 and mFirstPack is raised for each new session,
                        // before the helper starts.
                        mCacheCount = 200;
                        mFirstPack = true;

                        // Same per-session reset as in the other branches, including
                        // moverflowCount.
                        moverflowCount = 0;
                        T.Clear();
                        tempData.Clear();
                        avgTempData.Clear();
                        ClearCalcData();
                        mInputSampleCounter = 0;
                        m20SampleCounter = 0;
                        mRecevieCount = 0;
                        mTimeRecevieCount.Clear();
                        mRecevieNum = 0;
                        CalcSampRate = 0;
                        mLastSelectProtocol = SelectProtocol;
                        foreach (var item in mVppMap)
                        {
                            item.Value.Clear();
                        }
                        foreach (var item in mCalcZeroMap)
                        {
                            item.Value.Clear();
                        }
                        // mSlavesList is emptied and both files are deleted before the helper
                        // starts, so the ethercatScanComplete.txt and ethercat.txt that the loop
                        // below finds are not left over from an earlier scan. Both paths sit in
                        // the application's base directory.
                        mSlavesList.Clear();
                        string filepath = AppDomain.CurrentDomain.BaseDirectory + "ethercat.txt";
                        if (File.Exists(filepath))
                        {
                            File.Delete(filepath);
                        }
                        string filepath2 = AppDomain.CurrentDomain.BaseDirectory + "ethercatScanComplete.txt";
                        if (File.Exists(filepath2))
                        {
                            File.Delete(filepath2);
                        }
                        // StartSRI_Ethercat reports whether the helper could be started, and the
                        // polling loop runs only when it could.
                        if (StartSRI_Ethercat(50, 0))
                        {
                            // Polling loop on the calling thread: each pass checks for the
                            // completion file, then checks that a process named SRI_Ethercat is
                            // still running, then counts and sleeps 10 ms. The timeout fires on
                            // pass 251, after 250 sleeps, so the wait lasts at least about 2.5 s
                            // before it gives up.
                            int count = 0;
                            while (true)
                            {
                                if (File.Exists(filepath2))
                                {
                                    // Once the completion file exists, a 20 ms pause comes before
                                    // ethercat.txt is read. Its text is split on ';' with empty
                                    // parts dropped, so "A;B;" gives two names. If ethercat.txt is
                                    // missing, ReadAllText throws and the outer catch reports it.
                                    // If no names are found, polling continues until the helper
                                    // exits or the timeout is reached.
                                    Thread.Sleep(20);
                                    string[] names = File.ReadAllText(filepath).Split(';', StringSplitOptions.RemoveEmptyEntries);
                                    if (names.Length > 0)
                                    {
                                        foreach (var name in names)
                                        {
                                            mSlavesList.Add(name);
                                        }
                                        // The first reported slave becomes the selected one, and
                                        // the channel tables are rebuilt from scratch for the new
                                        // slave count.
                                        SelectedSlave = mSlavesList[0];
                                        mRealDataList.Clear();
                                        G_ChannalIndexList.Clear();
                                        mVppMap.Clear();
                                        mCalcZeroMap.Clear();
                                        G_SaveData.Clear();
                                        // Each slave owns six channels numbered from 1: slave i,
                                        // local channel j is channel i*6+j+1. Two slaves therefore
                                        // give CH1 to CH12, and the second slave's third channel
                                        // is CH9. mVppMap and mCalcZeroMap use the zero-based
                                        // index i*6+j. G_SaveData uses the channel number read
                                        // back from G_ChannalIndexList, which at that index is
                                        // i*6+j+1 because the list was just cleared and filled in
                                        // order.
                                        for (int i = 0; i < mSlavesList.Count; i++)
                                        {
                                            for (int j = 0; j < 6; j++)
                                            {
                                                // Whether a channel is shown comes from the ini
                                                // section "DisPlay" under the key "CH" plus the
                                                // channel number, with true passed as the default.
                                                int isCheckParam = mIniParserHelper.ReadBool("DisPlay", "CH" + (i * 6 + j + 1).ToString(), true) ? 1 : 0;
                                                RealDataItem data = new RealDataItem()
                                                {
                                                    CalcValue = 0,
                                                    channelIndex = i * 6 + j + 1,
                                                    Value = 0,
                                                    Vpp = 0,
                                                    Offset = 0,
                                                };
                                                data.CheckBoxContent = "CH" + ((int)(i * 6 + j + 1)).ToString();
                                                data.IsChecked = (isCheckParam != 0);
                                                // The display colour is looked up in mchannelCoclor
                                                // by the same "CHn" label.
                                                data.ShowColor = mchannelCoclor[data.CheckBoxContent];
                                                mRealDataList.Add(data);
                                                G_ChannalIndexList.Add(i * 6 + j + 1);
                                                mVppMap[i * 6 + j] = new List<double>();
                                                mCalcZeroMap[i * 6 + j] = new List<double>();
                                                G_SaveData[G_ChannalIndexList[i * 6 + j]] = new List<double>();
                                            }

                                        }
                                        // This break is the only exit from the loop that continues
                                        // on to the connected state below.
                                        break;
                                    }
                                }


                                // This check runs on every pass, including passes where the
                                // completion file exists but lists no names. If the helper process
                                // has exited, report it and return with ConnectFlag false.
                                if (Process.GetProcessesByName("SRI_Ethercat").Length == 0)
                                {
                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.LANGUAGE_CH)
                                    {
                                        new MessageBoxDialog("错误", "设备未连接").ShowDialog();
                                    }
                                    else
                                    {
                                        new MessageBoxDialog("Error", "Device not connected").ShowDialog();
                                    }
                                    return;
                                }
                                count++;
                                // Timeout: the helper link is stopped through StopTcpClient before
                                // returning.
                                if (count > 250)
                                {
                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.LANGUAGE_CH)
                                    {
                                        new MessageBoxDialog("错误", "设备未连接").ShowDialog();
                                    }
                                    else
                                    {
                                        new MessageBoxDialog("Error", "Device not connected").ShowDialog();
                                    }
                                    StopTcpClient();
                                    return;
                                }
                                Thread.Sleep(10);
                            }
                            // Reached only after slaves were loaded: the link counts as connected
                            // and the selectors are locked.
                            IsEnableCommunicate = false;
                            ConnectFlag = true;
                            IsEnableTypeNet = false;
                            IsEnableProtocol = false;
                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.LANGUAGE_CH)
                            {
                                ConnectText = "断开";
                            }
                            else
                            {
                                ConnectText = "Stop";
                            }
                        }
                        else
                        {
                            // The helper could not be started: report it; nothing changes beyond
                            // the reset done above.
                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.LANGUAGE_CH)
                            {
                                new MessageBoxDialog("错误", "设备未连接").ShowDialog();
                            }
                            else
                            {
                                new MessageBoxDialog("Error", "Device not connected").ShowDialog();
                            }
                        }
                    }
                }
                else if (SelectCommunicate == 3)
                {
                    // CAN branch: stopping resets every channel and closes the ZLGCAN device.
                    // Starting opens the device type chosen in SelectTypeCAN, initialises chn_max
                    // channels with one receive thread each, then starts one more processing
                    // thread.
                    if (ConnectFlag)
                    {
                        // isRunning, which is set true before the receive threads start, is
                        // cleared first, before the real-time view stops and the channels are
                        // reset.
                        isRunning = false;
                        EnableReal();
                        mRecevieTimer.Stop();
                        if (mIsRealTime)
                        {
                            StopRealTime(null);
                        }
                        EnableChannel();

                        // Each of the chn_max channel handles is reset before ZCAN_CloseDevice. A
                        // return value other than 1 is reported as a failed close, but the
                        // teardown continues anyway.
                        for (int i = 0; i < chn_max; i++)
                        {
                            ZLGCAN.ZCAN_ResetCAN(chnHandle[i]);
                        }

                        if (ZLGCAN.ZCAN_CloseDevice(mDevHandle) != 1)
                        {
                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.LANGUAGE_CH)
                            {
                                new MessageBoxDialog("错误", "关闭设备失败！").ShowDialog();
                            }
                            else
                            {
                                new MessageBoxDialog("Error", "Device shutdown failed!").ShowDialog();
                            }
                        }
                        EnableReal();
                        mRecevieTimer.Stop();
                        EnableChannel();
                        IsEnableTypeNet = true;
                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.LANGUAGE_CH)
                        {
                            ConnectText = "连接";
                        }
                        else
                        {
                            ConnectText = "Connect";
                        }
                        ConnectFlag = false;
                        IsEnableCommunicate = true;
                        IsEnableProtocol = true;


                        mRealValueUpdateTimer.Stop();
                    }
                    else
                    {

                        // SelectTypeCAN chooses the device type: exactly "USBCANFD_200U" opens
                        // that type, and any other value opens ZCAN_USBCAN_2E_U.
                        if (SelectTypeCAN == "USBCANFD_200U")
                        {
                            mDevHandle = ZLGCAN.ZCAN_OpenDevice(ZLGCAN.ZCAN_USBCANFD_200U, 0, 0);
                        }
                        else
                        {
                            mDevHandle = ZLGCAN.ZCAN_OpenDevice(ZLGCAN.ZCAN_USBCAN_2E_U, 0, 0);
                        }
                        // A zero handle means the device did not open: report it and return before
                        // isRunning is set or any thread starts.
                        if (mDevHandle == System.IntPtr.Zero)
                        {
                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.LANGUAGE_CH)
                            {
                                new MessageBoxDialog("错误", "连接设备失败！").ShowDialog();
                            }
                            else
                            {
                                new MessageBoxDialog("Error", "Failed to connect device!").ShowDialog();
                            }
                            return;
                        }
                        // isRunning is raised before any receive thread is created.
                        isRunning = true;
                        if (SelectTypeCAN == "USBCANFD_200U")
                        {
                            // Each channel is initialised in turn. On the first failure, isRunning
                            // is cleared, the code waits 100 ms, resets only the channels already
                            // initialised (indexes below i), closes the device and returns, so
                            // ConnectFlag stays false. For example, with chn_max 2 and channel 1
                            // failing, only channel 0 is reset.
                            for (int i = 0; i < chn_max; i++)
                            {
                                chnHandle[i] = Init_chn_USBCANFD(mDevHandle, i);
                                if (chnHandle[i] == System.IntPtr.Zero)
                                {
                                    isRunning = false;
                                    Thread.Sleep(100);
                                    for (int j = 0; j < i; j++)
                                    {
                                        ZLGCAN.ZCAN_ResetCAN(chnHandle[j]);
                                    }
                                    ZLGCAN.ZCAN_CloseDevice(mDevHandle);
                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.LANGUAGE_CH)
                                    {
                                        new MessageBoxDialog("错误", "初始化通道失败").ShowDialog();
                                    }
                                    else
                                    {
                                        new MessageBoxDialog("Error", "Initialization channel failed!").ShowDialog();
                                    }
                                    return;
                                }
                                // SelectCanProtol picks each channel's receive routine: "Default"
                                // runs ReceiveThread_CANFD and anything else runs ReceiveThread.
                                // Both get a ThreadParams holding the device handle, this
                                // channel's handle and number, and type 0. They are background
                                // threads, so they do not keep the process alive on exit.
                                if (SelectCanProtol == "Default")
                                {
                                    ThreadParams threadParams = new ThreadParams() { devHandle = mDevHandle, chnHandle = chnHandle[i], chnNum = i, type = 0 };
                                    Thread receiveThread = new Thread(ReceiveThread_CANFD)
                                    {
                                        IsBackground = true
                                    };
                                    receiveThread.Start(threadParams);
                                }
                                else
                                {
                                    ThreadParams threadParams = new ThreadParams() { devHandle = mDevHandle, chnHandle = chnHandle[i], chnNum = i, type = 0 };
                                    Thread receiveThread = new Thread(ReceiveThread)
                                    {
                                        IsBackground = true
                                    };
                                    receiveThread.Start(threadParams);
                                }
                            }
                        }
                        else
                        {
                            for (int i = 0; i < chn_max; i++)
                            {
                                // The USBCAN_2E_U path uses Init_chn_USBCAN_E_U, but otherwise has
                                // the same rollback on failure and the same choice of receive
                                // routine as the USBCANFD_200U path.
                                chnHandle[i] = Init_chn_USBCAN_E_U(mDevHandle, i);
                                if (chnHandle[i] == System.IntPtr.Zero)
                                {
                                    isRunning = false;
                                    Thread.Sleep(100);
                                    for (int j = 0; j < i; j++)
                                    {
                                        ZLGCAN.ZCAN_ResetCAN(chnHandle[j]);
                                    }
                                    ZLGCAN.ZCAN_CloseDevice(mDevHandle);
                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.LANGUAGE_CH)
                                    {
                                        new MessageBoxDialog("错误", "初始化通道失败").ShowDialog();
                                    }
                                    else
                                    {
                                        new MessageBoxDialog("Error", "Initialization channel failed!").ShowDialog();
                                    }
                                    return;
                                }
                                if (SelectCanProtol == "Default")
                                {
                                    ThreadParams threadParams = new ThreadParams() { devHandle = mDevHandle, chnHandle = chnHandle[i], chnNum = i, type = 0 };
                                    Thread receiveThread = new Thread(ReceiveThread_CANFD)
                                    {
                                        IsBackground = true
                                    };
                                    receiveThread.Start(threadParams);
                                }
                                else
                                {

                                    ThreadParams threadParams = new ThreadParams() { devHandle = mDevHandle, chnHandle = chnHandle[i], chnNum = i, type = 0 };
                                    Thread receiveThread = new Thread(ReceiveThread)
                                    {
                                        IsBackground = true
                                    };
                                    receiveThread.Start(threadParams);
                                }
                            }
                        }

                        // Once all channels have started, one more thread starts: a non-Default
                        // protocol runs DealDataThread_CAN, while Default clears mDataItemQueue
                        // and runs ReceiveThread_CANShow.
                        if (SelectCanProtol != "Default")
                        {
                            Thread dealDataThread = new Thread(DealDataThread_CAN)
                            {
                                IsBackground = true
                            };
                            dealDataThread.Start();
                        }
                        else
                        {
                            mDataItemQueue.Clear();
                            Thread receiveCanShowThread = new Thread(ReceiveThread_CANShow)
                            {
                                IsBackground = true
                            };
                            receiveCanShowThread.Start();
                        }

                        // The link counts as connected only after every channel and thread has
                        // started.
                        IsEnableCommunicate = false;
                        ConnectFlag = true;
                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.LANGUAGE_CH)
                        {
                            ConnectText = "断开";
                        }
                        else
                        {
                            ConnectText = "Stop";
                        }
                        IsEnableTypeNet = false;
                        IsEnableProtocol = false;
                    }
                }
                else if (SelectCommunicate == 4)
                {
                    // CAN FD branch: the teardown matches the CAN branch, while starting always
                    // opens a USBCANFD_200U device and sets up the channels through
                    // Init_chnFd_USBCANFD.
                    if (ConnectFlag)
                    {
                        isRunning = false;
                        EnableReal();
                        mRecevieTimer.Stop();
                        if (mIsRealTime)
                        {
                            StopRealTime(null);
                        }
                        EnableChannel();

                        for (int i = 0; i < chn_max; i++)
                        {
                            ZLGCAN.ZCAN_ResetCAN(chnHandle[i]);
                        }

                        if (ZLGCAN.ZCAN_CloseDevice(mDevHandle) != 1)
                        {
                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.LANGUAGE_CH)
                            {
                                new MessageBoxDialog("错误", "关闭设备失败！").ShowDialog();
                            }
                            else
                            {
                                new MessageBoxDialog("Error", "Device shutdown failed!").ShowDialog();
                            }
                        }
                        EnableReal();
                        mRecevieTimer.Stop();
                        EnableChannel();
                        IsEnableTypeNet = true;
                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.LANGUAGE_CH)
                        {
                            ConnectText = "连接";
                        }
                        else
                        {
                            ConnectText = "Connect";
                        }
                        ConnectFlag = false;
                        IsEnableCommunicate = true;
                        IsEnableProtocol = true;


                        mRealValueUpdateTimer.Stop();
                    }
                    else
                    {

                        // SelectTypeCAN is not consulted here; the device type is fixed.
                        mDevHandle = ZLGCAN.ZCAN_OpenDevice(ZLGCAN.ZCAN_USBCANFD_200U, 0, 0);

                        if (mDevHandle == System.IntPtr.Zero)
                        {
                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.LANGUAGE_CH)
                            {
                                new MessageBoxDialog("错误", "连接设备失败！").ShowDialog();
                            }
                            else
                            {
                                new MessageBoxDialog("Error", "Failed to connect device!").ShowDialog();
                            }
                            return;
                        }
                        isRunning = true;
                        for (int i = 0; i < chn_max; i++)
                        {
                            // Same per-channel initialisation and rollback as in the CAN branch,
                            // but using the FD initialiser.
                            chnHandle[i] = Init_chnFd_USBCANFD(mDevHandle, i);
                            if (chnHandle[i] == System.IntPtr.Zero)
                            {
                                isRunning = false;
                                Thread.Sleep(100);
                                for (int j = 0; j < i; j++)
                                {
                                    ZLGCAN.ZCAN_ResetCAN(chnHandle[j]);
                                }
                                ZLGCAN.ZCAN_CloseDevice(mDevHandle);
                                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.LANGUAGE_CH)
                                {
                                    new MessageBoxDialog("错误", "初始化通道失败").ShowDialog();
                                }
                                else
                                {
                                    new MessageBoxDialog("Error", "Initialization channel failed!").ShowDialog();
                                }
                                return;
                            }
                            // SelectCanFDProtol, not SelectCanProtol, decides here: "Default" runs
                            // ReceiveThread_CANFD_FD and anything else runs ReceiveThread_FD, with
                            // ThreadParams.type set to 1 instead of 0.
                            if (SelectCanFDProtol == "Default")
                            {
                                ThreadParams threadParams = new ThreadParams() { devHandle = mDevHandle, chnHandle = chnHandle[i], chnNum = i, type = 1 };
                                Thread receiveThread = new Thread(ReceiveThread_CANFD_FD)
                                {
                                    IsBackground = true
                                };
                                receiveThread.Start(threadParams);
                            }
                            else
                            {
                                ThreadParams threadParams = new ThreadParams() { devHandle = mDevHandle, chnHandle = chnHandle[i], chnNum = i, type = 1 };
                                Thread receiveThread = new Thread(ReceiveThread_FD)
                                {
                                    IsBackground = true
                                };
                                receiveThread.Start(threadParams);
                            }
                        }

                        // The follow-on thread is chosen by SelectCanFDProtol in the same way as
                        // in the CAN branch.
                        if (SelectCanFDProtol != "Default")
                        {
                            Thread dealDataThread = new Thread(DealDataThread_CAN)
                            {
                                IsBackground = true
                            };
                            dealDataThread.Start();
                        }
                        else
                        {
                            mDataItemQueue.Clear();
                            Thread receiveCanShowThread = new Thread(ReceiveThread_CANShow)
                            {
                                IsBackground = true
                            };
                            receiveCanShowThread.Start();
                        }

                        IsEnableCommunicate = false;
                        ConnectFlag = true;
                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.LANGUAGE_CH)
                        {
                            ConnectText = "断开";
                        }
                        else
                        {
                            ConnectText = "Stop";
                        }
                        IsEnableTypeNet = false;
                        IsEnableProtocol = false;
                    }
                }
                // Menu texts are refreshed after any branch that did not return early; an early
                // return or an exception skips this call. A SelectCommunicate value outside 0 to 4
                // reaches this point having done nothing else.
                OnSetMenuLanguage();
            }
            catch (Exception ex)
            {
                // Any exception is shown with its message in the current language. Nothing is
                // rolled back, so the state is whatever it was when the exception was thrown. For
                // example, a failed Convert.ToInt32 in the serial branch leaves the buffers
                // cleared and ConnectFlag false.
                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.LANGUAGE_CH)
                {
                    new MessageBoxDialog("错误", ex.Message).ShowDialog();
                }
                else
                {
                    new MessageBoxDialog("Error", ex.Message).ShowDialog();
                }
            }
        }
    }
}
