/*
 * Turns a Grasshopper 1 slider into a NumberSliderObject, carrying over its decimal places,
 * minimum, maximum and current value as slider limits. It also sets the custom value
 * "DoNotUpgradePersistent" to true on the new object. Grasshopper1Id is the Grasshopper 1 object
 * id this upgrader answers for.
 */
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Interop;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using System;

namespace Grasshopper2.Parameters.Special;

public sealed class SliderUpgrader : IUpgradeGh1Parameter
{
  Guid IUpgradeGh1Parameter.Grasshopper1Id => new Guid("57DA07BD-ECAB-415d-9D86-AF36D7073ABC");

  IDocumentObject IUpgradeGh1Parameter.Upgrade(IGH_Param wrapper)
  {
    int decimalPlaces = wrapper.UnderlyingObject.Slider.DecimalPlaces;
    decimal min       = wrapper.UnderlyingObject.Slider.Minimum;
    decimal max       = wrapper.UnderlyingObject.Slider.Maximum;
    decimal val       = wrapper.UnderlyingObject.Slider.Value;

    var slider        = new NumberSliderObject();
    var limits        = new UI.UiNumber(decimalPlaces, val, min, max);
    slider.InternalSlider.SetLimits(limits);
    slider.CustomValues.Set("DoNotUpgradePersistent", true);
    return slider;
  }
}
