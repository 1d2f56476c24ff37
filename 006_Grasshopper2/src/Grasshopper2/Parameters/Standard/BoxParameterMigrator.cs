/*
 * Maps the Grasshopper 1 parameter with this id to a newly constructed BoxParameter and reads
 * nothing from the wrapper.
 */
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using System;

namespace Grasshopper2.Parameters.Standard
{
  public sealed class BoxParameterMigrator : IMigrateParameter
  {
    Guid IMigrateBase.Grasshopper1Id => new Guid("c9482db6-bea9-448d-98ff-fed6d69a8efc");

    IDocumentObject? IMigrateParameter.Migrate(IGH_Param wrapper)
    {
      return new BoxParameter();
    }
  }
}
