using System;
using System.Collections.Generic;
using System.Linq;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Display;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Graphs;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Types.Assistants
{
    /// <summary>
    /// Class that assists with <see cref="Types.Shapes.Triangle"/> instances.
    /// </summary>
    public sealed class TriangleTypeAssistant : TypeAssistant<Types.Shapes.Triangle>
    {
        /// <summary>
        /// Gets an <see cref="IIcon"/> which represents this type.
        /// </summary>
        public override IIcon Icon { get; } = StandardIcons.Parameters.Triangle;

        /// <summary>
        /// Initializes a new instance of the <see cref="TriangleTypeAssistant"/> class.
        /// </summary>
        public TriangleTypeAssistant()
          : base("triangle")
        { }
        /// <summary>
        /// Tests whether two instances of <see cref="Types.Shapes.Triangle"/> are equal.
        /// </summary>
        /// <param name="a">First instance to compare.</param>
        /// <param name="b">Second instance to compare.</param>
        /// <returns>True if they are equal, false otherwise.</returns>
        public override bool Same(Types.Shapes.Triangle a, Types.Shapes.Triangle b) => a.A.Equals(b.A) && a.B.Equals(b.B) && a.C.Equals(b.C);

        /// <summary>
        /// Sorts two instances of <see cref="Types.Shapes.Triangle"/>.
        /// </summary>
        /// <param name="a">First instance to compare.</param>
        /// <param name="b">Second instance to compare.</param>
        /// <returns>A negative number if <paramref name="a"/> comes
        /// before <paramref name="b"/>, positive if it comes after
        /// and zero if they are equivalent.</returns>
        public override int Sort(Types.Shapes.Triangle a, Types.Shapes.Triangle b) => a.Area.CompareTo(b.Area);

        /// <summary>
        /// Gets a descriptive piece of text for an instance of <see cref="Types.Shapes.Triangle"/>.
        /// </summary>
        public override Prose.Text Text(Types.Shapes.Triangle instance)
        {
            // A closed triangle is shown with the same start and end point, A, and always 3
            // segments.
            return Prose.Text.Create(
                                     "curve length:", instance.Perimeter,
                                     " start:", instance.A,
                                     " end:", instance.A,
                                     " n:", 3
                                    );
        }

        /// <summary>
        /// Copies a single instance of <see cref="Types.Shapes.Triangle"/> to another.
        /// </summary>
        /// <param name="instance">Instance to copy.</param>
        /// <returns>A deep copy fo the original instance.</returns>
        public override Types.Shapes.Triangle Copy(Types.Shapes.Triangle instance) => instance;

        /// <summary>
        /// Draws an <see cref="Types.Shapes.Triangle" /> instance.
        /// </summary>
        /// <param name="pear">Instance to draw.</param>
        /// <param name="bag">Display to draw the instance on.</param>
        public override void Draw(Pear<Types.Shapes.Triangle> pear, DisplayBag bag)
        {
            bag.AddCurve(pear);
        }

        /// <summary>
        /// Writes an instance of <see cref="Types.Shapes.Triangle"/> to storage.
        /// </summary>
        /// <param name="writer">Writer to use.</param>
        /// <param name="location">Location to write to.</param>
        /// <param name="instance">Instance to write.</param>
        /// <returns>True if writing succeeded, false otherwise.</returns>
        public override bool Write(IWriter writer, Name location, Types.Shapes.Triangle instance)
        {
            writer.Storable(location, instance);
            return true;
        }

        /// <summary>
        /// Reads an instance of <see cref="Types.Shapes.Triangle"/> from storage.
        /// </summary>
        /// <param name="reader">Reader to use.</param>
        /// <param name="location">Location to read from.</param>
        /// <param name="instance">Instance that was read.</param>
        /// <returns>True if reading succeeded, false otherwise.</returns>
        public override bool Read(IReader reader, Name location, out Types.Shapes.Triangle instance)
        {
            instance = reader.Storable<Types.Shapes.Triangle>(location);
            return true;
        }

        /// <summary>
        /// Tests whether an instance is valid.
        /// </summary>
        /// <param name="instance">Instance to test.</param>
        /// <param name="invalidReason">Textual description of the reason why the instance is not valid.</param>
        public override bool Test(Types.Shapes.Triangle instance, out string invalidReason)
        {
            Sentence sentence = new Sentence();
            Validity.Describe(sentence, instance);

            invalidReason = sentence;
            return sentence.Count == 0;
        }

        /// <summary>
        /// Describes the primary type of an instance. This should NEVER be null.
        /// </summary>
        public override string DescribePrimary(Pear<Types.Shapes.Triangle> pear)
        {
            Sentence sentence = new Sentence(", ");
            // A degenerate triangle gets no angle or side label, since those are meaningless
            // without area.
            if (pear.Item.IsDegenerate)
            {
                sentence.Adjective("degenerate");
            }
            else
            {
                // The angle label and the side label come from separate chains, so a triangle can
                // get one of each, for example "right, isosceles".
                if (pear.Item.IsRight)
                    sentence.Adjective("right");
                else if (pear.Item.IsObtuse)
                    sentence.Adjective("obtuse");
                else if (pear.Item.IsAcute)
                    sentence.Adjective("acute");

                if (pear.Item.IsEquilateral)
                    sentence.Adjective("equilateral");
                else if (pear.Item.IsIsosceles)
                    sentence.Adjective("isosceles");
                else if (pear.Item.IsScalene)
                    sentence.Adjective("scalene");
            }

            // The perimeter is always added as the final clause, even for degenerate triangles.
            string edgeLengthString = FormatMid.Format(pear.Item.Perimeter);
            sentence.Clause("triangle l:" + edgeLengthString);

            return sentence.ToString();
        }

        /// <summary>
        /// Describes the secondary type of an instance. This should NEVER be null.
        /// </summary>
        public override string DescribeSecondary(Pear<Types.Shapes.Triangle> pear)
        {
            // Reference status is checked before validity, so a referenced but invalid triangle is
            // still shown as "referenced".
            if (pear.Meta.HasReferenceId())
                return "referenced";
            if (!pear.Item.IsValid)
                return "invalid";

            return null;
        }

        /// <summary>
        /// Computes the limits for a given instance.
        /// </summary>
        /// <param name="instance">Instance to query.</param>
        /// <returns>Bounding box.</returns>
        public override BoundingBox BoundingBox(Types.Shapes.Triangle instance)
        {
            if (!instance.IsValid)
                return Rhino.Geometry.BoundingBox.Unset;

            return instance.BoundingBox;
        }

        /// <summary>
        /// Computes the limits for a given instance that has been transformed.
        /// </summary>
        /// <param name="instance">Instance to query.</param>
        /// <param name="transformation">Transformation to apply.</param>
        /// <returns>Bounding box.</returns>
        public override BoundingBox TransformBox(Types.Shapes.Triangle instance, Transform transformation)
        {
            // All polyline points are transformed before boxing, so the box fits the transformed
            // shape and not a transformed copy of the original box.
            return new BoundingBox(transformation.TransformList(instance.ToPolyline()));
        }

        /// <summary>
        /// Gets the line length of an instance.
        /// </summary>
        /// <param name="instance">Instance to gauge.</param>
        /// <param name="length">Instance length.</param>
        /// <returns>True if their is a meaningful line length,
        /// false otherwise.</returns>
        public override bool Length(Types.Shapes.Triangle instance, out double length)
        {
            length = instance.Perimeter;
            return true;
        }

        /// <summary>
        /// Gets the area of an instance.
        /// </summary>
        /// <param name="instance">Instance to gauge.</param>
        /// <param name="area">Instance area.</param>
        /// <returns>True if their is a meaningful area,
        /// false otherwise.</returns>
        public override bool Area(Types.Shapes.Triangle instance, out double area)
        {
            area = instance.Area;
            return true;
        }

        /// <summary>
        /// Gets the volume of an instance.
        /// </summary>
        /// <param name="instance">Instance to gauge.</param>
        /// <param name="volume">Instance volume.</param>
        /// <returns>True if their is a meaningful volume,
        /// false otherwise.</returns>
        public override bool Volume(Types.Shapes.Triangle instance, out double volume)
        {
            volume = 0.0;
            return true;
        }

        /// <summary>
        /// Extracts the point on an instance that is closest to a specified locus.
        /// </summary>
        /// <param name="instance">Instance to project.</param>
        /// <param name="locus">Point to project from.</param>
        /// <param name="site">Projected point.</param>
        /// <returns>True if a projected point could be found, false otherwise.</returns>
        public override bool ClosestPoint(Grasshopper2.Types.Shapes.Triangle instance, Point3d locus, out Point3d site)
        {
            site = instance.ClosestPointOnBoundary(locus);
            return site.IsValid;
        }

        /// <summary>
        /// Extracts the point on an instance that is furthest to a specified locus.
        /// </summary>
        /// <param name="instance">Instance to project.</param>
        /// <param name="locus">Point to project from.</param>
        /// <param name="site">Projected point.</param>
        /// <returns>True if a projected point could be found, false otherwise.</returns>
        public override bool FurthestPoint(Types.Shapes.Triangle instance, Point3d locus, out Point3d site)
        {
            // NB: We don't want to calculate a position.
            var da = instance.A.DistanceToSquared(locus);
            // Squared distances give the same order as true distances. On a triangle's boundary,
            // the furthest point is always a vertex, so the result is always A, B or C.
            var db = instance.B.DistanceToSquared(locus);
            var dc = instance.C.DistanceToSquared(locus);

            if (da >= db && da >= dc)
            {
                site = instance.A;
                return true;
            }
            if (db >= dc)
            {
                site = instance.B;
                return true;
            }
            site = instance.C;
            return true;
        }

        /// <summary>
        /// Converts an instance to geometry.
        /// </summary>
        /// <param name="pear">Instance to convert.</param>
        /// <returns>Geometry result.</returns>
        public override IEnumerable<GeometryBase> ToGeometry(Pear<Types.Shapes.Triangle> pear)
        {
            // Invalid triangles produce an empty sequence instead of broken geometry.
            if (pear.Item.IsValid)
                yield return new PolylineCurve(pear.Item.ToPolyline());

            yield break;
        }

        /// <summary>
        /// Performs the transformation of an instance.
        /// </summary>
        /// <param name="instance">Instance to morph.</param>
        /// <param name="matrix">Morph matrix.</param>
        /// <returns>Outcome of the action.</returns>
        public override object Transform(Types.Shapes.Triangle instance, Transform matrix)
        {
            return instance.Transform(matrix);
        }

        /// <summary>
        /// Performs the deformation of an instance.
        /// </summary>
        /// <param name="instance">Instance to morph.</param>
        /// <param name="morph">Morph to deform with.</param>
        /// <returns>Outcome of the action.</returns>
        public override object Deform(Types.Shapes.Triangle instance, SpaceMorph morph)
        {
            // The triangle is morphed as a PolylineCurve because a space morph can bend it into a
            // shape that is no longer a triangle.
            var curve = new PolylineCurve(instance.ToPolyline());
            morph.Morph(curve);
            return curve;
        }
    }
}
