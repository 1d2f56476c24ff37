/*
 * Maps the Grasshopper 1 parameter with this id to a newly constructed ArcParameter and reads
 * nothing from the wrapper.
 */
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using System;

namespace Grasshopper2.Parameters.Standard
{
  public sealed class ArcParameterMigrator : IMigrateParameter
  {
    Guid IMigrateBase.Grasshopper1Id => new Guid("04d3eace-deaa-475e-9e69-8f804d687998");

    IDocumentObject? IMigrateParameter.Migrate(IGH_Param wrapper)
    {
      return new ArcParameter();
    }
  }
}
