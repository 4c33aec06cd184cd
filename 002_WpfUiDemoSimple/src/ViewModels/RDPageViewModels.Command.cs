/*
 * Implements the command handlers behind a data-acquisition page, plus the background loops they
 * start. An auto-save thread drains mAutoSvaeRealtimeDataDataQueue into size-capped text files,
 * and StopRealTime feeds that queue its final partial block. StopRealTime must set
 * mAutoSaveDraining before it clears mIsRealTime, so the writer stays alive long enough to write
 * that block. Other handlers find devices on the network and export data through dialogs. They
 * also load CSV or text files into an "AT+DCPM=" command string or raw text in SendText and start
 * firmware or XML update threads for a selected slave. Recent file paths and discovered IPs are
 * saved to the INI config as "/"-joined strings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Wpf.Ui.Demo.Simple.Enums;
using Wpf.Ui.Demo.Simple.Models;
using Wpf.Ui.Demo.Simple.Views.Control;
using Wpf.Ui.Demo.Simple.Views.Pages;
using System.Windows.Media.Media3D;
using System.Xaml.Schema;
using ClosedXML.Excel;
using Application = System.Windows.Application;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using System.Collections.Concurrent;
using System.Dynamic;
using System.Net.Http;
using System.Windows.Controls.Primitives;
using weldeTia;
using Wpf.Ui.Demo.Simple.ViewModels;

namespace Wpf.Ui.Demo.Simple.ViewModels
{
    public partial class RDPageViewModel:INotifyPropertyChanged
    {
        /// <summary>
        /// Volatile because StopRealTime writes it on one thread and the auto-save thread reads it
        /// on another. While it is true, the writer's loops keep running after mIsRealTime has gone
        /// false, so the final block queued during a stop is still written.
        /// </summary>
        private volatile bool mAutoSaveDraining = false;
        /// <summary>
        /// Runs the writer on a background thread, so it does not keep the process alive at exit.
        /// If mIsRealTime and mAutoSaveDraining are both false and the queue is empty when the
        /// thread starts, the loops never run: the thread creates the folder, clears the queue and
        /// ends.
        /// </summary>
        private void StartAuto()
        {
            Thread td = new Thread(OnAutoThreadFunction);
            td.IsBackground = true;
            td.Start();
        }
        /// <summary>
        /// Each pass of the outer loop opens a new timestamped file and writes a header. The inner
        /// loop appends dequeued blocks until the file reaches about 6 MiB, then leaves so the
        /// outer loop can open the next file. An exception thrown during a pass is logged, and the
        /// outer loop starts a fresh file if acquisition is still active.
        /// </summary>
        private void OnAutoThreadFunction()
        {
            string newFolderPath = "";
            // With no configured folder, UDP output goes to a per-COM folder under the
            // executable's Data directory, and other transports share Data\AutoSave\. A configured
            // mTestAutoSaveDir is used as given and the file name is appended directly, so it
            // needs a trailing separator.
            if (string.IsNullOrEmpty(mTestAutoSaveDir))
            {
                if (SelectCommunicate == (int)NETWORK_TYPE.UDP)
                {
                    newFolderPath = AppDomain.CurrentDomain.BaseDirectory + "Data\\AutoSave_" + SelectedCOM + "\\";
                }
                else
                {
                    newFolderPath = AppDomain.CurrentDomain.BaseDirectory + "Data\\AutoSave\\";
                }
            }
            else
            {
                newFolderPath = mTestAutoSaveDir;
            }
            if (!System.IO.Directory.Exists(newFolderPath))
            {
                // CreateDirectory also creates any missing parent folders, such as Data itself.
                System.IO.Directory.CreateDirectory(newFolderPath);
            }
            // The queue test keeps the thread alive until every queued block is written, even
            // after both flags are false.
            while (mIsRealTime || mAutoSaveDraining || !mAutoSvaeRealtimeDataDataQueue.IsEmpty)
            {
                try
                {
                    // Names have one-second resolution. This StreamWriter constructor truncates
                    // any existing file with the same name and writes UTF-8 without a BOM.
                    using (StreamWriter writer = new StreamWriter(newFolderPath + "iDASRD Channel Data " + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".txt"))
                    {
                        long totalSize = 0; // 跟踪累积大小
                        string str = "";
                        // The channel count and order are captured once per file, so the header
                        // and every row in the file share one column layout. ChannelSortDic maps a
                        // column position to the channel name used as the key into each block's
                        // Data dictionary.
                        int Index = mRealDataList.Count();
                        Dictionary<int, string> ChannelSortDic = new Dictionary<int, string>();
                        for (int j = 0; j < mRealDataList.Count(); j++)
                        {
                            ChannelSortDic[j] = mRealDataList[j].CheckBoxContent;
                        }
                        // The header is the channel names joined by semicolons, for example three
                        // channels give "A;B;C", with no trailing separator.
                        for (int i = 0; i < Index; i++)
                        {
                            str += mRealDataList[i].CheckBoxContent;
                            if (i < Index - 1)
                            {
                                str += ";";
                            }
                        }
                        writer.WriteLine(str);
                        // Tracks the file size in bytes: the UTF-8 byte count of the text plus the
                        // newline length in characters. On Windows that newline is "\r\n", 2
                        // characters, which are also 2 bytes in UTF-8.
                        totalSize += Encoding.UTF8.GetByteCount(str) + Environment.NewLine.Length;
                        // Flushing the header right away puts it on disk before any samples
                        // arrive.
                        writer.Flush(); // 防止锁定
                        // Row counter that restarts at 0 in each new file and counts samples, not
                        // blocks.
                        int index = 0;
                        while (mIsRealTime || mAutoSaveDraining || !mAutoSvaeRealtimeDataDataQueue.IsEmpty)
                        {
                            if (mAutoSvaeRealtimeDataDataQueue.IsEmpty)
                            {
                                // Polls at about 1 ms intervals while the queue is empty instead
                                // of blocking on a signal.
                                Thread.Sleep(1);
                            }
                            else
                            {
                                AutoRealtimePlotData dequeuedData;
                                if (mAutoSvaeRealtimeDataDataQueue.TryDequeue(out dequeuedData))
                                {
                                    // Each j is one sample time across all channels, giving one
                                    // row "index=v0,v1,...". For example, at row 5 with two
                                    // channels, AD Count gives "5=123,456", and any other unit
                                    // gives six decimals, as in "5=0.123000,4.560000".
                                    for (int j = 0; j < dequeuedData.T.Length; j++)
                                    {
                                        str = index.ToString() + "=";
                                        for (int i = 0; i < Index; i++)
                                        {
                                            // SelectUnit is read for every value, so changing the
                                            // unit during a block changes the format partway
                                            // through a row.
                                            if (SelectUnit == "AD Count")
                                            {
                                                // A missing channel key throws here, outside the
                                                // inner try, so the outer catch logs it and the file
                                                // in progress is abandoned.
                                                str += dequeuedData.Data[ChannelSortDic[i]][j].ToString("F0");
                                                if (i < Index - 1)
                                                {
                                                    str += ",";
                                                }
                                            }
                                            else
                                            {
                                                // In this branch, a failed lookup or format only
                                                // prints to the console and skips the value together
                                                // with its comma, so the row ends up with fewer
                                                // fields.
                                                try
                                                {
                                                    str += dequeuedData.Data[ChannelSortDic[i]][j].ToString("F6");
                                                    if (i < Index - 1)
                                                    {
                                                        str += ",";
                                                    }
                                                }
                                                catch (Exception v)
                                                {
                                                    Console.Write(v.Message);
                                                }


                                            }
                                        }
                                        // index advances once per written sample row, giving each
                                        // row in the file a unique, increasing prefix.
                                        index++;
                                        writer.WriteLine(str);
                                        totalSize += Encoding.UTF8.GetByteCount(str) + Environment.NewLine.Length;
                                    }
                                    // Flushed once per block rather than per row, so a crash can
                                    // lose at most the block being written.
                                    writer.Flush(); // 每次写入后刷新以防止锁定
                                    // 6 * 1024 * 1024 is 6,291,456 bytes. The check runs after a
                                    // whole block, so a file can exceed the limit by up to one
                                    // block. break ends the inner loop, the using block disposes
                                    // the writer, and the outer loop rotates to a new file.
                                    if (totalSize >= 6 * 1024 * 1024)
                                    {
                                        break;
                                    }
                                }
                                else
                                {
                                    Thread.Sleep(1);
                                }
                            }
                        }
                    }
                    // 文件写入完成后自动关闭文件句柄
                }
                catch (Exception e)
                {
                    // The short sleep keeps a repeating failure from spinning the loop at full
                    // speed while the error is logged.
                    Thread.Sleep(1);
                    mLogManager.WriteInfor(e.Message);
                }
            }
            // Runs after both flags are false and the queue tested empty. Blocks enqueued after
            // that moment are discarded here.
            mAutoSvaeRealtimeDataDataQueue.Clear();
        }
        /// <summary>
        /// Returns at once unless the selected adapter has an entry in mIpMap. The dialog scans
        /// from that adapter's IP on TpPort. On OK, TargetHostList is replaced by the IPs found,
        /// the first is selected, and the list is saved to Config/TargetIpList. If nothing is
        /// found, the list and SelectedIp end up empty and an empty string is saved. Cancel changes
        /// nothing.
        /// </summary>
        private void DiscoveriDAS(object o)
        {
            string ipsaveString = "";
            if (SelectedAdapter == null || !mIpMap.ContainsKey(SelectedAdapter))
            {
                return;
            }
            DiscoveriDASDialog iDASScanDialog = new DiscoveriDASDialog(mIpMap[SelectedAdapter], TpPort);
            bool? result = iDASScanDialog.ShowDialog();
            if (result == true)
            {
                SelectedIp = "";
                TargetHostList.Clear();
                if (iDASScanDialog.ExistIpList.Count() > 0)
                {
                    for (int i = 0; i < iDASScanDialog.ExistIpList.Count(); i++)
                    {
                        TargetHostList.Add(iDASScanDialog.ExistIpList[i]);
                        // Builds a "/"-separated string with no trailing separator, for example
                        // two hosts give "a/b".
                        ipsaveString += iDASScanDialog.ExistIpList[i];
                        if (i < iDASScanDialog.ExistIpList.Count() - 1)
                        {
                            ipsaveString += "/";
                        }
                    }
                    SelectedIp = TargetHostList[0];
                }
                mIniParserHelper.WriteString("Config", "TargetIpList", ipsaveString);
            }
        }
        /// <summary>
        /// Checks first that channels exist and that at least one is checked, showing a localized
        /// warning and returning if either check fails. Then it asks for a CSV or TXT target. The
        /// file itself is written by ExportDataDialog using the RealTime export type and the last
        /// protocol and unit in use.
        /// </summary>
        private void SaveValue(object o)
        {
            if (mRealDataList.Count() == 0)
            {
                if (mLanguageManager.mLanguage == sriModernUI.SYSTEM_LANGUAGE.CN)
                {
                    MessageBoxDialog testDialog = new MessageBoxDialog("警告", "目前没有可用数据");
                    testDialog.ShowDialog();
                }
                else
                {
                    MessageBoxDialog testDialog = new MessageBoxDialog("Warning", "There is currently no data available");
                    testDialog.ShowDialog();
                }
                return;
            }
            bool isChecked = false;
            for (int i = 0; i < mRealDataList.Count(); i++)
            {
                if (mRealDataList[i].IsChecked)
                {
                    isChecked = true;
                    break;
                }
            }
            if (!isChecked)
            {
                if (mLanguageManager.mLanguage == sriModernUI.SYSTEM_LANGUAGE.CN)
                {
                    MessageBoxDialog testDialog = new MessageBoxDialog("警告", "请至少选择一条显示曲线");
                    testDialog.ShowDialog();
                }
                else
                {
                    MessageBoxDialog testDialog = new MessageBoxDialog("Warning", "Please select at least one display curve");
                    testDialog.ShowDialog();
                }
                return;
            }

            // The initial folder comes from the process working directory, while auto-save uses
            // the executable's base directory. The two differ if the working directory has
            // changed.
            string str = Environment.CurrentDirectory + "\\Data";
            string defaultFileName = $"SaveValue{DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss")}.csv";
            // 创建保存文件对话框
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "CSV Files (*.csv)|*.csv|Text Files (*.txt)|*.txt",
                DefaultExt = "csv",
                InitialDirectory = str,
                Title = "Save As",
                FileName = defaultFileName, // 默认文件名
            };


            // 显示保存文件对话框
            bool? result = saveFileDialog.ShowDialog();
            if (result == true)
            {
                ExportDataDialog exportDataDialog = new ExportDataDialog(saveFileDialog.FileName, ExportType.RealTime, mLastSelectProtocol, mLastSelectUnit);
                // Show is non-modal, so this handler returns while the export dialog is still
                // open.
                exportDataDialog.Show();
            }
        }
        /// <summary>
        /// Same guards and flow as SaveValue, but it offers TXT only, uses the auto-save file-name
        /// pattern, and exports as WavesValue.
        /// </summary>
        private void SaveWaves(object o)
        {
            if (mRealDataList.Count() == 0)
            {
                if (mLanguageManager.mLanguage == sriModernUI.SYSTEM_LANGUAGE.CN)
                {
                    MessageBoxDialog testDialog = new MessageBoxDialog("警告", "目前没有可用数据");
                    testDialog.ShowDialog();
                }
                else
                {
                    MessageBoxDialog testDialog = new MessageBoxDialog("Warning", "There is currently no data available");
                    testDialog.ShowDialog();
                }
                return;
            }
            bool isChecked = false;
            for (int i = 0; i < mRealDataList.Count(); i++)
            {
                if (mRealDataList[i].IsChecked)
                {
                    isChecked = true;
                    break;
                }
            }
            if (!isChecked)
            {
                if (mLanguageManager.mLanguage == sriModernUI.SYSTEM_LANGUAGE.CN)
                {
                    MessageBoxDialog testDialog = new MessageBoxDialog("警告", "请至少选择一条显示曲线");
                    testDialog.ShowDialog();
                }
                else
                {
                    MessageBoxDialog testDialog = new MessageBoxDialog("Warning", "Please select at least one display curve");
                    testDialog.ShowDialog();
                }
                return;
            }
            string str = Environment.CurrentDirectory + "\\Data";
            string defaultFileName = $"iDASRD Channel Data {DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss")}.txt";
            // 创建保存文件对话框
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "Text Files (*.txt)|*.txt",
                DefaultExt = "txt",
                InitialDirectory = str,
                Title = "Save As",
                FileName = defaultFileName, // 默认文件名
            };


            // 显示保存文件对话框
            bool? result = saveFileDialog.ShowDialog();
            if (result == true)
            {
                ExportDataDialog exportDataDialog = new ExportDataDialog(saveFileDialog.FileName, ExportType.WavesValue, mLastSelectProtocol, mLastSelectUnit);
                exportDataDialog.Show();
            }
        }
        /// <summary>
        /// Copies each channel's current OringinValue into its Offset, for every channel whether
        /// checked or not. Offsets stay at these values until this runs again.
        /// </summary>
        private void AdjZero(object o)
        {
            for (int i = 0; i < mRealDataList.Count(); i++)
            {
                mRealDataList[i].Offset = mRealDataList[i].OringinValue;
            }
        }
        /// <summary>
        /// When connected, sends a transport- and protocol-specific stop and halts the timers. It
        /// then waits for in-flight packets, flushes the leftover partial block to the display and
        /// auto-save queues, and finally clears the acquisition flags and re-enables the controls.
        /// When not connected, it shows an error unless a communication test is running.
        /// </summary>
        private void StopRealTime(object o)
        {
            if (ConnectFlag == true)
            {
                // Set before anything else so the auto-save thread keeps running, and accepts the
                // final block, even if mIsRealTime goes false below.
                mAutoSaveDraining = true;
                try
                {
                    // With the Default protocol on UDP/TCP, a GETSD STOP command is sent and
                    // mIsRealTime stays true until the end of this method. Other protocols just
                    // clear the flag. CAN and CAN FD send either the AT text command or a stop
                    // frame through their own send methods.
                    if ((SelectCommunicate == (int)NETWORK_TYPE.UDP) || (SelectCommunicate == (int)NETWORK_TYPE.TCP))
                    {
                        if (SelectProtocol == "Default")
                        {
                            string result;
                            mDASModule.SendCommand("GETSD", "STOP", out result);
                        }
                        else
                        {
                            mIsRealTime = false;
                        }
                    }
                    else if (SelectCommunicate == (int)NETWORK_TYPE.CAN)
                    {
                        if (SelectCanProtol == "Default")
                        {
                            SendCanFdData("AT+GETSD=STOP\r\n");
                        }
                        else
                        {
                            SendCanData(false, (uint)mPackTime);
                        }

                    }
                    else if(SelectCommunicate == (int)NETWORK_TYPE.CANFD)
                    {
                        if (SelectCanFDProtol == "Default")
                        {
                            SendCanFdData_FD("AT+GETSD=STOP\r\n");
                        }
                        else
                        {
                            SendCanData_FD(false, (uint)mPackTime);
                        }

                    }
                    else
                    {
                        mIsRealTime = false;
                    }
                    mRealTimeTimer.Stop();
                    mRecevieTimer.Stop();
                    mRealValueUpdateTimer.Stop();
                    // Blocks the calling thread for mPackTime * PointPerPackage + 100, in
                    // milliseconds as Thread.Sleep reads it. For example, 1 and 100 give 200 ms,
                    // long enough for packets already in flight to land in T and tempData.
                    Thread.Sleep((int)(mPackTime * PointPerPackage) + 100);
                    // Whatever arrived since the last full package is flushed here: one
                    // RealtimePlotData per channel goes to the display queue, and a single block
                    // holding all channels goes to auto-save when it is enabled.
                    if (T.Count() > 0)
                    {
                        AutoRealtimePlotData data = new AutoRealtimePlotData();
                        data.T = T.ToArray();
                        // 将临时数据放入实时数据队列
                        foreach (var kvp in tempData)
                        {
                            RealtimePlotData plotData = new RealtimePlotData()
                            {
                                Name = kvp.Key,
                                Unit = SelectUnit,
                                T = T.ToArray(),
                                Data = kvp.Value.ToArray()
                            };
                            mRealtimeDataDataQueue.Enqueue(plotData);
                            data.Data[kvp.Key] = kvp.Value.ToArray();
                        }
                        if (AutoSave)
                        {
                            mAutoSvaeRealtimeDataDataQueue.Enqueue(data);
                        }
                        // Emptying the buffers means the next start begins with no leftover
                        // samples, including the averaging buffer.
                        T.Clear();
                        tempData.Clear();
                        avgTempData.Clear();
                        Thread.Sleep(10);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
                // Runs even after an exception in the block above. Once mAutoSaveDraining is
                // false, the auto-save thread exits as soon as the queue is empty.
                mIsRealTime = false;
                mAutoSaveDraining = false;
                EnableReal();
                EnableChannel();
            }
            else
            {
                if (!mIsCommunicateTestFlag)
                {
                    if (mLanguageManager.mLanguage == sriModernUI.SYSTEM_LANGUAGE.CN)
                    {
                        MessageBoxDialog testDialog = new MessageBoxDialog("错误", "请先连接设备");
                        testDialog.ShowDialog();
                    }
                    else
                    {
                        MessageBoxDialog testDialog = new MessageBoxDialog("Error", "Please connect the device first");
                        testDialog.ShowDialog();
                    }
                }
            }

        }
        /// <summary>
        /// Polls over RS485: sends a fixed five-byte frame, then waits until m485ACKFlag is set
        /// elsewhere or 50 ms pass, and repeats while mIsRealTime holds. mIsRealTime is checked
        /// only between cycles, so stopping can take up to about 50 ms. A SampRate of 0 throws
        /// DivideByZeroException on the first line.
        /// </summary>
        private void OnWorkRS485ACKThreadFunction()
        {
            int SampPeriod1us = 1000000 / SampRate;
            // The frame is built once and the same bytes are sent on every cycle.
            byte[] Frame485_2 = new byte[5];
            Frame485_2[0] = 1;
            Frame485_2[1] = 4;
            Frame485_2[2] = 2;
            Frame485_2[3] = (byte)(163);
            Frame485_2[4] = (byte)(1);

            while (mIsRealTime)
            {
                DateTime startTime = DateTime.Now;
                // Cleared before each send, so an acknowledgement counts only for the frame that
                // follows.
                m485ACKFlag = false;
                mDASModule.OnSend(Frame485_2);
                while (true)
                {
                    // Elapsed time comes from DateTime.Now, so the 50 ms timeout has the
                    // resolution of the system clock.
                    if ((DateTime.Now - startTime).TotalMilliseconds > 50 || m485ACKFlag == true)
                    {
                        break;
                    }
                    System.Threading.Thread.Sleep(1);
                }
            }

        }
        /// <summary>
        /// Acts only for the Default protocol on UDP/TCP or on CAN; for other combinations it does
        /// nothing. If the file parses as channel CSV, SendText becomes an "AT+DCPM=" command;
        /// otherwise it becomes the raw file text. In both cases it is sent through SendCommand.
        /// </summary>
        private void SendFile(object o)
        {
            if (((SelectCommunicate == (int)NETWORK_TYPE.UDP) || (SelectCommunicate == (int)NETWORK_TYPE.TCP)) && (SelectProtocol == "Default"))
            {
                if (File.Exists(SelectOpenFile))
                {
                    try
                    {
                        if (ParseCsvFile(SelectOpenFile))
                        {
                            // Each parsed row becomes a parenthesised list of six-decimal values;
                            // the Type column is not sent. For example, rows [1,2] and [3,4] give
                            // "AT+DCPM=(1.000000,2.000000);(3.000000,4.000000)".
                            SendText = "AT+DCPM=";
                            for (int i = 0; i < mFileChannelData.Count(); i++)
                            {
                                SendText += "(";
                                for (int j = 0; j < mFileChannelData[i].Values.Count(); j++)
                                {
                                    SendText += mFileChannelData[i].Values[j].ToString("F6");
                                    if (j < mFileChannelData[i].Values.Count() - 1)
                                    {
                                        SendText += ",";
                                    }
                                }
                                SendText += ")";
                                // i <= Count - 2 places ";" between rows but not after the last
                                // one.
                                if (i <= mFileChannelData.Count() - 2)
                                {
                                    SendText += ";";
                                }
                            }
                        }
                        else
                        {
                            string content = File.ReadAllText(SelectOpenFile);
                            SendText = content;
                        }

                        // SendCommand runs inside the try, so its exceptions also appear in the
                        // open-file-failed dialog.
                        SendCommand(null);
                    }
                    catch (Exception ex)
                    {
                        if (mLanguageManager.mLanguage == sriModernUI.SYSTEM_LANGUAGE.CN)
                        {
                            MessageBoxDialog testDialog = new MessageBoxDialog("错误", $"打开文件失败: {ex.Message}");
                            testDialog.ShowDialog();
                        }
                        else
                        {
                            MessageBoxDialog testDialog = new MessageBoxDialog("Error", $"Openfile file failed: {ex.Message}");
                            testDialog.ShowDialog();
                        }
                    }
                }
                else
                {
                    if (mLanguageManager.mLanguage == sriModernUI.SYSTEM_LANGUAGE.CN)
                    {
                        MessageBoxDialog testDialog = new MessageBoxDialog("错误", $"文件不存在:{SelectOpenFile}");
                        testDialog.ShowDialog();
                    }
                    else
                    {
                        MessageBoxDialog testDialog = new MessageBoxDialog("Error", $"file does not exist:{SelectOpenFile}");
                        testDialog.ShowDialog();
                    }
                }
            }
            // Independent if, not else-if, although the two conditions cannot both hold because
            // they test different SelectCommunicate values.
            if ((SelectCommunicate == (int)NETWORK_TYPE.CAN) && (SelectCanProtol == "Default"))
            {
                if (File.Exists(SelectOpenFile))
                {
                    try
                    {
                        if (ParseCsvFile(SelectOpenFile))
                        {
                            SendText = "AT+DCPM=";
                            for (int i = 0; i < mFileChannelData.Count(); i++)
                            {
                                SendText += "(";
                                for (int j = 0; j < mFileChannelData[i].Values.Count(); j++)
                                {
                                    SendText += mFileChannelData[i].Values[j].ToString("F6");
                                    if (j < mFileChannelData[i].Values.Count() - 1)
                                    {
                                        SendText += ",";
                                    }
                                }
                                SendText += ")";
                                if (i <= mFileChannelData.Count() - 2)
                                {
                                    SendText += ";";
                                }
                            }
                        }
                        else
                        {
                            string content = File.ReadAllText(SelectOpenFile);
                            SendText = content;
                        }
                        SendCommand(null);
                    }
                    catch (Exception ex)
                    {
                        if (mLanguageManager.mLanguage == sriModernUI.SYSTEM_LANGUAGE.CN)
                        {
                            MessageBoxDialog testDialog = new MessageBoxDialog("错误", $"打开文件失败: {ex.Message}");
                            testDialog.ShowDialog();
                        }
                        else
                        {
                            MessageBoxDialog testDialog = new MessageBoxDialog("Error", $"Openfile file failed: {ex.Message}");
                            testDialog.ShowDialog();
                        }
                    }
                }
                else
                {
                    if (mLanguageManager.mLanguage == sriModernUI.SYSTEM_LANGUAGE.CN)
                    {
                        MessageBoxDialog testDialog = new MessageBoxDialog("错误", $"文件不存在:{SelectOpenFile}");
                        testDialog.ShowDialog();
                    }
                    else
                    {
                        MessageBoxDialog testDialog = new MessageBoxDialog("Error", $"file does not exist:{SelectOpenFile}");
                        testDialog.ShowDialog();
                    }
                }
            }
        }
        /// <summary>
        /// Returns false, leaving mFileChannelData untouched, when the file is empty, the header
        /// has fewer than two comma fields, or its first field lacks "unit" in any case. Read
        /// errors are caught and also return false. Callers then fall back to raw text, and a file
        /// that cannot be read throws again when they read it.
        /// </summary>
        public bool ParseCsvFile(string filePath)
        {
            try
            {
                var lines = File.ReadAllLines(filePath);

                // 检查文件是否有足够的行
                if (lines.Length < 1)
                {
                    return false;
                }

                // 解析第一行 - 获取列名
                var headerFields = lines[0].Split(',');

                // Fields are split on every comma, with no handling of quoted fields.
                if (headerFields.Length < 2)  // 至少应该有 "Unit[V]" 和一条数据线
                {
                    return false;
                }
                if (!headerFields[0].ToLower().Contains("unit"))
                {
                    return false;
                }
                // Cleared only after the header checks pass. An exception after this point returns
                // false with the list partly filled.
                mFileChannelData.Clear();
                var channelNames = headerFields[0].Replace("Unit:", "");

                // 从第二个开始的所有列都是数据线名称
                int chNumber = headerFields.Skip(1).Select(name => name.Trim()).ToList().Count;

                // 处理后续数据行
                for (int i = 1; i < lines.Length; i++)
                {
                    var line = lines[i];

                    // 跳过空行
                    if (string.IsNullOrWhiteSpace(line))
                        continue;

                    // Each non-blank line becomes one ChannelData: the first field is Type, and
                    // then exactly chNumber values follow. For example, with chNumber 3,
                    // "X,1.5,abc" gives Type "X" and values [1.5, 0, 0]. Fields beyond chNumber
                    // are ignored.
                    var fields = line.Split(',');

                    // 第一列是类型
                    var type = fields[0].Trim();
                    var values = new List<double>();

                    // 解析数据值，从第二列开始，最多通道数个
                    int startIndex = 1;
                    int endIndex = Math.Min(chNumber + 1, fields.Length);
                    for (int c = startIndex; c < endIndex; c++)
                    {
                        // 尝试解析为双精度浮点数
                        if (double.TryParse(fields[c].Trim(), out double value))
                        {
                            values.Add(value);
                        }
                        else
                        {
                            // 如果解析失败，用0填充
                            values.Add(0.0);
                        }
                    }
                    // Pads short rows with zeros so every entry has exactly chNumber values.
                    while (values.Count < chNumber)
                    {
                        values.Add(0);
                    }
                    mFileChannelData.Add(new ChannelData()
                    {
                        Type= type,
                        Values=values,
                    });
                }

                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }
        /// <summary>
        /// SelectIndex is the 1-based position of SelectedSlave in mSlavesList. The loop does not
        /// break, so duplicates give the last match, and 0 means not found, in which case nothing
        /// happens. For example, the third slave gives 3. Before the worker thread starts, the TCP
        /// client is stopped and the real-time controls are disabled.
        /// </summary>
        private void UpdateXmlFile(object o)
        {
            if (ConnectFlag==true)
            {
                int SelectIndex = 0;
                for (int i=0; i<mSlavesList.Count; i++)
                {
                    if (mSlavesList[i]== SelectedSlave)
                    {
                        SelectIndex = i+1;
                    }
                }
                if (SelectIndex > 0)
                {
                    StopTcpClient();
                    DisEnableReal();
                    Thread updateXmlThread = new Thread(UpdateXmlThread);
                    updateXmlThread.IsBackground = true;
                    updateXmlThread.Start(SelectIndex);
                }
            }
            else
            {
                if (!mIsCommunicateTestFlag)
                {
                    if (mLanguageManager.mLanguage == sriModernUI.SYSTEM_LANGUAGE.CN)
                    {
                        MessageBoxDialog testDialog = new MessageBoxDialog("错误", "请先连接设备");
                        testDialog.ShowDialog();
                    }
                    else
                    {
                        MessageBoxDialog testDialog = new MessageBoxDialog("Error", "Please connect the device first");
                        testDialog.ShowDialog();
                    }

                }
            }
        }
        /// <summary>
        /// Uses the same 1-based slave lookup as a gate, then asks for a .bin file. Cancelling the
        /// dialog leaves the connection and controls unchanged. The worker thread receives the file
        /// path, not the slave index.
        /// </summary>
        private void UpdateFirmware(object o)
        {
            if (ConnectFlag == true)
            {
                int SelectIndex = 0;
                for (int i = 0; i < mSlavesList.Count; i++)
                {
                    if (mSlavesList[i] == SelectedSlave)
                    {
                        SelectIndex = i + 1;
                    }
                }
                if (SelectIndex > 0)
                {
                    Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
                    openFileDialog.Filter = "bin files (*.bin)|*.bin";
                    openFileDialog.DefaultExt = ".bin";
                    if (openFileDialog.ShowDialog() == true)
                    {
                        string FilePath = openFileDialog.FileName;
                        StopTcpClient();
                        DisEnableReal();
                        Thread updateFirmwareThread = new Thread(UpdateFirmwareThread);
                        updateFirmwareThread.IsBackground = true;
                        updateFirmwareThread.Start(FilePath);
                    }
                }
            }
            else
            {
                if (!mIsCommunicateTestFlag)
                {
                    if (mLanguageManager.mLanguage == sriModernUI.SYSTEM_LANGUAGE.CN)
                    {
                        MessageBoxDialog testDialog = new MessageBoxDialog("错误", "请先连接设备");
                        testDialog.ShowDialog();
                    }
                    else
                    {
                        MessageBoxDialog testDialog = new MessageBoxDialog("Error", "Please connect the device first");
                        testDialog.ShowDialog();
                    }
                }
            }
        }
        /// <summary>
        /// Mirrors UpdateXmlFile but starts CompareXmlThread with the 1-based slave index.
        /// </summary>
        private void CompareXmlFile(object o)
        {
            if (ConnectFlag == true)
            {
                int SelectIndex = 0;
                for (int i = 0; i < mSlavesList.Count; i++)
                {
                    if (mSlavesList[i] == SelectedSlave)
                    {
                        SelectIndex = i + 1;
                    }
                }
                if (SelectIndex > 0)
                {
                    StopTcpClient();
                    DisEnableReal();
                    Thread compareXmlThread = new Thread(CompareXmlThread);
                    compareXmlThread.IsBackground = true;
                    compareXmlThread.Start(SelectIndex);
                }
            }
            else
            {
                if (!mIsCommunicateTestFlag)
                {
                    if (mLanguageManager.mLanguage == sriModernUI.SYSTEM_LANGUAGE.CN)
                    {
                        MessageBoxDialog testDialog = new MessageBoxDialog("错误", "请先连接设备");
                        testDialog.ShowDialog();
                    }
                    else
                    {
                        MessageBoxDialog testDialog = new MessageBoxDialog("Error", "Please connect the device first");
                        testDialog.ShowDialog();
                    }
                }
            }
        }
        /// <summary>
        /// Only stores the chosen path; a cancelled dialog keeps the previous value.
        /// </summary>
        private void SelectXmlFile(object o)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter = "XML files (*.xml)|*.xml";
            openFileDialog.DefaultExt = ".xml";
            if (openFileDialog.ShowDialog() == true)
            {
                SelectedXmlFilePath = openFileDialog.FileName;
            }
        }
        /// <summary>
        /// Loads a file into SendText and keeps a recent-files list of at most six paths, saved to
        /// Config/FilePathList. A path not already listed is appended, the oldest entry is dropped
        /// when the list would hold seven, and the newest is selected. A path already listed is
        /// reloaded and selected in place, without reordering.
        /// </summary>
        private void OpenFile(object o)
        {
            string currentDirectory = Directory.GetCurrentDirectory();
            // 创建打开文件对话框
            Microsoft.Win32.OpenFileDialog saveFileDialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "CSV Files (*.csv)|*.csv|Text Files (*.txt)|*.txt",
                InitialDirectory = currentDirectory,
                Title = "select File",
                CheckFileExists = true,
                Multiselect = false,
            };

            // 显示打开文件对话框
            bool? result = saveFileDialog.ShowDialog();
            if (result == true)
            {
               string fileName = saveFileDialog.FileName;
                bool foundFile = false;
                int index = 0;
                // The comparison ignores case, and after a match index still holds the matching
                // position, which is used further down.
                for (index = 0; index < mOpenFileList.Count; index++)
                {
                    if (mOpenFileList[index].ToLower()== fileName.ToLower())
                    {
                        foundFile = true;
                        break;
                    }
                }
                if (!foundFile)
                {
                    // FilterIndex is 1-based and reflects the filter picked in the dialog, not the
                    // file's extension, so choosing the TXT filter skips CSV parsing even for a
                    // .csv file.
                    if (saveFileDialog.FilterIndex == 1)
                    {
                        try
                        {
                            if (ParseCsvFile(fileName))
                            {
                                SendText = "AT+DCPM=";
                                for (int i = 0; i < mFileChannelData.Count(); i++)
                                {
                                    SendText += "(";
                                    for (int j = 0; j < mFileChannelData[i].Values.Count(); j++)
                                    {
                                        SendText += mFileChannelData[i].Values[j].ToString("F6");
                                        if (j < mFileChannelData[i].Values.Count() - 1)
                                        {
                                            SendText += ",";
                                        }
                                    }
                                    SendText += ")";
                                    if (i <= mFileChannelData.Count() - 2)
                                    {
                                        SendText += ";";
                                    }
                                }
                            }
                            else
                            {
                                string content = File.ReadAllText(fileName);
                                SendText = content;
                            }

                            mOpenFileList.Add(fileName);
                            // For example, a list of six plus a new path becomes seven, and
                            // RemoveAt(0) drops the oldest, leaving six.
                            if (mOpenFileList.Count() > 6)
                            {
                                mOpenFileList.RemoveAt(0);
                            }
                            SelectOpenFile = mOpenFileList[mOpenFileList.Count() - 1];
                        }
                        catch (Exception ex)
                        {
                            if (mLanguageManager.mLanguage == sriModernUI.SYSTEM_LANGUAGE.CN)
                            {
                                MessageBoxDialog testDialog = new MessageBoxDialog("错误", $"打开文件失败: {ex.Message}");
                                testDialog.ShowDialog();
                            }
                            else
                            {
                                MessageBoxDialog testDialog = new MessageBoxDialog("Error", $"Openfile file failed: {ex.Message}");
                                testDialog.ShowDialog();
                            }

                        }
                    }
                    else
                    {
                        try
                        {
                            string content = File.ReadAllText(fileName);
                            SendText = content;
                            mOpenFileList.Add(fileName);
                            if (mOpenFileList.Count() > 6)
                            {
                                mOpenFileList.RemoveAt(0);
                            }
                            SelectOpenFile = mOpenFileList[mOpenFileList.Count() - 1];
                        }
                        catch (Exception ex)
                        {
                            if (mLanguageManager.mLanguage == sriModernUI.SYSTEM_LANGUAGE.CN)
                            {
                                MessageBoxDialog testDialog = new MessageBoxDialog("错误", $"打开文件失败: {ex.Message}");
                                testDialog.ShowDialog();
                            }
                            else
                            {
                                MessageBoxDialog testDialog = new MessageBoxDialog("Error", $"Openfile file failed: {ex.Message}");
                                testDialog.ShowDialog();
                            }

                        }
                    }
                }
                else
                {
                    try
                    {
                        // Reading first means an unreadable file throws before SendText or the
                        // selection change. Unlike a new file, a listed file is always tried as
                        // CSV whatever filter was chosen.
                        string content = File.ReadAllText(fileName);
                        if (ParseCsvFile(fileName))
                        {
                            SendText = "AT+DCPM=";
                            for (int i = 0; i < mFileChannelData.Count(); i++)
                            {
                                SendText += "(";
                                for (int j = 0; j < mFileChannelData[i].Values.Count(); j++)
                                {
                                    SendText += mFileChannelData[i].Values[j].ToString("F6");
                                    if (j < mFileChannelData[i].Values.Count() - 1)
                                    {
                                        SendText += ",";
                                    }
                                }
                                SendText += ")";
                                if (i <= mFileChannelData.Count() - 2)
                                {
                                    SendText += ";";
                                }
                            }
                        }
                        else
                        {
                            SendText = content;
                        }
                        SelectOpenFile = mOpenFileList[index];
                    }
                    catch (Exception ex)
                    {
                        if (mLanguageManager.mLanguage == sriModernUI.SYSTEM_LANGUAGE.CN)
                        {
                            MessageBoxDialog testDialog = new MessageBoxDialog("错误", $"打开文件失败: {ex.Message}");
                            testDialog.ShowDialog();
                        }
                        else
                        {
                            MessageBoxDialog testDialog = new MessageBoxDialog("Error", $"Openfile file failed: {ex.Message}");
                            testDialog.ShowDialog();
                        }
                    }
                }
                // Saved after every accepted dialog, even if loading failed, so the INI always
                // mirrors the current list.
                string str = "";
                for (int i=0; i<mOpenFileList.Count; i++)
                {
                    str += mOpenFileList[i];
                    if (i < mOpenFileList.Count - 1)
                    {
                        str += "/";
                    }
                }
                mIniParserHelper.WriteString("Config", "FilePathList", str);

            }
        }
        /// <summary>
        /// Writes the receive panel text to the chosen path. All three filter choices write the
        /// same text with File.WriteAllText, which overwrites any existing file and uses UTF-8
        /// without a BOM. Errors show a localized dialog.
        /// </summary>
        private void SaveShow(object o)
        {
            string str = Environment.CurrentDirectory + "\\Data";
            string defaultFileName = $"Save{DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss")}.txt";
            // 创建保存文件对话框
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "Text Files (*.txt)|*.txt|Hex Files (*.Hex)|*.Hex|All Files (*.*)|*.*",
                DefaultExt = "txt",
                InitialDirectory = str,
                Title = "Save As",
                FileName = defaultFileName, // 默认文件名
            };


            // 显示保存文件对话框
            bool? result = saveFileDialog.ShowDialog();
            if (result == true)
            {
                try
                {
                    switch (saveFileDialog.FilterIndex)
                    {
                        case 1:
                            // 保存为文本文件
                            File.WriteAllText(saveFileDialog.FileName, ReceiveText);
                            break;
                        case 2:
                            File.WriteAllText(saveFileDialog.FileName, ReceiveText);
                            break;
                        default:
                            File.WriteAllText(saveFileDialog.FileName, ReceiveText);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    if (mLanguageManager.mLanguage == sriModernUI.SYSTEM_LANGUAGE.CN)
                    {
                        MessageBoxDialog testDialog = new MessageBoxDialog("错误", $"保存文件失败: {ex.Message}");
                        testDialog.ShowDialog();
                    }
                    else
                    {
                        MessageBoxDialog testDialog = new MessageBoxDialog("Error", $"Save file failed: {ex.Message}");
                        testDialog.ShowDialog();
                    }

                }
            }
        }
        private void PauseShow(object o)
        {
            // Toggles mPauseFlag and sets the button caption to match the new state.
            if (mPauseFlag == true)
            {
                this.PauseShowText = "Pause Show";
                mPauseFlag = false;
            }
            else
            {
                mPauseFlag = true;
                this.PauseShowText = "Continue Show";
            }
            // Invoke runs OnSetMenuLanguage synchronously on the UI thread. If Application.Current
            // is null or is not a WPF Application, the call is skipped.
            Application? app = System.Windows.Application.Current as System.Windows.Application;
            app?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                OnSetMenuLanguage();
            }));
        }
        private void ClearReceive(object o)
        {
            ReceiveText = "";
        }
        /// <summary>
        /// Resets the send, receive and CRC-error counters; SendText is left as it is.
        /// </summary>
        private void ClearSend(object o) {
            ReceiveCount = 0;
            SendCount = 0;
            CrcErrorCount = 0;
        }
    }
}
