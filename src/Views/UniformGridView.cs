/*
 * Lays out child views in a grid of rows through a PluginUIGridLayout helper. Each row is a plain
 * NSView added directly to this view, and children are placed in a row at a column index with a
 * span. PerformLayout asks the helper for rects that fit the current bounds and copies them into
 * the row and child frames; the view is flipped, so those rects measure Y from the top. Layout
 * reruns when the view joins a superview, when a child is added, when its own frame changes and
 * when suppression is lifted.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AppKit;
using Foundation;
using CoreAnimation;
using CoreGraphics;

using SkiaSharp;

using VectorEditor.Core.UI;
using VectorEditor.Core.Drawing;

namespace VectorEditor.Mac.Views {
    [Register("UniformGridView")]
    public class UniformGridView : NSView {

        /// <summary>
        /// Raised at the end of each completed PerformLayout, but not when layout is suppressed.
        /// </summary>
        public event Action LayoutDidChange;

        PluginUIGridLayout layoutHelper;
        /// <summary>
        /// Vertical-centre constraints for stack-view children, created when the child is added and
        /// activated during layout.
        /// </summary>
        Dictionary<NSStackView, NSLayoutConstraint> stackviewConstraints;

        bool suppressDoLayout;
        public bool SuppressDoLayout {
            get { return suppressDoLayout; }
            // Only a change from true to false runs the deferred layout; setting false when it is
            // already false does nothing.
            set {
                bool oldValue = suppressDoLayout;
                suppressDoLayout = value;

                if (oldValue == true && suppressDoLayout == false) {
                    PerformLayout();
                }
            }
        }

        public CGSize GridSize {
            get { return new CGSize(layoutHelper.GridSize.Width, layoutHelper.GridSize.Height); }
        }

        public override bool IsFlipped { get { return true; } }

        public UniformGridView(IntPtr handle) : base(handle) {
            Initialize();
        }

        [Export("initWithCoder:")]
        public UniformGridView(NSCoder coder) : base(coder) {
            Initialize();
        }

        ~UniformGridView() {
            // Stops the frame-change notifications registered in Initialize.
            NSNotificationCenter.DefaultCenter.RemoveObserver(this, NSView.FrameChangedNotification, this);
        }

        private void Initialize() {
            // The helper measures each child by its FittingSize.
            layoutHelper = new PluginUIGridLayout(oneChildView => SizeOfChild((NSView)oneChildView));
            stackviewConstraints = new Dictionary<NSStackView, NSLayoutConstraint>();
            suppressDoLayout = false;

            // Only frame changes of this view, the object passed here, call viewFrameDidChange:,
            // which relays out.
            PostsFrameChangedNotifications = true;
            NSNotificationCenter.DefaultCenter.AddObserver(this, new ObjCRuntime.Selector("viewFrameDidChange:"), NSView.FrameChangedNotification, this);
        }

        public override void ViewDidMoveToSuperview() {
            base.ViewDidMoveToSuperview();
            PerformLayout();
        }

        public void StopAutosizing() {
            layoutHelper.AutosizeWidth
                = layoutHelper.AutosizeHeight
                    = false;
        }

        public void StartAutosizing() {
            layoutHelper.AutosizeWidth
                = layoutHelper.AutosizeHeight
                    = true;
        }

        SKSize SizeOfChild(NSView view) {
            var s = view.FittingSize;
            return new SKSize((float)s.Width, (float)s.Height);
        }

        /// <summary>
        /// The height, -1 unless one is given, goes to the helper unchanged; the returned row index
        /// is what RowAddSubview expects.
        /// </summary>
        public int AddRow(float height = -1) {
            NSView rowView = new AppKit.NSView();
            int row = layoutHelper.AppendRow(rowView, height);
            AddSubview(rowView);
            return row;
        }

        public void RowAddSubview(int row, int colIdx, int colSpan, NSView view) {
            // The child is registered with the helper before it is added, so the layout below can
            // find its rect.
            layoutHelper.AddRowChild(view, row, colIdx, colSpan);

            // add subview to row
            var rowView = (NSView)layoutHelper.GetRowView(row);
            rowView.AddSubview(view);

            if (view is NSStackView) {
                var verticalCenter = NSLayoutConstraint.Create(view, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, rowView, NSLayoutAttribute.CenterY, 1f, 0f);
                // The constraint is only stored here; adding the same stack view twice throws,
                // because Dictionary.Add rejects a duplicate key.
                stackviewConstraints.Add(view as NSStackView, verticalCenter);
            }

            PerformLayout();
        }

        public void Clear() {
            // Helper rows, row views and stored constraints are all dropped, and no PerformLayout
            // runs, so LayoutDidChange is not raised.
            layoutHelper.ClearRows();
            foreach (var v in Subviews) {
                v.RemoveFromSuperviewWithoutNeedingDisplay();
            }

            stackviewConstraints.Clear();

            // required since this view is already laid out
            NeedsDisplay = true;
        }

        private void PerformLayout() {
            if (SuppressDoLayout) { return; }

            layoutHelper.DoLayout(new SKSize((float)Bounds.Width, (float)Bounds.Height));

            // Update row view frame
            foreach (var rowView in Subviews) {
                var r = layoutHelper.GetRowRect(rowView);
                rowView.Frame = new CGRect(r.Left, r.Top, r.Width, r.Height);

                // Update child view frames
                foreach (var v in rowView.Subviews) {
                    r = layoutHelper.GetChildRect(v);
                    v.Frame = new CGRect(r.Left, r.Top, r.Width, r.Height);

                    if (v is NSStackView) {
                        var verticalCenter = stackviewConstraints[v as NSStackView];
                        // The stored constraint is activated here, not at creation, so it applies
                        // only once the view has a laid-out frame. Its offset from the row's
                        // centre is the frame's.
                        verticalCenter.Constant = r.MidY - rowView.Frame.Height / 2;
                        verticalCenter.Active = true;
                    }
                }
            }

            LayoutDidChange?.Invoke();
        }

        #region UI Update from resizing parent frame

        [Export("viewFrameDidChange:")]
        void FrameDidChange(NSNotification notif) {
            // Each frame change of this view relays out unless layout is suppressed.
            PerformLayout();
        }

        #endregion
    }
}
