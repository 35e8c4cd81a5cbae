/*
 * Maps a file name's extension to a format and sends reading and writing either to the model's
 * JSON methods or to the SVG reader and writer.
 */
using System;
using System.IO;
using DrawingModel = VectorEditor.Core.Drawing.Drawing;

namespace VectorEditor.Core.Serialization
{
    public enum SupportedFileFormats
    {
        UNKNOWN,
        Evbevel,
        SVG
    }

    public static class SupportedFileFormatsHelpers
    {
        public const string EvbevelExtension = ".vex";
        public const string SvgExtension = ".svg";

        /// <summary>
        /// The match ignores case, so "Art.VEX" gives Evbevel. A null path, a name without an
        /// extension or any other extension gives UNKNOWN.
        /// </summary>
        public static SupportedFileFormats FormatFromFilePath(string path)
        {
            switch (Path.GetExtension(path ?? "").ToLowerInvariant())
            {
                case EvbevelExtension:
                    return SupportedFileFormats.Evbevel;
                case SvgExtension:
                    return SupportedFileFormats.SVG;
                default:
                    return SupportedFileFormats.UNKNOWN;
            }
        }
    }

    /// <summary>
    /// Drawings to and from text: the native format (JSON) and SVG.
    /// </summary>
    public static class DrawingSerializer
    {
        public static DrawingModel Read(string text, SupportedFileFormats format)
        {
            switch (format)
            {
                case SupportedFileFormats.Evbevel:
                    return DrawingModel.FromJson(text);
                case SupportedFileFormats.SVG:
                    return SvgReader.Read(text);
                default:
                    // UNKNOWN throws here and in Write, so callers must check the format first if
                    // they want to avoid the exception.
                    throw new NotSupportedException("Unknown file format.");
            }
        }

        public static string Write(DrawingModel drawing, SupportedFileFormats format)
        {
            switch (format)
            {
                case SupportedFileFormats.Evbevel:
                    return drawing.ToJson();
                case SupportedFileFormats.SVG:
                    return SvgWriter.Write(drawing);
                default:
                    throw new NotSupportedException("Unknown file format.");
            }
        }

        public static DrawingModel ReadFile(string path)
        {
            // Arguments are evaluated left to right, so the file is read before its extension is
            // checked. A missing file therefore fails with an I/O exception even for an unknown
            // extension, and a readable file with another extension is read and then rejected.
            return Read(File.ReadAllText(path), SupportedFileFormatsHelpers.FormatFromFilePath(path));
        }
    }
}
