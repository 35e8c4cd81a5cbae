using Foundation;

namespace VectorEditor.Mac.ViewControllers
{
    [Register("ObjectPropertiesViewControllerBase")]
    partial class ObjectPropertiesViewControllerBase
    {
        void ReleaseDesignerOutlets()
        {
        }
    }
}
