/*
 * Draws the name and modifier icons of a parameter that acts as an input of a parent object, with
 * geometry supplied from outside. AssignBounds sets Bounds, and NameBox and ModeBox are settable,
 * while Layout does nothing. InvalidateLayout forwards to the parent object's attributes, so a
 * change here makes the parent re-lay out. The single plug point is the middle of the left edge.
 * Draw records the modifier icon rectangles for tooltips and keeps a PinnedText for the name,
 * reused while the text and box stay the same.
 */
using System;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Grasshopper2.UI.Skinning;
using Grasshopper2.UI.Tooltip;

namespace Grasshopper2.Doc.Attributes
{
  public class InputParameterAttributes : Attributes<IParameter>, IParameterAttributes, IAttributes
  {
    private RectangleF[] _modeBoxes;
    private PinnedText _pinnedText;

    public InputParameterAttributes(IParameter owner) : base(owner)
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
    /// Discards the cached name text so it is rebuilt on the next draw.
    /// </summary>
    public void AssignBounds(RectangleF bounds)
    {
      Bounds = bounds;
      _pinnedText = null;
    }

    public bool HasInlet => true;
    public bool HasOutlet => false;
    /// <summary>
    /// Inlet and Outlet both return the left-middle point, so callers asking for either get the
    /// single plug.
    /// </summary>
    public PointF Inlet => Bounds.MiddleLeft;
    public PointF Outlet => Inlet;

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
      // A hit on a modifier icon shows its tooltip through the shared floating-parameter helper;
      // other points go to the base tooltip.
      if (ModeBox.Contains(point, 0f) &&
          FloatingParameterAttributes.ShowModeTooltip(point, Owner, _modeBoxes))
        return true;
      return base.ShowTooltipAt(point);
    }

    /// <summary>
    /// Behaves like the floating version: no modifier keys gives (true, false), any modifier gives
    /// (false, true).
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

    public override void Draw(Context context, Skin skin)
    {
      // Nothing is drawn until bounds have been assigned.
      if (Bounds.IsEmpty) return;

      var shade = skin.Shades[Owner];
      Editor.Instance?.Canvas._iconRendering.Start();
      _modeBoxes = StandardLayout.DrawModifierIcons(context, Owner.ModifierIcons, shade.Apex, ModeBox);
      Editor.Instance?.Canvas._iconRendering.Stop();
      DrawName(context, skin, shade);
    }

    private void DrawName(Context context, Skin skin, Shade shade)
    {
      if (NameBox.IsEmpty) return;
      // The text fade scales alpha: at 0 or below nothing is drawn, a fade of 0.5 halves the
      // alpha, and a result under 0.01 is skipped.
      if (skin.Fades.Text <= 0) return;

      string name = Owner.DisplayName?.Trim();
      if (string.IsNullOrWhiteSpace(name)) return;

      Color textCol = shade.Text;
      if (skin.Fades.Text < 1) textCol = textCol.WithA(textCol.A * skin.Fades.Text);
      if (textCol.A < 0.01) return;

      Editor.Instance?.Canvas._textRendering.Start();
      // The cached text is kept if the name is unchanged; a different name forces a rebuild, and a
      // moved NameBox rebases it to the new location.
      if (_pinnedText != null)
      {
        if (!string.Equals(_pinnedText.Text, name))
          _pinnedText = null;
        else if (_pinnedText.Frame != NameBox)
          _pinnedText = _pinnedText.Rebase(NameBox.Location);
      }
      if (_pinnedText == null)
        _pinnedText = PinnedText.Left(name, skin.Shape.FontCode, NameBox, 3);
      _pinnedText.Draw(context.Graphics, textCol);
      Editor.Instance?.Canvas._textRendering.Stop();
    }
  }
}
