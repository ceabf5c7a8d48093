/*
 * Drives a six-step macOS wizard that flashes firmware onto a board over a serial port.
 * ProcessStateMachine sets the bound labels, image and button visibility for the current wizardSM
 * value. ChangeStateMachine, RestartStateMachine and the flashing callbacks move that value and
 * call ProcessStateMachine again. In the ConnectUSB step, ports are rechecked every 200 ms until a
 * newly appeared port matches a USB device found by system_profiler; the device kind then decides
 * where FwUpdateStart downloads the firmware before it runs avrdude on that port. Process_Exited
 * deletes the file, then retries up to three times, shows success with the version, or shows the
 * error step and offers a log upload.
 */
using System;
using AppKit;
using System.Collections.Generic;
using System.Timers;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Linq;
using System.IO;
using System.IO.Ports;

using log4net;
using DalriNia.Models;
using DalriNia.Helpers;
using System.Threading;

namespace DalriNia.ViewModels
{
    public class MainWindowViewModel : BaseViewModel
    {
        ILog log = log4net.LogManager.GetLogger(typeof(AppDelegate));


        /// <summary>
        /// ChangeStateMachine moves through these values by +1 and -1, so their declaration order
        /// is the wizard order. Waiting passes straight on to UploadStart.
        /// </summary>
        private enum WizardSM
        {
            DisconnectUSB, ConnectUSB, Waiting, UploadStart, UploadFinished, UploadError
        };

        /// <summary>
        /// When true, the CodeVisibility setter hides the code field whatever value is assigned.
        /// </summary>
        bool HIDE_CODE_VISIBILITY = false;

        # region Variables
        private Process process;
        private System.Timers.Timer timer;

        /// <summary>
        /// Path of the downloaded hex file. FwUpdateStart sets it, and Process_Exited deletes the
        /// file and clears the field.
        /// </summary>
        string TempFileName;

        /// <summary>
        /// Set by RefreshPortNames and passed to FwUpdateStart when UploadStart is processed.
        /// </summary>
        private string SelectedPortName = string.Empty;
        private List<string> Sa1Ports = new List<string>();
        private List<string> Sa2Ports = new List<string>();
        public bool AppLoading { get => _appLoading; set => SetValue(ref _appLoading, value); }
        private bool _appLoading;
        
        public List<string> PortNames { get => portNames; set => SetValue(ref portNames, value); }
        /// <summary>
        /// Snapshot of the serial ports taken when leaving the first step, before the device is
        /// plugged in; RefreshPortNames treats any port missing from it as new.
        /// </summary>
        public List<string> OldPortNames { get => _oldPortNames; set => SetValue(ref _oldPortNames, value); }
        private List<string> portNames;
        private List<string> _oldPortNames;

        /// <summary>
        /// Decides whether FwUpdateStart calls DownloadSa2 or Download.
        /// </summary>
        public bool LastHwIsSa2 { get => lastHwIsSa2; set => SetValue(ref lastHwIsSa2, value); }
        private bool lastHwIsSa2 = false;

        public string PortListStr { get => _portListStr; set => SetValue(ref _portListStr, value); }
        private string _portListStr = "";
        
        public string MainLabel { get => mainLabel; set => SetValue(ref mainLabel, value); }
        private string mainLabel;

        public string ImageDescription { get => _imageDescription; set => SetValue(ref _imageDescription, value); }
        private string _imageDescription;

        public string MainImage { get => _mainImage; set => SetValue(ref _mainImage, value); }
        /// <summary>
        /// Image key for the current step; the steps use "1_resize" through "5_resize".
        /// </summary>
        private string _mainImage = "1_resize";

        public string CodeValue { get => _codeValue; set => SetValue(ref _codeValue, value); }
        private string _codeValue = "";

        public string InsertCodeHere { get => _insertCodeHere; set => SetValue(ref _insertCodeHere, value);}
        private string _insertCodeHere = "";

        public bool CodeVisibility { get => _codeVisibility; set
            {
                if (HIDE_CODE_VISIBILITY)
                {
                    value = false;
                }
                SetValue(ref _codeVisibility, value);
            }
        }
        private bool _codeVisibility;

        public bool PrevIsVisible { get => _prevIsVisible; set => SetValue(ref _prevIsVisible, value);}
        private bool _prevIsVisible;

