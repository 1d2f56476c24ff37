/*
 * Maps the Grasshopper 1 parameter with the id below onto a fresh default Point3Parameter,
 * ignoring the wrapper's contents.
 */
using Grasshopper.Doc;
using Grasshopper.Parameters.Standard;
using System;

namespace Grasshopper.Parameters.Standard
{
  public sealed class Point3ParameterUpgrader : IUpgradeGh1Parameter
  {
    Guid IUpgradeGh1Parameter.Grasshopper1Id => new Guid("fbac3e32-f100-4292-8692-77240a42fd1a");

    IDocumentObject IUpgradeGh1Parameter.Upgrade(Interop.IGH_Param wrapper)
    {
      return new Point3Parameter();
    }
  }
}
