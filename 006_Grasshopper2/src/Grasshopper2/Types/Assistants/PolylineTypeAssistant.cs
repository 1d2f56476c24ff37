/*
 * Provides the type-level services for Polyline values: equality and ordering, text and
 * descriptions, storage as a plain point array, validation, transformation, document output,
 * interactive picking and measurement. Transform duplicates before editing, so the caller's
 * vertices are not changed. Deform works on a NURBS conversion, so a morphed polyline comes back
 * as a NurbsCurve. Area projects the vertices onto a fitted plane and sums signed edge strips
 * there.
 */
using System;
using System.Collections.Generic;
using GrasshopperIO;
using Rhino.Collections;
using Rhino.Geometry;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Display;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters.Pickers;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Types.Assistants
{
    public sealed class PolylineTypeAssistant : TypeAssistant<Polyline>
    {
        public override IIcon Icon { get; } = StandardIcons.Parameters.Polyline;

        public PolylineTypeAssistant() : base("polyline")
        {
        }

        /// <summary>
        /// Vertices are compared with exact coordinate equality, with no tolerance, so nearly
        /// identical polylines are not the same.
        /// </summary>
        public override bool Same(Polyline a, Polyline b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            if (a is null || b is null)
            {
                return false;
            }

            if (a.Count != b.Count)
            {
                return false;
            }

            for (int i = 0; i < a.Count; i++)
            {
                if (!a[i].Equals(b[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Nulls sort first; otherwise polylines are ordered by total length alone, so different
        /// shapes of equal length compare as 0.
        /// </summary>
        public override int Sort(Polyline a, Polyline b)
        {
            if (ReferenceEquals(a, b))
            {
                return 0;
            }

            if (a is null)
            {
                return -1;
            }

            if (b is null)
            {
                return 1;
            }

            return a.Length.CompareTo(b.Length);
        }

        public override Prose.Text Text(Polyline instance)
        {
            // The reported count is Count - 1, the number of segments.
            return Prose.Text.Create("curve length:", instance.Length, " start:", instance[0], " end:", instance[instance.Count - 1],
                " n:", instance.Count - 1);
        }

        public override Polyline Copy(Polyline instance)
        {
            return instance.Duplicate();
        }
        #region i/o

        /// <summary>
        /// Only the vertices are written; closedness is carried implicitly by the last point
        /// repeating the first.
        /// </summary>
        public override bool Write(IWriter writer, Name location, Polyline instance)
        {
            writer.Point3dArray(location, instance.ToArray());
            return true;
        }

        /// <summary>
        /// A missing item yields a null polyline and false.
        /// </summary>
        public override bool Read(IReader reader, Name location, out Polyline instance)
        {
            if (reader.HasItem(location))
            {
                instance = new Polyline(reader.Point3dArray(location));
                return true;
            }

            instance = null;
            return false;
        }
        #endregion

        #region validity and description

        /// <summary>
        /// Validity.Describe appends one entry per problem it finds, so an empty sentence means
        /// valid.
        /// </summary>
        public override bool Test(Polyline instance, out string invalidReason)
        {
            var sentence = new Sentence();
            Validity.Describe(sentence, instance);
            invalidReason = (string)sentence;
            return sentence.Count == 0;
        }

        /// <summary>
        /// A closed polyline repeats its first vertex at the end, so that copy is not counted, e.g.
        /// a closed square of 5 points reads "4 vertices".
        /// </summary>
        public override string DescribePrimary(Pear<Polyline> pear)
        {
            int n = pear.Item.Count;
            if (pear.Item.IsClosed)
            {
                n--;
            }

            switch (n)
            {
                case 0:
                    return "no vertices";
                case 1:
                    return "1 vertex";
                default:
                    return n + " vertices";
            }
        }

        /// <summary>
        /// Checks run in priority order: a reference id wins over invalidity, and invalidity over
        /// closed or open.
        /// </summary>
        public override string DescribeSecondary(Pear<Polyline> pear)
        {
            if (pear.Meta.HasReferenceId())
            {
                return "referenced";
            }

            if (!pear.Item.IsValid)
            {
                return "invalid";
            }

            if (pear.Item.IsClosed)
            {
                return "closed";
            }

            return "open";
        }
        #endregion

        #region transform

        public override object Transform(Polyline instance, Transform matrix)
        {
            instance = instance.Duplicate();
            instance.Transform(matrix);
            return instance;
        }

        /// <summary>
        /// The morph runs on a NURBS copy because a space morph can bend straight segments. The
        /// result is a NurbsCurve, or null if the morph fails.
        /// </summary>
        public override object Deform(Polyline instance, SpaceMorph morph)
        {
            NurbsCurve geometry = instance.ToNurbsCurve();
            if (morph.Morph(geometry))
            {
                return geometry;
            }

            return null;
        }
        #endregion

        #region document

        /// <summary>
        /// Invalid polylines yield nothing, so they produce no document geometry.
        /// </summary>
        public override IEnumerable<GeometryBase> ToGeometry(Pear<Polyline> pear)
        {
            if (pear.Item.IsValid)
            {
                yield return new PolylineCurve(pear.Item);
            }
        }

        public override void Draw(Pear<Polyline> pear, DisplayBag bag)
        {
            bag.AddCurve(pear);
        }

        public override bool Pick(Pear<Polyline> existing, out Pear<Polyline> pear)
        {
            if (StandardPickers.GetPolyline(out Polyline polyline, "Start of polyline", "Second point of polyline",
                    "Third point of polyline", "Fourth point of polyline") == Rhino.Commands.Result.Success)
            {
                pear = Pear<Polyline>.Create(polyline);
                return true;
            }

            pear = null;
            return false;
        }
        #endregion

        #region measure

        public override bool Length(Polyline instance, out double length)
        {
            length = instance.Length;
            return true;
        }

        /// <summary>
        /// Each edge adds the strip (x1 - x0) * average y in fitted-plane coordinates, and the
        /// modulo edge from the last vertex to the first closes an open polyline. For a closed one
        /// that edge joins two equal points and adds 0. Example: the square
        /// (0,0),(1,0),(1,1),(0,1),(0,0) sums to -1, and the absolute value gives area 1. A
        /// captures plane, so it must run only after FitPlaneToPoints has set it.
        /// </summary>
        public override bool Area(Polyline instance, out double area)
        {
            Plane plane;
            Point3d[] vs = instance.ToArray();

            double A(int κ)
            {
                int λ = ( κ + 1 ) % vs.Length;
                plane.ClosestParameter(vs[κ], out double x0, out double y0);
                plane.ClosestParameter(vs[λ], out double x1, out double y1);

                double dx = x1 - x0;
                double cy = 0.5 * y0 + 0.5 * y1;
                double dA = dx * cy;
                return dA;
            }

            // Only an outright fit failure is rejected; an inaccurate fit still yields an area.
            if (Plane.FitPlaneToPoints(instance, out plane) == PlaneFitResult.Failure)
            {
                area = double.NaN;
                return false;
            }
            else
            {
                area = 0;
                for (int i = 0; i < vs.Length; i++)
                {
                    area += A(i);
                }

                area = Math.Abs(area);
                return true;
            }
        }

        /// <summary>
        /// A polyline encloses no volume, so this reports zero as a success.
        /// </summary>
        public override bool Volume(Polyline instance, out double volume)
        {
            volume = 0;
            return true;
        }

        public override BoundingBox BoundingBox(Polyline instance)
        {
            return instance.BoundingBox;
        }

        /// <summary>
        /// The box is built from the transformed vertices, which is tighter than transforming the
        /// original box, e.g. under rotation.
        /// </summary>
        public override BoundingBox TransformBox(Polyline instance, Transform transformation)
        {
            return new BoundingBox(transformation.TransformList(instance));
        }

        public override bool ClosestPoint(Polyline instance, Point3d locus, out Point3d site)
        {
            site = instance.ClosestPoint(locus);
            return site.IsValid;
        }

        public override bool FurthestPoint(Polyline instance, Point3d locus, out Point3d site)
        {
            site = FurthestOf(locus, instance);
            return site.IsValid;
        }
        #endregion
    }
}
