/*
 * Holds plain settable values that describe the running application; only Version is computed,
 * from the three number parts.
 */
namespace VectorEditor.Core.Models
{
    /// <summary>
    /// Version and folders of the running application, filled in by the platform at start.
    /// </summary>
    public class ApplicationInfo
    {
        public enum OperatingSystem
        {
            Windows,
            OSX,
            Linux
        }

        public int MajorVersion { get; set; }
        public int MinorVersion { get; set; }
        public int SubminorVersion { get; set; }

        /// <summary>
        /// Joins the three parts with dots and no padding: parts 2, 1 and 0 give "2.1.0", and parts
        /// 10, 0 and 3 give "10.0.3".
        /// </summary>
        public string Version => $"{MajorVersion}.{MinorVersion}.{SubminorVersion}";

        public bool IsPortableInstallation { get; set; }
        public string InstallationDir { get; set; }
        public string StaticResourceDir { get; set; }
        public string LatexInstallationDir { get; set; }
        public string DataDir { get; set; }
        public string PluginDir { get; set; }
        public int Bits { get; set; }
        public OperatingSystem OS { get; set; }
    }
}
