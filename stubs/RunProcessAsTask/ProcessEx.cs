// Stand-in for the RunProcessAsTask NuGet package, which NuGet does not serve here: only the
// members that src/ calls. It really runs the program and hands back its standard output as lines.
using System.Diagnostics;
using System.Threading.Tasks;

namespace RunProcessAsTask
{
    public sealed class ProcessResults
    {
        public ProcessResults(string[] standardOutput)
        {
            StandardOutput = standardOutput;
        }

        public string[] StandardOutput { get; }
    }

    public static class ProcessEx
    {
        public static Task<ProcessResults> RunAsync(string fileName, string arguments)
        {
            return Task.Run(() =>
            {
                var startInfo = new ProcessStartInfo(fileName, arguments)
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                };
                using (var process = Process.Start(startInfo))
                {
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    return new ProcessResults(output.Replace("\r\n", "\n").TrimEnd('\n').Split('\n'));
                }
            });
        }
    }
}
