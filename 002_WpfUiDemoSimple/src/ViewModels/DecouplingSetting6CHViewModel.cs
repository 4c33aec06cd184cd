/*
 * Keeps decoupling coefficients for four sensors, each a six by six grid, in the static dictionary
 * mDataMap, with keys like "DA1CH1": sensor letter A to D, then row 1 to 6, then column 1 to 6.
 * Only one sensor is shown at a time, through 36 bound double properties. On construction the code
 * reads the enable flag through the shared INI helper and the coefficients from a CSV in the app's
 * Config folder. Switching sensors, exporting and saving first copy the visible grid into the
 * dictionary. Loading and importing copy the dictionary back into the grid. SaveData writes both
 * the CSV and the flag, and refuses only a changed flag while real-time upload runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using Wpf.Ui.Demo.Simple.Common;
using Microsoft.Win32;
using Wpf.Ui.Demo.Simple.Views.Control;

namespace Wpf.Ui.Demo.Simple.ViewModels
{
    /// <summary>
    /// Serves as a binding source through INotifyPropertyChanged. Each property setter compares the
    /// new value with the current one and raises PropertyChanged only when they differ, so
    /// assigning the same value again causes no refresh. All state beyond the grid lives in static
    /// members shared with the rest of the app.
    /// </summary>
    public class DecouplingSetting6CHViewModel : INotifyPropertyChanged
    {

        /// <summary>
        /// Not created here. InitData takes MainWindow's shared helper, and SaveData later uses it
        /// to write the enable flag. The constructor calls InitData, so the helper is set before
        /// SaveData can reach it.
        /// </summary>
        IniParserHelper mIniParserHelper;

        /// <summary>
        /// Bound to the sensor button. Its handler moves the view from one sensor to the next, A,
        /// B, C, D and back to A.
        /// </summary>
        public CommandBaseClass mCurrentBtnCommand { get; set; }
        /// <summary>
        /// Bound to the enable button. Its handler only toggles the pending flag; nothing is
        /// committed until SaveData.
        /// </summary>
        public CommandBaseClass mEnableBtnCommand { get; set; }
        /// <summary>
        /// Bound to the import button. Its handler loads all four sensors from a file the user
        /// picks.
        /// </summary>
        public CommandBaseClass mImportBtnCommand { get; set; }
        /// <summary>
        /// Bound to the export button. Its handler writes all four sensors to a file the user
        /// picks.
        /// </summary>
        public CommandBaseClass mExportBtnCommand { get; set; }

        /// <summary>
        /// Committed enable state. InitData reads it from the INI file, and only a SaveData that
        /// gets past the real-time check changes it. It is static, so other code can read it
        /// without this instance, and SetEnable copies it into the local pending flag.
        /// </summary>
        public static bool G_EnableDecouplingSetting6CH = false;
        /// <summary>
        /// SaveData sets this true when the committed enable state changes at that save, and false
        /// when it does not. The constructor clears it again. It is static, so code elsewhere can
        /// see that a change happened.
        /// </summary>
        public static bool G_UpdateDecouplingSetting6CH = false;

        /// <summary>
        /// Pending enable state. EnableBtnClick toggles it, and SaveData compares it with
        /// G_EnableDecouplingSetting6CH to decide whether the committed state changes.
        /// </summary>
        public bool mEnableDecouplingSetting6CH = false;

        public DecouplingSetting6CHViewModel()
        {
            // Set before InitData runs, because SetDataAfterRead decides which sensor's keys to
            // show by matching this exact text. With no match, the grid would not be filled.
            CurrentBtnText = "Sensor A";

            mCurrentBtnCommand = new CommandBaseClass();
            mCurrentBtnCommand.DoExecute = CurrentBtnClick;
            // Every command here can always run. Any blocking happens inside the handlers, as with
            // the real-time check in SaveData.
            mCurrentBtnCommand.DoCanExecute = o => true;

            mEnableBtnCommand = new CommandBaseClass();
            mEnableBtnCommand.DoExecute = EnableBtnClick;
            mEnableBtnCommand.DoCanExecute = o => true;

            mImportBtnCommand = new CommandBaseClass();
            mImportBtnCommand.DoExecute = ImportBtnClick;
            mImportBtnCommand.DoCanExecute = o => true;

            mExportBtnCommand = new CommandBaseClass();
            mExportBtnCommand.DoExecute = ExportBtnClick;
            mExportBtnCommand.DoCanExecute = o => true;
            // Cleared on every construction, so a new instance never reports a change that an
            // earlier save flagged.
            G_UpdateDecouplingSetting6CH = false;

            // Fills the button text, row labels and grid from disk as soon as the instance exists.
            InitData();
        }

        /// <summary>
        /// Reloads state from disk. It reads key "Enable6CH" in section "Config" for the enable
        /// flag, then reads Config\DecouplingSetting6CH.csv under the application base folder for
        /// the coefficients. It never changes CurrentBtnText, but it always resets the row labels
        /// to the sensor A names.
        /// </summary>
        public void InitData()
        {
            mIniParserHelper = MainWindow.mIniParserHelper;
            // Passes false as the fallback value for the "Enable6CH" key, and stores the result as
            // the committed state.
            G_EnableDecouplingSetting6CH = mIniParserHelper.ReadBool("Config", "Enable6CH", false);
            // Pending and committed state start out equal, so SaveData sees no change unless the
            // enable button is clicked in between.
            mEnableDecouplingSetting6CH = G_EnableDecouplingSetting6CH;

            // The button shows the action a click would take: "Disable" while decoupling is on,
            // "Enable" while it is off. The text is Chinese when the app language is set to CN and
            // English otherwise.
            if (mEnableDecouplingSetting6CH)
            {
                // The same language check and the same two strings appear in SetEnable and
                // EnableBtnClick, so a wording change has to be made in all three places.
                if (MainWindow.G_LANGUAGE == sriModernUI.SYSTEM_LANGUAGE.CN)
                    EnableBtnText = "禁用解耦";
                else
                    EnableBtnText = "Disable Decoupling";
            }
            else
            {
                if (MainWindow.G_LANGUAGE == sriModernUI.SYSTEM_LANGUAGE.CN)
                    EnableBtnText = "使能解耦";
                else
                    EnableBtnText = "Enable Decoupling";
            }

            // The row labels match the "Sensor A" selection set in the constructor. The letter
            // after D names the sensor, and the digit names the grid row.
            D1Text = "DA1";
            D2Text = "DA2";
            D3Text = "DA3";
            D4Text = "DA4";
            D5Text = "DA5";
            D6Text = "DA6";

            // Sets all 144 entries to zero before parsing. This guarantees every key exists before
            // SetDataAfterRead indexes it, and any cell the file does not supply stays zero.
            ResetData();

            // The path is built from the executable's base folder rather than the working
            // directory, and SaveData builds the same path, so both read and write one file.
            string filePath = AppDomain.CurrentDomain.BaseDirectory + "Config\\DecouplingSetting6CH.csv";
            // If the file is missing, SetDataAfterRead is not called, so the grid keeps whatever
            // its properties already hold. On a fresh instance that is zero, even though the
            // dictionary has just been reset.
            if (File.Exists(filePath))
            {
                // Each entry is one non-blank line split into cells. The list is filled fully
                // before any value is parsed.
                List<List<string>> data = new List<List<string>>();
                foreach (string line in File.ReadLines(filePath))
                {
                    // Blank and whitespace-only lines are dropped. This removes the empty line
                    // SaveData writes after each six-row block, so the remaining lines count as
                    // rows 0 to 23 in file order.
                    if (!string.IsNullOrWhiteSpace(line))
                    {
                        // Splits on commas and trims each cell, so "1.5 , 2" gives "1.5" and "2".
                        // Empty cells are kept, so "1,,3" gives three cells with an empty one in
                        // the middle. The Replace calls remove any line-break characters left in
                        // the text.
                        List<string> row = line.Replace("\r", "").Replace("\n", "").Split(',').Select(v => v.Trim()).ToList();
                        // Rows are added without checking their width. The width check happens per
                        // row below, so a short row affects only its own six entries.
                        data.Add(row);
                    }
                }
                // If there are fewer than 24 non-blank rows, nothing is parsed and every
                // coefficient stays zero from ResetData. Any rows after the 24th are ignored.
                if (data.Count >= 24)
                {
                    // The file layout is fixed: sensor A in rows 0 to 5, sensor B in rows 6 to 11,
                    // sensor C in rows 12 to 17, and sensor D in rows 18 to 23. The position of a
                    // row, not any label in it, decides which key it fills.
                    for (int i = 0; i < 24; i++)
                    {
                        // A row with fewer than six cells is skipped, so its six entries stay
                        // zero. Cells after the sixth are ignored.
                        if (data[i].Count >= 6)
                        {
                            // Within a block, the row offset plus one gives the grid row, and j
                            // plus one gives the column. For example, i = 3 and j = 0 give key
                            // "DA4CH1".
                            if ((i >= 0) && (i < 6))
                            {
                                for (int j = 0; j < 6; j++)
                                {
                                    // An empty cell, such as one between two adjacent commas, is
                                    // stored as zero rather than parsed.
                                    if (string.IsNullOrEmpty(data[i][j]))
                                    {
                                        mDataMap["DA" + (i + 1) + "CH" + (j + 1)] = 0;
                                    }
                                    else
                                    {
                                        mDataMap["DA" + (i + 1) + "CH" + (j + 1)] = Convert.ToDouble(data[i][j], CultureInfo.InvariantCulture);
                                    }
                                }
                            }
                            else if ((i >= 6) && (i < 12))
                            {
                                // For i = 8 and j = 2, the key is "DB" + (8 - 6 + 1) + "CH" + 3,
                                // which is "DB3CH3".
                                for (int j = 0; j < 6; j++)
                                {
                                    if (string.IsNullOrEmpty(data[i][j]))
                                    {
                                        // Subtracting 6 maps file rows 6 to 11 onto grid rows DB1
                                        // to DB6.
                                        mDataMap["DB" + (i - 6 + 1) + "CH" + (j + 1)] = 0;
                                    }
                                    else
                                    {
                                        mDataMap["DB" + (i - 6 + 1) + "CH" + (j + 1)] = Convert.ToDouble(data[i][j], CultureInfo.InvariantCulture);
                                    }
                                }
                            }
                            else if ((i >= 12) && (i < 18))
                            {
                                // Same parsing as the sensor A block, but the keys start with
                                // "DC".
                                for (int j = 0; j < 6; j++)
                                {
                                    if (string.IsNullOrEmpty(data[i][j]))
                                    {
                                        // Subtracting 12 maps file rows 12 to 17 onto grid rows
                                        // DC1 to DC6. For example, i = 17 gives DC6.
                                        mDataMap["DC" + (i - 12 + 1) + "CH" + (j + 1)] = 0;
                                    }
                                    else
                                    {
                                        mDataMap["DC" + (i - 12 + 1) + "CH" + (j + 1)] = Convert.ToDouble(data[i][j], CultureInfo.InvariantCulture);
                                    }
                                }
                            }
                            else if ((i >= 18) && (i < 24))
                            {
                                for (int j = 0; j < 6; j++)
                                {
                                    if (string.IsNullOrEmpty(data[i][j]))
                                    {
                                        // Subtracting 18 maps file rows 18 to 23 onto grid rows
                                        // DD1 to DD6. For example, i = 18 and j = 5 give "DD1CH6".
                                        mDataMap["DD" + (i - 18 + 1) + "CH" + (j + 1)] = 0;
                                    }
                                    else
                                    {
                                        mDataMap["DD" + (i - 18 + 1) + "CH" + (j + 1)] = Convert.ToDouble(data[i][j], CultureInfo.InvariantCulture);
                                    }
                                }
                            }
                        }
                    }
                }

                // Runs even when the file was rejected for having too few rows, so the grid then
                // shows the zeros ResetData wrote for the current sensor.
                SetDataAfterRead();
            }
        }

        /// <summary>
        /// Rebuilds the pending flag and button text from the committed static flag, which drops
        /// any toggle that was not saved. It also decides whether the grid can be edited. IsEnable
        /// is assigned only here, so before the first call it keeps its default of false.
        /// </summary>
        public void SetEnable()
        {
            // Overwrites the pending flag, so a click on the enable button that was not followed
            // by a successful SaveData is lost here.
            mEnableDecouplingSetting6CH = G_EnableDecouplingSetting6CH;

            // Editing is turned off whenever DecouplingSetting12CHViewModel reports its own
            // committed enable flag as true, and turned on otherwise. The 6-channel enable state
            // does not affect this.
            if (DecouplingSetting12CHViewModel.G_EnableDecouplingSetting12CH)
                IsEnable = false;
            else
                IsEnable = true;

            // Uses the same text rule as InitData, based on the pending flag that was just
            // refreshed.
            if (mEnableDecouplingSetting6CH)
            {
                if (MainWindow.G_LANGUAGE == sriModernUI.SYSTEM_LANGUAGE.CN)
                    EnableBtnText = "禁用解耦";
                else
                    EnableBtnText = "Disable Decoupling";
            }
            else
            {
                if (MainWindow.G_LANGUAGE == sriModernUI.SYSTEM_LANGUAGE.CN)
                    EnableBtnText = "使能解耦";
                else
                    EnableBtnText = "Enable Decoupling";
            }
        }

        /// <summary>
        /// Raised by every property setter after its backing field changes. Each setter passes its
        /// own name as a string literal, so renaming a property also means changing that literal,
        /// or bindings stop updating.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// When there are no subscribers, the ?. call does nothing. The name passed in must match a
        /// bound property exactly.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Writes all four sensors to a file the user picks, in the same 24-row layout that
        /// SaveData writes and the import parser reads, so an exported file can be imported back.
        /// It does not touch the Config CSV, the INI file or either static flag.
        /// </summary>
        private void ExportBtnClick(object o)
        {
            // The dialog opens in the Data folder under the current working directory, which is
            // not the base directory the Config CSV path uses.
            string dataDirPath = Environment.CurrentDirectory + "\\" + "Data";
            // Stores the visible grid into the dictionary before the dialog opens, so the current
            // sensor's latest edits are exported. This happens even when the dialog is cancelled.
            // The other sensors' edits were already stored when the user switched away from them.
            SetDataBeforeWrite();

            // 配置保存文件对话框
            string default_filename = "6ChDecouplingFactor" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
            // The file name the user picks is used as given. The dialog's result is checked for
            // true, because a null or false result means no file was chosen.
            var saveFileDialog = new SaveFileDialog
            {
                Filter = "CSV Files (*.csv)|*.csv|Text Files (*.txt)|*.txt|All Files (*.*)|*.*", // 设置过滤器
                InitialDirectory = dataDirPath,                  // 默认打开文件夹
                Title = "Export Save As",              // 对话框标题
                FileName = default_filename                    // 默认文件名
            };

            // 打开保存文件对话框
            if (saveFileDialog.ShowDialog() == true)
            {
                // 获取用户选择的保存路径
                string filePath = saveFileDialog.FileName;
                // Each row is six values joined by commas with no trailing comma, followed by a
                // line break. With all coefficients at zero, the first line is "0,0,0,0,0,0".
                var stf_csvContent = new StringBuilder();
                // Walks the 24 file rows in the same order the parser reads them, so row i always
                // holds the same keys on both sides.
                for (int i = 0; i < 24; i++)
                {
                    if ((i >= 0) && (i < 6))
                    {
                        for (int j = 0; j < 6; j++)
                        {
                            stf_csvContent.Append(mDataMap["DA" + (i + 1) + "CH" + (j + 1)].ToString(CultureInfo.InvariantCulture));
                            if (j < 5) { stf_csvContent.Append(","); }
                        }
                        stf_csvContent.AppendLine();
                        // Row 5 is the last row of sensor A. The extra empty line separates the
                        // blocks for a reader, and the import parser discards it.
                        if (i == 5)
                        {
                            stf_csvContent.AppendLine();
                        }
                    }
                    else if ((i >= 6) && (i < 12))
                    {
                        for (int j = 0; j < 6; j++)
                        {
                            // Subtracting 6 turns file rows 6 to 11 back into keys DB1 to DB6, the
                            // reverse of the parser.
                            stf_csvContent.Append(mDataMap["DB" + (i - 6 + 1) + "CH" + (j + 1)].ToString(CultureInfo.InvariantCulture));
                            if (j < 5) { stf_csvContent.Append(","); }
                        }
                        stf_csvContent.AppendLine();
                        // Row 11 closes the sensor B block with an empty line.
                        if (i == 11)
                        {
                            stf_csvContent.AppendLine();
                        }
                    }
                    else if ((i >= 12) && (i < 18))
                    {
                        for (int j = 0; j < 6; j++)
                        {
                            // Subtracting 12 turns file rows 12 to 17 back into keys DC1 to DC6.
                            stf_csvContent.Append(mDataMap["DC" + (i - 12 + 1) + "CH" + (j + 1)].ToString(CultureInfo.InvariantCulture));
                            if (j < 5) { stf_csvContent.Append(","); }
                        }
                        stf_csvContent.AppendLine();
                        if (i == 17)
                        {
                            stf_csvContent.AppendLine();
                        }
                    }
                    else if ((i >= 18) && (i < 24))
                    {
                        for (int j = 0; j < 6; j++)
                        {
                            // Subtracting 18 turns file rows 18 to 23 back into keys DD1 to DD6.
                            stf_csvContent.Append(mDataMap["DD" + (i - 18 + 1) + "CH" + (j + 1)].ToString(CultureInfo.InvariantCulture));
                            if (j < 5) { stf_csvContent.Append(","); }
                        }
                        stf_csvContent.AppendLine();
                        // A blank line also follows the last block, so the file ends with an empty
                        // line. Reading skips it.
                        if (i == 23)
                        {
                            stf_csvContent.AppendLine();
                        }
                    }
                }
                // Any write failure, such as a locked or read-only target, is reported to the user
                // in a dialog, and the handler then returns normally.
                try
                {
                    File.WriteAllText(filePath, stf_csvContent.ToString());
                }
                catch (Exception)
                {
                    new MessageBoxDialog("Error", "Export failed, the file could not be written").ShowDialog();
                }
            }
        }

        /// <summary>
        /// Replaces all four sensors' coefficients with the contents of a file the user picks,
        /// using the same parsing rules as InitData, then shows the current sensor. Only the
        /// dictionary and the grid change; nothing goes to disk until SaveData.
        /// </summary>
        private void ImportBtnClick(object o)
        {
            // Like export, the dialog opens in the Data folder under the working directory. The
            // filter offers only .csv and .txt files.
            string dataDirPath = Environment.CurrentDirectory + "\\" + "Data";
            // 配置打开文件对话框
            var openFileDialog = new OpenFileDialog
            {
                Filter = "CSV Files(*.csv)|*.csv|Text Files(*.txt)|*.txt",
                DefaultExt = ".csv",
                AddExtension = true,
                InitialDirectory = dataDirPath             // 默认打开文件夹
            };

            // 打开文件对话框
            if (openFileDialog.ShowDialog() == true)
            {
                // Runs only after the user has confirmed a file, so cancelling keeps the existing
                // coefficients. The visible grid is not stored first, so any unsaved edits to the
                // current sensor are replaced by the imported values.
                Dictionary<string, double> backup = new Dictionary<string, double>(mDataMap);
                ResetData();
                List<List<string>> data = new List<List<string>>();
                // A read error thrown here leaves the handler after ResetData has already zeroed
                // every coefficient.
                foreach (string line in File.ReadLines(openFileDialog.FileName))
                {
                    // As in InitData, blank lines, including the separators SaveData writes, do
                    // not count as rows.
                    if (!string.IsNullOrWhiteSpace(line))
                    {
                        List<string> row = line.Replace("\r", "").Replace("\n", "").Split(',').Select(v => v.Trim()).ToList();
                        data.Add(row);
                    }
                }
                // A file with fewer than 24 non-blank rows leaves every coefficient at zero rather
                // than at its old value, because the reset has already happened.
                try
                {
                if (data.Count >= 24)
                {
                    for (int i = 0; i < 24; i++)
                    {
                        // A short row leaves its six entries at zero while the other rows still
                        // load.
                        if (data[i].Count >= 6)
                        {
                            // The row-to-key mapping matches InitData: rows 0 to 5 go to sensor A,
                            // keys "DA" + (i + 1).
                            if ((i >= 0) && (i < 6))
                            {
                                for (int j = 0; j < 6; j++)
                                {
                                    // An empty cell is stored as zero.
                                    if (string.IsNullOrEmpty(data[i][j]))
                                    {
                                        mDataMap["DA" + (i + 1) + "CH" + (j + 1)] = 0;
                                    }
                                    else
                                    {
                                        mDataMap["DA" + (i + 1) + "CH" + (j + 1)] = Convert.ToDouble(data[i][j], CultureInfo.InvariantCulture);
                                    }
                                }
                            }
                            else if ((i >= 6) && (i < 12))
                            {
                                for (int j = 0; j < 6; j++)
                                {
                                    if (string.IsNullOrEmpty(data[i][j]))
                                    {
                                        // Subtracting 6 maps rows 6 to 11 onto DB1 to DB6.
                                        mDataMap["DB" + (i - 6 + 1) + "CH" + (j + 1)] = 0;
                                    }
                                    else
                                    {
                                        mDataMap["DB" + (i - 6 + 1) + "CH" + (j + 1)] = Convert.ToDouble(data[i][j], CultureInfo.InvariantCulture);
                                    }
                                }
                            }
                            else if ((i >= 12) && (i < 18))
                            {
                                for (int j = 0; j < 6; j++)
                                {
                                    if (string.IsNullOrEmpty(data[i][j]))
                                    {
                                        // Subtracting 12 maps rows 12 to 17 onto DC1 to DC6.
                                        mDataMap["DC" + (i - 12 + 1) + "CH" + (j + 1)] = 0;
                                    }
                                    else
                                    {
                                        mDataMap["DC" + (i - 12 + 1) + "CH" + (j + 1)] = Convert.ToDouble(data[i][j], CultureInfo.InvariantCulture);
                                    }
                                }
                            }
                            else if ((i >= 18) && (i < 24))
                            {
                                for (int j = 0; j < 6; j++)
                                {
                                    if (string.IsNullOrEmpty(data[i][j]))
                                    {
                                        // Subtracting 18 maps rows 18 to 23 onto DD1 to DD6.
                                        mDataMap["DD" + (i - 18 + 1) + "CH" + (j + 1)] = 0;
                                    }
                                    else
                                    {
                                        mDataMap["DD" + (i - 18 + 1) + "CH" + (j + 1)] = Convert.ToDouble(data[i][j], CultureInfo.InvariantCulture);
                                    }
                                }
                            }
                        }
                    }
                }
                }
                catch (FormatException)
                {
                    foreach (var kv in backup) { mDataMap[kv.Key] = kv.Value; }
                    new MessageBoxDialog("Error", "Import failed, the file contains invalid data").ShowDialog();
                    return;
                }

                // Refreshes only the sensor that is selected now. The other three appear when the
                // user switches to them, because CurrentBtnClick loads from the dictionary.
                SetDataAfterRead();
            }
        }

        /// <summary>
        /// Holds all 144 coefficients. Each key is "D", the sensor letter, the row, "CH" and the
        /// column; for example, "DC4CH2" is sensor C, row 4, column 2. The dictionary is static, so
        /// every instance and any outside reader share one table, and the grid properties are only
        /// a view of the selected sensor's 36 entries.
        /// </summary>
        public static Dictionary<string, double> mDataMap = new Dictionary<string, double>();
        /// <summary>
        /// Sets all 144 keys to zero, creating any that are missing. Every reader uses the
        /// dictionary indexer, which throws KeyNotFoundException for a missing key, so this must
        /// run before the first read; InitData calls it before anything else touches the
        /// dictionary.
        /// </summary>
        private void ResetData()
        {
            // Sensor A block, keys DA1 to DA6, each with columns CH1 to CH6.
            mDataMap["DA1CH1"] = 0;
            mDataMap["DA1CH2"] = 0;
            mDataMap["DA1CH3"] = 0;
            mDataMap["DA1CH4"] = 0;
            mDataMap["DA1CH5"] = 0;
            mDataMap["DA1CH6"] = 0;

            mDataMap["DA2CH1"] = 0;
            mDataMap["DA2CH2"] = 0;
            mDataMap["DA2CH3"] = 0;
            mDataMap["DA2CH4"] = 0;
            mDataMap["DA2CH5"] = 0;
            mDataMap["DA2CH6"] = 0;

            mDataMap["DA3CH1"] = 0;
            mDataMap["DA3CH2"] = 0;
            mDataMap["DA3CH3"] = 0;
            mDataMap["DA3CH4"] = 0;
            mDataMap["DA3CH5"] = 0;
            mDataMap["DA3CH6"] = 0;

            mDataMap["DA4CH1"] = 0;
            mDataMap["DA4CH2"] = 0;
            mDataMap["DA4CH3"] = 0;
            mDataMap["DA4CH4"] = 0;
            mDataMap["DA4CH5"] = 0;
            mDataMap["DA4CH6"] = 0;

            mDataMap["DA5CH1"] = 0;
            mDataMap["DA5CH2"] = 0;
            mDataMap["DA5CH3"] = 0;
            mDataMap["DA5CH4"] = 0;
            mDataMap["DA5CH5"] = 0;
            mDataMap["DA5CH6"] = 0;

            mDataMap["DA6CH1"] = 0;
            mDataMap["DA6CH2"] = 0;
            mDataMap["DA6CH3"] = 0;
            mDataMap["DA6CH4"] = 0;
            mDataMap["DA6CH5"] = 0;
            mDataMap["DA6CH6"] = 0;



            // Sensor B block, keys DB1 to DB6. These map to file rows 6 to 11.
            mDataMap["DB1CH1"] = 0;
            mDataMap["DB1CH2"] = 0;
            mDataMap["DB1CH3"] = 0;
            mDataMap["DB1CH4"] = 0;
            mDataMap["DB1CH5"] = 0;
            mDataMap["DB1CH6"] = 0;

            mDataMap["DB2CH1"] = 0;
            mDataMap["DB2CH2"] = 0;
            mDataMap["DB2CH3"] = 0;
            mDataMap["DB2CH4"] = 0;
            mDataMap["DB2CH5"] = 0;
            mDataMap["DB2CH6"] = 0;

            mDataMap["DB3CH1"] = 0;
            mDataMap["DB3CH2"] = 0;
            mDataMap["DB3CH3"] = 0;
            mDataMap["DB3CH4"] = 0;
            mDataMap["DB3CH5"] = 0;
            mDataMap["DB3CH6"] = 0;

            mDataMap["DB4CH1"] = 0;
            mDataMap["DB4CH2"] = 0;
            mDataMap["DB4CH3"] = 0;
            mDataMap["DB4CH4"] = 0;
            mDataMap["DB4CH5"] = 0;
            mDataMap["DB4CH6"] = 0;

            mDataMap["DB5CH1"] = 0;
            mDataMap["DB5CH2"] = 0;
            mDataMap["DB5CH3"] = 0;
            mDataMap["DB5CH4"] = 0;
            mDataMap["DB5CH5"] = 0;
            mDataMap["DB5CH6"] = 0;

            mDataMap["DB6CH1"] = 0;
            mDataMap["DB6CH2"] = 0;
            mDataMap["DB6CH3"] = 0;
            mDataMap["DB6CH4"] = 0;
            mDataMap["DB6CH5"] = 0;
            mDataMap["DB6CH6"] = 0;


            // Sensor C block, keys DC1 to DC6. These map to file rows 12 to 17.
            mDataMap["DC1CH1"] = 0;
            mDataMap["DC1CH2"] = 0;
            mDataMap["DC1CH3"] = 0;
            mDataMap["DC1CH4"] = 0;
            mDataMap["DC1CH5"] = 0;
            mDataMap["DC1CH6"] = 0;

            mDataMap["DC2CH1"] = 0;
            mDataMap["DC2CH2"] = 0;
            mDataMap["DC2CH3"] = 0;
            mDataMap["DC2CH4"] = 0;
            mDataMap["DC2CH5"] = 0;
            mDataMap["DC2CH6"] = 0;

            mDataMap["DC3CH1"] = 0;
            mDataMap["DC3CH2"] = 0;
            mDataMap["DC3CH3"] = 0;
            mDataMap["DC3CH4"] = 0;
            mDataMap["DC3CH5"] = 0;
            mDataMap["DC3CH6"] = 0;

            mDataMap["DC4CH1"] = 0;
            mDataMap["DC4CH2"] = 0;
            mDataMap["DC4CH3"] = 0;
            mDataMap["DC4CH4"] = 0;
            mDataMap["DC4CH5"] = 0;
            mDataMap["DC4CH6"] = 0;

            mDataMap["DC5CH1"] = 0;
            mDataMap["DC5CH2"] = 0;
            mDataMap["DC5CH3"] = 0;
            mDataMap["DC5CH4"] = 0;
            mDataMap["DC5CH5"] = 0;
            mDataMap["DC5CH6"] = 0;

            mDataMap["DC6CH1"] = 0;
            mDataMap["DC6CH2"] = 0;
            mDataMap["DC6CH3"] = 0;
            mDataMap["DC6CH4"] = 0;
            mDataMap["DC6CH5"] = 0;
            mDataMap["DC6CH6"] = 0;


            // Sensor D block, keys DD1 to DD6. These map to file rows 18 to 23.
            mDataMap["DD1CH1"] = 0;
            mDataMap["DD1CH2"] = 0;
            mDataMap["DD1CH3"] = 0;
            mDataMap["DD1CH4"] = 0;
            mDataMap["DD1CH5"] = 0;
            mDataMap["DD1CH6"] = 0;

            mDataMap["DD2CH1"] = 0;
            mDataMap["DD2CH2"] = 0;
            mDataMap["DD2CH3"] = 0;
            mDataMap["DD2CH4"] = 0;
            mDataMap["DD2CH5"] = 0;
            mDataMap["DD2CH6"] = 0;

            mDataMap["DD3CH1"] = 0;
            mDataMap["DD3CH2"] = 0;
            mDataMap["DD3CH3"] = 0;
            mDataMap["DD3CH4"] = 0;
            mDataMap["DD3CH5"] = 0;
            mDataMap["DD3CH6"] = 0;

            mDataMap["DD4CH1"] = 0;
            mDataMap["DD4CH2"] = 0;
            mDataMap["DD4CH3"] = 0;
            mDataMap["DD4CH4"] = 0;
            mDataMap["DD4CH5"] = 0;
            mDataMap["DD4CH6"] = 0;

            mDataMap["DD5CH1"] = 0;
            mDataMap["DD5CH2"] = 0;
            mDataMap["DD5CH3"] = 0;
            mDataMap["DD5CH4"] = 0;
            mDataMap["DD5CH5"] = 0;
            mDataMap["DD5CH6"] = 0;

            mDataMap["DD6CH1"] = 0;
            mDataMap["DD6CH2"] = 0;
            mDataMap["DD6CH3"] = 0;
            mDataMap["DD6CH4"] = 0;
            mDataMap["DD6CH5"] = 0;
            mDataMap["DD6CH6"] = 0;
        }

        /// <summary>
        /// Copies the 36 entries for the sensor named by CurrentBtnText into the grid properties.
        /// It does not change the row labels. A CurrentBtnText that is not one of the four exact
        /// strings matches no case and leaves the grid as it was.
        /// </summary>
        private void SetDataAfterRead()
        {
            // The match is exact and case-sensitive, so the selection text must never be
            // translated or reformatted.
            switch (CurrentBtnText)
            {
                case "Sensor A":
                    // Grid row n, column m takes key "DA" + n + "CH" + m. The other cases follow
                    // the same pattern with their own letter.
                    D1CH1Text = mDataMap["DA1CH1"];
                    D1CH2Text = mDataMap["DA1CH2"];
                    D1CH3Text = mDataMap["DA1CH3"];
                    D1CH4Text = mDataMap["DA1CH4"];
                    D1CH5Text = mDataMap["DA1CH5"];
                    D1CH6Text = mDataMap["DA1CH6"];

                    D2CH1Text = mDataMap["DA2CH1"];
                    D2CH2Text = mDataMap["DA2CH2"];
                    D2CH3Text = mDataMap["DA2CH3"];
                    D2CH4Text = mDataMap["DA2CH4"];
                    D2CH5Text = mDataMap["DA2CH5"];
                    D2CH6Text = mDataMap["DA2CH6"];

                    D3CH1Text = mDataMap["DA3CH1"];
                    D3CH2Text = mDataMap["DA3CH2"];
                    D3CH3Text = mDataMap["DA3CH3"];
                    D3CH4Text = mDataMap["DA3CH4"];
                    D3CH5Text = mDataMap["DA3CH5"];
                    D3CH6Text = mDataMap["DA3CH6"];

                    D4CH1Text = mDataMap["DA4CH1"];
                    D4CH2Text = mDataMap["DA4CH2"];
                    D4CH3Text = mDataMap["DA4CH3"];
                    D4CH4Text = mDataMap["DA4CH4"];
                    D4CH5Text = mDataMap["DA4CH5"];
                    D4CH6Text = mDataMap["DA4CH6"];

                    D5CH1Text = mDataMap["DA5CH1"];
                    D5CH2Text = mDataMap["DA5CH2"];
                    D5CH3Text = mDataMap["DA5CH3"];
                    D5CH4Text = mDataMap["DA5CH4"];
                    D5CH5Text = mDataMap["DA5CH5"];
                    D5CH6Text = mDataMap["DA5CH6"];

                    D6CH1Text = mDataMap["DA6CH1"];
                    D6CH2Text = mDataMap["DA6CH2"];
                    D6CH3Text = mDataMap["DA6CH3"];
                    D6CH4Text = mDataMap["DA6CH4"];
                    D6CH5Text = mDataMap["DA6CH5"];
                    D6CH6Text = mDataMap["DA6CH6"];
                    break;
                // Same copy for sensor B, from keys DB1CH1 to DB6CH6.
                case "Sensor B":
                    D1CH1Text = mDataMap["DB1CH1"];
                    D1CH2Text = mDataMap["DB1CH2"];
                    D1CH3Text = mDataMap["DB1CH3"];
                    D1CH4Text = mDataMap["DB1CH4"];
                    D1CH5Text = mDataMap["DB1CH5"];
                    D1CH6Text = mDataMap["DB1CH6"];

                    D2CH1Text = mDataMap["DB2CH1"];
                    D2CH2Text = mDataMap["DB2CH2"];
                    D2CH3Text = mDataMap["DB2CH3"];
                    D2CH4Text = mDataMap["DB2CH4"];
                    D2CH5Text = mDataMap["DB2CH5"];
                    D2CH6Text = mDataMap["DB2CH6"];

                    D3CH1Text = mDataMap["DB3CH1"];
                    D3CH2Text = mDataMap["DB3CH2"];
                    D3CH3Text = mDataMap["DB3CH3"];
                    D3CH4Text = mDataMap["DB3CH4"];
                    D3CH5Text = mDataMap["DB3CH5"];
                    D3CH6Text = mDataMap["DB3CH6"];

                    D4CH1Text = mDataMap["DB4CH1"];
                    D4CH2Text = mDataMap["DB4CH2"];
                    D4CH3Text = mDataMap["DB4CH3"];
                    D4CH4Text = mDataMap["DB4CH4"];
                    D4CH5Text = mDataMap["DB4CH5"];
                    D4CH6Text = mDataMap["DB4CH6"];

                    D5CH1Text = mDataMap["DB5CH1"];
                    D5CH2Text = mDataMap["DB5CH2"];
                    D5CH3Text = mDataMap["DB5CH3"];
                    D5CH4Text = mDataMap["DB5CH4"];
                    D5CH5Text = mDataMap["DB5CH5"];
                    D5CH6Text = mDataMap["DB5CH6"];

                    D6CH1Text = mDataMap["DB6CH1"];
                    D6CH2Text = mDataMap["DB6CH2"];
                    D6CH3Text = mDataMap["DB6CH3"];
                    D6CH4Text = mDataMap["DB6CH4"];
                    D6CH5Text = mDataMap["DB6CH5"];
                    D6CH6Text = mDataMap["DB6CH6"];
                    break;
                // Same copy for sensor C, from keys DC1CH1 to DC6CH6.
                case "Sensor C":
                    D1CH1Text = mDataMap["DC1CH1"];
                    D1CH2Text = mDataMap["DC1CH2"];
                    D1CH3Text = mDataMap["DC1CH3"];
                    D1CH4Text = mDataMap["DC1CH4"];
                    D1CH5Text = mDataMap["DC1CH5"];
                    D1CH6Text = mDataMap["DC1CH6"];

                    D2CH1Text = mDataMap["DC2CH1"];
                    D2CH2Text = mDataMap["DC2CH2"];
                    D2CH3Text = mDataMap["DC2CH3"];
                    D2CH4Text = mDataMap["DC2CH4"];
                    D2CH5Text = mDataMap["DC2CH5"];
                    D2CH6Text = mDataMap["DC2CH6"];

                    D3CH1Text = mDataMap["DC3CH1"];
                    D3CH2Text = mDataMap["DC3CH2"];
                    D3CH3Text = mDataMap["DC3CH3"];
                    D3CH4Text = mDataMap["DC3CH4"];
                    D3CH5Text = mDataMap["DC3CH5"];
                    D3CH6Text = mDataMap["DC3CH6"];

                    D4CH1Text = mDataMap["DC4CH1"];
                    D4CH2Text = mDataMap["DC4CH2"];
                    D4CH3Text = mDataMap["DC4CH3"];
                    D4CH4Text = mDataMap["DC4CH4"];
                    D4CH5Text = mDataMap["DC4CH5"];
                    D4CH6Text = mDataMap["DC4CH6"];

                    D5CH1Text = mDataMap["DC5CH1"];
                    D5CH2Text = mDataMap["DC5CH2"];
                    D5CH3Text = mDataMap["DC5CH3"];
                    D5CH4Text = mDataMap["DC5CH4"];
                    D5CH5Text = mDataMap["DC5CH5"];
                    D5CH6Text = mDataMap["DC5CH6"];

                    D6CH1Text = mDataMap["DC6CH1"];
                    D6CH2Text = mDataMap["DC6CH2"];
                    D6CH3Text = mDataMap["DC6CH3"];
                    D6CH4Text = mDataMap["DC6CH4"];
                    D6CH5Text = mDataMap["DC6CH5"];
                    D6CH6Text = mDataMap["DC6CH6"];
                    break;
                // Same copy for sensor D, from keys DD1CH1 to DD6CH6.
                case "Sensor D":
                    D1CH1Text = mDataMap["DD1CH1"];
                    D1CH2Text = mDataMap["DD1CH2"];
                    D1CH3Text = mDataMap["DD1CH3"];
                    D1CH4Text = mDataMap["DD1CH4"];
                    D1CH5Text = mDataMap["DD1CH5"];
                    D1CH6Text = mDataMap["DD1CH6"];

                    D2CH1Text = mDataMap["DD2CH1"];
                    D2CH2Text = mDataMap["DD2CH2"];
                    D2CH3Text = mDataMap["DD2CH3"];
                    D2CH4Text = mDataMap["DD2CH4"];
                    D2CH5Text = mDataMap["DD2CH5"];
                    D2CH6Text = mDataMap["DD2CH6"];

                    D3CH1Text = mDataMap["DD3CH1"];
                    D3CH2Text = mDataMap["DD3CH2"];
                    D3CH3Text = mDataMap["DD3CH3"];
                    D3CH4Text = mDataMap["DD3CH4"];
                    D3CH5Text = mDataMap["DD3CH5"];
                    D3CH6Text = mDataMap["DD3CH6"];

                    D4CH1Text = mDataMap["DD4CH1"];
                    D4CH2Text = mDataMap["DD4CH2"];
                    D4CH3Text = mDataMap["DD4CH3"];
                    D4CH4Text = mDataMap["DD4CH4"];
                    D4CH5Text = mDataMap["DD4CH5"];
                    D4CH6Text = mDataMap["DD4CH6"];

                    D5CH1Text = mDataMap["DD5CH1"];
                    D5CH2Text = mDataMap["DD5CH2"];
                    D5CH3Text = mDataMap["DD5CH3"];
                    D5CH4Text = mDataMap["DD5CH4"];
                    D5CH5Text = mDataMap["DD5CH5"];
                    D5CH6Text = mDataMap["DD5CH6"];

                    D6CH1Text = mDataMap["DD6CH1"];
                    D6CH2Text = mDataMap["DD6CH2"];
                    D6CH3Text = mDataMap["DD6CH3"];
                    D6CH4Text = mDataMap["DD6CH4"];
                    D6CH5Text = mDataMap["DD6CH5"];
                    D6CH6Text = mDataMap["DD6CH6"];
                    break;
                default: break;
            }

        }

        /// <summary>
        /// Stores the grid properties into the selected sensor's 36 keys, the reverse of
        /// SetDataAfterRead. Export and SaveData call it before building their output, so the
        /// latest edits to the selected sensor are written. The other three sensors are not touched
        /// here.
        /// </summary>
        private void SetDataBeforeWrite()
        {
            // An unknown selection text writes nothing, so the grid's values would not reach the
            // dictionary.
            switch (CurrentBtnText)
            {
                case "Sensor A":
                    // Grid row n, column m goes to key "DA" + n + "CH" + m.
                    mDataMap["DA1CH1"] = D1CH1Text;
                    mDataMap["DA1CH2"] = D1CH2Text;
                    mDataMap["DA1CH3"] = D1CH3Text;
                    mDataMap["DA1CH4"] = D1CH4Text;
                    mDataMap["DA1CH5"] = D1CH5Text;
                    mDataMap["DA1CH6"] = D1CH6Text;

                    mDataMap["DA2CH1"] = D2CH1Text;
                    mDataMap["DA2CH2"] = D2CH2Text;
                    mDataMap["DA2CH3"] = D2CH3Text;
                    mDataMap["DA2CH4"] = D2CH4Text;
                    mDataMap["DA2CH5"] = D2CH5Text;
                    mDataMap["DA2CH6"] = D2CH6Text;

                    mDataMap["DA3CH1"] = D3CH1Text;
                    mDataMap["DA3CH2"] = D3CH2Text;
                    mDataMap["DA3CH3"] = D3CH3Text;
                    mDataMap["DA3CH4"] = D3CH4Text;
                    mDataMap["DA3CH5"] = D3CH5Text;
                    mDataMap["DA3CH6"] = D3CH6Text;

                    mDataMap["DA4CH1"] = D4CH1Text;
                    mDataMap["DA4CH2"] = D4CH2Text;
                    mDataMap["DA4CH3"] = D4CH3Text;
                    mDataMap["DA4CH4"] = D4CH4Text;
                    mDataMap["DA4CH5"] = D4CH5Text;
                    mDataMap["DA4CH6"] = D4CH6Text;

                    mDataMap["DA5CH1"] = D5CH1Text;
                    mDataMap["DA5CH2"] = D5CH2Text;
                    mDataMap["DA5CH3"] = D5CH3Text;
                    mDataMap["DA5CH4"] = D5CH4Text;
                    mDataMap["DA5CH5"] = D5CH5Text;
                    mDataMap["DA5CH6"] = D5CH6Text;

                    mDataMap["DA6CH1"] = D6CH1Text;
                    mDataMap["DA6CH2"] = D6CH2Text;
                    mDataMap["DA6CH3"] = D6CH3Text;
                    mDataMap["DA6CH4"] = D6CH4Text;
                    mDataMap["DA6CH5"] = D6CH5Text;
                    mDataMap["DA6CH6"] = D6CH6Text;
                    break;
                // Sensor B case, writing keys DB1CH1 to DB6CH6.
                case "Sensor B":
                    mDataMap["DB1CH1"] = D1CH1Text;
                    mDataMap["DB1CH2"] = D1CH2Text;
                    mDataMap["DB1CH3"] = D1CH3Text;
                    mDataMap["DB1CH4"] = D1CH4Text;
                    mDataMap["DB1CH5"] = D1CH5Text;
                    mDataMap["DB1CH6"] = D1CH6Text;

                    mDataMap["DB2CH1"] = D2CH1Text;
                    mDataMap["DB2CH2"] = D2CH2Text;
                    mDataMap["DB2CH3"] = D2CH3Text;
                    mDataMap["DB2CH4"] = D2CH4Text;
                    mDataMap["DB2CH5"] = D2CH5Text;
                    mDataMap["DB2CH6"] = D2CH6Text;

                    mDataMap["DB3CH1"] = D3CH1Text;
                    mDataMap["DB3CH2"] = D3CH2Text;
                    mDataMap["DB3CH3"] = D3CH3Text;
                    mDataMap["DB3CH4"] = D3CH4Text;
                    mDataMap["DB3CH5"] = D3CH5Text;
                    mDataMap["DB3CH6"] = D3CH6Text;

                    mDataMap["DB4CH1"] = D4CH1Text;
                    mDataMap["DB4CH2"] = D4CH2Text;
                    mDataMap["DB4CH3"] = D4CH3Text;
                    mDataMap["DB4CH4"] = D4CH4Text;
                    mDataMap["DB4CH5"] = D4CH5Text;
                    mDataMap["DB4CH6"] = D4CH6Text;

                    mDataMap["DB5CH1"] = D5CH1Text;
                    mDataMap["DB5CH2"] = D5CH2Text;
                    mDataMap["DB5CH3"] = D5CH3Text;
                    mDataMap["DB5CH4"] = D5CH4Text;
                    mDataMap["DB5CH5"] = D5CH5Text;
                    mDataMap["DB5CH6"] = D5CH6Text;

                    mDataMap["DB6CH1"] = D6CH1Text;
                    mDataMap["DB6CH2"] = D6CH2Text;
                    mDataMap["DB6CH3"] = D6CH3Text;
                    mDataMap["DB6CH4"] = D6CH4Text;
                    mDataMap["DB6CH5"] = D6CH5Text;
                    mDataMap["DB6CH6"] = D6CH6Text;
                    break;
                // Sensor C case, writing keys DC1CH1 to DC6CH6.
                case "Sensor C":
                    mDataMap["DC1CH1"] = D1CH1Text;
                    mDataMap["DC1CH2"] = D1CH2Text;
                    mDataMap["DC1CH3"] = D1CH3Text;
                    mDataMap["DC1CH4"] = D1CH4Text;
                    mDataMap["DC1CH5"] = D1CH5Text;
                    mDataMap["DC1CH6"] = D1CH6Text;

                    mDataMap["DC2CH1"] = D2CH1Text;
                    mDataMap["DC2CH2"] = D2CH2Text;
                    mDataMap["DC2CH3"] = D2CH3Text;
                    mDataMap["DC2CH4"] = D2CH4Text;
                    mDataMap["DC2CH5"] = D2CH5Text;
                    mDataMap["DC2CH6"] = D2CH6Text;

                    mDataMap["DC3CH1"] = D3CH1Text;
                    mDataMap["DC3CH2"] = D3CH2Text;
                    mDataMap["DC3CH3"] = D3CH3Text;
                    mDataMap["DC3CH4"] = D3CH4Text;
                    mDataMap["DC3CH5"] = D3CH5Text;
                    mDataMap["DC3CH6"] = D3CH6Text;

                    mDataMap["DC4CH1"] = D4CH1Text;
                    mDataMap["DC4CH2"] = D4CH2Text;
                    mDataMap["DC4CH3"] = D4CH3Text;
                    mDataMap["DC4CH4"] = D4CH4Text;
                    mDataMap["DC4CH5"] = D4CH5Text;
                    mDataMap["DC4CH6"] = D4CH6Text;

                    mDataMap["DC5CH1"] = D5CH1Text;
                    mDataMap["DC5CH2"] = D5CH2Text;
                    mDataMap["DC5CH3"] = D5CH3Text;
                    mDataMap["DC5CH4"] = D5CH4Text;
                    mDataMap["DC5CH5"] = D5CH5Text;
                    mDataMap["DC5CH6"] = D5CH6Text;

                    mDataMap["DC6CH1"] = D6CH1Text;
                    mDataMap["DC6CH2"] = D6CH2Text;
                    mDataMap["DC6CH3"] = D6CH3Text;
                    mDataMap["DC6CH4"] = D6CH4Text;
                    mDataMap["DC6CH5"] = D6CH5Text;
                    mDataMap["DC6CH6"] = D6CH6Text;
                    break;
                // Sensor D case, writing keys DD1CH1 to DD6CH6.
                case "Sensor D":
                    mDataMap["DD1CH1"] = D1CH1Text;
                    mDataMap["DD1CH2"] = D1CH2Text;
                    mDataMap["DD1CH3"] = D1CH3Text;
                    mDataMap["DD1CH4"] = D1CH4Text;
                    mDataMap["DD1CH5"] = D1CH5Text;
                    mDataMap["DD1CH6"] = D1CH6Text;

                    mDataMap["DD2CH1"] = D2CH1Text;
                    mDataMap["DD2CH2"] = D2CH2Text;
                    mDataMap["DD2CH3"] = D2CH3Text;
                    mDataMap["DD2CH4"] = D2CH4Text;
                    mDataMap["DD2CH5"] = D2CH5Text;
                    mDataMap["DD2CH6"] = D2CH6Text;

                    mDataMap["DD3CH1"] = D3CH1Text;
                    mDataMap["DD3CH2"] = D3CH2Text;
                    mDataMap["DD3CH3"] = D3CH3Text;
                    mDataMap["DD3CH4"] = D3CH4Text;
                    mDataMap["DD3CH5"] = D3CH5Text;
                    mDataMap["DD3CH6"] = D3CH6Text;

                    mDataMap["DD4CH1"] = D4CH1Text;
                    mDataMap["DD4CH2"] = D4CH2Text;
                    mDataMap["DD4CH3"] = D4CH3Text;
                    mDataMap["DD4CH4"] = D4CH4Text;
                    mDataMap["DD4CH5"] = D4CH5Text;
                    mDataMap["DD4CH6"] = D4CH6Text;

                    mDataMap["DD5CH1"] = D5CH1Text;
                    mDataMap["DD5CH2"] = D5CH2Text;
                    mDataMap["DD5CH3"] = D5CH3Text;
                    mDataMap["DD5CH4"] = D5CH4Text;
                    mDataMap["DD5CH5"] = D5CH5Text;
                    mDataMap["DD5CH6"] = D5CH6Text;

                    mDataMap["DD6CH1"] = D6CH1Text;
                    mDataMap["DD6CH2"] = D6CH2Text;
                    mDataMap["DD6CH3"] = D6CH3Text;
                    mDataMap["DD6CH4"] = D6CH4Text;
                    mDataMap["DD6CH5"] = D6CH5Text;
                    mDataMap["DD6CH6"] = D6CH6Text;
                    break;
                default: break;
            }

        }

        /// <summary>
        /// Flips only the pending flag and the button text. Nothing is written, and the committed
        /// flag stays the same until SaveData. Two clicks bring it back to where it started, which
        /// SaveData then treats as no change.
        /// </summary>
        private void EnableBtnClick(object o)
        {
            // SaveData compares this pending value with the committed one, so only the net result
            // of the toggles matters.
            mEnableDecouplingSetting6CH = !mEnableDecouplingSetting6CH;

            if (mEnableDecouplingSetting6CH)
            {
                if (MainWindow.G_LANGUAGE == sriModernUI.SYSTEM_LANGUAGE.CN)
                    EnableBtnText = "禁用解耦";
                else
                    EnableBtnText = "Disable Decoupling";
            }
            else
            {
                if (MainWindow.G_LANGUAGE == sriModernUI.SYSTEM_LANGUAGE.CN)
                    EnableBtnText = "使能解耦";
                else
                    EnableBtnText = "Enable Decoupling";
            }
        }

        /// <summary>
        /// Commits the screen. It stores the visible grid, writes all 144 coefficients to the
        /// Config CSV, then commits the enable flag. It returns false when the CSV cannot be
        /// written, or when the enable state changed while real-time upload is running. In the
        /// latter case the CSV has already been written, so
        /// only the flag change is refused, and the pending flag stays set for the next attempt.
        /// </summary>
        public bool SaveData()
        {
            // Must come before the CSV is built, or the file would miss the selected sensor's
            // edits.
            SetDataBeforeWrite();

            // Same base-folder path that InitData reads, so the next construction loads what is
            // written here.
            string filePath = AppDomain.CurrentDomain.BaseDirectory + "Config\\DecouplingSetting6CH.csv";
            var stf_csvContent = new StringBuilder();
            // Uses the same 24-row, comma-separated layout as export, with a blank line after each
            // six-row block.
            for (int i = 0; i < 24; i++)
            {
                if ((i >= 0) && (i < 6))
                {
                    for (int j = 0; j < 6; j++)
                    {
                        // Row i of sensor A writes keys "DA" + (i + 1) + "CH1" to "CH6". For
                        // example, i = 0 starts with "DA1CH1".
                        stf_csvContent.Append(mDataMap["DA" + (i + 1) + "CH" + (j + 1)].ToString(CultureInfo.InvariantCulture));
                        if (j < 5) { stf_csvContent.Append(","); }
                    }
                    stf_csvContent.AppendLine();
                    if (i == 5)
                    {
                        stf_csvContent.AppendLine();
                    }
                }
                else if ((i >= 6) && (i < 12))
                {
                    for (int j = 0; j < 6; j++)
                    {
                        // Subtracting 6 turns file rows 6 to 11 into keys DB1 to DB6.
                        stf_csvContent.Append(mDataMap["DB" + (i - 6 + 1) + "CH" + (j + 1)].ToString(CultureInfo.InvariantCulture));
                        if (j < 5) { stf_csvContent.Append(","); }
                    }
                    stf_csvContent.AppendLine();
                    if (i == 11)
                    {
                        stf_csvContent.AppendLine();
                    }
                }
                else if ((i >= 12) && (i < 18))
                {
                    for (int j = 0; j < 6; j++)
                    {
                        // Subtracting 12 turns file rows 12 to 17 into keys DC1 to DC6.
                        stf_csvContent.Append(mDataMap["DC" + (i - 12 + 1) + "CH" + (j + 1)].ToString(CultureInfo.InvariantCulture));
                        if (j < 5) { stf_csvContent.Append(","); }
                    }
                    stf_csvContent.AppendLine();
                    if (i == 17)
                    {
                        stf_csvContent.AppendLine();
                    }
                }
                else if ((i >= 18) && (i < 24))
                {
                    for (int j = 0; j < 6; j++)
                    {
                        // Subtracting 18 turns file rows 18 to 23 into keys DD1 to DD6.
                        stf_csvContent.Append(mDataMap["DD" + (i - 18 + 1) + "CH" + (j + 1)].ToString(CultureInfo.InvariantCulture));
                        if (j < 5) { stf_csvContent.Append(","); }
                    }
                    stf_csvContent.AppendLine();
                    if (i == 23)
                    {
                        stf_csvContent.AppendLine();
                    }
                }
            }
            // A write failure is reported and the save stops before the enable flag, returning
            // false.
            try
            {
                File.WriteAllText(filePath, stf_csvContent.ToString());
            }
            catch (Exception)
            {
                new MessageBoxDialog("Error", "Save failed, the coefficient file could not be written").ShowDialog();
                return false;
            }

            // No change in enable state. For example, committed false and pending false give an
            // update flag of false, the INI is rewritten with false, and the method returns true.
            // This path never checks real-time upload.
            if (G_EnableDecouplingSetting6CH == mEnableDecouplingSetting6CH)
            {
                G_UpdateDecouplingSetting6CH = false;
            }
            else
            {
                // A changed flag is refused while RDPageViewModel reports real-time upload. The
                // dialog is shown modally. Returning here, before the INI write, leaves the INI,
                // the committed flag and the update flag at their old values.
                if (RDPageViewModel.mIsRealTime)
                {
                    new MessageBoxDialog("Error", "Enable failed, please stop real-time upload first").ShowDialog();
                    return false;
                }
                // Marks that the committed state changes at this save. For example, committed
                // false, pending true and no upload give an update flag of true, the INI gets
                // true, the committed flag becomes true, and the method returns true.
                G_UpdateDecouplingSetting6CH = true;
            }
            // The INI is written on every save that gets this far, even when the value has not
            // changed.
            mIniParserHelper.WriteBool("Config", "Enable6CH", mEnableDecouplingSetting6CH);
            // Commits last, so the committed flag changes only after both the CSV and the INI
            // writes have run.
            G_EnableDecouplingSetting6CH = mEnableDecouplingSetting6CH;

            return true;
        }

        /// <summary>
        /// Advances the selection A, B, C, D and back to A. Each case first stores the grid into
        /// the outgoing sensor's keys, then changes the selection text and row labels, then loads
        /// the incoming sensor's keys. Storing must come before loading, because both use the same
        /// 36 properties; reversing the order would lose the outgoing sensor's edits.
        /// </summary>
        private void CurrentBtnClick(object o)
        {
            switch (CurrentBtnText)
            {
                case "Sensor A":
                    // Stores sensor A's visible values before the grid is overwritten with sensor
                    // B.
                    mDataMap["DA1CH1"] = D1CH1Text;
                    mDataMap["DA1CH2"] = D1CH2Text;
                    mDataMap["DA1CH3"] = D1CH3Text;
                    mDataMap["DA1CH4"] = D1CH4Text;
                    mDataMap["DA1CH5"] = D1CH5Text;
                    mDataMap["DA1CH6"] = D1CH6Text;

                    mDataMap["DA2CH1"] = D2CH1Text;
                    mDataMap["DA2CH2"] = D2CH2Text;
                    mDataMap["DA2CH3"] = D2CH3Text;
                    mDataMap["DA2CH4"] = D2CH4Text;
                    mDataMap["DA2CH5"] = D2CH5Text;
                    mDataMap["DA2CH6"] = D2CH6Text;

                    mDataMap["DA3CH1"] = D3CH1Text;
                    mDataMap["DA3CH2"] = D3CH2Text;
                    mDataMap["DA3CH3"] = D3CH3Text;
                    mDataMap["DA3CH4"] = D3CH4Text;
                    mDataMap["DA3CH5"] = D3CH5Text;
                    mDataMap["DA3CH6"] = D3CH6Text;

                    mDataMap["DA4CH1"] = D4CH1Text;
                    mDataMap["DA4CH2"] = D4CH2Text;
                    mDataMap["DA4CH3"] = D4CH3Text;
                    mDataMap["DA4CH4"] = D4CH4Text;
                    mDataMap["DA4CH5"] = D4CH5Text;
                    mDataMap["DA4CH6"] = D4CH6Text;

                    mDataMap["DA5CH1"] = D5CH1Text;
                    mDataMap["DA5CH2"] = D5CH2Text;
                    mDataMap["DA5CH3"] = D5CH3Text;
                    mDataMap["DA5CH4"] = D5CH4Text;
                    mDataMap["DA5CH5"] = D5CH5Text;
                    mDataMap["DA5CH6"] = D5CH6Text;

                    mDataMap["DA6CH1"] = D6CH1Text;
                    mDataMap["DA6CH2"] = D6CH2Text;
                    mDataMap["DA6CH3"] = D6CH3Text;
                    mDataMap["DA6CH4"] = D6CH4Text;
                    mDataMap["DA6CH5"] = D6CH5Text;
                    mDataMap["DA6CH6"] = D6CH6Text;


                    // The new selection text must be one of the four exact strings that every
                    // switch in this class matches.
                    CurrentBtnText = "Sensor B";

                    // Row labels follow the selection, so the grid shows which sensor's rows are
                    // being edited.
                    D1Text = "DB1";
                    D2Text = "DB2";
                    D3Text = "DB3";
                    D4Text = "DB4";
                    D5Text = "DB5";
                    D6Text = "DB6";

                    // Loads sensor B into the grid. Each setter raises PropertyChanged only for
                    // cells whose value differs from sensor A's.
                    D1CH1Text = mDataMap["DB1CH1"];
                    D1CH2Text = mDataMap["DB1CH2"];
                    D1CH3Text = mDataMap["DB1CH3"];
                    D1CH4Text = mDataMap["DB1CH4"];
                    D1CH5Text = mDataMap["DB1CH5"];
                    D1CH6Text = mDataMap["DB1CH6"];

                    D2CH1Text = mDataMap["DB2CH1"];
                    D2CH2Text = mDataMap["DB2CH2"];
                    D2CH3Text = mDataMap["DB2CH3"];
                    D2CH4Text = mDataMap["DB2CH4"];
                    D2CH5Text = mDataMap["DB2CH5"];
                    D2CH6Text = mDataMap["DB2CH6"];

                    D3CH1Text = mDataMap["DB3CH1"];
                    D3CH2Text = mDataMap["DB3CH2"];
                    D3CH3Text = mDataMap["DB3CH3"];
                    D3CH4Text = mDataMap["DB3CH4"];
                    D3CH5Text = mDataMap["DB3CH5"];
                    D3CH6Text = mDataMap["DB3CH6"];

                    D4CH1Text = mDataMap["DB4CH1"];
                    D4CH2Text = mDataMap["DB4CH2"];
                    D4CH3Text = mDataMap["DB4CH3"];
                    D4CH4Text = mDataMap["DB4CH4"];
                    D4CH5Text = mDataMap["DB4CH5"];
                    D4CH6Text = mDataMap["DB4CH6"];

                    D5CH1Text = mDataMap["DB5CH1"];
                    D5CH2Text = mDataMap["DB5CH2"];
                    D5CH3Text = mDataMap["DB5CH3"];
                    D5CH4Text = mDataMap["DB5CH4"];
                    D5CH5Text = mDataMap["DB5CH5"];
                    D5CH6Text = mDataMap["DB5CH6"];

                    D6CH1Text = mDataMap["DB6CH1"];
                    D6CH2Text = mDataMap["DB6CH2"];
                    D6CH3Text = mDataMap["DB6CH3"];
                    D6CH4Text = mDataMap["DB6CH4"];
                    D6CH5Text = mDataMap["DB6CH5"];
                    D6CH6Text = mDataMap["DB6CH6"];
                    break;
                // Sensor B leaving: stores its keys, then moves on to C.
                case "Sensor B":
                    mDataMap["DB1CH1"] = D1CH1Text;
                    mDataMap["DB1CH2"] = D1CH2Text;
                    mDataMap["DB1CH3"] = D1CH3Text;
                    mDataMap["DB1CH4"] = D1CH4Text;
                    mDataMap["DB1CH5"] = D1CH5Text;
                    mDataMap["DB1CH6"] = D1CH6Text;

                    mDataMap["DB2CH1"] = D2CH1Text;
                    mDataMap["DB2CH2"] = D2CH2Text;
                    mDataMap["DB2CH3"] = D2CH3Text;
                    mDataMap["DB2CH4"] = D2CH4Text;
                    mDataMap["DB2CH5"] = D2CH5Text;
                    mDataMap["DB2CH6"] = D2CH6Text;

                    mDataMap["DB3CH1"] = D3CH1Text;
                    mDataMap["DB3CH2"] = D3CH2Text;
                    mDataMap["DB3CH3"] = D3CH3Text;
                    mDataMap["DB3CH4"] = D3CH4Text;
                    mDataMap["DB3CH5"] = D3CH5Text;
                    mDataMap["DB3CH6"] = D3CH6Text;

                    mDataMap["DB4CH1"] = D4CH1Text;
                    mDataMap["DB4CH2"] = D4CH2Text;
                    mDataMap["DB4CH3"] = D4CH3Text;
                    mDataMap["DB4CH4"] = D4CH4Text;
                    mDataMap["DB4CH5"] = D4CH5Text;
                    mDataMap["DB4CH6"] = D4CH6Text;

                    mDataMap["DB5CH1"] = D5CH1Text;
                    mDataMap["DB5CH2"] = D5CH2Text;
                    mDataMap["DB5CH3"] = D5CH3Text;
                    mDataMap["DB5CH4"] = D5CH4Text;
                    mDataMap["DB5CH5"] = D5CH5Text;
                    mDataMap["DB5CH6"] = D5CH6Text;

                    mDataMap["DB6CH1"] = D6CH1Text;
                    mDataMap["DB6CH2"] = D6CH2Text;
                    mDataMap["DB6CH3"] = D6CH3Text;
                    mDataMap["DB6CH4"] = D6CH4Text;
                    mDataMap["DB6CH5"] = D6CH5Text;
                    mDataMap["DB6CH6"] = D6CH6Text;

                    // Switches the selection to sensor C.
                    CurrentBtnText = "Sensor C";

                    D1Text = "DC1";
                    D2Text = "DC2";
                    D3Text = "DC3";
                    D4Text = "DC4";
                    D5Text = "DC5";
                    D6Text = "DC6";

                    // Loads sensor C from keys DC1CH1 to DC6CH6.
                    D1CH1Text = mDataMap["DC1CH1"];
                    D1CH2Text = mDataMap["DC1CH2"];
                    D1CH3Text = mDataMap["DC1CH3"];
                    D1CH4Text = mDataMap["DC1CH4"];
                    D1CH5Text = mDataMap["DC1CH5"];
                    D1CH6Text = mDataMap["DC1CH6"];

                    D2CH1Text = mDataMap["DC2CH1"];
                    D2CH2Text = mDataMap["DC2CH2"];
                    D2CH3Text = mDataMap["DC2CH3"];
                    D2CH4Text = mDataMap["DC2CH4"];
                    D2CH5Text = mDataMap["DC2CH5"];
                    D2CH6Text = mDataMap["DC2CH6"];

                    D3CH1Text = mDataMap["DC3CH1"];
                    D3CH2Text = mDataMap["DC3CH2"];
                    D3CH3Text = mDataMap["DC3CH3"];
                    D3CH4Text = mDataMap["DC3CH4"];
                    D3CH5Text = mDataMap["DC3CH5"];
                    D3CH6Text = mDataMap["DC3CH6"];

                    D4CH1Text = mDataMap["DC4CH1"];
                    D4CH2Text = mDataMap["DC4CH2"];
                    D4CH3Text = mDataMap["DC4CH3"];
                    D4CH4Text = mDataMap["DC4CH4"];
                    D4CH5Text = mDataMap["DC4CH5"];
                    D4CH6Text = mDataMap["DC4CH6"];

                    D5CH1Text = mDataMap["DC5CH1"];
                    D5CH2Text = mDataMap["DC5CH2"];
                    D5CH3Text = mDataMap["DC5CH3"];
                    D5CH4Text = mDataMap["DC5CH4"];
                    D5CH5Text = mDataMap["DC5CH5"];
                    D5CH6Text = mDataMap["DC5CH6"];

                    D6CH1Text = mDataMap["DC6CH1"];
                    D6CH2Text = mDataMap["DC6CH2"];
                    D6CH3Text = mDataMap["DC6CH3"];
                    D6CH4Text = mDataMap["DC6CH4"];
                    D6CH5Text = mDataMap["DC6CH5"];
                    D6CH6Text = mDataMap["DC6CH6"];
                    break;
                // Sensor C leaving: stores its keys, then moves on to D.
                case "Sensor C":
                    mDataMap["DC1CH1"] = D1CH1Text;
                    mDataMap["DC1CH2"] = D1CH2Text;
                    mDataMap["DC1CH3"] = D1CH3Text;
                    mDataMap["DC1CH4"] = D1CH4Text;
                    mDataMap["DC1CH5"] = D1CH5Text;
                    mDataMap["DC1CH6"] = D1CH6Text;

                    mDataMap["DC2CH1"] = D2CH1Text;
                    mDataMap["DC2CH2"] = D2CH2Text;
                    mDataMap["DC2CH3"] = D2CH3Text;
                    mDataMap["DC2CH4"] = D2CH4Text;
                    mDataMap["DC2CH5"] = D2CH5Text;
                    mDataMap["DC2CH6"] = D2CH6Text;

                    mDataMap["DC3CH1"] = D3CH1Text;
                    mDataMap["DC3CH2"] = D3CH2Text;
                    mDataMap["DC3CH3"] = D3CH3Text;
                    mDataMap["DC3CH4"] = D3CH4Text;
                    mDataMap["DC3CH5"] = D3CH5Text;
                    mDataMap["DC3CH6"] = D3CH6Text;

                    mDataMap["DC4CH1"] = D4CH1Text;
                    mDataMap["DC4CH2"] = D4CH2Text;
                    mDataMap["DC4CH3"] = D4CH3Text;
                    mDataMap["DC4CH4"] = D4CH4Text;
                    mDataMap["DC4CH5"] = D4CH5Text;
                    mDataMap["DC4CH6"] = D4CH6Text;

                    mDataMap["DC5CH1"] = D5CH1Text;
                    mDataMap["DC5CH2"] = D5CH2Text;
                    mDataMap["DC5CH3"] = D5CH3Text;
                    mDataMap["DC5CH4"] = D5CH4Text;
                    mDataMap["DC5CH5"] = D5CH5Text;
                    mDataMap["DC5CH6"] = D5CH6Text;

                    mDataMap["DC6CH1"] = D6CH1Text;
                    mDataMap["DC6CH2"] = D6CH2Text;
                    mDataMap["DC6CH3"] = D6CH3Text;
                    mDataMap["DC6CH4"] = D6CH4Text;
                    mDataMap["DC6CH5"] = D6CH5Text;
                    mDataMap["DC6CH6"] = D6CH6Text;

                    // Switches the selection to sensor D.
                    CurrentBtnText = "Sensor D";

                    D1Text = "DD1";
                    D2Text = "DD2";
                    D3Text = "DD3";
                    D4Text = "DD4";
                    D5Text = "DD5";
                    D6Text = "DD6";

                    // Loads sensor D from keys DD1CH1 to DD6CH6.
                    D1CH1Text = mDataMap["DD1CH1"];
                    D1CH2Text = mDataMap["DD1CH2"];
                    D1CH3Text = mDataMap["DD1CH3"];
                    D1CH4Text = mDataMap["DD1CH4"];
                    D1CH5Text = mDataMap["DD1CH5"];
                    D1CH6Text = mDataMap["DD1CH6"];

                    D2CH1Text = mDataMap["DD2CH1"];
                    D2CH2Text = mDataMap["DD2CH2"];
                    D2CH3Text = mDataMap["DD2CH3"];
                    D2CH4Text = mDataMap["DD2CH4"];
                    D2CH5Text = mDataMap["DD2CH5"];
                    D2CH6Text = mDataMap["DD2CH6"];

                    D3CH1Text = mDataMap["DD3CH1"];
                    D3CH2Text = mDataMap["DD3CH2"];
                    D3CH3Text = mDataMap["DD3CH3"];
                    D3CH4Text = mDataMap["DD3CH4"];
                    D3CH5Text = mDataMap["DD3CH5"];
                    D3CH6Text = mDataMap["DD3CH6"];

                    D4CH1Text = mDataMap["DD4CH1"];
                    D4CH2Text = mDataMap["DD4CH2"];
                    D4CH3Text = mDataMap["DD4CH3"];
                    D4CH4Text = mDataMap["DD4CH4"];
                    D4CH5Text = mDataMap["DD4CH5"];
                    D4CH6Text = mDataMap["DD4CH6"];

                    D5CH1Text = mDataMap["DD5CH1"];
                    D5CH2Text = mDataMap["DD5CH2"];
                    D5CH3Text = mDataMap["DD5CH3"];
                    D5CH4Text = mDataMap["DD5CH4"];
                    D5CH5Text = mDataMap["DD5CH5"];
                    D5CH6Text = mDataMap["DD5CH6"];

                    D6CH1Text = mDataMap["DD6CH1"];
                    D6CH2Text = mDataMap["DD6CH2"];
                    D6CH3Text = mDataMap["DD6CH3"];
                    D6CH4Text = mDataMap["DD6CH4"];
                    D6CH5Text = mDataMap["DD6CH5"];
                    D6CH6Text = mDataMap["DD6CH6"];
                    break;
                // Sensor D leaving: stores its keys and wraps back to A, which closes the cycle.
                case "Sensor D":
                    mDataMap["DD1CH1"] = D1CH1Text;
                    mDataMap["DD1CH2"] = D1CH2Text;
                    mDataMap["DD1CH3"] = D1CH3Text;
                    mDataMap["DD1CH4"] = D1CH4Text;
                    mDataMap["DD1CH5"] = D1CH5Text;
                    mDataMap["DD1CH6"] = D1CH6Text;

                    mDataMap["DD2CH1"] = D2CH1Text;
                    mDataMap["DD2CH2"] = D2CH2Text;
                    mDataMap["DD2CH3"] = D2CH3Text;
                    mDataMap["DD2CH4"] = D2CH4Text;
                    mDataMap["DD2CH5"] = D2CH5Text;
                    mDataMap["DD2CH6"] = D2CH6Text;

                    mDataMap["DD3CH1"] = D3CH1Text;
                    mDataMap["DD3CH2"] = D3CH2Text;
                    mDataMap["DD3CH3"] = D3CH3Text;
                    mDataMap["DD3CH4"] = D3CH4Text;
                    mDataMap["DD3CH5"] = D3CH5Text;
                    mDataMap["DD3CH6"] = D3CH6Text;

                    mDataMap["DD4CH1"] = D4CH1Text;
                    mDataMap["DD4CH2"] = D4CH2Text;
                    mDataMap["DD4CH3"] = D4CH3Text;
                    mDataMap["DD4CH4"] = D4CH4Text;
                    mDataMap["DD4CH5"] = D4CH5Text;
                    mDataMap["DD4CH6"] = D4CH6Text;

                    mDataMap["DD5CH1"] = D5CH1Text;
                    mDataMap["DD5CH2"] = D5CH2Text;
                    mDataMap["DD5CH3"] = D5CH3Text;
                    mDataMap["DD5CH4"] = D5CH4Text;
                    mDataMap["DD5CH5"] = D5CH5Text;
                    mDataMap["DD5CH6"] = D5CH6Text;

                    mDataMap["DD6CH1"] = D6CH1Text;
                    mDataMap["DD6CH2"] = D6CH2Text;
                    mDataMap["DD6CH3"] = D6CH3Text;
                    mDataMap["DD6CH4"] = D6CH4Text;
                    mDataMap["DD6CH5"] = D6CH5Text;
                    mDataMap["DD6CH6"] = D6CH6Text;

                    // Wraps the selection back to sensor A.
                    CurrentBtnText = "Sensor A";

                    D1Text = "DA1";
                    D2Text = "DA2";
                    D3Text = "DA3";
                    D4Text = "DA4";
                    D5Text = "DA5";
                    D6Text = "DA6";

                    // Loads sensor A from keys DA1CH1 to DA6CH6.
                    D1CH1Text = mDataMap["DA1CH1"];
                    D1CH2Text = mDataMap["DA1CH2"];
                    D1CH3Text = mDataMap["DA1CH3"];
                    D1CH4Text = mDataMap["DA1CH4"];
                    D1CH5Text = mDataMap["DA1CH5"];
                    D1CH6Text = mDataMap["DA1CH6"];

                    D2CH1Text = mDataMap["DA2CH1"];
                    D2CH2Text = mDataMap["DA2CH2"];
                    D2CH3Text = mDataMap["DA2CH3"];
                    D2CH4Text = mDataMap["DA2CH4"];
                    D2CH5Text = mDataMap["DA2CH5"];
                    D2CH6Text = mDataMap["DA2CH6"];

                    D3CH1Text = mDataMap["DA3CH1"];
                    D3CH2Text = mDataMap["DA3CH2"];
                    D3CH3Text = mDataMap["DA3CH3"];
                    D3CH4Text = mDataMap["DA3CH4"];
                    D3CH5Text = mDataMap["DA3CH5"];
                    D3CH6Text = mDataMap["DA3CH6"];

                    D4CH1Text = mDataMap["DA4CH1"];
                    D4CH2Text = mDataMap["DA4CH2"];
                    D4CH3Text = mDataMap["DA4CH3"];
                    D4CH4Text = mDataMap["DA4CH4"];
                    D4CH5Text = mDataMap["DA4CH5"];
                    D4CH6Text = mDataMap["DA4CH6"];

                    D5CH1Text = mDataMap["DA5CH1"];
                    D5CH2Text = mDataMap["DA5CH2"];
                    D5CH3Text = mDataMap["DA5CH3"];
                    D5CH4Text = mDataMap["DA5CH4"];
                    D5CH5Text = mDataMap["DA5CH5"];
                    D5CH6Text = mDataMap["DA5CH6"];

                    D6CH1Text = mDataMap["DA6CH1"];
                    D6CH2Text = mDataMap["DA6CH2"];
                    D6CH3Text = mDataMap["DA6CH3"];
                    D6CH4Text = mDataMap["DA6CH4"];
                    D6CH5Text = mDataMap["DA6CH5"];
                    D6CH6Text = mDataMap["DA6CH6"];
                    break;
                // Any other selection text does nothing: no store, no load, and the selection does
                // not move.
                default: break;
            }
        }

        /// <summary>
        /// Backing field for the selection text. It starts null until the constructor sets "Sensor
        /// A".
        /// </summary>
        private string _CurrentBtnText;
        /// <summary>
        /// Shown on the sensor button and also used as the selection state. Every switch compares
        /// it with "Sensor A" to "Sensor D" exactly, so unlike EnableBtnText it is never
        /// translated.
        /// </summary>
        public string CurrentBtnText
        {
            get => _CurrentBtnText;
            set
            {
                // Compares through the getter. Setting the same text again raises no event.
                if (CurrentBtnText != value)
                {
                    _CurrentBtnText = value;
                    OnPropertyChanged("CurrentBtnText");
                }
            }
        }

        private string _EnableBtnText;
        /// <summary>
        /// Text of the enable button. InitData, SetEnable and EnableBtnClick derive it from the
        /// pending flag and the app language, and it always names the action a click would take.
        /// </summary>
        public string EnableBtnText
        {
            get => _EnableBtnText;
            set
            {
                if (EnableBtnText != value)
                {
                    _EnableBtnText = value;
                    OnPropertyChanged("EnableBtnText");
                }
            }
        }

        private string _D1Text;
        /// <summary>
        /// Label of grid row 1, such as "DA1" or "DB1". It is set in InitData and whenever the
        /// selection changes.
        /// </summary>
        public string D1Text
        {
            get => _D1Text;
            set
            {
                if (D1Text != value)
                {
                    _D1Text = value;
                    OnPropertyChanged("D1Text");
                }
            }
        }

        private string _D2Text;
        /// <summary>
        /// Label of grid row 2, following the same rule as D1Text.
        /// </summary>
        public string D2Text
        {
            get => _D2Text;
            set
            {
                if (D2Text != value)
                {
                    _D2Text = value;
                    OnPropertyChanged("D2Text");
                }
            }
        }

        private string _D3Text;
        public string D3Text
        {
            get => _D3Text;
            set
            {
                if (D3Text != value)
                {
                    _D3Text = value;
                    OnPropertyChanged("D3Text");
                }
            }
        }

        private string _D4Text;
        public string D4Text
        {
            get => _D4Text;
            set
            {
                if (D4Text != value)
                {
                    _D4Text = value;
                    OnPropertyChanged("D4Text");
                }
            }
        }

        private string _D5Text;
        public string D5Text
        {
            get => _D5Text;
            set
            {
                if (D5Text != value)
                {
                    _D5Text = value;
                    OnPropertyChanged("D5Text");
                }
            }
        }

        private string _D6Text;
        /// <summary>
        /// Label of grid row 6, the last row of each sensor block.
        /// </summary>
        public string D6Text
        {
            get => _D6Text;
            set
            {
                if (D6Text != value)
                {
                    _D6Text = value;
                    OnPropertyChanged("D6Text");
                }
            }
        }

        private double _D1CH1Text;
        /// <summary>
        /// Despite its name, this is a double: the coefficient at grid row 1, column 1 of the
        /// selected sensor. An edit stays only in this field until a sensor switch, an export or
        /// SaveData stores it into mDataMap.
        /// </summary>
        public double D1CH1Text
        {
            get => _D1CH1Text;
            set
            {
                // double != compares exactly, so assigning the same value again raises nothing.
                if (D1CH1Text != value)
                {
                    _D1CH1Text = value;
                    OnPropertyChanged("D1CH1Text");
                }
            }
        }

        private double _D1CH2Text;
        public double D1CH2Text
        {
            get => _D1CH2Text;
            set
            {
                if (D1CH2Text != value)
                {
                    _D1CH2Text = value;
                    OnPropertyChanged("D1CH2Text");
                }
            }
        }

        private double _D1CH3Text;
        public double D1CH3Text
        {
            get => _D1CH3Text;
            set
            {
                if (D1CH3Text != value)
                {
                    _D1CH3Text = value;
                    OnPropertyChanged("D1CH3Text");
                }
            }
        }

        private double _D1CH4Text;
        public double D1CH4Text
        {
            get => _D1CH4Text;
            set
            {
                if (D1CH4Text != value)
                {
                    _D1CH4Text = value;
                    OnPropertyChanged("D1CH4Text");
                }
            }
        }

        private double _D1CH5Text;
        public double D1CH5Text
        {
            get => _D1CH5Text;
            set
            {
                if (D1CH5Text != value)
                {
                    _D1CH5Text = value;
                    OnPropertyChanged("D1CH5Text");
                }
            }
        }

        private double _D1CH6Text;
        public double D1CH6Text
        {
            get => _D1CH6Text;
            set
            {
                if (D1CH6Text != value)
                {
                    _D1CH6Text = value;
                    OnPropertyChanged("D1CH6Text");
                }
            }
        }

        private double _D2CH1Text;
        /// <summary>
        /// Row 2, column 1 of the selected sensor. The row 2 properties map to keys "D" + letter +
        /// "2CH" + column.
        /// </summary>
        public double D2CH1Text
        {
            get => _D2CH1Text;
            set
            {
                if (D2CH1Text != value)
                {
                    _D2CH1Text = value;
                    OnPropertyChanged("D2CH1Text");
                }
            }
        }

        private double _D2CH2Text;
        public double D2CH2Text
        {
            get => _D2CH2Text;
            set
            {
                if (D2CH2Text != value)
                {
                    _D2CH2Text = value;
                    OnPropertyChanged("D2CH2Text");
                }
            }
        }

        private double _D2CH3Text;
        public double D2CH3Text
        {
            get => _D2CH3Text;
            set
            {
                if (D2CH3Text != value)
                {
                    _D2CH3Text = value;
                    OnPropertyChanged("D2CH3Text");
                }
            }
        }

        private double _D2CH4Text;
        public double D2CH4Text
        {
            get => _D2CH4Text;
            set
            {
                if (D2CH4Text != value)
                {
                    _D2CH4Text = value;
                    OnPropertyChanged("D2CH4Text");
                }
            }
        }

        private double _D2CH5Text;
        public double D2CH5Text
        {
            get => _D2CH5Text;
            set
            {
                if (D2CH5Text != value)
                {
                    _D2CH5Text = value;
                    OnPropertyChanged("D2CH5Text");
                }
            }
        }

        private double _D2CH6Text;
        public double D2CH6Text
        {
            get => _D2CH6Text;
            set
            {
                if (D2CH6Text != value)
                {
                    _D2CH6Text = value;
                    OnPropertyChanged("D2CH6Text");
                }
            }
        }

        private double _D3CH1Text;
        /// <summary>
        /// Row 3, column 1 of the selected sensor. The row 3 properties map to keys ending "3CH1"
        /// to "3CH6".
        /// </summary>
        public double D3CH1Text
        {
            get => _D3CH1Text;
            set
            {
                if (D3CH1Text != value)
                {
                    _D3CH1Text = value;
                    OnPropertyChanged("D3CH1Text");
                }
            }
        }

        private double _D3CH2Text;
        public double D3CH2Text
        {
            get => _D3CH2Text;
            set
            {
                if (D3CH2Text != value)
                {
                    _D3CH2Text = value;
                    OnPropertyChanged("D3CH2Text");
                }
            }
        }

        private double _D3CH3Text;
        public double D3CH3Text
        {
            get => _D3CH3Text;
            set
            {
                if (D3CH3Text != value)
                {
                    _D3CH3Text = value;
                    OnPropertyChanged("D3CH3Text");
                }
            }
        }

        private double _D3CH4Text;
        public double D3CH4Text
        {
            get => _D3CH4Text;
            set
            {
                if (D3CH4Text != value)
                {
                    _D3CH4Text = value;
                    OnPropertyChanged("D3CH4Text");
                }
            }
        }

        private double _D3CH5Text;
        public double D3CH5Text
        {
            get => _D3CH5Text;
            set
            {
                if (D3CH5Text != value)
                {
                    _D3CH5Text = value;
                    OnPropertyChanged("D3CH5Text");
                }
            }
        }

        private double _D3CH6Text;
        public double D3CH6Text
        {
            get => _D3CH6Text;
            set
            {
                if (D3CH6Text != value)
                {
                    _D3CH6Text = value;
                    OnPropertyChanged("D3CH6Text");
                }
            }
        }

        private double _D4CH1Text;
        /// <summary>
        /// Row 4, column 1 of the selected sensor. The row 4 properties map to keys ending "4CH1"
        /// to "4CH6".
        /// </summary>
        public double D4CH1Text
        {
            get => _D4CH1Text;
            set
            {
                if (D4CH1Text != value)
                {
                    _D4CH1Text = value;
                    OnPropertyChanged("D4CH1Text");
                }
            }
        }

        private double _D4CH2Text;
        public double D4CH2Text
        {
            get => _D4CH2Text;
            set
            {
                if (D4CH2Text != value)
                {
                    _D4CH2Text = value;
                    OnPropertyChanged("D4CH2Text");
                }
            }
        }

        private double _D4CH3Text;
        public double D4CH3Text
        {
            get => _D4CH3Text;
            set
            {
                if (D4CH3Text != value)
                {
                    _D4CH3Text = value;
                    OnPropertyChanged("D4CH3Text");
                }
            }
        }

        private double _D4CH4Text;
        public double D4CH4Text
        {
            get => _D4CH4Text;
            set
            {
                if (D4CH4Text != value)
                {
                    _D4CH4Text = value;
                    OnPropertyChanged("D4CH4Text");
                }
            }
        }

        private double _D4CH5Text;
        public double D4CH5Text
        {
            get => _D4CH5Text;
            set
            {
                if (D4CH5Text != value)
                {
                    _D4CH5Text = value;
                    OnPropertyChanged("D4CH5Text");
                }
            }
        }

        private double _D4CH6Text;
        public double D4CH6Text
        {
            get => _D4CH6Text;
            set
            {
                if (D4CH6Text != value)
                {
                    _D4CH6Text = value;
                    OnPropertyChanged("D4CH6Text");
                }
            }
        }

        private double _D5CH1Text;
        /// <summary>
        /// Row 5, column 1 of the selected sensor. The row 5 properties map to keys ending "5CH1"
        /// to "5CH6".
        /// </summary>
        public double D5CH1Text
        {
            get => _D5CH1Text;
            set
            {
                if (D5CH1Text != value)
                {
                    _D5CH1Text = value;
                    OnPropertyChanged("D5CH1Text");
                }
            }
        }

        private double _D5CH2Text;
        public double D5CH2Text
        {
            get => _D5CH2Text;
            set
            {
                if (D5CH2Text != value)
                {
                    _D5CH2Text = value;
                    OnPropertyChanged("D5CH2Text");
                }
            }
        }

        private double _D5CH3Text;
        public double D5CH3Text
        {
            get => _D5CH3Text;
            set
            {
                if (D5CH3Text != value)
                {
                    _D5CH3Text = value;
                    OnPropertyChanged("D5CH3Text");
                }
            }
        }

        private double _D5CH4Text;
        public double D5CH4Text
        {
            get => _D5CH4Text;
            set
            {
                if (D5CH4Text != value)
                {
                    _D5CH4Text = value;
                    OnPropertyChanged("D5CH4Text");
                }
            }
        }

        private double _D5CH5Text;
        public double D5CH5Text
        {
            get => _D5CH5Text;
            set
            {
                if (D5CH5Text != value)
                {
                    _D5CH5Text = value;
                    OnPropertyChanged("D5CH5Text");
                }
            }
        }

        private double _D5CH6Text;
        public double D5CH6Text
        {
            get => _D5CH6Text;
            set
            {
                if (D5CH6Text != value)
                {
                    _D5CH6Text = value;
                    OnPropertyChanged("D5CH6Text");
                }
            }
        }

        private double _D6CH1Text;
        /// <summary>
        /// Row 6, column 1 of the selected sensor. The row 6 properties map to keys ending "6CH1"
        /// to "6CH6".
        /// </summary>
        public double D6CH1Text
        {
            get => _D6CH1Text;
            set
            {
                if (D6CH1Text != value)
                {
                    _D6CH1Text = value;
                    OnPropertyChanged("D6CH1Text");
                }
            }
        }

        private double _D6CH2Text;
        public double D6CH2Text
        {
            get => _D6CH2Text;
            set
            {
                if (D6CH2Text != value)
                {
                    _D6CH2Text = value;
                    OnPropertyChanged("D6CH2Text");
                }
            }
        }

        private double _D6CH3Text;
        public double D6CH3Text
        {
            get => _D6CH3Text;
            set
            {
                if (D6CH3Text != value)
                {
                    _D6CH3Text = value;
                    OnPropertyChanged("D6CH3Text");
                }
            }
        }

        private double _D6CH4Text;
        public double D6CH4Text
        {
            get => _D6CH4Text;
            set
            {
                if (D6CH4Text != value)
                {
                    _D6CH4Text = value;
                    OnPropertyChanged("D6CH4Text");
                }
            }
        }

        private double _D6CH5Text;
        public double D6CH5Text
        {
            get => _D6CH5Text;
            set
            {
                if (D6CH5Text != value)
                {
                    _D6CH5Text = value;
                    OnPropertyChanged("D6CH5Text");
                }
            }
        }

        private double _D6CH6Text;
        /// <summary>
        /// Row 6, column 6, the last of the 36 cells. It maps to key "DA6CH6", "DB6CH6", "DC6CH6"
        /// or "DD6CH6" depending on the selection.
        /// </summary>
        public double D6CH6Text
        {
            get => _D6CH6Text;
            set
            {
                if (D6CH6Text != value)
                {
                    _D6CH6Text = value;
                    OnPropertyChanged("D6CH6Text");
                }
            }
        }

        private bool _IsEnable;
        /// <summary>
        /// Whether the screen can be edited. It is assigned only in SetEnable and is false while
        /// the 12-channel decoupling is committed as enabled.
        /// </summary>
        public bool IsEnable
        {
            get => _IsEnable;
            set
            {
                if (IsEnable != value)
                {
                    _IsEnable = value;
                    OnPropertyChanged("IsEnable");
                }
            }
        }
    }
}
