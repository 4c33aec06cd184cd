/*
 * Asks the user a yes/no question in a draggable borderless window. ShowDialog returns true for
 * Yes and false for No.
 */
using System.Windows;
using System.Windows.Input;

namespace Wpf.Ui.Demo.Simple.Views.Control
{
    /// <summary>
    /// AskDialog.xaml 的交互逻辑
    /// </summary>
    public partial class AskDialog : Window
    {
        // 构造函数
        public AskDialog(string text)
        {
            InitializeComponent();
            mTextBlock.Text = text;
            this.Topmost = true;
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void WinMove_LeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                this.DragMove();
        }
    }
}
