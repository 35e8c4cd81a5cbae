/*
 * Draws a color swatch inside a square-bezel button. DrawRect fills the padded bounds when Color
 * has any alpha, and otherwise strokes a corner-to-corner cross in transparentExColor. While the
 * pointer is inside an enabled button, it also draws an outer and an inner border. A tracking
 * area, added in AwakeFromNib and rebuilt in UpdateTrackingAreas, drives MouseEntered and
 * MouseExited, which flip mouseInButton and request a redraw.
 */
using System;

using AppKit;
using CoreGraphics;
using Foundation;

namespace VectorEditor.Mac.Controls
{
    [Register ("ColorSwatchButton")]
    public class ColorSwatchButton : NSButton
    {
        /// <summary>
        /// Only the enter and exit handlers change this; DrawRect reads it to decide whether the
        /// hover borders appear.
        /// </summary>
        bool mouseInButton = false;
        CGColor color;
        public CGColor Color {
            get {
                return color;
            }

            set {
                // Setting the color marks the view dirty, so the swatch repaints without the
                // caller asking.
                color = value;
                NeedsDisplay = true;
            }
        }
        public CGColor BorderColor { get; set; } = new CGColor (0, 0, 0);
        public CGColor InnerBorderColor { get; set; } = new CGColor (1, 1, 1);
        /// <summary>
        /// DrawRect halves this when it insets for the outer border, because a stroke is centered
        /// on its rectangle's edge.
        /// </summary>
        public int BorderWidth { get; set; } = 1;
        public float PaddingX { get; set; } = 1;
        public float PaddingY { get; set; } = 2;

        CGColor transparentExColor = new CGColor (0.6980392f, 0.1333333f, 0.1333333f);

        public ColorSwatchButton() {
            Initialize();
        }

        public ColorSwatchButton (IntPtr handle) : base (handle) {
            Initialize();
        }
        
        [Export ("initWithFrame:")]
        public ColorSwatchButton (CGRect frameRect) : base(frameRect) {
            Initialize();
        }

        public override void AwakeFromNib() {
            base.AwakeFromNib();

            AddTrackingArea (GetTrackingArea());
        }
        
        /// <summary>
        /// Every constructor runs this, so each button starts with no title and a fully transparent
        /// color.
        /// </summary>
        private void Initialize() {
            mouseInButton = false;
            // Alpha 0 means a fresh button draws the cross until a real Color is assigned.
            color = new CGColor (0, 0, 0, 0);
            BezelStyle = NSBezelStyle.RegularSquare;
            Title = "";
        }

        /**
         * Called whenever the view's tracking areas need to be recalculated.
         */		
        public override void UpdateTrackingAreas() {
            base.UpdateTrackingAreas();
            
            // remove any degenerate tracking areas that may have been created before
            NSTrackingArea[] areas = TrackingAreas();
            // Clearing every area, including the one AwakeFromNib added, keeps exactly one
            // tracking area sized to the current bounds.
            foreach (NSTrackingArea area in areas)
                RemoveTrackingArea (area);
                
            // add a new tracking area that's valid after resizing
            AddTrackingArea (GetTrackingArea());
        }
        
        private NSTrackingArea GetTrackingArea() {
            return new NSTrackingArea (
                Bounds.Inset (1, 1),
                NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveInKeyWindow,
                this,
                null);
        }
        
        public override void MouseEntered (NSEvent theEvent) {
            base.MouseEntered (theEvent);
            mouseInButton = true;
            NeedsDisplay = true;
        }
        
        public override void MouseExited (NSEvent theEvent) {
            base.MouseExited (theEvent);
            mouseInButton = false;
            NeedsDisplay = true;
        }

        public override void DrawRect (CGRect dirtyRect) {
            using (CGContext cgContext = NSGraphicsContext.CurrentContext.GraphicsPort) {
                CGRect inset = Bounds.Inset (PaddingX, PaddingY);

                // Any alpha above zero fills the swatch, even if it is almost invisible; only
                // alpha exactly 0 draws the cross.
                if (Color.Alpha > 0) {
                    cgContext.SetFillColor (Color);
                    cgContext.FillRect (inset);
                }
                else {
                    cgContext.SetLineWidth (1);
                    cgContext.SetStrokeColor (transparentExColor);
                    cgContext.MoveTo (inset.Left, inset.Top);
                    cgContext.AddLineToPoint (inset.Right, inset.Bottom);
                    cgContext.MoveTo (inset.Right, inset.Top);
                    cgContext.AddLineToPoint (inset.Left, inset.Bottom);
                    cgContext.StrokePath();
                }

                // Example: with Bounds 20x20, padding (1,2) and BorderWidth 1, the swatch is
                // (1,2,18,16). The outer stroke rectangle is (1.5,2.5,17,15) and its line covers 1
                // to 19 horizontally. The inner rectangle is (2.5,3.5,15,13) and sits just inside
                // the outer line.
                if (mouseInButton && this.Enabled) {
                    inset = inset.Inset (BorderWidth / 2f, BorderWidth / 2f);
                    cgContext.SetStrokeColor (BorderColor);
                    cgContext.StrokeRectWithWidth (inset, BorderWidth);

                    inset = inset.Inset (BorderWidth, BorderWidth);
                    cgContext.SetStrokeColor (InnerBorderColor);
                    cgContext.StrokeRectWithWidth (inset, BorderWidth);
                }
            }
        }
    }
}
