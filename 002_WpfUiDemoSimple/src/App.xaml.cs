using System.Windows;

namespace Wpf.Ui.Demo.Simple
{
    /// <summary>
    /// The program: starts with MainWindow (App.xaml).
    /// </summary>
    public partial class App : Application
    {
    }
}
