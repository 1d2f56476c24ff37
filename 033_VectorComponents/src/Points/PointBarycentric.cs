/*
 * Turns three barycentric coordinates and a triangle into a 3D point, leaving the weighting of the
 * corners to the triangle's PointAtBarycentric method. Each input is read as a single item per
 * call, so each combination of values yields one point.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Coordinates;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;

namespace VectorComponents.Points
{
	[IoId("00000000-2132-48e4-9d00-771a77fc834b")]
	[Author("SampleAuthor")]
	public sealed class PointBarycentric : Component
	{
		public PointBarycentric()
		: base(new Nomen("Barycentric Point", "Create a point out of barycentric coordinates.", "Vector", "Point", 1))
		{ }
		public PointBarycentric(IReader reader)
		: base(reader)
		{ }

		protected override void AddInputs(InputAdder inputs)
		{
			// The three coefficient inputs share identical UI settings, so none of them is treated
			// differently. The code here does not require them to sum to one before passing them
			// on.
			inputs.AddNumber("Parameter A", "A*", "First barycentric coordinate.", new UiNumber(3, 0.5M, 0, 1));
			inputs.AddNumber("Parameter B", "B*", "Second barycentric coordinate.", new UiNumber(3, 0.5M, 0, 1));
			inputs.AddNumber("Parameter C", "C*", "Third barycentric coordinate.", new UiNumber(3, 0.5M, 0, 1));
			inputs.AddTriangle("Triangle", "Tr", "Triangular coordinate system for barycentric coordinates.", access: Grasshopper2.Parameters.Access.Item);
		}
		protected override void AddOutputs(OutputAdder outputs)
		{
			outputs.AddPoint("Point", "Pt", "Point with barycentric coordinates (a*,b*,c*) in the given triangular coordinate system.", access: Grasshopper2.Parameters.Access.Item);
		}
		protected override void Process(IDataAccess access)
		{

			access.GetItem(0, out double a);
			access.GetItem(1, out double b);
			access.GetItem(2, out double c);
			access.GetItem(3, out Triangle triangle);

			// The coordinates are passed in the same A, B, C order as the inputs, so swapping two
			// inputs swaps their corner weights.
			access.SetItem(0, triangle.PointAtBarycentric(a, b, c));
		}
	}
}
