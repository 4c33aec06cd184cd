/*
 * Runs the known-weight load check and keeps its results. StartIncreaseWeightAfterTest validates
 * the inputs and starts a run in mRDPageViewModel on the UI thread. A background thread waits for
 * that run, averages each channel's saved samples into the Load values and calls
 * CalcIncreaseWeight. CalcIncreaseWeight derives errors for the selected index, and
 * SaveIncreaseWeight serialises mIncreaseWeightDataMap onto the record, the database and, with
 * slaves, a text file. The start methods act as toggles, since a second call sets a stop flag.
 */
using pelmeNex;
using sriModernUI;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Wpf.Ui.Demo.Simple.DataAccess;
using Wpf.Ui.Demo.Simple.Models;
using Wpf.Ui.Demo.Simple.Views.Control;
using Wpf.Ui.Demo.Simple.Views.Pages;
using DispatcherPriority = System.Windows.Threading.DispatcherPriority;

namespace Wpf.Ui.Demo.Simple.ViewModels
{
    public partial class TestValidationViewModel : INotifyPropertyChanged
    {
        // 添加一个增重
        public void AddIncreaseWeight(object o)
        {
            if (!CheckParam())
            {
                return;
            }

            // 获取最大的加载增重列表索引，+ 1
            int increaseWeightIndex = mIncreaseWeightIndexList.Max() + 1;
            // Max throws on an empty mIncreaseWeightIndexList, so at least one index must exist.
            // The direction comes from the first true flag of the selected entry in FX, FY, FZ,
            // MX, MY, MZ order, and stays ",FX," when none is set.
            string testDirection = ",FX,";
            var testDirectionFlag = mIncreaseWeightDataMap[SelectIncreaseWeightIndex];
            if (testDirectionFlag.FX)
            {
                testDirection = ",FX,";
            }
            else if (testDirectionFlag.FY)
            {
                testDirection = ",FY,";
            }
            else if (testDirectionFlag.FZ)
            {
                testDirection = ",FZ,";
            }
            else if (testDirectionFlag.MX)
            {
                testDirection = ",MX,";
            }
            else if (testDirectionFlag.MY)
            {
                testDirection = ",MY,";
            }
            else if (testDirectionFlag.MZ)
            {
                testDirection = ",MZ,";
            }
            // Appends a segment shaped like a SaveIncreaseWeight header with zero errors. With max
            // index 2, direction FY, FullScale 500 and ActualWeight 50 it adds
            // "/3,FY,500,0,0,0,50". FullScale and ActualWeight come from the selected entry and
            // use default formatting, not F6.
            string increaseWeightData = "/" + increaseWeightIndex + testDirection + mIncreaseWeightDataMap[SelectIncreaseWeightIndex].FullScale.ToString() + ",0,0,0," + mIncreaseWeightDataMap[SelectIncreaseWeightIndex].ActualWeight.ToString();
            SelectTestRecordModel.IncreaseWeightDataStr += increaseWeightData;
            // SwitchRecord receives the record with the new segment. Afterwards
            // SaveIncreaseWeight, running on the newly selected index, rewrites
            // IncreaseWeightDataStr from mIncreaseWeightDataMap.
            SwitchRecord(SelectTestRecordModel);
            SelectIncreaseWeightIndex = increaseWeightIndex;
            SaveIncreaseWeight();
        }

        /// <summary>
        /// Adds the next temperature index: with indices {1, 2} the new one is 3, ",3" is appended
        /// to TemperatureIndexStr, and the record is saved. Max throws if mTemperatureIndexList is
        /// empty.
        /// </summary>
        public void AddTemperatureTest(object o)
        {
            if (!CheckParam())
            {
                return;
            }

            int increaseWeightIndex = mTemperatureIndexList.Max() + 1;
            SelectTestRecordModel.TemperatureIndexStr += "," + increaseWeightIndex;
            mTemperatureIndexList.Add(increaseWeightIndex);
            SelectTemperatureIndex = increaseWeightIndex;
            SqliteHelper.Instance.UpdateTestRecord(SelectTestRecordModel);
        }

