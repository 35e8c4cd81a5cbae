/*
 * Declares what the core needs from the host platform: dialogs, file access, fonts, LaTeX and
 * dvisvgm runs, plugin window controls, clipboard text and cryptography, along with the enums
 * those calls take. Dialogs that can be cancelled answer through callbacks, while the directory
 * chooser returns its path directly. AbstractDialogOpener.GetSaveResultFromFileName turns a chosen
 * file name into the same (name, format) pair that a save callback receives. TranslationServer and
 * PlatformHelper are small static helpers that sit beside these contracts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SkiaSharp;
using VectorEditor.Core.Scripting.UI;
using VectorEditor.Core.ViewModels;

namespace VectorEditor.Core.Service
{
    /// <summary>
    /// GetSaveResultFromFileName picks EVBEVEL for a ".vex" extension; each of the other members
    /// follows its own file extension.
    /// </summary>
    public enum EvbevelFileFormat
    {
        EVBEVEL,
        SVG,
        PDF,
        PNG,
        JPG
    }

    /// <summary>
    /// This FileMode is declared in this namespace, so here it takes precedence over
    /// System.IO.FileMode despite the using System.IO above. A file that imports both namespaces
    /// must qualify the name, and FileAttributes below clashes with System.IO.FileAttributes in the
    /// same way.
    /// </summary>
    public enum FileMode
    {
        Create,
        Open
    }

    public enum FileAttributes
    {
        Hidden
    }

    public enum ClipboardDataFormat
    {
        Text,
        Bitmap
    }

    /// <summary>
    /// Dialogs the platform shows for the Core. Paths come back empty (or the callback gets null)
    /// when the person cancels.
    /// </summary>
    public interface IDialogOpener
    {
        void ShowErrorDialog(string message);
        void ShowWarningDialog(string message);
        /// <summary>
        /// Returns the chosen path directly, unlike the file picker and the save dialog, which
        /// answer through their callbacks.
        /// </summary>
        string ShowChooseDirectoryDialog(string initialDirectory, string fileName);
        void ShowFilePickerForImport(string title, string prompt, Action<string> callback);
        /// <summary>
        /// The callback gets null on cancel; otherwise it gets a file name with the format to
        /// write, the same shape that GetSaveResultFromFileName returns.
        /// </summary>
        void ShowSaveDialog(string title, string prompt, string suggestedFileName, Action<(string saveFilename, EvbevelFileFormat format)?> callback);
        void ShowMissingFontsWarning(List<string> familyNames, Action<bool> callback);
    }

    public interface IFileOperator
    {
        void CreateDirectory(string dirPath);
        Stream CreateFileWriteStream(string path, FileMode mode);
        void Delete(string path);
        void RecursiveCopy(string sourcePath, string destPath);
        bool TryRecursiveChmod(string path, uint requiredPermissions, out Exception e);
    }

    public interface IFontManager
    {
        SKTypeface DefaultTypeface { get; }
        IEnumerable<string> FontFaces { get; }
    }

    public interface ILatexExeRunner
    {
        string DvisvgmCacheDir { get; }
        string RunLatexExe(string arguments, params string[] deleteFiles);
        string RunDvisvgm(string arguments, params string[] deleteFiles);
        string WriteToTmpFile(string contents);
        bool CheckTexInstallationDir(string path);
    }

    /// <summary>
    /// The plugin window's controls, built by the platform. Each window argument is the object the
    /// front end handed to DrawingViewModel.StartPlugin.
    /// </summary>
    public interface ILuaInterfaceUI
    {
        T GetNativeObjectProperty<T>(UIElement elt, object nativeObj, string propName);
        void SetNativeObjectProperty<T>(UIElement elt, object nativeObj, string propName, T value);
        void WindowShow(object window);
        /// <summary>
        /// The default height of -1 matches PluginUIGridLayout, whose rows with a negative height
        /// take the height of their tallest child.
        /// </summary>
        int WindowAddRow(object window, int height = -1);
        object WindowAddLabel(object window, string text, int rowIdx, int colIdx, int colSpan);
        object WindowAddTextBox(object window, int rowIdx, int colIdx, int colSpan);
        object WindowAddCheckBox(object window, string label, Checkbox luaCheckbox, int rowIdx, int colIdx, int colSpan);
        object WindowAddButton(object window, string label, Button luaButton, int rowIdx, int colIdx, int colSpan);
        object WindowAddSwatch(object window, Swatch luaCtrl, int rowIdx, int colIdx, int colSpan);
        object WindowAddRadioGroup(object window, bool vertical, int rowIdx, int colIdx, int colSpan);
        object WindowAddSlider(object window, Slider luaCtrl, float min, float max, float step, int rowIdx, int colIdx, int colSpan);
        object RadioGroupAddOption(object nativeObj, RadioGroup parent, int id, string label);
        void RadioGroupSelectOption(object nativeObj, RadioGroup parent, int id);
        void ShowDialog(PluginDialogViewModel pluginDialog, Action<object> onClose);
        void CallRenderActiveDrawingCallback();
    }

    public interface ISystemClipboard
    {
        bool ContainsText();
        string GetText();
    }

    /// <summary>
    /// Hashing, signing and encryption done by the platform; keys are RSA key XML.
    /// </summary>
    public abstract class Crypto
    {
        public abstract byte[] HashSha256(byte[] data);
        public abstract byte[] HashSha256(string data);
        public abstract byte[] SignData(byte[] data, string keyXml);
        public abstract bool VerifySignature(byte[] data, byte[] signature, string keyXml);
        public abstract byte[] Encrypt(byte[] data, string keyXml);
        public abstract byte[] Decrypt(byte[] data, string keyXml);
    }

    public abstract class AbstractDialogOpener
    {
        /// <summary>
        /// The extension picks the format; null when it is none of svg, pdf, png or jpg.
        /// </summary>
        public static (string saveFilename, EvbevelFileFormat format)? GetSaveResultFromFileName(string fileName)
        {
            // Null or empty names give null, the same result as a cancelled dialog.
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }

            // Path.GetExtension keeps the leading dot and gives "" for a name without an
            // extension, which falls to default. Lower-casing makes "Plan.SVG" an SVG. Besides the
            // four formats in the summary, ".jpeg" also gives JPG and ".vex" gives EVBEVEL.
            switch (Path.GetExtension(fileName).ToLowerInvariant())
            {
                case ".svg":
                    return (fileName, EvbevelFileFormat.SVG);
                case ".pdf":
                    return (fileName, EvbevelFileFormat.PDF);
                case ".png":
                    return (fileName, EvbevelFileFormat.PNG);
                case ".jpg":
                case ".jpeg":
                    return (fileName, EvbevelFileFormat.JPG);
                case ".vex":
                    return (fileName, EvbevelFileFormat.EVBEVEL);
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// User-interface text. The program ships in English only, so a text is its own translation.
    /// </summary>
    public static class TranslationServer
    {
        public static string Translate(string text)
        {
            return text;
        }
    }

    public static class PlatformHelper
    {
        /// <summary>
        /// True when the operating system is at least the given version.
        /// </summary>
        public static bool IsMinimumOSVersion(int major, int minor)
        {
            // Compares the major numbers first and looks at the minor numbers only when the majors
            // are equal. On 10.15, (10, 14) and (9, 20) are true, while (10, 16) and (11, 0) are
            // false.
            var v = Environment.OSVersion.Version;
            return v.Major > major || (v.Major == major && v.Minor >= minor);
        }
    }
}
