using System;

namespace Grasshopper.Parameters.Standard
{
  /// <summary>
  /// Automatically transform <see cref="Kernel.Parameters.Param_MeshFace"/> objects
  /// into <see cref="MeshFacetParameter"/> objects.
  /// </summary>
  public sealed class MeshFacetParameterUpgrader : Doc.IUpgradeGh1Parameter
  {
    /// <summary>
    /// The identifier that matches a stored older-format parameter to this upgrader.
    /// </summary>
    Guid Doc.IUpgradeGh1Parameter.Grasshopper1Id
    {
      // A new Guid is built on each get, but its value is fixed, so every call compares equal.
      get { return new Guid("e02b3da5-543a-46ac-a867-0ba6b0a524de"); }
    }

    /// <summary>
    /// The older parameter's settings and data are not carried over; the result is always a freshly
    /// constructed default parameter.
    /// </summary>
    Doc.IDocumentObject Doc.IUpgradeGh1Parameter.Upgrade(Interop.IGH_Param wrapper)
    {
      return new MeshFacetParameter();
    }
  }
}
