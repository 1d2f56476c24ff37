/*
 * Maps the Grasshopper 1 parameter with the id below onto a fresh default PathParameter, without
 * reading anything from the wrapper.
 */
using Grasshopper.Doc;
using Grasshopper.Parameters.Standard;
using System;

namespace Grasshopper.Parameters.Standard
{
  public sealed class PathParameterUpgrader : IUpgradeGh1Parameter
  {
    Guid IUpgradeGh1Parameter.Grasshopper1Id => new Guid("56c9c942-791f-4eeb-a4f0-82b93f1c0909");

    IDocumentObject IUpgradeGh1Parameter.Upgrade(Interop.IGH_Param wrapper)
    {
      return new PathParameter();
    }
  }
}
