/*
 * Fills an observable collection with 8192 random semi-transparent colors before the UI is built,
 * then shows them in the items control.
 */
using System.Collections.ObjectModel;
using System.Windows.Media;
using Wpf.Ui.Demo.Simple.Models;

namespace Wpf.Ui.Demo.Simple.Views.Pages;

public partial class DataPage
{
    public ObservableCollection<DataColor> ColorsCollection { get; private set; } = [];

    public DataPage()
    {
        InitializeData();
        InitializeComponent();

        ColorsItemsControl.ItemsSource = ColorsCollection;
    }

    private void InitializeData()
    {
        var random = new Random();

        // Each channel is drawn from 0 to 249, since the upper bound of Next is exclusive, and
        // alpha stays at 200.
        for (var i = 0; i < 8192; i++)
            ColorsCollection.Add(new DataColor
            {
                Color = new SolidColorBrush(Color.FromArgb(200, (byte)random.Next(0, 250), (byte)random.Next(0, 250), (byte)random.Next(0, 250)))
            });
    }
}
