/*
 * Runs the app's preferences, licensing, trial limits, update check, crash reporting and EULA
 * against a WebApiServer on this machine. The nested Service class picks a free loopback port,
 * starts the server there with temporary folders for update packages and crash reports, and Use
 * points the app's web API setting at it. Tests find windows by their content controller type with
 * Window, press buttons by sending action selectors, and use Eventually to wait up to 20 seconds
 * for work that finishes later. Some tests capture console output or write files into the app
 * bundle's data folder, and they undo that in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using AppKit;
using Foundation;
using VectorEditor.Core.Drawing;
using VectorEditor.Core.Service;
using VectorEditor.Mac.ViewControllers;
using WebApi;
using Path = System.IO.Path;

namespace VectorEditor.Tests
{
    /// <summary>
    /// Settings, licence, updates, crash reports and the EULA, against the web-service stand-in
    /// running on this machine.
    /// </summary>
    public class ServiceTests
    {
        /// <summary>The web-service stand-in on a free local port, and the app's setting pointing at it.</summary>
        private sealed class Service : IDisposable
        {
            /// <summary>
            /// Updates holds the package files the server offers for download, and Reports receives
            /// the crash reports it is sent.
            /// </summary>
            public readonly string Updates = DocumentTests.TempDir();
            public readonly string Reports = DocumentTests.TempDir();
            private readonly WebApiServer server;
            private readonly int port;

            public Service()
            {
                // Binding to port 0 lets the operating system pick a free port. The probe is
                // stopped at once so that the server can bind the same port number.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                server = new WebApiServer(port, Updates, Reports);
            }

            /// <summary>Points the running app's web-service setting at the stand-in.</summary>
            public void Use() => GlobalServices.Settings.WebApiBaseUrl = $"http://127.0.0.1:{port}/";

            public void Dispose() => server.Dispose();
        }

        /// <summary>
        /// SingleOrDefault gives null when no such window is open, which tests use to see a window
        /// close, and it throws if there are two.
        /// </summary>
        private static T Window<T>() => AppHost.App.Windows.Select(w => w.ContentViewController).OfType<T>().SingleOrDefault();

        /// <summary>
        /// Polls until the condition holds or 20 seconds pass, and returns whether it held.
        /// </summary>
        private static bool Eventually(Func<bool> condition) => SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(20));

        private static void Send(AppHost app, string action, NSObject target) =>
            app.Run(() => AppHost.App.SendAction(new ObjCRuntime.Selector(action), target, null));

        [Fact]
        public void APreferenceSetInTheWindowSurvivesQuittingAndStartingAgain()
        {
            // The path is recorded inside the first app so the file can be deleted after the
            // second app has run.
            var settingsFile = "";
            using (var app = new AppHost())
            {
                settingsFile = Path.Combine(GlobalServices.ApplicationInfo.DataDir, "settings.json");
                app.Menu("ShowPreferencesWindow:");
                var style = app.Run(() => (NSViewController)((NSTabViewController)Window<EditPreferencesViewController>()).TabViewItems[0].ViewController);
                var width = SelectionTests.Outlet<NSTextField>(style, "lineWidthTextField");
                app.Run(() =>
                {
                    width.StringValue = "7";
                    // Ending editing commits 7 as the default line width.
                    width.TextDidEndEditing(null);
                });
                // The Updates tab shows the settings' automatic checks.
                var updates = app.Run(() =>
                {
                    var tabs = (NSTabViewController)Window<EditPreferencesViewController>();
                    var item = tabs.TabViewItems.Single(i => i.ViewController is Preferences_UpdatesViewController);
                    tabs.TabView.Select(item);
                    return item.ViewController;
                });
                // Under default settings the automatic update check box is on.
                Assert.Equal(NSCellStateValue.On, app.Run(() => SelectionTests.Outlet<NSButton>(updates, "automaticallyCheckCheckbox").State));
                // The first app quits through its own terminate action before a second AppHost
                // starts.
                app.Menu("terminate:");
            }
            try
            {
                using (var app = new AppHost())
                {
                    // The second app starts with the 7 set in the first one.
                    Assert.Equal(7, GlobalServices.Settings.DefaultStrokeWidth);
                }
            }
            finally
            {
                // Deleting the settings file keeps the changed width out of later tests.
                File.Delete(settingsFile);
            }
        }

        /// <summary>The person enters a name and key and clicks Activate; the service refuses and the error shows.</summary>
        private static void ActivationIsRefused(AppHost app, ActivationViewController activation)
        {
            app.Run(() =>
            {
                SelectionTests.Outlet<NSTextField>(activation, "registerNameTextField").StringValue = "A. Person";
                // The key is entered as five fields of five characters each.
                for (int i = 1; i <= 5; i++)
                {
                    SelectionTests.Outlet<NSTextField>(activation, "registerKeyField" + i).StringValue = "ABCDE";
                }
            });
            var output = new StringWriter();
            var previous = Console.Out;
            // The refusal message goes to the console, so standard output is captured and is
            // restored even if the wait fails.
            Console.SetOut(output);
            try
            {
                Send(app, "registerActivateButtonClick:", activation);
                // Activation answers later, so the test waits for the message rather than
                // expecting it at once.
                Assert.True(Eventually(() => output.ToString().Contains("Activation not successful")));
            }
            finally
            {
                Console.SetOut(previous);
            }
            Assert.False(GlobalServices.LicenseManager.IsRegistered);
        }

        [Fact]
        public void ActivationIsRefusedAndTheCopyStaysUnregistered()
        {
            using (var service = new Service())
            using (var app = new AppHost(input: "\n"))
            {
                service.Use();
                app.Menu("ActivateEvbevel:");
                ActivationIsRefused(app, app.Run(() => Window<ActivationViewController>()));
                // An unregistered copy prefixes its main window's title.
                Assert.StartsWith("UNACTIVATED - ", app.Run(() => app.Editor.View.Window.Title));
            }
        }

        [Fact]
        public void TheTrialSheetTakesTheKeyAndAKeptAnswerThatDoesNotVerifyRegistersNothing()
        {
            // These files sit in the bundle's data folder before the app starts: settings that
            // agree to the EULA, skip the quickstart and set the update interval to 0, and an
            // activation record whose signature does not verify.
            var data = Path.Combine(NSBundle.MainBundle.ResourcePath, "data");
            File.WriteAllText(Path.Combine(data, "settings.json"), "{ \"EulaAgreed\": true, \"ShowQuickstart\": false, \"UpdateCheckIntervalDays\": 0 }");
            File.WriteAllText(Path.Combine(data, LicenseManager.ActivationFileName), "{ \"name\": \"A. Person\", \"key\": \"ABCDE-ABCDE-ABCDE-ABCDE-ABCDE\", \"signature\": \"AAAA\" }");
            try
            {
                using (var service = new Service())
                using (var app = new AppHost(input: "\n"))
                {
                    service.Use();
                    var nag = app.Run(() => Window<ActivationNagViewController>());
                    // The trial nag appears at start-up as a sheet.
                    Assert.True(app.Run(() => nag.View.Window.IsSheet));
                    Send(app, "enterLicenseKeyButtonClick:", nag);
                    var activation = app.Run(() => nag.ChildViewControllers.OfType<ActivationViewController>().Single());
                    // The activation fields sit in the nag's own window rather than in a window of
                    // their own.
                    Assert.True(app.Run(() => SelectionTests.Outlet<NSTextField>(activation, "registerKeyField5").Window == nag.View.Window));
                    ActivationIsRefused(app, activation);
                    Send(app, "registerCancelButtonClick:", activation);
                    // Cancelling the activation closes the nag sheet as well.
                    Assert.Null(app.Run(() => Window<ActivationNagViewController>()));
                }
            }
            finally
            {
                File.Delete(Path.Combine(data, "settings.json"));
                File.Delete(Path.Combine(data, LicenseManager.ActivationFileName));
            }
        }

        [Fact]
        public void TheTrialStopsTheObjectPastItsLimit()
        {
            using (var app = new AppHost(input: "\n"))
            {
                var drawing = app.Run(() => app.Editor.ViewModel.ActiveDrawing);
                // A single call adding exactly the limit's number of rectangles is accepted.
                var limit = ApplicationLicenseLimits.MaxObjectsPerDrawing;
                Assert.True(app.Run(() => drawing.AddObjects(Enumerable.Range(0, limit).Select(_ => (DrawableTreeNode)new Rect { Width = 5, Height = 5 }).ToList(), "Rectangles")));
                // At the limit, the trial label reports that none are left.
                Assert.Equal("0 objects remaining in trial version.", app.Run(() => SelectionTests.Outlet<NSTextField>(app.Editor.View.Window.WindowController, "trialObjectCountLabel").StringValue));
                // One more rectangle is refused: AddObjects returns false and the count stays at
                // the limit.
                Assert.False(app.Run(() => drawing.AddObjects(new[] { new Rect { Width = 5, Height = 5 } }, "Rectangle")));
                Assert.Equal(limit, app.Run(() => drawing.Drawing.ObjectCount));
            }
        }

        [Fact]
        public void AnArrayPastTheTrialsLimitIsRefused()
        {
            using (var app = new AppHost(input: "\n"))
            {
                var drawing = app.Run(() => app.Editor.ViewModel.ActiveDrawing);
                app.Run(() => drawing.AddAndSelectObjects(new[] { new Rect { Width = 5, Height = 5 } }, "Rectangle"));
                // A default grid array of the one rectangle brings the drawing to 4 objects.
                app.Run(() => drawing.SelectionManager.MakeArray(new GridArrayGroup()));
                Assert.Equal(4, app.Run(() => drawing.Drawing.ObjectCount));
                var tabs = app.Run(() => app.Editor.NormalModeRightPanelViewController.ChildViewControllers.OfType<ObjectPropertiesTabViewController>().Single());
                var arrayTab = app.Run(() => tabs.TabView.Selected.ViewController);
                var rows = SelectionTests.Outlet<NSTextField>(arrayTab, "arrayNumRowsTextField");
                app.Run(() =>
                {
                    // Asking for 50 rows would go past the trial limit, so the edit is refused:
                    // the count stays at 4 and the status text explains why.
                    rows.StringValue = "50";
                    rows.TextDidEndEditing(null);
                });
                Assert.Equal(4, app.Run(() => drawing.Drawing.ObjectCount));
                Assert.StartsWith("The trial version allows only", app.Run(() => drawing.StatusHelpText));
            }
        }

        [Fact]
        public void TheUpdateCheckFindsDownloadsAndInstallsANewerVersionAndNoneWhenCurrent()
        {
            using (var service = new Service())
            using (var app = new AppHost())
            {
                // A check cancelled while the service has not answered closes the window for good.
                var silent = new TcpListener(IPAddress.Loopback, 0);
                silent.Start();
                GlobalServices.Settings.WebApiBaseUrl = $"http://127.0.0.1:{((IPEndPoint)silent.LocalEndpoint).Port}/";
                app.Menu("CheckForUpdates:");
                var check = app.Run(() => Window<CheckForUpdatesViewController>());
                Send(app, "cancelCheckButtonClick:", check);
                // A second is allowed for the window to close before the test checks that it is
                // gone.
                Thread.Sleep(1000);
                Assert.Null(app.Run(() => Window<CheckForUpdatesViewController>()));
                silent.Stop();

                service.Use();
                // The data directory is switched to an empty temporary folder before the real
                // checks.
                app.Run(() => GlobalServices.ApplicationInfo.DataDir = DocumentTests.TempDir());
                // With only a 1.0.0 package served, the check ends on the None tab.
                File.WriteAllText(Path.Combine(service.Updates, "Evbevel-1.0.0.zip"), "current");
                app.Menu("CheckForUpdates:");
                check = app.Run(() => Window<CheckForUpdatesViewController>());
                var tabs = SelectionTests.Outlet<NSTabView>(check, "mainTabView");
                Assert.True(Eventually(() => app.Run(() => tabs.Selected.Label) == "None"));
                Send(app, "noUpdatesCloseButtonClick:", check);

                var marker = Path.Combine(DocumentTests.TempDir(), "installed");
                // The 9.1.0 package is a shell script that creates a marker file, so running the
                // install shows up on disk.
                File.WriteAllText(Path.Combine(service.Updates, "Evbevel-9.1.0.sh"), "#!/bin/sh\ntouch " + marker + "\n");
                app.Menu("CheckForUpdates:");
                check = app.Run(() => Window<CheckForUpdatesViewController>());
                tabs = SelectionTests.Outlet<NSTabView>(check, "mainTabView");
                Assert.True(Eventually(() => app.Run(() => tabs.Selected.Label) == "Available"));
                Assert.Contains("9.1.0", app.Run(() => SelectionTests.Outlet<NSTextField>(check, "updateAvailableLabel").StringValue));
                Send(app, "downloadUpdateButtonClick:", check);
                var install = SelectionTests.Outlet<NSButton>(check, "installButton");
                Assert.True(Eventually(() => app.Run(() => install.Enabled)));
                Send(app, "installButtonClick:", check);
                // Installing runs the downloaded script and ends the app.
                Assert.True(Eventually(() => File.Exists(marker) && app.Exited));
            }
        }

        [Fact]
        public void ACrashReportReachesTheService()
        {
            using (var service = new Service())
            using (var app = new AppHost())
            {
                service.Use();
                // An exception thrown from a main-thread callback brings up the crash window.
                AppHost.App.BeginInvokeOnMainThread(() => throw new InvalidOperationException("Test crash"));
                Assert.True(Eventually(() => app.Run(() => Window<SendCrashViewController>()) != null));
                var crash = app.Run(() => Window<SendCrashViewController>());
                var report = app.Run(() => SelectionTests.Outlet<NSTextView>(crash, "reportContentsTextView").Value);
                Assert.Contains("Test crash", report);
                // The call stack is the thrower's.
                Assert.Contains(nameof(ACrashReportReachesTheService), report);
                Send(app, "sendButtonClick:", crash);
                // Sending writes exactly one report file into the server's reports folder.
                Assert.True(Eventually(() => Directory.GetFiles(service.Reports).Length == 1));
                Assert.Contains("Test crash", File.ReadAllText(Directory.GetFiles(service.Reports)[0]));
                // The Exit button is waited for, because it is hidden until it is shown after
                // sending.
                Assert.True(Eventually(() => app.Run(() => !SelectionTests.Outlet<NSButton>(crash, "exitButton").Hidden)));
                Send(app, "exitButtonClick:", crash);
                Assert.True(Eventually(() => app.Exited));
            }
        }

        [Fact]
        public void RefusingTheEulaEndsTheApp()
        {
            using (var app = new AppHost())
            {
                // No settings file agrees to the EULA here, so the EULA sheet opens at start-up.
                var eula = app.Run(() => Window<EulaViewController>());
                Assert.True(app.Run(() => eula.View.Window.IsSheet));
                Assert.Contains("LICENCE AGREEMENT", app.Run(() => SelectionTests.Outlet<NSTextView>(eula, "eulaTextView").Value));
                Send(app, "dontAgreeButtonClick:", eula);
                Assert.True(Eventually(() => app.Exited));
            }
        }
    }
}
