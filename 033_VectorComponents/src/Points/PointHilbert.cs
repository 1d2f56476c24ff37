using Grasshopper2.Components;
using static Grasshopper2.Maths;
using Grasshopper2.UI;

namespace VectorComponents.Points
{
    /// <summary>
    /// Grasshopper component that converts a Hilbert parameter to a point in the unit square.
    /// </summary>
    [global::GrasshopperIO.IoIdAttribute("00000000-5574-410F-B2DE-2C8A7D355CEF")]
    [global::Grasshopper2.AuthorAttribute("ObleDor")]
    public sealed class PointHilbert : Component
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PointHilbert" /> class.
        /// </summary>
        public PointHilbert()
          : base(new Nomen("Hilbert Point", "Create a point in the unit square at a Hilbert parameter.",
              "Vector", "Point", 1, Rank.Normal))
        {
        }

        /// <summary>
        /// Reads a new instance of the <see cref="PointHilbert" /> component from the provided IO reader.
        /// </summary>
        /// <param name="reader">References a serialization reader object.</param>
        public PointHilbert(GrasshopperIO.IReader reader)
          : base(reader)
        {
        }

        /// <inheritdoc />
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddNumber("Parameter", "t", "Hilbert curve parameter in the range $[0,1]$.", new UiNumber(3, 0m));
        }

        /// <inheritdoc />
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddPoint("Point", "Pt", "Point at parameter $(t)$ on the Hilbert unit curve.");
        }

        /// <inheritdoc />
        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out double t);
            // The parameter is brought into [0,1] before mapping, so the curve lookup never
            // receives a value outside its domain; the label names the input in any message this
            // raises.
            access.RectifyDomain(ref t, (a: 0, b: 1), "t-parameter");
            // The curve is evaluated at a fixed order of 31 and returns a position in the unit
            // square; only its X and Y are used.
            var p = Maps.HilbertParameterToUnitSquare(31, t);
            // Hilbert points are planar, so Z is always zero.
            access.SetItem(0, new Rhino.Geometry.Point3d(p.X, p.Y, 0));
        }
    }
}
