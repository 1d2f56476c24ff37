using System;
using System.Reflection;

using Eto.Drawing;
using Eto.Forms;

using Grasshopper2.Diagnostics;


namespace Grasshopper2.UI.Skinning
{
  /// <summary>
  /// A borderless Eto window shaped like a card: continuous rounded corners, a soft
  /// shadow that lets the canvas show through, and a thin outline.
  /// </summary>
  /// <remarks>
  /// The window is turned transparent by reaching into the platform's native window
  /// through reflection.
  /// </remarks>
  internal static class BorderlessPopup
  {
    /// <summary>Card corner radius, in device-independent pixels.</summary>
    public const float CornerRadius = 10f;

    /// <summary>Gap between the card edge and the card content, in device-independent pixels.</summary>
    public const int ContentInset = 6;

    // Width of the painted shadow around the card, in pixels.
    const int PaintedReach = 8;

    // The painted shadow falls as if from a light above.
    const float ShadowDrop = 2f;

    /// <summary>Margin around the card in which a shadow can be painted; none on macOS.</summary>
    public static int ShadowMargin => global::Eto.Platform.Instance.IsMac ? 0 : PaintedReach;

    /// <summary>
    /// Reach of a continuous round corner, in multiples of its radius: the distance along
    /// each edge at which the arc starts, so the straight edges meet it tangentially.
    /// </summary>
    const float Reach = 1.52866471f;

    // Control points (x, y) of the three corner Béziers, in multiples of the radius,
    // blending into the straight edges tangentially, with the mid-corner pulled in.
    static readonly float[] Corner =
    {
      1.52866471f, 0.00000000f,
      1.08849298f, 0.00000000f,
      0.86840695f, 0.00000000f,
      0.63149380f, 0.07491139f,
      0.37282383f, 0.16905956f,
      0.16905956f, 0.37282383f,
      0.07491139f, 0.63149380f,
      0.00000000f, 0.86840695f,
      0.00000000f, 1.08849298f,
      0.00000000f, 1.52866471f,
    };

    /// <summary>
    /// Size of the window for content of this size: the content plus the inset and the
    /// shadow margin on each side.
    /// </summary>
    public static Size FrameSize(Size content, int inset = ContentInset)
    {
      // Inset and margin apply on both sides, e.g. 6 and 8 add 28 to each dimension.
      int outside = 2 * (inset + ShadowMargin);
      return content + new Size(outside, outside);
    }

    /// <summary>
    /// Dress the window as a card: the body fills it, wrapped in a card with the
    /// continuous corners, shadow and outline, and a gap of
    /// <paramref name="inset" /> before the content.
    /// </summary>
    public static void Dress(Form form, Control content, Size size, float radius = CornerRadius, int inset = ContentInset)
    {
      int margin = ShadowMargin;
      size = FrameSize(size, inset);

      var card = new Drawable
      {
        BackgroundColor = Colors.Transparent,
        Content = content,
        Size = size,
        Padding = new Padding(inset + margin),
      };

      card.Paint += (sender, e) =>
      {
        // Outline one device pixel wide, placed on pixel centres.
        var screen = card.ParentWindow?.Screen ?? global::Eto.Forms.Screen.PrimaryScreen;
        // Logical pixel size is at least 1 here, so the outline is one device pixel wide or
        // thinner, never wider than a logical pixel.
        float pixel = 1f / Math.Max(1f, screen?.LogicalPixelSize ?? 1f);
        // The box sits inside the shadow margin and is shifted half a pixel so the outline stroke
        // falls on whole pixels.
        var box = new RectangleF(
          margin + 0.5f * pixel,
          margin + 0.5f * pixel,
          card.Width - 2 * margin - pixel,
          card.Height - 2 * margin - pixel);

        e.Graphics.PixelOffsetMode = PixelOffsetMode.Half;
        // No margin means no room to paint; on macOS the native window shadow is used instead.
        if (margin > 0)
          PaintShadow(e.Graphics, box, radius, margin);

        using (var shape = ContinuousRoundRect(box, radius))
        using (var outline = new Pen(new Color(0f, 0f, 0f, 0.42f), pixel))
        {
          e.Graphics.FillPath(SystemColors.Control, shape);
          e.Graphics.DrawPath(outline, shape);
        }
      };

      form.WindowStyle = WindowStyle.None;
      form.ShowInTaskbar = false;
      form.Resizable = false;
      form.Padding = 0;
      form.BackgroundColor = Colors.Transparent;
      form.Content = card;
      form.ClientSize = size;

      // Must come after the style and content are set, because the native window may not be
      // available earlier.
      MakeTransparent(form);
    }

