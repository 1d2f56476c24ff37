using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.UI;

namespace VectorComponents.Points
{
    /// <summary>
    /// Grasshopper component that dissects a point into its x, y, z components.
    /// </summary>
    [global::GrasshopperIO.IoIdAttribute("00000000-56a6-4f0c-bee7-d268169d91d2")]
    [global::Grasshopper2.AuthorAttribute("ObleDor")]
    public sealed class PointToXyz : Component
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PointToXyz" /> class.
        /// </summary>
        public PointToXyz()
          : base(new Nomen("Dissect Point", "Dissect a point into three numeric components.",
              "Vector", "Point", 2, (Rank)173))
        {
        }

        /// <summary>
        /// Reads a new instance of the <see cref="PointToXyz" /> component from the provided IO reader.
        /// </summary>
        /// <param name="reader">References a serialization reader object.</param>
        public PointToXyz(GrasshopperIO.IReader reader)
          : base(reader)
        {
        }

        /// <inheritdoc />
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddPoint("Point", "Pt", "Point to dissect.").Set(Rhino.Geometry.Point3d.Origin);
        }

        /// <inheritdoc />
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddNumber("X Coordinate", "X", "Point x coordinate.");
            outputs.AddNumber("Y Coordinate", "Y", "Point y coordinate.");
            outputs.AddNumber("Z Coordinate", "Z", "Point z coordinate.");
        }

        /// <inheritdoc />
        protected override void Process(IDataAccess access)
        {
            // The three outputs are filled with the point's X, Y and Z coordinates, in that order.
            access.GetItem(0, out Rhino.Geometry.Point3d point);
            access.SetItem(0, point.X);
            access.SetItem(1, point.Y);
            access.SetItem(2, point.Z);
        }
    }
}
