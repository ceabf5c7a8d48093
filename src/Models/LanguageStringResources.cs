/*
 * Holds the wizard's user-facing text as public static fields, which the view model reads for
 * labels, image descriptions, button captions and alert messages. The empty constructor adds
 * nothing, so every string is reached through the type itself. In order, the texts walk the user
 * through connecting the cable to the computer, plugging in the device, waiting for the update,
 * and then success or an error with an offer to send the log.
 */
namespace DalriNia.Models
{
    public class LanguageStringResources
    {
        public LanguageStringResources()
        {
        }

        public static string BeforeStarting = "Connect the USB cable to the PC only (DO NOT CONNECT THE NORRIBEX)";
        public static string BeforeStartingDesc = "Press NEXT button when you are ready";

        public static string ConnectUsbNow = "Connect the USB cable to the Norribex now";
        public static string ConnectUsbNowDesc = "The update process will start automatically";

        public static string Error = "Error";
        public static string ErrorDesc = "Update Error! Please try again";
        public static string ErrorInputField = "Enter your email or Norribex UID code";
        public static string FileErrorDesc = "Unable to get updated firware file, please check internet connection, the code provided (if any) and try again";
        /// <summary>
        /// The embedded \r\n puts the note on its own line wherever the hint is shown.
        /// </summary>
        public static string InsertCodeText = "Insert here the update code\r\nNote: do not insert Norribex UID code here";

        public static string Next = "Next";
        public static string Previous = "Previous";
        public static string Restart = "Restart";
        public static string Ok = "OK";
        public static string Cancel = "Cancel";

        public static string StartingFwUpgrade = "Update in progress...";
        public static string StartingFwUpgradeDesc = "Please wait...Do not remove USB cable";

        public static string Success = "Norribex updated!";
        /// <summary>
        /// The view model appends a space, the downloaded firmware version and "!" to this text.
        /// </summary>
        public static string SuccessDesc = "Now your device is updated to the version";

        public static string Title = "Norribex Updater";

        public static string UploadSendDataConfirmation = "Do you want to send error log data to Norribex Team?\r\nThe log contains your computer username, some OS info and the error messages";

        public static string PleaseProvideCode = "Please provide the update code to continue";

    }
}
