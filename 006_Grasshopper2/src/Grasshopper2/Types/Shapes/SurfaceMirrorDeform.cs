/*
 * Reflects space through the closest location on a brep, sending each point to the other side of
 * its closest point at the same distance. The constructor copies the brep. Store and the reader
 * constructor write and read the brep and the infinite flag under the same keys. CreateMorph hands
 * the stored brep and the flag to a nested SpaceMorph, whose MorphPoint does the per-point work.
 * With the infinite flag set, the reflection uses the plane or the line through the closest point
 * instead of the point itself.
 */
using System;
using Grasshopper2.Extensions;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;

namespace Grasshopper2.Types.Shapes
{
    /// <summary>
    /// Projects a point across a surface.
    /// </summary>
    [IoId("00000000-16c5-4612-b346-7248b5d44fee")]
    public sealed class SurfaceMirrorDeform : Deform
    {
        /// <summary>
        /// The brep is duplicated, so later changes to the caller's brep do not affect this deform.
        /// </summary>
        public SurfaceMirrorDeform(Brep brep, bool infinite)
        {
            Surface = brep.DuplicateBrep();
            Infinite = infinite;
        }

        public SurfaceMirrorDeform(IReader reader)
        {
            // Reading fails with an exception when the stored object is missing or is not a brep.
            Surface = reader.CommonObject("Surface") as Brep ?? throw new Exception("Rhino surface could not be read from file.");
            Infinite = reader.Boolean("Infinite");
        }

        public override void Store(IWriter writer)
        {
            writer.CommonObject("Surface", Surface);
            writer.Boolean("Infinite", Infinite);
        }

        public override string ToString()
        {
            return "Surface Mirror";
        }

        public override string ToStringDetails()
        {
            return ToString();
        }

        public override bool IsValid(out string reasonWhyNot)
        {
            if (Surface == null)
            {
                reasonWhyNot = "Surface is unset.";
                return false;
            }
            if (!Surface.IsValid)
            {
                reasonWhyNot = "Surface is invalid.";
                return false;
            }
            reasonWhyNot = null;
            return true;
        }

        public Brep Surface { get; }
        public bool Infinite { get; }

        public override SpaceMorph CreateMorph()
        {
            return new MirrorMorph(Surface, Infinite);
        }

        sealed class MirrorMorph : SpaceMorph
        {
            public MirrorMorph(Brep brep, bool infinite)
            {
                _brep = brep;
                _infinite = infinite;
            }

            public override Point3d MorphPoint(Point3d point)
            {
                // When the closest-point query fails, the point is returned unchanged. The
                // parameters are discarded, and the returned vector sets the plane normal or the
                // line direction below.
                if (!_brep.ClosestPoint(point, out Point3d closest, out ComponentIndex ci, out var _, out var _, 0.0, out var direction))
                    return point;
                if (_infinite)
                {
                    // A face hit reflects through the plane at the closest point. An edge hit
                    // reflects through the unbounded line along the returned vector. Any other
                    // component keeps the closest point as it is.
                    if (ci.ComponentIndexType == ComponentIndexType.BrepFace)
                    {
                        var plane = new Plane(closest, direction);
                        closest = plane.ClosestPoint(point);
                    }
                    else if (ci.ComponentIndexType == ComponentIndexType.BrepEdge)
                    {
                        var line = new Line(closest, direction);
                        closest = line.ClosestPoint(point, false);
                    }
                }
                // Point reflection about the closest point, computed as 2·closest − point. For
                // example, point (0,0,3) with closest point (0,0,1) gives (0,0,-1).
                return closest + (closest - point);
            }

            readonly Brep _brep;
            readonly bool _infinite;
        }
    }
}
