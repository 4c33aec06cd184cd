/*
 * Runs the automatic communication test: it parses a comma-separated settings string, clears
 * earlier results, then takes each link configuration not yet executed and tests every board in
 * mComList in turn. For each board it sets the sampling rate, switches that board's pair of state
 * bits on through tcpClientControl, and streams data over the shared serial port or CAN device for
 * the board time. It then stops, drains mAutoTestDataQueue into a raw text log and a per-channel
 * statistics CSV, and switches the bits off again. Jumps found in a sliding window and missing
 * data become ErrorInfo entries added under _lockObj.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using pelmeNex;
using telnoDex;
using sriModernUI;
using Wpf.Ui.Demo.Simple.Common;
using Wpf.Ui.Demo.Simple.Models;
using Wpf.Ui.Demo.Simple.Views.Control;
using MessageBox = System.Windows.MessageBox;

namespace Wpf.Ui.Demo.Simple.ViewModels
{
   public partial class TestValidationViewModel : INotifyPropertyChanged
   {
        /// <summary>
        /// 自动测试
        /// </summary>
        /// <param name="str"></param>
        public void OnDllCommunicationThreadFunction(object str)
        {
            // The blocking waits below, such as capture windows of several seconds and 500 ms stop
            // pauses, mean the caller must not run this method on the UI thread. Every UI change
            // is pushed through Application.Current's dispatcher. The 100 ms pause delays the
            // first log entry and the first dispatcher call.
            Thread.Sleep(100);
            // The start of each run is logged through mLogManager before any state is changed, so
            // the log marks where a run began even if it then ends early.
            mLogManager.WriteInfor("OnDllCommunicationThreadFunction start");
            // Dispatcher.Invoke waits for the action to finish, so the result lists are empty and
            // the tab has switched before parsing starts. If Application.Current is null, as
            // during shutdown, the ?. operator skips the whole block and the run continues without
            // UI updates.
            Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                mCommunicateList.Clear();
                ImageCollection.Clear() ;
                // mCommunicateTestFlag is raised here and lowered only in the closing dispatcher
                // block. It therefore covers the whole run, including a run whose settings string
                // is rejected.
                mCommunicateTestFlag = true;
                // OnSetMenuLanguage runs after the flag change, so menu text built from the flag
                // reflects that a test is running.
                OnSetMenuLanguage();
                SelectedTabIndex = 2;//自动测试界面
            }));
      
            // str must be a string. The as-cast turns any other object into null, and Split then
            // throws before the try block below. Empty fields are removed, so "100,,10" yields two
            // values, not three. Example: "1000,10,4,0.5,0.2,5" gives rate "1000", a 10 s capture
            // per board, count 4, thresholds 0.5 and 0.2, and a window of 5.
            string[] values = (str as string).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            // At least six fields are needed. With five or fewer, nothing is tested, no
            // configuration is marked executed, and control drops straight to the closing
            // dispatcher block, which clears mCommunicateTestFlag and sets mIsCompelteTask.
            if (values.Length > 5)
            {
                // The sampling rate stays text. It is sent unchanged in SMPR board commands and in
                // the AT+SMPR CAN command. Only the non-Default CAN paths convert it to a number,
                // to derive a frame period.
                string samplingRate= values[0];//采样频率

                // Fields 1 to 5 are read with Convert, which uses the current culture and throws
                // FormatException on non-numeric text. These parses sit outside the try block.
                // _G_Board_Time is in seconds: each capture waits until more than _G_Board_Time *
                // 1000 ms have passed, so 10 gives a window just over 10000 ms.
                int _G_Board_Time = Convert.ToInt32(values[1]);
                int _G_BoardCount = Convert.ToInt32(values[2]);
                // PeakToPeakThreshold is the value handed to DetectSpikesByStdDev. In the window
                // checks below boards whose index is above 2 are given _PeakToPeakThreshold instead.
                double PeakToPeakThreshold = Convert.ToDouble(values[3]);
                double _PeakToPeakThreshold = Convert.ToDouble(values[4]);
                // _meanWindowSize is the length of the sliding window each channel keeps for jump
                // detection. A check first runs when a channel holds that many values, so with 5
                // the first check covers the fifth record of a capture.
                int _meanWindowSize = Convert.ToInt32(values[5]);


                // BaseDirectory already ends with a separator, so for record Id 7 the root is
                // <base>Test\7\Multiple. CreateDirectory creates any missing parent folders and
                // does nothing if the folder already exists.
                string projectPath = AppDomain.CurrentDomain.BaseDirectory + @"Test\";
                projectPath = projectPath + SelectTestRecordModel.Id + @"\" + "Multiple";
                Directory.CreateDirectory(projectPath);
                //删除原来的文件
                foreach(var item in mSidMap)
                {
                    // Each board's Communication folder, named by its mSidMap value, is deleted
                    // recursively together with its AutoSave subfolder before testing, so files
                    // from a previous run cannot mix with this one. Any failure is swallowed and
                    // the next board is tried, including a folder that does not exist yet.
                    string foldPath = projectPath + "\\" + item.Value+"\\Communication";
                    try
                    {
                        Directory.Delete(foldPath, true);
                    }
                    catch (Exception) { }
                }
                // All configuration work runs inside this try. An exception not caught further in
                // ends the rest of the run and sets the three stop flags in the catch; control
                // then still reaches the closing dispatcher block. An example is a board missing
                // from mSidMap or mDASModuleMap.
                try
                {

                    // mConmunicateConfigMap is walked as two levels. Each inner entry is one link
                    // setup whose Value carries the link kind, the serial, CAN or CAN FD settings,
                    // and the IsExecute flag.
                    foreach (var dd in mConmunicateConfigMap)
                    {
                        foreach (var d in dd.Value)//多路
                        {
                            // IsExecute makes each configuration run at most once per flag reset.
                            // It is set after the switch however the case ended, so calling this
                            // method again only tests configurations whose flag is still false.
                            if (!d.Value.IsExecute)
                            {
                                CommunicateType communicateType = d.Value.communicateType;
                                // A break inside a case that is not also inside a board loop
                                // leaves only the switch, not the foreach loops. The configuration
                                // is then marked executed and the next configuration still runs,
                                // even after mIsStopTask and mAutoStopFlag were raised, because
                                // these loops never read those flags.
                                switch (communicateType)
                                {
                                    case CommunicateType.SerialPort://串口
                                        {
                                            // The link kind and protocol are stored in shared
                                            // fields before any capture begins. The serial case
                                            // writes 1, the CAN case 3 and the CAN FD case 4 into
                                            // mTestCommunicate, so any code reading these fields
                                            // during the capture sees the active link.
                                            mTestCommunicate = 1;
                                            mTestProtol = d.Value.serialPortEthernetProtocol;
                                            // A new DASModule is created for each serial
                                            // configuration, and OnSensorDataReceivedNew is
                                            // attached to its SensorDataReceived event once. The
                                            // same module then opens and closes the shared port
                                            // for every board in the loop below.
                                            DASModule dASModule = new DASModule();
                                            dASModule.SensorDataReceived += OnSensorDataReceivedNew;

                                            // All serial boards share one queue, keyed by the
                                            // selected RS485 port name G_selected485COM. It is
                                            // created here if missing and cleared again at the
                                            // start of every board, so records left from one board
                                            // never reach the next. That includes records left
                                            // behind by the 6 MB cap.
                                            if (!mAutoTestDataQueue.ContainsKey(ConfigTestConmunicateViewModel.G_selected485COM))
                                            {
                                                mAutoTestDataQueue[ConfigTestConmunicateViewModel.G_selected485COM] = new ConcurrentQueue<double[]>();
                                            }

                                            // RunSerialPort takes parity as a Chinese label, not
                                            // the English name. None, Odd, Even, Mark and Space
                                            // map to 无, 奇, 偶, 标志 and 空格. Any other text, and a
                                            // null value, falls to the default branch and gives 无,
                                            // meaning no parity.
                                            string parityBit = "";
                                            switch (d.Value.serialPortConfig.ParityBit)
                                            {
                                                case "None":
                                                    parityBit = "无";
                                                    break;
                                                case "Odd":
                                                    parityBit = "奇";
                                                    break;
                                                case "Even":
                                                    parityBit = "偶";
                                                    break;
                                                case "Mark":
                                                    parityBit = "标志";
                                                    break;
                                                case "Space":
                                                    parityBit = "空格";
                                                    break;
                                                default:
                                                    parityBit = "无";
                                                    break;
                                            }

                                            // exchangeBitIndex walks the control-board state bits
                                            // two at a time, so board j is switched on through
                                            // bits 2j and 2j+1. With three boards the pairs are
                                            // 0-1, 2-3 and 4-5. This holds because both the skip
                                            // path and the normal end of an iteration advance the
                                            // index by exactly two.
                                            int exchangeBitIndex = 0;
                                            // Boards are tested one after another in mComList
                                            // order. The loop index j is also what picks the
                                            // threshold rule in the jump check below.
                                            for (int j = 0; j < mComList.Count; j++)
                                            {
                                                // Clearing the queue before this board's bits are
                                                // switched on drops anything queued since the
                                                // previous board stopped.
                                                mAutoTestDataQueue[ConfigTestConmunicateViewModel.G_selected485COM].Clear();
                                                // The sampling rate is set through the board's own
                                                // module in mDASModuleMap, keyed by its mComList
                                                // entry. The call's result and reply are not used,
                                                // and the run goes on to switching the bits either
                                                // way. A board missing from mDASModuleMap throws
                                                // into the outer catch.
                                                mDASModuleMap[mComList[j]].SendCommand("SMPR", samplingRate, out string outMsg);//设置采样频率
                                                // Both SetState calls must succeed. &&
                                                // short-circuits, so if the first call fails the
                                                // second is never made. In that case nothing is
                                                // captured for this board and no error is recorded.
                                                // Control falls to the code after this block, which
                                                // clears both bits and moves to the next pair.
                                                if( tcpClientControl.SetState(exchangeBitIndex, 1) && tcpClientControl.SetState(exchangeBitIndex+1, 1))
                                                {
                                                    Thread.Sleep(10);
                                                    // The shared port is reopened for each board with
                                                    // the configuration's settings: baud rate, stop bits
                                                    // (SB, passed as text), data bits and the parity
                                                    // label. BaudRate and DB go through Convert and
                                                    // throw on non-numeric text, which ends the run in
                                                    // the outer catch. A false return is fatal for the
                                                    // whole test.
                                                    if (dASModule.RunSerialPort(ConfigTestConmunicateViewModel.G_selected485COM,
                                                        Convert.ToInt32(d.Value.serialPortConfig.BaudRate),
                                                        d.Value.serialPortConfig.SB,
                                                        Convert.ToInt32(d.Value.serialPortConfig.DB),
                                                        parityBit))
                                                    {
                                                        // The protocol is started with "ENG", the configured
                                                        // protocol name and the number of selected channels.
                                                        // On a false result the board is skipped with no
                                                        // error entry: its bits are switched off and
                                                        // exchangeBitIndex advances by two, so the next
                                                        // board gets its own pair of bits.
                                                        bool result = dASModule.OnRunNewworkProtocol("ENG", d.Value.serialPortEthernetProtocol, mChannalIndexList.Count);
                                                    
                                                        if (result == false)
                                                        {
                                                            tcpClientControl.SetState(exchangeBitIndex, 0);
                                                            tcpClientControl.SetState(exchangeBitIndex + 1, 0);
                                                            exchangeBitIndex+=2;
                                                            continue;
                                                        }
                                                        // mIsTestRealTime is true only during the capture
                                                        // window. It is set just before the timed wait and
                                                        // cleared before the port is stopped.
                                                        mIsTestRealTime = true;
                                                        DateTime tempTimer = DateTime.Now;

                                                        // The wait uses 1 ms sleeps and compares elapsed
                                                        // wall-clock time against the board time. With
                                                        // _G_Board_Time 10 it exits on the first check past
                                                        // 10000 ms. A value of zero or less exits on the
                                                        // first check after any time has passed.
                                                        while (true)
                                                        {
                                                            var dayTimeSpan = DateTime.Now - tempTimer;
                                                            if (dayTimeSpan.TotalMilliseconds > _G_Board_Time * 1000)
                                                            {
                                                                break;
                                                            }
                                                            Thread.Sleep(1);
                                                        }
                                                        mIsTestRealTime = false;

                                                        // The port is closed first and the protocol stopped
                                                        // 500 ms later. The queue is read only after both
                                                        // stops, so records raised during the pause are
                                                        // counted too.
                                                        dASModule.StopSerialPort();

                                                        Thread.Sleep(500);
                                                        dASModule.OnStopNeworkProtocol();

                                                        // comFolderPath is built from the board's mSidMap
                                                        // name. It is the same folder deleted at the start,
                                                        // so each board's files land in a folder that was
                                                        // just emptied.
                                                        string comFolderPath = projectPath + "\\" + mSidMap[mComList[j]] + "\\Communication";

                                                        // ConcurrentQueue.Count is read once to choose
                                                        // between processing and the no-data path. The drain
                                                        // loop then relies on IsEmpty and TryDequeue.
                                                        if (mAutoTestDataQueue[ConfigTestConmunicateViewModel.G_selected485COM].Count > 0)
                                                        {
                                                            // The raw log goes into AutoSave. CreateDirectory
                                                            // also creates comFolderPath as its parent, which is
                                                            // where the statistics CSV is written.
                                                            string autoSaveFolderPath = comFolderPath + "\\AutoSave";
                                                            if (!Directory.Exists(autoSaveFolderPath))
                                                            {
                                                                Directory.CreateDirectory(autoSaveFolderPath);
                                                            }
                                                            // Working state for one board, keyed by channel
                                                            // position within a record. channelDataDict collects
                                                            // every value written, for the statistics.
                                                            // temp10CalcDataDict holds the sliding window for
                                                            // the jump check. check10Item records whether that
                                                            // channel ever failed a check. All are rebuilt per
                                                            // board, so nothing carries over.
                                                            Dictionary<int, List<double> > channelDataDict = new Dictionary<int, List<double>>() ;
                                                            Dictionary<int, List<double> > tempChannelDataDict = new Dictionary<int, List<double>>() ;
                                                            Dictionary<int, List<double> > autoCalcDataDict = new Dictionary<int, List<double>>() ;
                                                            Dictionary<int, bool> checkItem = new Dictionary<int, bool>() ;

                                                            Dictionary<int, List<double>> temp10channelDataDict = new Dictionary<int, List<double>>();
                                                            Dictionary<int, List<double>> temp10CalcDataDict = new Dictionary<int, List<double>>();
                                                            Dictionary<int, bool> check10Item = new Dictionary<int, bool>();
                                                            // The raw log name carries the local time in
                                                            // yyyy-MM-dd_HH-mm-ss form, so each capture gets its
                                                            // own file. StreamWriter given only a path creates
                                                            // or overwrites the file and writes UTF-8. The using
                                                            // block closes the file even when an exception
                                                            // escapes.
                                                            using (StreamWriter writer = new StreamWriter(autoSaveFolderPath+"\\iDASRD Channel Data "+DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss")+".txt"))
                                                            {
                                                                // writeTotalLen tracks the bytes written, to enforce
                                                                // the 6 MB cap. Each line adds its UTF-8 byte count
                                                                // plus Environment.NewLine.Length, which is 2 for CR
                                                                // LF on Windows. The newline is counted in
                                                                // characters, and that equals its byte count in
                                                                // UTF-8.
                                                                long writeTotalLen = 0;

                                                                // The header is the names from mChannelName joined
                                                                // by ";", one for each entry of mChannalIndexList.
                                                                // mChannelName must hold at least that many names,
                                                                // or indexing throws. With names Fx and Fy the
                                                                // header is "Fx;Fy".
                                                                string writeData = "";
                                                                for (int i = 0; i < mChannalIndexList.Count; i++)
                                                                {
                                                                    writeData += mChannelName[i];
                                                               
                                                                    if (i < mChannalIndexList.Count - 1)
                                                                    {
                                                                        writeData += ";";
                                                                    }
                                                                }

                                                                writer.WriteLine(writeData);
                                                                writeTotalLen += Encoding.UTF8.GetByteCount(writeData) + Environment.NewLine.Length;
                                                                // Flushing after every line keeps the file readable
                                                                // while the drain continues. A later exception
                                                                // therefore leaves all lines written so far on disk.
                                                                writer.Flush();

                                                                // saveindex numbers the data lines from 0, so the
                                                                // first record is written as "0=..." and the tenth
                                                                // as "9=...".
                                                                int saveindex = 0;
                                                                // The drain ends when the queue reads empty or the 6
                                                                // MB cap is reached. It does not wait for further
                                                                // records.
                                                                while (true)
                                                                {

                                                                    // IsEmpty is checked first, so an empty queue ends
                                                                    // the drain at once. If another thread empties the
                                                                    // queue between this check and TryDequeue, the
                                                                    // dequeue fails, the loop sleeps 1 ms, and the next
                                                                    // IsEmpty check ends it.
                                                                    if (mAutoTestDataQueue[ConfigTestConmunicateViewModel.G_selected485COM].IsEmpty)
                                                                    {
                                                                        Thread.Sleep(1);
                                                                        break;
                                                                    }
                                                                    // Each dequeued array is treated as one record, with
                                                                    // the value at position i belonging to channel i.
                                                                    bool peak = mAutoTestDataQueue[ConfigTestConmunicateViewModel.G_selected485COM].TryDequeue(out double[] valueArray);
                                                                    if (!peak)
                                                                    {
                                                                        Thread.Sleep(1);
                                                                        continue;
                                                                    }

                                                                    // is10Avg is set to true for every record, so each
                                                                    // record produces exactly one indexed line in the
                                                                    // raw log.
                                                                    bool is10Avg = true;//处理每10条数据的平均
                                                                
                                                                    if(is10Avg)
                                                                    {
                                                                        writeData = saveindex + "=";
                                                                    }
                                                                  

                                                                    // Channels are numbered by position in the array.
                                                                    // The first record that reaches a position creates
                                                                    // that channel's lists. A record longer than earlier
                                                                    // ones therefore adds channels partway through, and
                                                                    // a shorter one leaves the extra channels without a
                                                                    // value on that line.
                                                                    for (int i =0; i < valueArray.Length; i++)
                                                                    {
                                                                        if (!channelDataDict.ContainsKey(i))
                                                                        {
                                                                            channelDataDict[i] = new List<double>();
                                                                            tempChannelDataDict[i] = new List<double>();
                                                                            autoCalcDataDict[i] = new List<double>();
                                                                            checkItem[i] = false;

                                                                            temp10CalcDataDict[i] = new List<double>();
                                                                            check10Item[i] = false;
                                                                            temp10channelDataDict[i] = new List<double>();
                                                                            
                                                                        }
                                                                        
                                                                        var data = valueArray[i];
                                                                        if (is10Avg)
                                                                        {
                                                                            if(tempChannelDataDict[i].Count>0)
                                                                            {
                                                                                data = tempChannelDataDict[i].Average();
                                                                                tempChannelDataDict[i].Clear();
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            tempChannelDataDict[i].Add(valueArray[i]);
                                                                            continue;
                                                                        }
                                                                        // Sliding window: each value is appended. Once the
                                                                        // window holds _meanWindowSize values it is checked
                                                                        // and its oldest value removed, so it holds one
                                                                        // fewer until the next value arrives. With size 5
                                                                        // and values v1 to v7, checks run on v1-v5, v2-v6
                                                                        // and v3-v7.
                                                                        temp10CalcDataDict[i].Add(data);
                                                                        // A window size of 1 or less checks each value on
                                                                        // its own. Max minus Min is then 0, so no jump can
                                                                        // be flagged.
                                                                        if (temp10CalcDataDict[i].Count >= _meanWindowSize)
                                                                        {
                                                                            // The rule depends on the board position j. Boards
                                                                            // at index 3 and above use _PeakToPeakThreshold with
                                                                            // a 0.1 range gate. Boards 0 to 2 use the threshold
                                                                            // from field 3 with a 0.5 gate.
                                                                            if (j > 2)//如果是姿态通道
                                                                            {
                                                                                // DetectSpikesByStdDev is called only when the
                                                                                // window's range exceeds 0.1. A window of 1.00,
                                                                                // 1.02, 1.05, 1.01, 1.03 has range 0.05 and is
                                                                                // passed over without a check.
                                                                                if (temp10CalcDataDict[i].Max() - temp10CalcDataDict[i].Min() > 0.1)
                                                                                {
                                                                                    //窗口检测跳变
                                                                                    var errList = DetectSpikesByStdDev(temp10CalcDataDict[i], _PeakToPeakThreshold);
                                                                                    // Any non-empty result marks the channel. The flag
                                                                                    // is never cleared during this board, so one failing
                                                                                    // window gives exactly one error entry for that
                                                                                    // channel, however many windows fail.
                                                                                    if (errList.Count>0)
                                                                                    {
                                                                                        check10Item[i] = true;
                                                                                    }
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                // Boards 0 to 2 need a range above 0.5 before the
                                                                                // spike check. The window 2.0, 2.1, 2.9, 2.0, 2.1
                                                                                // has range 0.9 and is checked with
                                                                                // PeakToPeakThreshold. The window 2.0, 2.3, 2.1,
                                                                                // 2.2, 2.0 has range 0.3 and is not.
                                                                                if (temp10CalcDataDict[i].Max() - temp10CalcDataDict[i].Min() > 0.5)
                                                                                {
                                                                                    //窗口检测跳变
                                                                                    var errList = DetectSpikesByStdDev(temp10CalcDataDict[i], PeakToPeakThreshold);
                                                                                    if (errList.Count>0)
                                                                                    {
                                                                                        check10Item[i] = true;
                                                                                    }
                                                                                }
                                                                            }
                                                                          
                                                                            // RemoveAt(0) drops the oldest value and shifts the
                                                                            // rest forward, keeping the window in arrival order
                                                                            // for the next check.
                                                                            temp10CalcDataDict[i].RemoveAt(0);
                                                                        }

                                                                        // Every value goes into channelDataDict and onto the
                                                                        // raw line, whether or not its window was flagged.
                                                                        // The statistics therefore cover the whole drained
                                                                        // capture, up to the 6 MB cap.
                                                                        channelDataDict[i].Add(data);
                                                                        // Values are written with six decimals in the
                                                                        // current culture's number format, for example 1.5
                                                                        // as 1.500000. They are separated by "," with no
                                                                        // separator after the last one.
                                                                        writeData += data.ToString("F6");
                                                                        if (i < valueArray.Length-1)
                                                                        {
                                                                            writeData += ",";
                                                                        }
                                                                    }
                                                                    if (is10Avg)
                                                                    {
                                                                        // The line counter and the byte total advance once
                                                                        // per record, right after the line is written.
                                                                        saveindex++;
                                                                        writer.WriteLine(writeData);
                                                                        writeTotalLen += Encoding.UTF8.GetByteCount(writeData) + Environment.NewLine.Length;
                                                                        writer.Flush();
                                                                        // The cap is 1024*1024*6 = 6291456 bytes. Draining
                                                                        // stops once a line brings the total to or past it,
                                                                        // so the file can exceed the cap by at most one
                                                                        // line. Records still queued are neither logged nor
                                                                        // included in the statistics.
                                                                        if (writeTotalLen >= 1024*1024*6)
                                                                        {
                                                                            break;
                                                                        }
                                                                    }

                                                                }
                                                            }

                                                            // csvString collects one
                                                            // "name,average,stddev,peak-to-peak" row per
                                                            // channel, each followed by ";". It is split on ";"
                                                            // when the file is written.
                                                            string csvString = "";
                                                            // Exceptions while computing or writing statistics
                                                            // are swallowed here. One board's failure keeps the
                                                            // error entries added so far, and the loop still
                                                            // switches the bits off and moves to the next board.
                                                            try
                                                            {
                                                                // channelDataDict is empty only when every queued
                                                                // record was an empty array. That case gets a No
                                                                // data error, but unlike the empty-queue path it
                                                                // writes no CSV.
                                                                if (channelDataDict.Count > 0)
                                                                {
                                                                    // Keys run 0 to Count-1 because channels are created
                                                                    // in position order starting at 0, so walking by
                                                                    // index reaches every channel.
                                                                    for (int i = 0; i < channelDataDict.Count; i++)
                                                                    {
                                                                        // A jump error is named board_channel, for example
                                                                        // S1_Fx for board name S1 and channel Fx. Its text
                                                                        // follows the current UI language.
                                                                        if (check10Item[i])
                                                                        {
                                                                            ErrorInfo errorInfo = new ErrorInfo
                                                                            {
                                                                                Name = mSidMap[mComList[j]] + "_" + mChannelName[i],
                                                                                projectName = "Communication"
                                                                            };

                                                                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                                                            {
                                                                                errorInfo.info = "存在有跳变点";
                                                                            }
                                                                            else
                                                                            {
                                                                                errorInfo.info = "There are jump points";
                                                                            }

                                                                            // mErrorInfoList is shared with other threads, so
                                                                            // every add here and below takes _lockObj.
                                                                            lock (_lockObj)
                                                                            {
                                                                                mErrorInfoList.Add(errorInfo);
                                                                            }
                                                                        }

                                                                        if (channelDataDict[i].Count>0)
                                                                        {
                                                                            // Statistics per channel: the LINQ Average, a
                                                                            // standard deviation from CalculatePopulationStdDev
                                                                            // given the values and that mean, and peak-to-peak
                                                                            // as Max minus Min. For values 1.0, 2.0 and 3.0 the
                                                                            // average column reads 2.000000 and peak-to-peak
                                                                            // 2.000000.
                                                                            CalcDataModel calcDataModel = new CalcDataModel();
                                                                            calcDataModel.Name = mChannelName[i];
                                                                            double avg = channelDataDict[i].Average();
                                                                            double stdDev = CalculatePopulationStdDev(channelDataDict[i].ToArray(), avg);
                                                                            calcDataModel.AverageValue = avg.ToString("F6");
                                                                            calcDataModel.StandardDeviation = stdDev.ToString("F6");
                                                                            calcDataModel.PeakToPeak = (channelDataDict[i].Max() - channelDataDict[i].Min()).ToString("F6");
                                                                            // The row joins the same six-decimal strings stored
                                                                            // on calcDataModel, and calcDataModel is used only
                                                                            // to build this row.
                                                                            csvString += calcDataModel.Name + "," + calcDataModel.AverageValue + "," + calcDataModel.StandardDeviation + "," + calcDataModel.PeakToPeak;
                                                                            // Inside the loop i is always below Count, so every
                                                                            // row ends in ";", the last one included. The split
                                                                            // when writing uses RemoveEmptyEntries, which
                                                                            // discards the empty piece after the final ";".
                                                                            if (i < channelDataDict.Count)
                                                                            {
                                                                                csvString += ";";
                                                                            }
                                                                        }

                                                                    }

                                                                    // The statistics file is SerialPort_<protocol>.csv
                                                                    // in the board's Communication folder. The protocol
                                                                    // text goes into the file name unchanged, and a
                                                                    // repeat run overwrites the file.
                                                                    string name = comFolderPath + "\\SerialPort_" + d.Value.serialPortEthernetProtocol + ".csv";

                                                                    try
                                                                    {
                                                                        // The first row is a Chinese header meaning name,
                                                                        // average, standard deviation and difference. A
                                                                        // write failure is swallowed, leaving the raw log as
                                                                        // this board's only output.
                                                                        using (StreamWriter writer = new StreamWriter(name))
                                                                        {
                                                                            string firstLine = "名称,平均值,标准差,差值";
                                                                            writer.WriteLine(firstLine);

                                                                            string[] valueArray = csvString.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                                                                            foreach (var item in valueArray)
                                                                            {
                                                                                writer.WriteLine(item);
                                                                            }

                                                                            writer.Flush();
                                                                        }
                                                                    }
                                                                    catch (Exception)
                                                                    {

                                                                    }
                                                                }
                                                                else
                                                                {

                                                                    // The queue held records but none carried a value.
                                                                    // The board is reported as No data under its name
                                                                    // alone, with no channel suffix.
                                                                    ErrorInfo errorInfo = new ErrorInfo
                                                                    {
                                                                        Name = mSidMap[mComList[j]],
                                                                        projectName = "Communication"
                                                                    };

                                                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                                                    {
                                                                        errorInfo.info = "没有数据";
                                                                    }
                                                                    else
                                                                    {
                                                                        errorInfo.info = "No data";
                                                                    }

                                                                    lock (_lockObj)
                                                                    {
                                                                        mErrorInfoList.Add(errorInfo);
                                                                    }
                                                                }
                                                            }
                                                            catch (Exception)
                                                            {

                                                            }
                                                        }
                                                        else
                                                        {
                                                            // The queue was empty after capture. The board is
                                                            // reported as No data, and a CSV holding only the
                                                            // header row is still written, so a board that
                                                            // streamed nothing still leaves a statistics file.
                                                            ErrorInfo errorInfo = new ErrorInfo
                                                            {
                                                                Name = mSidMap[mComList[j]],
                                                                projectName = "Communication"
                                                            };

                                                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                                            {
                                                                errorInfo.info = "没有数据";
                                                            }
                                                            else
                                                            {
                                                                errorInfo.info = "No data";
                                                            }

                                                            lock (_lockObj)
                                                            {
                                                                mErrorInfoList.Add(errorInfo);
                                                            }
                                                            // CreateDirectory is needed because the AutoSave
                                                            // step, which would have created comFolderPath, was
                                                            // skipped on this path.
                                                            Directory.CreateDirectory(comFolderPath);
                                                            string name = comFolderPath + "\\SerialPort_" + d.Value.serialPortEthernetProtocol + ".csv";

                                                            try
                                                            {
                                                                using (StreamWriter writer = new StreamWriter(name))
                                                                {
                                                                    string firstLine = "名称,平均值,标准差,差值";
                                                                    writer.WriteLine(firstLine);
                                                                    writer.Flush();
                                                                }
                                                            }
                                                            catch (Exception) { }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Opening the shared port failed, which is fatal.
                                                        // Dispatcher.Invoke waits for the action, so this
                                                        // thread blocks until the user closes the dialog.
                                                        // mAutoTestFlag is then cleared on the UI thread and
                                                        // the menu text refreshed.
                                                        Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                                        {
                                                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                                            {
                                                                new MessageBoxDialog("错误","Failed to open the serial port :"+ConfigTestConmunicateViewModel.G_selected485COM).ShowDialog();
                                                            }
                                                            else
                                                            { 
                                                                new MessageBoxDialog ("Error", "Failed to open the serial port: " + ConfigTestConmunicateViewModel.G_selected485COM).ShowDialog();
                                                            }
                                                            mAutoTestFlag = false;//自动测试标志
                                                            OnSetMenuLanguage();
                                                        }));
                                                        // mIsStopTask and mAutoStopFlag are raised for other
                                                        // code to read. The break leaves only the board
                                                        // loop, after which the switch ends, the
                                                        // configuration is marked executed, and the foreach
                                                        // continues with later configurations.
                                                        mIsStopTask = true;
                                                        mAutoStopFlag = true;
                                                        break;
                                                    }

                                                    // Both bits of this board are switched off and the
                                                    // index advances by two. This happens after a
                                                    // capture, after a no-data result, and after a
                                                    // failed attempt to switch the bits on. The 10 ms
                                                    // pause separates switching this board off from
                                                    // switching the next one on.
                                                    tcpClientControl.SetState(exchangeBitIndex, 0);
                                                    tcpClientControl.SetState(exchangeBitIndex + 1, 0);
                                                    Thread.Sleep(10);
                                                    exchangeBitIndex += 2;
                                                }
                                            }
                                        }
                                        // Leaves the switch; the configuration is marked executed
                                        // below.
                                        break;
                                    case CommunicateType.Can:
                                        {
                                            // mTestCanProtol decides the path below. "Default"
                                            // uses AT text commands and the CAN FD style receive
                                            // thread; any other value uses data frames and an
                                            // extra DealDataThread_CAN worker.
                                            mTestCommunicate = 3;
                                            mTestCanProtol = d.Value.canConfig.Protocol;
                                            // All CAN boards share the queue under the key "CAN".
                                            // It is created or emptied here and emptied again
                                            // before each board.
                                            if (mAutoTestDataQueue.ContainsKey("CAN"))
                                            {
                                                mAutoTestDataQueue["CAN"].Clear();
                                            }
                                            else
                                            {
                                                mAutoTestDataQueue["CAN"] = new ConcurrentQueue<double[]>();
                                            }

                                            //收簇CAN
                                            int tcpClientIndex = 0;
                                            // tcpClientIndex plays the same role as
                                            // exchangeBitIndex: board number is switched through
                                            // bits tcpClientIndex and tcpClientIndex+1. canError
                                            // records a failed channel setup so the error can be
                                            // handled once after the channel loop.
                                            bool canError = false;
                                            // 创建线程运行接收方法
                                            isRunning = true;

                                            // The device type text picks the driver constant.
                                            // "USBCANFD_200U" opens a ZCAN_USBCANFD_200U and any
                                            // other value a ZCAN_USBCAN_2E_U, both at device index
                                            // 0. mDevHandle is kept in a field because the send
                                            // helpers and CloseCan run outside this method.
                                            if (ConfigTestConmunicateViewModel.G_SelectTypeCAN == "USBCANFD_200U")
                                            {
                                                mDevHandle = ZLGCAN.ZCAN_OpenDevice(ZLGCAN.ZCAN_USBCANFD_200U, 0, 0);
                                            }
                                            else
                                            {
                                                mDevHandle = ZLGCAN.ZCAN_OpenDevice(ZLGCAN.ZCAN_USBCAN_2E_U, 0, 0);
                                            }

                                            // The code treats IntPtr.Zero as a failed open. No
                                            // channel was set up, so the error path shows the
                                            // dialog, raises the stop flags and leaves the switch
                                            // without closing anything.
                                            if (mDevHandle == IntPtr.Zero)
                                            {
                                                Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                                {
                                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                                    {
                                                        new MessageBoxDialog("错误","CAN设备异常!").ShowDialog();
                                                    }
                                                    else
                                                    { 
                                                        new MessageBoxDialog("Error", "CAN device abnormal").ShowDialog();
                                                    }
                                                   
                                                    mAutoTestFlag = false;//自动测试标志
                                                    OnSetMenuLanguage();
                                                }));
                                                mIsStopTask = true;
                                                mAutoStopFlag = true;
                                                break;
                                            }
                                            else
                                            {
                                                if (ConfigTestConmunicateViewModel.G_SelectTypeCAN == "USBCANFD_200U")
                                                {
                                                    // Every channel from 0 to chn_max-1 is initialised
                                                    // in turn and gets its own background receive thread
                                                    // as soon as its handle is valid. Earlier channels
                                                    // can therefore already be receiving when a later
                                                    // one fails.
                                                    for (int i = 0; i < chn_max; i++)
                                                    {
                                                        chnHandle[i] = Init_chn_USBCANFD(mDevHandle, i);

                                                        // 检查初始化是否成功
                                                        if (chnHandle[i] == IntPtr.Zero)
                                                        {
                                                            // On a failed channel, isRunning is cleared, the run
                                                            // waits 100 ms, earlier channels are reset with
                                                            // ZCAN_ResetCAN, and the device is closed. The break
                                                            // then leaves only the channel loop, and canError
                                                            // carries the failure out.
                                                            isRunning = false;
                                                            Thread.Sleep(100);
                                                            for (int j = 0; j < i - 1; j++)
                                                            {
                                                                ZLGCAN.ZCAN_ResetCAN(chnHandle[j]);
                                                            }

                                                            ZLGCAN.ZCAN_CloseDevice(mDevHandle);
                                                            canError = true;
                                                            break;
                                                        }
                                                        // The Default protocol starts ReceiveThread_CANFD on
                                                        // each channel; any other protocol starts
                                                        // ReceiveThread. Each thread receives the device
                                                        // handle and its own channel handle and number in a
                                                        // ThreadParams. IsBackground lets the process exit
                                                        // without waiting for them.
                                                        if(mTestCanProtol == "Default")
                                                        {
                                                            ThreadParams threadPara_FD = new ThreadParams
                                                            {
                                                                devHandle = mDevHandle,
                                                                chnHandle = chnHandle[i],
                                                                chnNum = i
                                                            };

                                                            Thread receiveThread_CANFD = new Thread(ReceiveThread_CANFD)
                                                            {
                                                                IsBackground = true
                                                            };

                                                            receiveThread_CANFD.Start(threadPara_FD);
                                                        }
                                                        else
                                                        {
                                                            ThreadParams threadPara = new ThreadParams
                                                            {
                                                                devHandle = mDevHandle,
                                                                chnHandle = chnHandle[i],
                                                                chnNum = i
                                                            };

                                                            Thread receiveThread = new Thread(ReceiveThread)
                                                            {
                                                                IsBackground = true
                                                            };

                                                            receiveThread.Start(threadPara);
                                                        }
                                                       

                                                    }
                                                }
                                                else
                                                {
                                                    // The USBCAN-2E-U path repeats the 200U setup with
                                                    // Init_chn_USBCAN_E_U. Thread selection and failure
                                                    // handling are the same.
                                                    for(int i=0; i< chn_max; i++)
                                                    {
                                                        chnHandle[i] = Init_chn_USBCAN_E_U(mDevHandle, i);

                                                        // 检查初始化是否成功
                                                        if (chnHandle[i] == IntPtr.Zero)
                                                        {
                                                            isRunning = false;
                                                            Thread.Sleep(100);
                                                            for (int j = 0; j < i - 1; j++)
                                                            {
                                                                ZLGCAN.ZCAN_ResetCAN(chnHandle[j]);
                                                            }
                                                            canError = true;
                                                            ZLGCAN.ZCAN_CloseDevice(mDevHandle);
                                                            break;
                                                        }

                                                        // The receive thread is chosen by protocol exactly
                                                        // as for the 200U device.
                                                        if (mTestCanProtol == "Default")
                                                        {
                                                            ThreadParams threadPara_FD = new ThreadParams
                                                            {
                                                                devHandle = mDevHandle,
                                                                chnHandle = chnHandle[i],
                                                                chnNum = i
                                                            };

                                                            Thread receiveThread_CANFD = new Thread(ReceiveThread_CANFD)
                                                            {
                                                                IsBackground = true
                                                            };

                                                            receiveThread_CANFD.Start(threadPara_FD);
                                                        }
                                                        else
                                                        {
                                                            ThreadParams threadPara = new ThreadParams
                                                            {
                                                                devHandle = mDevHandle,
                                                                chnHandle = chnHandle[i],
                                                                chnNum = i
                                                            };

                                                            Thread receiveThread = new Thread(ReceiveThread)
                                                            {
                                                                IsBackground = true
                                                            };

                                                            receiveThread.Start(threadPara);
                                                        }
                                                    }
                                                }

                                                // A channel failure is fatal: the same dialog and
                                                // stop flags as a failed open, then a break out of
                                                // the switch. The device was already closed inside
                                                // the channel loop.
                                                if (canError)
                                                { 
                                                    
                                                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                                    {
                                                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                                        {
                                                            new MessageBoxDialog("错误", "CAN设备异常!").ShowDialog();
                                                        }
                                                        else
                                                        {
                                                            new MessageBoxDialog("Error", "CAN device abnormal").ShowDialog();
                                                        }
                                                        mAutoTestFlag = false;//自动测试标志
                                                        OnSetMenuLanguage();
                                                    }));
                                                    mIsStopTask = true;
                                                    mAutoStopFlag = true;
                                                    break;
                                                }

                                                // Only non-Default protocols start
                                                // DealDataThread_CAN, once per configuration,
                                                // alongside the per-channel receive threads.
                                                if (mTestCanProtol != "Default")
                                                {

                                                    Thread receiveThread_Dealdata = new Thread(DealDataThread_CAN)
                                                    {
                                                        IsBackground = true
                                                    };

                                                    receiveThread_Dealdata.Start();
                                                }

                                                // Boards are tested in mComList order. number also
                                                // picks the threshold rule in the jump check: above
                                                // 2 uses _PeakToPeakThreshold and a 0.1 gate.
                                                for (int number = 0; number < mComList.Count; number++)
                                                {

                                                    // CFIDL "?" asks the board's module for its sending
                                                    // frame ID. A true return means a reply arrived, and
                                                    // "$OK" in it means success. After every "$OK" is
                                                    // removed, the rest becomes mTestSendframeID; the
                                                    // reply "$OKNULL" leaves "NULL", which selects the
                                                    // fallback "0x80".
                                                    if (mDASModuleMap[mComList[number]].SendCommand("CFIDL", "?",
                                                        out string outMsg))
                                                    {
                                                        if (outMsg.Contains("$OK"))
                                                        {
                                                            string retStr = outMsg.Replace("$OK", "");

                                                            if (retStr == "NULL")
                                                            {
                                                                mTestSendframeID = "0x80";
                                                            }
                                                            else
                                                            {
                                                                mTestSendframeID = retStr;
                                                            }
                                                        }
                                                        else
                                                        {

                                                            // The board refused the query. It gets an error
                                                            // entry under projectName "Communicate" and is
                                                            // skipped. Its bits were never switched on, so only
                                                            // tcpClientIndex advances.
                                                            ErrorInfo errorInfo = new ErrorInfo
                                                            {
                                                                Name = mSidMap[mComList[number]],
                                                                projectName = "Communicate"
                                                            };

                                                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                                            {
                                                                errorInfo.info = "查询发送ID失败";
                                                            }
                                                            else
                                                            {
                                                                errorInfo.info = "Failed to query the sending ID";


                                                            }

                                                            lock (_lockObj)
                                                            {
                                                                mErrorInfoList.Add(errorInfo);
                                                            }
                                                            tcpClientIndex += 2;

                                                            continue;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // No reply to the query: same handling as a refusal,
                                                        // with a timeout message.
                                                        ErrorInfo errorInfo = new ErrorInfo
                                                        {
                                                            Name = mSidMap[mComList[number]],
                                                            projectName = "Communicate"
                                                        };

                                                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                                        {
                                                            errorInfo.info = "查询发送ID超时";
                                                        }
                                                        else
                                                        {
                                                            errorInfo.info = "Query send ID timeout";


                                                        }

                                                        lock (_lockObj)
                                                        {
                                                            mErrorInfoList.Add(errorInfo);
                                                        }
                                                        tcpClientIndex += 2;
                                                        continue;
                                                    }

                                                    // The queue is emptied 10 ms after the ID query, so
                                                    // nothing received before this board's capture is
                                                    // counted.
                                                    Thread.Sleep(10);
                                                    mAutoTestDataQueue["CAN"].Clear();


                                                    // SMPR goes to the board's own module, as in the
                                                    // serial case. outMsg is reused, overwriting the
                                                    // CFIDL reply that was already copied into
                                                    // mTestSendframeID.
                                                    mDASModuleMap[mComList[number]].SendCommand("SMPR", samplingRate, out outMsg);//设置采样频率
                                                    // If either SetState fails, control skips this block
                                                    // and reaches the control-board network dialog
                                                    // further down. Every path inside the block ends in
                                                    // continue or break.
                                                    if ( tcpClientControl.SetState(tcpClientIndex, 1) && tcpClientControl.SetState(tcpClientIndex+1, 1))
                                                    {
                                                        Thread.Sleep(10);

                                                        // On the Default path the board is driven by AT text
                                                        // commands over CAN. mReceviceOKflag is cleared
                                                        // first, so the wait below starts from false and
                                                        // ends only when something sets it to true.
                                                        // mCheckflag is raised before the first command is
                                                        // sent.
                                                        if (mTestCanProtol == "Default")
                                                        {
                                                            mLastReceviceStr = "";
                                                            mReceviceOKflag = false;
                                                            mCheckflag = true;

                                                            // AT+GETSD=STOP is sent before the sample-rate
                                                            // command. A false return from SendCanFdData is
                                                            // fatal: the dialog shows mTestSendframeID, CloseCan
                                                            // runs, and the board loop ends.
                                                            bool sendResult = SendCanFdData("AT+GETSD=STOP\r\n");

                                                            if (sendResult == false)
                                                            {
                                                                Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                                                {
                                                                   if(mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                                                    {
                                                                       new MessageBoxDialog("错误", "CAN设备异常! mTestSendframeID:" + mTestSendframeID).ShowDialog();
                                                                    }
                                                                   else
                                                                    {
                                                                        new MessageBoxDialog("Error", "CAN device abnormal, mTestSendframeID: " + mTestSendframeID).ShowDialog();
                                                                    }
                                                                    mAutoTestFlag = false;//自动测试标志
                                                                    OnSetMenuLanguage();
                                                                }));
                                                                mIsStopTask = true;
                                                                mAutoStopFlag = true;
                                                                CloseCan();
                                                                break;
                                                            }

                                                        
                                                            // AT+SMPR= with the rate text is sent 100 ms after
                                                            // STOP, for example "AT+SMPR=1000\r\n" for rate
                                                            // 1000.
                                                            Thread.Sleep(100);

                                                            // 发送AT+SMPR命令设置采样频率
                                                            bool sendResult_SMPR = SendCanFdData("AT+SMPR=" + samplingRate + "\r\n");
                                                            if (sendResult_SMPR == false)
                                                            {
                                                                Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                                                {
                                                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                                                    {
                                                                        new MessageBoxDialog("错误", "CAN设备异常! SMPR  mTestSendframeID:" + mTestSendframeID).ShowDialog();
                                                                    }
                                                                    else
                                                                    {
                                                                        new MessageBoxDialog("Error", "CAN device abnormal,SMPR  mTestSendframeID:" + mTestSendframeID).ShowDialog();
                                                                    }
                                                                    mAutoTestFlag = false;//自动测试标志
                                                                    OnSetMenuLanguage();
                                                                }));
                                                                mIsStopTask = true;
                                                                mAutoStopFlag = true;
                                                                CloseCan();
                                                                break;
                                                            }
                                                            else
                                                            {
                                                                // The wait for mReceviceOKflag makes up to 3001
                                                                // passes with a 1 ms sleep each. Thread.Sleep(1) can
                                                                // take longer than 1 ms, so the real limit is at
                                                                // least 3 s.
                                                                int waitCount = 0;
                                                                while (waitCount <= 3000)
                                                                {
                                                                    waitCount++;
                                                                    if (mReceviceOKflag)
                                                                    {
                                                                        break;
                                                                    }
                                                                    Thread.Sleep(1);
                                                                }

                                                                // No acknowledgement arrived. The board gets a
                                                                // command-timeout error, its bits are switched off,
                                                                // and the loop moves to the next board.
                                                                if (!mReceviceOKflag)
                                                                {
                                                                    ErrorInfo errorInfo = new ErrorInfo
                                                                    {
                                                                        Name = mSidMap[mComList[number]],
                                                                        projectName = "Communicate"
                                                                    };

                                                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                                                    {
                                                                        errorInfo.info = "发送指令超时";
                                                                    }
                                                                    else
                                                                    {
                                                                        errorInfo.info = "The sending of the command has timed out";
                                                                    }

                                                                    lock (_lockObj)
                                                                    {
                                                                        mErrorInfoList.Add(errorInfo);
                                                                    }
                                                                    tcpClientControl.SetState(tcpClientIndex, 0);
                                                                    tcpClientControl.SetState(tcpClientIndex + 1, 0);
                                                                    tcpClientIndex += 2;
                                                                    continue;
                                                                }

                                                                string signalType = "E";//"E"表示电

                                                                // The channel list is built from mChannalIndexList
                                                                // with two-digit padding: indexes 1, 2 and 12 give
                                                                // "(A01,A02,A12)". An index of 100 or more keeps all
                                                                // its digits, as in "A100". With an empty list the
                                                                // text stays "(" with no closing bracket.
                                                                string str1 = "(";


                                                                for (int i = 0; i < mChannalIndexList.Count; i++)
                                                                {
                                                                    str1 += "A";
                                                                    str1 += mChannalIndexList[i].ToString("D2"); // 补齐两位数

                                                                    if (i == mChannalIndexList.Count - 1)
                                                                    {
                                                                        str1 += ")";
                                                                    }
                                                                    else
                                                                    {
                                                                        str1 += ",";
                                                                    }
                                                                }


                                                                // Full request for the list above with
                                                                // mPointPerPackage 10:
                                                                // "AT+GETSD=(A01,A02,A12);E;10;\r\n".
                                                                string str2 = str1 + ";" + signalType + ";" + mPointPerPackage.ToString() + ";";
                                                                //根据路数发送获取命令
                                                                if (SendCanFdData("AT+GETSD=" + str2.ToString() + "\r\n"))
                                                                {
                                                                    // The protocol is started on mCanDASModule with the
                                                                    // number of values per package, which is channel
                                                                    // count times points per package, for example 3 × 10
                                                                    // = 30. On false the board is skipped with no error
                                                                    // entry, its bits switched off.
                                                                    bool result = mCanDASModule.OnRunNewworkProtocol("ENG", "Default", mChannalIndexList.Count * mPointPerPackage);

                                                                    if (result == false)
                                                                    {
                                                                        tcpClientControl.SetState(tcpClientIndex, 0);
                                                                        tcpClientControl.SetState(tcpClientIndex + 1, 0);
                                                                        tcpClientIndex += 2;
                                                                        continue;
                                                                    }
                                                                    // Capture window as in the serial case.
                                                                    // mIsTestRealTime is raised for _G_Board_Time
                                                                    // seconds and cleared before AT+GETSD=STOP ends
                                                                    // streaming. The protocol is stopped 500 ms later,
                                                                    // and only then is the queue read.
                                                                    mIsTestRealTime = true;
                                                                    DateTime tempTimer = System.DateTime.Now;

                                                                    while (true)
                                                                    {
                                                                        var dayTimeSpan = System.DateTime.Now - tempTimer;
                                                                        if (dayTimeSpan.TotalMilliseconds > _G_Board_Time * 1000)
                                                                        {
                                                                            break;
                                                                        }
                                                                        Thread.Sleep(1);
                                                                    }
                                                                    mIsTestRealTime = false;
                                                                    SendCanFdData("AT+GETSD=STOP\r\n");
                                                                    Thread.Sleep(500);
                                                                    mCanDASModule.OnStopNeworkProtocol();

                                                                    // Output folders follow the serial layout:
                                                                    // <root>\<board name>\Communication, with the raw
                                                                    // log in its AutoSave subfolder.
                                                                    string comFolderPath = projectPath + "\\" + mSidMap[mComList[number]] + "\\Communication";

                                                                    string autoSaveFolderPath = comFolderPath + "\\AutoSave";

                                                                    // The drain and checks match the serial case, except
                                                                    // that the threshold rule is chosen by number.
                                                                    if (mAutoTestDataQueue["CAN"].Count > 0)
                                                                    {
                                                                        if (!Directory.Exists(autoSaveFolderPath))
                                                                        {
                                                                            Directory.CreateDirectory(autoSaveFolderPath);
                                                                        }

                                                                        // Fresh per-board state, so no channel list, window
                                                                        // or flag from the previous board survives.
                                                                        Dictionary<int, List<double>> channelDataDict = new Dictionary<int, List<double>>();
                                                                        Dictionary<int, List<double>> tempChannelDataDict = new Dictionary<int, List<double>>();
                                                                        Dictionary<int, List<double>> autoCalcDataDict = new Dictionary<int, List<double>>();
                                                                        Dictionary<int, bool> checkItem = new Dictionary<int, bool>();

                                                                        Dictionary<int, List<double>> temp10channelDataDict = new Dictionary<int, List<double>>();
                                                                        Dictionary<int, List<double>> temp10CalcDataDict = new Dictionary<int, List<double>>();
                                                                        Dictionary<int, bool> check10Item = new Dictionary<int, bool>();
                                                                        // One raw log per board capture, named by local time
                                                                        // to the second and overwritten if the same name
                                                                        // already exists.
                                                                        using (StreamWriter writer = new StreamWriter(autoSaveFolderPath+ "\\iDASRD Channel Data " + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".txt"))
                                                                        {
                                                                            long writeTotalLen = 0;
                                                                            string writeData = "";
                                                                            // Header from mChannelName joined by ";", one name
                                                                            // per entry in mChannalIndexList.
                                                                            for (int i = 0; i < mChannalIndexList.Count; i++)
                                                                            {
                                                                                writeData += mChannelName[i];


                                                                                if (i < mChannalIndexList.Count - 1)
                                                                                {
                                                                                    writeData += ";";
                                                                                }
                                                                            }
                                                                            writer.WriteLine(writeData);
                                                                            writeTotalLen += Encoding.UTF8.GetByteCount(writeData) + Environment.NewLine.Length;
                                                                            writer.Flush();

                                                                            int saveindex = 0;
                                                                            while (true)
                                                                            {
                                                                              
                                                                                // An empty queue ends the drain; records that arrive
                                                                                // after this point are not counted.
                                                                                if (mAutoTestDataQueue["CAN"].IsEmpty)
                                                                                {
                                                                                    Thread.Sleep(1);
                                                                                    break;
                                                                                }
                                                                                bool peak = mAutoTestDataQueue["CAN"].TryDequeue(out double[] valueArray);
                                                                                if (!peak)
                                                                                {
                                                                                    Thread.Sleep(1);
                                                                                    continue;
                                                                                }


                                                                                // Each record becomes one line "index=v0,v1,...". A
                                                                                // first record of 1.5 and -0.25 is written as
                                                                                // "0=1.500000,-0.250000".
                                                                                bool is10Avg = true;//处理每10条数据的平均
                                                                                if (is10Avg)
                                                                                {
                                                                                    writeData = saveindex + "=";
                                                                                }


                                                                                for (int i = 0; i < valueArray.Length; i++)
                                                                                {
                                                                                    // A channel's lists and flag are created the first
                                                                                    // time its position appears in a record.
                                                                                    if (!channelDataDict.ContainsKey(i))
                                                                                    {
                                                                                        channelDataDict[i] = new List<double>();
                                                                                        tempChannelDataDict[i] = new List<double>();
                                                                                        autoCalcDataDict[i] = new List<double>();
                                                                                        checkItem[i] = false;
                                                                                        temp10CalcDataDict[i] = new List<double>();
                                                                                        check10Item[i] = false;
                                                                                        temp10channelDataDict[i] = new List<double>();
                                                                                    }
                                                                                    var data = valueArray[i];
                                                                                    if (is10Avg)
                                                                                    {
                                                                                        if (tempChannelDataDict[i].Count > 0)
                                                                                        {
                                                                                            data = tempChannelDataDict[i].Average();
                                                                                            tempChannelDataDict[i].Clear();
                                                                                        }
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        tempChannelDataDict[i].Add(valueArray[i]);
                                                                                        continue;
                                                                                    }

                                                                                    // With _meanWindowSize 3 and values 0.1, 0.9, 0.2,
                                                                                    // 0.3, checks run on 0.1-0.9-0.2 (range 0.8) and
                                                                                    // then on 0.9-0.2-0.3 (range 0.7).
                                                                                    temp10CalcDataDict[i].Add(data);
                                                                                    if (temp10CalcDataDict[i].Count >= _meanWindowSize)
                                                                                    {
                                                                                        // Boards above index 2 switch to
                                                                                        // _PeakToPeakThreshold and the 0.1 gate, the same
                                                                                        // rule the serial case applies by j.
                                                                                        if (number > 2)//如果是姿态通道
                                                                                        {
                                                                                            if (temp10CalcDataDict[i].Max() - temp10CalcDataDict[i].Min() > 0.1)
                                                                                            {
                                                                                                //窗口检测跳变
                                                                                                var errList = DetectSpikesByStdDev(temp10CalcDataDict[i], _PeakToPeakThreshold);
                                                                                                if (errList.Count > 0)
                                                                                                {
                                                                                                    check10Item[i] = true;
                                                                                                }
                                                                                            }
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            // The 0.5 gate: only windows spanning more than 0.5
                                                                                            // are passed to DetectSpikesByStdDev.
                                                                                            if (temp10CalcDataDict[i].Max() - temp10CalcDataDict[i].Min() > 0.5)
                                                                                            {
                                                                                                //窗口检测跳变
                                                                                                var errList = DetectSpikesByStdDev(temp10CalcDataDict[i], PeakToPeakThreshold);
                                                                                                if (errList.Count > 0)
                                                                                                {
                                                                                                    check10Item[i] = true;
                                                                                                }
                                                                                            }
                                                                                        }

                                                                                        // Dropping the oldest value slides the window
                                                                                        // forward by one.
                                                                                        temp10CalcDataDict[i].RemoveAt(0);
                                                                                    }
                                                                                    // Every value enters the statistics list, including
                                                                                    // values from windows that were flagged.
                                                                                    channelDataDict[i].Add(data);

                                                                                    // Six-decimal text with "," between values and none
                                                                                    // after the last.
                                                                                    writeData += data.ToString("F6");
                                                                                    if (i < valueArray.Length - 1)
                                                                                    {
                                                                                        writeData += ",";
                                                                                    }
                                                                                }

                                                                                if (is10Avg)
                                                                                {
                                                                                    // Lines are numbered only when written, so saveindex
                                                                                    // equals the number of records logged.
                                                                                    saveindex++;
                                                                                    writer.WriteLine(writeData);
                                                                                    writeTotalLen += Encoding.UTF8.GetByteCount(writeData) + Environment.NewLine.Length;
                                                                                    writer.Flush();
                                                                                    // 检查文件大小是否超过 6MB
                                                                                    if (writeTotalLen >= 1024 * 1024 * 6)
                                                                                    {
                                                                                        // Stopping at the cap leaves later records in the
                                                                                        // queue; the queue is cleared before the next
                                                                                        // board's capture.
                                                                                        break;
                                                                                    }
                                                                                }
                                                                            }
                                                                        }

                                                                        // Same row format as the serial CSV: name, average,
                                                                        // standard deviation and peak-to-peak, each row
                                                                        // ending in ";".
                                                                        string csvString = "";
                                                                        try
                                                                        {
                                                                            if (channelDataDict.Count > 0)
                                                                            {
                                                                                for (int i = 0; i < channelDataDict.Count; i++)
                                                                                {
                                                                                    // check10Item has an entry for every key in
                                                                                    // channelDataDict because both are created together,
                                                                                    // so this lookup always finds one.
                                                                                    if (check10Item[i])
                                                                                    {
                                                                                        ErrorInfo errorInfo = new ErrorInfo
                                                                                        {
                                                                                            Name = mSidMap[mComList[number]] + "_" + mChannelName[i],
                                                                                            projectName = "Communication"
                                                                                        };

                                                                                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                                                                        {
                                                                                            errorInfo.info = "存在有跳变点";
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            errorInfo.info = "There are jump points";
                                                                                        }

                                                                                        lock (_lockObj)
                                                                                        {
                                                                                            mErrorInfoList.Add(errorInfo);
                                                                                        }
                                                                                    }

                                                                                    if (channelDataDict[i].Count > 0)
                                                                                    {
                                                                                        // Average, deviation from CalculatePopulationStdDev
                                                                                        // and Max minus Min per channel, each formatted to
                                                                                        // six decimals. Values 4.0 and 6.0 give an average
                                                                                        // of 5.000000 and a peak-to-peak of 2.000000.
                                                                                        CalcDataModel calcDataModel = new CalcDataModel();
                                                                                        calcDataModel.Name = mChannelName[i];
                                                                                        double avg = channelDataDict[i].Average();
                                                                                        double stdDev = CalculatePopulationStdDev(channelDataDict[i].ToArray(), avg);
                                                                                        calcDataModel.AverageValue = avg.ToString("F6");
                                                                                        calcDataModel.StandardDeviation = stdDev.ToString("F6");
                                                                                        calcDataModel.PeakToPeak = (channelDataDict[i].Max() - channelDataDict[i].Min()).ToString("F6");

                                                                                        csvString += calcDataModel.Name + "," + calcDataModel.AverageValue + "," + calcDataModel.StandardDeviation + "," + calcDataModel.PeakToPeak;
                                                                                        // Every row gets a trailing ";", which the split
                                                                                        // with RemoveEmptyEntries discards when writing.
                                                                                        if (i < channelDataDict.Count)
                                                                                        {
                                                                                            csvString += ";";
                                                                                        }
                                                                                    }

                                                                                }

                                                                                // The CAN statistics file is CAN_<protocol>.csv,
                                                                                // placed next to the AutoSave folder.
                                                                                string name = comFolderPath + "\\CAN_" + d.Value.canConfig.Protocol + ".csv";

                                                                                try
                                                                                {
                                                                                    // Chinese header row, then one row per channel. A
                                                                                    // write failure is swallowed and the board loop
                                                                                    // continues.
                                                                                    using (StreamWriter writer = new StreamWriter(name))
                                                                                    {
                                                                                        string firstLine = "名称,平均值,标准差,差值";
                                                                                        writer.WriteLine(firstLine);

                                                                                        string[] valueArray = csvString.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                                                                                        foreach (var item in valueArray)
                                                                                        {
                                                                                            writer.WriteLine(item);
                                                                                        }

                                                                                        writer.Flush();
                                                                                    }
                                                                                }
                                                                                catch (Exception)
                                                                                {

                                                                                }
                                                                            }
                                                                            else
                                                                            {

                                                                                // Records existed but carried no values: No data,
                                                                                // with no CSV written.
                                                                                ErrorInfo errorInfo = new ErrorInfo
                                                                                {
                                                                                    Name = mSidMap[mComList[number]],
                                                                                    projectName = "Communication"
                                                                                };

                                                                                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                                                                {
                                                                                    errorInfo.info = "没有数据";
                                                                                }
                                                                                else
                                                                                {
                                                                                    errorInfo.info = "No data";
                                                                                }

                                                                                lock (_lockObj)
                                                                                {
                                                                                    mErrorInfoList.Add(errorInfo);
                                                                                }
                                                                            }
                                                                        }
                                                                        catch (Exception) { }
                                                                    }
                                                                    else
                                                                    {
                                                                        // Empty queue: a No data error and a header-only
                                                                        // CAN_<protocol>.csv.
                                                                        ErrorInfo errorInfo = new ErrorInfo
                                                                        {
                                                                            Name = mSidMap[mComList[number]],
                                                                            projectName = "Communication"
                                                                        };

                                                                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                                                        {
                                                                            errorInfo.info = "没有数据";
                                                                        }
                                                                        else
                                                                        {
                                                                            errorInfo.info = "No data";
                                                                        }

                                                                        lock (_lockObj)
                                                                        {
                                                                            mErrorInfoList.Add(errorInfo);
                                                                        }
                                                                        // comFolderPath is created here because the AutoSave
                                                                        // step that creates it was skipped.
                                                                        Directory.CreateDirectory(comFolderPath);
                                                                        string name = comFolderPath + "\\CAN_" + d.Value.canConfig.Protocol + ".csv";
                                                                        try
                                                                        {
                                                                            using (StreamWriter writer = new StreamWriter(name))
                                                                            {
                                                                                string firstLine = "名称,平均值,标准差,差值";
                                                                                writer.WriteLine(firstLine);
                                                                                writer.Flush();
                                                                            }
                                                                        }
                                                                        catch (Exception)
                                                                        {

                                                                        }
                                                                    }

                                                                    // Board finished: both bits off, index advanced by
                                                                    // two, and continue goes to the next board.
                                                                    tcpClientControl.SetState(tcpClientIndex, 0);
                                                                    tcpClientControl.SetState(tcpClientIndex + 1, 0);
                                                                    tcpClientIndex += 2;
                                                                    continue;
                                                                }
                                                                else
                                                                {
                                                                    // The AT+GETSD request could not be sent. This is
                                                                    // fatal: CloseCan runs and the board loop ends.
                                                                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                                                    {
                                                                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                                                        {
                                                                            new MessageBoxDialog("错误","CAN设备异常!").ShowDialog();
                                                                        }
                                                                        else
                                                                        {
                                                                            new MessageBoxDialog("Error", "CAN device abnormal").ShowDialog();
                                                                        }
                                                                        mAutoTestFlag = false;//自动测试标志
                                                                        OnSetMenuLanguage();
                                                                    }));
                                                                    mIsStopTask = true;
                                                                    mAutoStopFlag = true;
                                                                    CloseCan();
                                                                    break;
                                                                }
                                                            }

                                                        }


                                                        // Non-Default protocols skip the AT commands and
                                                        // read three data frame IDs with CTXIDL "?". A reply
                                                        // of "NULL" selects fallback IDs 0x291, 0x292 and
                                                        // 0x293. Otherwise the comma-separated reply
                                                        // supplies the three IDs in order through
                                                        // ConvertStringToNumber.
                                                        if (mDASModuleMap[mComList[number]].SendCommand("CTXIDL", "?",
                                                           out outMsg))
                                                        {
                                                            if (outMsg.Contains("$OK"))
                                                            {
                                                                string retStr = outMsg.Replace("$OK", "");

                                                                if (retStr == "NULL")
                                                                {
                                                                    mFxFyDataId = ConvertStringToNumber("0x291");
                                                                    mFzMxDataId = ConvertStringToNumber("0x292");
                                                                    mMyMzDataId = ConvertStringToNumber("0x293");
                                                                }
                                                                else
                                                                {
                                                                    // Fewer than three parts leaves mFxFyDataId,
                                                                    // mFzMxDataId and mMyMzDataId at whatever they
                                                                    // already held, which may come from an earlier
                                                                    // board. Parts beyond the third are ignored.
                                                                    string[] valueArray = retStr.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                                                    if (valueArray.Length > 2)
                                                                    {
                                                                        mFxFyDataId = ConvertStringToNumber(valueArray[0]);
                                                                        mFzMxDataId = ConvertStringToNumber(valueArray[1]);
                                                                        mMyMzDataId = ConvertStringToNumber(valueArray[2]);
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // The receiving-ID query was refused. The board is
                                                                // skipped with an error tagged "Communicate", and
                                                                // its bits were never switched on.
                                                                ErrorInfo errorInfo = new ErrorInfo
                                                                {
                                                                    Name = mSidMap[mComList[number]],
                                                                    projectName = "Communicate"
                                                                };

                                                                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                                                {
                                                                    errorInfo.info = "查询接收ID失败";
                                                                }
                                                                else
                                                                {
                                                                    errorInfo.info = "Failed to query the receiving ID";


                                                                }

                                                                lock (_lockObj)
                                                                {
                                                                    mErrorInfoList.Add(errorInfo);
                                                                }
                                                                tcpClientIndex += 2;
                                                                continue;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // No reply to the receiving-ID query: the board is
                                                            // skipped with a timeout error.
                                                            ErrorInfo errorInfo = new ErrorInfo
                                                            {
                                                                Name = mSidMap[mComList[number]],
                                                                projectName = "Communicate"
                                                            };

                                                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                                            {
                                                                errorInfo.info = "查询接收ID超时";
                                                            }
                                                            else
                                                            {
                                                                errorInfo.info = "Query receiving ID timeout";


                                                            }

                                                            lock (_lockObj)
                                                            {
                                                                mErrorInfoList.Add(errorInfo);
                                                            }
                                                            tcpClientIndex += 2;
                                                            continue;
                                                        }



                                                        // retResult is the sampling period in milliseconds.
                                                        // A rate of 100 gives 10.0; a rate of 3 gives
                                                        // 333.33, which the uint cast truncates to 333.
                                                        // Rates above 1000 give values below 1 that truncate
                                                        // to 0. Non-numeric rate text throws into the outer
                                                        // catch.
                                                        double retResult = 1000.0 / Convert.ToInt32(samplingRate);

                                                        // SendCanData(false, period) is sent before any
                                                        // start. If it fails the device is treated as
                                                        // faulty: CloseCan runs and the board loop ends.
                                                        if (SendCanData(false, (uint)retResult) == false)
                                                        {
                                                            Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                                            {
                                                                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                                                {
                                                                    new MessageBoxDialog("错误", "CAN设备异常!").ShowDialog();
                                                                }
                                                                else
                                                                {
                                                                    new MessageBoxDialog("Error", "CAN device abnormal").ShowDialog();
                                                                }
                                                                mAutoTestFlag = false;//自动测试标志
                                                                OnSetMenuLanguage();
                                                            }));
                                                            mIsStopTask = true;
                                                            mAutoStopFlag = true;
                                                            CloseCan();
                                                            break;
                                                        }
                                                        // mCanAllDataQueue is emptied. mClearCanDataFlag is
                                                        // then held false for about 30 ms and true for about
                                                        // 30 ms, and this sequence finishes before the start
                                                        // frame is sent.
                                                        mCanAllDataQueue.Clear();

                                                        mClearCanDataFlag = false;
                                                        Thread.Sleep(30);
                                                        mClearCanDataFlag = true;
                                                        Thread.Sleep(30);
                                                        //根据路数发送获取命令
                                                        if (SendCanData(true, (uint)retResult))
                                                        {
                                                            // The start frame was accepted. The capture runs for
                                                            // _G_Board_Time seconds with mIsTestRealTime raised.
                                                            // SendCanData(false, 0) then stops it, and the queue
                                                            // is read 500 ms later. This path does not call
                                                            // OnStopNeworkProtocol.
                                                            mIsTestRealTime = true;

                                                            DateTime tempTimer = System.DateTime.Now;

                                                            while (true)
                                                            {
                                                                var dayTimeSpan = System.DateTime.Now - tempTimer;
                                                                if (dayTimeSpan.TotalMilliseconds > _G_Board_Time * 1000)
                                                                {
                                                                    break;
                                                                }
                                                                Thread.Sleep(1);
                                                            }
                                                            mIsTestRealTime = false;
                                                            SendCanData(false, 0);
                                                            Thread.Sleep(500);
                                                            // Same folder layout as the Default path, so both
                                                            // CAN paths write to the same Communication folder
                                                            // for a board.
                                                            string comFolderPath = projectPath + "\\" + mSidMap[mComList[number]] + "\\Communication";

                                                            // The count is read once after the pause to choose
                                                            // between processing and the no-data path.
                                                            if (mAutoTestDataQueue["CAN"].Count > 0)
                                                            {
                                                                string autoSaveFolderPath = comFolderPath + "\\AutoSave";
                                                                if (!Directory.Exists(autoSaveFolderPath))
                                                                {
                                                                    Directory.CreateDirectory(autoSaveFolderPath);
                                                                }
                                                                // New per-board dictionaries, so channel lists and
                                                                // jump flags start empty for every board.
                                                                Dictionary<int, List<double>> channelDataDict = new Dictionary<int, List<double>>();
                                                                Dictionary<int, List<double>> tempChannelDataDict = new Dictionary<int, List<double>>();
                                                                Dictionary<int, List<double>> autoCalcDataDict = new Dictionary<int, List<double>>();
                                                                Dictionary<int, bool> checkItem = new Dictionary<int, bool>();

                                                                Dictionary<int, List<double>> temp10channelDataDict = new Dictionary<int, List<double>>();
                                                                Dictionary<int, List<double>> temp10CalcDataDict = new Dictionary<int, List<double>>();
                                                                Dictionary<int, bool> check10Item = new Dictionary<int, bool>();
                                                                // The raw log is opened in AutoSave under a
                                                                // time-stamped name; the using block closes it after
                                                                // the drain.
                                                                using (StreamWriter writer = new StreamWriter(autoSaveFolderPath+ "\\iDASRD Channel Data " + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".txt"))
                                                                {
                                                                    long writeTotalLen = 0;

                                                                    string writeData = "";
                                                                    // Header of channel names joined by ";".
                                                                    // mChannelName must cover every index of
                                                                    // mChannalIndexList.
                                                                    for (int i = 0; i < mChannalIndexList.Count; i++)
                                                                    {
                                                                        writeData += mChannelName[i];


                                                                        if (i < mChannalIndexList.Count - 1)
                                                                        {
                                                                            writeData += ";";
                                                                        }
                                                                    }

                                                                    writer.WriteLine(writeData);
                                                                    writeTotalLen += Encoding.UTF8.GetByteCount(writeData) + Environment.NewLine.Length;
                                                                    writer.Flush();

                                                                    // saveindex starts at 0 for each board's log.
                                                                    int saveindex = 0;
                                                                    while (true)
                                                                    {

                                                                        // The drain stops at the first empty read and does
                                                                        // not wait for late frames.
                                                                        if (mAutoTestDataQueue["CAN"].IsEmpty)
                                                                        {
                                                                            Thread.Sleep(1);
                                                                            break;
                                                                        }
                                                                        bool peak = mAutoTestDataQueue["CAN"].TryDequeue(out double[] valueArray);
                                                                        if (!peak)
                                                                        {
                                                                            Thread.Sleep(1);
                                                                            continue;
                                                                        }

                                                                        bool is10Avg = true;//处理每10条数据的平均

                                                                        if (is10Avg)
                                                                        {
                                                                            // The index prefix comes first, so each line starts
                                                                            // "n=".
                                                                            writeData = saveindex + "=";
                                                                        }


                                                                        for (int i = 0; i < valueArray.Length; i++)
                                                                        {
                                                                            // The first record containing position i creates
                                                                            // channel i's lists and sets its jump flag to false.
                                                                            if (!channelDataDict.ContainsKey(i))
                                                                            {
                                                                                channelDataDict[i] = new List<double>();
                                                                                tempChannelDataDict[i] = new List<double>();
                                                                                autoCalcDataDict[i] = new List<double>();
                                                                                checkItem[i] = false;

                                                                                temp10CalcDataDict[i] = new List<double>();
                                                                                check10Item[i] = false;
                                                                                temp10channelDataDict[i] = new List<double>();

                                                                            }

                                                                            var data = valueArray[i];
                                                                            if (is10Avg)
                                                                            {
                                                                                if (tempChannelDataDict[i].Count > 0)
                                                                                {
                                                                                    data = tempChannelDataDict[i].Average();
                                                                                    tempChannelDataDict[i].Clear();
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                tempChannelDataDict[i].Add(valueArray[i]);
                                                                                continue;
                                                                            }

                                                                            // The window fills to _meanWindowSize, is checked,
                                                                            // and loses its oldest value, so each check covers
                                                                            // the latest _meanWindowSize values.
                                                                            temp10CalcDataDict[i].Add(data);
                                                                            if (temp10CalcDataDict[i].Count >= _meanWindowSize)
                                                                            {
                                                                                // Board positions above 2 use _PeakToPeakThreshold
                                                                                // and the 0.1 gate; the others use the 0.5 gate.
                                                                                if (number > 2)//如果是姿态通道
                                                                                {
                                                                                    if (temp10CalcDataDict[i].Max() - temp10CalcDataDict[i].Min() > 0.1)
                                                                                    {
                                                                                        //窗口检测跳变
                                                                                        var errList = DetectSpikesByStdDev(temp10CalcDataDict[i], _PeakToPeakThreshold);
                                                                                        if (errList.Count > 0)
                                                                                        {
                                                                                            check10Item[i] = true;
                                                                                        }
                                                                                    }
                                                                                }
                                                                                else
                                                                                {
                                                                                    // Example: window 0.0, 0.2, 0.8 has range 0.8 > 0.5,
                                                                                    // so it is checked; window 0.0, 0.2, 0.4 has range
                                                                                    // 0.4 and is not.
                                                                                    if (temp10CalcDataDict[i].Max() - temp10CalcDataDict[i].Min() > 0.5)
                                                                                    {
                                                                                        //窗口检测跳变
                                                                                        var errList = DetectSpikesByStdDev(temp10CalcDataDict[i], PeakToPeakThreshold);
                                                                                        if (errList.Count > 0)
                                                                                        {
                                                                                            check10Item[i] = true;
                                                                                        }
                                                                                    }
                                                                                }

                                                                                // Slide the window by dropping its oldest value.
                                                                                temp10CalcDataDict[i].RemoveAt(0);
                                                                            }
                                                                            // The value is stored for the statistics whether or
                                                                            // not its window was checked.
                                                                            channelDataDict[i].Add(data);

                                                                            writeData += data.ToString("F6");
                                                                            if (i < valueArray.Length - 1)
                                                                            {
                                                                                writeData += ",";
                                                                            }
                                                                        }

                                                                        if (is10Avg)
                                                                        {
                                                                            // Line number, line write, byte count and flush
                                                                            // happen together for each record.
                                                                            saveindex++;
                                                                            writer.WriteLine(writeData);
                                                                            writeTotalLen += Encoding.UTF8.GetByteCount(writeData) + Environment.NewLine.Length;
                                                                            writer.Flush();
                                                                            // 检查文件大小是否超过 6MB
                                                                            if (writeTotalLen >=1024 * 1024 * 6)
                                                                            {
                                                                                // At 6291456 bytes or more the drain stops, and any
                                                                                // remaining records are left for the clear before
                                                                                // the next board.
                                                                                break;
                                                                            }
                                                                        }
                                                                    }
                                                                }

                                                                // Rows for the CAN statistics file, one per channel,
                                                                // separated by ";".
                                                                string csvString = "";
                                                                try
                                                                {
                                                                    if (channelDataDict.Count > 0)
                                                                    {
                                                                        for (int i = 0; i < channelDataDict.Count; i++)
                                                                        {
                                                                            // One jump error per flagged channel, named
                                                                            // board_channel.
                                                                            if (check10Item[i])
                                                                            {
                                                                                ErrorInfo errorInfo = new ErrorInfo
                                                                                {
                                                                                    Name = mSidMap[mComList[number]] + "_" + mChannelName[i],
                                                                                    projectName = "Communication"
                                                                                };

                                                                                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                                                                {
                                                                                    errorInfo.info = "存在有跳变点";
                                                                                }
                                                                                else
                                                                                {
                                                                                    errorInfo.info = "There are jump points";
                                                                                }

                                                                                lock (_lockObj)
                                                                                {
                                                                                    mErrorInfoList.Add(errorInfo);
                                                                                }
                                                                            }

                                                                            // Example: values 10.0, 10.5, 9.5 give an average of
                                                                            // 10.000000 and a peak-to-peak of 1.000000.
                                                                            if (channelDataDict[i].Count > 0)
                                                                            {
                                                                                CalcDataModel calcDataModel = new CalcDataModel();
                                                                                calcDataModel.Name = mChannelName[i];
                                                                                double avg = channelDataDict[i].Average();
                                                                                double stdDev = CalculatePopulationStdDev(channelDataDict[i].ToArray(), avg);
                                                                                calcDataModel.AverageValue = avg.ToString("F6");
                                                                                calcDataModel.StandardDeviation = stdDev.ToString("F6");
                                                                                calcDataModel.PeakToPeak = (channelDataDict[i].Max() - channelDataDict[i].Min()).ToString("F6");

                                                                                csvString += calcDataModel.Name + "," + calcDataModel.AverageValue + "," + calcDataModel.StandardDeviation + "," + calcDataModel.PeakToPeak;
                                                                                // Each row is closed with ";", and the empty piece
                                                                                // after the last one is dropped when writing.
                                                                                if (i < channelDataDict.Count)
                                                                                {
                                                                                    csvString += ";";
                                                                                }
                                                                            }

                                                                        }

                                                                        // Same CAN_<protocol>.csv name as the Default path,
                                                                        // so either CAN path overwrites the other's file for
                                                                        // a board.
                                                                        string name = comFolderPath + "\\CAN_" + d.Value.canConfig.Protocol + ".csv";

                                                                        try
                                                                        {
                                                                            using (StreamWriter writer = new StreamWriter(name))
                                                                            {
                                                                                string firstLine = "名称,平均值,标准差,差值";
                                                                                writer.WriteLine(firstLine);

                                                                                string[] valueArray = csvString.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                                                                                foreach (var item in valueArray)
                                                                                {
                                                                                    writer.WriteLine(item);
                                                                                }

                                                                                writer.Flush();
                                                                            }
                                                                        }
                                                                        catch (Exception)
                                                                        {

                                                                        }
                                                                    }
                                                                    else
                                                                    {

                                                                        // Queue had records but no values: No data, without
                                                                        // a CSV.
                                                                        ErrorInfo errorInfo = new ErrorInfo
                                                                        {
                                                                            Name = mSidMap[mComList[number]],
                                                                            projectName = "Communication"
                                                                        };

                                                                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                                                        {
                                                                            errorInfo.info = "没有数据";
                                                                        }
                                                                        else
                                                                        {
                                                                            errorInfo.info = "No data";
                                                                        }

                                                                        lock (_lockObj)
                                                                        {
                                                                            mErrorInfoList.Add(errorInfo);
                                                                        }
                                                                    }
                                                                }
                                                                catch (Exception) { }
                                                            }
                                                            else
                                                            {
                                                                // Empty queue: No data plus a header-only CSV, after
                                                                // creating the folder.
                                                                ErrorInfo errorInfo = new ErrorInfo
                                                                {
                                                                    Name = mSidMap[mComList[number]],
                                                                    projectName = "Communication"
                                                                };

                                                                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                                                {
                                                                    errorInfo.info = "没有数据";
                                                                }
                                                                else
                                                                {
                                                                    errorInfo.info = "No data";
                                                                }

                                                                lock (_lockObj)
                                                                {
                                                                    mErrorInfoList.Add(errorInfo);
                                                                }
                                                                // comFolderPath is created here because AutoSave was
                                                                // never created on this path.
                                                                Directory.CreateDirectory(comFolderPath);
                                                                string name = comFolderPath + "\\CAN_" + d.Value.canConfig.Protocol + ".csv";
                                                                try
                                                                {
                                                                    using (StreamWriter writer = new StreamWriter(name))
                                                                    {
                                                                        string firstLine = "名称,平均值,标准差,差值";
                                                                        writer.WriteLine(firstLine);
                                                                        writer.Flush();
                                                                    }
                                                                }
                                                                catch (Exception)
                                                                {

                                                                }
                                                            }

                                                            // Board finished: bits off, advance by two, next
                                                            // board.
                                                            tcpClientControl.SetState(tcpClientIndex, 0);
                                                            tcpClientControl.SetState(tcpClientIndex + 1, 0);
                                                            tcpClientIndex += 2;
                                                            continue;
                                                        }
                                                        else
                                                        {
                                                            // The start frame could not be sent. This is fatal:
                                                            // dialog, stop flags, CloseCan, and the board loop
                                                            // ends.
                                                            Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                                            {
                                                                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                                                {
                                                                    new MessageBoxDialog("错误","CAN设备异常!").ShowDialog();
                                                                }
                                                                else
                                                                { 
                                                                    new MessageBoxDialog("Error", "CAN device abnormal").ShowDialog();
                                                                }
                                                                mAutoTestFlag = false;//自动测试标志
                                                                OnSetMenuLanguage();
                                                            }));
                                                            mIsStopTask = true;
                                                            mAutoStopFlag = true;
                                                            CloseCan();
                                                            break;
                                                        }

                                                    }

                                                    // Reached only when switching this board's bits on
                                                    // failed, because every path inside the block above
                                                    // ends in continue or break. It is fatal:
                                                    // mIsCompelteTask is set as well as the stop flags,
                                                    // and the board loop ends.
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
                                                        mAutoTestFlag = false;//自动测试标志
                                                        OnSetMenuLanguage();
                                                    }));
                                                    mAutoStopFlag = true;
                                                    mIsStopTask = true;
                                                    mIsCompelteTask = true;

                                                    break;
                                                }

                                                // CloseCan runs when the board loop ends, whether
                                                // every board finished or a break ended it early.
                                                // The fatal paths inside the loop have already
                                                // called it once by then.
                                                CloseCan();
                                            }

                                        }
                                        break;
                                    case CommunicateType.CanFD://CAN_FD
                                        {
                                            // CAN FD follows the CAN case using FD variants. The
                                            // device is always opened as ZCAN_USBCANFD_200U,
                                            // channels are set up by Init_chnFd_USBCANFD, and
                                            // receive threads are ReceiveThread_CANFD_FD or
                                            // ReceiveThread_FD. Commands go through
                                            // SendCanFdData_FD and frames through SendCanData_FD.
                                            // mTestCommunicate is 4.
                                            mTestCommunicate = 4;
                                            mTestCanFDProtol = d.Value.canFDConfig.Protocol;
                                            // The shared "CAN" queue is reused for CAN FD, created
                                            // if missing and emptied before use.
                                            if (mAutoTestDataQueue.ContainsKey("CAN"))
                                            {
                                                mAutoTestDataQueue["CAN"].Clear();
                                            }
                                            else
                                            {
                                                mAutoTestDataQueue["CAN"] = new ConcurrentQueue<double[]>();
                                            }

                                            //收簇CAN
                                            int tcpClientIndex = 0;
                                            // Board number is switched through bits tcpClientIndex
                                            // and tcpClientIndex+1. canError carries a channel
                                            // setup failure out of the channel loop.
                                            bool canError = false;
                                            // 创建线程运行接收方法
                                            isRunning = true;

                                         
                                            // Unlike the CAN case, G_SelectTypeCAN is not
                                            // consulted; the FD device type is always used.
                                            mDevHandle = ZLGCAN.ZCAN_OpenDevice(ZLGCAN.ZCAN_USBCANFD_200U, 0, 0);
                                           

                                            // A zero handle means the open failed. The path shows
                                            // a dialog, raises the stop flags and leaves the
                                            // switch; no channel exists yet to close.
                                            if (mDevHandle == IntPtr.Zero)
                                            {
                                                Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                                {
                                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                                    {
                                                        new MessageBoxDialog("错误", "CAN设备异常!").ShowDialog();
                                                    }
                                                    else
                                                    {
                                                        new MessageBoxDialog("Error", "CAN device abnormal").ShowDialog();
                                                    }

                                                    mAutoTestFlag = false;//自动测试标志
                                                    OnSetMenuLanguage();
                                                }));
                                                mIsStopTask = true;
                                                mAutoStopFlag = true;
                                                break;
                                            }
                                            else
                                            {
                                                    // Each channel from 0 to chn_max-1 is set up and
                                                    // gets its receive thread before the next channel is
                                                    // tried.
                                                    for(int i=0; i< chn_max; i++)
                                                    {
                                                        chnHandle[i] = Init_chnFd_USBCANFD(mDevHandle, i);

                                                        // 检查初始化是否成功
                                                        if (chnHandle[i] == IntPtr.Zero)
                                                        {
                                                            // On a failed channel, isRunning is cleared, earlier
                                                            // channels are reset after 100 ms, and the device is
                                                            // closed before canError is raised.
                                                            isRunning = false;
                                                            Thread.Sleep(100);
                                                            for (int j = 0; j < i - 1; j++)
                                                            {
                                                                ZLGCAN.ZCAN_ResetCAN(chnHandle[j]);
                                                            }

                                                            ZLGCAN.ZCAN_CloseDevice(mDevHandle);
                                                            canError = true;
                                                            break;
                                                        }


                                                        // The Default FD protocol uses
                                                        // ReceiveThread_CANFD_FD; any other FD protocol uses
                                                        // ReceiveThread_FD. Both run as background threads
                                                        // with a ThreadParams holding the device handle,
                                                        // channel handle and number.
                                                        if (mTestCanFDProtol == "Default")
                                                        {
                                                            ThreadParams threadPara_FD = new ThreadParams
                                                            {
                                                                devHandle = mDevHandle,
                                                                chnHandle = chnHandle[i],
                                                                chnNum = i
                                                            };

                                                            Thread receiveThread_CANFD = new Thread(ReceiveThread_CANFD_FD)
                                                            {
                                                                IsBackground = true
                                                            };

                                                            receiveThread_CANFD.Start(threadPara_FD);
                                                        }
                                                        else
                                                        {
                                                            ThreadParams threadPara = new ThreadParams
                                                            {
                                                                devHandle = mDevHandle,
                                                                chnHandle = chnHandle[i],
                                                                chnNum = i
                                                            };

                                                            Thread receiveThread = new Thread(ReceiveThread_FD)
                                                            {
                                                                IsBackground = true
                                                            };

                                                            receiveThread.Start(threadPara);
                                                        }
                                                    }
                                                

                                                // A channel failure is fatal, and the device was
                                                // already closed in the channel loop.
                                                if (canError)
                                                {

                                                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                                    {
                                                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                                        {
                                                            new MessageBoxDialog("错误", "CAN设备异常!").ShowDialog();
                                                        }
                                                        else
                                                        {
                                                            new MessageBoxDialog("Error", "CAN device abnormal").ShowDialog();
                                                        }
                                                        mAutoTestFlag = false;//自动测试标志
                                                        OnSetMenuLanguage();
                                                    }));
                                                    mIsStopTask = true;
                                                    mAutoStopFlag = true;
                                                    break;
                                                }

                                                // DealDataThread_CAN also runs for non-Default FD
                                                // protocols, one per configuration.
                                                if (mTestCanFDProtol != "Default")
                                                {

                                                    Thread receiveThread_Dealdata = new Thread(DealDataThread_CAN)
                                                    {
                                                        IsBackground = true
                                                    };

                                                    receiveThread_Dealdata.Start();
                                                }

                                                // Boards in mComList order; number selects the
                                                // threshold rule in the jump check.
                                                for (int number = 0; number < mComList.Count; number++)
                                                {

                                                    // Sending frame ID query as in the CAN case. A
                                                    // "NULL" reply falls back to "0x80", and a refusal
                                                    // or timeout skips the board.
                                                    if (mDASModuleMap[mComList[number]].SendCommand("CFIDL", "?",
                                                        out string outMsg))
                                                    {
                                                        if (outMsg.Contains("$OK"))
                                                        {
                                                            string retStr = outMsg.Replace("$OK", "");

                                                            if (retStr == "NULL")
                                                            {
                                                                mTestSendframeID = "0x80";
                                                            }
                                                            else
                                                            {
                                                                mTestSendframeID = retStr;
                                                            }
                                                        }
                                                        else
                                                        {

                                                            // Refusal: an error tagged "Communicate", and the
                                                            // board is skipped without its bits being touched.
                                                            ErrorInfo errorInfo = new ErrorInfo
                                                            {
                                                                Name = mSidMap[mComList[number]],
                                                                projectName = "Communicate"
                                                            };

                                                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                                            {
                                                                errorInfo.info = "查询发送ID失败";
                                                            }
                                                            else
                                                            {
                                                                errorInfo.info = "Failed to query the sending ID";


                                                            }

                                                            lock (_lockObj)
                                                            {
                                                                mErrorInfoList.Add(errorInfo);
                                                            }
                                                            tcpClientIndex += 2;

                                                            continue;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Timeout: same skip with a timeout message.
                                                        ErrorInfo errorInfo = new ErrorInfo
                                                        {
                                                            Name = mSidMap[mComList[number]],
                                                            projectName = "Communicate"
                                                        };

                                                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                                        {
                                                            errorInfo.info = "查询发送ID超时";
                                                        }
                                                        else
                                                        {
                                                            errorInfo.info = "Query send ID timeout";


                                                        }

                                                        lock (_lockObj)
                                                        {
                                                            mErrorInfoList.Add(errorInfo);
                                                        }
                                                        tcpClientIndex += 2;
                                                        continue;
                                                    }

                                                    // The queue is emptied after the ID query, before
                                                    // this board streams.
                                                    Thread.Sleep(10);
                                                    mAutoTestDataQueue["CAN"].Clear();


                                                    // The rate is set through the board's module. outMsg
                                                    // is overwritten, but mTestSendframeID already holds
                                                    // the CFIDL result.
                                                    mDASModuleMap[mComList[number]].SendCommand("SMPR", samplingRate, out outMsg);//设置采样频率
                                                    // Both bits must switch on. Otherwise control
                                                    // reaches the control-board network dialog after
                                                    // this block.
                                                    if ( tcpClientControl.SetState(tcpClientIndex, 1) && tcpClientControl.SetState(tcpClientIndex +1, 1))

                                                    {
                                                        Thread.Sleep(10);

                                                        // The Default FD path sends the same AT sequence
                                                        // through SendCanFdData_FD: STOP, then SMPR, then a
                                                        // wait for mReceviceOKflag, then GETSD.
                                                        if (mTestCanFDProtol == "Default")
                                                        {
                                                            mLastReceviceStr = "";
                                                            mReceviceOKflag = false;
                                                            mCheckflag = true;

                                                            // STOP comes first. If the send fails, the dialog
                                                            // shows mTestSendframeID, CloseCan runs and the
                                                            // board loop ends.
                                                            bool sendResult = SendCanFdData_FD("AT+GETSD=STOP\r\n");

                                                            if (sendResult == false)
                                                            {
                                                                Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                                                {
                                                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                                                    {
                                                                        new MessageBoxDialog("错误", "CAN设备异常! mTestSendframeID:" + mTestSendframeID).ShowDialog();
                                                                    }
                                                                    else
                                                                    {
                                                                        new MessageBoxDialog("Error", "CAN device abnormal, mTestSendframeID: " + mTestSendframeID).ShowDialog();
                                                                    }
                                                                    mAutoTestFlag = false;//自动测试标志
                                                                    OnSetMenuLanguage();
                                                                }));
                                                                mIsStopTask = true;
                                                                mAutoStopFlag = true;
                                                                CloseCan();
                                                                break;
                                                            }
                                                         
                                                         
                                                            // SMPR is sent 100 ms after STOP, with the same rate
                                                            // text as the serial and CAN paths.
                                                            Thread.Sleep(100);

                                                            // 发送AT+SMPR命令设置采样频率
                                                            bool sendResult_SMPR = SendCanFdData_FD("AT+SMPR=" + samplingRate + "\r\n");
                                                            if (sendResult_SMPR == false)
                                                            {
                                                                Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                                                {
                                                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                                                    {
                                                                        new MessageBoxDialog("错误", "CAN设备异常! SMPR  mTestSendframeID:" + mTestSendframeID).ShowDialog();
                                                                    }
                                                                    else
                                                                    {
                                                                        new MessageBoxDialog("Error", "CAN device abnormal,SMPR  mTestSendframeID:" + mTestSendframeID).ShowDialog();
                                                                    }
                                                                    mAutoTestFlag = false;//自动测试标志
                                                                    OnSetMenuLanguage();
                                                                }));
                                                                mIsStopTask = true;
                                                                mAutoStopFlag = true;
                                                                CloseCan();
                                                                break;
                                                            }
                                                            else
                                                            {
                                                                 // Up to 3001 one-millisecond sleeps, at least 3 s,
                                                                 // waiting for mReceviceOKflag to turn true.
                                                                 int waitCount = 0;
                                                                 while (waitCount <= 3000)
                                                                 {
                                                                     waitCount++;
                                                                     if (mReceviceOKflag)
                                                                     {
                                                                         break;
                                                                     }
                                                                     Thread.Sleep(1);
                                                                 }

                                                                 // Without acknowledgement the board is reported as a
                                                                 // command timeout, its bits are switched off, and
                                                                 // the next board is tried.
                                                                 if (!mReceviceOKflag)
                                                                 {
                                                                     ErrorInfo errorInfo = new ErrorInfo
                                                                     {
                                                                         Name = mSidMap[mComList[number]],
                                                                         projectName = "Communicate"
                                                                     };

                                                                     if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                                                     {
                                                                         errorInfo.info = "发送指令超时";
                                                                     }
                                                                     else
                                                                     {
                                                                         errorInfo.info = "The sending of the command has timed out";
                                                                     }

                                                                     lock (_lockObj)
                                                                     {
                                                                         mErrorInfoList.Add(errorInfo);
                                                                     }
                                                                     tcpClientControl.SetState(tcpClientIndex, 0);
                                                                     tcpClientControl.SetState(tcpClientIndex + 1, 0);
                                                                     tcpClientIndex += 2;
                                                                     continue;
                                                                 }

                                                                 string signalType = "E";//"E"表示电

                                                                 // Channel list with two-digit padding, for example
                                                                 // indexes 3 and 4 give "(A03,A04)".
                                                                 string str1 = "(";


                                                                 for (int i = 0; i < mChannalIndexList.Count; i++)
                                                                 {
                                                                     str1 += "A";
                                                                     str1 += mChannalIndexList[i].ToString("D2"); // 补齐两位数

                                                                     if (i == mChannalIndexList.Count - 1)
                                                                     {
                                                                         str1 += ")";
                                                                     }
                                                                     else
                                                                     {
                                                                         str1 += ",";
                                                                     }
                                                                 }


                                                                 // For indexes 3 and 4 with mPointPerPackage 20 the
                                                                 // request is "AT+GETSD=(A03,A04);E;20;\r\n".
                                                                 string str2 = str1 + ";" + signalType + ";" + mPointPerPackage.ToString() + ";";
                                                                 //根据路数发送获取命令
                                                                 if (SendCanFdData_FD("AT+GETSD=" + str2.ToString() + "\r\n"))
                                                                 {
                                                                     // Same values-per-package count as the CAN path, for
                                                                     // example 2 × 20 = 40, with an extra true argument
                                                                     // for the FD variant. On false the board is skipped
                                                                     // with no error entry, its bits switched off.
                                                                     bool result =mCanDASModule.OnRunNewworkProtocol("ENG", "Default", mChannalIndexList.Count * mPointPerPackage, true);

                                                                     if (result == false)
                                                                     {
                                                                         tcpClientControl.SetState(tcpClientIndex, 0);
                                                                         tcpClientControl.SetState(tcpClientIndex + 1, 0);
                                                                         tcpClientIndex += 2;
                                                                         continue;
                                                                     }
                                                                     // mIsTestRealTime is raised only for the capture
                                                                     // window.
                                                                     mIsTestRealTime = true;
                                                                     DateTime tempTimer = System.DateTime.Now;

                                                                     while (true)
                                                                     {
                                                                         var dayTimeSpan = System.DateTime.Now - tempTimer;
                                                                         if (dayTimeSpan.TotalMilliseconds > _G_Board_Time * 1000)
                                                                         {
                                                                             break;
                                                                         }
                                                                         Thread.Sleep(1);
                                                                     }
                                                                    // Streaming is stopped with STOP, and 500 ms later
                                                                    // the protocol; only then is the queue read.
                                                                    mIsTestRealTime = false;
                                                                    SendCanFdData_FD("AT+GETSD=STOP\r\n");
                                                                    Thread.Sleep(500);
                                                                    mCanDASModule.OnStopNeworkProtocol();

                                                                     // Results go to the board's Communication folder,
                                                                     // the one emptied at the start of the run.
                                                                     string comFolderPath = projectPath + "\\" + mSidMap[mComList[number]] + "\\Communication";

                                                                     // One Count snapshot decides between processing and
                                                                     // the no-data path.
                                                                     if (mAutoTestDataQueue["CAN"].Count > 0)
                                                                     {
                                                                         string autoSaveFolderPath = comFolderPath + "\\AutoSave";
                                                                         if (!Directory.Exists(autoSaveFolderPath))
                                                                         {
                                                                             Directory.CreateDirectory(autoSaveFolderPath);
                                                                         }
                                                                         // Per-board state, rebuilt so flags and windows
                                                                         // never span two boards.
                                                                         Dictionary<int, List<double>> channelDataDict = new Dictionary<int, List<double>>();
                                                                         Dictionary<int, List<double>> tempChannelDataDict = new Dictionary<int, List<double>>();
                                                                         Dictionary<int, List<double>> autoCalcDataDict = new Dictionary<int, List<double>>();
                                                                         Dictionary<int, bool> checkItem = new Dictionary<int, bool>();

                                                                         Dictionary<int, List<double>> temp10channelDataDict = new Dictionary<int, List<double>>();
                                                                         Dictionary<int, List<double>> temp10CalcDataDict = new Dictionary<int, List<double>>();
                                                                         Dictionary<int, bool> check10Item = new Dictionary<int, bool>();
                                                                         // Time-stamped raw log in AutoSave.
                                                                         using (StreamWriter writer = new StreamWriter(autoSaveFolderPath+ "\\iDASRD Channel Data " + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".txt"))
                                                                         {
                                                                             long writeTotalLen = 0;

                                                                             string writeData = "";
                                                                             for (int i = 0; i < mChannalIndexList.Count; i++)
                                                                             {
                                                                                 writeData += mChannelName[i];


                                                                                 if (i < mChannalIndexList.Count - 1)
                                                                                 {
                                                                                     writeData += ";";
                                                                                 }
                                                                             }
                                                                             writer.WriteLine(writeData);
                                                                             writeTotalLen += Encoding.UTF8.GetByteCount(writeData) + Environment.NewLine.Length;
                                                                             writer.Flush();

                                                                             // saveindex counts logged records from 0.
                                                                             int saveindex = 0;
                                                                             while (true)
                                                                             {

                                                                                 // The first empty read ends the drain.
                                                                                 if (mAutoTestDataQueue["CAN"].IsEmpty)
                                                                                 {
                                                                                     Thread.Sleep(1);
                                                                                     break;
                                                                                 }
                                                                                 bool peak = mAutoTestDataQueue["CAN"].TryDequeue(out double[] valueArray);
                                                                                 if (!peak)
                                                                                 {
                                                                                     Thread.Sleep(1);
                                                                                     continue;
                                                                                 }

                                                                                 bool is10Avg = true;//处理每10条数据的平均

                                                                                 if (is10Avg)
                                                                                 {
                                                                                     writeData = saveindex + "=";
                                                                                 }


                                                                                 // Position i in the record is channel i; new
                                                                                 // positions create their lists on first sight.
                                                                                 for (int i = 0; i < valueArray.Length; i++)
                                                                                 {
                                                                                     if (!channelDataDict.ContainsKey(i))
                                                                                     {
                                                                                         channelDataDict[i] = new List<double>();
                                                                                         tempChannelDataDict[i] = new List<double>();
                                                                                         autoCalcDataDict[i] = new List<double>();
                                                                                         checkItem[i] = false;

                                                                                         temp10CalcDataDict[i] = new List<double>();
                                                                                         check10Item[i] = false;
                                                                                         temp10channelDataDict[i] = new List<double>();

                                                                                     }

                                                                                     var data = valueArray[i];
                                                                                     if (is10Avg)
                                                                                     {
                                                                                         if (tempChannelDataDict[i].Count > 0)
                                                                                         {
                                                                                             data = tempChannelDataDict[i].Average();
                                                                                             tempChannelDataDict[i].Clear();
                                                                                         }
                                                                                     }
                                                                                     else
                                                                                     {
                                                                                         tempChannelDataDict[i].Add(valueArray[i]);
                                                                                         continue;
                                                                                     }

                                                                                     // Window of _meanWindowSize values; for size 4, the
                                                                                     // first check covers records 1 to 4 and the next
                                                                                     // covers 2 to 5.
                                                                                     temp10CalcDataDict[i].Add(data);
                                                                                     if (temp10CalcDataDict[i].Count >= _meanWindowSize)
                                                                                     {
                                                                                         // Boards above index 2 take _PeakToPeakThreshold and
                                                                                         // the 0.1 gate.
                                                                                         if (number > 2)//如果是姿态通道
                                                                                         {
                                                                                             if (temp10CalcDataDict[i].Max() - temp10CalcDataDict[i].Min() > 0.1)
                                                                                             {
                                                                                                 //窗口检测跳变
                                                                                                 var errList = DetectSpikesByStdDev(temp10CalcDataDict[i], _PeakToPeakThreshold);
                                                                                                 if (errList.Count > 0)
                                                                                                 {
                                                                                                     check10Item[i] = true;
                                                                                                 }
                                                                                             }
                                                                                         }
                                                                                         else
                                                                                         {
                                                                                             // Other boards need a range above 0.5 before
                                                                                             // DetectSpikesByStdDev is called.
                                                                                             if (temp10CalcDataDict[i].Max() - temp10CalcDataDict[i].Min() > 0.5)
                                                                                             {
                                                                                                 //窗口检测跳变
                                                                                                 var errList = DetectSpikesByStdDev(temp10CalcDataDict[i], PeakToPeakThreshold);
                                                                                                 if (errList.Count > 0)
                                                                                                 {
                                                                                                     check10Item[i] = true;
                                                                                                 }
                                                                                             }
                                                                                         }

                                                                                         // The oldest value leaves the window after each
                                                                                         // check.
                                                                                         temp10CalcDataDict[i].RemoveAt(0);
                                                                                     }
                                                                                     // All values count toward the statistics.
                                                                                     channelDataDict[i].Add(data);

                                                                                     writeData += data.ToString("F6");
                                                                                     if (i < valueArray.Length - 1)
                                                                                     {
                                                                                         writeData += ",";
                                                                                     }
                                                                                 }

                                                                                 if (is10Avg)
                                                                                 {
                                                                                     // Write and count one line per record, flushing each
                                                                                     // time.
                                                                                     saveindex++;
                                                                                     writer.WriteLine(writeData);
                                                                                     writeTotalLen += Encoding.UTF8.GetByteCount(writeData) + Environment.NewLine.Length;
                                                                                     writer.Flush();
                                                                                     // 检查文件大小是否超过 6MB
                                                                                     if (writeTotalLen >= 1024 * 1024 * 6)
                                                                                     {
                                                                                         // The 6 MB cap ends the drain, and any leftover
                                                                                         // records are cleared before the next board.
                                                                                         break;
                                                                                     }
                                                                                 }
                                                                             }
                                                                         }

                                                                         // Rows "name,average,stddev,peak-to-peak" joined by
                                                                         // ";".
                                                                         string csvString = "";
                                                                         try
                                                                         {
                                                                             if (channelDataDict.Count > 0)
                                                                             {
                                                                                 for (int i = 0; i < channelDataDict.Count; i++)
                                                                                 {
                                                                                     // A flagged channel yields one "There are jump
                                                                                     // points" entry, in the UI language.
                                                                                     if (check10Item[i])
                                                                                     {
                                                                                         ErrorInfo errorInfo = new ErrorInfo
                                                                                         {
                                                                                             Name = mSidMap[mComList[number]] + "_" + mChannelName[i],
                                                                                             projectName = "Communication"
                                                                                         };

                                                                                         if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                                                                         {
                                                                                             errorInfo.info = "存在有跳变点";
                                                                                         }
                                                                                         else
                                                                                         {
                                                                                             errorInfo.info = "There are jump points";
                                                                                         }

                                                                                         lock (_lockObj)
                                                                                         {
                                                                                             mErrorInfoList.Add(errorInfo);
                                                                                         }
                                                                                     }

                                                                                     // Example: values 0.0 and 0.4 give an average of
                                                                                     // 0.200000 and a peak-to-peak of 0.400000.
                                                                                     if (channelDataDict[i].Count > 0)
                                                                                     {
                                                                                         CalcDataModel calcDataModel = new CalcDataModel();
                                                                                         calcDataModel.Name = mChannelName[i];
                                                                                         double avg = channelDataDict[i].Average();
                                                                                         double stdDev = CalculatePopulationStdDev(channelDataDict[i].ToArray(), avg);
                                                                                         calcDataModel.AverageValue = avg.ToString("F6");
                                                                                         calcDataModel.StandardDeviation = stdDev.ToString("F6");
                                                                                         calcDataModel.PeakToPeak = (channelDataDict[i].Max() - channelDataDict[i].Min()).ToString("F6");

                                                                                         csvString += calcDataModel.Name + "," + calcDataModel.AverageValue + "," + calcDataModel.StandardDeviation + "," + calcDataModel.PeakToPeak;
                                                                                         // Trailing ";" on every row, and the empty tail is
                                                                                         // dropped by the split.
                                                                                         if (i < channelDataDict.Count)
                                                                                         {
                                                                                             csvString += ";";
                                                                                         }
                                                                                     }

                                                                                 }

                                                                                 // The FD statistics file is CANFD_<protocol>.csv, so
                                                                                 // it never overwrites the CAN file.
                                                                                 string name = comFolderPath + "\\CANFD_" + d.Value.canFDConfig.Protocol + ".csv";

                                                                                 try
                                                                                 {
                                                                                     using (StreamWriter writer = new StreamWriter(name))
                                                                                     {
                                                                                         string firstLine = "名称,平均值,标准差,差值";
                                                                                         writer.WriteLine(firstLine);

                                                                                         string[] valueArray = csvString.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                                                                                         foreach (var item in valueArray)
                                                                                         {
                                                                                             writer.WriteLine(item);
                                                                                         }

                                                                                         writer.Flush();
                                                                                     }
                                                                                 }
                                                                                 catch (Exception)
                                                                                 {

                                                                                 }
                                                                             }
                                                                             else
                                                                             {

                                                                                 // Records without values: No data, with no CSV.
                                                                                 ErrorInfo errorInfo = new ErrorInfo
                                                                                 {
                                                                                     Name = mSidMap[mComList[number]],
                                                                                     projectName = "Communication"
                                                                                 };

                                                                                 if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                                                                 {
                                                                                     errorInfo.info = "没有数据";
                                                                                 }
                                                                                 else
                                                                                 {
                                                                                     errorInfo.info = "No data";
                                                                                 }

                                                                                 lock (_lockObj)
                                                                                 {
                                                                                     mErrorInfoList.Add(errorInfo);
                                                                                 }
                                                                             }
                                                                         }
                                                                         catch (Exception) { }
                                                                     }
                                                                     else
                                                                     {
                                                                         // Empty queue: No data plus a header-only
                                                                         // CANFD_<protocol>.csv.
                                                                         ErrorInfo errorInfo = new ErrorInfo
                                                                         {
                                                                             Name = mSidMap[mComList[number]],
                                                                             projectName = "Communication"
                                                                         };

                                                                         if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                                                         {
                                                                             errorInfo.info = "没有数据";
                                                                         }
                                                                         else
                                                                         {
                                                                             errorInfo.info = "No data";
                                                                         }

                                                                         lock (_lockObj)
                                                                         {
                                                                             mErrorInfoList.Add(errorInfo);
                                                                         }
                                                                         // The folder is created here because AutoSave was
                                                                         // skipped.
                                                                         Directory.CreateDirectory(comFolderPath);
                                                                         string name = comFolderPath + "\\CANFD_" + d.Value.canFDConfig.Protocol + ".csv";
                                                                         try
                                                                         {
                                                                             using (StreamWriter writer = new StreamWriter(name))
                                                                             {
                                                                                 string firstLine = "名称,平均值,标准差,差值";
                                                                                 writer.WriteLine(firstLine);
                                                                                 writer.Flush();
                                                                             }
                                                                         }
                                                                         catch (Exception)
                                                                         {

                                                                         }
                                                                     }

                                                                     // Board finished: bits off and the index advanced by
                                                                     // two.
                                                                     tcpClientControl.SetState(tcpClientIndex, 0);
                                                                     tcpClientControl.SetState(tcpClientIndex + 1, 0);
                                                                     tcpClientIndex += 2;
                                                                     continue;
                                                                 }
                                                                 else
                                                                 {
                                                                     // The GETSD request could not be sent. This is fatal
                                                                     // and closes the CAN device.
                                                                     Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                                                     {
                                                                         if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                                                         {
                                                                             new MessageBoxDialog("错误", "CAN设备异常!").ShowDialog();
                                                                         }
                                                                         else
                                                                         {
                                                                             new MessageBoxDialog("Error", "CAN device abnormal").ShowDialog();
                                                                         }
                                                                         mAutoTestFlag = false;//自动测试标志
                                                                         OnSetMenuLanguage();
                                                                     }));
                                                                     mIsStopTask = true;
                                                                     mAutoStopFlag = true;
                                                                     CloseCan();
                                                                     break;
                                                                 }
                                                            }

                                                        }


                                                        // Non-Default FD protocols read the three data frame
                                                        // IDs with CTXIDL, as in the CAN case.
                                                        if (mDASModuleMap[mComList[number]].SendCommand("CTXIDL", "?",
                                                           out outMsg))
                                                        {
                                                            if (outMsg.Contains("$OK"))
                                                            {
                                                                string retStr = outMsg.Replace("$OK", "");

                                                                if (retStr == "NULL")
                                                                {
                                                                    mFxFyDataId = ConvertStringToNumber("0x291");
                                                                    mFzMxDataId = ConvertStringToNumber("0x292");
                                                                    mMyMzDataId = ConvertStringToNumber("0x293");
                                                                }
                                                                else
                                                                {
                                                                    // Three or more comma-separated parts set the IDs in
                                                                    // order. Fewer parts leave the previous IDs in
                                                                    // place.
                                                                    string[] valueArray = retStr.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                                                    if (valueArray.Length > 2)
                                                                    {
                                                                        mFxFyDataId = ConvertStringToNumber(valueArray[0]);
                                                                        mFzMxDataId = ConvertStringToNumber(valueArray[1]);
                                                                        mMyMzDataId = ConvertStringToNumber(valueArray[2]);
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // Refusal of the receiving-ID query skips the board
                                                                // with an error entry.
                                                                ErrorInfo errorInfo = new ErrorInfo
                                                                {
                                                                    Name = mSidMap[mComList[number]],
                                                                    projectName = "Communicate"
                                                                };

                                                                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                                                {
                                                                    errorInfo.info = "查询接收ID失败";
                                                                }
                                                                else
                                                                {
                                                                    errorInfo.info = "Failed to query the receiving ID";


                                                                }

                                                                lock (_lockObj)
                                                                {
                                                                    mErrorInfoList.Add(errorInfo);
                                                                }
                                                                tcpClientIndex += 2;
                                                                continue;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // No reply skips the board with a timeout entry.
                                                            ErrorInfo errorInfo = new ErrorInfo
                                                            {
                                                                Name = mSidMap[mComList[number]],
                                                                projectName = "Communicate"
                                                            };

                                                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                                            {
                                                                errorInfo.info = "查询接收ID超时";
                                                            }
                                                            else
                                                            {
                                                                errorInfo.info = "Query receiving ID timeout";


                                                            }

                                                            lock (_lockObj)
                                                            {
                                                                mErrorInfoList.Add(errorInfo);
                                                            }
                                                            tcpClientIndex += 2;
                                                            continue;
                                                        }


                                                        // Frame period in milliseconds, truncated to uint
                                                        // when sent. A rate of 50 gives 20.
                                                        double retResult = 1000.0 / Convert.ToInt32(samplingRate);

                                                        // The first frame uses false with the period.
                                                        // Failure here is fatal and closes the device.
                                                        if (SendCanData_FD(false, (uint)retResult) == false)
                                                        {
                                                            Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                                            {
                                                                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                                                {
                                                                    new MessageBoxDialog("错误", "CAN设备异常!").ShowDialog();
                                                                }
                                                                else
                                                                {
                                                                    new MessageBoxDialog("Error", "CAN device abnormal").ShowDialog();
                                                                }
                                                                mAutoTestFlag = false;//自动测试标志
                                                                OnSetMenuLanguage();
                                                            }));
                                                            mIsStopTask = true;
                                                            mAutoStopFlag = true;
                                                            CloseCan();
                                                            break;
                                                        }
                                                        // The all-data queue is emptied, and the clear flag
                                                        // is held false and then true for about 30 ms each
                                                        // before the start frame.
                                                        mCanAllDataQueue.Clear();

                                                        mClearCanDataFlag = false;
                                                        Thread.Sleep(30);
                                                        mClearCanDataFlag = true;
                                                        Thread.Sleep(30);
                                                        //根据路数发送获取命令
                                                        if (SendCanData_FD(true, (uint)retResult))
                                                        {
                                                            // Capture window for _G_Board_Time seconds, then
                                                            // SendCanData_FD(false, 0) stops streaming.
                                                            mIsTestRealTime = true;

                                                            DateTime tempTimer = System.DateTime.Now;

                                                            while (true)
                                                            {
                                                                var dayTimeSpan = System.DateTime.Now - tempTimer;
                                                                if (dayTimeSpan.TotalMilliseconds > _G_Board_Time * 1000)
                                                                {
                                                                    break;
                                                                }
                                                                Thread.Sleep(1);
                                                            }
                                                            mIsTestRealTime = false;
                                                            SendCanData_FD(false, 0);
                                                            Thread.Sleep(500);
                                                            string comFolderPath = projectPath + "\\" + mSidMap[mComList[number]] + "\\Communication";

                                                            // The queue is read once 500 ms have passed after
                                                            // the stop frame.
                                                            if (mAutoTestDataQueue["CAN"].Count > 0)
                                                            {
                                                                string autoSaveFolderPath = comFolderPath + "\\AutoSave";
                                                                if (!Directory.Exists(autoSaveFolderPath))
                                                                {
                                                                    Directory.CreateDirectory(autoSaveFolderPath);
                                                                }
                                                                Dictionary<int, List<double>> channelDataDict = new Dictionary<int, List<double>>();
                                                                Dictionary<int, List<double>> tempChannelDataDict = new Dictionary<int, List<double>>();
                                                                Dictionary<int, List<double>> autoCalcDataDict = new Dictionary<int, List<double>>();
                                                                Dictionary<int, bool> checkItem = new Dictionary<int, bool>();

                                                                Dictionary<int, List<double>> temp10channelDataDict = new Dictionary<int, List<double>>();
                                                                Dictionary<int, List<double>> temp10CalcDataDict = new Dictionary<int, List<double>>();
                                                                Dictionary<int, bool> check10Item = new Dictionary<int, bool>();
                                                                // Raw log for this board, named by time to the
                                                                // second.
                                                                using (StreamWriter writer = new StreamWriter(autoSaveFolderPath+ "\\iDASRD Channel Data " + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".txt"))
                                                                {
                                                                    long writeTotalLen = 0;

                                                                    string writeData = "";
                                                                    for (int i = 0; i < mChannalIndexList.Count; i++)
                                                                    {
                                                                        writeData += mChannelName[i];


                                                                        if (i < mChannalIndexList.Count - 1)
                                                                        {
                                                                            writeData += ";";
                                                                        }
                                                                    }

                                                                    writer.WriteLine(writeData);
                                                                    writeTotalLen += Encoding.UTF8.GetByteCount(writeData) + Environment.NewLine.Length;
                                                                    writer.Flush();

                                                                    int saveindex = 0;
                                                                    // Drain until the queue is empty or the cap is
                                                                    // reached.
                                                                    while (true)
                                                                    {

                                                                        if (mAutoTestDataQueue["CAN"].IsEmpty)
                                                                        {
                                                                            Thread.Sleep(1);
                                                                            break;
                                                                        }
                                                                        bool peak = mAutoTestDataQueue["CAN"].TryDequeue(out double[] valueArray);
                                                                        if (!peak)
                                                                        {
                                                                            Thread.Sleep(1);
                                                                            continue;
                                                                        }

                                                                        bool is10Avg = true;//处理每10条数据的平均

                                                                        if (is10Avg)
                                                                        {
                                                                            writeData = saveindex + "=";
                                                                        }


                                                                        // A channel's lists are created the first time its
                                                                        // position is reached.
                                                                        for (int i = 0; i < valueArray.Length; i++)
                                                                        {
                                                                            if (!channelDataDict.ContainsKey(i))
                                                                            {
                                                                                channelDataDict[i] = new List<double>();
                                                                                tempChannelDataDict[i] = new List<double>();
                                                                                autoCalcDataDict[i] = new List<double>();
                                                                                checkItem[i] = false;

                                                                                temp10CalcDataDict[i] = new List<double>();
                                                                                check10Item[i] = false;
                                                                                temp10channelDataDict[i] = new List<double>();

                                                                            }

                                                                            var data = valueArray[i];
                                                                            if (is10Avg)
                                                                            {
                                                                                if (tempChannelDataDict[i].Count > 0)
                                                                                {
                                                                                    data = tempChannelDataDict[i].Average();
                                                                                    tempChannelDataDict[i].Clear();
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                tempChannelDataDict[i].Add(valueArray[i]);
                                                                                continue;
                                                                            }

                                                                            // Sliding window: append, check when full, then drop
                                                                            // the oldest value.
                                                                            temp10CalcDataDict[i].Add(data);
                                                                            if (temp10CalcDataDict[i].Count >= _meanWindowSize)
                                                                            {
                                                                                // Board positions above 2 use the 0.1 gate and
                                                                                // _PeakToPeakThreshold.
                                                                                if (number > 2)//如果是姿态通道
                                                                                {
                                                                                    if (temp10CalcDataDict[i].Max() - temp10CalcDataDict[i].Min() > 0.1)
                                                                                    {
                                                                                        //窗口检测跳变
                                                                                        var errList = DetectSpikesByStdDev(temp10CalcDataDict[i], _PeakToPeakThreshold);
                                                                                        if (errList.Count > 0)
                                                                                        {
                                                                                            check10Item[i] = true;
                                                                                        }
                                                                                    }
                                                                                }
                                                                                else
                                                                                {
                                                                                    // Positions 0 to 2 use the 0.5 gate.
                                                                                    if (temp10CalcDataDict[i].Max() - temp10CalcDataDict[i].Min() > 0.5)
                                                                                    {
                                                                                        //窗口检测跳变
                                                                                        var errList = DetectSpikesByStdDev(temp10CalcDataDict[i], PeakToPeakThreshold);
                                                                                        if (errList.Count > 0)
                                                                                        {
                                                                                            check10Item[i] = true;
                                                                                        }
                                                                                    }
                                                                                }

                                                                                // Remove the oldest value so the window moves
                                                                                // forward.
                                                                                temp10CalcDataDict[i].RemoveAt(0);
                                                                            }
                                                                            channelDataDict[i].Add(data);

                                                                            writeData += data.ToString("F6");
                                                                            if (i < valueArray.Length - 1)
                                                                            {
                                                                                writeData += ",";
                                                                            }
                                                                        }

                                                                        // One indexed line per record, flushed at once.
                                                                        if (is10Avg)
                                                                        {
                                                                            saveindex++;
                                                                            writer.WriteLine(writeData);
                                                                            writeTotalLen += Encoding.UTF8.GetByteCount(writeData) + Environment.NewLine.Length;
                                                                            writer.Flush();
                                                                            // 检查文件大小是否超过 6MB
                                                                            if (writeTotalLen >= 1024 * 1024 * 6)
                                                                            {
                                                                                // At 6291456 bytes or more the drain stops.
                                                                                break;
                                                                            }
                                                                        }
                                                                    }
                                                                }

                                                                // Statistics rows for CANFD_<protocol>.csv.
                                                                string csvString = "";
                                                                try
                                                                {
                                                                    if (channelDataDict.Count > 0)
                                                                    {
                                                                        for (int i = 0; i < channelDataDict.Count; i++)
                                                                        {
                                                                            // One jump error per flagged channel.
                                                                            if (check10Item[i])
                                                                            {
                                                                                ErrorInfo errorInfo = new ErrorInfo
                                                                                {
                                                                                    Name = mSidMap[mComList[number]] + "_" + mChannelName[i],
                                                                                    projectName = "Communication"
                                                                                };

                                                                                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                                                                {
                                                                                    errorInfo.info = "存在有跳变点";
                                                                                }
                                                                                else
                                                                                {
                                                                                    errorInfo.info = "There are jump points";
                                                                                }

                                                                                lock (_lockObj)
                                                                                {
                                                                                    mErrorInfoList.Add(errorInfo);
                                                                                }
                                                                            }

                                                                            // Average, deviation and peak-to-peak, each to six
                                                                            // decimals.
                                                                            if (channelDataDict[i].Count > 0)
                                                                            {
                                                                                CalcDataModel calcDataModel = new CalcDataModel();
                                                                                calcDataModel.Name = mChannelName[i];
                                                                                double avg = channelDataDict[i].Average();
                                                                                double stdDev = CalculatePopulationStdDev(channelDataDict[i].ToArray(), avg);
                                                                                calcDataModel.AverageValue = avg.ToString("F6");
                                                                                calcDataModel.StandardDeviation = stdDev.ToString("F6");
                                                                                calcDataModel.PeakToPeak = (channelDataDict[i].Max() - channelDataDict[i].Min()).ToString("F6");

                                                                                csvString += calcDataModel.Name + "," + calcDataModel.AverageValue + "," + calcDataModel.StandardDeviation + "," + calcDataModel.PeakToPeak;
                                                                                // Every row is closed with ";".
                                                                                if (i < channelDataDict.Count)
                                                                                {
                                                                                    csvString += ";";
                                                                                }
                                                                            }

                                                                        }

                                                                        // Same CANFD_ file name as the Default FD path, so
                                                                        // either path overwrites the other for a board.
                                                                        string name = comFolderPath + "\\CANFD_" + d.Value.canFDConfig.Protocol + ".csv";

                                                                        try
                                                                        {
                                                                            using (StreamWriter writer = new StreamWriter(name))
                                                                            {
                                                                                string firstLine = "名称,平均值,标准差,差值";
                                                                                writer.WriteLine(firstLine);

                                                                                string[] valueArray = csvString.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                                                                                foreach (var item in valueArray)
                                                                                {
                                                                                    writer.WriteLine(item);
                                                                                }

                                                                                writer.Flush();
                                                                            }
                                                                        }
                                                                        catch (Exception)
                                                                        {

                                                                        }
                                                                    }
                                                                    else
                                                                    {

                                                                        // Records without values: No data, with no CSV.
                                                                        ErrorInfo errorInfo = new ErrorInfo
                                                                        {
                                                                            Name = mSidMap[mComList[number]],
                                                                            projectName = "Communication"
                                                                        };

                                                                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                                                        {
                                                                            errorInfo.info = "没有数据";
                                                                        }
                                                                        else
                                                                        {
                                                                            errorInfo.info = "No data";
                                                                        }

                                                                        lock (_lockObj)
                                                                        {
                                                                            mErrorInfoList.Add(errorInfo);
                                                                        }
                                                                    }
                                                                }
                                                                catch (Exception) { }
                                                            }
                                                            else
                                                            {
                                                                // Empty queue: No data and a header-only CSV.
                                                                ErrorInfo errorInfo = new ErrorInfo
                                                                {
                                                                    Name = mSidMap[mComList[number]],
                                                                    projectName = "Communication"
                                                                };

                                                                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                                                {
                                                                    errorInfo.info = "没有数据";
                                                                }
                                                                else
                                                                {
                                                                    errorInfo.info = "No data";
                                                                }

                                                                lock (_lockObj)
                                                                {
                                                                    mErrorInfoList.Add(errorInfo);
                                                                }
                                                                // Folder creation is needed because AutoSave was
                                                                // never made on this path.
                                                                Directory.CreateDirectory(comFolderPath);
                                                                string name = comFolderPath + "\\CANFD_" + d.Value.canFDConfig.Protocol + ".csv";
                                                                try
                                                                {
                                                                    using (StreamWriter writer = new StreamWriter(name))
                                                                    {
                                                                        string firstLine = "名称,平均值,标准差,差值";
                                                                        writer.WriteLine(firstLine);
                                                                        writer.Flush();
                                                                    }
                                                                }
                                                                catch (Exception)
                                                                {

                                                                }
                                                            }

                                                            // Board finished: bits off, advance by two, next
                                                            // board.
                                                            tcpClientControl.SetState(tcpClientIndex, 0);
                                                            tcpClientControl.SetState(tcpClientIndex + 1, 0);
                                                            tcpClientIndex += 2;
                                                            continue;
                                                        }
                                                        else
                                                        {
                                                            // The start frame failed. This is fatal and closes
                                                            // the device.
                                                            Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                                            {
                                                                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                                                {
                                                                    new MessageBoxDialog("错误", "CAN设备异常!").ShowDialog();
                                                                }
                                                                else
                                                                {
                                                                    new MessageBoxDialog("Error", "CAN device abnormal").ShowDialog();
                                                                }
                                                                mAutoTestFlag = false;//自动测试标志
                                                                OnSetMenuLanguage();
                                                            }));
                                                            mIsStopTask = true;
                                                            mAutoStopFlag = true;
                                                            CloseCan();
                                                            break;
                                                        }

                                                    }

                                                    // Reached only when switching this board's bits on
                                                    // failed. It is fatal and sets mIsCompelteTask with
                                                    // the stop flags.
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
                                                        mAutoTestFlag = false;//自动测试标志
                                                        OnSetMenuLanguage();
                                                    }));
                                                    mAutoStopFlag = true;
                                                    mIsStopTask = true;
                                                    mIsCompelteTask = true;

                                                    break;
                                                }

                                                // The device is closed once the board loop ends,
                                                // including after an early break.
                                                CloseCan();
                                            }

                                        }
                                        // Leaves the switch so the configuration can be marked
                                        // executed.
                                        break;
                                }
                              

                                // Marked for every case outcome, including fatal breaks out of the
                                // switch, so a configuration is not retried on the next call while
                                // its flag stays true.
                                d.Value.IsExecute = true;

                                
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Any uncaught exception in the configuration loops ends the run. The three
                    // flags report it, and the closing block below still runs.
                    mAutoStopFlag = true;
                    mIsStopTask = true;
                    mIsCompelteTask = true;
                }
            }
            // The closing block runs on every path that reaches the end of the method, including a
            // rejected settings string and an exception caught above. It waits for the UI thread
            // like the opening block.
            Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                // Assigning SelectSlaveData to itself changes no value. Any effect comes from the
                // member's setter running again on the UI thread.
                SelectSlaveData = SelectSlaveData;

                // Lowers the flag raised at the start, then refreshes the menu text to match.
                mCommunicateTestFlag = false;
                OnSetMenuLanguage();
                // mIsCompelteTask is set last, on the UI thread, so code that reads it sees the
                // run finished only after the test flag is cleared and the menus are refreshed.
                mIsCompelteTask = true;
            }));
   
        }
    }
}
