/*
 * Contract for a canvas hint bound to a Canvas: it tests whether it applies to a document object,
 * draws itself at a point with a given font and colour, and reports its text bounds.
 */
using Eto.Drawing;
using Grasshopper.UI.Graphing;
using Grasshopper.Doc;
using Rhino.Geometry;
using Rhino.Geometry.Topology;
using DelaunayGeneration;

namespace Grasshopper.UI.Canvas
{
    public interface IHint
    {
        Grasshopper.UI.Canvas.Canvas Canvas { get; set; }
        bool Applies(IDocumentObject obj);
        void Draw(Context context, Font font, Color colour, PointF point, IDocumentObject obj);
        RectangleF TextBounds { get; }
    }
}
