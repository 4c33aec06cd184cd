/*
 * Builds the page, fetches its view model from the shared view-models manager, binds it and passes
 * both chart controls to it for setup.
 */
using brameBex.Managers;
using System.Windows.Controls;
using Wpf.Ui.Demo.Simple.ViewModels;

namespace Wpf.Ui.Demo.Simple.Views.Pages;

public partial class AlgorithmCalcPage
{
    AlgorithmCalcViewModel mAlgorithmCalcViewModel = null;
    public AlgorithmCalcPage()
    {
        InitializeComponent();
        var vViewModelsManager = SystemHelper.GetViewModelsManager();
        if (vViewModelsManager != null)
        {
            mAlgorithmCalcViewModel = vViewModelsManager.GetAlgorithmCalcViewModel();
            DataContext = mAlgorithmCalcViewModel;
            // The chart fields are assigned inside InitializeComponent, so this setup has to
            // follow it.
            mAlgorithmCalcViewModel.InitDynAdjZeroMiniDeltaScope(mDynAdjZeroMiniDeltaChart);
            mAlgorithmCalcViewModel.InitZeroDeltaSumAndEngCompScope(mZeroDeltaSumAndEngCompChart);
        }
    }
}
