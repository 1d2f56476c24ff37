/*
 * Packs two numbers into a two-dimensional UV point. No surface or plane is involved, so the
 * values pass through unchanged.
 */
using Rhino.Geometry;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

namespace VectorComponents.Points
{
	[IoId("00000000-9f94-4dd0-9b42-7253dd8ba85c")]
	[Author("SampleAuthor")]
	public sealed class PointFromUv : Component
	{
		public PointFromUv()
		: base(new Nomen("Point UV", "Create a point in UV space.", "Vector", "Point"))
		{ }
		public PointFromUv(IReader reader)
		: base(reader)
		{ }

		protected override void AddInputs(InputAdder inputs)
		{
			inputs.AddNumber("U Coordinate", "u", "U coordinate for the point in uv space.").Set(new double[] { 0 });
			inputs.AddNumber("V Coordinate", "v", "V coordinate for the point in uv space.").Set(new double[] { 0 });
		}
		protected override void AddOutputs(OutputAdder outputs)
		{
			outputs.AddUvPoint("Point", "Pt", "Point with $(u,v)$ coordinates.", access: Grasshopper2.Parameters.Access.Item);
		}
		protected override void Process(IDataAccess access)
		{
			access.GetItem(0, out double u);
			access.GetItem(1, out double v);

			// U becomes the first component and V the second, so the defaults give (0,0).
			access.SetItem(0, new Point2d(u, v));
		}
	}
}
