/*
 * Provides the login panel. The account box is prefilled from the login name that LoginManager
 * read from configuration. Clicking the button passes the account and password to
 * LoginManager.OnLogin, which sets the current name and rank on success. Enter in the account box
 * moves focus to the password box, and Enter there moves it to the login button. Labels follow the
 * shared language manager, with the same subscribe, unload and reload handling as the
 * change-password panel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace gallaRo
{
    /// <summary>
    /// LoginControl.xaml 的交互逻辑
    /// </summary>
    public partial class LoginControl : UserControl
    {
        private LoginManager mLoginManager;

        //LANGUAGE
        private sriModernUI.LanguageManager mLanguageManager;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="loginManager"></param>
        public LoginControl(LoginManager loginManager, sriModernUI.LanguageManager languageManager)
        {
            InitializeComponent();

            mLoginManager = loginManager;
            // Shows the stored account name, or an empty string when loading it from configuration
            // failed.
            mAccount.Text = mLoginManager.GetLoginName();

            //LANGUAGE
            mLanguageManager = languageManager; ;
            mLanguageManager.OnChangeLanguage += OnChangeLanguage;
            // Removing before adding keeps exactly one subscription across repeated loads; the
            // Unloaded handler below drops it while the control is off screen.
            Loaded += (s, e) => { mLanguageManager.OnChangeLanguage -= OnChangeLanguage; mLanguageManager.OnChangeLanguage += OnChangeLanguage; OnSetLanguage(); };
            Unloaded += (s, e) => mLanguageManager.OnChangeLanguage -= OnChangeLanguage;

            mLanguageManager.AddLanguage("LoginControl_Account", "账号", "Account");
            mLanguageManager.AddLanguage("LoginControl_Password", "密码", "Password");
            mLanguageManager.AddLanguage("LoginControl_Login", "登录", "Login");

            OnSetLanguage();

        }


        //LANGUAGE
        public bool OnChangeLanguage(sriModernUI.SYSTEM_LANGUAGE language)
        {
            //修改语言
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new Action(() =>
            {
                // Invoke marshals to the UI thread and waits, so the labels are updated before the
                // handler returns.
                OnSetLanguage();
            }));

            return true;
        }

        //LANGUAGE
        public bool OnSetLanguage()
        {

            mAccountLabel.Content = mLanguageManager.GetLanguage("LoginControl_Account");
            mPasswordLabel.Content = mLanguageManager.GetLanguage("LoginControl_Password");
            mButtonLogin.Content = mLanguageManager.GetLanguage("LoginControl_Login");

            return true;
        }

        private void OnButtonLogin_Click(object sender, RoutedEventArgs e)
        {
            OnButtonLogin();
        }

        /// <summary>
        /// 登录--按钮响应
        /// </summary>
        private void OnButtonLogin()
        {
            // A true result means the manager's name and rank were updated. Nothing is refreshed
            // here: panels whose enabled state depends on the rank pick it up through OnRefreshUI
            // when they next load.
            if (mLoginManager.OnLogin(mAccount.Text, mPassword.Password) == true)
            {
                //LANGUAGE
                sriModernUI.ModernUIMessageDialog message = new sriModernUI.ModernUIMessageDialog();

                if (mLanguageManager.mLanguage == sriModernUI.SYSTEM_LANGUAGE.CHINESE)
                {
                    message.ShowDialog("账号【" + mAccount.Text + "】已经成功登录！", "成功", MessageBoxButton.OK, MessageBoxImage.Information, sriModernUI.SYSTEM_LANGUAGE.CHINESE);
                }
                else
                {
                    message.ShowDialog("Accoun [" + mAccount.Text + "] logged in!", "Done", MessageBoxButton.OK, MessageBoxImage.Information, sriModernUI.SYSTEM_LANGUAGE.ENGLISH);
                }
                return;
            }
            else
            {
                //LANGUAGE
                sriModernUI.ModernUIMessageDialog message = new sriModernUI.ModernUIMessageDialog();

                if (mLanguageManager.mLanguage == sriModernUI.SYSTEM_LANGUAGE.CHINESE)
                {
                    message.ShowDialog("登录失败！", "失败", MessageBoxButton.OK, MessageBoxImage.Error, sriModernUI.SYSTEM_LANGUAGE.CHINESE);
                }
                else
                {
                    message.ShowDialog("Login failed!", "ERROR", MessageBoxButton.OK, MessageBoxImage.Error, sriModernUI.SYSTEM_LANGUAGE.ENGLISH);
                }

                return;
            }
        }

        private void mAccount_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Only moves focus; the login itself runs from the button click.
                mPassword.Focus();
            }
        }

        private void mPassword_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                mButtonLogin.Focus();
            }
        }
    }
}
