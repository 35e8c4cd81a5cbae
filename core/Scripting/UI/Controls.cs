namespace VectorEditor.Core.Scripting.UI
{
    /// <summary>
    /// A control of a plugin window as the plugin's Lua code sees it. The platform's control is
    /// in NativeObject; callbacks hold Lua functions.
    /// </summary>
    public abstract class UIElement
    {
        public object NativeObject { get; set; }
    }

    public class Label : UIElement
    {
    }

    public class Textbox : UIElement
    {
    }

    public class Checkbox : UIElement
    {
        public object callback;
    }

    public class Button : UIElement
    {
        public object callback;
    }

    public class Slider : UIElement
    {
        public object callback;
    }

    /// <summary>A colour swatch; its colour in 0–255 channels.</summary>
    public class Swatch : UIElement
    {
        public int a = 255;
        public int r;
        public int g;
        public int b;
    }

    public class RadioGroup : UIElement
    {
        public object selectionChangedCallback;
        public int selected = -1;

        public void SelectionChanged(int id)
        {
            selected = id;
        }
    }
}
