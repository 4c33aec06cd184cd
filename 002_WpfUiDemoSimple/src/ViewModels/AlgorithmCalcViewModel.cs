/*
 * Loads a text log of six-axis readings, runs the DynAdjZero6 calculation on it, plots the six
 * resulting series on two DataPloter charts, and writes them to CSV on request. The constructor
 * reads settings and checkbox states from the INI file, wires three commands, and starts a
 * background loop that keeps chart line visibility and ranges in step with the checkboxes. Loading
 * and export each run on their own background thread. The load thread fills mSensorCalcItemList,
 * mCalcData and mIndex, which export later reads. Both Init...Scope methods must run before
 * LoadFile, which uses both ploters directly.
 */
using Microsoft.Win32;
using sriModernUI;
using sriModernUI.Presentation;
using cyvaTro;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Wpf.Ui.Demo.Simple.Common;
using Wpf.Ui.Demo.Simple.Common.AlgorithmCalc;
using Wpf.Ui.Demo.Simple.Models;
using Wpf.Ui.Demo.Simple.Views;
using Wpf.Ui.Demo.Simple.Views.Control;

namespace Wpf.Ui.Demo.Simple.ViewModels
{
    /// <summary>
    /// Every tuning property here writes itself to the INI file as soon as it changes, so the
    /// values carry over to the next run.
    /// </summary>
    public class AlgorithmCalcViewModel : INotifyPropertyChanged
    {
        #region 界面变量通知
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
        #region 定义

        LanguageManager mLanguageManager;
        public IniParserHelper mIniParserHelper;
        public DataPloter mDynAdjZeroMiniDeltaPloter;
        public DataPloter mZeroDeltaSumAndEngCompPloter;
        /// <summary>
        /// Parsed readings from the last loaded file. LoadFile clears it, the load thread fills it,
        /// and it is then passed by ref to DynAdjZero6.
        /// </summary>
        public List<SensorCalcItem> mSensorCalcItemList;
        /// <summary>
        /// X values for every plotted series and the first CSV column: 0, 1, 2, up to the reading
        /// count minus one. It is filled only when the calculation succeeds, so an empty list means
        /// there is nothing to export.
        /// </summary>
        public List<double> mIndex = new List<double>();
        /// <summary>
        /// Six result series from DynAdjZero6. Indices 0 to 2 go to the first chart and to CSV
        /// columns DAZFDT1 to DAZFDT3; indices 3 to 5 go to the second chart and to DAZDLT1 to
        /// DAZDLT3.
        /// </summary>
        public List<List<double>> mCalcData = new List<List<double>>();

        public CommandBaseClass mSelectFileCommand { get; set; }
        public CommandBaseClass mLoadFileCommand { get; set; }
        public ObservableCollection<RealDataItem> mMiniDeltaDataList { get; set; }
        public ObservableCollection<RealDataItem> mZeroDeltaSumAndEngCompDataList { get; set; }
        public CommandBaseClass mExportDataCommand { get; set; }
        private int _SampRate; //采样率
        private int _MovAvgTime; //移动平均时间
        private int _FastStableDlyTime; //快速稳定时间
        private int _LongStableTime; //长稳定时间
        private int _JudgeDrawBackTime; //判断回退时间
        private string _selectedTxtFilePath;
        private int mBusy; // 1 while a load or export thread is running

