/*
 * Builds an interactive canvas for editing a component's mixing recipe, which says which inputs
 * feed which outputs. The component supplies a document of parameters tagged as inputs or outputs.
 * The canvas is locked down so only wiring between them can change. Each finished solution of that
 * document is parsed back into the component's recipe, and the component is then expired. Floating
 * buttons and key shortcuts rewire the document through undoable actions and then start a
 * solution, so every edit reaches the recipe by that same route.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.Parameters;
using Grasshopper.UI;
using Grasshopper.UI.Canvas;
using Grasshopper.UI.Canvas.Notes;
using Grasshopper.UI.Canvas.Shapes;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Icon;
using Grasshopper.UI.InputPanel;
using Grasshopper.UI.Skinning;
using Grasshopper.UI.Toolbar;
using Grasshopper.Undo;
using OpenColor = Eto.Drawing.OpenColor;
using Action = System.Action;
using System;
using System.Collections.Generic;

namespace Grasshopper.Components
{
  public class MixingCanvas
  {
    public MixingCanvas(Component component)
    {
      Component = component ?? throw new ArgumentNullException(nameof(component));
    }

    public Component Component { get; }

    public Canvas CreateCanvas()
    {
      var doc = Component.CreateMixingDocument();

      // The canvas is sized to the document's attribute bounds plus a fixed margin: for bounds of
      // 200 by 150 it becomes 260 by 250.
      var canvas = new Canvas
      {
        Width = (int) doc.Objects.AttributeBounds.Width + 60, Height = (int) doc.Objects.AttributeBounds.Height + 100,
        Document = doc
      };

      {
        var bounds = doc.Objects.AttributeBounds.AdjustSides(30.0F);
        canvas.Navigate(bounds, (0.5F, 1), Animation.Duration.Abrupt);
      }

      // Every edit except making and deleting wires is switched off, so the canvas can only change
      // connections.
      canvas.AllowedActions.AllowDrag = false;
      canvas.AllowedActions.AllowDropFile = false;
      canvas.AllowedActions.AllowObjectMenu = false;
      canvas.AllowedActions.AllowCanvasMenu = false;
      canvas.AllowedActions.AllowMakeObject = false;
      canvas.AllowedActions.AllowDeleteObject = false;
      canvas.AllowedActions.AllowObjectResponse = false;
      canvas.AllowedActions.MakeWireFilter = MakeWireHandler;
      // Both skins draw Null-kind wires with the Item wire style, so all recipe wires look alike.
      canvas.SkinLit = FixWireSkin(canvas.SkinLit);
      canvas.SkinDim = FixWireSkin(canvas.SkinDim);
      canvas.AfterPaintWires += AfterPaintWiresHandler;

      {
        var position = FloatingPosition.TopLeft;
        var iconEmpty = AbstractIcon.FromName("MetaInheritanceNone");
        canvas.FloatingButtons.Add(position, "Empty Recipe", "Remove all connections.", OpenColor.Gray3, iconEmpty, (_, __) => InstateEmpty(doc));
        var iconDefault = AbstractIcon.FromName("MetaInheritanceDefault");
        canvas.FloatingButtons.Add(position, "Default Recipe", "Create all default connections.", OpenColor.Gray2, iconDefault, (_, __) => InstateDefault(doc));
        var iconFull = AbstractIcon.FromName("MetaInheritanceFull");
        canvas.FloatingButtons.Add(position, "Full Recipe", "Create all possible connections.", OpenColor.Gray1, iconFull, (_, __) => InstateFull(doc));
      }

      canvas.KeyDown += KeyDownHandler;

      // Every solution of this document rewrites the component's recipe, which is why each edit
      // path starts a solution.
      canvas.Document.Solution.SolutionCompleted += SolutionHandler;

      return canvas;
    }

    private Skin FixWireSkin(Skin skin)
    {
      return skin.WithWires(skin.Wires.With(WireKind.Null, skin.Wires[WireKind.Item]));
    }

    private bool MakeWireHandler((IParameter Source, IParameter Target) tuple)
    {
      // A wire is accepted only from a parameter tagged Input to one tagged Output; untagged
      // parameters read as an empty string and are rejected.
      return tuple.Source.CustomValues.Get("MixingType", string.Empty) == "Input" &&
             tuple.Target.CustomValues.Get("MixingType", string.Empty) == "Output";
    }

    private void SolutionHandler(object sender, SolutionEventArgs e)
    {
      // If the component has no document, the recipe is still updated but nothing is expired.
      Component.Parameters.MetaMixingRecipe = Component.ParseMixingDocument(e.Document);

      Component.Document?.Solution.DelayedExpire(Component);
    }

    private void KeyDownHandler(object sender, KeyEventArgs e)
    {
      if (!(sender is Canvas canvas)) return;

      switch (e.Key)
      {
        case Keys.Delete:
        case Keys.Backspace:
          // The selected wires are deleted, and a solution is started so the recipe picks up the
          // change.
          canvas.Document.Methods.DeleteObjects(null, canvas.Document.Objects.SelectedWires.ToArrayUnsafe());
          canvas.Invalidate();
          canvas.Document.Solution.Start();
          e.Handled = true;
          break;

        case Keys.Z:
          // The key is marked handled even without the command modifier, so a plain Z never
          // reaches the canvas.
          if (Keyboard.Modifiers == EditorMainMenu.CKey)
          {
            canvas.Document.Undo.Undo();
          }

          e.Handled = true;
          break;

        case Keys.Y:
          if (Keyboard.Modifiers == EditorMainMenu.CKey)
          {
            canvas.Document.Undo.Redo();
          }

          e.Handled = true;
          break;

        // Other keys are left unhandled for the canvas to process.
        default: return;
      }
    }

    private void AfterPaintWiresHandler(object sender, CanvasPaintEventArgs e)
    {
      // Holds a circle of radius 14 around each badge placed during this paint pass, so later
      // badges can avoid earlier ones.
      var docPlaces = new List<CircleF>();
      CircleF PlaceOnWire(WireShape shape)
      {
        var a = shape.Source;
        var b = shape.Target;

        // Wires shorter than 8 units get no badge; the empty circle is skipped by the radius check
        // in the loop.
        if (a.Distance(b) < 8) return CircleF.Empty;

        return PlaceOnLine(shape, new LineF(a, b));
      }

      CircleF PlaceOnLine(WireShape shape, LineF line)
      {
        var halfway = line.PointAt(0.5F);
        var projected = shape.Project(halfway);

        // Collision checks run only for wires whose end lies more than 4 units left of their
        // start. On a hit, the end half is tried before the start half, and each half is split
        // again. Splitting stops once a half spans 4 units or less horizontally, because that half
        // is then placed without any check.
        if (line.End.X < line.Start.X - 4)
        {
          foreach (var docPlace in docPlaces)
          {
            if (!docPlace.Contains(projected)) continue;

            // Try again, subdividing the line once again.

            var (startHalf, endHalf) = (new LineF(line.Start, halfway), new LineF(halfway, line.End));

            var nextEnd = PlaceOnLine(shape, endHalf);
            if (nextEnd.Radius > 0) return nextEnd;

            var nextStart = PlaceOnLine(shape, startHalf);
            if (nextStart.Radius > 0) return nextStart;

            break;
          }
        }

        docPlaces.Add(new CircleF(projected, 14));

        return new CircleF(projected, 8);
      }

      foreach (var wire in e.Canvas.WireDrawCache.MostRecentlyDrawnWires)
      {
        var source = wire.Source;
        var target = wire.Target;

        // The badge shows the source's 1-based position among the target's inputs; a source the
        // target does not list gets no badge.
        var index = target.Inputs.IndexOf(source.InstanceId);
        if (index < 0) continue;

        var placement = PlaceOnWire(wire.Shape);
        if (placement.Radius <= 0) continue;

        // This parses as 1 + ((2 * MixingIndex) % 11), which gives 1 to 11. For example, index 3
        // gives 7 and index 7 gives 4.
        var sourceIndex = 1 + 2 * target.CustomValues.Get("MixingIndex", 0) % 11;
        // Background and text use the same family at shades 8 and 2, so every badge on one target
        // shares a hue.
        var backgroundColour = OpenColor.Create((OpenColor.Family) sourceIndex, 8);
        var textColour = OpenColor.Create((OpenColor.Family) sourceIndex, 2);

        e.Graphics.Content.FillCircle(backgroundColour, placement);
        e.Graphics.Content.DrawCenteredText(placement.Centre, StandardFonts.Sans(), textColour, (index+1).ToString());
      }
    }

    private IEnumerable<IParameter> Inputs(Document doc)
    {
      foreach (var obj in doc.Objects.Objects)
      {
        if (obj is IParameter p && p.CustomValues.Get("MixingType", string.Empty) == "Input")
        {
          yield return p;
        }
      }
    }

    private IEnumerable<IParameter> Outputs(Document doc)
    {
      foreach (var obj in doc.Objects.Objects)
      {
        if (obj is IParameter p && p.CustomValues.Get("MixingType", string.Empty) == "Output")
        {
          yield return p;
        }
      }
    }

    private Response InstateEmpty(Document doc)
    {
      // Disconnections go into one list, so the whole reset is one undo step; nothing is recorded
      // if no wire existed. A solution starts either way.
      var actions = ActionList.Empty;

      foreach (var output in Outputs(doc))
      {
        Connections.DisconnectAllInputs(output, actions);
      }

      if (actions.Count > 0) doc.Undo.Do("Empty Recipe", actions);

      doc.Solution.Start();

      return Response.Handled;
    }

    private Response InstateDefault(Document doc)
    {
      // Produces the same connections as the full recipe.
      return InstateFull(doc);
    }

    private Response InstateFull(Document doc)
    {
      var actions = ActionList.Empty;

      // Each output loses its inputs first and is then wired to every input, so duplicates cannot
      // build up across repeated presses.
      foreach (var output in Outputs(doc))
      {
        Connections.DisconnectAllInputs(output, actions);

        foreach (var input in Inputs(doc))
        {
          Connections.Connect(input, output, actions);
        }
      }

      if (actions.Count > 0) doc.Undo.Do("Full Recipe", actions);

      doc.Solution.Start();

      return Response.Handled;
    }
  }
}
