using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;

using GrasshopperIO;

using Rhino.Geometry;
namespace VectorComponents.Vectors
{
    /// <summary>
    /// A vector de muxer.
    /// </summary>
    [IoId("00000000-f2a4-416a-ac67-cd1348033314")]
    [Author("JanetK")]
    public sealed class VectorToXyz : Component
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="VectorToXyz"/> class.
        /// </summary>
        public VectorToXyz() : base(new Nomen("Dissect Vector", "Dissect a vector into three numeric components.", "Vector", "Vector", 5, Rank.Normal))
        {
        }
        /// <summary>
        /// Initialises a new instance of the <see cref="VectorToXyz"/> class.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public VectorToXyz(IReader reader) : base(reader)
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
            Parameter<Vector3d> vector = inputs.AddVector("Vector", "Vc", "Vector to dissect.");
            // A zero default means the component gives three zeros instead of staying empty when
            // nothing is connected.
            vector.Set(Vector3d.Zero);
        }
        /// <summary>
        /// Lets the component specify its outputs.
        /// Use this if your component has exactly the outputs you need,
        /// and you don't mind hard coding them.
        /// </summary>
        /// <param name="outputs">The output adder.</param>
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddNumber("X Component", "X", "Vector x component.");
            outputs.AddNumber("Y Component", "Y", "Vector y component.");
            outputs.AddNumber("Z Component", "Z", "Vector z component.");
        }

        /// <summary>
        /// This routine will be called whenever the solution expires.
        /// This is where all the magic must happen.
        /// </summary>
        /// <param name="access">The data access gateway.</param>
        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Vector3d vector);
            // The outputs follow the input order: index 0 is X, 1 is Y and 2 is Z.
            access.SetItem(0, vector.X);
            access.SetItem(1, vector.Y);
            access.SetItem(2, vector.Z);
        }
    }
}
