/*
 * Keeps the current login name and rank and implements login, account creation and password change
 * against a single account. That account is stored in application configuration under three keys,
 * with the password and rank going through the encrypted accessors. Any login type other than the
 * config-file constant makes those operations return false. The OnLoad*UI methods replace a holder
 * grid's content with one panel. The manager keeps the new-account and change-password panels so
 * OnRefreshUI can re-enable them after the rank changes. Rank names exist in Chinese and English,
 * and the permission checks accept either.
 */
using sriModernUI;
using System.Windows;
using System.Windows.Controls;
using sriConfiger;

namespace gallaRo
{
    //登录的常量

    /// <summary>
    /// 中文
    /// </summary>
    public static class LoginRankChinese
    {
        /// <summary>
        /// Rank names written by the new-account panel when Chinese is active; the permission
        /// checks compare against both this set and the English one.
        /// </summary>
        public const string RANK_OP = "操作员";
        public const string RANK_MANAGER = "管理员";
        public const string RANK_DESIGNER = "设计员";
    }

    /// <summary>
    /// 英文
    /// </summary>
    public static class LoginRankEnglish
    {
        public const string RANK_OP = "Operator";
        public const string RANK_MANAGER = "Manager";
        public const string RANK_DESIGNER = "Designer";
    }

    /// <summary>
    /// 登录管理
    /// </summary>
    public class LoginManager
    {
        /// <summary>
        /// Default login type and the only one handled; every dispatching method compares
        /// mLoginType against it.
        /// </summary>
        public const string LOGINTYPE_CONFIGFILE = "配置文件";

        //登录类型
        private string mLoginType = "";
        //登录名
        private string mLoginName = "";
        //权限
        private string mLoginRank = "";

        //新账号UI
        private NewAccountControl mNewAccountControl;
        //改密码UI
        private ChangePasswordControl mChangePasswordControl;

        //登录记录--委托
        /// <summary>
        /// 登录记录-委托
        /// </summary>
        /// <param name="loginName"></param>
        /// <param name="rank"></param>
        public delegate void OnLoginedDelegate(string loginName, string rank);
        /// <summary>
        /// Called with the account and rank after a successful config login and after an account is
        /// created; callers check it for null first, so having no subscriber is allowed.
        /// </summary>
        public OnLoginedDelegate OnLogined;

        //LANGUAGE
        private LanguageManager mLanguageManager;

        /// <summary>
        /// 登录管理
        /// </summary>
        /// <param name="loginType"></param>
        public LoginManager(string loginType = LOGINTYPE_CONFIGFILE)
        {
            mLoginType = loginType;

            // The shared language manager chooses the language of the default rank and is handed
            // to every panel created here.
            mLanguageManager = sriModernUI.Presentation.AppearanceManager.Current.GetLanguageManager();

            // Before any login the rank is operator in the current language, so IsCanChangeConfig
            // is false and the config panels start disabled.
            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.CHINESE)
            {
                mLoginRank = LoginRankChinese.RANK_OP;
            }
            else
            {
                mLoginRank = LoginRankEnglish.RANK_OP;
            }

            // Loads only the stored account name; its boolean result is not kept.
            OnLoadLogin();
        }

        /// <summary>
        /// 加载登录信息
        /// </summary>
        /// <returns></returns>
        public bool OnLoadLogin()
        {
            if (mLoginType == LOGINTYPE_CONFIGFILE)
            {
                return OnLoadLoginByConfigFile();
            }
            return false;
        }

        //配置文件登录

