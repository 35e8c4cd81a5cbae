/*
 * Opens native file and folder panels and modal yes/no alerts for the shared editor code,
 * reporting each result through the callback once the dialog is closed. Every panel method goes
 * through RunNativeDialog, passing one setup delegate for macOS before 12.0 and one for later
 * versions. Each of these delegates sets a panel property by name. Every alert method treats the
 * first button, Yes, as confirmation.
 */
using System;
using System.Collections.Generic;
using Foundation;
using AppKit;
using VectorEditor.Core.Service;
using CoreGraphics;
using UniformTypeIdentifiers;

namespace VectorEditor.Mac.PlatformServices
{
    /// <summary>
    /// Wraps NSOpenPanel for opening and folder picking and NSSavePanel for saving, plus modal
    /// NSAlert warnings. Every method blocks until the user answers.
    /// </summary>
    public partial class DialogOpener : IDialogOpener
    {
        /// <summary>
        /// Only SVG files can be chosen; on cancel the callback receives null.
        /// </summary>
        public void ShowFilePickerForImport(string title, string prompt, Action<string> callback)
        {
            (string openFilename, bool _) = RunNativeDialog((dialog) => dialog.GetType().GetProperty("AllowedFileTypes").SetValue(dialog, new string[] { "svg" }), (dialog) => dialog.GetType().GetProperty("AllowedContentTypes").SetValue(dialog, new UTType[] { UTTypes.Svg }), title, prompt);
            callback(openFilename);
        }

        /// <summary>
        /// Restricted to the vex document type; on cancel the callback receives null.
        /// </summary>
        public void ShowFilePickerForOpen(string title, string prompt, Action<string> callback)
        {
            (string openFilename, bool _) = RunNativeDialog((dialog) => dialog.GetType().GetProperty("AllowedFileTypes").SetValue(dialog, new string[] { "vex" }), (dialog) => dialog.GetType().GetProperty("AllowedContentTypes").SetValue(dialog, new UTType[] { UTTypes.EvbevelArtworkType }), title, prompt);
            callback(openFilename);
        }

        /// <summary>
        /// The filter allows SVG, PDF, PNG and JPEG. A cancel calls back with null; otherwise
        /// AbstractDialogOpener derives the path and format from the chosen file name.
        /// </summary>
        public void ShowSaveDialog(string title, string prompt, string suggestedFileName, Action<(string saveFilename, EvbevelFileFormat format)?> callback)
        {
            // List of wished extensions.
            string[] allowedExtensions = new string[] { EvbevelFileFormat.SVG.ToString().ToLowerInvariant(), EvbevelFileFormat.PDF.ToString().ToLowerInvariant(), EvbevelFileFormat.PNG.ToString().ToLowerInvariant(), "jpg" };
            // The same four formats as UTTypes, for macOS 12 and later.
            List<UTType> allowedContentTypes = new List<UTType> { UTTypes.Svg, UTTypes.Pdf, UTTypes.Png, UTTypes.Jpeg };

            (string saveFilename, bool _) = RunNativeDialog((dialog) =>
            {
                dialog.GetType().GetProperty("AllowedFileTypes").SetValue(dialog, allowedExtensions);
            }, (dialog) => dialog.GetType().GetProperty("AllowedContentTypes").SetValue(dialog, allowedContentTypes.ToArray()), title, prompt, initialFileName: suggestedFileName, save: true);

            if (string.IsNullOrEmpty(saveFilename))
            {
                callback(null);
                return;
            }

            callback(AbstractDialogOpener.GetSaveResultFromFileName(saveFilename));
        }

        /// <summary>
        /// Both delegates enable directory choosing, so the setup is the same on every OS version;
        /// the open panel's default still lets files be chosen as well.
        /// </summary>
        public void ShowFolderPicker(string title, string prompt, Action<string> callback)
        {
            (string openFilename, _) = RunNativeDialog((dialog) => dialog.GetType().GetProperty("CanChooseDirectories").SetValue(dialog, true), (dialog) => dialog.GetType().GetProperty("CanChooseDirectories").SetValue(dialog, true), title, prompt);
            callback(openFilename);
        }

