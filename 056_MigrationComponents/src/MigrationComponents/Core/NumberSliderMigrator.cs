/*
 * Turns a Grasshopper1 number slider, read through the wrapper's dynamic UnderlyingObject, into a
 * NumberSliderObject. The new slider keeps the old limits, value and precision, and keeps the user
 * name unless that name is blank.
 */
using System;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Special;
using Grasshopper2.UI;

namespace MigrationComponents.Core
{
  public sealed class NumberSliderMigrator : IMigrateParameter
  {
    Guid IMigrateBase.Grasshopper1Id => new Guid("57DA07BD-ECAB-415d-9D86-AF36D7073ABC");

    IDocumentObject IMigrateParameter.Migrate(IGH_Param wrapper)
    {
      // A slider Type other than 0 forces whole numbers with precision 0. Otherwise DecimalPlaces
      // is used and then clamped into the range 0 to 12.
      int precision = (int)(dynamic)wrapper.UnderlyingObject.Slider.Type != 0 ? 0 : (int)(dynamic)wrapper.UnderlyingObject.Slider.DecimalPlaces;
      if (precision > 12) precision = 12;
      if (precision < 0) precision = 0;

      decimal min = wrapper.UnderlyingObject.Slider.Minimum;
      decimal max = wrapper.UnderlyingObject.Slider.Maximum;
      decimal value = wrapper.UnderlyingObject.Slider.Value;

      var slider = new NumberSliderObject();

      var uiNumber = new UiNumber(precision, value, min, max);
      slider.InternalSlider.SetLimits(uiNumber);

      slider.CustomValues.Set("DoNotMigratePersistent", true);

      string gh1UserName = wrapper.UserName;
      // A blank or whitespace-only name is skipped, so the new slider keeps its default name.
      if (!string.IsNullOrWhiteSpace(gh1UserName))
        slider.UserName = gh1UserName;
      return slider;
    }
  }
}
