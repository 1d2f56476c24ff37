using Rhino.Geometry;

using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Types;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;

using GrasshopperIO;
using MeshComponents;
using Grasshopper2.Types.Fields;
using Grasshopper2;
using Grasshopper2.Types.Fields.Standard;
using System;

namespace MeshComponents.Modifiers
{
    [IoId("00000000-507a-4cdb-ac52-2018a126f357")]
    [Author("AlexW")]
    public sealed class SetMeshGradient : Component
    {
        public SetMeshGradient()
            : base
        (
            new Nomen
            (
                "Mesh Colours From Field",
                "Set the vertex colours of an existing mesh, using a scalar field and a gradient.",
                "Mesh",
                "Modifiers",
                7,
                Rank.Obscure
            )
        )
        {
        }

        public SetMeshGradient(IReader reader)
            : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            // An example input mesh.
            inputs.AddMesh("Mesh", "Ms", "Mesh to colour.", Access.Item).Set(Mesh.CreateFromPlane(Plane.WorldXY, new Interval(-2.0, 2.0), new Interval(-2.0, 2.0), 40, 40));

            // An example input gradient.
            inputs.AddGradient("Gradient", "Gr", "Gradient to apply.", Access.Item).Set(StandardGradients.Matter.Remap(-1.0, 1.0));

            // An example scalar field.
            inputs.AddField("Field", "Fl", "Scalar field for computing gradient parameters per vertex.", Access.Item).Set(new SimplexVectorField());

            // Make the mesh input partly hidden.
            inputs[0].Display = Grasshopper2.Doc.ObjectDisplay.Visible;
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddMesh("Mesh", "Ms", "Mesh with coloured vertices.");
        }

        protected override void Process(IDataAccess access)
        {
            // Get inputs and duplicate the mesh.
            access.GetItem(0, out Mesh mesh);
            access.GetItem(1, out Gradient gradient);
            access.GetItem(2, out Field field);
            // The mesh is duplicated before colouring so the input mesh stays unchanged.
            mesh = mesh.DuplicateMesh();

            // Compute the minimum and maximum value as computed by the field.
            int numberOfVertices = mesh.Vertices.Count;
            double minValue = double.PositiveInfinity;
            double maxValue = double.NegativeInfinity;
            // Scalars are kept so the field is evaluated only once per vertex, even though the
            // range must be known before any colour is computed.
            double[] scalars = new double[numberOfVertices];
            for (int i = 0; i < numberOfVertices; i++)
            {
                // Obtain the vertex point.
                Point3d vertex = mesh.Vertices.Point3dAt(i);

                // Evaluate the field at that point.
                double scalar = field.ScalarAt(vertex);

                // Store the scalar value for later.
                scalars[i] = scalar;

                // Update the min/max found.
                minValue = Math.Min(minValue, scalar);
                maxValue = Math.Max(maxValue, scalar);
            }

            // Stretch the gradient to match the field value range.
            gradient = gradient.RemapAutomatic(minValue, maxValue);

            // Now we can compute colours per vertex, evaluating the gradient at each of the points.
            System.Drawing.Color[] colours = new System.Drawing.Color[numberOfVertices];
            for (int i = 0; i < numberOfVertices; i++)
            {
                // Evaluate the gradient at the vertex scalar value, and convert it to GDI.
                System.Drawing.Color colour = gradient.ColourAt(scalars[i]).ToGdi();

                // Store the colour for later.
                colours[i] = colour;
            }

            // Set the colours in the duplicated mesh.
            mesh.VertexColors.SetColors(colours);

            // Set the mesh output.
            access.SetItem(0, mesh);
        }
    }
}
