/*
 * Builds one SubD multipipe surface around a network of curves. AddInputs declares the curve twig,
 * the radius and shape settings, and a small default network. Process reads them by index, rejects
 * a bad radius, repairs bad spacing and cube-insertion values, converts the curves, and passes
 * everything to MultipipeMethods.Create. Any failure along the way reports an error and returns
 * before the output is set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper2.Components;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Rhino.Geometry;
using Rhino.Runtime;

namespace SurfaceComponents.SubDs
{
    /// <summary>
    /// A component that makes a multipipe.
    /// </summary>
    [IoId("00000000-f174-4ba2-bc0e-bc401de15bfa")]
    [Author("PaulK")]
    public sealed class Multipipe : Component
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Multipipe"/> component.
        /// </summary>
        public Multipipe() : base(new Nomen("Multipipe", "Create a multipipe with a constant radius from a set of curves.", "Surface", "SubD", 2, Rank.Vital)) { }
        /// <summary>
        /// Initializes a new instance of the <see cref="Multipipe"/> component.
        /// </summary>
        /// <param name="reader">Reader.</param>
        public Multipipe(GrasshopperIO.IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            // The repeated coordinates make the five default lines meet at three shared corners: a
            // triangle in the XY plane, with one spur leaving (0,0,0) downward and another leaving
            // (5,8,0) upward.
            var x1 = new Point3d(0.0, 0.0, 0.0);
            var x2 = new Point3d(10.0, 0.0, 0.0);
            var x3 = new Point3d(10.0, 0.0, 0.0);
            var x4 = new Point3d(5.0, 8.0, 0.0);
            var x5 = new Point3d(0.0, 0.0, 0.0);
            var x6 = new Point3d(5.0, 8.0, 0.0);
            var x7 = new Point3d(0.0, 0.0, 0.0);
            var x8 = new Point3d(-5.0, -5.0, -5.0);
            var x9 = new Point3d(5.0, 8.0, 0.0);
            var x10 = new Point3d(5.0, 12.0, 3.0);
            var linesA = new Object[] {
                new Line(x1,x2),
                new Line(x3, x4),
                new Line(x5, x6),
                new Line(x7,x8),
                new Line(x9,x10)
            };
            // Twig access hands Process every curve of one branch in a single call, so all of them
            // go into the same multipipe rather than one pipe per curve.
            inputs.AddCurve("Curves", "Cs", "The curve network to pipe. Curve discontinuities and end-points become nodes.", Grasshopper2.Parameters.Access.Twig).Set(linesA);

            inputs.AddNumber("Radius", "Rd", "Radius of multipipe surface across all the nodes."
            ).Set(1.0);

            inputs.AddNumber("Bulge", "Bg", "Radius multiplier along the pipes connecting the nodes. Factors below 1.0 pinch, values above 1.0 bulge.", new UiNumber(2, 1.0m, 0.0m, 5.0m));

            inputs.AddNumber("Transition", "Tr", "Size of the transition from a node into its pipes, as a factor of the radius. Zero omits the transition section entirely, leading to a smoother result.", new UiNumber(2, 1.0m, 0.0m, 10.0m));

            inputs.AddNumber("Segment Spacing", "Sp", "Optional approximate spacing of loops along each connecting pipe. If not specified, no additional edge loops are added.", Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MayBeMissing);

            inputs.AddAngle(
                "Kink Angle", "Ka", 
                "Maximum angle between consecutive segments along curves and across nodes.").Set(
                    Angle.FromDegrees(30.0));

            inputs.AddNumber("Cube Insertion", "Cu", "Tendency to fit a cube at near-orthogonal nodes, from `0 = never` to `1 = most often`.", new UiNumber(2, 0.0m, 0.0m, 1.0m));

            inputs.AddEnum("Caps", "Cp", "Pipe capping option.",
                MultipipeCapType.Flat);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddSurface("Multipipe", "Mp", "The multipipe subdivision surface.");
        }

        protected override void Process(IDataAccess access)
        {
            // Input indices follow the declaration order in AddInputs, so inserting or reordering
            // an input there shifts every index read here.
            access.GetITwig(0, out var latticeIn);
            access.GetItem (1, out double radius);
            access.GetItem (2, out double pipeInflation);
            access.GetItem (3, out double tubeTransitionSize);

            // The return value records whether a spacing was supplied, so the check below only
            // judges an explicit value.
            bool gotSpacing = access.GetItem(4, out double spacing);
            access.GetItem (5, out Angle kinkAngle);
            access.GetItem (6, out double cubeInsertion);
            access.GetItem (7, out MultipipeCapType capType);

            // NaN is tested separately because any comparison with NaN is false, so NaN would pass
            // radius <= 0.0 on its own.
            if (Double.IsNaN(radius) || radius <= 0.0)
            {
                access.AddError("Invalid Radius", "The pipe radius must be a positive number.");
                return;
            }

            // Written as !(spacing > 0.0) so that NaN, zero and negatives are all caught; the
            // value becomes zero and the run goes on with a warning.
            if (gotSpacing && !(spacing > 0.0))
            {
                access.AddWarning("Invalid Spacing", "Segment spacing must be a positive number. No additional edge loops were added.");
                spacing = 0.0;
            }

            if (Double.IsNaN(cubeInsertion) || cubeInsertion < 0.0 || cubeInsertion > 1.0)
            {
                access.AddWarning("Invalid Cube Insertion", "Cube insertion must be a value between zero and one, and was clamped to that range.");
                // NaN falls back to zero and anything else is clamped, e.g. 1.4 becomes 1.0 and
                // -0.2 becomes 0.0.
                cubeInsertion = Double.IsNaN(cubeInsertion) ? 0.0 : Math.Min(1.0, Math.Max(0.0, cubeInsertion));
            }

            var latticeCurves = new List<Curve>(latticeIn.ItemCount);
            // Null entries are skipped without a message, while entries that fail conversion or
            // give an invalid curve are dropped with a warning, so the network can be smaller than
            // the twig.
            foreach (var item in latticeIn.NonNullItems)
            {
                var curve = CurveBroker.ToRhinoCurve(item);
                if (curve is null || !curve.IsValid)
                {
                    access.AddWarning("Invalid Curve", "An input value could not be converted to a valid curve and was omitted.");
                    continue;
                }

                latticeCurves.Add(curve);
            }

            // Reached both for an empty twig and for one where every entry was null or rejected
            // above.
            if (latticeCurves.Count == 0) 
            {
                access.AddError("Insufficient Curves", "At least one curve is needed to create a multipipe.");
                return;
            }

            // No point hints are passed, and the single radius goes in as a one-element array.
            var subd = MultipipeMethods.Create(
                latticeCurves,
                pointHints: [],
                [radius],
                tubeTransitionSize,
                pipeInflation,
                spacing,
                kinkAngle,
                cubeInsertion,
                capType);

            // A null result is the only failure signal from Create, and it becomes an error
            // instead of an empty output.
            if (subd is null)
            {
                access.AddError("Multipipe Failure", "A multipipe could not be created from these curves.");
                return;
            }

            access.SetItem(0, subd);
        }
    }
}
