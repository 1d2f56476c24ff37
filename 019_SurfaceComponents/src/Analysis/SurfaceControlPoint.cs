using System.Drawing;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

// ReSharper disable CommentTypo

namespace SurfaceComponents.Analysis
{
	/// <summary>
	/// Extract the data associated with the indexed NURBS surface control point.
	/// </summary>
	[IoId("00000000-1e25-4367-8b5f-8ca9c8eac06e")]
	[Author("ComponentAuthor")]
	public sealed class SurfaceControlPoint : Component
	{
		/// <summary>
		/// Initialises a new instance of the <see cref="SurfaceControlPoint"/> class.
		/// </summary>
		public SurfaceControlPoint() : base(new Nomen("Surface Control Point", "Extract the data associated with the indexed NURBS surface control point.",
		                                              chapter: "Surface", section: "Analysis", slot: 20, rank: Rank.Vital))
		{
		}

		/// <summary>
		/// Serialisation constructor, do not use.
		/// </summary>
		/// <param name="reader">The IO reader.</param>
		public SurfaceControlPoint(IReader reader) : base(reader)
		{
		}

		/// <summary>
		/// Allows the component to add its inputs in a strongly-typed way.
		/// </summary>
		/// <param name="inputs">The input adder.</param>
		protected override void AddInputs(InputAdder inputs)
		{
			inputs.AddSurface("Surface", "Sf", "Surface for control-point data extraction.");
			// The default index 0 points at the first control point in that direction.
			inputs.AddIndex("U Index", "Ui", "U index of control point.").Set(new int[1]);
			inputs.AddIndex("V Index", "Vi", "V index of control point.").Set(new int[1]);
		}

		/// <summary>
		/// Allows the component to add its outputs in a strongly-typed way.
		/// </summary>
		/// <param name="outputs">The output adder.</param>
		protected override void AddOutputs(OutputAdder outputs)
		{
			outputs.AddPoint("Location", "Pt", "Location of control point.");
			outputs.AddNumber("Weight", "Wg", "Weight of control point.");
			outputs.AddPoint("Greville", "Gr", "UV coordinate of greville point underneath the control point.").Display = ObjectDisplay.Hidden;
		}

		/// <summary>
		/// Logic which is invoked when run.
		/// </summary>
		/// <param name="access">A wrapper for input- and output data access.</param>
		protected override void Process(IDataAccess access)
		{
			access.GetItem(0, out object surface);
			// A warning is reported but does not stop the run; only a null surface ends it.
			NurbsSurface ns = SurfaceBroker.ToNurbsSurface(surface, out string _, out string warning);
			if (!string.IsNullOrWhiteSpace(warning))
				access.AddError($"The '{access.NameIn(0)}' input contains invalid data.", warning);

			if (ns == null)
				return;

			int su = ns.Points.CountU;
			int sv = ns.Points.CountV;
			// The control point counts are passed in as the range the index is read against.
			if (!access.GetIndex(1, su, out int ui)) return;
			if (!access.GetIndex(2, sv, out int vi)) return;
			// Out-of-range indices end the run quietly, leaving every output unset.
			if (ui < 0 || ui >= su) return;
			if (vi < 0 || vi >= sv) return;

			Point3d point = ns.Points.GetControlPoint(ui, vi).Location;
			// The Greville point is a UV pair; To3d gives a point with Z set to 0, so the output
			// is hidden in the viewport.
			Point3d greville = ns.Points.GetGrevillePoint(ui, vi).To3d();
			double weight = ns.Points.GetWeight(ui, vi);

			access.SetItem(0, point);
			access.SetItem(1, weight);
			access.SetItem(2, greville);
		}
	}
}
