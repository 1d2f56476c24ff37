/*
 * Maps the Grasshopper 1 arc parameter identifier to a new default ArcParameter and ignores the
 * old parameter's settings.
 */
using System;
using Grasshopper.Doc;
using Grasshopper.Interop;

namespace Grasshopper.Parameters.Standard {

  public sealed class ArcParameterUpgrader : IUpgradeGh1Parameter {

    Guid IUpgradeGh1Parameter.Grasshopper1Id =>
      new Guid ("04d3eace-deaa-475e-9e69-8f804d687998");

    IDocumentObject IUpgradeGh1Parameter.Upgrade (IGH_Param wrapper) {
      return new ArcParameter ();
    }
  }

}
