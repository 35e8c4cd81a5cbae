using AppKit;
using SkiaSharp;
using Foundation;
using CoreGraphics;
using ObjCRuntime;
using VectorEditor.Core.Service;
using VectorEditor.Core.ViewModels;

namespace VectorEditor.Mac.PlatformServices
{
    /// <summary>
    /// Implementation of clipboard backed by the system pasteboard, which also keeps
    /// prefab drag data in memory.
    /// </summary>
    public class SystemClipboard : ISystemClipboard
    {

        /// <summary>
        /// Held only in this instance's memory and never written to the system pasteboard, so other
        /// applications cannot see it.
        /// </summary>
        private PrefabViewModel copiedPrefab = null;

        public bool IsEmpty
        {
            get
            {
                // Counts pasteboard items of any type, so content that is neither text nor an
                // image still makes the clipboard non-empty.
                return (NSPasteboard.GeneralPasteboard.PasteboardItems.Length == 0);
            }
        }

        /// <summary>
        /// Built once and reused by every read and availability check, which asks the pasteboard
        /// for objects of exactly these classes.
        /// </summary>
        private static readonly Class[] NSStringClassArray = new Class[] { new Class("NSString") };
        private static readonly Class[] NSImageClassArray = new Class[] { new Class("NSImage") };

        /// <summary>
        /// Clear clipboard contents
        /// </summary>
        public void Clear() => NSPasteboard.GeneralPasteboard.ClearContents();

        /// <summary>
        /// Returns true if the clipboard contains a bitmap image.
        /// </summary>
        /// <returns></returns>
        public bool ContainsBitmap()
        {
            // Checks only whether an image can be read; it does not decode the data.
            return NSPasteboard.GeneralPasteboard.CanReadObjectForClasses(NSImageClassArray, null);
        }

        /// <summary>
        /// Returns true if the clipboard contains data in the specified format.
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        public bool ContainsData(ClipboardDataFormat format)
        {
            // Formats other than Bitmap and Text always report false.
            switch (format)
            {
                case ClipboardDataFormat.Bitmap:
                    return ContainsBitmap();
                case ClipboardDataFormat.Text:
                    return ContainsText();
                default:
                    // GetData and SetData cover the same two formats, so an unknown format also
                    // reads as null and writes nothing.
                    return false;
            }
        }

        /// <summary>
        /// Returns true is the clipboard contains text data.
        /// </summary>
        /// <returns></returns>
        public bool ContainsText()
        {
            return NSPasteboard.GeneralPasteboard.CanReadObjectForClasses(NSStringClassArray, null);
        }

        /// <summary>
        /// Returns the current clipboard contents as an SKBitmap image.  Returns null if
        /// anything fails.
        /// </summary>
        /// <returns></returns>
        public SKBitmap GetBitmap()
        {
            try
            {
                // The availability check comes first so an empty or text-only pasteboard returns
                // null without attempting a read.
                if (NSPasteboard.GeneralPasteboard.CanReadObjectForClasses(NSImageClassArray, null))
                {
                    var objects = NSPasteboard.GeneralPasteboard.ReadObjectsForClasses(NSImageClassArray, null);
                    if (objects != null && objects.Length > 0)
                    {
                        // When several images are present, only the first one is converted.
                        return Conversions.NSImageToSKBitmap((NSImage)objects[0]);
                    }
                }
            }
            catch
            {
                // Any failure in reading or conversion is swallowed and reported as null, matching
                // a pasteboard with no image.
                return null;
            }
            return null;
        }

        /// <summary>
        /// Returns clipboard data in the given format.  Returns null if clipboard is
        /// empty or if data could not be converted to the given format.
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        public object GetData(ClipboardDataFormat format)
        {
            switch (format)
            {
                case ClipboardDataFormat.Bitmap:
                    return GetBitmap();
                case ClipboardDataFormat.Text:
                    return GetText();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns current clipboard contents as a text string. Returns null if anything
        /// fails.
        /// </summary>
        /// <returns></returns>
        public string GetText()
        {
            // Unlike GetBitmap there is no try/catch here, so exceptions from the pasteboard reach
            // the caller.
            if (NSPasteboard.GeneralPasteboard.CanReadObjectForClasses(NSStringClassArray, null))
            {
                var objects = NSPasteboard.GeneralPasteboard.ReadObjectsForClasses(NSStringClassArray, null);
                if (objects != null && objects.Length > 0)
                {
                    return (string)(NSString)objects[0];
                }
            }
            return null;
        }

        /// <summary>
        /// Put bitmap data on the clipboard.
        /// </summary>
        /// <param name="bmp"></param>
        public void SetBitmap(SKBitmap bmp)
        {
            var cgImage = Conversions.SKBitmapToCGImage(bmp);
            var size = new CGSize(cgImage.Width, cgImage.Height);

            NSImage image = new NSImage(cgImage, size);
            // WriteObjects adds to the current contents, so they are cleared first.
            NSPasteboard.GeneralPasteboard.ClearContents();
            NSPasteboard.GeneralPasteboard.WriteObjects(new NSImage[] { image });
        }

        /// <summary>
        /// Replace clipboard contents with given string.
        /// </summary>
        /// <param name="text"></param>
        public void SetText(string text)
        {
            NSPasteboard.GeneralPasteboard.ClearContents();
            NSPasteboard.GeneralPasteboard.WriteObjects(new NSString[] { new NSString(text) });
        }

        /// <summary>
        /// Replace clipboard contents with data in the given format.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="data"></param>
        public void SetData(ClipboardDataFormat format, object data)
        {
            switch (format)
            {
                case ClipboardDataFormat.Bitmap:
                    // The cast throws InvalidCastException if data is not an SKBitmap.
                    SetBitmap((SKBitmap)data);
                    break;
                case ClipboardDataFormat.Text:
                    // A non-string value throws InvalidCastException here, while null passes the
                    // cast.
                    SetText((string)data);
                    break;
            }
        }

        public void SetPrefabDragData(PrefabViewModel pfb)
        {
            this.copiedPrefab = pfb;
        }

        public PrefabViewModel GetPrefabDragData()
        {
            return this.copiedPrefab;
        }
    }
}
