/*
 * Maps the Grasshopper 1 parameter with this id to a newly constructed BooleanParameter and reads
 * nothing from the wrapper.
 */
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using System;

namespace Grasshopper2.Parameters.Standard
{
  public sealed class BooleanParameterMigrator : IMigrateParameter
  {
    Guid IMigrateBase.Grasshopper1Id => new Guid("cb95db89-6165-43b6-9c41-5702bc5bf137");

    IDocumentObject? IMigrateParameter.Migrate(IGH_Param wrapper)
    {
      return new BooleanParameter();
    }
  }
}
