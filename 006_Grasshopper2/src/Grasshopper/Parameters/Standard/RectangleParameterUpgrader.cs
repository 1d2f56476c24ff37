/*
 * Maps the Grasshopper 1 parameter with the id below onto a fresh default RectangleParameter;
 * nothing is read from the wrapper.
 */
using Grasshopper.Doc;
using Grasshopper.Rhinoceros;
using Grasshopper.Parameters.Standard;
using System;

namespace Grasshopper.Parameters.Standard
{
  public sealed class RectangleParameterUpgrader : IUpgradeGh1Parameter
  {
    Guid IUpgradeGh1Parameter.Grasshopper1Id => new Guid("abf9c670-5462-4cd8-acb3-f1ab0256dbf3");

    IDocumentObject IUpgradeGh1Parameter.Upgrade(Interop.IGH_Param wrapper)
    {
      return new RectangleParameter();
    }
  }
}
