/*
 * Turns three kinds of old objects into new document objects: a number slider, a quick graph and a
 * relay. Each upgrader names the identifier it handles through an explicit interface property. Its
 * Upgrade method reads the settings it needs from the wrapper's UnderlyingObject and returns a
 * newly built replacement.
 */
using Eto.Forms;

using Grasshopper2.Doc;
using Grasshopper2.Interop;
using Grasshopper2.UI;

using System;
using System.Collections.Immutable;

using Rhino.Geometry;

namespace Grasshopper2.Parameters.Special
{
    public sealed class NumberSliderUpgrader : IUpgradeGh1Parameter
    {
        Guid IUpgradeGh1Parameter.Grasshopper1Id => new Guid("57DA07BD-ECAB-415d-9D86-AF36D7073ABC");

        IDocumentObject IUpgradeGh1Parameter.Upgrade(IGH_Param wrapper)
        {
            int decimalPlaces = wrapper.UnderlyingObject.Slider.DecimalPlaces;

            decimal minValue = wrapper.UnderlyingObject.Slider.Minimum;
            decimal maxValue = wrapper.UnderlyingObject.Slider.Maximum;
            decimal value = wrapper.UnderlyingObject.Slider.Value;

            NumberSliderObject slider = new NumberSliderObject();

            // The old slider's decimal places, value, minimum and maximum are read first and
            // passed to UiNumber in that order.
            UiNumber limits = new UiNumber(
                decimalPlaces,
                value,
                minValue,
                maxValue);

            slider.InternalSlider.SetLimits(limits);
            slider.CustomValues.Set("DoNotUpgradePersistent", true);

            return slider;
        }
    }
}

namespace Grasshopper2.Parameters.Special
{
    public sealed class QuickGraphUpgrader : IUpgradeGh1Object
    {
        Guid IUpgradeGh1Object.Grasshopper1Id => new Guid("2B69BF71-4E69-43aa-B7BE-4F6CE7E45BEF");

        IDocumentObject IUpgradeGh1Object.Upgrade(IGH_DocumentObject wrapper)
        {
            QuickGraphObject replacement = new QuickGraphObject();

            // Sort order 1 adds sorting, and 2 adds sorting followed by reversing. Any other value
            // falls through and keeps the default modifiers. The results of the With calls are
            // assigned back to Modifiers.
            switch ((int)wrapper.UnderlyingObject.SortOrder)
            {
                case 1:
                    replacement.Modifiers = replacement.Modifiers.WithSorting();
                    break;
                case 2:
                    replacement.Modifiers = replacement.Modifiers.WithSorting().WithReverse();
                    break;
            }

            return replacement;
        }
    }

    public sealed class RelayUpgrader : IUpgradeGh1Object
    {
        Guid IUpgradeGh1Object.Grasshopper1Id => new Guid("B6236720-8D88-4289-93C3-AC4C99F9B97B");

        IDocumentObject IUpgradeGh1Object.Upgrade(IGH_DocumentObject wrapper)
        {
            // No settings are read from the wrapper, so a default relay is returned.
            return new Relay();
        }
    }
}
