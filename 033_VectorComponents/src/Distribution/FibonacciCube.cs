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
using static Grasshopper2.Maths;

namespace VectorComponents.Distribution
{
	/// <summary>
	/// Fills a box volume with points, not just its surface.
	/// </summary>
	[IoId("00000000-8874-4f0e-97c2-5ba45ff973c4")]
	[Author("ObleDor")]
	[Obsolete]
	public sealed class FibonacciCube : Component
	{
		#region Construction

		/// <summary>
		/// Create a new instance of the <see cref="FibonacciCube"/> component.
		/// </summary>
		public FibonacciCube() : base(new Nomen(
			"Fibonacci Cube", "Generate a three-dimensional Fibonacci distribution of points in a cube.",
			"Vector", "Spread", 10, Rank.Obscure)) { }

		/// <summary>
		/// Load an existing <see cref="FibonacciCube"/> component from disk.
		/// </summary>
		/// <param name="reader">IO reader.</param>
		public FibonacciCube(IReader reader) : base(reader) { }

		#endregion

		#region Component Interface

		/// <inheritdoc/>
		protected override void AddInputs(InputAdder inputs) {
			inputs.AddInteger("Count", "N", "Sample count.", new UiInteger(100, 1, 1000), Access.Item, Requirement.MustExist);
			inputs.AddBox("Cube", "C", "Cubic or box shaped region to fill.", Access.Item, Requirement.MustExist).Set(new Rhino.Geometry.Box(Plane.WorldXY, new Interval(-1, 1), new Interval(-1, 1), new Interval(-1, 1)));
		}

		/// <inheritdoc/>
		protected override void AddOutputs(OutputAdder outputs) {
			outputs.AddPoint("Points", "Pt", "Point distribution in the cube.", Access.Twig);
		}

		/// <inheritdoc/>
		protected override void Process(IDataAccess access) {
			// Count is read into n, which sets the length of the point array returned by
			// PopulateBox.BCCHarmony.
			access.GetItem(0, out int n);
			access.GetItem(1, out Rhino.Geometry.Box box);

			// Ensure that the sample count is valid.
			access.RectifyNonNegative(ref n, "n");
			// A non-positive count produces an empty output and skips point generation.
			if (n <= 0) { access.SetTwig(0, Garden.TwigEmpty<int>()); return; }

			// Compute the points in the box.
			var points = PopulateBox.BCCHarmony(n, box.X, box.Y, box.Z);

			// Transform the points from world XY to the box domain.
			var xform = Transform.PlaneToPlane(Plane.WorldXY, box.Plane);
			for (int i = 0; i < points.Length; i++) {
				Point3d pt = points[i];
				pt.Transform(xform);
				points[i] = pt;
			}

			// Set ouput data.
			access.SetTwig(0, points);
		}

		#endregion
	}
}
