/*
 * Reports one scaling factor per axis by measuring distances between points that
 * TransformWithoutRotation.TransformBase returns for the transform and the world origin. The
 * result is read as at least seven points. Index 0 is the reference, indices 1 and 2 give the X
 * factor, 3 and 4 give the Y factor, and 5 and 6 give the Z factor.
 */
namespace TransformComponents.Analysis
{
    using Grasshopper2;
    using Grasshopper2.Components;
    using Grasshopper2.UI;
    using GrasshopperIO;
    using Grasshopper2.Parameters;
    using Rhino.Geometry;
    using TransformComponents.Utility;

    /// <summary>
    /// Dilation Vector component.
    /// </summary>
    [IoId("00000000-104c-43ab-b819-476fc4815d0c")]
    [Author("SamT")]
    public sealed class DilationVector : Component
    {
        public DilationVector()
          : base(new Nomen(
              "Dilation Vector",
              "Extract the dilation vector of a transformation matrix, corrected for rotation.",
              Group.Transform,
              SubGroup.Analysis,
              1,
              Rank.Hidden))
        { }

        public DilationVector(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs) => inputs.AddTransform("Transformation", "Tr", "Transformation to examine.");

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddNumber("X Factor", "X", "Scaling factor for the X direction.");
            outputs.AddNumber("Y Factor", "Y", "Scaling factor for the Y direction.");
            outputs.AddNumber("Z Factor", "Z", "Scaling factor for the Z direction.");
        }

        protected override void Process(IDataAccess access)
        {
            // Input.
            _ = access.GetTransform(0, out var transform);

            // Analysis.
            var results = TransformWithoutRotation.TransformBase(transform, Point3d.Origin);
            // Each factor combines the distances from point 0 to its two points with Maths.Mean
            // using the Arithmetic kind, so distances of 1.9 and 2.1 give an X factor of 2.0.
            // Distances are never negative, so the factors cannot be negative either.
            double xFactor = Maths.Mean(Maths.MeanKind.Arithmetic, new[] { results[0].DistanceTo(results[1]), results[0].DistanceTo(results[2]) });
            double yFactor = Maths.Mean(Maths.MeanKind.Arithmetic, new[] { results[0].DistanceTo(results[3]), results[0].DistanceTo(results[4]) });
            double zFactor = Maths.Mean(Maths.MeanKind.Arithmetic, new[] { results[0].DistanceTo(results[5]), results[0].DistanceTo(results[6]) });

            // Output.
            access.SetItem(0, xFactor);
            access.SetItem(1, yFactor);
            access.SetItem(2, zFactor);
        }
    }
}
