using System;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Undo.Actions;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Primitives;
using Grasshopper2.UI.Skinning;
using Grasshopper2.UI.Tooltip;
using Color = System.Drawing.Color;

namespace Grasshopper2.Parameters.Special
{
  public sealed class CherryPickerAttributes : ResizableAttributes<CherryPickerObject>, IParameterAttributes
  {
    #region Layout constants

    // Heights
    private static int FrameHeight  { get { return 52; } } // Total box height

    // Widths
    private static int MinWidth  { get { return 132; } }              // minimum total box width
    /// <summary>
    /// Apex width is grown so the shared inner box is never narrower than this.
    /// </summary>
    private const int MinBoxWidth = 40;                               // minimum single-box width
    private const int SideMargin  = 6;                                // right inset of the inner boxes

    #endregion Layout constants


    #region Members

    private readonly CanvasTextField _pathField;
    private readonly CanvasTextField _itemField;

    private readonly CanvasTextField.CharTints _pathTints = CanvasTextField.TintFromTreeSyntax();
    private readonly CanvasTextField.CharTints _itemTints = CanvasTextField.TintFromTreeSyntax();

    /// <summary>
    /// Field that received a captured mouse down; drag and up go only to it until released.
    /// </summary>
    private CanvasTextField _captured;

    // Undo bookkeeping for edits made from the canvas. `_editOriginal` is refreshed on
    // every focus gain and `_undoArmed` is set: the first text change per focus cycle pushes a
    // single PropertyAction capturing the pre-edit rule.
    private string _editOriginal;
    /// <summary>
    /// True from focus gain until the first text change, so each focus cycle records at most one
    /// undo entry.
    /// </summary>
    private bool _undoArmed;

    private RectangleF BoxApex;
    private RectangleF BoxName;
    private RectangleF BoxPath;
    private RectangleF BoxItem;

    #endregion Members

    public CherryPickerAttributes(CherryPickerObject owner) : base(owner, new SizeF(MinWidth, FrameHeight), new SizeF(2000, FrameHeight))
    {
      // Neither field has a placeholder.
      _pathField = CreateField(pathBox: true, owner.TwigRule, null);
      _itemField = CreateField(pathBox: false, owner.ItemRule, null);

      Responses responder = Responder;

      responder.MouseDownHook += OnMouseDown;
      responder.MouseDragHook += OnMouseDrag;
      responder.MouseUpHook += OnMouseUp;
      responder.MouseDoubleClickHook += OnMouseDoubleClick;
      responder.KeyDownHook += OnKeyDown;
      responder.TextInputHook += OnTextInput;
      responder.MouseOverHook += OnMouseOver;
      responder.MouseLeaveHook += OnMouseLeave;
    }

    /*==========================================================================*/

    private CanvasTextField CreateField(bool pathBox, string initial, string placeholder)
    {
      CanvasTextField field = new CanvasTextField(initial)
      {
        Placeholder = placeholder
      };

      field.GotFocus += () =>
      {
        // Snapshot taken on focus, before any typing, so Escape can restore it.
        _editOriginal = pathBox ? Owner.TwigRule : Owner.ItemRule;
        _undoArmed = true;
      };

      field.TextChanged += (_, text) =>
      {
        if (_undoArmed)
        {
          string propertyName = pathBox ? nameof(CherryPickerObject.TwigRule) : nameof(CherryPickerObject.ItemRule);
          // Pushed before the property changes below, so the action captures the pre-edit rule.
          Owner.AddUndoRecord(new Undo.VerbNoun("Edit", "Cherry Picker"), new PropertyAction(Owner, propertyName, Undo.Effects.ExpireSolution, autoExtend: true));
          _undoArmed = false;
        }

        if (pathBox) Owner.TwigRule = text;
        else Owner.ItemRule = text;
      };

      field.EnterPressed += () => field.Defocus();

      field.EscapePressed += () =>
      {
        field.Defocus();

        // Defocus comes first; the reverted rule is then written to the owner and to the field,
        // and this revert adds no undo record.
        if (pathBox) Owner.TwigRule = _editOriginal;
        else Owner.ItemRule = _editOriginal;

        field.SetText(_editOriginal);
      };

      return field;
    }

    /*==========================================================================*/

    private CanvasTextField Active =>
      _pathField.HasFocus ? _pathField :
      _itemField.HasFocus ? _itemField :
      null;

    /*==========================================================================*/

