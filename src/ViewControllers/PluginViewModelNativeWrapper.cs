/*
 * Wraps a plugin view model in an NSObject so table rows can return it.
 */
using Foundation;

using VectorEditor.Core.ViewModels;

namespace VectorEditor.Mac.Support
{
    public class PluginViewModelNativeWrapper : NSObject
    {
        public PluginViewModel ViewModel { get; set; }


        public PluginViewModelNativeWrapper(PluginViewModel vm)
        {
            this.ViewModel = vm;
        }
    }
}
