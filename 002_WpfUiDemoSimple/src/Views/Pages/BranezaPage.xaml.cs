/*
 * Binds the page to the view model supplied by the shared view-models manager. If no manager is
 * returned, the page sets no data context of its own.
 */
using brameBex.Managers;
using Wpf.Ui.Demo.Simple.ViewModels;

namespace Wpf.Ui.Demo.Simple.Views.Pages;

public partial class BranezaPage
{
    BranezaViewModel mBranezaViewModel = null;
    public BranezaPage()
    {
        InitializeComponent();
        var vViewModelsManager = SystemHelper.GetViewModelsManager();
        if (vViewModelsManager != null)
        {
            mBranezaViewModel = vViewModelsManager.GetBranezaViewModel();
            DataContext = mBranezaViewModel;
        }
    }
}
