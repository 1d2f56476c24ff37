/*
 * Finds the centre and factor of a uniform scaling embedded in a transform. Four sample points are
 * mapped through the transform, and the line from each point to its image is built. Every pair of
 * these lines is met through Meet, and the valid meeting points are averaged into a pivot. The
 * factor is the average ratio of image-to-pivot over point-to-pivot distance. Unequal diagonals
 * are rejected first, a missing pivot ends with a warning, and leftover non-scaling content warns
 * after the outputs are set.
 */
namespace TransformComponents.Analysis
{
    using Grasshopper2;
    using Grasshopper2.Components;
    using Grasshopper2.UI;
    using GrasshopperIO;
    using Grasshopper2.Parameters;
    using Rhino.Geometry;
    using Rhino.Geometry.Intersect;

    /// <summary>
    /// Extract Dilation component.
    /// </summary>
    [IoId("583d63ab-1b99-4a31-b835-a54b4c803d17")]
    [Author("SamT")]
    public sealed class ExtractDilation : Component
    {
        public ExtractDilation()
          : base(new Nomen(
              "Extract Dilation",
              "Extract the dilational aspect of a transformation.",
              Group.Transform,
              SubGroup.Analysis,
              9,
              Rank.Hidden))
        { }

        public ExtractDilation(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs) => inputs.AddTransform("Dilation", "Dl", "Transformation to operate on.");

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddPoint("Pivot", "Pi", "Origin point of the embedded dilation.");
            outputs.AddNumber("Factor", "Fc", "Scaling factor of the embedded dilation.");
        }

        protected override void Process(IDataAccess access)
        {
            // Input.
            _ = access.GetTransform(0, out var transform);

            // Check uniformity - and calculate scale.
            if (System.Math.Abs(transform.M00 - transform.M11) > 0.0001 || System.Math.Abs(transform.M00 - transform.M22) > 0.0001)
            {
                // Only the three diagonal entries are compared, within 0.0001. Off-diagonal terms
                // are not examined, so a matrix with equal diagonal entries but extra shear or
                // rotation terms still passes this gate.
                access.AddError(
                    "Non-uniform dilation.",
                    $"The '{access.NameIn(0)}' input contains a non-uniform dilation with different scaling factors in different directions.");

                return;
            }

            // Build a cube.
            var pointA = new Point3d(0, 0, 0);
            var pointB = new Point3d(1, 1, 1);
            var pointC = new Point3d(-1, -2, -3);
            var pointD = new Point3d(3, -1, 4);

            // Transform the cube.
            var newA = pointA;
            // Point3d is a value type, so each copy is transformed on its own and the original
            // points stay available for building the lines.
            newA.Transform(transform);
            var newB = pointB;
            newB.Transform(transform);
            var newC = pointC;
            newC.Transform(transform);
            var newD = pointD;
            newD.Transform(transform);

            // Calculate all possible corresponding edge intersections between original and transformed cube.
            var ab = Meet(pointA, newA, pointB, newB);
            // Under a uniform dilation every point moves along a line through the pivot, so the
            // point-to-image lines cross there. For a scale of 2 about the origin, B maps to
            // (2,2,2) and C maps to (-2,-4,-6), and both lines pass through (0,0,0).
            var ac = Meet(pointA, newA, pointC, newC);
            var ad = Meet(pointA, newA, pointD, newD);
            var bc = Meet(pointB, newB, pointC, newC);
            var bd = Meet(pointB, newB, pointD, newD);
            var cd = Meet(pointC, newC, pointD, newD);

            // Average edge points into a single point.
            var vertex = Point3d.Origin;
            var count = 0;
            foreach (var meet in new[] { ab, ac, ad, bc, bd, cd })
                if (meet.IsValid)
                {
                    // Pairs that gave Point3d.Unset are skipped, so the pivot is the mean of only
                    // those pairs that produced a point.
                    vertex += meet;
                    count++;
                }

            // When no pair meets there is no pivot. For a pure translation every point-to-image
            // line has the same direction, and the component stops after a warning with no outputs
            // set.
            if (count == 0)
            {
                access.AddWarning(
                    "No pivot.",
                    $"The '{access.NameIn(0)}' input does not have a finite dilation pivot.");

                return;
            }

            vertex /= count;

            // Calculate scaling factors; a point at the pivot gives no factor and is left out.
            var factor = 0.0;
            var factorCount = 0;
            foreach (var (point, image) in new[] { (pointA, newA), (pointB, newB), (pointC, newC), (pointD, newD) })
                if (vertex.DistanceTo(point) > 0.000000000001)
                {
                    // Points within 1e-12 of the pivot are skipped to avoid dividing by zero. In
                    // the scale-2 example, A sits on the pivot and is left out. B gives 2√3 / √3 =
                    // 2, and C and D also give 2, so the factor is 2.
                    factor += vertex.DistanceTo(image) / vertex.DistanceTo(point);
                    factorCount++;
                }

            factor /= factorCount;

            // Output.
            access.SetItem(0, vertex);
            access.SetItem(1, factor);

            // Strip out any basis transformation overlays.
            transform.M00 = 1;
            transform.M11 = 1;
            transform.M22 = 1;

            transform.M03 = 0;
            transform.M13 = 0;
            transform.M23 = 0;

            // The edits above change only the local struct copy, after both outputs have been set.
            // With the diagonal reset to 1 and the translation column cleared, the matrix is
            // identity only if nothing but scaling and translation was present. Any other entry,
            // such as a shear term, triggers the warning.
            if (!transform.IsIdentity)
                access.AddWarning(
                    "Complex input transformation.",
                    $"The '{access.NameIn(0)}' input contains aspects other than dilation which may nevertheless manifest as an additional dilation when transforming points.");
        }

        /// <summary>
        /// Treats p0-p1 and r0-r1 as unbounded lines, given by the final false, and returns the
        /// midpoint of the closest points on each, so lines that nearly cross still give a pivot
        /// estimate. When LineLine reports no result, as for parallel lines, it returns
        /// Point3d.Unset, which the caller filters out through IsValid.
        /// </summary>
        internal static Point3d Meet(Point3d p0, Point3d p1, Point3d r0, Point3d r1)
        {
            var thisLine = new Line(p0, p1);
            var otherLine = new Line(r0, r1);

            if (Intersection.LineLine(thisLine, otherLine, out double thisParameter, out double otherParameter, 0.0, false))
            {
                var thisPoint = thisLine.PointAt(thisParameter);
                var otherPoint = otherLine.PointAt(otherParameter);

                return (0.5 * thisPoint) + (0.5 * otherPoint);
            }

            return Point3d.Unset;
        }
    }
}
