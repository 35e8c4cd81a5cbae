/*
 * Shows a crash report and lets the user send it to the bug report endpoint or quit without
 * sending. SetData builds the report text from the app start time, the exception object and the
 * active tool. ViewWillAppear then puts that text in the text view, so SetData has to run first or
 * the view shows an empty report. Sending posts the report, then swaps the buttons and report for
 * a thank-you label and an exit button whether or not the post succeeded. Every way out, including
 * closing the window, terminates the application.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Threading;

using AppKit;

using VectorEditor.Core.Service;
using VectorEditor.Core.Service.EvbevelWebApi;

namespace VectorEditor.Mac.ViewControllers
{
	public partial class SendCrashViewController : AppKit.NSViewController
    {
        object exceptionObject;

        string reportContents;

        string activeTool;

        CancellationTokenSource cts;

        #region Constructors

		// Called when created from unmanaged code
        public SendCrashViewController (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		// Called when created directly from a XIB file
        [Foundation.Export ("initWithCoder:")]
        public SendCrashViewController (Foundation.NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		// Shared initialization code
		void Initialize ()
		{
		}
		#endregion

        public override void ViewDidLoad ()
        {
            base.ViewDidLoad ();
		}

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // A null report, as when SetData was not called, shows as empty text instead.
            reportContentsTextView.Value = reportContents ?? "";

            // Closing the crash window quits the app, the same as the Don't Send and Exit buttons.
            View.Window.WillClose += (c, e) => {
                AppKit.NSApplication.SharedApplication.Terminate(this);
            };
        }

        public void SetData(DateTime appStartTime, object exceptionObject, string activeTool)
        {
            this.exceptionObject = exceptionObject;
            this.activeTool = activeTool;

            reportContents = BuildCrashReport(appStartTime, exceptionObject, activeTool, includeException: true);
        }

        /// <summary>
        /// Exception details are added only when includeException is true; SetData always passes
        /// true. An Exception adds its text and then each inner exception down the chain, so an
        /// error wrapping A, which wraps B, yields one Exception section and two Inner exception
        /// sections. An NSException adds its description and one line per call stack symbol. Any
        /// other object type, or null, adds no exception section.
        /// </summary>
        static string BuildCrashReport(DateTime appStartTime, object exceptionObject, string activeTool, bool includeException = false)
        {
            var appAssemblyName = Assembly.GetExecutingAssembly().GetName();
            var appVersion = GlobalServices.ApplicationInfo?.Version ?? "unknown";

            var sb = new StringBuilder();
            sb.Append("======================== Crash Report ========================\n");
            sb.Append($"{appAssemblyName.Name}: {appVersion} {(Environment.Is64BitProcess ? "64" : "32")}-bit\n");
            // Uptime is the seconds elapsed since appStartTime, including fractions; for example,
            // a start 90.5 seconds ago prints 90.5.
            sb.Append($"Uptime: {(DateTime.Now - appStartTime).TotalSeconds}\n");
            sb.Append($"OS: macOS {Foundation.NSProcessInfo.ProcessInfo.OperatingSystemVersionString} {(Environment.Is64BitOperatingSystem ? "64" : "32")}-bit\n");
            sb.Append($"CLR: {Environment.Version}\n");
            sb.Append($"Locale: {CultureInfo.CurrentCulture}\n");
            sb.Append($"Active tool: {activeTool}\n");

            if (includeException)
            {
                if (exceptionObject is Exception)
                {
                    var e = (Exception)exceptionObject;
                    sb.Append($"Exception:\n {e}\n");

                    while (e?.InnerException != null)
                    {
                        if (e.InnerException != null)
                        {
                            sb.Append($"Inner exception:\n {e.InnerException}\n");
                        }

                        e = e.InnerException;
                    }
                }
                else if (exceptionObject is Foundation.NSException)
                {
                    var nsException = (Foundation.NSException)exceptionObject;
                    sb.Append($"Exception: '{nsException}'\n");

                    sb.Append($"Call stack symbols:\n");
                    foreach (var cs in nsException.CallStackSymbols)
                    {
                        sb.Append($"{cs}\n");
                    }
                }
            }

            sb.Append("====================== End Crash Report ======================\n");

            return sb.ToString();
        }

        /// <summary>
        /// This is async void because it is started from a button action; exceptions from the post
        /// are caught inside.
        /// </summary>
        async void SendAsync()
        {
            progressIndicator.StartAnimation(this);
            // Both buttons are disabled while the post runs, so the report cannot be sent twice
            // and the app cannot be quit mid-send through them.
            sendButton.Enabled = false;
            dontSendButton.Enabled = false;

            cts = new CancellationTokenSource();

            var fields = new System.Collections.Generic.Dictionary<string, string>
            {
                { "report", reportContents }
            };

            try
            {
                // Any failure, including network errors, is only logged to the console, so the
                // user still reaches the thank-you state.
                await GlobalServices.WebApi.PostNonEncryptedAsync(ApiEndpoint.BugReport, fields, cts.Token);
            }
            catch (Exception ex)
            {
                Console.Out.WriteLine("Fatal error reporting crash: " + ex.ToString());
            }

            progressIndicator.StopAnimation(this);
            reportContainerView.Hidden = true;
            sendButton.Hidden = true;
            dontSendButton.Hidden = true;
            thankYouLabel.Hidden = false;
            exitButton.Hidden = false;
        }

        #region Actions

        [Foundation.Action("dontSendButtonClick:")]
        void dontSendButtonClick(Foundation.NSObject sender)
        {
            AppKit.NSApplication.SharedApplication.Terminate(this);
        }

        [Foundation.Action("exitButtonClick:")]
        void exitButtonClick(Foundation.NSObject sender)
        {
            AppKit.NSApplication.SharedApplication.Terminate(this);
        }

        [Foundation.Action("sendButtonClick:")]
        void sendButtonClick(Foundation.NSObject sender)
        {
            SendAsync();
        }

        #endregion
    }
}
