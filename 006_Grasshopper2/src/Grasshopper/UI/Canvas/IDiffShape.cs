/*
 * Internal canvas shape tied to a Difference that draws itself on a DiffCanvas, shows a tooltip
 * and measures its distance to a point.
 */
using Eto.Drawing;

using Grasshopper.Doc;

namespace Grasshopper.UI.Canvas
{
    internal interface IDiffShape
    {
        Difference Difference { get; }

        void ShowTooltip(DiffCanvas canvas);
        float DistanceTo(DiffCanvas canvas, PointF locus);
        void Draw(DiffCanvas canvas, Context context);
    }
}
