/*
 * Starts one Azurite blob server, waits until its port accepts connections and seeds it with a
 * node script. It is killed and its data directory deleted on disposal. Through ProgramCollection,
 * xUnit shares this single instance across every class in the Program collection.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Azure.Storage.Blobs;
using Xunit;

namespace DalriNia.Tests
{
    /// <summary>
    /// Azurite on a free port of 127.0.0.1, filled by stubs/seed-storage.js with the sample
    /// firmware, and this process's settings pointed at it before BlobStorageHelper is first used.
    /// </summary>
    public sealed class Storage : IDisposable
    {
        readonly Process azurite;
        readonly string data = AppWindow.NewHome();

        public Storage()
        {
            int port = FreePort();
            azurite = Process.Start(new ProcessStartInfo(Path.Combine(AppWindow.RepoRoot, "stubs/node_modules/.bin/azurite-blob"),
                $"--blobHost 127.0.0.1 --blobPort {port} --location {data} --skipApiVersionCheck --disableTelemetry --silent")
            { UseShellExecute = false });
            ConnectionString = "DefaultEndpointsProtocol=http;AccountName=devstoreaccount1;AccountKey=Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==;"
                + $"BlobEndpoint=http://127.0.0.1:{port}/devstoreaccount1;";
            FirmwareListUrl = $"http://127.0.0.1:{port}/devstoreaccount1/sa2fws/sa2FwUpdater.json";
            // Set before the seed process starts, so it inherits them, and before any test in the
            // collection runs.
            Environment.SetEnvironmentVariable("AZURE_STORAGE_CONNECTION_STRING", ConnectionString);
            Environment.SetEnvironmentVariable("FW_UPDATE_JSON_URL", FirmwareListUrl);
            // Tries a TCP connect every 100 ms. The assertion fails on the 101st refused check,
            // after roughly 10 seconds.
            for (int tries = 0; !Listening(port); tries++)
            {
                Assert.True(tries < 100, "Azurite did not start");
                Thread.Sleep(100);
            }
            var seed = Process.Start(new ProcessStartInfo("node", Path.Combine(AppWindow.RepoRoot, "stubs/seed-storage.js")) { UseShellExecute = false });
            seed.WaitForExit();
            // A non-zero exit from the seed script fails the fixture, and with it every test in
            // the collection.
            Assert.Equal(0, seed.ExitCode);
        }

        public string ConnectionString { get; }
        public string FirmwareListUrl { get; }

        public BlobContainerClient Container(string name)
        {
            return new BlobServiceClient(ConnectionString).GetBlobContainerClient(name);
        }

        public static string Sample(string container, string file)
        {
            return Path.Combine(AppWindow.RepoRoot, "stubs/firmware", container, file);
        }

        /// <summary>
        /// Binding port 0 lets the OS pick an unused port, which is read back and released for the
        /// caller to bind.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// A refused connect throws SocketException, meaning Azurite is not yet listening.
        /// </summary>
        static bool Listening(int port)
        {
            try
            {
                using (new TcpClient("127.0.0.1", port))
                {
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            // Azurite is stopped before its data directory is removed, so it no longer writes
            // there during the delete.
            azurite.Kill();
            Directory.Delete(data, true);
        }
    }

    /// <summary>
    /// xUnit creates one Storage before the collection's first test and disposes it after the last.
    /// Tests in one collection do not run in parallel.
    /// </summary>
    [CollectionDefinition("Program")]
    public class ProgramCollection : ICollectionFixture<Storage>
    {
    }
}
