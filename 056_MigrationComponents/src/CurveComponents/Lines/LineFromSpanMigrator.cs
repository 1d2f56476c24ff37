using System;
using VectorComponents.Fields;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;

namespace CurveComponents.Lines;

public sealed class LineFromSpanMigrator : IMigrateComponent
{
  Guid IMigrateBase.Grasshopper1Id
  {
    get
    {
      return new Guid("4c619bc9-39fd-4717-82a6-1e07ea237bbe");
    }
  }

  IDocumentObject IMigrateComponent.Migrate(Grasshopper2.Interop.IGH_Component component)
  {
    var line = new LineFromSpan();
    // When the direction and the length share the same sources and modifiers, the line takes
    // the direction directly.
    if (component.Input(1).SourceCount > 0 && component.Input(1).SourceCount == component.Input(2).SourceCount && component.Input(1).Modifiers.Equals(component.Input(2).Modifiers))
    {
      string sourceA = String.Join("+", component.Input(1).SourceIds);
      string sourceB = String.Join("+", component.Input(2).SourceIds);
      // The ids are compared in order, so the same sources listed in a different order still take
      // the field magnitude route.
      if (String.Equals(sourceA, sourceB, StringComparison.Ordinal))
      {
        component.TransferInputs(line, (0, 0), (1, 1));
        component.TransferOutputs(line, (0, 0));
        return line;
      }
    }

    // Otherwise a field magnitude combines the direction and the length into the line's vector.
    var magnitude = new FieldMagnitude();
    component.TransferInputs(line, (0, 0));
    component.TransferOutputs(line, (0, 0));
    // G1 direction and length become the two field magnitude inputs, and its output feeds the
    // line's second input.
    component.TransferInputs(magnitude, (1, 0), (2, 1));

    var file = new Grasshopper2.Doc.Migration.MultiObjectWrapper(component.Name);
    file.Add("line", line);
    file.Add("field", magnitude);

    file.Connect("field[0]", "line[1]");

    return file;
  }
}
