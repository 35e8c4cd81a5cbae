using System;
using Foundation;
using ObjCRuntime;
using NLua;
using SkiaSharp;
using CoreGraphics;
using VectorEditor.Core.Scripting.UI;
using VectorEditor.Core.Service;
using VectorEditor.Core.ViewModels;
using VectorEditor.Mac.Controls;
using VectorEditor.Mac.ViewControllers;
#if __MACOS__
using AppKit;
#else
using UIKit;
#endif

namespace VectorEditor.Mac.PlatformServices
{
    public partial class LuaInterfaceUI : ILuaInterfaceUI
    {

        #region Lua Actions

        private class ColorPickerActionReceiver : NSObject
        {

            private ColorSwatchButton ctrl;
            private Swatch luaCtrl;

            public Action RenderCallback { get; set; }

            public ColorPickerActionReceiver(ColorSwatchButton ctrl, Swatch luaCtrl)
            {
                this.ctrl = ctrl;
                this.luaCtrl = luaCtrl;
            }

            [Export("colorPickerAction:")]
            public void Action(NSColorPanel panel)
            {
                ctrl.Color = panel.Color.CGColor;
                SKColor c = (SKColor)VectorEditor.Mac.DataBinding.ValueConverters.SKColorToCGColorConverter.ConvertBack(panel.Color.CGColor);
                luaCtrl.a = c.Alpha;
                luaCtrl.r = c.Red;
                luaCtrl.g = c.Green;
                luaCtrl.b = c.Blue;
                RenderCallback?.Invoke();
            }
        }

        public Action RenderActiveDrawingCallback { get; set; }

        private class NSSliderActionReceiver : NSObject
        {

            private LuaFunction callback;
            private Action renderCallback;

            public NSSliderActionReceiver(LuaFunction callback, Action renderCallback)
            {
                this.callback = callback;
                this.renderCallback = renderCallback;
            }

            [Export("valueChanged:")]
            public void ValueChanged(NSSlider sender)
            {
                try
                {
                    callback?.Call((float)sender.FloatValue);
                    renderCallback?.Invoke();
                }
                catch (Exception ex)
                {
                    string msg = ex.InnerException?.Message ?? ex.Message;
                    GlobalServices.DialogOpener.ShowErrorDialog(string.Format("Error calling script function: {0}", msg));
                }
            }
        }

        #endregion

        public T GetNativeObjectProperty<T>(UIElement elt, object nativeObj, string propName)
        {
            if (elt is Label)
            {
                return (T)GetLabelProperty((NSTextField)nativeObj, propName);
            }
            else if (elt is Textbox)
            {
                return (T)GetTextBoxProperty((NSTextField)nativeObj, propName);
            }
            else if (elt is Checkbox)
            {
                return (T)GetCheckBoxProperty((NSButton)nativeObj, propName);
            }
            else if (elt is Button || elt is Swatch)
            {
                return (T)GetButtonProperty((NSButton)nativeObj, propName);
            }
            else if (elt is Slider)
            {
                return (T)GetSliderProperty((NSSlider)nativeObj, propName);
            }
            else if (nativeObj is NSViewController) {
                return (T)GetWindowProperty((NSViewController)nativeObj, propName);
            }
            else
            {
                return (T)nativeObj.GetType().GetProperty(propName).GetValue(nativeObj);
            }
        }

        public void SetNativeObjectProperty<T>(UIElement elt, object nativeObj, string propName, T value)
        {
            if (elt is Textbox) 
            {
                SetTextBoxProperty((NSTextField)nativeObj, propName, value);
                return;
            } 
            else if (elt is Label)
            {
                SetLabelProperty((NSTextField)nativeObj, propName, value);
                return;
            } 
            else if (elt is Checkbox)
            {
                SetCheckBoxProperty((NSButton)nativeObj, propName, value);
                return;
            } 
            else if (elt is Button || elt is Swatch)
            {
                SetButtonProperty((NSButton)nativeObj, propName, value);
                return;
            } 
            else if (elt is Slider)
            {
                SetSliderProperty((NSSlider)nativeObj, propName, value);
                return;
            }
            else if (nativeObj is NSViewController) 
            {
                SetWindowProperty((NSViewController)nativeObj, propName, value);
                return;
            }
            else
            {
                nativeObj.GetType().GetProperty(propName).SetValue(nativeObj, value);
            }
        }

