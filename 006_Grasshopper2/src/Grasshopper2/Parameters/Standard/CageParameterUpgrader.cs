/*
 * Maps the parameter matching Grasshopper1Id to a new CageParameter; the wrapper is not read, so
 * nothing carries over.
 */
using Grasshopper2.Doc;
using Grasshopper2.Interop;
namespace Grasshopper2.Parameters.Standard;

public sealed class CageParameterUpgrader : IUpgradeGh1Parameter
{
  Guid IUpgradeGh1Parameter.Grasshopper1Id => new Guid("6db039c4-cad1-4549-bd45-e31cb0f71692");

  IDocumentObject IUpgradeGh1Parameter.Upgrade(IGH_Param wrapper)
  {
    return new CageParameter();
  }
}
