/*
 * Gives static access to the application's SystemManager and the managers it owns by going through
 * the WPF main window. It also strips a bracketed timestamp suffix from a name and does a typed
 * lookup in application resources. Each manager getter calls GetSystemManager, which either reads
 * Application.Current directly or, when needThreadSafe is true, runs the read on the dispatcher
 * thread with a blocking Invoke. A missing application or main window gives a null result instead
 * of an exception, so callers must null-check every getter.
 */
using telnoDex;
using sriModernUI;
using sriModernUI.Presentation;
using Wpf.Ui.Demo.Simple;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Threading;

namespace brameBex.Managers;

public static class SystemHelper
{
    public static sriModernUI.Presentation.AppearanceManager GetAppearanceManager() => sriModernUI.Presentation.AppearanceManager.Current;
    /// <summary>
    /// Without needThreadSafe the main window is read on the calling thread, and null comes back
    /// when there is no application or no main window yet; the cast throws if the main window is
    /// not a MainWindow.
    /// </summary>
    public static MainWindow? GetMainWindow(bool needThreadSafe = false)
    {
        if (!needThreadSafe)
        {
            if (Application.Current == null)
                return null;
            if (Application.Current.MainWindow == null)
                return null;
            return (MainWindow)Application.Current.MainWindow;
        }
        //使用线程安全的方式获取MainWindow
        else
        {
            MainWindow? result = null;
            // Dispatcher.Invoke is synchronous, so the lambda has finished and result is assigned
            // before the return below. The null checks are repeated inside because the state is
            // read on the dispatcher thread.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                if (Application.Current != null && Application.Current.MainWindow != null)
                {
                    result = (MainWindow)Application.Current.MainWindow;
                }
            }));
            return result;
        }
    }
    /// <summary>
    /// Any exception, including a failed cast or one raised by Invoke or by the window's own
    /// GetSystemManager, is swallowed here and turned into null.
    /// </summary>
    public static SystemManager? GetSystemManager(bool needThreadSafe = false)
    {
        try
        {
            if (!needThreadSafe)
            {
                if (Application.Current == null)
                    return null;
                if (Application.Current.MainWindow == null)
                    return null;
                return ((MainWindow)Application.Current.MainWindow).GetSystemManager();
            }
            else
            {
                //使用线程安全的方式获取SystemManager
                SystemManager? result = null;
                // Checked before touching Dispatcher because Application.Current is null when no
                // application object exists.
                if (Application.Current == null)
                    return null;
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    if (Application.Current != null && Application.Current.MainWindow != null)
                    {
                        result = ((MainWindow)Application.Current.MainWindow).GetSystemManager();
                    }
                }));
                return result;
            }
        }
        catch
        {
            return null;
        }

    }

    /// <summary>
    /// Always returns true. On a match testName is the input without its suffix; otherwise it is
    /// the whole input. A 16-character "[yyyyMMddHHmmss]" suffix is tried first, then an
    /// 8-character "[HHmmss]" suffix. Example: "Probe[093000]" has length 13 and '[' at index 5, so
    /// the candidate is "093000", it parses, and testName becomes "Probe". A null argument throws
    /// on the Length access.
    /// </summary>
    public static bool ExactNameFromSynchronizeHardware(string testNameSynchronizeHardware, out string testName)
    {
        // 初始化输出参数为空字符串
        testName = "";

        // 1. 首先检查是否符合基本格式（以[]结尾且长度足够）
        bool hasTimeSuffix = testNameSynchronizeHardware.Length > 16 &&
                            testNameSynchronizeHardware[testNameSynchronizeHardware.Length - 16] == '[' &&
                            testNameSynchronizeHardware[testNameSynchronizeHardware.Length - 1] == ']';

        // 2. 尝试匹配yyyyMMddHHmmss格式 (14位时间戳)
        if (hasTimeSuffix)
        {
            string timestampCandidate = testNameSynchronizeHardware.Substring(testNameSynchronizeHardware.Length - 15, 14);

            // 使用精确的日期时间格式验证
            try
            {
                // The parsed value is discarded; ParseExact serves only as a check, and a
                // FormatException from a non-matching candidate falls into the catch.
                DateTime.ParseExact(timestampCandidate, "yyyyMMddHHmmss", System.Globalization.CultureInfo.CurrentCulture);
                testName = testNameSynchronizeHardware.Substring(0, testNameSynchronizeHardware.Length - 16);
            }
            catch
            {
                // 不是14位时间戳，清空结果
                testName = "";
            }
        }

        // 3. 如果未找到14位时间戳，尝试匹配HHmmss格式 (6位时间戳)
        if (testName == "" && testNameSynchronizeHardware.Length > 8 &&
            testNameSynchronizeHardware[testNameSynchronizeHardware.Length - 8] == '[' &&
            testNameSynchronizeHardware[testNameSynchronizeHardware.Length - 1] == ']')
        {

            // Reached only when the 14-digit form did not produce a name. The length must exceed
            // 8, so a bare "[HHmmss]" with no name before it is not stripped.
            string timestampCandidate = testNameSynchronizeHardware.Substring(testNameSynchronizeHardware.Length - 7, 6);

            // 使用精确的时间格式验证
            try
            {
                DateTime.ParseExact(timestampCandidate, "HHmmss", System.Globalization.CultureInfo.CurrentCulture);
                testName = testNameSynchronizeHardware.Substring(0, testNameSynchronizeHardware.Length - 8);
            }
            catch
            {
                // 不是6位时间戳，清空结果
                testName = "";
            }
        }

        // 4. 如果两种格式都不匹配，返回原始字符串
        if (testName == "")
        {
            // Fallback so the caller always gets a usable name, even when no suffix is recognised.
            testName = testNameSynchronizeHardware;
        }

        return true;
    }

    /// <summary>
    /// This getter and the four after it share one pattern: fetch the SystemManager with the same
    /// threading choice and return null if it is unavailable.
    /// </summary>
    public static LogManager? GetLogManager(bool needThreadSafe = false)
    {
        SystemManager? systemManager = GetSystemManager(needThreadSafe);
        if (systemManager == null)
            return null;
        return systemManager.GetLogManager();
    }

    public static LanguageManager? GetLanguageManager(bool needThreadSafe = false)
    {
        SystemManager? systemManager = GetSystemManager(needThreadSafe);
        if (systemManager == null)
            return null;
        return systemManager.GetLanguageManager();
    }

    public static gallaRo.LoginManager? GetLoginManager(bool needThreadSafe = false)
    {
        SystemManager? systemManager = GetSystemManager(needThreadSafe);
        if (systemManager == null)
            return null;
        return systemManager.GetLoginManager();
    }

    public static SystemParameterManager? GetSystemParameterManager(bool needThreadSafe = false)
    {
        SystemManager? systemManager = GetSystemManager(needThreadSafe);
        if (systemManager == null)
            return null;
        return systemManager.GetSystemParameterManager();
    }

    public static ViewModelsManager? GetViewModelsManager(bool needThreadSafe = false)
    {
        SystemManager? systemManager = GetSystemManager(needThreadSafe);
        if (systemManager == null)
            return null;
        return systemManager.GetViewModelsManager();
    }
    /// <summary>
    /// Looks the key up in Application.Current.Resources. The result is default(T) when the key is
    /// missing, the value is not a T, or any exception occurs; exceptions are also written to the
    /// console. For value types a stored zero cannot be told apart from a miss.
    /// </summary>
    public static T? GetResourceValue<T>(string key)
    {
        try
        {
            // 只从合并字典中获取所有资源
            object? value = System.Windows.Application.Current.Resources[key];
            if (value != null && value is T typedValue)
            {
                return typedValue;
            }
        }
        catch (System.Exception ex)
        {
            // 日志记录异常
            System.Console.WriteLine($"Error getting resource value: {ex.Message}");
        }

        return default;
    }

}
