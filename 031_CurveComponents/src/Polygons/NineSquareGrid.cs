/*
 * Splits a rectangle into a three-by-three grid of smaller rectangles whose column widths and row
 * heights follow six relative weights. Process reads the rectangle and weights and scales each
 * triple of weights into fractions of a side. It turns those fractions into four cut positions per
 * axis within the rectangle's own X and Y intervals, then emits nine cells in the rectangle's
 * plane. Cells go out row by row from the bottom-left, so output index row × 3 + column holds cell
 * S{row}{column}.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Render;

namespace CurveComponents.Polygons;

/// <summary>
/// Create a nine-square grid layout for architecture.
/// </summary>
[Author("ObleDor")]
[IoId("00000000-6e15-40bd-8a4b-646a726e4767")]
public sealed class NineSquareGrid : Component
{
	/// <summary>
	/// Initializes a new instance of the <see cref="NineSquareGrid" /> class.
	/// </summary>
	public NineSquareGrid()
		: base(
			new Nomen(
				"Nine Square Grid",
				"Create an architectural nine-square-grid plan.",
				"Vector",
				"Spread",
				2,
				Rank.Normal
			)
		) { }

	/// <summary>
	/// Initializes a new instance of the <see cref="NineSquareGrid" /> class.
	/// </summary>
	/// <param name="reader">
	/// A reader that can deserialise this object.
	/// </param>
	public NineSquareGrid(IReader reader)
		: base(reader) { }

	/// <inheritdoc />
	protected override void AddInputs(InputAdder inputs)
	{
		// The parameter is kept so its default can be set after the other inputs are added. The
		// default 12 by 12 square on world XY has X and Y intervals from 0 to 12.
		Parameter<Rectangle3d> rect = inputs.AddRectangle(
			"Boundary Rectangle",
			"Bn",
			"Boundary rectangle within which the 9-square grid will be laid out.",
			Access.Item
		);

		// The weights only matter relative to the others in their triple; once scaled, a weight's
		// share of the triple's sum is its share of the side.
		inputs.AddNumber(
			"First Row",
			"R1",
			"Relative weighting of the first row.",
			new UiNumber(2, 1m, 0m, 10m),
			Access.Item
		);

		inputs.AddNumber(
			"Second Row",
			"R2",
			"Relative weighting of the second row.",
			new UiNumber(2, 1m, 0m, 10m),
			Access.Item
		);

		inputs.AddNumber(
			"Third Row",
			"R3",
			"Relative weighting of the third row.",
			new UiNumber(2, 1m, 0m, 10m),
			Access.Item
		);

		inputs.AddNumber(
			"First Column",
			"C1",
			"Relative weighting of the first column.",
			new UiNumber(2, 1m, 0m, 10m),
			Access.Item
		);

		inputs.AddNumber(
			"Second Column",
			"C2",
			"Relative weighting of the second column.",
			new UiNumber(2, 1m, 0m, 10m),
			Access.Item
		);

		inputs.AddNumber(
			"Third Column",
			"C3",
			"Relative weighting of the third column.",
			new UiNumber(2, 1m, 0m, 10m),
			Access.Item
		);

		Rectangle3d r = new(Plane.WorldXY, 12.0, 12.0);
		rect.Set(new[] { r });
	}

	/// <inheritdoc />
	protected override void AddOutputs(OutputAdder outputs)
	{
		outputs.AddRectangle(
			"Cell 00",
			"S00",
			"The cell in the bottom left of the grid.",
			Access.Item
		);

		outputs.AddRectangle(
			"Cell 01",
			"S01",
			"The cell in the bottom middle of the grid.",
			Access.Item
		);

		outputs.AddRectangle(
			"Cell 02",
			"S02",
			"The cell in the bottom right of the grid.",
			Access.Item
		);

		outputs.AddRectangle(
			"Cell 10",
			"S10",
			"The cell in the middle left of the grid.",
			Access.Item
		);

		outputs.AddRectangle(
			"Cell 11",
			"S11",
			"The cell in the middle middle of the grid.",
			Access.Item
		);

		outputs.AddRectangle(
			"Cell 12",
			"S12",
			"The cell in the middle right of the grid.",
			Access.Item
		);

		outputs.AddRectangle(
			"Cell 20",
			"S20",
			"The cell in the top left of the grid.",
			Access.Item
		);

		outputs.AddRectangle(
			"Cell 21",
			"S21",
			"The cell in the top middle of the grid.",
			Access.Item
		);

		outputs.AddRectangle(
			"Cell 22",
			"S22",
			"The cell in the top right of the grid.",
			Access.Item
		);
	}

	/// <inheritdoc />
	protected override void Process(IDataAccess access)
	{
		// Input indices follow the order in AddInputs, with the rows before the columns.
		access.GetItem(0, out Rectangle3d overall);
		access.GetItem(1, out double row0);
		access.GetItem(2, out double row1);
		access.GetItem(3, out double row2);
		access.GetItem(4, out double col0);
		access.GetItem(5, out double col1);
		access.GetItem(6, out double col2);

		// Normalise relative factors
		Maths.Normalise(1.0, ref row0, ref row1, ref row2);
		Maths.Normalise(1.0, ref col0, ref col1, ref col2);

		// ParameterAt maps a fraction t to T0 + t·(T1 − T0) within the interval. For example,
		// weights 1, 2, 1 scaled to 0.25, 0.5, 0.25 on a 0 to 12 side put the cuts at 0, 3, 9 and
		// 12.
		double x0 = overall.X.ParameterAt(0.0);
		double x1 = overall.X.ParameterAt(col0);
		double x2 = overall.X.ParameterAt(col0 + col1);
		// The far edge uses 1.0 directly rather than the sum of the three fractions, so the last
		// cell always ends exactly on the boundary.
		double x3 = overall.X.ParameterAt(1.0);

		double y0 = overall.Y.ParameterAt(0.0);
		double y1 = overall.Y.ParameterAt(row0);
		double y2 = overall.Y.ParameterAt(row0 + row1);
		double y3 = overall.Y.ParameterAt(1.0);

		// Each cell pairs one column interval with one row interval. Neighbouring cells share
		// their cut values, so the nine cells tile the rectangle without gaps or overlaps.
		access.SetItem(0, new Rectangle3d(overall.Plane, new Interval(x0, x1), new Interval(y0, y1)));

		access.SetItem(1, new Rectangle3d(overall.Plane, new Interval(x1, x2), new Interval(y0, y1)));

		access.SetItem(2, new Rectangle3d(overall.Plane, new Interval(x2, x3), new Interval(y0, y1)));

		access.SetItem(3, new Rectangle3d(overall.Plane, new Interval(x0, x1), new Interval(y1, y2)));

		access.SetItem(4, new Rectangle3d(overall.Plane, new Interval(x1, x2), new Interval(y1, y2)));

		access.SetItem(5, new Rectangle3d(overall.Plane, new Interval(x2, x3), new Interval(y1, y2)));

		access.SetItem(6, new Rectangle3d(overall.Plane, new Interval(x0, x1), new Interval(y2, y3)));

		access.SetItem(7, new Rectangle3d(overall.Plane, new Interval(x1, x2), new Interval(y2, y3)));

		access.SetItem(8, new Rectangle3d(overall.Plane, new Interval(x2, x3), new Interval(y2, y3)));
	}
}