        public void ShowMissingFontsWarning(List<string> familyNames, Action<bool> callback)
        {
            NSAlert alert = new NSAlert();

            alert.MessageText = string.Format(TranslationServer.Translate("Missing fonts ({0})"), string.Join(", ", familyNames));
            alert.InformativeText = TranslationServer.Translate("Text objects with fonts not present on your system stored in chosen file can show incorrectly. Do you want to continue saving?");
            alert.AccessoryView = new NSView(new CGRect(0, 0, 0, 0));

            alert.AddButton(TranslationServer.Translate("Yes"));
            alert.AddButton(TranslationServer.Translate("No"));
            alert.Window.Title = TranslationServer.Translate("Warning");

            nint result = alert.RunModal();

            // 1000 is the response of the first added button, Yes. No, or any other way of
            // closing, gives a different code, so the callback receives false.
            callback(result == 1000);
        }

        public void ShowMissingObjectsSvgWarning(string fileType, Action<bool> callback)
        {
            NSAlert alert = new NSAlert();

            alert.MessageText = string.Format(TranslationServer.Translate("Warning - {0}"), fileType);
            alert.InformativeText = string.Format(TranslationServer.Translate("Text objects are not supported in {0} and will not be saved in this format correctly. Do you still want to continue?"), fileType);
            alert.AccessoryView = new NSView(new CGRect(0, 0, 0, 0));

            alert.AddButton(TranslationServer.Translate("Yes"));
            alert.AddButton(TranslationServer.Translate("No"));
            alert.Window.Title = TranslationServer.Translate("Warning");

            nint result = alert.RunModal();

            // As in the font warning, only Yes, the first button, passes true.
            callback(result == 1000);
        }

        public void ShowMissingImagesWarning(List<string> imagePaths, Action<bool> callback)
        {
            NSAlert alert = new NSAlert();

            // Only the fixed text is looked up as a key; the paths follow it untranslated.
            alert.MessageText = TranslationServer.Translate("Missing linked images at paths:\n") + string.Join("\n", imagePaths);
            alert.InformativeText = TranslationServer.Translate("These paths could have been moved or deleted from their original location, causing this error. Continue closing document?");
            alert.AddButton(TranslationServer.Translate("Yes"));
            alert.AddButton(TranslationServer.Translate("No"));
            alert.Window.Title = TranslationServer.Translate("Warning");

            nint result = alert.RunModal();

            // Yes, the first button, gives true and lets the close continue.
            callback(result == 1000);
        }

        /// <summary>
        /// Both option delegates set properties through reflection, so only the one suited to the
        /// OS version has to exist at runtime. Macs older than 12.0 get the extension list, newer
        /// ones UTTypes. A save shows a save panel, anything else an open panel.
        /// </summary>
        private (string saveFilename, bool confirmed) RunNativeDialog(Action<NSSavePanel> optionsBeforeOS12, Action<NSSavePanel> optionsFromOS12, string title, string prompt, string initialDir = null, string initialFileName = null, bool save = false)
        {
            // NSOpenPanel derives from NSSavePanel, so either panel fits this variable and both
            // option delegates.
            NSSavePanel dialog = save ? NSSavePanel.SavePanel : NSOpenPanel.OpenPanel;

            dialog.Title = title;
            dialog.Message = prompt;

            if (!PlatformHelper.IsMinimumOSVersion(12, 0))
            {
                optionsBeforeOS12(dialog);
            }
            else
            {
                optionsFromOS12(dialog);
            }

            dialog.ShowsTagField = false;
            if (initialDir != null)
            {
                dialog.DirectoryUrl = new NSUrl(initialDir, true);
            }

            if (initialFileName != null)
            {
                // Prefills the name field, for example with the suggested name passed by
                // ShowSaveDialog.
                dialog.NameFieldStringValue = initialFileName;
            }

            nint result = dialog.RunModal();

            // The panel's OK response is 1. The panel's URL can hold a path after a cancel too,
            // so the path is null unless the user confirmed.
            bool confirmed = result == 1;

            string saveFilename = confirmed ? dialog.Url?.Path : null;

            return (saveFilename, confirmed);
        }
    }
}
