using Foundation;
using AppKit;

using VectorEditor.Mac.Controls;

namespace VectorEditor.Mac.ViewControllers {
    public partial class NormalModeRightPanelViewController {
        [Outlet]
        private FlatImageButton copyStyleButton { get; set; }

        [Outlet]
        private NSPopUpButton dashingStylePopUp { get; set; }

        [Outlet]
        private ColorSwatchButton fillColorButton { get; set; }

        [Outlet]
        private NSOutlineView layersOutlineView { get; set; }

        [Outlet]
        private ColorSwatchButton lineColorButton { get; set; }

        [Outlet]
        private NSStepper lineWidthStepper { get; set; }

        [Outlet]
        private NSTextField lineWidthTextField { get; set; }

        [Outlet]
        private NSView objPropertiesContainerView { get; set; }

        [Outlet]
        private FlatImageButton pasteStyleButton { get; set; }

        [Outlet]
        private FlatImageButton recenterAlignButton { get; set; }

        [Action("AddLayerButtonClick:")]
        partial void AddLayerButtonClick(NSButton sender);

        [Action("AlignBottomButtonClick:")]
        partial void AlignBottomButtonClick(FlatImageButton sender);

        [Action("AlignHorizontalCenterButtonClick:")]
        partial void AlignHorizontalCenterButtonClick(FlatImageButton sender);

        [Action("AlignLeftButtonClick:")]
        partial void AlignLeftButtonClick(FlatImageButton sender);

        [Action("AlignRightButtonClick:")]
        partial void AlignRightButtonClick(FlatImageButton sender);

        [Action("AlignTopButtonClick:")]
        partial void AlignTopButtonClick(FlatImageButton sender);

        [Action("AlignVerticalCenterButtonClick:")]
        partial void AlignVerticalCenterButtonClick(FlatImageButton sender);

        [Action("BringToTopButtonClick:")]
        partial void BringToTopButtonClick(FlatImageButton sender);

        [Action("CopyStyleButtonClick:")]
        partial void CopyStyleButtonClick(NSButton sender);

        [Action("DistributeHorizontallyButtonClick:")]
        partial void DistributeHorizontallyButtonClick(FlatImageButton sender);

        [Action("DistributeVerticallyButtonClick:")]
        partial void DistributeVerticallyButtonClick(FlatImageButton sender);

        [Action("FillColorButtonClick:")]
        partial void FillColorButtonClick(ColorSwatchButton sender);

        [Action("FlipHorizontallyButtonClick:")]
        partial void FlipHorizontallyButtonClick(FlatImageButton sender);

        [Action("FlipVerticallyButtonClick:")]
        partial void FlipVerticallyButtonClick(FlatImageButton sender);

        [Action("LineColorButtonClick:")]
        partial void LineColorButtonClick(ColorSwatchButton sender);

        [Action("LowerButtonClick:")]
        partial void LowerButtonClick(FlatImageButton sender);

        [Action("MoveLayerDownButtonClick:")]
        partial void MoveLayerDownButtonClick(NSButton sender);

        [Action("MoveLayerUpButtonClick:")]
        partial void MoveLayerUpButtonClick(NSButton sender);

        [Action("PasteStyleButtonClick:")]
        partial void PasteStyleButtonClick(NSButton sender);

        [Action("RaiseButtonClick:")]
        partial void RaiseButtonClick(FlatImageButton sender);

        [Action("RecenterAlignButtonClick:")]
        partial void RecenterAlignButtonClick(NSButton sender);

        [Action("RemoveLayerButtonClick:")]
        partial void RemoveLayerButtonClick(NSButton sender);

        [Action("Rotate90CCWButtonClick:")]
        partial void Rotate90CCWButtonClick(FlatImageButton sender);

        [Action("Rotate90CWButton:")]
        partial void Rotate90CWButton(FlatImageButton sender);

        [Action("SendToBottomButtonClick:")]
        partial void SendToBottomButtonClick(FlatImageButton sender);

        void ReleaseDesignerOutlets()
        {
            if (this.objPropertiesContainerView != null) {
                this.objPropertiesContainerView.Dispose();
                this.objPropertiesContainerView = null;
            }

            if (this.copyStyleButton != null) {
                this.copyStyleButton.Dispose();
                this.copyStyleButton = null;
            }

            if (this.dashingStylePopUp != null) {
                this.dashingStylePopUp.Dispose();
                this.dashingStylePopUp = null;
            }

            if (this.fillColorButton != null) {
                this.fillColorButton.Dispose();
                this.fillColorButton = null;
            }

            if (this.layersOutlineView != null) {
                this.layersOutlineView.Dispose();
                this.layersOutlineView = null;
            }

            if (this.lineColorButton != null) {
                this.lineColorButton.Dispose();
                this.lineColorButton = null;
            }

            if (this.lineWidthStepper != null) {
                this.lineWidthStepper.Dispose();
                this.lineWidthStepper = null;
            }

            if (this.lineWidthTextField != null) {
                this.lineWidthTextField.Dispose();
                this.lineWidthTextField = null;
            }

            if (this.pasteStyleButton != null) {
                this.pasteStyleButton.Dispose();
                this.pasteStyleButton = null;
            }

            if (this.recenterAlignButton != null) {
                this.recenterAlignButton.Dispose();
                this.recenterAlignButton = null;
            }
        }
    }
}
