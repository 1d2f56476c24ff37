/*
 * Builds a multiplicatively weighted 2D Voronoi diagram: each seed point from a twig is weighted
 * by sampling a scalar field at its location, and WeightedVoronoiUtil defines the outputs,
 * resolves the plane and boundary inputs and solves the diagram. Points that are null, fail point
 * verification or get an unacceptable weight are dropped, and the original leaf index of each kept
 * point travels with it so the solver can relate cells back to the input. The component also
 * accepts the absolute tolerance pin.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.UI;
using Grasshopper2.Doc;
using Grasshopper2.Data;
using Grasshopper2.Types;
using Grasshopper2.Extensions;
using Grasshopper2.Components;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;
using static Grasshopper2.Maths.PseudoRandom;
using Grasshopper2.Types.Random;
using Rhino;
using Rhino.Geometry;

namespace MeshComponents.Freeform
{
    /// <summary>Grasshopper2 component that creates Voronoi diagrams using weighted distance.</summary>
    [GrasshopperIO.IoId("00000000-baaf-4226-b7f9-38c6332dd7fc")]
    [Author("ObleDor")]
    public sealed class MultiplicativeVoronoi : ModularComponent, IPinCushion
    {
        #region constructors

        /// <summary>Create a new instance of this component.</summary>
        public MultiplicativeVoronoi()
            : base(new Nomen("Multiplicative Voronoi", "Construct the 2D Voronoi diagram of points, with multiplicative weights taken from a field.",
                             "Intersect", "Region", 100, Rank.Obscure))
        { }

        /// <summary>Create an instance of this component from an IReader source.</summary>
        /// <param name="reader">
        /// Reader instance containing the storage which should be used to create the object.
        /// </param>
        public MultiplicativeVoronoi(GrasshopperIO.IReader reader) : base(reader) { }

        #endregion

        /// <inheritdoc/>
        protected override void AddInputs(ModularInputAdder inputs)
        {
            // The default points are Poisson-sampled inside the square from (-5,-5) to (5,5) using
            // an instance from the default random engine, and the default weights come from a
            // SimplexScalarField.
            var defSequence = new PoissonSetup(new Point2d(-5.0, -5.0), new Point2d(5.0, 5.0), 2.0);
            var defPoints   = Poisson2D(RandomEngine.Default.CreateInstance(), defSequence).Convert(p => p.To3d());
            var defField    = new SimplexScalarField(0.1, 1.0, 3.0);

            inputs.RegularAdder.AddPoint("Points", "Pt", "Seed points for each cell region.", Access.Twig).Set(defPoints);
            inputs.AddHiddenPlane("Plane", "Pl", "Optional plane override. If omitted, either the boundary or the best fit plane is used.", "Space", OpenColor.Blue5, Access.Item, Requirement.MayBeMissing);
            inputs.AddHiddenRectangle("Boundary", "Bn", "Optional boundary rectangle. If omitted, the points' bounding box is used.", "Space", OpenColor.Blue6, Access.Item, Requirement.MayBeMissing);  
            
            // Process reads the field at index 3, so this must remain the fourth input.
            inputs.RegularAdder.AddField("Weights", "Wm", "Scalar field from which the multiplicative weights are sampled. Only positive weights are supported.", Access.Item).Set(defField);

        }

        /// <inheritdoc/>
        protected override void AddOutputs(ModularOutputAdder outputs)
        {
            WeightedVoronoiUtil.AddOutputs(outputs);
        }

        /// <inheritdoc/>
        IEnumerable<Guid> IPinCushion.SupportedPins
        {
            get
            {
                yield return AbsoluteTolerancePin.Id;
            }
        }

        /// <inheritdoc/>
        protected override void Process(IDataAccess access)
        {
            // Get input values.
            access.GetTwig<Point3d>(0, out var pts);
            // With no points nothing is solved and no output is set.
            if (pts.ItemCount == 0) return;

            if (!WeightedVoronoiUtil.GetSpace(access, out bool hasPlane, out var plane,
                                              out bool hasBoundary, out var bounds))
                return;

            access.GetItem(3, out Field field);

            // Safely filter the correct number of points and populate their weights.
            var ids = new int[pts.ItemCount];
            // ids, pís and wms are parallel arrays sized for the full item count; gd is their
            // shared write position and advances only when a point passes every check.
            var pís = new Point3d[ids.Length];
            var wms = new double[ids.Length];

            int gd = 0;
            for (int i = 0; i < pts.LeafCount; i += 1)
            {
                if (pts.NullAt(i)) continue;

                var pt = pts.ItemAt(i);
                if (!WeightedVoronoiUtil.VerifyPoint(access, pt)) continue;

                double wm = field.ScalarAt(pt);
                if (!WeightedVoronoiUtil.VerifyMultiplicativeWeight(access, wm))
                    continue;

                // For five leaves where leaf 2 is null and leaf 4 gets a rejected weight, gd ends
                // at 3 and ids holds 0, 1 and 3.
                ids[gd] = i;
                pís[gd] = pt;
                wms[gd] = wm;

                gd += 1;
            }

            // Trimming to gd drops the unused tail slots so Solve sees only accepted points,
            // together with the visibility of output 1.
            Array.Resize(ref ids, gd);
            Array.Resize(ref pís, gd);
            Array.Resize(ref wms, gd);

            // Solve and set tabular output.
            WeightedVoronoiUtil.Solve(access, pts, ids, pís, null, wms, 1.0, hasPlane, plane,
                                      hasBoundary, bounds, ModularOutputs.IsVisible(1));
        }
    }
}
