/*
 * Maps the parameter matching Grasshopper1Id to a new BooleanParameter; the wrapper is not read,
 * so nothing carries over.
 */
using Grasshopper2.Doc;
using Grasshopper2.Interop;
namespace Grasshopper2.Parameters.Standard;

public sealed class BooleanParameterUpgrader : IUpgradeGh1Parameter
{
  Guid IUpgradeGh1Parameter.Grasshopper1Id => new Guid("cb95db89-6165-43b6-9c41-5702bc5bf137");

  IDocumentObject IUpgradeGh1Parameter.Upgrade(IGH_Param wrapper)
  {
    return new BooleanParameter();
  }
}
