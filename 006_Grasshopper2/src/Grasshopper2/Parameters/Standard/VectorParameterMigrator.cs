/*
 * Maps the Grasshopper 1 vector parameter, identified by its fixed id, to a new default
 * VectorParameter without reading anything from the wrapper.
 */
using System;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;

namespace Grasshopper2.Parameters.Standard
{
  public sealed class VectorParameterMigrator : IMigrateParameter, IMigrateBase
  {
    Guid IMigrateBase.Grasshopper1Id => new Guid("16EF3E75-E315-4899-B531-D3166B42DAC9");
    IDocumentObject IMigrateParameter.Migrate(IGH_Param wrapper) => new VectorParameter();
  }
}
