/*
 * Runs the temperature and noise multi-channel tests on a background thread, each driven by a
 * comma-separated parameter string. Each method first deletes the previous result folders for
 * every slave under the record's Multiple directory. It then uses Dispatcher.Invoke to update
 * flags, tab and parameters on the UI thread, and starts the test either through mRDPageViewModel
 * (Ethercat) or through this view model's own serial-port test. The worker thread then saves the
 * record with SqliteHelper and polls every millisecond, returning through a stop block when a stop
 * flag is set. The shared flags mTemperatureTestFlag, mNoiseTestFlag, mAutoTestFlag, mIsStopTask
 * and mIsCompelteTask tell the rest of the view model whether a test started, stopped or finished.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Wpf.Ui.Demo.Simple.Common;
using Wpf.Ui.Demo.Simple.DataAccess;

namespace Wpf.Ui.Demo.Simple.ViewModels
{
    public partial class TestValidationViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Thread entry point for the temperature test. The argument must be a string, or the Split
        /// below throws on null. Fields are read by position: 0 sampling frequency, 1 statistics
        /// time length, 2 aver, 3 threshold, 4 thresholdLJ, 5 thresholdCount, and optionally 6
        /// minimum and 7 maximum temperature.
        /// </summary>
        public void OnDllTemperatureThreadFunction(object str)
        {
            // Waits 100 ms before reading any shared state or the parameter string.
            Thread.Sleep(100);

            String timeconsumestr = str as String;
            // RemoveEmptyEntries drops empty fields, so later fields shift left. For example
            // "1000,60,,4,0.5,1.2" yields five entries and fails the length check below.
            string[] groups = timeconsumestr.Split(',', StringSplitOptions.RemoveEmptyEntries);

            // Results for this run live under the application folder in Test\<record Id>\Multiple,
            // with one subfolder per slave name.
            String strdir = AppDomain.CurrentDomain.BaseDirectory + "Test\\" + SelectTestRecordModel.Id.ToString() + "\\Multiple";
            // At least six fields are required, because indexes 0 to 5 are parsed unconditionally.
            // With fewer, the method does nothing at all, and no completion flag is set.
            if (groups.Length > (5))
            {
                // Only the exact string "Ethercat" selects the Ethercat path; any other
                // communication type goes to the serial-port branch.
                if (defaultCommunicateType == "Ethercat")
                {
                    foreach (var item in mSlavesIdName)
                    {
                        string SlaveValue = item.Value;
                        string temperaturechanelone = strdir + "\\" + SlaveValue + "\\Temperature";
                        string temperaturechaneltwo = strdir + "\\" + SlaveValue + "\\Temperature_Low";
                        // Both the Temperature and Temperature_Low folders are removed recursively
                        // so old samples are not mixed into the new run. Any failure, such as a
                        // missing folder, is swallowed. If the first delete throws, the second
                        // delete is skipped for that slave.
                        try
                        {
                            Directory.Delete(temperaturechanelone, true);
                            Directory.Delete(temperaturechaneltwo, true);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    // Dispatcher.Invoke is synchronous, so the worker thread waits here until the
                    // test has been started on the UI thread. If Application.Current is null, the
                    // whole block is skipped and no test starts. A parse exception inside the
                    // delegate is rethrown to this thread.
                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal,
             new Action(() =>
             {
                 // Reassigning the property to itself runs its setter again.
                 SelectSlaveData = SelectSlaveData;
                 mTemperatureTestFlag = true;
                 OnSetMenuLanguage();
                 mTemperatureDefaultStopFlag = false;
                 this.SelectedTabIndex = 6;
                 int aver = ConfigTestConmunicateViewModel.G_TestAver;
                 // With auto-config on, the first three fields overwrite the stored sampling
                 // frequency and statistics time length and replace the global aver. Otherwise the
                 // record's existing values and G_TestAver are used.
                 if (ConfigTestConmunicateViewModel.G_IsAutoConfigParams)
                 {
                     SelectTestRecordModel.TemperatureSamplingFrequency = Convert.ToInt32(groups[0]);
                     SelectTestRecordModel.TemperatureStatisticsTimeLength = Convert.ToInt32(groups[1]);
                     aver = Convert.ToInt32(groups[2]);
                 }
                 // The thresholds are always taken from the string, whatever the auto-config
                 // setting.
                 double threshold = Convert.ToDouble(groups[3]);
                 double thresholdLJ = Convert.ToDouble(groups[4]);
                 int thresholdCount = Convert.ToInt32(groups[5]);
                 MultipleTestInfo multipleTestInfo = new MultipleTestInfo();
                 multipleTestInfo.StatisticsTimeLength = SelectTestRecordModel.TemperatureStatisticsTimeLength;
                 multipleTestInfo.SamplingFrequency = SelectTestRecordModel.TemperatureSamplingFrequency;
                 multipleTestInfo.RootDir = strdir;
                 multipleTestInfo.IdNameMap = this.mSlavesIdName;
                 multipleTestInfo.Project = "Temperature";
                 multipleTestInfo.aver = aver;
                 multipleTestInfo.threshold = threshold;
                 multipleTestInfo.thresholdLJ = thresholdLJ;
                 multipleTestInfo.thresholdCount = thresholdCount;
                 multipleTestInfo.IsHighTemperature = IsHighTemperature;
                 // mExecuteTestClass is called through dynamic, so GetIsUseTemperatureSensor is
                 // bound at run time. The sensor range is filled only when that call returns true
                 // and at least eight fields were supplied; otherwise those fields keep their
                 // defaults.
                 if (((dynamic)mExecuteTestClass).GetIsUseTemperatureSensor() && groups.Length >= 8)
                 {
                     multipleTestInfo.IsWithTemperatureSensor = true;
                     multipleTestInfo.MinTemperature = Convert.ToDouble(groups[6]);
                     multipleTestInfo.MaxTemperature = Convert.ToDouble(groups[7]);
                 }
             mRDPageViewModel.StartMultipleTest(multipleTestInfo);
         })
         );

                    // Runs after Invoke has returned, so any auto-configured frequency and time
                    // length are already in the record when it is saved.
                    SqliteHelper.Instance.UpdateTestRecord(SelectTestRecordModel);
                    // First wait phase, which lasts while the RD page reports its test as running.
                    // The stop flags are checked once per millisecond sleep.
                    while (mRDPageViewModel.mTestFlag)
                    {
                        // The stop block asks the RD page to stop and clears the temperature and
                        // auto flags. It also sets both mIsStopTask and mIsCompelteTask, then
                        // returns without reaching the normal completion block at the end.
                        if (mTemperatureDefaultStopFlag || mAutoStopFlag)
                        {
                            Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal,
                            new Action(() =>
                            {
                                mRDPageViewModel.StopMultipleTest();
                                mTemperatureTestFlag = false;
                                mAutoTestFlag = false;
                            OnSetMenuLanguage();
                                mIsStopTask = true;
                                mIsCompelteTask = true;
                            })
                            );
                            return;
                        }
                        Thread.Sleep(1);
                    }

                    // Second wait phase, which runs after the running flag drops and ends only
                    // when GetThreadState returns true. A stop request is still honoured
                    // meanwhile.
                    while (true)
                    {
                        if (this.mRDPageViewModel.GetThreadState())
                        {
                            break;
                        }
                        if (mTemperatureDefaultStopFlag || mAutoStopFlag)
                        {
                            Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal,
                            new Action(() =>
                            {
                                mRDPageViewModel.StopMultipleTest();
                                mTemperatureTestFlag = false;
                                mAutoTestFlag = false;
                            OnSetMenuLanguage();
                                mIsStopTask = true;
                                mIsCompelteTask = true;
                            })
                            );
                            return;
                        }
                        Thread.Sleep(1);
                    }
                }
                else
                {
                    // The serial path takes slave names from mSidMap and clears only the
                    // Temperature folder, not Temperature_Low.
                    foreach (var item in mSidMap)
                    {
                        string SlaveValue = item.Value;
                        string temperaturechanelone = strdir + "\\" + SlaveValue + "\\Temperature";
                        try
                        {
                            Directory.Delete(temperaturechanelone, true);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    // aver is a local that the UI delegate below may overwrite. Because Invoke
                    // waits for the delegate to finish, the updated value is visible when it is
                    // copied into multipleTestInfo.
                    int aver = ConfigTestConmunicateViewModel.G_TestAver;

                    // Unlike the Ethercat path, this delegate only sets flags and parameters. The
                    // test itself is started later, from the worker thread.
                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal,
             new Action(() =>
             {
                 SelectSlaveData = SelectSlaveData;
                 mTemperatureTestFlag = true;
                 OnSetMenuLanguage();
                 mTemperatureDefaultStopFlag = false;
                 this.SelectedTabIndex = 6;
                 
                 if (ConfigTestConmunicateViewModel.G_IsAutoConfigParams)
                 {
                     SelectTestRecordModel.TemperatureSamplingFrequency = Convert.ToInt32(groups[0]);
                     SelectTestRecordModel.TemperatureStatisticsTimeLength = Convert.ToInt32(groups[1]);
                     aver = Convert.ToInt32(groups[2]);
                 }

             })
             );

                    SqliteHelper.Instance.UpdateTestRecord(SelectTestRecordModel);
                    // These parses run on the worker thread, so a malformed threshold throws here
                    // after the UI flags have already been set to running.
                    double threshold = Convert.ToDouble(groups[3]);
                    double thresholdLJ = Convert.ToDouble(groups[4]);
                    int thresholdCount = Convert.ToInt32(groups[5]);
                    // IdNameMap is taken from mSlavesIdName even in this branch. IsHighTemperature
                    // and the sensor range are not set here, so they keep the defaults of a new
                    // MultipleTestInfo.
                    MultipleTestInfo multipleTestInfo = new MultipleTestInfo();
                    multipleTestInfo.StatisticsTimeLength = SelectTestRecordModel.TemperatureStatisticsTimeLength;
                    multipleTestInfo.SamplingFrequency = SelectTestRecordModel.TemperatureSamplingFrequency;
                    multipleTestInfo.RootDir = strdir;
                    multipleTestInfo.IdNameMap = this.mSlavesIdName;
                    multipleTestInfo.Project = "Temperature";
                    multipleTestInfo.aver = aver;
                    multipleTestInfo.threshold = threshold;
                    multipleTestInfo.thresholdLJ = thresholdLJ;
                    multipleTestInfo.thresholdCount = thresholdCount;
                    // StartMultiSerialPortTest is called directly on this background thread rather
                    // than through the dispatcher.
                    StartMultiSerialPortTest(multipleTestInfo);
                    // Same two-phase wait as the Ethercat path, but it watches this view model's
                    // own mControlTestFlag and GetThreadState, and it stops through its own
                    // StopMultipleTest.
                    while (mControlTestFlag)
                    {
                        if (mTemperatureDefaultStopFlag || mAutoStopFlag)
                        {
                            Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal,
                            new Action(() =>
                            {
                                StopMultipleTest();
                                mTemperatureTestFlag = false;
                                mAutoTestFlag = false;
                            OnSetMenuLanguage();
                                mIsStopTask = true;
                                mIsCompelteTask = true;
                            })
                            );
                            return;
                        }
                        Thread.Sleep(1);
                    }

                    while (true)
                    {
                        if (this.GetThreadState())
                        {
                            break;
                        }
                        if (mTemperatureDefaultStopFlag || mAutoStopFlag)
                        {
                            Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal,
                            new Action(() =>
                            {
                                StopMultipleTest();
                                mTemperatureTestFlag = false;
                                mAutoTestFlag = false;
                            OnSetMenuLanguage();
                                mIsStopTask = true;
                                mIsCompelteTask = true;
                            })
                            );
                            return;
                        }
                        Thread.Sleep(1);
                    }
                }
                
                // Normal completion, reached only when both wait phases ended without a stop
                // request. It clears the temperature flag and sets mIsCompelteTask, but leaves
                // mIsStopTask and mAutoTestFlag unchanged.
                Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal,
                new Action(() =>
                {
                    SelectSlaveData = SelectSlaveData;
                    mTemperatureTestFlag = false;
                    OnSetMenuLanguage();
                    mIsCompelteTask = true;
                })
            );
            }

        }

     
        /// <summary>
        /// Thread entry point for the noise test. The argument follows the same string format as
        /// the temperature test but uses only fields 0 to 2: sampling frequency, statistics time
        /// length and aver.
        /// </summary>
        public void OnDllNoiseThreadFunction(object str)
        {
            Thread.Sleep(100);

            String timeconsumestr = str as String;
            string[] groups = timeconsumestr.Split(',', StringSplitOptions.RemoveEmptyEntries);
            String strdir = AppDomain.CurrentDomain.BaseDirectory + "Test\\" + SelectTestRecordModel.Id.ToString() + "\\Multiple";
            // At least three fields are needed. For example "2000,30,8" passes, while "2000,30"
            // makes the method return without doing anything.
            if (groups.Length > (2))
            {
                if (defaultCommunicateType == "Ethercat")
                {
                    // Only the Noise subfolder of each slave is deleted, recursively, and any
                    // failure is ignored.
                    foreach (var item in mSlavesIdName)
                    {
                        string SlaveValue = item.Value;
                        string noisechanelone = strdir + "\\" + SlaveValue + "\\Noise";
                        try
                        {
                            Directory.Delete(noisechanelone, true);
                        }
                        catch (Exception)
                        {
                        }
                    }
             // Runs synchronously on the UI thread. It switches to tab 4, marks the noise test as
             // running and starts it on the RD page.
             Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal,
             new Action(() =>
             {
                 SelectSlaveData = SelectSlaveData;
                 mNoiseTestFlag = true;
                 OnSetMenuLanguage();
                 mNoiseStopFlag = false;
                 this.SelectedTabIndex = 4;
                 // Without auto-config, aver stays at G_TestAver and the record's stored noise
                 // frequency and time length are used unchanged.
                 int aver = ConfigTestConmunicateViewModel.G_TestAver;
                 if (ConfigTestConmunicateViewModel.G_IsAutoConfigParams)
                 {
                     SelectTestRecordModel.NoiseSamplingFrequency = Convert.ToInt32(groups[0]);
                     SelectTestRecordModel.NoiseStatisticsTimeLength = Convert.ToInt32(groups[1]);
                     aver = Convert.ToInt32(groups[2]);
                 }
                 MultipleTestInfo multipleTestInfo = new MultipleTestInfo();
                 multipleTestInfo.StatisticsTimeLength = SelectTestRecordModel.NoiseStatisticsTimeLength;
                 multipleTestInfo.SamplingFrequency = SelectTestRecordModel.NoiseSamplingFrequency;
                 multipleTestInfo.RootDir = strdir;
                 multipleTestInfo.IdNameMap = this.mSlavesIdName;
                 multipleTestInfo.Project = "Noise";
                 multipleTestInfo.aver = aver;
                 mRDPageViewModel.StartMultipleTest(multipleTestInfo);

             })
             );
                    // Saved only after the delegate has run, so any values written by auto-config
                    // are persisted.
                    SqliteHelper.Instance.UpdateTestRecord(SelectTestRecordModel);
                    // Waits while the RD page's test runs. Either mNoiseStopFlag or mAutoStopFlag
                    // ends the run early through the stop block.
                    while (mRDPageViewModel.mTestFlag)
                    {
                        // The stop block stops the RD page test, clears the noise and auto flags,
                        // and sets both task flags before returning.
                        if (mNoiseStopFlag || mAutoStopFlag)
                        {
                            Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal,
                            new Action(() =>
                            {
                                mRDPageViewModel.StopMultipleTest();
                                mNoiseTestFlag = false;
                            mAutoTestFlag = false ;
                                OnSetMenuLanguage();
                                mIsStopTask = true;
                                mIsCompelteTask = true;
                            })
                            );
                            return;
                        }
                        Thread.Sleep(1);
                    }

                    // Waits for GetThreadState to return true before the run is treated as
                    // finished.
                    while (true)
                    {
                        if (this.mRDPageViewModel.GetThreadState())
                        {
                            break;
                        }
                        if (mNoiseStopFlag || mAutoStopFlag)
                        {
                            Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal,
                            new Action(() =>
                            {
                                mRDPageViewModel.StopMultipleTest();
                                mNoiseTestFlag = false;
                            mAutoTestFlag = false;
                                OnSetMenuLanguage();
                                mIsStopTask = true;
                                mIsCompelteTask = true;
                            })
                            );
                            return;
                        }
                        Thread.Sleep(1);
                    }
                }

                else
                {
                    // Serial path: folder names come from mSidMap, although IdNameMap below is
                    // still taken from mSlavesIdName.
                    foreach (var item in mSidMap)
                    {
                        string SlaveValue = item.Value;
                        string actualchanelone = strdir + "\\" + SlaveValue + "\\Noise";
                        try
                        {
                            Directory.Delete(actualchanelone, true);
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                    // Captured by the UI delegate, which may replace it with field 2 before the
                    // test info is built.
                    int aver = ConfigTestConmunicateViewModel.G_TestAver;

                    Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal,
             new Action(() =>
             {
                 SelectSlaveData = SelectSlaveData;
                 mNoiseTestFlag = true;
                 OnSetMenuLanguage();
                 mNoiseStopFlag = false;
                 this.SelectedTabIndex = 4;
                 
                 if (ConfigTestConmunicateViewModel.G_IsAutoConfigParams)
                 {
                     SelectTestRecordModel.NoiseSamplingFrequency = Convert.ToInt32(groups[0]);
                     SelectTestRecordModel.NoiseStatisticsTimeLength = Convert.ToInt32(groups[1]);
                     aver = Convert.ToInt32(groups[2]);
                 }

             })
             );
                    // Saved after Invoke has returned, so any auto-configured noise parameters are
                    // already in the record.
                    SqliteHelper.Instance.UpdateTestRecord(SelectTestRecordModel);

            MultipleTestInfo multipleTestInfo = new MultipleTestInfo();
                    multipleTestInfo.StatisticsTimeLength = SelectTestRecordModel.NoiseStatisticsTimeLength;
                    multipleTestInfo.SamplingFrequency = SelectTestRecordModel.NoiseSamplingFrequency;
                    multipleTestInfo.RootDir = strdir;
                    multipleTestInfo.IdNameMap = this.mSlavesIdName;
                    multipleTestInfo.Project = "Noise";
                    multipleTestInfo.aver = aver;
                    // Started from the worker thread after the record is saved. This order is the
                    // reverse of the Ethercat path, where the test starts before the save.
                    StartMultiSerialPortTest(multipleTestInfo);

                    // Polls this view model's own control flag and returns through
                    // StopMultipleTest when either stop flag is set.
                    while (mControlTestFlag)
                    {
                        if (mNoiseStopFlag || mAutoStopFlag)
                        {
                            Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal,
                            new Action(() =>
                            {
                                StopMultipleTest();
                                mNoiseTestFlag = false;
                            mAutoTestFlag = false ;
                                OnSetMenuLanguage();
                                mIsStopTask = true;
                                mIsCompelteTask = true;
                            })
                            );
                            return;
                        }
                        Thread.Sleep(1);
                    }

                    // Second phase: the loop ends when this view model's GetThreadState returns
                    // true, unless a stop request arrives first.
                    while (true)
                    {
                        if (this.GetThreadState())
                        {
                            break;
                        }
                        if (mNoiseStopFlag || mAutoStopFlag)
                        {
                            Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal,
                            new Action(() =>
                            {
                                StopMultipleTest();
                                mNoiseTestFlag = false;
                            mAutoTestFlag = false;
                                OnSetMenuLanguage();
                                mIsStopTask = true;
                                mIsCompelteTask = true;
                            })
                            );
                            return;
                        }
                        Thread.Sleep(1);
                    }
                }


                // Normal completion for both communication types. It clears mNoiseTestFlag,
                // refreshes the menu text and sets mIsCompelteTask without setting mIsStopTask.
                Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal,
             new Action(() =>
             {
                 SelectSlaveData = SelectSlaveData;
                 mNoiseTestFlag = false;
                 OnSetMenuLanguage();
                 mIsCompelteTask = true;
             })
           );
            }

        }

    }
}
