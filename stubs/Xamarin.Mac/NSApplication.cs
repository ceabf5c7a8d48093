// Stand-in for Xamarin.Mac's NSApplication (the macOS host). Main does AppKit's part: it loads the
// main storyboard named in Contents/Info.plist, creates the app delegate, the view controller and
// its controls, joins outlets and actions, then loops on the main thread. The window is text on
// stdout and its input is lines on stdin: a visible button's title clicks it, any other line is
// typed into the visible editable field, and the end of input closes the window.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Xml.Linq;
using Foundation;

namespace AppKit
{
    public class NSApplication : NSObject
    {
        static NSApplication shared;
        static NSApplicationDelegate appDelegate;

        internal static string ContentsPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..");

        /// <summary>
        /// Init only makes the shared instance here, whereas Xamarin.Mac's NSApplication.Init sets
        /// up its runtime, which must happen before other AppKit use.
        /// </summary>
        public static void Init()
        {
            shared = new NSApplication();
        }

        public static void Main(string[] args)
        {
            MainLoop.Start();
            var controllers = LoadMainStoryboard();
            appDelegate.DidFinishLaunching(new NSNotification());
            foreach (var controller in controllers)
            {
                controller.ViewDidLoad();
            }
            Screen.Redraw();
            while (true)
            {
                object input = MainLoop.NextInput();
                if (input == MainLoop.EndOfInput)
                {
                    CloseWindow();
                }
                else
                {
                    Screen.Enter((string)input);
                    Screen.Redraw();
                }
            }
        }

        /// <summary>
        /// Closing the only window quits when the delegate says so.
        /// </summary>
        internal static void CloseWindow()
        {
            if (appDelegate.ApplicationShouldTerminateAfterLastWindowClosed(shared))
            {
                appDelegate.WillTerminate(new NSNotification());
                Environment.Exit(0);
            }
        }

        static List<NSViewController> LoadMainStoryboard()
        {
            var plist = XDocument.Load(Path.Combine(ContentsPath, "Info.plist"));
            var key = plist.Descendants("key").First(k => k.Value == "NSMainStoryboardFile");
            string name = ((XElement)key.NextNode).Value;
            var storyboard = XDocument.Load(Path.Combine(ContentsPath, "Resources", name + ".storyboard"));

            var registered = Assembly.GetEntryAssembly().GetTypes()
                .Where(t => t.GetCustomAttribute<RegisterAttribute>() != null)
                .ToDictionary(t => t.GetCustomAttribute<RegisterAttribute>().Name);
            var objects = new Dictionary<string, NSObject>();
            foreach (var element in storyboard.Descendants().Where(e => e.Attribute("customClass") != null))
            {
                var type = registered[(string)element.Attribute("customClass")];
                objects[(string)element.Attribute("id")] = typeof(NSViewController).IsAssignableFrom(type)
                    ? (NSObject)Activator.CreateInstance(type, IntPtr.Zero)
                    : (NSObject)Activator.CreateInstance(type);
            }
            appDelegate = objects.Values.OfType<NSApplicationDelegate>().First();
            Screen.Title = (string)storyboard.Descendants("window").FirstOrDefault()?.Attribute("title");

            foreach (var element in storyboard.Descendants("subviews").Elements())
            {
                var view = CreateView(element, objects);
                if (view != null)
                {
                    view.Hidden = (string)element.Attribute("hidden") == "YES";
                    objects[(string)element.Attribute("id")] = view;
                    Screen.Views.Add(view);
                }
            }

            const BindingFlags members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (var outlet in storyboard.Descendants("outlet"))
            {
                if (objects.TryGetValue((string)outlet.Parent.Parent.Attribute("id"), out var owner)
                    && objects.TryGetValue((string)outlet.Attribute("destination"), out var destination))
                {
                    // An outlet whose property the owner lacks is skipped silently here; AppKit's
                    // key-value coding throws an NSUnknownKeyException for it.
                    owner.GetType().GetProperty((string)outlet.Attribute("property"), members)?.SetValue(owner, destination);
                }
            }
            foreach (var action in storyboard.Descendants("action"))
            {
                var sender = objects[(string)action.Parent.Parent.Attribute("id")];
                var target = objects[(string)action.Attribute("target")];
                var method = target.GetType().GetMethods(members)
                    .First(m => m.GetCustomAttribute<ActionAttribute>()?.Selector == (string)action.Attribute("selector"));
                Screen.Actions[sender] = () =>
                {
                    try
                    {
                        method.Invoke(target, new object[] { sender });
                    }
                    catch (TargetInvocationException e)
                    {
                        ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    }
                };
            }
            return objects.Values.OfType<NSViewController>().ToList();
        }

        static NSView CreateView(XElement element, Dictionary<string, NSObject> objects)
        {
            switch (element.Name.LocalName)
            {
                case "textField":
                    var textField = new NSTextField();
                    var textCell = element.Element("textFieldCell");
                    textField.StringValue = (string)textCell.Attribute("title") ?? "";
                    textField.Cell.Editable = (string)textCell.Attribute("editable") == "YES";
                    objects[(string)textCell.Attribute("id")] = textField.Cell;
                    return textField;
                case "imageView":
                    var imageView = new NSImageView();
                    var imageCell = element.Element("imageCell");
                    imageView.Cell.Image = NSImage.ImageNamed((string)imageCell.Attribute("image"));
                    objects[(string)imageCell.Attribute("id")] = imageView.Cell;
                    return imageView;
                case "button":
                    return new NSButton { Title = (string)element.Element("buttonCell").Attribute("title") };
                case "progressIndicator":
                    return new NSProgressIndicator();
                default:
                    // Any other storyboard element gives no view here, so it is never drawn and
                    // cannot be an outlet's destination, whereas AppKit builds every view the
                    // storyboard holds.
                    return null;
            }
        }
    }

    /// <summary>
    /// The window as text: the visible views in storyboard order, printed when they change.
    /// </summary>
    static class Screen
    {
        internal static readonly List<NSView> Views = new List<NSView>();
        internal static readonly Dictionary<NSObject, Action> Actions = new Dictionary<NSObject, Action>();
        internal static string Title;
        static string shown;

        internal static void Redraw(bool force = false)
        {
            var lines = Views.Where(v => !v.Hidden).Select(v => v.Draw()).Where(l => l != null);
            string text = $"=== {Title} ===\n" + string.Join("\n", lines);
            if (force || text != shown)
            {
                shown = text;
                Console.WriteLine(text);
            }
        }

        /// <summary>
        /// Clicks the visible button titled as the line, or else types the line into the visible
        /// editable field and sends the field's action.
        /// </summary>
        internal static void Enter(string line)
        {
            var visible = Views.Where(v => !v.Hidden).ToList();
            NSView button = visible.OfType<NSButton>().FirstOrDefault(b => b.Title == line);
            if (button != null)
            {
                Send(button);
                return;
            }
            var field = visible.OfType<NSTextField>().FirstOrDefault(f => f.Cell.Editable && f.Cell.Enabled);
            if (field != null)
            {
                field.StringValue = line;
                Send(field);
                Send(field.Cell);
            }
        }

        static void Send(NSObject sender)
        {
            if (Actions.TryGetValue(sender, out var action))
            {
                action();
            }
        }
    }
}
