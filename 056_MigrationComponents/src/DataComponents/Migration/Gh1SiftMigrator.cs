/*
 * Turns a Grasshopper 1 Sift Pattern into a Filter.Sift component. After checking for at least two
 * inputs and one output, Migrate grows or shrinks the target's outputs to exactly the source's
 * count and runs variable-parameter maintenance. It then moves the list and pattern inputs, and
 * each output, to the same index.
 */
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using Filter = DataComponents.Filter;

namespace DataComponents.Migration;

/// <summary>
/// Sift Pattern migrates to Sift; the source params remap by index.
/// </summary>
public sealed class Gh1SiftMigrator : IMigrateComponent
{
  System.Guid IMigrateBase.Grasshopper1Id => new("3249222f-f536-467a-89f4-f0353fba455a");

  IDocumentObject IMigrateComponent.Migrate(IGH_Component component)
  {
    int outputCount = component.OutputCount;

    if (component.InputCount < 2 || outputCount < 1)
      throw new MigrationException("Grasshopper 1 Sift Pattern does not have a list, a pattern and an output.");

    var target = new Filter.Sift();
    while (target.Parameters.OutputCount < outputCount)
      target.DoCreateParameter(Side.Output, target.Parameters.OutputCount, null);
    // Extra outputs are removed from the end, so the target ends with exactly one output for each
    // source output.
    while (target.Parameters.OutputCount > outputCount)
      target.Parameters.RemoveOutput(target.Parameters.Output(target.Parameters.OutputCount - 1));
    target.VariableParameterMaintenance();
    var outputIndices = new (int Source, int Target)[outputCount];
    for (int i = 0; i < outputCount; i++)
      outputIndices[i] = (i, i);

    component.TransferInputs(target, (0, 0), (1, 1));
    component.TransferOutputs(target, outputIndices);
    return target;
  }
}
