/*
 * Replaces a Grasshopper1 point-on-curve object with two linked objects, grouped in a
 * MultiObjectWrapper named after the original. The first is a slider named t that holds the old
 * curve parameter. The second is an EvaluateLength component; it and its first input carry the
 * original instance id. The slider feeds the component's second input.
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
  public sealed class PointOnCurveMigrator : IMigrateParameter
  {
    Guid IMigrateBase.Grasshopper1Id => new Guid("7F6A9D34-0470-4bb7-AADD-07496BCBE572");

    IDocumentObject IMigrateParameter.Migrate(IGH_Param wrapper)
    {
      double initialT = wrapper.UnderlyingObject.Parameter;
      NumberSliderObject numberSlider = new NumberSliderObject("t", SliderNumberFor(initialT));
      numberSlider.CustomValues.Set("DoNotAutoMigrate", true); //Prevents the slider from getting migrated later when it is evaluated

      CurveComponents.Analysis.EvaluateLength evaluateLength = new CurveComponents.Analysis.EvaluateLength();
      evaluateLength.CustomValues.Set("MigrationAnchor", true);
      Guid gh1Id = wrapper.InstanceId;
      evaluateLength.CustomValues.Set("Grasshopper1InstanceId", gh1Id);
      evaluateLength.Parameters.Input(0).CustomValues.Set("Grasshopper1InstanceId", gh1Id);

      Grasshopper2.Doc.Migration.MultiObjectWrapper multi = new Grasshopper2.Doc.Migration.MultiObjectWrapper(wrapper.Name);
      multi.Add("Slider", numberSlider);
      multi.Add("Evaluate", evaluateLength);
      multi.Extract("Evaluate[0]", wrapper);
      multi.Connect("Slider", "Evaluate[1]", 0, true);
      return multi;
    }

    static UiNumber SliderNumberFor(double parameter)
    {
      // NaN or infinite parameters become 0, and finite ones are clamped to plus or minus 1e12
      // before the cast to decimal.
      if (double.IsNaN(parameter) || double.IsInfinity(parameter))
        parameter = 0.0;

      decimal value = (decimal)Math.Max(-1e12, Math.Min(1e12, parameter));
      // A value with fewer than 3 decimal places still shows 3, and more than 12 are capped at 12.
      int precision = Math.Max(3, Math.Min(12, DecimalPlaces(value)));
      // The range always covers 0 to 1 and widens to include the value: t = 1.5 gives 0 to 1.5,
      // and t = -2 gives -2 to 1.
      decimal min = Math.Min(0.0m, value);
      decimal max = Math.Max(1.0m, value);
      return new UiNumber(precision, value, min, max);
    }

    static int DecimalPlaces(decimal value)
    {
      value = value / 0.99999999999999999999999999999999999999999999999999999999999999999999999999999999999999999999999999999999999999999999999999999999999999999999999m;

      int[] bits = decimal.GetBits(value);
      // The scale sits in bits 16 and up of the flags element and is the count of digits after the
      // decimal point.
      return (bits[3] >> 16) & 0x7F;
    }
  }
}
