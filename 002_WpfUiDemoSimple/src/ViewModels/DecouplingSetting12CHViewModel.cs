/*
 * Keeps a 6×12 table of decoupling coefficients for data binding, where each cell is a double
 * property named DP row CH column and mirrored under the same key in a shared dictionary. Values
 * move between the properties and the dictionary only through explicit copies: the file and import
 * paths fill the dictionary and then push it to the properties, while the save and export paths
 * pull the properties into the dictionary first and then write it out. The table is persisted as a
 * six-line CSV in the Config folder, and the decoupling on/off choice is kept in the shared INI
 * helper under Config/Enable12CH. A pending toggle is held per instance and committed to the
 * static flags only by SaveData, which refuses to change the mode while real-time upload is
 * running.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Input;
using Microsoft.Win32;
using sriModernUI;
using Wpf.Ui.Demo.Simple.Common;
using Wpf.Ui.Demo.Simple.Views.Control;


namespace Wpf.Ui.Demo.Simple.ViewModels
{
    /// <summary>
    /// View model for the 12-channel decoupling page; the constructor loads both the INI flag and
    /// the CSV table, so it must not run before MainWindow.mIniParserHelper is assigned.
    /// </summary>
    public class DecouplingSetting12CHViewModel : INotifyPropertyChanged
    {
        #region 私有变量
        /// <summary>
        /// Committed enable state shared with the rest of the program; it is read from the INI in
        /// InitData and changed only by SaveData after a successful commit.
        /// </summary>
        public static bool G_EnableDecouplingSetting12CH;
        /// <summary>
        /// Set by SaveData to true only when a save actually flipped the enable state, and to false
        /// when the state was unchanged; InitData clears it.
        /// </summary>
        public static bool G_UpdateDecouplingSetting12CH;
        /// <summary>
        /// Shared map from keys "DP1CH1" to "DP6CH12" to coefficient values; every constructor call
        /// replaces it with a new dictionary, so the most recently built instance owns its
        /// contents.
        /// </summary>
        public static Dictionary<string, double> mDataMap;
        /// <summary>
        /// Points at the INI helper held by MainWindow rather than a private instance, so reads and
        /// writes go to the same config the main window uses.
        /// </summary>
        private IniParserHelper mIniParserHelper;
        /// <summary>
        /// Pending enable state for this page, toggled by the button and copied into the static
        /// flag only when SaveData succeeds.
        /// </summary>
        public bool mEnableDecouplingSetting12CH;
        #endregion

        #region 事件处理
        /// <summary>
        /// Raised by every property setter below, and only when the stored value really changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters call this with no
        /// argument and the event carries the right property.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The null-conditional call makes raising safe before any listener has subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region UI绑定属性
        /// <summary>
        /// Backing field for the enable button's caption, which always names the action the button
        /// will take next rather than the current state.
        /// </summary>
        private string _EnableBtnText;
        public string EnableBtnText
        {
            set
            {
                // Compares against the getter, which returns the same field, so assigning an
                // identical string raises no event.
                if (EnableBtnText != value)
                {
                    _EnableBtnText = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _EnableBtnText;
            }

        }
        #endregion

        #region UI属性绑定
        /// <summary>
        /// Backing field for row 1, channel 1; each of the 72 DPxCHy pairs below follows this same
        /// pattern and corresponds to the dictionary key without the "Text" suffix.
        /// </summary>
        private double _DP1CH1Text;
        /// <summary>
        /// Cell value for row 1, channel 1; only SetDataFromMap and the binding write it, and
        /// SetMapData reads it back into the dictionary.
        /// </summary>
        public double DP1CH1Text
        {
            set
            {
                // Exact double comparison, so a change as small as 0.1 to 0.1000001 still raises a
                // notification; a NaN value would raise on every set because NaN never equals
                // itself.
                if (_DP1CH1Text != value)
                {
                    _DP1CH1Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP1CH1Text;
            }

        }

        private double _DP1CH2Text;
        public double DP1CH2Text
        {
            set
            {
                if (_DP1CH2Text != value)
                {
                    _DP1CH2Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP1CH2Text;
            }

        }

        private double _DP1CH3Text;
        public double DP1CH3Text
        {
            set
            {
                if (_DP1CH3Text != value)
                {
                    _DP1CH3Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP1CH3Text;
            }

        }

        private double _DP1CH4Text;
        public double DP1CH4Text
        {
            set
            {
                if (_DP1CH4Text != value)
                {
                    _DP1CH4Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP1CH4Text;
            }

        }

        private double _DP1CH5Text;
        public double DP1CH5Text
        {
            set
            {
                if (_DP1CH5Text != value)
                {
                    _DP1CH5Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP1CH5Text;
            }

        }

        private double _DP1CH6Text;
        public double DP1CH6Text
        {
            set
            {
                if (_DP1CH6Text != value)
                {
                    _DP1CH6Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP1CH6Text;
            }

        }

        private double _DP1CH7Text;
        public double DP1CH7Text
        {
            set
            {
                if (_DP1CH7Text != value)
                {
                    _DP1CH7Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP1CH7Text;
            }

        }

        private double _DP1CH8Text;
        public double DP1CH8Text
        {
            set
            {
                if (_DP1CH8Text != value)
                {
                    _DP1CH8Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP1CH8Text;
            }

        }

        private double _DP1CH9Text;
        public double DP1CH9Text
        {
            set
            {
                if (_DP1CH9Text != value)
                {
                    _DP1CH9Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP1CH9Text;
            }

        }

        private double _DP1CH10Text;
        public double DP1CH10Text
        {
            set
            {
                if (_DP1CH10Text != value)
                {
                    _DP1CH10Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP1CH10Text;
            }

        }

        private double _DP1CH11Text;
        public double DP1CH11Text
        {
            set
            {
                if (_DP1CH11Text != value)
                {
                    _DP1CH11Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP1CH11Text;
            }

        }

        private double _DP1CH12Text;
        public double DP1CH12Text
        {
            set
            {
                if (_DP1CH12Text != value)
                {
                    _DP1CH12Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP1CH12Text;
            }

        }

        /// <summary>
        /// Row 2 begins here; properties DP2CH1Text to DP2CH12Text map to the second non-blank line
        /// of the CSV.
        /// </summary>
        private double _DP2CH1Text;
        public double DP2CH1Text
        {
            set
            {
                if (_DP2CH1Text != value)
                {
                    _DP2CH1Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP2CH1Text;
            }

        }

        private double _DP2CH2Text;
        public double DP2CH2Text
        {
            set
            {
                if (_DP2CH2Text != value)
                {
                    _DP2CH2Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP2CH2Text;
            }

        }

        private double _DP2CH3Text;
        public double DP2CH3Text
        {
            set
            {
                if (_DP2CH3Text != value)
                {
                    _DP2CH3Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP2CH3Text;
            }

        }

        private double _DP2CH4Text;
        public double DP2CH4Text
        {
            set
            {
                if (_DP2CH4Text != value)
                {
                    _DP2CH4Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP2CH4Text;
            }

        }

        private double _DP2CH5Text;
        public double DP2CH5Text
        {
            set
            {
                if (_DP2CH5Text != value)
                {
                    _DP2CH5Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP2CH5Text;
            }

        }

        private double _DP2CH6Text;
        public double DP2CH6Text
        {
            set
            {
                if (_DP2CH6Text != value)
                {
                    _DP2CH6Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP2CH6Text;
            }

        }

        private double _DP2CH7Text;
        public double DP2CH7Text
        {
            set
            {
                if (_DP2CH7Text != value)
                {
                    _DP2CH7Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP2CH7Text;
            }

        }

        private double _DP2CH8Text;
        public double DP2CH8Text
        {
            set
            {
                if (_DP2CH8Text != value)
                {
                    _DP2CH8Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP2CH8Text;
            }

        }

        private double _DP2CH9Text;
        public double DP2CH9Text
        {
            set
            {
                if (_DP2CH9Text != value)
                {
                    _DP2CH9Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP2CH9Text;
            }

        }

        private double _DP2CH10Text;
        public double DP2CH10Text
        {
            set
            {
                if (_DP2CH10Text != value)
                {
                    _DP2CH10Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP2CH10Text;
            }

        }

        private double _DP2CH11Text;
        public double DP2CH11Text
        {
            set
            {
                if (_DP2CH11Text != value)
                {
                    _DP2CH11Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP2CH11Text;
            }

        }

        private double _DP2CH12Text;
        public double DP2CH12Text
        {
            set
            {
                if (_DP2CH12Text != value)
                {
                    _DP2CH12Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP2CH12Text;
            }

        }

        /// <summary>
        /// Row 3 begins here and maps to the third non-blank CSV line, cells 1 to 12.
        /// </summary>
        private double _DP3CH1Text;
        public double DP3CH1Text
        {
            set
            {
                if (_DP3CH1Text != value)
                {
                    _DP3CH1Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP3CH1Text;
            }

        }

        private double _DP3CH2Text;
        public double DP3CH2Text
        {
            set
            {
                if (_DP3CH2Text != value)
                {
                    _DP3CH2Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP3CH2Text;
            }

        }

        private double _DP3CH3Text;
        public double DP3CH3Text
        {
            set
            {
                if (_DP3CH3Text != value)
                {
                    _DP3CH3Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP3CH3Text;
            }

        }

        private double _DP3CH4Text;
        public double DP3CH4Text
        {
            set
            {
                if (_DP3CH4Text != value)
                {
                    _DP3CH4Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP3CH4Text;
            }

        }

        private double _DP3CH5Text;
        public double DP3CH5Text
        {
            set
            {
                if (_DP3CH5Text != value)
                {
                    _DP3CH5Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP3CH5Text;
            }

        }

        private double _DP3CH6Text;
        public double DP3CH6Text
        {
            set
            {
                if (_DP3CH6Text != value)
                {
                    _DP3CH6Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP3CH6Text;
            }

        }

        private double _DP3CH7Text;
        public double DP3CH7Text
        {
            set
            {
                if (_DP3CH7Text != value)
                {
                    _DP3CH7Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP3CH7Text;
            }

        }

        private double _DP3CH8Text;
        public double DP3CH8Text
        {
            set
            {
                if (_DP3CH8Text != value)
                {
                    _DP3CH8Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP3CH8Text;
            }

        }

        private double _DP3CH9Text;
        public double DP3CH9Text
        {
            set
            {
                if (_DP3CH9Text != value)
                {
                    _DP3CH9Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP3CH9Text;
            }

        }

        private double _DP3CH10Text;
        public double DP3CH10Text
        {
            set
            {
                if (_DP3CH10Text != value)
                {
                    _DP3CH10Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP3CH10Text;
            }

        }

        private double _DP3CH11Text;
        public double DP3CH11Text
        {
            set
            {
                if (_DP3CH11Text != value)
                {
                    _DP3CH11Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP3CH11Text;
            }

        }

        private double _DP3CH12Text;
        public double DP3CH12Text
        {
            set
            {
                if (_DP3CH12Text != value)
                {
                    _DP3CH12Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP3CH12Text;
            }

        }

        /// <summary>
        /// Row 4 begins here and maps to the fourth non-blank CSV line.
        /// </summary>
        private double _DP4CH1Text;
        public double DP4CH1Text
        {
            set
            {
                if (_DP4CH1Text != value)
                {
                    _DP4CH1Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP4CH1Text;
            }

        }

        private double _DP4CH2Text;
        public double DP4CH2Text
        {
            set
            {
                if (_DP4CH2Text != value)
                {
                    _DP4CH2Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP4CH2Text;
            }

        }

        private double _DP4CH3Text;
        public double DP4CH3Text
        {
            set
            {
                if (_DP4CH3Text != value)
                {
                    _DP4CH3Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP4CH3Text;
            }

        }

        private double _DP4CH4Text;
        public double DP4CH4Text
        {
            set
            {
                if (_DP4CH4Text != value)
                {
                    _DP4CH4Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP4CH4Text;
            }

        }

        private double _DP4CH5Text;
        public double DP4CH5Text
        {
            set
            {
                if (_DP4CH5Text != value)
                {
                    _DP4CH5Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP4CH5Text;
            }

        }

        private double _DP4CH6Text;
        public double DP4CH6Text
        {
            set
            {
                if (_DP4CH6Text != value)
                {
                    _DP4CH6Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP4CH6Text;
            }

        }

        private double _DP4CH7Text;
        public double DP4CH7Text
        {
            set
            {
                if (_DP4CH7Text != value)
                {
                    _DP4CH7Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP4CH7Text;
            }

        }

        private double _DP4CH8Text;
        public double DP4CH8Text
        {
            set
            {
                if (_DP4CH8Text != value)
                {
                    _DP4CH8Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP4CH8Text;
            }

        }

        private double _DP4CH9Text;
        public double DP4CH9Text
        {
            set
            {
                if (_DP4CH9Text != value)
                {
                    _DP4CH9Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP4CH9Text;
            }

        }

        private double _DP4CH10Text;
        public double DP4CH10Text
        {
            set
            {
                if (_DP4CH10Text != value)
                {
                    _DP4CH10Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP4CH10Text;
            }

        }

        private double _DP4CH11Text;
        public double DP4CH11Text
        {
            set
            {
                if (_DP4CH11Text != value)
                {
                    _DP4CH11Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP4CH11Text;
            }

        }

        private double _DP4CH12Text;
        public double DP4CH12Text
        {
            set
            {
                if (_DP4CH12Text != value)
                {
                    _DP4CH12Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP4CH12Text;
            }

        }


        /// <summary>
        /// Row 5 begins here and maps to the fifth non-blank CSV line.
        /// </summary>
        private double _DP5CH1Text;
        public double DP5CH1Text
        {
            set
            {
                if (_DP5CH1Text != value)
                {
                    _DP5CH1Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP5CH1Text;
            }

        }

        private double _DP5CH2Text;
        public double DP5CH2Text
        {
            set
            {
                if (_DP5CH2Text != value)
                {
                    _DP5CH2Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP5CH2Text;
            }

        }

        private double _DP5CH3Text;
        public double DP5CH3Text
        {
            set
            {
                if (_DP5CH3Text != value)
                {
                    _DP5CH3Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP5CH3Text;
            }

        }

        private double _DP5CH4Text;
        public double DP5CH4Text
        {
            set
            {
                if (_DP5CH4Text != value)
                {
                    _DP5CH4Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP5CH4Text;
            }

        }

        private double _DP5CH5Text;
        public double DP5CH5Text
        {
            set
            {
                if (_DP5CH5Text != value)
                {
                    _DP5CH5Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP5CH5Text;
            }

        }

        private double _DP5CH6Text;
        public double DP5CH6Text
        {
            set
            {
                if (_DP5CH6Text != value)
                {
                    _DP5CH6Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP5CH6Text;
            }

        }

        private double _DP5CH7Text;
        public double DP5CH7Text
        {
            set
            {
                if (_DP5CH7Text != value)
                {
                    _DP5CH7Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP5CH7Text;
            }

        }

        private double _DP5CH8Text;
        public double DP5CH8Text
        {
            set
            {
                if (_DP5CH8Text != value)
                {
                    _DP5CH8Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP5CH8Text;
            }

        }

        private double _DP5CH9Text;
        public double DP5CH9Text
        {
            set
            {
                if (_DP5CH9Text != value)
                {
                    _DP5CH9Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP5CH9Text;
            }

        }

        private double _DP5CH10Text;
        public double DP5CH10Text
        {
            set
            {
                if (_DP5CH10Text != value)
                {
                    _DP5CH10Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP5CH10Text;
            }

        }

        private double _DP5CH11Text;
        public double DP5CH11Text
        {
            set
            {
                if (_DP5CH11Text != value)
                {
                    _DP5CH11Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP5CH11Text;
            }

        }

        private double _DP5CH12Text;
        public double DP5CH12Text
        {
            set
            {
                if (_DP5CH12Text != value)
                {
                    _DP5CH12Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP5CH12Text;
            }

        }

        /// <summary>
        /// Row 6, the last row, begins here; lines of a CSV after the sixth non-blank one are never
        /// read into any property.
        /// </summary>
        private double _DP6CH1Text;
        public double DP6CH1Text
        {
            set
            {
                if (_DP6CH1Text != value)
                {
                    _DP6CH1Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP6CH1Text;
            }

        }

        private double _DP6CH2Text;
        public double DP6CH2Text
        {
            set
            {
                if (_DP6CH2Text != value)
                {
                    _DP6CH2Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP6CH2Text;
            }

        }

        private double _DP6CH3Text;
        public double DP6CH3Text
        {
            set
            {
                if (_DP6CH3Text != value)
                {
                    _DP6CH3Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP6CH3Text;
            }

        }

        private double _DP6CH4Text;
        public double DP6CH4Text
        {
            set
            {
                if (_DP6CH4Text != value)
                {
                    _DP6CH4Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP6CH4Text;
            }

        }

        private double _DP6CH5Text;
        public double DP6CH5Text
        {
            set
            {
                if (_DP6CH5Text != value)
                {
                    _DP6CH5Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP6CH5Text;
            }

        }

        private double _DP6CH6Text;
        public double DP6CH6Text
        {
            set
            {
                if (_DP6CH6Text != value)
                {
                    _DP6CH6Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP6CH6Text;
            }

        }

        private double _DP6CH7Text;
        public double DP6CH7Text
        {
            set
            {
                if (_DP6CH7Text != value)
                {
                    _DP6CH7Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP6CH7Text;
            }

        }

        private double _DP6CH8Text;
        public double DP6CH8Text
        {
            set
            {
                if (_DP6CH8Text != value)
                {
                    _DP6CH8Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP6CH8Text;
            }

        }

        private double _DP6CH9Text;
        public double DP6CH9Text
        {
            set
            {
                if (_DP6CH9Text != value)
                {
                    _DP6CH9Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP6CH9Text;
            }

        }

        private double _DP6CH10Text;
        public double DP6CH10Text
        {
            set
            {
                if (_DP6CH10Text != value)
                {
                    _DP6CH10Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP6CH10Text;
            }

        }

        private double _DP6CH11Text;
        public double DP6CH11Text
        {
            set
            {
                if (_DP6CH11Text != value)
                {
                    _DP6CH11Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP6CH11Text;
            }

        }

        /// <summary>
        /// Last of the 72 cells; its key "DP6CH12" is the final value written on each saved or
        /// exported file.
        /// </summary>
        private double _DP6CH12Text;
        public double DP6CH12Text
        {
            set
            {
                if (_DP6CH12Text != value)
                {
                    _DP6CH12Text = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _DP6CH12Text;
            }

        }

        /// <summary>
        /// Backing field for whether the enable toggle may be used; SetEnable decides it from the
        /// 6-channel page's committed flag.
        /// </summary>
        private bool _IsEnable;
        public bool IsEnable
        {
            set
            {
                // As with the caption, the check goes through the getter, so setting the same
                // value raises nothing.
                if (IsEnable != value)
                {
                    _IsEnable = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _IsEnable;
            }
        }
        #endregion

        #region CommandBinding

        /// <summary>
        /// Bound command for the enable toggle; like the other two it always reports that it can
        /// execute, so no button is greyed out by the command itself.
        /// </summary>
        public CommandBaseClass mEnableBtnCommand { get; set; }
        /// <summary>
        /// Bound command that runs ImportBtnClick, which loads a CSV chosen by the user into the
        /// table.
        /// </summary>
        public CommandBaseClass mImportBtnCommand { get; set; }
        /// <summary>
        /// Bound command that runs ExportBtnClick, which writes the table on screen to a CSV chosen
        /// by the user.
        /// </summary>
        public CommandBaseClass mExportBtnCommand { get; set; }

        #endregion

        /// <summary>
        /// Builds the commands and then loads settings from disk, so a new instance shows the
        /// committed state and the saved coefficients at once.
        /// </summary>
        public DecouplingSetting12CHViewModel()
        {
            // Must be created before InitData, because ResetData and the CSV parser write into
            // this dictionary.
            mDataMap = new Dictionary<string, double>();

            mEnableBtnCommand = new CommandBaseClass();
            mEnableBtnCommand.DoExecute = new Action<object>(EnableBtnClick);
            // Execution is never blocked here; availability of the toggle is expressed through
            // IsEnable instead.
            mEnableBtnCommand.DoCanExecute = o => { return true; };

            mImportBtnCommand = new CommandBaseClass();
            mImportBtnCommand.DoExecute = new Action<object>(ImportBtnClick);
            mImportBtnCommand.DoCanExecute = o => { return true; };

            mExportBtnCommand = new CommandBaseClass();
            mExportBtnCommand.DoExecute = new Action<object>(ExportBtnClick);
            mExportBtnCommand.DoCanExecute = o => { return true; };


            // Runs last so every command exists before any loading work that might throw.
            InitData();

        }



        ///初始化數據
        public void InitData()
        {
            string mConfigPath = AppDomain.CurrentDomain.BaseDirectory + "Config\\config.ini";
            // Takes the INI helper from MainWindow; if that static field is still null, the
            // ReadBool call on the next line throws and the constructor fails.
            mIniParserHelper = MainWindow.mIniParserHelper;
            // Reads key Enable12CH in section Config, falling back to false when the key is
            // absent.
            G_EnableDecouplingSetting12CH = mIniParserHelper.ReadBool("Config", "Enable12CH", false);

            // A fresh load has no pending change for consumers of this flag to act on.
            G_UpdateDecouplingSetting12CH = false;

            // Starts the pending state equal to the committed one, so a save without touching the
            // toggle leaves the update flag false.
            mEnableDecouplingSetting12CH = G_EnableDecouplingSetting12CH;

            // The caption names the next action: when decoupling is on the button offers to
            // disable it, and otherwise it offers to enable it, in Chinese or English depending on
            // MainWindow.G_LANGUAGE.
            if (mEnableDecouplingSetting12CH)
            {
                if (MainWindow.G_LANGUAGE == SYSTEM_LANGUAGE.CHINESE)
                {
                    EnableBtnText = "禁用解耦";
                }
                else
                {
                    EnableBtnText = "Disable Decoupling";
                }
            }
            else
            {
                if (MainWindow.G_LANGUAGE == SYSTEM_LANGUAGE.CHINESE)
                {
                    EnableBtnText = "使能解耦";
                }
                else
                {
                    EnableBtnText = "Enable Decoupling";
                }
            }

            // Puts all 72 keys into the map with value 0 before parsing, which guarantees that
            // SetDataFromMap never meets a missing key and that cells the file does not supply
            // read as zero.
            ResetData();


            // The stored table lives next to the executable, in Config under the application base
            // directory, independent of the working directory.
            string tFilePath = AppDomain.CurrentDomain.BaseDirectory + "Config\\DecouplingSetting12CH.csv";
            // 檢查檔案是否存在
            if (File.Exists(tFilePath))
            {
                List<List<string>> rows = new List<List<string>>();

                // File.ReadLines streams one line at a time; any read error here is not caught and
                // propagates out of the constructor.
                foreach (var tLine in File.ReadLines(tFilePath))
                {
                    //如果是空行，跳過
                    if (string.IsNullOrWhiteSpace(tLine))
                    {                       
                        // Skipped blank lines do not count as rows, so a file with an empty line
                        // between rows 2 and 3 still fills all six rows.
                        continue;
                    }
                    // Each line is split on every comma with no quoting support, then each cell is
                    // trimmed; for example "1.5, ,-0.2" becomes three cells "1.5", "" and "-0.2".
                    var tRowList = tLine.Replace("\r", "").Replace("\n", "").Split(',').Select(v => v.Trim()).ToList();
                    rows.Add(tRowList);
                }


                // 確保有足夠的行
                if (rows.Count >= 6)
                {
                    // The whole table is read only when there are at least six non-blank lines;
                    // with five or fewer, every cell stays at zero from ResetData.
                    for (int i = 0; i < 6; i++)
                    {
                        // A row with fewer than 12 cells is skipped entirely and stays zero, while
                        // extra cells beyond the twelfth are ignored.
                        if (rows[i].Count >= 12)
                        {
                            for (int j = 0; j < 12; j++)
                            {
                                // Empty cells, including ones that were only spaces before
                                // trimming, are stored as zero instead of being parsed.
                                if(string.IsNullOrEmpty(rows[i][j]))
                                {
                                    mDataMap["DP" + (i + 1).ToString() + "CH" + (j + 1).ToString()] = 0;
                                }
                                else
                                {
                                    mDataMap["DP" + (i + 1).ToString() + "CH" + (j + 1).ToString()] = Convert.ToDouble(rows[i][j], CultureInfo.InvariantCulture);
                                }
                            }
                        }
                    }
                }

                // Copies all 72 map entries to the bound properties; this runs only when the file
                // exists, and otherwise the properties keep their default of zero.
                SetDataFromMap();
            }
        }


        /// <summary>
        /// Refreshes the page from committed state, discarding any unsaved toggle, and decides
        /// whether the toggle may be used.
        /// </summary>
        public void SetEnable()
        {
            // Resets the pending state to the committed flag, so a toggle made without saving is
            // forgotten once this runs.
            mEnableDecouplingSetting12CH = G_EnableDecouplingSetting12CH;

            // When the 6-channel page's committed flag is on, IsEnable is set false here; the two
            // decoupling modes are not offered together.
            if(DecouplingSetting6CHViewModel.G_EnableDecouplingSetting6CH)
            {
                IsEnable = false;
            }
            else
            {
                IsEnable = true;
            }

             // Same caption rule as InitData, applied to the state just reloaded.
             if (mEnableDecouplingSetting12CH)
            {
                if (MainWindow.G_LANGUAGE == SYSTEM_LANGUAGE.CHINESE)
                {
                    EnableBtnText = "禁用解耦";
                }
                else
                {
                    EnableBtnText = "Disable Decoupling";
                }
            }
            else
            {
                if (MainWindow.G_LANGUAGE == SYSTEM_LANGUAGE.CHINESE)
                {
                    EnableBtnText = "使能解耦";
                }
                else
                {
                    EnableBtnText = "Enable Decoupling";
                }
            }
        }

        /// <summary>
        /// Writes the table as it currently appears on screen, including unsaved edits, to a file
        /// the user chooses; it does not touch the Config copy or the enable flag.
        /// </summary>
        private void ExportBtnClick(object o)
        {
            // The dialog starts in a Data folder under the process working directory, which can
            // differ from the application base directory used for Config.
            string tExportDefaultFolderPath = Environment.CurrentDirectory + "\\Data";
            // Pulls the bound properties into the map first; without this the export would write
            // whatever the map held after the last load, import or save.
            SetMapData();

            // Suggested file name is the fixed prefix followed by the current local time in
            // year-month-day_hour-minute-second form, so repeated exports get distinct names.
            string filePath = "12ChDecouplingFactor" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
            // 创建并配置Save FileDialog实例
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = "CSV Files (*.csv)|*.csv|Text Files (*.txt)|*.txt|All Files (*.*)|*.*",
                InitialDirectory = tExportDefaultFolderPath,
                Title = "Export Save As",
                FileName = filePath
            };

            // 显示保存文件对话框
            if (saveFileDialog.ShowDialog() == true)
            {
                // 获取用户选择的保存路径
                var tFilePath = saveFileDialog.FileName;

                // 使用StringBuilder构建CSV内容
                var csvContent = new StringBuilder();

                // Writes six lines of twelve values, row index to line and channel index to
                // column, which is exactly the layout the import and load parsers expect.
                for(int i = 0; i < 6; i++)
                {
                    for(int j = 0; j < 12; j++)
                    {
                        csvContent.Append(mDataMap["DP" + (i+1).ToString() + "CH" + (j+1).ToString()].ToString(CultureInfo.InvariantCulture));
                        // A comma goes between cells only, so each line has 11 commas and no
                        // trailing separator.
                        if (j < 11)
                        {
                            csvContent.Append(",");
                        }
                    }                    
                    // Every row, including the last, ends with the platform newline.
                    csvContent.AppendLine();
                }
                
                // 将StringBuilder的内容写入文件
                try
                {
                    // Any exception from the write is caught and reported in a message, and
                    // leaves no partial state in this object.
                    File.WriteAllText(tFilePath, csvContent.ToString());
                }
                catch (Exception)
                {
                    MessageBoxDialog tMessageBoxDialog = new MessageBoxDialog("Error", "Export failed, the file could not be written");
                    tMessageBoxDialog.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Flips only the pending state and the caption; nothing is written to disk or to the
        /// static flags until SaveData runs.
        /// </summary>
        private void EnableBtnClick(object o)
        {
            // Two clicks return to the starting state, so a save after an even number of clicks
            // counts as no change.
            mEnableDecouplingSetting12CH = !mEnableDecouplingSetting12CH;

            // Caption follows the new pending state: on offers "Disable Decoupling" or its Chinese
            // counterpart, off offers "Enable Decoupling" or its Chinese counterpart.
            if (mEnableDecouplingSetting12CH)
            {
                if (MainWindow.G_LANGUAGE == SYSTEM_LANGUAGE.CHINESE)
                {
                    EnableBtnText = "禁用解耦";
                }
                else
                {
                    EnableBtnText = "Disable Decoupling";
                }  
            }
            else
            {
                if (MainWindow.G_LANGUAGE == SYSTEM_LANGUAGE.CHINESE)
                {
                    EnableBtnText = "使能解耦";
                }
                else
                {
                    EnableBtnText = "Enable Decoupling";
                }
            }
        }

        ///按下確認按鈕 檢查數據,重新計算,保存文件
        public bool SaveData()
        {
            // Saves the table and commits the enable state; the return value is false only when an
            // enable change is refused during real-time upload. Properties are copied into the map
            // first so the file reflects the screen.
            SetMapData();
            
            //保存文件
            string filePath = AppDomain.CurrentDomain.BaseDirectory + "Config\\DecouplingSetting12CH.csv";
            // 使用StringBuilder构建CSV内容
            var csvContent = new StringBuilder();

            // Same six-by-twelve, comma-separated, invariant-formatted layout as the export, so a
            // saved Config file and an exported file are interchangeable.
            for (int i = 0; i < 6; i++)
            {
                for (int j = 0; j < 12; j++)
                {
                    csvContent.Append(mDataMap["DP" + (i + 1).ToString() + "CH" + (j + 1).ToString()].ToString(CultureInfo.InvariantCulture));
                    if (j < 11)
                    {
                        csvContent.Append(",");
                    }
                }
                csvContent.AppendLine();
            }

            // 将StringBuilder的内容写入文件
            try
            {
                // Overwrites the Config CSV in full; a write error is reported and the save stops
                // before the enable check, returning false.
                File.WriteAllText(filePath, csvContent.ToString());
            }
            catch (Exception)
            {
                MessageBoxDialog tMessageBoxDialog = new MessageBoxDialog("Error", "Save failed, the coefficient file could not be written");
                tMessageBoxDialog.ShowDialog();
                return false;
            }
            
            // Only a real change of the enable state is subject to the real-time check; saving
            // coefficients with the state unchanged always succeeds.
            if (G_EnableDecouplingSetting12CH != mEnableDecouplingSetting12CH)
            {
               
                // 检查是否在实时上报状态
                if (RDPageViewModel.mIsRealTime)
                {
                    // The coefficients were already written above, so on this refusal the table is
                    // saved but the enable state is not.
                    MessageBoxDialog tMessageBoxDialog = new MessageBoxDialog("Error", "Enable failed, please stop real-time upload first");
                    tMessageBoxDialog.ShowDialog();
                    // Returns before the static flag and the INI are updated; the pending state
                    // stays toggled, so the next successful save will try to apply it again.
                    return false;
                }
                
                //setting有修改才更新 
                G_UpdateDecouplingSetting12CH = true;
            }
            else
            {
                // Clears the flag so an earlier true from a previous save is not acted on twice.
                G_UpdateDecouplingSetting12CH = false;
            }
            // Commits the pending state; after this point SetEnable will read the new value back.
            G_EnableDecouplingSetting12CH = mEnableDecouplingSetting12CH;
            // Written on every successful save, changed or not, keeping the INI in step with the
            // committed flag.
            mIniParserHelper.WriteBool("Config", "Enable12CH", mEnableDecouplingSetting12CH);
            // Reaching here means the table was written (or its write error ignored) and the
            // enable state, if changed, was allowed.
            return true;

        }

        /// <summary>
        /// Loads a CSV chosen by the user into the table on screen; the values are kept in the map
        /// and properties only, and reach the Config file only on a later SaveData.
        /// </summary>
        private void ImportBtnClick(object o)
        {
            // Starts the dialog in the same working-directory Data folder the export uses, so a
            // recent export is easy to find.
            string tExportDefaultFolderPath = Environment.CurrentDirectory + "\\Data";

            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = "CSV Files(*.csv)|*.csv|Text Files(*.txt)|*.txt",
                DefaultExt = ".csv",
                AddExtension = true,
                InitialDirectory= tExportDefaultFolderPath,
            };
        
            // Cancelling returns before ResetData, so the table on screen is left exactly as it
            // was.
            if (openFileDialog.ShowDialog() != true)
            {
                return;
            }

            // Zeroes the whole map after the user confirms, so any cell the file does not supply
            // becomes 0 instead of keeping its old value; unsaved screen edits not in the file are
            // lost.
            ResetData();

            string filePath = openFileDialog.FileName;

            List<List<string>> rows = new List<List<string>>();

            // Parsing matches InitData: blank lines skipped, cells split on commas and trimmed; a
            // read error on the chosen file is reported and ends the import.
            try
            {
                foreach (var tLine in File.ReadLines(filePath))
                {
                    //如果是空行，跳過
                    if (string.IsNullOrWhiteSpace(tLine))
                    {
                        continue;
                    }
                    // Removing carriage returns and line feeds leaves each cell free of line-ending
                    // characters before the split.
                    var tRowList = tLine.Replace("\r", "").Replace("\n", "").Split(',').Select(v => v.Trim()).ToList();
                    rows.Add(tRowList);
                }
            }
            catch (IOException)
            {
                MessageBoxDialog tMessageBoxDialog = new MessageBoxDialog("Error", "Import failed, the file could not be read");
                tMessageBoxDialog.ShowDialog();
                return;
            }


            // 確保有足夠的行
            if (rows.Count >= 6)
            {
                // With fewer than six non-blank lines the file contributes nothing and the table
                // ends up all zero.
                for (int i = 0; i < 6; i++)
                {
                    // A row with fewer than 12 cells stays at zero; for example a row "1,2,3"
                    // leaves DPxCH1 to DPxCH12 of that row all 0.
                    if (rows[i].Count >= 12)
                    {
                        for (int j = 0; j < 12; j++)
                        {
                            // Empty cells become 0 rather than being handed to the parser.
                            if (string.IsNullOrEmpty(rows[i][j]))
                            {
                                mDataMap["DP" + (i + 1).ToString() + "CH" + (j + 1).ToString()] = 0;
                            }
                            else if (double.TryParse(rows[i][j], NumberStyles.Float, CultureInfo.InvariantCulture, out double tValue))
                            {
                                mDataMap["DP" + (i + 1).ToString() + "CH" + (j + 1).ToString()] = tValue;
                            }
                            else
                            {
                                MessageBoxDialog tMessageBoxDialog = new MessageBoxDialog("Error", "Import failed, the file contains a non-numeric value");
                                tMessageBoxDialog.ShowDialog();
                                return;
                            }
                        }
                    }
                }
            }

            // Always runs once the file was read, pushing the map to the properties so the screen
            // shows the imported values, or zeros where none were read.
            SetDataFromMap();
        }

        //把文本框的值寫入字典
        void SetMapData()
        {
            // Copies all 72 bound values into the map under matching keys; SaveData and
            // ExportBtnClick call this first so that what they write matches the screen.
            mDataMap["DP1CH1"] = DP1CH1Text;
            mDataMap["DP1CH2"] = DP1CH2Text;
            mDataMap["DP1CH3"] = DP1CH3Text;
            mDataMap["DP1CH4"] = DP1CH4Text;
            mDataMap["DP1CH5"] = DP1CH5Text;
            mDataMap["DP1CH6"] = DP1CH6Text;
            mDataMap["DP1CH7"] = DP1CH7Text;
            mDataMap["DP1CH8"] = DP1CH8Text;
            mDataMap["DP1CH9"] = DP1CH9Text;
            mDataMap["DP1CH10"] = DP1CH10Text;
            mDataMap["DP1CH11"] = DP1CH11Text;
            mDataMap["DP1CH12"] = DP1CH12Text;

            mDataMap["DP2CH1"] = DP2CH1Text;
            mDataMap["DP2CH2"] = DP2CH2Text;
            mDataMap["DP2CH3"] = DP2CH3Text;
            mDataMap["DP2CH4"] = DP2CH4Text;
            mDataMap["DP2CH5"] = DP2CH5Text;
            mDataMap["DP2CH6"] = DP2CH6Text;
            mDataMap["DP2CH7"] = DP2CH7Text;
            mDataMap["DP2CH8"] = DP2CH8Text;
            mDataMap["DP2CH9"] = DP2CH9Text;
            mDataMap["DP2CH10"] = DP2CH10Text;
            mDataMap["DP2CH11"] = DP2CH11Text;
            mDataMap["DP2CH12"] = DP2CH12Text;

            mDataMap["DP3CH1"] = DP3CH1Text;
            mDataMap["DP3CH2"] = DP3CH2Text;
            mDataMap["DP3CH3"] = DP3CH3Text;
            mDataMap["DP3CH4"] = DP3CH4Text;
            mDataMap["DP3CH5"] = DP3CH5Text;
            mDataMap["DP3CH6"] = DP3CH6Text;
            mDataMap["DP3CH7"] = DP3CH7Text;
            mDataMap["DP3CH8"] = DP3CH8Text;
            mDataMap["DP3CH9"] = DP3CH9Text;
            mDataMap["DP3CH10"] = DP3CH10Text;
            mDataMap["DP3CH11"] = DP3CH11Text;
            mDataMap["DP3CH12"] = DP3CH12Text;

            mDataMap["DP4CH1"] = DP4CH1Text;
            mDataMap["DP4CH2"] = DP4CH2Text;
            mDataMap["DP4CH3"] = DP4CH3Text;
            mDataMap["DP4CH4"] = DP4CH4Text;
            mDataMap["DP4CH5"] = DP4CH5Text;
            mDataMap["DP4CH6"] = DP4CH6Text;
            mDataMap["DP4CH7"] = DP4CH7Text;
            mDataMap["DP4CH8"] = DP4CH8Text;
            mDataMap["DP4CH9"] = DP4CH9Text;
            mDataMap["DP4CH10"] = DP4CH10Text;
            mDataMap["DP4CH11"] = DP4CH11Text;
            mDataMap["DP4CH12"] = DP4CH12Text;

            mDataMap["DP5CH1"] = DP5CH1Text;
            mDataMap["DP5CH2"] = DP5CH2Text;
            mDataMap["DP5CH3"] = DP5CH3Text;
            mDataMap["DP5CH4"] = DP5CH4Text;
            mDataMap["DP5CH5"] = DP5CH5Text;
            mDataMap["DP5CH6"] = DP5CH6Text;
            mDataMap["DP5CH7"] = DP5CH7Text;
            mDataMap["DP5CH8"] = DP5CH8Text;
            mDataMap["DP5CH9"] = DP5CH9Text;
            mDataMap["DP5CH10"] = DP5CH10Text;
            mDataMap["DP5CH11"] = DP5CH11Text;
            mDataMap["DP5CH12"] = DP5CH12Text;


            // Row 6 completes the map; after this call every key from DP1CH1 to DP6CH12 holds the
            // current screen value.
            mDataMap["DP6CH1"] = DP6CH1Text;
            mDataMap["DP6CH2"] = DP6CH2Text;
            mDataMap["DP6CH3"] = DP6CH3Text;
            mDataMap["DP6CH4"] = DP6CH4Text;
            mDataMap["DP6CH5"] = DP6CH5Text;
            mDataMap["DP6CH6"] = DP6CH6Text;
            mDataMap["DP6CH7"] = DP6CH7Text;
            mDataMap["DP6CH8"] = DP6CH8Text;
            mDataMap["DP6CH9"] = DP6CH9Text;
            mDataMap["DP6CH10"] = DP6CH10Text;
            mDataMap["DP6CH11"] = DP6CH11Text;
            mDataMap["DP6CH12"] = DP6CH12Text;
        }

        //從字典中提取值
        void SetDataFromMap()
        {
             // Reads all 72 keys with the indexer, which throws if a key is missing; callers run
             // ResetData first so every key is present.
             DP1CH1Text = mDataMap["DP1CH1"];
             DP1CH2Text = mDataMap["DP1CH2"];
             DP1CH3Text = mDataMap["DP1CH3"];
             DP1CH4Text = mDataMap["DP1CH4"];

             DP1CH5Text = mDataMap["DP1CH5"];
             DP1CH6Text = mDataMap["DP1CH6"];
             DP1CH7Text = mDataMap["DP1CH7"];
             DP1CH8Text = mDataMap["DP1CH8"];

             DP1CH9Text = mDataMap["DP1CH9"];
             DP1CH10Text = mDataMap["DP1CH10"];
             DP1CH11Text = mDataMap["DP1CH11"];
             DP1CH12Text = mDataMap["DP1CH12"];

             DP2CH1Text = mDataMap["DP2CH1"];
             DP2CH2Text = mDataMap["DP2CH2"];
             DP2CH3Text = mDataMap["DP2CH3"];
             DP2CH4Text = mDataMap["DP2CH4"];

             DP2CH5Text = mDataMap["DP2CH5"];
             DP2CH6Text = mDataMap["DP2CH6"];
             DP2CH7Text = mDataMap["DP2CH7"];
             DP2CH8Text = mDataMap["DP2CH8"];

             DP2CH9Text = mDataMap["DP2CH9"];
             DP2CH10Text = mDataMap["DP2CH10"];
             DP2CH11Text = mDataMap["DP2CH11"];
             DP2CH12Text = mDataMap["DP2CH12"];

             DP3CH1Text = mDataMap["DP3CH1"];
             DP3CH2Text = mDataMap["DP3CH2"];
             DP3CH3Text = mDataMap["DP3CH3"];
             DP3CH4Text = mDataMap["DP3CH4"];

             DP3CH5Text = mDataMap["DP3CH5"];
             DP3CH6Text = mDataMap["DP3CH6"];
             DP3CH7Text = mDataMap["DP3CH7"];
             DP3CH8Text = mDataMap["DP3CH8"];

             DP3CH9Text = mDataMap["DP3CH9"];
             DP3CH10Text = mDataMap["DP3CH10"];
             DP3CH11Text = mDataMap["DP3CH11"];
             DP3CH12Text = mDataMap["DP3CH12"];


             DP4CH1Text = mDataMap["DP4CH1"];
             DP4CH2Text = mDataMap["DP4CH2"];
             DP4CH3Text = mDataMap["DP4CH3"];
             DP4CH4Text = mDataMap["DP4CH4"];

             DP4CH5Text = mDataMap["DP4CH5"];
             DP4CH6Text = mDataMap["DP4CH6"];
             DP4CH7Text = mDataMap["DP4CH7"];
             DP4CH8Text = mDataMap["DP4CH8"];

             DP4CH9Text = mDataMap["DP4CH9"];
             DP4CH10Text = mDataMap["DP4CH10"];
             DP4CH11Text = mDataMap["DP4CH11"];
             DP4CH12Text = mDataMap["DP4CH12"];

             DP5CH1Text = mDataMap["DP5CH1"];
             DP5CH2Text = mDataMap["DP5CH2"];
             DP5CH3Text = mDataMap["DP5CH3"];
             DP5CH4Text = mDataMap["DP5CH4"];

             DP5CH5Text = mDataMap["DP5CH5"];
             DP5CH6Text = mDataMap["DP5CH6"];
             DP5CH7Text = mDataMap["DP5CH7"];
             DP5CH8Text = mDataMap["DP5CH8"];

             DP5CH9Text = mDataMap["DP5CH9"];
             DP5CH10Text = mDataMap["DP5CH10"];
             DP5CH11Text = mDataMap["DP5CH11"];
             DP5CH12Text = mDataMap["DP5CH12"];

             DP6CH1Text = mDataMap["DP6CH1"];
             DP6CH2Text = mDataMap["DP6CH2"];
             DP6CH3Text = mDataMap["DP6CH3"];
             DP6CH4Text = mDataMap["DP6CH4"];

             DP6CH5Text = mDataMap["DP6CH5"];
             DP6CH6Text = mDataMap["DP6CH6"];
             DP6CH7Text = mDataMap["DP6CH7"];
             DP6CH8Text = mDataMap["DP6CH8"];

             DP6CH9Text = mDataMap["DP6CH9"];
             DP6CH10Text = mDataMap["DP6CH10"];
             DP6CH11Text = mDataMap["DP6CH11"];
             // Each assignment raises PropertyChanged only for cells whose value differs, so a
             // reload of identical data causes no notifications.
             DP6CH12Text = mDataMap["DP6CH12"];
        }

        /// <summary>
        /// Sets every one of the 72 keys to 0, creating them if absent; this is what guarantees a
        /// complete map before parsing and before SetDataFromMap.
        /// </summary>
        void ResetData()
        {
            // The indexer adds a missing key or overwrites an existing one, so this works both on
            // the new empty map and on a filled one.
            mDataMap["DP1CH1"] = 0;
            mDataMap["DP1CH2"] = 0;
            mDataMap["DP1CH3"] = 0;
            mDataMap["DP1CH4"] = 0;

            mDataMap["DP1CH5"] = 0;
            mDataMap["DP1CH6"] = 0;
            mDataMap["DP1CH7"] = 0;
            mDataMap["DP1CH8"] = 0;

            mDataMap["DP1CH9"] = 0;
            mDataMap["DP1CH10"] = 0;
            mDataMap["DP1CH11"] = 0;
            mDataMap["DP1CH12"] = 0;

            mDataMap["DP2CH1"] = 0;
            mDataMap["DP2CH2"] = 0;
            mDataMap["DP2CH3"] = 0;
            mDataMap["DP2CH4"] = 0;

            mDataMap["DP2CH5"] = 0;
            mDataMap["DP2CH6"] = 0;
            mDataMap["DP2CH7"] = 0;
            mDataMap["DP2CH8"] = 0;

            mDataMap["DP2CH9"] = 0;
            mDataMap["DP2CH10"] = 0;
            mDataMap["DP2CH11"] = 0;
            mDataMap["DP2CH12"] = 0;

            mDataMap["DP3CH1"] = 0;
            mDataMap["DP3CH2"] = 0;
            mDataMap["DP3CH3"] = 0;
            mDataMap["DP3CH4"] = 0;

            mDataMap["DP3CH5"] = 0;
            mDataMap["DP3CH6"] = 0;
            mDataMap["DP3CH7"] = 0;
            mDataMap["DP3CH8"] = 0;

            mDataMap["DP3CH9"] = 0;
            mDataMap["DP3CH10"] = 0;
            mDataMap["DP3CH11"] = 0;
            mDataMap["DP3CH12"] = 0;

            mDataMap["DP4CH1"] = 0;
            mDataMap["DP4CH2"] = 0;
            mDataMap["DP4CH3"] = 0;
            mDataMap["DP4CH4"] = 0;

            mDataMap["DP4CH5"] = 0;
            mDataMap["DP4CH6"] = 0;
            mDataMap["DP4CH7"] = 0;
            mDataMap["DP4CH8"] = 0;

            mDataMap["DP4CH9"] = 0;
            mDataMap["DP4CH10"] = 0;
            mDataMap["DP4CH11"] = 0;
            mDataMap["DP4CH12"] = 0;

            mDataMap["DP5CH1"] = 0;
            mDataMap["DP5CH2"] = 0;
            mDataMap["DP5CH3"] = 0;
            mDataMap["DP5CH4"] = 0;

            mDataMap["DP5CH5"] = 0;
            mDataMap["DP5CH6"] = 0;
            mDataMap["DP5CH7"] = 0;
            mDataMap["DP5CH8"] = 0;

            mDataMap["DP5CH9"] = 0;
            mDataMap["DP5CH10"] = 0;
            mDataMap["DP5CH11"] = 0;
            mDataMap["DP5CH12"] = 0;

            mDataMap["DP6CH1"] = 0;
            mDataMap["DP6CH2"] = 0;
            mDataMap["DP6CH3"] = 0;
            mDataMap["DP6CH4"] = 0;

            mDataMap["DP6CH5"] = 0;
            mDataMap["DP6CH6"] = 0;
            mDataMap["DP6CH7"] = 0;
            mDataMap["DP6CH8"] = 0;

            mDataMap["DP6CH9"] = 0;
            mDataMap["DP6CH10"] = 0;
            mDataMap["DP6CH11"] = 0;
            // After this line the map holds exactly the 72 keys used by the table, all zero, and
            // the bound properties are unchanged until SetDataFromMap runs.
            mDataMap["DP6CH12"] = 0;
        }

    }
}
