/*
 * Three upgraders, each tied to one Grasshopper 1 parameter id, all replace the old parameter with
 * a new SurfaceParameter.
 */
using System;
using Grasshopper.Doc;
using Grasshopper.Interop;
using GrasshopperIO;

namespace Grasshopper.Parameters.Standard
{
  public sealed class SurfaceParameterUpgrader : IUpgradeGh1Parameter
  {
    Guid IUpgradeGh1Parameter.Grasshopper1Id => new Guid("deaf8653-5528-4286-807c-3de8b8dad781");

    IDocumentObject IUpgradeGh1Parameter.Upgrade(IGH_Param wrapper)
    {
      // The wrapper is ignored, so the result is a default SurfaceParameter with NormaliseDomains
      // false; the other two upgraders do the same.
      return new SurfaceParameter();
    }
  }
  
  public sealed class BrepParameterUpgrader : IUpgradeGh1Parameter
  {
    Guid IUpgradeGh1Parameter.Grasshopper1Id => new Guid("919e146f-30ae-4aae-be34-4d72f555e7da");

    IDocumentObject IUpgradeGh1Parameter.Upgrade(IGH_Param wrapper)
    {
      return new SurfaceParameter();
    }
  }
  
  public sealed class SubDParameterUpgrader : IUpgradeGh1Parameter
  {
    Guid IUpgradeGh1Parameter.Grasshopper1Id => new Guid("89cd1a12-0007-4581-99ba-66578665e610");

    IDocumentObject IUpgradeGh1Parameter.Upgrade(IGH_Param wrapper)
    {
      return new SurfaceParameter();
    }
  }
}
