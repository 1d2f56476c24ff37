/*
 * Maps the parameter matching Grasshopper1Id to a new MeshFacetParameter; the wrapper is not read,
 * so nothing carries over.
 */
using Grasshopper2.Doc;
using Grasshopper2.Interop;
namespace Grasshopper2.Parameters.Standard;

public sealed class MeshFacetParameterUpgrader : IUpgradeGh1Parameter
{
  Guid IUpgradeGh1Parameter.Grasshopper1Id => new Guid("e02b3da5-543a-46ac-a867-0ba6b0a524de");

  IDocumentObject IUpgradeGh1Parameter.Upgrade(IGH_Param wrapper)
  {
    return new MeshFacetParameter();
  }
}
