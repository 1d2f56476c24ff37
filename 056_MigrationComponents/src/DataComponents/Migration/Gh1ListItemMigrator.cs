/*
 * Turns a Grasshopper 1 List Item into a Filter.ItemFromIndex component. Migrate throws unless the
 * source has at least three inputs and one output and the Wrap input is not wired. It then builds
 * the target's outputs, moves the list and index inputs and every output across at the same index,
 * and turns the stored Wrap value into the index parameter's indexing modifier.
 */
using DataComponents.Migration;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using MigrationComponents.Core;
using Filter = DataComponents.Filter;

namespace DataComponents.Migration;

/// <summary>
/// List Item keeps its behaviour; the Wrap input folds into the Index parameter's indexing
/// modifier.
/// </summary>
public sealed class Gh1ListItemMigrator : IMigrateComponent
{
  System.Guid IMigrateBase.Grasshopper1Id => new("59daf374-bc21-4a5e-8282-5504fb7ae9ae");

  IDocumentObject IMigrateComponent.Migrate(IGH_Component component)
  {
    int outputCount = component.OutputCount;

    if (component.InputCount < 3 || outputCount < 1)
      throw new MigrationException("Grasshopper 1 List Item does not have a list, an index, a wrap flag and an output.");

    var wrap = component.Input(2);
    if (wrap.SourceCount > 0)
      throw new MigrationException("The Wrap input of Grasshopper 1 List Item is wired, which a Grasshopper 2 index modifier cannot reproduce.");

    // This many outputs are inserted at position 0 before the loop below pads the target up to the
    // source's output count.
    int baseIndex = ReadBaseIndex(component, outputCount);
    var target = new Filter.ItemFromIndex();
    for (int i = 0; i < baseIndex; i++)
    {
      target.DoCreateParameter(Side.Output, 0, null);
    }
    while (target.Parameters.OutputCount < outputCount)
      target.DoCreateParameter(Side.Output, target.Parameters.OutputCount, null);
    target.VariableParameterMaintenance();
    var outputs = new (int Source, int Target)[outputCount];
    for (int i = 0; i < outputCount; i++)
      outputs[i] = (i, i);

    component.TransferInputs(target, (0, 0), (1, 1));
    component.TransferOutputs(target, outputs);
    // An unread Wrap value counts as true. True gives IndexModifier.Wrap and false gives None. The
    // modifier is set only when input 1 is an IntegerParameter.
    if (target.Parameters.Input(1) is IntegerParameter index)
      index.Indexing = Gh1Persistent.Read(wrap, true) ? IndexModifier.Wrap : IndexModifier.None;

    return target;
  }

  private static int ReadBaseIndex(IGH_Component component, int count)
  {
    int index = Gh1Fields.Read(component, "m_baseIndex", 0);
    // A stored value that is negative, or not below count, falls back to 0. For example, with
    // count 3, a stored 5 gives 0.
    return index >= 0 && index < count ? index : 0;
  }
}
