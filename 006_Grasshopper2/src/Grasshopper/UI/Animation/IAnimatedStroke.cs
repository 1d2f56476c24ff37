/*
 * A stroke with endpoints and a length that appends its span from t0 to t1 to a path.
 */
using Eto.Drawing;

namespace Grasshopper.UI.Animation
{
    public interface IAnimatedStroke
    {
        float Length { get; }

        PointF Point0 { get; }
        PointF Point1 { get; }

        void AppendStroke(GraphicsPath path, double t0, double t1);
    }
}
