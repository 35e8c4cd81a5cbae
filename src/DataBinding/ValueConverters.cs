/*
 * Converts values between the editor's core model (SkiaSharp colors, images, drawing enums,
 * layers, drawable types) and AppKit view values (CGColor, NSColor, NSCursor, NSImage, menu items,
 * tab items, button states) for data binding. Each converter's Convert goes from model to view and
 * ConvertBack from view to model; one-way converters throw NotSupportedException in ConvertBack.
 * Table-backed converters keep a forward and a reverse dictionary, filled in step by Add and
 * emptied together by Clear, so pairs must be added before any conversion, and a Default can only
 * be set to an item already added. ValueConverters holds shared single instances as static fields.
 */
using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using SkiaSharp;
using VectorEditor.Core.Drawing;
using VectorEditor.Core.Input;
using VectorEditor.Core.ViewModels;
using VectorEditor.Mac.PlatformServices;
using Image = VectorEditor.Core.Drawing.Image;

namespace VectorEditor.Mac.DataBinding {
    /// <summary>
    /// The color goes through SKColor's own string form and is parsed back with SKColor.TryParse.
    /// </summary>
    public class SKColorToRGBStringConverter : IValueConverter {
        public object Convert(object arg) {
            var skColor = (SKColor)arg;
            return skColor.ToString();
        }

        public object ConvertBack(object arg) {
            // Text that does not parse becomes opaque white, so editing a text field never makes
            // ConvertBack throw.
            if (!SKColor.TryParse((string)arg, out var color)) {
                color = SKColors.White;
            }
            
            return color;
        }
    }

    public class SKColorToCGColorConverter : IValueConverter {
        public object Convert(object arg) {
            var skcolor = (SKColor)arg;
            // Each 0–255 byte channel is scaled to the 0–1 range CGColor expects; for example, Red
            // 128 becomes 128 / 255 ≈ 0.502.
            return new CGColor(skcolor.Red / 255.0f, skcolor.Green / 255.0f, skcolor.Blue / 255.0f, skcolor.Alpha / 255.0f);
        }

        public object ConvertBack(object arg) {
            // The color is moved into generic RGB first because NSColor's component accessors
            // throw for colors outside an RGB-based color space, such as grayscale ones.
            var nscolor = NSColor.FromCGColor((CGColor)arg).UsingColorSpace(NSColorSpace.GenericRGBColorSpace);
            var r = nscolor.RedComponent;
            var g = nscolor.GreenComponent;
            var b = nscolor.BlueComponent;
            var a = nscolor.AlphaComponent;
            // Components are rounded rather than truncated, so 0.502 × 255 = 128.01 gives back 128
            // and a round trip through Convert keeps every byte.
            return new SKColor((byte)Math.Round(r * 255.0f), (byte)Math.Round(g * 255.0f), (byte)Math.Round(b * 255.0f), (byte)Math.Round(a * 255.0f));
        }
    }

    public class SKColorToNSColorConverter : IValueConverter {
        public object Convert(object arg) {
            var skcolor = (SKColor)arg;
            // Builds the same 0–1 scaled CGColor as SKColorToCGColorConverter and wraps it in an
            // NSColor.
            return NSColor.FromCGColor(new CGColor(skcolor.Red / 255.0f, skcolor.Green / 255.0f, skcolor.Blue / 255.0f, skcolor.Alpha / 255.0f));
        }

        public object ConvertBack(object arg) {
            var nscolor = ((NSColor)arg).UsingColorSpace(NSColorSpace.GenericRGBColorSpace);
            var r = nscolor.RedComponent;
            var g = nscolor.GreenComponent;
            var b = nscolor.BlueComponent;
            var a = nscolor.AlphaComponent;
            // Rounds to the nearest byte for the same reason as the CGColor converter, so bytes
            // survive a round trip.
            return new SKColor((byte)Math.Round(r * 255.0f), (byte)Math.Round(g * 255.0f), (byte)Math.Round(b * 255.0f), (byte)Math.Round(a * 255.0f));
        }
    }

