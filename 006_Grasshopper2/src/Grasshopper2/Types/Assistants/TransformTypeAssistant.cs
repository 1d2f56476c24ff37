using System;
using System.Drawing;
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
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Types.Assistants
{
    /// <summary>
    /// Class that assists with <see cref="Transform"/> instances.
    /// </summary>
    public class TransformTypeAssistant : TypeAssistant<Transform>
    {
        /// <summary>
        /// Gets an <see cref="IIcon"/> which represents this type.
        /// </summary>
        public override IIcon Icon { get; } = StandardIcons.Parameters.Transform;

        /// <summary>
        /// Initializes a new instance of the <see cref="TransformTypeAssistant"/> class.
        /// </summary>
        public TransformTypeAssistant()
          : base("transformation")
        { }
        /// <summary>
        /// Tests whether two instances of <see cref="Transform"/> are equal.
        /// </summary>
        /// <param name="a">First instance to compare.</param>
        /// <param name="b">Second instance to compare.</param>
        /// <returns>True if they are equal, false otherwise.</returns>
        public override bool Same(Transform a, Transform b) => a.Equals(b);

        /// <summary>
        /// Sorts two instances of <see cref="Transform"/>.
        /// </summary>
        /// <param name="a">First instance to compare.</param>
        /// <param name="b">Second instance to compare.</param>
        /// <returns>A negative number if <paramref name="a"/> comes
        /// before <paramref name="b"/>, positive if it comes after
        /// and zero if they are equivalent.</returns>
        public override int Sort(Transform a, Transform b) => a.CompareTo(b);

        /// <summary>
        /// Gets a descriptive piece of text for an instance of <see cref="Transform"/>.
        /// </summary>
        public override Prose.Text Text(Transform instance)
        {
            // Transforms that encode a quaternion are shown as their four components rather than
            // as a full 4x4 matrix.
            if (instance.IsQuaternion())
            {
                Quaternion q = instance.ToQuaternion();
                return Prose.Text.Create("Quaternion: A=", q.A, " B=", q.B, " C=", q.C, " D=", q.D);
            }

            // Each label and its trailing space are joined into one string, so the arguments
            // alternate between text and a matrix entry, in row-major order from M00 to M33.
            return Prose.Text.Create(
        "transformation: "
        + "00=", instance.M00, " "
        + "01=", instance.M01, " "
        + "02=", instance.M02, " "
        + "03=", instance.M03, " "
        + "10=", instance.M10, " "
        + "11=", instance.M11, " "
        + "12=", instance.M12, " "
        + "13=", instance.M13, " "
        + "20=", instance.M20, " "
        + "21=", instance.M21, " "
        + "22=", instance.M22, " "
        + "23=", instance.M23, " "
        + "30=", instance.M30, " "
        + "31=", instance.M31, " "
        + "32=", instance.M32, " "
        + "33=", instance.M33
      );
        }

        /// <summary>
        /// Copies a single instance of <see cref="Transform"/> to another.
        /// </summary>
        /// <param name="instance">Instance to copy.</param>
        /// <returns>A deep copy fo the original instance.</returns>
        public override Transform Copy(Transform instance) => instance;

        /// <summary>
        /// Attempts to link an existing instance of <see cref="Transform" /> to the
        /// specified Rhino document.
        /// </summary>
        /// <param name="existing">Instance to link.</param>
        /// <param name="relinked">Linked instance.</param>
        /// <param name="document">Target Rhino document.</param>
        /// <returns>True if <paramref name="existing" /> could be linked,
        /// false if it failed.</returns>
        public override LinkResult Link(Pear<Transform> existing, out IPear relinked,
          RhinoDoc document)
        {
            // Transforms have no document reference, so linking always fails and hands back the
            // input unchanged.
            relinked = existing;
            return LinkResult.Failed;
        }
        /// <summary>
        /// Writes an instance of <see cref="Transform"/> to storage.
        /// </summary>
        /// <param name="writer">Writer to use.</param>
        /// <param name="location">Location to write to.</param>
        /// <param name="instance">Instance to write.</param>
        /// <returns>True if writing succeeded, false otherwise.</returns>
        public override bool Write(IWriter writer, Name location, Transform instance)
        {
            writer.Transform(location, instance);
            return true;
        }

        /// <summary>
        /// Reads an instance of <see cref="Transform"/> from storage.
        /// </summary>
        /// <param name="reader">Reader to use.</param>
        /// <param name="location">Location to read from.</param>
        /// <param name="instance">Instance that was read.</param>
        /// <returns>True if reading succeeded, false otherwise.</returns>
        public override bool Read(IReader reader, Name location, out Transform instance)
        {
            // A missing item yields a default Transform and false, so callers must check the
            // return value before using the instance.
            if (reader.HasItem(location))
            {
                instance = reader.Transform(location);
                return true;
            }

            instance = new Transform();
            return false;
        }

        /// <summary>
        /// Tests whether an instance is valid.
        /// </summary>
        /// <param name="instance">Instance to test.</param>
        /// <param name="invalidReason">Textual description of the reason why the instance is not valid.</param>
        public override bool Test(Transform instance, out string invalidReason)
        {
            // The instance is valid only when Validity adds no phrases to the sentence; the joined
            // phrases become the reason text.
            Sentence sentence = new Sentence();
            Validity.Describe(sentence, instance);

            invalidReason = sentence;
            return sentence.Count == 0;
        }

        /// <summary>
        /// Describes the primary type of an instance. This should NEVER be null.
        /// </summary>
        public override string DescribePrimary(Pear<Transform> pear)
        {
            Sentence sentence = new Sentence(", ");
            // Quaternion-encoded transforms are described by their quaternion class, checked in
            // order: invalid, identity, zero, scalar, then vector.
            if (pear.Item.IsQuaternion())
            {
                var q = pear.Item.ToQuaternion();
                if (!q.IsValid)
                    sentence.Adjective("invalid");
                else if (q == Rhino.Geometry.Quaternion.Identity)
                    sentence.Adjective("identity");
                else if (q.IsZero)
                    sentence.Adjective("zero");
                else if (q.IsScalar && q.A != 0)
                    sentence.Adjective("scalar");
                else if (q.IsValid)
                    sentence.Adjective("vector");
                else
                    sentence.Adjective("general");

                sentence.Clause("quaternion");
            }
            else
            {
                var t = pear.Item;
                if (!t.IsValid)
                    sentence.Adjective("invalid");
                else if (t.IsIdentity)
                    sentence.Adjective("identity");
                else if (t.IsZero)
                    sentence.Adjective("zero");
                else
                {
                    // The order matters: translation and rotation are tested before the broader
                    // similarity, linear and affine classes, so each transform gets its most
                    // specific label.
                    if (t.IsTranslation(out _))
                        sentence.Adjective("translation");
                    else if (t.IsRotation(out _, out Angle angle))
                        sentence.Adjective($"rotation ({angle.Degrees:0.#}°)");
                    else if (t.IsRotation)
                        sentence.Adjective("rotation");
                    else if (t.SimilarityType == TransformSimilarityType.OrientationPreserving)
                        sentence.Adjective("rigid");
                    else if (t.SimilarityType == TransformSimilarityType.OrientationReversing)
                        sentence.Adjective("reflection");
                    else if (t.IsLinear)
                        sentence.Adjective("linear");
                    else if (t.IsAffine)
                        sentence.Adjective("affine");
                    else
                        sentence.Adjective("general");
                }

                sentence.Clause("transformation");
            }

            return sentence.ToString();
        }

        /// <summary>
        /// Gets the line length of an instance.
        /// </summary>
        /// <param name="instance">Instance to gauge.</param>
        /// <param name="length">Instance length.</param>
        /// <returns>True if their is a meaningful line length,
        /// false otherwise.</returns>
        public override bool Length(Transform instance, out double length)
        {
            // For a quaternion, the reported length is the quaternion's norm rather than a measure
            // of the matrix.
            if (instance.IsQuaternion())
            {
                var q = instance.ToQuaternion();
                if (!q.IsValid)
                    length = double.NaN;
                else
                    length = q.Length;
                return true;
            }

            // An invalid matrix still returns true, with NaN as the length.
            if (!instance.IsValid)
                length = double.NaN;
            else
            {
                // Check the 3 basis vectors
                var basisX = Vector3d.XAxis;
                basisX.Transform(instance);
                var basisY = Vector3d.YAxis;
                basisY.Transform(instance);
                var basisZ = Vector3d.ZAxis;
                basisZ.Transform(instance);

                // The average stretch of the three unit axes. For example, a uniform scale by 2
                // gives (2 + 2 + 2) / 3 = 2, and scaling only X by 4 gives (4 + 1 + 1) / 3 = 2.
                length = (basisX.Length + basisY.Length + basisZ.Length) / 3;
            }
            return true;
        }

        /// <summary>
        /// Gets the area of an instance.
        /// </summary>
        /// <param name="instance">Instance to gauge.</param>
        /// <param name="area">Instance area.</param>
        /// <returns>True if their is a meaningful area,
        /// false otherwise.</returns>
        public override bool Area(Transform instance, out double area)
        {
            // Quaternion-encoded values are turned into a matrix first, so the area is always
            // measured on a real transform.
            instance = instance.ToTransform();
            if (!instance.IsValid)
                area = double.NaN;
            else
            {
                // The unit square on the XY plane is mapped and split into two triangles, so the
                // result is the area the transform gives to one unit of XY area. A uniform scale
                // by 2 gives 4.
                var a = new Point3d(0, 0, 0);
                a.Transform(instance);
                var b = new Point3d(1, 0, 0);
                b.Transform(instance);
                var c = new Point3d(1, 1, 0);
                c.Transform(instance);
                var d = new Point3d(0, 1, 0);
                d.Transform(instance);

                // Summing two triangles is exact for affine maps, which keep the image of the
                // square planar.
                var au = new Triangle3d(a, b, c).Area;
                var ad = new Triangle3d(a, c, d).Area;
                area = au + ad;
            }

            return true;
        }

        /// <summary>
        /// Gets the volume of an instance.
        /// </summary>
        /// <param name="instance">Instance to gauge.</param>
        /// <param name="volume">Instance volume.</param>
        /// <returns>True if their is a meaningful volume,
        /// false otherwise.</returns>
        public override bool Volume(Transform instance, out double volume)
        {
            // As with Area, a quaternion encoding is converted before the matrix is used.
            instance = instance.ToTransform();
            if (!instance.IsValid)
                volume = double.NaN;
            else
            {
                // A one-face-per-side unit cube is mapped, so the volume is the transform's volume
                // factor. A uniform scale by 2 gives 8.
                var box = Mesh.CreateFromBox(new BoundingBox(0, 0, 0, 1, 1, 1), 1, 1, 1);
                box.Transform(instance);
                var vmp = VolumeMassProperties.Compute(box);

                volume = vmp.Volume;
            }

            return true;
        }

        /// <summary>
        /// Performs the transformation of an instance.
        /// </summary>
        /// <param name="instance">Transformation to morph.</param>
        /// <param name="matrix">Morph matrix.</param>
        /// <returns>Outcome of the action.</returns>
        public override object Transform(Transform instance, Transform matrix)
        {
            bool iq = instance.IsQuaternion();
            bool sq = matrix.IsQuaternion();

            // Two quaternions are combined as a quaternion product, so the result stays a
            // Quaternion rather than a Transform.
            if (iq && sq)
            {
                var i = instance.ToQuaternion();
                var s = matrix.ToQuaternion();
                return Quaternion.Product(i, s);
            }
            else
            {
                // If only one side is a quaternion, both are turned into matrices so they can be
                // multiplied.
                if (iq)
                    instance = instance.ToTransform();

                if (sq)
                    matrix = matrix.ToTransform();

                // The matrix is on the left, so it is applied after the existing instance.
                return matrix * instance;
            }
        }
    }
}
