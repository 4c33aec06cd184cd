/*
 * Keeps the curve duration in two places: a static copy loaded from the SystemSettings INI section
 * at construction, and a bound property the view edits. Init copies the static value into the
 * property, so it must run first or the property reads 0. SaveData checks the property, then
 * updates the static copy and the file together.
 */
using System;
using System.Windows;
using System.ComponentModel;
using Wpf.Ui.Demo.Simple.Common;

namespace Wpf.Ui.Demo.Simple.ViewModels
{
    public class SystemSettingsViewModel : INotifyPropertyChanged
    {
        public IniParserHelper mIniParserHelper;
        public event PropertyChangedEventHandler? PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName){PropertyChanged?.Invoke(this,new PropertyChangedEventArgs(propertyName));}
        #region Settings
        private int _realtimecurvedisplayduration;
        /// <summary>
        /// Static, so every instance and any other code reading it sees the last loaded or saved
        /// value, never unsaved edits.
        /// </summary>
        public static int G_Realtimecurvedisplayduration;//实时曲线显示时常
        #endregion Settings
        public SystemSettingsViewModel()
        {
            mIniParserHelper = MainWindow.mIniParserHelper;
            ReadIniFile();
        }
        #region 方法函数
        public void ReadIniFile()//读取配置文件
        {
            G_Realtimecurvedisplayduration = mIniParserHelper.ReadInt("SystemSettings", "Realtimecurvedisplayduration", 3);
        }
        public void Init()
        {
            Realtimecurvedisplayduration = G_Realtimecurvedisplayduration;
        }
        public Boolean SaveData()
        {
            // Rejects 0 or 61, for example, with false and leaves the static copy and the file
            // unchanged; 1 and 60 pass.
            if(Realtimecurvedisplayduration <= 0 || Realtimecurvedisplayduration > 60)
            {
                return false;
            }
            G_Realtimecurvedisplayduration = Realtimecurvedisplayduration;
            mIniParserHelper.WriteInt("SystemSettings", "Realtimecurvedisplayduration", Realtimecurvedisplayduration);//实时曲线显示时常(3Min)
            return true;
        }
        #endregion 方法函数
        #region 属性
        public int Realtimecurvedisplayduration
        {
            get { return _realtimecurvedisplayduration; }
            set
            {
                // Skips notification when the value is unchanged, such as Init reassigning the
                // same number.
                if (Realtimecurvedisplayduration != value)
                {
                    _realtimecurvedisplayduration = value;
                    OnPropertyChanged("Realtimecurvedisplayduration");
                }
            }
        }
        #endregion 属性
    }
}
