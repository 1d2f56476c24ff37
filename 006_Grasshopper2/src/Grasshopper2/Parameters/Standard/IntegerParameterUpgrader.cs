/*
 * Maps the parameter matching Grasshopper1Id to a new IntegerParameter; the wrapper is not read,
 * so nothing carries over.
 */
using Grasshopper2.Doc;
using Grasshopper2.Interop;
namespace Grasshopper2.Parameters.Standard;

public sealed class IntegerParameterUpgrader : IUpgradeGh1Parameter
{
  Guid IUpgradeGh1Parameter.Grasshopper1Id => new Guid("2e3ab970-8545-46bb-836c-1c11e5610bce");

  IDocumentObject IUpgradeGh1Parameter.Upgrade(IGH_Param wrapper)
  {
    return new IntegerParameter();
  }
}
