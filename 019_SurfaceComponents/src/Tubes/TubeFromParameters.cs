using Rhino.Geometry;
using Grasshopper2.Components;
using Grasshopper2.UI;
using Grasshopper2.Types.Shapes;

namespace SurfaceComponents.Tubes
{
    /// <summary>
    /// A component that constructs a new tube surface based upon an input plane, height, radius and wall thickness.
    /// </summary>
    [IoId("00000000-aef9-49ba-bace-8210d6b9c2e2")]
    [Author("MarkT")]
    public sealed class TubeFromParameters : Component
    {
        /// <summary>
        /// Constructs a new instance of the <see cref="TubeFromParameters"/> component.
        /// </summary>
        public TubeFromParameters() : base(new Nomen("Tube Parameters", "Create a tube from parameters.", "Surface", "Primitive", 40))
        {
        }
        /// <summary>
        /// Constructs a new instance of the <see cref="TubeFromParameters"/> component.
        /// </summary>
        /// <param name="reader">IO reader for serialization.</param>
        public TubeFromParameters(GrasshopperIO.IReader reader) : base(reader)
        {
        }

        /// <summary>
        /// Input order fixes the indices read in Process. The wall defaults to positive infinity,
        /// the same value the other components pass when they have no wall input.
        /// </summary>
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddPlane("Tube Plane", "Pl", "Base plane for tube."               ).Set(Plane.WorldXY);
            inputs.AddNumber("Height",     "He", "Height of tube above base plane."  ).Set(2.0);
            inputs.AddNumber("Base Radius", "R1", "Radius of tube at base plane."    ).Set(1.0);
            inputs.AddNumber("Limit Radius","R2", "Radius of tube at maximum height.").Set(0.5);
            inputs.AddNumber("Wall Thickness", "Wl", "Thickness of the tube walls.").Set(double.PositiveInfinity);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddTube("Tube", "Tb", "Tube defined by the parameters.");
        }

        /// <summary>
        /// The values are handed to the Tube constructor unchanged, so negative or zero heights and
        /// radii are not checked here.
        /// </summary>
        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Plane pl);
            access.GetItem(1, out double he);
            access.GetItem(2, out double r1);
            access.GetItem(3, out double r2);
            access.GetItem(4, out double wl);

            access.SetItem(0, new Tube(pl, he, r1, r2, wl));
        }
    }
}
