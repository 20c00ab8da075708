using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using ObraVio;
using Xunit;

// The default status log sits in one folder and Globals is shared: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ObraVioTests
{
    static string TempFile()
    {
        // GetTempFileName creates the file; deleting it leaves an unused path, so each test starts
        // with no file at all.
        string path = Path.GetTempFileName();
        File.Delete(path);
        return path;
    }

    static Process Start(string args)
    {
        // The path is quoted so a folder with spaces stays one argument to mono.
        return Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(Globals._DirectoryExe, "ObraVio.exe") + "\" " + args) { UseShellExecute = false });
    }

    [Fact]
    public void O1_StartWritesStatusHeaderAndKeepsWindowOpen()
    {
        string log = TempFile();
        Process app = Start("OutputFile=" + log);
        try
        {
            var status = new IniFile(log);
            // Polls up to 100 × 100 ms = 10 s for the header to appear.
            for (int i = 0; i < 100 && status.IniReadValue("Status", "Architecture") == ""; i++)
                Thread.Sleep(100);
            // The extra wait lets a start that writes the header and then quits be caught by
            // HasExited.
            Thread.Sleep(500);
            Assert.False(app.HasExited);
            Assert.Equal("x32", status.IniReadValue("Status", "Architecture"));
            Assert.Equal("0", status.IniReadValue("Status", "Errors"));
            Assert.Matches(@"^\d+\.\d+", status.IniReadValue("Status", "AppVersion"));
            Assert.Matches(@"^\d{14}$", status.IniReadValue("Status", "LastWrite"));
            Assert.NotEqual("", status.IniReadValue("Status", "Start"));
            Assert.Equal("", status.IniReadValue("Status", "End"));
        }
        finally
        {
            // Kill runs even when an assert fails, so no window outlives the test.
            app.Kill();
        }
    }

    [Fact]
    public void O1_ClosingMainFormWritesEnd()
    {
        string log = TempFile();
        // Points the shared log at the temp file, so closing the form writes its End there.
        Globals._LogController = new Log(log);
        var form = new MainForm();
        form.Show();
        form.Close();
        Assert.NotEqual("", new IniFile(log).IniReadValue("Status", "End"));
    }

    [Theory]
    [InlineData("")]
    [InlineData("OutputFile")]
    [InlineData("Unknown=1")]
    [InlineData("Port=abc")]
    public void O2_RefusedStartRecordsX00000InDefaultLog(string args)
    {
        string log = Path.Combine(Globals._DirectoryExe, "obraVio.log");
        // Refused starts write beside the exe; deleting it first makes the expected error count
        // exactly 1.
        File.Delete(log);
        Process app = Start(args);
        // A refused start must exit on its own within 30 s.
        Assert.True(app.WaitForExit(30000));
        var status = new IniFile(log);
        Assert.Equal("1", status.IniReadValue("Status", "Errors"));
        Assert.StartsWith("x00000|This application is only intented", status.IniReadValue("Errors", "1"));
    }

    [Fact]
    public void O3_LogNumbersLinesAndStoresErrorsAndInfo()
    {
        string path = TempFile();
        var log = new Log(path);
        log.WriteLog("first");
        log.WriteLog("second");
        log.WriteError("e1", "one");
        log.WriteError("e2", "two", "more");
        log.WriteInfo("Data", "Name", "value");

        var ini = new IniFile(path);
        // Righe counts only WriteLog lines, so the errors and the info do not raise it.
        Assert.Equal("2", ini.IniReadValue("Log", "Righe"));
        Assert.Matches(new Regex(@"^1_\d\d_\d\d_\d\d=first$", RegexOptions.Multiline), File.ReadAllText(path));
        Assert.Matches(new Regex(@"^2_\d\d_\d\d_\d\d=second$", RegexOptions.Multiline), File.ReadAllText(path));
        Assert.Equal("2", ini.IniReadValue("Status", "Errors"));
        Assert.Equal("e1|one", ini.IniReadValue("Errors", "1"));
        Assert.Equal("e2|two|more", ini.IniReadValue("Errors", "2"));
        Assert.Equal("value", log.ReadInfo("Data", "Name", "default"));
        Assert.Equal("default", log.ReadInfo("Data", "Missing", "default"));
        // The numeric read parses the stored "2"; a value that is not a number gives the default,
        // as the next line shows.
        Assert.Equal(2, log.ReadInfo("Status", "Errors", -1));
        Assert.Equal(-1, log.ReadInfo("Data", "Name", -1));
    }

    [Fact]
    public void O4_IniFileEncodesSpecialCharsAndLineBreaksAndSkipsNull()
    {
        string path = TempFile();
        var ini = new IniFile(path);
        ini.IniWriteValue("Section", "Key", "[a]=b");
        ini.IniWriteValue("Section", "Lines", "one\r\ntwo\nthree");
        // A null value leaves the earlier value in place.
        ini.IniWriteValue("Section", "Lines", null);

        Assert.Contains("Key=&#91;a&#93;&#61;b", File.ReadAllText(path));
        // Section and key lookups ignore case, and the stored entities decode back to the brackets
        // and equals sign.
        Assert.Equal("[a]=b", ini.IniReadValue("section", "KEY"));
        // "\r\n" and "\n" each become one space.
        Assert.Equal("one two three", ini.IniReadValue("Section", "Lines"));
        Assert.Equal("", ini.IniReadValue("Section", "Missing"));
    }

    [Fact]
    public void O5_UtilityHashesAndOverwritesFiles()
    {
        Assert.Equal("900150983CD24FB0D6963F7D28E17F72", Utility.HashMD5("abc"));

        string path = TempFile();
        Utility.WriteStrToFile("first", path);
        Utility.WriteStrToFile("second", path);
        // The second write replaces the first, and each write ends with a newline.
        Assert.Equal("second" + Environment.NewLine, File.ReadAllText(path));
    }
}
