// Stand-in for the WPF-UI control library (not served): only what the main window uses. A plain window,
// and a navigation view that lists its items on the left and shows the page of the clicked item on the right.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Navigation;

[assembly: XmlnsDefinition("http://schemas.lepo.co/wpfui/2022/xaml", "Wpf.Ui.Controls")]

namespace Wpf.Ui.Controls
{
    public enum WindowBackdropType { None, Auto, Mica, Acrylic, Tabbed }

    public class FluentWindow : Window
    {
    }

    public class NavigationViewItem : Button
    {
        public Type TargetPageType { get; set; }
    }

    public class NavigationView : ContentControl
    {
        private readonly StackPanel mMenu = new StackPanel { MinWidth = 160 };
        private readonly Frame mFrame = new Frame { NavigationUIVisibility = NavigationUIVisibility.Hidden };
        private readonly Dictionary<Type, object> mPages = new Dictionary<Type, object>();

        public ObservableCollection<object> MenuItems { get; } = new ObservableCollection<object>();
        public Visibility IsBackButtonVisible { get; set; }

        public NavigationView()
        {
            var root = new DockPanel();
            DockPanel.SetDock(mMenu, Dock.Left);
            root.Children.Add(mMenu);
            root.Children.Add(mFrame);
            Content = root;
            MenuItems.CollectionChanged += OnMenuItemsChanged;
        }

        private void OnMenuItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (object item in e.NewItems ?? Array.Empty<object>())
            {
                if (item is NavigationViewItem navigationItem)
                {
                    navigationItem.Click += (_, _) =>
                    {
                        if (navigationItem.TargetPageType != null)
                        {
                            Navigate(navigationItem.TargetPageType);
                        }
                    };
                }
                mMenu.Children.Add((UIElement)item);
            }
        }

        /// <summary>Shows the page of the given type, created once and kept for later visits.</summary>
        public bool Navigate(Type pageType)
        {
            if (!mPages.TryGetValue(pageType, out object page))
            {
                page = Activator.CreateInstance(pageType);
                mPages[pageType] = page;
            }
            mFrame.Content = page;
            return true;
        }
    }
}

namespace Wpf.Ui.Appearance
{
    public enum ApplicationTheme { Unknown, Dark, Light, HighContrast }

    public static class SystemThemeWatcher
    {
        /// <summary>
        /// Does nothing in this stub, whereas WPF-UI's watcher makes the window follow the system
        /// theme as it changes.
        /// </summary>
        public static void Watch(Window window, Wpf.Ui.Controls.WindowBackdropType backdrop = Wpf.Ui.Controls.WindowBackdropType.None, bool updateAccents = true)
        {
        }
    }

    public static class ApplicationThemeManager
    {
        /// <summary>
        /// Does nothing in this stub, whereas WPF-UI swaps the application's theme resources so its
        /// controls take on the chosen theme.
        /// </summary>
        public static void Apply(ApplicationTheme theme, Wpf.Ui.Controls.WindowBackdropType backdrop = Wpf.Ui.Controls.WindowBackdropType.None, bool updateAccent = true)
        {
        }
    }
}
