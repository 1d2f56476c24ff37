/*
 * Draws and drives the on-canvas editor of an ExpressionComponent: a text field for the code
 * inside a well, plus a triangular grip that resizes the box horizontally. Mouse and key hooks on
 * the Responder send input either to the resize logic or to the text field. Resizing takes
 * priority from mouse-down until mouse-up. Each first edit after focus records one undo step for
 * Code, and a completed resize records one undo step for width and pivot. Every draw copies the
 * owner's code and compile message into the field, so edits made elsewhere show on the next draw.
 */
using System;

using Eto.Drawing;
using Eto.Forms;

using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Eto.Drawing;

using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Primitives;
using Grasshopper2.UI.Skinning;
using Grasshopper2.UI.Tooltip;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;

namespace MathsComponents.Scripting
{
  public sealed class ExpressionComponentAttributes : ComponentAttributes, ICursorAwareAttributes
  {

    private readonly CanvasTextField _field;
    /// <summary>
    /// True while the text field holds mouse capture from a press or double-click, so drags and
    /// releases go to it.
    /// </summary>
    private bool _captured;
    /// <summary>
    /// Code at the start of the edit, restored when Escape is pressed.
    /// </summary>
    private string _editOriginal;
    /// <summary>
    /// Lets exactly one undo record be added on the first text change after focus or a press inside
    /// the field.
    /// </summary>
    private bool _undoArmed;
    /// <summary>
    /// Colouring scheme for expression text, re-applied to the current text on each draw.
    /// </summary>
    private readonly CanvasTextField.CharTints _tints = CanvasTextField.TintFromExpression();

    private const float FieldPadding = 2.0f;
    private const float FieldHeight = 20.0f;

    public ExpressionComponentAttributes(ExpressionComponent owner) : base(owner)
    {
      Owner = owner;
      _field = CreateField();

      var response = Responder;
      response.MouseDownHook += OnMouseDown;
      response.MouseDragHook += OnMouseDrag;
      response.MouseUpHook += OnMouseUp;
      response.MouseDoubleClickHook += OnMouseDoubleClick;
      response.KeyDownHook += OnKeyDown;
      response.TextInputHook += OnTextInput;
      response.MouseOverHook += OnMouseOver;
      response.MouseLeaveHook += OnMouseLeave;
    }

    public ExpressionComponent Owner { get; }

    private CanvasTextField CreateField()
    {
      var field = new CanvasTextField(Owner.Code) { Placeholder = "expression" };

      // Each new focus session re-arms the undo record and remembers the code to fall back to.
      field.GotFocus += () => { _editOriginal = Owner.Code; _undoArmed = true; };

      field.TextChanged += (_, text) =>
      {
        // The record is added before Owner.Code changes, so it can capture the code as it was
        // before this edit.
        if (_undoArmed)
        {
          Owner.AddUndoRecord(new VerbNoun("Edit", "Expression"), new PropertyAction(Owner, nameof(ExpressionComponent.Code), Effects.ExpireSolution, true));
          _undoArmed = false;
        }

        // Every keystroke updates the owner's code, which clears its compiled form and schedules a
        // delayed expiry.
        Owner.Code = text;
      };

      field.EnterPressed += () => field.Defocus();

      // The owner's code is restored first and then the field text, so the field matches the
      // restored code.
      field.EscapePressed += () =>
      {
        field.Defocus();
        Owner.Code = _editOriginal;
        field.SetText(_editOriginal);
      };

      return field;
    }
    protected override void LayoutCentralBox(Font font)
    {
      // One field height per input, at least one: three inputs give a 60-unit-high box.
      int height = Math.Max(1, Owner.Parameters.InputCount) * (int)FieldHeight;
      int width = Owner.BoxWidth;

      var pivot = Pivot.ToPoint();
      // The box is centred on the pivot and floored to whole units; width 160 with pivot (100, 50)
      // and three inputs gives left 20 and top 20.
      float left = (float)Math.Floor(pivot.X - width * 0.5f);
      float top = (float)Math.Floor(pivot.Y - height * 0.5f);

      CentralBox = new RectangleF(left, top, width, height);
      ContentBox = FieldBox;
    }

    /// <summary>
    /// Runs from the top of the central box down to the bottom of the full bounds, so it can extend
    /// below the central box.
    /// </summary>
    private RectangleF WellBox => RectangleF.FromSides(CentralBox.Left, CentralBox.Top, CentralBox.Right, Bounds.Bottom);
    private RectangleF FieldBox
    {
      get
      {
        // The field is the central box inset by the padding, capped at one field height and
        // centred vertically within it.
        var inner = CentralBox.AdjustSides(-FieldPadding);
        float height = Math.Min(FieldHeight, inner.Height);
        return RectangleF.FromCenter(inner.Center, new SizeF(inner.Width, height));
      }
    }

