/*
 * Provides the panel that creates the stored account from an account name, a password with
 * confirmation, and a rank chosen from a combo box. It is enabled only for manager or designer
 * ranks when built, and LoginManager.OnRefreshUI can change that later. The rank choices and
 * labels are rebuilt in the active language whenever the language manager raises its change event.
 * The chosen rank text is passed exactly as shown, so stored ranks may be Chinese or English
 * names. After the local checks, the click hands the values to LoginManager, which overwrites the
 * account, password and rank keys in configuration.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace gallaRo
{
    /// <summary>
    /// NewAccountControl.xaml 的交互逻辑
    /// </summary>
    public partial class NewAccountControl : UserControl
    {
        private LoginManager mLoginManager;
        //LANGUAGE
        private sriModernUI.LanguageManager mLanguageManager;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="manager"></param>
        public NewAccountControl(LoginManager manager, sriModernUI.LanguageManager languageManager)
        {
            InitializeComponent();

            mLoginManager = manager;

            // Same rule as the change-password panel: only the manager or designer rank enables
            // account creation.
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
            // Subscribed once here. This class has no Loaded or Unloaded handling, so the
            // subscription is not removed by the class itself.
            mLanguageManager.OnChangeLanguage += OnChangeLanguage;

            mLanguageManager.AddLanguage("NewAccountControl_Account", "账号", "Account");
            mLanguageManager.AddLanguage("NewAccountControl_Password", "密码", "Password");
            mLanguageManager.AddLanguage("NewAccountControl_CheckPassword", "确认密码", "Check Password");
            mLanguageManager.AddLanguage("NewAccountControl_Rank", "权限", "Rank");
            mLanguageManager.AddLanguage("NewAccountControl_NewAccount", "创建", "New Account");

            // Passes the manager's current language explicitly, because OnSetLanguage picks the
            // rank items from its argument.
            OnSetLanguage(mLanguageManager.mLanguage);


        }

        //LANGUAGE
        public bool OnChangeLanguage(sriModernUI.SYSTEM_LANGUAGE language)
        {
            //修改语言
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new Action(() =>
            {
                // The event's language argument is forwarded, so the rank list follows the new
                // language, while the labels come from the manager's lookup.
                OnSetLanguage(language);
            }));

            return true;
        }

        //LANGUAGE
        public bool OnSetLanguage(sriModernUI.SYSTEM_LANGUAGE language)
        {
            // Clearing first keeps the list at three items when the language changes repeatedly.
            // Index 0 is then set, selecting operator, so a language switch discards an earlier
            // rank choice.
            mRank.Items.Clear();
            if (language == sriModernUI.SYSTEM_LANGUAGE.CHINESE)
            {
                // These strings equal the LoginRankChinese constants, and the English ones below
                // equal LoginRankEnglish, which is what lets IsCanChangeConfig recognize a stored
                // rank.
                mRank.Items.Add("操作员");
                mRank.Items.Add("管理员");
                mRank.Items.Add("设计员");
            }
            else
            {
                mRank.Items.Add("Operator");
                mRank.Items.Add("Manager");
                mRank.Items.Add("Designer");
            }
            mRank.SelectedIndex = 0;

            mAccountLabel.Content = mLanguageManager.GetLanguage("NewAccountControl_Account");
            mPasswordLabel.Content = mLanguageManager.GetLanguage("NewAccountControl_Password");
            mPasswordCheckLabel.Content = mLanguageManager.GetLanguage("NewAccountControl_CheckPassword");
            mRankLabel.Content = mLanguageManager.GetLanguage("NewAccountControl_Rank");

            mButtonNewAccount.Content = mLanguageManager.GetLanguage("NewAccountControl_NewAccount");

            return true;
        }


        /// <summary>
        /// 创建新账号---按钮响应
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnButtonNewAccount_Click(object sender, RoutedEventArgs e)
        {
            // Checks run in the order account, password, confirm, then match. The first failure
            // shows one localized error and returns without calling LoginManager.
            if (mAccount.Text == "")
            {
                //LANGUAGE
                sriModernUI.ModernUIMessageDialog message = new sriModernUI.ModernUIMessageDialog();

                if (mLanguageManager.mLanguage == sriModernUI.SYSTEM_LANGUAGE.CHINESE)
                {
                    message.ShowDialog("请输入账号！", "错误", MessageBoxButton.OK, MessageBoxImage.Error, sriModernUI.SYSTEM_LANGUAGE.CHINESE);
                }
                else
                {
                    message.ShowDialog("Please enter your account!", "ERROR", MessageBoxButton.OK, MessageBoxImage.Error, sriModernUI.SYSTEM_LANGUAGE.ENGLISH);
                }
                return;

            }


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

            // A mismatch stops creation; both boxes keep their contents for correction.
            if (mPasswordCheck.Password != mPassword.Password)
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

            // mRank.Text is the displayed item, for example "Manager" in English, and it is stored
            // after the account and a comma. Success also invokes OnLogined but leaves the
            // manager's current login unchanged, so this panel's enabled state does not change.
            if (mLoginManager.OnNewAccount(mAccount.Text, mPassword.Password, mRank.Text) == true)
            {
                //LANGUAGE
                sriModernUI.ModernUIMessageDialog message = new sriModernUI.ModernUIMessageDialog();

                if (mLanguageManager.mLanguage == sriModernUI.SYSTEM_LANGUAGE.CHINESE)
                {
                    message.ShowDialog("账号【" + mAccount.Text + "】已经创建成功！", "成功", MessageBoxButton.OK, MessageBoxImage.Information, sriModernUI.SYSTEM_LANGUAGE.CHINESE);
                }
                else
                {
                    message.ShowDialog("Account [" + mAccount.Text + "] created !", "DONE", MessageBoxButton.OK, MessageBoxImage.Information, sriModernUI.SYSTEM_LANGUAGE.ENGLISH);
                }
                return;

            }
            else
            {
                //LANGUAGE
                sriModernUI.ModernUIMessageDialog message = new sriModernUI.ModernUIMessageDialog();

                // Reached when the login type is not the config-file type or when a configuration
                // write throws.
                if (mLanguageManager.mLanguage == sriModernUI.SYSTEM_LANGUAGE.CHINESE)
                {
                    message.ShowDialog("账号【" + mAccount.Text + "】已经创建失败！", "失败", MessageBoxButton.OK, MessageBoxImage.Error, sriModernUI.SYSTEM_LANGUAGE.CHINESE);
                }
                else
                {
                    message.ShowDialog("Account [" + mAccount.Text + "] creation failed!", "ERROR", MessageBoxButton.OK, MessageBoxImage.Error, sriModernUI.SYSTEM_LANGUAGE.ENGLISH);
                }

                return;
            }


        }
    }
}
