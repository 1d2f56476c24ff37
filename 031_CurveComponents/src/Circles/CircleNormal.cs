using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Rhino.Geometry;
using Grasshopper2.UI;
using GrasshopperIO;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Assistant;

namespace CurveComponents.Circles
{
    /// <summary>
    /// This class describes a component.
    /// An instance of this class will be created for every component on the sketch surface.
    /// </summary>
    [IoId("00000000-1551-4a5f-bb5a-7c63251322bd")]
    [Author("ObleDor")]
    public sealed class CircleNormal : Component
    {
        /// <summary>
        /// Initializes a new instance of the CircleNormal class.
        /// </summary>
        public CircleNormal()
          : base(new Nomen("Circle From Normal", "Create a circle out of a centre point, a normal direction and a radius.", "Curve", "Conic", 1, Rank.Normal))
        {
        }

        /// <summary>
        /// Reading constructor.
        /// </summary>
        public CircleNormal(IReader reader) : base(reader) { }

        /// <summary>
        /// Registers all input parameters.
        /// </summary>
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddPoint("Centre", "Pt", "Centre point for circle.", Access.Item).Set(Point3d.Origin);
            inputs.AddField("Normal", "Nr", "Circle normal direction.", Access.Item).Set((Field)Vector3d.ZAxis);
            inputs.AddField("Radius", "Rd", "Radius for circle.", new UiNumber(2, 1, 0.1m, 100), Access.Item);
        }

        /// <summary>
        /// Registers all output parameters.
        /// </summary>
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddCircle("Circle", "Ci", "Circle defined by the centre, normal and radius.", Access.Item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        protected override void Process(IDataAccess access)
        {
            _ = access.GetItem(0, out Point3d centre);
            _ = access.GetItem(1, out Field normal);
            _ = access.GetItem(2, out Field radius);

            // Both fields are sampled at the centre point, so a varying field gives a single
            // direction and size per circle.
            Vector3d v = normal.VectorAt(centre);
            double r = radius.ScalarAt(centre);
            // The plane is built from its normal alone, so the orientation of the circle's X axis
            // within the plane depends on the Plane constructor.
            access.SetItem(0, new Circle(new Plane(centre, v), r));
        }
    }
}
