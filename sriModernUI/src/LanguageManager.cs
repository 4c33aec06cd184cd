namespace sriModernUI
{
    /// <summary>
    /// Holds the current language and a table of texts by key (Chinese and English), and tells its
    /// listeners when the language changes.
    /// </summary>
    public class LanguageManager
    {
        public delegate bool ChangeLanguageDelegate(SYSTEM_LANGUAGE language);
        public event ChangeLanguageDelegate OnChangeLanguage;

        public SYSTEM_LANGUAGE mLanguage = SYSTEM_LANGUAGE.CHINESE;

        private readonly Dictionary<string, string[]> mLanguageTable = new Dictionary<string, string[]>();

        public bool SetCurrentLanguage(SYSTEM_LANGUAGE language)
        {
            mLanguage = language;
            OnChangeLanguage?.Invoke(language);
            return true;
        }

        public bool AddLanguage(string name, string chinese, string english)
        {
            lock (mLanguageTable)
            {
                mLanguageTable[name] = new[] { chinese, english };
            }
            return true;
        }

        /// <summary>The text of a key in the current language; the key itself when it is unknown.</summary>
        public string GetLanguage(string name)
        {
            lock (mLanguageTable)
            {
                if (!mLanguageTable.TryGetValue(name, out string[] texts))
                {
                    return name;
                }
                return mLanguage == SYSTEM_LANGUAGE.CHINESE ? texts[0] : texts[1];
            }
        }
    }
}
