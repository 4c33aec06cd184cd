/*
 * Receives frames from a ZLGCAN channel on background threads and passes their contents on. Each
 * receive loop takes a ThreadParams holding the channel handle, reuses one unmanaged buffer, and
 * polls until isRunning turns false. ReceiveThread_CANFD and ReceiveThread_CANFD_FD copy each
 * received payload to mCanDASModule in real-time mode, or to mDataItemQueue otherwise, and look
 * for "OK" in the text while mCheckflag is set. ReceiveThread and ReceiveThread_FD read 8-byte
 * frames as two floats and collect one frame from each of three configured IDs into a CanAllData.
 * They enqueue the full set, and DealDataThread_CAN turns it into sensor events. The Init_chn
 * methods configure, initialise and start a channel.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using static Wpf.Ui.Demo.Simple.Common.ZLGCAN;
using Wpf.Ui.Demo.Simple.Models;
using Controls = Wpf.Ui.Controls;
using Wpf.Ui.Demo.Simple.Common;
using System.Collections.Generic;
using System.Linq;
using Wpf.Ui.Demo.Simple.Enums;
using pelmeNex;
using System.Windows.Resources;
using System.Xml.Serialization;
using System.Text.Json;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using SciChart.Core.Extensions;

namespace Wpf.Ui.Demo.Simple.ViewModels
{
    public partial class TestValidationViewModel : INotifyPropertyChanged
    {
        #region 线程处理
        /// <summary>
        /// Receive loop for classic CAN records (type 0 in ZCAN_GetReceiveNum). obj must be a
        /// ThreadParams, or the cast throws before any memory is allocated. Frames flagged as
        /// transmitted are dropped. Every other payload goes to one of two consumers, chosen by
        /// mIsTestRealTime. That flag is read afresh for each frame, so a mode change takes effect
        /// within a batch.
        /// </summary>
        private void ReceiveThread_CANFD(object obj)
        {
            ThreadParams tp = (ThreadParams)obj;
            ZCAN_Receive_Data data = new ZCAN_Receive_Data();
            // One buffer of 100 ZCAN_Receive_Data records is reused for every read, so the count
            // of 100 passed to ZCAN_Receive below must not exceed it. It is released only after
            // the loop ends.
            nint pReceive = Marshal.AllocHGlobal(Marshal.SizeOf(data) * 100);
            while (isRunning)
            {
                //receive 
                if (ZLGCAN.ZCAN_GetReceiveNum(tp.chnHandle, 0) > 0)
                {
                    // Reads up to 100 queued frames into the buffer. Only the first rcvNums
                    // records are valid, and a zero result falls through to the 1 ms sleep.
                    UInt32 rcvNums = ZLGCAN.ZCAN_Receive(tp.chnHandle, pReceive, 100, -1);
                    if (rcvNums > 0)
                    {
                        for (int i = 0; i < rcvNums; i++)
                        {
                            // Record i is copied out from byte offset i times the struct size.
                            // With rcvNums = 3, the copies start at 0, 1 and 2 record lengths into
                            // the buffer and nothing beyond is read.
                            data = (ZCAN_Receive_Data)Marshal.PtrToStructure(pReceive + i * Marshal.SizeOf(typeof(ZCAN_Receive_Data)), typeof(ZCAN_Receive_Data));
                            //如果是发送的数据，跳过
                            if ((data.frame.__pad & 0x20) == 0x20)
                            {
                                // Bit 0x20 of __pad marks the frame as one this side sent. Such a
                                // frame is only reported on the console and reaches neither
                                // consumer.
                                Console.Write("Tx ");
                            }
                            else
                            {
                                // A new array sized by can_dlc is filled for each frame, so queued
                                // payloads share storage neither with the reused buffer nor with
                                // each other. can_dlc = 0 gives an empty array that is still
                                // passed on.
                                byte[] dataBytes = new byte[data.frame.can_dlc];
                                for (int j = 0; j < data.frame.can_dlc; j++)
                                {
                                    dataBytes[j] = data.frame.data[j];
                                }
                                // In real-time mode the payload goes only to mCanDASModule, and
                                // both the OK check and mDataItemQueue are bypassed.
                                if (mIsTestRealTime)
                                {
                                    mCanDASModule.EnqueueData(dataBytes);
                                }
                                else
                                {
                                    if (mCheckflag)
                                    {
                                        // Decoded text accumulates across frames, so an "OK" split
                                        // as "O" in one frame and "K" in the next is still found.
                                        // The string is not reset in this method, so earlier text
                                        // stays part of the search.
                                        mLastReceviceStr += Encoding.GetEncoding("GBK").GetString(dataBytes);//按照GBK解码

                                        if (mLastReceviceStr.Contains("OK"))
                                        {
                                            // Once the text is found, mReceviceOKflag is raised
                                            // and mCheckflag is cleared. Later frames are then
                                            // queued without decoding until mCheckflag is set true
                                            // again.
                                            mReceviceOKflag = true;
                                            mCheckflag = false;
                                        }
                                    }
                                    mDataItemQueue.Enqueue(dataBytes);
                                }
                            }
                        }
                    }
                    else
                    {
                        // The count said frames were waiting but none were read; the 1 ms pause
                        // keeps the loop from spinning.
                        Thread.Sleep(1);
                    }
                }else
                {
                    Thread.Sleep(1);
                }
            }
            // Freed only after isRunning is false, because the buffer must outlive every read in
            // the loop.
            Marshal.FreeHGlobal(pReceive);
        }
        /// <summary>
        /// Same routing as ReceiveThread_CANFD, but for CAN FD records. The count is queried with
        /// type 1, and reads use ZCAN_ReceiveFD with up to 200 records into a buffer sized for 200.
        /// The transmit bit is in frame.flags and the payload length in frame.len.
        /// </summary>
        private void ReceiveThread_CANFD_FD(object obj)
        {
            ThreadParams tp = (ThreadParams)obj;
            ZCAN_ReceiveFD_Data data = new ZCAN_ReceiveFD_Data();
            nint pReceiveFd = Marshal.AllocHGlobal(Marshal.SizeOf(data) * 200);

            while (isRunning)
            {
                if (ZLGCAN.ZCAN_GetReceiveNum(tp.chnHandle, 1) > 0)
                {
                    // A throw from the driver call or from processing a record ends only the
                    // current batch. The remaining records in that batch are skipped, and the next
                    // pass polls again without sleeping.
                    try
                    {
                        UInt32 rcvNums = ZLGCAN.ZCAN_ReceiveFD(tp.chnHandle, pReceiveFd, 200, -1);
                        if (rcvNums > 0)
                        {
                            for (int i = 0; i < rcvNums; i++)
                            {
                                data = (ZCAN_ReceiveFD_Data)Marshal.PtrToStructure(pReceiveFd + i * Marshal.SizeOf(typeof(ZCAN_ReceiveFD_Data)), typeof(ZCAN_ReceiveFD_Data));
                                //如果是发送的数据，跳过
                                if ((data.frame.flags & 0x20) == 0x20)
                                {
                                    Console.Write("Tx ");
                                }
                                else
                                {
                                    // The length comes from frame.len here, not can_dlc; for
                                    // example, len = 16 yields a 16-byte array.
                                    byte[] dataBytes = new byte[data.frame.len];
                                    for (int j = 0; j < data.frame.len; j++)
                                    {
                                        dataBytes[j] = data.frame.data[j];
                                    }
                                    if (mIsTestRealTime)
                                    {
                                        mCanDASModule.EnqueueData(dataBytes);
                                    }
                                    else
                                    {
                                        if (mCheckflag)
                                        {
                                            // Same cross-frame OK search as the classic loop. Both
                                            // methods append to the same mLastReceviceStr and set
                                            // the same flags.
                                            mLastReceviceStr += Encoding.GetEncoding("GBK").GetString(dataBytes);//按照GBK解码

                                            if (mLastReceviceStr.Contains("OK"))
                                            {
                                                mReceviceOKflag = true;
                                                mCheckflag = false;
                                            }
                                        }
                                        mDataItemQueue.Enqueue(dataBytes);
                                    }
                                }
                            }
                        }
                        else
                        {
                            Thread.Sleep(1);
                        }
                    }
                    catch(Exception ex)
                    {
                        // Only the message is printed, and the loop carries on polling.
                        Console.WriteLine(ex.Message);
                    }
                }
                else
                {
                    Thread.Sleep(1);
                }
            }
            Marshal.FreeHGlobal(pReceiveFd);
        }
        /// <summary>
        /// Real-time assembler for classic CAN. A frame is kept only if it was not transmitted, is
        /// exactly 8 bytes, and arrives while mIsTestRealTime is true. It is split into two floats
        /// and stored by ID into canAllData; every other frame is dropped. A set is queued on
        /// mCanAllDataQueue once all three IDs have arrived.
        /// </summary>
        private void ReceiveThread(object obj)
        {
            ThreadParams tp = (ThreadParams)obj;
            ZCAN_Receive_Data data = new ZCAN_Receive_Data();
            ZCAN_ReceiveFD_Data fddata = new ZCAN_ReceiveFD_Data();
            nint pReceive = Marshal.AllocHGlobal(Marshal.SizeOf(data) * 100);
            // Holds the partial set between frames and across receive batches. A fresh instance
            // replaces it after each enqueue, so the next set starts with all three has flags
            // false.
            CanAllData canAllData = new CanAllData();
            // Edge detector for mClearCanDataFlag: the partial set is discarded once when the flag
            // is seen true, not on every pass. For example, if the flag stays true for three
            // passes, canAllData is reset on the first pass only. When the flag returns false,
            // clearing re-arms for the next request.
            bool clearing = true;
            while (isRunning)
            {
                if (mClearCanDataFlag)
                {
                    if(clearing)
                    {
                        clearing = false;
                        canAllData = new CanAllData();
                    }
                }else
                {
                    clearing = true;
                }
                //receive 
                if (ZLGCAN.ZCAN_GetReceiveNum(tp.chnHandle, 0) > 0)
                {
                    UInt32 rcvNums = ZLGCAN.ZCAN_Receive(tp.chnHandle, pReceive, 100, -1);
                    if (rcvNums > 0)
                    {
                        for (int i = 0; i < rcvNums; i++)
                        {
                            data = (ZCAN_Receive_Data)Marshal.PtrToStructure(pReceive + i * Marshal.SizeOf(typeof(ZCAN_Receive_Data)), typeof(ZCAN_Receive_Data));
                            //如果是发送的数据，跳过
                            if ((data.frame.__pad & 0x20) == 0x20)
                            {
                                Console.Write("Tx ");
                            }else if (mIsTestRealTime && data.frame.can_dlc == 8)
                            {
                                // Bytes 0–3 and 4–7 are read as two floats in the machine's byte
                                // order. On a little-endian PC, the bytes 00 00 80 3F give 1.0.
                                CanData can = new CanData();
                                can.value1 = BitConverter.ToSingle(data.frame.data, 0);
                                can.value2 = BitConverter.ToSingle(data.frame.data, 4);
                                // Only the low 29 bits of can_id are compared, so flag bits above
                                // the 29-bit identifier don't prevent a match with mFxFyDataId.
                                if ((data.frame.can_id & 0x1FFFFFFF) == mFxFyDataId)
                                {
                                    canAllData.fxfyvalue = can;
                                    canAllData.hasfxfyvalue = true;
                                    // The set completes on whichever ID arrives last; with the
                                    // order FzMx, MyMz, FxFy, it is enqueued here. A repeat of an
                                    // ID before completion overwrites that ID's earlier pair.
                                    if (canAllData.hasfxfyvalue && canAllData.hasfzmxvalue && canAllData.hasmymzvalue)
                                    {
                                        mCanAllDataQueue.Enqueue(canAllData);
                                        canAllData = new CanAllData();
                                    }
                                }else if ((data.frame.can_id & 0x1FFFFFFF) == mFzMxDataId)
                                {
                                    if ((data.frame.can_id & 0x1FFFFFFF) == mFzMxDataId)
                                    {
                                        // Same storing and completion check as the FxFy branch,
                                        // for the mFzMxDataId frame.
                                        canAllData.fzmxvalue = can;
                                        canAllData.hasfzmxvalue = true;
                                        if (canAllData.hasfxfyvalue && canAllData.hasfzmxvalue && canAllData.hasmymzvalue)
                                        {
                                            mCanAllDataQueue.Enqueue(canAllData);
                                            canAllData = new CanAllData();
                                        }
                                    }
                                }else if((data.frame.can_id & 0x1FFFFFFF) == mMyMzDataId)
                                {
                                    if ((data.frame.can_id & 0x1FFFFFFF) == mMyMzDataId)
                                    {
                                        // Same again for mMyMzDataId. A frame matching none of the
                                        // three IDs is ignored and leaves the partial set
                                        // untouched.
                                        canAllData.mymzvalue = can;
                                        canAllData.hasmymzvalue = true;
                                        if (canAllData.hasfxfyvalue && canAllData.hasfzmxvalue && canAllData.hasmymzvalue)
                                        {
                                            mCanAllDataQueue.Enqueue(canAllData);
                                            canAllData = new CanAllData();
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
        /// FD counterpart of ReceiveThread with the same three-ID assembly, with three differences.
        /// The pending count is queried with tp.type instead of a fixed type, records are read with
        /// ZCAN_ReceiveFD into a 100-record buffer, and the 8-byte test uses frame.len.
        /// </summary>
        private void ReceiveThread_FD(object obj)
        {
            ThreadParams tp = (ThreadParams)obj;
            ZCAN_ReceiveFD_Data fddata = new ZCAN_ReceiveFD_Data();
            nint pReceiveFd = Marshal.AllocHGlobal(Marshal.SizeOf(fddata) * 100);
            CanAllData canAllData = new CanAllData();
            bool clearing = true;
            while (isRunning)
            {
                if (mClearCanDataFlag)
                {
                    if (clearing)
                    {
                        clearing = false;
                        canAllData = new CanAllData();
                    }
                }
                else
                {
                    clearing = true;
                }
                // tp.type selects which receive count is checked, while the read itself always
                // uses the FD call.
                if (ZLGCAN.ZCAN_GetReceiveNum(tp.chnHandle, tp.type) > 0)
                {
                    UInt32 rcvNums = ZLGCAN.ZCAN_ReceiveFD(tp.chnHandle, pReceiveFd, 100, -1);
                    if (rcvNums > 0)
                    {
                        for (int i = 0; i < rcvNums; i++)
                        {
                            fddata = (ZCAN_ReceiveFD_Data)Marshal.PtrToStructure(pReceiveFd + i * Marshal.SizeOf(typeof(ZCAN_ReceiveFD_Data)), typeof(ZCAN_ReceiveFD_Data));
                            //如果是发送的数据，跳过
                            if ((fddata.frame.flags & 0x20) == 0x20)
                            {
                                Console.Write("Tx ");
                            }
                            else if(mIsTestRealTime && fddata.frame.len == 8)
                            {
                                CanData can = new CanData();
                                // Same two-float decode as the classic loop. An FD frame with a
                                // len other than 8, including a longer one, is dropped.
                                can.value1 = BitConverter.ToSingle(fddata.frame.data, 0);
                                can.value2 = BitConverter.ToSingle(fddata.frame.data, 4);
                                if ((fddata.frame.can_id & 0x1FFFFFFF) == mFxFyDataId)
                                {
                                    canAllData.fxfyvalue = can;
                                    canAllData.hasfxfyvalue = true;
                                    if (canAllData.hasfxfyvalue && canAllData.hasfzmxvalue && canAllData.hasmymzvalue)
                                    {
                                        mCanAllDataQueue.Enqueue(canAllData);
                                        canAllData = new CanAllData();
                                    }
                                }
                                else if ((fddata.frame.can_id & 0x1FFFFFFF) == mFzMxDataId)
                                {
                                    if ((fddata.frame.can_id & 0x1FFFFFFF) == mFzMxDataId)
                                    {
                                        canAllData.fzmxvalue = can;
                                        canAllData.hasfzmxvalue = true;
                                        if (canAllData.hasfxfyvalue && canAllData.hasfzmxvalue && canAllData.hasmymzvalue)
                                        {
                                            mCanAllDataQueue.Enqueue(canAllData);
                                            canAllData = new CanAllData();
                                        }
                                    }
                                }
                                else if ((fddata.frame.can_id & 0x1FFFFFFF) == mMyMzDataId)
                                {
                                    if ((fddata.frame.can_id & 0x1FFFFFFF) == mMyMzDataId)
                                    {
                                        canAllData.mymzvalue = can;
                                        canAllData.hasmymzvalue = true;
                                        if (canAllData.hasfxfyvalue && canAllData.hasfzmxvalue && canAllData.hasmymzvalue)
                                        {
                                            mCanAllDataQueue.Enqueue(canAllData);
                                            canAllData = new CanAllData();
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
            Marshal.FreeHGlobal(pReceiveFd);
        }
        /// <summary>
        /// Consumer for mCanAllDataQueue. Each complete set becomes six values in a fixed order:
        /// FxFy value1, value2, FzMx value1, value2, MyMz value1, value2. They are passed to
        /// OnSensorDataReceivedNew with source "CAN" and the dequeue time rather than the frame
        /// time.
        /// </summary>
        private void DealDataThread_CAN()
        {
            while (isRunning)
            {
                // When the queue is empty, the loop sleeps here and again after the failed
                // TryDequeue, about 2 ms per idle pass. A set enqueued between the two checks is
                // still taken by TryDequeue.
                if (mCanAllDataQueue.IsEmpty)
                {
                    Thread.Sleep(1);
                }
                if (!mCanAllDataQueue.TryDequeue(out CanAllData ddata))
                {
                    Thread.Sleep(1);
                    continue;
                }
                List<object> sensorValues = new List<object>();
                sensorValues.Add(ddata.fxfyvalue.value1);
                sensorValues.Add(ddata.fxfyvalue.value2);
                sensorValues.Add(ddata.fzmxvalue.value1);
                sensorValues.Add(ddata.fzmxvalue.value2);
                sensorValues.Add(ddata.mymzvalue.value1);
                sensorValues.Add(ddata.mymzvalue.value2);
                // 触发数据接收事件
                OnSensorDataReceivedNew("CAN", DateTime.Now, sensorValues, "", 1);
            }
        }
        #endregion
        #region 外部接口配置
        /// <summary>
        /// Configures channel chn_idx of device dev. The selected rate text maps to bits per
        /// second, and unmatched text keeps 1000000. The same rate goes to both the arbitration and
        /// data phase paths; for example, chn_idx 0 with "500kbps" sets "0/canfd_abit_baud_rate"
        /// and "0/canfd_dbit_baud_rate" to "500000". The first failing step returns IntPtr.Zero and
        /// leaves earlier settings applied.
        /// </summary>
        private nint Init_chn_USBCANFD(nint dev, int chn_idx)
        {
            nint chn = IntPtr.Zero;
            // 设置波特率
            int baud = 1000000;
            switch (SelectCanBaudRate)
            {
                case "1Mbps":
                    baud = 1000000; break;
                case "800kbps":
                    baud = 800000; break;
                case "500kbps":
                    baud = 500000; break;
                case "250kbps":
                    baud = 250000; break;
                case "100kbps":
                    baud = 100000; break;
                case "50kbps":
                    baud = 50000; break;
                case "20kbps":
                    baud = 20000; break;
                case "10kbps":
                    baud = 10000; break;
            }
            string path = string.Format("{0}/canfd_abit_baud_rate", chn_idx);
            // ZCAN_SetValue is treated as successful only when it returns 1.
            if (ZLGCAN.ZCAN_SetValue(dev, path, baud.ToString()) != 1)
            {
                return IntPtr.Zero;
            }
            path = string.Format("{0}/canfd_dbit_baud_rate", chn_idx);
            if (ZLGCAN.ZCAN_SetValue(dev, path, baud.ToString()) != 1)
            {
                return IntPtr.Zero;
            }

            path = string.Format("{0}/initenal_resistance", chn_idx);
            string opt = "1";
            if (ZLGCAN.ZCAN_SetValue(dev, path, opt) != 1)
            {
                return IntPtr.Zero;
            }
            // 设置CAN通道初始化配置
            ZCAN_CHANNEL_INIT_CONFIG config = new();
            // 配置CAN
            config.can_type = 1;
            // can_type 1 goes with the canfd settings filled here, while Init_chn_USBCAN_E_U pairs
            // can_type 0 with the can settings. Fields not set stay at the zero values from new().
            config.config.canfd.mode = 0;
            // 将结构体转换为指针
            nint config_ptr = Marshal.AllocHGlobal(Marshal.SizeOf(config));
            // The struct is copied to unmanaged memory because ZCAN_InitCAN takes a pointer. The
            // copy is freed as soon as the call returns.
            Marshal.StructureToPtr(config, config_ptr, true);

            chn = ZLGCAN.ZCAN_InitCAN(dev, (uint)chn_idx, config_ptr);
            Marshal.FreeHGlobal(config_ptr);

            if (chn == IntPtr.Zero)
            {
                return IntPtr.Zero;
            }

            // 使通道上线
            if (ZLGCAN.ZCAN_StartCAN(chn) != 1)
            {
                // If starting fails, the initialised handle is dropped and the caller gets zero.
                return IntPtr.Zero;
            }

            return chn;
        }
        /// <summary>
        /// Like Init_chn_USBCANFD, but the arbitration and data phase rates come from two separate
        /// selections, which also offer 5, 4 and 2 Mbps. Each falls back to 1000000 on unmatched
        /// text. For example, nominal "500kbps" and data "2Mbps" write 500000 to
        /// canfd_abit_baud_rate and 2000000 to canfd_dbit_baud_rate.
        /// </summary>
        private nint Init_chnFd_USBCANFD(nint dev, int chn_idx)
        {
            nint chn = IntPtr.Zero;
            // 设置波特率
            int baud = 1000000;
            switch (SelectCanFDNominalBaudRate)
            {
                case "5Mbps":
                    baud = 5000000; break;
                case "4Mbps":
                    baud = 4000000; break;
                case "2Mbps":
                    baud = 2000000; break;
                case "1Mbps":
                    baud = 1000000; break;
                case "800kbps":
                    baud = 800000; break;
                case "500kbps":
                    baud = 500000; break;
                case "250kbps":
                    baud = 250000; break;
                case "100kbps":
                    baud = 100000; break;
                case "50kbps":
                    baud = 50000; break;
                case "20kbps":
                    baud = 20000; break;
                case "10kbps":
                    baud = 10000; break;
            }
            int baud1 = 1000000;
            switch (SelectCanFDataBaudRate)
            {
                case "5Mbps":
                    baud1 = 5000000; break;
                case "4Mbps":
                    baud1 = 4000000; break;
                case "2Mbps":
                    baud1 = 2000000; break;
                case "1Mbps":
                    baud1 = 1000000; break;
                case "800kbps":
                    baud1 = 800000; break;
                case "500kbps":
                    baud1 = 500000; break;
                case "250kbps":
                    baud1 = 250000; break;
                case "100kbps":
                    baud1 = 100000; break;
                case "50kbps":
                    baud1 = 50000; break;
                case "20kbps":
                    baud1 = 20000; break;
                case "10kbps":
                    baud1 = 10000; break;
            }
            string path = string.Format("{0}/canfd_abit_baud_rate", chn_idx);
            if (ZLGCAN.ZCAN_SetValue(dev, path, baud.ToString()) != 1)
            {
                return IntPtr.Zero;
            }
            path = string.Format("{0}/canfd_dbit_baud_rate", chn_idx);
            // The data phase uses baud1 here, whereas Init_chn_USBCANFD writes the nominal rate to
            // both paths.
            if (ZLGCAN.ZCAN_SetValue(dev, path, baud1.ToString()) != 1)
            {
                return IntPtr.Zero;
            }

            path = string.Format("{0}/initenal_resistance", chn_idx);
            string opt = "1";
            if (ZLGCAN.ZCAN_SetValue(dev, path, opt) != 1)
            {
                return IntPtr.Zero;
            }
            // 设置CAN通道初始化配置
            ZCAN_CHANNEL_INIT_CONFIG config = new();
            // 配置CAN
            config.can_type = 1;
            config.config.canfd.mode = 0;
            // 将结构体转换为指针
            nint config_ptr = Marshal.AllocHGlobal(Marshal.SizeOf(config));
            Marshal.StructureToPtr(config, config_ptr, true);

            chn = ZLGCAN.ZCAN_InitCAN(dev, (uint)chn_idx, config_ptr);
            Marshal.FreeHGlobal(config_ptr);

            if (chn == IntPtr.Zero)
            {
                return IntPtr.Zero;
            }

            // 使通道上线
            if (ZLGCAN.ZCAN_StartCAN(chn) != 1)
            {
                return IntPtr.Zero;
            }

            return chn;
        }
        /// <summary>
        /// Configures a classic CAN channel. It writes one rate to "{chn_idx}/baud_rate", using the
        /// same rate table as Init_chn_USBCANFD, and sets no resistance option. It uses can_type 0
        /// with mode 0 and explicit acceptance fields, then initialises and starts the channel; any
        /// failed step returns IntPtr.Zero.
        /// </summary>
        private nint Init_chn_USBCAN_E_U(nint dev, int chn_idx)
        {
            nint chn = IntPtr.Zero;
            // 设置波特率
            int baud = 1000000;
            switch (SelectCanBaudRate)
            {
                case "1Mbps":
                    baud = 1000000; break;
                case "800kbps":
                    baud = 800000; break;
                case "500kbps":
                    baud = 500000; break;
                case "250kbps":
                    baud = 250000; break;
                case "100kbps":
                    baud = 100000; break;
                case "50kbps":
                    baud = 50000; break;
                case "20kbps":
                    baud = 20000; break;
                case "10kbps":
                    baud = 10000; break;
            }
            string path = $"{chn_idx}/baud_rate";
            if (ZLGCAN.ZCAN_SetValue(dev, path, baud.ToString()) != 1)
            {
                return IntPtr.Zero;
            }

            // 设置CAN通道初始化配置
            ZCAN_CHANNEL_INIT_CONFIG config = new();
            // 配置CAN
            config.can_type = 0;
            config.config.can.mode = 0;
            config.config.can.acc_code = 0x00000000;
            // acc_code 0 and acc_mask 0x1FFFFFFF are passed as given; the mask spans the full
            // 29-bit identifier width.
            config.config.can.acc_mask = 0x1FFFFFFF;

            // 将结构体转换为指针
            nint config_ptr = Marshal.AllocHGlobal(Marshal.SizeOf(config));
            Marshal.StructureToPtr(config, config_ptr, true);

            chn = ZLGCAN.ZCAN_InitCAN(dev, (uint)chn_idx, config_ptr);
            Marshal.FreeHGlobal(config_ptr);

            if (chn == IntPtr.Zero)
            {
                return IntPtr.Zero;
            }

            // 使通道上线
            if (ZLGCAN.ZCAN_StartCAN(chn) != 1)
            {
                return IntPtr.Zero;
            }

            return chn;
        }
		#endregion
	}
}
