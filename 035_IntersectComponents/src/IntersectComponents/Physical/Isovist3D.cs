/*
 * Computes a 3D isovist: it spreads sample directions around the plane origin with a Fibonacci
 * lattice, casts them against the obstacle set, and outputs where each ray stops, the ray vectors,
 * their distances and the obstacle index hit. Obstacles come from a cache keyed by the obstacle
 * twig and ray cast mode. When no radius is supplied, the radius is derived from the obstacle
 * bounds and rays that miss are removed from every output. Each ray vector carries metadata
 * (anchor, cone angle, fraction and factor), which IsovistCoverage and IsovistExtent read to
 * compute statistics and extents.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using static Grasshopper2.Data.Garden;

namespace IntersectComponents.Physical
{
    /// <summary>
    /// Compute an isovist by casting sample rays spherically around a location.
    /// </summary>
    [Author("EvvaLia")]
    [IoId("00000000-2d9f-4a16-b7c3-8e0d4f5a1b62")]
    public sealed class Isovist3D : Component, IPinCushion
    {
        /// <summary>
        /// Process gets its IsovistObstacles only through this cache, by twig and mode, and never
        /// builds them directly.
        /// </summary>
        private readonly IsovistObstaclesCache _cache = new IsovistObstaclesCache(8);

        /// <summary>
        /// Create a new instance of this component.
        /// </summary>
        public Isovist3D()
          : base(new Nomen("Isovist 3D",
              "Compute an isovist by casting sample rays spherically around a location.",
              "Intersect", "Relation", 4))
        { }

        /// <summary>
        /// Constructor used while reading the component from IO.
        /// </summary>
        /// <param name="reader">Reader that was used to construct the component.</param>
        public Isovist3D(IReader reader) : base(reader) { }

        /// <summary>
        /// Register all input parameters.
        /// </summary>
        /// <param name="inputs">Input parameter container to use.</param>
        protected override void AddInputs(InputAdder inputs)
        {
            // The plane's origin is where every ray starts, and its X, Y and Z axes orient the
            // lattice built by FibonacciDirections.
            inputs.AddPlane("Plane", "Pl",
              "Sampling plane and origin. For a hemisphere the plane is the horizon and rays are cast above it.")
              .Set(new[] { Plane.WorldXY });
            // Process checks the count again against 1..int.MaxValue, because FibonacciDirections,
            // ConeAngle and the fraction metadata all divide by it.
            inputs.AddInteger("Count", "Cn",
              "Number of sample rays.", new UiInteger(200, 10, 10_000));
            // Process still runs without a value here, and then derives the radius from the
            // obstacle bounds.
            inputs.AddNumber("Radius", "Rd",
              "Sample radius.", Access.Item, Requirement.MustExist);
            inputs.AddGeneric("Obstacles", "Ob",
              "Obstacles to sample against (curves, planes, surfaces and meshes are supported).", Access.Twig)
              .Set(new object[]
              {
                  new Sphere(new Point3d(45, 10, 25), 18),
                  new Sphere(new Point3d(-25, -35, 45), 22),
                  new Box(new BoundingBox(new Point3d(15, 25, 30), new Point3d(45, 55, 60)))
              });
            // Hemisphere keeps every direction on the positive Z side of the plane; Sphere covers
            // all directions.
            inputs.AddEnum<IsovistDomain>("Domain", "Dm",
              "Whether to sample the upper hemisphere or the full sphere of directions.", IsovistDomain.Hemisphere);
            // Besides being passed to the cache, Fast mode can raise the approximate-results
            // remark.
            inputs.AddEnum<RayCastMode>("Mode", "Md",
              "Ray casting accuracy. Accurate uses exact surface intersections; Fast meshes surfaces for speed.", RayCastMode.Fast);
        }

        /// <summary>
        /// Register all output parameters.
        /// </summary>
        /// <param name="outputs">Output parameter container to use.</param>
        protected override void AddOutputs(OutputAdder outputs)
        {
            // The four outputs are filled in this order, at indices 0 to 3, by the SetTwig calls
            // at the end of Process.
            outputs.AddPoint("Points", "Pt",
              "Point where each sample ray stops, either at an intersection or at the horizon.", Access.Twig);
            outputs.AddVector("Rays", "Ry",
              "Ray vector from the origin to each sample point.", Access.Twig);
            outputs.AddNumber("Distances", "Ds",
              "Distance from the origin to each sample point.", Access.Twig);
            outputs.AddInteger("Indices", "Ix",
              "Index of the obstacle hit by each ray, or -1 if no obstacle was hit.", Access.Twig);
        }

        /// <summary>
        /// Exactly one pin is offered, the absolute tolerance pin.
        /// </summary>
        IEnumerable<Guid> IPinCushion.SupportedPins
        {
            get { yield return AbsoluteTolerancePin.Id; }
        }

        /// <summary>
        /// These three handlers are attached as quick actions to the Unset Radius error and write
        /// 10, 100 or 1000 into the radius input.
        /// </summary>
        private void SetRadius10(Grasshopper2.Doc.IDocumentObject obj, Grasshopper2.Doc.Message msg) => SetRadius(10);
        private void SetRadius100(Grasshopper2.Doc.IDocumentObject obj, Grasshopper2.Doc.Message msg) => SetRadius(100);
        private void SetRadius1000(Grasshopper2.Doc.IDocumentObject obj, Grasshopper2.Doc.Message msg) => SetRadius(1000);

        /// <summary>
        /// This only acts when input 2 is a NumberParameter with no persistent data. The undo
        /// record is added before the value changes, and then the parameter is expired and a new
        /// solution is started.
        /// </summary>
        private void SetRadius(double radius)
        {
            if (Parameters.Input(2) is NumberParameter param &&
                param.PersistentData.ItemCount == 0)
            {
                AddUndoRecord(
                    new("Set", "Isovist Radius"),
                    new Grasshopper2.Undo.Actions.PersistentDataAction(param, Guid.NewGuid()));

                param.Set(new[] { radius });
                param.Expire();
                param.Document?.Solution.Start();
            }
        }

        /// <summary>
        /// This is where all the fun happens.
        /// </summary>
        /// <param name="access">Access object that can be used to retrieve data from input parameters and
        /// to store data in output parameters.</param>
        protected override void Process(IDataAccess access)
        {
            access.GetItem<Plane>(0, out Plane plane);
            // An invalid plane stops processing before any other input is read.
            if (!plane.IsValid)
            {
                access.AddError("Invalid Plane", "The sampling plane is invalid.");
                return;
            }

            access.GetItem(1, out int count);
            access.VerifyDomain(count, (1, int.MaxValue), "ray count");

            // GetItem returns whether a value arrived, so the radius is only range-checked when it
            // was supplied.
            bool radiusSet = access.GetItem(2, out double radius);
            if (radiusSet)
                access.VerifyDomain(radius, (1e-8, 1e12), "radius");

            access.GetITwig(3, out ITwig obstaclesTwig);
            access.VerifyTwigItemCount(obstaclesTwig, 1, int.MaxValue, "obstacles");

            access.GetItem(4, out IsovistDomain domain);
            access.GetItem(5, out RayCastMode mode);
            access.GetTolerance(out double tolerance);
            // The tolerance is taken from the document and rectified so that it is not negative
            // before sampling.
            access.RectifyNonNegative(ref tolerance, "tolerance");

            IsovistObstacles obstacles = _cache.Get(obstaclesTwig, mode);

            if (!radiusSet)
            {
                // Infinite planes have no finite bounds, so no radius can be derived from them.
                // The error offers the SetRadius quick fixes instead.
                if (obstacles.ContainsUnboundedShapes)
                {
                    access.AddError("Unset Radius", "If the isovist obstacles contain infinite planes, a sampling radius must be provided.",
                      new Grasshopper2.Doc.MessageAction(SetRadius10),
                      new Grasshopper2.Doc.MessageAction(SetRadius100),
                      new Grasshopper2.Doc.MessageAction(SetRadius1000));
                    return;
                }

                // The radius is the distance from the origin to the farthest corner of the
                // obstacle bounds. For example, with the origin at 0,0,0 and a furthest point of
                // 45,55,60, this gives sqrt(8650), about 93.0.
                radius = (obstacles.Bounds.FurthestPoint(plane.Origin) - plane.Origin).Length;
            }

            Vector3d[] directions = FibonacciDirections(plane, count, domain);

            // Sample fills three arrays, one entry per direction and in the same order, and it
            // observes the solution's cancellation token.
            obstacles.Sample(
              directions,
              plane.Origin,
              radius,
              tolerance,
              access.Solution.Token,
              out Point3d[] points,
              out double[] distances,
              out int[] hitIndices);

            if (mode == RayCastMode.Fast && obstacles.ContainsApproximateShapes)
                access.AddRemark("Approximate Results", "In fast mode, isovist sampling uses approximate spatial data structures which may result in small errors.");

            if (!radiusSet)
            {
                // One mask marks misses (index -1) and is used to cull all three arrays, so
                // points, distances and indices stay aligned.
                bool[] nonHitIndices = hitIndices.Convert(i => i < 0);
                points = points.Cull(nonHitIndices);
                distances = distances.Cull(nonHitIndices);
                hitIndices = hitIndices.Cull(nonHitIndices);
            }

            // This metadata is shared by every ray. The fraction stays 1/count even after culling,
            // so 200 rays give 0.005 each, whatever the number that remain.
            var meta = MetaData.Empty;
            meta = meta.Add(Grasshopper2.Data.Meta.StandardNames.Display.Anchor, plane.Origin);
            meta = meta.Add(Isovist.MetaAngle3D, ConeAngle(domain, count));
            meta = meta.Add(Isovist.MetaFraction, 1.0 / count);

            var rayOutPears = new Pear<Vector3d>[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                Vector3d vector = points[i] - plane.Origin;
                // The factor is the ray length divided by the radius. A hit at 40 with radius 100
                // gives 0.4, and a ray stopped at the horizon gives 1.0, which IsovistCoverage
                // counts as a miss and IsovistExtent divides back out to recover the radius.
                MetaData vectorMeta = meta.Add(Isovist.MetaFactor, vector.Length / radius);
                rayOutPears[i] = Garden.Pear(vector, vectorMeta);
            }

            access.SetTwig(0, (ITwig)Garden.TwigFromList(points));
            access.SetTwig(1, (ITwig)Garden.TwigFromPears(rayOutPears));
            access.SetTwig(2, (ITwig)Garden.TwigFromList(distances));
            access.SetTwig(3, (ITwig)Garden.TwigFromList(hitIndices));
        }

        /// <summary>
        /// Compute evenly (or quasi-evenly) distributed directions using a Fibonacci lattice.
        /// </summary>
        /// <param name="plane">Sampling plane defining the axes and hemisphere boundary.</param>
        /// <param name="count">Number of directions to compute.</param>
        /// <param name="domain">Whether directions are limited to the upper hemisphere.</param>
        public static Vector3d[] FibonacciDirections(Plane plane, int count, IsovistDomain domain)
        {
            // The golden angle is pi(3 - sqrt 5), about 2.39996 rad. Turning by it on each step
            // keeps neighbouring directions from lining up.
            double goldenAngle = Math.PI * (3.0 - Math.Sqrt(5.0));
            var directions = new Vector3d[count];
            for (int k = 0; k < count; k++)
            {
                // Equal steps in the vertical component give bands of equal area on the sphere.
                // For count 4 in Hemisphere this gives 0.125, 0.375, 0.625 and 0.875, all above
                // the plane; Sphere runs from 1 - 1/count down to -1 + 1/count.
                double verticalComponent = domain == IsovistDomain.Hemisphere
                    ? (k + 0.5) / count
                    : 1.0 - 2.0 * (k + 0.5) / count;
                // Max guards against a tiny negative value caused by rounding when the vertical
                // component is close to 1.
                double horizontalComponent
                    = Math.Sqrt(Math.Max(0.0, 1.0 - verticalComponent * verticalComponent));
                double theta = k * goldenAngle;
                double x = horizontalComponent * Math.Cos(theta);
                double y = horizontalComponent * Math.Sin(theta);
                // A valid plane has orthonormal axes, so each direction has unit length.
                directions[k] = (x * plane.XAxis) + (y * plane.YAxis) + (verticalComponent * plane.ZAxis);
            }
            return directions;
        }

        /// <summary>
        /// Returns the half-angle of a cone whose cap solid angle, 2pi(1 - cos a), equals one ray's
        /// share: 2pi/count for a hemisphere and 4pi/count for a sphere. For count 200 in
        /// Hemisphere this is acos(0.995), about 0.1 rad. Any other domain value gives NaN.
        /// </summary>
        private static double ConeAngle(IsovistDomain domain, int count)
        {
            return domain switch
            {
                IsovistDomain.Hemisphere => Math.Acos(1.0 - 1.0 / count),
                IsovistDomain.Sphere => Math.Acos(1.0 - 2.0 / count),
                _ => double.NaN,
            };
        }
    }
}
