/*
 * Builds the application's shared services. SystemManager creates and owns a log manager, a login
 * manager, a parameter manager and a view-model manager, takes the language manager from
 * AppearanceManager.Current, and exposes each one through a getter. SystemParameterManager keeps
 * name/value pairs in an observable collection, which it loads from and saves to
 * SystemParameter.config with XmlSerializer, and it registers each parameter's titles with the
 * language manager. SystemParameterItem takes its display title from whatever language manager it
 * is given. ViewModelsManager initialises the SQLite helper and creates each page view model once,
 * so every caller shares the same instances.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using telnoDex;
using gallaRo;
using sriModernUI;
using sriModernUI.Presentation;
using Wpf.Ui.Demo.Simple;
using Wpf.Ui.Demo.Simple.DataAccess;
using Wpf.Ui.Demo.Simple.ViewModels;
using Wpf.Ui.Demo.Simple.Views.Pages;

namespace brameBex.Managers;

/// <summary>
/// 系统管理器类。
/// </summary>

public class SystemManager
{
    // 日志管理器
    private LogManager mLogManager;

    // 语言管理
    private LanguageManager mLanguageManager;

    // 登录管理
    private LoginManager mLoginManager;

    // 系统参数管理
    private SystemParameterManager mSystemParameterManager;

    // 视图模型管理
    private ViewModelsManager mViewModelsManager;

    // 构造函数，初始化各个管理器
    public SystemManager()
    {
        // The log manager is created first because the parameter and view-model managers receive
        // it; its OnInit and OnLoadProject run last, after every other manager has been
        // constructed.
        mLogManager = new LogManager();
        // The language manager is the one held by AppearanceManager.Current, not a new instance,
        // so titles added here are visible wherever that manager is used.
        mLanguageManager = AppearanceManager.Current.GetLanguageManager();
        mLoginManager = new LoginManager("配置文件");
        // Constructing the parameter manager reads the configuration file synchronously, and
        // constructing the view-model manager initialises the database helper.
        mSystemParameterManager = new SystemParameterManager(mLogManager);
        mViewModelsManager = new ViewModelsManager(mLogManager);
        mLogManager.OnInit();
        mLogManager.OnLoadProject("", false);
    }

    // 获取日志管理器
    public LogManager GetLogManager()
    {
        return mLogManager;
    }

    // 获取语言管理器
    public LanguageManager GetLanguageManager()
    {
        return mLanguageManager;
    }

    // 获取登录管理器
    public LoginManager GetLoginManager()
    {
        return mLoginManager;
    }

    // 获取系统参数管理器
    public SystemParameterManager GetSystemParameterManager()
    {
        return mSystemParameterManager;
    }

    // 获取视图模型管理器
    public ViewModelsManager GetViewModelsManager()
    {
        return mViewModelsManager;
    }
}

/// <summary>
/// 系统参数管理器类。
/// </summary>
public class SystemParameterManager
{
    // 日志管理器
    private LogManager mLogManager;

    // 语言管理
    private LanguageManager mLanguageManager;

    // 系统参数上下文
    public ObservableCollection<SystemParameterItem> mSystemParameterContext;

    // 构造函数，初始化参数
    public SystemParameterManager(LogManager logManager)
    {
        mLogManager = logManager;
        mLanguageManager = AppearanceManager.Current.GetLanguageManager();
        mSystemParameterContext = new ObservableCollection<SystemParameterItem>();
        // Loading must happen before the default is added, because AddSystemParameter keeps an
        // existing entry untouched. A saved port therefore wins over the default, and with isSave
        // false the default is not written to disk on first run.
        LoadSystemConfig();
        AddSystemParameter("SYSTEM_PARAM_CONN_PORT", "通信端口", "Port", "4008", false);
    }

    // 添加系统参数
    public bool AddSystemParameter(string name, string titleChinese, string titleEnglish, string value, bool isSave = true)
    {
        // Titles are registered even when the parameter already exists, so entries loaded from the
        // file also get their language entries.
        mLanguageManager.AddLanguage(name, titleChinese, titleEnglish);
        // For an existing name the method returns true without changing the stored value, so the
        // value argument acts only as a default.
        if (IsHasSystemParameter(name))
            return true;
        foreach (var item in mSystemParameterContext)
        {
            if (item.ParamName == name)
                return true;
        }
        SystemParameterItem systemParameterItem = new SystemParameterItem();
        systemParameterItem.ParamName = name;
        systemParameterItem.ParamValue = value;
        systemParameterItem.SetLanguageManager(mLanguageManager);
        mSystemParameterContext.Add(systemParameterItem);
        // Saving rewrites the whole file from the current collection, not just the new entry.
        if (isSave)
            SaveSystemConfig();
        return true;
    }

    // 设置系统参数
    public bool SetSystemParameter(string name, string value, bool isSave = true)
    {
        // Only the first item with the exact name is updated. An unknown name is not added and
        // returns false, but the file is still rewritten when isSave is true.
        bool found = false;
        foreach (var item in mSystemParameterContext)
        {
            if (item.ParamName == name)
            {
                item.ParamValue = value;
                found = true;
                break;
            }
        }

        if (isSave)
            SaveSystemConfig();
        return found;
    }

    /// <summary>
    /// Sets the system parameter.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="value">The value.</param>
    /// <returns></returns>
    public bool SetSystemParameter(string name, double value, bool isSave = true)
    {
        // ToString here and double.TryParse in the double getter both use the current culture, so
        // the stored text follows that culture's decimal separator.
        return SetSystemParameter(name, value.ToString(), isSave);
    }

    public bool SetSystemParameter(string name, int value, bool isSave = true)
    {
        return SetSystemParameter(name, value.ToString(), isSave);
    }

    public bool SetSystemParameter(string name, ushort value, bool isSave = true)
    {
        return SetSystemParameter(name, value.ToString(), isSave);
    }

    // 加载系统配置
    public bool LoadSystemConfig()
    {
        try
        {
            // The file name is appended directly to whatever GetSystemPath returns.
            string fileName = AppearanceManager.GetSystemPath() + "SystemParameter.config";
            if (File.Exists(fileName))
            {
                using (StreamReader sr = new StreamReader(fileName))
                {
                    XmlSerializer xmlSerializer =
                        new XmlSerializer(typeof(ObservableCollection<SystemParameterItem>));
                    //反序列化
                    if (xmlSerializer != null)
                    {
                        object? objectType = xmlSerializer.Deserialize(sr);
                        if (objectType != null)
                        {
                            // Replaces the collection instance. Anything still holding the
                            // previous collection object keeps seeing the old items.
                            mSystemParameterContext = (ObservableCollection<SystemParameterItem>)objectType;
                        }
                    }
                    foreach (var item in mSystemParameterContext)
                    {
                        // Deserialised items come back without a language manager, since
                        // XmlSerializer writes only public read/write properties and ParamTitle
                        // has no setter; it is reattached here.
                        item.SetLanguageManager(mLanguageManager);
                    }
                }
                // True only when the file existed and was read without an exception. A missing
                // file or any error returns false and leaves the collection as it was.
                return true;
            }
            return false;
        }
        catch
        {
            return false;
        }
    }

    // 保存系统配置
    public bool SaveSystemConfig()
    {
        try
        {
            string fileName = AppearanceManager.GetSystemPath() + "SystemParameter.config";
            // StreamWriter overwrites any existing file. Any failure while opening or serialising
            // is swallowed and reported as false.
            using (StreamWriter sr = new StreamWriter(fileName))
            {
                //序列化
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(ObservableCollection<SystemParameterItem>));
                xmlSerializer.Serialize(sr, mSystemParameterContext);
            }
            return true;
        }
        catch
        {
            return false;
        }
    }

    // 检查系统参数是否存在
    public bool IsHasSystemParameter(string name)
    {
        // A linear scan with string ==, which is an ordinal, case-sensitive comparison.
        foreach (var item in mSystemParameterContext)
        {
            if (item.ParamName == name)
            {
                return true;
            }
        }
        return false;
    }

    // 获取系统参数值
    public bool GetSystemParameter(string name, out string value)
    {
        // On a miss the value stays empty and false is returned; on duplicate names the first
        // match wins.
        value = "";
        foreach (var item in mSystemParameterContext)
        {
            if (item.ParamName == name)
            {
                value = item.ParamValue;
                return true;
            }
        }
        return false;
    }

    // 获取系统参数值（ushort）
    public bool GetSystemParameter(string name, out ushort value)
    {
        // These typed getters return false both for a missing name and for text that fails to
        // parse, and value is 0 in either case. For example, "4008" gives 4008 and true, while
        // "70000" exceeds ushort's range and gives false.
        value = 0;
        string valueStr;
        if (!GetSystemParameter(name, out valueStr))
            return false;
        if (!ushort.TryParse(valueStr, out value))
            return false;
        return true;
    }

    // 获取系统参数值（uint）
    public bool GetSystemParameter(string name, out uint value)
    {
        value = 0;
        string valueStr;
        if (!GetSystemParameter(name, out valueStr))
            return false;
        if (!uint.TryParse(valueStr, out value))
            return false;
        return true;
    }

    // 获取系统参数值（int）
    public bool GetSystemParameter(string name, out int value)
    {
        value = 0;
        string valueStr;
        if (!GetSystemParameter(name, out valueStr))
            return false;
        if (!int.TryParse(valueStr, out value))
            return false;
        return true;
    }

    // 获取系统参数值（double）
    public bool GetSystemParameter(string name, out double value)
    {
        value = 0;
        string valueStr;
        if (!GetSystemParameter(name, out valueStr))
            return false;
        if (!double.TryParse(valueStr, out value))
            return false;
        return true;
    }
}

/// <summary>
/// 系统参数项类。
/// </summary>
public class SystemParameterItem
{
    // 语言管理
    private LanguageManager? mLanguageManager;

    // 构造函数
    public SystemParameterItem()
    {
        // A parameterless constructor is required by XmlSerializer to create items during
        // deserialisation; it starts both strings as empty rather than null.
        ParamName = "";
        ParamValue = "";
    }

    // 设置语言管理器
    public void SetLanguageManager(LanguageManager? languageManager)
    {
        // Until this is called, ParamTitle returns an empty string. Items created by
        // AddSystemParameter and LoadSystemConfig both receive the manager.
        mLanguageManager = languageManager;
    }

    // 参数名称
    public string ParamName { get; set; }

    // 参数标题
    public string ParamTitle => mLanguageManager != null ? mLanguageManager.GetLanguage(ParamName) : "";

    // 参数值
    public string ParamValue { get; set; }
}

/// <summary>
/// 视图模型管理器类。
/// </summary>
public class ViewModelsManager
{
    // 日志管理器
    private LogManager mLogManager;

    // 各个视图模型
    private RDPageViewModel mRDPageViewModel;
    private DecouplingSetting6CHViewModel mDecouplingSetting6CHViewModel;
    private DecouplingSetting12CHViewModel mDecouplingSetting12CHViewModel;
    private TestValidationViewModel mTestValidationViewModel;
    private Config485ViewModel mConfig485ViewModel;
    private ImportDataViewModel mImportDataViewModel;
    private ConfigTestConmunicateViewModel mConfigTestConmunicateViewModel;
    private SystemSettingsViewModel mSystemSettingsViewModel;
    private MatrixManagementViewModel mMatrixManagementViewModel;
    private BranezaViewModel mBranezaViewModel;
    private AlgorithmCalcViewModel mAlgorithmCalcViewModel;

    // 构造函数，初始化各个视图模型
    public ViewModelsManager(LogManager logManager)
    {
        mLogManager = logManager;
        // The database helper is initialised before any view model is constructed.
        SqliteHelper.Instance.Init();
        mDecouplingSetting6CHViewModel = new DecouplingSetting6CHViewModel();
        mDecouplingSetting12CHViewModel = new DecouplingSetting12CHViewModel();
        // Only the RD page and test validation view models receive the shared log manager.
        mRDPageViewModel = new RDPageViewModel(mLogManager);
        mTestValidationViewModel = new TestValidationViewModel(mLogManager);
        mConfig485ViewModel = new Config485ViewModel();
        mImportDataViewModel = new ImportDataViewModel();
        mConfigTestConmunicateViewModel = new ConfigTestConmunicateViewModel();
        mSystemSettingsViewModel = new SystemSettingsViewModel();
        mBranezaViewModel = new BranezaViewModel();
        mMatrixManagementViewModel = new MatrixManagementViewModel();
        mAlgorithmCalcViewModel = new AlgorithmCalcViewModel();
    }

    // 获取日志管理器
    public LogManager GetLogManager()
    {
        return mLogManager;
    }

    // 获取 RD 页面视图模型
    public RDPageViewModel GetRDPageViewModel()
    {
        // Each getter returns the single instance built in the constructor, so every caller works
        // with the same view model state.
        return mRDPageViewModel;
    }

    // 获取六通道解耦设置视图模型
    public DecouplingSetting6CHViewModel GetDecouplingSetting6CHViewModel()
    {
        return mDecouplingSetting6CHViewModel;
    }

    // 获取十二通道解耦设置视图模型
    public DecouplingSetting12CHViewModel GetDecouplingSetting12CHViewModel()
    {
        return mDecouplingSetting12CHViewModel;
    }

    // 获取测试验证视图模型
    public TestValidationViewModel GetTestValidationViewModel()
    {
        return mTestValidationViewModel;
    }

    // 获取 485 设置视图模型
    public Config485ViewModel GetConfig485ViewModel()
    {
        return mConfig485ViewModel;
    }

    // 获取导入数据视图模型
    public ImportDataViewModel GetImportDataViewModel()
    {
        return mImportDataViewModel;
    }

    // 获取解耦测试设置视图模型
    public ConfigTestConmunicateViewModel GetConfigTestConmunicateViewModel()
    {
        return mConfigTestConmunicateViewModel;
    }

    // 获取系统设置视图模型
    public SystemSettingsViewModel GetSystemSettingsViewModel()
    {
        return mSystemSettingsViewModel;
    }

    // 获取 Braneza 视图模型
    public BranezaViewModel GetBranezaViewModel()
    {
        return mBranezaViewModel;
    }

    // 获取矩阵管理视图模型
    public MatrixManagementViewModel GetMatrixManagementViewModel()
    {
        return mMatrixManagementViewModel;
    }

    // 获取计算模块视图模型
    public AlgorithmCalcViewModel GetAlgorithmCalcViewModel()
    {
        return mAlgorithmCalcViewModel;
    }
}
