using AppKit;
using Foundation;
using System;
using System.CodeDom.Compiler;

using VectorEditor.Mac.DataBinding;


namespace VectorEditor.Mac.ViewControllers
{
	[Register("ObjectPropertiesViewControllerEmpty")]
	public class ObjectPropertiesViewControllerEmpty : ObjectPropertiesViewControllerBase
	{
        NoObjectsSelectedValueConverter noObjectsSelectedValueConverter;

		public ObjectPropertiesViewControllerEmpty (IntPtr handle) : base(handle)
		{
            Initialize();
		}

        [Export("initWithCoder:")]
		public ObjectPropertiesViewControllerEmpty (NSCoder coder) : base(coder)
		{
            Initialize();
        }

        void Initialize()
        {
            noObjectsSelectedValueConverter = new NoObjectsSelectedValueConverter();
        }

        protected override void InitBindingsImpl()
        {
            var noObjsSelectedTextField_binding =
                dataBindingManager.Bind(Drawing.SelectionManager, "SelectionEmpty", noObjectsSelectedLabel, "StringValue",
                                        DataBindingMode.OneWay, noObjectsSelectedValueConverter);
            cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding(noObjsSelectedTextField_binding);
        }


		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSTextField noObjectsSelectedLabel { get; set; }
		
		void ReleaseDesignerOutlets ()
		{
			if (noObjectsSelectedLabel != null) {
				noObjectsSelectedLabel.Dispose ();
				noObjectsSelectedLabel = null;
			}
		}


        class NoObjectsSelectedValueConverter : IValueConverter
        {
            public object Convert(object arg)
            {
                return ((bool)arg) ? "No objects selected." : "";
            }

            public object ConvertBack(object arg)
            {
                throw new NotSupportedException();
            }
        }
    }
}
