/*
 * Shows the application's modal file panels and alerts and returns the user's choice as a plain
 * value. File panels return the first chosen path, or an empty string when the user does not
 * confirm. Windows-style filter strings are first turned into the extension list that the panels
 * accept, with the selected filter's extension placed first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AppKit;
using Foundation;
using VectorEditor.Core.Service;

namespace VectorEditor.Mac.PlatformServices
{
    public partial class DialogOpener : IDialogOpener
    {
        public string ShowImportDialog(string initialDirectory, string fileName, string filter, int filterIndex, string title)
        { 
            var filetypes = FilterStringToFiletypes(filter, filterIndex);

            var panel = NSOpenPanel.OpenPanel;
            panel.CanChooseFiles = true;
            panel.CanChooseDirectories = false;
            panel.AllowedFileTypes = filetypes;
            panel.Title = title;
            panel.DefaultButtonCell.Title = "Import";

            var input = panel.RunModal();
            // A modal response of 1 is the OK response. Cancelling yields an empty string rather
            // than null.
            if (input == 1)
            {
                // Multiple selection is not enabled here, so the first URL is the chosen file.
                return panel.Urls[0].Path;
            }
            return "";
        }

        public string ShowOpenDialog(string initialDirectory, string fileName, string filter, int filterIndex)
        {
            var filetypes = FilterStringToFiletypes(filter, filterIndex);

            var panel = NSOpenPanel.OpenPanel;
            panel.CanChooseFiles = true;
            panel.CanChooseDirectories = false;
            panel.AllowedFileTypes = filetypes;

            var input = panel.RunModal();
            if (input == 1)
            {
                return panel.Urls[0].Path;
            }
            return "";
        }

        public string ShowSaveDialog(string initialDirectory, string fileName, string filter, int filterIndex)
        {
            var filetypes = FilterStringToFiletypes(filter, filterIndex);

            var panel = NSSavePanel.SavePanel;
            panel.AllowedFileTypes = filetypes;
            panel.ExtensionHidden = false;
            panel.NameFieldStringValue = fileName;

            if (!String.IsNullOrEmpty(initialDirectory))
            {
                // The true argument builds a file URL that is flagged as a directory.
                panel.DirectoryUrl = new NSUrl(initialDirectory, true);
            }
            var input = panel.RunModal();
            if (input == 1)
            {
                return panel.Url.Path;
            }
            return "";
        }

        public void ShowErrorDialog(string message)
        {
            var alert = new NSAlert()
            {
                AlertStyle = NSAlertStyle.Critical,
                MessageText = "Error",
                InformativeText = message
            };
            alert.RunModal();
        }

        public void ShowWarningDialog(string message)
        {
            var alert = new NSAlert()
            {
                AlertStyle = NSAlertStyle.Warning,
                MessageText = "Warning",
                InformativeText = message
            };
            alert.RunModal();
        }

        public bool ShowYesNoDialog(string title, string message)
        {
            var alert = new NSAlert()
            {
                AlertStyle = NSAlertStyle.Informational,
                MessageText = title,
                InformativeText = message,
            };

            alert.AddButton("Yes");
            alert.AddButton("No");

            var result = alert.RunModal();
            // The first added button, Yes, returns 1000 (the first-button response), so any other
            // response, including No, gives false.
            return result == 1000;
        }


        /// <summary>
        /// Example: filter "Drawing|*.vec|PNG|*.png" with filterIndex 2 splits into four parts. The
        /// loop adds "vec", then inserts "png" at the front, giving ["png","vec"]. filterIndex is
        /// compared with the position of a description in the split, so only even values can select
        /// a filter.
        /// </summary>
        private static string[] FilterStringToFiletypes(string filter, int filterIndex)
        {
            var splits = filter.Split(new char[] { '|' });
            List<string> filetypes = new List<string>();

            for (int i = 1; i < splits.Length; i += 2)
            {
                // Substring(1) removes the leading dot, so each pattern must carry an extension. A
                // pattern without one yields an empty string, and this call then throws.
                var ext = Path.GetExtension(splits[i]).Substring(1);
                if (filterIndex == i - 1)
                {
                    filetypes.Insert(0, ext);
                }
                else
                {
                    filetypes.Add(ext);
                }
            }

            return filetypes.ToArray();
        }

        public string ShowChooseDirectoryDialog(string initialDirectory, string fileName)
        {
            var panel = NSOpenPanel.OpenPanel;
            panel.CanChooseFiles = false;
            panel.CanChooseDirectories = true;
            panel.CanCreateDirectories = true;
            panel.Prompt = "Select";

            var input = panel.RunModal();
            if (input == 1)
            {
                return panel.Urls[0].Path;
            }
            return "";
        }
    }
}
