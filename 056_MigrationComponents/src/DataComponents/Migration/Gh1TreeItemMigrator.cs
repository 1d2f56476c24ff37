/*
 * Replaces GH1 Tree Item with two GH2 components joined in a MultiObjectWrapper. Twig from Path
 * takes the tree and path, and Item from Index takes the index and yields the element. The unwired
 * Wrap value becomes the Wrap or Clip modifier of the item index, while a wired Wrap input stops
 * the migration. The twig's output 0 is connected to the item's input 0.
 */
using System;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using Grasshopper2.Parameters.Standard;
using MigrationComponents.Core;
using DataComponents.Filter;

namespace DataComponents.Migration
{
  /// <summary>
  /// Tree Item (GH1 c1ec65a3-bda4-4fad-87d0-edf86ed9d81c) → Twig from Path + Item from Index.
  /// The wrap flag becomes the index modifier of the item index.
  /// </summary>
  public sealed class Gh1TreeItemMigrator : IMigrateComponent
  {
    Guid IMigrateBase.Grasshopper1Id => new Guid("c1ec65a3-bda4-4fad-87d0-edf86ed9d81c");

    IDocumentObject IMigrateComponent.Migrate(IGH_Component c)
    {
      if (c.InputCount < 4 || c.OutputCount < 1)
        throw new MigrationException("Grasshopper 1 Tree Item does not have a tree, a path, an index, a wrap flag and an element.");

      var wrap = c.Input(3);
      if (wrap.SourceCount > 0)
        throw new MigrationException("The Wrap input of Grasshopper 1 Tree Item is wired, which a Grasshopper 2 index modifier cannot reproduce.");

      var twig = new TwigFromPath();
      // GH1 tree and path land on twig inputs 0 and 1.
      c.TransferInputs(twig, (0, 0), (1, 1));

      var item = new ItemFromIndex();
      // The GH1 index goes to item input 1, because item input 0 is fed by the twig's branch.
      c.TransferInputs(item, (2, 1));
      c.TransferOutputs(item, (0, 0));

      if (item.Parameters.Input(1) is Grasshopper2.Parameters.Standard.IntegerParameter index)
        index.Indexing = Gh1Persistent.Read(wrap, true) ? IndexModifier.Wrap : IndexModifier.Clip;

      var wrapper = new Grasshopper2.Doc.Migration.MultiObjectWrapper(c.Name, Array.Empty<IDocumentObject>());
      wrapper.Add("branch", twig);
      wrapper.Add("item", item);
      wrapper.Connect("branch[0]", "item[0]", 0, true);
      return wrapper;
    }
  }
}
