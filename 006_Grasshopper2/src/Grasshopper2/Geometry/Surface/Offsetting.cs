using System;
using System.Collections.Generic;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Shapes;
using Rhino;
using Rhino.Geometry;

namespace Grasshopper2.Geometry.Surface
{
	/// <summary>
	/// Utility class containing surface offsetting methods.
	/// </summary>
	public static class Offsetting
	{
		#region General Utilities

		/// <summary>
		/// Attempt to offset the input surface using the specified distance.
		/// </summary>
		/// <param name="surface">Surface to offset.</param>
		/// <param name="distance">Distance to offset.</param>
		/// <param name="tolerance">Document Tolerance.</param>
		/// <param name="solid">Whether to return a closed volume.</param>
		/// <param name="cornerStyle">Offsetting Corner Style.</param>
		/// <param name="messages">List collecting non-fatal errors and warnings.</param>
		/// <returns>The offset result or None on failure.</returns>
		public static Brep Offset(Rhino.Geometry.Surface surface, double distance, double tolerance, bool solid, SurfaceOffsetStyle cornerStyle, List<Message> messages = null)
		{
			if (surface is null) throw new ArgumentNullException(nameof(surface));

			Brep result;
			if (cornerStyle == SurfaceOffsetStyle.Sharp)
				result = SegmentOffsetBrep(surface.ToBrep(), distance, tolerance, solid, messages);
			else if (cornerStyle == SurfaceOffsetStyle.Loose)
				result = LooseSurfaceOffset(surface, distance, tolerance, solid, messages);
			else
				result = OffsetBrep(surface.ToBrep(), distance, tolerance, solid, cornerStyle, messages);

			// A null result for a surface that is not likely to collapse signals a real failure.
			if (result is null && cornerStyle != SurfaceOffsetStyle.Loose && cornerStyle != SurfaceOffsetStyle.Sharp &&
				!LikelyEmpty(SampleSurfacePoints(surface), distance, tolerance))
				messages?.Add(Message.Error("Offset Failed", "The surface offset operation returned no result."));

			return result;
		}

		/// <summary>
		/// Attempt to offset the input brep using the specified distance.
		/// </summary>
		/// <param name="brep">Brep to offset.</param>
		/// <param name="distance">Distance to offset.</param>
		/// <param name="tolerance">Document Tolerance.</param>
		/// <param name="solid">Whether to return a closed volume.</param>
		/// <param name="cornerStyle">Offsetting Corner Style.</param>
		/// <param name="messages">List collecting non-fatal errors and warnings.</param>
		/// <returns>The offset result or None on failure.</returns>
		public static Brep Offset(Brep brep, double distance, double tolerance, bool solid, SurfaceOffsetStyle cornerStyle, List<Message> messages = null)
		{
			if (brep is null) throw new ArgumentNullException(nameof(brep));

			// The flag is cleared before dispatch, so no downstream method builds walls for a
			// closed brep.
			if (solid && brep.IsSolid)
			{
				messages?.Add(Message.Warning("Solid Ignored", "Solid offsets are not compatible with closed surfaces. The Solid option will be ignored."));
				solid = false;
			}

			Brep result;
			if (cornerStyle == SurfaceOffsetStyle.Sharp)
				result = SegmentOffsetBrep(brep, distance, tolerance, solid, messages);
			else if (cornerStyle == SurfaceOffsetStyle.Loose)
				result = LooseBrepOffset(brep, distance, tolerance, solid, messages);
			else
				result = OffsetBrep(brep, distance, tolerance, solid, cornerStyle, messages);

			// See Surface overload: a null result with a non-empty brep signals a real failure.
			if (result is null && cornerStyle != SurfaceOffsetStyle.Loose && cornerStyle != SurfaceOffsetStyle.Sharp &&
				!LikelyEmpty(SampleBrepPoints(brep), distance, tolerance))
				messages?.Add(Message.Error("Offset Failed", "The surface offset operation returned no result."));

			return result;
		}

