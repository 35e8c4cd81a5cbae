/*
 * Holds the person's preferences with their defaults: first-run flags, update checks, the LaTeX
 * installation and equation template, the stroke and fill for new objects, Lua file input and the
 * web API address. Each stored value is a public get/set property. DaysBetweenAutoUpdateCheck is
 * computed from two of them and kept out of the JSON by JsonIgnore.
 */
using SkiaSharp;

namespace VectorEditor.Core.Services.UserSettings
{
    /// <summary>
    /// The person's settings, kept as one JSON file in the data folder.
    /// </summary>
    public class UserSettings
    {
        /// <summary>
        /// Wraps one display-style formula in a 12-point article with amsmath and amssymb loaded,
        /// and uses \pagestyle{empty} so that no page number is printed.
        /// </summary>
        public const string DefaultLatexEquationTemplate =
            "\\documentclass[12pt]{article}\n\\usepackage{amsmath}\n\\usepackage{amssymb}\n\\pagestyle{empty}\n\\begin{document}\n$\\displaystyle {0}$\n\\end{document}\n";

        public bool EulaAgreed { get; set; }
        public bool ShowQuickstart { get; set; } = true;

        public bool AutoUpdatesEnabled { get; set; } = true;
        /// <summary>
        /// With the defaults, DaysBetweenAutoUpdateCheck is 7. Setting AutoUpdatesEnabled to false
        /// makes it 0, whatever this property holds.
        /// </summary>
        public int UpdateCheckIntervalDays { get; set; } = 7;

        /// <summary>Days between automatic update checks; 0 when they are off.</summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public int DaysBetweenAutoUpdateCheck => AutoUpdatesEnabled ? UpdateCheckIntervalDays : 0;
        public string LastUpdateCheck { get; set; } = "";
        public string SkipUpdateVersion { get; set; } = "";

        public bool UseCustomLatexInstallation { get; set; }
        public string CustomLatexInstallationDir { get; set; } = "";
        public string LatexEquationTemplate { get; set; } = DefaultLatexEquationTemplate;

        public int DefaultStrokeWidth { get; set; } = 2;
        public SKColor DefaultStrokeColor { get; set; } = SKColors.Black;
        public SKColor DefaultFillColor { get; set; } = SKColors.Transparent;

        public bool AllowLuaFileInput { get; set; }
        public string LuaFileInputDirectory { get; set; } = "";

        public string WebApiBaseUrl { get; set; } = "http://127.0.0.1:5080/";
    }
}