        private object GetUIElementProperty(object obj, string propName)
        {
            NSControl c = (NSControl)obj;
            switch (propName)
            {
                case "enabled":
                    return c.Enabled;
                case "tooltip":
                    return c.ToolTip;
            }
            return null;
        }

        private void SetUIElementProperty(object obj, string propName, object value)
        {
            NSControl c = (NSControl)obj;
            switch (propName)
            {
                case "enabled":
                    c.Enabled = (bool)value;
                    return;
                case "tooltip":
                    c.ToolTip = (string)value;
                    return;
            }
        }

        private void RenderActiveDrawing() => RenderActiveDrawingCallback?.Invoke();

        public bool WindowIsVisible(object window)
        {
            PluginWindowViewController wnd = (PluginWindowViewController)window;
            return (wnd != null && wnd.View.Window.IsVisible);
        }

        public void WindowShow(object window)
        {
            PluginWindowViewController wnd = (PluginWindowViewController)window;
            wnd.View.Window.OrderFront(null);
        }

        public int WindowAddRow(object window, int height = -1)
        {
            return ((PluginWindowViewController)window).PluginGrid.AddRow(height);
        }

        public object WindowAddLabel(object window, string text, int rowIdx, int colIdx, int colSpan)
        {
            PluginWindowViewController wnd = (PluginWindowViewController)window;
            var grid = wnd.PluginGrid;
            var ctrl = new NSTextField();
            ctrl.ControlSize = NSControlSize.Small;
            ctrl.Font = NSFont.SystemFontOfSize(NSFont.SmallSystemFontSize);
            ctrl.Editable = false;
            ctrl.Bezeled = false;
            ctrl.DrawsBackground = false;
            ctrl.Selectable = false;
            ctrl.StringValue = text;
            grid.RowAddSubview(rowIdx, colIdx, colSpan, ctrl);

            return ctrl;
        }

        public object WindowAddTextBox(object window, int rowIdx, int colIdx, int colSpan)
        {
            PluginWindowViewController wnd = (PluginWindowViewController)window;
            var grid = wnd.PluginGrid;
            var ctrl = new NSTextField();
            ctrl.ControlSize = NSControlSize.Small;
            ctrl.Font = NSFont.SystemFontOfSize(NSFont.SmallSystemFontSize);
            grid.RowAddSubview(rowIdx, colIdx, colSpan, ctrl);

            return ctrl;
        }


        public object WindowAddCheckBox(object window, string label, Checkbox luaCheckbox, int rowIdx, int colIdx, int colSpan)
        {
            PluginWindowViewController wnd = (PluginWindowViewController)window;
            var grid = wnd.PluginGrid;
            var ctrl = new NSButton();
            ctrl.ControlSize = NSControlSize.Small;
            ctrl.Font = NSFont.SystemFontOfSize(NSFont.SmallSystemFontSize);
            ctrl.Title = label;
            ctrl.SetButtonType(NSButtonType.Switch);
            ctrl.Activated += (object sender, EventArgs e) =>
            {
                try
                {
                    ((LuaFunction)luaCheckbox.callback)?.Call();
                    RenderActiveDrawing();
                }
                catch (Exception ex)
                {
                    string msg = ex.InnerException?.Message ?? ex.Message;
                    GlobalServices.DialogOpener.ShowErrorDialog(string.Format("Error calling script function: {0}", msg));
                }
            };
            grid.RowAddSubview(rowIdx, colIdx, colSpan, ctrl);

            return ctrl;
        }

