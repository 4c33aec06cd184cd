/*
 * Runs a multi-direction test on a worker thread. It resets the fixture and parses a
 * comma-separated parameter string. Then, for each requested direction, it prepares data, moves to
 * the test location, starts a measurement group, waits for the group to finish and resets the
 * fixture again. The value of defaultCommunicateType picks the path: "Ethercat" hands
 * initialization, start, stop and result collection to mRDPageViewModel, while any other value
 * uses this view model's own serial-port methods and mDirectionResult. Both paths poll the shared
 * stop flags mDiretionStopFlag and mAutoStopFlag every millisecond, and send flag updates, tab
 * switches and dialogs to the UI thread through the synchronous Dispatcher.Invoke. A stop or
 * failure clears mDiretionTestFlag and mAutoTestFlag and sets both mIsStopTask and
 * mIsCompelteTask, while a finished run writes one direction.csv per slave and sets
 * mIsCompelteTask.
 */
using Google.Protobuf.WellKnownTypes;
using MySqlX.XDevAPI.Common;
using gallaRo;
using sriModernUI;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Diagnostics.Eventing.Reader;
using System.Dynamic;
using System.Formats.Asn1;
using System.IO;
using System.IO.Ports;
using System.Media;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Threading;
using Wpf.Ui.Demo.Simple.Common;
using Wpf.Ui.Demo.Simple.Models;
using Wpf.Ui.Demo.Simple.Views.Control;
using Wpf.Ui.Demo.Simple.Views.Pages;
using static MySql.Data.MySqlClient.MySqlBulkLoader;

