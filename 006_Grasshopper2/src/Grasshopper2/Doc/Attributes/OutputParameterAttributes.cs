/*
 * Mirrors the input parameter attributes for a parameter that acts as an output of a parent
 * object. Bounds come through AssignBounds, NameBox and ModeBox are set from outside, and Layout
 * does nothing. The single plug point is the middle of the right edge, modifier icons are drawn
 * with an extra true flag, and the name is right-aligned. Invalidation is forwarded to the parent
 * object's attributes.
 */
using System;
using System.Linq;
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Grasshopper2.UI.Skinning;
using Grasshopper2.UI.Tooltip;

namespace Grasshopper2.Doc.Attributes
{
  public class OutputParameterAttributes : Attributes<IParameter>, IParameterAttributes, IAttributes
  {
    private RectangleF[] _modeBoxes;
    private PinnedText _pinnedText;

    public OutputParameterAttributes(IParameter owner) : base(owner)
    {
      this.NameBox = RectangleF.Empty;
      this.ModeBox = RectangleF.Empty;
    }
    protected override void PivotMoved(PointF oldPivot, PointF newPivot)
    {
      base.PivotMoved(oldPivot, newPivot);
      var dx = newPivot.X - oldPivot.X;
      var dy = newPivot.Y - oldPivot.Y;
      NameBox = NameBox.Move(dx, dy);
      ModeBox = ModeBox.Move(dx, dy);
      InvalidateLayout();
    }

    /// <summary>
    /// Clears the pinned text so the name is rebuilt against the new bounds.
    /// </summary>
    public void AssignBounds(RectangleF bounds)
    {
      Bounds = bounds;
      _pinnedText = null;
    }

    public bool HasInlet => false;
    public bool HasOutlet => true;
    /// <summary>
    /// Both plug properties give the right-middle point, so callers asking for either get the
    /// single plug.
    /// </summary>
    public PointF Inlet => Outlet;
    public PointF Outlet => Bounds.MiddleRight;

    public RectangleF NameBox { get; set; }
    public RectangleF ModeBox { get; set; }

    public override void InvalidateLayout()
    {
      Owner.ParentObject?.Attributes?.InvalidateLayout();
    }

    public override bool Snappable => false;

    public override void Layout(Shape shape)
    {
    }

    public override bool ShowTooltipAt(PointF point)
    {
      // A modifier icon hit shows its tooltip through the shared helper; any other point falls
      // through to the base.
      if (ModeBox.Contains(point, 0f) &&
          FloatingParameterAttributes.ShowModeTooltip(point, Owner, _modeBoxes))
        return true;
      return base.ShowTooltipAt(point);
    }

    public override void Draw(Context context, Skin skin)
    {
      // Skipped entirely until bounds have been assigned.
      if (Bounds.IsEmpty) return;

      var shade = skin.Shades[Owner];
      Editor.Instance?.Canvas._iconRendering.Start();
      // The trailing true is the only difference from the input version's icon call.
      _modeBoxes = StandardLayout.DrawModifierIcons(context, Owner.ModifierIcons, shade.Apex, ModeBox, true);
      Editor.Instance?.Canvas._iconRendering.Stop();
      DrawName(context, skin, shade);
    }

    private void DrawName(Context context, Skin skin, Shade shade)
    {
      if (NameBox.IsEmpty) return;
      // A zero fade hides the text; a partial fade scales alpha, e.g. 0.25 turns alpha 1 into
      // 0.25; alpha under 0.01 draws nothing.
      if (skin.Fades.Text <= 0) return;

      string name = Owner.DisplayName?.Trim();
      if (string.IsNullOrWhiteSpace(name)) return;

      Color textCol = shade.Text;
      if (skin.Fades.Text < 1) textCol = textCol.WithA(textCol.A * skin.Fades.Text);
      if (textCol.A < 0.01) return;

      Editor.Instance?.Canvas._textRendering.Start();
      // A changed name discards the cached text; an unchanged name whose NameBox moved is rebased
      // instead of rebuilt.
      if (_pinnedText != null)
      {
        if (!string.Equals(_pinnedText.Text, name))
          _pinnedText = null;
        else if (_pinnedText.Frame != NameBox)
          _pinnedText = _pinnedText.Rebase(NameBox.Location);
      }
      if (_pinnedText == null)
        _pinnedText = PinnedText.Right(name, skin.Shape.FontCode, NameBox, 3);
      _pinnedText.Draw(context.Graphics, textCol);
      Editor.Instance?.Canvas._textRendering.Stop();
    }
  }
}
