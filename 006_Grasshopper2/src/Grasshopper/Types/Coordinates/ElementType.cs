/*
 * Kinds of coordinate element, numbered in groups: scalars, angle, vectors, points.
 */
using System;

namespace Grasshopper.Types.Coordinates
{
    public enum ElementType
    {
        Boolean = 1,
        Integer = 2,
        Number = 3,

        Angle = 10,

        Vector2 = 30,
        Vector3 = 31,

        Point2 = 40,
        Point3 = 41
    }
}
