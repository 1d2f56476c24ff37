/*
 * Covers a sphere's surface with n points. A unit-sphere Fibonacci pattern from
 * PseudoRandom.FibonacciUnitSphere is scaled by the radius and mapped onto the sphere's equatorial
 * plane. When a loaded component has only the count input, the reader constructor appends the
 * Sphere input.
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
using static Grasshopper2.Maths;
using Grasshopper2.Undo;

namespace VectorComponents.Distribution
{
	[IoId("00000000-c58e-45e0-8641-788157417f1a")]
	[Author("ObleDor")]
	[Obsolete]
	public sealed class FibonacciSphere : Component
	{
		#region Construction

		/// <summary>
		/// Create a new instance of the <see cref="FibonacciSphere"/> component.
		/// </summary>
		public FibonacciSphere() : base(new Nomen(
			"Fibonacci Sphere", "Generate a three-dimensional Fibonacci distribution of points on the surface of a sphere.",
			"Vector", "Spread", 10, Rank.Normal)) { }

		/// <summary>
		/// Load an existing <see cref="FibonacciSphere"/> component from disk.
		/// </summary>
		/// <param name="reader">IO reader.</param>
		public FibonacciSphere(IReader reader) : base(reader) {
			// After base(reader) restores saved parameters, one input means Sphere is missing. It
			// is added with nickname "S" and the unit-sphere default used by AddInputs.
			if (Parameters.InputCount == 1) {
				var param = new SphereParameter(new Nomen("Sphere", "Spherical volume to cover.", null, null, 0, Rank.Normal), Access.Item).Set(new Sphere(Plane.WorldXY, 1));
				param.UserName = "S";
				Parameters.AddInput(param, null);
			}
		}

		#endregion

		#region Component Interface

		/// <inheritdoc/>
		protected override void AddInputs(InputAdder inputs) {
			// Process reads count at index 0 and sphere at index 1, so this order must hold.
			inputs.AddInteger("Count", "N", "Sample count.", new UiInteger(100, 1, 1000), Access.Item, Requirement.MustExist);
			inputs.AddSphere("Sphere", "S", "Spherical volume to cover.", Access.Item, Requirement.MustExist).Set(new Sphere(Plane.WorldXY, 1));
		}

		/// <inheritdoc/>
		protected override void AddOutputs(OutputAdder outputs) {
			outputs.AddPoint("Points", "Pt", "Point distribution on the sphere.", Access.Twig);
		}

		/// <inheritdoc/>
		protected override void Process(IDataAccess access) {
			access.GetItem(0, out int n);
			access.GetItem(1, out Sphere sphere);

			// Ensure that the sample count is valid.
			access.RectifyNonNegative(ref n, "n");
			// After rectification by ref, a count of zero or less writes an empty twig and skips
			// generation.
			if (n <= 0) { access.SetTwig(0, Garden.TwigEmpty<int>()); return; }

			// Compute the points on a unit spghere.
			PseudoRandom.FibonacciUnitSphere(n, out double[] xs, out double[] ys, out double[] zs);

			// Transform from world XY to sphere plane (scaled).
			var scale = Transform.Scale(Point3d.Origin, sphere.Radius);
			// Scaling applies before the plane mapping. Example: unit point (0, 0, 1) on a sphere
			// of radius 3 lands 3 units from the centre along the equatorial plane's normal.
			var xform = Transform.PlaneToPlane(Plane.WorldXY, sphere.EquatorialPlane) * scale;
			Point3d[] points = new Point3d[n];
			for (int i = 0; i < n; i++) {
				// Each output point is built from the three arrays at the same index, so their
				// lengths must be at least n.
				Point3d pt = new Point3d(xs[i], ys[i], zs[i]);
				pt.Transform(xform);
				points[i] = pt;
			}

			// Set ouput data.
			access.SetTwig(0, points);
		}

		#endregion
	}
}