    public override bool ShowTooltipAt(PointF point)
    {
      // Only icon, content and the override flag are kept; content is replaced by the error text
      // on a notation error.
      DefaultTooltipContent(point, out IIcon icon, out _, out _, out object content, out bool overrideContent, out _);

      if (BoxPath.Contains(point))
      {
        string name = "Path Filter";
        string description = "Edit the path selector for this cherry picker.";
        if (_pathField.Invalid)
        {
          name += " (Notation Error)";
          description = _pathField.ErrorMessage;
          content = null;
        }
        // The last argument flags the tooltip as an error when the rule is invalid.
        Frame.Show(icon, name, description, content as LazyStrings[], false, _pathField.Invalid);
        return true;
      }

      if (BoxItem.Contains(point))
      {
        string name = "Item Filter";
        string description = "Edit the item selector for this cherry picker.";
        if (_itemField.Invalid)
        {
          name += " (Notation Error)";
          description = _itemField.ErrorMessage;
          content = null;
        }
        Frame.Show(icon, name, description, content as LazyStrings[], false, _itemField.Invalid);
        return true;
      }

      return base.ShowTooltipAt(point);
    }

    #region IParameterAttributes Members
    #region Overrides

    IParameter IParameterAttributes.Owner => Owner;
    public bool   HasInlet => true;
    public bool   HasOutlet => true;
    /// <summary>
    /// Wires attach at the vertical middle of the whole box on both sides.
    /// </summary>
    public PointF Inlet => Bounds.MiddleLeft;
    public PointF Outlet => Bounds.MiddleRight;

    /*==========================================================================*/

    public override void Layout(Shape shape)
    {
      int apexHeight = 20;

      PointF     tl = Pivot;
      RectangleF job = Bounds;

      // The apex band is twice the 20 px apex height, 40 px, with the name and both fields inside
      // it.
      BoxApex = new RectangleF(tl, new SizeF(job.Width, 2 * apexHeight));

      // The parameter name lives on the left, pushing the path / item boxes to the right.
      string name = Owner.DisplayName;
      Font nameFont = shape.FontWord;
      float nameWidth = 0f;
      if (!string.IsNullOrEmpty(name))
      {
        SizeF nameExtent = nameFont.MeasureString(name);
        nameWidth = nameExtent.Width;
      }
      // A name narrower than 24 px, or an empty one that shows the icon, still reserves 24 px,
      // plus 8 px padding.
      nameWidth = System.Math.Max(nameWidth, 24f);
      nameWidth += 8f; // a little breathing room

      BoxName = new RectangleF(tl, new SizeF(nameWidth, BoxApex.Height));

      // What remains after the name on the left and SideMargin on the right holds the two stacked
      // fields.
      RectangleF apexChoice = BoxApex.AdjustSides(-BoxName.Width, 0, -SideMargin, 0);

      if (apexChoice.Width < MinBoxWidth)
      {
        // Apex flex absorbs the shortfall: widen the box so the two inner boxes can each
        // hold at least MinBoxWidth.
        BoxApex.Width = BoxName.Width + MinBoxWidth + SideMargin;
        // Example: a 50 px name box with a 100 px apex leaves 44 px, so the apex widens to 96 px
        // and the fields get 40 px.
        apexChoice.Width = MinBoxWidth;
      }

      // The fields are stacked at the middle: path on top, item below.
      apexChoice.SplitVertical(apexChoice.MiddleY, out BoxPath, out BoxItem);
      // The drawn bounds extend the apex downward by one shape thickness.
      Bounds = BoxApex.AdjustSides(0, 0, 0, shape.Thickness);
    }

    /*==========================================================================*/

