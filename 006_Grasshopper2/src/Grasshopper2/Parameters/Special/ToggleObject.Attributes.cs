/*
 * Lays out, draws and handles clicks for a boolean toggle on the canvas. When the toggle has
 * exactly one output whose target has an inlet, it listens for that target's pivot or bounds
 * changes and moves itself to keep a fixed offset from the target's inlet. Dragging the toggle
 * itself records a new offset. Layout measures both state names once and keeps the sizes until the
 * owner reports renamed states. Double-clicking records an undo step, flips the state, expires the
 * owner and starts a solution.
 */
using System;
using Eto.Drawing;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Primitives;
using Grasshopper2.UI.Skinning;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;

namespace Grasshopper2.Parameters.Special;

public sealed class ToggleAttributes : ParameterAttributes<ToggleObject>
{
  /// <summary>
  /// Offset from the anchor's inlet to this pivot, so that inlet plus offset gives the pivot. NaN
  /// components mean there is no anchor, and the value-changed handler then does nothing.
  /// </summary>
  private SizeF _offset;
  private IParameter? _anchor;
  /// <summary>
  /// Set while the handler moves the pivot, so PivotMoved does not overwrite the offset with the
  /// position the offset just produced.
  /// </summary>
  private bool _movementDueToOffset;
  /// <summary>
  /// Cached text sizes. SizeF.Empty marks them as stale so the next Layout measures again.
  /// </summary>
  private SizeF _trueSize;
  private SizeF _falseSize;

  public ToggleAttributes(ToggleObject owner) : base(owner)
  {
    UpdateAnchor();
    owner.StateNamesChanged += (_, __) => InvalidateLayout();
    owner.Outputs.ParameterAdded += (_, __) => UpdateAnchor();
    owner.Outputs.ParameterRemoved += (_, __) => UpdateAnchor();
  }

  /// <summary>
  /// Unsubscribes from any previous anchor first so handlers never stack. It anchors only when
  /// there is exactly one output, the document finds it as a parameter, and that parameter's
  /// attributes have an inlet. In every other case the offset becomes NaN.
  /// </summary>
  private void UpdateAnchor()
  {
    if (_anchor is not null)
    {
      _anchor.CustomValues.ValueChanged -= TargetValueChangedHandler;
      _anchor = null;
    }

    if (Owner.Outputs.Count == 1)
    {
      Guid id = Owner.Outputs[0];
      if (Owner.Document?.Objects.Find(id) is IParameter parameter)
      {
        if (parameter.Attributes is IParameterAttributes pattr && pattr.HasInlet)
        {
          parameter.CustomValues.ValueChanged += TargetValueChangedHandler;
          _offset = pattr.Inlet.SizeTo(Pivot);
          _anchor = parameter;
          return;
        }
      }
    }

    _offset = new SizeF(float.NaN, float.NaN);
    _anchor = null;
  }

  private void TargetValueChangedHandler(object? sender, KeyValueEventArgs e)
  {
    IParameter? anchor = _anchor;
    if (anchor is null) return;
    // Events are ignored once the anchor belongs to a different document than this toggle.
    if (anchor.Document != Owner.Document) return;
    if (float.IsNaN(_offset.Width) || float.IsNaN(_offset.Height)) return;

    // Only pivot or bounds changes on the target move the toggle. Example: offset (-40,0) and the
    // target's inlet moving to (200,80) puts the pivot at (160,80).
    if (e.Key == "Attr.Pivot" || e.Key == "Attr.Bounds")
    {
      if (anchor.Attributes is IParameterAttributes pattr)
      {
        _movementDueToOffset = true;
        Pivot = pattr.Inlet + _offset;
        _movementDueToOffset = false;
      }
    }
  }

  public override void InvalidateLayout()
  {
    _trueSize = SizeF.Empty;
    _falseSize = SizeF.Empty;
  }

