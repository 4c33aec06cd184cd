/*
 * Two bindable data models for the test station, both raising INotifyPropertyChanged so WPF
 * bindings refresh when a value is assigned. TestRecordModel holds one test record. Its default
 * constructor fills in standard sampling rates, durations and temperature limits, and its copy
 * constructor clones another record field by field. Most setters raise a notification only when
 * the value really changes. Setting Notes also rebuilds TestName from Model and SerialNumber.
 * XmlBinModel pairs a configuration file's name with its path and notifies on every assignment.
 */
using System;
using System.ComponentModel;

namespace Wpf.Ui.Demo.Simple.Models
{
    public class TestRecordModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by the notifying setters below. Id, NoiseDataStr, ZeroValueDataStr,
        /// KeepLoadingDataStr and CommunicateResult are plain auto-properties and never raise it,
        /// so a bound view will not refresh when only those change.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the name of the property whose setter calls this, so setters
        /// pass no argument. The null-conditional call does nothing when nothing is subscribed, for
        /// example during construction.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Defaults go through the public setters, so each goes through the same
        /// compare-then-notify logic. TestTime = null and MinTemperature = 0 already equal the
        /// field defaults, so their setters change nothing. All four sampling rates start at 200
        /// and all statistics durations at 5.
        /// </summary>
        public TestRecordModel() 
        {
            TestTime = null;
            NoiseSamplingFrequency = 200;
            NoiseStatisticsTimeLength = 5;

            ZeroValueSamplingFrequency = 200;
            KeepLoadingSamplingFrequency = 200;
            ZeroValueStatisticsTimeLength = 5;
            KeepLoadingStatisticsTimeLength = 5;

            TemperatureInterval = 150;
            MaxTemperature = 100;
            TemperatureSamplingFrequency = 200;
            TemperatureStatisticsTimeLength = 5;
            MinTemperature = 0;
            IsLimitTemperature = true;

            // Default weight entry is a comma-separated list of seven fields, and the temperature
            // index starts at "1". Code that reads these strings should expect this format in a
            // new record.
            IncreaseWeightDataStr = "1,FX,0,0,0,0,0";
            TemperatureIndexStr = "1";
        }

        /// <summary>
        /// Copies the private backing members directly, so no PropertyChanged fires and the Notes
        /// setter's TestName rebuild is skipped, which keeps the source's TestName exactly.
        /// SendConfigStr, ReceiveConfigStr, KeepLoadingDataStr and CommunicateResult are
        /// copied as well. Every copied member is a value type, a nullable
        /// or an immutable string, so later edits to either object do not show in the other.
        /// </summary>
        public TestRecordModel(TestRecordModel source)
        {
            Id = source.Id;
            _TestName = source._TestName;
            _Model = source._Model;
            _SerialNumber = source._SerialNumber;
            _TestTime = source._TestTime;
            _TestEquipmentNumber = source._TestEquipmentNumber;
            _Operator = source._Operator;
            _Notes = source._Notes;
            _NoiseSamplingFrequency = source._NoiseSamplingFrequency;
            _NoiseStatisticsTimeLength = source._NoiseStatisticsTimeLength;
            NoiseDataStr = source.NoiseDataStr;
            _ZeroValueSamplingFrequency = source._ZeroValueSamplingFrequency;
            _ZeroValueStatisticsTimeLength = source._ZeroValueStatisticsTimeLength;
            ZeroValueDataStr = source.ZeroValueDataStr;
            _TemperatureSamplingFrequency = source._TemperatureSamplingFrequency;
            _TemperatureStatisticsTimeLength = source._TemperatureStatisticsTimeLength;
            _TemperatureInterval = source._TemperatureInterval;
            _MaxTemperature = source._MaxTemperature;
            _MinTemperature = source._MinTemperature;
            _IsLimitTemperature = source._IsLimitTemperature;
            _IncreaseWeightDataStr = source._IncreaseWeightDataStr;
            _DiretionDataStr = source._DiretionDataStr;
            _TemperatureIndexStr = source._TemperatureIndexStr;
            _KeepLoadingSamplingFrequency = source._KeepLoadingSamplingFrequency;
            _KeepLoadingStatisticsTimeLength = source._KeepLoadingStatisticsTimeLength;
            _SendConfigStr = source._SendConfigStr;
            _ReceiveConfigStr = source._ReceiveConfigStr;
            KeepLoadingDataStr = source.KeepLoadingDataStr;
            CommunicateResult = source.CommunicateResult;
        }
        /// <summary>
        /// Plain property with no notification; the copy constructor carries it over.
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// The backing members in this class are private auto-properties rather than fields; they
        /// behave the same for storage and are what the copy constructor reads.
        /// </summary>
        private string _TestName { get; set; }
        public string TestName
        {
            get { return _TestName; }
            // Unlike the other setters, this one raises PropertyChanged even when the value is
            // unchanged, because it does no equality check first.
            set
            {
                _TestName = value;
                OnPropertyChanged();
            }
        }
        private string _Model { get; set; }
        public string Model
        {
            get { return _Model; }
            set
            {
                // The comparison reads through the getter. String != compares ordinally by value,
                // so assigning an equal string fires nothing, while null versus "" still counts as
                // a change.
                if (Model != value)
                {
                    _Model = value;
                    OnPropertyChanged();
                }
            }
        }
        private string _SerialNumber { get; set; }
        public string SerialNumber
        {
            get { return _SerialNumber; }
            set
            {
                if (SerialNumber != value)
                {
                    _SerialNumber = value;
                    OnPropertyChanged();
                }
            }
        }
        private DateTime? _TestTime { get; set; }
        public DateTime? TestTime
        {
            get { return _TestTime; }
            set
            {
                // Lifted comparison on DateTime?: null to null is no change, and null to any time
                // is a change.
                if (TestTime != value)
                {
                    _TestTime = value;
                    OnPropertyChanged();
                }
            }
        }
        private string _TestEquipmentNumber { get; set; }
        public string TestEquipmentNumber
        {
            get { return _TestEquipmentNumber; }
            set
            {
                if (TestEquipmentNumber != value)
                {
                    _TestEquipmentNumber = value;
                    OnPropertyChanged();
                }
            }
        }
        private string _Operator { get; set; }
        public string Operator
        {
            get { return _Operator; }
            set
            {
                if (Operator != value)
                {
                    _Operator = value;
                    OnPropertyChanged();
                }
            }
        }
        private string _Notes { get; set; }
        public string Notes
        {
            get { return _Notes; }
            set
            {
                // A change to Notes also regenerates TestName, and TestName's notification fires
                // before Notes'. Editing Model or SerialNumber alone leaves TestName as it was.
                if (Notes != value)
                {
                    _Notes = value;
                    // Example: Model "A1" and SerialNumber "007" give "A1SN007". A null part
                    // concatenates as empty text, so Model null with SerialNumber "5" gives "SN5".
                    TestName = Model + "SN" + SerialNumber;
                    OnPropertyChanged();
                }
            }
        }

