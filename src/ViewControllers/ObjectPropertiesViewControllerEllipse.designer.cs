using Foundation;

namespace VectorEditor.Mac.ViewControllers
{
    [Register("ObjectPropertiesViewControllerEllipse")]
    partial class ObjectPropertiesViewControllerEllipse
    {
        [Outlet]
        AppKit.NSStepper ellipseXRadiusStepper { get; set; }

        [Outlet]
        AppKit.NSTextField ellipseXRadiusTextField { get; set; }

        [Outlet]
        AppKit.NSStepper ellipseYRadiusStepper { get; set; }

        [Outlet]
        AppKit.NSTextField ellipseYRadiusTextField { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (ellipseXRadiusStepper != null)
            {
                ellipseXRadiusStepper.Dispose();
                ellipseXRadiusStepper = null;
            }

            if (ellipseXRadiusTextField != null)
            {
                ellipseXRadiusTextField.Dispose();
                ellipseXRadiusTextField = null;
            }

            if (ellipseYRadiusStepper != null)
            {
                ellipseYRadiusStepper.Dispose();
                ellipseYRadiusStepper = null;
            }

            if (ellipseYRadiusTextField != null)
            {
                ellipseYRadiusTextField.Dispose();
                ellipseYRadiusTextField = null;
            }
        }
    }
}
