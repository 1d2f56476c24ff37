/*
 * Checks each shape in a collider list against a list of obstacle shapes and reports, per
 * collider, whether it collides with any obstacle and which obstacles it collides with. Each input
 * value is first converted into a Shape: a point, curve, mesh, brep or multi-brep region, together
 * with a bounding box. Converted arrays are kept in a shared cache keyed by the identity of the
 * input twig. Process calls CollideShapes for every collider and obstacle pair. That call rejects
 * pairs by their bounding boxes, sends negative clearances to point-sampled penetration tests, and
 * otherwise tries an exact intersection at the document tolerance before a distance test against
 * the clearance. Results go out as one boolean and one comma-joined index string per collider.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Components;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Collections;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Shapes;
using static Grasshopper2.Maths;
using Grasshopper2.UI;
using Rhino;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Geometry.Intersect;

namespace IntersectComponents.Physical
{
    [IoId("00000000-1790-4f37-9fc9-2d794f11b66a")]
    [Author("ObleDor")]
    public sealed class CollideWithShapes : Component, IPinCushion
    {
        public CollideWithShapes() : base(new Nomen("Collide With Shapes", "Find collisions between an object and a list of obstacles.",
          "Intersect", "Intersection", 10, Rank.Obscure))
        {
        }

        public CollideWithShapes(IReader reader) : base(reader)
        {
        }

        /// <summary>
        /// Process reads these inputs by position: 0 is the colliders, 1 is the obstacles and 2 is
        /// the clearance, so their order must not change.
        /// </summary>
        protected override void AddInputs(InputAdder inputs)
        {
            // Twig access hands the whole list to one solution, so every collider is tested
            // against every obstacle rather than item by item.
            inputs.AddGeneric("Collider", "Co", "Shape to collide.", Access.Twig, Requirement.MustExist).Set(new Sphere(Point3d.Origin, 3.0));
            inputs.AddGeneric("Obstacles", "Ob", "Obstacles for collision.", Access.Twig, Requirement.MustExist)
                  .Set(new Point3d(-5.0, 5.0, 0.0),
                       new Circle(new Plane(new Point3d(4.0, 0.0, 0.0), Vector3d.ZAxis), 3.0),
                       new Tube(new Plane(new Point3d(0.0, 4.0, 0.0), Vector3d.ZAxis), 5.0, 2.0, 2.0, 0.5));
            // This value becomes the clearance in Process. When it is missing, Process reads the
            // tolerance instead. Intersection tests always use the tolerance, and this value only
            // widens or narrows what counts as a collision.
            inputs.AddNumber("Tolerance", "Tl", "Optional distance tolerance for collision detection. Positive tolerances also count near misses as collisions, negative tolerances only count overlaps deeper than the tolerance. Since only closed shapes can overlap, negative tolerances never yield collisions between points, curves or open surfaces. If omitted, the Absolute Tolerance Pin is used as a fallback.",
              new UiNumber(3, 0.0m, -1.0m, 1.0m), Access.Item, Requirement.MayBeMissing);
        }

        /// <summary>
        /// Output 0 holds one boolean per collider and output 1 holds one index string per
        /// collider, in the same order as the converted colliders.
        /// </summary>
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddBoolean("Collision", "Cl", "True if the collider is within the tolerance distance of any of the obstacles.", Access.Twig);
            // Entries stay null for colliders that hit nothing, because Process only fills an
            // index string when at least one obstacle matched.
            outputs.AddText("Indices", "Ix", "Indices of all obstacles that collide with the shape.", Access.Twig);
        }

        /// <summary>
        /// Declares the absolute tolerance pin as the only supported pin; the tolerance input
        /// description names it as the fallback source.
        /// </summary>
        IEnumerable<Guid> IPinCushion.SupportedPins
        {
            get { yield return AbsoluteTolerancePin.Id; }
        }

        /// <summary>
        /// Index is the position of the item in its input twig, so reported indices refer to the
        /// original list even when null or invalid items are skipped. Data holds a boxed Point3d, a
        /// Curve, a Mesh, a Brep, or a Brep array for Region, matching Kind.
        /// </summary>
        internal struct Shape
        {
            public readonly int Index;
            public readonly object Data;
            public readonly ShapeKind Kind;
            public readonly BoundingBox Box;

            /// <summary>
            /// A one-element array is used so the lazily built mesh can be stored from a readonly
            /// struct, and every copy of the struct shares the same array and therefore the same
            /// cached mesh.
            /// </summary>
            private readonly Mesh[] _mesh;

            /// <summary>
            /// Meshes Brep and Region data on first use and stores the result in the shared slot.
            /// For Point, Curve and Mesh kinds nothing is built and null is returned, so callers
            /// use the Mesh kind's Data directly.
            /// </summary>
            public Mesh TryGetMesh()
            {
                Mesh mesh = _mesh[0];
                if (mesh is null)
                {
                    if (Kind == ShapeKind.Brep)
                    {
                        Mesh[] meshes = ((Brep) Data).ToMeshSafe(MeshingParameters.DefaultAnalysisMesh);
                        // The remaining meshes are appended into the first one, so the first mesh
                        // becomes the combined result for a multi-face brep.
                        mesh = meshes[0];
                        for (int i = 1; i < meshes.Length; i++)
                            mesh.Append(meshes[i]);
                    }
                    else if (Kind == ShapeKind.Region)
                    {
                        // A region starts from an empty mesh and collects the meshes of all its
                        // outer breps, so a single mesh covers every part.
                        mesh = new Mesh();
                        foreach (Brep brep in (Brep[]) Data)
                        {
                            Mesh[] meshes = brep.ToMeshSafe(MeshingParameters.DefaultAnalysisMesh);
                            for (int i = 0; i < meshes.Length; i++)
                                mesh.Append(meshes[i]);
                        }
                    }

                    _mesh[0] = mesh;
                }

                return mesh;
            }

            public Shape(int index, ShapeKind kind, object data, BoundingBox box)
            {
                Index = index;
                Kind = kind;
                Data = data;
                Box = box;
                _mesh = new Mesh[1];
            }

            /// <summary>
            /// The order of the cases matters: the specific value types must come before the
            /// general Curve case, and Extrusion derives from Surface in RhinoCommon, so it must be
            /// matched before Surface. Closed boxes and SubDs become meshes, while spheres, tubes,
            /// extrusions and surfaces become breps.
            /// </summary>
            public static bool TryCreate(int index, object value, out Shape shape, out Message failure)
            {
                shape = default;
                switch (value)
                {
                    case Point2d point2d:
                        // A 2D point is lifted to z = 0, and its box is that single degenerate
                        // point.
                        shape = new Shape(index, ShapeKind.Point, point2d.To3d(), new BoundingBox(point2d.X, point2d.Y, 0.0, point2d.X, point2d.Y, 0.0));
                        break;
                    case TextDot dot:
                        shape = new Shape(index, ShapeKind.Point, dot.Point, new BoundingBox(dot.Point, dot.Point));
                        break;
                    case Point3d point3d:
                        shape = new Shape(index, ShapeKind.Point, point3d, new BoundingBox(point3d, point3d));
                        break;
                    case Line line:
                        shape = new Shape(index, ShapeKind.Curve, new LineCurve(line), line.BoundingBox);
                        break;
                    case Polyline polyline:
                        shape = new Shape(index, ShapeKind.Curve, new PolylineCurve(polyline), polyline.BoundingBox);
                        break;
                    case Circle circle:
                        shape = new Shape(index, ShapeKind.Curve, new ArcCurve(circle), circle.BoundingBox);
                        break;
                    case Arc arc:
                        shape = new Shape(index, ShapeKind.Curve, new ArcCurve(arc), arc.BoundingBox());
                        break;
                    case Rectangle3d rectangle:
                        shape = new Shape(index, ShapeKind.Curve, new PolylineCurve(rectangle.ToPolyline()), rectangle.BoundingBox);
                        break;
                    case Triangle triangle:
                        shape = new Shape(index, ShapeKind.Curve, new PolylineCurve(triangle.ToPolyline()), triangle.BoundingBox);
                        break;
                    case Curve curve:
                        shape = new Shape(index, ShapeKind.Curve, curve, curve.GetBoundingBox(true));
                        break;
                    case Box box:
                        // Converting a box to a closed mesh with one face per side lets the mesh
                        // inside tests and HasInside treat it as a volume.
                        shape = new Shape(index, ShapeKind.Mesh, Mesh.CreateFromBox(box, 1, 1, 1), box.BoundingBox);
                        break;
                    case SubD subD:
                        shape = new Shape(index, ShapeKind.Mesh, Mesh.CreateFromSubD(subD), subD.GetBoundingBox(true));
                        break;
                    case Mesh mesh:
                        shape = new Shape(index, ShapeKind.Mesh, mesh, mesh.GetBoundingBox(true));
                        break;
                    case Sphere sphere:
                        shape = new Shape(index, ShapeKind.Brep, sphere.ToBrep(), sphere.BoundingBox);
                        break;
                    case Tube tube:
                        shape = new Shape(index, ShapeKind.Brep, tube.ToBrep(), tube.BoundingBox);
                        break;
                    case Extrusion extrusion:
                        shape = new Shape(index, ShapeKind.Brep, extrusion.ToBrep(), extrusion.GetBoundingBox(true));
                        break;
                    case Surface surface:
                        shape = new Shape(index, ShapeKind.Brep, surface.ToBrep(), surface.GetBoundingBox(true));
                        break;
                    case Brep brep:
                        shape = new Shape(index, ShapeKind.Brep, brep, brep.GetBoundingBox(true));
                        break;
                    case Region region:
                        // A region with zero outer loops matches neither case and leaves shape at
                        // its default with null Data, which the check after the switch reports as
                        // an invalid shape.
                        switch (region.OuterCount)
                        {
                            case 1:
                                // A single outer loop is stored as a plain Brep so it takes the
                                // cheaper brep paths instead of the region loops.
                                Brep single = region.ToBrep(0);
                                shape = new Shape(index, ShapeKind.Brep, single, single.GetBoundingBox(true));
                                break;

                            case > 1:
                                Brep[] breps = new Brep[region.OuterCount];
                                // The box starts empty and grows with each union, so it encloses
                                // every outer brep of the region.
                                BoundingBox box = BoundingBox.Empty;
                                for (int i = 0; i < breps.Length; i++)
                                {
                                    breps[i] = region.ToBrep(i);
                                    box.Union(breps[i].GetBoundingBox(true));
                                }
                                shape = new Shape(index, ShapeKind.Region, breps, box);
                                break;
                        }
                        break;

                    default:
                        // Types not matched above are offered to the registered curve assistant
                        // first and then to the surface assistant; the first non-null conversion
                        // wins.
                        Type type = value.GetType();
                        TypeAssistantServer.FindCurveAssistant(type, out ICurveAssistant curveAssistant);
                        if (curveAssistant is not null)
                        {
                            Curve assistedCurve = curveAssistant.ConvertToRhinoCurve(value);
                            if (assistedCurve is not null)
                            {
                                shape = new Shape(index, ShapeKind.Curve, assistedCurve, assistedCurve.GetBoundingBox(true));
                                break;
                            }
                        }

                        TypeAssistantServer.FindSurfaceAssistant(type, out ISurfaceAssistant surfaceAssistant);
                        if (surfaceAssistant is not null)
                        {
                            Brep assistedBrep = surfaceAssistant.ConvertToBrep(value);
                            if (assistedBrep is not null)
                            {
                                shape = new Shape(index, ShapeKind.Brep, assistedBrep, assistedBrep.GetBoundingBox(true));
                                break;
                            }
                        }

                        // Only unsupported types return here. Conversions that matched but
                        // produced null are caught by the Data check below.
                        failure = Message.Error("Invalid Data", $"Values of type '{Naming.Format(type)}' cannot be converted into Rhino compliant shapes for collision testing.");
                        return false;
                }

                // Data is null when a conversion such as ToBrep or CreateFromSubD returned null,
                // or when a region had no outer loops.
                if (shape.Data is null)
                {
                    failure = Message.Error("Invalid Shape", "Shape could not be converted into a Rhino compliant shape type.");
                    return false;
                }

                failure = null;
                return true;
            }
        }

        /// <summary>
        /// CollideShapes swaps the pair so that a.Kind is never greater than b.Kind, and
        /// IntersectShapes lists only those ordered pairs. Changing the order of these members
        /// would break that dispatch.
        /// </summary>
        internal enum ShapeKind
        {
            Point,
            Curve,
            Mesh,
            Brep,
            Region
        }

        // It is costly to convert an input to shapes, because input shape objects must be converted into Mesh or Brep,
        // and region objects must be converted into several breps. To avoid this cost for repeated solutions,
        // cache the conversion result for each input data tree.

        private readonly struct CachedTwig
        {
            /// <summary>
            /// The twig is held weakly so the cache does not keep old input data alive. A dead
            /// reference simply never matches again.
            /// </summary>
            public readonly WeakReference<ITwig> Twig;
            public readonly Shape[] Shapes;

            public CachedTwig(ITwig twig, Shape[] shapes)
            {
                Twig = new WeakReference<ITwig>(twig);
                Shapes = shapes;
            }
        }

        /// <summary>
        /// A single static cache shared by every instance of this component and by both inputs. It
        /// is created with capacity 32 and guarded by locking on itself.
        /// </summary>
        private static readonly CircularArray<CachedTwig> _cache = new(32);

        /// <summary>
        /// Returns an empty array when the input is not twig access. Otherwise it returns the
        /// cached array if the same twig object was converted before, or converts and caches it.
        /// The match is by reference, so a new twig with equal contents is converted again.
        /// </summary>
        internal static Shape[] ToShapeArray(IDataAccess access, int index)
        {
            if (access.AccessIn(index) != Access.Twig)
                return [];

            // Check meta data cache
            access.GetITwig(index, out ITwig twig);
            lock (_cache)
            {
                foreach (CachedTwig element in _cache)
                {
                    if (element.Twig.TryGetTarget(out ITwig cache) && ReferenceEquals(cache, twig))
                        return element.Shapes;
                }
            }

            // Collect shapes for this input
            List<Shape> shapesList = new(twig.ItemCount);
            // The loop index i becomes Shape.Index. Null items are skipped without a message, and
            // items that fail conversion add an error message and are also skipped.
            for (int i = 0; i < twig.LeafCount; i++)
            {
                if (twig.NullAt(i))
                    continue;

                if (Shape.TryCreate(i, twig.ItemAt(i), out Shape shape, out Message failure))
                    shapesList.Add(shape);
                else
                    access.AddMessage(failure);
            }
            Shape[] shapes = shapesList.ToArray();

            // Save to cache
            lock (_cache)
                _cache.Add(new CachedTwig(twig, shapes));

            return shapes;
        }

        protected override void Process(IDataAccess access)
        {
            // input
            Shape[] colliders = ToShapeArray(access, 0);
            // With no convertible colliders the method returns before setting any outputs.
            if (colliders.IsNullOrEmpty())
                return;

            Shape[] obstacles = ToShapeArray(access, 1);
            if (obstacles.Length == 0)
            {
                access.AddError("Insufficient Obstacles", "At least one obstacle is required for collision analysis.");
                return;
            }

            // Example: with no input at position 2, the clearance equals the tolerance, so near
            // misses within the tolerance also count as collisions.
            if (!access.GetItem(2, out double clearance))
                access.GetTolerance(out clearance);
            // A NaN or otherwise invalid clearance is replaced by 0.0 with a message, which limits
            // the tests to exact intersections.
            access.Rectify(ref clearance, RhinoMath.IsValidDouble, _ => 0.0, "The tolerance input may not be an invalid number.", "The value of tolerance must be a valid number.");
            // The tolerance is read separately because the intersection routines always use the
            // tolerance, while the clearance only controls approach and penetration.
            access.GetTolerance(out double tolerance);

            // output
            bool[] collisions = new bool[colliders.Length];
            string[] indices = new string[colliders.Length];
            List<int> collidersAndObstacles = new();
            // iterate over each collider for the whole obstacles list
            for (int j = 0; j < colliders.Length; j++)
            {
                // One list is reused for every collider, so it must be cleared before each
                // collider's obstacle pass.
                collidersAndObstacles.Clear();
                foreach (Shape obstacle in obstacles)
                {
                    // Cancellation is checked before every pair, because a single pair test can be
                    // expensive.
                    access.Solution.Token.ThrowIfCancellationRequested();
                    if (CollideShapes(colliders[j], obstacle, clearance, tolerance))
                    {
                        collisions[j] = true;
                        collidersAndObstacles.Add(obstacle.Index);
                    }
                }

                // Example: if obstacles with indices 0 and 2 collide with collider j, indices[j]
                // becomes "0,2".
                if (collidersAndObstacles.Count > 0)
                    indices[j] = string.Join(",", collidersAndObstacles);
            }

            access.SetTwig(0, Garden.TwigFromList(collisions));
            access.SetTwig(1, Garden.TwigFromList(indices));
        }

        /// <summary>
        /// Tolerance for the inside tests in IsDeepInside; the depth check there already handles
        /// distance from the surface.
        /// </summary>
        private const double InsideTolerance = 1.0e-8;
        /// <summary>
        /// Fixed tolerance for mesh clash prediction, so mesh pairs ignore the user tolerance apart
        /// from their containment tests.
        /// </summary>
        private static readonly double MeshIntersectionTolerance = RhinoMath.SqrtEpsilon;

        /// <summary>
        /// The box test grows the gap by the clearance. Example: with a.Box.Max.X = 1 and
        /// b.Box.Min.X = 1.5, a clearance of 0.3 rejects the pair because 1 &lt; 1.2, while 0.6
        /// lets it through because 1 &lt; 0.9 is false. A negative clearance demands a box overlap
        /// deeper than its size. The penetration branch comes before the swap because
        /// PenetrateShapes tests both directions itself.
        /// </summary>
        internal static bool CollideShapes(Shape a, Shape b, double clearance, double tolerance)
        {
            // Quick exclusion using bounding boxes
            if (a.Box.Max.X < b.Box.Min.X - clearance ||
                a.Box.Max.Y < b.Box.Min.Y - clearance ||
                a.Box.Max.Z < b.Box.Min.Z - clearance ||
                a.Box.Min.X > b.Box.Max.X + clearance ||
                a.Box.Min.Y > b.Box.Max.Y + clearance ||
                a.Box.Min.Z > b.Box.Max.Z + clearance)
                return false;

            // Negative clearance means "penetration": a collision must reach into the shape
            // rather than only nearly touching its surface. Such a penetration is only
            // possible when one of the shapes is a closed volume, so test it directly.
            if (clearance < 0.0)
                return PenetrateShapes(a, b, -clearance);

            // Ensure ordinal shape order for a testing matrix with no redundant entries
            if (a.Kind > b.Kind)
                Maths.Swap(ref a, ref b);

            // Two curves with a positive clearance are handled by their curve/curve distance.
            if (a.Kind is ShapeKind.Curve && b.Kind is ShapeKind.Curve && clearance > 0.0)
                return ApproachCurves((Curve) a.Data, (Curve) b.Data, clearance);

            // An exact intersection at the document tolerance counts as a collision whatever the
            // clearance.
            if (IntersectShapes(a, b, tolerance))
                return true;
            // Negative clearances have already returned, so this only stops a zero clearance from
            // moving on to the approach test.
            if (clearance <= 0.0)
                return false;

            // Only positive clearances reach here: shapes that do not intersect still collide if
            // any part comes closer than the clearance.
            return ApproachShapes(a, b, clearance);
        }

        /// <summary>
        /// Expects a.Kind to be no greater than b.Kind. A mesh against a Brep or Region meshes the
        /// other shape through TryGetMesh, and Region against Region reports a hit when any brep of
        /// a collides with region b.
        /// </summary>
        private static bool IntersectShapes(Shape a, Shape b, double tolerance)
        {
            return (a.Kind, b.Kind) switch
            {
                (ShapeKind.Point, ShapeKind.Point) => CollidePointPoint((Point3d) a.Data, (Point3d) b.Data, tolerance),
                (ShapeKind.Point, ShapeKind.Curve) => CollidePointCurve((Point3d) a.Data, (Curve) b.Data, tolerance),
                (ShapeKind.Point, ShapeKind.Mesh) => CollidePointMesh((Point3d) a.Data, (Mesh) b.Data, tolerance),
                (ShapeKind.Point, ShapeKind.Brep) => CollidePointBrep((Point3d) a.Data, (Brep) b.Data, tolerance),
                (ShapeKind.Point, ShapeKind.Region) => CollidePointRegion((Point3d) a.Data, (Brep[]) b.Data, tolerance),
                (ShapeKind.Curve, ShapeKind.Curve) => CollideCurveCurve((Curve) a.Data, (Curve) b.Data, tolerance),
                (ShapeKind.Curve, ShapeKind.Mesh) => CollideCurveMesh((Curve) a.Data, (Mesh) b.Data, tolerance),
                (ShapeKind.Curve, ShapeKind.Brep) => CollideCurveBrep((Curve) a.Data, (Brep) b.Data, tolerance),
                (ShapeKind.Curve, ShapeKind.Region) => CollideCurveRegion((Curve) a.Data, (Brep[]) b.Data, tolerance),
                (ShapeKind.Mesh, ShapeKind.Mesh) => CollideMeshMesh((Mesh) a.Data, (Mesh) b.Data, tolerance),
                (ShapeKind.Mesh, _) => CollideMeshMesh((Mesh) a.Data, b.TryGetMesh(), tolerance),
                (ShapeKind.Brep, ShapeKind.Brep) => CollideBrepBrep((Brep) a.Data, (Brep) b.Data, tolerance),
                (ShapeKind.Brep, ShapeKind.Region) => CollideBrepRegion((Brep) a.Data, (Brep[]) b.Data, tolerance),
                (ShapeKind.Region, ShapeKind.Region) => Array.Exists((Brep[]) a.Data, brep => CollideBrepRegion(brep, (Brep[]) b.Data, tolerance)),
                _ => false
            };
        }

        /// <summary>
        /// The comparison is strict, so with a tolerance of 0 even coincident points do not
        /// collide.
        /// </summary>
        private static bool CollidePointPoint(Point3d a, Point3d b, double tol)
        {
            // Check distance within tolerance
            return a.DistanceTo(b) < tol;
        }

        /// <summary>
        /// A failed closest point search is treated as no collision rather than an error.
        /// </summary>
        private static bool CollidePointCurve(Point3d a, Curve b, double tol)
        {
            // Check closest point distance within tolerance
            if (!b.ClosestPoint(a, out double t))
                return false;
            return a.DistanceTo(b.PointAt(t)) < tol;
        }

        /// <summary>
        /// Solid breps use the inside test, which also accepts points on the boundary, so points
        /// anywhere within the volume collide. Open breps only collide with points near their
        /// surface.
        /// </summary>
        private static bool CollidePointBrep(Point3d a, Brep b, double tol)
        {
            // Inside solid test
            if (b.IsSolid)
                return b.IsPointInside(a, tol, false);
            
            // Surface distance test
            Point3d closest = b.ClosestPoint(a);
            return a.DistanceTo(closest) < tol;
        }

        /// <summary>
        /// Same logic as the brep case: a closed mesh accepts points inside its volume, and an open
        /// mesh only accepts points within the tolerance of its surface.
        /// </summary>
        private static bool CollidePointMesh(Point3d a, Mesh b, double tol)
        {
            // Inside closed mesh test
            if (b.IsClosed)
                return b.IsPointInside(a, tol, false);

            // Mesh distance test
            Point3d closest = b.ClosestPoint(a);
            return a.DistanceTo(closest) < tol;
        }

        /// <summary>
        /// A point collides with a region when it collides with any of its breps.
        /// </summary>
        private static bool CollidePointRegion(Point3d a, Brep[] breps, double tol)
        {
            // Check against all breps in region
            foreach (Brep b in breps)
            {
                if (CollidePointBrep(a, b, tol))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The tolerance is used both as the intersection tolerance and as the overlap tolerance,
        /// so tangent touches and shared segments within it count.
        /// </summary>
        private static bool CollideCurveCurve(Curve a, Curve b, double tol)
        {
            // Intersection test
            CurveIntersections? intersections = Intersection.CurveCurve(a, b, tol, tol);
            return intersections is not null && intersections.Count > 0;
        }

        /// <summary>
        /// Turns the curve into a polyline because the mesh intersection only accepts polylines.
        /// Exact polylines are used as they are, and other curves are tessellated with at most 15
        /// degrees between segments and the tolerance as the tessellation tolerance.
        /// </summary>
        private static bool CollideCurveMesh(Curve a, Mesh b, double tol)
        {
            // Polyline mesh intersection test
            PolylineCurve? pCurve = null;
            Polyline? poly;
            if (a.TryGetPolyline(out poly))
            {
                pCurve = new PolylineCurve(poly);
            }
            else
            {
                pCurve = a.ToPolyline(a.SpanCount, 5, RhinoMath.ToRadians(15.0), 0.0, 0.0, tol, 0.0, 0.0, true);
                if (pCurve is null)
                    return false;
            }

            Point3d[]? pts = Intersection.MeshPolyline(b, pCurve, out _);
            if (pts is not null && pts.Length > 0)
                return true;

            // With no crossing, the curve lies wholly inside or wholly outside the closed mesh, so
            // testing its midpoint decides containment.
            if (b.IsClosed && b.IsPointInside(a.PointAtMid, tol, false))
                return true;

            return false;
        }

        /// <summary>
        /// A curve with no intersection curves or points can still lie entirely inside a solid
        /// brep, which the midpoint test below detects.
        /// </summary>
        private static bool CollideCurveBrep(Curve a, Brep b, double tol)
        {
            // Brep curve intersection
            if (Intersection.CurveBrep(a, b, tol, out Curve[] crvs, out Point3d[] pts))
            {
                if ((crvs is not null && crvs.Length > 0) ||
                    (pts is not null && pts.Length > 0))
                    return true;
            }

            // If no real intersection, test containment if solid
            if (b.IsSolid && b.IsPointInside(a.PointAtMid, tol, false))
                return true;

            return false;
        }

        private static bool CollideCurveRegion(Curve a, Brep[] breps, double tol)
        {
            // Check curve against all breps in region
            foreach (Brep b in breps)
            {
                if (CollideCurveBrep(a, b, tol))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// When the brep intersection call itself fails, the method returns false without trying
        /// the containment tests.
        /// </summary>
        private static bool CollideBrepBrep(Brep a, Brep b, double tol)
        {
            // Surface intersection test
            if (!Intersection.BrepBrep(a, b, tol, out Curve[] crvs, out Point3d[] pts))
                return false;

            if ((crvs is not null && crvs.Length > 0) ||
                (pts is not null && pts.Length > 0))
                return true;

            // Try to detect containment if no surface intersections
            if (a.IsSolid && a.IsPointInside(b.Vertices[0].Location, tol, false))
                return true;
            if (b.IsSolid && b.IsPointInside(a.Vertices[0].Location, tol, false))
                return true;

            return false;
        }

        private static bool CollideBrepRegion(Brep a, Brep[] breps, double tol)
        {
            // Check brep against all breps in region
            foreach (Brep b in breps)
            {
                if (CollideBrepBrep(a, b, tol))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Clash prediction finds touching or crossing faces. Failing that, one closed mesh may
        /// contain the other, which a single vertex test detects.
        /// </summary>
        private static bool CollideMeshMesh(Mesh a, Mesh b, double tol)
        {
            // Mesh mesh intersection
            if (Intersection.MeshMeshPredicate(new[] { a, b }, MeshIntersectionTolerance, out var clashingPairs, null) &&
                clashingPairs is not null && clashingPairs.Length > 0)
                return true;

            // Detect containment if solid
            if (a.IsSolid && a.IsPointInside(b.Vertices.Point3dAt(0), tol, false))
                return true;
            if (b.IsSolid && b.IsPointInside(a.Vertices.Point3dAt(0), tol, false))
                return true;

            return false;
        }

        /// <summary>
        /// Runs only for a positive clearance after an intersection test failed, with a.Kind no
        /// greater than b.Kind. Point colliders measure a direct distance, curve colliders sample
        /// along the curve, and all other pairs are meshed and passed to a clash search with the
        /// clearance as the distance.
        /// </summary>
        private static bool ApproachShapes(Shape a, Shape b, double clearance)
        {
            return a.Kind switch
            {
                // Point shapes: exact distance test against the other shape
                ShapeKind.Point => DistanceToShape((Point3d) a.Data, b) < clearance,
                
                // Curve shapes: sample along the curve
                ShapeKind.Curve => ApproachCurve((Curve) a.Data, b, clearance),

                // Mesh shapes: use clash detection for mesh to mesh approach check
                _ => ApproachMeshMesh()
            };

            bool ApproachMeshMesh()
            {
                // Brep and Region shapes are meshed on first use here, and the mesh is cached
                // inside the Shape for later pairs.
                Mesh? mesh = a.Kind is ShapeKind.Mesh ? (Mesh) a.Data : a.TryGetMesh();
                Mesh? other = b.Kind is ShapeKind.Mesh ? (Mesh) b.Data : b.TryGetMesh();
                if (mesh is null || other is null)
                    return false;

                // At most one clash is requested, because a single clash within the clearance is
                // enough to report a collision.
                Rhino.Geometry.Intersect.MeshClash[] clashes = Rhino.Geometry.Intersect.MeshClash.Search(mesh, other, clearance, 1);
                return clashes is not null && clashes.Length > 0;
            }
        }

        /// <summary>
        /// Sampled points farther than the threshold are dropped. Points between the clearance and
        /// the threshold are kept and refined with Approaches after the sampling loop, so a closest
        /// approach that falls between samples is still found.
        /// </summary>
        private static bool ApproachCurve(Curve curve, Shape shape, double clearance)
        {
            // A curve collides if any sampled point comes within clearance of the shape.
            // Shortcut for curve to curve due to the potential existance of a tangent intersection.
            if (shape.Kind is ShapeKind.Curve)
                return ApproachCurves(curve, (Curve) shape.Data, clearance);

            double length = curve.GetLength();
            // A zero-length curve behaves like a point, so its start point alone is tested.
            if (length <= 0.0)
            {
                if (TryClosestPoint(curve.PointAtStart, shape, out Point3d single))
                    return curve.PointAtStart.DistanceTo(single) < clearance;

                return false;
            }

            // Sample the curve about once per clearance distance, using between 8 and 512 samples.
            // The per sample threshold also covers the worst case where the closest obstacle
            // point sits at the middle of two samples.
            int parts = (int) Math.Ceiling(length / clearance);
            // Example: length 10 with clearance 0.5 gives 20 parts and a threshold of 0.75. Length
            // 1 with clearance 1 gives 1 part, raised to 8, and a threshold of 1.0625. Length 100
            // with clearance 0.01 gives 10000 parts, capped at 512.
            parts = Math.Min(Math.Max(parts, 8), 512);
            // Including the ends yields parts + 1 parameters, so both curve ends are sampled.
            double[]? ts = curve.DivideByCount(parts, true);
            if (ts is null)
                return false;
            double threshold = clearance + 0.5 * (length / parts);
            // Samples within the threshold are refined afterwards. The list is created
            // lazily to avoid any list allocation for collisions found early.
            List<Point3d>? near = null;
            foreach (double t in ts)
            {
                Point3d point = curve.PointAt(t);
                if (!TryClosestPoint(point, shape, out Point3d closest))
                    continue;

                double distance = point.DistanceTo(closest);
                if (distance < clearance)
                    return true;
                if (distance < threshold)
                    (near ??= new()).Add(point);
            }
            if (near is null)
                return false;

            foreach (Point3d point in near)
            {
                if (Approaches(curve, point, shape, clearance))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The search is limited to the clearance distance, so it returns false when no pair of
        /// points lies within it. The strict comparison then excludes pairs exactly at the
        /// clearance.
        /// </summary>
        private static bool ApproachCurves(Curve a, Curve b, double clearance)
        {
            if (!a.ClosestPoints(new GeometryBase[] {b}, out Point3d pointA, out Point3d pointB, out _, clearance))
                return false;

            return pointA.DistanceTo(pointB) < clearance;
        }

        /// <summary>
        /// Each step projects the current curve point onto the shape and then projects that result
        /// back onto the curve.
        /// </summary>
        private static bool Approaches(Curve curve, Point3d point, Shape shape, double clearance)
        {
            // Refine the closest point pair between the curve and the shape through
            // alternating projections between the two geometries. The refinement stops
            // when the projection barely progresses or after a fixed number of iterations,
            // in which case no collision is reported.
            const int Iterations = 8;
            for (int n = 0; n < Iterations; n++)
            {
                if (!TryClosestPoint(point, shape, out Point3d closest))
                    return false;

                double distance = point.DistanceTo(closest);
                if (distance < clearance)
                    return true;
                if (!curve.ClosestPoint(closest, out double t))
                    return false;

                Point3d approach = curve.PointAt(t);
                // Example: with a distance of 1.0 and a clearance of 0.5, the refinement stops
                // once a step moves the curve point less than 0.005.
                if (approach.DistanceTo(point) < 0.01 * (distance - clearance))
                    return false; // The projection barely progressed and exceeds clearance.
                point = approach;
            }
            return false;
        }

        /// <summary>
        /// MaxValue makes any comparison against a clearance fail when no closest point exists.
        /// </summary>
        private static double DistanceToShape(Point3d point, Shape shape)
        {
            // Distance from a point to a shape object
            if (!TryClosestPoint(point, shape, out Point3d closest))
                return double.MaxValue;

            return point.DistanceTo(closest);
        }

        /// <summary>
        /// Point shapes return their own location. Curves return an invalid point when projection
        /// fails, and regions return the nearest valid point over all their breps. The return value
        /// reports whether a valid point was found.
        /// </summary>
        private static bool TryClosestPoint(Point3d point, Shape shape, out Point3d closest)
        {
            closest = Point3d.Unset;
            switch (shape.Kind)
            {
                case ShapeKind.Point: closest = (Point3d) shape.Data; break;
                case ShapeKind.Curve:
                    Curve curve = (Curve) shape.Data;
                    if (curve.ClosestPoint(point, out double t))
                        closest = curve.PointAt(t);

                    break;

                case ShapeKind.Mesh: closest = ((Mesh) shape.Data).ClosestPoint(point); break;
                case ShapeKind.Brep: closest = ((Brep) shape.Data).ClosestPoint(point); break;
                case ShapeKind.Region:
                    double minDist = double.MaxValue;
                    foreach (Brep brep in (Brep[]) shape.Data)
                    {
                        Point3d p = brep.ClosestPoint(point);
                        if (!p.IsValid)
                            continue;

                        double d = point.DistanceTo(p);
                        if (d < minDist)
                        {
                            minDist = d;
                            closest = p;
                        }
                    }
                    break;
            }

            return closest.IsValid;
        }

        /// <summary>
        /// Only closed meshes and solid breps have an inside, so each shape is tested against the
        /// other only when the other can be penetrated. When neither has an inside, the pair never
        /// collides.
        /// </summary>
        private static bool PenetrateShapes(Shape a, Shape b, double depth)
        {
            if (HasInside(b) && Penetrates(a, b, depth))
                return true;
            if (HasInside(a) && Penetrates(b, a, depth))
                return true;

            return false;
        }

        /// <summary>
        /// Region shapes report no inside here, even when their breps are solid.
        /// </summary>
        private static bool HasInside(Shape shape)
        {
            return shape.Kind switch
            {
                ShapeKind.Mesh => ((Mesh) shape.Data).IsClosed,
                ShapeKind.Brep => ((Brep) shape.Data).IsSolid,
                _ => false
            };
        }

        /// <summary>
        /// The penetrating shape is reduced to sample points, which are each tested for lying
        /// deeper than the depth inside the solid.
        /// </summary>
        private static bool Penetrates(Shape shape, Shape solid, double depth)
        {
            // Only points inside the solid's bounding box shrunk by the depth can lie
            // deeper than the depth inside the solid.
            BoundingBox box = solid.Box;
            // Inflating by a negative amount shrinks the box on every side. Example: a solid box
            // from 0 to 1 on each axis with depth 0.6 gives a min of 0.6 and a max of 0.4, so the
            // check below rejects it.
            box.Inflate(-depth);
            if (box.Min.X > box.Max.X || box.Min.Y > box.Max.Y || box.Min.Z > box.Max.Z)
                return false; // The clearance margin exceeds the whole solid.

            switch (shape.Kind)
            {
                case ShapeKind.Point:
                    Point3d point = (Point3d) shape.Data;
                    return box.Contains(point) && IsDeepInside(point, solid, depth);

                case ShapeKind.Curve:
                    return PenetratesCurve((Curve) shape.Data, solid, depth, box);

                case ShapeKind.Mesh:
                    return PenetratesMesh((Mesh) shape.Data, solid, depth, box);

                default: // Brep or Region, compared via a temporary mesh
                    // Brep and Region shapes are meshed, and their vertices and faces are sampled
                    // like any other mesh.
                    return PenetratesMesh(shape.TryGetMesh(), solid, depth, box);
            }
        }

        /// <summary>
        /// Example: a curve of length 5 with depth 0.1 gives 50 parts and 51 samples. The count is
        /// kept between 1 and 1000, and DivideByCount includes both ends.
        /// </summary>
        private static bool PenetratesCurve(Curve curve, Shape solid, double depth, BoundingBox box)
        {
            int parts = (int) Math.Ceiling(curve.GetLength() / depth);
            parts = Math.Min(Math.Max(parts, 1), 1000);
            double[]? ts = curve.DivideByCount(parts, true);
            if (ts is null)
                return false;

            foreach (double t in ts)
            {
                Point3d point = curve.PointAt(t);
                if (box.Contains(point) && IsDeepInside(point, solid, depth))
                    return true;
            }

            return false;
        }

        private static bool PenetratesMesh(Mesh? mesh, Shape solid, double depth, BoundingBox box)
        {
            if (mesh is null)
                return false;

            // Test all vertices first since most rejections happen there cheaply
            MeshVertexList vertices = mesh.Vertices;
            for (int i = 0; i < vertices.Count; i++)
            {
                Point3d point = vertices.Point3dAt(i);
                if (box.Contains(point) && IsDeepInside(point, solid, depth))
                    return true;
            }

            // Test all triangles, splitting quads into two triangles
            MeshFaceList faces = mesh.Faces;
            for (int i = 0; i < faces.Count; i++)
            {
                // For a triangle the fourth vertex repeats the third, so only the quad check below
                // adds a second triangle.
                faces.GetFaceVertices(i, out Point3f a, out Point3f b, out Point3f c, out Point3f d);
                if (PenetratesTriangle(a, b, c, solid, depth, box))
                    return true;

                // A quad is split along the a-c diagonal into triangles abc and acd.
                if (faces[i].IsQuad && PenetratesTriangle(a, c, d, solid, depth, box))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The face is rejected when its extent lies wholly outside the shrunken box. Otherwise
        /// samples are spaced at most about one depth apart along the longest edge.
        /// </summary>
        private static bool PenetratesTriangle(Point3f a, Point3f b, Point3f c, Shape solid, double depth, BoundingBox box)
        {
            // Triangle and bounding box culling
            if (Math.Min(a.X, Math.Min(b.X, c.X)) > box.Max.X ||
                Math.Min(a.Y, Math.Min(b.Y, c.Y)) > box.Max.Y ||
                Math.Min(a.Z, Math.Min(b.Z, c.Z)) > box.Max.Z ||
                Math.Max(a.X, Math.Max(b.X, c.X)) < box.Min.X ||
                Math.Max(a.Y, Math.Max(b.Y, c.Y)) < box.Min.Y ||
                Math.Max(a.Z, Math.Max(b.Z, c.Z)) < box.Min.Z)
                return false;

            // Sample points across the triangle and test whether any of them lies deep
            // inside the solid. The subdivision count adapts to the triangle size.
            Point3d pointA = new(a);
            Point3d pointB = new(b);
            Point3d pointC = new(c);
            int parts = (int) Math.Ceiling(Math.Max(pointA.DistanceTo(pointB), Math.Max(pointB.DistanceTo(pointC), pointC.DistanceTo(pointA))) / depth);
            // A result below 2 means the longest edge is no longer than the depth, so the vertex
            // tests already sampled the face closely enough.
            if (parts < 2) // Small triangles are left to the vertex tests
                return false;

            // Cap the subdivision to keep the sampling bounded for huge triangles.
            if (parts > 20)
                parts = 20;

            Vector3d edgeA = pointB - pointA;
            Vector3d edgeB = pointC - pointA;
            // Because i + j never exceeds parts, the samples stay on the triangle. Example: 2
            // parts give 3, 2 and 1 samples for i = 0, 1 and 2, six points in total including the
            // corners.
            for (int i = 0; i <= parts; i++)
            {
                double u = (double) i / parts;
                for (int j = 0; i + j <= parts; j++)
                {
                    double v = (double) j / parts;
                    Point3d point = pointA + u * edgeA + v * edgeB;
                    if (box.Contains(point) && IsDeepInside(point, solid, depth))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only meshes and breps reach here because HasInside returns false for every other kind,
        /// so the cast in the else branch holds. The cheaper surface distance check runs before the
        /// inside test.
        /// </summary>
        private static bool IsDeepInside(Point3d point, Shape solid, double depth)
        {
            // A point is deep inside if it lies farther than the depth from the surface and inside the solid
            if (solid.Kind is ShapeKind.Mesh)
            {
                Mesh mesh = (Mesh) solid.Data;
                if (point.DistanceTo(mesh.ClosestPoint(point)) <= depth)
                    return false;

                return mesh.IsPointInside(point, InsideTolerance, false);
            }
            else
            {
                Brep brep = (Brep) solid.Data;
                if (point.DistanceTo(brep.ClosestPoint(point)) <= depth)
                    return false;

                return brep.IsPointInside(point, InsideTolerance, false);
            }
        }
    }
}
