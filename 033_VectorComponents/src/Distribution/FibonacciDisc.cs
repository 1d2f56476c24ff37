/*
 * Fills a circle with n points. PseudoRandom.FibonacciUnitDisc produces a unit-disc pattern, which
 * is scaled by the radius and mapped onto the circle's plane. The reader constructor appends the
 * Disc input when a loaded component has only one input, so the restored parameter list matches
 * what AddInputs creates. The component also paints its own tooltip preview with 50 sample points.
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
using Grasshopper2.Doc.Attributes;
using static Grasshopper2.Maths;
using Grasshopper2.Undo;

namespace VectorComponents.Distribution
{
	[IoId("00000000-f136-4265-bf69-3da0e9a7b543")]
	[Author("ObleDor")]
	[Obsolete]
	public sealed class FibonacciDisc : Component, ICustomTooltipPainter
	{
		#region Construction

		/// <summary>
		/// Create a new instance of the <see cref="FibonacciDisc"/> component.
		/// </summary>
		public FibonacciDisc() : base(new Nomen(
			"Fibonacci Disc", "Generate a two-dimensional Fibonacci distribution of points on a disc.",
			"Vector", "Spread", 10, Rank.Obscure)) { }

		/// <summary>
		/// Load an existing <see cref="FibonacciDisc"/> component from disk.
		/// </summary>
		/// <param name="reader">IO reader.</param>
		public FibonacciDisc(IReader reader) : base(reader) {
			// This runs after base(reader) has restored the saved parameters. A single input means
			// Disc is absent, so it is appended with the same name, nickname "D" and unit-circle
			// default that AddInputs gives new instances.
			if (Parameters.InputCount == 1) {
				var param = new CircleParameter(new Nomen("Disc", "Circular disc to fill.", null, null, 0, Rank.Normal), Access.Item).Set(new Circle(Plane.WorldXY, 1));
				param.UserName = "D";
				Parameters.AddInput(param, null);
			}
		}

		#endregion

		#region Component Interface

		/// <inheritdoc/>
		protected override void AddInputs(InputAdder inputs) {
			// Process reads the count at index 0 and the circle at index 1, matching this order
			// and the appended input in the reader constructor.
			inputs.AddInteger("Count", "N", "Sample count.", new UiInteger(100, 1, 1000), Access.Item, Requirement.MustExist);
			inputs.AddCircle("Disc", "D", "Circular disc to fill.", Access.Item, Requirement.MustExist).Set(new Circle(Plane.WorldXY, 1));
		}

		/// <inheritdoc/>
		protected override void AddOutputs(OutputAdder outputs) {
			outputs.AddPoint("Points", "Pt", "Point distribution on the disc.", Access.Twig);
		}

		/// <inheritdoc/>
		protected override void Process(IDataAccess access) {
			access.GetItem(0, out int n);
			access.GetItem(1, out Circle disc);

			// Ensure that the sample count is valid.
			access.RectifyNonNegative(ref n, "n");
			// n is rectified by ref first. If it ends at zero or below, an empty twig is written
			// and no points are generated.
			if (n <= 0) { access.SetTwig(0, Garden.TwigEmpty<int>()); return; }

			// Compute the points on a unit disc.
			PseudoRandom.FibonacciUnitDisc(n, out var xs, out var ys);

			// Transform from world XY to disc plane (scaled).
			var scale = Transform.Scale(Point3d.Origin, disc.Radius);
			// The right operand applies first, so points are scaled about the world origin and
			// then mapped to the disc plane. Example: unit point (1, 0) on a circle of radius 5
			// ends 5 units along the plane's X axis from its centre.
			var xform = Transform.PlaneToPlane(Plane.WorldXY, disc.Plane) * scale;
			Point3d[] points = new Point3d[n];
			for (int i = 0; i < n; i++) {
				// The disc pattern is planar, so z is 0 before the transform.
				Point3d pt = new Point3d(xs[i], ys[i], 0);
				pt.Transform(xform);
				points[i] = pt;
			}

			// Set ouput data.
			access.SetTwig(0, points);
		}

		/// <summary>
		/// Draws the tooltip image.
		/// </summary>
		Action<Context, Eto.Drawing.Rectangle> ICustomTooltipPainter.TooltipPainter {
			get {
				// The getter builds a new drawing each time the tooltip is requested.
				var vector = new Builder(100);
				using (vector.WithFill((SpecialColour)0x03010209)) {
					PseudoRandom.FibonacciUnitDisc(50, out var xs, out var ys);
					for (int i = 0; i < xs.Length; i++) {
						// Each unit coordinate is scaled by 40 and offset by 50. For example, x =
						// 1 lands at 90 and x = -1 at 10.
						float x = 50 + (float)xs[i] * 40;
						float y = 50 + (float)ys[i] * 40;
						vector.Circle(x, y, 2);
					}
				}
				return vector.PainterDelegate();
			}
		}

		#endregion
	}
}