        public object WindowAddButton(object window, string label, Button luaButton, int rowIdx, int colIdx, int colSpan)
        {
            PluginWindowViewController wnd = (PluginWindowViewController)window;
            var grid = wnd.PluginGrid;
            var ctrl = new NSButton();
            ctrl.ControlSize = NSControlSize.Small;
            ctrl.Font = NSFont.SystemFontOfSize(NSFont.SmallSystemFontSize);
            ctrl.Title = label;
            ctrl.SetButtonType(NSButtonType.MomentaryPushIn);
            ctrl.BezelStyle = NSBezelStyle.Rounded;
            ctrl.Activated += (object sender, EventArgs e) =>
            {
                try
                {
                    ((LuaFunction)luaButton.callback)?.Call();
                    RenderActiveDrawing();
                }
                catch (Exception ex)
                {
                    string msg = ex.InnerException?.Message ?? ex.Message;
                    GlobalServices.DialogOpener.ShowErrorDialog(string.Format("Error calling script function: {0}", msg));
                }
            };
            grid.RowAddSubview(rowIdx, colIdx, colSpan, ctrl);

            return ctrl;
        }

        public object WindowAddSwatch(object window, Swatch luaCtrl, int rowIdx, int colIdx, int colSpan)
        {
            PluginWindowViewController wnd = (PluginWindowViewController)window;
            var grid = wnd.PluginGrid;

            ColorSwatchButton nsCtrl = new ColorSwatchButton();
            nsCtrl.ControlSize = NSControlSize.Small;
            nsCtrl.Font = NSFont.SystemFontOfSize(NSFont.SmallSystemFontSize);
            nsCtrl.PaddingX = 4;
            nsCtrl.PaddingY = 6;

            float r = (luaCtrl.r / 255f), g = (luaCtrl.g / 255f), b = (luaCtrl.b / 255f), a = (luaCtrl.a / 255f);
            nsCtrl.Color = new CGColor((nfloat)r, (nfloat)g, (nfloat)b, (nfloat)a);

            var actionReceiver = new ColorPickerActionReceiver(nsCtrl, luaCtrl) { RenderCallback = RenderActiveDrawing };

            nsCtrl.Activated += (object sender, EventArgs e) =>
            {
                var panel = NSColorPanel.SharedColorPanel;
                panel.SetTarget(actionReceiver);
                panel.SetAction(new Selector("colorPickerAction:"));
                panel.ShowsAlpha = true;
                panel.OrderFront(null);
            };

            grid.RowAddSubview(rowIdx, colIdx, colSpan, nsCtrl);

            return nsCtrl;
        }

        public object WindowAddRadioGroup(object window, bool vertical, int rowIdx, int colIdx, int colSpan)
        {
            PluginWindowViewController wnd = (PluginWindowViewController)window;
            var grid = wnd.PluginGrid;

            var stackView = new NSStackView();
            stackView.TranslatesAutoresizingMaskIntoConstraints = false;
            stackView.Orientation = vertical ? NSUserInterfaceLayoutOrientation.Vertical : NSUserInterfaceLayoutOrientation.Horizontal;
            grid.RowAddSubview(rowIdx, colIdx, colSpan, stackView);

            return stackView;
        }

        public object WindowAddSlider(
            object window, Slider luaCtrl,
            float min, float max, float step,
            int rowIdx, int colIdx, int colSpan)
        {
            PluginWindowViewController wnd = (PluginWindowViewController)window;
            var grid = wnd.PluginGrid;

            var ctrl = new NSSlider();
            ctrl.ControlSize = NSControlSize.Small;
            ctrl.Font = NSFont.SystemFontOfSize(NSFont.SmallSystemFontSize);
            ctrl.MinValue = min;
            ctrl.MaxValue = max;
            ctrl.TickMarksCount = (nint)(int)Math.Round((max - min) / step + 1);
            ctrl.AllowsTickMarkValuesOnly = true;
            ctrl.Target = new NSSliderActionReceiver((LuaFunction)luaCtrl.callback, RenderActiveDrawing);
            ctrl.Action = new Selector("valueChanged:");

            grid.RowAddSubview(rowIdx, colIdx, colSpan, ctrl);

            return ctrl;
        }

        public object RadioGroupAddOption(object nativeObj, RadioGroup parent, int id, string label)
        {
            NSStackView stackView = (NSStackView)nativeObj;

