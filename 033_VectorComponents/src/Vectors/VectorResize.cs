using System;
using System.Drawing;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.UI;

using GrasshopperIO;

using Rhino.Geometry;

namespace VectorComponents.Vectors
{
    /// <summary>
    /// A vector resize component.
    /// </summary>
    [IoId("00000000-ddc3-47ff-a618-05404e9d7971")]
    [Author("JanetK")]
    public sealed class VectorResize : Component
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="VectorResize"/> class.
        /// </summary>
        public VectorResize() : base(new Nomen("Resize Vector", "Adjust the magnitude of a vector.", "Vector", "Vector", 1, Rank.Normal))
        {
        }
        /// <summary>
        /// Initialises a new instance of the <see cref="VectorResize"/> class.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public VectorResize(IReader reader) : base(reader)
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
            inputs.AddVector("Vector", "Vc", "Vector to adjust.");
            inputs.AddNumber("Size", "Sz", "Target magnitude, or length of the vector.");
        }
        /// <summary>
        /// Lets the component specify its outputs.
        /// Use this if your component has exactly the outputs you need,
        /// and you don't mind hard coding them.
        /// </summary>
        /// <param name="outputs">The output adder.</param>
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddVector("Vector", "Vc", "Vector with adjusted magnitude.");
        }

        /// <summary>
        /// This routine will be called whenever the solution expires.
        /// This is where all the magic must happen.
        /// </summary>
        /// <param name="access">The data access gateway.</param>
        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Vector3d vector);
            access.GetItem(1, out double size);

            double magnitude = vector.Length;

            // This is an exact floating-point equality check. It only skips the arithmetic when
            // the length already matches the size bit for bit, so near-matches still go through
            // the rescale below.
            if (magnitude.Equals(size))
            {
                access.SetItem(0, vector);
                return;
            }
            // Dividing by a near-zero length would blow up to infinity or NaN, so the input is
            // passed through unchanged with an error. Because the check above runs first, a zero
            // vector with size 0 returns early without this error.
            if (Math.Abs(magnitude) < 1e-128)
            {
                access.AddError("Zero length vector.", "Zero length vector cannot be assigned a non-zero magnitude.");
                access.SetItem(0, vector);
                return;
            }

            // Multiplying before dividing keeps the direction and sets the length. For example,
            // (3,4,0) with size 10 becomes (6,8,0). A negative size flips the direction.
            access.SetItem(0, vector * size / magnitude);
        }
    }
}