    /// <summary>
    /// Maps the core cursor enum to AppKit cursors. Three shapes come from AppResources by key, and
    /// the cast throws if the stored resource is not an NSCursor.
    /// </summary>
    public class MouseCursorTypeConverter : IValueConverter {
        public object Convert(object arg) {
            var type = (MouseCursorType)arg;
            switch (type) {
                case MouseCursorType.OpenHand:
                    return NSCursor.OpenHandCursor;
                case MouseCursorType.ClosedHand:
                    return NSCursor.ClosedHandCursor;
                case MouseCursorType.IBeam:
                    return NSCursor.IBeamCursor;
                case MouseCursorType.ResizeLeftRight:
                    return NSCursor.ResizeLeftRightCursor;
                case MouseCursorType.ResizeUpDown:
                    return NSCursor.ResizeUpDownCursor;
                case MouseCursorType.ResizeNESW:
                    return (NSCursor)AppResources.Get("CursorResizeNESW");
                case MouseCursorType.ResizeNWSE:
                    return (NSCursor)AppResources.Get("CursorResizeNWSE");
                case MouseCursorType.Rotate:
                    return (NSCursor)AppResources.Get("CursorRotate");
                // Arrow and any enum value not listed above share the arrow cursor.
                case MouseCursorType.Arrow:
                default:
                    return NSCursor.ArrowCursor;
            }
        }

        public object ConvertBack(object arg) {
            // Cursors only flow from model to view.
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Renders a small preview image of a dash style: a horizontal stroke of the style's dash
    /// pattern across a 40 × 8 point image.
    /// </summary>
    public class DashStyleTypeToNSImageConverter : IValueConverter {
        private const float lineWidth = 2f;
        private static readonly CGSize imageSize = new CGSize(40, 8);
        /// <summary>
        /// The line runs through the vertical center, from (0, 4) to (40, 4), so the 2-point stroke
        /// covers y 3 to 5.
        /// </summary>
        private static readonly CGPoint lineStart = new CGPoint(0, imageSize.Height / 2);
        private static readonly CGPoint lineEnd = new CGPoint(imageSize.Width, imageSize.Height / 2);

        public object Convert(object arg) {
            var dashType = (DashStyleType)arg;
            if (dashType == DashStyleType.None || dashType == DashStyleType.Default) {
                // None and Default produce an empty image, so their menu entries show no line.
                return new NSImage();
            }
            
            // The factory supplies the dash intervals and phase offset used below.
            var dashStyle = DashStyleFactory.Create(dashType);
            var dashImage = new NSImage(imageSize);
            // LockFocus makes the image the current drawing target; the path must be stroked
            // before UnlockFocus, or nothing lands in the image.
            dashImage.LockFocus();
            var line = new NSBezierPath();
            line.MoveTo(lineStart);
            line.LineTo(lineEnd);
            line.LineWidth = lineWidth;
            // Solid is stroked without a dash pattern. Other styles copy their intervals into an
            // nfloat array because SetLineDash takes nfloat values.
            if (dashType != DashStyleType.Solid) {
                var intervals = new nfloat[dashStyle.Intervals.Length];
                for (var i = 0; i < dashStyle.Intervals.Length; i++) {
                    intervals[i] = (nfloat)dashStyle.Intervals[i];
                }

                line.SetLineDash(intervals, (nfloat)dashStyle.Offset);
            }
            line.Stroke();
            dashImage.UnlockFocus();
            return dashImage;
        }

        public object ConvertBack(object arg) {
            // Preview images only flow from model to view.
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Generic two-way lookup table. A null source value is kept apart in nullItem because a
    /// Dictionary cannot hold a null key.
    /// </summary>
    public class StatefulMappingConverter<S, T> : IValueConverter {
        private Dictionary<S, T> map = new Dictionary<S, T>();
        private Dictionary<T, S> reverseMap = new Dictionary<T, S>();
        /// <summary>
        /// Convert returns defaultItem for a source value with no mapping, and nullItem for a null
        /// source value; both are default(T) until set.
        /// </summary>
        private T defaultItem, nullItem;

        public T Default {
            get => defaultItem;
            set {
                // Default is checked against the reverse map, so it must be a target already
                // passed to Add.
                if (!reverseMap.ContainsKey(value)) {
                    throw new ArgumentException("Item is not in mapping.");
                }
                
                defaultItem = value;
            }
        }

        public void Add(S s, T t) {
            // A null source is only possible for reference-type S. It sets nullItem instead of
            // entering the dictionaries, and a later null Add replaces it. A duplicate non-null
            // source or a duplicate target makes Dictionary.Add throw ArgumentException.
            if (!typeof(S).IsValueType && Object.Equals(s, null)) {
                nullItem = t;
                return;
            }

            map.Add(s, t);
            reverseMap.Add(t, s);
        }

