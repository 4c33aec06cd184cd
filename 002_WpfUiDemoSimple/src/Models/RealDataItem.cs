/*
 * Holds one channel's live reading for display: raw numbers kept without notification, the
 * formatted strings and colour that bindings show, and a display checkbox saved to the settings
 * file.
 */
using Wpf.Ui.Demo.Simple.ViewModels;
using System.ComponentModel;

namespace Wpf.Ui.Demo.Simple.Models
{
    public class RealDataItem : INotifyPropertyChanged
    {
        private bool _isChecked;
        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                // Saved on every set in section "DisPlay" keyed by CheckBoxContent, which is read
                // at that moment, so CheckBoxContent should be assigned first.
                _isChecked = value;
                RDPageViewModel.mIniParserHelper.WriteBool("DisPlay", CheckBoxContent, _isChecked);
                OnPropertyChanged("IsChecked");
            }
        }

        private string _checkBoxContent;
        public string CheckBoxContent
        {
            get
            {
                return _checkBoxContent;
            }
            set
            {
                _checkBoxContent = value;
                OnPropertyChanged("CheckBoxContent");
            }
        }

        public int channelIndex { get; set; }   
        /// <summary>
        /// Changing a numeric property alone does not refresh the view; only setting the matching
        /// Show string does.
        /// </summary>
        public double Value { get; set; }  
        public string _ShowValue { get; set; }
        public string ShowValue
        {
            get
            {
                return _ShowValue;
            }
            set
            {
                _ShowValue = value;
                OnPropertyChanged("ShowValue");
            }
        }
        public double OringinValue { get; set; }
        public double CalcValue { get; set; }
        public double Vpp { get; set; }
        public string _ShowVpp { get; set; }
        public string ShowVpp
        {
            get
            {
                return _ShowVpp;
            }
            set
            {
                _ShowVpp = value;
                OnPropertyChanged("ShowVpp"); ;
            }
        }
        public double Offset { get; set; }
        public string _ShowOffset { get; set; }
        public string ShowOffset
        {
            get
            {
                return _ShowOffset;
            }
            set
            {
                _ShowOffset = value;
                OnPropertyChanged("ShowOffset");
            }
        }

        /// <summary>
        /// A System.Windows.Media.Color rather than a brush; the setter notifies even when the
        /// colour is the same.
        /// </summary>
        private System.Windows.Media.Color _ShowColor;
        public System.Windows.Media.Color ShowColor
        {
            get
            {
                return _ShowColor;
            }
            set
            {
                _ShowColor = value;
                OnPropertyChanged("ShowColor");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Takes the name explicitly; every setter here passes it as a string literal.
        /// </summary>
        protected virtual void OnPropertyChanged(string  propertyName )
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
