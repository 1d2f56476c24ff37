/*
 * Draws and hit-tests an output parameter inside a parent object, mirroring the input attributes
 * but on the right side. The parent assigns Bounds, NameBox and ModeBox, Layout ignores the shape,
 * and Invalidate forwards to the parent's attributes. Draw paints the mode icons with their
 * right-side flag, then the right-aligned name from a cached PinnedText. The outlet is the middle
 * of the right edge, and the inlet returns the same point.
 */
using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.Parameters;
using Grasshopper.UI;
using Grasshopper.UI.Skinning;
using Grasshopper.UI.Tooltip;
using System;

namespace Grasshopper.Doc.Attributes
{
  public class OutputParameterAttributes : Attributes<IParameter>, IParameterAttributes
  {
    #region Fields
    RectangleF[] _modeBoxes;      // Bounding boxes of each modifier key
    PinnedText _pinnedText;       // Custom rendered text
    #endregion Fields

    public OutputParameterAttributes(IParameter owner)
      : base(owner)
    {
      NameBox = RectangleF.Empty;
      ModeBox = RectangleF.Empty;
    }

    protected override void PivotMoved(PointF oldPivot, PointF newPivot)
    {
      // Delta is (new-old), because the Owner object will actually ask for the Pivot when
      // drawing, so we need to set that location first.

      var dx = newPivot.X - oldPivot.X;
      var dy = newPivot.Y - oldPivot.Y;

      Bounds = Bounds.Move(dx, dy);
      NameBox = NameBox.Move(dx, dy);
      ModeBox = ModeBox.Move(dx, dy);

      // Forwarding to the parent means a pivot move makes the parent re-layout its parameters.
      Invalidate();
    }

    public void AssignBounds(RectangleF bounds)
    {
      Bounds = bounds;
      _pinnedText = null; // Also invalidate name text
    }

    public bool HasInlet => false;
    public bool HasOutlet => true;

    public PointF Inlet => Outlet; // no inlet
    public PointF Outlet => Bounds.MiddleRight;

    public RectangleF NameBox { get; set; }
    public RectangleF ModeBox { get; set; }

    public override void Invalidate() => Owner.ParentObject?.Attributes?.Invalidate();

    public override void Layout(Shape shape)
    {
      // ignore shape, not required
    }

    public override bool ShowTooltipAt(PointF point)
    {
      // The rectangles come from the last Draw, so mode tooltips need at least one draw first.
      if (ModeBox.Contains(point, 0f) && FloatingParameterAttributes.ShowModeTooltip(point, Owner, _modeBoxes))
        return true;

      return base.ShowTooltipAt(point);
    }

    public override void Draw(Context context, Skin skin)
    {
      if (Bounds.IsEmpty) return;

      var shade = skin.Shades[Owner];

      Editor.Instance?.Canvas._iconRendering.Start();
      // Passing true here, versus false for inputs, is the only difference in how the mode icons
      // are drawn.
      _modeBoxes = StandardLayout.DrawModifierIcons(context, Owner.ModeIcons, shade.Apex, ModeBox, true); // _modeBoxes can be empty if no modeicons!
      Editor.Instance?.Canvas._iconRendering.Stop();

      DrawName(context, skin, shade);
    }

    private void DrawName(Context context, Skin skin, Shade shade)
    {
      if (NameBox.IsEmpty) return;
      // A fade of zero or less hides the name; smaller fades scale the alpha, and near-transparent
      // text is skipped.
      if (skin.Fades.Text <= 0) return;

      var text = Owner.DisplayName?.Trim();
      if (string.IsNullOrWhiteSpace(text)) return;


      var textColour = shade.TextY;
      if (skin.Fades.Text < 1f) textColour = textColour.WithA(textColour.A * skin.Fades.Text);
      if (textColour.A < 0.01) return;

      Editor.Instance?.Canvas._textRendering.Start();
      // Invalidate text when name has been changed.
      if (_pinnedText != null)
      {
        // A changed name forces a rebuild, while a moved NameBox only rebases the existing text to
        // the new location.
        if (!string.Equals(_pinnedText.Text, text))
          _pinnedText = null;
        else if (_pinnedText.Frame != NameBox)
          _pinnedText = _pinnedText.Rebase(NameBox.Location);
      }

      if (_pinnedText == null)
        _pinnedText = PinnedText.Right(text, skin.Shape.FontCode.ToEtoFont(), NameBox, 3f);

      _pinnedText.Draw(context.Graphics, textColour);
      Editor.Instance?.Canvas._textRendering.Stop();
    }
  }
}
