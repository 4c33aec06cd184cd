/*
 * Hosts the memory-chip read/write view, whose bindings work against a view model that the
 * constructor creates and sets as the data context. Dragging and closing are the only actions
 * handled here.
 */
using System.Windows;
using System.Windows.Input;
using Wpf.Ui.Demo.Simple.ViewModels;

namespace Wpf.Ui.Demo.Simple.Views.Control
{
    /// <summary>
    /// RWDS2431Dialog.xaml 的交互逻辑
    /// </summary>
    public partial class RWDS2431Dialog : Window
    {
        RWDS2431ViewModel mRWDS2431ViewModel;
        public RWDS2431Dialog()
        {
            InitializeComponent();

            // Each dialog gets its own view model instance.
            mRWDS2431ViewModel = new RWDS2431ViewModel();
            this.DataContext = mRWDS2431ViewModel;
        }

        private void WinMove_LeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                this.DragMove();
        }

        private void mCloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
