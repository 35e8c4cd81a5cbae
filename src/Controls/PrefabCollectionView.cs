/*
 * Collection view that accepts files dragged in from outside, outlines itself while a drag hovers
 * over it, and passes the dropped file paths to its delegate for import. A drag entering the view
 * sets a flag that both redraws the view and decides what the later drag updates report. Exiting
 * or dropping clears the flag. The drop reads the filenames from the pasteboard and hands them to
 * the delegate as plain strings.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using VectorEditor.Mac.ViewControllers;

namespace VectorEditor.Mac.Controls
{
    [Register("PrefabCollectionView")]
    public class PrefabCollectionView : NSCollectionView
    {
        static readonly Class[] FilenameClassArray = new Class[] { new Class("NSString") };
        static readonly Class[] NSImageClassArray = new Class[] { new Class("NSImage") };


        private bool isReceivingDrop;
        /// <summary>
        /// Each write marks the view dirty, so DrawRect adds or removes the highlight border on the
        /// next pass.
        /// </summary>
        private bool IsReceivingDrop
        {
            get { return isReceivingDrop; }
            set
            {
                isReceivingDrop = value;
                NeedsDisplay = true;
            }
        }

        /// <summary>
        /// Reads cast the base delegate, so a delegate of another type set through the base
        /// property makes this getter throw InvalidCastException.
        /// </summary>
        public new PrefabCategoryCollectionViewDelegate Delegate
        {
            get { return (PrefabCategoryCollectionViewDelegate)base.Delegate; }
            set { base.Delegate = value; }
        }

        public PrefabCollectionView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        private void Initialize()
        {
            // Only filename pasteboard data is registered, so drags that carry only other types
            // never reach the overrides below.
            RegisterForDraggedTypes(new string[] { NSPasteboard.NSFilenamesType });

            // Dragging out of the view allows every operation, for destinations both inside and
            // outside this application.
            SetDraggingSource(NSDragOperation.Every, true);
            SetDraggingSource(NSDragOperation.Every, false);
        }

        public override NSDragOperation DraggingEntered(NSDraggingInfo sender)
        {
            IsReceivingDrop = true;

            return NSDragOperation.Copy;
        }

        public override NSDragOperation DraggingUpdated(NSDraggingInfo sender)
        {
            // Copy is offered only while the highlight flag set in DraggingEntered is still on.
            if (!IsReceivingDrop)
                return NSDragOperation.None;
            else
                return NSDragOperation.Copy;
        }

        public override void DraggingExited(NSDraggingInfo sender)
        {
            IsReceivingDrop = false;
        }
        public override bool PrepareForDragOperation(NSDraggingInfo sender)
        {
            return true;
        }

        /// <summary>
        /// Each NSString path is copied into a plain string array, and true is returned only when
        /// at least one filename was present. The drop ends the highlight, since no exit follows it.
        /// </summary>
        public override bool PerformDragOperation(NSDraggingInfo sender)
        {
            IsReceivingDrop = false;
            if (sender.DraggingPasteboard.GetPropertyListForType(NSPasteboard.NSFilenamesType) is NSArray filenames)
            {
                if (filenames.Count > 0)
                {
                    string[] strings = new string[filenames.Count];
                    for (nuint i = 0; i < filenames.Count; i++)
                    {
                        strings[i] = filenames.GetItem<NSString>(i);
                    }
                    // With no delegate attached the filenames are dropped silently, yet the drop
                    // still reports success.
                    Delegate?.TryImportNewPrefabsFromFiles(strings);
                    return true;
                }
            }
            return false;
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            base.DrawRect(dirtyRect);
            if (isReceivingDrop)
            {
                // The highlight border is stroked on top of the base drawing, in the system's
                // selected-control color.
                NSColor.SelectedControl.Set();

                // The shared default line width for NSBezierPath is restored afterwards, so other
                // drawing code does not pick it up.
                var defaultLineWidth = NSBezierPath.DefaultLineWidth;
                NSBezierPath.DefaultLineWidth = 5;
                NSBezierPath.StrokeRect(Bounds);
                NSBezierPath.DefaultLineWidth = defaultLineWidth;
            }
        }
    }
}
