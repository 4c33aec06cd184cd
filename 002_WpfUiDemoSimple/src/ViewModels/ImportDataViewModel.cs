/*
 * Loads a recorded measurement file, splits it into per-channel value series that share one time
 * axis, and hands each series to a DataPloter as a coloured line. SelectedTxtFilePath holds the
 * chosen path and saves itself to the INI file on every change. LoadFile clears earlier state and
 * starts a background parser that fills mNameMap, mDataMap and mxList, then switches to the UI
 * thread to plot. Two endless background loops keep the plot in step with the checkbox list: one
 * pushes each item's IsChecked every 300 ms, the other calls UpdateRange every 800 ms.
 * InitDataScope must run before LoadFile, because it creates the plotter.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Wpf.Ui.Demo.Simple.Common;
using Wpf.Ui.Demo.Simple.Models;
using Microsoft.Win32;
using telnoDex;
using sriModernUI;
using sriModernUI.Presentation;
using System.IO;
using cyvaTro;
using Wpf.Ui.Demo.Simple.Views.Control;
using System.Threading;
using System.ComponentModel;

namespace Wpf.Ui.Demo.Simple.ViewModels
{
    public class ImportDataViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Stays null until InitDataScope creates it. LoadFile and the loaders use it without a
        /// check, while the refresh loops skip their work when it is null.
        /// </summary>
        public DataPloter mDataPloter;
        private LanguageManager mLanguageManager;
        public Common.IniParserHelper mIniParserHelper;

        /// <summary>
        /// Maps a column index to a channel name, filled from the file's header line; its order
        /// sets the order of the checkboxes and plotted lines.
        /// </summary>
        private Dictionary<int,string> mNameMap;
        /// <summary>
        /// Maps a column index to that column's values, one per accepted data row, so each list
        /// lines up with mxList.
        /// </summary>
        private Dictionary<int, List<double>> mDataMap;
        /// <summary>
        /// Holds the x values (each row's leading time field), shared by every channel's series.
        /// </summary>
        private List<double> mxList;
        /// <summary>
        /// The parser thread started by the last LoadFile call, if any.
        /// </summary>
        private Thread mLoadThread;

        /// <summary>
        /// Maps a channel name to a line colour; names missing from it are plotted with the
        /// plotter's default colour.
        /// </summary>
        public Dictionary<string,Color> mchannelCoclor;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Every command below is always executable, and its DoExecute routes to the matching
        /// private handler.
        /// </summary>
        public CommandBaseClass mSelectFileCommand { get; set; }
        public CommandBaseClass mLoadFileCommand { get; set; }

        public CommandBaseClass mHideAllCommand { get; set; }
        public CommandBaseClass mShowAllCommand { get; set; }
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private string _selectedTxtFilePath;
        public string SelectedTxtFilePath
        {
            get { return _selectedTxtFilePath; }
            set
            {
                // Only a real change saves and notifies, so setting the same path again causes no
                // INI write.
                if (SelectedTxtFilePath!= value)
                {
                    _selectedTxtFilePath = value;
                    mIniParserHelper.WriteString("ImportData", "SelectedTxtFilePath", _selectedTxtFilePath);
                    OnPropertyChanged("SelectedTxtFilePath");
                }
            }
        }

        public ObservableCollection<RealDataItem> mDataList { get; set; }
        public ImportDataViewModel()
        {
            mLanguageManager = AppearanceManager.Current.GetLanguageManager();
            mIniParserHelper = MainWindow.mIniParserHelper;
            // Needs mIniParserHelper from the line above, because the setter writes to it. The
            // value read differs from the initial null, so it is written straight back to the INI
            // file.
            SelectedTxtFilePath = mIniParserHelper.ReadString("ImportData", "SelectedTxtFilePath", "");

            mNameMap = new Dictionary<int, string>();
            mDataMap = new Dictionary<int, List<double>>();
            mxList = new List<double>();

            mSelectFileCommand = new CommandBaseClass();
            mSelectFileCommand.DoExecute = this.SelectTxtFile;
            mSelectFileCommand.DoCanExecute = (o) => { return true; };
            mLoadFileCommand = new CommandBaseClass();
            mLoadFileCommand.DoExecute = this.LoadFile;
            mLoadFileCommand.DoCanExecute = (o) => { return true; };

            mHideAllCommand = new CommandBaseClass();
            mHideAllCommand.DoExecute = this.HideAll;
            mHideAllCommand.DoCanExecute = (o) => { return true; };
            mShowAllCommand = new CommandBaseClass();
            mShowAllCommand.DoExecute = this.ShowAll;
            mShowAllCommand.DoCanExecute = (o) => { return true; };
            InitchannelCoclor();
            mDataList = new ObservableCollection<RealDataItem>();
            // Started after mDataList exists, because both loops enumerate it. As background
            // threads they end with the application, not with this view model.
            Thread thread1 = new Thread(OnStartTimerThreadFunction);
            thread1.IsBackground = true;
            thread1.Start();

            Thread thread2 = new Thread(OnStartTimerThreadFunction2);
            thread2.IsBackground = true;
            thread2.Start();
        }
        /// <summary>
        /// Runs forever and syncs visibility only while MainWindow.G_PageIndex equals 2, so
        /// checkbox changes reach the plot once that index is current again.
        /// </summary>
        private void OnStartTimerThreadFunction()
        {
            while (true)
            {
                if (MainWindow.G_PageIndex == 2)
                {
                    RefreshTimer();
                }
                Thread.Sleep(300);
            }
        }
        private void OnStartTimerThreadFunction2()
        {
            while (true)
            {
                if (MainWindow.G_PageIndex == 2)
                {
                    RefreshTimer2();
                }
                Thread.Sleep(800);
            }
        }
        /// <summary>
        /// Neither the checkboxes nor HideAll/ShowAll change the plot directly. This poll copies
        /// each item's IsChecked to the line named by its CheckBoxContent, with one dispatcher call
        /// per item. Any exception ends the tick silently, and the next tick starts over.
        /// </summary>
        private void RefreshTimer()
        {
            try
            {
                foreach (var item in mDataList)
                {
                    // Does nothing until a file has been parsed, since mDataMap stays empty before
                    // then.
                    if (mDataPloter != null && mDataMap.Count > 0)
                    {
                        Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            mDataPloter.SetLineVisible(item.CheckBoxContent, item.IsChecked);
                        }));
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Calls UpdateRange on the UI thread once for each list item every 800 ms; with an empty
        /// list nothing happens.
        /// </summary>
        private void RefreshTimer2()
        {
            try
            {
                foreach (var item in mDataList)
                {
                    if (mDataPloter != null && mDataMap.Count > 0)
                    {
                        Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            mDataPloter.UpdateRange();
                        }));
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Builds the name-to-colour table: 24 explicit CH colours, CH25 to CH84 reusing them in a
        /// cycle, then fixed colours for the DA to DP groups and the force/moment names.
        /// </summary>
        public void InitchannelCoclor()
        {
            mchannelCoclor = new Dictionary<string, Color>();
            mchannelCoclor["CH1"] = Color.FromRgb(255, 0, 0);
            mchannelCoclor["CH2"] = Color.FromRgb(0, 255, 0);
            mchannelCoclor["CH3"] = Color.FromRgb(0, 0, 255);
            mchannelCoclor["CH4"] = Color.FromRgb(128, 0, 128);
            mchannelCoclor["CH5"] = Color.FromRgb(128, 128, 0);
            mchannelCoclor["CH6"] = Color.FromRgb(0, 0, 128);
            mchannelCoclor["CH7"] = Color.FromRgb(255, 128, 64);
            mchannelCoclor["CH8"] = Color.FromRgb(0, 0, 0);
            mchannelCoclor["CH9"] = Color.FromRgb(128, 0, 0);
            mchannelCoclor["CH10"] = Color.FromRgb(128, 0, 255);
            mchannelCoclor["CH11"] = Color.FromRgb(0, 128, 128);
            mchannelCoclor["CH12"] = Color.FromRgb(128, 168, 255);
            mchannelCoclor["CH13"] = Color.FromRgb(0, 128, 0);
            mchannelCoclor["CH14"] = Color.FromRgb(255, 255, 0);
            mchannelCoclor["CH15"] = Color.FromRgb(255, 0, 255);
            mchannelCoclor["CH16"] = Color.FromRgb(0, 255, 255);
            mchannelCoclor["CH17"] = Color.FromRgb(128, 0, 0);
            mchannelCoclor["CH18"] = Color.FromRgb(128, 0, 255);
            mchannelCoclor["CH19"] = Color.FromRgb(255, 0, 0);
            mchannelCoclor["CH20"] = Color.FromRgb(0, 255, 0);
            mchannelCoclor["CH21"] = Color.FromRgb(0, 0, 255);
            mchannelCoclor["CH22"] = Color.FromRgb(128, 0, 128);
            mchannelCoclor["CH23"] = Color.FromRgb(128, 128, 0);
            mchannelCoclor["CH24"] = Color.FromRgb(0, 0, 128);
            for (int i = 25; i < 85; i++)
            {
                // Maps i onto 1..24. For i = 30, 30 % 24 = 6, so CH30 takes CH6's colour. For i =
                // 48 the remainder is 0, which becomes 24, so CH48 takes CH24's colour.
                int n = (i % 24 == 0) ? 24 : (i % 24);
                mchannelCoclor["CH" + i] = mchannelCoclor["CH" + n];
                mchannelCoclor["CH" + i] = mchannelCoclor["CH" + n];
            }

            // These groups reuse colours from the CH palette, so different names can share a
            // colour.
            mchannelCoclor["DA1"] = Color.FromRgb(255, 0, 0);
            mchannelCoclor["DA2"] = Color.FromRgb(0, 255, 0);
            mchannelCoclor["DA3"] = Color.FromRgb(0, 0, 255);
            mchannelCoclor["DA4"] = Color.FromRgb(128, 0, 128);
            mchannelCoclor["DA5"] = Color.FromRgb(128, 128, 0);
            mchannelCoclor["DA6"] = Color.FromRgb(0, 0, 128);
            mchannelCoclor["DB1"] = Color.FromRgb(255, 128, 64);
            mchannelCoclor["DB2"] = Color.FromRgb(0, 0, 0);
            mchannelCoclor["DB3"] = Color.FromRgb(128, 0, 0);
            mchannelCoclor["DB4"] = Color.FromRgb(128, 0, 255);
            mchannelCoclor["DB5"] = Color.FromRgb(0, 128, 128);
            mchannelCoclor["DB6"] = Color.FromRgb(128, 168, 255);
            mchannelCoclor["DC1"] = Color.FromRgb(0, 128, 0);
            mchannelCoclor["DC2"] = Color.FromRgb(255, 255, 0);
            mchannelCoclor["DC3"] = Color.FromRgb(255, 0, 255);
            mchannelCoclor["DC4"] = Color.FromRgb(0, 255, 255);
            mchannelCoclor["DC5"] = Color.FromRgb(128, 0, 0);
            mchannelCoclor["DC6"] = Color.FromRgb(128, 0, 255);
            mchannelCoclor["DD1"] = Color.FromRgb(255, 0, 0);
            mchannelCoclor["DD2"] = Color.FromRgb(0, 255, 0);
            mchannelCoclor["DD3"] = Color.FromRgb(0, 0, 255);
            mchannelCoclor["DD4"] = Color.FromRgb(128, 0, 128);
            mchannelCoclor["DD5"] = Color.FromRgb(128, 128, 0);
            mchannelCoclor["DD6"] = Color.FromRgb(0, 0, 128);
            mchannelCoclor["DP1"] = Color.FromRgb(0, 128, 0);
            mchannelCoclor["DP2"] = Color.FromRgb(255, 255, 0);
            mchannelCoclor["DP3"] = Color.FromRgb(255, 0, 255);
            mchannelCoclor["DP4"] = Color.FromRgb(0, 255, 255);
            mchannelCoclor["DP5"] = Color.FromRgb(128, 0, 0);
            mchannelCoclor["DP6"] = Color.FromRgb(128, 0, 255);

            mchannelCoclor["FX"] = Color.FromRgb(255, 0, 0);
            mchannelCoclor["FY"] = Color.FromRgb(0, 255, 0);
            mchannelCoclor["FZ"] = Color.FromRgb(0, 0, 255);
            mchannelCoclor["MX"] = Color.FromRgb(128, 0, 128);
            mchannelCoclor["MY"] = Color.FromRgb(128, 128, 0);
            mchannelCoclor["MZ"] = Color.FromRgb(0, 0, 128);
        }
        /// <summary>
        /// Opens the dialog in the folder of the last chosen file, when there is one. A cancelled
        /// dialog leaves the path unchanged.
        /// </summary>
        private void SelectTxtFile(object o)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Txt Files(*.txt)|*.txt";
            openFileDialog.DefaultExt = ".txt";
            openFileDialog.AddExtension = true;
            if (!string.IsNullOrEmpty(_selectedTxtFilePath))
            {
                openFileDialog.InitialDirectory = Path.GetDirectoryName(_selectedTxtFilePath);
            }
            if (openFileDialog.ShowDialog() == true)
            {
                this.SelectedTxtFilePath = openFileDialog.FileName;
            }
        }
        /// <summary>
        /// Only clears IsChecked; the 300 ms refresh loop applies the change to the plot later.
        /// </summary>
        private void HideAll(object o)
        {
            foreach (var item in mDataList)
            {
                item.IsChecked = false;
            }
        }
        private void ShowAll(object o)
        {
            foreach (var item in mDataList)
            {
                item.IsChecked = true;
            }
        }
        /// <summary>
        /// Clears the list, the plot and the parsed data on the UI thread before any parsing
        /// starts, so a missing or unmatched file leaves an empty view. mDataPloter must already
        /// exist from InitDataScope.
        /// </summary>
        private void LoadFile(object o)
        {
            if (mLoadThread != null && mLoadThread.IsAlive)
            {
                return;
            }
            mDataList.Clear();
            mDataPloter.ClearPloter();
            mNameMap.Clear();
            mDataMap.Clear();
            mxList.Clear();
            if (File.Exists(SelectedTxtFilePath) == true)
            {
                // The format is chosen by a substring of the lower-cased path. A path containing
                // neither ".txt" nor ".csv" stops here, after the clearing.
                if (SelectedTxtFilePath.ToLower().Contains(".txt") == true)
                {
                    // Parsing runs on a background thread so the UI stays responsive. The thread
                    // reads SelectedTxtFilePath again when it starts.
                    Thread thread = new Thread(OnLoadDataThreadFunction);
                    thread.IsBackground = true;
                    thread.Start();
                    mLoadThread = thread;
                }
                else if (SelectedTxtFilePath.ToLower().Contains(".csv") == true)
                {
                    Thread thread = new Thread(OnLoadCsvDataThreadFunction);
                    thread.IsBackground = true;
                    thread.Start();
                    mLoadThread = thread;
                }
            }
            else
            {
                // The error text follows the current language setting, Chinese or English.
                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
                {
                    MessageBoxDialog dialog = new MessageBoxDialog("错误", "文件不存在:" + SelectedTxtFilePath);
                    dialog.ShowDialog();
                }
                else
                {
                    MessageBoxDialog dialog = new MessageBoxDialog("Error", "file does not exist:" + SelectedTxtFilePath);
                    dialog.ShowDialog();
                }
            }
        }
        /// <summary>
        /// Parses a semicolon-separated header and "time=v1,v2,..." rows. For example, header
        /// "CH1;CH2" and row "10=1.5,2.0" add 10 to mxList, 1.5 to mDataMap[0] and 2.0 to
        /// mDataMap[1].
        /// </summary>
        private void OnLoadDataThreadFunction()
        {
            var fileContent = File.ReadAllLines(SelectedTxtFilePath);
            // Needs a header plus at least one row; a shorter file adds nothing and plots nothing.
            if (fileContent.Length > 1)
            {
                var parameters = fileContent[0].Split(';', StringSplitOptions.RemoveEmptyEntries);
                if (parameters.Length > 0)
                {
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        mNameMap[i] = parameters[i];
                    }
                    for (int i = 1; i < fileContent.Length; i++)
                    {
                        var arr = fileContent[i].Split('=', StringSplitOptions.RemoveEmptyEntries);
                        // Skips rows that do not split into exactly two parts around '=' or whose
                        // value count differs from the header's, which keeps every series the same
                        // length as mxList.
                        if (arr.Length == 2)
                        {
                            var arr2 = arr[1].Split(',', StringSplitOptions.RemoveEmptyEntries);
                            if (arr2.Length == mNameMap.Count)
                            {
                                // The time field is converted to an integer and becomes the x
                                // value for every channel in this row.
                                int time;
                                double[] values = new double[arr2.Length];
                                bool valid = int.TryParse(arr[0], out time);
                                for (int j = 0; valid && j < arr2.Length; j++)
                                {
                                    valid = double.TryParse(arr2[j], out values[j]);
                                }
                                if (valid)
                                {
                                    mxList.Add(time);
                                    for (int j = 0; j < arr2.Length; j++)
                                    {
                                        if (mDataMap.ContainsKey(j) == false)
                                        {
                                            mDataMap[j] = new List<double>();
                                        }
                                        mDataMap[j].Add(values[j]);
                                    }
                                }
                            }
                        }
                    }
                    if (mxList.Count > 0)
                    {
                        // Plot and list changes go through the UI thread. Each header name gets
                        // one checked item and one line, coloured from mchannelCoclor when its
                        // name is listed there.
                        Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            foreach (var item in mNameMap)
                            {
                                RealDataItem r = new RealDataItem();
                                r.CheckBoxContent = item.Value;
                                r.IsChecked = true;
                                this.mDataList.Add(r);
                                if (mchannelCoclor.ContainsKey(item.Value))
                                {
                                    // Copies the shared x list and this channel's values into
                                    // arrays and passes mxList.Count as the point count.
                                    mDataPloter.PlotDataWithCoclor(item.Value, mxList.ToArray(), "", mDataMap[item.Key].ToArray(), mxList.Count, mchannelCoclor[item.Value], true);
                                }
                                else
                                {
                                    mDataPloter.PlotData(item.Value, mxList.ToArray(), "", mDataMap[item.Key].ToArray(), mxList.Count, true);
                                }
                            }
                        }));
                    }
                }
            }
        }
        /// <summary>
        /// Reads a comma-separated header. Each row's first field is the time, and every field, the
        /// first included, goes into mDataMap by column index, so header name i pairs with column
        /// i. For example, header "Time,CH1" and row "5,2.5" give mxList [5], mDataMap[0] [5] and
        /// mDataMap[1] [2.5], plotted as lines "Time" and "CH1".
        /// </summary>
        private void OnLoadCsvDataThreadFunction()
        {
            var fileContent = File.ReadAllLines(SelectedTxtFilePath);
            if (fileContent.Length > 1)
            {
                var parameters = fileContent[0].Split(',', StringSplitOptions.RemoveEmptyEntries);
                if (parameters.Length > 0)
                {
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        this.mNameMap[i] = parameters[i];
                    }
                    for (int i = 1; i < fileContent.Length; i++)
                    {
                        var arr2 = fileContent[i].Trim().Split(',', StringSplitOptions.RemoveEmptyEntries);
                        if (arr2.Length != mNameMap.Count)
                        {
                            continue;
                        }
                        // The first field must be an integer; it becomes the row's x value.
                        int time = Convert.ToInt32(arr2[0]);
                        mxList.Add(time);
                        for (int j = 0; j < arr2.Length; j++)
                        {
                            if (mDataMap.ContainsKey(j) == false)
                            {
                                mDataMap[j] = new List<double>();
                            }
                            mDataMap[j].Add(Convert.ToDouble(arr2[j]));
                        }
                    }
                    if (mxList.Count > 0)
                    {
                        // Same UI-thread step as the text loader: one checked item and one line
                        // per header name, coloured when the name is known.
                        Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            foreach (var item in mNameMap)
                            {
                                RealDataItem r = new RealDataItem();
                                r.CheckBoxContent = item.Value;
                                r.IsChecked = true;
                                this.mDataList.Add(r);
                                if (mchannelCoclor.ContainsKey(item.Value))
                                {
                                    mDataPloter.PlotDataWithCoclor(item.Value, mxList.ToArray(), "", mDataMap[item.Key].ToArray(), mxList.Count, mchannelCoclor[item.Value], true);
                                }
                                else
                                {
                                    mDataPloter.PlotData(item.Value, mxList.ToArray(), "", mDataMap[item.Key].ToArray(), mxList.Count, true);
                                }
                            }
                        }));
                    }
                }
            }
        }
        /// <summary>
        /// Creates the plotter inside the given Grid, stacks its legend vertically at the top left
        /// and initialises it. It must run before LoadFile and always returns true.
        /// </summary>
        public bool InitDataScope(Grid dataScope)
        {
            mDataPloter = new DataPloter();
            mDataPloter.Init("DataPloter", dataScope, 0);
            mDataPloter.SetLegendeLeftMargin(0, Orientation.Vertical, HorizontalAlignment.Left, VerticalAlignment.Top);
            mDataPloter.InitPloter();
            return true;
        }
    }
}
