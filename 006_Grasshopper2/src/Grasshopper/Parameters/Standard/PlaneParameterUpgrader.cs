/*
 * Maps the Grasshopper 1 parameter with the id below onto a fresh default PlaneParameter; the
 * wrapper's settings are not carried over.
 */
using Grasshopper.Doc;
using Grasshopper.Rhinoceros;
using Grasshopper.Parameters.Standard;
using System;

namespace Grasshopper.Parameters.Standard
{
  public sealed class PlaneParameterUpgrader : IUpgradeGh1Parameter
  {
    Guid IUpgradeGh1Parameter.Grasshopper1Id => new Guid("4f8984c4-7c7a-4d69-b0a2-183cbb330d20");

    IDocumentObject IUpgradeGh1Parameter.Upgrade(Interop.IGH_Param wrapper)
    {
      return new PlaneParameter();
    }
  }
}
