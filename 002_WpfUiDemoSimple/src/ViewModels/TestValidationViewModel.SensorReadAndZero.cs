/*
 * Reads sensor identities and then runs a zero-value test, either for EtherCAT slaves through
 * mRDPageViewModel or for serial-port acquisition modules in mDASModuleMap using this class's own
 * multi-test methods. OnReadThreadFunction fills mSlavesIdName or mSidMap, builds the test name
 * from them and fills mSlavesDataList. OnDllZeroThreadFunction then uses those same maps to clear
 * old Zero folders and launch the test. Both routines signal their outcome through mIsStopTask and
 * mIsCompelteTask and make their UI changes through the WPF dispatcher. GetThreadState tells the
 * zero routine when every per-sensor worker flag reports stopped, and ExtractCommand pulls a query
 * command out of a stored matrix record.
 */
using Google.Protobuf;
using weldeTia;
using pelmeNex;
using telnoDex;
using gallaRo;
using sriModernUI;
using renroNo;
using cyvaTro;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Linq.Expressions;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Wpf.Ui.Demo.Simple.Common;
using Wpf.Ui.Demo.Simple.DataAccess;
using Wpf.Ui.Demo.Simple.Models;
using Wpf.Ui.Demo.Simple.Views.Control;

namespace Wpf.Ui.Demo.Simple.ViewModels
{
    public partial class TestValidationViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Worker-thread entry point. Only the Ethercat type and the SerialPort type with protocol
        /// Default do any work. Any other combination only logs start and end and leaves both task
        /// flags untouched.
        /// </summary>
        public void OnReadThreadFunction()
        {
            mLogManager.WriteInfor("OnReadThreadFunction start");
            Thread.Sleep(100);
            // Switches the bound tab to index 2 on the UI thread. Invoke blocks this worker until
            // the change has been applied.
            Application.Current?.Dispatcher.Invoke(() => {
                SelectedTabIndex = 2;
            });

            if (defaultCommunicateType == "Ethercat")
            {
                // Fills mSlavesIdName by reference with pairs of slave id and name. Either a false
                // result or an empty map stops the task.
                bool resGetSlaveSn = mRDPageViewModel.GetSlaveEthercatSn(ref mSlavesIdName);
                if (mSlavesIdName.Count == 0||resGetSlaveSn==false)
                {
                    mIsStopTask = true;
                }
                else if (mSlavesIdName.Count!=ConfigTestConmunicateViewModel.G_TestSensorNum)
                {
                    // The scanned count differs from the configured G_TestSensorNum, for example 3
                    // scanned against 4 entered. A modal error is shown in the current language
                    // and the task is stopped; the completion flag is still set below.
                    Application.Current?.Dispatcher.Invoke(() =>
                    {
                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                        {
                            new MessageBoxDialog("错误", "扫描传感器数量：" + mSlavesIdName.Count.ToString() + ", 输入传感器数量：" + ConfigTestConmunicateViewModel.G_TestSensorNum.ToString()).ShowDialog();
                        }
                        else
                        {
                            new MessageBoxDialog("Error", "Number of scanning sensors: " + mSlavesIdName.Count.ToString() + ", Enter the number of sensors：" + ConfigTestConmunicateViewModel.G_TestSensorNum.ToString()).ShowDialog();
                        }
                    });
                    mIsStopTask = true;
                }
                else
                {
                   
                    // Builds the test name as Model followed by every slave name, joined by
                    // underscores. For example, model M with names A and B gives M_A_B. The
                    // counter add detects the last pair, so no trailing underscore is written.
                    Application.Current?.Dispatcher.Invoke(() => {
                        string testName = SelectTestRecordModel.Model + "_";
                        int add = 0;
                        foreach (KeyValuePair<int, string> pair in mSlavesIdName)
                        {
                            add++;
                            if (add < mSlavesIdName.Count)
                            {
                                testName += pair.Value + "_";
                            }
                            else
                            {
                                testName += pair.Value;
                            }
                            // Names are appended in map enumeration order, and the first entry of
                            // mSlavesDataList becomes the selected slave.
                            mSlavesDataList.Add(pair.Value);
                        }

                        // Index 0 exists here because this branch is reached only with a non-empty
                        // map.
                        SelectSlaveData = mSlavesDataList[0];
                        SelectTestRecordModel.TestName = testName;
                        // Persists the new test name and then notifies listeners through
                        // UpdateDataEvent.
                        SqliteHelper.Instance.UpdateTestRecord(SelectTestRecordModel);
                        UpdateDataEvent?.Invoke();
                    });

                }
                // Set on every Ethercat outcome, success or failure, so the caller can tell that
                // the step has ended. mIsStopTask is what marks a failure.
                mIsCompelteTask = true;
            }
            else if (defaultCommunicateType == "SerialPort"&& defaultCommunicateProtol == "Default")
            {
                try
                {
                    // comList collects the COM keys whose identity query failed or lacked $OK.
                    // comSidList holds identities already seen, so a duplicate across modules can
                    // be caught.
                    List<string> comList = new List<string>();
                    List<string> comSidList = new List<string>();
                    // Ensures the network-failure error from the matrix lookup is recorded at most
                    // once per run, however many modules hit it.
                    bool bSaveNetError=false;
                    foreach (var DASModule in mDASModuleMap)
                    {
                        string recvsidStr;
                        String Tag = "SID";
                        // Models whose upper-cased name contains either of these two codes are
                        // queried with the SRSN tag instead of SID.
                        if (SelectTestRecordModel.Model.ToUpper().Contains("M4313S1A6C")
                            || SelectTestRecordModel.Model.ToUpper().Contains("M4313S1A6D"))
                        {
                            Tag = "SRSN";
                        }
                        // Sends the tag with argument ? and a 2.0 timeout. A reply is accepted
                        // only if it contains $OK, and the identity is that reply with every $OK
                        // removed.
                        if (DASModule.Value.SendCommand(Tag, "?", out recvsidStr, 2.0))
                        {
                            if (recvsidStr.Contains("$OK"))
                            {
                                string sid = recvsidStr.Replace("$OK", "");
                          
                                // A repeated identity aborts the whole run at once: both flags are
                                // set and the method returns. Later modules are then not queried,
                                // and the SID failure summary below is skipped.
                                if (comSidList.Contains(sid))
                                {
                                    Application.Current?.Dispatcher.Invoke(() =>
                                    {
                                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                                        {
                                            new MessageBoxDialog("错误", DASModule.Key + " 传感器SN号重复：" + sid).ShowDialog();
                                        }
                                        else
                                        {
                                            new MessageBoxDialog("Error", DASModule.Key + " Sensor SN number repeated:" + sid).ShowDialog();
                                        }
                                    });
                                    mIsStopTask = true;
                                    mIsCompelteTask = true;
                                    return;
                                }
                                ObservableCollection<MatrixRecord> matrixrecords;
                                // Looks up the stored calibration matrices for this identity.
                                // Record 0 is treated as the current matrix and supplies the
                                // command used to read the module's matrix.
                                if (MysqlMatrixHelper.Instance.GetAllMatrixRecord(sid, out matrixrecords))
                                {
                                    if (matrixrecords.Count > 0)
                                    {
                                        // ExtractCommand returns null when the stored matrix lacks
                                        // the ACK+...= shape. That case is logged as a
                                        // shared-matrix error and the module is not queried.
                                        string commandStr = ExtractCommand(matrixrecords[0].Matrix);
                                        if (!string.IsNullOrEmpty(commandStr))
                                        {
                                            string recvMatrixStr;
                                            if (DASModule.Value.SendCommand(commandStr, "?", out recvMatrixStr, 2.0))
                                            {
                                                // Rewraps the module reply into the same
                                                // ACK+command=value shape as the stored records, so
                                                // DataParser can compare the two directly.
                                                recvMatrixStr = "ACK+" + commandStr + "=" + recvMatrixStr;
                                                bool bFinded = false, bNormalFind = false;
                                                // A match on record 0 means the module holds the
                                                // newest matrix, and nothing is logged. A match on a
                                                // later record logs that the matrix is not the
                                                // latest, and no match at all logs a mismatch. For
                                                // example, three records that match only at index 2
                                                // leave both bFinded and bNormalFind true.
                                                for (int i = 0; i < matrixrecords.Count; i++)
                                                {
                                                    DataParser parser = new DataParser();
                                                    if (parser.ParseAndCompare(matrixrecords[i].Matrix, recvMatrixStr).IsValid == true)
                                                    {
                                                        if (i == 0)
                                                        {
                                                            bFinded = true;
                                                            break;
                                                        }
                                                        bFinded = true;
                                                        bNormalFind = true;
                                                        break;
                                                    }
                                                }
                                                if (bFinded)
                                                {
                                                    if (bNormalFind)
                                                    {
                                                        Common.ErrorInfo GBTCONFInfo = new Common.ErrorInfo(); GBTCONFInfo.Name = sid; GBTCONFInfo.projectName = "Matrix"; GBTCONFInfo.info = "不是最新的标定矩阵";
                                                        // Every append to mErrorInfoList in this method is
                                                        // made under _lockObj.
                                                        lock (_lockObj)
                                                        {
                                                            mErrorInfoList.Add(GBTCONFInfo);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    Common.ErrorInfo GBTCONFInfo = new Common.ErrorInfo(); GBTCONFInfo.Name = sid; GBTCONFInfo.projectName = "Matrix";
                                                    GBTCONFInfo.info = "标定矩阵比对不一致";
                                                    lock (_lockObj)
                                                    {
                                                        mErrorInfoList.Add(GBTCONFInfo);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // A failed matrix read aborts the run. Its message
                                                // is only in Chinese, whatever the language setting.
                                                Application.Current?.Dispatcher.Invoke(() =>
                                                {
                                                    new MessageBoxDialog("错误", sid + ":" + commandStr + " 数采读取失败, COM:" + DASModule.Key).ShowDialog();
                                                });
                                                mIsStopTask = true;
                                                mIsCompelteTask = true;
                                                return;
                                            }
                                        }
                                        else
                                        {
                                            Common.ErrorInfo GBTCONFInfo = new Common.ErrorInfo(); GBTCONFInfo.Name = sid; GBTCONFInfo.projectName = "Matrix";
                                            GBTCONFInfo.info = "共享矩阵异常";
                                            lock (_lockObj)
                                            {
                                                mErrorInfoList.Add(GBTCONFInfo);
                                            }
                                        }
                                    }
                                    else
                                    {

                                        Common.ErrorInfo GBTCONFInfo = new Common.ErrorInfo(); GBTCONFInfo.Name = sid; GBTCONFInfo.projectName = "Matrix"; GBTCONFInfo.info = sid+"未查询到标定矩阵";

                                        lock (_lockObj)
                                        {
                                            mErrorInfoList.Add(GBTCONFInfo);
                                        }
                                    }



                                }
                                else
                                {
                                    // A failed lookup is treated as one shared network error
                                    // rather than a per-sensor one. The identity is still recorded
                                    // below.
                                    if (bSaveNetError == false)
                                    {
                                        bSaveNetError =true;
                                        Common.ErrorInfo GBTCONFInfo = new Common.ErrorInfo();
                                        GBTCONFInfo.Name = "网络错误"; GBTCONFInfo.projectName = "Matrix";
                                        GBTCONFInfo.info = "查询共享标定矩阵失败";
                                        lock (_lockObj)
                                        {
                                            mErrorInfoList.Add(GBTCONFInfo);
                                        }
                                    }
                                }



                                // Both paths for a successful identity reach here, including after
                                // matrix errors. mSidMap therefore maps the COM key to the
                                // identity for every module that answered with $OK.
                                comSidList.Add(sid);
                                mSidMap[DASModule.Key] = recvsidStr.Replace("$OK", "");
                            }
                            else
                            {
                                comList.Add(DASModule.Key);
                            }
                        }
                        else
                        {
                            comList.Add(DASModule.Key);
                        }
                    }

                    // Any module that failed the identity query aborts the run. The message lists
                    // their keys joined by commas, for example COM3,COM5.
                    if (comList.Count > 0)
                    {
                        string str = "";
                        for (int i = 0; i < comList.Count; i++)
                        {
                            str += comList[i];
                            if (i < comList.Count - 1)
                            {
                                str += ",";
                            }
                        }
                        Application.Current?.Dispatcher.Invoke(() =>
                        {
                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                            {
                                new MessageBoxDialog("错误", str + " 获取传感器SID失败").ShowDialog();
                            }
                            else
                            {
                                new MessageBoxDialog("Error", str + " failed to obtain sensor SID").ShowDialog();
                            }
                        });
                        mIsStopTask = true;
                        mIsCompelteTask = true;
                        return;
                    }
                    // Builds the name the same way as the Ethercat branch, but over mSidMap
                    // values, which are keyed by COM.
                    Application.Current?.Dispatcher.Invoke(() => {
                        string testName = SelectTestRecordModel.Model + "_";
                        int add = 0;
                        foreach (KeyValuePair<string, string> pair in mSidMap)
                        {
                            add++;
                            if (add < mSidMap.Count)
                            {
                                testName += pair.Value + "_";
                            }
                            else
                            {
                                testName += pair.Value;
                            }
                            mSlavesDataList.Add(pair.Value);
                        }

                        SelectSlaveData = mSlavesDataList[0];
                        SelectTestRecordModel.TestName = testName;
                        SqliteHelper.Instance.UpdateTestRecord(SelectTestRecordModel);
                        UpdateDataEvent?.Invoke();
                    });
                }
                catch (Exception ex)
                {
                    // Any exception, including one from the dispatcher callbacks, only logs its
                    // message and flags a stop. The completion flag is then set after the block.
                    mLogManager.WriteInfor("error:" + ex.Message);
                    mIsStopTask = true;
                }

                mIsCompelteTask = true;
            }

            mLogManager.WriteInfor("OnReadThreadFunction end");
        }
        /// <summary>
        /// Returns the text between the ACK+ prefix and the first =, for example ACK+ABC=1,2 gives
        /// ABC. It returns null when the prefix or the = is missing, or when = directly follows the
        /// prefix so the command would be empty.
        /// </summary>
        public string ExtractCommand(string input)
        {
            if (input.StartsWith("ACK+") && input.Contains("="))
            {
                int startIndex = 4; // "ACK+" 长度为4
                int equalsIndex = input.IndexOf('=');
                if (equalsIndex > startIndex)
                {
                    return input.Substring(startIndex, equalsIndex - startIndex);
                }
            }
            return null; // 格式不匹配时返回null
        }

        /// <summary>
        /// Thread entry for the zero test. After empty entries are removed, items 0 to 2 of str are
        /// sampling frequency, statistics duration and averaging count, and these are applied only
        /// when G_IsAutoConfigParams is set. Items 3 to 5 are threshold, thresholdLJ and
        /// thresholdCount. With fewer than six items, the Ethercat branch only deletes folders, the
        /// serial branch does nothing, and neither task flag is set.
        /// </summary>
        public void OnDllZeroThreadFunction(object str)
        {
            Thread.Sleep(100);

            // For example, 200,5,10,0.5,1.0,3 yields six groups, while 200,,5 yields two because
            // the empty entry is dropped.
            string[] groups = ((string)str).Split(',', StringSplitOptions.RemoveEmptyEntries);
            // Results live under the application base directory in Test\<record Id>\Multiple, with
            // one subfolder per sensor name.
            string rootDir = AppDomain.CurrentDomain.BaseDirectory + "Test\\" + SelectTestRecordModel.Id.ToString() + "\\Multiple";

            if (defaultCommunicateType == "Ethercat")
            {
                foreach (KeyValuePair<int, string> idNamePair in mSlavesIdName)
                {
                    string Dir = rootDir + "\\" + idNamePair.Value + "\\" + "Zero";
                    try
                    {
                        // Clears the previous Zero results for each slave. A missing folder
                        // throws, and the exception is ignored.
                        Directory.Delete(Dir, true);  // 递归删除所有内容
                    }
                    catch (Exception)
                    {
                    }
                }

                try
                {
                    // A non-recursive delete removes rootDir only if it is empty, so other tests'
                    // folders are kept. The exception raised when it is not empty is swallowed.
                    Directory.Delete(rootDir, false);  // 仅删除空目录
                }
                catch (Exception)
                {
                }


                if (groups.Length > 5)
                {
                    Application.Current?.Dispatcher.Invoke(() => {
                        SelectSlaveData = SelectSlaveData;
                        // mZeroTestFlag is set before OnSetMenuLanguage so the zero button shows
                        // its stop caption. mZeroStopFlag is cleared so a stop request left from
                        // an earlier run does not end this one immediately.
                        mZeroTestFlag = true;
                        OnSetMenuLanguage();
                        mZeroStopFlag = false;
                        SelectedTabIndex = 3;
                        // aver defaults to G_TestAver and is overridden by group 2 only in
                        // auto-config mode. The thresholds always come from groups 3 to 5.
                        int aver = ConfigTestConmunicateViewModel.G_TestAver;
                        if (ConfigTestConmunicateViewModel.G_IsAutoConfigParams == true)
                        {
                            SelectTestRecordModel.ZeroValueSamplingFrequency = Convert.ToInt32(groups[0]);
                            SelectTestRecordModel.ZeroValueStatisticsTimeLength = Convert.ToInt32(groups[1]);
                            aver = Convert.ToInt32(groups[2]);
                        }

                        double threshold = Convert.ToDouble(groups[3]);
                        double thresholdLJ = Convert.ToDouble(groups[4]);
                        int thresholdCount = Convert.ToInt32(groups[5]);
                        MultipleTestInfo testInfo = new MultipleTestInfo();
                        testInfo.StatisticsTimeLength = SelectTestRecordModel.ZeroValueStatisticsTimeLength;
                        testInfo.SamplingFrequency = SelectTestRecordModel.ZeroValueSamplingFrequency;
                        testInfo.RootDir = rootDir;
                        testInfo.IdNameMap = mSlavesIdName;
                        testInfo.Project = "Zero";
                        testInfo.aver = aver;
                        testInfo.threshold = threshold;
                        testInfo.thresholdLJ = thresholdLJ;
                        testInfo.thresholdCount = thresholdCount;
                        // The test is started inside the dispatcher call, so it begins on the UI
                        // thread. The record is saved afterwards from the worker.
                        mRDPageViewModel.StartMultipleTest(testInfo);
                    });
                    SqliteHelper.Instance.UpdateTestRecord(SelectTestRecordModel);

                    // Phase one polls every millisecond while mRDPageViewModel reports its test
                    // running. A zero or auto stop request stops the test, clears both test flags,
                    // refreshes the captions and marks the task stopped and complete.
                    while (mRDPageViewModel.mTestFlag)
                    {

                        if (mZeroStopFlag || mAutoStopFlag)
                        {
                            Application.Current?.Dispatcher.Invoke(() =>
                            {
                                mRDPageViewModel.StopMultipleTest();
                                mZeroTestFlag = false;
                                mAutoTestFlag = false;
                                OnSetMenuLanguage();
                                mIsStopTask = true;
                                mIsCompelteTask = true;
                            });
                            return;
                        }
                        Thread.Sleep(1);
                    }

                    // Phase two begins after the test flag drops. It waits until
                    // mRDPageViewModel's GetThreadState reports its workers done, still honouring
                    // stop requests.
                    while (true)
                    {
                        if (mRDPageViewModel.GetThreadState() == true)
                        {
                            break;
                        }
                        if (mZeroStopFlag || mAutoStopFlag)
                        {
                            Application.Current?.Dispatcher.Invoke(() =>
                            {
                                mRDPageViewModel.StopMultipleTest();
                                mZeroTestFlag = false;
                                mAutoTestFlag = false;
                                OnSetMenuLanguage();
                                mIsStopTask = true;
                                mIsCompelteTask = true;
                            });
                            return;
                        }
                        Thread.Sleep(1);
                    }



                    // Normal end: clears mZeroTestFlag, restores the captions and sets only the
                    // completion flag, so mIsStopTask keeps its current value.
                    Application.Current?.Dispatcher.Invoke(() => {
                        SelectSlaveData = SelectSlaveData;
                        mZeroTestFlag = false;
                        OnSetMenuLanguage();
                        mIsCompelteTask = true;
                    });
                    return;
                }

            }
            else if (groups.Length > 5)
            {
                // The serial branch runs only with at least six groups. It clears each module's
                // Zero folder by the identity stored in mSidMap; rootDir itself is not removed
                // here.
                foreach (KeyValuePair<string, string> idNamePair in mSidMap)
                {
                    string Dir = rootDir + "\\" + idNamePair.Value + "\\" + "Zero";
                    try
                    {
                        Directory.Delete(Dir, true);  // 递归删除所有内容
                    }
                    catch (Exception)
                    {
                    }
                }
                // aver is captured here and may be overwritten inside the blocking Invoke before
                // testInfo is built, which is how the auto-config value reaches the test.
                int aver = ConfigTestConmunicateViewModel.G_TestAver;
                Application.Current?.Dispatcher.Invoke(() => {
                    SelectSlaveData = SelectSlaveData;
                    mZeroTestFlag = true;
                    OnSetMenuLanguage();
                    mZeroStopFlag = false;
                    SelectedTabIndex = 3;

                    if (ConfigTestConmunicateViewModel.G_IsAutoConfigParams == true)
                    {
                        SelectTestRecordModel.ZeroValueSamplingFrequency = Convert.ToInt32(groups[0]);
                        SelectTestRecordModel.ZeroValueStatisticsTimeLength = Convert.ToInt32(groups[1]);
                        aver = Convert.ToInt32(groups[2]);
                    }
                });

                // Saved after Invoke returns, so the auto-config frequency and duration are
                // included in the record.
                SqliteHelper.Instance.UpdateTestRecord(SelectTestRecordModel);

                double threshold = Convert.ToDouble(groups[3]);
                double thresholdLJ = Convert.ToDouble(groups[4]);
                int thresholdCount= Convert.ToInt32(groups[5]);
                MultipleTestInfo testInfo = new MultipleTestInfo();
                testInfo.StatisticsTimeLength = SelectTestRecordModel.ZeroValueStatisticsTimeLength;
                testInfo.SamplingFrequency = SelectTestRecordModel.ZeroValueSamplingFrequency;
                testInfo.RootDir = rootDir;
                testInfo.IdNameMap = mSlavesIdName;
                testInfo.Project = "Zero";
                testInfo.aver = aver;
                testInfo.threshold = threshold;
                testInfo.thresholdLJ = thresholdLJ;
                testInfo.thresholdCount = thresholdCount;

                // Starts this class's own serial-port test. It then waits on mControlTestFlag and
                // this class's GetThreadState, using the same two-phase polling and stop handling
                // as the Ethercat branch.
                StartMultiSerialPortTest(testInfo);

                while (mControlTestFlag)
                {

                    if (mZeroStopFlag || mAutoStopFlag)
                    {
                        Application.Current?.Dispatcher.Invoke(() =>
                        {
                            StopMultipleTest();
                            mZeroTestFlag = false;
                            mAutoTestFlag = false;
                            OnSetMenuLanguage();
                            mIsStopTask = true;
                            mIsCompelteTask = true;
                        });
                        return;
                    }
                    Thread.Sleep(1);
                }

                while (true)
                {
                    if (GetThreadState() == true)
                    {
                        break;
                    }
                    if (mZeroStopFlag || mAutoStopFlag)
                    {
                        Application.Current?.Dispatcher.Invoke(() =>
                        {
                            StopMultipleTest();
                            mZeroTestFlag = false;
                            mAutoTestFlag = false;
                            OnSetMenuLanguage();
                            mIsStopTask = true;
                            mIsCompelteTask = true;
                        });
                        return;
                    }
                    Thread.Sleep(1);
                }
                Application.Current?.Dispatcher.Invoke(() => {
                    SelectSlaveData = SelectSlaveData;
                    mZeroTestFlag = false;
                    OnSetMenuLanguage();
                    mIsCompelteTask = true;
                });
            }



        }
        /// <summary>
        /// Returns true only when every value in mThreadStopFlag is true. An empty map also returns
        /// true, so the zero routine stops waiting at once.
        /// </summary>
        public bool GetThreadState()
        {
            foreach (var pair in mThreadStopFlag)
            {
                if (pair.Value == false)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
