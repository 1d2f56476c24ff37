using System;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Special;
using Grasshopper2.UI;

namespace MigrationComponents.Core
{
    /// <summary>
    /// Migrates a Grasshopper1 control knob into a number slider or a numberline.
    /// </summary>
    public sealed class ControlKnobMigrator : IMigrateParameter
    {

        /// <summary>
        /// The magnitudes a bounded knob's auto-derived range is padded to, in increasing order.
        /// Limits above the largest always yield a digit scroller.
        /// </summary>
        internal static readonly decimal[] Tiers = { 1e3m, 1e6m };

        Guid IMigrateBase.Grasshopper1Id => new Guid("bcac2747-348b-4edd-ae1f-77a782cebbdd");

        IDocumentObject IMigrateParameter.Migrate(IGH_Param wrapper)
        {
            // The Grasshopper1 knob type is only reached dynamically; a missing member fails at
            // run time here.
            dynamic knob = wrapper.UnderlyingObject;
            decimal value = knob.Value;
            decimal minimum = knob.Minimum;
            decimal maximum = knob.Maximum;
            int decimals = knob.Decimals;
            bool limit = knob.Limit;

            IParameter replacement;
            if (TrySliderLimits(value, limit, minimum, maximum, out decimal lower, out decimal upper))
            {
                replacement = CreateSlider(value, lower, upper, decimals);
            }
            else
            {
                replacement = DigitScrollerMigrator.CreateNumberline(value, decimals);
            }

            // Original nickname, if any
            string nick = wrapper.UserName;
            // Whitespace-only names are dropped so the new object keeps its default name.
            if (!string.IsNullOrWhiteSpace(nick))
            {
                replacement.UserName = nick;
            }

            return replacement;
        }

        internal static bool TrySliderLimits(decimal value, bool limit,
                                             decimal minimum, decimal maximum,
                                             out decimal lower, out decimal upper)
        {
            // Without Limit, or with a limit left at the type's extreme, the bound counts as
            // missing and is derived below.
            bool hasMinimum = limit && minimum != decimal.MinValue;
            bool hasMaximum = limit && maximum != decimal.MaxValue;

            lower = minimum;
            upper = maximum;

            if (!hasMinimum || !hasMaximum)
            {
                // A missing bound is derived from the value's nearest tier, so a
                // sensibly-entered value lands inside the range. Beyond the largest
                // tier the knob becomes a digit scroller. Measured in |value|, with
                // decimal.MinValue treated as the largest magnitude.
                var magnitude = value == decimal.MinValue ? decimal.MaxValue : Math.Abs(value);
                var tier = TierFor(magnitude);

                if (!tier.HasValue)
                {
                    return false;
                }

                if (!hasMaximum)
                {
                    upper = tier.Value;
                }

                if (!hasMinimum)
                {
                    // A negative value gets a range symmetric about zero, e.g. -250 gives
                    // -1000..1000 when both bounds are missing; otherwise the range starts at 0.
                    lower = value < 0 ? -tier.Value : 0m;
                }
            }

            // Degenerate ranges fail here, so they become a numberline: a derived upper of 1000
            // with an explicit lower of 5000, or both limits equal.
            return upper > lower;
        }

        /// <summary>
        /// Builds a slider with the given value, limits and number of decimals (clamped to 0..12).
        /// </summary>
        internal static NumberSliderObject CreateSlider(decimal value, decimal minimum, decimal maximum, int decimals)
        {
            // Decimals outside 0..12 are clamped rather than rejected, so a stored negative count
            // becomes 0.
            decimals = Math.Max(0, Math.Min(12, decimals));

            var slider = new NumberSliderObject();
            slider.InternalSlider.SetLimits(new UiNumber(decimals, value, minimum, maximum));
            // Marks the new slider so it is not migrated again.
            slider.CustomValues.Set("DoNotMigratePersistent", true);

            return slider;
        }

        private static decimal? TierFor(decimal magnitude)
        {
            foreach (decimal tier in Tiers)
            {
                // Strict comparison: a magnitude of exactly 1000 moves up to the 1e6 tier, so the
                // value is never placed on a limit.
                if (magnitude < tier)
                {
                    return tier;
                }
            }

            return null;
        }
    }
}
