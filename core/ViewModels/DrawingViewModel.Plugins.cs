using System;
using VectorEditor.Core.Service;

namespace VectorEditor.Core.ViewModels
{
    public partial class DrawingViewModel
    {
        /// <summary>
        /// Runs the plugin on this drawing; it builds its controls in the window. False, after
        /// telling the person why, when the plugin fails to start.
        /// </summary>
        public bool StartPlugin(PluginViewModel plugin, object pluginWindow)
        {
            try
            {
                plugin.Start(this, pluginWindow);
                return true;
            }
            catch (Exception e)
            {
                GlobalServices.DialogOpener.ShowErrorDialog($"The plugin could not start: {e.InnerException?.Message ?? e.Message}");
                return false;
            }
        }

        public void StopPlugin(PluginViewModel plugin)
        {
            plugin?.Stop();
        }
    }
}
