/*
 * Opens CAN channels on the USB-CAN(FD) adapter through the ZLGCAN bindings, runs the loops that
 * pull frames from an open channel, and runs the EEPROM update sequence with an external tool. The
 * Init_chn_* methods return a started channel handle or IntPtr.Zero. The receive loops take a
 * ThreadParams carrying that handle and run while the static isRunning flag is true. Depending on
 * mIsRealTime, the loops feed mDASModule, mCanAllDataQueue, or mDataItemQueue;
 * ReceiveThread_CANShow drains the last onto the UI thread. UpdateXmlThread writes, reads back and
 * compares a bin file, then restarts communication through ConnectOrStop.
 */
using sriModernUI;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Wpf.Ui.Demo.Simple.Common;
using Wpf.Ui.Demo.Simple.Models;
using Wpf.Ui.Demo.Simple.Views.Control;
using Wpf.Ui.Demo.Simple.Views.Pages;
using Path = System.IO.Path;
using System.Linq.Expressions;
using System.Xml.Serialization;

namespace Wpf.Ui.Demo.Simple.ViewModels
{
    public partial class RDPageViewModel : INotifyPropertyChanged
    {
        //打开open选择的CAN设备
        private IntPtr Init_chn_USBCANFD(IntPtr dev, int chn_idx)
        {
            // Maps SelectCanBaudRate to bits per second and writes that single rate as both the
            // arbitration and data-phase rate of channel chn_idx. It then turns the terminal
            // resistor on, initializes the channel as CAN FD type in normal mode, and starts it.
            // Each failing step returns IntPtr.Zero, so callers treat Zero as "channel not
            // opened"; success returns the started channel handle.
            IntPtr chnHandle = IntPtr.Zero;
            //设置波特率
            int baudRate = 1000000;
            // Any text not listed, including null, keeps the 1,000,000 default; "500kbps" becomes
            // 500000.
            switch (SelectCanBaudRate)
            {
                case "5Mbps":
                    baudRate = 5000000;
                    break;
                case "4Mbps":
                    baudRate = 4000000;
                    break;
                case "2Mbps":
                    baudRate = 2000000;
                    break;
                case "1Mbps":
                    baudRate = 1000000;
                    break;
                case "800kbps":
                    baudRate = 800000;
                    break;
                case "500kbps":
                    baudRate = 500000;
                    break;
                case "250kbps":
                    baudRate = 250000;
                    break;
                case "100kbps":
                    baudRate = 100000;
                    break;
                case "50kbps":
                    baudRate = 50000;
                    break;
                case "20kbps":
                    baudRate = 20000;
                    break;
                case "10kbps":
                    baudRate = 10000;
                    break;
                default:
                    break;
            }

            // Settings paths start with the channel index, so channel 1 gives
            // "1/canfd_abit_baud_rate".
            string path = string.Format("{0}/canfd_abit_baud_rate", chn_idx);
            ZLGCAN.ZCAN_ERR_CODE res = (ZLGCAN.ZCAN_ERR_CODE)ZLGCAN.ZCAN_SetValue(dev, path, baudRate.ToString());
            if (res != ZLGCAN.ZCAN_ERR_CODE.ZCAN_SUCCESS)
            {
                return IntPtr.Zero;
            }
            // The data phase gets the same value as the arbitration phase, so both run at
            // SelectCanBaudRate.
            path = string.Format("{0}/canfd_dbit_baud_rate", chn_idx);
            res = (ZLGCAN.ZCAN_ERR_CODE)ZLGCAN.ZCAN_SetValue(dev, path, baudRate.ToString());
            if (res != ZLGCAN.ZCAN_ERR_CODE.ZCAN_SUCCESS)
            {
                return IntPtr.Zero;
            }

            //设置终端电阻，默认开启
            path = string.Format("{0}/initenal_resistance", chn_idx);
            //0：关闭	1：开启
            string enable = "1";
            // This method always writes "1" here; nothing in it leaves the resistor off.
            res = (ZLGCAN.ZCAN_ERR_CODE)ZLGCAN.ZCAN_SetValue(dev, path, enable);
            if (res != ZLGCAN.ZCAN_ERR_CODE.ZCAN_SUCCESS)
            {
                return IntPtr.Zero;
            }

            {
                // Only can_type and canfd.mode are set. acc_code, acc_mask, the timing fields, brp
                // and filter stay zero in the marshalled struct.
                ZLGCAN.ZCAN_CHANNEL_INIT_CONFIG config = new ZLGCAN.ZCAN_CHANNEL_INIT_CONFIG();
                config.can_type = (uint)ZLGCAN.ZCAN_CANFD_TYPE.TYPE_CANFD;
                config.config.canfd.mode = (byte)ZLGCAN.ZCAN_CANFD_Work_Mode.WORK_MODE_NORMAL;
                // The 32-byte struct is copied to unmanaged memory for the call and freed as soon
                // as ZCAN_InitCAN returns.
                IntPtr pConfig = Marshal.AllocHGlobal(Marshal.SizeOf(config));
                Marshal.StructureToPtr(config, pConfig, true);
                chnHandle = ZLGCAN.ZCAN_InitCAN(dev, (uint)chn_idx, pConfig);
                Marshal.FreeHGlobal(pConfig);

                if (chnHandle == IntPtr.Zero)
                {
                    return IntPtr.Zero;
                }

                // A channel that initialized but failed to start is reported as Zero, the same as
                // an init failure.
                if (ZLGCAN.ZCAN_StartCAN(chnHandle) != (uint)ZLGCAN.ZCAN_ERR_CODE.ZCAN_SUCCESS)
                {
                    return IntPtr.Zero;
                }
            }

            return chnHandle;
        }

