/*
 * Adapts Rhino curves to the generic type-assistant contract, supplying equality, ordering, text,
 * copying, storage, validation, measurement and geometric operations for Curve values. Equality
 * compares JSON serializations, ordering compares lengths, and the transform, deform and
 * area-closing steps work on a duplicate so the caller's curve is left untouched. Link re-reads a
 * referenced Rhino object by its stored id. When an index is stored in the metadata, Link extracts
 * the matching segment or edge from a curve, brep, extrusion, surface or SubD.
 */
using System;
using Rhino;
using Rhino.Geometry;
using System.Collections.Generic;
using Grasshopper.Data;
using Grasshopper.Data.Meta;
using Grasshopper.Extensions;
using Grasshopper.Preview;
using Grasshopper.Types.Assistant;
using Grasshopper.UI;
using GrasshopperIO;
using Prose;

namespace Grasshopper.Types.Assistants
{
    public sealed class RhinoCurveTypeAssistant : TypeAssistant<Curve>
    {
        public RhinoCurveTypeAssistant() : base("Curve")
        {
        }

        public override bool Same(Curve a, Curve b)
        {
            // Identical references, including two nulls, count as the same before any
            // serialization is attempted.
            if (ReferenceEquals(a, b))
                return true;
            if (a is null || b is null)
                return false;

            // Both curves are serialized with the same default options, so any difference in the
            // resulting JSON text, such as control points, degree or domain, makes them different;
            // the ordinal comparison is character-exact.
            var options = new Rhino.FileIO.SerializationOptions();
            string jsonA = a.ToJSON(options);
            string jsonB = b.ToJSON(options);
            return string.Equals(jsonA, jsonB, StringComparison.Ordinal);
        }

        public override int Sort(Curve a, Curve b)
        {
            if (ReferenceEquals(a, b))
                return 0;

            // Length reports success unconditionally in this class, so curves are ordered by their
            // computed length, e.g. a curve of length 3 sorts before one of length 5.
            if (Length(a, out double la) && Length(b, out double lb))
                return la.CompareTo(lb);

            return -1;
        }

        public override Text Text(Curve instance) => Prose.Text.Create(
            "curve length:", instance.GetLength(),
            " start:", instance.PointAtStart,
            " end:", instance.PointAtEnd,
            " degree:", instance.Degree,
            " domain:", instance.Domain,
            " spans:", instance.SpanCount);

        public override Curve Copy(Curve instance) => instance.DuplicateCurve();

        /// <summary>
        /// Returns false with the original pear when no reference id is stored, when the id no
        /// longer resolves to an object, or when no branch below can produce a curve from that
        /// object.
        /// </summary>
        public override bool Link(Pear<Curve> existing, out IPear relinked, RhinoDoc document)
        {
            if (existing.Meta.HasReferenceId(out Guid id))
            {
                var possibleObject = document.Objects.FindId(id);
                if (possibleObject == null)
                {
                    relinked = existing;
                    return false;
                }

                var curve = possibleObject.Geometry as Curve;
                if (curve != null)
                {
                    // A stored index selects one segment of the referenced curve instead of the
                    // whole curve.
                    if (existing.Meta.TryGet<int>(StandardNames.Rhino.Index, out int index))
                    {
                        var segments = curve.DuplicateSegments();
                        // Clip is given 0 and the last segment position as bounds for the stored
                        // index before it is used to pick a segment.
                        var segment = segments[index.Clip(0, segments.Length - 1)];
                        relinked = Garden.Pear(segment, existing.Meta);
                    }
                    else
                    {
                        // Without an index the whole curve is duplicated, so the returned pear
                        // does not share geometry with the document object.
                        relinked = Garden.Pear(curve.DuplicateCurve(), existing.Meta);
                    }
                    return true;
                }

                var brep = possibleObject.Geometry as Brep;
                if (brep != null && existing.Meta.TryGet<int>(StandardNames.Rhino.Index, out int brepEdgeIndex))
                {
                    // An out-of-range edge index does not fail here; control falls through to the
                    // later type checks and ends in the false return at the bottom.
                    if (brepEdgeIndex >= 0 && brepEdgeIndex < brep.Edges.Count)
                    {
                        var newCurve = brep.Edges[brepEdgeIndex].DuplicateCurve();
                        relinked = Garden.Pear(newCurve, existing.Meta);
                        return true;
                    }
                }

                var extrusion = possibleObject.Geometry as Extrusion;
                if (extrusion != null && existing.Meta.TryGet<int>(StandardNames.Rhino.Index, out int extrusionEdgeIndex))
                {
                    // The extrusion is converted to a brep, and the stored index is matched
                    // against that brep's edge list.
                    brep = extrusion.ToBrep();
                    if (extrusionEdgeIndex >= 0 && extrusionEdgeIndex < brep.Edges.Count)
                    {
                        var newCurve = brep.Edges[extrusionEdgeIndex].DuplicateCurve();
                        relinked = Garden.Pear(newCurve, existing.Meta);
                        return true;
                    }
                }

                if (possibleObject.Geometry is Surface surface && existing.Meta.TryGet<int>(StandardNames.Rhino.Index, out int surfaceEdgeIndex))
                {
                    brep = surface.ToBrep();
                    if (surfaceEdgeIndex >= 0 && surfaceEdgeIndex < brep.Edges.Count)
                    {
                        var newCurve = brep.Edges[surfaceEdgeIndex].DuplicateCurve();
                        relinked = Garden.Pear(newCurve, existing.Meta);
                        return true;
                    }
                }

                // Subd
                if (possibleObject.Geometry is SubD subd && existing.Meta.TryGet<int>(StandardNames.Rhino.Index, out int subdEdgeIndex))
                {
                    // SubD edges are located through Find with the stored index, and a null result
                    // falls through to the false return.
                    var subdEdge = subd.Edges.Find(subdEdgeIndex);
                    if (subdEdge != null)
                    {
                        var newCurve = subdEdge.ToNurbsCurve(true);
                        relinked = Garden.Pear(newCurve, existing.Meta);
                        return true;
                    }
                }
            }

            relinked = existing;
            return false;
        }

