/*
 * Edits system settings through a view model obtained from the view-models manager. The
 * constructor fetches it, calls Init, and binds it. OK closes only when SaveData returns true;
 * otherwise the error text is shown and the dialog stays open. Cancel closes without calling
 * SaveData.
 */
using System.Windows;
using System.Windows.Input;
using brameBex.Managers;
using Wpf.Ui.Demo.Simple.ViewModels;

namespace Wpf.Ui.Demo.Simple.Views.Control
{
    /// <summary>
    /// SystemSettingsDialog.xaml 的交互逻辑
    /// </summary>
    public partial class SystemSettingsDialog : Window
    {
        SystemSettingsViewModel mSystemSettingsViewModel;

        // 构造函数
        public SystemSettingsDialog()
        {
            InitializeComponent();

            ViewModelsManager mViewModelsManager = SystemHelper.GetViewModelsManager(false);
            // With a null manager, no view model or data context is set and
            // mSystemSettingsViewModel stays null.
            if (mViewModelsManager != null)
            {
                mSystemSettingsViewModel = mViewModelsManager.GetSystemSettingsViewModel();
                // Init is called before the view model becomes the data context, so bindings first
                // read it after initialisation.
                mSystemSettingsViewModel.Init();

                this.DataContext = mSystemSettingsViewModel;
            }

        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                this.DragMove();
        }

        // Ok
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (mSystemSettingsViewModel != null && mSystemSettingsViewModel.SaveData() == true)
            {
                this.Close();
            }
            else
            {
                // The error text is not hidden again by a later attempt in this code.
                mErrorTextBlock.Visibility = System.Windows.Visibility.Visible;
            }
        }

        // Cancel
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