        //打开open选择的CANFD设备
        private IntPtr Init_chnFd_USBCANFD(IntPtr dev, int chn_idx)
        {
            // Follows the same sequence as Init_chn_USBCANFD, but the arbitration rate comes from
            // SelectCanFDNominalBaudRate and the data-phase rate from SelectCanFDataBaudRate. Each
            // defaults to 1,000,000 for unlisted text. With "500kbps" and "2Mbps", channel 0 gets
            // "0/canfd_abit_baud_rate"=500000 and "0/canfd_dbit_baud_rate"=2000000.
            IntPtr chnHandle = IntPtr.Zero;
            //设置波特率
            int canFDbaudRate = 1000000;
            switch (SelectCanFDNominalBaudRate)
            {
                case "5Mbps":
                    canFDbaudRate = 5000000;
                    break;
                case "4Mbps":
                    canFDbaudRate = 4000000;
                    break;
                case "2Mbps":
                    canFDbaudRate = 2000000;
                    break;
                case "1Mbps":
                    canFDbaudRate = 1000000;
                    break;
                case "800kbps":
                    canFDbaudRate = 800000;
                    break;
                case "500kbps":
                    canFDbaudRate = 500000;
                    break;
                case "250kbps":
                    canFDbaudRate = 250000;
                    break;
                case "100kbps":
                    canFDbaudRate = 100000;
                    break;
                case "50kbps":
                    canFDbaudRate = 50000;
                    break;
                case "20kbps":
                    canFDbaudRate = 20000;
                    break;
                case "10kbps":
                    canFDbaudRate = 10000;
                    break;
                default:
                    break;
            }
            // A separate lookup for the data phase; its largest entry, 5,000,000, stays below the
            // 8,000,000 limit noted below.
            int canFDdataBaudRate = 1000000;
            switch (SelectCanFDataBaudRate)
            {
                case "5Mbps":
                    canFDdataBaudRate = 5000000;
                    break;
                case "4Mbps":
                    canFDdataBaudRate = 4000000;
                    break;
                case "2Mbps":
                    canFDdataBaudRate = 2000000;
                    break;
                case "1Mbps":
                    canFDdataBaudRate = 1000000;
                    break;
                case "800kbps":
                    canFDdataBaudRate = 800000;
                    break;
                case "500kbps":
                    canFDdataBaudRate = 500000;
                    break;
                case "250kbps":
                    canFDdataBaudRate = 250000;
                    break;
                case "100kbps":
                    canFDdataBaudRate = 100000;
                    break;
                case "50kbps":
                    canFDdataBaudRate = 50000;
                    break;
                case "20kbps":
                    canFDdataBaudRate = 20000;
                    break;
                case "10kbps":
                    canFDdataBaudRate = 10000;
                    break;
                default:
                    break;
            }
            //设置仲裁域波特率
            string path = string.Format("{0}/canfd_abit_baud_rate", chn_idx);
            ZLGCAN.ZCAN_ERR_CODE res = (ZLGCAN.ZCAN_ERR_CODE)ZLGCAN.ZCAN_SetValue(dev, path, canFDbaudRate.ToString());
            if (res != ZLGCAN.ZCAN_ERR_CODE.ZCAN_SUCCESS)
            {
                return IntPtr.Zero;
            }

            //设置数据域波特率，canfd_dbit_baud_rate值最大为8000000。
            path = string.Format("{0}/canfd_dbit_baud_rate", chn_idx);
            res = (ZLGCAN.ZCAN_ERR_CODE)ZLGCAN.ZCAN_SetValue(dev, path, canFDdataBaudRate.ToString());
            if (res != ZLGCAN.ZCAN_ERR_CODE.ZCAN_SUCCESS)
            {
                return IntPtr.Zero;
            }

            //设置终端电阻，默认开启
            path = string.Format("{0}/initenal_resistance", chn_idx);
            //0：关闭	1：开启
            string enable = "1";
            res = (ZLGCAN.ZCAN_ERR_CODE)ZLGCAN.ZCAN_SetValue(dev, path, enable);
            if (res != ZLGCAN.ZCAN_ERR_CODE.ZCAN_SUCCESS)
            {
                return IntPtr.Zero;
            }

            {
                // The channel config matches the CAN path above: TYPE_CANFD in normal mode, with
                // every other field zero.
                ZLGCAN.ZCAN_CHANNEL_INIT_CONFIG config = new ZLGCAN.ZCAN_CHANNEL_INIT_CONFIG();
                config.can_type = (uint)ZLGCAN.ZCAN_CANFD_TYPE.TYPE_CANFD;
                config.config.canfd.mode = (byte)ZLGCAN.ZCAN_CANFD_Work_Mode.WORK_MODE_NORMAL;
                IntPtr pConfig = Marshal.AllocHGlobal(Marshal.SizeOf(config));
                Marshal.StructureToPtr(config, pConfig, true);
                chnHandle = ZLGCAN.ZCAN_InitCAN(dev, (uint)chn_idx, pConfig);
                Marshal.FreeHGlobal(pConfig);

                if (chnHandle == IntPtr.Zero)
                {
                    return IntPtr.Zero;
                }

                if (ZLGCAN.ZCAN_StartCAN(chnHandle) != (uint)ZLGCAN.ZCAN_ERR_CODE.ZCAN_SUCCESS)
                {
                    return IntPtr.Zero;
                }
            }

            return chnHandle;
        }

