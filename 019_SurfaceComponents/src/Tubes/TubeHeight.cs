using Rhino.Geometry;
using Grasshopper2.Components;
using Grasshopper2.UI;
using Grasshopper2.Types.Shapes;

namespace SurfaceComponents.Tubes
{
    /// <summary>
    /// A component to adjust the height of a tube without modifying the slope.
    /// </summary>
    [IoId("00000000-f851-4fa0-9761-5eb402ddafa1")]
    [Author("MarkT")]
    public sealed class TubeHeight : Component
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TubeHeight"/> component.
        /// </summary>
        public TubeHeight() : base(new Nomen("Tube Height", "Adjust the height of a tube without modifying the slope.", "Surface", "Primitive", 41)) { }
        /// <summary>
        /// Initializes a new instance of the <see cref="TubeHeight"/> component.
        /// </summary>
        /// <param name="reader">Reader.</param>
        public TubeHeight(GrasshopperIO.IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddTube("Tube", "Tb", "Tube to adjust.").Set(new Tube(Plane.WorldXY, 1.0, 1.0, 0.75, double.PositiveInfinity));
            inputs.AddNumber("Height", "Hg", "New height.").Set(2.0);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddTube("Tube", "Tb", "Tube with adjusted height.");
        }

        /// <summary>
        /// ModifyHeight is expected to keep the slope, so the top radius changes along with the
        /// height.
        /// </summary>
        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Tube tb);
            access.GetItem(1, out double hg);

            access.SetItem(0, tb.ModifyHeight(hg));
        }
    }
}
