/*
 * Binds the page to the import-data view model from the shared manager and passes the
 * mOffDataChart control to InitDataScope.
 */
using brameBex.Managers;
using Wpf.Ui.Demo.Simple.ViewModels;

namespace Wpf.Ui.Demo.Simple.Views.Pages
{
    /// <summary>
    /// ImportDataPage.xaml 的交互逻辑
    /// </summary>
    public partial class ImportDataPage
    {
        ImportDataViewModel mImportDataViewModel = null;
        public ImportDataPage()
        {
            InitializeComponent();
            var vViewModelsManager = SystemHelper.GetViewModelsManager();
            if (vViewModelsManager != null)
            {
                mImportDataViewModel = vViewModelsManager.GetImportDataViewModel();
                DataContext = mImportDataViewModel;
                // Runs after InitializeComponent, because the chart field is assigned there.
                mImportDataViewModel.InitDataScope(mOffDataChart);
            }
        }
    }
}
