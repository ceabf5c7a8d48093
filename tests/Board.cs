/*
 * Starts the stubs/board script under python3 for one model, optionally with --mute, and blocks on
 * its first output line, which must contain "plugged in at "; the /dev/ path from that line on
 * becomes Port. Dispose sends SIGTERM to the script and waits up to five seconds for it to exit.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace DalriNia.Tests
{
    /// <summary>
    /// A board stand-in (stubs/board) plugged in for the test's length.
    /// </summary>
    public sealed class Board : IDisposable
    {
        readonly Process process;

        public Board(string model, bool mute = false)
        {
            process = Process.Start(new ProcessStartInfo("python3", $"{Path.Combine(AppWindow.RepoRoot, "stubs/board")} {model}{(mute ? " --mute" : "")}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            string plugged = process.StandardOutput.ReadLine();
            Assert.Contains("plugged in at ", plugged);
            Port = plugged.Substring(plugged.IndexOf("/dev/"));
        }

        public string Port { get; }

        public void Dispose()
        {
            Process.Start("kill", "-TERM " + process.Id).WaitForExit();
            process.WaitForExit(5000);
        }
    }
}
