/*
 * Returns the sphere that has the input line as a diameter. Its centre is the line's midpoint and
 * its radius is half the line's length.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.UI;

using GrasshopperIO;

using Rhino.Geometry;

namespace SurfaceComponents.Spheres
{
    /// <summary>
    /// Create the smallest sphere which contains a line.
    /// </summary>
    [IoId("00000000-1a1f-4c5f-b533-3162b391b410"), Author("ObleDor")]
    public sealed class SphereLine : Component
    {
        public SphereLine()
        : base(
            new Nomen(
                "Sphere From Line",
                "Create the smallest sphere which contains a line.",
                "Surface", "Primitive",
                21, Rank.Important)) { }

        public SphereLine(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            // With this default line the length is √3 ≈ 1.732. The sphere is centred at (0.5, 0.5,
            // 0.5) with a radius of about 0.866.
            inputs.AddLine("Line", "Ln", "Spanning line.").Set(
                new Line(Point3d.Origin, new Point3d(1, 1, 1)));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddSphere("Sphere", "Sp", "Smallest sphere which contains the given line.");
        }

        /// <summary>
        /// A zero-length line gives a sphere of radius zero; no check is made for it.
        /// </summary>
        protected override void Process(IDataAccess access)
        {
            // Inputs.
            access.GetItem(0, out Line l);

            // Sphere centred on the line midpoint.
            access.SetItem(0, new Sphere(l.PointAt(0.5), 0.5 * l.Length));
        }
    }
}