		/// <summary>
		/// Attempt to offset the input surface using the specified distance.
		/// Dispatches to the custom primitive overloads for Sphere/Box/Tube;
		/// everything else (Surface, Brep, NURBS) goes through the surface or brep overload.
		/// </summary>
		public static object Offset(object input, double distance, double tolerance, bool solid, SurfaceOffsetStyle cornerStyle, List<Message> messages = null)
		{
			if (input is null) throw new ArgumentNullException(nameof(input));

			// Local function: Any surface offsets that are closed manifolds ignore the solid parameter.
			void AddClosedSolidWarning() =>
				messages?.Add(Message.Warning("Solid Ignored", "Solid offsets are not compatible with closed surfaces. The Solid option will be ignored."));

			if (input is Sphere sphere)
			{
				if (solid) AddClosedSolidWarning();

				// Only a distance below -Radius is rejected. A distance equal to -Radius yields a
				// sphere of zero radius.
				if (distance < -sphere.Radius) return null;
				return new Sphere(sphere.Center, sphere.Radius + distance);
			}
			if (input is Box box)
			{
				if (solid) AddClosedSolidWarning();

				if (distance < 0)
				{
					// If this is a negative offset, sharp is the correct fallback for empty results.
					cornerStyle = SurfaceOffsetStyle.Sharp;
					// An inward offset that reaches half of any box side leaves nothing. For a 10
					// x 4 x 6 box, a distance of -2 already meets 4/2 and returns null.
					if (-distance >= Math.Abs(box.X.Length) / 2 ||
						-distance >= Math.Abs(box.Y.Length) / 2 ||
						-distance >= Math.Abs(box.Z.Length) / 2)
						return null;
				}

				// Each interval grows by the distance at both ends. For example, X [0,10] with
				// distance 1 becomes [-1,11], and with -1 it becomes [1,9].
				var boxX = new Interval(box.X.Min - distance, box.X.Max + distance);
				var boxY = new Interval(box.Y.Min - distance, box.Y.Max + distance);
				var boxZ = new Interval(box.Z.Min - distance, box.Z.Max + distance);

				var outBox = new Box(box.Plane, boxX, boxY, boxZ);

				if (cornerStyle == SurfaceOffsetStyle.Fillet)
				{
					// One radius per box edge, 12 in all, each equal to the distance. Rounding the
					// grown box's edges this way gives the rounded corners of a true outward
					// offset. Negative distances never get here, because they were switched to
					// Sharp.
					var radii = ArrayEx.Create(distance, 4 * 3);
					var newBreps = Brep.CreateFilletEdges(outBox.ToBrep(), 0.ArrayTo(12), radii, radii, BlendType.Fillet, RailType.DistanceFromEdge, false, tolerance, 0.001);
					if (!newBreps.IsNullOrEmpty() && newBreps.Length == 1)
						return newBreps[0];

					// On failure the sharp grown box is still returned, not null, so callers get
					// geometry plus an error.
					messages?.Add(Message.Error("Offset Error", "Box offset with fillet style failed for unknown reasons."));
					return outBox;
				}
				if (cornerStyle == SurfaceOffsetStyle.Chamfer)
				{
					var radii = ArrayEx.Create(distance, 4 * 3);
					var newBreps = Brep.CreateFilletEdges(outBox.ToBrep(), 0.ArrayTo(12), radii, radii, BlendType.Chamfer, RailType.DistanceFromEdge, false, tolerance, 0.001);
					if (!newBreps.IsNullOrEmpty() && newBreps.Length == 1)
						return newBreps[0];

					messages?.Add(Message.Error("Offset Error", "Box offset with chamfer style failed for unknown reasons."));
					return outBox;
				}
				return outBox;
			}
			if (input is Tube tube)
			{
				// The tube is canonicalised before IsShell and Offset are used, so both act on the
				// same form.
				tube = tube.ToCanonicalForm();
				if (!tube.IsShell)
				{
					// Non-shell tubes are closed, so the solid parameter does not apply.
					if (solid) { AddClosedSolidWarning(); solid = false; }

					// If this is a negative offset, sharp is the correct fallback for empty results.
					if (distance < 0) cornerStyle = SurfaceOffsetStyle.Sharp;
				}

				// If the primitive offset fails, control falls through to the brep offset below
				// with the same style.
				if (cornerStyle == SurfaceOffsetStyle.Sharp)
				{
					// Sharp is a special style for offset that may return primitives
					if (tube.Offset(distance, solid, out var tube2))
						return tube2;
				}

				if (tube.Offset(distance, solid, cornerStyle, out var brep1))
					return brep1;

				messages?.Add(Message.Error("Offset Failed", "Tube offset failed for unknown reasons."));
				return null;
			}

