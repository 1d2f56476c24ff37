/*
 * Lets SubD objects act as a Grasshopper data type, covering ordering, equality, text,
 * duplication, document relinking, file I/O, validation, descriptions, preview and geometric
 * operations. Area and Volume convert the SubD to a Brep and run mass-property computations on it;
 * Sort and Text rely on Area. Operations that produce geometry (Copy, Link, ToGeometry, Transform,
 * Deform) work on duplicates, so the stored instance is never changed.
 */
using Grasshopper.Data;
using Grasshopper.Data.Meta;
using Grasshopper.Extensions;
using Grasshopper.Preview;
using Grasshopper.Types.Assistant;
using Grasshopper.Types.Shapes;
using GrasshopperIO;
using Rhino;
using Rhino.Display;
using Rhino.FileIO;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper.Types.Assistants
{
    public sealed class SubDTypeAssistant : TypeAssistant<SubD>
    {
        public SubDTypeAssistant() : base("SubD")
        {
        }

        /// <summary>
        /// Nulls sort first; otherwise SubDs are ordered by surface area, which requires a Brep
        /// conversion per comparison.
        /// </summary>
        public override int Sort(SubD a, SubD b)
        {
            if (ReferenceEquals(a, b)) return 0;
            if (a is null) return -1;
            if (b is null) return 1;

            if (Area(a, out var areaA) && Area(b, out var areaB))
                return areaA.CompareTo(areaB);

            return -1;
        }

        public override bool Same(SubD a, SubD b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a is null || b is null) return false;

            // Equality is structural: both SubDs are serialised to JSON with default options and
            // the strings compared ordinally, so identical geometry held in separate objects
            // counts as the same.
            var options = new SerializationOptions();
            var dataA = a.ToJSON(options);
            var dataB = b.ToJSON(options);

            return string.Equals(dataA, dataB, StringComparison.Ordinal);
        }

        public override Prose.Text Text(SubD instance)
        {
            // The success flag is ignored, so an area that cannot be computed shows up as NaN in
            // the text.
            Area(instance, out var area);
            var box = instance.GetBoundingBox(true);

            return Prose.Text.Create("brep area:", area, " min:", box.Min, " max:", box.Max, " n: ", instance.Faces.Count);
        }

        public override SubD Copy(SubD instance) => instance.Duplicate() as SubD;

        /// <summary>
        /// Reloads geometry from the Rhino document for pears that carry a reference id, keeping
        /// the existing pear and returning false when the object is gone or holds no SubD.
        /// </summary>
        public override bool Link(Pear<SubD> existing, out IPear relinked, RhinoDoc document)
        {
            if (existing.Meta.HasReferenceId(out var id))
            {
                var obj = document.Objects.FindId(id);

                if (obj is null)
                {
                    relinked = existing;
                    return false;
                }

                if (obj.Geometry is SubD brep)
                {
                    // A duplicate is stored so later changes to the document object do not reach
                    // the pear; the original metadata is kept.
                    relinked = Garden.Pear(brep.Duplicate() as SubD, existing.Meta);
                    return true;
                }
            }

            relinked = existing;
            return false;
        }

        public override bool Write(IWriter writer, Name location, SubD instance)
        {
            writer.CommonObject(location, instance);
            return true;
        }

        public override bool Read(IReader reader, Name location, out SubD instance)
        {
            if (reader.HasItem(location))
            {
                // An item that is not a SubD reads as null and so reports failure.
                instance = reader.CommonObject(location) as SubD;
                return instance != null;
            }

            instance = null;
            return false;
        }

        public override bool Test(SubD instance, out string invalidReason)
        {
            if (!instance.IsValidWithLog(out var log))
            {
                // The validity log may be null, so a generic reason is substituted to keep
                // invalidReason non-null on failure.
                invalidReason = log ?? "Unknown reasons.";
                return false;
            }

            invalidReason = null;
            return true;
        }

        public override string DescribePrimary(Pear<SubD> pear) => SurfaceTypeAssistant.FormatSurfaceDescription("SubD",
            pear.Item.IsSolid, pear.Item.Faces.Count, pear.Item.Edges.Count);

        public override string DescribeSecondary(Pear<SubD> pear)
        {
            // Referenced status takes precedence, so an invalid referenced SubD is described as
            // "referenced".
            if (pear.Meta.HasReferenceId())
                return "referenced";

            if (!pear.Item.IsValid)
                return "invalid";

            return null;
        }

        public override IEnumerable<GeometryBase> ToGeometry(Pear<SubD> pear)
        {
            // Invalid SubDs yield no geometry at all rather than a bad duplicate.
            if (pear.Item.IsValid)
                yield return pear.Item.Duplicate();
        }

        public override void Draw(Pear<SubD> pear, PreviewBag bag)
        {
            bag.AddSubD(pear);
        }

        /// <summary>
        /// Area comes from a Brep conversion, and failure is reported when the conversion or the
        /// computation fails.
        /// </summary>
        public override bool Area(SubD instance, out double area)
        {
            var brep = instance.ToBrep();
            var result = brep is null ? null : AreaMassProperties.Compute(brep);
            if (result is null)
            {
                area = double.NaN;
                return false;
            }

            area = result.Area;
            return true;
        }

        /// <summary>
        /// Like Area, it goes through a Brep conversion and reports NaN with false when the
        /// conversion or the computation fails.
        /// </summary>
        public override bool Volume(SubD instance, out double volume)
        {
            var brep = instance.ToBrep();
            var result = brep is null ? null : VolumeMassProperties.Compute(brep);
            if (result is null)
            {
                volume = double.NaN;
                return false;
            }

            volume = result.Volume;
            return true;
        }

        public override BoundingBox BoundingBox(SubD instance) => instance.GetBoundingBox(true);

        /// <summary>
        /// Returns the box of the transformed shape without making a transformed copy.
        /// </summary>
        public override BoundingBox TransformBox(SubD instance, Transform transformation) => instance.GetBoundingBox(transformation);

        public override object Transform(SubD instance, Transform matrix)
        {
            // Transforms a duplicate, so the caller's instance stays untouched.
            instance = instance.Duplicate() as SubD;
            instance.Transform(matrix);
            return instance;
        }

        public override object Deform(SubD instance, SpaceMorph morph)
        {
            // The morph is applied to a duplicate; if it fails, null is returned rather than a
            // partly deformed copy.
            var dup = instance.Duplicate();
            if (morph.Morph(dup))
                return dup;

            return null;
        }
    }
}
