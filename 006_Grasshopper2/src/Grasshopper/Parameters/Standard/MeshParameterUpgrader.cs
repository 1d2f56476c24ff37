using System;

namespace Grasshopper.Parameters.Standard
{
  /// <summary>
  /// Automatically transform <see cref="Kernel.Parameters.Param_Mesh"/> objects into <see cref="MeshParameter"/> objects.
  /// </summary>
  public sealed class MeshParameterUpgrader : Doc.IUpgradeGh1Parameter
  {
    /// <summary>
    /// The identifier that matches a stored older-format mesh parameter to this upgrader.
    /// </summary>
    Guid Doc.IUpgradeGh1Parameter.Grasshopper1Id
    {
      get { return new Guid("1e936df3-0eea-4246-8549-514cb8862b7a"); }
    }

    /// <summary>
    /// Only a default parameter is produced; nothing is read from the wrapper.
    /// </summary>
    Doc.IDocumentObject Doc.IUpgradeGh1Parameter.Upgrade(Interop.IGH_Param wrapper)
    {
      return new MeshParameter();
    }
  }
}
