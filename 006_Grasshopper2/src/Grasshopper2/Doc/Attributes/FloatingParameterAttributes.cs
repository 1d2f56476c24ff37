/*
 * Lays out, hit-tests and paints a parameter that stands alone on the canvas as a capsule holding,
 * left to right, its modifier icons, a 24×24 object icon and its display name. Layout builds and
 * caches a Capsule together with the three boxes and the plug points. InvalidateLayout drops that
 * cache so the next Layout rebuilds it, and PivotMoved shifts the cached geometry before
 * invalidating it. Draw paints with the cached boxes and stores the rectangles of the drawn
 * modifier icons, which ShowTooltipAt hands to ShowModeTooltip, so mode tooltips depend on an
 * earlier Draw. The static ShowModeTooltip is also used by the input and output parameter
 * attributes.
 */
using System;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Primitives;
using Grasshopper2.UI.Skinning;
using Grasshopper2.UI.Tooltip;

namespace Grasshopper2.Doc.Attributes
{
  public class FloatingParameterAttributes : Attributes<IParameter>, IParameterAttributes, IAttributes
  {
    /// <summary>
    /// Rectangles returned by the latest DrawModifierIcons call, expected one per modifier icon;
    /// read by ShowTooltipAt.
    /// </summary>
    private RectangleF[] _modeBoxes;

    public FloatingParameterAttributes(IParameter owner) : base(owner)
    {
      this.NameBox = RectangleF.Empty;
      this.IconBox = RectangleF.Empty;
      this.ModeBox = RectangleF.Empty;
    }

    /// <summary>
    /// Shifts every cached box and plug point by the pivot delta, e.g. a pivot moving from (10,10)
    /// to (15,12) moves each by (5,2), then drops the capsule so the next Layout rebuilds from the
    /// new pivot.
    /// </summary>
    protected override void PivotMoved(PointF oldPivot, PointF newPivot)
    {
      base.PivotMoved(oldPivot, newPivot);
      var dx = newPivot.X - oldPivot.X;
      var dy = newPivot.Y - oldPivot.Y;
      NameBox = NameBox.Move(dx, dy);
      IconBox = IconBox.Move(dx, dy);
      ModeBox = ModeBox.Move(dx, dy);
      Inlet   = Inlet.Move(dx, dy);
      Outlet  = Outlet.Move(dx, dy);
      InvalidateLayout();
    }

    public virtual bool HasInlet => true;
    public virtual bool HasOutlet => true;

    public PointF Inlet { get; private set; }
    public PointF Outlet { get; private set; }

    public RectangleF NameBox { get; private set; }
    public RectangleF IconBox { get; private set; }
    public RectangleF ModeBox { get; private set; }

    public Capsule Capsule { get; private set; }
    /// <summary>
    /// Clearing the capsule is the whole invalidation, because Layout treats a null Capsule as the
    /// signal to rebuild.
    /// </summary>
    public override void InvalidateLayout()
    {
      Capsule = null;
    }

