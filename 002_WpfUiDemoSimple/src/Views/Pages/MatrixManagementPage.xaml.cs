/*
 * Binds the matrix-management page to the view model from the shared view-models manager. When the
 * manager is null, no data context is set here.
 */
using brameBex.Managers;
using Wpf.Ui.Demo.Simple.ViewModels;

namespace Wpf.Ui.Demo.Simple.Views.Pages;

public partial class MatrixManagementPage
{
    MatrixManagementViewModel mMatrixManagementViewModel = null;
    public MatrixManagementPage()
    {
        InitializeComponent();
        var vViewModelsManager = SystemHelper.GetViewModelsManager();
        if (vViewModelsManager != null)
        {
            mMatrixManagementViewModel = vViewModelsManager.GetMatrixManagementViewModel();
            DataContext = mMatrixManagementViewModel;
        }
    }
}
