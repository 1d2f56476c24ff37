/*
 * Maps a Grasshopper1 quick graph to a QuickGraphObject, and carries over only its sort order.
 */
using System;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Special;
using Grasshopper2.UI;

namespace MigrationComponents.Core
{
  public sealed class QuickGraphMigrator : IMigrateDocObject
  {
    Guid IMigrateBase.Grasshopper1Id => new Guid("2B69BF71-4E69-43aa-B7BE-4F6CE7E45BEF");

    IDocumentObject IMigrateDocObject.Migrate(IGH_DocumentObject wrapper)
    {
      QuickGraphObject graph = new QuickGraphObject();

      // SortOrder 1 sorts and SortOrder 2 sorts then reverses. Any other value keeps the default
      // modifiers.
      switch ((int)(dynamic)wrapper.UnderlyingObject.SortOrder)
      {
        case 1: graph.Modifiers = graph.Modifiers.WithSorting(); break;
        case 2: graph.Modifiers = graph.Modifiers.WithSorting().WithReverse(); break;
        default: break;
      }

      return graph;
    }
  }
}
