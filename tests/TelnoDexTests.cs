/*
 * Checks LogManager through its files and through its in-memory queue. FileLogManager exposes the
 * protected path and file name. WaitForText polls a file up to 60 times, 50 ms apart (about 3 s),
 * until the text appears.
 */
using telnoDex;

public class TelnoDexTests
{
    // Reaches the log's own file names (its paths are the program's, with Windows separators).
    private class FileLogManager : LogManager
    {
        public string LogFile => mLogPath + mLogFileName;
        public string ErrorFile => mLogPath + "\\Error\\" + mLogFileName;
    }

    private static string WaitForText(string file, string text)
    {
        for (int i = 0; i < 60; i++)
        {
            if (File.Exists(file))
            {
                // FileShare.ReadWrite lets the file be read while the log may still hold it open
                // for writing.
                using var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
                string content = reader.ReadToEnd();
                if (content.Contains(text))
                    return content;
            }
            Thread.Sleep(50);
        }
        // On timeout it returns "" if the file exists and null if it does not, so the assertions
        // after it fail.
        return File.Exists(file) ? "" : null;
    }

    [Fact]
    public void LoadedLog_WritesInfoToTheLogAndErrorsToBothFiles()
    {
        var log = new FileLogManager();
        Assert.True(log.OnInit());
        Assert.True(log.OnLoadProject("", false));
        Assert.True(log.WriteInfor("sensor connected"));
        Assert.True(log.WriteError("frame lost"));

        string text = WaitForText(log.LogFile, "frame lost");
        Assert.Contains("]sensor connected", text);
        Assert.Contains("]frame lost", text);
        string errors = WaitForText(log.ErrorFile, "frame lost");
        // Info lines go only to the main log; the error file gets errors alone.
        Assert.DoesNotContain("sensor connected", errors);
    }

    [Fact]
    public void ReadLog_ReturnsQueuedLinesInOrder_AndLevelsAboveDebugAreDropped()
    {
        var log = new LogManager();
        // Writes are refused before OnInit.
        Assert.False(log.WriteInfor("before init"));
        log.OnInit();
        Assert.True(log.WriteInfor("one"));
        // VERBOSE is refused, while DEBUG below is accepted.
        Assert.False(log.WriteLog(LOGTYPE.VERBOSE, "too detailed"));
        Assert.True(log.WriteDebug("two"));

        string[] lines = log.ReadLog();
        Assert.Equal(2, lines.Length);
        // Each line reads [level][yyyy.MM.dd time]text, with the level name in either of two
        // spellings.
        Assert.Matches(@"^\[(信息|INFO)\]\[\d{4}\.\d\d\.\d\d [\d:.]+\]one$", lines[0]);
        Assert.Matches(@"^\[(调试|DEBUG)\]\[.+\]two$", lines[1]);
        // ReadLog empties the queue, so a second call returns nothing.
        Assert.Empty(log.ReadLog());
    }
}
