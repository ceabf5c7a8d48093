// Stand-in for Xamarin.Mac's AppKit and CoreGraphics namespaces (the macOS host), only the members
// that src/ calls. Each view draws itself as one line of text; the window is drawn by Screen.
using System;
using System.Collections.Generic;
using System.IO;
using Foundation;

namespace CoreGraphics
{
    public struct CGRect
    {
        /// <summary>
        /// This stub drops all four arguments and the struct keeps no origin or size, unlike
        /// CoreGraphics' CGRect, whose X, Y, Width and Height hold them.
        /// </summary>
        public CGRect(double x, double y, double width, double height)
        {
        }
    }
}

namespace AppKit
{
    public class NSColorSpace : NSObject
    {
    }

    public class NSColor : NSObject
    {
        /// <summary>
        /// Here the components are ignored and every call gives the same blank color, whereas
        /// AppKit's FromRgba makes a color from the given red, green, blue and alpha.
        /// </summary>
        public static NSColor FromRgba(double red, double green, double blue, double alpha)
        {
            return new NSColor();
        }
    }

    public class NSImage : NSObject
    {
        public string Name { get; private set; }
        public NSColor BackgroundColor { get; set; }

        /// <summary>
        /// Finds name.png in the bundle's Contents/Resources, or returns null.
        /// </summary>
        public static NSImage ImageNamed(string name)
        {
            string path = Path.Combine(NSApplication.ContentsPath, "Resources", name + ".png");
            return File.Exists(path) ? new NSImage { Name = name } : null;
        }
    }

    public class NSView : NSObject
    {
        public bool Hidden { get; set; }

        /// <summary>
        /// The view's line in the window's text, or null when it shows nothing.
        /// </summary>
        internal virtual string Draw()
        {
            return null;
        }
    }

    public class NSCell : NSObject
    {
        public NSView ControlView { get; internal set; }
        public bool Enabled { get; set; } = true;
        public string StringValue { get; set; } = "";
    }

    public class NSTextFieldCell : NSCell
    {
        public bool Editable { get; set; }
    }

    public class NSImageCell : NSCell
    {
        public NSImage Image { get; set; }
    }

    public class NSTextField : NSView
    {
        public NSTextField()
        {
            Cell = new NSTextFieldCell { ControlView = this };
        }

        /// <summary>
        /// The frame is ignored in this stub, while AppKit's NSTextField takes it as the view's
        /// position and size.
        /// </summary>
        public NSTextField(CoreGraphics.CGRect frame) : this()
        {
            Cell.Editable = true;
        }

        public NSTextFieldCell Cell { get; }
        public string PlaceholderString { get; set; }

        public string StringValue
        {
            get => Cell.StringValue;
            set => Cell.StringValue = value;
        }

        internal override string Draw()
        {
            return Cell.Editable ? $"field: [{StringValue}]" : StringValue.Replace("\r\n", "\n");
        }
    }

    public class NSImageView : NSView
    {
        public NSImageView()
        {
            Cell = new NSImageCell { ControlView = this };
        }

        public NSImageCell Cell { get; }

        internal override string Draw()
        {
            return "image: " + (Cell.Image?.Name ?? "(none)");
        }
    }

    public class NSButton : NSView
    {
        public string Title { get; set; }

        internal override string Draw()
        {
            return $"[{Title}]";
        }
    }

    public class NSProgressIndicator : NSView
    {
        /// <summary>
        /// The body is empty here: AppKit's StartAnimation sets the indicator spinning, while this
        /// stub only draws a fixed "(spinner)" line.
        /// </summary>
        public void StartAnimation(NSObject sender)
        {
        }

        internal override string Draw()
        {
            return "(spinner)";
        }
    }

    public enum NSAlertStyle
    {
        Warning, Informational, Critical
    }

    public enum NSAlertButtonReturn
    {
        First = 1000, Second = 1001, Third = 1002
    }

    public class NSAlert : NSObject
    {
        readonly List<string> buttons = new List<string>();

        public NSAlertStyle AlertStyle { get; set; }
        public string InformativeText { get; set; }
        public string MessageText { get; set; }
        public NSView AccessoryView { get; set; }

        public void AddButton(string title)
        {
            buttons.Add(title);
        }

        /// <summary>
        /// Prints the alert, then reads input lines until one names a button; any other line is
        /// typed into the accessory field. Returns First plus the clicked button's index. Off the
        /// main thread it throws, as AppKit's thread check does.
        /// </summary>
        public nint RunModal()
        {
            if (!MainLoop.OnMainThread)
            {
                throw new InvalidOperationException("AppKit Consistency error: NSAlert.RunModal called off the UI thread.");
            }
            var titles = buttons.Count > 0 ? buttons : new List<string> { "OK" };
            var field = AccessoryView as NSTextField;
            Console.WriteLine($"--- alert: {MessageText} ---");
            Console.WriteLine(InformativeText?.Replace("\r\n", "\n"));
            if (field != null)
            {
                Console.WriteLine($"field: [{field.StringValue}] ({field.PlaceholderString})");
            }
            Console.WriteLine("[" + string.Join("] [", titles) + "]");
            while (true)
            {
                object input = MainLoop.NextInput();
                if (input == MainLoop.EndOfInput)
                {
                    NSApplication.CloseWindow();
                    continue;
                }
                int index = titles.IndexOf((string)input);
                if (index >= 0)
                {
                    Screen.Redraw(true);
                    return (int)NSAlertButtonReturn.First + index;
                }
                if (field != null)
                {
                    field.StringValue = (string)input;
                }
            }
        }
    }

    public class NSViewController : NSObject
    {
        public NSViewController(IntPtr handle)
        {
        }

        public virtual NSObject RepresentedObject { get; set; }

        public virtual void ViewDidLoad()
        {
        }
    }

    public class NSApplicationDelegate : NSObject
    {
        public virtual void DidFinishLaunching(NSNotification notification)
        {
        }

        public virtual void WillTerminate(NSNotification notification)
        {
        }

        public virtual bool ApplicationShouldTerminateAfterLastWindowClosed(NSApplication sender)
        {
            return false;
        }
    }
}
