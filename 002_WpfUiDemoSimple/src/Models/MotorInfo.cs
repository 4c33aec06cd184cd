/*
 * Holds the live status and settings of one motor drive, identified by Id. The display strings
 * raise PropertyChanged on every set, while MotorStatusEnum, Statusword and PositionActualValue
 * are plain members that bindings are not told about. Target position and running speed are also
 * written to the settings file whenever they are set, and Assign copies status fields from another
 * instance.
 */
using System.ComponentModel;

namespace Wpf.Ui.Demo.Simple.Models
{
    public class MotorInfo:INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        public MotorStatus MotorStatusEnum { get; set; }
        private string _CommunicationStatus { get; set; }
        public string CommunicationStatus
        {
            get
            {
                return _CommunicationStatus;
            }

            set
            {
                _CommunicationStatus = value;
                OnPropertyChanged("CommunicationStatus");
            }
        }

        private string _Operatingstatus { get; set; }
        public string Operatingstatus
        {
            get
            {
                return _Operatingstatus;
            }

            set
            {
                _Operatingstatus = value;
                OnPropertyChanged("Operatingstatus");
            }
        }

        public ushort Statusword;
        public int PositionActualValue;


        private string _PositionFeedback { get; set; }
        public string PositionFeedback
        {
            get
            {
                return _PositionFeedback;
            }

            set
            {
                _PositionFeedback = value;
                OnPropertyChanged("PositionFeedback");
            }
        }

        private string _ErrorCode { get; set; }
        public string ErrorCode
        {
            get
            {
                return _ErrorCode;
            }

            set
            {
                _ErrorCode = value;
                OnPropertyChanged("ErrorCode");
            }
        }

        private int _Targetlocation { get; set; }
        public int Targetlocation
        {
            get
            {
                return _Targetlocation;
            }

            set
            {
                _Targetlocation = value;
                // Saved under section "Config" with Id appended to the key, e.g. Id 2 writes
                // "Targetlocation2"; this happens on every set, even with an unchanged value.
                MainWindow.mIniParserHelper.WriteInt("Config", "Targetlocation" + Id.ToString(), _Targetlocation);
                OnPropertyChanged("Targetlocation");
            }
        }

        private int _Runningspeed { get; set; }
        public int Runningspeed
        {
            get
            {
                return _Runningspeed;
            }

            set
            {
                _Runningspeed = value;
                // Same per-motor keying as Targetlocation, e.g. "Runningspeed2" for Id 2.
                MainWindow.mIniParserHelper.WriteInt("Config", "Runningspeed" + Id.ToString(), _Runningspeed);
                OnPropertyChanged("Runningspeed");
            }
        }

        public int Id;

        /// <summary>
        /// Copies only the enum state, communication status, position feedback and error code;
        /// Operatingstatus, Statusword, PositionActualValue, target, speed and Id stay as they are.
        /// A null argument leaves this instance unchanged.
        /// </summary>
        public void Assign(MotorInfo other)
        {
            if (other == null) return;
            MotorStatusEnum = other.MotorStatusEnum;
            CommunicationStatus = other.CommunicationStatus;
            PositionFeedback = other.PositionFeedback;
            ErrorCode = other.ErrorCode;
        }

        /// <summary>
        /// Target and speed are not assigned here, so creating a motor writes nothing to the
        /// settings file; both start at 0.
        /// </summary>
        public MotorInfo(int id)
        {
            CommunicationStatus = "None";
            MotorStatusEnum = MotorStatus.Unknown;
            Id = id;
        }
    }
#if false // a second MotorStatus (other members, none used); Models/MotorStatus.cs is the one the code uses
    /// <summary>
    /// States held in MotorStatusEnum; the constructor starts every motor at Unknown.
    /// </summary>
    public enum MotorStatus
    {
        Unknown,
        NoStatus,
        Initializer,
        NoJam,
        Jam,
        ReadyToTiger,
        Trigering,
        TrigerOk,
        TrigerErr,
        ReadStatus,
        ReadyToTigerShutteown,
        TrigerShutteown,
        TrigerOkShutteown,
        ReadyToTigerFAULTRESET,
        TrigerFAULTRESET,
        TrigerOkFAULTRESET,
        ReadyToSetLSpeed,
        ReadyToSetUSpeed,
        TrigerOkSetSpeed,
        ReadyToEnabled,
        TrigerOkEnabled,

    }
#endif

}
