/*
 * Maps the parameter matching Grasshopper1Id to a new TransformParameter; the wrapper is not read,
 * so nothing carries over.
 */
using Grasshopper2.Doc;
using Grasshopper2.Interop;
namespace Grasshopper2.Parameters.Standard;

public sealed class TransParameterUpgrader : IUpgradeGh1Parameter
{
  Guid IUpgradeGh1Parameter.Grasshopper1Id => new Guid("28f40e48-e739-4211-91bd-f4aefa5965f8");

  IDocumentObject IUpgradeGh1Parameter.Upgrade(IGH_Param wrapper)
  {
    return new TransformParameter();
  }
}
