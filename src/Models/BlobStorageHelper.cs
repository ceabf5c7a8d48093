/*
 * Fetches firmware hex files from Azure Blob Storage into a temporary file, and empties and
 * uploads the log4net rolling log file. DownloadSa2 works out a blob name, picks one of two
 * containers and downloads the blob. The name is either the caller's code with a .hex extension
 * added, or the first entry of a remote JSON list. It also stores version text taken from that
 * name in the shared fwVer field. Download calls it for the other container, and FwVersion reads
 * fwVer back, so it only means something after a download. EraseLogFile truncates the log file and
 * writes a system-info header, which UploadLogFile later sends, with optional user text, to a logs
 * container.
 */
using System;
using System.Threading.Tasks;
using System.IO;

using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;

using log4net;
using log4net.Appender;
using System.Net.Http;
using Newtonsoft.Json;

using DalriNia.Models;
using DalriNia.Helpers;

using System.Net.Sockets;
using System.Linq;
using System.Net.NetworkInformation;

namespace DalriNia.Models
{
    public static class BlobStorageHelper
    {
        /// <summary>
        /// Returns the version set by the most recent DownloadSa2 call. It is empty before any
        /// call, and also when DownloadSa2 returns before naming a blob, because that method clears
        /// it first.
        /// </summary>
        public static string FwVersion()
        {
            return fwVer;
        }

        static string logsContainerName = "trk-updater-logs";

        static string containerSa1Name = "prod-fws";
        static string containerSa2Name = "sa2fws";
        /// <summary>
        /// JSON list consulted only when no file name is given; the environment variable overrides
        /// the built-in default.
        /// </summary>
        static string fwUpdateSm2Json = Environment.GetEnvironmentVariable("FW_UPDATE_JSON_URL") ?? "https://firmware-storage.example/sa2fws/sa2FwUpdater.json";

        /// <summary>
        /// One connection string serves both firmware containers and the logs container; the
        /// environment variable takes precedence when set.
        /// </summary>
        static string connectionString = Environment.GetEnvironmentVariable("AZURE_STORAGE_CONNECTION_STRING") ?? "DefaultEndpointsProtocol=https;AccountName=<account-name>;AccountKey=<account-key>;EndpointSuffix=core.windows.net";

        static string fwVer = "";

        /// <summary>
        /// Returns the path of a temporary file holding the firmware, or null when the remote list
        /// is empty or any step throws. isSa1 selects the container, and filename is the blob name
        /// with or without .hex.
        /// </summary>
        public static async Task<string> DownloadSa2(string filename = null, bool isSa1 = false)
        {
            fwVer = "";
            string fileToReturn_;
            string destinationFile = null;

            try
            {

                BlobServiceClient blobServiceClient = new BlobServiceClient(connectionString);

                string containerStr = isSa1?containerSa1Name:containerSa2Name;

                // Adds .hex only when the lowercased name does not already contain it, so "ABC"
                // becomes "ABC.hex" while "abc.HEX" is kept as given.
                if (!string.IsNullOrWhiteSpace(filename) && filename.ToLower().IndexOf(".hex") < 0)
                {
                    filename = filename + ".hex";
                }

                // With no name, the first entry of the remote list supplies one. Its FwName is cut
                // after the last slash, stripped of .HEX or .hex, and given a lowercase .hex, so
                // "fw/Board_1.2.HEX" yields "Board_1.2.hex".
                if (string.IsNullOrWhiteSpace(filename))
                {
                    HttpRequestsHelpers httpRequestsHelpers = new HttpRequestsHelpers();
                    var fotaInfoModels = await httpRequestsHelpers.GetFotaFwsInfo(fwUpdateSm2Json);
                    // A null or empty list ends the call with null before any blob is touched.
                    if (fotaInfoModels == null || fotaInfoModels.Count <= 0)
                    {
                        return null;
                    }

                    filename = fotaInfoModels[0].FwName.Split("/").Last().Replace(".HEX", "").Replace(".hex", "");
                    filename += ".hex";
                }

                BlobClient blobClient = blobServiceClient.GetBlobContainerClient(containerStr).GetBlobClient(filename);
                string blobName = blobClient.Name;
                // The version is the text between the last underscore (or, failing that, the last
                // hyphen) and the last dot. For "Board_1.2.hex" the separator is at 5 and the dot
                // at 9, so Substring(6, 3) gives "1.2".
                var separatorIndex = blobName.LastIndexOf("_");
                var extensionIndex = blobName.LastIndexOf(".");
                if (separatorIndex == -1)
                {
                    separatorIndex = blobName.LastIndexOf("-");
                }
                if (separatorIndex == -1)
                {
                    // With no underscore or hyphen, the whole blob name, extension included,
                    // becomes the version.
                    fwVer = blobName;
                }
                else
                {
                    // When no dot follows the separator, all text after the separator is kept.
                    fwVer = blobName.Substring(separatorIndex + 1);
                    if (extensionIndex > separatorIndex)
                    {
                        fwVer = blobName.Substring(separatorIndex + 1, extensionIndex - separatorIndex - 1);
                    }
                }

                // GetTempFileName creates an empty file for the download. Process_Exited deletes
                // it after flashing, and the catch below when the download fails.
                destinationFile = Path.GetTempFileName();
                // Overwrites the empty temp file with the blob content. A failing request throws
                // here and lands in the catch.
                await blobClient.DownloadToAsync(destinationFile);
                fileToReturn_ = destinationFile;

            }
            catch (Exception ex)
            {
                fileToReturn_ = null;
                // destinationFile is still null when the failure came before the temp file was
                // created, so nothing is deleted in that case.
                if (destinationFile != null)
                {
                    File.Delete(destinationFile);
                }
            }

            return fileToReturn_;

        }

