using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using AppKit;
using Foundation;
using VectorEditor.Mac;
using VectorEditor.Mac.PlatformServices;
using VectorEditor.Mac.ViewControllers;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VectorEditor.Tests
{
    /// <summary>
    /// Runs the app as a person would: MainClass.Main on its own thread, actions queued on its main
    /// loop, and quit through terminate:.
    /// </summary>
    public sealed class AppHost : IDisposable
    {
        private readonly Thread thread;
        private Exception failure;

        public AppHost(string[] args = null, string input = "")
        {
            Console.SetIn(new System.IO.StringReader(input));
            ResetProcessState();
            var previous = NSApplication.SharedApplication;
            thread = new Thread(() =>
            {
                try
                {
                    typeof(AppDelegate).Assembly.EntryPoint.Invoke(null, new object[] { args ?? new string[0] });
                }
                catch (Exception e)
                {
                    failure = e;
                }
            });
            thread.Start();
            var deadline = DateTime.Now.AddSeconds(30);
            while (true)
            {
                if (!thread.IsAlive)
                {
                    throw new InvalidOperationException("The app ended before its editor window opened.", failure);
                }
                try
                {
                    if (App != previous && Run(() => NSDocumentController.SharedDocumentController.Documents.Length > 0 && App.MainWindow != null))
                    {
                        break;
                    }
                }
                catch (InvalidOperationException) when (!thread.IsAlive)
                {
                    continue;
                }
                if (DateTime.Now > deadline)
                {
                    throw new TimeoutException("The editor window did not open.");
                }
                Thread.Sleep(20);
            }
            // The person clicks the editor window, so that it is the key and main window.
            Run(() => EditorWindow.MakeKeyAndOrderFront(null));
        }

        /// <summary>
        /// The app starts once per process; the tests start it many times, so what it keeps for
        /// the process is cleared first.
        /// </summary>
        internal static void ResetProcessState()
        {
            var statics = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
            foreach (var field in typeof(AppResources).GetFields(statics).Where(f => f.GetValue(null) is System.Collections.IDictionary))
            {
                ((System.Collections.IDictionary)field.GetValue(null)).Clear();
            }
            typeof(MainWindowViewController).GetField("firstMainWindowHasBeenShown", statics).SetValue(null, false);
        }

        public static NSApplication App => NSApplication.SharedApplication;

        private static NSWindow EditorWindow => NSDocumentController.SharedDocumentController.Documents[0].WindowControllers[0].Window;

        public bool Exited => !thread.IsAlive;

        public MainWindowViewController Editor => Run(() => (MainWindowViewController)EditorWindow.ContentViewController);

        /// <summary>Runs the action on the app's main loop and returns its result.</summary>
        public T Run<T>(Func<T> action)
        {
            T result = default;
            App.InvokeOnMainThread(() => result = action());
            return result;
        }

        public void Run(Action action) => App.InvokeOnMainThread(action);

        /// <summary>Sends a menu item's action up the responder chain, as choosing it does.</summary>
        public void Menu(string selector) => Run(() => App.SendAction(new ObjCRuntime.Selector(selector), null, null));

        public void Dispose()
        {
            if (thread.IsAlive)
            {
                // The person quits and answers Don't Save for each edited drawing.
                Console.SetIn(new System.IO.StringReader(string.Concat(Enumerable.Repeat("3\n", 10))));
                Run(() => App.Terminate(null));
                thread.Join(TimeSpan.FromSeconds(30));
            }
        }
    }
}
