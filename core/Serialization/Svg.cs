/*
 * Converts drawings to and from SVG. The writer turns each layer into a g element and each object
 * into a shape drawn in its own local coordinates, placed by a matrix transform and styled with
 * fill and stroke attributes. The reader reverses this. It builds layers from top-level g elements
 * of class layer and gathers other top-level shapes into one leading layer. Nested g elements pass
 * their style down through Style.With, and each transform list becomes a Skia matrix. Dash styles
 * are written as intervals scaled by stroke width and matched back by dividing; arrowheads travel
 * in a data attribute.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using SkiaSharp;
using VectorEditor.Core.Drawing;
using VectorEditor.Core.Drawing.Toolkit;
using DrawingModel = VectorEditor.Core.Drawing.Drawing;
using Path = VectorEditor.Core.Drawing.Path;

namespace VectorEditor.Core.Serialization
{
    /// <summary>
    /// Writes a drawing as SVG: one g per layer; rect, ellipse, polygon, path, text, image and g
    /// elements, each placed by a matrix transform.
    /// </summary>
    public static class SvgWriter
    {
        /// <summary>
        /// Every written element is created in this namespace. The reader compares only local
        /// names, so it also accepts SVG written without one.
        /// </summary>
        private static readonly XNamespace svg = "http://www.w3.org/2000/svg";
        private static readonly CultureInfo inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// Formats with at most three decimals and always a '.' separator: 1.23456 gives "1.235"
        /// and 2.0 gives "2".
        /// </summary>
        private static string F(float v) => v.ToString("0.###", inv);

        public static string Write(DrawingModel drawing)
        {
            // A drawing without visual bounds gets a 100 by 100 canvas at the origin. The viewBox
            // starts at the bounds' corner, so content at negative coordinates stays in view.
            var bounds = drawing.VisualBounds?.Rect ?? new SKRect(0, 0, 100, 100);
            var root = new XElement(svg + "svg",
                new XAttribute("version", "1.1"),
                new XAttribute("width", F(bounds.Width)),
                new XAttribute("height", F(bounds.Height)),
                new XAttribute("viewBox", $"{F(bounds.Left)} {F(bounds.Top)} {F(bounds.Width)} {F(bounds.Height)}"));
            foreach (var layer in drawing.Layers)
            {
                // The layer's name goes into id and its visibility into display; the reader maps
                // these back to Name and Visible.
                var g = new XElement(svg + "g", new XAttribute("class", "layer"), new XAttribute("id", layer.Name));
                if (!layer.Visible)
                {
                    g.Add(new XAttribute("display", "none"));
                }
                g.Add(layer.Children.Select(Element));
                root.Add(g);
            }
            return new XDocument(new XDeclaration("1.0", "utf-8", null), root).ToString();
        }

        /// <summary>
        /// Shapes are written at their own origin, and the object's position, rotation and scale
        /// come only from the transform attribute added below. Both group kinds return early, so
        /// they carry display but no transform or style attributes.
        /// </summary>
        private static XElement Element(DrawableTreeNode o)
        {
            XElement e;
            switch (o)
            {
                case Rect r:
                    e = new XElement(svg + "rect", new XAttribute("x", "0"), new XAttribute("y", "0"),
                        new XAttribute("width", F(r.Width)), new XAttribute("height", F(r.Height)));
                    // rx and ry are written only for a positive radius. On reading, a missing rx
                    // becomes 0.
                    if (r.CornerRadius > 0)
                    {
                        e.Add(new XAttribute("rx", F(r.CornerRadius)), new XAttribute("ry", F(r.CornerRadius)));
                    }
                    break;
                case Ellipse el:
                    e = new XElement(svg + "ellipse", new XAttribute("cx", "0"), new XAttribute("cy", "0"),
                        new XAttribute("rx", F(el.RadiusX)), new XAttribute("ry", F(el.RadiusY)));
                    break;
                case Polygon p:
                    // A fresh polygon with only the radii and side count yields the outline in
                    // local coordinates, so the object's transform is not applied twice.
                    using (var local = new Polygon { RadiusX = p.RadiusX, RadiusY = p.RadiusY, NumSides = p.NumSides }.GetPath())
                    {
                        e = new XElement(svg + "polygon", new XAttribute("points", string.Join(" ", local.Points.Select(pt => F(pt.X) + "," + F(pt.Y)))));
                    }
                    break;
                case Text t:
                    e = new XElement(svg + "text", new XAttribute("x", "0"), new XAttribute("y", "0"),
                        new XAttribute("font-family", t.FontFamily ?? ""), new XAttribute("font-size", F(t.FontSize)), t.Content);
                    if (t.Bold) e.Add(new XAttribute("font-weight", "bold"));
                    if (t.Italic) e.Add(new XAttribute("font-style", "italic"));
                    if (t.Underline) e.Add(new XAttribute("text-decoration", "underline"));
                    if (t.Superscript) e.Add(new XAttribute("baseline-shift", "super"));
                    if (t.Subscript) e.Add(new XAttribute("baseline-shift", "sub"));
                    break;
                case Image img:
                    // The bytes are embedded as a base64 data URI; null data gives an empty
                    // payload.
                    e = new XElement(svg + "image", new XAttribute("width", F(img.Width)), new XAttribute("height", F(img.Height)),
                        new XAttribute("href", "data:image/png;base64," + Convert.ToBase64String(img.PngData ?? new byte[0])));
                    break;
                // The array is flattened: each placement matrix is applied to its own clone of the
                // item. The reader therefore gets back a plain group of copies, not an array. A
                // null item gives an empty g.
                case ArrayGroup array:
                    e = new XElement(svg + "g");
                    if (array.Item != null)
                    {
                        foreach (var m in array.Placements())
                        {
                            var copy = array.Item.Clone();
                            copy.ApplyTransform(m);
                            e.Add(Element(copy));
                        }
                    }
                    return Hidden(e, o);
                case DrawableGroup group:
                    e = new XElement(svg + "g", group.Children.Select(Element));
                    return Hidden(e, o);
                // An equation is written as its outline path, so reading the file back yields a
                // Path rather than an equation.
                case Equation eq:
                    e = new XElement(svg + "path", new XAttribute("d", eq.OutlineData ?? ""));
                    break;
                default:
                    // The path data is parsed and re-serialized by Skia. Data that cannot be
                    // parsed gives an empty path.
                    using (var local = SKPath.ParseSvgPathData(((Path)o).Data ?? "") ?? new SKPath())
                    {
                        e = new XElement(svg + "path", new XAttribute("d", local.ToSvgPathData()));
                    }
                    break;
            }
            var t0 = o.Transform;
            // The transform is emitted as rows (0 1 2) and (3 4 5) in SVG's column order a b c d e
            // f; the reader's matrix case reverses this. A pure translation by (5,7) gives
            // "matrix(1 0 0 1 5 7)".
            e.Add(new XAttribute("transform", $"matrix({F(t0[0])} {F(t0[3])} {F(t0[1])} {F(t0[4])} {F(t0[2])} {F(t0[5])})"));
            AddStyle(e, o);
            return Hidden(e, o);
        }

        private static XElement Hidden(XElement e, DrawableTreeNode o)
        {
            if (o.Hidden)
            {
                e.Add(new XAttribute("display", "none"));
            }
            return e;
        }

        private static void AddStyle(XElement e, DrawableTreeNode o)
        {
            // Text and equations are painted with their stroke colour. It goes into fill, and no
            // stroke is written; ApplyStyle mirrors this on reading.
            bool textLike = o is Text || o is Equation;
            var fill = textLike ? o.StrokeColor : o.FillColor;
            e.Add(new XAttribute("fill", Color(fill)));
            // Opacity is written only for partial alpha, because alpha 0 already gives "none" and
            // 255 needs no opacity. Alpha 128 gives 128/255, written as "0.502".
            if (fill.Alpha < 255 && fill.Alpha > 0)
            {
                e.Add(new XAttribute("fill-opacity", F(fill.Alpha / 255f)));
            }
            // A stroke width of zero or less is written as no stroke. The reader in turn sets
            // width 0 whenever the stroke colour is transparent.
            if (textLike || o.StrokeWidth <= 0)
            {
                e.Add(new XAttribute("stroke", "none"));
                return;
            }
            e.Add(new XAttribute("stroke", Color(o.StrokeColor)), new XAttribute("stroke-width", F(o.StrokeWidth)),
                new XAttribute("stroke-linejoin", o.StrokeJoin.ToString().ToLowerInvariant()),
                new XAttribute("stroke-linecap", o.StrokeCap == SKStrokeCap.Butt ? "butt" : o.StrokeCap.ToString().ToLowerInvariant()));
            if (o.StrokeColor.Alpha < 255 && o.StrokeColor.Alpha > 0)
            {
                e.Add(new XAttribute("stroke-opacity", F(o.StrokeColor.Alpha / 255f)));
            }
            var dash = DashStyleFactory.Create(o.DashStyle);
            if (!dash.IsSolid)
            {
                // Intervals are scaled by the stroke width, with a floor of 1. Dash {4,2} at width
                // 3 gives "12 6", and at width 0.5 gives "4 2". The reader divides by the same
                // factor.
                e.Add(new XAttribute("stroke-dasharray", string.Join(" ", dash.Intervals.Select(i => F(i * Math.Max(1, o.StrokeWidth))))));
            }
            if (o is Path p && (p.ArrowheadStart != ArrowheadType.None || p.ArrowheadEnd != ArrowheadType.None))
            {
                // Written as two enum names, such as "Solid None"; the path case of the reader
                // parses them back.
                e.Add(new XAttribute("data-arrowheads", p.ArrowheadStart + " " + p.ArrowheadEnd));
            }
        }

        /// <summary>
        /// Writes six lowercase hex digits without alpha, so RGB (255,128,0) gives "#ff8000". Alpha
        /// goes into the opacity attributes instead.
        /// </summary>
        private static string Color(SKColor c) => c.Alpha == 0 ? "none" : $"#{c.Red:x2}{c.Green:x2}{c.Blue:x2}";
    }

    /// <summary>
    /// Reads SVG as far as the writer's elements go: rect, ellipse, circle, path, polygon,
    /// polyline, text, image and g, with transforms and fill and stroke styles.
    /// </summary>
    public static class SvgReader
    {
        private static readonly CultureInfo inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// The root must be an svg element in any namespace. Only top-level elements are scanned
        /// for layers. A layer g's own transform and style are not read: its children start from
        /// Style.Default.
        /// </summary>
        public static DrawingModel Read(string text)
        {
            var root = XDocument.Parse(text).Root;
            if (root == null || root.Name.LocalName != "svg")
            {
                throw new FormatException("Not an SVG document.");
            }
            var drawing = new DrawingModel();
            var layers = new List<Layer>();
            var loose = new Layer();
            foreach (var e in root.Elements())
            {
                if (e.Name.LocalName == "g" && (string)e.Attribute("class") == "layer")
                {
                    // A missing id names the layer "Layer"; only display="none" hides it.
                    var layer = new Layer { Name = (string)e.Attribute("id") ?? "Layer", Visible = (string)e.Attribute("display") != "none" };
                    layer.Children.AddRange(e.Elements().Select(c => ReadElement(c, Style.Default)).Where(o => o != null));
                    layers.Add(layer);
                }
                else if (ReadElement(e, Style.Default) is DrawableTreeNode o)
                {
                    loose.Children.Add(o);
                }
            }
            // Loose shapes go into a leading layer, which is also added when there are no layers,
            // so the result always has at least one layer.
            if (loose.Children.Count > 0 || layers.Count == 0)
            {
                layers.Insert(0, loose);
            }
            drawing.Layers = layers;
            return drawing;
        }

        /// <summary>
        /// Style defaults follow SVG's initial values: black fill, no stroke, width 1, size 16.
        /// With copies the parent and overlays the element's attributes and then its style
        /// declarations. For fill="red" style="fill:blue", blue wins.
        /// </summary>
        private class Style
        {
            public static readonly Style Default = new Style();
            public string Fill = "#000000";
            public string Stroke = "none";
            public float StrokeWidth = 1;
            public float FillOpacity = 1;
            public float StrokeOpacity = 1;
            public string LineJoin = "miter";
            public string LineCap = "butt";
            public string DashArray;
            public string FontFamily = "";
            public float FontSize = 16;

            public Style With(XElement e)
            {
                var s = (Style)MemberwiseClone();
                var props = new Dictionary<string, string>();
                foreach (var a in e.Attributes())
                {
                    props[a.Name.LocalName] = a.Value;
                }
                foreach (var decl in ((string)e.Attribute("style") ?? "").Split(';'))
                {
                    var kv = decl.Split(':');
                    // A declaration that does not split into exactly one name and one value is
                    // skipped, such as one whose value itself contains a colon.
                    if (kv.Length == 2)
                    {
                        props[kv[0].Trim()] = kv[1].Trim();
                    }
                }
                if (props.TryGetValue("fill", out var v)) s.Fill = v;
                if (props.TryGetValue("stroke", out v)) s.Stroke = v;
                if (props.TryGetValue("stroke-width", out v)) s.StrokeWidth = Number(v);
                if (props.TryGetValue("fill-opacity", out v)) s.FillOpacity = Number(v);
                if (props.TryGetValue("stroke-opacity", out v)) s.StrokeOpacity = Number(v);
                if (props.TryGetValue("stroke-linejoin", out v)) s.LineJoin = v;
                if (props.TryGetValue("stroke-linecap", out v)) s.LineCap = v;
                if (props.TryGetValue("stroke-dasharray", out v)) s.DashArray = v;
                if (props.TryGetValue("font-family", out v)) s.FontFamily = v;
                if (props.TryGetValue("font-size", out v)) s.FontSize = Number(v);
                return s;
            }
        }

        /// <summary>
        /// Matches an optional minus, then digits and dots, then an optional exponent. Numbers
        /// therefore splits "10,20 30,40" into four values whatever the separators are, and Number
        /// drops units: "12px" gives 12.
        /// </summary>
        private static readonly Regex number = new Regex(@"-?[\d.]+(e-?\d+)?");

        private static float[] Numbers(string s) => number.Matches(s ?? "").Select(m => float.Parse(m.Value, inv)).ToArray();

        /// <summary>
        /// Gives the first number, or 0 when there is none, so a missing attribute reads as 0.
        /// </summary>
        private static float Number(string s) => Numbers(s).FirstOrDefault();

        private static float Attr(XElement e, string name) => Number((string)e.Attribute(name));

        /// <summary>
        /// The style is computed for every element, groups included, and passed down to children.
        /// Unsupported elements return null, and callers drop them. Shapes are first moved by their
        /// x/y or centre offsets, and the transform attribute is applied afterwards.
        /// </summary>
        private static DrawableTreeNode ReadElement(XElement e, Style parent)
        {
            var style = parent.With(e);
            DrawableTreeNode o;
            switch (e.Name.LocalName)
            {
                case "rect":
                    // Only rx is read, as one radius for both corner directions.
                    o = new Rect { Width = Attr(e, "width"), Height = Attr(e, "height"), CornerRadius = Attr(e, "rx") };
                    o.Translate(Attr(e, "x"), Attr(e, "y"));
                    break;
                case "ellipse":
                    o = new Ellipse { RadiusX = Attr(e, "rx"), RadiusY = Attr(e, "ry") };
                    o.Translate(Attr(e, "cx"), Attr(e, "cy"));
                    break;
                case "circle":
                    o = new Ellipse { RadiusX = Attr(e, "r"), RadiusY = Attr(e, "r") };
                    o.Translate(Attr(e, "cx"), Attr(e, "cy"));
                    break;
                case "path":
                    var data = (string)e.Attribute("d") ?? "";
                    var path = new Path { Data = (SKPath.ParseSvgPathData(data) ?? new SKPath()).ToSvgPathData() };
                    var heads = ((string)e.Attribute("data-arrowheads") ?? "").Split(' ');
                    // Arrowheads are set only when exactly two names both parse; otherwise the
                    // path keeps its defaults.
                    if (heads.Length == 2 && Enum.TryParse(heads[0], out ArrowheadType start) && Enum.TryParse(heads[1], out ArrowheadType end))
                    {
                        path.ArrowheadStart = start;
                        path.ArrowheadEnd = end;
                    }
                    o = path;
                    break;
                case "polygon":
                case "polyline":
                    var numbers = Numbers((string)e.Attribute("points"));
                    using (var p = new SKPath())
                    {
                        // Coordinates are taken in pairs, and an odd trailing number is ignored.
                        // For "0,0 10,0 10,10" the result is M0,0 L10,0 L10,10, and a polygon adds
                        // a close.
                        for (int i = 0; i + 1 < numbers.Length; i += 2)
                        {
                            if (i == 0) p.MoveTo(numbers[0], numbers[1]); else p.LineTo(numbers[i], numbers[i + 1]);
                        }
                        if (e.Name.LocalName == "polygon")
                        {
                            p.Close();
                        }
                        o = new Path(p);
                    }
                    break;
                case "text":
                    // Content is the concatenated text of all descendants. Font family and size
                    // may come from an ancestor g, but the weight, style, decoration and shift
                    // flags are read only from this element.
                    var t = new Text
                    {
                        Content = e.Value,
                        FontFamily = style.FontFamily,
                        FontSize = style.FontSize,
                        Bold = (string)e.Attribute("font-weight") == "bold",
                        Italic = (string)e.Attribute("font-style") == "italic",
                        Underline = (string)e.Attribute("text-decoration") == "underline",
                        Superscript = (string)e.Attribute("baseline-shift") == "super",
                        Subscript = (string)e.Attribute("baseline-shift") == "sub"
                    };
                    t.Translate(Attr(e, "x"), Attr(e, "y"));
                    o = t;
                    break;
                case "image":
                    // Plain href is tried first, then xlink:href. Only base64 data is accepted;
                    // otherwise the image is dropped. The 7 skips the "base64," marker, and the
                    // payload is decoded whatever media type it declares.
                    var href = (string)e.Attribute("href") ?? (string)e.Attribute(XName.Get("href", "http://www.w3.org/1999/xlink")) ?? "";
                    var comma = href.IndexOf("base64,", StringComparison.Ordinal);
                    if (comma < 0)
                    {
                        return null;
                    }
                    o = new Image { Width = Attr(e, "width"), Height = Attr(e, "height"), PngData = Convert.FromBase64String(href.Substring(comma + 7)) };
                    o.Translate(Attr(e, "x"), Attr(e, "y"));
                    break;
                case "g":
                    // Children inherit this g's style. A g with no readable children yields
                    // nothing at all.
                    var children = e.Elements().Select(c => ReadElement(c, style)).Where(c => c != null).ToList();
                    if (children.Count == 0)
                    {
                        return null;
                    }
                    o = new DrawableGroup { Children = children };
                    break;
                default:
                    return null;
            }
            // A group gets no style of its own, because its style has already been passed to its
            // children; it still takes its transform and display.
            if (!(o is DrawableGroup))
            {
                ApplyStyle(o, style);
            }
            o.ApplyTransform(ParseTransform((string)e.Attribute("transform")));
            // Only the display attribute is checked; a display inside the style attribute is not.
            o.Hidden = (string)e.Attribute("display") == "none";
            return o;
        }

        private static void ApplyStyle(DrawableTreeNode o, Style s)
        {
            // The opacity is folded into the colour's alpha. Text and equations take the fill as
            // their stroke colour, and their other stroke settings are left unchanged.
            var fill = ParseColor(s.Fill, s.FillOpacity);
            if (o is Text || o is Equation)
            {
                o.StrokeColor = fill;
                return;
            }
            o.FillColor = fill;
            o.StrokeColor = ParseColor(s.Stroke, s.StrokeOpacity);
            o.StrokeWidth = o.StrokeColor.Alpha == 0 ? 0 : s.StrokeWidth;
            // Unknown join and cap names fall back to miter and butt.
            o.StrokeJoin = s.LineJoin == "round" ? SKStrokeJoin.Round : s.LineJoin == "bevel" ? SKStrokeJoin.Bevel : SKStrokeJoin.Miter;
            o.StrokeCap = s.LineCap == "round" ? SKStrokeCap.Round : s.LineCap == "square" ? SKStrokeCap.Square : SKStrokeCap.Butt;
            if (!string.IsNullOrEmpty(s.DashArray) && s.DashArray != "none")
            {
                // StrokeWidth is assigned above first, because the division needs it: "12 6" at
                // width 3 gives [4,2]. The first type whose intervals equal these values wins;
                // types with null intervals never match, and no match gives Dash.
                var dashes = Regex.Matches(s.DashArray, @"[\d.]+").Select(m => float.Parse(m.Value, inv) / Math.Max(1, o.StrokeWidth)).ToArray();
                o.DashStyle = Enum.GetValues(typeof(DashStyleType)).Cast<DashStyleType>()
                    .FirstOrDefault(d => DashStyleFactory.Create(d).Intervals?.SequenceEqual(dashes) == true, DashStyleType.Dash);
            }
        }

        /// <summary>
        /// Empty or "none" gives transparent. Values SKColor.TryParse rejects are looked up as
        /// SKColors fields ignoring case, so "red" gives SKColors.Red, and unknown names give
        /// black. Opacity 0.5 on an opaque colour gives alpha 128, since Math.Round(127.5) rounds
        /// to even.
        /// </summary>
        private static SKColor ParseColor(string value, float opacity)
        {
            if (string.IsNullOrEmpty(value) || value == "none")
            {
                return SKColors.Transparent;
            }
            if (!SKColor.TryParse(value, out var c))
            {
                var named = typeof(SKColors).GetField(value, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.IgnoreCase);
                c = named != null ? (SKColor)named.GetValue(null) : SKColors.Black;
            }
            return c.WithAlpha((byte)Math.Round(c.Alpha * Math.Clamp(opacity, 0, 1)));
        }

        /// <summary>An SVG transform list: matrix, translate, scale, rotate, skewX, skewY.</summary>
        private static SKMatrix ParseTransform(string value)
        {
            // Each name(args) item is parsed in turn; unknown names or wrong argument counts are
            // skipped. PreConcat makes the rightmost item act first on points. For
            // "translate(10,0) scale(2)", the point (1,0) is scaled to (2,0) and then moved to
            // (12,0).
            var result = SKMatrix.Identity;
            foreach (Match m in Regex.Matches(value ?? "", @"(\w+)\s*\(([^)]*)\)"))
            {
                var a = Numbers(m.Groups[2].Value);
                SKMatrix t;
                switch (m.Groups[1].Value)
                {
                    case "matrix" when a.Length == 6:
                        // SVG's matrix(a b c d e f) maps x to ax+cy+e and y to bx+dy+f, so the
                        // rows are (a c e) and (b d f).
                        t = new SKMatrix(a[0], a[2], a[4], a[1], a[3], a[5], 0, 0, 1);
                        break;
                    case "translate" when a.Length >= 1:
                        // A missing ty is 0, and a missing sy equals sx. Rotate turns about
                        // (cx,cy) only with three arguments; with two, the second is ignored.
                        t = SKMatrix.CreateTranslation(a[0], a.Length > 1 ? a[1] : 0);
                        break;
                    case "scale" when a.Length >= 1:
                        t = SKMatrix.CreateScale(a[0], a.Length > 1 ? a[1] : a[0]);
                        break;
                    case "rotate" when a.Length >= 1:
                        t = a.Length == 3 ? SKMatrix.CreateRotationDegrees(a[0], a[1], a[2]) : SKMatrix.CreateRotationDegrees(a[0]);
                        break;
                    case "skewX" when a.Length == 1:
                        // Skew angles are in degrees and are turned into tangents, so skewX(45)
                        // gives a shear factor of 1.
                        t = SKMatrix.CreateSkew((float)Math.Tan(a[0] * Math.PI / 180), 0);
                        break;
                    case "skewY" when a.Length == 1:
                        t = SKMatrix.CreateSkew(0, (float)Math.Tan(a[0] * Math.PI / 180));
                        break;
                    default:
                        continue;
                }
                result = result.PreConcat(t);
            }
            return result;
        }
    }
}
