/*
 * Turns a legacy Grasshopper 1 slider into a NumberSliderObject by copying its decimal places,
 * minimum, maximum and current value into one UiNumber that sets the new slider's limits.
 */
using System;

using Grasshopper.Doc;
using Grasshopper.Interop;
using Grasshopper.UI;

namespace Grasshopper.Parameters.Special
{

  /// <summary>Gets an upgrade object to upgrade legacy GH1 content.</summary>
  public sealed class SliderUpgrader : IUpgradeGh1Parameter
  {
    /// <summary>
    /// Identifier of the legacy object type this upgrader accepts.
    /// </summary>
    Guid IUpgradeGh1Parameter.Grasshopper1Id
    {
      get => new Guid("57DA07BD-ECAB-415d-9D86-AF36D7073ABC");
    }

    IDocumentObject IUpgradeGh1Parameter.Upgrade(IGH_Param wrapper)
    {
      int decimalPlaces = (int)wrapper.UnderlyingObject.Slider.DecimalPlaces;
      decimal min = (decimal)wrapper.UnderlyingObject.Slider.Minimum;
      decimal max = (decimal)wrapper.UnderlyingObject.Slider.Maximum;
      decimal val = (decimal)wrapper.UnderlyingObject.Slider.Value;

      NumberSliderObject slider = new NumberSliderObject();
      // Value, minimum and maximum travel together, so a single SetLimits call applies them.
      UiNumber uiNumber = new UiNumber(decimalPlaces, val, min, max);

      slider.InternalSlider.SetLimits(uiNumber);
      // Stores a true flag under this key in the slider's custom values.
      slider.CustomValues.Set("DoNotUpgradePersistent", true);
      return slider;
    }
  }
}
