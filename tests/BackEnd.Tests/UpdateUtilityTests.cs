// cyreFen.Test.Automation.RR run as its users run it: a process under Mono with MONO_IOMAP=all
// (its paths have backslashes), in a folder of its own, stdin closed. The update test needs the
// FTP server that test.sh starts, whose folder FTP_ROOT names.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

public class UpdateUtilityTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test runs in a fresh temporary folder.
    /// </summary>
    readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Called with each output line as soon as it is read; it does nothing unless a test replaces
    /// it to act while the program is still running.
    /// </summary>
    Action<string> seen = line => { };

    public UpdateUtilityTests()
    {
        Directory.CreateDirectory(folder);
    }

    string Run(params string[] args)
    {
        // Runs the executable that sits beside the test assembly; the arguments are joined with
        // spaces and no quoting, so each one has to be a single word.
        var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cyreFen.Test.Automation.RR.exe") + "\" " + string.Join(" ", args))
        {
            WorkingDirectory = folder,
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        start.EnvironmentVariables["MONO_IOMAP"] = "all";
        // HOME points at the test folder, so the Desktop that the update test creates there is
        // where the download lands.
        start.EnvironmentVariables["HOME"] = folder;
        using (Process process = Process.Start(start))
        {
            // With stdin closed, a program that waits for input gets end of input instead of
            // blocking the test.
            process.StandardInput.Close();
            string output = "";
            // The iterator part runs after the body, so seen gets each line after it has been
            // added to output, and the loop ends when the program closes stdout.
            for (string line; (line = process.StandardOutput.ReadLine()) != null; seen(line))
                output += line + "\n";
            process.WaitForExit();
            return output;
        }
    }

    string Write(string name, string content)
    {
        File.WriteAllText(Path.Combine(folder, name), content);
        return Path.Combine(folder, name);
    }

    [Fact]
    public void NoTask_SaysSoAndQuits()
    {
        Assert.Contains("No tasks specified", Run());
    }

    [Fact]
    public void DbMigration_SwapsTheTwoLibraries()
    {
        // The two files hold different text, so a swap shows as each file ending up with the
        // other's text.
        string current = Write("intelliPaper.DB.dll", "current"), next = Write("intelliPaper.DB1.dll", "next");

        Assert.Contains("*********ok*********", Run("dbmigration"));
        Assert.Equal("next", File.ReadAllText(current));
        Assert.Equal("current", File.ReadAllText(next));
    }

    [Fact]
    public void DbMigration_WhenTheLastCopyFails_TheRetryStillGivesTheOldLibraryItsPlace()
    {
        Write("intelliPaper.DB.dll", "current");
        string next = Path.Combine(folder, "intelliPaper.DB1.dll");
        // A file that reads but can't be written, as a locked one is: the swap's last copy fails once.
        Process.Start("ln", "-s /proc/version \"" + next + "\"").WaitForExit();
        // On the first failure line, the link is replaced with a writable file that holds "next",
        // so the retry's copy can succeed; afterwards that file must hold the old library's text.
        seen = line =>
        {
            if (line.Contains("task failed attempt 1:"))
            {
                File.Delete(next);
                File.WriteAllText(next, "next");
            }
        };

        Assert.Contains("*********ok*********", Run("dbmigration"));
        Assert.Equal("current", File.ReadAllText(next));
    }

    [Fact]
    public void DbMigration_WithoutTheNewLibrary_ReportsEveryFailedTryAndKeepsTheOldOne()
    {
        string current = Write("intelliPaper.DB.dll", "current");

        string output = Run("dbmigration");

        // With no new library, every try fails: the output has to reach the tenth attempt, and the
        // old file is left as it was.
        Assert.Contains("task failed attempt 10:", output);
        Assert.DoesNotContain("*********ok*********", output);
        Assert.Equal("current", File.ReadAllText(current));
    }

    [Fact]
    public void Update_DownloadsTheServersFileToTheDesktop()
    {
        Directory.CreateDirectory(Path.Combine(folder, "Desktop"));

        string output = Run("update");

        Assert.Contains("update in progress", output);
        // The downloaded file must match, byte for byte as text, the installer in the server
        // folder's upload directory.
        Assert.Equal(File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("FTP_ROOT"), "upload", "cyreFen.Management.Automation.msi")),
            File.ReadAllText(Path.Combine(folder, "Desktop", "cyreFen.Management.Automation.msi")));
    }

    [Fact]
    public void NewVersionDetected_ComparesTheVersionsNumberByNumber()
    {
        // "10.0.0" against a current "9.1.0" is newer only when the parts are compared as numbers
        // (10 > 9); as strings, "10" sorts before "9".
        File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("FTP_ROOT"), "upload", "version10.txt"), "10.0.0");
        Type updateTask = Assembly.Load("cyreFen.Test.Automation.RR").GetType("cyreFen.Test.Automation.RR.UpdateTask");
        object task = Activator.CreateInstance(updateTask, "9.1.0", "<ftp-password>", "<ftp-user>");
        // VersionFileName is pointed at the file written above, so the task reads this version and
        // no other.
        updateTask.GetField("VersionFileName").SetValue(task, "version10.txt");

        Assert.True((bool)updateTask.GetMethod("NewVersionDetected").Invoke(task, null));
    }

    // Mono's named mutexes are per process, so a second process can't see the first one's: the
    // conflict is reached in-process, holding the mutex while Program.Main runs.
    [Fact]
    public void SecondRun_WhileOneHoldsTheLock_ReportsTheConflict()
    {
        // Main is static and non-public, so it is found and invoked by reflection, in this
        // process.
        MethodInfo main = Assembly.Load("cyreFen.Test.Automation.RR").GetType("cyreFen.Test.Automation.RR.Program")
            .GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
        TextWriter console = Console.Out;
        var output = new StringWriter();
        // The mutex is created with initial ownership and held for the whole using block, so Main
        // runs while another holder exists.
        using (new Mutex(true, "cyreFenTestRR"))
        {
            // Main's output is captured in a StringWriter; the finally restores the real console
            // even if Main throws.
            Console.SetOut(output);
            try
            {
                main.Invoke(null, new object[] { new[] { "dbmigration" } });
            }
            finally
            {
                Console.SetOut(console);
            }
        }
        Assert.Contains("Conflict", output.ToString());
    }
}
