using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SkiaSharp;

namespace VectorEditor.Core.Service
{
    /// <summary>
    /// Turns a LaTeX expression into a vector outline: the settings' template with the expression
    /// goes to latex, its DVI to dvisvgm (glyphs as paths), and the SVG's glyphs and rules become
    /// one path, with its top left at the origin, two drawing units to the point.
    /// </summary>
    public static class LatexEquationRenderer
    {
        public const string ExpressionPlaceholder = "{0}";
        private const float UnitsPerPoint = 2;

        /// <summary>The outline; throws with LaTeX's message when the expression does not typeset.</summary>
        public static SKPath Render(string expression)
        {
            var runner = GlobalServices.LatexExeRunner;
            var tex = GlobalServices.Settings.LatexEquationTemplate.Replace(ExpressionPlaceholder, expression ?? "");
            var texFile = runner.WriteToTmpFile(tex);
            var dir = Path.GetDirectoryName(texFile);
            var job = Path.Combine(dir, Path.GetFileNameWithoutExtension(texFile));
            string dvi = job + ".dvi", svg = job + ".svg";
            var log = runner.RunLatexExe($"-interaction=nonstopmode -halt-on-error -output-directory=\"{dir}\" \"{texFile}\"", texFile, job + ".aux", job + ".log");
            if (!File.Exists(dvi))
            {
                var error = log.Split('\n').FirstOrDefault(l => l.StartsWith("!", StringComparison.Ordinal))?.TrimStart('!', ' ').Trim();
                throw new InvalidOperationException(error ?? "LaTeX did not run.");
            }
            runner.RunDvisvgm($"--no-fonts --exact-bbox --cache=\"{runner.DvisvgmCacheDir}\" -o \"{svg}\" \"{dvi}\"", dvi);
            if (!File.Exists(svg))
            {
                throw new InvalidOperationException("dvisvgm did not convert LaTeX's output.");
            }
            try
            {
                return Outline(File.ReadAllText(svg));
            }
            finally
            {
                File.Delete(svg);
            }
        }

        /// <summary>The glyphs (used path definitions) and rules of dvisvgm's SVG as one path.</summary>
        private static SKPath Outline(string svgText)
        {
            var root = XDocument.Parse(svgText).Root;
            var glyphs = root.Descendants().Where(e => e.Name.LocalName == "path" && e.Attribute("id") != null)
                .ToDictionary(e => "#" + (string)e.Attribute("id"), e => (string)e.Attribute("d"));
            var path = new SKPath();
            foreach (var e in root.Descendants())
            {
                if (e.Name.LocalName == "use")
                {
                    var href = (string)e.Attributes().First(a => a.Name.LocalName == "href");
                    using (var glyph = SKPath.ParseSvgPathData(glyphs[href]))
                    {
                        glyph.Offset(Number(e, "x"), Number(e, "y"));
                        path.AddPath(glyph);
                    }
                }
                else if (e.Name.LocalName == "rect")
                {
                    path.AddRect(SKRect.Create(Number(e, "x"), Number(e, "y"), Number(e, "width"), Number(e, "height")));
                }
            }
            var b = path.Bounds;
            path.Transform(SKMatrix.CreateTranslation(-b.Left, -b.Top).PostConcat(SKMatrix.CreateScale(UnitsPerPoint, UnitsPerPoint)));
            return path;
        }

        private static float Number(XElement e, string name) => float.Parse((string)e.Attribute(name) ?? "0", CultureInfo.InvariantCulture);
    }
}
