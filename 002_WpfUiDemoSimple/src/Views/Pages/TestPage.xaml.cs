/*
 * Test page that binds to itself and exposes an accent brush. Its button opens a color picker
 * whose title follows the current language, then stores the picked color as a new brush. Storing
 * it raises PropertyChanged, so bindings to SelectedAccentColor refresh.
 */
using weldeTia;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


using System.IO.Ports;
using System.ComponentModel;

using Wpf.Ui.Demo.Simple.Models;
using Wpf.Ui.Demo.Simple.Common;

using sriModernUI;
using sriModernUI.Presentation;
using brameBex.Managers;
using cyvaTro;


namespace Wpf.Ui.Demo.Simple.Views.Pages {
    /// <summary>
    /// TestPage.xaml 的交互逻辑
    /// </summary>
    public partial class TestPage : Page, INotifyPropertyChanged {

        public TestPage() {
            InitializeComponent();
            // Binding to the page itself lets the markup bind straight to SelectedAccentColor.
            DataContext = this;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        SolidColorBrush mSelectedAccentColor = Brushes.Blue;

        public SolidColorBrush SelectedAccentColor {
            get { return mSelectedAccentColor; }
            set {
                // The comparison is by reference. The picker path always builds a new brush, so it
                // notifies even when the same color is picked again.
                if (mSelectedAccentColor != value) {
                    mSelectedAccentColor = value;
                    OnPropertyChanged(nameof(SelectedAccentColor));
                }
            }
        }

        private void OnSelectAccentColorButton_Click(object sender, RoutedEventArgs e) {

            ColorPicker mPicker = new ColorPicker(SelectedAccentColor.Color);
            string title = "";
            if (AppearanceManager.Current.GetLanguageManager().mLanguage == SYSTEM_LANGUAGE.Chinese) {
                title = "高亮颜色";
            } else {
                title = "Accent Color";
            }

            // ShowDialog returns only after the picker closes, so the color read next is the final
            // choice.
            mPicker.ShowDialog(title);
            var color = mPicker.GetCurrentColor();
            // The color is turned into its "#AARRGGBB" text, for example "#FF0000FF", and
            // BrushConverter parses that back into a SolidColorBrush.
            string _colorStr = color.ToString();
            BrushConverter convertFromString = new BrushConverter();
            SelectedAccentColor = (SolidColorBrush)convertFromString.ConvertFromString(_colorStr);
        }
    }
}
