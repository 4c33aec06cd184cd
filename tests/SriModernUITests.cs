/*
 * Checks that SetCurrentLanguage switches the text GetLanguage returns and raises
 * OnChangeLanguage. EN_US reports ENGLISH, LANG_SC reports ZH_CN, and a key never added comes back
 * unchanged.
 */
using sriModernUI;

public class SriModernUITests
{
    [Fact]
    public void SettingTheLanguageChangesTextsAndTellsListeners()
    {
        var language = new LanguageManager();
        language.AddLanguage("Login", "登录", "Login");
        // Starts at a value neither call reports, so each assertion proves the event fired.
        SYSTEM_LANGUAGE told = SYSTEM_LANGUAGE.CHINESE;
        language.OnChangeLanguage += l => { told = l; return true; };

        language.SetCurrentLanguage(SYSTEM_LANGUAGE.EN_US);
        Assert.Equal(SYSTEM_LANGUAGE.ENGLISH, told);
        Assert.Equal("Login", language.GetLanguage("Login"));
        language.SetCurrentLanguage(SYSTEM_LANGUAGE.LANG_SC);
        Assert.Equal(SYSTEM_LANGUAGE.ZH_CN, told);
        Assert.Equal("登录", language.GetLanguage("Login"));
        Assert.Equal("Unknown", language.GetLanguage("Unknown"));
    }
}
