/*
 * Outputs a vector along world X whose signed length is the input magnitude.
 */
using Eto.Forms;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace VectorComponents.Vectors
{
    [IoId("00000000-423d-4109-b2ac-8acb84e7a6e4")]
    [Author("ObleDor")]
    public sealed class VectorWorldX : Component
    {
        public VectorWorldX() : base(new Nomen("World X", "Create a vector in the world X direction.", "Vector", "Vector")) { }
        public VectorWorldX(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddNumber("Magnitude", "M", "Vector magnitude.").Set(1.0);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddVector("Vector", "Vc", "Vector in the world X direction with the specified magnitude.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out double magnitude);
            // A negative magnitude gives a vector pointing along −X, with length |magnitude|.
            access.SetItem(0, new Vector3d(magnitude, 0, 0));
        }
    }
}
