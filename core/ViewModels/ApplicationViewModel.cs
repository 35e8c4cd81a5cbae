using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using VectorEditor.Core.DataExport;
using VectorEditor.Core.Serialization;
using VectorEditor.Core.Service;
using VectorEditor.Core.ViewModels.Loaders;

namespace VectorEditor.Core.ViewModels
{
    /// <summary>
    /// The application: settings, licence, plugins and the command line. Its constructor uses no
    /// service, because it runs before the platform registers them.
    /// </summary>
    public class ApplicationViewModel
    {
        public const string EulaFileName = "EULA.txt";

        /// <summary>What the command line asks for.</summary>
        public class EvbevelArgs
        {
            public bool ShouldShowHelp { get; set; }
            public bool ShouldUseArgs { get; set; }
            public string InputPath { get; set; }
            public string ExportPath { get; set; }
        }

        public ObservableCollection<PluginViewModel> Plugins { get; } = new ObservableCollection<PluginViewModel>();

        #region Settings, licence, EULA

        public static void LoadSettings()
        {
            GlobalServices.Settings = SettingsLoader.Load();
        }

        public static void SaveSettings()
        {
            SettingsLoader.Save(GlobalServices.Settings);
        }

        /// <summary>The licence agreement, EULA.txt among the application's resources.</summary>
        public static string ReadEULAFile()
        {
            return File.ReadAllText(Path.Combine(GlobalServices.ApplicationInfo.StaticResourceDir, EulaFileName));
        }

        /// <summary>Starts unregistered unless the activation answer kept from an earlier start verifies.</summary>
        public void InitializeLicenseService()
        {
            GlobalServices.LicenseManager = new LicenseManager();
            GlobalServices.LicenseManager.LoadActivation();
        }

        #endregion

        #region Plugins

        /// <summary>Finds the plugins of the plugin folder (again) and lists them in Plugins.</summary>
        public Task InitializePluginsAsync()
        {
            LoadPlugins();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Each folder with a main.lua is a plugin; one whose file fails to run is left out and
        /// reported.
        /// </summary>
        public void LoadPlugins()
        {
            Plugins.Clear();
            var dir = GlobalServices.ApplicationInfo.PluginDir;
            if (!Directory.Exists(dir))
            {
                return;
            }
            foreach (var folder in Directory.GetDirectories(dir).OrderBy(d => d))
            {
                try
                {
                    var plugin = PluginActionLuaViewModel.Load(folder, this);
                    if (plugin != null)
                    {
                        Plugins.Add(plugin);
                    }
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine($"Plugin {Path.GetFileName(folder)} could not be loaded: {e.Message}");
                }
            }
        }

        #endregion

        #region Command line

        private const string Usage =
            "Usage:\n" +
            "  Evbevel                                   start the editor\n" +
            "  Evbevel --help                            show this help\n" +
            "  Evbevel <drawing.vex|.svg> --export <out.png|.pdf|.svg>\n" +
            "                                            export a drawing and quit\n";

        /// <summary>
        /// No arguments start the editor. Arguments the program does not know give a help message
        /// (for standard error). macOS's own -psn_ and -NS arguments are ignored.
        /// </summary>
        public object ParseArgs(string[] args, out string helpMessage)
        {
            helpMessage = "";
            var own = args.Where(a => !a.StartsWith("-psn_", StringComparison.Ordinal) && !a.StartsWith("-NS", StringComparison.Ordinal)).ToList();
            var result = new EvbevelArgs();
            if (own.Count == 0)
            {
                return result;
            }
            if (own.Count == 1 && (own[0] == "--help" || own[0] == "-h"))
            {
                result.ShouldShowHelp = true;
                return result;
            }
            if (own.Count == 3 && own[1] == "--export"
                && SupportedFileFormatsHelpers.FormatFromFilePath(own[0]) != SupportedFileFormats.UNKNOWN
                && IsExportFormat(own[2]))
            {
                result.ShouldUseArgs = true;
                result.InputPath = own[0];
                result.ExportPath = own[2];
                return result;
            }
            helpMessage = "Unknown arguments: " + string.Join(" ", own) + "\n" + Usage;
            return result;
        }

        private static bool IsExportFormat(string path)
        {
            var ext = Path.GetExtension(path).ToLowerInvariant();
            return ext == ".png" || ext == ".pdf" || ext == ".svg";
        }

        public void ShowArgsHelp(TextWriter output)
        {
            output.Write(Usage);
        }

        /// <summary>Exports the drawing to the file; its extension picks the format.</summary>
        public void RunWithArgs(EvbevelArgs args)
        {
            var drawing = DrawingSerializer.ReadFile(args.InputPath);
            var ext = Path.GetExtension(args.ExportPath).ToLowerInvariant();
            if (ext == ".svg")
            {
                File.WriteAllText(args.ExportPath, SvgWriter.Write(drawing));
                return;
            }
            var area = DrawingExporter.DrawingArea(drawing, 10);
            ExportDrawingViewModel.Write(drawing, new Document.ExportSettings
            {
                Format = ext == ".pdf" ? ExportDrawingViewModel.ExportFormatType.Pdf : ExportDrawingViewModel.ExportFormatType.Png,
                Region = area,
                Width = (int)Math.Ceiling(area.Width),
                Height = (int)Math.Ceiling(area.Height),
                FilePath = args.ExportPath
            });
        }

        #endregion
    }
}