        public void Clear() {
            map.Clear();
            reverseMap.Clear();
            // Clear resets both extra items, so Default and the null mapping must be set again
            // after the table is refilled.
            nullItem = defaultItem = default;
        }

        public object Convert(object arg) {
            var item = (S)arg;

            if (!typeof(S).IsValueType && Object.Equals(item, null)) {
                return nullItem;
            }
            
            // Unmapped source values fall back to Default rather than throwing.
            if (!map.ContainsKey(item)) {
                return defaultItem;
            }
            
            return map[item];
        }

        public object ConvertBack(object arg) {
            var item = (T)arg;
            // The null item was never added to the reverse map, so it is tested for only when
            // the item is not mapped. While no null item is set it is default(T), so a mapped
            // default(T) still reverses to its source.
            if (Object.Equals(item, nullItem) && !reverseMap.ContainsKey(item)) {
                return null;
            }
            
            // A target that is neither mapped nor equal to nullItem throws KeyNotFoundException.
            return reverseMap[item];
        }
    }

    /// <summary>
    /// Picks which inspector tab to show for the type of the current selection, with group
    /// selections resolved through the selection manager.
    /// </summary>
    public class DrawableTypeToNSTabViewItemConverter : IValueConverter {
        /// <summary>
        /// Keys for tab items used by group selections, which all share the DrawableGroup type.
        /// </summary>
        public enum Special {
            GridArray,
            CircularArray
        }
        
        private Dictionary<Special, NSTabViewItem> specialToTabItem = new Dictionary<Special, NSTabViewItem>();
        private Dictionary<Type, NSTabViewItem> typeToTabItem = new Dictionary<Type, NSTabViewItem>();
        private NSTabViewItem nullTabItem;

        /// <summary>
        /// Must be set before DrawableGroup can resolve to anything other than the null tab item.
        /// </summary>
        public SelectionManagerViewModel SelectionManager { get; set; }

        /// <summary>
        /// A null type registers the tab shown when nothing applies; any other type is added by
        /// exact type, and adding the same type twice throws.
        /// </summary>
        public void Add(Type type, NSTabViewItem tabViewItem) {
            if (type == null) {
                nullTabItem = tabViewItem;
                return;
            }
            
            typeToTabItem.Add(type, tabViewItem);
        }

        public void AddSpecial(Special special, NSTabViewItem tabViewItem) {
            specialToTabItem.Add(special, tabViewItem);
        }

        public void Clear() {
            typeToTabItem.Clear();
            specialToTabItem.Clear();
            nullTabItem = null;
        }

        public object Convert(object arg) {
            var type = (Type)arg;
            if (type == null) {
                return nullTabItem;
            }
            // Groups are resolved by selection flags. The grid-array flag is tested first, so it
            // wins if both are set. A set flag without a matching AddSpecial call makes the
            // dictionary indexer throw.
            if (type == typeof(DrawableGroup)) {
                if (SelectionManager is null) {
                    return nullTabItem;
                }
                
                if (SelectionManager.ArrayGroupIsSelected) {
                    return specialToTabItem[Special.GridArray];
                }

                if (SelectionManager.CircularArrayGroupIsSelected) {
                    return specialToTabItem[Special.CircularArray];
                }
                
                return nullTabItem;
            }
            if (type == typeof(Image)) {
                // images are hidden from consideration for pane visibility
                return nullTabItem;
            }
            // Lookup is by exact runtime type, so a subclass does not reach its base type's tab.
            // An unregistered type throws KeyNotFoundException.
            return typeToTabItem[type];
        }

        public object ConvertBack(object arg) {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Two-way map between layer view models and table row indices.
    /// </summary>
    public class LayerViewModelToRowIndexConverter : IValueConverter {
        private Dictionary<LayerViewModel, int> viewModelToIndex = new Dictionary<LayerViewModel, int>();
        private Dictionary<int, LayerViewModel> indexToViewModel = new Dictionary<int, LayerViewModel>();

        /// <summary>
        /// Layers and indices must be one-to-one; a repeated layer or index makes Dictionary.Add
        /// throw.
        /// </summary>
        public void Add(LayerViewModel layer, int index) {
            viewModelToIndex.Add(layer, index);
            indexToViewModel.Add(index, layer);
        }

        public void Clear() {
            viewModelToIndex.Clear();
            indexToViewModel.Clear();
        }

