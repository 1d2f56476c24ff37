/*
 * Maps the Grasshopper 1 boolean parameter identifier to a new default BooleanParameter, so the
 * old wrapper's settings are not carried over.
 */
using System;
using Grasshopper.Doc;
using Grasshopper.Interop;

namespace Grasshopper.Parameters.Standard {

  public sealed class BooleanParameterUpgrader : IUpgradeGh1Parameter {

    Guid IUpgradeGh1Parameter.Grasshopper1Id =>
      new Guid ("cb95db89-6165-43b6-9c41-5702bc5bf137");

    IDocumentObject IUpgradeGh1Parameter.Upgrade (IGH_Param wrapper) {
      return new BooleanParameter ();
    }
  }

}
