using Foundation;

namespace VectorEditor.Mac.ViewControllers
{
    [Register("ObjectPropertiesViewControllerRect")]
    partial class ObjectPropertiesViewControllerRect
    {
        [Outlet]
        AppKit.NSStepper rectCornerRadiusStepper { get; set; }

        [Outlet]
        AppKit.NSTextField rectCornerRadiusTextField { get; set; }

        [Outlet]
        AppKit.NSStepper rectHeightStepper { get; set; }

        [Outlet]
        AppKit.NSTextField rectHeightTextField { get; set; }

        [Outlet]
        AppKit.NSStepper rectWidthStepper { get; set; }

        [Outlet]
        AppKit.NSTextField rectWidthTextField { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (rectCornerRadiusStepper != null)
            {
                rectCornerRadiusStepper.Dispose();
                rectCornerRadiusStepper = null;
            }

            if (rectCornerRadiusTextField != null)
            {
                rectCornerRadiusTextField.Dispose();
                rectCornerRadiusTextField = null;
            }

            if (rectHeightStepper != null)
            {
                rectHeightStepper.Dispose();
                rectHeightStepper = null;
            }

            if (rectHeightTextField != null)
            {
                rectHeightTextField.Dispose();
                rectHeightTextField = null;
            }

            if (rectWidthStepper != null)
            {
                rectWidthStepper.Dispose();
                rectWidthStepper = null;
            }

            if (rectWidthTextField != null)
            {
                rectWidthTextField.Dispose();
                rectWidthTextField = null;
            }
        }
    }
}
