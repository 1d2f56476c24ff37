using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Icon;
using IconContext = Grasshopper2.UI.Icon.IconContext;

namespace Grasshopper2.Doc.Attributes;

/// <summary>
/// Provides some standardized constants for layouts.
/// </summary>
public static class StandardLayout
{
  /// <summary>
  /// The size of any icon on a standard layout
  /// </summary>
  public const int IconSize = 24;

  /// <summary>
  /// The amount of padding between an icon and its edge
  /// </summary>
  public const int IconPadding = 2;

  /// <summary>
  /// The padding between an icon and the name 
  /// </summary>
  public const int NamePadding = 4;

  /// <summary>
  /// The minimum width of any parameter tile, excluding pins
  /// </summary>
  public const int ParameterMinWidth = 60;

  /// <summary>
  /// The minimum height of any parameter tile, excluding pins.
  /// </summary>
  public const int ParameterMinHeight = 20;

  /// <summary>
  /// The height of any floating pin
  /// </summary>
  public const int PinFloatingHeight = 20;

  /// <summary>
  /// The height of any attached pin region
  /// </summary>
  public const int PinAttachedHeight = 20;

  /// <summary>
  /// The padding inside component groups
  /// </summary>
  public const int GroupPadding = 14;

  /// <summary>
  /// The height of the component group name bar
  /// </summary>
  public const int GroupNameBar = 18;

  /// <summary>
  /// The width of the special button on the right edge of components.
  /// </summary>
  public const int SpecialButtonWidth = 14;

  /// <summary>
  /// The size of a modifier icon.
  /// </summary>
  public const int ModsSize = 14;

  /// <summary>
  /// The outside padding between modifier icons and the edge of a tile.
  /// </summary>
  public const int ModsPadding = 4;

  /// <summary>
  /// The space between modifier icons in a modifier icon region.
  /// </summary>
  public const int ModsSpacing = 2;

  /// <summary>
  /// The preferred width for large objects
  /// </summary>
  public const int LargeObjectWidth = 240;

  /// <summary>
  /// The preferred height for large objects
  /// </summary>
  public const int LargeObjectHeight = 120;

  /// <summary>
  /// Get a list of left-to-right aligned stacked rectangles.
  /// </summary>
  /// <param name="axis">Vertical axis.</param>
  /// <param name="boundary">Horizontal starting point.</param>
  /// <param name="elements">Each rectangle</param>
  /// <returns></returns>
  public static RectangleF[] LeftToRightStack(float axis, float boundary, params (float LeftPadding, SizeF Size, float RightPadding)[] elements)
  {
    // Each rectangle is centred vertically on the axis, and each stacked one starts where the
    // previous one ended.
    RectangleF[] above = new RectangleF[elements.Length];
    float padding = 0f;
    for (int i = 0; i < elements.Length; ++i)
    {
      SizeF size = elements[i].Size;

      // An element with no width collapses to a zero-width rectangle at the current boundary, and
      // it doesn't advance the boundary or change the carried padding.
      if (size.Width <= 0.0f)
      {
        above[i] = RectangleF.FromSides(boundary, axis - 0.5f * size.Height, boundary, axis + 0.5f * size.Height);
        continue;
      }

      // Adjacent paddings overlap rather than add, so the gap is the larger of the two. For
      // example, a right padding of 4 followed by a left padding of 2 gives a gap of 4, not 6. The
      // first element's left padding always applies, because the carried padding starts at zero.
      float left = boundary + Maths.Max(padding, elements[i].LeftPadding);
      above[i] = RectangleF.FromSides(left, axis - 0.5f * size.Height, left + size.Width, axis + 0.5f * size.Height);
      boundary = above[i].Right;
      // The right padding carries over to compete with the next element's left padding.
      padding = elements[i].RightPadding;
    }
    return above;
  }

