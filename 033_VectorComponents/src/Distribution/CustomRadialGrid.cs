/*
 * Builds a radial grid from a plane, a spoke count and a list of radii by passing them to
 * RadialGrid.Create. It then writes the returned points and cells to outputs 0 and 1, in the
 * layout picked by the inherited Structure setting. Spokes and circles always go to outputs 2 and
 * 3 as flat twigs. The Rings/Spokes name and info properties supply the wording for the base
 * class's row and column options. StructureOutputIndices names the two outputs whose shape that
 * option controls.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Rhino.Geometry;

using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Icon.Vector;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Doc;
using Grasshopper2.Types;
using Grasshopper2.Extensions;

namespace VectorComponents.Distribution
{
	[IoId("00000000-68c2-489f-ad1a-3495856fc4c8")]
	[Author("ObleDor")]
	public sealed class CustomRadialGrid : ModularGridComponent
	{
		#region Construction

		/// <summary>
		/// Create a new instance of the <see cref="CustomRadialGrid"/> component.
		/// </summary>
		public CustomRadialGrid() : base(new Nomen(
			"Custom Radial Grid", "Generate a two-dimensional grid consisting of radial lines and concentric circles with custom radii.",
			"Vector", "Spread", 0, Rank.Normal)) { }

		/// <summary>
		/// Load an existing <see cref="CustomRadialGrid"/> component from disk.
		/// </summary>
		/// <param name="reader">IO reader.</param>
		public CustomRadialGrid(IReader reader) : base(reader) { }

		#endregion

		#region ModularGridComponent interface

		/// <inheritdoc/>
		protected override void AddInputs(ModularInputAdder inputs) {
			// Process reads inputs by position (0 plane, 1 count, 2 radii), so the order of these
			// additions must stay in step with the indices used there.
			inputs.RegularAdder.AddPlane("Plane", "Pl", "Grid origin and orientation plane.", Access.Item, Requirement.MustExist).Set(Plane.WorldXY);
			inputs.RegularAdder.AddInteger("Lines", "Ln", "Number of radial spokes.", Access.Item, Requirement.MustExist).Set(12);
			// Twig access hands the whole radii list to a single Process call. The default holds
			// three pairs of close radii, such as 1.0 and 1.1.
			inputs.RegularAdder.AddNumber("Radii", "Rd", "Radii of concentric circles. Radii should be increasing and non-negative.", Access.Twig, Requirement.MustExist).Set(1.0, 1.1, 2.0, 2.1, 3.0, 3.1);
		}

		/// <inheritdoc/>
		protected override void AddOutputs(ModularOutputAdder outputs) {
			// Points start hidden in the viewport, so the cell outlines are what a new instance
			// shows.
			outputs.RegularAdder.AddPoint("Points", "Pt", "Points on the grid. Point structuring (flat, radial, or concentric) can be modified from the component menu.", Access.Twig).Display = ObjectDisplay.Hidden;
			outputs.RegularAdder.AddCurve("Cells", "Cl", "Grid cell outlines. Cell structuring (flat, radial, or concentric) can be modified from the component menu.", Access.Twig);
			outputs.AddHiddenLine("Lines", "Ln", "Radial lines.", "Grid Elements", OpenColor.Teal6, Access.Twig);
			outputs.AddHiddenCircle("Circles", "Ci", "Concentric circles.", "Grid Elements", OpenColor.Yellow7, Access.Twig);
		}

		/// <inheritdoc/>
		protected override IEnumerable<int> StructureOutputIndices {
			// Only Points (0) and Cells (1) get Structure-dependent trees in Process. Lines and
			// circles at 2 and 3 are always set flat.
			get {
				yield return 0;
				yield return 1;
			}
		}

		/// <inheritdoc/>
		protected override string RowsName { get { return "Rings"; } }

		/// <inheritdoc/>
		protected override string ColumnsName { get { return "Spokes"; } }

		/// <inheritdoc/>
		protected override string RowsInfo { get { return "concentric rings"; } }

		/// <inheritdoc/>
		protected override string ColumnsInfo { get { return "radial spokes"; } }

		/// <inheritdoc/>
		protected override void Process(IDataAccess access) {
			access.GetItem(0, out Plane plane);
			access.GetItem(1, out int count);
			access.GetTwig<double>(2, out Twig<double> radii);

			// Count is passed by ref, so RadialGrid.Create receives the rectified value rather
			// than the raw input.
			access.RectifyPositive(ref count, "lines");
			// NonNullItems drops null entries, so radii2 can be shorter than the input twig. The
			// remaining radii keep their input order.
			double[] radii2 = radii.NonNullItems.ToArray();

			// Compute the radial grid.
			RadialGrid.Create(plane, count, radii2, "R", "C",
				out List<Pear<Point3d>> points, out List<Pear<PolyCurve>> cells,
				out List<Pear<Line>> linesA, out List<Pear<Circle>> circlesA);

			// Structure the points and cells output.
			switch (Structure) {
				// Flat: all points go into one twig and all cells into another, with no grouping.
				case GridStructure.Flat:
					access.SetTwig(0, points.TwigFromPears());
					access.SetTwig(1, cells.TwigFromPears());
					break;
				// Rows groups on the "C" metadata key and Columns on "R". Both keys are the names
				// given to RadialGrid.Create above, so renaming one there needs the same change
				// here.
				case GridStructure.Rows: {
					var pointsD = points.GraftIntegersInMetaData("C").TreeFromTwigs();
					var cellsD = cells.GraftIntegersInMetaData("C").TreeFromTwigs();
					// The iteration index is put in front of each grafted path, so trees from
					// separate Process calls sit under their own index.
					access.SetTree(0, pointsD.WithPathPrefix(access.Index));
					access.SetTree(1, cellsD.WithPathPrefix(access.Index));
				} break;
				case GridStructure.Columns: {
					var pointsD = points.GraftIntegersInMetaData("R").TreeFromTwigs();
					var cellsD = cells.GraftIntegersInMetaData("R").TreeFromTwigs();
					access.SetTree(0, pointsD.WithPathPrefix(access.Index));
					access.SetTree(1, cellsD.WithPathPrefix(access.Index));
				} break;
				}

			// Set the auxiliary output for lines and circles.
			access.SetTwig(2, linesA.TwigFromPears());
			access.SetTwig(3, circlesA.TwigFromPears());
		}

		#endregion
	}
}