    public override void Layout(Shape shape)
    {
      if (Capsule != null) return;
      Editor.Instance?.Canvas._layoutProcess.Start();

      var font = shape.FontWord;
      var nameDimensions = DetermineNameDimensions(font);
      var modeDimensions = DetermineModeDimensions();
      var iconDimensions = new SizeF(24, 24);

      // Boxes are stacked left to right from the pivot with paddings 4/4, 2/2 and 4/4; a parameter
      // without a name or modifiers gets a zero-size box in that slot.
      var boxes = StandardLayout.LeftToRightStack(Pivot.Y, Pivot.X,
                                                  (4, modeDimensions, 4),
                                                  (2, iconDimensions, 2),
                                                  (4, nameDimensions, 4));
      // The frame is the union of the boxes, grown to take in the pivot, then widened by 4 before
      // its sides are adjusted.
      var frame = UI.Layout.Bounds(boxes);
      frame = frame.Grow(Pivot);
      frame.Width += 4;
      frame = frame.AdjustSides(0, 1);

      // Enforces a width of at least 60: a 48-wide frame gives minWidth 12, so the frame becomes
      // 60 and every box moves right by 6, keeping the content centred.
      var minWidth = 60 - frame.Width;
      if (minWidth > 0) // Expand if super small...
      {
        frame.Width += minWidth;
        boxes[0] = boxes[0].Move(0.5f * minWidth, 0);
        boxes[1] = boxes[1].Move(0.5f * minWidth, 0);
        boxes[2] = boxes[2].Move(0.5f * minWidth, 0);
      }

      var capsule = Capsule.CreateFromInner(shape, frame);

      // Both plugs sit at the frame's vertical middle; only the Enabled activity gets normal
      // grips, and any other activity gets disabled ones.
      if (Owner.Activity == ObjectActivity.Enabled)
      {
        if (HasInlet) capsule.AddInputPlug(frame.MiddleY, GripKind.Normal);
        if (HasOutlet) capsule.AddOutputPlug(frame.MiddleY, GripKind.Normal);
      }
      else
      {
        if (HasInlet) capsule.AddInputPlug(frame.MiddleY, GripKind.Disabled);
        if (HasOutlet) capsule.AddOutputPlug(frame.MiddleY, GripKind.Disabled);
      }

      // Cached results are stored only once the capsule is complete, and setting Capsule marks the
      // layout as valid until the next invalidation.
      ModeBox = boxes[0];
      IconBox = boxes[1];
      NameBox = boxes[2];
      Capsule = capsule;
      Bounds = Capsule.Bounds;
      // Plug points are read back from the capsule's first plugs; when a plug is absent, the old
      // point is left untouched.
      if (HasInlet) Inlet = capsule.InputPlug(0).Location;
      if (HasOutlet) Outlet = capsule.OutputPlug(0).Location;
      Editor.Instance?.Canvas._layoutProcess.Stop();
    }

    /// <summary>
    /// The name is trimmed before it is measured, and the size is rounded up so fractional text
    /// widths are not clipped.
    /// </summary>
    private SizeF DetermineNameDimensions(Font font)
    {
      string name = Owner.DisplayName?.Trim();
      if (string.IsNullOrEmpty(name)) return SizeF.Empty;

      var s = font.MeasureString(name);
      return s.Ceiling();
    }

    /// <summary>
    /// Each modifier icon is 14 square with a 2 gap, so 3 icons need 3*14 + 2*2 = 46 by 14.
    /// </summary>
    private SizeF DetermineModeDimensions()
    {
      var modifiers = Owner.ModifierIcons;
      if (modifiers == null || modifiers.Count == 0) return SizeF.Empty;
      return new SizeF(modifiers.Count * 14 + (modifiers.Count - 1) * 2, 14);
    }

