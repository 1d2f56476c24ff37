/*
 * Samples a field on a grid of points spread over a rectangle and outputs the sampled vectors as
 * one twig. Each vector is tagged with its sample point as the display anchor, and with a gradient
 * colour when a gradient is given. Process first calls SamplingDensity to split the requested
 * count into columns and rows, then SamplingGrid to place the points. A first pass evaluates the
 * field and records the range of finite lengths. A second pass uses that range for an automatic
 * gradient and skips zero, transparent, invalid or tiny vectors. SamplingMesh, SamplingCells and
 * the three-argument SamplingDensity are static helpers that Process does not call.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using Eto.Drawing;

using Grasshopper2;
using GrasshopperIO;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Types;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.UI;
using Grasshopper2.Types.Functions;

namespace VectorComponents.Fields
{
    [IoId("00000000-91f0-4b9a-a524-0a7589c1ae2b")]
    [Author("ObleDor")]
    sealed public class FieldVectorDisplay : Component
    {
        public FieldVectorDisplay()
          : base(
            nomen: new Nomen(
              name: "Field Vector Display",
              info: "Display a sampling of field vectors within a rectangular boundary.",
              chapter: "Vector",
              section: "Field",
              slot: 20,
              rank: Rank.Normal
            )
          )
        {
        }

        public FieldVectorDisplay(IReader reader)
          : base(reader)
        {
        }

        /// <summary>
        /// Grips step by factors of 2 and 5 from 0.0001 up to 1000, so lengths spanning several
        /// orders of magnitude get distinct hues. It serves as the default for the Gradient input.
        /// </summary>
        public static Gradient LogarithmicGradient()
        {
            return new GripGradient(
              progression: Progression.Linear,
              space: Space3.Hsl,
              grips: new GradientGrip[]
              {
                  new GradientGrip(0.0001, OpenColor.Gray7),
                  new GradientGrip(0.005, OpenColor.Violet7),
                  new GradientGrip(0.010, OpenColor.Indigo7),
                  new GradientGrip(0.050, OpenColor.Blue7),
                  new GradientGrip(0.100, OpenColor.Cyan7),
                  new GradientGrip(0.500, OpenColor.Teal7),
                  new GradientGrip(1.000, OpenColor.Green7),
                  new GradientGrip(5.000, OpenColor.Lime7),
                  new GradientGrip(10.00, OpenColor.Yellow7),
                  new GradientGrip(50.00, OpenColor.Orange7),
                  new GradientGrip(100.0, OpenColor.Red7),
                  new GradientGrip(500.0, OpenColor.Pink7),
                  new GradientGrip(1000.0, OpenColor.Grape7),
              }
            );
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs
              .AddField("Field", "Fl", "Field to sample.")
              .Set(new SimplexVectorField());
            inputs
              .AddRectangle("Slice", "Sl", "Rectangular display boundary.")
              .Set(
                new Rectangle3d(
                  Plane.WorldXY,
                  10.0,
                  10.0
                )
              );
            inputs
              .AddInteger("Density", "Dn", "Number of samples per slice.",
                new UiInteger(
                  1000,
                  1,
                  1000
                )
              );
            // When no function is connected, magnitude stays null and arrows keep the raw field
            // length.
            inputs
              .AddFunction("Magnitude", "Mg", "Optional function for converting field magnitudes to arrow lengths.", Access.Item, Requirement.MayBeMissing);
            // The input may be missing; Process then sees a null gradient and attaches no colour
            // metadata at all.
            inputs
              .AddGradient("Gradient", "Gr", "Optional gradient to apply to vector lengths.", Access.Item, Requirement.MayBeMissing)
              .Set(LogarithmicGradient());
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            // Twig access puts every sample of one Process call into a single twig.
            outputs.AddVector("Vectors", "Vc", "Vector display.", Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Field field);
            access.GetItem(1, out Rectangle3d slice);
            access.GetItem(2, out int density);
            access.GetItem(3, out Function magnitude);
            access.GetItem(4, out Gradient gradient);

            // With the default 10 by 10 slice and density 1000, SamplingDensity returns u = v =
            // 32, and SamplingGrid builds 32 × 32 = 1024 points.
            SamplingDensity(slice, density, out int u, out int v);
            Point3d[] samples = SamplingGrid(slice, u, v);

            // Both bounds start at the opposite infinity so the first finite length sets them; if
            // no length is finite they stay infinite.
            double min = double.PositiveInfinity;
            double max = double.NegativeInfinity;

            var vectors = new Vector3d[samples.Length];
            var lengths = new double[samples.Length];

            for (int i = 0; i < samples.Length; ++i)
            {
                // Checking the cancellation token only every 100 samples keeps its cost low while
                // a long sampling run can still be aborted.
                if (i % 100 == 0)
                    access.Solution.Token.ThrowIfCancellationRequested();

                Vector3d vector = field.VectorAt(samples[i]);
                double length = vector.Length;

                // Values are stored before the finite check so the arrays stay index-aligned with
                // samples; non-finite lengths are only kept out of min and max.
                vectors[i] = vector;
                lengths[i] = length;

                if (double.IsNaN(length) || double.IsInfinity(length))
                    continue;

                min = Math.Min(min, length);
                max = Math.Max(max, length);
            }

            if (gradient is not null)
            {
                // Only gradients with automatic bounds are remapped to the observed length range;
                // any other gradient is used as given.
                if (gradient.Mapping.HasAutomaticBounds)
                    gradient = gradient.RemapAutomatic(min, max);
            }

            var pears = new List<Pear<Vector3d>>(samples.Length);
            for (int i = 0; i < samples.Length; ++i)
            {
                double length = lengths[i];

                // Skipping near-zero lengths drops empty vectors and keeps the later division by
                // length away from zero.
                if (length < 1e-64)
                    continue;

                Color colour = default;
                if (gradient is not null)
                {
                    // Colour comes from the original field length, not from the length after the
                    // magnitude function rescales the vector.
                    colour = gradient.ColourAt(length);
                    // A nearly transparent colour drops the sample entirely, so a gradient can
                    // hide a range of lengths.
                    if (colour.A < 0.001)
                        continue;
                }

                Vector3d vector = vectors[i];
                if (magnitude is not null)
                {
                    var mag = magnitude.Y(length);
                    // Scaling by mag / length keeps the direction and sets the length to mag. For
                    // example, a length of 4 with a function result of 2 scales the vector by 0.5,
                    // to length 2.
                    vector *= mag / length;
                }

                // The rescale can make a vector invalid or tiny even when the sampled one was not,
                // so both checks come after it.
                if (!vector.IsValid)
                    continue;
                if (vector.IsTiny())
                    continue;

                MetaData meta = MetaData.Empty.Add(StandardNames.Display.Anchor, samples[i]);
                if (gradient is not null)
                    meta = meta.Add(StandardNames.Display.Colour, colour);

                Pear<Vector3d> pear = Garden.Pear(vector, meta);
                pears.Add(pear);
            }

            access.SetTwig(0, Garden.TwigFromPears(pears));
        }

        /// <summary>
        /// Splits count into u columns and v rows in proportion to the rectangle's aspect, so that
        /// u*v is at least count. A rectangle with zero width or zero height becomes a single row
        /// or column of count samples. A count below 2 is raised to 2.
        /// </summary>
        public static void SamplingDensity(Rectangle3d slice, int count, out int u, out int v)
        {
            u = v = 0;
            count = Math.Max(count, 2);

            double width = Math.Abs(slice.Width );
            double height = Math.Abs(slice.Height);

            if (width == 0.0 && height == 0.0)
            {
                u = v = 1;
                return;
            }
            if (width == 0.0)
            {
                u = 1;
                v = count;
                return;
            }
            if (height == 0.0)
            {
                u = count;
                v = 1;
                return;
            }

            // For example, width 20, height 10 and count 50 give aspect 2, scale 5, u 10 and v 5,
            // which is exactly 50.
            double aspect = width / height;

            // The square root of count / aspect is chosen so that u = scale*aspect and v = scale
            // multiply to count, with u/v = aspect, before truncation.
            double scale = Math.Sqrt(count / aspect);

            u = (int)(scale * aspect);
            v = (int)(scale);

            // Increase sampling resolution until target count is reached.
            while (u * v < count)
            {
                if (u < v) ++u; else ++v;
            }

            // The final clamp can exceed count. Width 100, height 1 and count 10 end with u 31, v
            // 1, then v becomes 2, giving 62 samples.
            u = Math.Max(u, 2);
            v = Math.Max(v, 2);
        }

        /// <summary>
        /// Takes u and v as point counts per direction, including both edges, and turns them into
        /// interval counts of at least 1. A value of 1 therefore still yields two points. Points
        /// are ordered with v varying fastest inside each u column.
        /// </summary>
        public static Point3d[] SamplingGrid(Rectangle3d slice, int u, int v)
        {
            u = Math.Max(1, u - 1);
            v = Math.Max(1, v - 1);

            double du = 1.0 / u;
            double dv = 1.0 / v;

            Plane plane = slice.Plane;
            var samples = new Point3d[(u + 1) * (v + 1)];

            int index = 0;
            for (int ui = 0; ui <= u; ++ui)
            {
                // ParameterAt maps the normalized step onto the rectangle's own X interval, so a
                // rectangle whose interval does not start at zero is still covered from edge to
                // edge.
                double uu = slice.X.ParameterAt(ui * du);
                for (int vi = 0; vi <= v; ++vi)
                {
                    double vv = slice.Y.ParameterAt(vi * dv);
                    samples[index++] = plane.PointAt(uu, vv);
                }
            }

            return samples;
        }
        public static Mesh SamplingMesh(Rectangle3d slice, int u, int v)
        {
            // Here u and v go to RhinoCommon's mesh builder as face counts per direction, not as
            // point counts as in SamplingGrid.
            return Mesh.CreateFromPlane(slice.Plane, slice.X, slice.Y, u, v);
        }
        /// <summary>
        /// Returns rectangles indexed [x][y] on the slice plane, each spanning two neighbouring
        /// values from ArrayTo; each direction has one cell fewer than the values returned.
        /// </summary>
        public static Rectangle3d[][] SamplingCells(Rectangle3d slice, int u, int v)
        {
            u = Math.Max(1, u);
            v = Math.Max(1, v);

            var xs = slice.X.T0.ArrayTo(slice.X.T1, u);
            var ys = slice.Y.T0.ArrayTo(slice.Y.T1, v);

            var grids = new Rectangle3d[xs.Length - 1][];
            for (int i = 0; i < xs.Length - 1; ++i)
            {
                grids[i] = new Rectangle3d[ys.Length - 1];
                for (int j = 0; j < ys.Length - 1; ++j)
                {
                    grids[i][j] = new Rectangle3d(
                      slice.Plane,
                      new Interval(xs[i], xs[i + 1]),
                      new Interval(ys[j], ys[j + 1])
                    );
                }
            }

            return grids;
        }

        /// <summary>
        /// Picks nx so that nx*ny*nz lies closest to target when ny and nz follow the dy/dx and
        /// dz/dx proportions. Only nx is returned, so a caller must derive ny and nz with the same
        /// rounding.
        /// </summary>
        public static int SamplingDensity(double dx, double dy, double dz, int target)
        {
            // From nx³ · dy · dz / dx² = target. For a unit cube and target 1000, ratio is 10, or
            // a value just under 10 from the floating-point root.
            double ratio = Math.Pow(target * dx * dx / (dy * dz), 1.0 / 3.0);

            int best = 1;
            int minDiff = int.MaxValue;

            // Candidates run from ratio - 3 to ratio + 3. This still includes the exact answer
            // when the cast truncates a root such as 9.999 down to 9.
            int min = Math.Max(1, (int)ratio - 3);
            int max = (int)ratio + 4;
            for (int nx = min; nx < max; ++nx)
            {
                int ny = (int)Math.Round(dy * nx / dx);
                int nz = (int)Math.Round(dz * nx / dx);

                int diff = Math.Abs((nx * ny * nz) - target);

                // The strict comparison keeps the smaller nx on ties.
                if (diff < minDiff)
                {
                    minDiff = diff;
                    best = nx;
                }
            }
            return best;
        }
    }
}
