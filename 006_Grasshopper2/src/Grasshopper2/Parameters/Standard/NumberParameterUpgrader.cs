/*
 * Maps the parameter matching Grasshopper1Id to a new NumberParameter; the wrapper is not read, so
 * nothing carries over.
 */
using Grasshopper2.Doc;
using Grasshopper2.Interop;
namespace Grasshopper2.Parameters.Standard;

public sealed class NumberParameterUpgrader : IUpgradeGh1Parameter
{
  Guid IUpgradeGh1Parameter.Grasshopper1Id => new Guid("3e8ca6be-fda8-4aaf-b5c0-3c54c8bb7312");

  IDocumentObject IUpgradeGh1Parameter.Upgrade(IGH_Param wrapper)
  {
    return new NumberParameter();
  }
}
