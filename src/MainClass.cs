/*
 * Entry point: initializes AppKit, then runs the application's main loop.
 */
using AppKit;
using Foundation;

namespace DalriNia
{
    static class MainClass
    {
        static void Main(string[] args)
        {
            NSApplication.Init();
            NSApplication.Main(args);
        }
    }
}
