using System.Drawing;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

// ReSharper disable CommentTypo

namespace SurfaceComponents.Analysis
{
	/// <summary>
	/// Find the surface locus which most closely approaches a point.
	/// </summary>
	[IoId("00000000-ea9d-4b7f-b3f5-90a29578c5d2")]
	[Author("ComponentAuthor")]
	public sealed class SurfaceClosestPoint : Component
	{
		/// <summary>
		/// Initialises a new instance of the <see cref="SurfaceClosestPoint"/> class.
		/// </summary>
		public SurfaceClosestPoint() : base(new Nomen("Surface Closest Point", "Find the surface locus which most closely approaches a point.", chapter: "Surface",
		                                              section: "Analysis", slot: 0, rank: Rank.Important))
		{
		}

		/// <summary>
		/// Serialisation constructor, do not use.
		/// </summary>
		/// <param name="reader">The IO reader.</param>
		public SurfaceClosestPoint(IReader reader) : base(reader)
		{
		}

		/// <summary>
		/// Allows the component to add its inputs in a strongly-typed way.
		/// </summary>
		/// <param name="inputs">The input adder.</param>
		protected override void AddInputs(InputAdder inputs)
		{
			// The default tube gives the component a usable surface when nothing is connected.
			inputs.AddSurface("Surface", "Sf", "Surface to analyse.").Set(new Tube(Plane.WorldXY, 10, 4, 2, double.PositiveInfinity));
			inputs.AddPoint("Point", "Pt", "Point to project.").Set(new Point3d(10, 10, 5));
		}

		/// <summary>
		/// Allows the component to add its outputs in a strongly-typed way.
		/// </summary>
		/// <param name="outputs">The output adder.</param>
		protected override void AddOutputs(OutputAdder outputs)
		{
			outputs.AddPoint("Closest Point", "Cp", "Point on surface closest to input point.");
			outputs.AddSurfaceLocus("Locus", "Lc", "Surface locus at closest point.");
			outputs.AddNumber("Distance", "Dx", "Distance between input point and closest point.");
		}

		/// <summary>
		/// Logic which is invoked when run.
		/// </summary>
		/// <param name="access">A wrapper for input- and output data access.</param>
		protected override void Process(IDataAccess access)
		{
			access.GetItemWithSurfaceAssistant(0, out object surface, out var assistant);
			access.GetItem(1, out Point3d point);

			// The assistant hides the surface kind; the locus it returns is in that surface's own
			// parameter space and is also the input for evaluating the point.
			SurfaceLocus locus = assistant.FindClosestParameter(surface, point);
			Point3d cp = assistant.EvaluatePosition(surface, locus);

			access.SetItem(0, cp);
			access.SetItem(1, locus);
			// The distance is measured from the evaluated point, so it is zero when the input
			// point lies on the surface.
			access.SetItem(2, cp.DistanceTo(point));
		}
	}
}
