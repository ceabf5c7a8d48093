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
            Assert.Contains("plugged in", process.StandardOutput.ReadLine());
        }

        public void Dispose()
        {
            Process.Start("kill", "-TERM " + process.Id).WaitForExit();
            process.WaitForExit(5000);
        }
    }
}
