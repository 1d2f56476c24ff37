using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

using Eto.Forms;

using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Geometry.SpatialTree;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Assistant;

using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.UI;
using Grasshopper2.Diagnostics;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Geometry.Surface
{
	public static class Joining
	{
		/// <summary>
		/// Similar the RhinoCommon's methods for joining surfaces, but supports joining subds and retains a mapping
		/// from old references to new ones.
		/// </summary>
		/// <param name="surfaces">The surfaces to join.</param>
		/// <param name="retainCreases">True if a SubD result should retain creases, false to allow G1 extension to overwrite creases.</param>
		/// <param name="joinSubdsToBrepsIfPossible">True if SubDs should join to Breps, if possible.</param>
		/// <param name="tolerance">The tolerance to use for computing the joins.</param>
		/// <param name="mapping">The old to new index mapping.</param>
		/// <param name="messages">The message list to append warnings to.</param>
		public static object[] JoinSurfaces(object[] surfaces, bool retainCreases, bool joinSubdsToBrepsIfPossible, double tolerance, out int[] mapping, List<Message>? messages = null)
		{
			// Null or empty input yields empty outputs and an empty mapping.
			if (surfaces.IsNullOrEmpty())
			{
				mapping = Array.Empty<int>();
				return Array.Empty<object>();
			}

			int count = surfaces.Length;
			mapping = new int[count];

			List<int> indices_outSolids = new List<int>();
			List<int> indices_outSubDs = new List<int>();
			List<int> indices_outSurfaces = new List<int>();

			for (int i = 0; i < count; i++)
			{
				var surface = surfaces[i];
				// Spheres and Boxes are closed, so they pass through without joining.
				if (surface is Sphere or Box)
				{
					indices_outSolids.Add(i);
				}
				else if (surface is Types.Shapes.Tube tube)
				{
					// Shell tubes join as open surfaces. Capped tubes are treated as solids.
					if (tube.IsShell)
					{
						indices_outSurfaces.Add(i);
					}
					else
					{
						indices_outSolids.Add(i);
					}
				}
				else if (surface is SubD subd)
				{
					if (subd.IsSolid)
					{
						indices_outSolids.Add(i);
					}
					else
					{
						indices_outSubDs.Add(i);
					}
				}
				else if (surface is Rhino.Geometry.Surface rsrf)
				{
					if (rsrf.IsSolid)
					{
						indices_outSolids.Add(i);
					}
					else
					{
						indices_outSurfaces.Add(i);
					}
				}
				else if (surface is Brep brep)
				{
					if (brep.IsSolid)
					{
						indices_outSolids.Add(i);
					}
					else
					{
						indices_outSurfaces.Add(i);
					}
				}
				else
				{
					var assist = TypeAssistantServer.FindSurfaceAssistant(surface);

					// A type that its assistant reports as closed is passed through as a solid,
					// even if it is not a Rhino solid.
					if (assist != null && assist.IsClosed(surface))
					{
						indices_outSolids.Add(i);
					}
					else
					{
						// If the type can be converted to a Rhino surface, Brep, or SubD by casting or converting
						// we should try to convert it first.
						SurfaceBroker.CastOrConvert(surface, out var rhinoSurface, out var brepConv, out var subdConv);

						// SubD conversion is checked first, then surface, then Brep. The first one
						// available decides how the input is joined.
						if (subdConv != null)
						{
							if (subdConv.IsSolid)
							{
								indices_outSolids.Add(i);
							}
							else
							{
								// Actually convert the original surface to a SubD so everything after this can assume it.
								surfaces[i] = subdConv;
								indices_outSubDs.Add(i);
							}
						}
						else if (rhinoSurface != null)
						{
							if (rhinoSurface.IsSolid)
							{
								indices_outSolids.Add(i);
							}
							else
							{
								surfaces[i] = rhinoSurface;
								indices_outSurfaces.Add(i);
							}
						}
						else if (brepConv != null)
						{
							if (brepConv.IsSolid)
							{
								indices_outSolids.Add(i);
							}
							else
							{
								surfaces[i] = brepConv;
								indices_outSurfaces.Add(i);
							}
						}
						else
						{
							// The input is left out of every list, so it produces no output.
							messages?.Add(Message.Warning("Invalid Surface", $"Input at index {i} of type {Types.Naming.Format(surface.GetType(), Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower)} is not a joinable surface type."));
						}
					}
				}
			}

			List<object> outputs = new List<object>();

			int[]? remaining_mapping = null;
			SubD[]? join_subds = null;

			if (indices_outSubDs.Count > 0)
			{
				var subds = indices_outSubDs.Select(i => (SubD)surfaces[i]).ToArray();

				// SubD.JoinSubDs can return null, so fall back to the unjoined inputs.
				// MapByContainment then maps each input to itself.
				join_subds = SubD.JoinSubDs(subds, tolerance, retainCreases) ?? subds; // Ensure a non-null array even if the join fails.

				// Indexed by position in indices_outSubDs, not by the original input index. Each
				// entry is the index into join_subds.
				remaining_mapping = MapByContainment(subds, join_subds, tolerance);
			}

			int[]? remapping_BrepsSurfacesSolids = null;
			Brep[]? inlineBreps = null;
			object[]? inlineBrepOriginals = null;

			if (indices_outSurfaces.Count > 0)
			{
				inlineBrepOriginals = indices_outSurfaces.Select(i => surfaces[i]).ToArray();
				var breps = inlineBrepOriginals.Select(o => ConvertToBrep(o)).ToArray();
				var joined = Brep.JoinBreps(breps, tolerance);

				// A join only counts as one when it yields fewer Breps than went in. Otherwise
				// every input stays separate and gets an identity mapping, e.g. 3 inputs map to 0,
				// 1, 2.
				if (joined != null && joined.Length < breps.Length)
				{
					inlineBreps = joined;

					// JoinBreps gives no index table, so each input is traced to its joined Brep
					// by geometry. Entries line up with indices_outSurfaces.
					remapping_BrepsSurfacesSolids = MapBrepsByFaceContainment(breps, joined, tolerance);
				}
				else
				{
					inlineBreps = breps;
					remapping_BrepsSurfacesSolids = Enumerable.Range(0, breps.Length).ToArray();
				}
			}

			// If we're asked to join SubDs to Breps if we can, and we have Breps and SubD joins, let's
			// see if they can be combined into a single Brep.
			// This will create a bit of a referencing problem as essentially a SubD and Brep will map to
			// a Brep output. To fix that, we'll track the idcs that can be joined, join them, and redo the mapping
			if (joinSubdsToBrepsIfPossible && join_subds != null && join_subds.Length > 0 && inlineBreps != null && inlineBreps.Length > 0)
			{
				// Each joined SubD is tried as a Brep so it can join with the surfaces. A null
				// result leaves that SubD out of the combined join.
				var in_subd_inlined_breps = join_subds.Select(sd => sd.ToBrep()).ToArray();

				List<Brep> all_breps = new List<Brep>();
				all_breps.AddRange(inlineBreps);
				all_breps.AddRange(in_subd_inlined_breps.Where(b => b != null));

				int inlineBreps_count = inlineBreps.Length;
				var joinedBreps2 = Brep.JoinBreps(all_breps, tolerance);

				if (joinedBreps2 != null && joinedBreps2.Length < all_breps.Count)
				{

					// Determine which subds ended up joining with an input surface and move them to be in line breps.
					var mapping2 = MapBrepsByFaceContainment(all_breps.ToArray(), joinedBreps2, tolerance);
					var in_subd_count = join_subds.Length;

					// Figure out mapping. In inlineBreps, track indices that should be moved to subds and process after
					// we loop through all the local ones so we don't have to deal with removals mid-loop.

					HashSet<int> subd_to_brep_combine = new HashSet<int>();
					Dictionary<int, int> subd_to_joined_brep = new Dictionary<int, int>();

					for (int k = 0; k < join_subds.Length; k++)
					{
						if (k < in_subd_inlined_breps.Length && in_subd_inlined_breps[k] != null)
						{
							// The non-null SubD-derived Breps were appended after the inline Breps in
							// all_breps, so SubD k sits after the inline Breps and the non-null ones before it.
							int brepIdx = inlineBreps_count + in_subd_inlined_breps.Take(k).Count(b => b != null);
							int joinedIdx = mapping2[brepIdx];

							// Look for any brep that maps to joined index that isn't the subd.
							for (int brep_check = 0; brep_check < inlineBreps_count; brep_check++)
							{
								// If any ordinary surface ended in the same joined Brep as SubD k,
								// that SubD merged with it and is moved to the Brep side.
								if (mapping2[brep_check] == joinedIdx)
								{
									subd_to_brep_combine.Add(k); // k is the subd
									subd_to_joined_brep[k] = brep_check;

									inlineBreps[brep_check] = joinedBreps2[joinedIdx]; // The inline brep gets replaced by the joined one.
									break;
								}
							}
						}
					}

					if (subd_to_brep_combine.Count > 0)
					{
						// Remove these
						List<int> to_remove_from_subds = new List<int>();

						// Move over subds that are combining with breps
						for (int subd_check = 0; subd_check < indices_outSubDs.Count; subd_check++)
						{
							// remaining_mapping maps each original SubD input to the joined SubD k
							// it was part of. Every member of a merged group moves together.
							if (subd_to_brep_combine.Contains(remaining_mapping[subd_check]))
							{
								// Move this to the others to be joined
								var actual_idx = indices_outSubDs[subd_check];
								var mapped_idx = subd_to_joined_brep[remaining_mapping[subd_check]];

								indices_outSurfaces.Add(actual_idx);
								// Appending to both lists in the same order keeps
								// remapping_BrepsSurfacesSolids and inlineBrepOriginals aligned
								// with indices_outSurfaces.
								remapping_BrepsSurfacesSolids = remapping_BrepsSurfacesSolids.ToList().Concat(new[] { mapped_idx }).ToArray();

								inlineBrepOriginals = inlineBrepOriginals.ToList().Concat(new[] { surfaces[actual_idx] }).ToArray();

								to_remove_from_subds.Add(actual_idx);
							}
						}

						// Remove from subds lists
						foreach (var item in to_remove_from_subds)
						{
							// Removal happens after the scan so indices_outSubDs is not modified
							// while it is being indexed.
							indices_outSubDs.Remove(item);
						}

						// Rejoin subd list
						if (indices_outSubDs.Count > 0)
						{
							var subds = indices_outSubDs.Select(idx => (SubD)surfaces[idx]).ToArray();
							// With some SubDs gone, the old join and its mapping no longer match
							// the list, so both are rebuilt.
							join_subds = SubD.JoinSubDs(subds, tolerance, true) ?? subds; // Ensure a non-null array even if the join fails.

							// Remap the remaining subds to the joined subds. It may have changed.
							remaining_mapping = MapByContainment(subds, join_subds, tolerance);
						}
						else
						{
							// No SubDs remain, so the final loop never reaches the SubD branch.
							join_subds = null;
							remaining_mapping = null;
						}
					}

				}
			}

			Dictionary<int, int> remaining_map = new Dictionary<int, int>();
			Dictionary<int, int> solids_map = new Dictionary<int, int>();

			// Outputs are emitted in order of the first input that reaches each group, so the
			// output order follows the input order.
			for (int i = 0; i < count; i++)
			{
				// It should be non-joinable when this function is called, so pass through the originals unchanged.
				if (indices_outSolids.Contains(i))
				{
					// Non-solid types can get here due to assistants determining a surface is closed.
					mapping[i] = outputs.Count;
					outputs.Add(surfaces[i]);
				}
				else if (indices_outSubDs.Contains(i))
				{
					int local_idx_314159 = indices_outSubDs.IndexOf(i);
					int remaining_mapped_index = remaining_mapping[local_idx_314159];

					// Several inputs can share one joined SubD. It is added to outputs only the
					// first time, and later inputs reuse its output index.
					if (!remaining_map.TryGetValue(remaining_mapped_index, out var joined_idx))
					{
						// Newly spotted
						joined_idx = outputs.Count;
						remaining_map[remaining_mapped_index] = joined_idx;
						outputs.Add(join_subds[remaining_mapped_index]);
					}

					mapping[i] = joined_idx;
				}
				else if (indices_outSurfaces.Contains(i))
				{
					int local_idx_654654 = indices_outSurfaces.IndexOf(i);
					int joined_idx = remapping_BrepsSurfacesSolids[local_idx_654654];

					// Same deduplication for Breps, keyed by the joined index.
					if (!solids_map.TryGetValue(joined_idx, out var mapped_idx2))
					{
						// Newly spotted
						mapped_idx2 = outputs.Count;
						solids_map[joined_idx] = mapped_idx2;

						// Breps don't have a mapping table, so we have to keep track of the groups
						// so we know if we can rebuild the input type (i.e. a surface).
						if (remapping_BrepsSurfacesSolids.Count(m => m == joined_idx) == 1)
						{
							// Not joined/combined with anything else.
							outputs.Add(inlineBrepOriginals[local_idx_654654]);
						}
						else
						{
							outputs.Add(inlineBreps[joined_idx]);
						}
					}

					mapping[i] = mapped_idx2;
				}
			}

			return outputs.ToArray();
		}

		// This is a hack to fix a bug in Brep.JoinBreps (RH-88309). Without this mapping, the output list of
		// joined Breps can be stale or missing entries for positive index values we expect to be correct.
		// It turns out the face ID is only unique to the brep, so we need to search through the faces of each brep
		// to find a match then map that index as it joins.
		internal static int[] MapBrepsByFaceContainment(Brep[] inputs, Brep[] outputs, double tolerance)
		{
			int[] mapping = new int[inputs.Length];

			for (int i = 0; i < inputs.Length; i++)
			{
				// Sufficient indexability guarantee without extra checks.
				mapping[i] = (i < outputs.Length) ? i : 0;

				// One point at the parameter midpoint of the first face stands for the whole
				// input. This needs the Brep to have at least one face.
				var f = inputs[i].Faces[0];
				Point3d point = f.PointAt(f.Domain(0).Mid, f.Domain(1).Mid);

				for (int j = 0; j < outputs.Length; j++)
				{
					// The first output within tolerance wins. Because joined Breps contain their
					// input faces, the sample point lies on the output it joined into.
					if (outputs[j].ClosestPoint(point).DistanceTo(point) < tolerance)
					{
						mapping[i] = j;
						break;
					}
				}
			}

			return mapping;
		}

		internal static Brep? ConvertToBrep(object o)
		{
			if (o is Types.Shapes.Tube tube)
			{
				// Only Radius1 is used, and the cylinder is capped at both ends unless the tube is a shell.
				var cyl = new Cylinder(new Circle(tube.Plane, tube.Radius1), tube.Height);
				return Brep.CreateFromCylinder(cyl, !tube.IsShell, !tube.IsShell);
			}
			else if (o is Triangle triangle)
			{
				var srf = NurbsSurface.CreateFromCorners(triangle.A, triangle.B, triangle.C);
				// Corners that cannot form a surface give a null Brep.
				if (srf == null)
				{
					return null;
				}

				return Brep.CreateFromSurface(srf);
			}
			else if (o is Rhino.Geometry.Surface srf)
			{
				return Rhino.Geometry.Brep.CreateFromSurface(srf);
			}
			else if (o is Brep brep)
			{
				return brep;
			}
			else
			{
				// Try a variety of surface casts and conversions to get a Brep that supports joining.
				return SurfaceBroker.ToBrep(o);
			}
		}

		/// <summary>
		/// Find a match from the input to the output based on spatial containment of the vertices.
		/// Since Rhino doesn't return mappings to joined SubDs, never have removed components,
		/// and we can't compare them due to double precision errors, we need to infer the mapping with vertex positions.
		/// </summary>
		internal static int[] MapByContainment(SubD[] inputs, SubD[] outputs, double tolerance)
		{
			// One spatial tree is built per output, so each is built once rather than once per
			// input.
			var trees = new SpatialTree<Point3d>[outputs.Length];
			for (int i = 0; i < outputs.Length; i++)
			{
				var tree = CommonTrees.Point3Tree();

				for (SubDVertex vtx = outputs[i].Vertices.First; vtx != null; vtx = vtx.Next)
				{
					tree.Add(vtx.ControlNetPoint);
				}

				trees[i] = tree;
			}
			

			int[] mapping = new int[inputs.Length];
			for (int j = 0; j < inputs.Length; j++)
			{
				// -1 marks an input with no matching output and is logged below.
				mapping[j] = -1;

				for (int i = 0; i < outputs.Length; i++)
				{
					// An input can only be contained in an output with at least as many vertices,
					// so smaller outputs are skipped without a search.
					if (inputs[j].Vertices.Count <= outputs[i].Vertices.Count)
					{
						var tree = trees[i];

						bool matched = true;

						for (SubDVertex vtx = inputs[j].Vertices.First; vtx != null; vtx = vtx.Next)
						{
							// A negative result means no output vertex lies within tolerance of
							// this control point, so this output cannot contain the input.
							if (tree.NearestItem(vtx.ControlNetPoint, 0, tolerance) < 0)
							{
								matched = false;
								break;
							}
						}

						if (matched)
						{
							mapping[j] = i;
							break;
						}
					}
				}

				// This means there may be a bug in the mapping logic.
				if (mapping[j] < 0)
				{
					Logger.Add(Level.Error, $"Failed to find a SubD match after a join.");
				}
			}

			return mapping;
		}
	}
}