        #endregion
        #region 构造初始化
        public AlgorithmCalcViewModel()
        {
            // Both collections must exist before ReadIniFile, which adds the checkbox items to
            // them.
            mMiniDeltaDataList = new ObservableCollection<RealDataItem>();
            mZeroDeltaSumAndEngCompDataList = new ObservableCollection<RealDataItem>();
            mLanguageManager = AppearanceManager.Current.GetLanguageManager();
            // This INI helper is shared with MainWindow and must be set before ReadIniFile and
            // before any property setter runs, because the setters write through it.
            mIniParserHelper = MainWindow.mIniParserHelper;
            mSensorCalcItemList = new List<SensorCalcItem>();
            ReadIniFile();
            mSelectFileCommand = new CommandBaseClass();
            mSelectFileCommand.DoExecute = new Action<object>(SelectTxtFile);
            mSelectFileCommand.DoCanExecute = o => { return true; };
            mLoadFileCommand = new CommandBaseClass();
            mLoadFileCommand.DoExecute = new Action<object>(LoadFile);
            mLoadFileCommand.DoCanExecute = o => { return true; };
            mExportDataCommand = new CommandBaseClass();
            mExportDataCommand.DoExecute = new Action<object>(ExportData);
            mExportDataCommand.DoCanExecute = o => { return true; };
            // The polling loop never ends; IsBackground lets the process exit without waiting for
            // it.
            Thread OnStartTimerThread = new Thread(OnStartTimerThreadFunction);
            OnStartTimerThread.IsBackground = true;
            OnStartTimerThread.Start();
        }
        #endregion
        #region 数据函数
        /// <summary>
        /// 读取INI文件
        /// </summary>
        public void ReadIniFile()
        {
            SampRate = mIniParserHelper.ReadInt("AlgorithmCalc", "SampRate", 200);
            MovAvgTime = mIniParserHelper.ReadInt("AlgorithmCalc", "MovAvgTime", 900);
            FastStableDlyTime = mIniParserHelper.ReadInt("AlgorithmCalc", "FastStableDlyTime", 900);
            LongStableTime = mIniParserHelper.ReadInt("AlgorithmCalc", "LongStableTime", 3000);
            JudgeDrawBackTime = mIniParserHelper.ReadInt("AlgorithmCalc", "JudgeDrawBackTime", 900);
            SelectedTxtFilePath = mIniParserHelper.ReadString("AlgorithmCalc", "SelectedTxtFilePath", "");
            // Each checkbox item's CheckBoxContent must match the name used when its series is
            // plotted, because the timer loop finds lines by that name. The checked state comes
            // from the DisPlay section and defaults to shown.
            RealDataItem item1 = new RealDataItem { CheckBoxContent = "DAZFDT1", IsChecked = mIniParserHelper.ReadBool("DisPlay", "DAZFDT1", true) };
            RealDataItem item2 = new RealDataItem { CheckBoxContent = "DAZFDT2", IsChecked = mIniParserHelper.ReadBool("DisPlay", "DAZFDT2", true) };
            RealDataItem item3 = new RealDataItem { CheckBoxContent = "DAZFDT3", IsChecked = mIniParserHelper.ReadBool("DisPlay", "DAZFDT3", true) };
            // Items are appended, not replaced, so a second call would add another three items to
            // each list.
            mMiniDeltaDataList.Add(item1);
            mMiniDeltaDataList.Add(item2);
            mMiniDeltaDataList.Add(item3);
            RealDataItem item4 = new RealDataItem { CheckBoxContent = "DAZDLT1", IsChecked = mIniParserHelper.ReadBool("DisPlay", "DAZDLT1", true) };
            RealDataItem item5 = new RealDataItem { CheckBoxContent = "DAZDLT2", IsChecked = mIniParserHelper.ReadBool("DisPlay", "DAZDLT2", true) };
            RealDataItem item6 = new RealDataItem { CheckBoxContent = "DAZDLT3", IsChecked = mIniParserHelper.ReadBool("DisPlay", "DAZDLT3", true) };
            mZeroDeltaSumAndEngCompDataList.Add(item4);
            mZeroDeltaSumAndEngCompDataList.Add(item5);
            mZeroDeltaSumAndEngCompDataList.Add(item6);
        }
        /// <summary>
        /// 定时器线程
        /// </summary>
        private void OnStartTimerThreadFunction()
        {
            int count = 0;
            while (true)
            {
                // Nothing is touched unless MainWindow.G_PageIndex equals 4.
                if (MainWindow.G_PageIndex == 4)
                {
                    try
                    {
                        foreach (RealDataItem item in mMiniDeltaDataList)
                        {
                            if (mDynAdjZeroMiniDeltaPloter != null)
                            {
                                // Application.Current can be null while the application shuts
                                // down. The null-conditional calls then skip the update instead of
                                // throwing.
                                Application.Current?.Dispatcher?.Invoke(DispatcherPriority.Normal, new Action(() =>
                                {
                                    mDynAdjZeroMiniDeltaPloter.SetLineVisible(item.CheckBoxContent, item.IsChecked);
                                }));
                            }
                        }
                        foreach (RealDataItem item in mZeroDeltaSumAndEngCompDataList)
                        {
                            if (mZeroDeltaSumAndEngCompPloter != null)
                            {
                                Application.Current?.Dispatcher?.Invoke(DispatcherPriority.Normal, new Action(() =>
                                {
                                    mZeroDeltaSumAndEngCompPloter.SetLineVisible(item.CheckBoxContent, item.IsChecked);
                                }));
                            }
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
                Thread.Sleep(250);
                count++;
                // count runs 1, 2, 3. When it reaches 3 it resets to 0 and the range update runs,
                // so ranges refresh once per three sleeps.
                if (count >= 3)
                {
                    count = 0;
                    if (MainWindow.G_PageIndex == 4)
                    {
                        try
                        {
                            // UpdateRange is issued once per item in each list, so each chart gets
                            // three calls per round.
                            foreach (RealDataItem item in mMiniDeltaDataList)
                            {
                                if (mDynAdjZeroMiniDeltaPloter != null)
                                {
                                    Application.Current?.Dispatcher?.Invoke(DispatcherPriority.Normal, new Action(() =>
                                    {
                                        mDynAdjZeroMiniDeltaPloter.UpdateRange();
                                    }));
                                }
                            }
                            foreach (RealDataItem item in mZeroDeltaSumAndEngCompDataList)
                            {
                                if (mZeroDeltaSumAndEngCompPloter != null)
                                {
                                    Application.Current?.Dispatcher?.Invoke(DispatcherPriority.Normal, new Action(() =>
                                    {
                                        mZeroDeltaSumAndEngCompPloter.UpdateRange();
                                    }));
                                }
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }
                }
            }
        }
        /// <summary>
        /// 选择TXT文件
        /// </summary>
        /// <param name="o"></param>
        private void SelectTxtFile(object o)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Txt Files(*.txt)|*.txt";
            openFileDialog.DefaultExt = ".txt";
            openFileDialog.AddExtension = true;
            // The dialog opens in the folder of the last chosen file. With no saved path, the
            // dialog's own default folder is used.
            if (!string.IsNullOrEmpty(SelectedTxtFilePath))
            {
                openFileDialog.InitialDirectory = Path.GetDirectoryName(SelectedTxtFilePath);
            }
            if (openFileDialog.ShowDialog() == true)
            {
                // Assigning the property saves the path to the INI file. A cancelled dialog leaves
                // the old path unchanged.
                SelectedTxtFilePath = openFileDialog.FileName;
            }
        }
        /// <summary>
        /// 加载数据文件
        /// </summary>
        /// <param name="o"></param>
        private void LoadFile(object o)
        {
            // Only an existing file starts a load. Otherwise a message in the current UI language
            // names the missing path.
            if (File.Exists(SelectedTxtFilePath))
            {
                if (Interlocked.CompareExchange(ref mBusy, 1, 0) != 0)
                {
                    return;
                }
                // Old plot lines and all three data lists are cleared first, so a new load starts
                // from empty instead of adding to earlier results. This needs both ploters to have
                // been created by their Init...Scope methods.
                mDynAdjZeroMiniDeltaPloter.ClearPloter();
                mZeroDeltaSumAndEngCompPloter.ClearPloter();
                mSensorCalcItemList.Clear();
                mIndex.Clear();
                mCalcData.Clear();
                // Parsing and the calculation run off the UI thread, and results reach the charts
                // through the dispatcher.
                Thread OnLoadDataThread = new Thread(() =>
                {
                    try
                    {
                        OnLoadDataThreadFunction();
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        Interlocked.Exchange(ref mBusy, 0);
                    }
                });
                OnLoadDataThread.IsBackground = true;
                OnLoadDataThread.Start();
            }
            else
            {
                switch (mLanguageManager.mLanguage)
                {
                    case SYSTEM_LANGUAGE.CHINESE: new MessageBoxDialog("错误", "文件不存在:" + SelectedTxtFilePath).ShowDialog(); break;
                    default: new MessageBoxDialog("Error", "file does not exist:" + SelectedTxtFilePath).ShowDialog(); break;
                }
            }
        }
        /// <summary>
        /// 导出数据
        /// </summary>
        /// <param name="o"></param>
        private void ExportData(object o)
        {
            // mIndex is filled only after a successful calculation, so an empty list means there
            // is no result to export.
            if (mIndex.Count() == 0)
            {
                switch (mLanguageManager.mLanguage)
                {
                    case SYSTEM_LANGUAGE.CHINESE: new MessageBoxDialog("警告", "目前没有可用数据").ShowDialog(); break;
                    default: new MessageBoxDialog("Warning", "There is currently no data available").ShowDialog(); break;
                }
                return;
            }
            string cur_dir = Environment.CurrentDirectory + "\\Data";
            // The default name is CalcData_ followed by the local time in yyyy-MM-dd_HH-mm-ss
            // form, so each export suggests a name that is distinct down to the second.
            string curTime = "CalcData_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".csv";
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "CSV Files (*.csv)|*.csv";
            saveFileDialog.DefaultExt = "csv";
            saveFileDialog.InitialDirectory = cur_dir; // 设置默认目录（可选）
            saveFileDialog.Title = "Save As"; // 设置对话框标题（可选）
            saveFileDialog.FileName = curTime; // 设置默认文件名（可选）
            if (saveFileDialog.ShowDialog() == true && Interlocked.CompareExchange(ref mBusy, 1, 0) == 0)
            {
                // The chosen path is passed as the thread start argument and cast back to string
                // in OnExportValueThreadFunction.
                Thread mWriteThread = new Thread(p =>
                {
                    try
                    {
                        OnExportValueThreadFunction(p);
                    }
                    finally
                    {
                        Interlocked.Exchange(ref mBusy, 0);
                    }
                });
                mWriteThread.IsBackground = true;
                mWriteThread.Start(saveFileDialog.FileName);
            }
        }
        /// <summary>
        /// Writes a header, then one row per index: the index followed by each result series at
        /// that position with six decimals. For example, index 0 with values 1.5 and -0.25 gives
        /// 0,1.500000,-0.250000 for those columns. An exception during writing is shown in an error
        /// dialog.
        /// </summary>
        public void OnExportValueThreadFunction(object obj)
        {
            string csvFilePath = (string)obj;
            try
            {
                // The using block closes the file even when a row throws. StreamWriter overwrites
                // an existing file at that path.
                using (StreamWriter writer = new StreamWriter(csvFilePath))
                {
                    // 写入表头
                    string line = "Index,DAZFDT1,DAZFDT2,DAZFDT3,DAZDLT1,DAZDLT2,DAZDLT3";
                    writer.WriteLine(line);
                    // 写入每列的数据
                    for (int i = 0; i < mIndex.Count; i++)
                    {
                        line = mIndex[i].ToString() + ",";
                        // The loop covers however many series mCalcData holds, and each series
                        // must be at least as long as mIndex. The comma is left off after the last
                        // value, so rows have no trailing separator.
                        for (int j = 0; j < mCalcData.Count; j++)
                        {
                            line += mCalcData[j][i].ToString("F6");
                            if (j < mCalcData.Count - 1)
                            {
                                line += ",";
                            }
                        }
                        writer.WriteLine(line);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowExportFailed(ex.Message);
            }
        }
        /// <summary>
        /// Tells the user on the UI thread that the CSV export failed, with the error's message.
        /// </summary>
        private void ShowExportFailed(string message)
        {
            Application.Current?.Dispatcher?.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                switch (mLanguageManager.mLanguage)
                {
                    case SYSTEM_LANGUAGE.CHINESE: new MessageBoxDialog("错误", "导出失败:" + message).ShowDialog(); break;
                    default: new MessageBoxDialog("Error", "Export failed:" + message).ShowDialog(); break;
                }
            }));
        }
        /// <summary>
        /// 加载数据线程函数
        /// </summary>
        private void OnLoadDataThreadFunction()
        {
            List<List<double>> data;
            // The whole file is read at once. The first line is always skipped, because the loop
            // starts at 1.
            string[] con = File.ReadAllLines(SelectedTxtFilePath);
            if (con.Length > 1)
            {
                for (int i = 1; i < con.Length; i++)
                {
                    // The expected row shape is id=FX,FY,FZ,MX,MY,MZ. For example,
                    // 12=1.0,2.0,3.0,4.0,5.0,6.0 gives packet_id 12 and those six values. Rows
                    // that do not split into exactly two non-empty parts at '=', or that have
                    // fewer than six values, are skipped. Values after the sixth are ignored.
                    string[] data1 = con[i].Split('=', StringSplitOptions.RemoveEmptyEntries);

                    if (data1.Length == 2)
                    {
                        string[] data2 = data1[1].Split(',', StringSplitOptions.RemoveEmptyEntries);
                        if (data2.Length >= 6)
                        {
                            SensorCalcItem item = new SensorCalcItem();
                            // Convert parses with the current culture and throws on text it cannot
                            // read as a number.
                            item.packet_id = Convert.ToInt32(data1[0]);
                            item.FX = Convert.ToSingle(data2[0]);
                            item.FY = Convert.ToSingle(data2[1]);
                            item.FZ = Convert.ToSingle(data2[2]);
                            item.MX = Convert.ToSingle(data2[3]);
                            item.MY = Convert.ToSingle(data2[4]);
                            item.MZ = Convert.ToSingle(data2[5]);
                            mSensorCalcItemList.Add(item);
                        }
                    }
                }
            }
            // With no parsed rows the calculation is skipped, and the charts stay cleared.
            if (mSensorCalcItemList.Count > 0)
            {
                // The calculator gets the five timing settings as they stand when the load runs.
                DynAdjZero6 calc = new DynAdjZero6(SampRate, MovAvgTime, FastStableDlyTime, LongStableTime, JudgeDrawBackTime, ref mSensorCalcItemList);
                if (calc.Calc(out data))
                {
                    // The result is kept for export. mIndex gets one entry per reading, so a
                    // 500-row file yields indices 0 to 499 as the x axis.
                    mCalcData = data;
                    for (int i = 0; i < mSensorCalcItemList.Count; i++)
                    {
                        mIndex.Add(i);
                    }

                    // Plotting runs on the UI thread. The series names passed here are the same
                    // strings as the checkbox items, which links each checkbox to its line. The
                    // first chart takes series 0 to 2 and the second takes 3 to 5, each in red,
                    // green and blue.
                    Application.Current?.Dispatcher?.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        mDynAdjZeroMiniDeltaPloter.PlotDataWithCoclor("DAZFDT1", mIndex.ToArray(), "", data[0].ToArray(), mIndex.Count, System.Windows.Media.Color.FromRgb(0xff, 0x00, 0x00), true);
                        mDynAdjZeroMiniDeltaPloter.PlotDataWithCoclor("DAZFDT2", mIndex.ToArray(), "", data[1].ToArray(), mIndex.Count, System.Windows.Media.Color.FromRgb(0x00, 0xff, 0x00), true);
                        mDynAdjZeroMiniDeltaPloter.PlotDataWithCoclor("DAZFDT3", mIndex.ToArray(), "", data[2].ToArray(), mIndex.Count, System.Windows.Media.Color.FromRgb(0x00, 0x00, 0xff), true);
                        mZeroDeltaSumAndEngCompPloter.PlotDataWithCoclor("DAZDLT1", mIndex.ToArray(), "", data[3].ToArray(), mIndex.Count, System.Windows.Media.Color.FromRgb(0xff, 0x00, 0x00), true);
                        mZeroDeltaSumAndEngCompPloter.PlotDataWithCoclor("DAZDLT2", mIndex.ToArray(), "", data[4].ToArray(), mIndex.Count, System.Windows.Media.Color.FromRgb(0x00, 0xff, 0x00), true);
                        mZeroDeltaSumAndEngCompPloter.PlotDataWithCoclor("DAZDLT3", mIndex.ToArray(), "", data[5].ToArray(), mIndex.Count, System.Windows.Media.Color.FromRgb(0x00, 0x00, 0xff), true);
                    }));
                }
            }
        }
        /// <summary>
        /// 初始化作业曲线控件
        /// </summary>
        /// <param name="dataScope"></param>
        /// <returns></returns>

