/*
 * During migration, maps the listed Grasshopper 1 parameter id to a new default
 * MeshFacetParameter.
 */
namespace Grasshopper2.Parameters.Standard;

using Doc;
using Doc.Migration;

public sealed class MeshFacetParameterMigrator : IMigrateParameter
{
  Guid IMigrateBase.Grasshopper1Id => new("e02b3da5-543a-46ac-a867-0ba6b0a524de");

  IDocumentObject IMigrateParameter.Migrate(Interop.IGH_Param wrapper) => new MeshFacetParameter();
}