    private const float ResizeGrip = 12.0f;

    /// <summary>
    /// A grip in the bottom right corner of the well, never taller than the well.
    /// </summary>
    private RectangleF ResizeGripBox
    {
      get
      {
        var well = WellBox;
        // Keeping the grip at least one unit shorter than the well stops it covering the well's
        // full height.
        float grip = Math.Min(ResizeGrip, well.Height - 1.0f);
        return new RectangleF(well.Right - grip, well.Bottom - grip, grip, grip);
      }
    }

    private bool IsInsideResizeGrip(PointF point)
    {
      var grip = ResizeGripBox;
      if (!grip.Contains(point)) return false;

      float x = point.X - grip.Left;
      float y = point.Y - grip.Top;

      // Only the lower-right triangle counts as the grip: on a 12-unit grip, offset (10, 5) sums
      // to 15 and hits, (2, 3) sums to 5 and misses.
      return x + y >= grip.Width;
    }
    protected override void DrawContent(Context context, Skin skin, Capsule capsule, Shade shade)
    {
      var well = WellBox;

      context.Graphics.FillRectangle(shade.Apex.Lighten(0.25f), well);
      context.Graphics.DrawInsideShadow(well, ShadowEdge.Interior, ShadowSize.Narrow);
      context.Graphics.DrawRectangle(shade.Edge, well);

      // The field is re-synced from the owner on each draw, so its text and error state follow the
      // component's code.
      _field.SetText(Owner.Code);
      _field.Bounds = FieldBox;
      _field.ErrorMessage = Owner.CompileMessage;
      _field.Background = shade.Apex;
      _field.Tinting = _tints.Prepare(_field.Text, shade.Text);
      _field.Draw(context, shade.Text, null, null);

      DrawResizeGrip(context, shade);
    }

    /// <summary>
    /// The notch in the bottom corner, drawn only where the grip is at least four units wide.
    /// </summary>
    private void DrawResizeGrip(Context context, Shade shade)
    {
      var grip = ResizeGripBox;
      // Grips narrower than four units are not drawn, although they still respond to the mouse.
      if (grip.Width < 4.0f) return;

      context.Graphics.FillPolygon(shade.Edge, grip.TopRight, grip.BottomRight, grip.BottomLeft);

      using var pen = new Pen(shade.Apex.WithA(0.7f), 1.0f) { LineCap = PenLineCap.Square };
      // Diagonal ridges start four units in and repeat every three, so a 12-unit grip gets ridges
      // at insets 4, 7 and 10.
      for (float inset = 4.0f; inset < grip.Width; inset += 3.0f)
      {
        context.Graphics.DrawLine(
          pen,
          grip.TopRight.Move(-1.0f, inset),
          grip.BottomLeft.Move(inset, -1.0f));
      }
    }
    public override bool ShowTooltipAt(PointF point)
    {
      if (IsInsideResizeGrip(point))
      {
        Frame.Show(null, "Resize", "Drag to change the width of the expression box.", false, false);
        return true;
      }

      if (FieldBox.Contains(point))
      {
        DefaultTooltipContent(point, out var icon, out _, out string description, out object lazy, out bool clear, out bool loud);

        string title = "Expression";
        string advice = "Type an expression which operates on the inputs of this component.";
        // When the code fails to compile, the tooltip shows the compile message instead of the
        // usual advice.
        if (_field.Invalid)
        {
          title = $"{title} (Compiler Error)";
          advice = _field.ErrorMessage;
          lazy = null;
        }

        Frame.Show(icon, title, advice, lazy as LazyStrings[], false, _field.Invalid);
        return true;
      }

      return base.ShowTooltipAt(point);
    }
    Cursor ICursorAwareAttributes.CursorAt(PointF point)
    {
      // The grip is tested before the field, matching the order used on mouse-down.
      if (IsInsideResizeGrip(point)) return Cursors.SizeRight;
      if (FieldBox.Contains(point)) return Cursors.IBeam;

      return null;
    }

    // Widening keeps the left edge where it sits.

    private SizingState _sizing;
    private ActionList _sizingUndo;

    private sealed class SizingState
    {

      /// <summary>
      /// Box width when the drag began, so each drag step is measured from the start rather than
      /// accumulated.
      /// </summary>
      public readonly int Width;
      public readonly float Down;
      /// <summary>
      /// Left edge of the central box at drag start, kept fixed while the width changes.
      /// </summary>
      public readonly float Anchor;

      public SizingState(int width, float down, float anchor)
      { Width = width; Down = down; Anchor = anchor; }

    }

