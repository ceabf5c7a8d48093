/*
 * Runs the built app under mono as a child process, with its own home folder as HOME and working
 * directory, the repo's stubs folder first on PATH, and any extra environment settings the test
 * passes. A handler on another thread appends every line the program prints to one shared buffer.
 * Tests type lines with Type and read the window with WaitFor and Rest, which both read from a
 * mark that only WaitFor advances, so each wait sees only what came after the previous match.
 * WaitForLog polls the log file under the home folder, and Dispose kills the program if it is
 * still running.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace DalriNia.Tests
{
    /// <summary>
    /// The program as its user sees it: started from the built app bundle with a home folder of
    /// its own, its window read as text and its input typed as lines.
    /// </summary>
    public sealed class AppWindow : IDisposable
    {
        /// <summary>
        /// Computed once, when the type is first used, by walking up from the test binaries'
        /// folder.
        /// </summary>
        public static readonly string RepoRoot = FindRepoRoot();
        readonly Process process;
        readonly StringBuilder output = new StringBuilder();
        /// <summary>
        /// Offset into output where the next WaitFor or Rest starts reading; read and changed only
        /// under the output lock.
        /// </summary>
        int mark;

        public AppWindow(IDictionary<string, string> environment = null, string home = null)
        {
            Home = home ?? NewHome();
            var startInfo = new ProcessStartInfo("mono", Path.Combine(RepoRoot, "src/bin/DalriNia.app/Contents/MonoBundle/DalriNia.exe"))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = Home
            };
            startInfo.EnvironmentVariables["HOME"] = Home;
            // Programs the app starts by bare name that also exist in the stubs folder are found
            // there first.
            startInfo.EnvironmentVariables["PATH"] = Path.Combine(RepoRoot, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH");
            // Applied after HOME and PATH, so a test's settings can override either of them.
            foreach (var setting in environment ?? new Dictionary<string, string>())
            {
                startInfo.EnvironmentVariables[setting.Key] = setting.Value;
            }
            process = new Process { StartInfo = startInfo };
            // This runs on a thread other than the test's, hence the lock that WaitFor and Rest
            // share; the null Data that marks the end of the stream adds an empty line.
            process.OutputDataReceived += (sender, e) => { lock (output) { output.AppendLine(e.Data); } };
            process.Start();
            process.BeginOutputReadLine();
        }

        public string Home { get; }

        public string LogFile => LogFileIn(Home);

        public static string NewHome()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dalrinia-" + Guid.NewGuid().ToString("N"))).FullName;
        }

        public static string LogFileIn(string home)
        {
            return Path.Combine(home, "Library/Logs/DalriNia/DalriNia.log");
        }

        /// <summary>
        /// Unlike Process.HasExited, this blocks for up to 15 seconds and gives false only if the
        /// program is still running then.
        /// </summary>
        public bool HasExited => process.WaitForExit(15000);

        /// <summary>
        /// Waits until the output printed since the last wait holds the text, and returns that
        /// output up to the end of the text.
        /// </summary>
        public string WaitFor(string text, int seconds = 20)
        {
            var deadline = DateTime.Now.AddSeconds(seconds);
            while (true)
            {
                lock (output)
                {
                    string printed = output.ToString(mark, output.Length - mark);
                    // For example, with mark at 10, printed "abc[Next]xyz" and text "[Next]",
                    // found is 3, mark becomes 10 + 3 + 6 = 19 and "abc[Next]" is returned,
                    // leaving "xyz" for the next wait.
                    int found = printed.IndexOf(text, StringComparison.Ordinal);
                    if (found >= 0)
                    {
                        mark += found + text.Length;
                        return printed.Substring(0, found + text.Length);
                    }
                    // The deadline is checked only after a failed search, so text that arrives
                    // late but before this check still counts; Assert.Fail throws and ends the
                    // loop.
                    if (DateTime.Now > deadline)
                    {
                        Assert.Fail($"'{text}' not shown within {seconds} s; the window printed:\n{printed}");
                    }
                }
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// The output printed since the last wait, after the given quiet time.
        /// </summary>
        public string Rest(int milliseconds)
        {
            Thread.Sleep(milliseconds);
            lock (output)
            {
                return output.ToString(mark, output.Length - mark);
            }
        }

        /// <summary>
        /// Waits until the log file satisfies the condition, and returns it.
        /// </summary>
        public string WaitForLog(Func<string, bool> condition, int seconds)
        {
            var deadline = DateTime.Now.AddSeconds(seconds);
            while (true)
            {
                // If the log file does not exist yet, ReadAllText throws and the test fails at
                // once rather than waiting.
                string log = File.ReadAllText(LogFile);
                if (condition(log))
                {
                    return log;
                }
                Assert.True(DateTime.Now < deadline, "the log did not show what was awaited:\n" + log);
                Thread.Sleep(200);
            }
        }

        public void Type(string line)
        {
            process.StandardInput.WriteLine(line);
            process.StandardInput.Flush();
        }

        public void CloseInput()
        {
            // The program then reads end of input on stdin.
            process.StandardInput.Close();
        }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                process.Kill();
            }
            process.Dispose();
        }

        static string FindRepoRoot()
        {
            var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // If no ancestor holds the project file, Parent becomes null past the root and the
            // loop throws.
            while (!File.Exists(Path.Combine(folder.FullName, "src/DalriNia.csproj")))
            {
                folder = folder.Parent;
            }
            return folder.FullName;
        }
    }
}
