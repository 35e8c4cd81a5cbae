/*
 * Bridges plugin UI requests to AppKit. Dialog and redraw requests are forwarded to callbacks that
 * AppDelegate assigns at startup. Coroutine UI work runs on the main thread inside a modal session
 * for the main window.
 */
using System;
using AppKit;
using Foundation;
using VectorEditor.Core.Models;
using VectorEditor.Core.Service;
using VectorEditor.Core.Service.SelectionManager;
using VectorEditor.Core.ViewModels;
using VectorEditor.Mac.ViewControllers;
using VectorEditor.Mac.Views;
using CGPoint = CoreGraphics.CGPoint;

namespace VectorEditor.Mac.PlatformServices
{
    public partial class LuaInterfaceUI : ILuaInterfaceUI
    {
        public Action<PluginDialogViewModel, Action<object>> OpenDialogCallback { get; set; }

        /// <summary>
        /// Runs on the main thread. The handle runs between BeginModalSession and EndModalSession,
        /// and handleResult is always invoked with null.
        /// </summary>
        public void HandleCoroutineUI(Action modalHandle, Action<object> handleResult)
        {
            NSApplication.SharedApplication.InvokeOnMainThread(() =>
            {
                var session = NSApplication.SharedApplication.BeginModalSession(NSApplication.SharedApplication.MainWindow);
                modalHandle?.Invoke();
                NSApplication.SharedApplication.EndModalSession(session);

                //onResult
                handleResult?.Invoke(null);
            });
        }

        public void ShowDialog(PluginDialogViewModel pluginDialog, Action<object> onClose)
        {
            // OpenDialogCallback must be set before this is called; AppDelegate assigns
            // ShowPluginDialog to it at startup.
            OpenDialogCallback(pluginDialog, onClose);
        }

        public void CallRenderActiveDrawingCallback()
        {
            RenderActiveDrawingCallback?.Invoke();
        }

        public void PasteObjects(DrawingViewModel drawing, SelectionManagerClipboard clipboard)
        {

        }

        public bool ConfirmDocumentEdit()
        {
            return true;
        }
    }
}
