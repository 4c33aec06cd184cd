/*
 * Binds the RDPageViewModel and gives it mChart for the online chart. A combo box switches between
 * the serial-port and Ethernet settings groups, and two buttons open the 6- and 12-channel
 * decoupling dialogs modally.
 */
using brameBex.Managers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Wpf.Ui.Demo.Simple.ViewModels;

namespace Wpf.Ui.Demo.Simple.Views.Pages;

public partial class iDASRDPage
{
    RDPageViewModel mRDPageViewModel = null;
    DispatcherTimer mShowTimer;
    /// <summary>
    /// Static, so every instance shares it. The constructor sets it, and each 30 ms tick copies it
    /// into the instance flag when the two differ.
    /// </summary>
    public static bool ShowConfigFlag = false;
    bool mShowConfigFlag = false;
    public iDASRDPage()
    {
        InitializeComponent();
        ShowConfigFlag = true;
        mShowConfigFlag = true;
        var vViewModelsManager = SystemHelper.GetViewModelsManager();
        if (vViewModelsManager != null)
        {
            mRDPageViewModel = vViewModelsManager.GetRDPageViewModel();
            DataContext = mRDPageViewModel;
            mRDPageViewModel.InitOnlineChart(mChart);
        }
        mShowTimer = new DispatcherTimer();
        mShowTimer.Interval = TimeSpan.FromMilliseconds(30);
        mShowTimer.Tick += DispatcherTimer_Tick;
        mShowTimer.Start();
        // Loaded restarts the timer when the page is shown again, and Unloaded stops it, so ticks
        // stop once the page leaves the visual tree.
        Loaded += (s, e) => mShowTimer.Start();
        Unloaded += (s, e) => mShowTimer.Stop();
    }
    private void DispatcherTimer_Tick(object sender, EventArgs e)
    {
        if (mShowConfigFlag != ShowConfigFlag)
        {
            mShowConfigFlag = ShowConfigFlag;
        }
    }
    private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // SelectionChanged can fire during InitializeComponent before the group boxes are
        // assigned, so missing controls are skipped.
        if (mComboboxMethod != null && mGroupBoxSerialport != null && mGroupBoxEthernet != null)
        {
            // Index 0 shows the serial-port group. Any other index shows Ethernet, and Hidden
            // keeps the layout space of the other group.
            if (mComboboxMethod.SelectedIndex == 0)
            {
                mGroupBoxSerialport.Visibility = Visibility.Visible;
                mGroupBoxEthernet.Visibility = Visibility.Hidden;
            }
            else
            {
                mGroupBoxSerialport.Visibility = Visibility.Hidden;
                mGroupBoxEthernet.Visibility = Visibility.Visible;
            }
        }
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
        var vDecouplingSetting6CH = new DecouplingSetting6CH();
        vDecouplingSetting6CH.ShowDialog();
    }

    private void Button_Click_1(object sender, RoutedEventArgs e)
    {
        var vDecouplingSetting12CH = new DecouplingSetting12CH();
        vDecouplingSetting12CH.ShowDialog();
    }
}
