/*
 * Pushes each control point of a surface along a direction until it meets the nearest obstacle,
 * producing a new NURBS surface. Process sorts the input through SurfaceBroker and hands surfaces
 * to Inflate. Inflate first groups the obstacles into parallel object and type-code arrays via
 * CategoriseObstacles, then records a direction for every control point before moving any of them.
 * Each move comes from ShootRay, which turns the ray into a bounded segment with RayToCurve and
 * keeps the closest hit found by the surface or brep intersection helpers. An optional limit field
 * caps how far each point travels.
 */
using Grasshopper2.Components;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Assistant;
using GrasshopperIO;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System.Collections.Generic;
using Grasshopper2.Data;
using Grasshopper2.Types.Fields;
using System.Linq;
using Rhino.Collections;

// ─────────────────────────────────────────────────────────────
// Namespace holding the Grasshopper 2 components.
// ─────────────────────────────────────────────────────────────
namespace SurfaceComponents.Analysis {
    // ─────────────────────────────────────────────────────────────
    // InflateSurface: Inflate a surface by moving its control points up to a set of obstacles.
    // ─────────────────────────────────────────────────────────────
    [GrasshopperIO.IoId("00000000-211a-4596-b390-8fe72ff92e1d")]
    [Grasshopper2.Author("ObleDor")]
    public sealed class InflateSurface : Component {
        public InflateSurface() : base(new Nomen("Inflate Surface",
                                                 "Inflate a surface by moving its control points up to a set of obstacles.",
                                                 "Surface", "Modifier", 2, Rank.Obscure)) { }

        public InflateSurface(GrasshopperIO.IReader reader) : base(reader) { }

        // ---- inputs -------------------------------------------------------
        protected override void AddInputs(InputAdder inputs) {
            var srfItem = inputs.AddSurface("Surface", "Sf", "Surface to inflate.");
            // The default is a degree-3 plane on WorldZX spanning −5..5 in both directions with 10
            // control points each way.
            srfItem.Set(NurbsSurface.CreateFromPlane(Plane.WorldZX, new Interval(-5, 5), new Interval(-5, 5), 3, 3, 10, 10));

            var obsItem = inputs.AddGeneric("Obstacles", "Ob", "Obstacle shapes.", Grasshopper2.Parameters.Access.Twig);
            // The default sphere is centred at (0, −2, 0) with radius 5, so it cuts through the
            // default plane at y = 0; control points inside that cross-section reach its shell.
            obsItem.Set(new Sphere(new Point3d(0, -2, 0), 5));

            var limField = inputs.AddField("Limit", "Lm", "Optional inflation limit. If omitted, points that do not hit obstacles will not move at all.", Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MayBeMissing);
            limField.Hint = new Grasshopper2.UI.UiNumber(2, 1, 0.1M, 100);

            var dirField = inputs.AddField("Direction", "Dr", "Optional inflation direction. If omitted, the surface normal will be used.", Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MayBeMissing);
        }

        // ---- outputs ------------------------------------------------------
        protected override void AddOutputs(OutputAdder outputs) {
            outputs.AddSurface("Surface", "Sf", "Inflated surface.");
        }

        // ---- evaluation ---------------------------------------------------
        protected override void Process(IDataAccess access) {
            // Inflate treats a null limit field as no limit and a null direction field as an
            // instruction to use the surface normal.
            access.GetItem<object>(0, out var rawSurface);
            access.GetITwig(1, out var rawObstacles);
            access.GetItem<Field>(2, out var limitField);
            access.GetItem<Field>(3, out var dirField);

            // Only a Surf result produces an output; for any other result, including SubD, nothing
            // is set.
            switch (SurfaceBroker.CastOrConvert(rawSurface, out Surface surface, out var brep, out var subD)) {
                case SurfaceLikeType.Surf:
                    access.SetItem(0, Inflate(surface, rawObstacles, limitField, dirField));
                    break;
                case SurfaceLikeType.SubD:
                    break;
            }
        }

