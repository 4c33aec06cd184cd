/*
 * Takes one account through LoginManager: creating it logs in at once, a fresh manager reads the
 * account back from the app config, a wrong name or password fails and leaves the operator rank,
 * and a password change takes effect at the next login.
 */
using gallaRo;
using sriConfiger;

public class GallaRoTests
{
    [Fact]
    public void NewAccountLogsInWithItsRank_WrongPasswordIsRefused_PasswordChanges()
    {
        string logined = null;
        var login = new LoginManager();
        login.OnLogined = (name, rank) => logined = name + "/" + rank;
        Assert.True(login.OnNewAccount("tester", "pw1", LoginRankChinese.RANK_MANAGER));
        Assert.Equal("tester/" + LoginRankChinese.RANK_MANAGER, logined);
        Assert.NotEqual("pw1", ConfigHelper.GetAppConfig("登录密码"));     // kept enciphered

        var next = new LoginManager();                                   // reads the account from the config
        Assert.Equal("tester", next.GetLoginName());
        Assert.False(next.OnLogin("tester", "wrong"));
        Assert.False(next.OnLogin("someone", "pw1"));
        // After failed logins the rank stays at the operator level.
        Assert.Equal(LoginRankChinese.RANK_OP, next.GetLoginRank());
        Assert.True(next.OnLogin("tester", "pw1"));
        Assert.Equal(LoginRankChinese.RANK_MANAGER, next.GetLoginRank());
        // A manager may change the configuration but not design it.
        Assert.True(next.IsCanChangeConfig());
        Assert.False(next.IsCanDesignConfig());

        Assert.False(next.OnChangePassword("wrong", "pw2"));
        Assert.True(next.OnChangePassword("pw1", "pw2"));
        Assert.False(next.OnLogin("tester", "pw1"));
        Assert.True(next.OnLogin("tester", "pw2"));
    }
}
