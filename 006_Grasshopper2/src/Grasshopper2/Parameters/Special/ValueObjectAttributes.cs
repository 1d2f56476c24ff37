/*
 * Draws a resizable canvas object whose body is an inline text field holding its value expression,
 * with one output plug and no input, and routes mouse and keyboard input into that field. Layout
 * sets the text box between the side grips, and Draw copies the owner's current text, error and
 * tint into the shared CanvasTextField on every frame before painting. The Responder hooks
 * registered in the constructor forward input to the field only while it has focus or while a
 * command-modifier scrub is under way, and each change repaints. Field events write edits back to
 * Owner.Text, add an undo record and schedule a delayed solution expiry.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Primitives;
using Grasshopper2.UI.Skinning;
using Grasshopper2.UI.Tooltip;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using Newtonsoft.Json;

namespace Grasshopper2.Parameters.Special;

public sealed class ValueObjectAttributes : ResizableAttributes<ValueObject>, IParameterAttributes
{
    private const int TextInset = 3;
    private readonly CanvasTextField _field;
    private readonly CanvasTextField.CharTints _tints = CanvasTextField.TintFromExpression();
    /// <summary>
    /// True after the field answered Capture to a press or double click; drag and mouse-up are
    /// ignored unless it is set.
    /// </summary>
    private bool _captured;
    /// <summary>
    /// Text at the start of the current edit session, which Escape puts back.
    /// </summary>
    private string _editOriginal;
    /// <summary>
    /// While true, the next TextChanged adds one undo record and clears the flag, so a run of
    /// keystrokes undoes as a single step until focus or Enter arms it again.
    /// </summary>
    private bool _undoArmed;

    bool IParameterAttributes.HasInlet => false;
    bool IParameterAttributes.HasOutlet => true;
    PointF IParameterAttributes.Inlet => new(Bounds.Left, Bounds.Top + 10f);
    /// <summary>
    /// Ten units below the top, matching the output plug that Draw adds at Bounds.Top + 10.
    /// </summary>
    PointF IParameterAttributes.Outlet => new(Bounds.Right, Bounds.Top + 10f);
    IParameter IParameterAttributes.Owner => Owner;

    private RectangleF BoxText;

    private Padding _gripEdges = new(6);
    protected override Padding ResizeEdges => _gripEdges;

    public override void Layout(Shape shape)
    {
        base.Layout(shape);
        // Bounds adds the shape thickness to the height, so a 24 by 20 size with thickness 2 gives
        // 24 by 22.
        Bounds = new(Pivot, new SizeF(Size.Width, Size.Height + shape.Thickness));
        var corners = shape.Corners;
        var leftWidth = corners.LeftGripWidth;
        var rightWidth = corners.RightGripWidth;
        // Only the left and right edges act as resize grips.
        _gripEdges = new Padding((int)Math.Round(leftWidth), 0, (int)Math.Round(rightWidth), 0);
        // BoxText is the Pivot/Size rectangle narrowed by both grip widths, and every hit test
        // below uses it.
        BoxText = new RectangleF(Pivot, Size).AdjustSides(-leftWidth, 0, -rightWidth, 0);
    }

    public override bool ShowTooltipAt(PointF point)
    {
        // The notation-error tooltip replaces the default one only when the field is invalid and
        // the pointer is over the text.
        if (_field.Invalid && BoxText.Contains(point))
        {
            DefaultTooltipContent(point, out var icon, out _, out _, out _, out _, out _);
            Frame.Show(icon, "Value (Notation Error)", _field.ErrorMessage, false, true);
            return true;
        }
        return base.ShowTooltipAt(point);
    }

    public void ComputeWidths(out float exactWidth, out float idealWidth)
    {
        var text = Owner.Text;
        if (string.IsNullOrWhiteSpace(text))
        {
            // Empty or whitespace text asks for a wide default with no exact width.
            idealWidth = 240f;
            exactWidth = 0;
            return;
        }
        exactWidth = _field.Font.MeasureString(text).Width;
        // Measured width plus 16, clipped to the range 60 to 480: 100 gives 116, 20 gives 60, 500
        // gives 480.
        idealWidth = FloatingPointExtensionMethods.Clip(exactWidth + 10f + 6f, 60f, 480f);
    }

    protected override void Draw(Context context, Skin skin, Capsule capsule)
    {
        var shade = skin.Shades[Owner];
        var shape = skin.Shape;

        capsule.AddOutputPlug(Bounds.Top + 10f, GripKind.Normal);
        capsule.DrawGrips(context.Graphics, skin);
        capsule.DrawFaces(context.Graphics, skin, shade);

        var leftWidth = shape.Corners.LeftGripWidth;
        var rightWidth = shape.Corners.RightGripWidth;

        // Built from Bounds, so unlike BoxText this region includes the shape thickness.
        var full = Bounds.AdjustSides(-leftWidth, 0, -rightWidth, 0);
        context.Graphics.FillEditRegion(full);

        // The field is refreshed from the owner on every draw, so text set from elsewhere shows up
        // here.
        _field.Bounds = BoxText;
        _field.SetText(Owner.Text);
        _field.ErrorMessage = Owner.ErrorMessage;
        _field.Background = shade.Apex;
        _field.Tinting = _tints.Prepare(_field.Text, shade.Text);
        _field.Draw(context, shade.Text);
        context.Graphics.FrameEditRegion(full, shade.Edge);

        if (context.Zoom >= 0.5f)
        {
            var partY = Bounds.Top + 10f;
            context.Graphics.DrawBarDimples(new(Bounds.Left + (leftWidth * 0.5f), partY), true);
            context.Graphics.DrawBarDimples(new(Bounds.Right - (rightWidth * 0.5f), partY), true);
        }

        capsule.DrawEdges(context.Graphics, skin, shade);
    }

    private Response OnMouseDown(ResponseMouseArgs e)
    {
        if (!_field.HasFocus)
        {
            // An unfocused field takes a press only with the command modifier over a scrub target;
            // this arms undo without giving the field focus.
            if (!Keyboard.Modifiers.HasCommand() || !BoxText.Contains(e.ContentLocation))
                return Response.Ignored;

            _field.MouseOver(e);
            if (!_field.HasScrubTarget)
                return Response.Ignored;

            _editOriginal = Owner.Text;
            _undoArmed = true;
        }

        if (BoxText.Contains(e.ContentLocation))
        {
            var response = _field.MouseDown(e);
            _captured = response == Response.Capture;
            InvalidateDisplay();
            return response;
        }

        // A press outside the text while the field is focused ends editing.
        Defocus();
        return Response.Release;
    }

    private Response OnMouseDoubleClick(ResponseMouseArgs e)
    {
        if (!BoxText.Contains(e.ContentLocation))
            return Response.Ignored;

        if (!_field.HasFocus)
        {
            // The first double click focuses the field at the pointer's x position, and later
            // double clicks go to the field itself.
            _field.FocusAtX(e.ContentLocation.X);
            InvalidateDisplay();
            return Response.Capture;
        }

        var response = _field.MouseDoubleClick(e);
        _captured = response == Response.Capture;
        InvalidateDisplay();
        return response;
    }

    private Response OnMouseDrag(ResponseMouseArgs e)
    {
        if (!_captured) return Response.Ignored;
        var response = _field.MouseDrag(e);
        InvalidateDisplay();
        return response;
    }

    private Response OnMouseUp(ResponseMouseArgs e)
    {
        if (!_captured) return Response.Ignored;
        _captured = false;
        var response = _field.MouseUp(e);
        InvalidateDisplay();
        // If the field releases the mouse but keeps focus, returning Handled keeps keyboard input
        // coming here.
        if (response == Response.Release && _field.HasFocus)
            return Response.Handled;
        return response;
    }

    private void OnMouseOver(ResponseMouseArgs e)
    {
        // Hovering inside updates the field, and moving outside clears the yanker; a repaint
        // happens only when the field reports a change.
        var dirty = BoxText.Contains(e.ContentLocation) ? _field.MouseOver(e) : _field.ClearYanker();
        if (dirty) InvalidateDisplay();
    }

    private void OnMouseLeave() { if (_field.ClearYanker()) InvalidateDisplay(); }

    private Response OnKeyDown(KeyEventArgs e)
    {
        if (!_field.HasFocus) return Response.Ignored;
        var response = _field.KeyDown(e);
        InvalidateDisplay();
        // Key handling can drop focus, and in that case the capture is released.
        if (!_field.HasFocus) return Response.Release;
        // Command shortcuts that the field ignores end editing, so the canvas can handle them.
        if (response == Response.Ignored && e.Modifiers.HasCommand())
        {
            Defocus();
            return Response.Release;
        }
        return response;
    }

    private Response OnTextInput(TextInputEventArgs e)
    {
        if (!_field.HasFocus) return Response.Ignored;
        var response = _field.TextInput(e);
        InvalidateDisplay();
        return response;
    }

    private void Defocus()
    {
        // Does nothing when the field is not focused; otherwise it resets capture and undo arming.
        if (!_field.HasFocus) return;
        _field.Defocus();
        _captured = false;
        _undoArmed = false;
        InvalidateDisplay();
    }

    /// <summary>
    /// Width can range from 24 to 1000, and height stays fixed at 20.
    /// </summary>
    public ValueObjectAttributes(ValueObject owner) : base(owner, new(24, 20), new(1000, 20))
    {
        _field = new(owner.Text) { Placeholder = "double click to edit…", Inset = TextInset };
        // Focusing starts an edit session: it saves the text, arms undo and deselects the owner.
        _field.GotFocus += () => { _editOriginal = Owner.Text; _undoArmed = true; Owner.Selection = ObjectSelection.Unselected; };
        _field.TextChanged += (_, text) =>
        {
            // The undo record is added before Owner.Text is assigned.
            if (_undoArmed) { Owner.AddUndoRecord(new VerbNoun("Edit", "Value"), new PropertyAction(Owner, nameof(ValueObject.Text), Effects.ExpireSolution, true)); _undoArmed = false; }
            Owner.Text = text;
            Owner.Document?.Solution.DelayedExpire(Owner);
        };
        // Enter makes the current text the new baseline, so the next edit gets its own undo
        // record.
        _field.EnterPressed += () => { _editOriginal = Owner.Text; _undoArmed = true; };
        _field.EscapePressed += () =>
        {
            // Defocus runs first, which disarms undo, and then the owner and the field go back to
            // the saved text.
            Defocus();
            Owner.Text = _editOriginal;
            _field.SetText(_editOriginal);
            Owner.Document?.Solution.DelayedExpire(Owner);
        };

        var responder = Responder;
        responder.MouseDownHook += OnMouseDown;
        responder.MouseDragHook += OnMouseDrag;
        responder.MouseUpHook += OnMouseUp;
        responder.MouseDoubleClickHook += OnMouseDoubleClick;
        responder.KeyDownHook += OnKeyDown;
        responder.TextInputHook += OnTextInput;
        responder.MouseOverHook += OnMouseOver;
        responder.MouseLeaveHook += OnMouseLeave;
    }
}
