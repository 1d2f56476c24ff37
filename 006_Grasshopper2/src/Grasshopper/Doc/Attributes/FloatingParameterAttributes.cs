/*
 * Lays out, hit-tests and draws a standalone parameter as a capsule holding a row of mode icons, a
 * 24×24 object icon and the display name, placed left to right, with plugs at mid-height. Layout
 * builds the capsule only while Capsule is null. Invalidate clears it, and PivotMoved shifts every
 * cached box and then invalidates, so the next Layout rebuilds around the new pivot. Draw paints
 * the background, mode icons, object icon, name and foreground in that order. It also records the
 * per-icon rectangles that ShowTooltipAt uses, so mode tooltips only work after a draw.
 */
using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.Parameters;
using Grasshopper.UI;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Primitives;
using Grasshopper.UI.Skinning;
using Grasshopper.UI.Tooltip;
using System;

namespace Grasshopper.Doc.Attributes
{
  public class FloatingParameterAttributes : Attributes<IParameter>, IParameterAttributes
  {
    #region Fields
    /// <summary>
    /// Rectangles of each mode icon from the last Draw. They are null before the first draw, and
    /// ShowModeTooltip then returns false.
    /// </summary>
    RectangleF[] _modeBoxes;
    #endregion Fields

    public FloatingParameterAttributes(IParameter owner)
      : base(owner)
    {
      NameBox = RectangleF.Empty;
      IconBox = RectangleF.Empty;
      ModeBox = RectangleF.Empty;
    }

    protected override void PivotMoved(PointF oldPivot, PointF newPivot)
    {
      // Delta is (new-old), because the Owner object will actually ask for the Pivot when
      // drawing, so we need to set that location first.

      var dx = newPivot.X - oldPivot.X;
      var dy = newPivot.Y - oldPivot.Y;

      // Translating the cached boxes keeps hit tests roughly right until the next Layout. For
      // example, a pivot moving from (10,10) to (15,8) shifts everything by (5,-2). Invalidate
      // then drops the capsule so it is rebuilt.
      Bounds = Bounds.Move(dx, dy);
      NameBox = NameBox.Move(dx, dy);
      IconBox = IconBox.Move(dx, dy);
      ModeBox = ModeBox.Move(dx, dy);
      Inlet = Inlet.Move(dx, dy);
      Outlet = Outlet.Move(dx, dy);

      Invalidate();
    }

    /// <summary>
    /// Virtual, so subclasses can drop a plug; Layout adds plugs and reads Inlet and Outlet only
    /// when these are true.
    /// </summary>
    public virtual bool HasInlet => true;
    public virtual bool HasOutlet => true;

    public PointF Inlet { get; private set; }
    public PointF Outlet { get; private set; }

    public RectangleF NameBox { get; private set; }
    public RectangleF IconBox { get; private set; }
    public RectangleF ModeBox { get; private set; }
    public Capsule Capsule { get; private set; }

    public override void Invalidate() => Capsule = null;

    public override void Layout(Shape shape)
    {
      // A cached capsule makes Layout a no-op; only Invalidate, directly or through PivotMoved,
      // forces a rebuild. Returning here happens before the timer starts, so Start and Stop stay
      // paired.
      if (Capsule != null) return;

      Editor.Instance?.Canvas._layoutProcess.Start();

      var nameSize = DetermineNameDimensions(shape.FontWord.ToEtoFont());
      var modeSize = DetermineModeDimensions();
      var iconSize = new SizeF(24, 24);

      // The parts come back in the order given, mode then icon then name, and are stored as
      // ModeBox, IconBox and NameBox below. Each tuple carries the padding around its size.
      var parts = StandardLayout.LeftToRightStack(Pivot.Y, Pivot.X,
        (4, modeSize, 4),
        (2, iconSize, 2),
        (4, nameSize, 4));

      var capsuleBounds = Grasshopper.UI.Layout.Bounds(parts);
      capsuleBounds = capsuleBounds.Grow(Pivot);
      capsuleBounds.Width += 4;
      capsuleBounds = capsuleBounds.AdjustSides(0, 1);

      // Capsules narrower than 60 are widened and their contents are shifted by half the
      // difference to stay centred. For example, a width of 46 gives extra = 14, so the width
      // becomes 60 and each part moves 7 to the right.
      const float surveyWidth = 60f;

      var extra = surveyWidth - capsuleBounds.Width;
      if (extra > 0)
      {
        capsuleBounds.Width += extra;
        parts[0] = parts[0].Move(0.5f * extra, 0);
        parts[1] = parts[1].Move(0.5f * extra, 0);
        parts[2] = parts[2].Move(0.5f * extra, 0);
      }

      var capsule = Capsule.CreateFromInner(shape, capsuleBounds);
      // Both plugs sit at the vertical middle; any activity other than Enabled gets disabled
      // grips.
      if (Owner.Activity == ObjectActivity.Enabled)
      {
        if (HasInlet) capsule.AddInputPlug(capsuleBounds.MiddleY, GripKind.Normal);
        if (HasOutlet) capsule.AddOutputPlug(capsuleBounds.MiddleY, GripKind.Normal);
      }
      else
      {
        if (HasInlet) capsule.AddInputPlug(capsuleBounds.MiddleY, GripKind.Disabled);
        if (HasOutlet) capsule.AddOutputPlug(capsuleBounds.MiddleY, GripKind.Disabled);
      }

      ModeBox = parts[0];
      IconBox = parts[1];
      NameBox = parts[2];
      Capsule = capsule;
      Bounds = Capsule.Bounds;

      // The plug positions are read back from the capsule, which places them. If a plug is absent,
      // its point keeps its previous value.
      if (HasInlet) Inlet = capsule.InputPlug(0).Location;
      if (HasOutlet) Outlet = capsule.OutputPlug(0).Location;

      Editor.Instance?.Canvas._layoutProcess.Stop();
    }