            var ctrl = new NSButton();
            ctrl.ControlSize = NSControlSize.Small;
            ctrl.Font = NSFont.SystemFontOfSize(NSFont.SmallSystemFontSize);
            ctrl.Title = label;
            ctrl.SetButtonType(NSButtonType.Radio);
            ctrl.Activated += (object sender, EventArgs e) =>
            {
                try
                {
                    parent.SelectionChanged(id);
                    ((LuaFunction)parent.selectionChangedCallback)?.Call(id);
                    RenderActiveDrawing();
                }
                catch (Exception ex)
                {
                    string msg = ex.InnerException?.Message ?? ex.Message;
                    GlobalServices.DialogOpener.ShowErrorDialog(string.Format("Error calling script function: {0}", msg));
                }
            };
            stackView.AddView(ctrl, NSStackViewGravity.Leading);

            return ctrl;
        }

        public void RadioGroupSelectOption(object nativeObj, RadioGroup parent, int id)
        {
            NSStackView stackView = (NSStackView)nativeObj;
            var radioButtons = stackView.Subviews;
            int radioId = 0;
            foreach (NSView view in radioButtons)
            {
                ((NSButton)view).State =
                    id == radioId ?
                    NSCellStateValue.On :
                    NSCellStateValue.Off;
                radioId++;
            }
        }

        private object GetWindowProperty(NSViewController obj, string propName)
        {
            switch (propName)
            {
                case "title":
                    return obj.View.Window.Title;
            }
            return null;
        }

        private void SetWindowProperty(NSViewController obj, string propName, object value)
        {
            switch (propName)
            {
                case "title":
                    obj.View.Window.Title = (string)value;
                    return;
            }
        }

        private object GetTextBoxProperty(NSTextField obj, string propName)
        {
            switch (propName)
            {
                case "text":
                    return obj.StringValue;
                default:
                    return GetUIElementProperty(obj, propName);
            }
        }

        private void SetTextBoxProperty(NSTextField obj, string propName, object value)
        {
            switch (propName)
            {
                case "text":
                    obj.StringValue = (string)value;
                    return;
                default:
                    SetUIElementProperty(obj, propName, value);
                    return;
            }
        }

        private object GetLabelProperty(NSTextField obj, string propName)
        {
            switch (propName)
            {
                case "label":
                    return obj.StringValue;
                default:
                    return GetUIElementProperty(obj, propName);
            }
        }

        private void SetLabelProperty(NSTextField obj, string propName, object value)
        {
            switch (propName)
            {
                case "label":
                    obj.StringValue = (string)value;
                    return;
                default:
                    SetUIElementProperty(obj, propName, value);
                    return;
            }
        }

        private object GetCheckBoxProperty(NSButton obj, string propName)
        {
            switch (propName)
            {
                case "label":
                    return obj.Title;
                case "checked":
                    return obj.State == NSCellStateValue.On;
                default:
                    return GetUIElementProperty(obj, propName);
            }
        }

        private void SetCheckBoxProperty(NSButton obj, string propName, object value)
        {
            switch (propName)
            {
                case "label":
                    obj.Title = (string)value;
                    break;
                case "checked":
                    obj.State = (bool)value ? NSCellStateValue.On : NSCellStateValue.Off;
                    break;
                default:
                    SetUIElementProperty(obj, propName, value);
                    break;
            }
        }

        private object GetButtonProperty(NSButton obj, string propName)
        {
            switch (propName)
            {
                case "label":
                    return obj.Title;
                default:
                    return GetUIElementProperty(obj, propName);
            }
        }

        private void SetButtonProperty(NSButton obj, string propName, object value)
        {
            switch (propName)
            {
                case "label":
                    obj.Title = (string)value;
                    break;
                default:
                    SetUIElementProperty(obj, propName, value);
                    break;
            }
        }

        private object GetSliderProperty(NSSlider obj, string propName)
        {
            switch (propName)
            {
                case "min":
                    return (float)obj.MinValue;
                case "max":
                    return (float)obj.MaxValue;
                case "value":
                    return (float)obj.DoubleValue;
                default:
                    return GetUIElementProperty(obj, propName);
            }
        }

        private void SetSliderProperty(NSSlider obj, string propName, object value)
        {
            switch (propName)
            {
                case "min":
                    obj.MinValue = (float)value;
                    break;
                case "max":
                    obj.MaxValue = (float)value;
                    break;
                case "value":
                    obj.DoubleValue = (float)value;
                    break;
                default:
                    SetUIElementProperty(obj, propName, value);
                    break;
            }
        }

    }

}