        // Static helper for converting the raw obstacles to a more manageable format.
        static void CategoriseObstacles(ITwig obstacles, out object[] oArray, out int[] tArray) {
            // os and ts stay index-aligned. Code 0 marks a Surface (spheres are converted to one),
            // 1 a Brep, 3 a Box and 4 a Mesh (SubDs are meshed first).
            var os = new List<object>();
            var ts = new List<int>();

            // Null items are skipped. The type tests run in this order, so the first matching
            // branch decides the code. An object that no surface assistant can turn into a brep is
            // left out.
            foreach (var o in obstacles.NonNullItems) {
                if (o is Surface) {
                    os.Add(o);
                    ts.Add(0);
                } else if (o is Brep) {
                    os.Add(o);
                    ts.Add(1);
                } else if (o is Sphere) {
                    var s = (Sphere)o;
                    os.Add(s.ToRevSurface());
                    ts.Add(0);
                } else if (o is Box) {
                    os.Add(o);
                    ts.Add(3);
                } else if (o is Mesh) {
                    os.Add(o);
                    ts.Add(4);
                } else if (o is SubD) {
                    os.Add(Mesh.CreateFromSubD((SubD)o));
                    ts.Add(4);
                } else {
                    if (TypeAssistantServer.FindSurfaceAssistant(o) is ISurfaceAssistant assistant) {
                        var brep = assistant.ConvertToBrep(o);
                        if (brep != null) {
                            os.Add(brep);
                            ts.Add(1);
                        }
                    }
                }
            }

            oArray = os.ToArray();
            tArray = ts.ToArray();
        }

        // Inflation engine underpinning this component.
        static NurbsSurface Inflate(Surface surface, ITwig obstacles, Field limitField, Field dirField) {
            CategoriseObstacles(obstacles, out object[] oArray, out int[] tArray);

            var srf = surface.ToNurbsSurface();
            // If the conversion hands back the input object itself, it is duplicated, so moving
            // control points never alters the caller's surface.
            if (srf == surface) srf = srf.Duplicate() as NurbsSurface;

            var cpGrid = new ControlPoint[srf.Points.CountU][];
            var norms = new Vector3d[srf.Points.CountU][];

            // This first pass collects every control point and its direction before any point
            // moves, so all normals are measured on the unmodified surface.
            for (int u = 0; u < srf.Points.CountU; u++) {
                cpGrid[u] = new ControlPoint[srf.Points.CountV];
                norms[u] = new Vector3d[srf.Points.CountV];

                for (int v = 0; v < srf.Points.CountV; v++) {
                    cpGrid[u][v] = srf.Points.GetControlPoint(u, v);

                    if (dirField is null) {
                        // The Greville point's X and Y are the u and v parameters at which the
                        // normal is taken.
                        var gp = srf.Points.GetGrevillePoint(u, v);
                        norms[u][v] = srf.NormalAt(gp.X, gp.Y);
                    }
                    else {
                        // A field direction is sampled at the control point's location and
                        // unitised, so the field's magnitude does not change how far the point
                        // moves.
                        var nor = dirField.VectorAt(cpGrid[u][v].Location);
                        nor.Unitize();
                        norms[u][v] = nor;
                    }
                }
            }

            for (int u = 0; u < srf.Points.CountU; u++) {
                for (int v = 0; v < srf.Points.CountV; v++) {
                    var cp = cpGrid[u][v];
                    var loc = cp.Location;
                    var dir = norms[u][v];
                    // Without a limit field the cap is infinite, so the full distance to a hit is
                    // always used.
                    var lim = double.PositiveInfinity;

                    if (limitField is not null)
                        lim = limitField.ScalarAt(loc);

                    // A hit farther away than lim is cut back to lim: a hit 3 away with lim 2
                    // moves the point 2 along the ray. With no hit, the point moves the full limit
                    // if a limit field exists, and otherwise stays where it is.
                    loc = ShootRay(new Ray3d(loc, dir), oArray, tArray);
                    if (loc.IsValid) {
                        var vec = loc - cp.Location;
                        if (vec.Length > lim) {
                            vec.Unitize();
                            vec *= lim;
                        }

                        cp.Location += vec;
                    }
                    else if (limitField is not null) {
                        cp.Location += dir * lim;
                    }

                    // cp is a struct copy, so the change takes effect only once it is written back
                    // here.
                    srf.Points.SetControlPoint(u, v, cp);
                }
            }

            return srf;
        }