			if (input is Rhino.Geometry.Surface surface)
				return Offset(surface, distance, tolerance, solid, cornerStyle, messages);
			if (input is Brep brep1b)
				return Offset(brep1b, distance, tolerance, solid, cornerStyle, messages);

			// Other objects are converted to surfaces or breps; SubD results are not offset.
			SurfaceBroker.CastOrConvert(input, out var s, out var b, out var _);
			if (s is not null) return Offset(s, distance, tolerance, solid, cornerStyle, messages);
			if (b is not null) return Offset(b, distance, tolerance, solid, cornerStyle, messages);

			messages?.Add(Message.Error("Unsupported Type", "The input surface is not of a supported type."));
			return null;
		}

		/// <summary>
		/// Only inward (negative) offsets can collapse, so this returns false for zero or positive
		/// distances. The convex hull of the samples is tested face by face: the thickness across a
		/// hull face is the largest distance of any sample from that face's plane. An inward offset
		/// is taken as empty once its size reaches half that thickness, because the offsets from
		/// both sides would meet. For example, a slab 2 thick with distance -1 gives 1 &gt;= 2/2,
		/// so it is likely empty.
		/// </summary>
		static bool LikelyEmpty(Point3d[] points, double distance, double tolerance)
		{
			// A 3D hull needs at least four points. With fewer points, or if the hull fails, the
			// shape is assumed not to collapse, so the caller can still report a real failure.
			if (distance >= 0 || points.Length < 4) return false;

			var mesh = Mesh.CreateConvexHull3D(points, out var _, tolerance, RhinoMath.ToRadians(1.0));
			if (mesh is null || mesh.Faces.Count == 0) return false;

			var halfDistance = Math.Abs(distance);
			for (int i = 0; i < mesh.Faces.Count; i++)
			{
				var face = mesh.Faces[i];
				var v = mesh.Vertices;
				var a = (Point3d)v[face.A];
				var b = (Point3d)v[face.B];
				var c = (Point3d)v[face.C];

				var plane = new Plane(a, b, c);

				var range = 0.0;
				foreach (var point in points)
				{
					// distance of the point from the face plane
					var dist = Math.Abs(plane.DistanceTo(point));
					
					// capture the maximum of this distance to find the thickness of the shape
					if (dist > range) range = dist;
				}

				if (halfDistance >= range / 2.0) return true;
			}

			return false;
		}

		static Point3d[] SampleSurfacePoints(Rhino.Geometry.Surface surface, int samples = 4)
		{
			var points = new Point3d[(samples + 1) * (samples + 1)];
			var u = surface.Domain(0);
			var v = surface.Domain(1);
			int count = 0;
			for (int x = 0; x <= samples; x++)
				for (int y = 0; y <= samples; y++)
					points[count++] = surface.PointAt(u.ParameterAt((double)x / samples), v.ParameterAt((double)y / samples));
			return points;
		}

		static Point3d[] SampleBrepPoints(Brep brep)
		{
			var points = new List<Point3d>(brep.Vertices.Count + brep.Faces.Count * 4);
			foreach (var vertex in brep.Vertices)
				points.Add(vertex.Location);
			foreach (var face in brep.Faces)
			{
				var u = face.Domain(0);
				var v = face.Domain(1);
				for (int x = 0; x <= 2; x++)
					for (int y = 0; y <= 2; y++)
						points.Add(face.PointAt(u.ParameterAt(x / 2.0), v.ParameterAt(y / 2.0)));
			}
			return points.ToArray();
		}

