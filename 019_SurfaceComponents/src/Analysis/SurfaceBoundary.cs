using System;
using System.Collections.Generic;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;

// ReSharper disable CommentTypo

namespace SurfaceComponents.Analysis
{
	/// <summary>
	/// Find the boundary curves of a surface.
	/// </summary>
	[IoId("00000000-c43e-4218-bd2f-21ee1ae630fb")]
	[Author("ComponentAuthor")]
	public sealed class SurfaceBoundary : Component
	{
		/// <summary>
		/// Initialises a new instance of the <see cref="SurfaceBoundary"/> class.
		/// </summary>
		public SurfaceBoundary() : base(new Nomen("Surface Boundary", "Find the boundary curves of a surface.", chapter: "Surface", section: "Analysis", slot: 19, rank: Rank.Important))
		{
		}

		/// <summary>
		/// Serialisation constructor, do not use.
		/// </summary>
		/// <param name="reader">The IO reader.</param>
		public SurfaceBoundary(IReader reader) : base(reader)
		{
		}

		/// <summary>
		/// Allows the component to add its inputs in a strongly-typed way.
		/// </summary>
		/// <param name="inputs">The input adder.</param>
		protected override void AddInputs(InputAdder inputs)
		{
			inputs.AddSurface("Surface", "Sf", "Surface for boundary curve extraction.");
		}

		/// <summary>
		/// Allows the component to add its outputs in a strongly-typed way.
		/// </summary>
		/// <param name="outputs">The output adder.</param>
		protected override void AddOutputs(OutputAdder outputs)
		{
			outputs.AddCurve("Boundary", "Bn", "Outer boundary curve. In the case of ambiguous multiple boundaries, the longest one is chosen.");
			outputs.AddCurve("Holes", "Hl", "Inner hole curves, if any.", Access.Twig);
		}

		/// <summary>
		/// Logic which is invoked when run.
		/// </summary>
		/// <param name="access">A wrapper for input- and output data access.</param>
		protected override void Process(IDataAccess access)
		{
			access.GetItem(0, out object surface);

			Curve boundaries = null;
			var holes = new List<Curve>();

			// Each case uses only the out value matching the returned kind; any other kind leaves
			// both outputs unset.
			switch (SurfaceBroker.CastOrConvert(surface, out Surface ns, out Brep b, out SubD sd))
			{
				case SurfaceLikeType.Surf:
				{
					// The four iso-curves run bottom, right, top, left so each one's start can
					// meet the previous one's end in Combine.
					Curve bottom   = ns.IsoCurve(0, ns.Domain(1).T0);
					Curve right    = ns.IsoCurve(1, ns.Domain(0).T1);
					Curve top      = ns.IsoCurve(0, ns.Domain(1).T1);
					Curve left     = ns.IsoCurve(1, ns.Domain(0).T0);
					boundaries = Combine(bottom, right, top, left);
				}
					break;
				case SurfaceLikeType.Brep:
				{
					// A single face has explicit outer and inner loops; several faces only give
					// naked edges, so there is no known outer loop.
					if (b.Faces.Count == 1)
					{
						BrepFace face = b.Faces[0];
						boundaries = face.OuterLoop.To3dCurve();
						foreach (BrepLoop loop in face.Loops)
						{
							if (loop.LoopType == BrepLoopType.Inner)
								holes.Add(loop.To3dCurve());
						}
					}
					else
					{
						foreach (BrepEdge edge in b.Edges)
						{
							// An edge with exactly one adjacent face is naked, so it lies on an
							// outer or hole boundary.
							if (edge.AdjacentFaces().Length == 1)
								holes.Add(edge.DuplicateCurve());
						}

						// The naked edges are joined into closed loops; holes is reused as
						// scratch, so it is cleared before the joined loops replace it.
						Curve[] cs = Curve.JoinCurves(holes);
						holes.Clear();
						holes.AddRange(cs);
					}
				}
					break;
				case SurfaceLikeType.SubD:
				{
					foreach (SubDEdge edge in sd.Edges)
					{
						if (edge.FaceCount == 1)
							holes.Add(edge.ToNurbsCurve(true));
					}

					Curve[] cs = Curve.JoinCurves(holes);
					holes.Clear();
					holes.AddRange(cs);
				}
					break;
			}

			// Without an explicit outer loop, a lone joined loop becomes the boundary and the
			// longest of several is taken as outer; with no loops nothing is output.
			if (boundaries == null)
			{
				if (holes.Count == 1)
				{
					boundaries = holes[0];
					holes.Clear();
				}
				else if (holes.Count > 1)
				{
					double maxLength = double.NegativeInfinity;
					var longest = -1;

					for (var i = 0; i < holes.Count; i++)
					{
						double length = holes[i].GetLength(0.0001);
						// Strict greater-than keeps the first of equal lengths, and a NaN length
						// is never chosen.
						if (!(length > maxLength)) continue;

						maxLength = length;
						longest = i;
					}

					boundaries = holes[longest];
					holes.RemoveAt(longest);
				}
				else
					return;
			}

			access.SetItem(0, boundaries);
			access.SetTwig(1, Garden.TwigFromList(holes));
		}

		/// <summary>
		/// Chains curves end to start into one polycurve, reversing any curve whose end touches the
		/// chain; throws if some left-over curve never connects.
		/// </summary>
		private static Curve Combine(params Curve[] curves)
		{
			// Remove empty / null curves
			curves = curves.RemoveAll(
				c => c == null                             ||
				     !c.IsValid                            ||
					 Math.Abs(c.GetLength(0.01)) < RhinoMath.ZeroTolerance);

			if (curves.IsNullOrEmpty())
				return null;

			// A single valid curve is returned as-is, without wrapping it in a polycurve.
			if (curves.Length == 1)
				return curves[0];

			var poly = new PolyCurve();
			poly.Append(curves[0]);
			curves = curves.RemoveAt(0);

			// Process the array to remove all curves which have a point identical to another
			// and append them to the polycurve. Repeat until the array is empty or we no longer
			// find any matching points.
			while (curves.Length > 0)
			{
				// The count from before the pass tells whether this pass appended anything; an
				// unchanged count would otherwise loop forever.
				int before = curves.Length;

				for (var i = 0; i < curves.Length; i++)
				{
					Curve curve = curves[i];
					if (curve.PointAtStart.DistanceTo(poly.PointAtEnd) < 1e-6)
					{
						poly.Append(curve);
						curves = curves.RemoveAt(i);
						// Step back so the curve shifted into slot i is not skipped after the
						// removal.
						i--;
					}
					else if (curve.PointAtEnd.DistanceTo(poly.PointAtEnd) < 1e-6)
					{
						// Reverse turns the curve in place, so its end meets the chain end, before
						// it is appended.
						curve.Reverse();
						poly.Append(curve);
						curves = curves.RemoveAt(i);
						i--;
					}
				}

				int after = curves.Length;
				if (before == after)
					throw new InvalidOperationException("Only curves with shared end-points can be combined.");
			}

			return poly;
		}
	}
}
