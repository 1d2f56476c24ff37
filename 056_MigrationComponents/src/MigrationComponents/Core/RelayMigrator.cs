/*
 * Maps a Grasshopper1 relay to a new Relay. Nothing is read from the wrapper, so no settings carry
 * over.
 */
using System;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using Grasshopper2.Parameters.Special;

namespace MigrationComponents.Core
{
  public sealed class RelayMigrator : IMigrateDocObject
  {
    Guid IMigrateBase.Grasshopper1Id => new Guid("B6236720-8D88-4289-93C3-AC4C99F9B97B");

    IDocumentObject IMigrateDocObject.Migrate(IGH_DocumentObject wrapper) => new Relay();
  }
}
