/*
 * Places LaTeX equations with the equation tool and checks the result. A good expression becomes
 * an Equation object at the clicked drawing point, and bad input adds nothing but a printed
 * explanation. When the global LaTeX template in the settings repeats the expression, the result
 * comes out wider. Place does the clicking on the app thread and returns whatever was printed to
 * standard output meanwhile.
 */
using System;
using System.IO;
using System.Linq;
using SkiaSharp;
using VectorEditor.Core.Drawing;
using VectorEditor.Core.Drawing.Tools;
using VectorEditor.Core.Input;
using VectorEditor.Core.Service;
using VectorEditor.Core.Services.UserSettings;

namespace VectorEditor.Tests
{
    /// <summary>Equations placed by the equation tool, typeset by LaTeX (Debian's latex and dvisvgm).</summary>
    public class EquationTests
    {
        /// <summary>Chooses the equation tool, types the LaTeX and clicks the canvas; returns what was printed.</summary>
        private static string Place(AppHost app, string latex)
        {
            var output = new StringWriter();
            var previous = Console.Out;
            Console.SetOut(output);
            try
            {
                // The tool and its text are chosen first; a left press and release at (100, 100)
                // then places the equation.
                app.Run(() =>
                {
                    var drawing = app.Editor.ViewModel.ActiveDrawing;
                    drawing.ToolManager.ActiveToolType = ToolType.Equation;
                    drawing.ToolManager.EquationToolText = latex;
                    drawing.MouseDown(MouseButton.Left, 100, 100);
                    drawing.MouseUp(MouseButton.Left, 100, 100);
                });
            }
            finally
            {
                // Standard output is restored even if placing throws.
                Console.SetOut(previous);
            }
            return output.ToString();
        }

        private static Equation[] Equations(AppHost app) => app.Run(() => app.Editor.ViewModel.ActiveDrawing.Drawing.AllObjects.OfType<Equation>().ToArray());

        [Fact]
        public void AnEquationBecomesAnOutlinedObjectWhereClicked()
        {
            using (var app = new AppHost())
            {
                Place(app, "x^2 + y^2 = r^2");
                var equation = Assert.Single(Equations(app));
                Assert.Equal("x^2 + y^2 = r^2", equation.Source);
                var bounds = equation.Bounds.Rect;
                // The equation's top-left corner lands on the click point.
                Assert.Equal(new SKPoint(100, 100), bounds.Location);
                // A range is used rather than an exact width, because the typeset width comes from
                // LaTeX.
                Assert.InRange(bounds.Width, 60, 200);
            }
        }

        [Fact]
        public void ABrokenExpressionAddsNothingAndSaysWhy()
        {
            using (var app = new AppHost(input: "\n"))
            {
                var said = Place(app, "\\frac{a");
                Assert.Empty(Equations(app));
                Assert.Contains("LaTeX could not typeset the equation", said);
            }
        }

        [Fact]
        public void LatexGetsTheTemplateOfTheSettings()
        {
            using (var app = new AppHost())
            {
                Place(app, "x");
                var single = Equations(app).Last().Bounds.Width;
                // The template now substitutes the expression three times with spaces between, so
                // the result must be more than three times as wide as the single x.
                GlobalServices.Settings.LatexEquationTemplate = UserSettings.DefaultLatexEquationTemplate.Replace("{0}", "{0} \\quad {0} \\quad {0}");
                try
                {
                    Place(app, "x");
                }
                finally
                {
                    // Settings are global and outlive this AppHost, so the default is put back for
                    // other tests.
                    GlobalServices.Settings.LatexEquationTemplate = UserSettings.DefaultLatexEquationTemplate;
                }
                Assert.True(Equations(app).Last().Bounds.Width > 3 * single);
            }
        }
    }
}
