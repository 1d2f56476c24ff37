/*
 * Builds a 3D point by picking three coordinates out of an N-dimensional point by index, one each
 * for X, Y and Z. All three indices are first checked for being negative, then for reaching the
 * dimension. The first failure ends the call with a single error and no output. Indices may
 * repeat, so one coordinate can fill several axes.
 */
using Rhino.Geometry;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Coordinates;
using Grasshopper2.UI;
using GrasshopperIO;

namespace VectorComponents.Points
{
	[IoId("00000000-827e-4fb0-b84a-59cf8923c1ae")]
	[Author("SampleAuthor")]
	public sealed class PointFromNPoint : Component
	{
		public PointFromNPoint()
		: base(new Nomen("Point From N-Point", "Create a three dimensional point from an N-dimensional point.", "Vector", "Point", 100))
		{ }
		public PointFromNPoint(IReader reader)
		: base(reader)
		{ }

		protected override void AddInputs(InputAdder inputs)
		{
			inputs.AddNPoint("N-Point", "Np", "N-dimensional point to convert.", access: Grasshopper2.Parameters.Access.Item).Set(new NPoint(new double[] { 0, 1, 2, 3, 4, 5 }));
			inputs.AddIndex("X Index", "iX", "Index of N-dimensional coordinate for the X component of the point.", access: Grasshopper2.Parameters.Access.Item).Set(new int[] { 0 });
			inputs.AddIndex("Y Index", "iY", "Index of N-dimensional coordinate for the Y component of the point.", access: Grasshopper2.Parameters.Access.Item).Set(new int[] { 1 });
			inputs.AddIndex("Z Index", "iZ", "Index of N-dimensional coordinate for the Z component of the point.", access: Grasshopper2.Parameters.Access.Item).Set(new int[] { 2 });
		}
		protected override void AddOutputs(OutputAdder outputs)
		{
			outputs.AddPoint("Point", "P3", "Three dimensional point.", access: Grasshopper2.Parameters.Access.Item);
		}
		protected override void Process(IDataAccess access)
		{
			access.GetItem(0, out NPoint npoint);
			// The point's dimension is passed to the index reader along with each input; the range
			// checks below still run on whatever index comes back.
			access.GetIndex(1, npoint.Dimension, out var i);
			access.GetIndex(2, npoint.Dimension, out var j);
			access.GetIndex(3, npoint.Dimension, out var k);

			// Valid indices run from 0 to Dimension-1. These three blocks catch the lower bound,
			// and each error names the input that broke it.
			if (i < 0)
			{
				var ip = Parameters.Input(1);
				access.AddError(CommonMessages.IndexTooLowText(ip), CommonMessages.IndexTooLowInfo(ip), CommonMessages.IndexingActions(ip));
				return;
			}
			if (j < 0)
			{
				var ip = Parameters.Input(2);
				access.AddError(CommonMessages.IndexTooLowText(ip), CommonMessages.IndexTooLowInfo(ip), CommonMessages.IndexingActions(ip));
				return;
			}
			if (k < 0)
			{
				var ip = Parameters.Input(3);
				access.AddError(CommonMessages.IndexTooLowText(ip), CommonMessages.IndexTooLowInfo(ip), CommonMessages.IndexingActions(ip));
				return;
			}

			// This is reached only when all three indices are non-negative. A 6-dimensional point
			// accepts indices 0 to 5, so an index of 6 fails here.
			if (i >= npoint.Dimension)
			{
				var ip = Parameters.Input(1);
				access.AddError(CommonMessages.IndexTooHighText(ip), $"The index supplied via the '{ip.DisplayName}' input must be less than the dimensionality of the n-point.", CommonMessages.IndexingActions(ip));
				return;
			}
			if (j >= npoint.Dimension)
			{
				var ip = Parameters.Input(2);
				access.AddError(CommonMessages.IndexTooHighText(ip), $"The index supplied via the '{ip.DisplayName}' input must be less than the dimensionality of the n-point.", CommonMessages.IndexingActions(ip));
				return;
			}
			if (k >= npoint.Dimension)
			{
				var ip = Parameters.Input(3);
				access.AddError(CommonMessages.IndexTooHighText(ip), $"The index supplied via the '{ip.DisplayName}' input must be less than the dimensionality of the n-point.", CommonMessages.IndexingActions(ip));
				return;
			}

			// The default n-point (0,1,2,3,4,5) with indices 0, 1 and 2 yields (0,1,2); indices 5,
			// 5 and 0 would give (5,5,0).
			access.SetItem(0, new Point3d(npoint[i], npoint[j], npoint[k]));
		}
	}
}