        //打开open选择的CAN设备
        private IntPtr Init_chn_USBCAN_E_U(IntPtr dev, int chn_idx)
        {
            // Classic CAN setup: one "{chn}/baud_rate" setting taken from SelectCanBaudRate, no
            // terminal-resistor setting, then init as TYPE_CAN and start. Returns the started
            // channel handle, or IntPtr.Zero when any step fails.
            IntPtr chnHandle = IntPtr.Zero;

            //设置波特率
            int baudRate = 1000000;
            switch (SelectCanBaudRate)
            {
                case "5Mbps":
                    baudRate = 5000000;
                    break;
                case "4Mbps":
                    baudRate = 4000000;
                    break;
                case "2Mbps":
                    baudRate = 2000000;
                    break;
                case "1Mbps":
                    baudRate = 1000000;
                    break;
                case "800kbps":
                    baudRate = 800000;
                    break;
                case "500kbps":
                    baudRate = 500000;
                    break;
                case "250kbps":
                    baudRate = 250000;
                    break;
                case "100kbps":
                    baudRate = 100000;
                    break;
                case "50kbps":
                    baudRate = 50000;
                    break;
                case "20kbps":
                    baudRate = 20000;
                    break;
                case "10kbps":
                    baudRate = 10000;
                    break;
                default:
                    break;
            }

            // Uses the single baud_rate key rather than the separate arbitration and data keys of
            // the FD paths.
            string path = string.Format("{0}/baud_rate", chn_idx);
            ZLGCAN.ZCAN_ERR_CODE res = (ZLGCAN.ZCAN_ERR_CODE)ZLGCAN.ZCAN_SetValue(dev, path, baudRate.ToString());
            if (res != ZLGCAN.ZCAN_ERR_CODE.ZCAN_SUCCESS)
            {
                return IntPtr.Zero;
            }
            
            {
                ZLGCAN.ZCAN_CHANNEL_INIT_CONFIG config = new ZLGCAN.ZCAN_CHANNEL_INIT_CONFIG();
                // Fields are written through the union's can member, so mode lands at offset 15 of
                // the union. acc_code is 0 and acc_mask is 0x1FFFFFFF, the width of a 29-bit
                // identifier.
                config.can_type = (uint)ZLGCAN.ZCAN_CANFD_TYPE.TYPE_CAN;
                config.config.can.mode = (byte)ZLGCAN.ZCAN_CANFD_Work_Mode.WORK_MODE_NORMAL;
                config.config.can.acc_code = 0;
                config.config.can.acc_mask = 0x1FFFFFFF;
                IntPtr pConfig = Marshal.AllocHGlobal(Marshal.SizeOf(config));
                Marshal.StructureToPtr(config, pConfig, true);
                chnHandle = ZLGCAN.ZCAN_InitCAN(dev, (uint)chn_idx, pConfig);
                Marshal.FreeHGlobal(pConfig);

                if (chnHandle == IntPtr.Zero)
                {
                    return IntPtr.Zero;
                }

                if (ZLGCAN.ZCAN_StartCAN(chnHandle) != (uint)ZLGCAN.ZCAN_ERR_CODE.ZCAN_SUCCESS)
                {
                    return IntPtr.Zero;
                }
            }
            
            return chnHandle;
        }



