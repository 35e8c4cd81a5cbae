/*
 * Drives the update-check window: when the view appears it asks the view model whether a newer
 * version exists, then either shows the matching tab or closes the window. Four one-way bindings,
 * set up when the view loads, copy the latest version, download size, progress and progress text
 * from the view model onto labels and the download progress bar. Buttons take the user from the
 * update-available tab to the downloading tab and then to install, which launches the downloaded
 * file and quits the app. When the window closes, the window delegate reports it here; the view
 * model's tasks are then cancelled and the bindings are torn down.
 */
using System;
using System.Diagnostics;
using AppKit;
using Foundation;
using VectorEditor.Core.Service;
using VectorEditor.Core.ViewModels;
using VectorEditor.Mac.DataBinding;

namespace VectorEditor.Mac.ViewControllers
{
    [Register("CheckForUpdatesViewController")]
    public class CheckForUpdatesViewController : NSViewController
    {
        private CheckForUpdatesViewModel viewModel;
        private DataBindingManager dataBindingManager;
        /// <summary>
        /// Collects one removal call for each binding made in InitBindings. WindowWillClose invokes
        /// it once, before the binding manager is disposed.
        /// </summary>
        private Action cleanupOnClose;

        private LatestVersionToLabelConverter latestVersionToLabelConverter;

		/// <summary>
		/// When true, the window appears only if a newer version is found and that version differs
		/// from Settings.SkipUpdateVersion. Every other outcome closes the window without showing
		/// it.
		/// </summary>
		public bool StartedHidden { get; set; } = false;

        public CheckForUpdatesViewController(IntPtr handle) : base(handle) { Initialize(); }
        [Export("initWithCoder:")]
        public CheckForUpdatesViewController(NSCoder coder) : base(coder) { Initialize(); }
        /// <summary>
        /// Both constructors call this, so the view model, binding manager and converter exist
        /// before ViewDidLoad uses them.
        /// </summary>
        private void Initialize()
        {
            viewModel = new CheckForUpdatesViewModel();

            dataBindingManager = new DataBindingManager();

            latestVersionToLabelConverter = new LatestVersionToLabelConverter();
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // The outlets are connected by this point, so the labels and progress bar can be bound
            // here.
            InitBindings();
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();

            // Discarding the task is acceptable here because StartUpdateCheckAsync catches
            // failures and cancellation of the check itself.
            _ = StartUpdateCheckAsync();
        }

        /// <summary>
        /// Called by the window delegate while the window is closing. Tasks are cancelled first.
        /// Each binding is then removed before the manager that holds them is disposed. Last, a
        /// child window is detached from its parent window.
        /// </summary>
        public void WindowWillClose()
        {
            viewModel.CancelAllTasks();

            cleanupOnClose?.Invoke();
            dataBindingManager.Dispose();
            if (View?.Window?.ParentWindow != null)
            {
                View.Window.ParentWindow.RemoveChildWindow(View.Window);
            }
        }

        /// <summary>
        /// Starts the checking animation, awaits the view model and then picks one outcome. Any
        /// failure other than cancellation counts as no update. Example: if the window started
        /// hidden and LatestVersion equals the skipped version, the window closes unseen. If it
        /// started visible and there is no update, the no-updates tab is shown.
        /// </summary>
        private async System.Threading.Tasks.Task StartUpdateCheckAsync()
        {
            checkingProgressBar.StartAnimation(this);
            bool updateAvailable;
            try
            {
                updateAvailable = await viewModel.IsUpdateAvailableAsync();
            }
            catch (OperationCanceledException)
            {
                // Cancelling closed the window, which stays closed.
                return;
            }
            catch
            {
                // The error is dropped. The user sees the no-updates tab, or nothing at all when
                // the window started hidden.
                updateAvailable = false;
            }

            if (updateAvailable)
            {
                // A hidden check stays silent about the version the user chose to skip. A visible
                // check still offers that version.
                if (StartedHidden && (viewModel.LatestVersion == GlobalServices.Settings.SkipUpdateVersion))
                {
					View.Window.Close();
				}
				else
				{
					MoveToTab(updatesAvailableTabItem);
				}
            }
			else if (StartedHidden)
			{
				View.Window.Close();
            }
            else
            {
                MoveToTab(noUpdatesAvailableTabItem);
            }
        }