        /// <summary>
        /// Passes isSa1 as true, so the blob comes from the other container, and FwVersion still
        /// reflects this download. Any exception becomes a null result.
        /// </summary>
        public static async Task<string> Download(string filename = null)
        {
            string fileToReturn_;

            try
            {
                fileToReturn_ = await DownloadSa2(filename, true);
            } catch (Exception ex)
            {
                fileToReturn_ = null;
            }

            return fileToReturn_;

        }



        /// <summary>
        /// Uploads the log file that EraseLogFile empties, with the user's text first when given,
        /// under a new blob name each time. Failures are swallowed.
        /// </summary>
        public static async Task UploadLogFile(string userInfoText = null)
        {
            try
            {
                // Uses the first RollingFileAppender; with none configured, First throws and the
                // catch skips the upload.
                RollingFileAppender fileAppender = log4net.LogManager.GetRepository().GetAppenders().OfType<RollingFileAppender>().First();
                string logText;
                // FileShare.ReadWrite lets this read open the file while log4net may still hold it
                // open for writing.
                using (var reader = new StreamReader(new FileStream(fileAppender.File, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    logText = reader.ReadToEnd();
                }
                if (!string.IsNullOrWhiteSpace(userInfoText))
                {
                    logText = "user info: " + userInfoText + Environment.NewLine + logText;
                }

                BlobContainerClient containerClient = new BlobServiceClient(connectionString).GetBlobContainerClient(logsContainerName);
                // Creates the logs container on first use; later calls find it already there.
                await containerClient.CreateIfNotExistsAsync();
                // The name joins the machine name, the UTC time as yyyyMMdd-HHmmss and a 32-digit
                // GUID, so each upload gets its own blob.
                string blobName = $"{Environment.MachineName}_{DateTime.UtcNow:yyyyMMdd-HHmmss}_{Guid.NewGuid():N}.log";
                await containerClient.GetBlobClient(blobName).UploadAsync(new BinaryData(logText));
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Truncates the file of every rolling appender, then logs a system-info header, so a later
        /// upload starts with that header followed by this session's entries.
        /// </summary>
        public static void EraseLogFile()
        {

            ILog log = log4net.LogManager.GetLogger(typeof(AppDelegate));
            string logHeader;

            try
            {
                foreach (log4net.Appender.IAppender appender in log4net.LogManager.GetRepository().GetAppenders())
                {
                    RollingFileAppender fileAppender = appender as RollingFileAppender;
                    if (fileAppender != null)
                    {
                        // MinimalLock, applied by ActivateOptions, makes the appender hold the
                        // file only while writing, which lets the truncating FileStream below open
                        // it. ImmediateFlush writes each entry out at once.
                        fileAppender.ImmediateFlush = true;
                        fileAppender.LockingModel = new FileAppender.MinimalLock();
                        fileAppender.ActivateOptions();
                        if (fileAppender != null && File.Exists(fileAppender.File))
                        {
                            string filename = fileAppender.File;
                            fileAppender.File = filename;

                            // Truncate file in write-mode, then set it back to normal.
                            FileStream fs = null;
                            try
                            {
                                // FileMode.Truncate needs an existing file and cuts it to zero
                                // length. A failure is logged, and the loop goes on to the next
                                // appender.
                                fs = new FileStream(filename, FileMode.Truncate);
                            }
                            catch (Exception eLog)
                            {
                                log.Error("Could not clear the file log", eLog);
                            }
                            finally
                            {
                                if (fs != null)
                                {
                                    fs.Close();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception eLog)
            {
                log.Error("Generic Exception: Could not clear the file log", eLog);
            }


            logHeader = $@"
----- SYSTEM INFO -----
username: {Environment.UserName}
machine name: {Environment.MachineName}
os version: {Environment.OSVersion}
is 64 bit: {Environment.Is64BitOperatingSystem}
current path: {Environment.CurrentDirectory}
----- END SYSTEM INFO -----";

            // Logged after truncation, so the header is the first entry of the emptied file. It
            // records the user name, machine name, OS version, bitness and working directory.
            log.Info(logHeader);

        }
    }
}
