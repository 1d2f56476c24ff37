/*
 * Builds one N-dimensional point from a twig of numbers, whose non-null values become its
 * coordinates in order. An empty twig stops with an error and no output. Nulls only raise a
 * warning and are dropped, so the dimension can come out smaller than the length of the list.
 */
using Rhino.Geometry;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using GrasshopperIO;
using System.Linq;
using Grasshopper2.Data;
using Grasshopper2.Types.Coordinates;

namespace VectorComponents.Points
{
	[IoId("00000000-43ea-4eb8-9212-2ae78ec3b9b1")]
	[Author("SampleAuthor")]
	public sealed class NDimensionalPoint : Component
	{
		public NDimensionalPoint()
		: base(new Nomen("N-Point", "Create a point in an N-dimensional, Cartesian coordinate system.", "Vector", "Point", 100))
		{ }
		public NDimensionalPoint(IReader reader)
		: base(reader)
		{ }

		protected override void AddInputs(InputAdder inputs)
		{
			inputs.AddNumber("Coordinates", "Co", "List of N coordinates for an N-Dimensional point.", access: Grasshopper2.Parameters.Access.Twig).Set(new double[] { 1, 2, 3, 4 });
		}
		protected override void AddOutputs(OutputAdder outputs)
		{
			outputs.AddNPoint("N-Point", "Np", "N-dimensional point with specified coordinates.", access: Grasshopper2.Parameters.Access.Item);
		}
		protected override void Process(IDataAccess access)
		{
			access.GetTwig(0, out Twig<double> coordinateTwig);
			// This check runs before building because a point needs at least one coordinate;
			// returning here leaves the output unset.
			if (coordinateTwig.ItemCount == 0)
			{
				access.AddError($"The '{access.NameIn(0)}' input contains no values.", "At least a single coordinate is required for an N-dimensional point.");
				return;
			}

			// The warning does not return, so processing continues and the point is still built
			// from what remains.
			if (coordinateTwig.NullCount > 0)
				access.AddWarning($"The '{access.NameIn(0)}' input contains null values.", "Null values in the coordinate list will be skipped, probably resulting in a lower dimension than intended.");

			// Example: [1, null, 3] gives a 2-dimensional point (1, 3), not (1, 0, 3), because the
			// null is skipped rather than replaced.
			access.SetItem(0, new NPoint(coordinateTwig.NonNullItems.ToArray()));
		}
	}
}