        public override bool Write(IWriter writer, Name location, Curve instance)
        {
            // The curve is stored as a generic common object; Read reverses this and checks the
            // type.
            writer.CommonObject(location, instance);
            return true;
        }

        public override bool Read(IReader reader, Name location, out Curve instance)
        {
            if (reader.HasItem(location))
            {
                var sub = reader.CommonObject(location);
                // A stored object that is not a curve yields a null instance and a false return.
                instance = sub as Curve;
                return instance != null;
            }
            else
            {
                instance = null;
                return false;
            }
        }

        public override bool Test(Curve instance, out string invalidReason)
        {
            // The validity log text doubles as the reason reported when the curve is invalid.
            if (instance.IsValidWithLog(out string log))
            {
                invalidReason = null;
                return true;
            }
            else
            {
                invalidReason = log;
                return false;
            }
        }

        public override string DescribePrimary(Pear<Curve> pear)
        {
            // Clauses come out in the order planar (only if planar), then closed or open, then the
            // length; e.g. a unit circle gives planar, closed and a length near 6.283.
            var formatter = new SentenceFormatter();
            if (pear.Item.IsPlanar())
                formatter.AddClause("planar");
            formatter.AddClause(pear.Item.IsClosed ? "closed" : "open");

            string length = _formatLow.Format(pear.Item.GetLength());
            formatter.AddClause($"curve l:{length}");

            return formatter.ToString();
        }

        public override string DescribeSecondary(Pear<Curve> pear)
        {
            // A referenced curve is reported as referenced even when it is also invalid.
            if (pear.Meta.HasReferenceId())
                return "referenced";
            if (!pear.Item.IsValid)
                return "invalid";
            return null;
        }

        public override bool Length(Curve instance, out double length)
        {
            length = instance.GetLength();
            return true;
        }

        public override bool Area(Curve instance, out double area)
        {
            if (instance.IsPlanar())
            {
                // An open planar curve whose ends can be joined within 1e-06 is closed on a copy,
                // so the caller's instance is not modified; open curves that cannot be closed fall
                // through to the false return.
                if (!instance.IsClosed && instance.IsClosable(1e-06))
                {
                    instance = instance.DuplicateCurve();
                    instance.MakeClosed(1e-06);
                }

                if (instance.IsClosed)
                {
                    // AreaMassProperties.Compute can return null, in which case no area is
                    // reported.
                    var amp = AreaMassProperties.Compute(instance);
                    if (amp != null)
                    {
                        area = amp.Area;
                        return true;
                    }
                }
            }

            area = default(double);
            return false;
        }

        public override bool Volume(Curve instance, out double volume)
        {
            // Curves have no volume; zero is reported as a successful measurement rather than a
            // failure.
            volume = 0.0;
            return true;
        }

        public override BoundingBox BoundingBox(Curve instance)
        {
            // The true argument asks for the accurate box rather than the faster, looser estimate.
            return instance.GetBoundingBox(true);
        }

        public override BoundingBox TransformBox(Curve instance, Transform transformation)
        {
            // The box is computed for the transformed curve without transforming the curve itself.
            return instance.GetBoundingBox(transformation);
        }

        public override object Transform(Curve instance, Transform matrix)
        {
            // Transforming happens on a duplicate because Curve.Transform mutates in place.
            instance = instance.DuplicateCurve();
            instance.Transform(matrix);
            return instance;
        }

        public override object Deform(Curve instance, SpaceMorph morph)
        {
            var curve = instance.DuplicateCurve();
            var good = morph.Morph(curve);

            // A failed morph yields null instead of a partially deformed curve.
            return good ? curve : null;
        }

        public override IEnumerable<GeometryBase> ToGeometry(Pear<Curve> pear)
        {
            // Invalid curves produce no geometry at all, so callers see an empty sequence.
            if (pear.Item.IsValid)
            {
                yield return pear.Item;
            }
        }

        public override void Draw(Pear<Curve> pear, PreviewBag bag) => bag.AddCurve(pear);
    }
}