		/// <summary>
		/// Brings the window forward before switching tabs, which is what makes a window that
		/// started hidden visible.
		/// </summary>
		private void MoveToTab(NSTabViewItem item)
		{
			MakeMeVisible();
			mainTabView.Select(item);
		}

		private void MakeMeVisible()
		{
			// OrderWindow with Above and 0 places the window in front of every other window in its
			// level, after it has been made key.
			View.Window.MakeKeyAndOrderFront(this);

			View.Window.OrderWindow(NSWindowOrderingMode.Above, 0);
		}

        private void InitBindings()
        {
            // LatestVersion passes through the converter to form the sentence shown on the
            // update-available tab.
            var versionLabel_binding = dataBindingManager.Bind(viewModel, nameof(viewModel.LatestVersion),
                updateAvailableLabel, nameof(updateAvailableLabel.StringValue),
                DataBindingMode.OneWay, latestVersionToLabelConverter);
            cleanupOnClose += () => dataBindingManager.RemoveBinding(versionLabel_binding);

            // The bar's maximum is the update size and its current value is the megabytes
            // downloaded. For example, 12.5 of 50 MB fills a quarter of the bar.
            var dlProgressBarMax_binding = dataBindingManager.Bind(viewModel, nameof(viewModel.UpdateSizeMB),
                downloadProgressBar, nameof(downloadProgressBar.MaxValue),
                DataBindingMode.OneWay, null);
            cleanupOnClose += () => dataBindingManager.RemoveBinding(dlProgressBarMax_binding);

            var dlProgressBarCurr_binding = dataBindingManager.Bind(viewModel, nameof(viewModel.DownloadedSoFarMB),
                downloadProgressBar, nameof(downloadProgressBar.DoubleValue),
                DataBindingMode.OneWay, null);
            cleanupOnClose += () => dataBindingManager.RemoveBinding(dlProgressBarCurr_binding);

            var dlProgressText_binding = dataBindingManager.Bind(viewModel, nameof(viewModel.ProgressBarText),
                downloadingProgressLabel, nameof(downloadingProgressLabel.StringValue),
                DataBindingMode.OneWay, null);
            cleanupOnClose += () => dataBindingManager.RemoveBinding(dlProgressText_binding);
        }

        /// <summary>
        /// Async void, so the button handler can start it without awaiting. Only a true result
        /// enables Install and reveals the completion label; false leaves both unchanged.
        /// </summary>
        private async void DownloadUpdateAsync()
        {
            bool success = await viewModel.DownloadUpdateAsync();

            if (success)
            {
                installButton.Enabled = true;
                downloadCompleteLabel.Hidden = false;
            }
        }

        #region LatestVersionToLabelConverter

        /// <summary>
        /// Builds the update sentence from the new version and the running one. For example, "2.1"
        /// with version 2.0 installed gives "An update to version 2.1 (you have 2.0) is available."
        /// </summary>
        private class LatestVersionToLabelConverter : IValueConverter
        {
            public object Convert(object arg)
            {
                return $"An update to version {(string)arg} (you have {GlobalServices.ApplicationInfo.Version}) is available.";
            }

            /// <summary>
            /// Not supported. The only binding that uses this converter is OneWay.
            /// </summary>
            public object ConvertBack(object arg)
            {
                throw new NotSupportedException();
            }
        }

        #endregion

        #region OUTLETS

        [Outlet]
        private NSTabViewItem checkForUpdatesTabItem { get; set; }

        [Outlet]
        private NSProgressIndicator checkingProgressBar { get; set; }

        [Outlet]
        private NSTextField downloadCompleteLabel { get; set; }

