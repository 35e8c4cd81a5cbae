/*
 * Exposes editor operations to Lua through NLua. Each private instance method whose name starts
 * with Lua is registered as a global with an underscore prefix, and optional alias functions give
 * those globals plain names. Setup installs print, a restricted io and the underscore functions,
 * and InstallImmediateModeAliases then adds the plain names. Drawing functions need UseDrawing
 * first, which also resets the stroke, fill and width held in the style path that each new object
 * takes. Window functions work only while a plugin is set, and they go through the platform's
 * ILuaInterfaceUI, keeping each native control in its UIElement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLua;
using SkiaSharp;
using VectorEditor.Core.Drawing;
using VectorEditor.Core.Scripting.UI;
using VectorEditor.Core.ViewModels;
using DrawingModel = VectorEditor.Core.Drawing.Drawing;
using Path = VectorEditor.Core.Drawing.Path;

namespace VectorEditor.Core.Service
{
    /// <summary>
    /// The Lua side of program mode and plugins. Programs and plugins draw with one function per
    /// kind of object (rect, ellipse, arc, polygon, path, text) in the current style (stroke,
    /// fill, strokeWidth); plugins also build their window (addRow, addLabel, addTextBox,
    /// addCheckBox, addButton, addSwatch, addRadioGroup, addRadioOption, addSlider, get, set) and
    /// print to their output window.
    /// </summary>
    public abstract class AbstractLuaInterface
    {
        /// <summary>A compiled chunk, ready to run.</summary>
        public class LuaExecutable
        {
            /// <summary>
            /// The chunk is kept as a plain object, which ExecuteLuaExecutable receives back.
            /// </summary>
            public LuaExecutable(object luaObj)
            {
                LuaObj = luaObj;
            }

            public object LuaObj { get; }
        }

        /// <summary>The Lua names of the interface, one per method named Lua*.</summary>
        private static readonly string[] interfaceNames = typeof(AbstractLuaInterface)
            .GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .Where(m => m.Name.StartsWith("Lua", StringComparison.Ordinal))
            .Select(m => char.ToLowerInvariant(m.Name[3]) + m.Name.Substring(4)).ToArray();

        /// <summary>Each name calls its registered function, looked up when called.</summary>
        private static readonly string aliases = string.Join("\n", interfaceNames.Select(n => $"function {n}(...) return _{n}(...) end"));

        /// <summary>
        /// The Lua state that every registration here targets; the constructor creates it, so Setup
        /// can run on it at once.
        /// </summary>
        protected Lua luaState;
        /// <summary>
        /// The plugin now running, or null; Print and the window functions read it.
        /// </summary>
        protected PluginActionLuaViewModel plugin;
        protected ApplicationViewModel appVm;
        /// <summary>
        /// Null until UseDrawing is called; Add throws while it is null.
        /// </summary>
        private DrawingModel drawing;
        /// <summary>
        /// A path used only to hold the current stroke, fill and width; Add hands it to
        /// CopyStyleFrom of each new object, and UseDrawing resets it.
        /// </summary>
        private readonly Path style = new Path();

        protected AbstractLuaInterface()
        {
            luaState = new Lua();
        }

        /// <summary>Runs the plugin's entry file in a fresh state with the whole interface.</summary>
        public abstract void Execute(PluginActionLuaViewModel plugin, ApplicationViewModel appVm);
        public abstract void Close();
        public abstract void Reset();
        public abstract void ExecuteString(string lua);
        public abstract object ExecuteFunction(string name, bool throwOnUndefined);
        public abstract object ExecuteFunction(string name, bool throwOnUndefined, params object[] args);
        protected abstract void PopulateListFromTableValue(string tableName, string key, List<string> result);
        public abstract LuaExecutable LoadStringForExecution(string lua);
        public abstract void ExecuteLuaExecutable(LuaExecutable exe);
        protected abstract string GetTableValueOrDefault(string tableName, string key, string defaultValue);
        protected abstract void AddGlobal(string name, object value);

        /// <summary>Registers the drawing functions and print in the state.</summary>
        protected void Setup()
        {
            // Only the underscore functions are installed here; plain names such as rect also need
            // InstallImmediateModeAliases.
            SetGlobalCallback(luaState);
            RegisterCommonDelegates(luaState);
        }

        /// <summary>The drawing that the drawing functions add to.</summary>
        public void UseDrawing(DrawingModel drawing)
        {
            this.drawing = drawing;
            // Each new drawing starts from the default style, so colours set by an earlier program
            // do not carry over.
            style.ApplyDefaultStyle();
        }

        /// <summary>Makes the drawing functions callable by their plain names.</summary>
        public void InstallImmediateModeAliases()
        {
            // Each alias looks up its _name global when it is called, so it works only once
            // RegisterCommonDelegates has run on this state.
            LoadCommonInterface(luaState);
        }

        /// <summary>
        /// Calls the function of a global table, when the table has it; its first result, or
        /// null.
        /// </summary>
        public object CallTableFunction(string tableName, string functionName)
        {
            // A missing table, a missing field, or a field that is not a function all give null;
            // the function is called with no arguments.
            if (luaState[tableName] is LuaTable table && table[functionName] is LuaFunction function)
            {
                // A null or empty result array becomes null here.
                return function.Call()?.FirstOrDefault();
            }
            return null;
        }

        /// <summary>A text field of a global table, or the default.</summary>
        public string ReadTableValue(string tableName, string key, string defaultValue) => GetTableValueOrDefault(tableName, key, defaultValue);

        /// <summary>
        /// Lua's io as the Scripting preferences allow it: none, or opening files for reading in
        /// the input folder, by names relative to it.
        /// </summary>
        private const string fileInput = @"
local open, lines, path = io.open, io.lines, _inputFilePath
_inputFilePath = nil
io = path and {
    open = function(name, mode) return open(path(name, mode or 'r'), mode) end,
    lines = function(name, ...) return lines(path(name, 'r'), ...) end
}";

        protected void SetGlobalCallback(Lua lua)
        {
            // Lua's own print is replaced, so output goes to the plugin's output window or to the
            // console.
            lua.RegisterFunction("print", this, typeof(AbstractLuaInterface).GetMethod(nameof(Print), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic));
            // The setting is read once, when the state is set up, so changing it later affects
            // only states set up afterwards.
            if (GlobalServices.Settings.AllowLuaFileInput)
            {
                lua.RegisterFunction("_inputFilePath", this, typeof(AbstractLuaInterface).GetMethod(nameof(InputFilePath), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic));
            }
            // This chunk runs after the registration above. It captures io.open, io.lines and
            // _inputFilePath as locals, then clears that global so scripts cannot call it
            // directly. With the setting off, path is nil, so io itself becomes nil. With it on,
            // io has only open and lines, and each passes the name through InputFilePath.
            lua.DoString(fileInput, "io");
        }

        /// <summary>The file of that name in the input folder (by default the data folder's plugin-input), opened for reading only.</summary>
        private string InputFilePath(string name, string mode)
        {
            var folder = GlobalServices.Settings.LuaFileInputDirectory;
            // An empty setting falls back to plugin-input in the data folder; GetFullPath makes
            // the folder absolute so the prefix test below compares like with like.
            folder = System.IO.Path.GetFullPath(string.IsNullOrEmpty(folder) ? System.IO.Path.Combine(GlobalServices.ApplicationInfo.DataDir, "plugin-input") : folder);
            // A rooted name replaces the folder in Combine, and GetFullPath folds away ..
            // segments, so both cases end up at the prefix test. A null name gives the folder
            // itself, which fails that test.
            var file = System.IO.Path.GetFullPath(System.IO.Path.Combine(folder, name ?? ""));
            // The mode must start with r and lack +, so r and rb pass while r+, w and a throw. The
            // separator appended to the folder keeps a sibling such as plugin-input2 from passing
            // as a prefix.
            if (!mode.StartsWith("r", StringComparison.Ordinal) || mode.Contains('+') || !file.StartsWith(folder + System.IO.Path.DirectorySeparatorChar, StringComparison.Ordinal))
            {
                throw new InvalidOperationException($"Only files in the input folder can be read: {name}");
            }
            return file;
        }

        protected void LoadCommonInterface(Lua lua)
        {
            lua.DoString(aliases, "interface");
        }

        protected void RegisterCommonDelegates(Lua lua)
        {
            foreach (var name in interfaceNames)
            {
                // This reverses the name derivation. interfaceNames lowercases the fourth
                // character of each Lua* method name, so LuaStrokeWidth became strokeWidth; here
                // strokeWidth maps back to LuaStrokeWidth, which is registered as _strokeWidth.
                // Renaming a Lua* method therefore renames its Lua function.
                lua.RegisterFunction("_" + name, this, typeof(AbstractLuaInterface).GetMethod("Lua" + char.ToUpperInvariant(name[0]) + name.Substring(1),
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic));
            }
        }

        protected virtual void LoadMacInterface(Lua lua)
        {
            // showDialog forwards to _showDialog, which is not among the Lua* names, so
            // _showDialog must be a registered global before showDialog is called.
            lua.DoString("function showDialog(dialog, onClose) _showDialog(dialog, onClose) end", "mac");
        }

        /// <summary>Shows a plugin's dialog, described by a table with title and message.</summary>
        protected void ShowDialog(LuaTable dialog, LuaFunction onClose)
        {
            // A title or message field that is not text becomes an empty string.
            var vm = new PluginDialogViewModel
            {
                Title = dialog["title"] as string ?? "",
                Message = dialog["message"] as string ?? ""
            };
            // onClose may be nil; when it is given, it receives the dialog's result.
            GlobalServices.LuaInterfaceUI.ShowDialog(vm, result => onClose?.Call(result));
        }

        private void Print(params object[] values)
        {
            // Values are joined by tabs, with nil standing for null, as Lua's print does.
            var line = string.Join("\t", values.Select(v => v?.ToString() ?? "nil"));
            // With a plugin that has an echo callback, the line and its newline go to that
            // callback; otherwise the line goes to standard output.
            if (plugin?.EchoCallback != null)
            {
                plugin.EchoCallback(line + "\n");
            }
            else
            {
                Console.Out.WriteLine(line);
            }
        }

        #region Drawing functions

        /// <summary>
        /// Every drawing function ends here. Objects are built without a position and then moved by
        /// x and y.
        /// </summary>
        private DrawableTreeNode Add(DrawableTreeNode o, double x, double y)
        {
            if (drawing == null)
            {
                throw new InvalidOperationException("No drawing to draw on.");
            }
            // The count includes the new object's own objects. For an unregistered copy holding 48
            // objects, adding one gives 49 and passes, while at 50 it fails. Registered copies are
            // never limited.
            if (!GlobalServices.LicenseManager.ApplicationLicenseLimits.CanAddObjects(drawing.ObjectCount, o.ObjectCount))
            {
                throw new InvalidOperationException($"The trial version allows only {ApplicationLicenseLimits.MaxObjectsPerDrawing} objects in a drawing.");
            }
            o.CopyStyleFrom(style);
            if (o is Text)
            {
                // Text keeps the colours from the style, but its stroke width is forced to 0 after
                // the style is applied.
                o.StrokeWidth = 0;
            }
            o.Translate((float)x, (float)y);
            drawing.ActiveLayer.AddChild(o);
            // This is raised once per added object, so a loop of many calls raises many changes.
            drawing.RaiseChanged("Program");
            return o;
        }

        /// <summary>
        /// x and y reach Add as a translation of the rect, whose size is set here.
        /// </summary>
        private DrawableTreeNode LuaRect(double x, double y, double w, double h) => Add(new Rect { Width = (float)w, Height = (float)h }, x, y);

        private DrawableTreeNode LuaEllipse(double cx, double cy, double rx, double ry) => Add(new Ellipse { RadiusX = (float)rx, RadiusY = (float)ry }, cx, cy);

        private DrawableTreeNode LuaArc(double cx, double cy, double rx, double ry, double start, double sweep) =>
            Add(new Arc { RadiusX = (float)rx, RadiusY = (float)ry, StartAngle = (float)start, SweepAngle = (float)sweep }, cx, cy);

        /// <summary>
        /// sides is truncated, so 5.9 gives a five-sided polygon.
        /// </summary>
        private DrawableTreeNode LuaPolygon(double cx, double cy, double rx, double ry, double sides) =>
            Add(new Polygon { RadiusX = (float)rx, RadiusY = (float)ry, NumSides = (int)sides }, cx, cy);

        /// <summary>SVG path data, in drawing coordinates.</summary>
        private DrawableTreeNode LuaPath(string data)
        {
            // ParseSvgPathData gives null for data it cannot read, which becomes an
            // ArgumentException. The coordinates are used as given, so Add moves the path by 0,0.
            using (var p = SKPath.ParseSvgPathData(data) ?? throw new ArgumentException("Bad path data: " + data))
            {
                return Add(new Path(p), 0, 0);
            }
        }

        /// <summary>
        /// A size of zero or below falls back to 24, the same as an omitted size; nil content
        /// becomes empty text.
        /// </summary>
        private DrawableTreeNode LuaText(double x, double y, string content, double size = 24) =>
            Add(new Text { Content = content ?? "", FontSize = size > 0 ? (float)size : 24 }, x, y);

        /// <summary>Channels 0–255; the alpha may be left out.</summary>
        private void LuaStroke(double r, double g, double b, double a = 255) => style.StrokeColor = Color(r, g, b, a);

        private void LuaFill(double r, double g, double b, double a = 255) => style.FillColor = Color(r, g, b, a);

        /// <summary>
        /// Negative widths become 0.
        /// </summary>
        private void LuaStrokeWidth(double w) => style.StrokeWidth = (float)Math.Max(0, w);

        private void LuaClear()
        {
            // Only the active layer's children are removed; other layers stay as they are.
            drawing.ActiveLayer.Children.Clear();
            drawing.RaiseChanged("Program");
        }

        /// <summary>
        /// Each channel is clamped to 0–255 and then truncated, so 300 gives 255, -5 gives 0 and
        /// 127.9 gives 127.
        /// </summary>
        private static SKColor Color(double r, double g, double b, double a) =>
            new SKColor((byte)Math.Clamp(r, 0, 255), (byte)Math.Clamp(g, 0, 255), (byte)Math.Clamp(b, 0, 255), (byte)Math.Clamp(a, 0, 255));

        #endregion

        #region Plugin window functions

        /// <summary>
        /// Throws while no plugin is set, so every window function fails without one.
        /// </summary>
        private object Window => plugin?.Window ?? throw new InvalidOperationException("Only a plugin has a window.");
        private static ILuaInterfaceUI UI => GlobalServices.LuaInterfaceUI;

        /// <summary>
        /// Heights of zero or below are sent as -1.
        /// </summary>
        private int LuaAddRow(double height = -1) => UI.WindowAddRow(Window, height > 0 ? (int)height : -1);

        /// <summary>
        /// The element exists before make runs, so the UI can be handed the element for callbacks.
        /// Its NativeObject becomes the control that make returns, which LuaGet, LuaSet and the
        /// radio functions address.
        /// </summary>
        private T Place<T>(T element, Func<object> make) where T : UIElement
        {
            element.NativeObject = make();
            return element;
        }

        private Label LuaAddLabel(string text, double row, double col = 0, double span = 1) =>
            Place(new Label(), () => UI.WindowAddLabel(Window, text ?? "", (int)row, (int)col, Span(span)));

        private Textbox LuaAddTextBox(double row, double col = 0, double span = 1) =>
            Place(new Textbox(), () => UI.WindowAddTextBox(Window, (int)row, (int)col, Span(span)));

        private Checkbox LuaAddCheckBox(string label, LuaFunction callback, double row, double col = 0, double span = 1)
        {
            // The Lua callback is stored on the element, which is passed to the UI together with
            // the new control.
            var c = new Checkbox { callback = callback };
            return Place(c, () => UI.WindowAddCheckBox(Window, label ?? "", c, (int)row, (int)col, Span(span)));
        }

        private Button LuaAddButton(string label, LuaFunction callback, double row, double col = 0, double span = 1)
        {
            var b = new Button { callback = callback };
            return Place(b, () => UI.WindowAddButton(Window, label ?? "", b, (int)row, (int)col, Span(span)));
        }

        private Swatch LuaAddSwatch(double r, double g, double b, double row, double col = 0, double span = 1)
        {
            // Channels are truncated to whole numbers here but not clamped.
            var s = new Swatch { r = (int)r, g = (int)g, b = (int)b };
            return Place(s, () => UI.WindowAddSwatch(Window, s, (int)row, (int)col, Span(span)));
        }

        private RadioGroup LuaAddRadioGroup(bool vertical, LuaFunction callback, double row, double col = 0, double span = 1)
        {
            // The callback is kept for selection changes; options are added afterwards through
            // addRadioOption.
            var g = new RadioGroup { selectionChangedCallback = callback };
            return Place(g, () => UI.WindowAddRadioGroup(Window, vertical, (int)row, (int)col, Span(span)));
        }

        /// <summary>
        /// group must be one returned by addRadioGroup, because its NativeObject is the control
        /// that the option is added to.
        /// </summary>
        private void LuaAddRadioOption(RadioGroup group, double id, string label) => UI.RadioGroupAddOption(group.NativeObject, group, (int)id, label ?? "");

        private void LuaSelectRadioOption(RadioGroup group, double id) => UI.RadioGroupSelectOption(group.NativeObject, group, (int)id);

        private Slider LuaAddSlider(double min, double max, double step, LuaFunction callback, double row, double col = 0, double span = 1)
        {
            var s = new Slider { callback = callback };
            // A step of zero or below becomes 1.
            return Place(s, () => UI.WindowAddSlider(Window, s, (float)min, (float)max, step > 0 ? (float)step : 1, (int)row, (int)col, Span(span)));
        }

        /// <summary>A property of a control, or of the window when the control is nil.</summary>
        private object LuaGet(UIElement element, string name) => UI.GetNativeObjectProperty<object>(element, element?.NativeObject ?? Window, name);

        /// <summary>
        /// A nil element sets a property of the window itself.
        /// </summary>
        private void LuaSet(UIElement element, string name, object value)
        {
            // Lua hands whole numbers as long, others as double; the controls take a float.
            if ((value is double || value is long) && (name == "min" || name == "max" || name == "value"))
            {
                // For example, set(slider, "value", 3) receives long 3 and passes 3f.
                value = Convert.ToSingle(value);
            }
            UI.SetNativeObjectProperty(element, element?.NativeObject ?? Window, name, value);
        }

        private void LuaRedraw() => UI.CallRenderActiveDrawingCallback();

        /// <summary>
        /// Spans below 1 become 1 and larger ones are truncated, so 0.5 gives 1 and 2.7 gives 2.
        /// </summary>
        private static int Span(double span) => span >= 1 ? (int)span : 1;

        #endregion
    }
}
