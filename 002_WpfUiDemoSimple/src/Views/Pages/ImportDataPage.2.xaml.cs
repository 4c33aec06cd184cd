/*
 * Code-behind for the import page; it only loads the page's markup and leaves the work to its
 * bound view model.
 */
using Wpf.Ui.Demo.Simple.ViewModels;
using System.Windows.Controls;

namespace Wpf.Ui.Demo.Simple.Views.Pages
{
    /// <summary>
    /// ImportDataPage.xaml 的交互逻辑
    /// </summary>
    public partial class ImportDataPage : Page
    {
        public ImportDataPage()
        {
            InitializeComponent();
        }
    }
}
