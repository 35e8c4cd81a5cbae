using Foundation;
using AppKit;

namespace VectorEditor.Mac.ViewControllers {
    public partial class EditEquationViewController {
        [Outlet]
        private NSTextField equationTextField { get; set; }

        [Action("ExamplePopupAction:")]
        partial void ExamplePopupAction(NSPopUpButton sender);

        void ReleaseDesignerOutlets()
        {
            if (this.equationTextField != null) {
                this.equationTextField.Dispose();
                this.equationTextField = null;
            }
        }
    }
}
