/*
 * Compares two generic values and reports whether the first is greater, and whether it is greater
 * or equal. Process reads both items and hands them to the public static Compare. Compare tries
 * numeric pairs of int, double and BigInteger first, then angle and colour pairs, then a type
 * assistant for same-type values, and finally a text comparison for values of differing types.
 * When none of these applies, Compare returns an error message, and Process turns it into a
 * component error instead of writing outputs.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using System.Numerics;

namespace MathsComponents.Operators
{
    /// <summary>
    /// Compares the magnitude of two values. 
    /// Equal values are considered neither greater nor lesser.
    /// </summary>
    [IoId("00000000-a7fe-4edf-b07f-c55602ce3c88")]
    [Author("ObleDor")]
    public sealed class GreaterThan : Component
    {
        public GreaterThan() : base(new Nomen("Greater Than", "Compare the magnitude of two values.", "Maths", "Operator", 60, Rank.Normal, "comp1"))
        { }

        public GreaterThan(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("Value A", "A", "First value to compare.");
            inputs.AddGeneric("Value B", "B", "Second value to compare.");
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddBoolean("Greater Than", "<", "True if A is greater than B.");
            outputs.AddBoolean("Greater Than Or Equal", "<=", "True if A is greater than or equal to B.");
        }

        protected override IIcon IconInternal => AbstractIcon.FromResource("GreaterThan", typeof(Maths));

        protected override void Process(IDataAccess access)
        {
            access.GetIPear(0, out IPear? a);
            access.GetIPear(1, out IPear? b);

            // If either input is missing, both outputs stay unset for this iteration and no
            // message is added.
            if (a is null || b is null) { return; }

            (bool gt, bool eq) = Compare(a, b, out string? error);
            // Compare signals failure only through a non-blank error string; the default tuple it
            // returns in that case is meaningless, so nothing is written.
            if (!string.IsNullOrWhiteSpace(error))
            {
                access.AddError("Invalid Inputs", error!);
                return;
            }
            access.SetItem(0, gt);
            // Greater-or-equal is derived rather than compared again; for A=3 and B=3, Compare
            // gives (false, true), so this output is true.
            access.SetItem(1, gt || eq);
        }

        /// <summary>
        /// Returns a pair rather than a single sign so that callers can build both strict and
        /// non-strict results; error is null on success and holds a message otherwise.
        /// </summary>
        public static (bool gt, bool eq) Compare(IPear a, IPear b, out string error)
        {
            error = null!;

            // Numeric pairs are matched first, in every combination of int, BigInteger and double.
            // If A is numeric but B is none of these, execution falls through to the type-based
            // checks below.
            if (a.Item is int ina)
            {
                if (b.Item is int inb) { return (ina > inb, ina == inb); }
                // The int is widened to double, so comparing 2 with 2.0 gives (false, true).
                if (b.Item is double db) { return (ina > db, ina == db); }
                if (b.Item is BigInteger bb) { return ((BigInteger)ina > bb, (BigInteger)ina == bb); }
            }
            else if (a.Item is BigInteger bia)
            {
                if (b.Item is int inb) { return (bia > inb, bia == inb); }
                // A BigInteger compared with a double is converted to double, so very large
                // integers can lose precision before the comparison.
                if (b.Item is double db) { return ((double)bia > db, (double)bia == db); }
                if (b.Item is BigInteger bb) { return (bia > bb, bia == bb); }
            }
            else if (a.Item is double da)
            {
                if (b.Item is int inb) { return (da > inb, da == inb); }
                if (b.Item is double db) { return (da > db, da == db); }
                if (b.Item is BigInteger bb) { return (da > (double)bb, da == (double)bb); }
            }
            else if (a.Item is Angle anga
                && b.Item is Angle angb)
            {
                return Compare(anga, angb);
            }
            else if (a.Item is Colour ca
                && b.Item is Colour cb)
            {
                return Compare(ca, cb);
            }

            // Same-type values defer to the registered type assistant: a positive Sort result
            // means A orders after B, and Same decides equality separately. Same-type values with
            // no assistant fall through to the error.
            if (a.Type == b.Type)
            {
                ITypeAssistant? asst = TypeAssistantServer.FindByType(a.Type!);
                if (asst is not null)
                {
                    int cmp = asst.Sort(a.Item!, b.Item!);
                    bool eq = asst.Same(a.Item!, b.Item!);
                    return (cmp > 0, eq);
                }
            }
            else
            {
                ITypeAssistant? assta = TypeAssistantServer.FindByType(a.Type!);
                ITypeAssistant? asstb = TypeAssistantServer.FindByType(b.Type!);
                if (assta is not null && asstb is not null)
                {
                    var txta = assta.Text(a.Item!);
                    var txtb = asstb.Text(b.Item!);
                    // Values of differing types that both have assistants are compared by their
                    // text forms; equality is always reported as false here, so greater-or-equal
                    // matches greater-than.
                    return (txta.CompareTo(txtb) > 0, false);
                }
            }

            error = $"The greater-than operation is undefined for types {Naming.Format(a.Type)} > {Naming.Format(b.Type)}.";
            return default;
        }

        private static (bool gt, bool eq) Compare(Angle a, Angle b)
        {
            // Angles of the same kind are compared in their own unit, which avoids rounding from a
            // conversion; spread shares the degree branch. Any other kind, and mixed kinds, fall
            // back to radians.
            if (a.Kind == b.Kind)
            {
                switch (a.Kind)
                {
                    case AngleKind.Degree: case AngleKind.Spread:
                        return (a.Degrees > b.Degrees, a.Degrees == b.Degrees);
                    case AngleKind.Turn:
                        return (a.Turns > b.Turns, a.Turns == b.Turns);
                }
            }
            return (a.Radians > b.Radians, a.Radians == b.Radians);
        }

        private static (bool gt, bool eq) Compare(Colour a, Colour b)
        {
            var ea = a.ToEto();
            var eb = b.ToEto();
            // Ordering uses luminance while equality needs identical Eto colours, so two different
            // colours with equal luminance give (false, false).
            return (ea.GetLuminance() > eb.GetLuminance(), ea == eb);
        }
    }
}