        /// <summary>
        /// Returns the nearest valid hit over all obstacles, measured from the ray start, or
        /// Point3d.Unset if there is none; each obstacle's type code picks the intersection helper.
        /// </summary>
        static Point3d ShootRay(Ray3d ray, object[] obstacles, int[] types) {
            double minD = double.PositiveInfinity;
            var pt = Point3d.Unset;

            for (int i = 0; i < obstacles.Length; i++) {
                var p = Point3d.Unset;

                switch (types[i]) {
                    case 0:
                        p = ShootRayAtSurface(ray, (Surface)obstacles[i]);
                        break;
                    case 1:
                        p = ShootRayAtBrep(ray, (Brep)obstacles[i]);
                        break;
                    case 2:
                        break;
                    case 3:
                        break;
                    case 4:
                        break;
                }

                if (p.IsValid) {
                    var d = p.DistanceTo(ray.Position);
                    if (d < minD) {
                        minD = d;
                        pt = p;
                    }
                }
            }

            return pt;
        }

        static LineCurve RayToCurve(Ray3d ray, GeometryBase g) {
            // GetBoundingBox(false) gives a world-aligned box that may be looser than the exact
            // one, which is enough because the segment only has to reach past the obstacle.
            var bbox = g.GetBoundingBox(false);
            // This Line starts at the ray position and ends one direction vector further on, so
            // its parameters count multiples of the direction's length.
            var line = new Line(ray.Position, ray.Direction);
            var minT = double.NegativeInfinity;

            // minT ends up holding the largest corner projection, the parameter beyond which the
            // whole bounding box lies. If even that is negative, the box is entirely behind the
            // start and no segment is made. Example: a start at the origin, direction (0, 0, 1)
            // and a box spanning z 2..5 give a segment from the origin to (0, 0, 5).
            foreach (var c in bbox.GetCorners())
                minT = System.Math.Max(minT, line.ClosestParameter(c));

            if (minT < 0) return null;
            return new LineCurve(line.PointAt(0), line.PointAt(minT));
        }

        static Point3d ShootRayAtSurface(Ray3d ray, Surface surface) {
            var lc = RayToCurve(ray, surface);
            if (lc is null) return Point3d.Unset;

            // The segment's parameter grows away from the ray start, so the smallest ParameterA
            // below is the first hit along the ray.
            var results = Intersection.CurveSurface(lc, surface, 0.0001, 0.0001);
            if (results is null || results.Count == 0) return Point3d.Unset;

            double minDist = double.PositiveInfinity;
            var pt = Point3d.Unset;
            foreach (var x in results) {
                if (x.ParameterA < minDist) {
                    minDist = x.ParameterA;
                    pt = x.PointA;
                }
            }

            return pt;
        }

        static Point3d ShootRayAtBrep(Ray3d ray, Brep brep) {
            var lc = RayToCurve(ray, brep);
            if (lc is null) return Point3d.Unset;

            // Overlap curves are discarded; only the intersection points are compared, by their
            // distance from the ray start.
            if (!Intersection.CurveBrep(lc, brep, 0.0001, out var _, out Point3d[] ptList))
                return Point3d.Unset;

            if (ptList is null || ptList.Length == 0) return Point3d.Unset;

            double minDist = double.PositiveInfinity;
            var pt = Point3d.Unset;
            foreach (var x in ptList) {
                var d = ray.Position.DistanceTo(x);
                if (d < minDist) {
                    minDist = d;
                    pt = x;
                }
            }

            return pt;
        }
    }
}