    /// <summary>
    /// Before the first layout there is no capsule, so the test falls back to the rectangular
    /// Bounds; afterwards it uses the capsule's slab shape.
    /// </summary>
    public override bool IsCoincident(PointF locus)
    {
      var capsule = Capsule;
      return capsule == null ? Bounds.Contains(locus, 0f) : capsule.Slab.Contains(locus);
    }
    /// <summary>
    /// A hit on a modifier icon takes priority; any other point goes to the base tooltip.
    /// </summary>
    public override bool ShowTooltipAt(PointF point)
    {
      if (!ModeBox.IsEmpty && ModeBox.Contains(point, 0f) &&
          ShowModeTooltip(point, Owner, _modeBoxes))
        return true;
      return base.ShowTooltipAt(point);
    }
    /// <summary>
    /// Needs exactly one stored rectangle per current modifier, so a count mismatch, such as
    /// modifiers changing since the last draw, shows nothing. The first rectangle that contains the
    /// point decides which modifier's icon, name and info appear.
    /// </summary>
    internal static bool ShowModeTooltip(PointF point, IParameter owner, RectangleF[] boxes)
    {
      if (boxes.IsNullOrEmpty()) return false;

      var modifiers = owner.ModifierIcons;
      if (modifiers == null || modifiers.Count == 0) return false;
      if (boxes.Length != modifiers.Count) return false;

      for (var i = 0; i < boxes.Length; i++)
      {
        if (boxes[i].Contains(point, 0f))
        {
          Frame.Show(modifiers.Icon(i),
                     modifiers.Name(i),
                     modifiers.Info(i));
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// With no modifier keys held, the first flag is true and the second false; holding any
    /// modifier key flips both. Owners that are not AbstractParameter return false and do not
    /// consume the click.
    /// </summary>
    public override bool HandleDoubleClick(PointF point)
    {
      if (Owner is AbstractParameter param)
      {
        var same = Keyboard.Modifiers == Keys.None;
        var inst = Keyboard.Modifiers != Keys.None;
        param.EditPersistentValues(same, inst);
        return true;
      }
      return false;
    }

    /// <summary>
    /// The cached capsule wins over the one passed in. Painting order is background, modifier
    /// icons, object icon, name and then foreground, so the foreground parts are drawn on top of
    /// the content.
    /// </summary>
    protected override void Draw(Context context, Skin skin, Capsule capsule)
    {
      capsule = Capsule ?? capsule;
      var shade = skin.Shades[Owner];

      DrawCapsuleBackground(context, skin, shade, capsule);
      Editor.Instance?.Canvas._iconRendering.Start();
      _modeBoxes = StandardLayout.DrawModifierIcons(context, Owner.ModifierIcons, shade.Apex, ModeBox);
      Editor.Instance?.Canvas._iconRendering.Stop();
      DrawObjectIcon(context, shade);
      DrawDisplayName(context, skin, shade);
      DrawCapsuleForeground(context, skin, shade, capsule);
    }

    private void DrawCapsuleBackground(Context context, Skin skin, Shade shade, Capsule capsule)
    {
      // Message flags are refreshed only when the state has data and the owner is not Disabled;
      // otherwise they keep their earlier values.
      var state = Owner.State;
      if (state.Data != null && Owner.Activity != ObjectActivity.Disabled)
      {
        capsule.HasInfoMessage = state.Data.Messages.RemarkCount > 0;
        capsule.HasErrorMessage = state.Data.Messages.ErrorCount > 0;
        capsule.HasWarningMessage = state.Data.Messages.WarningCount > 0;
      }

      Editor.Instance?.Canvas._capsRendering.Start();
      capsule.Draw(context.Graphics, Parts.TypicalBackground, shade, skin);
      Editor.Instance?.Canvas._capsRendering.Stop();
    }

    private void DrawCapsuleForeground(Context context, Skin skin, Shade shade, Capsule capsule)
    {
      capsule.Draw(context.Graphics, Parts.TypicalForeground, shade, skin);
    }

    /// <summary>
    /// Nothing is drawn before a layout has produced an IconBox, or when the owner has no icon.
    /// </summary>
    private void DrawObjectIcon(Context context, Shade shade)
    {
      if (IconBox.IsEmpty) return;
      var icon = Owner.Icon;
      if (icon == null) return;

      Editor.Instance?.Canvas._iconRendering.Start();
      var ctx = new IconContext(context, IconBox, shade.Apex);
      icon.Draw(ctx);
      Editor.Instance?.Canvas._iconRendering.Stop();
    }

    /// <summary>
    /// When set, this replaces the default name drawing entirely and is called even when NameBox is
    /// empty.
    /// </summary>
    protected Action<Context, Skin, Shade, RectangleF, IParameter> DrawDisplayNameOverride { get; set; }
    private void DrawDisplayName(Context context, Skin skin, Shade shade)
    {
      var over = DrawDisplayNameOverride;
      if (over != null)
      {
        over(context, skin, shade, NameBox, Owner);
        return;
      }

      if (NameBox.IsEmpty) return;
      string name = Owner.DisplayName.Trim();
      if (string.IsNullOrWhiteSpace(name)) return;

      Editor.Instance?.Canvas._textRendering.Start();
      var font = skin.Shape.FontWord;
      // The name is centred in NameBox using the skin's word font.
      context.Graphics.DrawCenteredText(NameBox.Center, font, shade.Text, name);
      Editor.Instance?.Canvas._textRendering.Stop();
    }
  }
}
