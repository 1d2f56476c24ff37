/*
 * Maps the parameter matching Grasshopper1Id to a new MeshParameter; the wrapper is not read, so
 * nothing carries over.
 */
using Grasshopper2.Doc;
using Grasshopper2.Interop;
namespace Grasshopper2.Parameters.Standard;

public sealed class MeshParameterUpgrader : IUpgradeGh1Parameter
{
  Guid IUpgradeGh1Parameter.Grasshopper1Id => new Guid("1e936df3-0eea-4246-8549-514cb8862b7a");

  IDocumentObject IUpgradeGh1Parameter.Upgrade(IGH_Param wrapper)
  {
    return new MeshParameter();
  }
}
