using System;

namespace Grasshopper.Parameters.Standard
{
  /// <summary>
  /// Automatically transform <see cref="Kernel.Parameters.Param_Number"/> objects into
  /// <see cref="NumberParameter"/> instances.
  /// </summary>
  public sealed class NumberParameterUpgrader : Doc.IUpgradeGh1Parameter
  {
    Guid Doc.IUpgradeGh1Parameter.Grasshopper1Id
    {
      // The identifier for the older number parameter.
      get { return new Guid("3e8ca6be-fda8-4aaf-b5c0-3c54c8bb7312"); }
    }

    Doc.IDocumentObject Doc.IUpgradeGh1Parameter.Upgrade(Interop.IGH_Param wrapper)
    {
      // Older settings are dropped; the result is always a default NumberParameter.
      return new NumberParameter();
    }
  }
}
