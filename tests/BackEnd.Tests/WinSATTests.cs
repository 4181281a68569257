// WinSATSummary.GetSummary through the WMI stand-in, which reads Win32_WinSAT's instances from
// the folder that WMI_DATA_DIR names.
using System;
using System.IO;
using cyreFen.Environment.Performance.WinSAT;
using Xunit;

public class WinSATTests
{
    /// <summary>
    /// Writes the given instances to a new folder and points WMI_DATA_DIR there before calling
    /// GetSummary; the variable is process-wide, and the tests run one at a time.
    /// </summary>
    static WinSATSummary Summary(string instances)
    {
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "Win32_WinSAT.txt"), instances);
        Environment.SetEnvironmentVariable("WMI_DATA_DIR", folder);
        return WinSATSummary.GetSummary();
    }

    /// <summary>
    /// One instance, written as "name = value" lines.
    /// </summary>
    const string First = "CPUScore = 7.1\nD3DScore = 9.2\nDiskScore = 5.9\nGraphicsScore = 6.4\nMemoryScore = 7.3\n";

    [Fact]
    public void OneInstance_GivesItsScoresAndALineForEachProperty()
    {
        WinSATSummary summary = Summary(First);

        // The expected values follow the order of the properties in the second array, not the
        // order of the file.
        Assert.Equal(new[] { "7.1", "7.3", "6.4", "9.2", "5.9" },
            new[] { summary.CPU, summary.Memory, summary.Graphics, summary.DirectX3D, summary.Disk });
        // FullInformation has one "name : value" line for each property, in file order.
        Assert.Equal("CPUScore : 7.1\nD3DScore : 9.2\nDiskScore : 5.9\nGraphicsScore : 6.4\nMemoryScore : 7.3\n", summary.FullInformation);
    }

    [Fact]
    public void TwoInstances_GiveTheLastOnesScoresAndTheLinesOfBoth()
    {
        // A blank line starts a second instance: the scores come from the last instance, and
        // FullInformation holds the lines of both.
        WinSATSummary summary = Summary(First + "\nCPUScore = 8\nD3DScore = 8\nDiskScore = 8\nGraphicsScore = 8\nMemoryScore = 8.5\n");

        Assert.Equal("8", summary.CPU);
        Assert.Equal("8.5", summary.Memory);
        Assert.StartsWith("CPUScore : 7.1\n", summary.FullInformation);
        Assert.EndsWith("GraphicsScore : 8\nMemoryScore : 8.5\n", summary.FullInformation);
    }

    [Fact]
    public void NoInstance_GivesNullScores()
    {
        // With no instance at all, the scores and FullInformation are null, not empty strings.
        WinSATSummary summary = Summary("");

        Assert.Null(summary.CPU);
        Assert.Null(summary.Disk);
        Assert.Null(summary.FullInformation);
    }
}
