namespace sriModernUI
{
    /// <summary>
    /// The program's display language. The parts spell the Chinese (and English) value in several
    /// ways; every spelling is the same value.
    /// </summary>
    public enum SYSTEM_LANGUAGE
    {
        ENGLISH = 0,
        EN_US = ENGLISH,

        CHINESE = 1,
        ZH_CN = CHINESE,
        CN = CHINESE,
        CH = CHINESE,
        Chinese = CHINESE,
        CHINESS = CHINESE,
        CHINESE_SIMPLIFIED = CHINESE,
        LANGUAGE_CH = CHINESE,
        lCHINESE = CHINESE,
        LAN_CHS = CHINESE,
        LANG_SC = CHINESE,
        FollowSystem = CHINESE,
    }
}
