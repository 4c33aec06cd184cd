/*
 * Shows a draggable borderless window with the given title and text, kept above other windows
 * until OK clears Topmost and closes it.
 */
using System.Windows;
using System.Windows.Input;

namespace Wpf.Ui.Demo.Simple.Views.Control
{
    /// <summary>
    /// MessageBoxDialog.xaml 的交互逻辑
    /// </summary>
    public partial class MessageBoxDialog : Window
    {
        // 构造函数
        public MessageBoxDialog(string title, string text)
        {
            InitializeComponent();
            mTitle.Text = title;
            mTextBlock.Text = text;
            this.Topmost = true;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.Topmost = false;
            this.Close();
        }

        /// <summary>
        /// DragMove is only valid while the left button is held, hence the check.
        /// </summary>
        private void WinMove_LeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                this.DragMove();
        }
    }
}
