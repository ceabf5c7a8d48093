// Stand-in for Xamarin.Mac's Foundation namespace (the macOS host), only the members that src/
// calls. MainLoop is the main thread that NSApplication.Main keeps: queued work runs there, and
// input lines from stdin arrive there in the same queue.
using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Foundation
{
    public class NSObject : IDisposable
    {
        public void InvokeOnMainThread(Action action)
        {
            MainLoop.Invoke(action);
        }

        public void BeginInvokeOnMainThread(Action action)
        {
            MainLoop.Post(action);
        }

        public virtual void Dispose()
        {
        }
    }

    public class NSNotification : NSObject
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class OutletAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ActionAttribute : Attribute
    {
        public ActionAttribute(string selector)
        {
            Selector = selector;
        }

        public string Selector { get; }
    }

    static class MainLoop
    {
        internal static readonly object EndOfInput = new object();
        static readonly BlockingCollection<object> queue = new BlockingCollection<object>();
        static Thread mainThread;

        internal static bool OnMainThread => Thread.CurrentThread == mainThread;

        /// <summary>
        /// Makes the calling thread the main thread, so that awaits begun there resume there, and
        /// starts reading input lines.
        /// </summary>
        internal static void Start()
        {
            mainThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    queue.Add(line);
                }
                queue.Add(EndOfInput);
            }) { IsBackground = true }.Start();
        }

        internal static void Post(Action action)
        {
            queue.Add(action);
        }

        internal static void Invoke(Action action)
        {
            if (mainThread == null || OnMainThread)
            {
                action();
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        /// <summary>
        /// Runs queued work, redrawing the window after it, until an input line or the end of
        /// input arrives, and returns that.
        /// </summary>
        internal static object NextInput()
        {
            while (true)
            {
                object item = queue.Take();
                if (item is Action action)
                {
                    action();
                    if (queue.Count == 0)
                    {
                        AppKit.Screen.Redraw();
                    }
                }
                else
                {
                    return item;
                }
            }
        }

        class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                MainLoop.Post(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                Invoke(() => d(state));
            }
        }
    }
}
