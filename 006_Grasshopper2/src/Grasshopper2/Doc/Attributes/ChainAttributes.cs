/*
 * Lays out and draws a chain component as a row of its link icons instead of a single icon, and
 * shows a tooltip for whichever link icon the cursor is over. LayoutCentralBox first caches the
 * link icons through EnsureIcons, then widens the central box and computes one 24×24 box per icon.
 * DrawIcon and ShowTooltipAt both read those cached arrays. Chains with fewer than two links leave
 * both arrays null, so this class draws no icons for them and falls back to the base tooltip.
 */
using Eto.Drawing;
using Grasshopper2.Components.Standard;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Primitives;
using Grasshopper2.UI.Skinning;
using Grasshopper2.UI.Tooltip;
using System;
using System.Linq;

namespace Grasshopper2.Doc.Attributes;

public sealed class ChainAttributes : ComponentAttributes
{
  /// <summary>
  /// Icons and their hit boxes share an index, and that index is also the one passed to
  /// Chain.ObjectFromIndex.
  /// </summary>
  IIcon[]? _icons;
  RectangleF[]? _boxes;

  // Maintaining &  life cycle

  public ChainAttributes(Chain chain)
    : base(chain)
  {
  }

  // Attribute layout

  private void EnsureIcons()
  {
    // The icons are captured only on the first call where _icons is null, so later layouts reuse
    // the same icon array.
    if (_icons is null)
    {
      var chain = (Chain)Owner!;

      int count = chain.Links.Count();
      if (count >= 2)
      {
        _icons = new IIcon[count];
        _boxes = new RectangleF[count];

        int index = 0;
        foreach (var obj in chain.Links)
          _icons[index++] = obj.Icon;
      }
    }
  }

  public override bool ShowTooltipAt(PointF point)
  {
    // The boxes array is null before layout and for chains shorter than two; use the base tooltip then.
    if (_boxes is null)
      return base.ShowTooltipAt(point);
    for (int i = 0; i < _boxes.Length; i++)
    {
      if (_boxes[i].Contains(point))
      {
        // Box i maps back to link i of the chain; if no object is found there, the search
        // continues and may end in the base tooltip.
        var docObject = ((Chain)Owner!).ObjectFromIndex(i);
        if (docObject is not null)
        {
          Frame.Show(docObject.Icon, docObject.Nomen.Name, docObject.Nomen.Info);
          return true;
        }
      }
    }  
    return base.ShowTooltipAt(point);
  }

  protected override void LayoutCentralBox(Font font)
  {
    base.LayoutCentralBox(font);
    EnsureIcons();
    if (_boxes is null)
      return;

    // The width is 24 per icon, 2 px of margin on each side and a 4 px gap between neighbours; for
    // three icons that gives 72 + 4 + 8 = 84.
    int bbWidth = _icons!.Length * 24;
    int bbMargin = 4;
    int bbPad = (_icons.Length -1) * 2 * 2;
    int numWidth = bbWidth + bbMargin + bbPad;
    CentralBox = RectangleF.FromCenter(CentralBox.Center, new SizeF(numWidth, CentralBox.Height));

    float centerY = CentralBox.MiddleY;
    float bbX = CentralBox.Left;

    // Starting 2 px in and stepping 28 px places three boxes at Left+2..26, Left+30..54 and
    // Left+58..82, leaving the 2 px right margin.
    bbX += 2;
    for (int i = 0; i < _icons.Length; i++)
    {
      _boxes[i] = RectangleF.FromCenter(new PointF(bbX + 12, centerY), new SizeF(24, 24));
      bbX += 24;
      bbX += 4;
    }

    ContentBox = CentralBox.AdjustSides(-2);
  }

  protected override void DrawContent(Context context, Skin skin, Capsule capsule, Shade shade)
  {
    DrawIcon(context, skin, capsule, shade);
  }

  protected override void DrawIcon(Context context, Skin skin, Capsule capsule, Shade shade)
  {
    if (_icons is null)
      return;

    // Each box is scaled by the skin's icon fade factor, and icons are skipped entirely while that
    // factor is zero or less.
    if (skin.Fades.Icon > 0)
    {
      Editor.Instance?.Canvas._iconRendering.Start();
      for (int i = 0; i < _icons.Length; i++)
      {
        var icon = _icons[i];
        var box  = _boxes![i];
        box = box.Scale(skin.Fades.Icon);
        icon.Draw(new IconContext(context, box, shade.Apex));
      }
      Editor.Instance?.Canvas._iconRendering.Stop();
    }


    using var white = new Pen(new Color(1, 1, 1, 0.5f), 1);
    using var black = new Pen(new Color(0, 0, 0, 0.1f), 1);
    {
      var top = capsule.Slab!.Apex.Top + 3;
      var bottom = capsule.Slab!.Apex.Bottom - 3;
      for (int i = 1; i < _boxes!.Length; i++)
      {
        var x = _boxes[i].Left;
        context.Graphics.DrawLine(black, x - 3, top, x - 3, bottom);
        context.Graphics.DrawLine(white, x - 2, top, x - 2, bottom);
      }
    }
  }
}
