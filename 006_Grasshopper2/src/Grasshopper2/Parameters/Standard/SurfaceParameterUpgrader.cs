/*
 * Maps the parameter matching Grasshopper1Id to a new SurfaceParameter; the wrapper is not read,
 * so nothing carries over.
 */
using Grasshopper2.Doc;
using Grasshopper2.Interop;
namespace Grasshopper2.Parameters.Standard;

public sealed class SurfaceParameterUpgrader : IUpgradeGh1Parameter
{
  Guid IUpgradeGh1Parameter.Grasshopper1Id => new Guid("deaf8653-5528-4286-807c-3de8b8dad781");

  IDocumentObject IUpgradeGh1Parameter.Upgrade(IGH_Param wrapper)
  {
    return new SurfaceParameter();
  }
}
