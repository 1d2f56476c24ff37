/*
 * Supplies a delegate that paints a tooltip into an Eto context and rectangle.
 */
using System;
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;

namespace Grasshopper2.Doc.Attributes
{
    public interface ICustomTooltipPainter
    {
        Action<Context, Rectangle> TooltipPainter { get; }
    }
}
