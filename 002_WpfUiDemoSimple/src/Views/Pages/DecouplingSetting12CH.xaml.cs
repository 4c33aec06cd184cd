/*
 * Dialog for editing decoupling settings through a view model fetched from the shared view-models
 * manager. SetEnable is called on that view model before it is bound. Cancel closes the dialog
 * with a false result, while OK closes it with whatever SaveData returns, so ShowDialog hands that
 * result back to the caller.
 */
using brameBex.Managers;
using System.Windows;
using System.Windows.Input;
using Wpf.Ui.Demo.Simple.ViewModels;

namespace Wpf.Ui.Demo.Simple.Views.Pages
{
    /// <summary>
    /// DecouplingSetting12CH.xaml 的交互逻辑
    /// </summary>
    public partial class DecouplingSetting12CH : Window
    {
        private DecouplingSetting12CHViewModel mDecouplingSetting12CHViewModel = null;
        public DecouplingSetting12CH()
        {
            InitializeComponent();
            var vViewModelsManager = SystemHelper.GetViewModelsManager();
            if (vViewModelsManager != null)
            {
                mDecouplingSetting12CHViewModel = vViewModelsManager.GetDecouplingSetting12CHViewModel();
                mDecouplingSetting12CHViewModel.SetEnable();
                DataContext = mDecouplingSetting12CHViewModel;
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, hence the check, which lets the
            // window be dragged from any point that raises this handler.
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            // The result of SaveData becomes the dialog result before Close, so the caller sees
            // it.
            this.DialogResult = mDecouplingSetting12CHViewModel.SaveData();
            this.Close();
        }
    }
}
