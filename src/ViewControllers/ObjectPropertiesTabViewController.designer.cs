using Foundation;

namespace VectorEditor.Mac.ViewControllers
{
    [Register("ObjectPropertiesTabViewController")]
    partial class ObjectPropertiesTabViewController
    {
        [Outlet]
        AppKit.NSTabViewItem arcObjPropertiesTab { get; set; }

        [Outlet]
        AppKit.NSTabViewItem arrayObjPropertiesTab { get; set; }

        [Outlet]
        AppKit.NSTabViewItem circularArrayObjPropertiesTab { get; set; }

        [Outlet]
        AppKit.NSTabViewItem ellipseObjPropertiesTab { get; set; }

        [Outlet]
        AppKit.NSTabViewItem emptyObjPropertiesTab { get; set; }

        [Outlet]
        AppKit.NSTabViewItem equationObjPropertiesTab { get; set; }

        [Outlet]
        AppKit.NSTabViewItem pathObjPropertiesTab { get; set; }

        [Outlet]
        AppKit.NSTabViewItem polygonObjPropertiesTab { get; set; }

        [Outlet]
        AppKit.NSTabViewItem rectObjPropertiesTab { get; set; }

        [Outlet]
        AppKit.NSTabViewItem textObjPropertiesTab { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (arcObjPropertiesTab != null)
            {
                arcObjPropertiesTab.Dispose();
                arcObjPropertiesTab = null;
            }

            if (arrayObjPropertiesTab != null)
            {
                arrayObjPropertiesTab.Dispose();
                arrayObjPropertiesTab = null;
            }

            if (circularArrayObjPropertiesTab != null)
            {
                circularArrayObjPropertiesTab.Dispose();
                circularArrayObjPropertiesTab = null;
            }

            if (ellipseObjPropertiesTab != null)
            {
                ellipseObjPropertiesTab.Dispose();
                ellipseObjPropertiesTab = null;
            }

            if (emptyObjPropertiesTab != null)
            {
                emptyObjPropertiesTab.Dispose();
                emptyObjPropertiesTab = null;
            }

            if (equationObjPropertiesTab != null)
            {
                equationObjPropertiesTab.Dispose();
                equationObjPropertiesTab = null;
            }

            if (pathObjPropertiesTab != null)
            {
                pathObjPropertiesTab.Dispose();
                pathObjPropertiesTab = null;
            }

            if (polygonObjPropertiesTab != null)
            {
                polygonObjPropertiesTab.Dispose();
                polygonObjPropertiesTab = null;
            }

            if (rectObjPropertiesTab != null)
            {
                rectObjPropertiesTab.Dispose();
                rectObjPropertiesTab = null;
            }

            if (textObjPropertiesTab != null)
            {
                textObjPropertiesTab.Dispose();
                textObjPropertiesTab = null;
            }
        }
    }
}
