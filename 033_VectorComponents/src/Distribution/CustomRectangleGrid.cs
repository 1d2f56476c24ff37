/*
 * Builds a rectangular grid from a plane and two lists of coordinate transitions, one per axis.
 * Nulls and non-finite values are dropped first, with a warning for the non-finite ones. At least
 * two values must remain per axis before SquareGrid.Create runs. Points and cell rectangles then
 * go to outputs 0 and 1 in the layout chosen by the inherited Structure setting. X and Y lines go
 * to outputs 2 and 3 as flat twigs. This class overrides none of the row or column naming
 * properties, so the base class provides that wording.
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
	[IoId("00000000-2883-48ff-b86e-650abfeba82a")]
	[Author("ObleDor")]
	public sealed class CustomRectangleGrid : ModularGridComponent
	{
		#region Construction

		/// <summary>
		/// Create a new instance of the <see cref="CustomRectangleGrid"/> component.
		/// </summary>
		public CustomRectangleGrid() : base(new Nomen(
			"Custom Rectangle Grid", "Generate a two-dimensional grid consisting of custom spaced perpendicular lines.",
			"Vector", "Spread", 0, Rank.Normal)) { }

		/// <summary>
		/// Load an existing <see cref="CustomRectangleGrid"/> component from disk.
		/// </summary>
		/// <param name="reader">IO reader.</param>
		public CustomRectangleGrid(IReader reader) : base(reader) { }

		#endregion

		#region ModularGridComponent interface

		/// <inheritdoc/>
		protected override void AddInputs(ModularInputAdder inputs) {
			// Inputs are read by index in Process (0 plane, 1 X transitions, 2 Y transitions), so
			// the order here matters.
			inputs.RegularAdder.AddPlane("Plane", "Pl", "Grid origin and orientation plane.", Access.Item, Requirement.MustExist).Set(Plane.WorldXY);
			// The default X transitions are -2, -1, -0.2, 0.2, 1, 2. They need not be evenly
			// spaced, which gives columns of unequal width.
			inputs.RegularAdder.AddNumber("X Transitions", "Tx", "Transitions between adjacent columns in the grid.", Access.Twig, Requirement.MustExist).Set(-2.0, -1.0, -0.2, 0.2, 1.0, 2.0);
			inputs.RegularAdder.AddNumber("Y Transitions", "Ty", "Transitions between adjacent rows in the grid.", Access.Twig, Requirement.MustExist).Set(0.0, 0.25, 2.0, 3.0, 4.75, 5.0);
		}

		/// <inheritdoc/>
		protected override void AddOutputs(ModularOutputAdder outputs) {
			// Points start hidden, leaving the cell rectangles as the visible output.
			outputs.RegularAdder.AddPoint("Points", "Pt", "Points on the grid. Point structuring (flat, rows, or columns) can be modified from the component menu.", Access.Twig).Display = ObjectDisplay.Hidden;
			outputs.RegularAdder.AddRectangle("Cells", "Cl", "Grid cell outlines. Cell structuring (flat, rows, or columns) can be modified from the component menu.", Access.Twig);
			outputs.AddHiddenLine("X Lines", "Lx", "Lines in the grid X direction.", "Grid Elements", OpenColor.Teal6, Access.Twig);
			outputs.AddHiddenLine("Y Lines", "Ly", "Lines in the grid Y direction.", "Grid Elements", OpenColor.Yellow7, Access.Twig);
		}

		/// <inheritdoc/>
		protected override IEnumerable<int> StructureOutputIndices {
			// Only Points and Cells are reshaped by the Structure option; the X and Y lines are
			// always flat.
			get {
				yield return 0;
				yield return 1;
			}
		}

		/// <inheritdoc/>
		protected override void Process(IDataAccess access) {
			access.GetItem(0, out Plane plane);
			access.GetTwig(1, out Twig<double> tu);
			access.GetTwig(2, out Twig<double> tv);
			// Nulls are removed here, before the non-finite filter. Because the warnings below
			// compare tu2 with tu3, dropped nulls cause no warning.
			double[] tu2 = tu.NonNullItems.ToArray();
			double[] tv2 = tv.NonNullItems.ToArray();
			// Example: X input {0, NaN, 1, ∞} leaves tu3 = {0, 1}. The length drops from 4 to 2,
			// so the warning fires, and the two remaining values still pass the check below.
			double[] tu3 = tu2.RemoveAll(t => double.IsNaN(t) || double.IsInfinity(t));
			double[] tv3 = tv2.RemoveAll(t => double.IsNaN(t) || double.IsInfinity(t));
			if (tu2.Length != tu3.Length) access.AddWarning("Invalid Transitions", "Non-numeric column transitions have been removed.");
			if (tv2.Length != tv3.Length) access.AddWarning("Invalid Transitions", "Non-numeric row transitions have been removed.");
			// These checks run after the warnings, so one call can report both a warning and an
			// error. Returning here leaves every output unset for this iteration.
			if (tu3.Length < 2) { access.AddError("Insufficient Transitions", "A valid grid requires at least two transitions in the X direction."); return; }
			if (tv3.Length < 2) { access.AddError("Insuffient Transitions", "A valid grid requires at least two transitions in the Y direction."); return; }

			// Compute the rectangular grid.
			SquareGrid.Create(plane, tu3, tv3, "V", "U",
				out List<Pear<Point3d>> points, out List<Pear<Rectangle3d>> cells,
				out List<Pear<Line>> linesX, out List<Pear<Line>> linesY);
			// Rows groups on the "V" key and Columns on "U". These must match the key names passed
			// to SquareGrid.Create just above.
			switch (Structure) {
				case GridStructure.Flat:
					access.SetTwig(0, points.TwigFromPears());
					access.SetTwig(1, cells.TwigFromPears());
					break;
				case GridStructure.Rows: {
					var pointsD = points.GraftIntegersInMetaData("V").TreeFromTwigs();
					var cellsD = cells.GraftIntegersInMetaData("V").TreeFromTwigs();
					// Prefixing the grafted paths with the iteration index keeps each Process
					// call's branches under their own index.
					access.SetTree(0, pointsD.WithPathPrefix(access.Index));
					access.SetTree(1, cellsD.WithPathPrefix(access.Index));
				} break;
				case GridStructure.Columns: {
					var pointsD = points.GraftIntegersInMetaData("U").TreeFromTwigs();
					var cellsD = cells.GraftIntegersInMetaData("U").TreeFromTwigs();
					access.SetTree(0, pointsD.WithPathPrefix(access.Index));
					access.SetTree(1, cellsD.WithPathPrefix(access.Index));
				} break;
				}
			// Grid lines go out unstructured, whatever the Structure choice.
			access.SetTwig(2, linesX.TwigFromPears());
			access.SetTwig(3, linesY.TwigFromPears());
		}

		#endregion
	}
}
