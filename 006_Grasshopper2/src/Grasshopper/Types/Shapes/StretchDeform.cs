/*
 * Stretches geometry along a line so that the axis length becomes a target length. The axis and
 * target length are set once, in the constructor or when read from an archive, and are written
 * under the same "Axis" and "Length" keys. CreateMorph hands the axis end points and the target
 * length to RhinoCommon's StretchSpaceMorph.
 */
using Grasshopper.Extensions;
using Grasshopper.Types.Numeric;
using GrasshopperIO;
using Rhino.Geometry;
using Rhino.Geometry.Morphs;

namespace Grasshopper.Types.Shapes
{
    [IoId(ident: "00000000-7a85-4487-a6cb-66e06de1c107")]
    public sealed class StretchDeform : Deform
    {
        #region constructors

        public StretchDeform(Line axis, double length)
        {
            Axis = axis;
            Length = length;
        }

        /// <summary>
        /// Reads the keys that Store writes, so their names must stay in step.
        /// </summary>
        public StretchDeform(IReader reader)
        {
            Axis = reader.Line(name: "Axis");
            Length = reader.Number64(name: "Length");
        }

        #endregion
        #region methods

        public override void Store(IWriter writer)
        {
            writer.Line(name: "Axis", Axis);
            writer.Number64(name: "Length", Length);
        }

        public override string ToString()
        {
            return "Stretch";
        }

        public override string ToStringDetails()
        {
            // Shows the current axis length, then the target: an axis 5 units long stretched to 8
            // reads as 5, then " to ", then 8.
            var first = NumberFormat.Honest.Format(Axis.Length);
            var second = NumberFormat.Honest.Format(Length);
            return first + " to " + second;
        }

        public override bool IsValid(out string reasonWhyNot)
        {
            if (Axis.IsValid is false)
            {
                reasonWhyNot = "Axis is invalid.";
                return false;
            }

            // The 1e-16 floor rejects zero and negative lengths as well as NaN and infinity.
            if (double.IsNaN(Length) || double.IsInfinity(Length) || Length <= 1e-16)
            {
                reasonWhyNot = "Target length is invalid.";
                return false;
            }

            reasonWhyNot = null;
            return true;
        }

        #endregion
        #region properties

        public Line Axis { get; }

        public double Length { get; }

        #endregion
        #region IO

        public override SpaceMorph CreateMorph()
        {
            // A new morph is built on each call from the stored axis end points and length.
            return new StretchSpaceMorph(
                Axis.From, 
                Axis.To, 
                Length);
        }

        #endregion
    }
}
