/*
 * Locates and runs the LaTeX and dvisvgm command-line programs, and provides temporary and cache
 * locations for their files. Each run starts the binary with redirected output, returns the full
 * standard output and then deletes the given files whether or not the run succeeded.
 */
using System.Diagnostics;
using System.IO;
using VectorEditor.Core.Service;

namespace VectorEditor.Mac.PlatformServices
{
    public partial class LatexExeRunner : ILatexExeRunner
    {
        const string dvisvgmCacheDirName = ".dvisvgm.cache";

        /// <summary>
        /// A custom installation directory from the settings takes precedence while that setting is
        /// enabled.
        /// </summary>
        string LatexInstallationDir
        {
            get
            {
                if (GlobalServices.Settings.UseCustomLatexInstallation)
                {
                    return GlobalServices.Settings.CustomLatexInstallationDir;
                }
                else
                {
                    return GlobalServices.ApplicationInfo.LatexInstallationDir;
                }
            }
        }

        public string DvisvgmCacheDir
        {
            get
            {
                var cacheDir = Path.Combine(GlobalServices.ApplicationInfo.DataDir, dvisvgmCacheDirName);
                // Reading the property creates the directory if needed, so callers always get a
                // path that exists.
                GlobalServices.FileOperator.CreateDirectory(cacheDir);
                return cacheDir;
            }
        }

        public string TmpDirectory => Path.GetTempPath();

        public string RunLatexExe(string arguments, params string[] deleteFiles)
        {
            return RunBin(Path.Combine(LatexInstallationDir, "bin", "x86_64-darwin", "latex"), arguments, deleteFiles);
        }

        public string RunDvisvgm(string arguments, params string[] deleteFiles)
        {
            return RunBin(Path.Combine(GlobalServices.ApplicationInfo.LatexInstallationDir, "bin", "x86_64-darwin", "dvisvgm"), arguments, deleteFiles);
        }

        private static string RunBin(string path, string arguments, params string[] deleteFiles)
        {
            string result = "";
            try
            {
                var p = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        RedirectStandardOutput = true,
                        FileName = path,
                        Arguments = arguments
                    }
                };
                p.Start();
                // All output is read before waiting, so a child filling its output pipe cannot
                // block while this side waits for it to exit.
                result = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                p.Close();
            }
            finally
            {
                // Deletion runs even when the start fails. Any exception is still thrown after the
                // files are removed.
                foreach (var file in deleteFiles)
                    GlobalServices.FileOperator.Delete(file);
            }

            return result;
        }

        public string WriteToTmpFile(string contents)
        {
            // GetTempFileName creates an empty file, which Create mode then overwrites with the
            // contents.
            var filename = Path.GetTempFileName();
            using (var stream = GlobalServices.FileOperator.CreateFileWriteStream(filename, Core.Service.FileMode.Create))
            using (StreamWriter writer = new StreamWriter(stream))
            {
                writer.Write(contents);
            }
            return filename;
        }

        public bool CheckTexInstallationDir(string path)
        {
            // A directory counts as valid only when the latex binary exists under
            // bin/x86_64-darwin.
            return File.Exists(Path.Combine(path, "bin", "x86_64-darwin", "latex"));
        }
    }
}
