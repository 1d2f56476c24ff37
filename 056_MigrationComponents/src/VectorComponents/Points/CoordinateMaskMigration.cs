/*
 * Migration aide that turns a Grasshopper 1 coordinate mask, given as text, into a coordinate
 * pattern. A whole number is looked up in a fixed table of axis orders, and any other text passes
 * through unchanged.
 */
using Grasshopper2.Components;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Parameters;
using GrasshopperIO;
using System.Numerics;

namespace VectorComponents.Points
{
    [IoId("00000000-094f-4910-af81-ea425887734b"), Author("ObleDor")]
    public sealed class CoordinateMaskMigration : MigrationAideComponent
    {
        /// <summary>
        /// Indexed directly by mask value, so 2 gives "XY" and 15 gives "ZYX".
        /// </summary>
        static readonly string[] _patterns =
        {
            string.Empty,
            "X",
            "XY",
            "XZ",
            "XYZ",
            "XZY",
            "Y",
            "YX",
            "YZ",
            "YXZ",
            "YZX",
            "Z",
            "ZX",
            "ZY",
            "ZXY",
            "ZYX"
        };

        public CoordinateMaskMigration() : base(
          "Coordinate Mask",
          "Convert a Grasshopper 1 coordinate mask into a coordinate pattern.",
          "Vector",
          "Point")
        { }

        public CoordinateMaskMigration(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddText(
              "Mask",
              "M",
              "Grasshopper 1 coordinate mask, as text or as an enum value.",
              Access.Item);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddText("Pattern", "Pt", "Coordinate pattern.", Access.Item);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out string mask);
            access.SetItem(0, PatternFromText(mask));
        }

        internal static string PatternFromMask(int mask)
        {
            // Zero and anything outside 1 to 15 give null, which PatternFromText turns back into
            // the caller's own text.
            if (mask is <= 0 or >= 16)
            {
                return null;
            }

            return _patterns[mask];
        }

        internal static string PatternFromText(string mask)
        {
            if (mask is null)
            {
                return null;
            }

            // Invariant culture makes "4.0" parse the same under every locale, and both "4.0" and
            // "4" give "XYZ". "4.5" fails the whole-number test and "XY" fails to parse, so both
            // return unchanged. The range test keeps the int cast from overflowing, so "1e10" also
            // returns as given.
            if (double.TryParse(
              mask,
              System.Globalization.NumberStyles.Float,
              System.Globalization.CultureInfo.InvariantCulture,
              out double value)
              && value == System.Math.Truncate(value)
              && value is >= int.MinValue and <= int.MaxValue)
            {
                return PatternFromMask((int) value) ?? mask;
            }

            return mask;
        }
    }
}
