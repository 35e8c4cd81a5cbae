using Foundation;

using AppKit;

namespace VectorEditor.Mac.ViewControllers {
    internal partial class MainWindowController {
        [Outlet]
        private NSBox trialObjectCountBox { get; set; }

        [Outlet]
        private NSTextField trialObjectCountLabel { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (this.trialObjectCountBox != null) {
                this.trialObjectCountBox.Dispose();
                this.trialObjectCountBox = null;
            }

            if (this.trialObjectCountLabel != null) {
                this.trialObjectCountLabel.Dispose();
                this.trialObjectCountLabel = null;
            }
        }
    }
}
