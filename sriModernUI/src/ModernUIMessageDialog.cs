using System.Windows;

namespace sriModernUI
{
    /// <summary>A message box with the program's title and buttons.</summary>
    public class ModernUIMessageDialog
    {
        public MessageBoxResult ShowDialog(string text, string title, MessageBoxButton button, MessageBoxImage image,
            SYSTEM_LANGUAGE language = SYSTEM_LANGUAGE.CHINESE)
        {
            return MessageBox.Show(text, title, button, image);
        }
    }
}