        [Outlet]
        private NSTextField downloadingProgressLabel { get; set; }

        [Outlet]
        private NSTabViewItem downloadingTabItem { get; set; }

        [Outlet]
        private NSProgressIndicator downloadProgressBar { get; set; }

        [Outlet]
        private NSButton installButton { get; set; }

        [Outlet]
        private NSTabView mainTabView { get; set; }

        [Outlet]
        private NSTabViewItem noUpdatesAvailableTabItem { get; set; }

        [Outlet]
        private NSTextField updateAvailableLabel { get; set; }

        [Outlet]
        private NSTabViewItem updatesAvailableTabItem { get; set; }

        [Action("cancelCheckButtonClick:")]
        private void cancelCheckButtonClick(NSButton sender)
        {
            // Closing the window also reaches WindowWillClose through the delegate, which cancels
            // the tasks a second time.
            viewModel?.CancelAllTasks();
            View.Window.Close();
        }

        [Action("cancelDownloadButtonClick:")]
        private void cancelDownloadButtonClick(NSButton sender)
        {
            // Only cancels the tasks; the window stays open on the downloading tab.
            viewModel?.CancelAllTasks();
        }

        [Action("downloadUpdateButtonClick:")]
        private void downloadUpdateButtonClick(NSButton sender)
        {
            // The tab switches first so that progress is visible while the download runs.
            MoveToTab(downloadingTabItem);
            DownloadUpdateAsync();
        }

        [Action("installButtonClick:")]
        private void installButtonClick(NSButton sender)
        {
            // Starts the downloaded update file, then quits this app.
            Process.Start(viewModel.UpdateExePath);
            NSApplication.SharedApplication.Terminate(this);
        }

        [Action("notNowButtonClick:")]
        private void notNowButtonClick(NSButton sender)
        {
            View.Window.Close();
        }

        [Action("noUpdatesCloseButtonClick:")]
        private void noUpdatesCloseButtonClick(NSButton sender)
        {
            View.Window.Close();
        }

        [Action("skipThisVersionButtonClick:")]
        private void skipThisVersionButtonClick(NSButton sender)
        {
            // Later hidden checks compare the latest version with Settings.SkipUpdateVersion to
            // decide whether to stay silent.
            viewModel.SkipThisVersion();

            View.Window.Close();
        }

        /// <summary>
        /// Disposes each connected outlet and clears its reference. Outlets that are already null
        /// are skipped.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (updateAvailableLabel != null)
            {
                updateAvailableLabel.Dispose();
                updateAvailableLabel = null;
            }

            if (downloadingProgressLabel != null)
            {
                downloadingProgressLabel.Dispose();
                downloadingProgressLabel = null;
            }

            if (downloadProgressBar != null)
            {
                downloadProgressBar.Dispose();
                downloadProgressBar = null;
            }

            if (checkingProgressBar != null)
            {
                checkingProgressBar.Dispose();
                checkingProgressBar = null;
            }

            if (mainTabView != null)
            {
                mainTabView.Dispose();
                mainTabView = null;
            }

            if (checkForUpdatesTabItem != null)
            {
                checkForUpdatesTabItem.Dispose();
                checkForUpdatesTabItem = null;
            }

            if (noUpdatesAvailableTabItem != null)
            {
                noUpdatesAvailableTabItem.Dispose();
                noUpdatesAvailableTabItem = null;
            }

            if (updatesAvailableTabItem != null)
            {
                updatesAvailableTabItem.Dispose();
                updatesAvailableTabItem = null;
            }

            if (downloadingTabItem != null)
            {
                downloadingTabItem.Dispose();
                downloadingTabItem = null;
            }

            if (installButton != null)
            {
                installButton.Dispose();
                installButton = null;
            }

            if (downloadCompleteLabel != null)
            {
                downloadCompleteLabel.Dispose();
                downloadCompleteLabel = null;
            }
        }

        #endregion OUTLETS
    }
}
