using Foundation;

namespace VectorEditor.Mac.ViewControllers
{
    [Register("Preferences_AdvancedViewController")]
    partial class Preferences_AdvancedViewController
    {
        [Action("resetToDefaultsButtonClick:")]
        partial void resetToDefaultsButtonClick(Foundation.NSObject sender);

        void ReleaseDesignerOutlets()
        {
        }
    }
}
