/*
 * Ties a document object to its canvas geometry through a settable pivot and read-only bounds. It
 * also covers point and rectangle hit tests, tooltip and double-click hooks, layout, invalidation,
 * and drawing with a skin.
 */
using Eto.Drawing;
using Grasshopper.UI.Skinning;

namespace Grasshopper.Doc
{
    public interface IAttributes
    {
        IDocumentObject Owner { get; }

        PointF Pivot { get; set; }

        RectangleF Bounds { get; }

        void Move(float dx, float dy);

        bool IsCoincident(PointF point);
        bool Intersects(RectangleF box);
        bool IsContained(RectangleF box);

        bool ShowTooltipAt(PointF point);
        bool HandleDoubleClick(PointF point);

        void Layout(Shape shape);

        void Invalidate();
        void Draw(Context context, Skin skin);
    }
}
