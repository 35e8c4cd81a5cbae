using Foundation;

namespace VectorEditor.Mac.ViewControllers
{
	[Register ("EditPreferencesViewController")]
	partial class EditPreferencesViewController
	{
		void ReleaseDesignerOutlets ()
		{
		}
	}
}
