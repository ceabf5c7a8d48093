/*
 * Application delegate that loads the log4net setup from a config file under the bundle's
 * Resources folder when launching finishes, then calls the blob storage helper to erase the log
 * file, and quits the app once its last window closes.
 */
using System;
using System.IO;
using AppKit;
using Foundation;
using log4net;
using DalriNia.Models;

namespace DalriNia
{
    [Register("AppDelegate")]
    public class AppDelegate : NSApplicationDelegate
    {
        private readonly ILog log = LogManager.GetLogger(typeof(AppDelegate));

        public AppDelegate()
        {
        }

        public override void DidFinishLaunching(NSNotification notification)
        {
            // Configure log4net
            log4net.Config.XmlConfigurator.Configure(new FileInfo(AppDomain.CurrentDomain.BaseDirectory + $"../Resources/log4net/log4net.config"));

            // Erase log file before every start
            BlobStorageHelper.EraseLogFile();
        }

        public override void WillTerminate(NSNotification notification)
        {
        }

        public override bool ApplicationShouldTerminateAfterLastWindowClosed(NSApplication sender)
        {
            // Returning true ends the process when the last window closes.
            return true;
        }

        void ReleaseDesignerOutlets()
        {
        }
    }
}
