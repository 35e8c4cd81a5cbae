/*
 * Defines the object tree of a drawing and how each object is drawn, measured, hit-tested and
 * copied. Each leaf builds its geometry in local coordinates in CreateLocalPath, and GetPath
 * places it with the six-value Transform; Bounds, VisualBounds, Render and HitTest all start from
 * GetPath, so a new path is built on each call. Groups skip their own transform: their path is
 * their children's drawing-space paths, and transforms are passed down to the children. Array
 * groups repeat their first child through drawing-space placement matrices, used alike for path,
 * rendering, hit testing and object count. Copies and saved files go through System.Text.Json with
 * the shared options and the "type" discriminator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using SkiaSharp;
using VectorEditor.Core.Drawing.Toolkit;
using VectorEditor.Core.Rendering;
using VectorEditor.Core.Service;

namespace VectorEditor.Core.Drawing
{
    /// <summary>
    /// An object of a drawing. Its geometry is made in its own coordinates and placed in the
    /// drawing by Transform (scale, skew and translation, as SkiaSharp's matrix). Coordinates grow
    /// right and down.
    /// </summary>
    [JsonPolymorphic(TypeDiscriminatorPropertyName = "type")]
    [JsonDerivedType(typeof(Rect), "rect")]
    [JsonDerivedType(typeof(Ellipse), "ellipse")]
    [JsonDerivedType(typeof(Arc), "arc")]
    [JsonDerivedType(typeof(Polygon), "polygon")]
    [JsonDerivedType(typeof(Path), "path")]
    [JsonDerivedType(typeof(Text), "text")]
    [JsonDerivedType(typeof(Equation), "equation")]
    [JsonDerivedType(typeof(Image), "image")]
    [JsonDerivedType(typeof(DrawableGroup), "group")]
    [JsonDerivedType(typeof(GridArrayGroup), "gridArray")]
    [JsonDerivedType(typeof(CircularArrayGroup), "circularArray")]
    public abstract class DrawableTreeNode
    {
        public SKColor StrokeColor { get; set; } = SKColors.Black;
        public SKColor FillColor { get; set; } = SKColors.Transparent;
        public float StrokeWidth { get; set; } = 1;
        public DashStyleType DashStyle { get; set; } = DashStyleType.Solid;
        public SKStrokeJoin StrokeJoin { get; set; } = SKStrokeJoin.Miter;
        public SKStrokeCap StrokeCap { get; set; } = SKStrokeCap.Butt;
        public bool Hidden { get; set; }

        /// <summary>ScaleX, SkewX, TransX, SkewY, ScaleY, TransY.</summary>
        public float[] Transform { get; set; } = { 1, 0, 0, 0, 1, 0 };

        /// <summary>
        /// The matrix is rebuilt from Transform on each get, with a fixed 0, 0, 1 perspective row.
        /// Setting it replaces the array, so Transform must always hold six values in the order
        /// shown above.
        /// </summary>
        [JsonIgnore]
        public SKMatrix Matrix
        {
            get => new SKMatrix(Transform[0], Transform[1], Transform[2], Transform[3], Transform[4], Transform[5], 0, 0, 1);
            set => Transform = new[] { value.ScaleX, value.SkewX, value.TransX, value.SkewY, value.ScaleY, value.TransY };
        }

        /// <summary>Angle of the object's x axis, in radians.</summary>
        [JsonIgnore]
        public float Rotation => (float)Math.Atan2(Transform[3], Transform[0]);

        /// <summary>The geometry in the object's own coordinates.</summary>
        protected abstract SKPath CreateLocalPath();

        /// <summary>The geometry in drawing coordinates.</summary>
        public virtual SKPath GetPath()
        {
            // The local path is new on each call and is transformed in place. The caller owns the
            // result and must dispose it.
            var path = CreateLocalPath();
            path.Transform(Matrix);
            return path;
        }

        /// <summary>Moves, rotates, scales or flips the object by a drawing-space transform.</summary>
        public virtual void ApplyTransform(SKMatrix m)
        {
            // PostConcat applies m after the current placement, so m works in drawing coordinates.
            // A translation by (5, 0) moves the object 5 units right whatever its rotation.
            Matrix = Matrix.PostConcat(m);
        }

        public void Translate(float dx, float dy)
        {
            ApplyTransform(SKMatrix.CreateTranslation(dx, dy));
        }

        [JsonIgnore]
        public BoundingBox Bounds
        {
            get
            {
                // A path is built and discarded on every read, so reading this in a loop rebuilds
                // the geometry each time.
                using (var path = GetPath())
                {
                    return new BoundingBox(path.Bounds);
                }
            }
        }

        /// <summary>The bounds with the stroke's half width around them.</summary>
        [JsonIgnore]
        public BoundingBox VisualBounds
        {
            get
            {
                var r = Bounds.Rect;
                // Half the stroke sticks out on each side of the outline: a width of 4 adds 2 all
                // round. A zero-width or fully transparent stroke adds nothing.
                var half = HasStroke ? StrokeWidth / 2 : 0;
                r.Inflate(half, half);
                return new BoundingBox(r);
            }
        }

        protected bool HasStroke => StrokeWidth > 0 && StrokeColor.Alpha > 0;

        public virtual void Render(SKCanvas canvas)
        {
            if (Hidden)
            {
                return;
            }
            using (var path = GetPath())
            {
                FillAndStroke(canvas, path);
            }
        }

        protected void FillAndStroke(SKCanvas canvas, SKPath path)
        {
            // The fill is drawn before the stroke, so the stroke lies on top. A fully transparent
            // fill is skipped.
            if (FillColor.Alpha > 0)
            {
                using (var paint = new SKPaint { Color = FillColor, Style = SKPaintStyle.Fill, IsAntialias = true })
                {
                    canvas.DrawPath(path, paint);
                }
            }
            if (HasStroke)
            {
                using (var paint = CreateStrokePaint())
                {
                    canvas.DrawPath(path, paint);
                }
            }
        }

        public SKPaint CreateStrokePaint()
        {
            var paint = new SKPaint
            {
                Color = StrokeColor,
                Style = SKPaintStyle.Stroke,
                StrokeWidth = StrokeWidth,
                StrokeJoin = StrokeJoin,
                StrokeCap = StrokeCap,
                IsAntialias = true
            };
            var dash = DashStyleFactory.Create(DashStyle);
            if (!dash.IsSolid)
            {
                // Dash intervals scale with the stroke width, with widths below 1 using the base
                // lengths: a pattern of 3, 2 at width 4 becomes 12, 8. The offset is not scaled.
                paint.PathEffect = SKPathEffect.CreateDash(dash.Intervals.Select(i => i * Math.Max(1, StrokeWidth)).ToArray(), dash.Offset);
            }
            return paint;
        }

        /// <summary>
        /// True when the point is on the stroke, within the tolerance, or inside a filled object.
        /// </summary>
        public virtual bool HitTest(SKPoint p, float tolerance)
        {
            if (Hidden)
            {
                return false;
            }
            using (var path = GetPath())
            {
                // The interior counts only when the fill is visible; otherwise only the band along
                // the outline is tested.
                if (FillColor.Alpha > 0 && path.Contains(p.X, p.Y))
                {
                    return true;
                }
                // The stroke is widened by the tolerance on each side and turned into a fillable
                // outline. With stroke 2 and tolerance 3 the band is 8 wide, reaching 4 from the
                // centre line. Negative widths are treated as 0.
                using (var paint = new SKPaint { Style = SKPaintStyle.Stroke, StrokeWidth = Math.Max(StrokeWidth, 0) + 2 * tolerance })
                using (var outline = paint.GetFillPath(path))
                {
                    return outline.Contains(p.X, p.Y);
                }
            }
        }

        /// <summary>
        /// Only stroke and fill properties are copied; Hidden and Transform are left as they are.
        /// </summary>
        public void CopyStyleFrom(DrawableTreeNode other)
        {
            StrokeColor = other.StrokeColor;
            FillColor = other.FillColor;
            StrokeWidth = other.StrokeWidth;
            DashStyle = other.DashStyle;
            StrokeJoin = other.StrokeJoin;
            StrokeCap = other.StrokeCap;
        }

        /// <summary>The style the settings give new objects.</summary>
        public void ApplyDefaultStyle()
        {
            // Only the stroke colour, fill colour and stroke width come from the settings; dash,
            // join and cap keep their current values.
            var settings = GlobalServices.Settings;
            StrokeColor = settings.DefaultStrokeColor;
            FillColor = settings.DefaultFillColor;
            StrokeWidth = settings.DefaultStrokeWidth;
        }

        /// <summary>A deep copy.</summary>
        public DrawableTreeNode Clone()
        {
            // The copy is a serialize-then-deserialize round trip. The "type" discriminator keeps
            // the derived class, while [JsonIgnore] members and private fields, such as Image's
            // decoded bitmap, are not carried over.
            return JsonSerializer.Deserialize<DrawableTreeNode>(JsonSerializer.Serialize(this, DrawingJson.Options), DrawingJson.Options);
        }

        /// <summary>The number of objects this node counts as for the trial limit.</summary>
        [JsonIgnore]
        public virtual int ObjectCount => 1;
    }

    public class Rect : DrawableTreeNode
    {
        public float Width { get; set; }
        public float Height { get; set; }
        public float CornerRadius { get; set; }

        /// <summary>
        /// The rectangle's top-left corner is the local origin. A zero or negative CornerRadius
        /// gives square corners.
        /// </summary>
        protected override SKPath CreateLocalPath()
        {
            var path = new SKPath();
            var r = new SKRect(0, 0, Width, Height);
            if (CornerRadius > 0)
            {
                path.AddRoundRect(r, CornerRadius, CornerRadius);
            }
            else
            {
                path.AddRect(r);
            }
            return path;
        }
    }

    public class Ellipse : DrawableTreeNode
    {
        public float RadiusX { get; set; }
        public float RadiusY { get; set; }

        protected override SKPath CreateLocalPath()
        {
            var path = new SKPath();
            // The ellipse is centred on the local origin, so Transform places its centre.
            path.AddOval(new SKRect(-RadiusX, -RadiusY, RadiusX, RadiusY));
            return path;
        }
    }

    /// <summary>An open arc of an ellipse, angles in degrees clockwise from the x axis.</summary>
    public class Arc : DrawableTreeNode
    {
        public float RadiusX { get; set; }
        public float RadiusY { get; set; }
        public float StartAngle { get; set; }
        public float SweepAngle { get; set; } = 90;

        protected override SKPath CreateLocalPath()
        {
            var path = new SKPath();
            // AddArc starts a new contour and does not close it, so the fill, if any, spans the
            // chord.
            path.AddArc(new SKRect(-RadiusX, -RadiusY, RadiusX, RadiusY), StartAngle, SweepAngle);
            return path;
        }
    }

    /// <summary>A regular polygon inscribed in an ellipse, its first corner straight up.</summary>
    public class Polygon : DrawableTreeNode
    {
        public float RadiusX { get; set; }
        public float RadiusY { get; set; }
        public int NumSides { get; set; } = 5;

        protected override SKPath CreateLocalPath()
        {
            var path = new SKPath();
            // Fewer than 3 sides are drawn as a triangle.
            var n = Math.Max(3, NumSides);
            for (int i = 0; i < n; i++)
            {
                // Corners start at −90°, which points up because y grows down. With n = 4, the
                // corners are (0, −RadiusY), (RadiusX, 0), (0, RadiusY) and (−RadiusX, 0).
                var a = -Math.PI / 2 + 2 * Math.PI * i / n;
                var p = new SKPoint((float)(RadiusX * Math.Cos(a)), (float)(RadiusY * Math.Sin(a)));
                if (i == 0)
                {
                    path.MoveTo(p);
                }
                else
                {
                    path.LineTo(p);
                }
            }
            path.Close();
            return path;
        }
    }

    /// <summary>Lines and curves, as SVG path data, with optional arrowheads at its ends.</summary>
    public class Path : DrawableTreeNode
    {
        public string Data { get; set; } = "";
        public ArrowheadType ArrowheadStart { get; set; }
        public ArrowheadType ArrowheadEnd { get; set; }

        public Path()
        {
        }

        /// <summary>
        /// The given path's coordinates become the local geometry as they are, with an identity
        /// Transform.
        /// </summary>
        public Path(SKPath path)
        {
            Data = path.ToSvgPathData();
        }

        protected override SKPath CreateLocalPath()
        {
            // Null data gives an empty path, and so does data that fails to parse, because
            // ParseSvgPathData then returns null.
            return SKPath.ParseSvgPathData(Data ?? "") ?? new SKPath();
        }

        public override void Render(SKCanvas canvas)
        {
            if (Hidden)
            {
                return;
            }
            using (var path = GetPath())
            {
                FillAndStroke(canvas, path);
                // Arrowheads are drawn only when the stroke is visible, after the fill and stroke,
                // from the drawing-space path.
                if ((ArrowheadStart != ArrowheadType.None || ArrowheadEnd != ArrowheadType.None) && HasStroke)
                {
                    Arrowheads.Draw(canvas, this, path);
                }
            }
        }
    }

    /// <summary>
    /// Glyphs: filled with the text colour, the stroke colour, and hit anywhere in their bounds.
    /// </summary>
    public abstract class GlyphsDrawable : DrawableTreeNode
    {
        protected GlyphsDrawable()
        {
            // A zero stroke width keeps VisualBounds at the glyph bounds and frees StrokeColor to
            // serve as the text colour.
            StrokeWidth = 0;
        }

        /// <summary>The glyphs are filled with the text colour, the stroke colour.</summary>
        public override void Render(SKCanvas canvas)
        {
            if (Hidden)
            {
                return;
            }
            using (var path = GetPath())
            using (var paint = new SKPaint { Color = StrokeColor, Style = SKPaintStyle.Fill, IsAntialias = true })
            {
                canvas.DrawPath(path, paint);
            }
        }

        public override bool HitTest(SKPoint p, float tolerance)
        {
            // The whole inflated bounding box counts as a hit, so a point between letters still
            // hits. A tolerance of 3 adds 3 on each side.
            var r = Bounds.Rect;
            r.Inflate(tolerance, tolerance);
            return !Hidden && r.Contains(p);
        }
    }

    /// <summary>Text with its baseline's left end at the origin.</summary>
    public class Text : GlyphsDrawable
    {
        public string Content { get; set; } = "";
        public string FontFamily { get; set; } = "";
        public float FontSize { get; set; } = 24;
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public bool Underline { get; set; }
        public bool Superscript { get; set; }
        public bool Subscript { get; set; }

        private SKTypeface Typeface()
        {
            // An unresolved family falls back to the font manager's default, then to Skia's
            // default typeface.
            return SKTypeface.FromFamilyName(FontFamily,
                Bold ? SKFontStyleWeight.Bold : SKFontStyleWeight.Normal, SKFontStyleWidth.Normal,
                Italic ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright)
                ?? GlobalServices.FontManager?.DefaultTypeface ?? SKTypeface.Default;
        }

        protected override SKPath CreateLocalPath()
        {
            // Super- and subscripts use 0.6 of the font size, moved up 0.4 or down 0.2 of the full
            // size. At FontSize 24 that is 14.4, shifted −9.6 or +4.8.
            var size = Superscript || Subscript ? FontSize * 0.6f : FontSize;
            var shift = Superscript ? -FontSize * 0.4f : Subscript ? FontSize * 0.2f : 0;
            var path = new SKPath();
            using (var paint = new SKPaint { Typeface = Typeface(), TextSize = size })
            {
                // Each '\n' starts a new line one FontSpacing lower. Null or empty content gives
                // one empty line and an empty path.
                var lines = (Content ?? "").Split('\n');
                for (int i = 0; i < lines.Length; i++)
                {
                    var y = shift + i * paint.FontSpacing;
                    using (var line = paint.GetTextPath(lines[i], 0, y))
                    {
                        path.AddPath(line);
                    }
                    if (Underline && lines[i].Length > 0)
                    {
                        // The underline runs from 0.1 to 0.15 of the size below the baseline, as
                        // wide as the measured line. At size 24 it spans y + 2.4 to y + 3.6. Empty
                        // lines get none.
                        path.AddRect(new SKRect(0, y + size * 0.1f, paint.MeasureText(lines[i]), y + size * 0.15f));
                    }
                }
            }
            return path;
        }
    }

    /// <summary>A LaTeX expression and the vector outline LaTeX made of it.</summary>
    public class Equation : GlyphsDrawable
    {
        public string Source { get; set; } = "";
        public string OutlineData { get; set; } = "";

        protected override SKPath CreateLocalPath()
        {
            // Empty or unparseable outline data gives an empty path, as in Path.
            return SKPath.ParseSvgPathData(OutlineData ?? "") ?? new SKPath();
        }
    }

    /// <summary>A bitmap, kept in the drawing as PNG data.</summary>
    public class Image : DrawableTreeNode
    {
        /// <summary>
        /// The bitmap is decoded from PngData on the first render and reused afterwards.
        /// </summary>
        private SKBitmap bitmap;

        public float Width { get; set; }
        public float Height { get; set; }
        public byte[] PngData { get; set; }

        protected override SKPath CreateLocalPath()
        {
            var path = new SKPath();
            path.AddRect(new SKRect(0, 0, Width, Height));
            return path;
        }

        public override void Render(SKCanvas canvas)
        {
            if (Hidden || PngData == null)
            {
                return;
            }
            // Concatenating the matrix lets the bitmap be drawn in local coordinates, stretched
            // into the Width × Height rectangle at the origin.
            bitmap = bitmap ?? SKBitmap.Decode(PngData);
            canvas.Save();
            var m = Matrix;
            canvas.Concat(ref m);
            canvas.DrawBitmap(bitmap, new SKRect(0, 0, Width, Height));
            canvas.Restore();
        }

        public override bool HitTest(SKPoint p, float tolerance)
        {
            using (var path = GetPath())
            {
                // A hit is any point inside the placed rectangle.
                return !Hidden && path.Contains(p.X, p.Y);
            }
        }
    }

    /// <summary>Objects that move and change together.</summary>
    public class DrawableGroup : DrawableTreeNode
    {
        /// <summary>
        /// Children hold drawing-space transforms of their own; the group keeps no offset for them.
        /// </summary>
        public List<DrawableTreeNode> Children { get; set; } = new List<DrawableTreeNode>();

        protected override SKPath CreateLocalPath()
        {
            var path = new SKPath();
            foreach (var c in Children)
            {
                using (var p = c.GetPath())
                {
                    path.AddPath(p);
                }
            }
            return path;
        }

        /// <summary>
        /// The group's own Transform is skipped: the children's paths are already in drawing
        /// coordinates, so applying it again would move them twice.
        /// </summary>
        public override SKPath GetPath() => CreateLocalPath();

        /// <summary>
        /// The transform goes to each child and leaves the group's Transform unchanged, which keeps
        /// the GetPath rule above consistent.
        /// </summary>
        public override void ApplyTransform(SKMatrix m)
        {
            foreach (var c in Children)
            {
                c.ApplyTransform(m);
            }
        }

        public override void Render(SKCanvas canvas)
        {
            if (Hidden)
            {
                return;
            }
            foreach (var c in Children)
            {
                c.Render(canvas);
            }
        }

        public override bool HitTest(SKPoint p, float tolerance) => !Hidden && Children.Any(c => c.HitTest(p, tolerance));

        /// <summary>
        /// Nested groups count their leaves, and an empty group counts 0.
        /// </summary>
        public override int ObjectCount => Children.Sum(c => c.ObjectCount);
    }

    /// <summary>
    /// Repeats its first child: each copy is the child moved by one of the placements.
    /// </summary>
    public abstract class ArrayGroup : DrawableGroup
    {
        /// <summary>
        /// Only the first child is repeated; with no children, Item is null.
        /// </summary>
        [JsonIgnore]
        public DrawableTreeNode Item => Children.FirstOrDefault();

        /// <summary>Transforms that place each copy, the first being the child itself.</summary>
        public abstract IEnumerable<SKMatrix> Placements();

        protected override SKPath CreateLocalPath()
        {
            var path = new SKPath();
            if (Item == null)
            {
                return path;
            }
            // The child's path is already in drawing coordinates, and each placement is applied on
            // top of it as a drawing-space transform.
            using (var p = Item.GetPath())
            {
                foreach (var placement in Placements())
                {
                    var m = placement;
                    path.AddPath(p, ref m);
                }
            }
            return path;
        }

        public override void Render(SKCanvas canvas)
        {
            if (Hidden || Item == null)
            {
                return;
            }
            foreach (var placement in Placements())
            {
                var m = placement;
                canvas.Save();
                // The placement is concatenated before the child draws in drawing coordinates, so
                // each copy appears moved by it.
                canvas.Concat(ref m);
                Item.Render(canvas);
                canvas.Restore();
            }
        }

        public override bool HitTest(SKPoint p, float tolerance)
        {
            if (Hidden || Item == null)
            {
                return false;
            }
            foreach (var m in Placements())
            {
                // The point is mapped back through the inverse placement and tested on the
                // original child. With a placement of (30, 0), the point (35, 5) tests (5, 5). A
                // placement that cannot be inverted is skipped.
                if (m.TryInvert(out var inv) && Item.HitTest(inv.MapPoint(p), tolerance))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Copies multiply the count: a 2×3 grid of one rectangle counts 6.
        /// </summary>
        public override int ObjectCount => (Item?.ObjectCount ?? 0) * Placements().Count();
    }

    /// <summary>Rows and columns of copies, spaced by the gaps between them.</summary>
    public class GridArrayGroup : ArrayGroup
    {
        public int NumRows { get; set; } = 2;
        public int NumColumns { get; set; } = 2;
        public float RowSpacing { get; set; } = 10;
        public float ColumnSpacing { get; set; } = 10;

        public override IEnumerable<SKMatrix> Placements()
        {
            // The step between copies is the child's visual size plus the gap: width 40 with
            // spacing 10 gives columns 50 apart. Row and column counts below 1 are treated as 1,
            // and the first placement is the identity.
            var b = Item.VisualBounds;
            for (int r = 0; r < Math.Max(1, NumRows); r++)
            {
                for (int c = 0; c < Math.Max(1, NumColumns); c++)
                {
                    yield return SKMatrix.CreateTranslation(c * (b.Width + ColumnSpacing), r * (b.Height + RowSpacing));
                }
            }
        }
    }

    /// <summary>Copies around an ellipse, the first at the child's own place.</summary>
    public class CircularArrayGroup : ArrayGroup
    {
        public int NumObjects { get; set; } = 6;
        public float CenterX { get; set; }
        public float CenterY { get; set; }
        public float RadiusX { get; set; } = 100;
        public float RadiusY { get; set; } = 100;
        public bool Rotate { get; set; } = true;
        public bool RestrictToCircle { get; set; } = true;

        public override IEnumerable<SKMatrix> Placements()
        {
            var n = Math.Max(1, NumObjects);
            // RestrictToCircle uses RadiusX for both axes, so RadiusY is ignored.
            var ry = RestrictToCircle ? RadiusX : RadiusY;
            var start = Item.VisualBounds.Center;
            // a0 is the angle of the child's centre around the centre, measured on a unit circle
            // by dividing by the radii. A zero radius divides by 1 instead.
            var a0 = Math.Atan2((start.Y - CenterY) / (ry == 0 ? 1 : ry), (start.X - CenterX) / (RadiusX == 0 ? 1 : RadiusX));
            for (int i = 0; i < n; i++)
            {
                var step = 2 * Math.PI * i / n;
                var a = a0 + step;
                var target = new SKPoint(CenterX + (float)(RadiusX * Math.Cos(a)), CenterY + (float)(ry * Math.Sin(a)));
                // Each copy is translated so the child's centre lands on the point at a0 + 2πi/n.
                // With centre (0, 0), radius 100, the child centred at (100, 0) and n = 4, the
                // targets are (100, 0), (0, 100), (−100, 0) and (0, −100).
                var m = SKMatrix.CreateTranslation(target.X - start.X, target.Y - start.Y);
                if (Rotate)
                {
                    // Rotating copies turn by the step angle in radians around their own new
                    // centre: 90° for the second of four.
                    m = m.PostConcat(SKMatrix.CreateRotation((float)step, target.X, target.Y));
                }
                yield return m;
            }
        }

        public override void ApplyTransform(SKMatrix m)
        {
            // The base call moves the children; the centre is mapped by the same transform so the
            // ring moves with them.
            base.ApplyTransform(m);
            var c = m.MapPoint(CenterX, CenterY);
            CenterX = c.X;
            CenterY = c.Y;
        }
    }

    /// <summary>
    /// The JSON options shared by the native file format and copies of objects.
    /// </summary>
    public static class DrawingJson
    {
        /// <summary>
        /// The native file format and Clone share these options, so both write colours through the
        /// SKColor converter and enums as names.
        /// </summary>
        public static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            WriteIndented = true,
            Converters = { new ViewModels.Loaders.SKColorJsonConverter(), new JsonStringEnumConverter() }
        };
    }
}
