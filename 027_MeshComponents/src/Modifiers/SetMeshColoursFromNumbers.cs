/*
 * Colours each vertex of a mesh by sampling a gradient at one number per vertex. AddInputs gives a
 * default plane mesh, with each vertex's distance from the origin as the number list, so the two
 * defaults line up vertex for vertex. Process checks the numbers against the vertex count. It then
 * stretches the gradient either to the finite minimum and maximum or to a band of standard
 * deviations around the mean, and samples one colour per vertex. The colours are written onto a
 * duplicate, so the mesh passed in is not modified here.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using System;

namespace MeshComponents.Modifiers
{
    [IoId("00000000-ab59-4479-9117-aa6b68a8d53e")]
    [Author("AlexW")]
    public sealed class SetMeshColoursFromNumbers : Component
    {
        public SetMeshColoursFromNumbers()
            : base
        (
            new Nomen
            (
                "Mesh Colours From Numbers",
                "Colour the vertices of a mesh by evaluating a given gradient.",
                "Mesh",
                "Modifiers",
                7,
                Rank.Normal
            )
        )
        {
        }

        public SetMeshColoursFromNumbers(IReader reader)
            : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            // The example spans -1 to 1 in X and Y with 9 faces along each side, which gives a
            // regular grid of vertices for the default number list to match.
            Mesh randomMesh = Mesh.CreateFromPlane(Plane.WorldXY, new Interval(-1.0, 1.0), new Interval(-1.0, 1.0), 9, 9);
            // One distance per vertex in vertex order, so the default list passes the count check
            // in Process without any user input. A corner vertex at (1,1,0) gets about 1.414, and
            // vertices near the centre get values close to 0.
            double[] distancesToPoint = new double[randomMesh.Vertices.Count];
            for (int i = 0; i < randomMesh.Vertices.Count; i++)
            {
                distancesToPoint[i] = randomMesh.Vertices[i].DistanceTo(Point3f.Origin);
            }

            inputs.AddMesh("Mesh", "Ms", "Mesh to colour.", Access.Item).Set(randomMesh);
            // Twig access delivers the whole list in one call, because the numbers are matched to
            // vertices by index rather than processed item by item.
            inputs.AddNumber("Numbers", "Nm", "List of numbers encoding the value of each vertex.", Access.Twig).Set(distancesToPoint);
            inputs.AddGradient("Gradient", "Gr", "Gradient to apply.", Access.Item).Set(StandardGradients.Matter);
            // Limits is the default, so with no user choice the gradient spans exactly the
            // smallest to largest finite number.
            inputs.AddEnum<GradientScaling>("Scaling Method", "Mt", "Scaling method for stretching the gradient to the number distribution.", GradientScaling.Limits);
            inputs[0].Display = Grasshopper2.Doc.ObjectDisplay.Visible;
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddMesh("Mesh", "Ms", "Mesh with coloured vertices.");
        }
        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Mesh mesh);
            access.GetTwig(1, out Twig<double> NumbersTwig);
            access.GetItem(2, out Gradient gradient);
            access.GetItem(3, out GradientScaling scalemethod);

            // Is the gradient automatic?
            if (gradient.Mapping.HasAutomaticBounds)
                access.AddAutoGradientWarning();

            // Deal with missing or mismatching input.
            if (NumbersTwig.LeafCount == 0)
            {
                // An empty number list is not an error: it outputs a copy with vertex colours
                // removed, while the upstream mesh keeps its own colours.
                mesh = mesh.DuplicateMesh();
                mesh.VertexColors.Clear();
                access.SetItem(0, mesh);
                return;
            }
            // The counts must match exactly, because colour i is assigned to vertex i. After this
            // check, numbers.Length equals vertexCount.
            if (NumbersTwig.LeafCount != mesh.Vertices.Count)
            {
                access.AddError("Mismatched Numbers", "The number input must contain as many values as the mesh has vertices.");
                return;
            }
            // A null leaf would leave its vertex without a value, so any null stops the component
            // with no output.
            if (NumbersTwig.NullCount != 0)
            {
                access.AddError("Invalid Numbers", "The number input may not contain null values.");
                return;
            }

            // We need arrays for speed.
            int vertexCount = mesh.Vertices.Count;
            // Flattens the twig into a plain array that is indexed per vertex below.
            double[] numbers = NumbersTwig.ToItemArray(ToArrayMethod.Always);
            
            // Deal with gradient scaling.
            switch (scalemethod)
            {
                case GradientScaling.StdDev1:
                case GradientScaling.StdDev2:
                case GradientScaling.StdDev3:
                case GradientScaling.StdDev4:
                case GradientScaling.StdDev5:
                {
                    // The statistics are computed only for the StdDev modes, since the Limits mode
                    // never reads avg or sdv.
                    Maths.Statistics(numbers, out double avg, out double sdv);
                    switch (scalemethod)
                    {
                        case GradientScaling.StdDev1:
                            // Each StdDevK case maps the gradient onto avg ± K·sdv. For example,
                            // with avg 5 and sdv 2, StdDev2 spans 1 to 9, and numbers outside that
                            // band fall beyond the gradient's ends.
                            gradient = gradient.Remap(avg - sdv, avg + sdv);
                            break;
                        case GradientScaling.StdDev2:
                            gradient = gradient.Remap(avg - 2.0 * sdv, avg + 2.0 * sdv);
                            break;
                        case GradientScaling.StdDev3:
                            gradient = gradient.Remap(avg - 3.0 * sdv, avg + 3.0 * sdv);
                            break;
                        case GradientScaling.StdDev4:
                            gradient = gradient.Remap(avg - 4.0 * sdv, avg + 4.0 * sdv);
                            break;
                        case GradientScaling.StdDev5:
                            gradient = gradient.Remap(avg - 5.0 * sdv, avg + 5.0 * sdv);
                            break;
                    }
                    break;
                }
                case GradientScaling.Limits:
                {
                    // Starting at +∞ and -∞ means the first finite value sets both bounds. NaN and
                    // infinite values are skipped so they cannot stretch the range; for example,
                    // {0, 2, +∞, NaN} gives min 0 and max 2.
                    double min = double.PositiveInfinity;
                    double max = double.NegativeInfinity;
                    for (int i = 0; i < numbers.Length; i++)
                    {
                        if (double.IsNaN(numbers[i]) || double.IsInfinity(numbers[i]))
                            continue;
                        min = Math.Min(min, numbers[i]);
                        max = Math.Max(max, numbers[i]);
                    }
                    // If every number is NaN or infinite, Remap receives +∞ and -∞ unchanged.
                    gradient = gradient.Remap(min, max);
                    break;
                }
            }

            // Compute colours for each vertex.
            System.Drawing.Color[] colours = new System.Drawing.Color[numbers.Length];
            // vertexCount equals numbers.Length because of the mismatch check, so each vertex gets
            // exactly one colour.
            for (int i = 0; i < vertexCount; i++)
            {
                double t = numbers[i];
                // A NaN is not sampled. It becomes white with alpha 0, a fully transparent colour.
                if (double.IsNaN(t))
                    colours[i] = System.Drawing.Color.FromArgb(0, 255, 255, 255);
                else
                    colours[i] = gradient.ColourAt(t).ToGdi();
            }

            // Set the colours.
            mesh = mesh.DuplicateMesh();
            // SetColors takes the array in vertex order, replacing any colours the duplicate
            // already carried.
            mesh.VertexColors.SetColors(colours);
            access.SetItem(0, mesh);
        }
    }
}
