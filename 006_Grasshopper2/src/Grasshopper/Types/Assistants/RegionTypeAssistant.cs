/*
 * Supplies the per-type operations the data framework uses for Region values: ordering, text,
 * validity checks, persistence, measurement, bounds, transforms, preview and conversion to Rhino
 * geometry. Most members pass straight through to the Region's own counts, lengths, areas and
 * methods, so Text, Length and Area report the same figures. Sort reuses Length. Link resolves a
 * pear's reference id and stored index against a Rhino document. Write and Read store the whole
 * region as one storable at a single location name.
 */
using Grasshopper.Data;
using Grasshopper.Data.Meta;
using Grasshopper.Extensions;
using Grasshopper.Preview;
using Grasshopper.Types.Assistant;
using Grasshopper.Types.Shapes;
using GrasshopperIO;
using Prose;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper.Types.Assistants
{
	public sealed class RegionTypeAssistant : TypeAssistant<Region>
	{
		public RegionTypeAssistant() : base("Region") { }

		/// <summary>
		/// Orders by outer count, then hole count, then combined outer and inner length. This
		/// class's Length always succeeds, so the last step always compares lengths: two hole-free
		/// single regions with lengths 12 and 20 compare as -1.
		/// </summary>
		public override int Sort(Region a, Region b)
		{
			if (a == b)
				return 0;

			// sort by smaller regions first
			int result = a.OuterCount.CompareTo(b.OuterCount);
			if (result != 0) return result;

			// compare number of holes
			result = a.InnerCount.CompareTo(b.InnerCount);
			if (result != 0) return result;

			// compare region length
			if (Length(a, out double aLength) && Length(b, out double bLength))
				return aLength.CompareTo(bLength);
			return 0;
		}

		public override Text Text(Region instance)
		{
			return Prose.Text.Create("region count:", instance.OuterCount,
				" holes:", instance.InnerCount,
				" length:", instance.OuterLength + instance.InnerLength,
				" area:", instance.OuterArea - instance.InnerArea);
		}

		public override Region Copy(Region instance)
		{
			// Returns the same reference rather than a duplicate, so the input and the result are
			// one object.
			return instance;
		}

		public override bool Link(Pear<Region> existing, out IPear relinked, RhinoDoc document)
		{
			// Only pears with a reference id can be relinked; all others return unchanged with
			// false.
			if (existing.Meta.HasReferenceId(out Guid id))
			{
				RhinoObject obj = document.Objects.FindId(id);
				// The referenced object is no longer in the document, so the existing data is kept
				// and false is returned.
				if (obj == null)
				{
					relinked = existing;
					return false;
				}

				// retrieve the referenced curves out again for use as inputs
				if (obj.Geometry is Rhino.Geometry.Curve curve)
				{
					// segment index?
					if (existing.Meta.TryGet(Data.Meta.StandardNames.Rhino.Index, out int index))
					{
						Rhino.Geometry.Curve[] segments = curve.DuplicateSegments();
						// The stored index is clamped to the segment range, so index 7 on a
						// four-segment curve picks segment 3, and -1 picks segment 0.
						Rhino.Geometry.Curve edge = segments[index.Clip(0, segments.Length - 1)];
						// The relinked pear holds a curve rather than a region and keeps the
						// original metadata.
						relinked = Data.Garden.Pear(edge, existing.Meta);
					}
					else
					{
						relinked = Data.Garden.Pear(curve.DuplicateCurve(), existing.Meta);
					}
					return true;
				}

				// Brep, extrusion and surface edges are used only when the stored index is within
				// the edge range; otherwise the code falls through to the false result.
				if (obj.Geometry is Brep brep && existing.Meta.TryGet(Data.Meta.StandardNames.Rhino.Index, out int j) && j >= 0 && j < brep.Edges.Count)
				{
					relinked = Data.Garden.Pear(brep.Edges[j].DuplicateCurve(), existing.Meta);
					return true;
				}

				if (obj.Geometry is Extrusion extrusion && existing.Meta.TryGet(Data.Meta.StandardNames.Rhino.Index, out int l))
				{
					// Extrusions, and surfaces below, are converted to breps so that their edges
					// are indexed the same way as brep edges.
					brep = extrusion.ToBrep();
					if (l >= 0 && l < brep.Edges.Count)
					{
						relinked = Data.Garden.Pear(brep.Edges[l].DuplicateCurve(), existing.Meta);
						return true;
					}
				}

				if (obj.Geometry is Surface surface && existing.Meta.TryGet(Data.Meta.StandardNames.Rhino.Index, out int k))
				{
					brep = surface.ToBrep();
					if (k >= 0 && k < brep.Edges.Count)
					{
						relinked = Data.Garden.Pear(brep.Edges[k].DuplicateCurve(), existing.Meta);
						return true;
					}
				}

				if (obj.Geometry is SubD subd && existing.Meta.TryGet(Data.Meta.StandardNames.Rhino.Index, out int m))
				{
					// SubD edges are found through Find with the stored value rather than by array
					// position; a null edge falls through.
					SubDEdge edge = subd.Edges.Find(m);
					if (edge != null)
					{
						relinked = Data.Garden.Pear(edge.ToNurbsCurve(true), existing.Meta);
						return true;
					}
				}
			}

			relinked = existing;
			return false;
		}

		public override bool Write(IWriter writer, Name location, Region instance)
		{
			writer.Storable(location, instance);
			return true;
		}

		public override bool Read(IReader reader, Name location, out Region instance)
		{
			instance = reader.Storable<Region>(location);
			return instance != null;
		}

		public override bool Test(Region instance, out string invalidReason)
		{
			// A region with no outer loops is invalid, whatever its hole count.
			if (instance.OuterCount == 0)
			{
				invalidReason = "Region is empty";
				return false;
			}

			invalidReason = null;
			return true;
		}

		public override string DescribePrimary(Pear<Region> pear)
		{
			return pear.Item.ToString();
		}

		public override string DescribeSecondary(Pear<Region> pear)
		{
			if (pear.Meta.HasReferenceId())
			{
				return "referenced";
			}

			return null;
		}

		public override bool Length(Region instance, out double length)
		{
			length = instance.OuterLength + instance.InnerLength;
			return true;
		}

		public override bool Area(Region instance, out double area)
		{
			// Holes are subtracted, so an outer area of 10 with 3 in holes gives 7, the same
			// figure that Text shows.
			area = instance.OuterArea - instance.InnerArea;
			return true;
		}

		public override bool Volume(Region instance, out double volume)
		{
			// Volume is always reported as zero, and as a success.
			volume = 0;
			return true;
		}

		public override BoundingBox BoundingBox(Region instance)
		{
			return instance.BoundingBox(Rhino.Geometry.Transform.Identity);
		}

		public override BoundingBox TransformBox(Region instance, Transform transformation)
		{
			return instance.BoundingBox(transformation);
		}

		public override object Transform(Region instance, Transform matrix)
		{
			return instance.Transform(matrix);
		}

		public override object Deform(Region instance, SpaceMorph morph)
		{
			// Returns null for every morph; no deformed region is produced.
			return null;
		}

		public override IEnumerable<GeometryBase> ToGeometry(Pear<Region> pear)
		{
			// ToBrep is called once for each index below OuterCount, so an OuterCount of 3 yields
			// three items and an empty region yields none.
			for (int i = 0; i < pear.Item.OuterCount; i++)
			{
				yield return pear.Item.ToBrep(i);
			}
		}

		public override void Draw(Pear<Region> pear, PreviewBag bag)
		{
			Region.AddToDisplayBag(bag, pear, true);
		}
	}
}
