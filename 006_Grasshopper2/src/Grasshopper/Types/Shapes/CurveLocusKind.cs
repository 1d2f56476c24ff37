/*
 * Ways to specify a curve location: parameter, length, ratio or point.
 */
using Rhino.Geometry;

namespace Grasshopper.Types.Shapes
{
    public enum CurveLocusKind { Parameter, Length, Ratio, Point }
}
