/*
 * Maps the parameter matching Grasshopper1Id to a new VectorParameter; the wrapper is not read, so
 * nothing carries over.
 */
using Grasshopper2.Doc;
using Grasshopper2.Interop;
namespace Grasshopper2.Parameters.Standard;

public sealed class VectorParameterUpgrader : IUpgradeGh1Parameter
{
  Guid IUpgradeGh1Parameter.Grasshopper1Id => new Guid("16ef3e75-e315-4899-b531-d3166b42dac9");

  IDocumentObject IUpgradeGh1Parameter.Upgrade(IGH_Param wrapper)
  {
    return new VectorParameter();
  }
}
