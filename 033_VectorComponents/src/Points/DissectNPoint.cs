/*
 * Exposes an N-dimensional point's coordinates as a list of numbers, one per dimension, in the
 * point's own order. A single point comes in and a twig of numbers goes out, so each point yields
 * its own list.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using System.Linq;
using Grasshopper2.Types.Coordinates;

namespace VectorComponents.Points
{
	[IoId("00000000-bbe3-449b-a84e-44adc885a961")]
	[Author("SampleAuthor")]
	public sealed class DissectNPoint : Component
	{
		public DissectNPoint()
		: base(new Nomen("N-Dissect Point", "Dissect an N-dimensional point into individual coordinate numbers.", "Vector", "Point", 100))
		{ }
		public DissectNPoint(IReader reader)
		: base(reader)
		{ }

		protected override void AddInputs(InputAdder inputs)
		{
			inputs.AddNPoint("N-Point", "Np", "N-dimensional point to dissect.", access: Grasshopper2.Parameters.Access.Item).Set(new NPoint(new double[] { 1, 2, 3, 4 }));
		}
		protected override void AddOutputs(OutputAdder outputs)
		{
			outputs.AddNumber("Coordinates", "Co", "List of coordinates that make up the N-point.", Grasshopper2.Parameters.Access.Twig);
		}
		protected override void Process(IDataAccess access)
		{
			access.GetItem(0, out NPoint npoint);
			// With the default input (1,2,3,4) the output twig is [1, 2, 3, 4], one number per
			// dimension of the point.
			access.SetTwig(0, npoint.ToArray());
		}
	}
}
