using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Rhino.Geometry;
using Grasshopper2.UI;
using GrasshopperIO;
using Grasshopper2.Types.Fields;

namespace CurveComponents.Circles
{
    /// <summary>
    /// This class describes a component.
    /// An instance of this class will be created for every component on the sketch surface.
    /// </summary>
    [IoId("00000000-391b-41f7-bae4-b1bf31c66a9e")]
    [Author("ObleDor")]
    public sealed class CircleRadius : Component
    {
        /// <summary>
        /// Initializes a new instance of the CircleRadius class.
        /// </summary>
        public CircleRadius()
          : base(new Nomen("Circle Radius", "Create a circle out of a plane and a radius.", "Curve", "Conic", 1, Rank.Vital))
        {
        }

        /// <summary>
        /// Reading constructor.
        /// </summary>
        public CircleRadius(IReader reader) : base(reader) { }

        /// <summary>
        /// Registers all input parameters.
        /// </summary>
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddPlane("Plane", "Pl", "Plane for circle centre and orientation.", Access.Item).Set(Plane.WorldXY);
            inputs.AddField("Radius", "Rd", "Radius for circle.", new UiNumber(2, 1, 0.1m, 100), Access.Item);
        }

        /// <summary>
        /// Registers all output parameters.
        /// </summary>
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddCircle("Circle", "Ci", "Circle defined by the plane and radius.", Access.Item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        protected override void Process(IDataAccess access)
        {
            _ = access.GetItem(0, out Plane plane);
            _ = access.GetItem(1, out Field field);

            double r = field.ScalarAt(plane.Origin);
            // A negative radius flips the plane, which reverses the circle direction, and then the
            // magnitude is used. For example, -3 gives a flipped plane with radius 3.
            if(r < 0)
            {
                plane.Flip();
                r *= -1.0;
            }

            access.SetItem(0, new Circle(plane, r));
        }
    }
}
