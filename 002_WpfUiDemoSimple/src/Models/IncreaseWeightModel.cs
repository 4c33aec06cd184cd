/*
 * Holds one weight-calibration row: the weight name plus zero, load, actual loading and self-error
 * readings, each raising PropertyChanged only when its value actually changes.
 */
using System.ComponentModel;

namespace Wpf.Ui.Demo.Simple.Models
{
    public class IncreaseWeightModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// 砝码
        /// </summary>
        public string Name { get; set;}
        /// <summary>
        /// 归零
        /// </summary>
        public double _Zero { get; set; }
        /// <summary>
        /// Each value lives in a public underscore-prefixed auto-property; assigning that directly
        /// skips notification, while this setter compares with exact double equality and ignores
        /// equal writes.
        /// </summary>
        public double Zero
        {
            get { return _Zero; }
            set
            {
                if (Zero != value)
                {
                    _Zero = value;
                    // The property name is passed as a literal, so it must be kept in step with
                    // the property by hand.
                    OnPropertyChanged("Zero");
                }

            }
        }
        /// <summary>
        /// 加载
        /// </summary>
        public double _Load { get; set; }
        public double Load
        {
            get { return _Load; }
            set
            {
                if (Load != value)
                {
                    _Load = value;
                    OnPropertyChanged("Load");
                }

            }
        }

        public double _ActualLoading { get; set; }
        /// <summary>
        /// 实际加载
        /// </summary>
        public double ActualLoading
        {
            get { return _ActualLoading; }
            set
            {
                if (ActualLoading != value)
                {
                    _ActualLoading = value;
                    OnPropertyChanged("ActualLoading");
                }

            }
        }
        /// <summary>
        /// 自身误差
        /// </summary>
        public double _SelfError { get; set; }
        public double SelfError
        {
            get { return _SelfError; }
            set
            {
                if (SelfError != value)
                {
                    _SelfError = value;
                    OnPropertyChanged("SelfError");
                }

            }
        }
    }
}