        public bool NextIsVisible { get => _nextIsVisible; set => SetValue(ref _nextIsVisible, value);}
        private bool _nextIsVisible;

        public bool RestartIsVisible { get => _restartIsVisible; set => SetValue(ref _restartIsVisible, value);}
        private bool _restartIsVisible;

        WizardSM wizardSM;

        /// <summary>
        /// Each alert method disposes this after RunModal and puts a new NSAlert in its place, so
        /// buttons added for one alert do not carry over to the next.
        /// </summary>
        private NSAlert alert;
        #endregion

        nint alertRes = 0;

        /// <summary>
        /// wizardSM starts at its default, DisconnectUSB, so this call fills in the first step's
        /// texts on creation.
        /// </summary>
        public MainWindowViewModel()
        {
            portNames = new List<string>();
            alert = new NSAlert();
            ProcessStateMachine();
        }

        public void ShowAlertToUser(string message, string title, List<string> buttons)
        {
            try
            {
                // Builds and runs the alert on the main thread, as AppKit requires. The method
                // returns before the user answers, so alertRes is not yet set when it returns.
                alert.BeginInvokeOnMainThread(() =>
                {
                    alert.AlertStyle = NSAlertStyle.Critical;
                    alert.InformativeText = message;
                    alert.MessageText = title;

                    foreach (string button in buttons)
                    {
                        alert.AddButton(button);
                    }
                    alertRes = alert.RunModal();

                    alert.Dispose();
                    alert = new NSAlert();

                });
            } catch (Exception e) { }

        }

        /// <summary>
        /// Asks whether to send the log, with a field for an email or UID. OK uploads the log,
        /// prefixed by any typed text; Cancel only closes the alert.
        /// </summary>
        public void SendDiagnosticsAlertWindow()
        {
            try
            {
                alert.BeginInvokeOnMainThread(() =>
                {
                    var inputField = new NSTextField(new CoreGraphics.CGRect(0, 0, 300, 20));
                    inputField.PlaceholderString = LanguageStringResources.ErrorInputField;

                    alert.AlertStyle = NSAlertStyle.Critical;
                    alert.InformativeText = LanguageStringResources.UploadSendDataConfirmation;
                    alert.MessageText = LanguageStringResources.Error;
                    alert.AddButton(LanguageStringResources.Ok);
                    alert.AddButton(LanguageStringResources.Cancel);
                    alert.AccessoryView = inputField;

                    alertRes = alert.RunModal();

                    // The confirmation button is the first one added by buttons list
                    if (alertRes == (int)NSAlertButtonReturn.First)
                    {
                        // Neither UploadLogFile call is awaited, so the alert is replaced while
                        // the upload runs in the background.
                        if (inputField.StringValue != null && inputField.StringValue.Length > 0)
                        {
                            BlobStorageHelper.UploadLogFile(inputField.StringValue);
                            alert.Dispose();
                            alert = new NSAlert();
                            return;
                        }
                        else
                        {
                            BlobStorageHelper.UploadLogFile();

                        }
                    }

                    alert.Dispose();
                    alert = new NSAlert();

                });
            }
            catch (Exception e) { }
        }

        /// <summary>
        /// With no name, Download takes the file name from the remote list; the returned path is
        /// discarded.
        /// </summary>
        public async void DownloadFileTest()
        {
            await BlobStorageHelper.Download();
        }

        public void ChangeStateMachine(bool shouldIncrease)
        {
            // Moving away from the first step in either direction is refused while no code has
            // been entered: an alert is shown and the state stays the same.
            if (wizardSM == WizardSM.DisconnectUSB && CodeValue.Length <= 0)
            {
                ShowAlertToUser(LanguageStringResources.PleaseProvideCode, LanguageStringResources.Error, new List<string> { LanguageStringResources.Ok });
                return;
            }

            if (shouldIncrease)
            {
                if (wizardSM == WizardSM.DisconnectUSB)
                {
                    // The port snapshot is taken only on the DisconnectUSB-to-ConnectUSB move, so
                    // RefreshPortNames can tell which ports appeared after the user plugged in.
                    OldPortNames = SerialPort.GetPortNames().ToList();
                }
                // For example, ConnectUSB (1) + 1 gives Waiting (2), and ProcessStateMachine then
                // advances on its own to UploadStart (3).
                wizardSM += 1;
            } else
            {
                wizardSM -= 1;
            }

            ProcessStateMachine();
        }