    public override void Draw(Context context, Skin skin)
    {
      Shade shade = skin.Shades[Owner];
      Capsule capsule = Capsule.CreateFromOuter(skin.Shape, Bounds);

      capsule.AddInputPlug(Inlet.Y, GripKind.Normal);
      capsule.AddOutputPlug(Outlet.Y, GripKind.Normal);
      capsule.Draw(context.Graphics, Parts.TypicalBackground, shade, skin);

      DrawName(context, shade, skin.Shape);

      // Texts are refreshed from the owner every frame, so rule changes made elsewhere show
      // without extra events.
      _pathField.SetText(Owner.TwigRule);
      _itemField.SetText(Owner.ItemRule);

      _pathField.Bounds = BoxPath;
      _itemField.Bounds = BoxItem;
      _pathField.ErrorMessage = Owner.PathRuleMessage;
      _itemField.ErrorMessage = Owner.ItemRuleMessage;
      _pathField.Background = shade.Apex;
      _itemField.Background = shade.Apex;

      // Tinting is prepared after SetText so it matches the text about to be drawn.
      _pathField.Tinting = _pathTints.Prepare(_pathField.Text, shade.Text);
      _itemField.Tinting = _itemTints.Prepare(_itemField.Text, shade.Text);

      // The edit region spans the whole lower band and both fields share it.
      RectangleF editChrome = RectangleF.Union(BoxPath, BoxItem);
      // Stretches the edit band down to the bottom of the bounds, which Layout extended by the
      // same thickness.
      editChrome.Height += skin.Shape.Thickness;

      // Edit-mode background washes the whole lower band in one tint, drawn BEHIND the rule
      // text so the bracket glyphs stay above it.
      context.Graphics.FillEditRegion(editChrome);

      // Brackets around each rule - drawn only when the rule isn't already wrapped.
      string leftBracket = null;
      string rightBracket = null;
      // A path rule gets braces and any other twig rule gets square brackets; implied brackets are
      // drawn only when the user did not type them.
      if (Owner.TwigRuleIsPath)
      {
        if (!Owner.TwigRule.StartsWithAfterWhitespace('{')) leftBracket = "{";
        if (!Owner.TwigRule.EndsWithBeforeWhitespace('}')) rightBracket = "}";
      }
      else
      {
        if (!Owner.TwigRule.StartsWithAfterWhitespace('[')) leftBracket = "[";
        if (!Owner.TwigRule.EndsWithBeforeWhitespace(']')) rightBracket = "]";
      }
      _pathField.Draw(context, shade.Text, leftBracket, rightBracket);

      leftBracket = null;
      rightBracket = null;
      if (!Owner.ItemRule.StartsWithAfterWhitespace('[')) leftBracket = "[";
      if (!Owner.ItemRule.EndsWithBeforeWhitespace(']')) rightBracket = "]";
      _itemField.Draw(context, shade.Text, leftBracket, rightBracket);

      // Dashed divider, tinted at 75% alpha so it's a touch dimmer than the
      // solid edit-chrome frame that brackets the two halves.
      using (Pen dash = new Pen(shade.Edge.WithA(0.75F), 1f))
      {
        dash.SetDash(new float[] { 2f, 2f });
        dash.LineCap = PenLineCap.Round;
        context.Graphics.DrawLine(dash, BoxPath.BottomLeft, BoxPath.BottomRight);
      }

      // Border is always drawn: a single stroke around the whole lower band.
      context.Graphics.FrameEditRegion(editChrome, shade.Edge);

      // Foreground parts are drawn last so they sit over the fields and the edit chrome.
      capsule.Draw(context.Graphics, Parts.TypicalForeground, shade, skin);
    }

    #endregion
    #endregion

    /**************************************************************************/
    #region Implementation

    private void DrawName(Context context, Shade shade, Shape shape)
    {
      // Too narrow to hold any name or icon, so nothing is drawn.
      if (BoxName.Width < 2) return;

      string name = Owner.DisplayName;
      if (string.IsNullOrEmpty(name))
      {
        IconContext ihc = new IconContext(context, RectangleF.FromCenter(BoxName.Center, new SizeF(24, 24)), shade.Apex);
        Owner.Icon.Draw(ihc);
        return;
      }
      context.Graphics.DrawTextInFrame(shape.FontWord, shade.Text, name, BoxName, TextAlignment.Center);
    }

    /*==========================================================================*/

    private CanvasTextField FieldAt(PointF point)
    {
      if (BoxPath.Contains(point)) return _pathField;
      if (BoxItem.Contains(point)) return _itemField;
      return null;
    }

    /*==========================================================================*/

    private CanvasTextField Sibling(CanvasTextField field)
    {
      return ReferenceEquals(field, _pathField) ? _itemField : _pathField;
    }

    /*==========================================================================*/

    private Response OnMouseDown(ResponseMouseArgs e)
    {
      CanvasTextField target = FieldAt(e.ContentLocation);

      // Not editing yet: only Command+click starts an edit (normal click just starts a
      // selection drag). A latched edit routes every click to its fields.
      if (Active == null)
      {
        // A plain click outside edit mode is ignored so the canvas can select or drag the object.
        if (!Keyboard.Modifiers.HasCommand() || target == null)
          return Response.Ignored;

        target.MouseOver(e);
        // After the hover update, a Command-click on a spot with no scrub target is not taken as
        // an edit.
        if (!target.HasScrubTarget)
          return Response.Ignored;

        // First click of an edit: snapshot the rule and treat this as a fresh focus cycle.
        _editOriginal = ReferenceEquals(target, _pathField) ? Owner.TwigRule : Owner.ItemRule;
        _undoArmed = true;
      }

      // The sibling is defocused so only one field edits at a time.
      if (target != null) return BeginCapture(target, Sibling(target), f => f.MouseDown(e));

      // Click outside both inner boxes: release focus on whichever field had it.
      _pathField.Defocus();
      _itemField.Defocus();
      _captured = null;
      InvalidateDisplay();
      return Response.Release;
    }

