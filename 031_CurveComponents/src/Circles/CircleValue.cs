using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Components;
using Grasshopper2.UI;
using Rhino.Geometry;
using Grasshopper2.Types.Fields;
using GrasshopperIO;
using System;
using Grasshopper2.Types;

namespace CurveComponents.Circles
{
    /// <summary>
    /// This component is few lines of code. So we're using it to show and comment every piece of it,
    /// including all the optional ones, which can all be omitted safely.
    /// </summary>
    [Author("ObleDor")]
    [IoId("00000000-fb3b-45c4-a6ad-837bb155eaef")]
    public sealed class CircleValue : Grasshopper2.Components.Component
    {
        /// <summary>
        /// The default constructor should contain full name, description and placement of the component.
        /// </summary>
        public CircleValue() : base(new Nomen("Circle From Value", "Create a circle out of a plane and a value.", "Curve", "Conic", 1, Rank.Normal, null))
        { }

        /// <summary>
        /// This constructor is only needed for deserialising instances.
        /// </summary>
        /// <param name="reader">Reader with reader state.</param>
        public CircleValue(IReader reader) : base(reader)
        { }

        /// <summary>
        /// At instantiation time, sets up all the inputs of the component.
        /// </summary>
        /// <param name="inputs">Input container to populate.</param>
        protected override void AddInputs(InputAdder inputs)
        {
            // The plane defaults to world XY, so the component works with no inputs connected.
            inputs.AddPlane(nameof(Plane), "Pl", "Plane for circle centre and orientation.").Set(Plane.WorldXY);
            // The field is sampled at the plane origin, so a varying field gives one value per
            // plane, not one per point on the circle.
            inputs.AddField("Value", "Vl", "Value for circle.", new UiNumber(2, 1m, 0.1m, 100m));
            inputs.AddEnum<CircleMetric>("Metric", "Mt", "Metric to be used for interpreting what the value means.", CircleMetric.Radius);
        }
        /// <summary>
        /// At instantiation time, sets up all the outputs of the component.
        /// </summary>
        /// <param name="outputs">Output container to populate.</param>
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddCircle("Circle", "Ci", "Circle defined by a plane and a value.");
        }
        /// <summary>
        /// Override the process method to do the work expected of the component.
        /// This method is invoked every time one of the inputs of the component changes.
        /// </summary>
        /// <param name="access">
        ///     This is the main I/O point of the component.
        ///     Use it to request data throughout the cube's branch.
        ///     Also use it to set the data that the component exports.
        /// </param>
        protected override void Process(IDataAccess access)
        {
            //Get the plane for the circle.
            access.GetItem<Plane>(0, out Plane plane);
            //Get the value field.
            access.GetItem<Field>(1, out Field fiel);
            //Get the enum metric value.
            access.GetItem<CircleMetric>(2, out CircleMetric metric);

            //Perform the actual work
            double val = fiel.ScalarAt(plane.Origin);
            // The switch turns the chosen metric into a radius, e.g. Perimeter 2π gives radius 1,
            // BoxArea 16 gives radius 2, BoxPerimeter 8 gives radius 1. Abs keeps the square and
            // cube roots defined if the field yields a negative value.
            double r = metric switch
            {
                CircleMetric.Radius => val,
                CircleMetric.Diameter => val / 2,
                CircleMetric.Perimeter => val / (2 * Math.PI),
                CircleMetric.CircleArea => Math.Sqrt(Math.Abs(val / Math.PI)),
                CircleMetric.SphereArea => Math.Sqrt(Math.Abs(val / (4 * Math.PI))),
                CircleMetric.SphereVolume => Math.Pow(Math.Abs(val / ((double)4 / 3 * Math.PI)), (double)1 / 3),
                CircleMetric.BoxPerimeter => val / 8,
                CircleMetric.BoxArea => Math.Sqrt(Math.Abs(val)) / 2,
                _ => throw new ArgumentOutOfRangeException($"'{metric}' is not a recognised circle metric.")
            };
            // The radius is taken as computed, so a negative value from Radius, Diameter,
            // Perimeter or BoxPerimeter reaches the circle unchanged.
            var circle = new Circle(plane, r);
            //Set the data for the output.
            access.SetItem(0, circle);
        }
    }
}
