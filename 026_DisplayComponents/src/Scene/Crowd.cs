/*
 * Scatters figurine meshes over a closed planar region without overlaps. Process flattens the
 * boundary into world XY with ParseBoundary and lays a grid of candidate seeds inside it with
 * SeedPoints. It then draws seeds at random, orients each one with SeedPlane, tests the figurine's
 * bounding circle against those already placed with FreeOfCollision, and thins the remaining seeds
 * with CullSeeds. Each accepted figurine is scaled by the unit factor, placed, and moved back into
 * the boundary's own plane.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Components.Standard;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using Rhino.DocObjects;
using Grasshopper2.Doc;
using Rhino.Display;
using Grasshopper2.Types.Shapes;
using Grasshopper2.Types.Numeric;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Grasshopper2.Data.Meta;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.Extensions;
using GrasshopperIO;

namespace DisplayComponents.Scene
{
    /// <summary>
    /// Illustrator crowd.
    /// </summary>
    [IoId("00000000-3881-4692-a6de-2eb8e027ccda")]
    [Author("ObleDor")]
    public sealed class Crowd : Component, IPinCushion
    {
        /// <summary/>
        public Crowd() : base(new Nomen("Crowd", "Populate a region with figurines.", "Display", "Scene", 1, Rank.Normal)) { }
        /// <summary/>
        public Crowd(IReader reader) : base(reader) { }
        /// <inheritdoc/>
        protected override void AddInputs(InputAdder inputs)
        {
            (inputs.AddCurve("Boundary", "Bn", "Region boundary.")).Set(new Circle(Plane.WorldXY, 10.0));
            inputs.AddText("Figurines", "Fi", "Optional figurine filter.", Access.Twig, Requirement.MayBeMissing);
            inputs.AddField("Spacing", "Sp", "Field encoding the additional empty space between neighbouring figurines.", new UiNumber(2, 2, 0, 100));
            (inputs.AddField("Orientation", "Or", "Figurine orientation field.")).Set(new SimplexVectorField(Plane.WorldXY, 1, 1.0, 0.5, 8.0, 0.5));
        }
        /// <inheritdoc/>
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddMesh("Cr", "Crowd", "Figurine crowd.", Access.Twig);
        }
        /// <summary>
        /// Declares the style, season and unit-system pins; Process reads the first two with
        /// Default and Summer fallbacks, and the unit pin drives GetUnitScaling.
        /// </summary>
        IEnumerable<Guid> IPinCushion.SupportedPins
        {
            get
            {
                yield return StylePin.Id;
                yield return SeasonPin.Id;
                yield return UnitSystemPin.Id;
            }
        }
        /// <inheritdoc/>
        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out object curve);
            // The boundary comes back already flattened into world XY, and plane is its original
            // frame, so every seed is built in XY and only the final meshes are mapped back with
            // fromXY.
            var boundary = ParseBoundary(curve, out var plane);
            var toXY = Transform.PlaneToPlane(plane, Plane.WorldXY);
            var fromXY = Transform.PlaneToPlane(Plane.WorldXY, plane);

            access.GetTwig(1, out Twig<string>? filterText);
            var figurines = ParseFilter(filterText, access);
            access.GetItem(2, out Field spacingField);
            access.GetItem(3, out Field orientationField);
            // Both fields are wrapped in the same toXY transform that flattened the boundary, so
            // they are sampled consistently with seeds that live in XY.
            spacingField = new TransformField(spacingField, toXY);
            orientationField = new TransformField(orientationField, toXY);

            if (!access.GetItem(StylePin.Id, out AssetStyling styling))
                styling = AssetStyling.Default;
            if (!access.GetItem(SeasonPin.Id, out AssetSeason season))
                season = AssetSeason.Summer;

            // factor multiplies every metre-sized quantity below: seeds are half a metre times
            // factor apart, and each figurine is scaled by it.
            access.GetUnitScaling(Rhino.UnitSystem.Meters, out double factor);

            var seeds = SeedPoints(boundary, spacing: factor * 0.5, scale: factor, access);
            if (seeds.IsNullOrEmpty())
                return;
            
            var meshes = new List<Mesh>();
            var circles = new List<Circle>();
            // Seeding with access.Index makes the layout repeat for the same iteration index on
            // every solve.
            var random = new Random(access.Index);
            Asset? asset = null;
            Circle circle = default;
            while (seeds.Length != 0)
            {
                access.Solution.Token.ThrowIfCancellationRequested();
                var index = random.Next(seeds.Length);
                var point = seeds[index];
                var orientation = SeedPlane(point, orientationField);

                // The asset survives a failed placement, so the same figurine is retried at other
                // seeds until it fits; only after a success is it cleared and the next one chosen
                // from meshes.Count, cycling through the filter list.
                asset ??= FigurineAsset.Create(figurines[meshes.Count % figurines.Length]);
                circle = asset.BoundingCircle;
                
                var scaleXform = Transform.Scale(Point3d.Origin, factor);
                var placeXform = Transform.PlaneToPlane(Plane.WorldXY, orientation);
                var xformCircle = circle;
                xformCircle.Transform(placeXform * scaleXform);
                // The stored circle excludes the spacing, so collisions use bare figurine
                // footprints while the spacing only widens the area from which seeds are culled.
                if (FreeOfCollision(xformCircle, circles))
                {
                    circles.Add(xformCircle);
                    // The field value is clipped to 0–1000 metres before scaling; for example 1.5
                    // with factor 1000 adds 1500 units to the cull radius.
                    var spacing = spacingField.ScalarAt(point).Clip(0.0, 1000.0) * factor;
                    xformCircle.Radius += spacing;
                    seeds = CullSeeds(seeds, xformCircle);

                    // Adding meshes.Count to the index gives each figurine in the crowd a
                    // different palette seed.
                    var mesh = asset.ToMesh(season, new AssetPalette(access.Index + meshes.Count, styling.Gradient), styling.Colour);
                    asset = null;
                    // Scale is applied first, then placement on the seed plane, then the return
                    // from XY into the boundary's plane.
                    mesh.Transform(fromXY * placeXform * scaleXform);
                    styling.Shade(mesh, new(-1, 1, 1));
                    meshes.Add(mesh);
                }
                else
                    seeds = seeds.RemoveAt(index);
            }
            access.SetTwig(0, meshes.ToArray());
        }
        /// <summary>
        /// Converts the input to a Rhino curve, requiring a known curve type, a closed curve and a
        /// planar curve, and throws a MessageException at the first check that fails.
        /// </summary>
        internal static Curve ParseBoundary(object curve, out Plane plane)
        {
            TypeAssistantServer.FindCurveAssistant(curve.GetType(), out var assistant);
            if (assistant is null)
                throw new MessageException("Boundary Failure", "Boundary is not a known type of curve.");
            var rc = assistant.ConvertToRhinoCurve(curve);
            if (rc is null)
                throw new MessageException("Invalid Boundary", "Boundary cannot be converted into a Rhino curve.");
            if (!rc.IsClosed)
                throw new MessageException("Open Boundary", "Boundary curve must be closed.");
            if (!rc.TryGetPlane(out plane))
                throw new MessageException("Non-planar Boundary", "Boundary curve must be planar.");

            // When the converter returns the input object itself, it is duplicated first so the
            // Transform below does not change the caller's curve.
            if (ReferenceEquals(rc, curve))
                rc = rc.DuplicateCurve();
            rc.Transform(Transform.PlaneToPlane(plane, Plane.WorldXY));
            return rc;
        }
        /// <summary>
        /// Keeps every filter entry that parses as a standard figurine and reports an error for
        /// each one that does not, without stopping; if nothing valid remains, including with no
        /// input, the full standard list is used.
        /// </summary>
        static FigurinePerson[] ParseFilter(Twig<string>? twig, IDataAccess access)
        {
            var list = new List<FigurinePerson>();

            if (!(twig is null || twig.ItemCount == 0))
            foreach (var text in twig.NonNullItems)
                if (Figurine.ParseStandardFigurine(text, out var figurine, out string failure))
                    list.Add(figurine);
                else
                    access.AddError("Invalid Input", failure);

            if (list.Count == 0)
                list.AddRange(Figurine._figurines);

            return list.ToArray();
        }
        /// <summary>
        /// Walks vertical lines across the bounding box at the given spacing and collects grid
        /// points inside the boundary, warning when there are few and returning null when there are
        /// none.
        /// </summary>
        internal static Point3d[] SeedPoints(Curve boundary, double spacing, double scale, IDataAccess access)
        {
            var box = boundary.GetBoundingBox(true);
            var points = new List<Point3d>();
            // Columns start at a whole number taken from box.Min.X - 0.5; for example Min.X 3.7
            // gives 3.2, truncated to 3.
            for (double x = (int)(box.Min.X - 0.5); x <= box.Max.X; x += spacing)
            {
                access.Solution.Token.ThrowIfCancellationRequested();

                var line = new Line(x, box.Min.Y, 0.0, x, box.Max.Y, 0.0);
                var intersections = Intersection.CurveLine(boundary, line, 1e-06, 1e-06);
                if (intersections is not null && intersections.Count != 0)
                {
                    // With exactly two crossings, every grid point between them is taken as
                    // inside; any other count falls back to a containment test on each point of
                    // the column.
                    if (intersections.Count == 2)
                    {
                        var y0 = boundary.PointAt(intersections[0].ParameterA).Y;
                        var y1 = boundary.PointAt(intersections[1].ParameterA).Y;
                        Maths.Sort(ref y0, ref y1);
                        for (double y = y0; y <= y1; y += spacing)
                            points.Add(new(x, y, 0));
                    }
                    else for (double y = (int)(box.Min.Y - 0.5); y <= box.Max.Y; y += spacing)
                    {
                        var point = new Point3d(x, y, 0.0);
                        // The containment tolerance is a tenth of the spacing, and only points
                        // that are strictly Inside are kept.
                        if (boundary.Contains(point, Plane.WorldXY, 0.1 * spacing) == PointContainment.Inside)
                            points.Add(point);
                    }
                }
            }
            if (points.Count < 10)
            {
                var tooSmall = string.Empty;
                // The box diagonal is multiplied by the unit factor so the size hint is in metres;
                // a 0.2 m region reads "very small", and a 1.5 m region reads "quite small".
                var diagonal = box.Diagonal.Length * scale;
                if (diagonal < 0.25)
                    tooSmall = " Probably because it is very small.";
                else if (diagonal < 2)
                    tooSmall = " Possibly because it is quite small.";
                if (points.Count == 0)
                {
                    access.AddWarning("Weird Boundary", $"No crowd seed points could be placed within the boundary.{tooSmall}");
                    return null;
                }
                else
                    access.AddWarning("Weird Boundary", $"Very few seed points could be placed within the boundary.{tooSmall}");
            }
            return points.ToArray();
        }
        /// <summary>
        /// Builds a seed frame on the XY plane; a scalar field value maps to a fraction of a full
        /// turn, for example 0.25 giving a 90° rotation of the X axis.
        /// </summary>
        internal static Plane SeedPlane(Point3d point, Field orientation)
        {
            var vector = Vector3d.XAxis;
            if (orientation.Type == FieldType.Scalar)
            {
                var angle = 2.0 * Math.PI * orientation.ScalarAt(point);
                vector.Rotate(angle, Vector3d.ZAxis);
            }
            else
            {
                // A vector field is projected onto XY, and a vertical or zero vector fails Unitize
                // and falls back to the X axis.
                vector = orientation.VectorAt(point);
                vector.Z = 0.0;
                if (!vector.Unitize())
                    vector = Vector3d.XAxis;
            }
            // The Y axis is Z × vector, which is the X direction turned 90° anticlockwise; X gives
            // Y.
            return new(point, vector, Vector3d.CrossProduct(Vector3d.ZAxis, vector));
        }
        internal static Point3d[] CullSeeds(Point3d[] seeds, Circle circle)
        {
            var center = circle.Center;
            var radius = circle.Radius;
            // Removes seeds strictly inside the circle; points lying exactly on it are kept.
            return seeds.RemoveAll(p => (p.DistanceTo(center) < radius));
        }
        internal static bool FreeOfCollision(Circle circle, IEnumerable<Circle> crowd)
        {
            // Circles that only touch do not count as colliding, and an empty crowd always passes.
            foreach (var other in crowd)
                if (circle.Center.DistanceTo(other.Center) < circle.Radius + other.Radius)
                    return false;
            return true;
        }
    }
}