		/// <summary>
		/// Checks whether an offset surface has flipped relative to its original,
		/// indicating the control-point offset folded the surface (a self-intersecting /
		/// inside-out result). Compares sampled points against the original surface
		/// normal direction.
		/// </summary>
		static bool HasFolded(Rhino.Geometry.Surface original, Rhino.Geometry.Surface offset, double distance)
		{
			int flipped = 0;
			int samples = 0;
			var uDom = original.Domain(0);
			var vDom = original.Domain(1);

			for (int i = 0; i < 3; i++)
			{
				for (int j = 0; j < 3; j++)
				{
					double u = uDom.ParameterAt((i + 0.5) / 3.0);
					double v = vDom.ParameterAt((j + 0.5) / 3.0);

					var pt = original.PointAt(u, v);
					var offPt = offset.PointAt(u, v);
					var normal = original.NormalAt(u, v);

					if (normal.IsZero) continue;
					samples++;

					// A healthy offset moves the point along the normal.
					// A folded offset moves it against the normal.
					var delta = offPt - pt;
					// With distance 0, an unmoved point has sign 0 on both sides and is not
					// counted as flipped.
					if (Math.Sign(delta * normal) != Math.Sign(distance))
						flipped++;
				}
			}

			// Mostly flipped means it folded
			return samples > 0 && flipped > samples / 2;
		}

		#endregion

		#region OffsetBrep Methods

