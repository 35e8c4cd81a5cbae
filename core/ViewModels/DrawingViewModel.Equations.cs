using System;
using SkiaSharp;
using VectorEditor.Core.Drawing;
using VectorEditor.Core.Service;

namespace VectorEditor.Core.ViewModels
{
    public partial class DrawingViewModel
    {
        /// <summary>
        /// Adds the LaTeX expression as an equation object at the point. When LaTeX fails, the
        /// person is told why and nothing is added.
        /// </summary>
        public void PlaceEquation(string latex, SKPoint at)
        {
            if (string.IsNullOrWhiteSpace(latex))
            {
                StatusHelpText = "Type the equation first.";
                return;
            }
            SKPath outline;
            try
            {
                outline = LatexEquationRenderer.Render(latex);
            }
            catch (Exception e)
            {
                GlobalServices.DialogOpener.ShowErrorDialog("LaTeX could not typeset the equation: " + e.Message);
                return;
            }
            using (outline)
            {
                var equation = new Equation { Source = latex, OutlineData = outline.ToSvgPathData(), StrokeColor = GlobalServices.Settings.DefaultStrokeColor };
                equation.Translate(at.X, at.Y);
                AddAndSelectObjects(new[] { equation }, "Equation");
            }
        }
    }
}
