/*
 * During migration, maps the listed Grasshopper 1 parameter id to a new default MeshParameter.
 */
namespace Grasshopper2.Parameters.Standard;

using Doc;
using Doc.Migration;

public sealed class MeshParameterMigrator : IMigrateParameter
{
  Guid IMigrateBase.Grasshopper1Id => new("1e936df3-0eea-4246-8549-514cb8862b7a");

  IDocumentObject IMigrateParameter.Migrate(Interop.IGH_Param wrapper) => new MeshParameter();
}