    /// <summary>The card's contour, blending tangentially into the four edges.</summary>
    public static GraphicsPath ContinuousRoundRect(RectangleF box, float radius)
    {
      // Keep the two arcs' combined reach within a small box too.
      radius = Math.Min(radius, Math.Min(box.Width, box.Height) / (2f * Reach));
      float reach = Reach * radius;

      var path = new GraphicsPath();
      path.MoveTo(box.Left + reach, box.Top);
      path.LineTo(box.Right - reach, box.Top);
      AddCorner(path, new PointF(box.Right, box.Top), new SizeF(-1, 0), new SizeF(0, 1), radius);
      path.LineTo(box.Right, box.Bottom - reach);
      AddCorner(path, new PointF(box.Right, box.Bottom), new SizeF(0, -1), new SizeF(-1, 0), radius);
      path.LineTo(box.Left + reach, box.Bottom);
      AddCorner(path, new PointF(box.Left, box.Bottom), new SizeF(1, 0), new SizeF(0, -1), radius);
      path.LineTo(box.Left, box.Top + reach);
      AddCorner(path, new PointF(box.Left, box.Top), new SizeF(0, 1), new SizeF(1, 0), radius);
      path.CloseFigure();
      return path;
    }

    static void AddCorner(GraphicsPath path, PointF corner, SizeF a, SizeF b, float radius)
    {
      PointF At(int index)
      {
        // Offsets run along a and b, the two directions pointing into the box from this corner, so
        // one table serves all four corners.
        float u = Corner[2 * index] * radius;
        float v = Corner[2 * index + 1] * radius;
        return new PointF(
          corner.X + a.Width * u + b.Width * v,
          corner.Y + a.Height * u + b.Height * v);
      }

      // The three Béziers share end points 3 and 6, so the corner is one unbroken curve from point
      // 0 to point 9.
      path.AddBezier(At(0), At(1), At(2), At(3));
      path.AddBezier(At(3), At(4), At(5), At(6));
      path.AddBezier(At(6), At(7), At(8), At(9));
    }

    /// <summary>
    /// The soft shadow: light shells spreading out from the card's shape into the margin, so
    /// the shadow follows its rounded corners. Each shell is fully contained in the previous one.
    /// </summary>
    static void PaintShadow(Graphics graphics, RectangleF box, float radius, int reach)
    {
      // The light falls from above, so the shadow lands below the card.
      box.Offset(0f, ShadowDrop);
      // Painted from the widest shell inward, so the overlapping faint fills add up to the darkest
      // shade nearest the card.
      for (int i = reach; i >= 1; --i)
      {
        // t rises towards the card, e.g. with a reach of 8 the outer shell has t of 1/9 and the
        // inner one 8/9.
        float t = 1f - (float)i / (reach + 1);
        // The radius grows with each shell so the offset shape keeps the same corner style.
        using (var shell = ContinuousRoundRect(RectangleF.Inflate(box, i, i), radius + i))
        {
          var shade = new Color(0f, 0f, 0f, 0.045f * t * t);
          graphics.FillPath(shade, shell);
        }
      }
    }

    /// <summary>
    /// The platform's native root window (NSWindow, WPF <c>Window</c>) is reached through
    /// reflection, on macOS and WPF platforms only.
    /// </summary>
    static void MakeTransparent(Form form)
    {
      try
      {
        var native = form.ControlObject;
        if (native == null)
          return;

        if (global::Eto.Platform.Instance.IsMac)
          MakeTransparentMac(native);
        else if (global::Eto.Platform.Instance.IsWpf)
          MakeTransparentWpf(native);
      }
      catch (Exception ex)
      {
        // If this fails the popup still works, only without a transparent background.
        Logger.Add(ex, "BorderlessPopup.MakeTransparent()");
      }
    }

    static void MakeTransparentMac(object native)
    {
      var type = native.GetType();
      // Each property is looked up by name and skipped when absent, so a platform type without it
      // is left alone.
      type.GetProperty("IsOpaque")?.SetValue(native, false, null);
      var background = type.GetProperty("BackgroundColor");

      // NSColor.Clear, as a property of the declared color type.
      var clear = background?.PropertyType.GetProperty("Clear", BindingFlags.Public | BindingFlags.Static)?.GetValue(null, null);
      if (clear != null)
        background.SetValue(native, clear, null);

      // The shadow is left to the native window, which is why no margin is painted on macOS.
      type.GetProperty("HasShadow")?.SetValue(native, true, null);
    }

    static void MakeTransparentWpf(object native)
    {
      var type = native.GetType();
      // Transparency must be allowed before a transparent background has any effect.
      type.GetProperty("AllowsTransparency")?.SetValue(native, true, null);
      var background = type.GetProperty("Background");

      // Brushes.Transparent, from the same assembly as the property's type.
      var transparent = background?.PropertyType.Assembly.GetType("System.Windows.Media.Brushes")
        ?.GetProperty("Transparent", BindingFlags.Public | BindingFlags.Static)?.GetValue(null, null);
      if (transparent != null)
        background.SetValue(native, transparent, null);
    }
  }
}