		internal static Brep OffsetBrep(Brep input, double distance, double tolerance, bool solid, SurfaceOffsetStyle cornerStyle, List<Message> messages)
		{
			var result = Brep.CreateOffsetBrep(
	            input,
				distance,
				solid,
				true,
				tolerance,
				out var blendSrf,
				out var trimmedSrf);

			// If the native solid offset fails, retry without solid and build the walls ourselves.
			if ((result is null || result.Length == 0) && solid)
			{
				messages?.Add(Message.Warning("Solid Fallback", "Native solid offset failed; falling back to non-solid offset + wall construction."));
				// The retry passes solid=false, so this recursion runs at most one level deep.
				var shell = OffsetBrep(input, distance, tolerance, false, cornerStyle, messages);
				if (shell is null) return null;

				var solidBrep = BuildLooseSolid(input, shell, tolerance);
				if (!solidBrep.IsSolid)
					messages?.Add(Message.Warning("Open Solid", "Solid fallback could not produce a closed solid; result may not be a closed solid."));
				return solidBrep;
			}

			if (result is null || result.Length == 0) return null;

			// Collect the offset results, plus the walls for solid offsets
			var resultCands = new List<Brep>(result);
			// The wall surfaces are only wanted for solid offsets, so they are ignored otherwise.
			if (solid && trimmedSrf is not null) resultCands.AddRange(trimmedSrf);

			Brep outBrep;
			if (resultCands.Count == 1)
			{
				outBrep = resultCands[0];
			}
			else
			{
				var joined = Brep.JoinBreps(resultCands, tolerance);
				// If joining fails, only the first piece is kept and the other candidates are
				// dropped.
				outBrep = joined is not null && joined.Length > 0 ? joined[0] : resultCands[0];
			}

			// Sharp corners are already done — no fillet/chamfer needed, just return
			if (cornerStyle == SurfaceOffsetStyle.Sharp || input.Faces.Count < 2)
				return outBrep;

			// Chamfer style uses a chamfer blend, all other styles use a fillet blend.
			var blendType = cornerStyle == SurfaceOffsetStyle.Chamfer ? BlendType.Chamfer : BlendType.Fillet;
			// The blend size is 40% of the offset size. For example, a distance of -5 gives 2.
			var blendDistance = Math.Abs(distance) * 0.4;

			// Build list of edge indices that are internal (2 faces) and not tangent.
			// Non-tangent internal edges get rolling corners; tangent edges and boundary edges are skipped.
			var edgeIndices = new List<int>();
			var edgeRadii1 = new List<double>();
			var edgeRadii2 = new List<double>();

			// Edge indices refer to outBrep, the offset result, not the input.
			for (var i = 0; i < outBrep.Edges.Count; i++)
			{
				var edge = outBrep.Edges[i];
				if (edge.Valence != EdgeAdjacency.Interior) continue;

				// Skip tangent edges where the surface normals are nearly parallel —
				// filleting these flat, tangent joins distorts the geometry.
				var ti = edge.TrimIndices();
				if (ti is null || ti.Length < 2) continue;
				var faceA = outBrep.Trims[ti[0]].Face;
				var faceB = outBrep.Trims[ti[1]].Face;
				if (faceA is null || faceB is null) continue;

				var mid = edge.PointAt(edge.Domain.Mid);
				faceA.ClosestPoint(mid, out var u1, out var v1);
				faceB.ClosestPoint(mid, out var u2, out var v2);
				var normalA = faceA.NormalAt(u1, v1);
				var normalB = faceB.NormalAt(u2, v2);
				// The absolute value also treats anti-parallel normals as tangent. A value of 0.95
				// skips joins with less than about 18 degrees between the normals.
				if (Math.Abs(normalA * normalB) > 0.95) continue; // tangent — skip

				edgeIndices.Add(i);
				edgeRadii1.Add(blendDistance);
				edgeRadii2.Add(blendDistance);
			}

			if (edgeIndices.Count > 0)
			{
				var result2 = Brep.CreateFilletEdges(
					outBrep,
					edgeIndices,
					edgeRadii1,
					edgeRadii2,
					blendType,
					RailType.RollingBall,
					true,
					tolerance,
					tolerance);
				if (result2 is not null && result2.Length > 0)
				{
					var filleted = result2[0];
					// The cap is only attempted when the unblended brep was closed and the blend
					// opened it.
					if (solid && outBrep.IsSolid && !filleted.IsSolid)
					{
						// The blend may break solid closure. Try capping first.
						var capped = filleted.CapPlanarHoles(tolerance);
						if (capped is not null && capped.IsSolid) return capped;

						// If closure still fails, return the open result and warn the user.
						messages?.Add(Message.Warning("Open Solid", $"{cornerStyle} filleting broke solid closure; result may not be a closed solid."));
					}

					return filleted;
				}
			}

			return outBrep;
		}
        internal static Brep SegmentOffsetBrep(Brep input, double distance, double tolerance, bool solid, List<Message> messages)
        {
			// Segment-based offset for breps with sharp (cusp) corners between faces.
			// Each face is offset individually, then the segments are combined into one brep.

			var segments = new List<Brep>();

			// Process each face as its own brep
			foreach (var face in input.Faces)
			{
				// Each face is offset on its own, so neighbouring segments are not trimmed or
				// extended to meet at the corners.
				var faceBrep = face.DuplicateFace(true);
				if (faceBrep is null || faceBrep.Faces.Count == 0) continue;

				// Use CreateOffsetBrep on the single face.
				var faceResult = Brep.CreateOffsetBrep(faceBrep, distance, false, false, tolerance, out _, out _);

				if (faceResult is not null && faceResult.Length > 0)
				{
					segments.Add(faceResult[0]);
				}
				else
				{
					// Last-resort fallback: if CreateOffsetBrep fails on a single
					// face, use the loose offset to at least produce
					// something rather than losing the face entirely.
					double faceDist = face.OrientationIsReversed ? -distance : distance;
					var loose = LooseOffsetSurface(faceBrep.Faces[0].UnderlyingSurface(), faceDist, messages);
					// A face that fails both paths is dropped without a message.
					if (loose is not null)
					{
						messages?.Add(Message.Warning("Approximate Face", $"Face {face.FaceIndex} used approximate (loose) offset as fallback."));
						segments.Add(loose.ToBrep());
					}
				}
			}

			if (segments.Count == 0)
				return null;

			Brep result;
			if (segments.Count == 1)
			{
				result = segments[0];
			}
			else
			{
				// The segments are appended, not joined. Their shared edges stay naked and the
				// result can have several disconnected pieces.
				var combined = new Brep();
				foreach (var seg in segments)
					combined.Append(seg);
				combined.Compact();
				result = combined;
			}

			if (!solid)
				return result;

			var solidResult = BuildLooseSolid(input, result, tolerance);
			if (!solidResult.IsSolid)
				messages?.Add(Message.Warning("Open Solid", "Segment solid offset could not produce a closed solid; result may not be a closed solid."));
			return solidResult;
		}

		#endregion

		#region LooseOffset Methods