        private int FwUploadRetry = 0;
        private const int FwUploadMaxRetry = 3;

        /// <summary>
        /// Clears the retry count together with the step, so a new run gets all three retries
        /// again.
        /// </summary>
        public void RestartStateMachine()
        {
            wizardSM = WizardSM.DisconnectUSB;
            FwUploadRetry = 0;
            ProcessStateMachine();
        }

        private void ProcessStateMachine()
        {
            // Restart and the code field are hidden first, and only the steps that need them show
            // them again.
            RestartIsVisible = false;
            CodeVisibility = false;
            switch (wizardSM)
            {
                default:
                    break;
                case WizardSM.DisconnectUSB:
                    {
                        AppLoading = false;
                        MainLabel = LanguageStringResources.BeforeStarting;
                        ImageDescription = LanguageStringResources.BeforeStartingDesc;
                        InsertCodeHere = LanguageStringResources.InsertCodeText;
                        MainImage = "1_resize";

                        PrevIsVisible = false;
                        NextIsVisible = true;
                        CodeVisibility = true;
                    }
                    break;
                case WizardSM.ConnectUSB:
                    {
                        AppLoading = false;
                        MainLabel = LanguageStringResources.ConnectUsbNow;
                        ImageDescription = LanguageStringResources.ConnectUsbNowDesc;
                        MainImage = "2_resize";

                        PrevIsVisible = true;
                        NextIsVisible = false;
                        // Not awaited. It rescans the ports and, unless a match is found,
                        // schedules another pass through this method.
                        RefreshPortNames();
                    }
                    break;
                case WizardSM.Waiting:
                    {
                        AppLoading = true;
                        // AppLoading shows the busy state, and the state moves straight on to
                        // UploadStart, which starts the flash.
                        ChangeStateMachine(true);
                    }
                    break;
                case WizardSM.UploadStart:
                    {
                        MainLabel = LanguageStringResources.StartingFwUpgrade;
                        ImageDescription = LanguageStringResources.StartingFwUpgradeDesc;
                        MainImage = "3_resize";

                        PrevIsVisible = false;
                        NextIsVisible = false;

                        // Not awaited; the outcome arrives later through Process_Exited, or
                        // through FwUpdateStart's own failure path.
                        FwUpdateStart(SelectedPortName, LastHwIsSa2);
                    }
                    break;
                case WizardSM.UploadFinished:
                    {
                        AppLoading = false;
                        MainLabel = LanguageStringResources.Success;
                        // Appends the version parsed by the last download, e.g. "Now your device
                        // is updated to the version 1.2!".
                        ImageDescription = LanguageStringResources.SuccessDesc + " " + BlobStorageHelper.FwVersion() + "!";
                        MainImage = "4_resize";

                        PrevIsVisible = false;
                        NextIsVisible = false;
                        RestartIsVisible = false;
                    }
                    break;
                case WizardSM.UploadError:
                    {
                        AppLoading = false;

                        MainLabel = LanguageStringResources.Error;
                        ImageDescription = LanguageStringResources.ErrorDesc;
                        MainImage = "5_resize";
                        PrevIsVisible = false;
                        NextIsVisible = false;
                        RestartIsVisible = true;

                        // Offers the log upload as soon as the error screen has been set.
                        SendDiagnosticsAlertWindow();
                    }
                    break;
            }
        }