namespace Wpf.Ui.Demo.Simple.ViewModels
{
    public partial class TestValidationViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Thread entry point whose str argument must be a string. Any other object becomes null at
        /// the as-cast, and Split then throws. Every exit runs its final updates through
        /// Dispatcher.Invoke, which blocks until the delegate returns, so this thread does not
        /// finish until any error dialog it opened has been closed.
        /// </summary>
        public void OnDllDirectionThreadFunction(object str)
        {
            Thread.Sleep(100);
            // The fixture must reset before anything is parsed or deleted. If the reset returns
            // false, only the outer else runs: it shows a cylinder reset error and marks the task
            // stopped.
            bool res = mRDPageViewModel.ResetTestLocation();
            if (res)
            {
                string paramStr = str as string;
                // RemoveEmptyEntries drops empty tokens, so doubled or trailing commas do not
                // create empty directions. For example, "1000,,5,10,A," yields four entries: 1000,
                // 5, 10 and A.
                string[] listStr = paramStr.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                // Result root is the base directory followed by Test\<record Id>\Multiple. No
                // separator is inserted before Test because AppDomain BaseDirectory ends with one.
                string dir = AppDomain.CurrentDomain.BaseDirectory + "Test\\" + SelectTestRecordModel.Id.ToString() + "\\Multiple";
                // The first three tokens are parameters and each further token is one direction,
                // so at least four tokens are required. For example, "1000,5,10,A,B" gives
                // sampling frequency 1000, statistics time length 5, aver 10 and two groups run in
                // order, A then B.
                if (listStr.Length > 3)
                {
                    // Convert.ToInt32 throws FormatException for a non-numeric token and
                    // OverflowException for one outside the int range. Neither is caught in this
                    // method.
                    int gSamplingFrequency = Convert.ToInt32(listStr[0]);
                    int statisticsTimeLength = Convert.ToInt32(listStr[1]);
                    int aver = Convert.ToInt32(listStr[2]);
                    // The comparison is exact and case-sensitive, so any other value, including
                    // null, takes the serial-port branch.
                    if(defaultCommunicateType=="Ethercat")//默认ethercat通信
                    { 
                        // Each slave's old Direction folder is deleted recursively so this run's
                        // files do not mix with earlier ones. A deletion that throws is ignored,
                        // and the test continues with whatever the folder still holds.
                        foreach (KeyValuePair<int, string> kv in mSlavesIdName)
                        {
                            string path = dir + "\\" + kv.Value + "\\Direction";
                            try
                            {
                                if (Directory.Exists(path))
                                    Directory.Delete(path, true);
                            }
                            catch (Exception)
                            {
                            }

                        }
                        // Runs on the UI thread and completes before the worker clears data or
                        // moves the fixture. Assigning SelectSlaveData to itself runs its setter
                        // again with the current value.
                        Application.Current?.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
                        {
                            //切换到指定页面
                            SelectSlaveData = SelectSlaveData;
                            mDiretionTestFlag = true;
                            OnSetMenuLanguage();
                            // The stop flag is cleared only here, inside the synchronous Invoke. A
                            // stop request set before this point is therefore discarded, and only
                            // requests made afterwards end the polling loops below.
                            mDiretionStopFlag = false;
                            // Selects tab index 8, the same index the parameter-error and
                            // reset-error paths select before showing their dialogs.
                            SelectedTabIndex = 8;
                        }));
                        // Earlier direction data is cleared once before the loop, not per
                        // direction, because GetDirectionData is read only once, after the last
                        // direction has finished.
                        mRDPageViewModel.ClearDirectionData();
                        // Tokens from index 3 onward are directions, each run as one group in
                        // input order. The first failure or stop returns from the method, so
                        // nothing is written for any direction.
                        for (int i = 3; i < listStr.Length; i++)
                        {
                            // A new info object is built per group. Every field except
                            // testDirection has the same value in all groups of one run.
                            MultipleTestInfo multipleTestInfo = new MultipleTestInfo();
                            multipleTestInfo.StatisticsTimeLength = statisticsTimeLength;
                            multipleTestInfo.SamplingFrequency = gSamplingFrequency;
                            multipleTestInfo.RootDir = dir;
                            multipleTestInfo.IdNameMap = mSlavesIdName;
                            multipleTestInfo.Project = "Direction";
                            multipleTestInfo.aver = aver;
                            multipleTestInfo.testDirection = listStr[i];
                            //获取方向测试数据
                            res = mRDPageViewModel.GetDirectionInitData(multipleTestInfo);
                            // If GetDirectionInitData returns false, the matching else reports an
                            // EtherCAT communication exception and ends the run.
                            if (res)
                            {
                                //运动到测试位置
                                res = mRDPageViewModel.SetTestLocation();
                                // If SetTestLocation returns false, the fixture did not reach the
                                // test position. The matching else reports a cylinder control
                                // failure and ends the run.
                                if (res)
                                {
                                    //开始一组测试
                                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
                                    {
                                        // StartMultipleTest runs on the UI thread. Invoke waits
                                        // for it to return, so the polling below starts only after
                                        // the group has been started.
                                        mRDPageViewModel.StartMultipleTest(multipleTestInfo);
                                    }));
                                    // First wait: spin while mRDPageViewModel.mTestFlag stays
                                    // true, checking the stop flags about once per millisecond.
                                    while (mRDPageViewModel.mTestFlag)
                                    {
                                        // A stop request aborts the whole run. The fixture is
                                        // reset on this worker thread first, then the group is
                                        // stopped and the flags are updated on the UI thread, and
                                        // the method returns without writing results.
                                        if (mDiretionStopFlag || mAutoStopFlag)
                                        {
                                            //复位
                                            res = mRDPageViewModel.ResetTestLocation();
                                            Application.Current?.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
                                            {
                                                //结束这一组测试
                                                mRDPageViewModel.StopMultipleTest();
                                                // The lambda captures res. Invoke runs it
                                                // synchronously right after the reset, so it sees
                                                // that reset's result and shows the dialog only when
                                                // the reset returned false.
                                                if (!res)
                                                {
                                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese)
                                                        new MessageBoxDialog("错误", "气缸复位失败").ShowDialog();
                                                    else
                                                        new MessageBoxDialog("Error", "Cylinder reset failed").ShowDialog();
                                                }
                                                mDiretionTestFlag = false;
                                                mAutoTestFlag = false;
                                                OnSetMenuLanguage();
                                                // mIsStopTask plus mIsCompelteTask marks a run ended
                                                // by a stop or failure. Normal completion sets
                                                // mIsCompelteTask and leaves mIsStopTask untouched.
                                                mIsStopTask = true;
                                                mIsCompelteTask = true;
                                            }));
                                            return;
                                        }
                                        Thread.Sleep(1);
                                    }
                                    // Second wait: after mTestFlag drops, spin until
                                    // GetThreadState returns true, still honouring the stop flags
                                    // with the same reset-and-stop handling.
                                    while (true)
                                    {
                                        if (mRDPageViewModel.GetThreadState() )
                                            break;
                                        if (mDiretionStopFlag || mAutoStopFlag)
                                        {
                                            //复位
                                            res = mRDPageViewModel.ResetTestLocation();
                                            Application.Current?.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
                                            {
                                                //结束这一组测试
                                                mRDPageViewModel.StopMultipleTest();
                                                if (!res)
                                                {
                                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese)
                                                        new MessageBoxDialog("错误", "气缸复位失败").ShowDialog();
                                                    else
                                                        new MessageBoxDialog("Error", "Cylinder reset failed").ShowDialog();
                                                }
                                                mDiretionTestFlag = false;
                                                mAutoTestFlag = false;
                                                OnSetMenuLanguage();
                                                mIsStopTask = true;
                                                mIsCompelteTask = true;
                                            }));
                                            return;
                                        }

                                        Thread.Sleep(1);
                                    }
                                    // Each finished group is followed by a fixture reset before
                                    // the next direction is prepared. A false result ends the run
                                    // with a cylinder reset error and no results written.
                                    res = mRDPageViewModel.ResetTestLocation();
                                    if (!res)
                                    {
                                        Application.Current?.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
                                        {
                                            if (!res)
                                            {
                                                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese)
                                                    new MessageBoxDialog("错误", "气缸复位失败").ShowDialog();
                                                else
                                                    new MessageBoxDialog("Error", "Cylinder reset failed").ShowDialog();
                                            }
                                            mDiretionTestFlag = false;
                                            mAutoTestFlag = false;
                                            OnSetMenuLanguage();
                                            mIsStopTask = true;
                                            mIsCompelteTask = true;
                                        }));
                                        return;
                                    }
                                }
                                else
                                {
                                    // Reached when SetTestLocation returned false, so res is false
                                    // and the cylinder control error is always shown.
                                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
                                    {
                                        if (!res)
                                        {
                                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese)
                                                new MessageBoxDialog("错误", "控制气缸失败").ShowDialog();
                                            else
                                                new MessageBoxDialog("Error", "Failure to control the cylinder").ShowDialog();
                                        }
                                        mDiretionTestFlag = false;
                                        mAutoTestFlag = false;
                                        OnSetMenuLanguage();
                                        mIsStopTask = true;
                                        mIsCompelteTask = true;
                                    }));
                                    return;
                                }
                            }
                            else
                            {
                                // Reached when GetDirectionInitData returned false. The dialog
                                // reports an EtherCAT communication exception before the run is
                                // marked stopped.
                                Application.Current?.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
                                {
                                    if (!res)
                                    {
                                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese)
                                            new MessageBoxDialog("错误", "ethercat通信异常").ShowDialog();
                                        else
                                            new MessageBoxDialog("Error", "EtherCAT communication exception").ShowDialog();
                                    }
                                    mDiretionTestFlag = false;
                                    mAutoTestFlag = false;
                                    OnSetMenuLanguage();
                                    mIsStopTask = true;
                                    mIsCompelteTask = true;
                                }));
                                return;
                            }

                        }
                        // Results for all directions are fetched once, keyed by slave id, after
                        // the loop has run every group without a stop or failure.
                        mRDPageViewModel.GetDirectionData(out var dict);//获取方向测试结果
                        foreach (KeyValuePair<int, List<DirectionResultItem>> kv in dict)
                        {
                            // Each result key must exist in mSlavesIdName. The lookup sits before
                            // the try, so a missing key throws KeyNotFoundException out of the
                            // method.
                            string dirPath = dir + "\\" + mSlavesIdName[kv.Key] + "\\Direction\\direction.csv";
                            // StreamWriter creates or overwrites direction.csv. If the Direction
                            // folder does not exist, the exception goes to ShowSaveResultError and
                            // the remaining slaves are still written.
                            try
                            {
                                //写文件
                                using (StreamWriter stream = new StreamWriter(dirPath))
                                {
                                    foreach (DirectionResultItem item in kv.Value)
                                    {
                                        // Each line has the form direction,result, for example
                                        // "A," followed by the Result's ToString text. Lines keep
                                        // the order of the slave's result list.
                                        string writeStr = item.testDirection + "," + item.Result.ToString();
                                        stream.WriteLine(writeStr);
                                    }
                                    stream.Flush();
                                }
                            }
                            catch (Exception ex)
                            {
                                ShowSaveResultError(ex);
                            }
                        }
                    }else//默认串口通信
                    {
                        // The serial branch takes folder names from mSidMap, whose keys are
                        // strings, and deletes each slave's Direction folder in the same way,
                        // ignoring failures.
                        foreach (KeyValuePair<string, string> kv in mSidMap)
                        {
                            string path = dir + "\\" + kv.Value + "\\Direction";
                            try
                            {
                                if (Directory.Exists(path))
                                    Directory.Delete(path, true);
                            }
                            catch (Exception)
                            {
                            }

                        }
                        // Same UI preparation as in the EtherCAT branch: stop flag cleared, test
                        // flag set and tab 8 selected before any group starts.
                        Application.Current?.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
                        {
                            //切换到指定页面
                            SelectSlaveData = SelectSlaveData;
                            mDiretionTestFlag = true;
                            OnSetMenuLanguage();
                            mDiretionStopFlag = false;
                            SelectedTabIndex = 8;
                        }));
                        // Serial results are kept in this view model's mDirectionResult. It is
                        // cleared once before the directions run and read after the last one.
                        mDirectionResult.Clear();
                        for (int i = 3; i < listStr.Length; i++)
                        {
                            MultipleTestInfo multipleTestInfo = new MultipleTestInfo();
                            multipleTestInfo.StatisticsTimeLength = statisticsTimeLength;
                            multipleTestInfo.SamplingFrequency = gSamplingFrequency;
                            multipleTestInfo.RootDir = dir;
                            multipleTestInfo.IdNameMap = mSlavesIdName;
                            multipleTestInfo.Project = "Direction";
                            multipleTestInfo.aver = aver;
                            multipleTestInfo.testDirection = listStr[i];
                            //获取方向测试数据
                            res = GetDirectionInitData(multipleTestInfo);
                            // Here this view model's own GetDirectionInitData prepares the group,
                            // while positioning still goes through
                            // mRDPageViewModel.SetTestLocation.
                            if (res)
                            {
                                //运动到测试位置
                                res = mRDPageViewModel.SetTestLocation();
                                if (res)
                                {
                                    //开始一组测试
                                    StartMultiSerialPortTest(multipleTestInfo);                               
                                    // StartMultiSerialPortTest is called directly on this worker
                                    // thread rather than through the dispatcher. The group then
                                    // runs while mControlTestFlag stays true, with stop checks
                                    // about every millisecond.
                                    while (this.mControlTestFlag)
                                    {
                                        // A stop request resets the fixture, calls this view
                                        // model's StopMultipleTest on the UI thread, updates the
                                        // flags and returns without writing results.
                                        if (mDiretionStopFlag || mAutoStopFlag)
                                        {
                                            //复位
                                            res = mRDPageViewModel.ResetTestLocation();
                                            Application.Current?.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
                                            {
                                                //结束这一组测试
                                                StopMultipleTest();
                                                // As in the EtherCAT branch, the captured res holds
                                                // the reset result, so the error dialog appears only
                                                // if that reset returned false.
                                                if (!res)
                                                {
                                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese)
                                                        new MessageBoxDialog("错误", "气缸复位失败").ShowDialog();
                                                    else
                                                        new MessageBoxDialog("Error", "Cylinder reset failed").ShowDialog();
                                                }
                                                mDiretionTestFlag = false;
                                                mAutoTestFlag = false;
                                                OnSetMenuLanguage();
                                                mIsStopTask = true;
                                                mIsCompelteTask = true;
                                            }));
                                            return;
                                        }
                                        Thread.Sleep(1);
                                    }
                                    while (true)
                                    {
                                        // Once mControlTestFlag drops, this view model's
                                        // GetThreadState is polled until it returns true.
                                        if (GetThreadState()
                                            )
                                            break;
                                        if (mDiretionStopFlag || mAutoStopFlag)
                                        {
                                            //复位
                                            res = mRDPageViewModel.ResetTestLocation();
                                            Application.Current?.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
                                            {
                                                //结束这一组测试
                                                StopMultipleTest();
                                                if (!res)
                                                {
                                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese)
                                                        new MessageBoxDialog("错误", "气缸复位失败").ShowDialog();
                                                    else
                                                        new MessageBoxDialog("Error", "Cylinder reset failed").ShowDialog();
                                                }
                                                mDiretionTestFlag = false;
                                                mAutoTestFlag = false;
                                                OnSetMenuLanguage();
                                                mIsStopTask = true;
                                                mIsCompelteTask = true;
                                            }));
                                            return;
                                        }

                                        Thread.Sleep(1);
                                    }
                                    // The fixture is reset after each serial group, before the
                                    // next direction is prepared.
                                    res = mRDPageViewModel.ResetTestLocation();
                                    if (!res)
                                    {
                                        Application.Current?.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
                                        {
                                            if (!res)
                                            {
                                                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese)
                                                    new MessageBoxDialog("错误", "气缸复位失败").ShowDialog();
                                                else
                                                    new MessageBoxDialog("Error", "Cylinder reset failed").ShowDialog();
                                            }
                                            mDiretionTestFlag = false;
                                            mAutoTestFlag = false;
                                            OnSetMenuLanguage();
                                            mIsStopTask = true;
                                            mIsCompelteTask = true;
                                        }));
                                    }
                                }
                                else
                                {
                                    // SetTestLocation failed, so the cylinder control error is
                                    // shown and the run is marked stopped.
                                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
                                    {
                                        if (!res)
                                        {
                                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese)
                                                new MessageBoxDialog("错误", "控制气缸失败").ShowDialog();
                                            else
                                                new MessageBoxDialog("Error", "Failure to control the cylinder").ShowDialog();
                                        }
                                        mDiretionTestFlag = false;
                                        mAutoTestFlag = false;
                                        OnSetMenuLanguage();
                                        mIsStopTask = true;
                                        mIsCompelteTask = true;
                                    }));
                                    return;
                                }
                            }
                            else
                            {
                                // Initialization failed. The same flag updates end the run, and
                                // this method shows no dialog for it.
                                Application.Current?.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
                                {
                                    mDiretionTestFlag = false;
                                    mAutoTestFlag = false;
                                    OnSetMenuLanguage();
                                    mIsStopTask = true;
                                    mIsCompelteTask = true;
                                }));
                                return;
                            }

                        }
                        // Each key of mDirectionResult must exist in mSidMap. The lookup is
                        // outside the try, so a missing key throws KeyNotFoundException.
                        foreach (KeyValuePair<string, List<DirectionResultItem>> kv in mDirectionResult)
                        {
                            // The file path follows the same layout as the EtherCAT branch: root,
                            // slave name, Direction, direction.csv.
                            string dirPath = dir + "\\" + mSidMap[kv.Key] + "\\Direction\\direction.csv";
                            try
                            {
                                //写文件
                                using (StreamWriter stream = new StreamWriter(dirPath))
                                {
                                    foreach (DirectionResultItem item in kv.Value)
                                    {
                                        string writeStr = item.testDirection + "," + item.Result.ToString();
                                        stream.WriteLine(writeStr);
                                    }
                                    stream.Flush();
                                }
                            }
                            catch (Exception ex)
                            {
                                ShowSaveResultError(ex);
                            }
                        }
                    }

                    // Normal completion, reached after the results are written. It clears
                    // mDiretionTestFlag and sets mIsCompelteTask, leaving mIsStopTask and
                    // mAutoTestFlag unchanged.
                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
                    {
                        //切换到指定页面
                        SelectSlaveData = SelectSlaveData;
                        mDiretionTestFlag = false;
                        OnSetMenuLanguage();
                        mIsCompelteTask = true;
                    }));
                }
                else
                {
                    // Fewer than four tokens means no direction was given. For example,
                    // "1000,5,10" lands here, and the dialog shows the raw parameter string.
                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
                    {
                        SelectedTabIndex = 8;
                        // This sleep runs on the UI thread inside Invoke, so the UI stays blocked
                        // for 100 ms after the tab switch before the dialog opens.
                        Thread.Sleep(100);
                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese)
                            new MessageBoxDialog("错误", "方向测试参数错误: " + paramStr).ShowDialog();
                        else
                            new MessageBoxDialog("Error", "The direction test parameter is incorrect: " + paramStr).ShowDialog();

                        mDiretionTestFlag = false;
                        mAutoTestFlag = false;
                        OnSetMenuLanguage();
                        mIsStopTask = true;
                        mIsCompelteTask = true;
                    }));
                }
            }
            else
            {
                // The initial reset failed, so nothing was parsed or deleted. The run is marked
                // stopped right after the reset error dialog closes.
                Application.Current?.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
                {
                    SelectedTabIndex = 8;
                    Thread.Sleep(100);

                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese)
                        new MessageBoxDialog("错误", "气缸复位失败").ShowDialog();
                    else
                        new MessageBoxDialog("Error", "Cylinder reset failed").ShowDialog();

                    mDiretionTestFlag = false;
                    mAutoTestFlag = false;
                    OnSetMenuLanguage();
                    mIsStopTask = true;
                    mIsCompelteTask = true;
                }));
            }
        }
    }
}
