// Prints the WinSAT scores that WMI's Win32_WinSAT reports.
using System;
using cyreFen.Environment.Performance.WinSAT;

class Program
{
    static void Main()
    {
        WinSATSummary summary = WinSATSummary.GetSummary();
        // The five scores go one per line, followed by one blank line, and FullInformation is then
        // written as it stands.
        Console.WriteLine("CPU: {0}\nMemory: {1}\nGraphics: {2}\nDirectX 3D: {3}\nDisk: {4}\n", summary.CPU, summary.Memory, summary.Graphics, summary.DirectX3D, summary.Disk);
        Console.Write(summary.FullInformation);
    }
}