  public override void Layout(Shape shape)
  {
    // The anchor can be missing if the document was not set at construction, so each layout tries
    // again.
    if (_anchor is null)
      UpdateAnchor();

    if (_trueSize.IsEmpty || _falseSize.IsEmpty)
    {
      var tName = Owner.TrueName;
      var fName = Owner.FalseName;

      // Names can still be empty before presets have been gathered from the targets.
      if (string.IsNullOrEmpty(tName) || string.IsNullOrEmpty(fName))
      {
        Owner.UpdatePresets();
      }

      tName = Owner.TrueName ?? "True";
      fName = Owner.FalseName ?? "False";

      global::Eto.Drawing.Font font = StandardFonts.Mono(FontSize.Normal, global::Eto.Drawing.FontStyle.Bold);
      _trueSize = font.MeasureString(tName);
      _falseSize = font.MeasureString(fName);

      // Example: "True" measuring 30 wide gives 36 and "False" measuring 38 gives 44. The 40
      // minimum loses, so the width is 44.
      float width = Maths.Max(_trueSize.Width + 6.0f, _falseSize.Width + 6.0f, 40.0f);
      float height = Maths.Max(_trueSize.Height + 2.0f, _falseSize.Height + 2.0f, 20.0f);

      PointF pivot = Pivot;
      float x = (float)Math.Round(pivot.X);
      float y = (float)Math.Round(pivot.Y);
      // The pivot is the right edge, where the outlet sits. The box extends leftwards from it, is
      // centred vertically on it, and has the shape thickness added at the bottom.
      Bounds = RectangleF.FromSides(x - width, y- height * 0.5f, x, y + height * 0.5f + shape.Thickness);
    }
  }

  protected override void PivotMoved(PointF oldPivot, PointF newPivot)
  {
    base.PivotMoved(oldPivot, newPivot);

    // Only moves not caused by the handler re-record the offset, so a user drag sets a new
    // distance from the target.
    if (!_movementDueToOffset && _anchor is not null)
    {
      if (_anchor.Document == Owner.Document && _anchor.Attributes is IParameterAttributes pattr)
      {
        _offset = pattr.Inlet.SizeTo(Pivot);
      }
    }
  }

  public override bool ShowTooltipAt(PointF point)
  {
    string name = "Toggle";
    if (_anchor is not null)
    {
      name += " for '" + _anchor.Nomen.Name + "'";
    }

    string description;
    if (Owner.Outputs.Count == 0)
    {
      description = "Connect this toggle to a Boolean parameter.";
    }
    else if (Owner.ToggleState)
    {
      description = string.IsNullOrWhiteSpace(Owner.TrueInfo) ? Owner.TrueName! : Owner.TrueName + ": " + Owner.TrueInfo;
    }
    else
    {
      description = string.IsNullOrWhiteSpace(Owner.FalseInfo) ? Owner.FalseName! : Owner.FalseName + ": " + Owner.FalseInfo;
    }

    var info = new LazyStrings((LazyString)"Double click to toggle value.", null);

    UI.Tooltip.Frame.Show(Owner.Icon, name, description, info, false, false);

    return true;
  }

  public override bool HasInlet => false;
  public override bool HasOutlet => true;

  public override bool HandleDoubleClick(PointF point)
  {
    // The undo record is created before the flip so that it captures the old state.
    var action = new PropertyAction(Owner, nameof(Owner.ToggleState), Effects.ExpireSolution, true);
    Owner.AddUndoRecord(new VerbNoun("Toggle", "State"), action);
    Owner.ToggleState = !Owner.ToggleState;
    Owner.Expire();
    Owner.Document?.Solution.Start(SolutionMode.Regular);
    return true;
  }

  protected override void Draw(Context context, Skin skin, Capsule capsule)
  {
    capsule.AddOutputPlug(Outlet.Y, GripKind.Normal);
    base.Draw(context, skin, capsule);

    string? text = Owner.ToggleState ? Owner.TrueName : Owner.FalseName;
    context.Graphics.DrawCenteredText(capsule.Slab.Apex.Center, StandardFonts.Mono(FontSize.Normal, global::Eto.Drawing.FontStyle.Bold), skin.Shades[Owner].Text, text);
  }
}
