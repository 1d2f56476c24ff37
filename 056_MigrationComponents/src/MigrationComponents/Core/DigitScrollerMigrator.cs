/*
 * Converts a Grasshopper 1 digit scroller into a number picker, reading its value and decimal
 * places through dynamic access and keeping a non-blank user name. CreateNumberline builds the
 * picker from any value and decimal count.
 */
using System;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using Grasshopper2.Parameters.Special;
using Grasshopper2.UI.Numberline;

namespace MigrationComponents.Core
{
    public sealed class DigitScrollerMigrator : IMigrateParameter
    {
        internal const int MaximumDecimals = 20;

        Guid IMigrateBase.Grasshopper1Id => new Guid("33bcf975-a0b2-4b54-99fd-585c893b9e88");

        IDocumentObject? IMigrateParameter.Migrate(IGH_Param wrapper)
        {
            // Members are bound at runtime, so a missing member or an unconvertible value throws
            // here, not at compile time.
            dynamic scroller = wrapper.UnderlyingObject.Scroller;
            var value = (decimal)scroller.Value;
            int decimals = (int)scroller.DecimalPlaces;
            NumberPickerObject target = CreateNumberline(value, decimals);
            string? userName = wrapper.UserName;
            if (!string.IsNullOrWhiteSpace(userName)) target.UserName = userName;

            return target;
        }

        internal static NumberPickerObject CreateNumberline(decimal value, int decimals)
        {
            // Clamps to 0..20, so -3 becomes 0 and 25 becomes 20.
            decimals = Math.Max(0, Math.Min(MaximumDecimals, decimals));

            var o = new NumberPickerObject("num", (double)value)
            {
                InternalPicker =
                {
                    Scale = NumberPicker.ScaleForExponent(-decimals),
                    Centre = value
                }
            };

            o.CustomValues.Set("DoNotMigratePersistent", true);

            return o;
        }
    }
}
