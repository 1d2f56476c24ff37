/*
 * A surface location is given either by parameter or by point.
 */
namespace Grasshopper.Types.Shapes
{
    public enum SurfaceLocusKind { Parameter, Point }
}