        public object Convert(object arg) {
            var viewModel = (LayerViewModel)arg;
            // A layer that was never added throws KeyNotFoundException.
            return viewModelToIndex[viewModel];
        }

        public object ConvertBack(object arg) {
            // The row may arrive boxed as nint (AppKit's NSInteger) or as int; unboxing needs the
            // exact type, so both are handled.
            var rowIndex = arg is nint ? (int)(nint)arg : (int)arg;
            // An index with no layer, such as -1 from a table with no selected row, returns null
            // instead of throwing.
            if (indexToViewModel.TryGetValue(rowIndex, out LayerViewModel viewModel)) {
                return viewModel;
            }

            return null;
        }
    }

    /// <summary>
    /// Two-way map between font family names and the menu items that show them.
    /// </summary>
    public class FontFamilyNameToNSMenuItemConverter : IValueConverter {
        private Dictionary<string, NSMenuItem> nameToMenuItem = new Dictionary<string, NSMenuItem>();
        private Dictionary<NSMenuItem, string> menuItemToName = new Dictionary<NSMenuItem, string>();
        private NSMenuItem defaultItem;

        public NSMenuItem Default {
            get => defaultItem;
            set {
                if (!menuItemToName.ContainsKey(value)) {
                    throw new ArgumentException("Menu item is not in dictionary");
                }
                
                defaultItem = value;
            }
        }

        public void Add(string familyName, NSMenuItem menuItem) {
            nameToMenuItem.Add(familyName, menuItem);
            menuItemToName.Add(menuItem, familyName);
        }

        public void Clear() {
            nameToMenuItem.Clear();
            menuItemToName.Clear();
        }

        public object Convert(object arg) {
            var name = (string)arg;
            // An unknown family name selects Default, which is null until set.
            if (!nameToMenuItem.ContainsKey(name)) {
                return defaultItem;
            }
            
            return nameToMenuItem[name];
        }

        public object ConvertBack(object arg) {
            var menuItem = (NSMenuItem)arg;
            // A menu item that was never added throws KeyNotFoundException.
            return menuItemToName[menuItem];
        }
    }

    /// <summary>
    /// Two-way map between arrowhead types and menu items; an unmapped type gives Default.
    /// </summary>
    public class ArrowheadTypeToMenuItemConverter : IValueConverter {
        private Dictionary<ArrowheadType, NSMenuItem> typeToMenuItem = new Dictionary<ArrowheadType, NSMenuItem>();
        private Dictionary<NSMenuItem, ArrowheadType> menuItemToType = new Dictionary<NSMenuItem, ArrowheadType>();
        private NSMenuItem defaultItem;

        public NSMenuItem Default {
            get => defaultItem;
            set {
                if (!menuItemToType.ContainsKey(value)) {
                    throw new ArgumentException("Menu item is not in dictionary");
                }
                
                defaultItem = value;
            }
        }

        public void Add(ArrowheadType type, NSMenuItem menuItem) {
            typeToMenuItem.Add(type, menuItem);
            menuItemToType.Add(menuItem, type);
        }

        public void Clear() {
            typeToMenuItem.Clear();
            menuItemToType.Clear();
        }

        public object Convert(object arg) {
            var type = (ArrowheadType)arg;
            if (!typeToMenuItem.ContainsKey(type)) {
                return defaultItem;
            }
            
            return typeToMenuItem[type];
        }

        public object ConvertBack(object arg) {
            var menuItem = (NSMenuItem)arg;
            return menuItemToType[menuItem];
        }
    }

    /// <summary>
    /// Two-way map between nullable stroke joins and menu items. A null join maps to a separate
    /// null item kept outside both dictionaries.
    /// </summary>
    public class StrokeJoinToMenuItemConverter : IValueConverter {
        private Dictionary<SKStrokeJoin?, NSMenuItem> typeToMenuItem = new Dictionary<SKStrokeJoin?, NSMenuItem>();
        private Dictionary<NSMenuItem, SKStrokeJoin?> menuItemToType = new Dictionary<NSMenuItem, SKStrokeJoin?>();
        private NSMenuItem defaultItem, nullItem;

        public NSMenuItem Default {
            get => defaultItem;
            set {
                if (!menuItemToType.ContainsKey(value)) {
                    throw new ArgumentException("Menu item is not in dictionary");
                }
                
                defaultItem = value;
            }
        }

