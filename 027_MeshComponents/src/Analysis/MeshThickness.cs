/*
 * Measures how thick a mesh is at each of its vertices and keeps only the vertices whose thickness
 * falls inside a clamped range. Process reads the mesh, the range, the sharpness angle and an
 * optional gradient. It asks RhinoCommon's Mesh.ComputeThickness for per-vertex results and
 * filters them against the range. It then writes three parallel twigs of equal length. The points
 * twig also carries per-point metadata: the opposite point and, when a gradient is present, a
 * display colour and symbol.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using Pt = Grasshopper2.Data.Meta.StandardNames;
using Nm = Grasshopper2.Data.Meta.MetaName;

namespace MeshComponents.Analysis
{
    [IoId("00000000-9b27-4ca4-8d81-b0d7798daafd")]
    [Author("ElenaV")]
    public sealed class MeshThickness : Component
    {
        public MeshThickness()
        : base(new Nomen("Mesh Thickness",
            "Find the mesh vertices where the distance to the opposite side is within a given range.", "Mesh", "Analysis", 40))
        {
        }

        public MeshThickness(IReader reader) : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddMesh("Mesh", "Ms", "Mesh to measure.", Access.Item);

            inputs.AddInterval("Range", "Rn", "Thickness range for outputs. Measurements outside of this range will be omitted.", Access.Item)
                .Set(new Interval(0, 1));

            inputs.AddAngle("Sharpness Angle", "An", "Angle at which a mesh feature is considered 'sharp'.")
                .Set(Angle.FromDegrees(89));

            inputs.AddGradient("Gradient", "Gr", "Optional gradient for point colouring.", Access.Item, Requirement.MayBeMissing)
                .Set(StandardGradients.Matter);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddInteger("Vertices", "Vt", "Vertex indices where the mesh thickness is within the given range.", Access.Twig);
            outputs.AddNumber("Thicknesses", "Th", "Thickness at each vertex index.", Access.Twig);
            outputs.AddPoint("Points", "Pt", "Points where the mesh thickness is within the given range.", Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            // Inputs.
            access.GetItem(0, out Mesh mesh);
            access.GetItem(1, out Interval range);
            access.GetItem(2, out Angle angle);
            access.GetItem(3, out Gradient gradient);

            // Minimum at least 0; maximum at least minimum.
            double nearLimit = Math.Max(0, range.Min);
            double farLimit = Math.Max(nearLimit, range.Max);

            // A collapsed range, such as the (-2, -1) case, yields three empty twigs without
            // running the measurement, so all outputs are still defined.
            if (nearLimit.Equals(farLimit))
            {
                access.SetTwig(0, Garden.TwigEmpty<int>());
                access.SetTwig(1, Garden.TwigEmpty<double>());
                access.SetTwig(2, Garden.TwigEmpty<Point3d>());
                return;
            }

            // The mesh is wrapped in a one-element array and the angle is passed in radians. The
            // solution token lets a long measurement be cancelled.
            var results = Mesh.ComputeThickness(new Mesh[] { mesh }, range.Max, angle.Radians, access.Solution.Token);
            if (results.IsNullOrEmpty())
            {
                access.SetTwig(0, Garden.TwigEmpty<int>());
                access.SetTwig(1, Garden.TwigEmpty<double>());
                access.SetTwig(2, Garden.TwigEmpty<Point3d>());
                return;
            }

            // Arrays are sized for every result and trimmed later to the number that pass the
            // range filter. The index j keeps the four arrays in step.
            int[] vertices = new int[results.Length];
            double[] thicknesses = new double[results.Length];
            Point3d[] points = new Point3d[results.Length];
            MetaData[] meta = new MetaData[results.Length];

            // With automatic bounds, the gradient is remapped from the measured thicknesses,
            // seeded by the clamped limits. Non-finite values are skipped, so a NaN or infinite
            // thickness cannot affect the bounds.
            if (gradient != null && gradient.Mapping.HasAutomaticBounds)
            {
                double maxThickness = farLimit;
                double minThickness = nearLimit;

                for (int i = 0; i < results.Length; i++)
                {
                    double value = results[i].Thickness;
                    if (double.IsNaN(value) || double.IsInfinity(value)) 
                        continue;

                    maxThickness = Math.Min(maxThickness, value);
                    minThickness = Math.Max(minThickness, value);
                }

                gradient = gradient.RemapAutomatic(maxThickness, minThickness);
            }

            int j = 0;
            foreach (var result in results)
            {
                // Both limits are inclusive, so with range (0, 1) a thickness of exactly 1 is
                // kept.
                if (result.Thickness >= nearLimit && result.Thickness <= farLimit)
                {
                    vertices[j] = result.VertexIndex;
                    thicknesses[j] = result.Thickness;
                    points[j] = result.Point;

                    // Every kept point carries its opposite point under the name "opposite".
                    // Colour and symbol are added only when a gradient exists.
                    meta[j] = MetaData.Empty.Add((Nm)"opposite", result.OppositePoint);

                    if (gradient != null)
                    {
                        meta[j] = meta[j]
                            .Add(Pt.Display.Colour, gradient.ColourAt(result.Thickness))
                            .Add(Pt.Display.Symbol, "o");
                    }

                    j++;
                }
            }

            // Trim to j entries. If no result passed the filter, all outputs become empty arrays.
            Array.Resize(ref vertices, j);
            Array.Resize(ref thicknesses, j);
            Array.Resize(ref points, j);
            Array.Resize(ref meta, j);

            // Output.
            access.SetTwig(0, vertices);
            access.SetTwig(1, thicknesses);
            access.SetTwig(2, Garden.TwigFromList(points, meta));
        }
    }
}
