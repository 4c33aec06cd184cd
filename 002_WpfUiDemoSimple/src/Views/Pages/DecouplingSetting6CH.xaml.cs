/*
 * Dialog for the decoupling settings, backed by a view model from the shared view-models manager
 * that is enabled and then bound. The Cancel handler returns false through DialogResult. The OK
 * handler returns the value of SaveData, so whoever opened the dialog with ShowDialog receives
 * that value.
 */
using brameBex.Managers;
using System.Windows;
using System.Windows.Input;
using Wpf.Ui.Demo.Simple.ViewModels;

namespace Wpf.Ui.Demo.Simple.Views.Pages
{
    /// <summary>
    /// DecouplingSetting6CH.xaml 的交互逻辑
    /// </summary>
    public partial class DecouplingSetting6CH : Window
    {
        private DecouplingSetting6CHViewModel mDecouplingSetting6CHViewModel = null;
        public DecouplingSetting6CH()
        {
            InitializeComponent();
            var vViewModelsManager = SystemHelper.GetViewModelsManager();
            if (vViewModelsManager != null)
            {
                mDecouplingSetting6CHViewModel = vViewModelsManager.GetDecouplingSetting6CHViewModel();
                mDecouplingSetting6CHViewModel.SetEnable();
                DataContext = mDecouplingSetting6CHViewModel;
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is valid only while the left button is pressed, so the window moves only
            // when it is held.
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult is set before Close so that ShowDialog returns the saved outcome.
            this.DialogResult = mDecouplingSetting6CHViewModel.SaveData();
            this.Close();
        }
    }
}
