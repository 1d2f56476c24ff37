/*
 * Describes 3D vectors to the rest of the program: equality and ordering, text formatting and
 * parsing, reading and writing, validity checks, measurements, transformation, drawing, and the
 * line geometry and arrowhead attributes used when baking. Show builds on Format's comma-separated
 * layout to attach full-precision details under each coordinate. ToGeometry only produces a line
 * when the metadata carries an anchor point.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Display;
using Grasshopper2.Extensions;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino;

namespace Grasshopper2.Types.Assistants
{
    public class VectorTypeAssistant : TypeAssistant<Vector3d>
    {
        public override IIcon Icon { get; } = StandardIcons.Parameters.Vector;

        public VectorTypeAssistant()
            : base("vector")
        {
        }

        // Implement compare methods.
        public override bool Same(Vector3d a, Vector3d b)
        {
            return a.Equals(b);
        }

        public override int Sort(Vector3d a, Vector3d b)
        {
            return a.CompareTo(b);
        }
        public override Prose.Text Text(Vector3d instance)
        {
            return Prose.Text.Create("vector:", instance);
        }

        /// <summary>
        /// Vector3d is a value type, so returning the argument already hands back an independent
        /// copy.
        /// </summary>
        public override Vector3d Copy(Vector3d instance)
        {
            return instance;
        }

        public override void Draw(Pear<Vector3d> pear, DisplayBag bag)
        {
            bag.AddVector(pear);
        }

        // Implement IO methods.
        public override bool Write(GrasshopperIO.IWriter writer, GrasshopperIO.Name location, Vector3d instance)
        {
            writer.Vector3d(location, instance);
            return true;
        }

        /// <summary>
        /// When the location is absent, the output is the default (zero) vector and the method
        /// returns false, so callers can tell "missing" from a stored zero vector.
        /// </summary>
        public override bool Read(GrasshopperIO.IReader reader, GrasshopperIO.Name location, out Vector3d instance)
        {
            if (reader.HasItem(location))
            {
                instance = reader.Vector3d(location);
                return true;
            }
            else
            {
                instance = default;
                return false;
            }
        }

        public override bool Test(Vector3d instance, out string invalidReason)
        {
            var reason = new Sentence();
            // Zero, tiny and non-unit lengths are not checked here, so only an undefined or
            // invalid component can make a vector fail.
            Validity.Describe(reason, instance, false, false, false);
            // The sentence's string form becomes the reason text, and the vector counts as valid
            // only when Describe added no reasons.
            invalidReason = (string)reason;
            return reason.Count == 0;
        }

        public override string DescribePrimary(Pear<Vector3d> pear)
        {
            return pear is null ? "null" : Format(pear.Item);
        }

        /// <summary>
        /// The checks run in a fixed order and the first match wins: a referenced vector reports
        /// "referenced" even if invalid, and an anchored vector is never labelled zero or unit. The
        /// 1e-24 tolerance is effectively exact, so a length of 1.0000001 is not "unit". Null means
        /// there is nothing to add.
        /// </summary>
        public override string DescribeSecondary(Pear<Vector3d> pear)
        {
            if (pear.Meta.HasReferenceId())
            {
                return "referenced";
            }

            if (!pear.Item.IsValid)
            {
                return "invalid";
            }

            if (pear.Meta.HasVectorAnchor())
            {
                return "anchored";
            }

            if (Math.Abs(pear.Item.Length) < 1e-24)
            {
                return "zero";
            }

            if (Math.Abs(pear.Item.Length - 1) < 1e-24)
            {
                return "unit";
            }

            return null;
        }

        public override string Format(Vector3d instance)
        {
            string x = FormatMax.Format(instance.X);
            string y = FormatMax.Format(instance.Y);
            string z = FormatMax.Format(instance.Z);
            return $"{x}, {y}, {z}";
        }

        public override Result<Vector3d> Parse(string constructor, string text, Pear<Vector3d> existing)
        {
            return Interpret.Vector3(Fragments.Create(text, Fragmentation.Default));
        }

        public override IValueDisplay Show(Pear<Vector3d> pear)
        {
            var proxy = new DefaultValueDisplay<Vector3d>(
                pear,
                this.DescribeLazyBoth(pear));

            if (pear is not null)
            {
                string xFragment = FormatMax.Format(pear.Item.X);
                string yFragment = FormatMax.Format(pear.Item.Y);
                string zFragment = FormatMax.Format(pear.Item.Z);

                // Offsets follow Format's "x, y, z" layout, where each separator ", " is two
                // characters: for x "1.5" and y "2", y starts at 3+2=5 and z at 3+1+4=8.
                AddCoordinateDetail(proxy, 0, xFragment, pear.Item.X);
                AddCoordinateDetail(proxy, xFragment.Length + 2, yFragment, pear.Item.Y);
                AddCoordinateDetail(proxy, xFragment.Length + yFragment.Length + 4, zFragment, pear.Item.Z);
            }

            return proxy;
        }

        private static void AddCoordinateDetail(DefaultValueDisplay<Vector3d> proxy, int start, string fragment, double value)
        {
            // "R" gives the round-trip text. A detail is added only when this is longer than the
            // shown fragment, which happens when the formatted coordinate was shortened; equal
            // lengths add nothing.
            string full = value.ToString("R");
            if (full.Length <= fragment.Length)
            {
                return;
            }

            proxy.AddDetail(start, fragment, full);
        }


        // Add any additional capabilities like measurement, length, area, or transform.
        public override bool Length(Vector3d instance, out double length)
        {
            length = instance.Length;
            return true;
        }

        public override bool Area(Vector3d instance, out double area)
        {
            // Reported area is the squared length, for example 9 for a vector of length 3.
            area = Math.Pow(instance.Length, 2);
            return true;
        }

        /// <summary>
        /// A line is produced only for a valid vector whose metadata holds an anchor point. The
        /// line runs from the anchor along the vector: anchor (1,0,0) and vector (0,2,0) give
        /// (1,0,0)–(1,2,0).
        /// </summary>
        public override IEnumerable<GeometryBase> ToGeometry(Pear<Vector3d> pear)
        {

            if (!pear.Item.IsValid)
            {
                yield break;
            }

            if (pear.Meta.IsNullOrEmpty())
            {
                yield break;
            }

            if (!pear.Meta.Get(
                StandardNames.Display.Anchor,
                out Point3d anchor))
            {
                yield break;
            }
            yield return new LineCurve(new Line(anchor, pear.Item));
        }
        public override ObjectAttributes ModifyBakeAttributes(Pear<Vector3d> pear, RhinoDoc document, ObjectAttributes initial)
        {
            // The incoming attributes are duplicated so the caller's object is left unchanged; the
            // end arrowhead is added on top of any existing decoration. The File3dm overload below
            // does the same.
            ObjectAttributes attributes = initial.Duplicate();
            attributes.ObjectDecoration |= ObjectDecoration.EndArrowhead;
            return attributes;
        }

        public override ObjectAttributes ModifyBakeAttributes(Pear<Vector3d> pear, File3dm file, ObjectAttributes initial)
        {
            ObjectAttributes attributes = initial.Duplicate();
            attributes.ObjectDecoration |= ObjectDecoration.EndArrowhead;
            return attributes;
        }

        public override object Transform(
        Vector3d instance,
        Transform matrix)
        {
            // This changes only the local struct copy; the caller's vector is untouched, and the
            // result is returned boxed.
            instance.Transform(matrix);
            return instance;
        }
    }
}