		/// <summary>
		/// Loose offset: control-point based offset without trimming.
		/// Fast but does not maintain surface separation.
		/// Offsets each control point by the normal at its Greville point.
		/// </summary>
		internal static NurbsSurface LooseOffsetSurface(Rhino.Geometry.Surface surface, double distance, List<Message> messages)
		{
			var nurbs = surface.ToNurbsSurface();
			if (nurbs is null) return null;

			int u = nurbs.Points.CountU;
			int v = nurbs.Points.CountV;

			// Compute normals at each Greville point
			var normals = new Vector3d[u, v];
			for (int ui = 0; ui < u; ui++)
			{
				for (int vi = 0; vi < v; vi++)
				{
					var gr = nurbs.Points.GetGrevillePoint(ui, vi);
					// With one derivative requested, deriv[0] and deriv[1] are the u and v
					// partials, and their cross product is the surface normal.
					surface.Evaluate(gr.X, gr.Y, 1, out _, out Vector3d[] deriv);
					var normal = Vector3d.CrossProduct(deriv[0], deriv[1]);
					normal.Unitize();
					normals[ui, vi] = normal;
				}
			}

			// Offset each control point by its normal
			for (int ui = 0; ui < u; ui++)
			{
				for (int vi = 0; vi < v; vi++)
				{
					// A degenerate spot, such as a pole where the partials are parallel, leaves a
					// zero normal. Its control point is left in place.
					if (normals[ui, vi].IsZero) continue;
					var pointLoc = nurbs.Points.GetControlPoint(ui, vi);
					var newPos = pointLoc.Location + normals[ui, vi] * distance;
					// The weight is kept, so only the position of a rational control point
					// changes.
					nurbs.Points.SetControlPoint(ui, vi, new ControlPoint(newPos, pointLoc.Weight));
				}
			}

			// A folded result is discarded with no message. The caller gets null.
			if (HasFolded(surface, nurbs, distance))
				return null;

			return nurbs;
		}

		internal static Rhino.Geometry.Brep LooseSurfaceOffset(Rhino.Geometry.Surface surface, double distance, double tolerance, bool solid, List<Message> messages)
		{
			if (surface.IsSolid && LikelyEmpty(SampleSurfacePoints(surface), distance, tolerance)) return null;

			var nurbsLoose = LooseOffsetSurface(surface, distance, messages);
			if (nurbsLoose is null) return null;

			if (!solid)
				return nurbsLoose.ToBrep();

			// Solid: wrap a wall around the two boundary curves
			var origBrep = surface.ToBrep();
			if (origBrep is null)
				return nurbsLoose.ToBrep();

			var solidResult = BuildLooseSolid(origBrep, nurbsLoose.ToBrep(), tolerance);
			if (!solidResult.IsSolid)
				messages?.Add(Message.Warning("Open Solid", "Loose solid offset could not produce a closed solid; result may not be a closed solid."));
			return solidResult;
		}

		internal static Rhino.Geometry.Brep LooseBrepOffset(Brep input, double distance, double tolerance, bool solid, List<Message> messages)
		{
			if (input.IsSolid && LikelyEmpty(SampleBrepPoints(input), distance, tolerance)) return null;

			var offsets = new List<Brep>();

			foreach (var face in input.Faces)
			{
				var single = face.DuplicateFace(true);
				if (single is null || single.Faces.Count == 0) continue;

				// Same sign rule as in the segment fallback: the loose offset works on the
				// underlying surface, so reversed faces negate the distance.
				double faceDist = face.OrientationIsReversed ? -distance : distance;

				var loose = LooseOffsetSurface(single.Faces[0].UnderlyingSurface(), faceDist, messages);
				if (loose is not null && single.Faces[0].ChangeSurface(single.AddSurface(loose)))
				{
					// The face's trims still follow the old surface, so its edges are rebuilt to
					// lie on the offset surface.
					single.Faces[0].RebuildEdges(tolerance, true, true);
					single.Compact();
					offsets.Add(single);
				}
			}

			if (offsets.Count == 0) return null;

			// Join needs a tolerance scaled to the offset distance.
			var joinTol = Math.Max(tolerance, Math.Abs(distance) * 0.05);

			// JoinBreps may fail for large positive offsets because the vertex drift
			// between separately loose-offset faces exceeds the join tolerance.
			// Fall back to pure compaction before
			// trying JoinNakedEdges to patch any remaining boundary gaps.
			var joined = Brep.JoinBreps(offsets, joinTol);

			Brep surface;
			if (joined is not null && joined.Length > 0)
			{
				surface = joined[0];
				// Fewer faces than the input means the join split into several pieces. The append
				// fallback only runs when every face was offset; otherwise the first joined piece
				// is used and the rest are dropped.
				if (surface.Faces.Count < input.Faces.Count && offsets.Count == input.Faces.Count)
				{
					// Fallback: append all offset faces into a single brep
					var compacted = new Brep();
					foreach (var o in offsets) compacted.Append(o);
					compacted.Compact();
					// Try to patch any remaining naked edges
					compacted.JoinNakedEdges(tolerance);
					surface = compacted;
				}
			}
			else
			{
				// When joining fails, only the first offset face is kept.
				surface = offsets[0];
			}

			if (!solid)
				return surface;

			// The looser join tolerance is reused, since the walls meet edges that drifted by the
			// same amount.
			var solidResult = BuildLooseSolid(input, surface, joinTol);
			if (!solidResult.IsSolid)
				messages?.Add(Message.Warning("Open Solid", "Loose solid offset could not produce a closed solid; result may not be a closed solid."));
			return solidResult;
		}