        /// <summary>
        /// Consumes mDataItemQueue. Each dequeued payload goes to the UI thread through a blocking
        /// Dispatcher.Invoke, so this loop waits until the UI has handled it before taking the
        /// next. ReceiveCount grows by the byte count even while mPauseFlag is set; display text is
        /// appended only when not paused. Runs until isRunning is cleared, sleeping 1 ms whenever
        /// the queue is empty.
        /// </summary>
        private void ReceiveThread_CANShow()
        {
            while (RDPageViewModel.isRunning)
            {
                if (!mDataItemQueue.IsEmpty)
                {
                    byte[]? data;
                    // TryDequeue can still fail after the IsEmpty check if another consumer took
                    // the item; that case also sleeps 1 ms.
                    bool result = mDataItemQueue.TryDequeue(out data);
                    if (result)
                    {
                        // When Application.Current is null, the null-conditional skips the call
                        // and the payload is dropped.
                        System.Windows.Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                            this.ReceiveCount += data.Length;
                            if (!mPauseFlag)
                            {
                                string Rxtext = "";
                                if (IsHexReceive)
                                {
                                    // Convert.ToHexString gives uppercase digits with no
                                    // separators. The loop puts a space between byte pairs and one
                                    // after the last, so {0x0A, 0xFF} shows as "0A FF " and
                                    // consecutive payloads stay apart.
                                    string hex_str = Convert.ToHexString(data);
                                    StringBuilder str = new StringBuilder();
                                    for (int i = 0; i < hex_str.Length; i += 2)
                                    {
                                        if (i > 0)
                                        {
                                            str.Append(' ');
                                        }
                                        int remainingLength = hex_str.Length - i;
                                        int lengthToUse = Math.Min(2, remainingLength);
                                        str.Append(hex_str.Substring(i, lengthToUse));
                                    }
                                    str.Append(' ');
                                    Rxtext = str.ToString();
                                }
                                else
                                {
                                    // On .NET, the "GBK" code page is available only after
                                    // CodePagesEncodingProvider has been registered; otherwise
                                    // GetEncoding throws.
                                    Rxtext = System.Text.Encoding.GetEncoding("GBK").GetString(data);
                                }

                                this.ReceiveText += Rxtext;
                            }
                            // DataReceived subscribers get every payload as GBK text, whether the
                            // display is paused or in hex mode.
                            string str_output = System.Text.Encoding.GetEncoding("GBK").GetString(data);
                            this.DataReceived?.Invoke(this, str_output);
                        }));


                    }
                    else
                    {
                        Thread.Sleep(1);
                    }
                }
                else
                {
                    Thread.Sleep(1);
                }
            }
        }

        /// <summary>
        /// Classic-frame receive loop. While isRunning is true, it polls the pending count for
        /// ptr.type and reads up to 100 ZCAN_Receive_Data records into one unmanaged buffer. It
        /// skips frames flagged as transmitted and copies each other payload into a new byte array.
        /// In real-time mode payloads go to mDASModule.EnqueueData; otherwise they pass the
        /// optional "OK" check and go to mDataItemQueue for ReceiveThread_CANShow. The buffer is
        /// freed when the loop ends.
        /// </summary>
        private void ReceiveThread_CANFD(object obj)
        {
            ThreadParams ptr = (ThreadParams)obj;
            ZLGCAN.ZCAN_Receive_Data can_data = new ZLGCAN.ZCAN_Receive_Data();
            // 100 records of 24 bytes make a 2400-byte buffer, matching the count of 100 passed to
            // ZCAN_Receive.
            IntPtr pReceive = Marshal.AllocHGlobal(Marshal.SizeOf(can_data) * 100);

            while (RDPageViewModel.isRunning)
            {
                int res = (int)ZLGCAN.ZCAN_GetReceiveNum(ptr.chnHandle, ptr.type);
                if (res > 0)
                {
                    // Asks for at most 100 records; num is how many were actually copied into the
                    // buffer.
                    UInt32 num = ZLGCAN.ZCAN_Receive(ptr.chnHandle, pReceive, (uint)100, -1);
                    if (num > 0)
                    {
                        for (int i = 0; i < num; ++i)
                        {
                            // Record i starts i × 24 bytes from the buffer start, and only the num
                            // records reported are read.
                            can_data = (ZLGCAN.ZCAN_Receive_Data)
                                         Marshal.PtrToStructure(pReceive + i * Marshal.SizeOf(typeof(ZLGCAN.ZCAN_Receive_Data))
                                                                    , typeof(ZLGCAN.ZCAN_Receive_Data));
                            // Frames with the FRAME_STATUS_TX bit (0x20) in __pad are only logged
                            // as "Tx " on the console and never reach a queue.
                            if ((can_data.frame.__pad & (byte)ZLGCAN.ZCAN_FRAME_STATUS.FRAME_STATUS_TX) == (byte)ZLGCAN.ZCAN_FRAME_STATUS.FRAME_STATUS_TX)
                            {
                                System.Console.Write("Tx ");
                            }
                            else
                            {
                                // can_dlc is the copy count, so it must not exceed the 8 bytes
                                // held in frame.data; a DLC of 3 yields a 3-byte array.
                                byte[] data = new byte[can_data.frame.can_dlc];
                                for (int j = 0; j < can_data.frame.can_dlc; ++j)
                                {
                                    data[j] = can_data.frame.data[j];
                                }
                                // mIsRealTime is read per frame, so switching modes takes effect
                                // in the middle of a batch.
                                if (mIsRealTime)
                                {
                                    mDASModule.EnqueueData(data);
                                }
                                else
                                {
                                    // Text accumulates across frames, so "OK" split as "O" in one
                                    // frame and "K" in the next is still found. Once matched,
                                    // mReceviceOKflag is set and checking stops until mCheckflag
                                    // is set again.
                                    if(mCheckflag)
                                    {
                                        // 添加接收到的数据
                                        mLastReceviceStr += System.Text.Encoding.GetEncoding("GBK").GetString(data);
                                        // 检查是否包含"OK"
                                        if (mLastReceviceStr.Contains("OK"))
                                        {
                                            mReceviceOKflag = true;
                                            mCheckflag = false;
                                        }
                                    }
                                    // The payload is queued for display whether or not the OK
                                    // check ran.
                                    mDataItemQueue.Enqueue(data);

                                }
                                    
                            }
                        }
                    }
                    else
                    {
                        // If the pending count was positive but no records came back, the loop
                        // sleeps 1 ms before polling again.
                        Thread.Sleep(1);
                    }
                }
                else
                {
                    Thread.Sleep(1);
                }
            }
            Marshal.FreeHGlobal(pReceive);
        }

        /// <summary>
        /// CAN FD counterpart of ReceiveThread_CANFD. It always queries the TYPE_CANFD pending
        /// count, whatever ptr.type holds, and reads up to 200 ZCAN_ReceiveFD_Data records. It
        /// takes the TX bit from flags and copies len payload bytes, up to the 64-byte data array.
        /// Routing to mDASModule, or through the OK check to mDataItemQueue, is the same.
        /// Exceptions from a receive pass are written to the console and the loop keeps polling.
        /// </summary>
        private void ReceiveThread_CANFD_FD(object obj)
        {
            ThreadParams ptr = (ThreadParams)obj;
            ZLGCAN.ZCAN_ReceiveFD_Data canfd_data = new ZLGCAN.ZCAN_ReceiveFD_Data();
            // 200 records of 80 bytes make a 16000-byte buffer, matching the count of 200 passed
            // to ZCAN_ReceiveFD.
            IntPtr pReceive = Marshal.AllocHGlobal(Marshal.SizeOf(canfd_data) * 200);

            while (RDPageViewModel.isRunning)
            {
                uint type = (uint)ZLGCAN.ZCAN_CANFD_TYPE.TYPE_CANFD;
                int res = (int)ZLGCAN.ZCAN_GetReceiveNum(ptr.chnHandle, type);
                if (res > 0)
                {
                    try
                    {
                        UInt32 num = ZLGCAN.ZCAN_ReceiveFD(ptr.chnHandle, pReceive, (uint)200, -1);
                        if (num > 0)
                        {
                            for (int i = 0; i < num; ++i)
                            {
                                canfd_data = (ZLGCAN.ZCAN_ReceiveFD_Data)
                                             Marshal.PtrToStructure(pReceive + i * Marshal.SizeOf(typeof(ZLGCAN.ZCAN_ReceiveFD_Data))
                                                                        , typeof(ZLGCAN.ZCAN_ReceiveFD_Data));
                                if ((canfd_data.frame.flags & (byte)ZLGCAN.ZCAN_FRAME_STATUS.FRAME_STATUS_TX) == (byte)ZLGCAN.ZCAN_FRAME_STATUS.FRAME_STATUS_TX)
                                {
                                    System.Console.Write("Tx ");
                                }
                                else
                                {
                                    byte[] data = new byte[canfd_data.frame.len];
                                    for (int j = 0; j < canfd_data.frame.len; ++j)
                                    {
                                        data[j] = canfd_data.frame.data[j];
                                    }
                                    if (mIsRealTime)
                                    {
                                        mDASModule.EnqueueData(data);
                                    }
                                    else
                                    {
                                        if (mCheckflag)
                                        {
                                            // 添加接收到的数据
                                            mLastReceviceStr += System.Text.Encoding.GetEncoding("GBK").GetString(data);
                                            // 检查是否包含"OK"
                                            if (mLastReceviceStr.Contains("OK"))
                                            {
                                                mReceviceOKflag = true;
                                                mCheckflag = false;
                                            }
                                        }
                                        mDataItemQueue.Enqueue(data);
                                    }
                                }
                            }
                        }
                        else
                        {
                            Thread.Sleep(1);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The buffer stays allocated across a caught exception and is reused on
                        // the next pass.
                        Console.WriteLine(ex.Message);
                    }
                }
                else
                {
                    Thread.Sleep(1);
                }
            }
            Marshal.FreeHGlobal(pReceive);
        }


        //实时数据接收
        private void ReceiveThread(object obj)
        {
            // Real-time decoder for classic frames. It builds one CanAllData from three 8-byte
            // frames whose 29-bit ids equal mFxFyDataId, mFzMxDataId and mMyMzDataId, and enqueues
            // it to mCanAllDataQueue once all three have arrived, in any order. A repeated id
            // before the group completes overwrites the earlier pair. Frames with other ids or
            // lengths are dropped, and when mIsRealTime is false every frame is read and discarded
            // here.
            ThreadParams ptr = (ThreadParams)obj;
            ZLGCAN.ZCAN_Receive_Data can_data = new ZLGCAN.ZCAN_Receive_Data();
            ZLGCAN.ZCAN_ReceiveFD_Data canfd_data = new ZLGCAN.ZCAN_ReceiveFD_Data();
            // 2400 bytes, enough for 100 ZCAN_Receive_Data records of 24 bytes.
            IntPtr pReceive = Marshal.AllocHGlobal(Marshal.SizeOf(can_data) * 100);

            //一帧数据
            CanAllData canData = new CanAllData();
            // Records that mClearCanDataFlag was already seen. A partial group is then discarded
            // once when the flag turns on, not on every pass while it stays on, and clearing the
            // flag arms the reset again.
            bool clearcandataflag = false;
            while (RDPageViewModel.isRunning)
            {
                if (mClearCanDataFlag)
                {
                    
                    if (!clearcandataflag)
                    {
                        clearcandataflag = true;
                        canData = new CanAllData();
                    }
                }
                else
                {
                    clearcandataflag = false;
                }
                int res = (int)ZLGCAN.ZCAN_GetReceiveNum(ptr.chnHandle, ptr.type);
                if (res > 0)
                {
                    UInt32 num = ZLGCAN.ZCAN_Receive(ptr.chnHandle, pReceive, (uint)100, -1);
                    if (num > 0)
                    {
                        for (int i = 0; i < num; ++i)
                        {
                            can_data = (ZLGCAN.ZCAN_Receive_Data)
                                              Marshal.PtrToStructure(pReceive + i * Marshal.SizeOf(typeof(ZLGCAN.ZCAN_Receive_Data))
                                                                          , typeof(ZLGCAN.ZCAN_Receive_Data));
                            if ((can_data.frame.__pad & (byte)ZLGCAN.ZCAN_FRAME_STATUS.FRAME_STATUS_TX) == (byte)ZLGCAN.ZCAN_FRAME_STATUS.FRAME_STATUS_TX)
                            {
                                System.Console.Write("Tx ");
                            }
                            else if (mIsRealTime)
                            {
                                // Frames of any other length are ignored, because two 4-byte
                                // floats need exactly 8 bytes.
                                if (can_data.frame.can_dlc == 8)
                                {
                                    CanData tmp = new CanData();
                                    // Each frame carries two floats, bytes 0–3 and bytes 4–7, in
                                    // the machine's byte order. On little-endian Windows, bytes 00
                                    // 00 80 3F read as 1.0.
                                    tmp.value1 = BitConverter.ToSingle(can_data.frame.data, 0);
                                    tmp.value2 = BitConverter.ToSingle(can_data.frame.data, 4);

                                    // The mask keeps the low 29 bits of can_id, so anything in the
                                    // top three bits does not affect the id match.
                                    if ((can_data.frame.can_id & 0x1FFFFFFF) == mFxFyDataId)//fxfy是整车模型的输出数据,CanAllData的时候fxfy肯定是完整的
                                    {
                                        canData.fxfyvalue = tmp;
                                        canData.hasfxfyvalue = true;
                                        //先入队才能收到新的数据来覆盖,若与下一个判断无相关逻辑，直接赋值，重新new对象
                                        if (canData.hasfxfyvalue && canData.hasfzmxvalue && canData.hasmymzvalue)
                                        {
                                            // Whichever of the three ids arrives last completes
                                            // the group; with FzMx, then MyMz, then FxFy, the FxFy
                                            // frame enqueues it. A fresh CanAllData follows, so
                                            // the queued instance is not written to again.
                                            mCanAllDataQueue.Enqueue(canData);
                                            canData = new CanAllData();
                                        }
                                    }
                                    else if ((can_data.frame.can_id & 0x1FFFFFFF) == mFzMxDataId)
                                    {
                                        if ((can_data.frame.can_id & 0x1FFFFFFF) == mFzMxDataId)//FzMx是实时插值的输出数据，每两ms输出来一个FzMx数据，再加上时间、Ft、Fx、Fy、Fz、My、Mz形成一个group.
                                        {
                                            canData.fzmxvalue = tmp;
                                            canData.hasfzmxvalue = true;
                                            //先入队才能收到新的数据来覆盖,若与下一个判断无相关逻辑，直接赋值，重新new对象
                                            if (canData.hasfxfyvalue && canData.hasfzmxvalue && canData.hasmymzvalue)
                                            {
                                                mCanAllDataQueue.Enqueue(canData);
                                                canData = new CanAllData();
                                            }
                                        }
                                    }
                                    else if ((can_data.frame.can_id & 0x1FFFFFFF) == mMyMzDataId)
                                    {
                                        if ((can_data.frame.can_id & 0x1FFFFFFF) == mMyMzDataId)//MyMz是实时插值的输出数据，每两ms输出来一个MyMz数据，再加上时间、Ft、Fx、Fy、Fz、Mx形成一个group。
                                        {
                                            canData.mymzvalue = tmp;
                                            canData.hasmymzvalue = true;
                                            //先入队才能收到新的数据来覆盖,若与下一个判断无相关逻辑，直接赋值，重新new对象
                                            if (canData.hasfxfyvalue && canData.hasfzmxvalue && canData.hasmymzvalue)
                                            {
                                                mCanAllDataQueue.Enqueue(canData);
                                                canData = new CanAllData();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        Thread.Sleep(1);
                    }
                }
                else
                {
                    Thread.Sleep(1);
                }
            }

            Marshal.FreeHGlobal(pReceive);
        }

        /// <summary>
        /// Uses the same grouping as ReceiveThread, but reads ZCAN_ReceiveFD_Data records (100 × 80
        /// = 8000 bytes) using the pending count for ptr.type. It tests the TX bit in flags and
        /// accepts only frames whose len is exactly 8, so longer FD payloads are dropped.
        /// </summary>
        private void ReceiveThread_FD(object obj)
        {
            ThreadParams ptr = (ThreadParams)obj;
            ZLGCAN.ZCAN_ReceiveFD_Data canfd_data = new ZLGCAN.ZCAN_ReceiveFD_Data();
            IntPtr pReceive = Marshal.AllocHGlobal(Marshal.SizeOf(canfd_data) * 100);

            //一帧数据
            CanAllData canData = new CanAllData();
            bool clearcandataflag = false;
            while (RDPageViewModel.isRunning)
            {
                if (mClearCanDataFlag)
                {
                    if (!clearcandataflag)
                    {
                        clearcandataflag = true;
                        canData = new CanAllData();
                    }
                }
                else
                {
                    clearcandataflag = false;
                }
                int res = (int)ZLGCAN.ZCAN_GetReceiveNum(ptr.chnHandle, ptr.type);
                if (res > 0)
                {
                    UInt32 num = ZLGCAN.ZCAN_ReceiveFD(ptr.chnHandle, pReceive, (uint)100, -1);
                    if (num > 0)
                    {
                        for (int i = 0; i < num; ++i)
                        {
                            canfd_data = (ZLGCAN.ZCAN_ReceiveFD_Data)
                                              Marshal.PtrToStructure(pReceive + i * Marshal.SizeOf(typeof(ZLGCAN.ZCAN_ReceiveFD_Data))
                                                                          , typeof(ZLGCAN.ZCAN_ReceiveFD_Data));
                            if ((canfd_data.frame.flags & (byte)ZLGCAN.ZCAN_FRAME_STATUS.FRAME_STATUS_TX) == (byte)ZLGCAN.ZCAN_FRAME_STATUS.FRAME_STATUS_TX)
                            {
                                System.Console.Write("Tx ");
                            }
                            else if (mIsRealTime)
                            {
                                if (canfd_data.frame.len == 8)
                                {
                                    CanData tmp = new CanData();
                                    tmp.value1 = BitConverter.ToSingle(canfd_data.frame.data, 0);
                                    tmp.value2 = BitConverter.ToSingle(canfd_data.frame.data, 4);

                                    if ((canfd_data.frame.can_id & 0x1FFFFFFF) == mFxFyDataId)//fxfy是整车模型的输出数据,CanAllData的时候fxfy肯定是完整的
                                    {
                                        canData.fxfyvalue = tmp;
                                        canData.hasfxfyvalue = true;
                                        //先入队才能收到新的数据来覆盖,若与下一个判断无相关逻辑，直接赋值，重新new对象
                                        if (canData.hasfxfyvalue && canData.hasfzmxvalue && canData.hasmymzvalue)
                                        {
                                           mCanAllDataQueue.Enqueue(canData);
                                            canData = new CanAllData();
                                        }
                                    }
                                    else if ((canfd_data.frame.can_id & 0x1FFFFFFF) == mFzMxDataId)
                                    {
                                        if ((canfd_data.frame.can_id & 0x1FFFFFFF) == mFzMxDataId)//FzMx是实时插值的输出数据，每两ms输出来一个FzMx数据，再加上时间、Ft、Fx、Fy、Fz、My、Mz形成一个group.
                                        {
                                            canData.fzmxvalue = tmp;
                                            canData.hasfzmxvalue = true;
                                            //先入队才能收到新的数据来覆盖,若与下一个判断无相关逻辑，直接赋值，重新new对象
                                            if (canData.hasfxfyvalue && canData.hasfzmxvalue && canData.hasmymzvalue)
                                            {
                                                mCanAllDataQueue.Enqueue(canData);
                                                canData = new CanAllData();
                                            }
                                        }
                                    }
                                    else if ((canfd_data.frame.can_id & 0x1FFFFFFF) == mMyMzDataId)
                                    {
                                        if ((canfd_data.frame.can_id & 0x1FFFFFFF) == mMyMzDataId)//MyMz是实时插值的输出数据，每两ms输出来一个MyMz数据，再加上时间、Ft、Fx、Fy、Fz、Mx形成一个group。
                                        {
                                            canData.mymzvalue = tmp;
                                            canData.hasmymzvalue = true;
                                            //先入队才能收到新的数据来覆盖,若与下一个判断无相关逻辑，直接赋值，重新new对象
                                            if (canData.hasfxfyvalue && canData.hasfzmxvalue && canData.hasmymzvalue)
                                            {
                                                mCanAllDataQueue.Enqueue(canData);
                                                canData = new CanAllData();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        Thread.Sleep(1);
                    }
                }
                else
                {
                    Thread.Sleep(1);
                }
            }
            Marshal.FreeHGlobal(pReceive);
        }




        /// <summary>
        /// Worker for the EEPROM update. The channel index arrives as obj and must be above 0,
        /// otherwise nothing happens. It writes the selected bin through eepromtool.exe with -w,
        /// waits for the tool to exit, reads the EEPROM back into readOut.bin with -r, and compares
        /// the two files. eeprom.txt appearing after a run is taken as that run having worked.
        /// Every outcome shows a dialog on the UI thread and calls ConnectOrStop twice; failures
        /// call EnableReal first.
        /// </summary>
        private void UpdateXmlThread(object obj)
        {
            // 等待用户关闭页面，否则会出现异常弹窗
            Thread.Sleep(30);

            // The value is unboxed as int, so any other argument type throws here.
            int selectedchnIndex = (int)obj;
            if (selectedchnIndex > 0)
            {
                string binFileName = SelectXmlBin.FilePath;
                // readOut.bin is deleted first, so a read-back from an earlier run cannot pass the
                // comparison.
                string outFileName = AppDomain.CurrentDomain.BaseDirectory + "readOut.bin";
                if (File.Exists(outFileName))
                {
                    File.Delete(outFileName);
                }
                // Checks run in order: bin file, then eepromtool.exe, then the write log, then the
                // read log and the read-back file. Each absent piece ends in its own message.
                if (File.Exists(binFileName))
                {
                    string toolFilename = AppDomain.CurrentDomain.BaseDirectory + "eepromtool.exe";
                    if (File.Exists(toolFilename))
                    {
                        string strLogFilename = AppDomain.CurrentDomain.BaseDirectory + "eeprom.txt";
                        // Deleting eeprom.txt before the write means any copy found afterwards
                        // came from this run.
                        if (File.Exists(strLogFilename))
                        {
                            File.Delete(strLogFilename);
                        }
                        ProcessStartInfo psi = new ProcessStartInfo
                        {
                            FileName = toolFilename,
                            CreateNoWindow = true, // Hide the window
                            WindowStyle = ProcessWindowStyle.Hidden // Hide the window style
                        };
                        // Arguments are the network-card entry from mnetCardsMap, the channel
                        // index, -w, and the quoted bin path. Channel 2 with a.bin gives <card> 2
                        // -w "a.bin", and the quotes keep paths with spaces whole.
                        psi.Arguments = mnetCardsMap[SelectedNetworkCard] + " " + selectedchnIndex.ToString() + " " + "-w" + " " + "\"" + binFileName + "\"";
                        using Process process = new Process
                        {
                            StartInfo = psi
                        };
                        // The Process object only starts the tool; the name poll below detects
                        // completion.
                        process.Start();
                        // Waits until no process named eepromtool remains, checking every 1 ms, so
                        // any other eepromtool instance also holds this wait. The handles are
                        // disposed at once because only the count matters. If ConnectFlag goes
                        // false, KillProcessByName("eepromtool") runs and the thread returns
                        // without a dialog.
                        while (true)
                        {
                            if (!ConnectFlag)
                            {
                                KillProcessByName("eepromtool");
                                return;
                            }
                            // 获取所有名称为 eepromtool 的进程
                            Process[] processes = Process.GetProcessesByName("eepromtool");
                            foreach (Process p in processes) p.Dispose();
                            // 判断是否存在该进程
                            if (processes.Length == 0)
                            {
                                break;
                            }
                            Thread.Sleep(1);
                        }
                        
                        if (File.Exists(strLogFilename))
                        {
                            // The write step's log is removed before the read step, so an
                            // eeprom.txt found later belongs to the read.
                            Thread.Sleep(10);
                            File.Delete(strLogFilename);

                            ProcessStartInfo psi2 = new ProcessStartInfo
                            {
                                FileName = toolFilename,
                                CreateNoWindow = true, // Hide the window
                                WindowStyle = ProcessWindowStyle.Hidden // Hide the window style
                            };
                            // The read-back uses the same card and channel, with -r and the
                            // readOut.bin path.
                            psi2.Arguments = mnetCardsMap[SelectedNetworkCard] + " " + selectedchnIndex.ToString() + " " + "-r" + " " + "\"" + outFileName + "\"";
                            using Process process2 = new Process
                            {
                                StartInfo = psi2
                            };
                            process2.Start();
                            while (true)
                            {
                                if (!ConnectFlag)
                                {
                                    KillProcessByName("eepromtool");
                                    return;
                                }
                                // 获取所有名称为 eepromtool 的进程
                                Process[] processes2 = Process.GetProcessesByName("eepromtool");
                                foreach (Process p in processes2) p.Dispose();
                                // 判断是否存在该进程
                                if (processes2.Length == 0)
                                {
                                    break;
                                }
                                Thread.Sleep(1);
                            }
                            if (File.Exists(strLogFilename))
                            {
                                if (File.Exists(outFileName))
                                {
                                    // Only a result of -1 from FindFirstDifference counts as a
                                    // successful update.
                                    if (FindFirstDifference(binFileName, outFileName) == -1)
                                    {
                                        System.Windows.Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {

                                            // FollowSystem shows the Chinese text; any other
                                            // language setting shows English.
                                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.FollowSystem)
                                            {
                                                new MessageBoxDialog("提示", "更新成功").ShowDialog();
                                            }
                                            else
                                            {
                                                new MessageBoxDialog("Tip", "Update successful").ShowDialog();
                                            }

                                            // 配置成功后，需要停止工作，在自动开启一次通讯
                                            ConnectOrStop(null);
                                            // Stop then restart. The 200 ms pause runs inside the
                                            // dispatcher callback, on the UI thread.
                                            Thread.Sleep(200);
                                            ConnectOrStop(null);
                                        }));
                                    }
                                    else
                                    {
                                        System.Windows.Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {

                                            EnableReal();

                                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.FollowSystem)
                                            {
                                                new MessageBoxDialog("错误", "更新失败，bin比对不成功").ShowDialog();
                                            }
                                            else
                                            {
                                                new MessageBoxDialog("Error", "Update failed, Bin comparison failed").ShowDialog();
                                            }

                                            // 需要停止工作，在自动开启一次通讯
                                            ConnectOrStop(null);
                                            Thread.Sleep(200);
                                            ConnectOrStop(null);
                                        }));
                                    }
                                }
                                else
                                {
                                    System.Windows.Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {

                                        // The read step logged but readOut.bin does not exist;
                                        // this is reported as a bin comparison failure.
                                        EnableReal();

                                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.FollowSystem)
                                        {
                                            new MessageBoxDialog("错误", "更新失败，bin比对不成功").ShowDialog();
                                        }
                                        else
                                        {
                                            new MessageBoxDialog("Error", "Update failed, Bin comparison failed").ShowDialog();
                                        }

                                        // 需要停止工作，在自动开启一次通讯
                                        ConnectOrStop(null);
                                        Thread.Sleep(200);
                                        ConnectOrStop(null);
                                    }));
                                }
                            }
                            else
                            {
                                // No eeprom.txt after the read step is reported as a communication
                                // failure.
                                System.Windows.Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {

                                    EnableReal();

                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.FollowSystem)
                                    {
                                        new MessageBoxDialog("错误", "更新失败，请检查通信").ShowDialog();
                                    }
                                    else
                                    {
                                        new MessageBoxDialog("Error", "Update failed, please check communication").ShowDialog();
                                    }

                                    // 需要停止工作，在自动开启一次通讯
                                    ConnectOrStop(null);
                                    Thread.Sleep(200);
                                    ConnectOrStop(null);
                                }));
                            }
                        }
                        else
                        {
                            // No eeprom.txt after the write step skips the read-back and shows a
                            // retry message.
                            System.Windows.Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {

                                EnableReal();

                                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.FollowSystem)
                                {
                                    new MessageBoxDialog("错误", "更新失败，请重试").ShowDialog();
                                }
                                else
                                {
                                    new MessageBoxDialog("Error", "Update failed, Update failed, please try again").ShowDialog();
                                }

                                // 需要停止工作，在自动开启一次通讯
                                ConnectOrStop(null);
                                Thread.Sleep(200);
                                ConnectOrStop(null);
                            }));
                        }
                    }
                    else
                    {
                        // eepromtool.exe not being in the application folder is reported as a
                        // communication failure.
                        System.Windows.Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {

                            EnableReal();

                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.FollowSystem)
                            {
                                new MessageBoxDialog("错误", "更新失败，请检查通信").ShowDialog();
                            }
                            else
                            {
                                new MessageBoxDialog("Error", "Update failed, please check communication").ShowDialog();
                            }

                            // 需要停止工作，在自动开启一次通讯
                            ConnectOrStop(null);
                            Thread.Sleep(200);
                            ConnectOrStop(null);
                        }));
                    }
                }
                else
                {
                    // The bin file does not exist; only the Chinese message includes its path.
                    System.Windows.Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {

                        EnableReal();

                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.FollowSystem)
                        {
                            new MessageBoxDialog("错误", "xml的bin文件不存在:" + binFileName).ShowDialog();
                        }
                        else
                        {
                            new MessageBoxDialog("Error", "The bin file for xml does not exist!").ShowDialog();
                        }

                        // 需要停止工作，在自动开启一次通讯
                        ConnectOrStop(null);
                        Thread.Sleep(200);
                        ConnectOrStop(null);
                    }));
                }
            }


        }

    }
}
