/*
 * Drives the program's wizard window through the AppWindow harness by waiting for rendered text,
 * typing button names or field input, and closing input to quit. Being in the Program collection,
 * these tests run with the Storage fixture's environment in place and never alongside the storage
 * tests.
 */
using System.IO;
using Xunit;

namespace DalriNia.Tests
{
    [Collection("Program")]
    public class WizardTests
    {
        internal const string Step1 = "Connect the USB cable to the PC only (DO NOT CONNECT THE NORRIBEX)";
        const string Step2 = "Connect the USB cable to the Norribex now";

        [Fact]
        public void StartShowsStepOneAndWritesAFreshLogHeader()
        {
            // A leftover log line is written first. The later assertions show startup replaces the
            // log rather than appending to it.
            string home = AppWindow.NewHome();
            Directory.CreateDirectory(Path.GetDirectoryName(AppWindow.LogFileIn(home)));
            File.WriteAllText(AppWindow.LogFileIn(home), "line from the last run\n");
            using (var app = new AppWindow(home: home))
            {
                string window = app.WaitFor("[Next]");
                Assert.Contains(Step1, window);
                Assert.Contains("image: 1_resize", window);
                Assert.Contains("field: []", window);
                Assert.DoesNotContain("[Previous]", window);
                string log = File.ReadAllText(app.LogFile);
                Assert.Contains("----- SYSTEM INFO -----", log);
                Assert.DoesNotContain("line from the last run", log);
            }
        }

        [Fact]
        public void NextWithoutCodeAlertsAndStays()
        {
            using (var app = new AppWindow())
            {
                app.WaitFor("[Next]");
                app.Type("Next");
                app.WaitFor("Please provide the update code to continue");
                app.Type("OK");
                // For one second after the alert is dismissed, step two's text must not appear.
                Assert.DoesNotContain(Step2, app.Rest(1000));
            }
        }

        [Fact]
        public void CodeThenNextShowsStepTwoAndPreviousGoesBack()
        {
            using (var app = new AppWindow())
            {
                app.WaitFor("[Next]");
                // Text that is not a button name fills the code field. Even an unknown code lets
                // Next move on.
                app.Type("NOSUCHCODE");
                app.Type("Next");
                string window = app.WaitFor("[Previous]");
                Assert.Contains(Step2, window);
                // Only the screen after the last === is checked, since earlier screens still show
                // step one's field; step two shows none.
                Assert.DoesNotContain("field:", window.Substring(window.LastIndexOf("===")));
                app.Type("Previous");
                window = app.WaitFor("[Next]");
                Assert.Contains(Step1, window);
                // Going back keeps the code typed before.
                Assert.Contains("field: [NOSUCHCODE]", window);
            }
        }

        [Fact]
        public void ClosingTheWindowQuits()
        {
            using (var app = new AppWindow())
            {
                app.WaitFor("[Next]");
                app.CloseInput();
                Assert.True(app.HasExited);
            }
        }
    }
}