        public void Add(SKStrokeJoin? type, NSMenuItem menuItem) {
            if (type is null) {
                nullItem = menuItem;
                return;
            }
            
            typeToMenuItem.Add(type, menuItem);
            menuItemToType.Add(menuItem, type);
        }

        public void Clear() {
            typeToMenuItem.Clear();
            menuItemToType.Clear();
            nullItem = null;
        }

        public object Convert(object arg) {
            var type = (SKStrokeJoin?)arg;
            if (type is null) {
                return nullItem;
            }
            
            // A join with a value but no mapping falls back to Default.
            if (!typeToMenuItem.ContainsKey(type)) {
                return defaultItem;
            }
            
            return typeToMenuItem[type];
        }

        public object ConvertBack(object arg) {
            var menuItem = (NSMenuItem)arg;
            // The null item is tested before the lookup. While no null item is set it is null, so
            // a null menu item also returns null instead of throwing.
            if (Object.Equals(menuItem, nullItem)) {
                return null;
            }
            return menuItemToType[menuItem];
        }
    }

    /// <summary>
    /// Two-way map between nullable stroke caps and menu items, with null kept apart in nullItem as
    /// in the stroke join converter.
    /// </summary>
    public class StrokeCapToMenuItemConverter : IValueConverter {
        private Dictionary<SKStrokeCap?, NSMenuItem> typeToMenuItem = new Dictionary<SKStrokeCap?, NSMenuItem>();
        private Dictionary<NSMenuItem, SKStrokeCap?> menuItemToType = new Dictionary<NSMenuItem, SKStrokeCap?>();
        private NSMenuItem defaultItem, nullItem;

        public NSMenuItem Default {
            get => defaultItem;
            set {
                if (!menuItemToType.ContainsKey(value)) {
                    throw new ArgumentException("Menu item is not in dictionary");
                }
                
                defaultItem = value;
            }
        }

        public void Add(SKStrokeCap? type, NSMenuItem menuItem) {
            if (type is null) {
                nullItem = menuItem;
                return;
            }
            
            typeToMenuItem.Add(type, menuItem);
            menuItemToType.Add(menuItem, type);
        }

        public void Clear() {
            typeToMenuItem.Clear();
            menuItemToType.Clear();
            nullItem = null;
        }

        public object Convert(object arg) {
            var type = (SKStrokeCap?)arg;
            if (type is null) {
                return nullItem;
            }
            
            if (!typeToMenuItem.ContainsKey(type)) {
                return defaultItem;
            }
            
            return typeToMenuItem[type];
        }

        public object ConvertBack(object arg) {
            var menuItem = (NSMenuItem)arg;
            // Tested first so the null item never reaches the reverse dictionary, where it is not
            // stored.
            if (Object.Equals(menuItem, nullItem)) {
                return null;
            }
            return menuItemToType[menuItem];
        }
    }

    /// <summary>
    /// Two-way map between export format types and menu items; unmapped formats give Default.
    /// </summary>
    public class ExportFormatTypeToMenuItemConverter : IValueConverter {
        private Dictionary<ExportDrawingViewModel.ExportFormatType, NSMenuItem> typeToMenuItem = new Dictionary<ExportDrawingViewModel.ExportFormatType, NSMenuItem>();
        private Dictionary<NSMenuItem, ExportDrawingViewModel.ExportFormatType> menuItemToType = new Dictionary<NSMenuItem, ExportDrawingViewModel.ExportFormatType>();
        private NSMenuItem defaultItem;

        public NSMenuItem Default {
            get => defaultItem;
            set {
                if (!menuItemToType.ContainsKey(value)) {
                    throw new ArgumentException("Menu item is not in dictionary");
                }
                
                defaultItem = value;
            }
        }

        public void Add(ExportDrawingViewModel.ExportFormatType type, NSMenuItem menuItem) {
            typeToMenuItem.Add(type, menuItem);
            menuItemToType.Add(menuItem, type);
        }

        public void Clear() {
            typeToMenuItem.Clear();
            menuItemToType.Clear();
        }

        public object Convert(object arg) {
            var type = (ExportDrawingViewModel.ExportFormatType)arg;
            if (!typeToMenuItem.ContainsKey(type)) {
                return defaultItem;
            }
            
            return typeToMenuItem[type];
        }

        public object ConvertBack(object arg) {
            var menuItem = (NSMenuItem)arg;
            // A menu item that was never added throws KeyNotFoundException.
            return menuItemToType[menuItem];
        }
    }

