using Grasshopper2.Extensions;
using Grasshopper2.Types.Constraints.Consol;
using Eto.Drawing;
using Arc = Grasshopper2.Types.Constraints.Consol.Arc;
using Circle = Grasshopper2.Types.Constraints.Consol.Circle;
using Line = Grasshopper2.Types.Constraints.Consol.Line;

namespace Grasshopper2.Types.Constraints;

internal static partial class SketchMarkers
{
    private sealed partial class Builder
    {
        /// <summary>
        /// A curve's marks sit at its middle and grow out from it: off a line or a guide to the side it
        /// leans to, off an arc or a bend away from its bow, and off a circle along the diagonal.
        /// </summary>
        private Site CurveSite(Entity curve)
        {
            switch (curve)
            {
                case Line line:
                    return new(MiddleOf(line), Away(Delta(At(line.Start), At(line.End))));
                case Arc arc:
                {
                    var middle = MiddleOf(arc);
                    return new(middle, Unit(Delta(At(arc.Centre), middle), Diagonal));
                }
                case Bend bend:
                {
                    var middle = MiddleOf(bend);
                    var (a, b) = (At(bend.Start), At(bend.End));
                    return new(middle, Unit(Delta(Between(a, b), middle), Away(Delta(a, b))));
                }
                case Circle circle:
                {
                    var centre = At(circle.Centre);
                    var radius = push(sketch[circle.Centre.X] + sketch[circle.Radius], sketch[circle.Centre.Y]).Distance(centre);
                    return new(new PointF(centre.X + radius * Diagonal.Width, centre.Y + radius * Diagonal.Height), Diagonal);
                }
                case Guide guide:
                {
                    var (start, end) = Along(guide);
                    return new(start, Away(Delta(start, end)));
                }
                default:
                    throw new System.ArgumentException("Only curves and guides have a curve site.", nameof(curve));
            }
        }
    }
}
