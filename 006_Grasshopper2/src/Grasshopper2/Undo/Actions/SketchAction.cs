/*
 * Records a constraint component's sketch and figure script. The sketch is kept as text made with
 * the "R" format and is reparsed on restore. Undo and redo both swap the stored pair with the
 * component's current pair. If the object is not a ConstraintComponent, a step does nothing.
 */
using GrasshopperIO;
using Grasshopper2.Components.Standard;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using System.Collections.Immutable;
using Grasshopper2.Types.Constraints.Consol;

namespace Grasshopper2.Undo.Actions
{
  [IoId("00000000-083f-4846-836f-f55dc2a1b485")]
  [UiName("Sketch")]
  public sealed class SketchAction : ObjectAction
  {
    internal string Figure { get; private set; } = string.Empty;

    public SketchAction(ConstraintComponent component)
      : base(component.InstanceId, Effects.ExpireSolution)
    {
      Text = component.Sketch.ToText("R");
      Figure = component.FigureScript;
    }
    public SketchAction(IReader reader)
      : base(reader)
    {
      Text = reader.String("Text");

      // Figure is written only when it is non-empty, so a missing item leaves it as the empty
      // string.
      if (reader.HasItem("Figure"))
      {
        Figure = reader.String("Figure");
      }
    }
    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.String("Text", Text);

      if (Figure.Length > 0)
      {
        writer.String("Figure", Figure);
      }
    }

    public string Text { get; private set; }

    protected override void PerformUndoInternal(Document doc, IDocumentObject obj)
    {
      if (obj is ConstraintComponent component)
      {
        // The current values are taken before RestoreSketch and the assignment replace them, and
        // they become the stored pair for the opposite step; parse output is discarded.
        var temp = component.Sketch.ToText("R");
        var figure = component.FigureScript;

        component.RestoreSketch(Sketch.Parse(Text, out _));
        component.FigureScript = Figure;

        Text = temp;
        Figure = figure;
      }
    }
    protected override void PerformRedoInternal(Document doc, IDocumentObject obj)
    {
      PerformUndoInternal(doc, obj);
    }
  }
}
