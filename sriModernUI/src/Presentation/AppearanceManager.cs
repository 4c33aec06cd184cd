using System.Windows.Media;

namespace sriModernUI.Presentation
{
    /// <summary>
    /// The program-wide appearance: the one language manager every part shares, the accent colour
    /// and the program's folder.
    /// </summary>
    public class AppearanceManager
    {
        private static readonly AppearanceManager mCurrent = new AppearanceManager();
        public static AppearanceManager Current => mCurrent;

        private LanguageManager mLanguageManager = new LanguageManager();

        public LanguageManager GetLanguageManager()
        {
            return mLanguageManager;
        }

        public void SetLanguageManager(LanguageManager languageManager)
        {
            mLanguageManager = languageManager;
        }

        public Color AccentColor => Color.FromRgb(0x1B, 0xA1, 0xE2);

        /// <summary>The folder the program runs from, without a trailing separator.</summary>
        public static string GetSystemPath()
        {
            return AppContext.BaseDirectory.TrimEnd('\\', '/');
        }
    }
}
