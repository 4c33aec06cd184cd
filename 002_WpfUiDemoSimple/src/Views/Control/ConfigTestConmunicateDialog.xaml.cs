/*
 * Edits the test communication settings (ports, network card, target host, CAN frame ids). The
 * constructor fetches the view model, calls Init and binds it. OK saves and returns true from
 * ShowDialog; Cancel returns false without saving.
 */
using System.Windows;
using System.Windows.Input;
using brameBex.Managers;
using Wpf.Ui.Demo.Simple.ViewModels;

namespace Wpf.Ui.Demo.Simple.Views.Control
{
    /// <summary>
    /// ConfigTestConmunicateDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ConfigTestConmunicateDialog : Window
    {
        ConfigTestConmunicateViewModel mConfigTestConmunicateViewModel;

        // 构造函数
        public ConfigTestConmunicateDialog()
        {
            InitializeComponent();

            ViewModelsManager mViewModelsManager = SystemHelper.GetViewModelsManager(false);
            if (mViewModelsManager != null)
            {
                mConfigTestConmunicateViewModel = mViewModelsManager.GetConfigTestConmunicateViewModel();
                mConfigTestConmunicateViewModel.Init();

                this.DataContext = mConfigTestConmunicateViewModel;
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
            mConfigTestConmunicateViewModel.SaveData();
            this.DialogResult = true;
        }

        // Cancel
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
