using Rhino.Geometry;
using Grasshopper2.Components;
using Grasshopper2.UI;
using Grasshopper2.Types.Shapes;

namespace SurfaceComponents.Tubes
{
    /// <summary>
    /// A component that modifies the wall thickness of a given tube.
    /// </summary>
    [IoId("00000000-3737-426f-badf-5b182cb54ea3")]
    [Author("MarkT")]
    public sealed class TubeWall : Component
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TubeWall"/> component.
        /// </summary>
        public TubeWall() : base(new Nomen("Tube Wall Thickness", "Modify the wall thickness of a tube.", "Surface", "Primitive", 41)) { }
        /// <summary>
        /// Initializes a new instance of the <see cref="TubeWall"/> component.
        /// </summary>
        /// <param name="reader">Reader.</param>
        public TubeWall(GrasshopperIO.IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddTube("Tube", "Tb", "Tube to adjust.").Set(new Tube(Plane.WorldXY, 2.0, 1.0, 1.0, double.PositiveInfinity));
            inputs.AddNumber("Wall", "Wa", "Wall thickness.").Set(0.1);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddTube("Tube", "Tb", "Tube with new wall thickness.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Tube tb);
            access.GetItem(1, out double wa);

            // The wall thickness is passed to WithWall without any range check here.
            access.SetItem(0, tb.WithWall(wa));
        }
    }
}
