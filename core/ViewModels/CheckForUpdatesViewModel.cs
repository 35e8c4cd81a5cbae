/*
 * Asks the web service whether a newer version exists and downloads that version into the data
 * folder, reporting progress through bindable properties. IsUpdateAvailableAsync sends the running
 * version and OS, then stores the answer's version, file name and size. DownloadUpdateAsync uses
 * that stored file name, so the check should run first. Both calls share one cancellation source,
 * which CancelAllTasks cancels and then replaces.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using VectorEditor.Core.Service;
using VectorEditor.Core.Service.EvbevelWebApi;

namespace VectorEditor.Core.ViewModels
{
    /// <summary>
    /// Asks the web service for the newest version and downloads it into the data folder.
    /// </summary>
    public class CheckForUpdatesViewModel : ObservableObject
    {
        /// <summary>
        /// A double, so dividing a byte count by it keeps the fraction: 5,767,168 bytes give 5.5
        /// MB.
        /// </summary>
        private const double BytesPerMB = 1024 * 1024;

        /// <summary>
        /// Shared by both requests. CancelAllTasks swaps it for a fresh source, so later calls do
        /// not start out cancelled.
        /// </summary>
        private CancellationTokenSource cts = new CancellationTokenSource();
        private string latestVersion = "";
        private string updateFileName = "";
        private double updateSizeMB;
        private double downloadedSoFarMB;
        private string progressBarText = "";

        public string LatestVersion
        {
            get => latestVersion;
            private set => Set(ref latestVersion, value);
        }

        public double UpdateSizeMB
        {
            get => updateSizeMB;
            private set => Set(ref updateSizeMB, value);
        }

        public double DownloadedSoFarMB
        {
            get => downloadedSoFarMB;
            private set => Set(ref downloadedSoFarMB, value);
        }

        public string ProgressBarText
        {
            get => progressBarText;
            private set => Set(ref progressBarText, value);
        }

        /// <summary>Where the downloaded update is, once DownloadUpdateAsync succeeded.</summary>
        public string UpdateExePath { get; private set; }

        /// <summary>True when the service offers a version newer than this one.</summary>
        public async Task<bool> IsUpdateAvailableAsync()
        {
            var info = GlobalServices.ApplicationInfo;
            var answer = await GlobalServices.WebApi.PostNonEncryptedAsync(ApiEndpoint.LatestVersion,
                new Dictionary<string, string> { ["version"] = info.Version, ["os"] = info.OS.ToString() }, cts.Token);
            // A key missing from the answer leaves "" for the version and the file name, and 0 for
            // the size.
            LatestVersion = answer.TryGetValue("version", out var v) ? v : "";
            // Only the last path segment of the service's value is kept: "a/b/setup.exe" becomes
            // "setup.exe".
            updateFileName = answer.TryGetValue("file", out var f) ? Path.GetFileName(f) : "";
            // The size arrives in bytes as text. Text that does not parse as a long gives 0.
            UpdateSizeMB = answer.TryGetValue("size", out var s) && long.TryParse(s, out var bytes) ? bytes / BytesPerMB : 0;
            // Both strings must parse as Version, or the answer is false. The comparison is
            // numeric per component, so "2.10" is newer than "2.9".
            return Version.TryParse(LatestVersion, out var latest) && Version.TryParse(info.Version, out var current) && latest > current;
        }

        public async Task<bool> DownloadUpdateAsync()
        {
            // Without a file name from the check, the version is used instead, as in
            // "_update_2.1.0".
            var path = Path.Combine(GlobalServices.ApplicationInfo.DataDir, "_update_" + (updateFileName.Length > 0 ? updateFileName : LatestVersion));
            try
            {
                using (var file = File.Create(path))
                {
                    // The callback receives bytes done and the total. A total of 0 or less is
                    // unknown, so the size from the check stays.
                    await GlobalServices.WebApi.DownloadAsync(ApiEndpoint.Download, file, (done, total) =>
                    {
                        DownloadedSoFarMB = done / BytesPerMB;
                        if (total > 0)
                        {
                            UpdateSizeMB = total / BytesPerMB;
                        }
                        // 3,145,728 bytes done of 10,485,760 give "3.0 of 10.0 MB".
                        ProgressBarText = $"{DownloadedSoFarMB:0.0} of {UpdateSizeMB:0.0} MB";
                    }, cts.Token);
                }
                // The update is started as a program: its owner, group and others may execute it
                // (0755). The file itself is changed first; having no entries, it reports false.
                GlobalServices.FileOperator.TryRecursiveChmod(path, 0x1ED, out _);
                // Set only on success, so a failed download leaves any earlier value in place.
                UpdateExePath = path;
                return true;
            }
            catch (Exception e) when (e is IOException || e is System.Net.Http.HttpRequestException || e is OperationCanceledException)
            {
                // The using block has already closed the file by the time this handler runs, so
                // the partial download can be deleted here.
                File.Delete(path);
                ProgressBarText = "The download failed.";
                return false;
            }
        }

        /// <summary>Automatic checks no longer offer this version.</summary>
        public void SkipThisVersion()
        {
            // Holds "" if no check has run.
            GlobalServices.Settings.SkipUpdateVersion = LatestVersion;
        }

        public void CancelAllTasks()
        {
            // Cancels every request still using the old token.
            cts.Cancel();
            cts = new CancellationTokenSource();
        }
    }
}