    /// <summary>
    /// Two-way map between dash styles and menu items. It has no Default, so every style passed to
    /// Convert must have been added.
    /// </summary>
    public class DashStyleToNSMenuItemConverter : IValueConverter {
        private Dictionary<DashStyleType, NSMenuItem> dashToMenuItem = new Dictionary<DashStyleType, NSMenuItem>();
        private Dictionary<NSMenuItem, DashStyleType> menuItemToDash = new Dictionary<NSMenuItem, DashStyleType>();

        public void Add(DashStyleType dashStyle, NSMenuItem dashStyleMenuItem) {
            dashToMenuItem.Add(dashStyle, dashStyleMenuItem);
            menuItemToDash.Add(dashStyleMenuItem, dashStyle);
            // make the Default dash style also work with the None one
            if (dashStyle == DashStyleType.Default) {
                // Only the forward map gains None, so that menu item converts back to Default,
                // never to None. Adding None separately after Default throws a duplicate-key
                // ArgumentException.
                dashToMenuItem.Add(DashStyleType.None, dashStyleMenuItem);
            }
        }

        public void Clear() {
            dashToMenuItem.Clear();
            menuItemToDash.Clear();
        }

        public object Convert(object arg) {
            var dashStyle = (DashStyleType)arg;
            return dashToMenuItem[dashStyle];
        }

        public object ConvertBack(object arg) {
            var dashStyleMenuItem = (NSMenuItem)arg;
            return menuItemToDash[dashStyleMenuItem];
        }
    }

    /// <summary>
    /// Maps a bool to an on/off button state. ConvertBack treats every state other than On,
    /// including Mixed, as false.
    /// </summary>
    public class BooleanToButtonStateConverter : IValueConverter {
        public object Convert(object arg) {
            return (bool)arg ? NSCellStateValue.On : NSCellStateValue.Off;
        }

        public object ConvertBack(object arg) {
            return (NSCellStateValue)arg == NSCellStateValue.On;
        }
    }

    public class SKImageToNSImageConverter : IValueConverter {
        public object Convert(object arg) {
            // A null image passes through as null, so bindings can clear the view.
            if (arg is null) {
                return null;
            }

            // The SKImage is copied into a bitmap, then into a CGImage. An empty size lets NSImage
            // take its size from the CGImage's pixel dimensions.
            return new NSImage(Conversions.SKBitmapToCGImage(SKBitmap.FromImage((SKImage)arg)), CGSize.Empty);
        }

        public object ConvertBack(object arg) {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Shared converter instances for bindings. The font family converter keeps its own tables, so
    /// every binding that uses this field sees the same mappings and Default.
    /// </summary>
    public static class ValueConverters {
        public static readonly InvertedBooleanConverter InvertedBooleanConverter = new InvertedBooleanConverter();
        public static readonly RadianToDegreeConverter RadianToDegreeConverter = new RadianToDegreeConverter();
        public static readonly DegreeToRadianConverter DegreeToRadianConverter = new DegreeToRadianConverter();
        public static readonly StringToFloatConverter StringToFloatConverter = new StringToFloatConverter();
        public static readonly FloatToStringConverter FloatToStringConverter = new FloatToStringConverter();
        public static readonly IntToStringConverter IntToStringConverter = new IntToStringConverter();

        public static readonly SKColorToRGBStringConverter SKColorToRGBStringConverter =
            new SKColorToRGBStringConverter();

        public static readonly SKColorToCGColorConverter SKColorToCGColorConverter = new SKColorToCGColorConverter();
        public static readonly SKColorToNSColorConverter SKColorToNSColorConverter = new SKColorToNSColorConverter();
        public static readonly MouseCursorTypeConverter MouseCursorTypeConverter = new MouseCursorTypeConverter();

        public static readonly DashStyleTypeToNSImageConverter DashStyleTypeToNSImageConverter =
            new DashStyleTypeToNSImageConverter();

        public static readonly FontFamilyNameToNSMenuItemConverter FontFamilyNameToNSMenuItemConverter =
            new FontFamilyNameToNSMenuItemConverter();

        public static readonly BooleanToButtonStateConverter BooleanToButtonStateConverter =
            new BooleanToButtonStateConverter();

        public static readonly SKImageToNSImageConverter SKImageToNSImageConverter = new SKImageToNSImageConverter();
    }
}
