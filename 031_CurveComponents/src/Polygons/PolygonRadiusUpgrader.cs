/*
 * Upgrades a legacy polygon component to PolygonRadius, moving inputs 0 to 2 across and placing
 * the result in a wrapper. A targeted old output 1 becomes a number parameter fed by the polygon
 * output. Without such targets the wrapper holds just the polygon, and that single object is
 * returned in place of the wrapper.
 */
using System;
using Grasshopper2.Doc;
using static Grasshopper2.Doc.OCD;
using Grasshopper2.Framework;
using Grasshopper2.Interop;
using Grasshopper2.Parameters.Standard;
namespace CurveComponents.Polygons
{
  public sealed class PolygonRadiusUpgrader : IUpgradeGh1Component
  {
    Guid IUpgradeGh1Component.Grasshopper1Id => new Guid("845527a6-5cea-4ae9-a667-96ae1667a4e8");

    IDocumentObject? IUpgradeGh1Component.Upgrade(IGH_Component component)
    {
      PolygonRadius replacement = new PolygonRadius();

      component.TransferInputs(replacement, (0, 0), (1, 1), (2, 2));

      MultiObjectWrapper multi = new MultiObjectWrapper(component.Name);
      multi.Add("poly", replacement);

      replacement.Parameters.Output(0);
      // Old output 1 without targets keeps a direct output transfer; otherwise the polygon output is
      // extracted and a length parameter is added 30 units along.
      if (component.Output(1).TargetCount == 0)
      {
        component.TransferOutputs(replacement, (0, 0));
      }
      else
      {
        multi.Extract($"poly[{0}]", component.Output(0));

        NumberParameter length = new NumberParameter();
        component.Output(1).Transfer(length);
        multi.Add("length", length);
        multi.Connect("poly[0]", "length", Fixed.Left, 30);
      }

      IsTrivial(component.Input(3));

      // With exactly one object only the polygon itself is returned, not the wrapper.
      if (multi.Objects.Length == 1)
        return multi.Objects[0];

      return multi;
    }

    /// <summary>
    /// Returns true only for an unwired parameter whose persistent data is non-empty and all zero,
    /// such as {0, 0}. Data such as {0, 2.5}, a null item, no data, or any failure of the dynamic
    /// access or the cast gives false.
    /// </summary>
    private bool IsTrivial(IGH_Param fillet)
    {
      if (fillet.SourceCount > 0)
        return false;

      try
      {
        var data = ((dynamic)fillet.UnderlyingObject).PersistentData;
        if (data.DataCount == 0)
          return false;

        foreach (var item in data.AllData(false))
        {
          if (item == null)
            return false;

          if ((double)item.Value != 0)
            return false;
        }

        return true;
      }
      catch { return false; }
    }
  }
}