    private SizeF DetermineNameDimensions(Font font)
    {
      var text = Owner.DisplayName?.Trim();
      // Null, empty or all-whitespace names measure as zero size.
      if (string.IsNullOrEmpty(text)) return SizeF.Empty;

      return font.MeasureString(text).Ceiling();
    }

    private SizeF DetermineModeDimensions()
    {
      var modeIcons = Owner.ModeIcons;
      if (modeIcons.IsNullOrEmpty()) return SizeF.Empty;

      // Icons are 14 wide with 2-unit gaps. For example, three icons give 3·14 + 2·2 = 46 by 14.
      return new SizeF(modeIcons.Length * 14 + (modeIcons.Length - 1) * 2, 14);
    }

    public override bool IsCoincident(PointF locus)
    {
      var capsule = Capsule;
      // Before the first layout there is no capsule, so the plain bounds rectangle is used for hit
      // testing.
      if (capsule == null) return Bounds.Contains(locus, 0f);

      return capsule.Slab.Contains(locus);
    }

    public override bool ShowTooltipAt(PointF point)
    {
      if (!ModeBox.IsEmpty && ModeBox.Contains(point, 0f) && ShowModeTooltip(point, Owner, _modeBoxes))
        return true;

      return base.ShowTooltipAt(point);
    }

    /// <summary>
    /// Shared with the input and output attributes. The box count must equal the current mode
    /// count, so boxes from a draw with a different number of modes are ignored rather than matched
    /// to the wrong icon. The first box containing the point wins.
    /// </summary>
    internal static bool ShowModeTooltip(PointF point, IParameter owner, RectangleF[] boxes)
    {
      if (boxes.IsNullOrEmpty()) return false;

      var modes = owner.ModeIcons;
      if (modes.IsNullOrEmpty()) return false;
      if (boxes.Length != modes.Length) return false;

      // The user is over the modifier key icons
      // Find the one under the mouse.
      for (var i = 0; i < boxes.Length; i++)
      {
        if (!boxes[i].Contains(point, 0f)) continue;

        Frame.Show(modes[i].Icon, modes[i].Name, modes[i].Info);
        return true;
      }

      return false;
    }

    public override bool HandleDoubleClick(PointF point)
    {
      if (Owner is AbstractParameter p)
      {
        // Exactly one flag is true: the first when no modifier key is held, the second when any
        // modifier is held.
        p.EditPersistentValues(Eto.Forms.Keyboard.Modifiers == Eto.Forms.Keys.None, Eto.Forms.Keyboard.Modifiers != Eto.Forms.Keys.None);
        return true;
      }

      return false;
    }

    protected override void Draw(Context context, Skin skin, Capsule capsule)
    {
      // Prefers this object's own laid-out capsule, falling back to the one passed in when layout
      // has not run.
      capsule = Capsule ?? capsule;

      var shade = skin.Shades[Owner];
      DrawCapsuleBackground(context, skin, shade, capsule);

      Editor.Instance?.Canvas._iconRendering.Start();
      _modeBoxes = StandardLayout.DrawModifierIcons(context, Owner.ModeIcons, shade.Apex, ModeBox, false); // _modeBoxes can be empty if no modeicons!
      Editor.Instance?.Canvas._iconRendering.Stop();

      DrawObjectIcon(context, shade);
      DrawDisplayName(context, skin, shade);
      DrawCapsuleForeground(context, skin, shade, capsule);
    }

    private void DrawCapsuleBackground(Context context, Skin skin, Shade shade, Capsule capsule)
    {
      var state = Owner.State;
      // The message flags are refreshed only when solution data exists and the object is not
      // disabled; otherwise they keep their earlier values.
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

    private void DrawObjectIcon(Context context, Shade shade)
    {
      if (IconBox.IsEmpty) return;

      var icon = Owner.Icon;
      if (icon == null) return;

      Editor.Instance?.Canvas._iconRendering.Start();
      var iconContext = new IconContext(context, IconBox, shade.Apex);
      icon.Draw(iconContext);
      Editor.Instance?.Canvas._iconRendering.Stop();
    }


    #region shared hack.

    /// <summary>
    /// When set, this replaces the default name drawing entirely. It runs even when NameBox is
    /// empty and receives NameBox and the owner.
    /// </summary>
    protected Action<Context, Skin, Shade, RectangleF, IParameter> DrawDisplayNameOverride { get; set; } = null;
    private void DrawDisplayName(Context context, Skin skin, Shade shade)
    {
      var drawOverride = DrawDisplayNameOverride;
      if (drawOverride != null)
      {
        drawOverride(context, skin, shade, NameBox, Owner);
        return;
      }

      if (NameBox.IsEmpty) return;
      // Whitespace-only names draw nothing, matching the zero size they get in layout.
      var name = Owner.DisplayName.Trim();
      if (string.IsNullOrWhiteSpace(name)) return;

      Editor.Instance?.Canvas._textRendering.Start();
      var font = skin.Shape.FontWord.ToEtoFont();
      context.Graphics.DrawCenteredText(NameBox.Center, font, shade.Text, name);
      Editor.Instance?.Canvas._textRendering.Stop();
    }
    #endregion
  }
}