    private Response BeginResize(ResponseMouseArgs e)
    {
      if (!IsInsideResizeGrip(e.ContentLocation)) return Response.Ignored;

      _field.Defocus();
      _captured = false;

      // A resize starts by dropping focus and capture from the text field, so keys and drags no
      // longer reach it.
      _sizing = new SizingState(Owner.BoxWidth, e.ContentLocation.X, CentralBox.Left);
      // The undo list is created at drag start so it can hold the width and pivot from before the
      // drag.
      _sizingUndo = new ActionList(new PropertyAction(Owner, nameof(ExpressionComponent.BoxWidth), Effects.ExpireLayout, true),
                                   new PivotAction(Owner));
      return Response.Capture;
    }

    private Response ContinueResize(ResponseMouseArgs e)
    {
      var sizing = _sizing;
      // Width follows the total horizontal drag distance; the BoxWidth setter clamps it to its
      // allowed range.
      Owner.BoxWidth = (int)Math.Round(sizing.Width + (e.ContentLocation.X - sizing.Down));

      int width = Owner.BoxWidth;
      // Adding half the width, rounded up, to the anchor keeps the left edge in place: anchor 20
      // and width 161 give pivot 101, and layout floors 101 - 80.5 back to 20.
      Pivot = new PointF(sizing.Anchor + (float)Math.Ceiling(width * 0.5), Pivot.Y);

      InvalidateLayout();
      Owner.OnLayoutChanged();
      return Response.Capture;
    }

    private Response CompleteResize()
    {
      var done = _sizingUndo;
      int before = _sizing.Width;
      _sizing = null;
      _sizingUndo = null;

      // A drag that ends at its starting width records no undo step.
      if (done is not null && before != Owner.BoxWidth)
        Owner.Document?.Undo.Do(new VerbNoun("Resize", "Expression"), done);

      return Response.Release;
    }

    private Response OnMouseDown(ResponseMouseArgs e)
    {
      if (e.Buttons != MouseButtons.Primary) return Response.Ignored;

      // The resize grip takes priority over the text field for primary presses.
      var resize = BeginResize(e);
      if (resize != Response.Ignored) return resize;

      if (FieldBox.Contains(e.ContentLocation))
      {
        _editOriginal = Owner.Code;
        _undoArmed = true;

        var response = _field.MouseDown(e);
        _captured = response == Response.Capture;
        InvalidateDisplay();
        return response;
      }

      // A press outside the field ends editing, releasing any focus or capture.
      if (_field.HasFocus || _captured)
      {
        _field.Defocus();
        _captured = false;
        InvalidateDisplay();
        return Response.Release;
      }

      return Response.Ignored;
    }

    private Response OnMouseDoubleClick(ResponseMouseArgs e)
    {
      if (e.Buttons != MouseButtons.Primary) return Response.Ignored;
      if (!FieldBox.Contains(e.ContentLocation)) return Response.Ignored;

      var response = _field.MouseDoubleClick(e);
      _captured = response == Response.Capture;
      InvalidateDisplay();
      return response;
    }

    private Response OnMouseDrag(ResponseMouseArgs e)
    {
      if (_sizing is not null) return ContinueResize(e);
      if (!_captured) return Response.Ignored;

      var response = _field.MouseDrag(e);
      InvalidateDisplay();
      return response;
    }

    private Response OnMouseUp(ResponseMouseArgs e)
    {
      if (_sizing is not null) return CompleteResize();
      if (!_captured) return Response.Ignored;

      _captured = false;

      var response = _field.MouseUp(e);
      InvalidateDisplay();
      return response;
    }

    private Response OnKeyDown(KeyEventArgs e)
    {
      if (!_field.HasFocus) return Response.Ignored;

      var response = _field.KeyDown(e);
      InvalidateDisplay();
      // When the key ends editing, as Enter and Escape do, the field loses focus and the response
      // is turned into a release.
      return _field.HasFocus ? response : Response.Release;
    }

    private Response OnTextInput(TextInputEventArgs e)
    {
      if (!_field.HasFocus) return Response.Ignored;

      var response = _field.TextInput(e);
      InvalidateDisplay();
      return response;
    }

    private void OnMouseOver(ResponseMouseArgs e)
    {
      // Hovering the field updates it, while leaving the field calls ClearYanker; a redraw happens
      // only when either call returns true.
      if (FieldBox.Contains(e.ContentLocation) ? _field.MouseOver(e) : _field.ClearYanker())
        InvalidateDisplay();
    }

    private void OnMouseLeave()
    {
      if (_field.ClearYanker()) InvalidateDisplay();
    }
  }
}