        public bool InitDynAdjZeroMiniDeltaScope(System.Windows.Controls.Grid dataScope)
        {
            mDynAdjZeroMiniDeltaPloter = new cyvaTro.DataPloter();
            mDynAdjZeroMiniDeltaPloter.Init("DataPloter", dataScope, 0);
            mDynAdjZeroMiniDeltaPloter.SetLegendeLeftMargin(0, System.Windows.Controls.Orientation.Vertical, HorizontalAlignment.Left, VerticalAlignment.Top);
            mDynAdjZeroMiniDeltaPloter.InitPloter();
            return true;
        }
        /// <summary>
        /// Same setup for the second chart, which shows result series 3 to 5.
        /// </summary>
        public bool InitZeroDeltaSumAndEngCompScope(System.Windows.Controls.Grid dataScope)
        {
            mZeroDeltaSumAndEngCompPloter = new cyvaTro.DataPloter();
            mZeroDeltaSumAndEngCompPloter.Init("DataPloter", dataScope, 0);
            mZeroDeltaSumAndEngCompPloter.SetLegendeLeftMargin(0, System.Windows.Controls.Orientation.Vertical, HorizontalAlignment.Left, VerticalAlignment.Top);
            mZeroDeltaSumAndEngCompPloter.InitPloter();
            return true;
        }
        #endregion
        #region 界面变量
        /// <summary> 采样率 </summary>
        public int SampRate
        {
            get { return _SampRate; }
            // Each tuning setter writes a new value to the AlgorithmCalc section of the INI file
            // at once, and only when it differs from the current one. Re-entering the same number
            // causes no write and no notification.
            set
            {
                if (SampRate != value)
                {
                    _SampRate = value;
                    mIniParserHelper.WriteInt("AlgorithmCalc", "SampRate", _SampRate);
                    OnPropertyChanged(nameof(SampRate));
                }
            }
        }
        /// <summary> 移动平均时间 </summary>
        public int MovAvgTime
        {
            get { return _MovAvgTime; }
            set
            {
                if (MovAvgTime != value)
                {
                    _MovAvgTime = value;
                    mIniParserHelper.WriteInt("AlgorithmCalc", "MovAvgTime", _MovAvgTime);
                    OnPropertyChanged(nameof(MovAvgTime));
                }
            }
        }
        /// <summary> 快速稳定时间 </summary>
        public int FastStableDlyTime
        {
            get { return _FastStableDlyTime; }
            set
            {
                if (FastStableDlyTime != value)
                {
                    _FastStableDlyTime = value;
                    mIniParserHelper.WriteInt("AlgorithmCalc", "FastStableDlyTime", _FastStableDlyTime);
                    OnPropertyChanged(nameof(FastStableDlyTime));
                }
            }
        }
        /// <summary> 长稳定时间 </summary>
        public int LongStableTime
        {
            get { return _LongStableTime; }
            set
            {
                if (LongStableTime != value)
                {
                    _LongStableTime = value;
                    mIniParserHelper.WriteInt("AlgorithmCalc", "LongStableTime", _LongStableTime);
                    OnPropertyChanged(nameof(LongStableTime));
                }
            }
        }
        /// <summary> 判断回退时间 </summary>
        public int JudgeDrawBackTime
        {
            get { return _JudgeDrawBackTime; }
            set
            {
                if (JudgeDrawBackTime != value)
                {
                    _JudgeDrawBackTime = value;
                    mIniParserHelper.WriteInt("AlgorithmCalc", "JudgeDrawBackTime", _JudgeDrawBackTime);
                    OnPropertyChanged(nameof(JudgeDrawBackTime));
                }
            }
        }
        /// <summary> 选定的数据文件路径 </summary>
        public string SelectedTxtFilePath
        {
            get { return _selectedTxtFilePath; }
            set
            {
                // A changed path is saved at once, so the dialog opens in the same folder the next
                // time.
                if (SelectedTxtFilePath != value)
                {
                    _selectedTxtFilePath = value;
                    mIniParserHelper.WriteString("AlgorithmCalc", "SelectedTxtFilePath", _selectedTxtFilePath);
                    OnPropertyChanged(nameof(SelectedTxtFilePath));
                }
            }
        }
        #endregion
    }
}
