using System;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;

using GrasshopperIO;

using Rhino.Geometry;
namespace VectorComponents.Vectors
{
    /// <summary>
    /// A vector rotator.
    /// </summary>
    [IoId("00000000-2fa1-42a1-8cae-8de989277c44")]
    [Author("JanetK")]
    public sealed class VectorRotate : Component
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="VectorRotate"/> class.
        /// </summary>
        public VectorRotate() : base(new Nomen("Rotate Vector", "Rotate a vector about an axis.", "Vector", "Vector", 1, Rank.Normal))
        {
        }
        /// <summary>
        /// Initialises a new instance of the <see cref="VectorRotate"/> class.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public VectorRotate(IReader reader) : base(reader)
        {
        }

        /// <summary>
        /// Lets the component specify its inputs.
        /// Use this if your component has exactly the inputs you need,
        /// and you don't mind hard coding them.
        /// </summary>
        /// <param name="inputs">The input adder.</param>
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddVector("Vector", "Vc", "Vector to rotate.");
            Parameter<Vector3d> axis = inputs.AddVector("Axis", "Ax", "Rotation axis.");
            // The default Z axis with the default 90 degrees turns (1,0,0) into (0,1,0).
            axis.Set(Vector3d.ZAxis);
            Parameter<Angle> angle = inputs.AddAngle("Angle", "An", "Rotation angle");
            angle.Set(Angle.FromDegrees(90));
        }
        /// <summary>
        /// Lets the component specify its outputs.
        /// Use this if your component has exactly the outputs you need,
        /// and you don't mind hard coding them.
        /// </summary>
        /// <param name="outputs">The output adder.</param>
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddVector("Vector", "Vc", "Rotated vector.");
        }

        /// <summary>
        /// This routine will be called whenever the solution expires.
        /// This is where all the magic must happen.
        /// </summary>
        /// <param name="access">The data access gateway.</param>
        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Vector3d vector);
            access.GetItem(1, out Vector3d axis);
            access.GetItem(2, out Angle angle);

            // Skipping a zero angle returns the input bit-for-bit unchanged. Rotate mutates the
            // local copy in place.
            if (!angle.Radians.Equals(0))
            {
                // Rotate reports success with a bool that is ignored here, so if the axis is
                // degenerate the vector is emitted as-is.
                vector.Rotate(angle.Radians, axis);
            }
            access.SetItem(0, vector);
        }
    }
}