  /// <summary>
  /// Get a list of right-to-left aligned stacked rectangles.
  /// </summary>
  /// <param name="axis">Vertical axis.</param>
  /// <param name="boundary">Horizontal starting point.</param>
  /// <param name="elements">Each rectangle</param>
  /// <returns></returns>
  public static RectangleF[] RightToLeftStack(float axis, float boundary, params (float LeftPadding, SizeF Size, float RightPadding)[] elements)
  {
    RectangleF[] above = new RectangleF[elements.Length];
    float padding = 0f;
    for (int i = 0; i < elements.Length; ++i)
    {
      SizeF size = elements[i].Size;

      if (size.Width <= 0.0f)
      {
        above[i] = RectangleF.FromSides(boundary, axis - 0.5f * size.Height, boundary, axis + 0.5f * size.Height);
        continue;
      }

      // This mirrors the left-to-right case. Stacking runs leftward from the boundary, so the
      // element's right padding competes with the previous element's left padding.
      float right = boundary - Maths.Max(padding, elements[i].RightPadding);
      above[i] = RectangleF.FromSides(right - size.Width, axis - 0.5f * size.Height, right, axis + 0.5f * size.Height);
      boundary = above[i].Left;
      // The left padding carries over because the next element sits further left.
      padding = elements[i].LeftPadding;
    }
    return above;
  }

  /// <summary>
  /// Get the modifier icon region size.
  /// </summary>
  /// <param name="icons">The icons being drawn.</param>
  /// <returns>The modifier icon region size.</returns>
  public static SizeF MeasureModifierIcons(ModifierIcons icons)
  {
    if (icons is null || icons.Count == 0) return SizeF.Empty;
    // N icons with N-1 gaps between them. For example, 3 icons give 3*14 + 2*2 = 46 wide by 14
    // high.
    return new SizeF(icons.Count * ModsSize + (icons.Count - 1) * ModsSpacing, ModsSize);
  }

  /// <summary>
  /// Draws modifier icons in a tile.
  /// </summary>
  /// <param name="context">The drawing context.</param>
  /// <param name="icons">The icons to draw.</param>
  /// <param name="background">The background colour of the mods region.</param>
  /// <param name="bounds">The bounds of the modifier icon region.</param>
  /// <param name="leftToRight">The direction of the icon stack.</param>
  /// <returns>Rectangles for each of the posted icons.</returns>
  public static RectangleF[]? DrawModifierIcons(Grasshopper2.Eto.Drawing.Context context, ModifierIcons? icons, Color background, RectangleF bounds, bool leftToRight = false)
  {
    // An empty region and a null or empty icon set both return null rather than an empty array.
    if (bounds.IsEmpty) return null;

    if (icons is null || icons.Count == 0)
      return null;

    int size = ModsSize;

    IconContext icox = new(context, RectangleF.Empty, background);
    float padding;
    RectangleF region;
    
    if (leftToRight)
    {
      region = new(bounds.Left, bounds.Top, size, size);
      // A signed step lets one loop walk rightward or leftward. The stack is anchored at the left
      // edge or at the right edge of the bounds.
      padding = size + ModsSpacing;
    }
    else
    {
      region = new(bounds.Right - size, bounds.Top, size, size);
      padding = -(size + ModsSpacing);
    }

    // Without a control, icons switch fully on or off at the zoom threshold. With a control, the
    // animated factor blends them in between.
    float icon_factor = context.Zoom >= Settings.ZoomThresholdStandard ? 1.0f : 0.0f;
    if (context.Control is not null)
    {
      icon_factor = context.Control.AnimatedZoomFactor(UI.ZoomThreshold.Standard);
    }

    // The slot rectangles are computed independently of drawing, so they are returned even when
    // the icons are faded out.
    RectangleF[] output = new RectangleF[icons.Count];
    RectangleF bnd = region;
    for (int i = 0; i < icons.Count; ++i)
    {
      output[i] = bnd;
      bnd = bnd.Move(padding, 0);
    }
    // Icons are drawn only when they are at least faintly visible.
    if (icon_factor > 0.01f)
    {
      for (int i = 0; i < icons.Count; ++i)
      {
        icox = icox.Modify(output[i]);
        icons.Icon(i).Draw(icox);
        bnd = bnd.Move(padding, 0);
      }
    }
    // Below full zoom factor, dots fade in as the icons fade out. Their alpha is the complement of
    // the icon factor, so at a factor of 0.3 the dots are 0.7 opaque.
    if (icon_factor < 1.0f)
    {
      Color dots = icox.ResolveSpecialColour(SpecialColour.Foreground);
      dots = dots.WithA(1.0f - icon_factor);
      for (int i = 0; i < icons.Count; ++i)
      {
        // Each dot is inset 2 units on every side of its icon slot.
        context.Graphics.FillEllipse(dots, output[i].AdjustSides(-2));
      }
    }

    return output;
  }

}
