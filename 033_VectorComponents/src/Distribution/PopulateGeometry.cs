/*
 * Scatters a requested number of points over curves, surfaces and meshes, optionally around an
 * existing point set. The prepared population is cached so that repeated solutions with the same
 * inputs skip discretisation. Process reads the shapes, count, prior points and random engine,
 * then searches the cache under a lock. On a miss it discretises each non-null shape into faces or
 * lines, builds a Population from them plus a spatial tree of the prior points, and stores it. A
 * found or newly built population then generates the points.
 */
using System;
using System.Collections.Generic;

using Rhino.Geometry;

using Grasshopper2.Collections;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Geometry.SpatialTree;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.Types.Random;
using Grasshopper2.UI;

namespace VectorComponents.Distribution
{
    [GrasshopperIO.IoId("00000000-ae7a-4454-8cd6-951f69c0229e")]
    [Grasshopper2.Author("ObleDor")]
    public sealed class PopulateGeometry : Component
    {
        /// <summary>
        /// Cache of prepared populations, created with a bound of 32. Every access below takes a
        /// lock on this list.
        /// </summary>
        private readonly BoundedList<CachedPopulation> _caches = new BoundedList<CachedPopulation>(32);

        public PopulateGeometry() : base
        (
            new Nomen("Populate Geometry",
            "Generate a three-dimensional distribution of points on one or more shapes.", "Vector", "Spread")
        )
        { }

        public PopulateGeometry(GrasshopperIO.IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs
              .AddGeneric("Shapes", "Sh", "Shapes to populate.", Access.Twig, Requirement.MustExist)
              .Set(new Box(Plane.WorldXY, new Interval(-10, 10), new Interval(-10, 10), new Interval(-10, 10)));

            inputs.AddInteger
            (
              "Count", "Ct", "The number of points to generate.",
              new UiInteger(500, 1, 1000), Access.Item, Requirement.MustExist
            );

            inputs.AddPoint("Points", "Pt", "Optional pre-existing population.", Access.Twig, Requirement.MayBeMissing);

            inputs
              .AddRandom("Random", "Rd", "Random engine for point insertion.", Access.Item, Requirement.MustExist)
              .Set(RandomEngine.Default);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddPoint("Points", "Pt", "Point distribution on geometry.", Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetITwig(DataId.P0, out ITwig shapesTwig);
            access.GetItem(DataId.P1, out int count);

            access.RectifyNonNegative(ref count, "count");

            access.GetTwig(DataId.P2, out Twig<Point3d> pointsTwig);
            access.GetItem(DataId.P3, out RandomEngine random);

            access.GetTolerance(out double tolerance);

            // Try get a prepped polulator.
            // Note that this caching approach may break as a user changes mesh output
            // types in a model. However other slow components would break in this case
            // too as we are not using SolutionHeader.RuntimeToken for context.
            Population population = null;
            lock (_caches)
            {
                for (int i = 0; i < _caches.Count; i++)
                {
                    // A hit requires matching shapes, prior points, tolerance and random engine.
                    // The hit moves to the front, so recently reused populations are found early
                    // in the search.
                    if (_caches[i].Matches(shapesTwig, pointsTwig, tolerance, random))
                    {
                        population = _caches[i].Population;
                        _caches.MoveToFront(i);
                        break;
                    }
                }
            }

            // No prepped populator found so build it.
            if (population == null)
            {
                var meshingParameter = DiscreteFace.MeshingParameters(tolerance);
                List<DiscreteLine> lines = new List<DiscreteLine>();
                List<DiscreteFace> faces = new List<DiscreteFace>();
                foreach (object o in shapesTwig.NonNullItems)
                {
                    // Each shape is tried as a face source first and only then as a line source. A
                    // shape that fits neither raises a warning and is skipped, and the other
                    // shapes are still processed.
                    if (!DiscreteFace.Discretise(o, meshingParameter, faces) &&
                      !DiscreteLine.Discretise(o, tolerance, lines))
                    {
                        string typeName = Naming.Format(o.GetType());
                        string msg = $"This component only operates on curves, surfaces and meshes, not on {typeName}.";
                        access.AddWarning("Invalid Shape", msg);
                    }
                }

                DiscreteLine[] lineCurves = lines.ToArray();
                DiscreteFace[] faceCurves = faces.ToArray();

                // When the count is zero or no shape produced geometry, nothing is cached and the
                // output is an empty twig.
                if (count == 0 || lineCurves.Length + faceCurves.Length == 0)
                {
                    access.SetTwig(DataId.P0, Garden.TwigEmpty<Point3d>());
                    return;
                }

                // Prior points, if any, go into a spatial tree given to the population. A missing
                // Points input passes null through the ?. operator.
                SpatialTree<Point3d> tree = CommonTrees.Point3Tree(pointsTwig?.NonNullItems);
                population = new Population(lineCurves, faceCurves, tree, random);
                // The new population is cached together with the inputs it was built from, so a
                // later solution with matching inputs reuses it.
                lock (_caches)
                    _caches.Add(new CachedPopulation(shapesTwig, pointsTwig, -1, tolerance, random, population));
            }

            // Do the population
            Point3d[] points = population.Populate(count, access.Solution.Token);

            // Populate ran with the solution's token, and its array becomes the output twig.
            access.SetTwig(DataId.P0, Garden.TwigFromList(points));
        }
    }
}
