using System;
using Eto.Drawing;

namespace Grasshopper.Doc.Attributes
{
    /// <summary>
    /// Provides a custom painter for drawing a tooltip into a rectangle.
    /// </summary>
    public interface ICustomTooltipPainter
    {
        Action<Context, Rectangle> TooltipPainter { get; }
    }
}
