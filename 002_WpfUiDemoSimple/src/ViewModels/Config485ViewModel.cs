/*
 * Keeps six per-axis multipliers, FX to MZ, both in a static dictionary that other code can read
 * and in the Multiple485 section of the INI file, and exposes editable copies as bindable
 * properties. The constructor loads the dictionary from the INI file. Init copies the dictionary
 * into the properties, and SaveData checks the edited values and writes them back to both places.
 * Edits to the properties stay local until SaveData succeeds.
 */
using SciChart.Core.Extensions;
using System.Collections.Generic;
using System.ComponentModel;
using Wpf.Ui.Demo.Simple.Common;

namespace Wpf.Ui.Demo.Simple.ViewModels
{
    public class Config485ViewModel : INotifyPropertyChanged
    {
        #region 定义
        /// <summary>
        /// This is static, so every instance and any other reader share one table. Each constructor
        /// replaces it with a new dictionary filled from the INI file.
        /// </summary>
        public static Dictionary<string, double> G_485Multiple;
        public IniParserHelper mIniParserHelper;
        private double _FXMultiple; //FX扩大倍数
        private double _FYMultiple; //FY扩大倍数
        private double _FZMultiple; //FZ扩大倍数
        private double _MXMultiple; //MX扩大倍数
        private double _MYMultiple; //MY扩大倍数
        private double _MZMultiple; //MZ扩大倍数
        #endregion
        #region 界面变量通知
        // 接口成员  
        public event PropertyChangedEventHandler PropertyChanged;
        // 这个方法用于触发单个属性上的事件通知  
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
        #region 构造初始化
        public Config485ViewModel()
        {
            G_485Multiple = new Dictionary<string, double>();
            // The helper must be assigned before ReadIniFile, which reads through it.
            mIniParserHelper = MainWindow.mIniParserHelper;
            ReadIniFile();
        }
        #endregion
        #region 数据函数
        /// <summary>
        /// 读取INI文件
        /// </summary>
        public void ReadIniFile()
        {
            G_485Multiple["FX"] = IComparableExtensions.ToDouble(mIniParserHelper.ReadString("Multiple485", "FX", "10"));
            G_485Multiple["FY"] = IComparableExtensions.ToDouble(mIniParserHelper.ReadString("Multiple485", "FY", "10"));
            G_485Multiple["FZ"] = IComparableExtensions.ToDouble(mIniParserHelper.ReadString("Multiple485", "FZ", "10"));
            G_485Multiple["MX"] = IComparableExtensions.ToDouble(mIniParserHelper.ReadString("Multiple485", "MX", "10"));
            G_485Multiple["MY"] = IComparableExtensions.ToDouble(mIniParserHelper.ReadString("Multiple485", "MY", "10"));
            G_485Multiple["MZ"] = IComparableExtensions.ToDouble(mIniParserHelper.ReadString("Multiple485", "MZ", "10"));
        }
        /// <summary>
        /// 初始化
        /// </summary>
        public void Init()
        {
            // Needs all six keys in the dictionary, which the constructor's ReadIniFile call
            // provides; a missing key would make the indexer throw KeyNotFoundException.
            FXMultiple = G_485Multiple["FX"];
            FYMultiple = G_485Multiple["FY"];
            FZMultiple = G_485Multiple["FZ"];
            MXMultiple = G_485Multiple["MX"];
            MYMultiple = G_485Multiple["MY"];
            MZMultiple = G_485Multiple["MZ"];
        }
        /// <summary>
        /// 保存数据
        /// </summary>
        /// <returns></returns>
        public bool SaveData()
        {
            // Rejects the whole set if any factor is zero, returning false and leaving both the
            // dictionary and the INI file untouched. For example, FX 10 with FZ 0 saves nothing.
            // Otherwise the dictionary is updated first, each value is then written with ToString
            // in the current culture, and true is returned.
            if (FXMultiple == 0 || FYMultiple == 0 || FZMultiple == 0 || MXMultiple == 0 || MYMultiple == 0 || MZMultiple == 0)
            {
                return false;
            }
            G_485Multiple["FX"] = FXMultiple;
            G_485Multiple["FY"] = FYMultiple;
            G_485Multiple["FZ"] = FZMultiple;
            G_485Multiple["MX"] = MXMultiple;
            G_485Multiple["MY"] = MYMultiple;
            G_485Multiple["MZ"] = MZMultiple;
            mIniParserHelper.WriteString("Multiple485", "FX", FXMultiple.ToString());
            mIniParserHelper.WriteString("Multiple485", "FY", FYMultiple.ToString());
            mIniParserHelper.WriteString("Multiple485", "FZ", FZMultiple.ToString());
            mIniParserHelper.WriteString("Multiple485", "MX", MXMultiple.ToString());
            mIniParserHelper.WriteString("Multiple485", "MY", MYMultiple.ToString());
            mIniParserHelper.WriteString("Multiple485", "MZ", MZMultiple.ToString());
            return true;
        }
        #endregion
        #region 界面变量
        /// <summary> FX倍数 </summary>
        public double FXMultiple
        {
            get { return _FXMultiple; }
            set
            {
                // These setters only store and announce the value. Nothing reaches the INI file or
                // the shared dictionary until SaveData runs.
                if (FXMultiple != value)
                {
                    _FXMultiple = value;
                    OnPropertyChanged(nameof(FXMultiple));
                }
            }
        }
        /// <summary> FY倍数 </summary>
        public double FYMultiple
        {
            get { return _FYMultiple; }
            set
            {
                if (FYMultiple != value)
                {
                    _FYMultiple = value;
                    OnPropertyChanged(nameof(FYMultiple));
                }
            }
        }
        /// <summary> FZ倍数 </summary>
        public double FZMultiple
        {
            get { return _FZMultiple; }
            set
            {
                if (FZMultiple != value)
                {
                    _FZMultiple = value;
                    OnPropertyChanged(nameof(FZMultiple));
                }
            }
        }
        /// <summary> MX倍数 </summary>
        public double MXMultiple
        {
            get { return _MXMultiple; }
            set
            {
                if (MXMultiple != value)
                {
                    _MXMultiple = value;
                    OnPropertyChanged(nameof(MXMultiple));
                }
            }
        }
        /// <summary> MY倍数 </summary>
        public double MYMultiple
        {
            get { return _MYMultiple; }
            set
            {
                if (MYMultiple != value)
                {
                    _MYMultiple = value;
                    OnPropertyChanged(nameof(MYMultiple));
                }
            }
        }
        /// <summary> MZ倍数 </summary>
        public double MZMultiple
        {
            get { return _MZMultiple; }
            set
            {
                if (MZMultiple != value)
                {
                    _MZMultiple = value;
                    OnPropertyChanged(nameof(MZMultiple));
                }
            }
        }
        #endregion
    }
}
