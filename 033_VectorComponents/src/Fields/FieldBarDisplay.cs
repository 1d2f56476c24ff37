/*
 * Samples a field's scalar values on a regular grid over a rectangle and turns them into a
 * bar-graph mesh. Grid size comes from the density, and each cell is sampled at its centre. Each
 * value is mapped through the magnitude function for bar height and, when a gradient is present,
 * to a colour. Histogram2d builds the mesh, which is then scaled by cell size and moved onto the
 * rectangle's plane.
 */
using System;
using System.Drawing;
using System.IO;

using GrasshopperIO;
using Grasshopper2;

using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;

using Rhino.Geometry;
using Rhino.Runtime;

namespace VectorComponents.Fields
{
	[IoId("00000000-7006-4c99-8357-81a3bc1f5304"), Author("ObleDor")]
	public sealed class FieldBarDisplay : Component
	{
		public FieldBarDisplay() : base(new Nomen("Field Bar Display", "Display a sampling of field values as a two-dimensional bar graph.", "Vector", "Field", 20, Rank.Normal))
		{
		}

		public FieldBarDisplay(IReader reader) : base(reader)
		{
		}

		protected override void AddInputs(InputAdder inputs)
		{
			inputs.AddField("Field", "Fl", "Field to sample.", Access.Item).Set(new SimplexVectorField());
			inputs.AddRectangle("Slice", "Sl", "Boundary of bar graph.", Access.Item).Set(new Rectangle3d(Plane.WorldXY, 10.0, 10.0));
			// Density defaults to 1000 samples, within a range of 1 to 1000.
			inputs.AddInteger("Density", "Dn", "Number of samples per slice.", new UiInteger(1000, 1, 1000), Access.Item);
			inputs.AddFunction("Magnitude", "Mg", "Optional function mapping the sampled values to bar heights.", Access.Item, Requirement.MayBeMissing);
			inputs.AddGradient("Gradient", "Gr", "Optional gradient mapping the sampled values to bar colours.", Access.Item, Requirement.MayBeMissing).Set(FieldVectorDisplay.LogarithmicGradient());
		}

		protected override void AddOutputs(OutputAdder outputs)
		{
			outputs.AddMesh("Bars", "Bg", "Bar graph mesh.");
		}

		protected override void Process(IDataAccess access)
		{
			access.GetItem(0, out Field? field);
			access.GetItem(1, out Rectangle3d slice);
			access.GetItem(2, out int density);
			access.GetItem(3, out Function? magnitude);
			access.GetItem(4, out Gradient? gradient);

			// A missing magnitude function falls back to LinearFunction(1.0, 0.0).
			magnitude ??= new LinearFunction(1.0, 0.0);
			// SamplingDensity splits the total density into h columns and v rows for this slice.
			FieldVectorDisplay.SamplingDensity(slice, density, out int h, out int v);

			double min = double.PositiveInfinity;
			double max = double.NegativeInfinity;
			// vs keeps the raw scalars for colouring, while columns holds the mapped bar heights.
			var vs = new double[h, v];
			var columns = new double[h, v];
			for (int i = 0; i < h; i++)
			{
				for (int j = 0; j < v; j++)
				{
					// These are normalised cell-centre parameters; with h = 4 they are 0.125,
					// 0.375, 0.625 and 0.875 across the rectangle.
					var p = slice.PointAt((i + 0.5) / h, (j + 0.5) / v);
					double scalar = field.ScalarAt(p);
					vs[i, j] = scalar;
					// Heights are clipped to plus or minus one million so extreme values do not
					// produce huge bars.
					columns[i, j] = magnitude.Y(scalar).Clip(-1_000_000, 1_000_000);

					// Only finite values feed min and max; if none are finite, min stays positive
					// infinity and max negative infinity.
					if (!double.IsNaN(scalar) && !double.IsInfinity(scalar))
					{
						min = Math.Min(min, scalar);
						max = Math.Max(max, scalar);
					}
				}
			}

			// A gradient with automatic bounds is remapped to the observed finite range before any
			// colours are taken.
			if (gradient is not null && gradient.Mapping.HasAutomaticBounds)
			{
				gradient = gradient.RemapAutomatic(min, max);
			}

			// Without a gradient the array keeps its default colour values.
			var colors = new Eto.Drawing.Color[h, v];
			if (gradient is not null)
			{
				for (int i = 0; i < h; i++)
				{
					for (int j = 0; j < v; j++)
					{
						colors[i, j] = gradient.ColourAt(vs[i, j]);
					}
				}
			}

			// The solution token is passed in so mesh creation can observe cancellation.
			var mesh = Histogram2d.Create(columns, colors, true, access.Solution.Token);

			// The scale is the cell width and height, for example 10 / 4 = 2.5 for a 10-wide slice
			// with 4 columns. The target plane sits at the rectangle's corner PointAt(0, 0), and t
			// * s applies the scale before the plane change.
			var s = Transform.Scale(Plane.WorldXY, slice.X.Length / h, slice.Y.Length / v, 1.0);
			var t = Transform.PlaneToPlane(Plane.WorldXY, new Plane(slice.PointAt(0.0, 0.0), slice.Plane.XAxis, slice.Plane.YAxis));
			mesh.Transform(t * s);

			access.SetItem(0, mesh);
		}
	}
}
