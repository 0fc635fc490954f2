/*
 * Each call to Run starts the example host with dotnet in a folder of its own, passes it an
 * address and a numeric code, and writes the commands to its input, one per line. It then returns
 * everything the host printed, once the host has exited with code 0. InOrder and Count then check
 * that captured text.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>Runs the example host as its own process, in its own working folder, with the given commands.</summary>
static class Example
{
    public static string NewFolder()
    {
        // A new Guid per call means each run starts in an empty folder, so nothing left by one run
        // is seen by another.
        var folder = Path.Combine(Path.GetTempPath(), "zombie-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    public static string Run(string folder, string address, int appCode, params string[] commands)
    {
        var start = new ProcessStartInfo("dotnet")
        {
            WorkingDirectory = folder,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "example.dll"));
        start.ArgumentList.Add(address);
        start.ArgumentList.Add(appCode.ToString());
        using var process = Process.Start(start);
        process.StandardInput.Write(string.Join("\n", commands) + "\n");
        // Closing input lets the host see end of input after the last command.
        process.StandardInput.Close();
        // Reading all output before WaitForExit keeps the host from blocking on a full output
        // pipe.
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Assert.Equal(0, process.ExitCode);
        return output;
    }

    /// <summary>Asserts that the lines appear in this order, each after the one before.</summary>
    public static void InOrder(string output, params string[] lines)
    {
        int at = 0;
        foreach (var line in lines)
        {
            int found = output.IndexOf(line, at, StringComparison.Ordinal);
            Assert.True(found >= 0, "'" + line + "' not found in order in:\n" + output);
            // The next search starts after this match, so one occurrence cannot satisfy two
            // entries: "ab ab" with "ab", "ab" matches at 0, then at 3.
            at = found + line.Length;
        }
    }

    public static int Count(string output, string text)
    {
        // Escaping makes the text literal; matches do not overlap, so "aaa" contains "aa" once.
        return Regex.Matches(output, Regex.Escape(text)).Count;
    }
}