    /*==========================================================================*/

    private Response OnMouseDoubleClick(ResponseMouseArgs e)
    {
      CanvasTextField target = FieldAt(e.ContentLocation);
      if (target == null) return Response.Ignored;

      if (!target.HasFocus)
      {
        // First double-click: deselect the object and enter editing on this field.
        Owner.Selection = ObjectSelection.Unselected;
        Sibling(target).Defocus();
        target.FocusAtX(e.ContentLocation.X);
        InvalidateDisplay();
        // Capture keeps the following mouse events on this object.
        return Response.Capture;
      }

      // Already editing this field: forward the double-click to it.
      return BeginCapture(target, Sibling(target), f => f.MouseDoubleClick(e));
    }

    /*==========================================================================*/

    private Response OnMouseDrag(ResponseMouseArgs e)
    {
      if (_captured == null) return Response.Ignored;

      Response r = _captured.MouseDrag(e);
      InvalidateDisplay();
      return r;
    }

    /*==========================================================================*/

    private Response OnMouseUp(ResponseMouseArgs e)
    {
      CanvasTextField released = _captured;
      // Cleared before forwarding so a throwing MouseUp cannot leave a stale capture.
      _captured = null;
      if (released == null) return Response.Ignored;

      Response r = released.MouseUp(e);
      InvalidateDisplay();

      // Keep the field's Release off the canvas so the editor survives a selection drag.
      return r == Response.Release && released.HasFocus ? Response.Handled : r;
    }

    /*==========================================================================*/

    private Response OnTextInput(TextInputEventArgs e)
    {
      return ForwardToActive(f => f.TextInput(e));
    }

    /*==========================================================================*/

    private void OnMouseOver(ResponseMouseArgs e)
    {
      CanvasTextField hovered = BoxPath.Contains(e.ContentLocation) ? _pathField :
                                BoxItem.Contains(e.ContentLocation) ? _itemField : null;

      bool changed = false;

      // Clear any stale yanker chevrons on fields the cursor is no longer over, then update
      // the hovered field. Only redraw when something reports a change.
      if (!ReferenceEquals(hovered, _pathField)) changed |= _pathField.ClearYanker();
      if (!ReferenceEquals(hovered, _itemField)) changed |= _itemField.ClearYanker();

      if (hovered != null) changed |= hovered.MouseOver(e);

      if (changed) InvalidateDisplay();
    }

    private void OnMouseLeave()
    {
      // A single | so both fields are cleared; || would skip the second.
      if (_pathField.ClearYanker() | _itemField.ClearYanker()) InvalidateDisplay();
    }

    /*==========================================================================*/

    private Response OnKeyDown(KeyEventArgs e)
    {
      CanvasTextField f = Active;
      if (f == null) return Response.Ignored;

      // Arrow keys hop to the opposite field at matching caret X.
      if (e.Key == Keys.Down && ReferenceEquals(f, _pathField)) return HopField(_pathField, _itemField, e);
      if (e.Key == Keys.Up   && ReferenceEquals(f, _itemField)) return HopField(_itemField, _pathField, e);

      Response r = f.KeyDown(e);
      InvalidateDisplay();

      // Inner field released focus: let the canvas subject keep the selection.
      return f.HasFocus ? r : Response.Release;
    }

    /*==========================================================================*/

    private Response HopField(CanvasTextField from, CanvasTextField to, KeyEventArgs e)
    {
      // Caret X is read before Defocus, which may reset it.
      float caretX = from.CaretX;
      from.Defocus();
      to.FocusAtX(caretX);
      e.Handled = true;
      InvalidateDisplay();
      return Response.Handled;
    }

    /*==========================================================================*/

    private Response BeginCapture(CanvasTextField target, CanvasTextField other, Func<CanvasTextField, Response> action)
    {
      other.Defocus();
      Response r = action(target);

      // Only a field that asks for capture receives later drag and up events.
      if (r == Response.Capture) _captured = target;

      InvalidateDisplay();
      return r;
    }

    /*==========================================================================*/

    private Response ForwardToActive(Func<CanvasTextField, Response> action)
    {
      CanvasTextField f = Active;
      if (f == null) return Response.Ignored;

      Response r = action(f);
      InvalidateDisplay();
      return r;
    }

    #endregion // Implementation
  }
}
