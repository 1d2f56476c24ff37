/*
 * Gathers warning and error messages from the objects whose ids arrive at the input, including
 * each entry of every object's EntireFamily, into four trees of message texts and details.
 * Messages from states the current solution has not yet written are skipped. While collecting, it
 * records the worst severity found in _state. The nested MessageIcon reads _state at draw time to
 * choose between a yellow warning triangle and a red error slab.
 */
using System;
using Eto.Drawing;
using GrasshopperIO;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Icon.Vector;

namespace Grasshopper2.Components.Standard
{
  [IoId("00000000-0A31-452C-A44D-19B69DBD6AB9")]
  [Author("KimR")]
  public sealed class WarningsAndErrors : Component
  {
    /// <summary>
    /// The values mean: -1 no referenced object was found, 0 objects were found with no messages, 1
    /// at least one warning, and 2 at least one error. Math.Max only ever raises it within a run.
    /// </summary>
    internal int _state = -1;

    public WarningsAndErrors()
    : base(new Nomen(
      "Warnings & Errors",
      "Extract warning and error messages from an object.",
      "Data",
      "Metric",
      1,
      rank: Rank.Obscure))
    { }

    public WarningsAndErrors(IReader reader)
    : base(reader)
    { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddTopological("Objects", "Ob", "Object(s) to inspect for warning and error messages.").DoCollect = true;
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddText("Warnings", "Wr", "Warning messages.", Grasshopper2.Parameters.Access.Tree);
      outputs.AddText("Warning Details", "Wx", "Detailed warning explanations.", Grasshopper2.Parameters.Access.Tree);
      outputs.AddText("Errors", "Er", "Error messages.", Grasshopper2.Parameters.Access.Tree);
      outputs.AddText("Error Details", "Ex", "Detailed error explanations.", Grasshopper2.Parameters.Access.Tree);
    }

    /// <summary>
    /// A new icon is created on each access, but it reads _state only when drawn, so it follows the
    /// latest solution.
    /// </summary>
    protected override IIcon IconInternal => new MessageIcon(this);

    protected override void Process(IDataAccess access)
    {
      var warnings = Tree<string>.Empty;
      var warningDetails = Tree<string>.Empty;
      var errors = Tree<string>.Empty;
      var errorDetails = Tree<string>.Empty;

      // _state is reset before reading so a value from an earlier solution never survives. A null
      // tree returns here with state -1 and no outputs set.
      _state = -1;
      access.GetTree<Guid>(0, out var guids);
      if (guids is null)
      {
        return;
      }

      foreach (var guid in guids.NonNullItems)
      {
        var o = Document.Objects.Find(guid);
        if (o is not null)
        {
          _state = Math.Max(_state, 0);
          // i numbers the members of this object's family and restarts for each object found,
          // giving paths {i;j} where j is the message index. For example, the third member's
          // second warning goes to {2;1}.
          int i = -1;
          foreach (var dependent in o.EntireFamily)
          {
            // i is incremented before the skip check, so a member keeps its position in the path
            // even when an earlier member was skipped.
            i++;
            var state = dependent.State;
            if (state.CurrentId.IsValid && state.CurrentId > access.Solution.Id)
            {
              continue; // Solution has not yet set this state.
            }
            int j;
            j = -1;
            foreach (var message in state.Data.Messages.Warnings)
            {
              j++;
              warnings = warnings.Add(new Path(i, j), message.Text);
              warningDetails = warningDetails.Add(new Path(i, j), message.Info);
              _state = Math.Max(_state, 1);
            }
            j = -1;
            foreach (var message in state.Data.Messages.Errors)
            {
              j++;
              errors = errors.Add(new Path(i, j), message.Text);
              errorDetails = errorDetails.Add(new Path(i, j), message.Info);
              _state = Math.Max(_state, 2);
            }
          }
        }
      }

      access.SetTree(0, warnings);
      access.SetTree(1, warningDetails);
      access.SetTree(2, errors);
      access.SetTree(3, errorDetails);
    }

    private class MessageIcon : AbstractIcon
    {
      private readonly WarningsAndErrors _component;

      public MessageIcon(WarningsAndErrors component)
      : base(IconType.Code)
      {
        // A null component is rejected because every draw reads its _state.
        _component = component ?? throw new ArgumentNullException(nameof(component));
      }

      protected override void DrawInternal(IconContext context)
      {
        // The default branch handles -1, the state before any referenced object is found.
        switch (_component._state)
        {
          case 0:
            DrawBlank(context);
            break;
          case 1:
            DrawWarning(context);
            break;
          case 2:
            DrawError(context);
            break;
          default:
            DrawWarning(context);
            break;
        }
      }

      private void DrawBlank(IconContext context)
      {
        DrawWarning(context);
      }

      private void DrawWarning(IconContext context)
      {
        var iconSquare = context.Frame.ToInnerSquare();
        // Example: a 24-unit square gives a margin of 2 and a 12-unit font for the warning glyph.
        float margin = iconSquare.Width / 12;
        var apex = iconSquare.PointAt(0.5f, 1).Move(0, -margin);
        var warningShape = new TriangleF(apex, iconSquare.Width + margin, margin, margin);
        var fontS = StandardFonts.Sans(FontSize.Normal, FontStyle.Bold).Resize(iconSquare.Height / 2);
        context.Context.Graphics.DrawShape(warningShape, StandardColours.NordicYellow);
        context.Context.Graphics.DrawCenteredText(warningShape.VertexAt(TriangleVertex.Centroid), fontS, Colors.Black, "!");
      }

      private void DrawError(IconContext context)
      {
        var iconSquare = context.Frame.ToInnerSquare();
        float margin = iconSquare.Width / 12;
        var errorShape = new SlabF(iconSquare, margin, margin);
        // The error glyph's font is the height divided by 1.7, about 14 units for a 24-unit
        // square, which is larger than the warning's half-height font.
        var fontF = StandardFonts.Sans(FontSize.Normal, FontStyle.Bold).Resize(iconSquare.Height / 1.7f);
        context.Context.Graphics.DrawShape(errorShape, StandardColours.SpanishRed);
        context.Context.Graphics.DrawCenteredText(errorShape.Apex.Center, fontF, Colors.White, "!");
      }
    }
  }
}