        /// <summary>
        /// Compares the current serial ports with OldPortNames. If any are new, it queries
        /// system_profiler for each of the two USB IDs, keeps the new ports whose names match that
        /// device's location ID, and on a match records the port and advances the wizard. Otherwise
        /// it schedules the next pass after 200 ms.
        /// </summary>
        public async Task RefreshPortNames()
        {
            var newPortNames = SerialPort.GetPortNames().ToList();
            List<string> NewPortsDetected = new List<string>();

            string allPorts = "";
            foreach (string s in newPortNames)
            {
                allPorts += s + " ";
                // OldPortNames is null until ChangeStateMachine leaves DisconnectUSB, so this step
                // must come after that move.
                if (!OldPortNames.Contains(s)) 
                {
                    NewPortsDetected.Add(s);
                }
            }

            if (NewPortsDetected.Count > 0)
            {
                DebugConsoleWriteLine("Detected some new Ports: ", true);
                foreach (string s in NewPortsDetected)
                {
                    DebugConsoleWriteLine(s + ", ", true);
                }
                DebugConsoleWriteLine("", true);
                PortNames = new List<string>();

                // Only the first item found is used. An empty result makes the indexing below
                // throw, and the catch leaves Sa1Ports empty.
                List<SpusbDataTypeItem> sa1HwPorts = await SystemProfilerScanVidPid("2A03", "004E");
                Sa1Ports = new List<string>();
                try
                {
                    // The stored line "locationid:0x14200000/3" becomes ["locationid:14200000",
                    // "3"]; the text after the colon, trimmed of zeros at both ends, gives "142".
                    var locId = sa1HwPorts[0].LocationId.Replace("0x", "").Replace(" ", "").Split("/");

                    foreach (var port in NewPortsDetected)
                    {
                        // Removes as many trailing characters as the part after the slash has,
                        // plus one. With "3", "/dev/cu.usbmodem14201" loses "01" and becomes
                        // "/dev/cu.usbmodem142".
                        string shortPortName = port.Substring(0, port.Length - (locId[1].Length + 1));

                        // The port is the device's when its short name ends with the location
                        // ID without its zeros, as "/dev/cu.usbmodem142" does for "14200000".
                        if (shortPortName.EndsWith(locId[0].Split(':')[1].Trim('0')))
                        {
                            Sa1Ports.Add(port);
                        }
                    }
                }
                catch (Exception)
                {

                }


                // Same matching for the second USB ID; the matching ports go to Sa2Ports.
                List<SpusbDataTypeItem> sa2HwPorts = await SystemProfilerScanVidPid("04D8", "EA45");
                Sa2Ports = new List<string>();
                try
                {
                    var locId = sa2HwPorts[0].LocationId.Replace("0x", "").Replace(" ", "").Split("/");

                    foreach (var port in NewPortsDetected)
                    {
                        string shortPortName = port.Substring(0, port.Length - (locId[1].Length + 1));

                        // The port is the device's when its short name ends with the location
                        // ID without its zeros, as "/dev/cu.usbmodem142" does for "14200000".
                        if (shortPortName.EndsWith(locId[0].Split(':')[1].Trim('0')))
                        {
                            Sa2Ports.Add(port);
                        }
                    }
                }
                catch (Exception)
                {

                }

                //SA1 && SA2 Ports copied on PortNames List
                PortNames = new List<string>(Sa1Ports);
                // Ports of the first kind come first, so the port selected below is of that kind
                // when both kinds appear; LastHwIsSa2 is then false to match.
                PortNames.AddRange(Sa2Ports);
                // Set again on every detection, so it names the hardware of the port selected below.
                LastHwIsSa2 = Sa1Ports.Count == 0 && Sa2Ports != null && Sa2Ports.Count > 0;

                allPorts = "";
                foreach (var port in PortNames)
                {
                    allPorts += port + " ";
                }

                PortListStr = allPorts;
                DebugConsoleWriteLine("Arduino Bootloader ports: " + PortListStr, true);

                //SA1 or SA2 port found
                if (PortNames != null)
                    for (int i = 0; i < PortNames.Count; ++i)
                    {
                        if (NewPortsDetected.Contains(PortNames[i]))
                        {
                            // The first listed port is chosen and the wizard moves to Waiting.
                            // Returning here skips the delayed re-run below.
                            SelectedPortName = PortNames[i];
                            ChangeStateMachine(true);
                            return;
                        }
                    }
            }

            // Starts if something not finished yet
            _ = ProcessSmAfterDelay();
        }

        /// <summary>
        /// Started without awaiting. After 200 ms the current step runs again, which for ConnectUSB
        /// calls RefreshPortNames once more.
        /// </summary>
        private async Task ProcessSmAfterDelay()
        {
            await Task.Delay(200);
            ProcessStateMachine();
        }