        /// <summary>
        /// 从配置文件加载登录信息
        /// </summary>
        public bool OnLoadLoginByConfigFile()
        {
            try
            {
                // Only the account name is read here; the rank stays at operator until OnLogin
                // succeeds. If the read throws, the name stays empty and false is returned.
                mLoginName = ConfigHelper.GetAppConfig("登录账号");
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 获取登录名
        /// </summary>
        /// <returns></returns>
        public string GetLoginName()
        {
            return mLoginName;
        }

        /// <summary>
        /// 获取权限
        /// </summary>
        /// <returns></returns>
        public string GetLoginRank()
        {
            return mLoginRank;
        }

        /// <summary>
        /// 检查是否具备修改配置权限
        /// </summary>
        /// <returns></returns>
        public bool IsCanChangeConfig()
        {
            // Manager and designer both pass. Both languages are compared because the rank stored
            // at account creation is whatever the panel's combo box showed in the language active
            // at that moment.
            if (mLoginRank == LoginRankChinese.RANK_MANAGER || mLoginRank == LoginRankEnglish.RANK_MANAGER)
            {
                return true;
            }
            if (mLoginRank == LoginRankChinese.RANK_DESIGNER || mLoginRank == LoginRankEnglish.RANK_DESIGNER)
            {
                return true;
            }

            return false;

        }

        /// <summary>
        /// 检查是否具备设计权限
        /// </summary>
        /// <returns></returns>
        public bool IsCanDesignConfig()
        {
            // Only the designer rank, in either language, passes.
            if (mLoginRank == LoginRankChinese.RANK_DESIGNER || mLoginRank == LoginRankEnglish.RANK_DESIGNER)
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// 加载登录相关UI
        /// </summary>
        /// <param name="holder"></param>
        /// <returns></returns>
        public bool OnLoadLoginUI(Grid holder)
        {

            try
            {
                // Returns before clearing, so the holder keeps its old content when there is no
                // language manager.
                if (mLanguageManager == null)
                {
                    return false;
                }

                // The holder shows one panel at a time; clearing first drops whichever panel was
                // there.
                holder.Children.Clear();

                //LANGUAGE
                LoginControl loginControl = new LoginControl(this, mLanguageManager);
                // The login panel is not kept in a field because OnRefreshUI never toggles it.
                holder.Children.Add(loginControl);
            }
            catch
            {
                return false;
            }

            return true;

        }

        /// <summary>
        /// 加新帐号UI
        /// </summary>
        /// <param name="holder"></param>
        /// <returns></returns>
        public bool OnLoadNewAccountUI(Grid holder)
        {

            try
            {

                if (mLanguageManager == null)
                {
                    return false;
                }

                holder.Children.Clear();

                //LANGUAGE
                mNewAccountControl = new NewAccountControl(this, mLanguageManager);
                // Kept so OnRefreshUI can toggle it; each call replaces the reference with a
                // freshly built panel.
                holder.Children.Add(mNewAccountControl);
            }
            catch
            {
                return false;
            }

            return true;

        }

        /// <summary>
        /// 加载修改密码UI
        /// </summary>
        /// <param name="holder"></param>
        /// <returns></returns>
        public bool OnLoadChangePasswordUI(Grid holder)
        {

            try
            {

                if (mLanguageManager == null)
                {
                    return false;
                }

                holder.Children.Clear();

                //LANGUAGE
                mChangePasswordControl = new ChangePasswordControl(this, mLanguageManager);
                // Kept for OnRefreshUI; the panel's own Loaded handler calls back into
                // OnRefreshUI.
                holder.Children.Add(mChangePasswordControl);

            }
            catch
            {
                return false;
            }

            return true;
        }

        //登录记录
        /// <summary>
        /// 登录，修改登录名、权限，调用登录记录
        /// </summary>
        /// <param name="account"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public bool OnLogin(string account, string password)
        {
            // Any other login type fails without touching the name or rank.
            if (mLoginType == LOGINTYPE_CONFIGFILE)
            {
                return OnLoginByConfigFile(account, password);
            }

            return false;

        }

        /// <summary>
        /// 修改登录名、权限；调用登录记录
        /// </summary>
        /// <param name="account"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public bool OnLoginByConfigFile(string account, string password)
        {
            try
            {
                //逻辑
                string rank = LoginRankChinese.RANK_OP;

                // This fixed account and password pair yields the designer rank without reading
                // configuration.
                if (account == "quararel" && password == "YOUR_DESIGNER_PASSWORD")
                {
                    rank = LoginRankChinese.RANK_DESIGNER;
                }
                else
                {
                    // The account must equal the single stored account name, and the password must
                    // equal the decrypted stored password; either mismatch fails before the rank
                    // is read.
                    if (ConfigHelper.GetAppConfig("登录账号") != account)
                    {
                        return false;
                    }

                    if (ConfigHelper.GetAppConfigCrypted("登录密码") != password)
                    {
                        return false;
                    }
                    rank = ConfigHelper.GetAppConfigCrypted("登录权限");
                    // The rank is stored as the account, a comma, then the rank, so removing the
                    // account prefix leaves the rank. Example: account "abc" with the stored value
                    // "abc,Manager" gives "Manager".
                    rank = rank.Replace(account + ",", "");
                }

                // Name and rank are assigned before the empty check, so a login that stops on an
                // empty rank still leaves them set.
                mLoginName = account;
                mLoginRank = rank;

                // An empty rank returns false, and OnLogined is not called.
                if (mLoginRank == "")
                {
                    return false;
                }

                //记录
                if (OnLogined != null)
                    OnLogined(account, rank);

            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 建立新账号
        /// </summary>
        /// <param name="account"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public bool OnNewAccount(string account, string password, string rank)
        {
            if (mLoginType == LOGINTYPE_CONFIGFILE)
            {
                return OnNewAccountByConfigFile(account, password, rank);
            }

            return false;
        }

        /// <summary>
        /// 建立新账号
        /// </summary>
        /// <param name="account"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public bool OnNewAccountByConfigFile(string account, string password, string rank)
        {

            try
            {
                // All three keys are overwritten, so creating an account replaces the previously
                // stored one rather than adding another. The login name and rank held in this
                // manager are not changed.
                ConfigHelper.UpdateAppConfig("登录账号", account);
                ConfigHelper.UpdateAppConfigCrypted("登录密码", password);
                // Prefixed with the account and a comma; OnLoginByConfigFile strips that prefix
                // when reading the rank back.
                ConfigHelper.UpdateAppConfigCrypted("登录权限", account + "," + rank);

                //记录
                if (OnLogined != null)
                    OnLogined(account, rank);

            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 更改密码
        /// </summary>
        /// <param name="password"></param>
        /// <param name="passwordNew"></param>
        /// <returns></returns>
        public bool OnChangePassword(string password, string passwordNew)
        {
            if (mLoginType == LOGINTYPE_CONFIGFILE)
            {
                return OnChangePasswordByConfigFile(password, passwordNew);
            }
            return false;

        }

        /// <summary>
        /// 更改密码
        /// </summary>
        /// <param name="password"></param>
        /// <param name="passwordNew"></param>
        /// <returns></returns>
        public bool OnChangePasswordByConfigFile(string password, string passwordNew)
        {

            try
            {
                // Compares only against the stored password, without checking an account, so the
                // change always applies to the single stored account.
                if (ConfigHelper.GetAppConfigCrypted("登录密码") != password)
                {
                    return false;
                }

                ConfigHelper.UpdateAppConfigCrypted("登录密码", passwordNew);

            }
            catch
            {
                return false;
            }

            return true;

        }

        /// <summary>
        /// 刷新主界面UI
        /// </summary>
        public void OnRefreshUI()
        {
            // Both panels follow the same rule, IsCanChangeConfig; a panel that was never created
            // is skipped.
            if (mNewAccountControl != null)
            {
                if (IsCanChangeConfig() == true)
                {
                    mNewAccountControl.IsEnabled = true;
                }
                else
                {
                    mNewAccountControl.IsEnabled = false;
                }
            }

            if (mChangePasswordControl != null)
            {
                if (IsCanChangeConfig() == true)
                {
                    mChangePasswordControl.IsEnabled = true;
                }
                else
                {
                    mChangePasswordControl.IsEnabled = false;
                }
            }

        }
    }
}
