/*
 * Edits the six 485 multipliers through the view model obtained from the view-models manager. The
 * constructor fetches it, calls Init, and binds it. OK closes only when SaveData returns true;
 * otherwise the error text is shown and the dialog stays open. Cancel closes without saving.
 */
using System.Windows;
using System.Windows.Input;
using brameBex.Managers;
using Wpf.Ui.Demo.Simple.ViewModels;

namespace Wpf.Ui.Demo.Simple.Views.Control
{
    /// <summary>
    /// Config485Dialog.xaml 的交互逻辑
    /// </summary>
    public partial class Config485Dialog : Window
    {
        Config485ViewModel mConfig485ViewModel;

        public Config485Dialog()
        {
            InitializeComponent();

            ViewModelsManager mViewModelsManager = SystemHelper.GetViewModelsManager(false);
            if (mViewModelsManager != null)
            {
                mConfig485ViewModel = mViewModelsManager.GetConfig485ViewModel();
                mConfig485ViewModel.Init();
                this.DataContext = mConfig485ViewModel;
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
            if (mConfig485ViewModel.SaveData() == true)
            {
                this.Close();
            }
            else
            {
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
