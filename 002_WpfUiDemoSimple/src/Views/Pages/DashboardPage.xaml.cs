/*
 * Shows a click counter that starts at 0 in the text block, with the page as its own data context.
 */
using System.Windows;
using System.Windows.Controls;

namespace Wpf.Ui.Demo.Simple.Views.Pages;

public partial class DashboardPage
{
    private int _counter = 0;

    public DashboardPage()
    {
        DataContext = this;
        InitializeComponent();

        CounterTextBlock.SetCurrentValue(TextBlock.TextProperty, _counter.ToString());
    }

    private void OnBaseButtonClick(object sender, RoutedEventArgs e)
    {
        // The prefix increment makes the first click show 1.
        CounterTextBlock.SetCurrentValue(TextBlock.TextProperty, (++_counter).ToString());
    }
}
