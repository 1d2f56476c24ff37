/*
 * Maps the parameter matching Grasshopper1Id to a new BoxParameter; the wrapper is not read, so
 * nothing carries over.
 */
using Grasshopper2.Doc;
using Grasshopper2.Interop;
namespace Grasshopper2.Parameters.Standard;

public sealed class BoxParameterUpgrader : IUpgradeGh1Parameter
{
  Guid IUpgradeGh1Parameter.Grasshopper1Id => new Guid("c9482db6-bea9-448d-98ff-fed6d69a8efc");

  IDocumentObject IUpgradeGh1Parameter.Upgrade(IGH_Param wrapper)
  {
    return new BoxParameter();
  }
}
