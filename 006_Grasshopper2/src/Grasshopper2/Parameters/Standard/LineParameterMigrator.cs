/*
 * During migration, maps the listed Grasshopper 1 parameter id to a new default LineParameter.
 */
namespace Grasshopper2.Parameters.Standard;

using Doc;
using Doc.Migration;

public sealed class LineParameterMigrator : IMigrateParameter
{
  Guid IMigrateBase.Grasshopper1Id => new("8529dbdf-9b6f-42e9-8e1f-c7a2bde56a70");

  IDocumentObject IMigrateParameter.Migrate(Interop.IGH_Param wrapper) => new LineParameter();
}
