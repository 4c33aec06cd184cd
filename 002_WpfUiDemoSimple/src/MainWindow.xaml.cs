/*
 * Runs the application's main window. The constructor reads config.ini for the database host, the
 * debug switch and the language, swaps in the language resource dictionary, and shows a loading
 * dialog while the window sits minimized. It then starts three background polling threads that
 * watch flags and post UI work through the dispatcher: one returns to the home page on request,
 * one closes the title-bar popups once the mouse has left them, and one runs the navigate,
 * capture, navigate screenshot sequence and, once G_init turns true, dismisses the loading dialog
 * and shows the window. Mouse handlers give dragging and maximize-by-double-click over the
 * 40-pixel title region and set the flags the popup thread reads. The title-bar buttons set
 * mUserNameBtnClick so the window's double-click handler ignores a double click that started on a
 * button.
 */
using brameBex.Managers;
using sriModernUI;
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Wpf.Ui.Controls;
using Wpf.Ui.Demo.Simple.Common;
using Wpf.Ui.Demo.Simple.DataAccess;
using Wpf.Ui.Demo.Simple.Views.Control;
using Wpf.Ui.Demo.Simple.Views.Pages;


namespace Wpf.Ui.Demo.Simple
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the bindings in the window's XAML, whose DataContext is the
        /// window itself.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// True from a title-region mouse press until the next mouse move or release; MouseMove
        /// uses it to restore a maximized window at the start of a drag.
        /// </summary>
        private bool mWindowsMoveFlag = false;
        /// <summary>
        /// Set by title-bar button clicks and double clicks. FluentWindow_MouseDoubleClick consumes
        /// it to skip one maximize toggle, because a double click on a button also bubbles up to
        /// the window.
        /// </summary>
        private bool mUserNameBtnClick = false;
        private SystemManager mSystemManager;
        /// <summary>
        /// Guards reads of mSystemManager in GetSystemManager.
        /// </summary>
        private Mutex mSystemMutex; //系统线程间锁
        public string mLogoData;
        /// <summary>
        /// Bound to the logo Path's Data. The constructor fills the backing field directly, which
        /// raises no notification, so the value shows only because DataContext is assigned
        /// afterwards.
        /// </summary>
        public string LogoData
        {
            get { return mLogoData; }
            set
            {
                if (mLogoData != value)
                {
                    mLogoData = value;
                    OnPropertyChanged(nameof(LogoData));
                }
            }
        }

        // 设置为true，单击按钮时不关闭弹出框
        private bool mIsTestPopUpClose;
        // 设置为true，单击按钮时不关闭弹出框
        private bool mIsLanguagePopUpClose;

        private DispatcherTimer mRefreshTimer;

        /// <summary>
        /// Written on the UI thread by the capture loop; it is public and static, so it can be read
        /// without a window reference.
        /// </summary>
        public static BitmapSource gCaptureBitmapSource;
        /// <summary>
        /// When true, OnCaptureThreadFunction runs the capture sequence within about 10 ms and
        /// clears it afterwards.
        /// </summary>
        public static bool SwithCaptureFlag = false;
        /// <summary>
        /// When true, OnSwithThreadFunction navigates to RDMainPage within about 50 ms and then
        /// clears it.
        /// </summary>
        public static bool SwithWindowsFlag = false;

        /// <summary>
        /// Static and created in the constructor before DebugFlag is first assigned; the DebugFlag
        /// setter writes through it, so it must exist by then.
        /// </summary>
        public static IniParserHelper mIniParserHelper;

        /// <summary>
        /// The current UI language. It is read from the ini file at startup and changed by
        /// LanguageListBox_SelectionChanged.
        /// </summary>
        public static SYSTEM_LANGUAGE G_LANGUAGE;

        /// <summary>
        /// Pack URIs of the language dictionaries; the active one is kept at index 2 of the
        /// application's merged dictionaries.
        /// </summary>
        private const string ChineseResourcePath = "/iDAS R&D;component/Languages/Chinese.xaml";
        private const string EnglishResourcePath = "/iDAS R&D;component/Languages/English.xaml";


        /// <summary>
        /// NavigationViewItem_Click also sets 3 for matrix management, 4 for algorithm calc and 5
        /// for the BRANEZA item.
        /// </summary>
        public static int G_PageIndex = 0;//0 主页面 1 测量输入窗口 2 测试报告
        private LoadDialog mLoadDialog;
        /// <summary>
        /// Polled by the capture thread. While it is false, the loading dialog stays up and the
        /// window stays minimized.
        /// </summary>
        public static bool G_init = false;
        /// <summary>
        /// Makes the loading dialog close and the window appear only once, on the first poll that
        /// sees G_init true.
        /// </summary>
        public bool mFirstLoad = true;

        public MainWindow()
        {
            InitializeComponent();
            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            // Starts minimized so that only the loading dialog is visible until initialization
            // completes.
            WindowState = WindowState.Minimized;

            {
                //配置文件
                string path = AppDomain.CurrentDomain.BaseDirectory + "Config";
                // The Config folder is created beside the executable so config.ini can be written
                // there.
                if (!System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.CreateDirectory(Path.Combine(path));
                }
                // Registers the code-page encodings that .NET 8 leaves out by default, before any
                // ini file access.
                System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);

                mIniParserHelper = new IniParserHelper(AppDomain.CurrentDomain.BaseDirectory + "Config\\config.ini");
                // Reading the host and writing it straight back makes sure the key exists in
                // config.ini after the first run, so it can be edited there.
                string MysqlIp = mIniParserHelper.ReadString("Config", "MysqlIp", "192.168.1.162");
                mIniParserHelper.WriteString("Config", "MysqlIp", MysqlIp);

                MysqlMatrixHelper.Instance.Init(MysqlIp);

                // Assigning through the DebugFlag property also writes the value back to the ini
                // file and raises PropertyChanged.
                DebugFlag = mIniParserHelper.ReadInt("Config", "Debug", 0);
                string ResourcePath = string.Empty;
                // A stored 0 selects English; any other stored value selects Chinese.
                if (mIniParserHelper.ReadInt("Config", "Language", 0) == 0)
                {
                    G_LANGUAGE = SYSTEM_LANGUAGE.ENGLISH;
                    mLanguageText.Content = "English";
                    ResourcePath = EnglishResourcePath;
                }
                else
                {
                    G_LANGUAGE = SYSTEM_LANGUAGE.CHINESE;
                    mLanguageText.Content = "中文";
                    ResourcePath = ChineseResourcePath;
                }
                var newResourceDictionary = new ResourceDictionary
                {
                    Source = new Uri(ResourcePath, UriKind.RelativeOrAbsolute)
                };
                var mergedDictionaries = System.Windows.Application.Current.Resources.MergedDictionaries;
                // Replaces the language dictionary in slot 2. The application's merged
                // dictionaries must already hold at least three entries, or RemoveAt throws
                // ArgumentOutOfRangeException.
                mergedDictionaries.RemoveAt(2);
                mergedDictionaries.Add(newResourceDictionary);
            }

            // The capture thread closes this dialog once G_init is true; the catch block below
            // closes it if setup throws.
            mLoadDialog = new LoadDialog();
            mLoadDialog.Show();
            try
            {

                //SVG 图片中的坐标是按照左上角为（0, 0），右下角为第四象限象限，Y 轴是倒置的
                //Path 绘图命令首字母为大写，表示移动锚点到绝对坐标，Y轴是上方为正
                mLogoData = "M25.67,29.34c0-1.94,1.51-3.31,3.67-3.31c2.12,0,3.64,1.37,3.64,3.31c0,1.91-1.51,3.28-3.64,3.28    C27.18,32.62,25.67,31.25,25.67,29.34z M26.13,35.46h6.37v20.48h-6.37V35.46z M38.19,29.16h7.7c8.17,0,13.57,3.92,13.57,13.25s-5.4,13.53-13.21,13.53h-8.06V29.16z M45.5,50.76    c4.32,0,7.38-1.98,7.38-8.35s-3.06-8.14-7.38-8.14h-0.86v16.49H45.5z M76.64,49.79h-7.92l-1.55,6.16h-6.55l8.31-26.78h7.7l8.31,26.78h-6.77L76.64,49.79z M75.42,44.82l-0.58-2.27    c-0.72-2.66-1.4-5.87-2.12-8.6h-0.14c-0.65,2.81-1.37,5.94-2.05,8.6l-0.58,2.27H75.42z M86.07,52.6l3.64-4.43c1.91,1.62,4.39,2.74,6.52,2.74c2.38,0,3.49-0.9,3.49-2.34c0-1.55-1.48-2.05-3.78-3.02    l-3.42-1.44c-2.81-1.12-5.44-3.46-5.44-7.34c0-4.5,4.03-8.1,9.72-8.1c3.1,0,6.37,1.19,8.71,3.53l-3.2,4.03    c-1.76-1.33-3.42-2.05-5.51-2.05c-1.98,0-3.2,0.79-3.2,2.23c0,1.48,1.69,2.05,4.07,2.99l3.35,1.33c3.31,1.33,5.29,3.56,5.29,7.34    c0,4.46-3.74,8.39-10.22,8.39C92.59,56.45,88.85,55.15,86.07,52.6z";
                Wpf.Ui.Appearance.SystemThemeWatcher.Watch(
                    this,                                     // Window class
                    WindowBackdropType.None,  // Background type
                    true                                       // Whether to change accents automatically
                );

                Wpf.Ui.Appearance.ApplicationThemeManager.Apply(
                    Wpf.Ui.Appearance.ApplicationTheme.Light,      // Theme type
                    WindowBackdropType.None                    // Background type
                );


                {
                    var Path = AppDomain.CurrentDomain.BaseDirectory + "Data";
                    if (!System.IO.Directory.Exists(Path))
                    {
                        System.IO.Directory.CreateDirectory(Path);
                    }
                }

                // Created without an owner. GetSystemManager waits on it and releases it within
                // the same call.
                mSystemMutex = new Mutex();
                mSystemManager = new SystemManager();


                mSystemManager.GetLogManager().WriteInfor("login successful");
                sriModernUI.Presentation.AppearanceManager.Current.SetLanguageManager(mSystemManager.GetLanguageManager());
                // 等待页面加载完成
                this.Loaded += (_, _) =>
                {
                    RootNavigation.Navigate(typeof(RDMainPage));
                };
                // Item order matters: LanguageListBox_SelectionChanged maps index 0 to English and
                // index 1 to Chinese.
                LanguageListBox.Items.Add("English");
                LanguageListBox.Items.Add("中文");
                // TestListBox_SelectionChanged dispatches on these positions, and index 5 exists
                // only in debug mode.
                TestListBox.Items.Add("DecouplingSetting6CH");
                TestListBox.Items.Add("DecouplingSetting12CH");
                TestListBox.Items.Add("485 Multiple");
                TestListBox.Items.Add("System Settings");
                TestListBox.Items.Add("RW DS2431");
                // Only a stored Debug value of exactly 1 adds the extra test item and makes the
                // debug-only elements visible.
                if (DebugFlag == 1)
                {
                    TestListBox.Items.Add("Test Configuration");
                    IsVisibaleDebug = Visibility.Visible;
                }
                else
                {
                    IsVisibaleDebug = Visibility.Collapsed;
                }

                // Hands the language chosen above to the language manager that was given to the
                // sriModernUI appearance manager.
                mSystemManager.GetLanguageManager().SetCurrentLanguage(G_LANGUAGE);
                mtestText.Content = "Test";
                // Caps the window size at the working area, which excludes the taskbar, so
                // maximizing does not cover it; RefreshTimer repeats this on every mouse move.
                System.Drawing.Rectangle screen = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle).WorkingArea;
                MaxWidth = screen.Width;
                MaxHeight = screen.Height;

                mIsTestPopUpClose = false;
                mIsLanguagePopUpClose = false;
                //默认开始没有点击
                LanguagePopupIsOpen = false;
                TestPopupIsOpen = false;

                // Background threads do not keep the process alive after the window closes. Each
                // loop runs forever and posts its UI work through Dispatcher.Invoke.
                Thread Thread1 = new Thread(OnCaptureThreadFunction);
                Thread Thread2 = new Thread(OnUpdatePoPThreadFunction);
                Thread Thread3 = new Thread(OnSwithThreadFunction);
                Thread1.IsBackground = true;
                Thread2.IsBackground = true;
                Thread3.IsBackground = true;
                Thread1.Start();
                Thread2.Start();
                Thread3.Start();
                // Set last so the bindings for LogoData and both popup flags read the values
                // prepared above.
                this.DataContext = this;

            }
            catch (Exception e)
            {
                // On any setup failure the loading dialog is torn down and the error is passed on,
                // so the start fails with it instead of leaving a minimized, half-built window.
                mLoadDialog.Stop();
                mLoadDialog.Hide();
                mLoadDialog.Close();
                throw;
            }
        }

        /// <summary>
        /// Polls every 50 ms. The flag is cleared only after the navigation has run, because
        /// Dispatcher.Invoke blocks until the UI thread finishes the delegate.
        /// </summary>
        private void OnSwithThreadFunction()
        {
            while (true)
            {

                if (SwithWindowsFlag)
                {
                    System.Windows.Application.Current?.Dispatcher.Invoke(
                        DispatcherPriority.Normal,
                        new Action(() =>
                        {
                            RootNavigation.Navigate(typeof(RDMainPage));
                        })
                    );
                    SwithWindowsFlag = false;
                }
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Closes a popup once the mouse has left both its button region and its list, as reported
        /// by FluentWindow_MouseMove; the 700 ms interval leaves time to move from the button into
        /// the popup. The flags are read on this thread, and only the assignment is sent to the UI
        /// thread.
        /// </summary>
        private void OnUpdatePoPThreadFunction()
        {
            while (true)
            {
                try
                {
                    if (mIsTestPopUpClose && TestPopupIsOpen)
                    {
                        System.Windows.Application.Current?.Dispatcher.Invoke(
                            DispatcherPriority.Normal,
                            new Action(() =>
                            {
                                TestPopupIsOpen = false;
                            })
                        );


                    }

                    if (mIsLanguagePopUpClose && LanguagePopupIsOpen)
                    {

                        System.Windows.Application.Current?.Dispatcher.Invoke(
                            DispatcherPriority.Normal,
                            new Action(() =>
                            {
                                LanguagePopupIsOpen = false;
                            })
                        );
                    }
                }
                catch (Exception error)
                {
                    Console.Write(error.Message);
                }

                Thread.Sleep(700);
            }
        }

        /// <summary>
        /// Two jobs share this 10 ms loop: the screenshot sequence requested through
        /// SwithCaptureFlag, and the one-time reveal of the window after startup.
        /// </summary>
        private void OnCaptureThreadFunction()
        {
            while (true)
            {
                try
                {
                    // The sequence shows RDMainPage, waits one second, captures the whole window
                    // into gCaptureBitmapSource, then switches to TestValidationPage. If any step
                    // throws, the error is written to the console and the flag is cleared.
                    if (SwithCaptureFlag)
                    {
                        System.Windows.Application.Current?.Dispatcher.Invoke(
                            DispatcherPriority.Normal,
                            new Action(() =>
                            {
                                //return to test screem
                                RootNavigation.Navigate(typeof(RDMainPage));
                            })
                        );

                        // This sleep runs on the polling thread, not the UI thread, so the page
                        // can lay out and render before the capture.
                        Thread.Sleep(1000);

                        System.Windows.Application.Current?.Dispatcher.Invoke(
                            DispatcherPriority.Normal,
                            new Action(() =>
                            {
                                gCaptureBitmapSource = CaptureElement(this);
                                //update screem
                                RootNavigation.Navigate(typeof(TestValidationPage));
                            })
                        );
                        Thread.Sleep(100);//give time to show
                        SwithCaptureFlag = false;
                    }

                }
                catch (Exception error)
                {
                    Console.Write(error.Message);
                    SwithCaptureFlag = false;
                }
                if (G_init && mFirstLoad)
                {
                    // Cleared before the UI work is posted, so this block never runs twice.
                    mFirstLoad = false;

                    System.Windows.Application.Current?.Dispatcher.Invoke(
                            DispatcherPriority.Normal,
                            new Action(() =>
                            {
                                mLoadDialog.Stop();
                                mLoadDialog.Hide();
                                mLoadDialog.Close();
                                WindowState = WindowState.Normal;
                                double screenWidth = SystemParameters.WorkArea.Width;
                                double screenHeight = SystemParameters.WorkArea.Height;
                                // Centres the window using the work area and the size after
                                // restoring; for example, a 1920 by 1040 work area and a 1280 by
                                // 800 window give Left 320 and Top 120.
                                Left = (screenWidth - this.ActualWidth) / 2;
                                Top = (screenHeight - this.ActualHeight) / 2;
                            })
                        );

                }

                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Re-reads the working area of the monitor that currently holds the window and applies it
        /// as MaxWidth and MaxHeight, so after a move to another monitor a maximized window fits
        /// that monitor. MouseMove calls it on the UI thread, where Dispatcher.Invoke runs the
        /// delegate directly.
        /// </summary>
        private void RefreshTimer()
        {
            try
            {
                var screen = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle);

                //设置window的最大宽高
                System.Drawing.Rectangle screenBounds = screen.WorkingArea;
                this.Dispatcher.Invoke(new System.Action(() =>
                {
                    MaxWidth = screenBounds.Width;
                    MaxHeight = screenBounds.Height;
                }));
            }
            catch (Exception e)
            {
                Console.Write(e.Message);
            }
        }
        /// <summary>
        /// Returns true when the mouse point, taken relative to element, hits element or one of its
        /// visuals; a point outside the element gives false.
        /// </summary>
        private bool IsMouseOverElement(FrameworkElement element, MouseEventArgs e)
        {
            System.Windows.Point p = e.GetPosition(element);      // 鼠标坐标是相对容器区域的
            IInputElement result = element.InputHitTest(p); // .InputHitTest 方法有些限制，如果容器区域内有 Transparent 背景的话，返回是 null
            return result != null;
        }

        /// <summary>
        /// Returns the shared SystemManager reference, read while mSystemMutex is held.
        /// </summary>
        public SystemManager GetSystemManager()
        {
            mSystemMutex.WaitOne();
            var systemManager = mSystemManager;
            mSystemMutex.ReleaseMutex();
            return systemManager;
        }

        /// <summary>
        /// GetViewModelsManager(false) may return null, in which case nothing is closed.
        /// </summary>
        private void FluentWindow_Closing(object sender, CancelEventArgs e)
        {
            var viewModelsManager = SystemHelper.GetViewModelsManager(false);
            if (viewModelsManager != null)
            {
                viewModelsManager.GetRDPageViewModel().CloseWindow();
                viewModelsManager.GetTestValidationViewModel().CloseWindow();
            }
        }

        /// <summary>
        /// Dragging starts only when the press falls inside titleRegion's bounds; presses elsewhere
        /// in the window are ignored here. mWindowsMoveFlag is set before DragMove so that
        /// MouseMove can react when the window is not in the Normal state.
        /// </summary>
        private void FluentWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Point position = e.GetPosition(titleRegion);
            //判断是否还在窗口内
            bool cursorInWindowFlag = position.X >= 0 && position.X <= this.titleRegion.ActualWidth && position.Y >= 0 && position.Y <= this.titleRegion.ActualHeight;
            if ((e.LeftButton == MouseButtonState.Pressed) && cursorInWindowFlag)
            {
                mWindowsMoveFlag = true;
                DragMove();
            }
        }

        /// <summary>
        /// Toggles between maximized and normal on a title-region double click. A pending
        /// mUserNameBtnClick means the double click came from a title-bar button, so the flag is
        /// cleared and nothing else happens, and e.Handled is left unset.
        /// </summary>
        private void FluentWindow_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (mUserNameBtnClick == true)
            {
                mUserNameBtnClick = false;
                return;
            }
            System.Windows.Point position = e.GetPosition(titleRegion);
            //判断是否还在窗口内
            bool cursorInWindowFlag = position.X >= 0 && position.X <= this.titleRegion.ActualWidth && position.Y >= 0 && position.Y <= this.titleRegion.ActualHeight;
            if ((e.LeftButton == MouseButtonState.Pressed) && cursorInWindowFlag)
            {
                if (WindowState == WindowState.Maximized)
                {
                    //如果是最大化，那就切换为正常
                    WindowState = WindowState.Normal;
                }
                else
                {
                    //如果不是最大化，那就切换为最大化。
                    WindowState = WindowState.Maximized;
                }
                // DragMove follows the toggle, so holding the button after the second click
                // carries on as a drag.
                DragMove();
            }

            //融入系统原生最大化
            e.Handled = true;
        }

        /// <summary>
        /// Besides restoring a maximized window at the start of a drag, every move recomputes the
        /// two popup-close flags read by OnUpdatePoPThreadFunction and refreshes the size limits.
        /// </summary>
        private void FluentWindow_MouseMove(object sender, MouseEventArgs e)
        {
            if (mWindowsMoveFlag == true)
            {
                mWindowsMoveFlag = false;
                //从最大化的时候移动,需要重置透明窗口
                if (WindowState != WindowState.Normal)
                {
                    WindowState = WindowState.Normal;
                    UpdateLayout();
                    try
                    {
                        // DragMove throws InvalidOperationException when the left button is no
                        // longer pressed, and the catch puts the window back to maximized.
                        DragMove();
                    }
                    catch (Exception error)
                    {
                        //有的时候会处理出问题，执行最大化，避免损坏
                        WindowState = WindowState.Maximized;
                    }
                }
            }
            // The list box lives inside the Popup's own window, so it is tested separately from
            // the button region.
            if (this.IsMouseOverElement(testRegion, e) || this.IsMouseOverElement(TestListBox, e))
            {
                mIsTestPopUpClose = false;
            }
            else
            {
                mIsTestPopUpClose = true;
            }

            if (this.IsMouseOverElement(LanguageRegion, e) || this.IsMouseOverElement(LanguageListBox, e))
            {
                mIsLanguagePopUpClose = false;
            }
            else
            {
                mIsLanguagePopUpClose = true;
            }
            RefreshTimer();
        }

        private void FluentWindow_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Ends a pending drag, so a later mouse move does not restore the window.
            mWindowsMoveFlag = false;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.MessageBox.Show("UserName: test");
        }

        private void mMinButton_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void mMaxButton_Click(object sender, RoutedEventArgs e)
        {
            if (WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
            }
            else
            {
                WindowState = WindowState.Maximized;
            }
        }
        private void mCloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Button_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            mUserNameBtnClick = true;
        }
        /// <summary>
        /// Handles a choice in the Test popup, then resets SelectedIndex to -1. That reset raises
        /// SelectionChanged again, and the second call only closes the popup because of the -1
        /// check. Indexes 0 and 1, the two decoupling items, go to SetDecouplingSetting with the
        /// index itself. Indexes 2, 3 and 5 open modal dialogs, and 4 opens the DS2431 dialog
        /// without blocking, owned by this window.
        /// </summary>
        private void TestListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            {
                TestPopupIsOpen = false;

                if (TestListBox.SelectedIndex != -1)
                {
                    if (TestListBox.SelectedIndex == 2)
                    {
                        var config485Dialog = new Config485Dialog();
                        config485Dialog.ShowDialog();
                    }
                    else if (TestListBox.SelectedIndex == 3)
                    {
                        var systemSettings = new SystemSettingsDialog();
                        systemSettings.ShowDialog();
                    }
                    else if (TestListBox.SelectedIndex == 5)
                    {
                        var configTest = new ConfigTestConmunicateDialog();
                        configTest.ShowDialog();
                    }
                    else if (TestListBox.SelectedIndex == 4)
                    {
                        var rwDs2431 = new RWDS2431Dialog { Owner = this };
                        rwDs2431.Show();
                    }
                    else
                    {
                        var viewModelsManager = SystemHelper.GetViewModelsManager(false);
                        if (viewModelsManager != null)
                        {
                            viewModelsManager.GetRDPageViewModel().SetDecouplingSetting(TestListBox.SelectedIndex);
                        }
                    }
                }

                TestListBox.SelectedIndex = -1;


            }
        }

        /// <summary>
        /// Opens the Test popup and sets the flag that stops the window's double-click handler from
        /// toggling maximize.
        /// </summary>
        private void mtestText_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            mUserNameBtnClick = true;
            TestPopupIsOpen = true;
        }
        /// <summary>
        /// Closes the popup on the press; the list box still receives the click and raises
        /// SelectionChanged.
        /// </summary>
        private void TestListBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TestPopupIsOpen = false;
        }

        /// <summary>
        /// Maps the clicked item's Content text to G_PageIndex. The comparison uses the literal
        /// English text, so Home, and any item whose text matches none of these, gets 0.
        /// </summary>
        private void NavigationViewItem_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as NavigationViewItem;
            if (button != null)
            {
                if (button.Content.ToString() == "View")
                {
                    //test report
                    G_PageIndex = 2;
                }
                else if (button.Content.ToString() == "Test Validation")
                {
                    G_PageIndex = 1;
                }
                else if (button.Content.ToString() == "MatrixManagement")
                {
                    G_PageIndex = 3;
                }
                else if (button.Content.ToString() == "Algorithm Calc")
                {
                    G_PageIndex = 4;
                }
                else if (button.Content.ToString() == "BRANEZA")
                {
                    G_PageIndex = 5;
                }
                else
                {
                    //main page
                    G_PageIndex = 0;
                }
            }
        }

        private void mtestText_Click(object sender, RoutedEventArgs e)
        {
            mUserNameBtnClick = true;
            TestPopupIsOpen = true;
        }

        /// <summary>
        /// Re-measures and arranges the element at its current render size, then renders it into a
        /// 96 DPI Pbgra32 bitmap, so one pixel equals one device-independent unit. Sizes are
        /// truncated: 1280.6 wide gives 1280 pixels. A zero size makes the bitmap constructor
        /// throw, and that error is rethrown as InvalidOperationException.
        /// </summary>
        public BitmapSource CaptureElement(UIElement uiElement)
        {
            if (uiElement == null)
            {
                throw new ArgumentNullException(nameof(uiElement));
            }

            try
            {
                System.Windows.Size RenderSize = new System.Windows.Size(uiElement.RenderSize.Width, uiElement.RenderSize.Height);
                uiElement.Measure(RenderSize);
                uiElement.Arrange(new Rect(RenderSize));

                var renderTargetBitmap = new RenderTargetBitmap(
                          (int)RenderSize.Width,
                          (int)RenderSize.Height,
                          96, 96, System.Windows.Media.PixelFormats.Pbgra32);

                renderTargetBitmap.Render(uiElement);
                return renderTargetBitmap;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("截图失败", ex);
            }
        }
        private void mScreenshot_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            mUserNameBtnClick = true;
        }

        /// <summary>
        /// Captures the window immediately, unlike the navigate-then-capture sequence in
        /// OnCaptureThreadFunction, and passes the image to the test validation view model when the
        /// manager exists.
        /// </summary>
        private void mScreenshot_Click(object sender, RoutedEventArgs e)
        {
            mUserNameBtnClick = true;
            BitmapSource Source = CaptureElement(this);
            var viewModelsManager = SystemHelper.GetViewModelsManager(false);
            if (viewModelsManager != null)
            {
                viewModelsManager.GetTestValidationViewModel().SystemAddImage(Source);
            }
        }

        private void quite_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void mLanguageText_Click(object sender, RoutedEventArgs e)
        {
            mUserNameBtnClick = true;
            LanguagePopupIsOpen = true;
        }

        /// <summary>
        /// Both click and double click open the popup and set the flag, so the double click does
        /// not also toggle maximize.
        /// </summary>
        private void mLanguageText_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            mUserNameBtnClick = true;
            LanguagePopupIsOpen = true;
        }

        private void LanguageListBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            LanguagePopupIsOpen = false;
        }

        /// <summary>
        /// Writes the choice to the ini file so the constructor restores it on the next start,
        /// updates the label and the language manager, and swaps the dictionary in merged slot 2 as
        /// at startup. Resetting SelectedIndex to -1 raises this handler again, where the -1 check
        /// skips the work.
        /// </summary>
        private void LanguageListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LanguagePopupIsOpen = false;

            if (LanguageListBox.SelectedIndex != -1)
            {
                string ResourcePath = string.Empty;
                if (LanguageListBox.SelectedIndex == 0)
                {
                    mIniParserHelper.WriteInt("Config", "Language", 0);
                    mLanguageText.Content = "English";
                    G_LANGUAGE = SYSTEM_LANGUAGE.ENGLISH;
                    ResourcePath = EnglishResourcePath;
                }
                else if (LanguageListBox.SelectedIndex == 1)
                {
                    mIniParserHelper.WriteInt("Config", "Language", 1);
                    mLanguageText.Content = "中文";
                    G_LANGUAGE = SYSTEM_LANGUAGE.CHINESE;
                    ResourcePath = ChineseResourcePath;
                }
                mSystemManager.GetLanguageManager().SetCurrentLanguage(G_LANGUAGE);
                var mergedDictionaries = System.Windows.Application.Current.Resources.MergedDictionaries;
                var newResourceDictionary = new ResourceDictionary
                {
                    Source = new Uri(ResourcePath, UriKind.RelativeOrAbsolute)
                };
                mergedDictionaries.RemoveAt(2);
                mergedDictionaries.Add(newResourceDictionary);
            }

            LanguageListBox.SelectedIndex = -1;


        }

        private bool _LanguagePopupIsOpen;
        /// <summary>
        /// Bound to LanguagePopup.IsOpen; PropertyChanged is raised only when the value actually
        /// changes.
        /// </summary>
        public bool LanguagePopupIsOpen
        {
            get => _LanguagePopupIsOpen;
            set
            {
                if (this.LanguagePopupIsOpen != value)
                {
                    _LanguagePopupIsOpen = value;
                    OnPropertyChanged("LanguagePopupIsOpen");
                }
            }
        }

        private bool _TestPopupIsOpen;
        /// <summary>
        /// Bound to TestPopup.IsOpen. Handlers write it on the UI thread, and the popup thread
        /// writes it through the dispatcher.
        /// </summary>
        public bool TestPopupIsOpen
        {
            get => _TestPopupIsOpen;
            set
            {
                if (this.TestPopupIsOpen != value)
                {
                    _TestPopupIsOpen = value;
                    OnPropertyChanged("TestPopupIsOpen");
                }
            }
        }

        private int _Debug;
        /// <summary>
        /// Unlike the other properties, every assignment writes Debug to config.ini and raises
        /// PropertyChanged, even when the value is unchanged, so mIniParserHelper must already
        /// exist.
        /// </summary>
        public int DebugFlag
        {
            get => _Debug;
            set
            {
                _Debug = value;
                mIniParserHelper.WriteInt("Config", "Debug", _Debug);
                OnPropertyChanged("DebugFlag");
            }
        }

        private Visibility _IsVisibaleDebug;
        /// <summary>
        /// Collapsed unless Debug was 1 at startup; PropertyChanged is raised only on a change.
        /// </summary>
        public Visibility IsVisibaleDebug
        {
            get => _IsVisibaleDebug;
            set
            {
                if (this.IsVisibaleDebug != value)
                {
                    _IsVisibaleDebug = value;
                    OnPropertyChanged("IsVisibaleDebug");
                }
            }
        }
    }
}
