/*
 * Gives the type system Vector3d: comparison, text, formatting and parsing, validity labels,
 * measures, preview, baking and transformation. A vector is drawn as a line only when its metadata
 * carries an anchor point, and baking adds an end arrowhead so it shows as an arrow. Parsing
 * reuses the point parser and converts the point it finds into a vector.
 */
using System;
using System.Collections.Generic;
using Eto.Forms;
using Grasshopper.Data;
using Grasshopper.Data.Meta;
using Grasshopper.Display;
using Grasshopper.Extensions;
using Grasshopper.Types.Assistant;
using GrasshopperIO;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;


namespace Grasshopper.Types.Assistants
{
    public class VectorTypeAssistant : TypeAssistant<Vector3d>
    {
        public VectorTypeAssistant() : base("Vector") { }
        public override bool Same(Vector3d a, Vector3d b) => a.Equals(b);
        public override int Sort(Vector3d a, Vector3d b) => a.CompareTo(b);
        public override Prose.Text Text(Vector3d instance) => Prose.Text.Create($"vector:", instance);
        public override Vector3d Copy(Vector3d instance) => instance;
        public override void Draw(Pear<Vector3d> pear, Preview.PreviewBag bag) => bag.AddVector(pear);
        public override bool Write(IWriter writer, in Name location, Vector3d instance)
        {
            writer.Vector3d(location, instance);
            return true;
        }
        public override bool Read(IReader reader, in Name location, out Vector3d instance)
        {
            if (reader.HasItem(location))
            {
                instance = reader.Vector3d(location);
                return true;
            }

            instance = default;
            return false;
        }
        public override bool Test(Vector3d instance, out string invalidReason)
        {
            if (instance.IsValid)
            {
                invalidReason = default;
                return true;
            }
            invalidReason = string.Empty;
            return false;
        }
        public override string DescribePrimary(Pear<Vector3d> pear) => Format(pear.Item);
        /// <summary>
        /// Labels in priority order: invalid, referenced, anchored, zero, unit; only the first that
        /// applies is returned, and null means no label.
        /// </summary>
        public override string DescribeSecondary(Pear<Vector3d> pear)
        {
            if (!pear.Item.IsValid)
            {
                return "invalid";
            }

            if (pear.Meta.HasReferenceId())
            {
                return "referenced";
            }
            
            if (pear.Meta.HasVectorAnchor())
            {
                return "anchored";
            }

            if (Math.Abs(pear.Item.Length) < 1e-32)
            {
                return "zero";
            }

            if (Math.Abs(pear.Item.Length - 1.0) < 1e-32)
            {
                return "unit";
            }

            return null;
        }
        /// <summary>
        /// Three components in the mid format joined by ", ", which is the text displayed as the
        /// primary description and the subscript.
        /// </summary>
        public override string Format(Vector3d instance)
        {
            string x = _formatMid.Format(instance.X);
            string y = _formatMid.Format(instance.Y);
            string z = _formatMid.Format(instance.Z);
            return x + ", " + y + ", " + z;
        }
        public override bool Parse(string text, out Vector3d instance, out ParseFailure failure)
        {
            // The failure from point parsing is passed through unchanged; on success the
            // coordinates become the vector's components.
            if (Point3TypeAssistant.TryParse(text, out Point3d point, out failure))
            {
                instance = new Vector3d(point.X, point.Y, point.Z);
                return true;
            }

            instance = default;
            return false;
        }
        public override IDisplayProxy Show(Pear<Vector3d> pear)
        {
            return new DefaultDescriptionDisplayProxy<Vector3d>(pear, this.DescribeLazyBoth(pear))
            {
                Subscript = pear.IsEmpty ? null : Format(pear.Item),
            };
        }
        public override bool Length(Vector3d instance, out double length)
        {
            length = instance.Length;
            return true;
        }
        public override bool Area(Vector3d instance, out double area)
        {
            // Reports the squared length; a vector of length 3 gives 9.
            area = Math.Pow(instance.Length, 2.0);
            return true;
        }
        /// <summary>
        /// Yields a line only for a valid vector whose metadata has a display anchor; every other
        /// case yields nothing.
        /// </summary>
        public override IEnumerable<GeometryBase> ToGeometry(Pear<Vector3d> pear)
        {
            if (pear.Meta is null || pear.Meta.IsEmpty)
            {
                yield break;
            }

            if (!pear.Item.IsValid)
            {
                yield break;
            }

            if (pear.Meta.IsNullOrEmpty())
            {
                yield break;
            }

            if (!pear.Meta.Get(Data.Meta.StandardNames.Display.Anchor, out Point3d anchor))
            {
                yield break;
            }

            // The line starts at the anchor and spans the vector, so it ends at anchor plus
            // vector.
            yield return new LineCurve(new Line(anchor, pear.Item));
        }
        public override ObjectAttributes ModifyBakeAttributes(Pear<Vector3d> pear, RhinoDoc document, ObjectAttributes initial)
        {
            // The incoming attributes are duplicated so the caller's object stays unchanged.
            ObjectAttributes attributes = initial.Duplicate();
            attributes.ObjectDecoration |= ObjectDecoration.EndArrowhead;
            return attributes;
        }
        public override object Transform(Vector3d instance, Transform matrix)
        {
            // Vector3d is a struct passed by value, so transforming it here changes only the local
            // copy that is returned.
            instance.Transform(matrix);
            return instance;
        }
    }
}