        public void StartIncreaseWeightAfterTest(object o)
        {
            // A second press while the run is active only clears the running flag and sets
            // mStartIncreaseWeightAfterStopFlag, which the worker thread polls to stop the run.
            if (mStartIncreaseWeightAfterTestFlag)
            {
                mStartIncreaseWeightAfterTestFlag = false;
                OnSetMenuLanguage();
                mStartIncreaseWeightAfterStopFlag = true;
                return;
            }
            // When the parameter check fails, the text boxes are re-enabled and
            // mStartIncreaseWeightBeforeTestFlag is cleared.
            if (!CheckParam())
            {
                IsEnableTextBox = true;
                mStartIncreaseWeightBeforeTestFlag = false;
                return;
            }
            // Both checks read the on-screen values. A zero or negative weight or full scale is
            // rejected before anything is stored, since CalcIncreaseWeight divides by both.
            if (ActualWeight <= 0)
            {
                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                {
                    MessageBoxDialog messageBoxDialog = new MessageBoxDialog("错误", "实际加载需要大于0");
                    messageBoxDialog.ShowDialog();
                    return;
                }
                else
                {
                    MessageBoxDialog messageBoxDialog = new MessageBoxDialog("Error", "Actual loading needs to be greater than 0");
                    messageBoxDialog.ShowDialog();
                    return;
                }
            }

            if (FullScale <= 0)
            {
                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                {
                    MessageBoxDialog messageBoxDialog = new MessageBoxDialog("错误", "满量程需要大于0");
                    messageBoxDialog.ShowDialog();
                    return;
                }
                else
                {
                    MessageBoxDialog messageBoxDialog = new MessageBoxDialog("Error", "Full scale needs to be greater than 0");
                    messageBoxDialog.ShowDialog();
                    return;
                }
            }

            // The on-screen values are copied into the selected entry before the run, so the
            // worker's calculation uses them.
            mIncreaseWeightDataMap[SelectIncreaseWeightIndex].ActualWeight = ActualWeight;
            mIncreaseWeightDataMap[SelectIncreaseWeightIndex].FullScale = FullScale;
            mIncreaseWeightDataMap[SelectIncreaseWeightIndex].FX = FXWeight;
            mIncreaseWeightDataMap[SelectIncreaseWeightIndex].FY = FYWeight;
            mIncreaseWeightDataMap[SelectIncreaseWeightIndex].FZ = FZWeight;
            mIncreaseWeightDataMap[SelectIncreaseWeightIndex].MX = MXWeight;
            mIncreaseWeightDataMap[SelectIncreaseWeightIndex].MY = MYWeight;
            mIncreaseWeightDataMap[SelectIncreaseWeightIndex].MZ = MZWeight;

            // Output folder: with record Id 7 and index 2 it is
            // BaseDirectory\Test\7\IncreaseWeight\2, or
            // Test\7\Multiple\<SelectSlaveData>\IncreaseWeight\2 when slaves are listed.
            // CreateDirectory does nothing if the folder exists.
            string path = AppDomain.CurrentDomain.BaseDirectory + @"Test\" + SelectTestRecordModel.Id + @"\IncreaseWeight\"
                            + SelectIncreaseWeightIndex;
            if (mSlavesDataList.Count > 0)
            {
                path = AppDomain.CurrentDomain.BaseDirectory + @"Test\" + SelectTestRecordModel.Id + @"\Multiple\"+ SelectSlaveData + @"\IncreaseWeight\"
                            + SelectIncreaseWeightIndex;
            }
            Directory.CreateDirectory(path);
            var resultFlag = false;
            // Dispatcher.Invoke runs the block on the UI thread and waits for it, so resultFlag is
            // set when the call returns. If Application.Current is null nothing runs, resultFlag
            // stays false and no worker starts.
            System.Windows.Application.Current?.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                if (!mAutoTestFlag)
                {
                    // The communication configuration is pre-set only for manual runs; an
                    // automatic test leaves it as configured.
                    PreSetCommunicateConfig();
                }
                // The run's samples go to After.txt inside the folder built above.
                resultFlag = mRDPageViewModel.ExecuteTest(5, 200, path + @"\After.txt", false, true, 600);

            }));
            if (resultFlag)
            {
                mStartIncreaseWeightAfterStopFlag = false;
                IsEnableTextBox = false;
                mStartIncreaseWeightAfterTestFlag = true;
                OnSetMenuLanguage();
                // A background thread does not keep the process alive on exit; this one waits for
                // the run to end and then computes the result.
                Thread thread = new Thread(OnIncreaseWeightAfterTestThreadFunction);
                thread.IsBackground = true;
                thread.Start();
            }

        }

        /// <summary>
        /// Copies the on-screen values into the selected entry, then serialises every entry in map
        /// order. Each entry is
        /// "key,DIR,FullScale,LoadingError,FullScaleError,SelfError,ActualWeight:" with six
        /// decimals, followed by "Name,Zero,Load,ActualLoading,SelfError" per axis joined by ";",
        /// and entries are joined by "/". An example is
        /// "1,FX,1000.000000,0.200000,0.000200,0.200000,100.000000:FX,0.500000,100.700000,100.200000,0.200000;FY,...".
        /// The string is returned and stored on the record; the database update is skipped when
        /// isUpdateDB is false.
        /// </summary>
        private string SaveIncreaseWeight(bool isUpdateDB = true)
        {
            int index = 0;
            string data = "";
            mIncreaseWeightDataMap[SelectIncreaseWeightIndex].ActualWeight = ActualWeight;
            mIncreaseWeightDataMap[SelectIncreaseWeightIndex].FullScale = FullScale;
            mIncreaseWeightDataMap[SelectIncreaseWeightIndex].FX = FXWeight;
            mIncreaseWeightDataMap[SelectIncreaseWeightIndex].FY = FYWeight;
            mIncreaseWeightDataMap[SelectIncreaseWeightIndex].FZ = FZWeight;
            mIncreaseWeightDataMap[SelectIncreaseWeightIndex].MX = MXWeight;
            mIncreaseWeightDataMap[SelectIncreaseWeightIndex].MY = MYWeight;
            mIncreaseWeightDataMap[SelectIncreaseWeightIndex].MZ = MZWeight;
            foreach (var keyValuePair in mIncreaseWeightDataMap)
            {
                data += keyValuePair.Key;
                // TestDirection is set for each matched flag, so the last one written stays.
                if (keyValuePair.Value.FX)
                {
                    data += ",FX,";
                    keyValuePair.Value.TestDirection = "FX";
                }else if (keyValuePair.Value.FY)
                {
                    data += ",FY,";
                    keyValuePair.Value.TestDirection = "FY";
                }
                else if (keyValuePair.Value.FZ)
                {
                    data += ",FZ,";
                    keyValuePair.Value.TestDirection = "FZ";
                }
                if (keyValuePair.Value.MX)
                {
                    data += ",MX,";
                    keyValuePair.Value.TestDirection = "MX";
                }
                if (keyValuePair.Value.MY)
                {
                    data += ",MY,";
                    keyValuePair.Value.TestDirection = "MY";
                }
                if (keyValuePair.Value.MZ)
                {
                    data += ",MZ,";
                    keyValuePair.Value.TestDirection = "MZ";
                }
                data += keyValuePair.Value.FullScale.ToString("F6") + ","
                    + keyValuePair.Value.LoadingError.ToString("F6") + ","
                    + keyValuePair.Value.FullScaleError.ToString("F6") + ","
                    + keyValuePair.Value.SelfError.ToString("F6") + ","
                    + keyValuePair.Value.ActualWeight.ToString("F6") + ":";
                for (int j = 0; j < keyValuePair.Value.IncreaseWeightModelList.Count();j++)
                {
                    data += keyValuePair.Value.IncreaseWeightModelList[j].Name + ","
                        + keyValuePair.Value.IncreaseWeightModelList[j].Zero.ToString("F6") + ","
                        + keyValuePair.Value.IncreaseWeightModelList[j].Load.ToString("F6") + ","
                        + keyValuePair.Value.IncreaseWeightModelList[j].ActualLoading.ToString("F6") + ","
                        + keyValuePair.Value.IncreaseWeightModelList[j].SelfError.ToString("F6");
                    if (j < keyValuePair.Value.IncreaseWeightModelList.Count()-1)
                    {
                        data += ";";
                    }
                }

                // The index counter keeps a "/" from following the last entry.
                if (index < mIncreaseWeightDataMap.Count - 1)
                {
                    data += "/";
                }
                index++;
            }

            SelectTestRecordModel.IncreaseWeightDataStr = data;
            if (isUpdateDB)
            {
                SqliteHelper.Instance.UpdateTestRecord(SelectTestRecordModel);
            }
            // With slaves, the same string also overwrites IncreaseWeight.txt in that slave's
            // folder.
            if (mSlavesDataList.Count > 0)
            {
                string newdir = AppDomain.CurrentDomain.BaseDirectory + @"Test\" + SelectTestRecordModel.Id + @"\Multiple"
                    + @"\" + SelectSlaveData + @"\IncreaseWeight";
                Directory.CreateDirectory(newdir);
                File.WriteAllText(newdir + @"\IncreaseWeight.txt", data);
            }
            return data;
        }

        /// <summary>
        /// Works on the selected entry only. Each axis gets ActualLoading = Load − Zero and a
        /// SelfError in percent of ActualWeight. The entry's errors come from the axis named by its
        /// first true flag in FX to MZ order and are mirrored to the view properties. Example: Zero
        /// 0.5, Load 100.7, ActualWeight 100 and FullScale 1000 give ActualLoading 100.2, axis
        /// SelfError 0.2 %, entry SelfError 0.2 in load units and FullScaleError 0.0002. With no
        /// flag set, or no axis of that name, the entry's errors keep their old values.
        /// </summary>
        private void CalcIncreaseWeight()
        {
            foreach (var valueTmp in mIncreaseWeightDataMap[SelectIncreaseWeightIndex].IncreaseWeightModelList)
            {
                valueTmp.ActualLoading = valueTmp.Load - valueTmp.Zero;
                // Math.Abs lets a load of either sign be compared with the positive ActualWeight.
                // An ActualWeight of 0 gives infinity or NaN here rather than an exception.
                valueTmp.SelfError = (Math.Abs(valueTmp.ActualLoading) - mIncreaseWeightDataMap[SelectIncreaseWeightIndex].ActualWeight) / mIncreaseWeightDataMap[SelectIncreaseWeightIndex].ActualWeight * 100;
            }
            if (mIncreaseWeightDataMap[SelectIncreaseWeightIndex].FX)
            {
                foreach (var valueTmp in mIncreaseWeightDataMap[SelectIncreaseWeightIndex].IncreaseWeightModelList)
                {
                    if (valueTmp.Name == "FX")
                    {
                        mIncreaseWeightDataMap[SelectIncreaseWeightIndex].LoadingError = valueTmp.SelfError;
                        mIncreaseWeightDataMap[SelectIncreaseWeightIndex].SelfError = Math.Abs(valueTmp.ActualLoading) - mIncreaseWeightDataMap[SelectIncreaseWeightIndex].ActualWeight;
                        mIncreaseWeightDataMap[SelectIncreaseWeightIndex].FullScaleError = (Math.Abs(valueTmp.ActualLoading) - mIncreaseWeightDataMap[SelectIncreaseWeightIndex].ActualWeight) / mIncreaseWeightDataMap[SelectIncreaseWeightIndex].FullScale;
                        LoadingError = mIncreaseWeightDataMap[SelectIncreaseWeightIndex].LoadingError;
                        SelfError = mIncreaseWeightDataMap[SelectIncreaseWeightIndex].SelfError;
                        FullScaleError = mIncreaseWeightDataMap[SelectIncreaseWeightIndex].FullScaleError;
                        break;
                    }
                }
            }else if (mIncreaseWeightDataMap[SelectIncreaseWeightIndex].FY)
            {
                foreach (var valueTmp in mIncreaseWeightDataMap[SelectIncreaseWeightIndex].IncreaseWeightModelList)
                {
                    if (valueTmp.Name == "FY")
                    {
                        mIncreaseWeightDataMap[SelectIncreaseWeightIndex].LoadingError = valueTmp.SelfError;
                        mIncreaseWeightDataMap[SelectIncreaseWeightIndex].SelfError = Math.Abs(valueTmp.ActualLoading) - mIncreaseWeightDataMap[SelectIncreaseWeightIndex].ActualWeight;
                        mIncreaseWeightDataMap[SelectIncreaseWeightIndex].FullScaleError = (Math.Abs(valueTmp.ActualLoading) - mIncreaseWeightDataMap[SelectIncreaseWeightIndex].ActualWeight) / mIncreaseWeightDataMap[SelectIncreaseWeightIndex].FullScale;
                        LoadingError= mIncreaseWeightDataMap[SelectIncreaseWeightIndex].LoadingError;
                        SelfError= mIncreaseWeightDataMap[SelectIncreaseWeightIndex].SelfError;
                        FullScaleError = mIncreaseWeightDataMap[SelectIncreaseWeightIndex].FullScaleError;
                        break;
                    }
                }
            }else if (mIncreaseWeightDataMap[SelectIncreaseWeightIndex].FZ)
            {
                foreach (var valueTmp in mIncreaseWeightDataMap[SelectIncreaseWeightIndex].IncreaseWeightModelList)
                {
                    if (valueTmp.Name == "FZ")
                    {
                        mIncreaseWeightDataMap[SelectIncreaseWeightIndex].LoadingError = valueTmp.SelfError;
                        mIncreaseWeightDataMap[SelectIncreaseWeightIndex].SelfError = Math.Abs(valueTmp.ActualLoading) - mIncreaseWeightDataMap[SelectIncreaseWeightIndex].ActualWeight;
                        mIncreaseWeightDataMap[SelectIncreaseWeightIndex].FullScaleError = (Math.Abs(valueTmp.ActualLoading) - mIncreaseWeightDataMap[SelectIncreaseWeightIndex].ActualWeight) / mIncreaseWeightDataMap[SelectIncreaseWeightIndex].FullScale;
                        LoadingError = mIncreaseWeightDataMap[SelectIncreaseWeightIndex].LoadingError;
                        SelfError = mIncreaseWeightDataMap[SelectIncreaseWeightIndex].SelfError;
                        FullScaleError = mIncreaseWeightDataMap[SelectIncreaseWeightIndex].FullScaleError;
                        break;
                    }
                }
            }else if (mIncreaseWeightDataMap[SelectIncreaseWeightIndex].MX)
            {
                foreach (var valueTmp in mIncreaseWeightDataMap[SelectIncreaseWeightIndex].IncreaseWeightModelList)
                {
                    if (valueTmp.Name == "MX")
                    {
                        mIncreaseWeightDataMap[SelectIncreaseWeightIndex].LoadingError = valueTmp.SelfError;
                        mIncreaseWeightDataMap[SelectIncreaseWeightIndex].SelfError = Math.Abs(valueTmp.ActualLoading) - mIncreaseWeightDataMap[SelectIncreaseWeightIndex].ActualWeight;
                        mIncreaseWeightDataMap[SelectIncreaseWeightIndex].FullScaleError = (Math.Abs(valueTmp.ActualLoading) - mIncreaseWeightDataMap[SelectIncreaseWeightIndex].ActualWeight) / mIncreaseWeightDataMap[SelectIncreaseWeightIndex].FullScale;
                        LoadingError = mIncreaseWeightDataMap[SelectIncreaseWeightIndex].LoadingError;
                        SelfError = mIncreaseWeightDataMap[SelectIncreaseWeightIndex].SelfError;
                        FullScaleError = mIncreaseWeightDataMap[SelectIncreaseWeightIndex].FullScaleError;
                        break;
                    }
                }
            }
            else if (mIncreaseWeightDataMap[SelectIncreaseWeightIndex].MY)
            {
                foreach (var valueTmp in mIncreaseWeightDataMap[SelectIncreaseWeightIndex].IncreaseWeightModelList)
                {
                    if (valueTmp.Name == "MY")
                    {
                        mIncreaseWeightDataMap[SelectIncreaseWeightIndex].LoadingError = valueTmp.SelfError;
                        mIncreaseWeightDataMap[SelectIncreaseWeightIndex].SelfError = Math.Abs(valueTmp.ActualLoading) - mIncreaseWeightDataMap[SelectIncreaseWeightIndex].ActualWeight;
                        mIncreaseWeightDataMap[SelectIncreaseWeightIndex].FullScaleError = (Math.Abs(valueTmp.ActualLoading) - mIncreaseWeightDataMap[SelectIncreaseWeightIndex].ActualWeight) / mIncreaseWeightDataMap[SelectIncreaseWeightIndex].FullScale;
                        LoadingError = mIncreaseWeightDataMap[SelectIncreaseWeightIndex].LoadingError;
                        SelfError = mIncreaseWeightDataMap[SelectIncreaseWeightIndex].SelfError;
                        FullScaleError = mIncreaseWeightDataMap[SelectIncreaseWeightIndex].FullScaleError;
                        break;
                    }
                }
            }
            else if (mIncreaseWeightDataMap[SelectIncreaseWeightIndex].MZ)
            {
                foreach (var valueTmp in mIncreaseWeightDataMap[SelectIncreaseWeightIndex].IncreaseWeightModelList)
                {
                    if (valueTmp.Name == "MZ")
                    {
                        mIncreaseWeightDataMap[SelectIncreaseWeightIndex].LoadingError = valueTmp.SelfError;
                        mIncreaseWeightDataMap[SelectIncreaseWeightIndex].SelfError = Math.Abs(valueTmp.ActualLoading) - mIncreaseWeightDataMap[SelectIncreaseWeightIndex].ActualWeight;
                        mIncreaseWeightDataMap[SelectIncreaseWeightIndex].FullScaleError = (Math.Abs(valueTmp.ActualLoading) - mIncreaseWeightDataMap[SelectIncreaseWeightIndex].ActualWeight) / mIncreaseWeightDataMap[SelectIncreaseWeightIndex].FullScale;
                        LoadingError = mIncreaseWeightDataMap[SelectIncreaseWeightIndex].LoadingError;
                        SelfError = mIncreaseWeightDataMap[SelectIncreaseWeightIndex].SelfError;
                        FullScaleError = mIncreaseWeightDataMap[SelectIncreaseWeightIndex].FullScaleError;
                        break;
                    }
                }
            }
            // The errors above use the entry's stored ActualWeight and FullScale;
            // SaveIncreaseWeight then copies the on-screen values over them before serialising.
            SaveIncreaseWeight();

        }

        /// <summary>
        /// Runs on the worker thread started by StartIncreaseWeightAfterTest and polls mTestFlag
        /// every millisecond until the run ends.
        /// </summary>
        private void OnIncreaseWeightAfterTestThreadFunction()
        {
            while (mRDPageViewModel.mTestFlag)
            {
                // An operator stop or mAutoStopFlag stops the run on the UI thread, re-enables the
                // inputs and returns without calculating anything.
                if (mStartIncreaseWeightAfterStopFlag || mAutoStopFlag)
                {
                    System.Windows.Application.Current?.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                    {
                        mRDPageViewModel.TestStop(false);
                        IsEnableTextBox = true;
                        mStartIncreaseWeightAfterTestFlag = false;
                        OnSetMenuLanguage();
                    }));
                    return;
                }
                Thread.Sleep(1);
            }
            // A run that ended with an error gets the same cleanup and also skips the calculation.
            if (mRDPageViewModel.mTestErrorFlag)
            {
                System.Windows.Application.Current?.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    mRDPageViewModel.TestStop(false);
                    IsEnableTextBox = true;
                    mStartIncreaseWeightAfterTestFlag = false;
                    OnSetMenuLanguage();
                }));
                return;
            }
            // For each channel with saved samples, GetMapping turns its check box label into an
            // axis name, and the samples' average becomes that axis's Load; e.g. samples 10, 11
            // and 12 give Load 11.
            for (int i = 0; i < RDPageViewModel.mRealDataList.Count; i++)
            {
                if (RDPageViewModel.G_SaveData[RDPageViewModel.mRealDataList[i].channelIndex].Count > 0)
                {
                    var channelFlag = GetMapping(RDPageViewModel.mRealDataList[i].CheckBoxContent);
                    var hasFlag = false;
                    foreach (var item in mIncreaseWeightDataMap[SelectIncreaseWeightIndex].IncreaseWeightModelList)
                    {
                        if (item.Name == channelFlag)
                        {
                            // Invoke is synchronous, so the captured loop variable i still holds
                            // this iteration's value when the lambda runs.
                            Application.Current?.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                            {
                                item.Load = RDPageViewModel.G_SaveData[RDPageViewModel.mRealDataList[i].channelIndex].Average();
                            }));
                            hasFlag = true;
                            break;
                        }
                    }
                    // An axis without a model gets a new one, built on this thread; only the list
                    // change is marshalled to the UI thread.
                    if (!hasFlag)
                    {
                        var increaseWeightModel = new IncreaseWeightModel();
                        increaseWeightModel.Name = channelFlag;
                        increaseWeightModel.Load = RDPageViewModel.G_SaveData[RDPageViewModel.mRealDataList[i].channelIndex].Average();
                        
                        Application.Current?.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                        {
                            mIncreaseWeightDataMap[SelectIncreaseWeightIndex].IncreaseWeightModelList.Add(increaseWeightModel);
                        }));
                    }
                }
            }
            
            // The calculation and the flag resets run on this worker thread; only the menu refresh
            // is marshalled.
            CalcIncreaseWeight();
            IsEnableTextBox = true;
            mStartIncreaseWeightAfterTestFlag = false;
            mStartIncreaseWeightAfterStopFlag = false;
            Application.Current?.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                OnSetMenuLanguage();
            }));
        }

        /// <summary>
        /// Acts as a toggle: while a direction test runs, a call sets mDiretionStopFlag, restores
        /// the UI state on the UI thread and returns.
        /// </summary>
        public void StartDiretionTest(object o)
        {
            if (mDiretionTestFlag)
            {
                Application.Current?.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    mDiretionStopFlag = true;
                    IsEnableTextBox = true;
                    mDiretionTestFlag = false;
                    OnSetMenuLanguage();
                }));
                return;
            }
            if (!CheckParam())
            {
                IsEnableTextBox = true;
                mDiretionTestFlag = false;
                return;
            }
            // In automatic mode the UI state is updated through the dispatcher and the check runs
            // on a background thread with OnCheckDiretionTestThreadFunction. Otherwise the UI
            // state is set directly and MainWindow.SwithWindowsFlag is raised.
            if (mAutoTestFlag)
            {
                Application.Current?.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    IsEnableTextBox = false;
                    mDiretionTestFlag = true;
                    OnSetMenuLanguage();
                }));
                mDiretionStopFlag = false;
                Thread thread = new Thread(OnCheckDiretionTestThreadFunction);
                thread.IsBackground = true;
                thread.Start();
            }
            else
            {
                IsEnableTextBox = false;
                mDiretionTestFlag = true;
                OnSetMenuLanguage();
                MainWindow.SwithWindowsFlag = true;
            }
                
        }

        /// <summary>
        /// Writes one frame of bitmapSource to filePath, choosing the encoder from the extension
        /// without regard to case; .png, unknown and missing extensions give PNG. encoder starts
        /// null, so the selection always runs.
        /// </summary>
        public void SaveBitmap(string filePath, BitmapSource bitmapSource)
        {
            BitmapEncoder encoder = null;
            if (encoder == null)
            {
                string extension = System.IO.Path.GetExtension(filePath).ToLower();
                encoder = extension switch
                {
                    ".jpg" or ".jpeg" => new JpegBitmapEncoder(),
                    ".bmp" => new BmpBitmapEncoder(),
                    ".gif" => new GifBitmapEncoder(),
                    ".tif" or ".tiff" => new TiffBitmapEncoder(),
                    _ => new PngBitmapEncoder(),
                };
            }
            encoder.Frames.Add(BitmapFrame.Create(bitmapSource));

            // 将编码器中的图像数据保存到文件中
            using (var stream = new System.IO.FileStream(filePath, System.IO.FileMode.Create))
            {
                // FileMode.Create replaces an existing file, and the stream is closed when Save
                // returns or throws.
                encoder.Save(stream);
            }
        }
    }
}