        /// <summary>
        /// Runs system_profiler SPUSBDataType and searches its text output rather than JSON. It
        /// lowercases each line, removes spaces, finds the first line equal to "productid:0x" plus
        /// the PID, and takes the next line containing "locationid:0x". The result holds at most
        /// one item, whose LocationId is that whole compact line. The VID is only copied into the
        /// item, not matched, and any failure gives an empty list.
        /// </summary>
        private async Task<List<SpusbDataTypeItem>> SystemProfilerScanVidPid(string VID, string PID)
        {
            var MatchingItems = new List<SpusbDataTypeItem>();

            try
            {
                var ShellResults = await RunProcessAsTask.ProcessEx.RunAsync("system_profiler", "SPUSBDataType");
                var StandardOutput = new List<string>();

                foreach (var line in ShellResults.StandardOutput)
                {
                    try
                    {
                        var compactLine = line.ToLowerInvariant().Replace(" ", "");
                        if (!string.IsNullOrWhiteSpace(compactLine))
                        {
                            StandardOutput.Add(compactLine);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                var searchPid = "productid:0x" + PID.ToLowerInvariant();

                // Needs an exact line match: "Product ID: 0x004e" compacts to "productid:0x004e".
                if (StandardOutput.Contains(searchPid))
                {
                    var idx = StandardOutput.IndexOf(searchPid);
                    var count = StandardOutput.Count - idx;
                    var sub = StandardOutput.GetRange(idx, count);
                    var locStr = "locationid:0x";
                    var locationLine = sub.FirstOrDefault(s => s.Contains(locStr));
                    if (!string.IsNullOrWhiteSpace(locationLine))
                    {
                        var spusb = new SpusbDataTypeItem();
                        spusb.Items = null;
                        spusb.LocationId = locationLine.Split("\n")[0];
                        spusb.ProductId = "0x" + PID;
                        spusb.VendorId = "0x" + VID;
                        spusb.Name = "SA2-Bootloader";
                        MatchingItems.Add(spusb);
                    }
                }

                return MatchingItems;
            }
            catch (Exception)
            {
            }

            return new List<SpusbDataTypeItem>();
        }
        
        /// <summary>
        /// Downloads the firmware, from DownloadSa2's container for the second hardware kind and
        /// from Download's otherwise, named by the entered code or, without one, by the remote
        /// list. It then starts avrdude to erase an ATmega2560 and write the Intel hex file over
        /// stk500v2 at 115200 baud.
        /// </summary>
        public async Task FwUpdateStart(string usbPortName, bool isSa2Hw = false)
        {
            if (CodeValue.Length > 0)
            {
                if (isSa2Hw)
                {
                    TempFileName = await BlobStorageHelper.DownloadSa2(CodeValue);
                }
                else
                {
                    TempFileName = await BlobStorageHelper.Download(CodeValue);
                }
            } else if (isSa2Hw)
            {
                TempFileName = await BlobStorageHelper.DownloadSa2();
            } else
            {
                TempFileName = await BlobStorageHelper.Download();
            }

            // A failed download shows an alert and sends the wizard back to its first step,
            // leaving the retry count unchanged.
            if (TempFileName == null)
            {
                DebugConsoleWriteLine("Unable to get updated firware file - CodeValue: " + CodeValue, true);

                // A retry gets here on a worker thread, and AppKit takes alerts on the main thread only.
                this.alert.InvokeOnMainThread(() =>
                {
                    NSAlert alert = new NSAlert();
                    alert.MessageText = LanguageStringResources.Error;
                    alert.InformativeText = LanguageStringResources.FileErrorDesc;
                    alert.RunModal();
                    alert.Dispose();
                });

                wizardSM = WizardSM.DisconnectUSB;
                ProcessStateMachine();
                return;
            }


            // The executable path is relative to the app's base directory. The working directory
            // is set to its folder so that the relative "-C ./avrdude.conf" resolves there.
            string executablePath = System.AppDomain.CurrentDomain.BaseDirectory + "../Resources/avrdude/avrdude";
            process?.Dispose();
            process = new Process();
            ProcessStartInfo processStartInfo = new ProcessStartInfo();
            
            processStartInfo.WindowStyle = ProcessWindowStyle.Normal;
            processStartInfo.WorkingDirectory = Path.GetDirectoryName(executablePath);
            processStartInfo.FileName = executablePath;

            processStartInfo.Arguments = @" -C ./avrdude.conf -e -p atmega2560 -c stk500v2 -P " + usbPortName + " -b 115200 -Uflash:w:" + TempFileName + ":i";

            process.StartInfo = processStartInfo;

            // Exited fires only with EnableRaisingEvents set, and the line handlers below need the
            // redirected output streams.
            process.EnableRaisingEvents = true;

            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.UseShellExecute = false;
            
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            
            process.OutputDataReceived += Process_OutputDataReceived;
            process.ErrorDataReceived += Process_ErrorDataReceived;
            process.Exited += Process_Exited;
            
            // An existing timer is stopped; otherwise a 25-second watchdog is created and started.
            // Process_Exited nulls the field, so each retry starts a fresh one.
            if (timer != null)
            {
                timer.Stop();
            } else
            {
                timer = new System.Timers.Timer(25000);
                timer.Elapsed += ProcessTimerExitCheck_TimerElapsed;
                timer.Start();
            }
            
            // BeginOutputReadLine and BeginErrorReadLine throw on a process that has not started,
            // so Start must come first.
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        /// <summary>
        /// Runs on a pool thread after 25 s. Killing avrdude raises Exited, which then decides from
        /// the exit code whether to retry.
        /// </summary>
        private void ProcessTimerExitCheck_TimerElapsed(object sender, ElapsedEventArgs e)
        {
            if (process != null)
            {
                if (!process.HasExited)
                {
                    DebugConsoleWriteLine("***** KILLING PROCESS DUE TIMEOUT ******", true);
                    process.Kill();
                }
            }
        }

        /// <summary>
        /// Runs off the main thread once avrdude ends, whether it finished on its own or was
        /// killed.
        /// </summary>
        private async void Process_Exited(object sender, EventArgs e)
        {
            var process = sender as Process;
            DebugConsoleWriteLine(String.Format("Process exit code: {0}", process.ExitCode));

            try
            {
                // The temp file goes on every exit, so each retry downloads the firmware again
                // through UploadStart.
                File.Delete(TempFileName);
                DebugConsoleWriteLine("Temp file " + TempFileName + " deleted!");
                TempFileName = null;
            }
            catch (Exception)
            {

            }

            // Stopping and nulling the timer keeps it from killing a later process and lets the
            // next FwUpdateStart create a new one.
            if (timer != null)
            {
                timer.Stop();
                timer = null;
            }
            
            if (process.ExitCode != 0)
            {
                // With FwUploadMaxRetry at 3, a failing board is flashed at most four times: the
                // first run plus retries at counts 0, 1 and 2, each after a 1.5 s pause.
                if (FwUploadRetry < FwUploadMaxRetry)
                {
                    await Task.Delay(1500);
                    FwUploadRetry += 1;
                    // Setting wizardSM directly skips ChangeStateMachine's code check and port
                    // snapshot.
                    wizardSM = WizardSM.UploadStart;
                    ProcessStateMachine();
                    return;
                }
                wizardSM = WizardSM.UploadError;
                ProcessStateMachine();
            }
            else
            {
                wizardSM = WizardSM.UploadFinished;
                ProcessStateMachine();
            }
        }

        /// <summary>
        /// Logs only when forceLog is true, so calls without it, such as the exit-code and
        /// temp-file messages, are dropped.
        /// </summary>
        private void DebugConsoleWriteLine(string s, bool forceLog = false)
        {
            if (forceLog)
            {
                log.Debug(s);
            }
        }

        private void Process_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!String.IsNullOrWhiteSpace(e.Data))
            {

                DebugConsoleWriteLine("[PROCESS] => " + e.Data, true);

                // A stk500v2 receive timeout kills avrdude at once instead of waiting for the 25 s
                // timer, so the retry starts sooner.
                if (e.Data.Contains("stk500v2_ReceiveMessage(): timeout"))
                {
                    if (process != null)
                    {
                        if (!process.HasExited)
                        {
                            DebugConsoleWriteLine("***** KILLING PROCESS DUE ERRORS ******", true);
                            process.Kill();
                        }
                    }
                }

            }
        }

        private void Process_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!String.IsNullOrWhiteSpace(e.Data))
            {
                DebugConsoleWriteLine("[Process] => " + e.Data, true);

                // Same timeout check on standard error, so the timeout is caught on either stream.
                if (e.Data.Contains("stk500v2_ReceiveMessage(): timeout"))
                {
                    if (process != null)
                    {
                        if (!process.HasExited)
                        {
                            DebugConsoleWriteLine("***** KILLING PROCESS DUE ERRORS ******", true);
                            process.Kill();
                        }
                    }
                }
            }
        }


    }
}
