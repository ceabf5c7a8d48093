/*
 * Tests in the "Program" collection that drive the app through a firmware update: each starts a
 * window, types a code and clicks Next, then plugs in a Board and waits on the window text or the
 * log file. The Storage fixture lets tests put hex blobs into the prod-fws container, delete them
 * mid-run, and look for uploaded logs in trk-updater-logs. The cases cover a good flash for each
 * model, repeated checksum failures ending in the error step, a code with no firmware, a failed
 * download on retry, a new port that is no board, and a silent board that the watchdog kills.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace DalriNia.Tests
{
    [Collection("Program")]
    public class FlashTests
    {
        readonly Storage storage;

        public FlashTests(Storage storage)
        {
            this.storage = storage;
        }

        const string BrokenHex = ":10000000FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF01\n:00000001FF\n";

        /// <summary>
        /// Must run before a Board is made: the code goes into step one's editable field, Next is
        /// clicked, and the wait for "[Previous]" ensures the wizard has left step one.
        /// </summary>
        static void StartUpdate(AppWindow app, string code)
        {
            app.WaitFor("[Next]");
            app.Type(code);
            app.Type("Next");
            app.WaitFor("[Previous]");
        }

        [Theory]
        [InlineData("SA1", "sa1_1.4.2", "1.4.2")]
        [InlineData("SA2", "sa2_2.0.1", "2.0.1")]
        public void PluggedBoardIsDetectedAndFlashed(string model, string code, string version)
        {
            using (var app = new AppWindow())
            {
                StartUpdate(app, code);
                using (new Board(model))
                {
                    app.WaitFor("Update in progress...");
                    // The returned text runs from after "Update in progress..." to the final
                    // image, so both messages asserted below must be printed within that stretch.
                    string window = app.WaitFor("image: 4_resize", 60);
                    Assert.Contains("Norribex updated!", window);
                    Assert.Contains($"Now your device is updated to the version {version}!", window);
                }
            }
        }

        [Fact]
        public void FailedFlashIsRetriedThenTheErrorStepSendsTheLogAndRestarts()
        {
            storage.Container("prod-fws").GetBlobClient("broken_0.0.1.hex")
                .Upload(BinaryData.FromString(BrokenHex), true);
            using (var app = new AppWindow())
            {
                StartUpdate(app, "broken_0.0.1");
                using (new Board("SA1"))
                {
                    string window = app.WaitFor("Do you want to send error log data to Norribex Team?", 60);
                    Assert.Contains("Update Error! Please try again\n[Restart]", window);
                    // By the time the error question shows, the log must hold the mismatch exactly
                    // four times, no more and no fewer.
                    Assert.Equal(4, Regex.Matches(File.ReadAllText(app.LogFile), "checksum mismatch at line 1").Count);

                    // A line that names no button goes into the alert's text field, so the address
                    // is typed before OK is clicked.
                    app.Type("tester@example.com");
                    app.Type("OK");
                    var logs = storage.Container("trk-updater-logs");
                    // Polls up to 50 times, 200 ms apart, for a blob whose name starts with the
                    // machine name and whose content starts with the typed address; each pass
                    // downloads every blob in the container.
                    for (int tries = 0; !logs.GetBlobs().Any(b => logs.GetBlobClient(b.Name).DownloadContent().Value.Content.ToString()
                        .StartsWith("user info: tester@example.com") && b.Name.StartsWith(Environment.MachineName)); tries++)
                    {
                        Assert.True(tries < 50, "the log was not uploaded");
                        System.Threading.Thread.Sleep(200);
                    }
                    app.Type("Restart");
                    Assert.Contains(WizardTests.Step1, app.WaitFor("[Next]"));
                }
            }
        }

        [Fact]
        public void CodeNamingNoFirmwareAlertsAndGoesBackToStepOne()
        {
            using (var app = new AppWindow())
            {
                StartUpdate(app, "nosuchcode");
                using (new Board("SA2"))
                {
                    app.WaitFor("Unable to get updated firware file", 30);
                    // Clicks the alert's button, after which the window must show step one again.
                    app.Type("OK");
                    Assert.Contains(WizardTests.Step1, app.WaitFor("[Next]"));
                }
                // The next run, with an SA1 board, takes the SA1 firmware.
                app.Type("sa1_1.4.2");
                app.Type("Next");
                using (new Board("SA1"))
                {
                    Assert.Contains("Now your device is updated to the version 1.4.2!", app.WaitFor("image: 4_resize", 60));
                }
            }
        }

        [Fact]
        public void RetryWhoseDownloadFailsAlertsAndGoesBackToStepOne()
        {
            var blob = storage.Container("prod-fws").GetBlobClient("vanishing_0.0.1.hex");
            blob.Upload(BinaryData.FromString(BrokenHex), true);
            using (var app = new AppWindow())
            {
                StartUpdate(app, "vanishing_0.0.1");
                using (new Board("SA1"))
                {
                    // The blob is deleted only after the first checksum mismatch is logged, so the
                    // first download has already succeeded and only a later one finds the blob
                    // gone.
                    app.WaitForLog(log => log.Contains("checksum mismatch"), 30);
                    blob.Delete();
                    app.WaitFor("Unable to get updated firware file", 30);
                    app.Type("OK");
                    Assert.Contains(WizardTests.Step1, app.WaitFor("[Next]"));
                }
            }
        }

        [Fact]
        public void NewPortWithoutSaBoardIsNotSelected()
        {
            using (var app = new AppWindow())
            {
                StartUpdate(app, "sa1_1.4.2");
                // Takes the lowest ttyACM number from 0 to 99 with no device file; First throws if
                // all hundred exist.
                int number = Enumerable.Range(0, 100).First(n => !File.Exists($"/dev/ttyACM{n}"));
                // A symlink to /dev/null makes a new port that is no board; creating it needs
                // write access to /dev.
                Process.Start("ln", $"-s /dev/null /dev/ttyACM{number}").WaitForExit();
                try
                {
                    // Three quiet seconds after the fake port appears must print no update start.
                    Assert.DoesNotContain("Update in progress...", app.Rest(3000));
                    using (var board = new Board("SA1"))
                    {
                        app.WaitFor("Update in progress...");
                        // Every non-empty list of bootloader ports in the log must be exactly the
                        // board's port, so the fake port is never listed with it.
                        var listed = Regex.Matches(File.ReadAllText(app.LogFile), "Arduino Bootloader ports: (.*)").Cast<Match>()
                            .Select(m => m.Groups[1].Value.Trim()).Where(ports => ports != "");
                        Assert.All(listed, ports => Assert.Equal(board.Port, ports));
                    }
                }
                finally
                {
                    // Runs even when an assertion fails, so the fake port does not outlive the
                    // test.
                    File.Delete($"/dev/ttyACM{number}");
                }
            }
        }

        [Fact]
        public void HungBoardIsKilledByTheWatchdogAndRetried()
        {
            using (var app = new AppWindow())
            {
                StartUpdate(app, "sa1_1.4.2");
                // With --mute, the test expects avrdude timeouts and, within 40 seconds, the
                // watchdog's kill line in the log.
                using (new Board("SA1", mute: true))
                {
                    app.WaitFor("Update in progress...");
                    app.WaitForLog(log => log.Contains("KILLING PROCESS DUE TIMEOUT"), 40);
                    // Two timeouts after the kill can only come from the retried avrdude.
                    app.WaitForLog(log => Regex.Matches(log.Substring(log.IndexOf("KILLING PROCESS DUE TIMEOUT")), "avrdude error: timeout").Count >= 2, 20);
                }
            }
        }
    }
}
