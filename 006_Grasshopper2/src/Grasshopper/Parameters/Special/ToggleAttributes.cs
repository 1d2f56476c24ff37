/*
 * Lays out and draws a toggle as a capsule whose right edge sits at its pivot, sized to fit the
 * wider of the two state names. When the toggle has exactly one output, and that output's
 * attributes have an inlet, the toggle remembers the offset from that inlet to its own pivot. It
 * then listens to the target's custom values: a change to the target's pivot or bounds moves the
 * toggle by that offset, while moving the toggle itself re-measures the offset. Invalidate clears
 * the cached sizes so the next Layout measures again.
 */
using System;
using Grasshopper.Data;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.Graphics;
using Grasshopper.Types;
using Grasshopper.UI;
using Grasshopper.UI.Primitives;
using Grasshopper.UI.Skinning;
using Grasshopper.UI.Tooltip;
using Grasshopper.Undo.Actions;
using Eto.Drawing;
using Grasshopper.Undo;

namespace Grasshopper.Parameters.Special
{
  public sealed class ToggleAttributes : ParameterAttributes<ToggleObject>
  {
    #region Fields 
    /// <summary>
    /// A NaN width or height marks "no anchor offset", and the value-changed handler does nothing
    /// while it holds.
    /// </summary>
    private SizeF _offset;
    private IParameter _anchor;
    /// <summary>
    /// This is set only while the handler moves the pivot, so that PivotMoved does not re-measure
    /// the offset from the position it was just given.
    /// </summary>
    private bool _movementDueToOffset;
    /// <summary>
    /// An empty size means the text has not been measured since the last Invalidate.
    /// </summary>
    private SizeF _trueSize;
    private SizeF _falseSize;
    #endregion

    #region Constructor
    public ToggleAttributes(ToggleObject owner)
      : base(owner)
    {
      UpdateAnchor();
      owner.StateNamesChanged += (_, __) => Invalidate();

      // Adding or removing an output can change whether there is exactly one target, so the anchor
      // is worked out again.
      owner.Outputs.ParameterAdded += (_, __) => UpdateAnchor();
      owner.Outputs.ParameterRemoved += (_, __) => UpdateAnchor();
    }
    #endregion

    #region Methods

    private void UpdateAnchor()
    {
      // The handler is detached first, so it is never attached to two targets, or twice to the
      // same one.
      if (_anchor is not null)
      {
        _anchor.CustomValues.ValueChanged -= TargetValueChangedHandler;
        _anchor = null;
      }

      // With zero outputs, or two or more, no anchor is kept and the offset becomes NaN.
      if (Owner.Outputs.Count == 1)
      {
        var id = Owner.Outputs[0];
        var target = Owner.Document?.Objects.Find(id) as IParameter;

        if (target?.Attributes is IParameterAttributes persistentAttr && persistentAttr.HasInlet)
        {
          target.CustomValues.ValueChanged += TargetValueChangedHandler;
          _offset = persistentAttr.Inlet.SizeTo(Pivot);
          _anchor = target;
          return;
        }
      }

      _offset = new SizeF(float.NaN, float.NaN);
      _anchor = null;
    }

    private void TargetValueChangedHandler(object sender, KeyValueEventArgs e)
    {
      // The move is ignored if the target now belongs to a different document than the toggle, or
      // if there is no valid offset.
      if (_anchor is null || !ReferenceEquals(_anchor.Document, Owner.Document) || float.IsNaN(_offset.Width) || float.IsNaN(_offset.Height)) return;

      if (e.Key == "Attr.Pivot" || e.Key == "Attr.Bounds")
      {
        if (_anchor.Attributes is IParameterAttributes persistentAttr)
        {
          _movementDueToOffset = true;
          Pivot = (persistentAttr.Inlet + _offset);
          _movementDueToOffset = false;
        }
      }
    }

    public override void Invalidate()
    {
      _trueSize = SizeF.Empty;
      _falseSize = SizeF.Empty;
    }