        private int _NoiseSamplingFrequency { get; set; }
        public int NoiseSamplingFrequency
        {
            get { return _NoiseSamplingFrequency; }
            set
            {
                if (NoiseSamplingFrequency != value)
                {
                    _NoiseSamplingFrequency = value;
                    OnPropertyChanged();
                }
            }
        }
        private int _NoiseStatisticsTimeLength { get; set; }
        public int NoiseStatisticsTimeLength
        {
            get { return _NoiseStatisticsTimeLength; }
            set
            {
                if (NoiseStatisticsTimeLength != value)
                {
                    _NoiseStatisticsTimeLength = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Holds the noise data as text with no change notification; its format is set by whatever
        /// code writes it.
        /// </summary>
        public string NoiseDataStr { get; set; }

        private int _ZeroValueSamplingFrequency { get; set; }
        public int ZeroValueSamplingFrequency
        {
            get { return _ZeroValueSamplingFrequency; }
            set
            {
                if (ZeroValueSamplingFrequency != value)
                {
                    _ZeroValueSamplingFrequency = value;
                    OnPropertyChanged();
                }
            }
        }
        private int _ZeroValueStatisticsTimeLength { get; set; }
        public int ZeroValueStatisticsTimeLength
        {
            get { return _ZeroValueStatisticsTimeLength; }
            set
            {
                if (ZeroValueStatisticsTimeLength != value)
                {
                    _ZeroValueStatisticsTimeLength = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Zero-value data as plain text; setting it raises no notification.
        /// </summary>
        public string ZeroValueDataStr { get; set; }
        private int _TemperatureStatisticsTimeLength { get; set; }
        public int TemperatureStatisticsTimeLength
        {
            get { return _TemperatureStatisticsTimeLength; }
            set
            {
                if (TemperatureStatisticsTimeLength != value)
                {
                    _TemperatureStatisticsTimeLength = value;
                    OnPropertyChanged();
                }
            }
        }
        private int _TemperatureSamplingFrequency { get; set; }
        public int TemperatureSamplingFrequency
        {
            get { return _TemperatureSamplingFrequency; }
            set
            {
                if (TemperatureSamplingFrequency != value)
                {
                    _TemperatureSamplingFrequency = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Integer setting that defaults to 150 in the parameterless constructor. No range is
        /// checked here.
        /// </summary>
        private int _TemperatureInterval { get; set; }
        public int TemperatureInterval
        {
            get { return _TemperatureInterval; }
            set
            {
                if (TemperatureInterval != value)
                {
                    _TemperatureInterval = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Double comparison: assigning NaN counts as a change every time, because NaN != NaN is
        /// true.
        /// </summary>
        private double _MaxTemperature { get; set; }
        public double MaxTemperature
        {
            get { return _MaxTemperature; }
            set
            {
                if (MaxTemperature != value)
                {
                    _MaxTemperature = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Backing member for MinTemperature, which is declared further down. Member order has no
        /// effect on behaviour.
        /// </summary>
        private double _MinTemperature { get; set; }
        /// <summary>
        /// Defaults to true. Nothing in this class ties it to MinTemperature or MaxTemperature or
        /// checks that the minimum stays below the maximum.
        /// </summary>
        public bool IsLimitTemperature
        {
            get { return _IsLimitTemperature; }
            set
            {
                if (IsLimitTemperature != value)
                {
                    _IsLimitTemperature = value;
                    OnPropertyChanged();
                }
            }
        }
        private bool _IsLimitTemperature { get; set; }
        public double MinTemperature
        {
            get { return _MinTemperature; }
            set
            {
                if (MinTemperature != value)
                {
                    _MinTemperature = value;
                    OnPropertyChanged();
                }
            }
        }
        private string _IncreaseWeightDataStr { get; set; }
        public string IncreaseWeightDataStr
        {
            get { return _IncreaseWeightDataStr; }
            set
            {
                if (IncreaseWeightDataStr != value)
                {
                    _IncreaseWeightDataStr = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// The configuration strings sent and received are stored as given, with no parsing. The
        /// copy constructor carries them over.
        /// </summary>
        private string _SendConfigStr { get; set; }
        public string SendConfigStr
        {
            get { return _SendConfigStr; }
            set
            {
                if (SendConfigStr != value)
                {
                    _SendConfigStr = value;
                    OnPropertyChanged();
                }
            }
        }

        private string _ReceiveConfigStr { get; set; }
        public string ReceiveConfigStr
        {
            get { return _ReceiveConfigStr; }
            set
            {
                if (ReceiveConfigStr != value)
                {
                    _ReceiveConfigStr = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Direction-test data, copied by the copy constructor. Unlike NoiseDataStr and
        /// ZeroValueDataStr, it notifies on change.
        /// </summary>
        private string _DiretionDataStr { get; set; }
        public string DiretionDataStr
        {
            get { return _DiretionDataStr; }
            set
            {
                if (DiretionDataStr != value)
                {
                    _DiretionDataStr = value;
                    OnPropertyChanged();
                }
            }
        }
        private string _TemperatureIndexStr { get; set; }
        public string TemperatureIndexStr
        {
            get { return _TemperatureIndexStr; }
            set
            {
                if (TemperatureIndexStr != value)
                {
                    _TemperatureIndexStr = value;
                    OnPropertyChanged();
                }
            }
        }
        private int _KeepLoadingSamplingFrequency { get; set; }
        public int KeepLoadingSamplingFrequency
        {
            get { return _KeepLoadingSamplingFrequency; }
            set
            {
                if (KeepLoadingSamplingFrequency != value)
                {
                    _KeepLoadingSamplingFrequency = value;
                    OnPropertyChanged();
                }
            }
        }
        private int _KeepLoadingStatisticsTimeLength { get; set; }
        public int KeepLoadingStatisticsTimeLength
        {
            get { return _KeepLoadingStatisticsTimeLength; }
            set
            {
                if (KeepLoadingStatisticsTimeLength != value)
                {
                    _KeepLoadingStatisticsTimeLength = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Sustained-load data and the communication result are plain properties with no
        /// notification, and the copy constructor copies them.
        /// </summary>
        public string KeepLoadingDataStr { get; set; }
        public string CommunicateResult { get; set; }
    }
    /// <summary>
    /// Names one configuration file and where it is stored. Both setters notify on every assignment
    /// without checking equality, so re-setting the same value still refreshes bindings.
    /// </summary>
    public class XmlBinModel : INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        private string _FileName { get; set; }
        public string FileName
        {
            get { return _FileName; }
            set
            {
                // No validation: null, empty or mismatched name and path are accepted as given.
                _FileName = value;
                OnPropertyChanged();
            }
        }
        private string _FilePath { get; set; }
        public string FilePath
        {
            get { return _FilePath; }
            set
            {
                _FilePath = value;
                OnPropertyChanged();
            }
        }
    }
}
