/*
 * Describes the parameters of a distribution and the signature that links named parameters to a
 * creation function. A slot is immutable: Or, Within and Converts each return a new slot that
 * copies the current one with a single change, so calls can be chained after Number or Integer.
 * ToSyntax turns a slot into an argument syntax that is required or optional and lists every name
 * it accepts. Test checks a value against the slot's bound. A signature builds one syntax entry
 * per slot when it is constructed, and Matches compares a name against all of its names, ignoring
 * case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Parsing;

namespace Grasshopper2.Types.Random
{
    internal sealed class DistributionSlot
    {
        private DistributionSlot(
          string label, string[] aliases,
          bool integer, bool required, double fallback,
          DistributionBound bound,
          (string[] names, Func<double, double> map)[] conversions)
        {
            Label = label;
            Aliases = aliases;
            IsInteger = integer;
            IsRequired = required;
            Default = fallback;
            Bound = bound;
            Conversions = conversions;
        }

        /// <summary>
        /// Number and Integer both start a slot as required, with a NaN default, no bound and no
        /// conversions; they differ only in IsInteger.
        /// </summary>
        public static DistributionSlot Number(string label, params string[] aliases)
          => new DistributionSlot(label, aliases, false, true, double.NaN,
            DistributionBound.Any, Array.Empty<(string[], Func<double, double>)>());

        public static DistributionSlot Integer(string label, params string[] aliases)
          => new DistributionSlot(label, aliases, true, true, double.NaN,
            DistributionBound.Any, Array.Empty<(string[], Func<double, double>)>());

        /// <summary>
        /// Demote this slot from required to optional, falling back to the value given.
        /// </summary>
        public DistributionSlot Or(double fallback)
          => new DistributionSlot(Label, Aliases, IsInteger, false, fallback,
            Bound, Conversions);

        /// <summary>
        /// State the range a drawn value may fall within.
        /// </summary>
        public DistributionSlot Within(DistributionBound bound)
          => new DistributionSlot(Label, Aliases, IsInteger, IsRequired, Default,
            bound, Conversions);

        /// <summary>
        /// Accept <paramref name="names"/> in place of this slot, mapping the stated
        /// value onto this slot's own value. Unlike an alias, which is the same
        /// quantity under another name, a conversion computes this slot's value from
        /// another quantity.
        /// </summary>
        public DistributionSlot Converts(Func<double, double> map, params string[] names)
          => new DistributionSlot(Label, Aliases, IsInteger, IsRequired, Default, Bound,
            Conversions.Append((names, map)).ToArray());

        public string Label { get; }
        public string[] Aliases { get; }
        public bool IsInteger { get; }
        public bool IsRequired { get; }
        /// <summary>
        /// NaN for slots from Number or Integer; only Or sets a real fallback, and it also makes
        /// the slot optional.
        /// </summary>
        public double Default { get; }
        public DistributionBound Bound { get; }
        /// <summary>
        /// Each entry pairs the names that are accepted with a map that turns the stated value into
        /// this slot's value.
        /// </summary>
        public (string[] names, Func<double, double> map)[] Conversions { get; }

        public ArgumentSyntax ToSyntax()
        {
            // The label comes first, then the aliases, then every conversion's names, so the
            // syntax lists the slot's own name ahead of the others.
            var names = new List<string> { Label };
            names.AddRange(Aliases);
            foreach (var (conversionNames, _) in Conversions)
                names.AddRange(conversionNames);

            // Only IsRequired picks the syntax kind; the fallback value is not passed into the
            // syntax.
            return IsRequired
              ? ArgumentSyntax.Required(Label, names.ToArray())
              : ArgumentSyntax.Optional(Label, names.ToArray());
        }

        /// <returns>The reason a value falls outside this slot's range, or null if it does not.</returns>
        public string? Test(double value)
        {
            // This runs before the bound check because NaN compares false, so NaN would pass the
            // Positive case (NaN <= 0 is false).
            if (double.IsNaN(value) || double.IsInfinity(value))
                return $"'{Label}' must be a finite number.";

            // Bounds with no case here, such as Any, accept every finite value. For example, with
            // Probability, 1.2 fails and 1.0 passes because the ends count, and 0 fails Positive
            // but passes NonNegative.
            switch (Bound)
            {
                case DistributionBound.Positive when value <= 0:
                    return $"'{Label}' must be larger than zero.";

                case DistributionBound.NonNegative when value < 0:
                    return $"'{Label}' may not be negative.";

                case DistributionBound.Probability when value < 0 || value > 1:
                    return $"'{Label}' must be between zero and one.";
            }

            return null;
        }
    }

    internal sealed class DistributionSignature<T>
    {
        public DistributionSignature(
            DistributionType type,
            string[] names, DistributionSlot[] slots,
            Func<double[], T> create,
            Func<T, double[]> values,
            Func<double[], string>? check = null)
        {
            Type = type;
            Names = names;
            Slots = slots;
            Create = create;
            Values = values;
            Check = check;
            // There is one syntax entry per slot, in slot order, and it is built only once.
            Syntax = slots.Select(s => s.ToSyntax()).ToArray();
        }

        public DistributionType Type { get; }
        public string[] Names { get; }
        public DistributionSlot[] Slots { get; }
        public ArgumentSyntax[] Syntax { get; }
        public Func<double[], T> Create { get; }
        public Func<T, double[]> Values { get; }
        public Func<double[], string>? Check { get; }

        /// <summary>
        /// The first name is the display name; if Names is empty, reading this throws.
        /// </summary>
        public string Name => Names[0];

        public bool Matches(string name)
        {
            // The comparison uses the invariant culture and ignores case, so "poisson" matches
            // "Poisson".
            for (int i = 0; i < Names.Length; i++)
                if (string.Equals(Names[i], name, StringComparison.InvariantCultureIgnoreCase))
                    return true;

            return false;
        }
    }
}
