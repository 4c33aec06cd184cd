/*
 * Lists the errors an automatic test reported, one row per sensor and test item.
 */
using System.Collections.Generic;
using System.Windows;
using Wpf.Ui.Demo.Simple.Common;

namespace Wpf.Ui.Demo.Simple.Views.Control
{
    /// <summary>
    /// ErrorInfoDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ErrorInfoDialog : Window
    {
        // 构造函数
        public ErrorInfoDialog(List<ErrorInfo> errorInfoList)
        {
            InitializeComponent();
            mErrorGrid.ItemsSource = new List<ErrorInfo>(errorInfoList);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
