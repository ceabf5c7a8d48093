/*
 * Exercises BlobStorageHelper against the seeded Azurite: firmware downloads by code or from the
 * list's first entry, misses, and log uploads. The helper is static, and FwVersion reports the
 * version of the latest download, so each version check directly follows its download.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DalriNia.Models;
using Xunit;

namespace DalriNia.Tests
{
    [Collection("Program")]
    public class StorageTests
    {
        readonly Storage storage;

        public StorageTests(Storage storage)
        {
            this.storage = storage;
        }

        [Fact]
        public async Task DownloadByCodeTakesTheHardwaresContainer()
        {
            // Download reads from prod-fws and DownloadSa2 from sa2fws. The code sa1_1.4.2 yields
            // version 1.4.2 and the content of sa1_1.4.2.hex.
            string sa1File = await BlobStorageHelper.Download("sa1_1.4.2");
            Assert.Equal("1.4.2", BlobStorageHelper.FwVersion());
            Assert.Equal(File.ReadAllBytes(Storage.Sample("prod-fws", "sa1_1.4.2.hex")), File.ReadAllBytes(sa1File));

            string sa2File = await BlobStorageHelper.DownloadSa2("sa2_2.0.1");
            Assert.Equal("2.0.1", BlobStorageHelper.FwVersion());
            Assert.Equal(File.ReadAllBytes(Storage.Sample("sa2fws", "sa2_2.0.1.hex")), File.ReadAllBytes(sa2File));
        }

        [Fact]
        public async Task DownloadWithoutNameTakesTheListsFirstEntry()
        {
            string file = await BlobStorageHelper.DownloadSa2();
            Assert.Equal("2.0.1", BlobStorageHelper.FwVersion());
            Assert.Equal(File.ReadAllBytes(Storage.Sample("sa2fws", "sa2_2.0.1.hex")), File.ReadAllBytes(file));
        }

        [Fact]
        public async Task MissingBlobGivesNull()
        {
            // An SA2 code given to Download is sought in prod-fws, where it is absent. Both misses
            // come back as null rather than throwing.
            Assert.Null(await BlobStorageHelper.Download("sa2_2.0.1"));
            Assert.Null(await BlobStorageHelper.DownloadSa2("nosuchcode"));
        }

        [Fact]
        public async Task UploadLogFileStoresTheLogWithAndWithoutUserText()
        {
            string home = AppWindow.NewHome();
            // HOME points at a fresh directory before log4net is configured from the program's own
            // config file.
            Environment.SetEnvironmentVariable("HOME", home);
            log4net.Config.XmlConfigurator.Configure(new FileInfo(Path.Combine(AppWindow.RepoRoot, "src/Resources/log4net/log4net.config")));
            BlobStorageHelper.EraseLogFile();
            string marker = Guid.NewGuid().ToString();
            log4net.LogManager.GetLogger(typeof(StorageTests)).Info(marker);

            await BlobStorageHelper.UploadLogFile("user@example.com");
            await BlobStorageHelper.UploadLogFile();

            var container = storage.Container("trk-updater-logs");
            // The container may hold logs from other uploads, so only blobs containing this run's
            // GUID marker are counted. Exactly two must match, and only the upload given user text
            // starts with the user info line.
            var logs = container.GetBlobs().Select(b => container.GetBlobClient(b.Name).DownloadContent().Value.Content.ToString())
                .Where(text => text.Contains(marker)).ToList();
            Assert.Equal(2, logs.Count);
            Assert.All(logs, text => Assert.Contains("----- SYSTEM INFO -----", text));
            Assert.Single(logs, text => text.StartsWith("user info: user@example.com"));
        }
    }
}