    public override void Layout(Shape shape)
    {
      // This retries finding the anchor when none was found earlier, for example when the owner
      // had no document yet.
      if (_anchor is null) UpdateAnchor();

      if (_trueSize.IsEmpty || _falseSize.IsEmpty)
      {
        var trueName = Owner.TrueName;
        var falseName = Owner.FalseName;

        // Empty names trigger a preset refresh; any name still null after it falls back to "True"
        // or "False".
        if (string.IsNullOrEmpty(trueName) || string.IsNullOrEmpty(falseName))
        {
          Owner.UpdatePresets();
        }

        trueName = Owner.TrueName ?? "True";
        falseName = Owner.FalseName ?? "False";

        // Define different sizes for true and false.
        var minifiedFont = StandardFonts.Mono(FontSize.Normal, FontStyle.Bold);
        _trueSize = minifiedFont.MeasureString(trueName);
        _falseSize = minifiedFont.MeasureString(falseName);

        // For example, names measuring 30×14 and 36×14 give a width of max(36, 42, 40) = 42 and a
        // height of max(16, 16, 20) = 20.
        var bodySize = new SizeF(Maths.Max(_trueSize.Width + 6, _falseSize.Width + 6, 40),
          Maths.Max(_trueSize.Height + 2, _falseSize.Height + 2, 20));

        var pX = (float)Math.Round(Pivot.X);
        var pY = (float)Math.Round(Pivot.Y);

        // With a pivot of (100.4, 50) and a 42×20 body, the rounded pivot is (100, 50) and the
        // bounds run from 58 to 100 across and from 40 to 60 down.
        var capsuleBounds = RectangleF.FromSides(
          pX - bodySize.Width,
          pY - bodySize.Height / 2,
          pX,
          pY + bodySize.Height / 2);

        Bounds = capsuleBounds;
      }
    }

    protected override void PivotMoved(PointF oldPivot, PointF newPivot)
    {
      var delta = oldPivot.SizeTo(newPivot);

      // The bounds are shifted by the same delta as the pivot, so the cached sizes stay valid.
      // Only moves not caused by the anchor re-measure the offset.
      Bounds = Bounds.Move(delta.Width, delta.Height);
      if (!_movementDueToOffset && _anchor is not null && ReferenceEquals(_anchor.Document, Owner.Document))
      {
        if (_anchor.Attributes is IParameterAttributes persistentAttr)
        {
          _offset = persistentAttr.Inlet.SizeTo(Pivot);
        }
      }
    }

    public override bool ShowTooltipAt(PointF point)
    {
      var header = "Toggle";

      if (_anchor is not null)
        header += $" for '{_anchor.Nomen.Name}'";

      string text;
      // With no outputs the tooltip asks for a connection; otherwise it shows the current state's
      // name, followed by its info when that is not blank.
      if (Owner.Outputs.Count == 0)
        text = "Connect this toggle to a Boolean parameter.";
      else if (Owner.ToggleState)
        text = string.IsNullOrWhiteSpace(Owner.TrueInfo) ? Owner.TrueName : $"{Owner.TrueName}: {Owner.TrueInfo}";
      else
        text = string.IsNullOrWhiteSpace(Owner.FalseInfo) ? Owner.FalseName : $"{Owner.FalseName}: {Owner.FalseInfo}";

      var footer = new LazyStrings("Double click to toggle value.");

      Frame.Show(Owner.Icon, header, text, footer);
      return true;
    }

    public override bool HasInlet => false;
    public override bool HasOutlet => true;

    public override bool HandleDoubleClick(PointF point)
    {
      // The undo record is added before the flip; the toggle is then expired and a new solution
      // started so the new value propagates.
      var undo = new PropertyAction(Owner, nameof(ToggleObject.ToggleState), Effects.ExpireSolution);
      Owner.AddUndoRecord(("Toggle", "State"), undo);
      Owner.ToggleState = !Owner.ToggleState;
      Owner.Expire();
      Owner.Document?.Solution.Start();
      return true;
    }

    protected override void Draw(Context context, Skin skin, Capsule capsule)
    {
      // The output plug is placed at the outlet's height before the base capsule is drawn.
      capsule.AddOutputPlug(Outlet.Y); //This matches the middle  y of the capsule
      base.Draw(context, skin, capsule);
      var txt = Owner.ToggleState ? Owner.TrueName : Owner.FalseName;
      context.Graphics.DrawCenteredText(capsule.Slab.Apex.Center, StandardFonts.Mono(FontSize.Normal, FontStyle.Bold), skin.Shades[Owner].Text, txt);
    }
    #endregion

  }
}
