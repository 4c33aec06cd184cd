/*
 * Provides the password change panel that LoginManager places in a holder grid. The current rank
 * sets whether the panel is enabled: the constructor checks it through IsCanChangeConfig, and
 * LoginManager.OnRefreshUI checks it again each time the control loads. Label texts come from the
 * shared language manager and are reapplied when the language changes. The subscription to
 * language changes is dropped on Unloaded and restored on Loaded. A click checks the three
 * password boxes locally, then hands the current and new passwords to LoginManager, which compares
 * the current one with the stored value before overwriting it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace gallaRo
{
    /// <summary>
    /// ChangePasswordControl.xaml 的交互逻辑
    /// </summary>
    public partial class ChangePasswordControl : UserControl
    {
        /// <summary>
        /// Owner that supplies the rank check, the UI refresh and the stored-password update; the
        /// same instance also keeps this control in a field so OnRefreshUI can toggle it.
        /// </summary>
        private LoginManager mLoginManager;
        //LANGUAGE
        private sriModernUI.LanguageManager mLanguageManager;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="manager"></param>
        public ChangePasswordControl(LoginManager manager, sriModernUI.LanguageManager languageManager)
        {
            // Must run first: the named labels, button and password boxes used below exist only
            // after the XAML is built.
            InitializeComponent();

            mLoginManager = manager;

            // Only the manager and designer ranks, in either language, enable the panel; the
            // operator rank that LoginManager starts with leaves it disabled.
            if (mLoginManager.IsCanChangeConfig() == true)
            {
                IsEnabled = true;
            }
            else
            {
                IsEnabled = false;
            }

            //LANGUAGE
            mLanguageManager = languageManager; ;
            // Subscribed here so language switches reach the control even before it is loaded; the
            // Loaded handler removes and re-adds it, so it stays registered once.
            mLanguageManager.OnChangeLanguage += OnChangeLanguage;

            // Registers the label keys with their Chinese and English texts before OnSetLanguage
            // below looks them up.
            mLanguageManager.AddLanguage("ChangePasswordControl_Password", "密码", "Password");
            mLanguageManager.AddLanguage("ChangePasswordControl_NewPassword", "新密码", "New Password");
            mLanguageManager.AddLanguage("ChangePasswordControl_CheckPassword", "确认密码", "Check Password");
            mLanguageManager.AddLanguage("ChangePasswordControl_ChangePassword", "修改", "Change Password");

            // Applies the current language at once, so the labels are filled before the control is
            // first shown.
            OnSetLanguage();

            //窗口显示时
            this.Loaded += ChangePasswordControl_Loaded;
            this.Unloaded += ChangePasswordControl_Unloaded;


        }

        private void ChangePasswordControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Removing first makes the add idempotent. After the constructor's subscription,
            // removing and adding leaves one registration. After an earlier Unloaded, the removal
            // does nothing and the add restores it.
            mLanguageManager.OnChangeLanguage -= OnChangeLanguage;
            mLanguageManager.OnChangeLanguage += OnChangeLanguage;
            OnSetLanguage();
            // Re-evaluates IsEnabled for this control and the new-account control from the rank
            // now held, so a login made after construction takes effect when the panel is shown
            // again.
            mLoginManager.OnRefreshUI();
        }

        private void ChangePasswordControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stops the shared manager from updating the labels of a control that has left the
            // visual tree.
            mLanguageManager.OnChangeLanguage -= OnChangeLanguage;
        }

        //LANGUAGE
        public bool OnChangeLanguage(sriModernUI.SYSTEM_LANGUAGE language)
        {
            //修改语言
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new Action(() =>
            {
                // Dispatcher.Invoke runs this synchronously on the UI thread, so the language
                // event may be raised from any thread; the handler then reports true.
                OnSetLanguage();
            }));

            return true;
        }

        //LANGUAGE
        public bool OnSetLanguage()
        {

            // Reads each text under the keys registered in the constructor.
            mPasswordLabel.Content = mLanguageManager.GetLanguage("ChangePasswordControl_Password");
            mPasswordNewLabel.Content = mLanguageManager.GetLanguage("ChangePasswordControl_NewPassword");
            mPasswordCheckLabel.Content = mLanguageManager.GetLanguage("ChangePasswordControl_CheckPassword");

            mButtonChangePassword.Content = mLanguageManager.GetLanguage("ChangePasswordControl_ChangePassword");

            return true;
        }


        /// <summary>
        /// 更改密码--按钮响应
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnButtonChangePassword_Click(object sender, RoutedEventArgs e)
        {
            // Checks run in the order current, new, confirm, then match. The first failure shows
            // one localized error and returns without calling LoginManager. Any language other
            // than Chinese gets the English text.
            if (mPassword.Password == "")
            {
                //LANGUAGE
                sriModernUI.ModernUIMessageDialog message = new sriModernUI.ModernUIMessageDialog();

                if (mLanguageManager.mLanguage == sriModernUI.SYSTEM_LANGUAGE.CHINESE)
                {
                    message.ShowDialog("请输入密码！", "错误", MessageBoxButton.OK, MessageBoxImage.Error, sriModernUI.SYSTEM_LANGUAGE.CHINESE);
                }
                else
                {
                    message.ShowDialog("Please enter password!", "ERROR", MessageBoxButton.OK, MessageBoxImage.Error, sriModernUI.SYSTEM_LANGUAGE.ENGLISH);
                }
                return;

            }

            if (mPasswordNew.Password == "")
            {
                //LANGUAGE
                sriModernUI.ModernUIMessageDialog message = new sriModernUI.ModernUIMessageDialog();

                if (mLanguageManager.mLanguage == sriModernUI.SYSTEM_LANGUAGE.CHINESE)
                {
                    message.ShowDialog("请输入新密码！", "错误", MessageBoxButton.OK, MessageBoxImage.Error, sriModernUI.SYSTEM_LANGUAGE.CHINESE);
                }
                else
                {
                    message.ShowDialog("Please enter a new password!", "ERROR", MessageBoxButton.OK, MessageBoxImage.Error, sriModernUI.SYSTEM_LANGUAGE.ENGLISH);
                }
                return;

            }

            if (mPasswordCheck.Password == "")
            {
                //LANGUAGE
                sriModernUI.ModernUIMessageDialog message = new sriModernUI.ModernUIMessageDialog();

                if (mLanguageManager.mLanguage == sriModernUI.SYSTEM_LANGUAGE.CHINESE)
                {
                    message.ShowDialog("请输入确认密码！", "错误", MessageBoxButton.OK, MessageBoxImage.Error, sriModernUI.SYSTEM_LANGUAGE.CHINESE);
                }
                else
                {
                    message.ShowDialog("Please enter a confirmation password!", "ERROR", MessageBoxButton.OK, MessageBoxImage.Error, sriModernUI.SYSTEM_LANGUAGE.ENGLISH);
                }
                return;

            }

            // Only the new and confirm boxes are compared here; the current password is checked
            // later against the stored value.
            if (mPasswordCheck.Password != mPasswordNew.Password)
            {
                //LANGUAGE
                sriModernUI.ModernUIMessageDialog message = new sriModernUI.ModernUIMessageDialog();

                if (mLanguageManager.mLanguage == sriModernUI.SYSTEM_LANGUAGE.CHINESE)
                {
                    message.ShowDialog("两次密码不一致，请核实！", "错误", MessageBoxButton.OK, MessageBoxImage.Error, sriModernUI.SYSTEM_LANGUAGE.CHINESE);
                }
                else
                {
                    message.ShowDialog("The two passwords do not match, please verify!", "ERROR", MessageBoxButton.OK, MessageBoxImage.Error, sriModernUI.SYSTEM_LANGUAGE.ENGLISH);
                }
                return;
            }

            // Returns false when the current password differs from the stored one, when the login
            // type is not the config-file type, or when the configuration access throws; all three
            // show the same failure message. The boxes keep their contents after either outcome.
            if (mLoginManager.OnChangePassword(mPassword.Password, mPasswordNew.Password) == true)
            {
                //LANGUAGE
                sriModernUI.ModernUIMessageDialog message = new sriModernUI.ModernUIMessageDialog();

                if (mLanguageManager.mLanguage == sriModernUI.SYSTEM_LANGUAGE.CHINESE)
                {
                    message.ShowDialog("更改密码！", "成功", MessageBoxButton.OK, MessageBoxImage.Information, sriModernUI.SYSTEM_LANGUAGE.CHINESE);
                }
                else
                {
                    message.ShowDialog("Password changed!", "DONE", MessageBoxButton.OK, MessageBoxImage.Information, sriModernUI.SYSTEM_LANGUAGE.ENGLISH);
                }
                return;

            }
            else
            {
                //LANGUAGE
                sriModernUI.ModernUIMessageDialog message = new sriModernUI.ModernUIMessageDialog();

                if (mLanguageManager.mLanguage == sriModernUI.SYSTEM_LANGUAGE.CHINESE)
                {
                    message.ShowDialog("更改密码失败！", "失败", MessageBoxButton.OK, MessageBoxImage.Error, sriModernUI.SYSTEM_LANGUAGE.CHINESE);
                }
                else
                {
                    message.ShowDialog("Change password failed!", "ERROR", MessageBoxButton.OK, MessageBoxImage.Error, sriModernUI.SYSTEM_LANGUAGE.ENGLISH);
                }

                return;
            }


        }


    }
}
