/*
 * Exposes the editor's user settings to the preferences window as bindable properties that read
 * and write the shared GlobalServices.Settings object directly, so there is no working copy to
 * apply or discard. Setters normalise what they store: null strings become empty and the two
 * numeric settings are clamped. The folder commands ask through the global dialog opener and store
 * a folder only when one was chosen and, for LaTeX, when it passes the installation check.
 * ResetToDefaults pushes a fresh settings object's values through the same setters.
 */
using SkiaSharp;
using VectorEditor.Core.Service;
using VectorEditor.Core.Services.UserSettings;

namespace VectorEditor.Core.ViewModels
{
    /// <summary>
    /// The preferences window: it edits the settings directly. Every setter raises
    /// PropertyChanged, also when the value does not change.
    /// </summary>
    public class PreferencesWindowViewModel : ObservableObject
    {
        /// <summary>
        /// Read on every access, so all instances of this view model see and change the same
        /// settings object.
        /// </summary>
        private static UserSettings Settings => GlobalServices.Settings;

        public bool UseCustomLatexInstallation
        {
            get => Settings.UseCustomLatexInstallation;
            set
            {
                Settings.UseCustomLatexInstallation = value;
                RaisePropertyChanged();
            }
        }

        public string CustomLatexInstallationDir
        {
            get => Settings.CustomLatexInstallationDir;
            set
            {
                Settings.CustomLatexInstallationDir = value ?? "";
                RaisePropertyChanged();
            }
        }

        public string LatexEquationTemplate
        {
            get => Settings.LatexEquationTemplate;
            set
            {
                Settings.LatexEquationTemplate = value ?? "";
                RaisePropertyChanged();
            }
        }

        public int DefaultStrokeWidth
        {
            get => Settings.DefaultStrokeWidth;
            set
            {
                // Negative widths are stored as 0; for example −3 becomes 0.
                Settings.DefaultStrokeWidth = System.Math.Max(0, value);
                RaisePropertyChanged();
            }
        }

        public SKColor DefaultStrokeColor
        {
            get => Settings.DefaultStrokeColor;
            set
            {
                Settings.DefaultStrokeColor = value;
                RaisePropertyChanged();
            }
        }

        public SKColor DefaultFillColor
        {
            get => Settings.DefaultFillColor;
            set
            {
                Settings.DefaultFillColor = value;
                RaisePropertyChanged();
            }
        }

        public bool AllowLuaFileInput
        {
            get => Settings.AllowLuaFileInput;
            set
            {
                Settings.AllowLuaFileInput = value;
                RaisePropertyChanged();
            }
        }

        public string LuaFileInputDirectory
        {
            get => Settings.LuaFileInputDirectory;
            set
            {
                Settings.LuaFileInputDirectory = value ?? "";
                RaisePropertyChanged();
            }
        }

        public bool AutoUpdatesEnabled
        {
            get => Settings.AutoUpdatesEnabled;
            set
            {
                Settings.AutoUpdatesEnabled = value;
                RaisePropertyChanged();
            }
        }

        public int DaysBetweenAutoUpdateCheck
        {
            get => Settings.UpdateCheckIntervalDays;
            set
            {
                // An interval below one day is stored as 1, so 0 and −5 both become 1.
                Settings.UpdateCheckIntervalDays = System.Math.Max(1, value);
                RaisePropertyChanged();
            }
        }

        /// <summary>Asks for the folder of a TeX installation; one without LaTeX is refused.</summary>
        public void ChooseCustomLatexDir()
        {
            // The dialog opens at the current directory; a null or empty result means it was
            // cancelled, and the stored directory stays as it is.
            var folder = GlobalServices.DialogOpener.ShowChooseDirectoryDialog(CustomLatexInstallationDir, "");
            if (string.IsNullOrEmpty(folder))
            {
                return;
            }
            // A folder that fails the check brings up an error dialog and is not stored. A folder
            // that passes is set through the property so the window is notified, and the
            // custom-installation switch is left as it is.
            if (!GlobalServices.LatexExeRunner.CheckTexInstallationDir(folder))
            {
                GlobalServices.DialogOpener.ShowErrorDialog("The folder holds no LaTeX installation (bin/x86_64-darwin/latex).");
                return;
            }
            CustomLatexInstallationDir = folder;
        }

        public void ResetLatexTemplate()
        {
            // Goes through the setter, so the window is told of the change.
            LatexEquationTemplate = UserSettings.DefaultLatexEquationTemplate;
        }

        public void ChoosePluginInputDir()
        {
            var folder = GlobalServices.DialogOpener.ShowChooseDirectoryDialog(LuaFileInputDirectory, "");
            if (!string.IsNullOrEmpty(folder))
            {
                LuaFileInputDirectory = folder;
            }
        }

        /// <summary>Every preference back to its default.</summary>
        public void ResetToDefaults()
        {
            // A new settings object supplies the default values. Each value is assigned through
            // this view model's setters, so every property raises its notification and passes the
            // same clamping as user input.
            var d = new UserSettings();
            UseCustomLatexInstallation = d.UseCustomLatexInstallation;
            CustomLatexInstallationDir = d.CustomLatexInstallationDir;
            LatexEquationTemplate = d.LatexEquationTemplate;
            DefaultStrokeWidth = d.DefaultStrokeWidth;
            DefaultStrokeColor = d.DefaultStrokeColor;
            DefaultFillColor = d.DefaultFillColor;
            AllowLuaFileInput = d.AllowLuaFileInput;
            LuaFileInputDirectory = d.LuaFileInputDirectory;
            AutoUpdatesEnabled = d.AutoUpdatesEnabled;
            DaysBetweenAutoUpdateCheck = d.UpdateCheckIntervalDays;
        }
    }
}