		/// <summary>
		/// Wraps two boundaries into a closed solid by building ruled walls between
		/// the corresponding boundary curves (naked edges of the bottom brep and naked edges
		/// of the top brep), pairing them by midpoint proximity. Joins everything and caps any
		/// remaining planar holes if the result is not yet a closed solid.
		/// </summary>
		static Brep BuildLooseSolid(Brep bottom, Brep top, double tolerance)
		{
			// The bottom is copied so the joined solid does not share the caller's brep instance.
			bottom = (Brep)bottom.Duplicate();
			// Assemble the solid from the bottom and top breps plus ruled walls around their boundaries.
			var breps = new List<Brep>() { bottom, top };

			// For each naked edge curve on the bottom, pair it with the closest naked edge on the top
			// by midpoint proximity and loft a wall surface between them.
			var curvesA = bottom.DuplicateNakedEdgeCurves(true, true);
			var curvesB = top.DuplicateNakedEdgeCurves(true, true);

			if (curvesA is not null && curvesB is not null && curvesA.Length > 0 && curvesB.Length > 0)
			{
				// Track which B curves have been used so no curve is paired twice.
				// Without this, a single distant curve could anchor every matching A,
				// producing overlapping or self-intersecting walls that break solid closure.
				var bUsed = new bool[curvesB.Length];

				// The pairing is greedy in the order of the A curves. If the bottom has more naked
				// curves than the top, the extra A curves get no wall.
				foreach (var cv in curvesA)
				{
					var midA = cv.PointAt(cv.Domain.Mid);

					// Find the closest remaining unmatched B curve by midpoint proximity.
					int bestIdx = -1;
					double bestDist = double.MaxValue;
					for (int j = 0; j < curvesB.Length; j++)
					{
						if (bUsed[j]) continue;
						var midB = curvesB[j].PointAt(curvesB[j].Domain.Mid);
						var dist = midA.DistanceTo(midB);
						if (dist < bestDist)
						{
							bestDist = dist;
							bestIdx = j;
						}
					}

					if (bestIdx >= 0)
					{
						bUsed[bestIdx] = true;
						// Loft a ruled wall between the matched pair of boundary curves.
						var loftLoft = Brep.CreateFromLoft(new[] { cv, curvesB[bestIdx] }, Point3d.Unset, Point3d.Unset, LoftType.Straight, false);
						if (loftLoft is not null && loftLoft.Length > 0)
							breps.AddRange(loftLoft);
					}
				}
			}

			var resultJoin = Brep.JoinBreps(breps, tolerance);
			// If joining fails, only the bottom copy is returned.
			var outBrep = resultJoin is not null && resultJoin.Length > 0 ? resultJoin[0] : bottom;

			if (!outBrep.IsSolid)
			{
				var capped = outBrep.CapPlanarHoles(tolerance);
				if (capped is not null && capped.IsSolid)
					return capped;
			}

			return outBrep;
		}
		#endregion
	}
}
