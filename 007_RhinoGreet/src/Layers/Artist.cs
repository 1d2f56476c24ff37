#nullable enable
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

using Eto.Drawing;

using Rhino.Resources;
using Rhino.Resources.Assets.Rhino.Eto;
using Rhino.Runtime;

using RhinoGreet.Models;

namespace RhinoGreet.Layers
{
  /// <summary>
  /// Centralized <see cref="Graphics"/> operations for <see cref="GreetForm"/>
  /// </summary>
  internal static class Artist
  {
    #region Bitmaps

    /// <summary>
    /// Bitmap cache keyed by resource id and dark-theme flag; entries live for the process and are
    /// never disposed or evicted, so every caller shares the same instance and must not dispose it.
    /// </summary>
    static readonly ConcurrentDictionary<(string, bool), Bitmap> s_bitmaps =
      new ConcurrentDictionary<(string, bool), Bitmap>();

    /// <summary>
    /// Icon cache keyed by resource id, requested size and dark-theme flag; a Size.Empty key and a
    /// sized key for the same resource are separate entries.
    /// </summary>
    static readonly ConcurrentDictionary<(string, Size, bool), Icon> s_icons =
      new ConcurrentDictionary<(string, Size, bool), Icon>();

    static string LogoResourceId => ResourceIds.Greet_RhinoHeadPng;

    /// <summary>
    /// On Windows, returns a copy of the <see cref="Bitmap"/>, optionally disposing the original.
    /// </summary>
    public static Bitmap? Detach(Bitmap? bitmap, bool owned = false)
    {
      // Off Windows the original bitmap is returned as is, so with owned set it is not disposed
      // there either.
      if (bitmap is null || !HostUtils.RunningOnWindows) return bitmap;
      // The clone covers the full bitmap, so its size always matches the source.
      var clone = bitmap.Clone(new Rectangle(bitmap.Size));
      if (owned) bitmap.Dispose();
      return clone;
    }

    /// <summary>
    /// Rebuilds the icon from per-frame bitmap copies, keeping each frame's scale; yields null when
    /// no frame could be copied.
    /// </summary>
    static Icon? Detach(Icon? icon)
    {
      if (icon is null || !HostUtils.RunningOnWindows) return icon;
      var list = new List<IconFrame>();
      foreach (var frame in icon.Frames)
      {
        var copy = Detach(frame.Bitmap);
        if (copy is not null) list.Add(new IconFrame(frame.Scale, copy));
      }
      // An empty frame list gives null rather than an Icon with no frames.
      return list.Count > 0 ? new Icon(list) : default;
    }

    /// <summary>
    /// Size.Empty asks for the resource at its native size, which is cached apart from sized
    /// requests.
    /// </summary>
    static Eto.Drawing.Image? GetImage(Theme theme, string resourceId) => GetIcon(resourceId, Size.Empty, theme.IsDark);

    /// <summary>
    /// GetOrAdd may run the factory more than once under contention, but only one result is stored;
    /// a null result is cached too, so a missing resource is not looked up again.
    /// </summary>
    static Icon? GetIcon(string resourceId, Size size, bool dark) => s_icons.GetOrAdd((resourceId, size, dark), key => Detach(Icons.TryGet(key.Item1, key.Item2, key.Item3)));

    /// <summary>
    /// The detached copy is what gets cached, never the bitmap returned by the resource lookup.
    /// </summary>
    static Bitmap? GetBitmap(string resourceId, bool dark) => s_bitmaps.GetOrAdd((resourceId, dark), key => Detach(Bitmaps.TryGet(key.Item1, Size.Empty, key.Item2)));

    /// <summary>
    /// Draws a cached bitmap scaled to fit inside box while keeping its aspect ratio, centered on
    /// both axes.
    /// </summary>
    static void DrawReduced(Graphics graphics, Theme theme, string resourceId, RectangleF box)
    {
      var back = GetBitmap(resourceId, theme.IsDark);
      if (back is null) return;
      var mode = graphics.ImageInterpolation;
      // High interpolation is only for this draw; the caller's mode is restored afterwards.
      graphics.ImageInterpolation = ImageInterpolation.High;
      // For example, a 200x100 bitmap in a 100x100 box draws at 100x50 with a 25 pixel top offset.
      graphics.DrawImage(back, Ruler.FitCenter(new RectangleF(0, 0, back.Width, back.Height), box));
      graphics.ImageInterpolation = mode;
    }

    /// <summary>
    ///  Renders the opening image for the specified template card.
    /// </summary>
    public static void DrawFileImage(Graphics graphics, Theme theme, GreetFile file, int x, int y)
    {
      Eto.Drawing.Image? back = default;
      // Every file kind currently falls to the default branch and gets the document image.
      switch (file.Kind)
      {
        default:
          back = GetImage(theme, ResourceIds.Greet_RhinoDocPng);
          break;
      }
      if (back is not null)
      {
        // Drawn at native size with no scaling; x and y are the top-left corner.
        graphics.DrawImage(back, x, y);
      }
    }
    #endregion
    #region Logo

    /// <summary>
    /// Fetches the "Rhino" logotype.
    /// </summary>
    public static void DrawLogoTypeImage(Graphics graphics, Theme theme, Rectangle box)
    {
      // The icon is requested at box size, so each distinct box size adds its own cache entry.
      var back = GetIcon(ResourceIds.RhinoLogoTypeSvg, box.Size, theme.IsDark);
      if (back is not null)
      {
        graphics.DrawImage(back, box.X, box.Y, box.Width, box.Height);
      }
    }

    /// <summary>
    /// Fetches the official Rhino logo.
    /// </summary>
    public static void DrawLogoImage(Graphics graphics, Theme theme, Rectangle box)
      => DrawReduced(graphics, theme, LogoResourceId, box);

    /// <summary>
    /// Fetches the release webimage logo.
    /// </summary>
    public static void DrawReleaseLogoImage(Graphics graphics, Theme theme, Rectangle box)
      => DrawReduced(graphics, theme, ResourceIds.Greet_RhinoHeadPng, box);
    #endregion
    #region License

    /// <summary>
    /// Fetches an icon to convey validity of an Evaluation license.
    /// </summary>
    public static void DrawLicenseBadge(Graphics graphics, Theme theme, Rectangle box, bool valid)
    {
      var resource = valid ? ResourceIds.Greet_LicenseValidPng : ResourceIds.Greet_LicenseExpiredPng;
      var back = GetImage(theme, resource);
      if (back is not null)
      {
        graphics.DrawImage(back, box.X, box.Y, box.Width, box.Height);
      }
    }

    /// <summary>
    /// Fetches the heart icon for non-commercial licenses.
    /// </summary>
    public static void DrawLicenseHeart(Graphics graphics, Theme theme, Rectangle box)
    {
      var back = GetImage(theme, ResourceIds.Greet_LicenseHeartPng);
      if (back is not null)
      {
        graphics.DrawImage(back, box.X, box.Y, box.Width, box.Height);
      }
    }

    /// <summary>
    /// Fetches the key icon for activating commercial licenses.
    /// </summary>
    public static void DrawLicenseKey(Graphics graphics, Theme theme, Rectangle box)
    {
      var back = GetImage(theme, ResourceIds.Greet_LicenseKeyPng);
      if (back is not null)
      {
        graphics.DrawImage(back, box.X, box.Y, box.Width, box.Height);
      }
    }

    /// <summary>
    /// Draws a progress 'pie' to visualize the time remaining until expiration..
    /// </summary>
    /// <remarks>
    /// The visualization transposes the remaining time with a clockface icon.
    /// The pie portion represents the time remaining, and is colored
    /// according to the expiration warning.
    /// </remarks>
    public static void DrawClock(Graphics graphics, Theme theme, Rectangle box, ExpireWarning warning, int percent)
    {
      // The clock is a square sized by the shorter side of box and anchored at its top-left
      // corner, not centered.
      var diameter = (float)Math.Min(box.Width, box.Height);
      var square = new RectangleF(box.X, box.Y, diameter, diameter);

      // Anti-aliasing is switched on for the pie, ring and ticks, then restored at the end.
      var aa = graphics.AntiAlias;
      graphics.AntiAlias = true;

      using var faint = new SolidBrush(theme.GetExpireColor(warning));
      using var pen = new Pen(theme.InkGray, 1.4f);
      using var brush = new SolidBrush(theme.InkGray);

      // percent maps linearly to degrees: 25 gives 90, 100 gives a full circle; values above 100
      // or below 0 are passed through unclamped.
      float portion = 360f * (float)percent / 100f;
      // A start angle of -90 puts the pie's start at twelve o'clock.
      graphics.FillPie(faint, square.X, square.Y, square.Width, square.Height, -90, portion);

      using var thicken = new Pen(theme.InkGray, 3);
      graphics.DrawEllipse(thicken, square.X, square.Y, square.Width, square.Height);

      // Clock 'fixings'
      float fixingWidth = 14;
      // The 14 pixel crown sits 6 pixels above the square, so it paints outside box unless the
      // caller leaves room.
      graphics.FillRectangle(brush, square.X + ((square.Width - fixingWidth) / 2), square.Y - 6, fixingWidth, 6);
      fixingWidth = 6;
      // The 6 pixel stem spans from 2 pixels above the top edge to 4 below, joining the crown to
      // the ring.
      graphics.FillRectangle(brush, square.X + ((square.Width - fixingWidth) / 2), square.Y - 2, fixingWidth, 6);

      // Clock 'ticks'
      var centerX = square.X + (square.Width / 2f);
      var centerY = square.Y + (square.Height / 2f);
      // Ticks end 4 pixels inside the ring and are 5 pixels long; 30 degree steps give 12 ticks.
      var radius = (square.Width / 2f) - 4f;
      var inner = radius - 5f;
      for (int i = 0; i < 360; i += 30)
      {
        var radians = (double)i * Math.PI / 180.0;
        float cos = (float)Math.Cos(radians), sin = (float)Math.Sin(radians);
        graphics.DrawLine(pen, centerX + inner * cos, centerY + inner * sin,
          centerX + radius * cos, centerY + radius * sin);
      }

      graphics.AntiAlias = aa;
    }

    /// <summary>
    /// Draws a progress bar in response to configured <paramref name="fill"/> and <paramref name="bar"/> colors, and
    /// the relative <paramref name="progress"/> proportion between 0.0 and 1.0.
    /// </summary>
    public static void DrawProgressBar(Graphics graphics, Rectangle box, Color fill, Color bar, float progress)
    {
      // progress is not clamped; a value above 1 draws past the box's right edge and a negative
      // value gives a negative width.
      var width = Convert.ToInt32(box.Width * progress);
      using (var brushFill = new SolidBrush(fill))
      using (var brushBar = new SolidBrush(bar))
      {
        // The full track is filled first so the bar painted after it stays on top.
        graphics.FillRectangle(brushFill, box);
        graphics.FillRectangle(brushBar, box.X, box.Y, width, box.Height);
      }
    }
    #endregion
    #region Look

    /// <summary>
    /// Draws the prompt container.
    /// </summary>
    public static void DrawPromptBox(Graphics graphics, Theme theme, Rectangle box, string header)
    {
      using (var brush = new SolidBrush(theme.PromptFill))
      using (var pen = new Pen(theme.Border))
      {
        graphics.FillRectangle(brush, box);
        // Width and height are reduced by one so the one pixel border stays inside box.
        graphics.DrawRectangle(pen, box.X, box.Y, box.Width - 1, box.Height - 1);
        using (var brushInk = new SolidBrush(theme.Ink))
        {
          // The header is placed one PromptBoxPadding in from the top-left corner and is neither
          // wrapped nor clipped.
          int x = box.X + Ruler.PromptBoxPadding, y = box.Y + Ruler.PromptBoxPadding;
          graphics.DrawText(theme.FontLarge, brushInk, x, y, header);
        }
      }
    }

    /// <summary>
    /// Draws the prompt button.
    /// </summary>
    public static void DrawPromptButton(Graphics graphics, Theme theme, Rectangle box, string text, bool hover)
    {
      // Empty or inverted boxes draw nothing.
      if (box.Width <= 0 || box.Height <= 0) return;
      void draw()
      {
        var font = theme.FontPrimary;
        var size = Ruler.MeasureSize(font, text);
        // Vertical centering uses the scaled font line height, not the measured text height.
        float x = box.X + ((box.Width - size.Width) / 2f), y = box.Y + ((box.Height - Ruler.MeasureHeight(font)) / 2f);
        using var brushInk = new SolidBrush(theme.PromptButtonInk);
        graphics.DrawText(font, brushInk, x, y, text);
      };
      using var brush = new SolidBrush(hover ? theme.PromptButtonHover : theme.PromptButton);
      graphics.FillRectangle(brush, box);
      if (hover)
      {
        using var pen = new Pen(theme.PromptButtonBorder);
        graphics.DrawRectangle(pen, box.X, box.Y, box.Width - 1, box.Height - 1);
      }
      // The label is drawn last so it sits above the fill and the hover border.
      draw();
    }

    /// <summary>
    /// Draws a prominent push button comprising a rendered text string with an
    /// antialiased background fill and a border.
    /// </summary>
    /// <remarks>
    /// Use for distinguished calls-to-action such as the License Manager's
    /// purchase and activate buttons, where the surrounding theme colors serve a
    /// semantic purpose. Pair with <see cref="DrawQuietButton"/> for lower
    /// emphasis companions.
    /// </remarks>
    public static void DrawPushButton(Graphics graphics, Theme theme, Rectangle box, string text, bool hover)
    {
      // Empty or inverted boxes draw nothing, and anti-aliasing is left unchanged.
      if (box.Width <= 0 || box.Height <= 0) return;
      var aa = graphics.AntiAlias;
      graphics.AntiAlias = true;
      // The fill is drawn before the border so the outline stays visible over it.
      DrawRoundedBoxFilled(graphics, box, hover ? theme.LicenseButtonHover : theme.LicenseButton);
      DrawRoundedBox(graphics, box, theme.LicenseButtonBorder);
      var font = theme.FontPrimary;
      var size = Ruler.MeasureSize(font, text);
      float x = box.X + ((box.Width - size.Width) / 2f), y = box.Y + ((box.Height - Ruler.MeasureHeight(font)) / 2f);
      using var brushInk = new SolidBrush(theme.LicenseButtonInk);
      graphics.DrawText(font, brushInk, x, y, text);
      graphics.AntiAlias = aa;
    }

    /// <summary>
    /// Draws a understated push button comprising a rendered text string
    /// with low-opacity foreground color that has been applied to both
    /// the antialiased background fill and the antialiased border.
    /// </summary>
    /// <remarks>
    /// Use for de-emphasized actions that are paired with a more distinguished
    /// <see cref="DrawPushButton(Graphics, Theme, Rectangle, string, bool)"/>
    /// or, in this platform, as a modern close-button surface.
    /// </remarks>
    public static void DrawQuietButton(Graphics graphics, Theme theme, Rectangle box, string text, Color ink, bool hover)
    {
      if (box.Width <= 0 || box.Height <= 0) return;
      var aa = graphics.AntiAlias;
      graphics.AntiAlias = true;
      // The fill and border alpha both go up on hover: 0.08 to 0.22 for the fill, 0.4 to 0.7 for
      // the border.
      DrawRoundedBoxFilled(graphics, box, new Color(ink, hover ? 0.22f : 0.08f));
      DrawRoundedBox(graphics, box, new Color(ink, hover ? 0.7f : 0.4f));
      var font = theme.FontMedium;
      var size = Ruler.MeasureSize(font, text);
      float x = box.X + ((box.Width - size.Width) / 2f), y = box.Y + ((box.Height - Ruler.MeasureHeight(font)) / 2f);
      using var brushInk = new SolidBrush(ink);
      graphics.DrawText(font, brushInk, x, y, text);
      graphics.AntiAlias = aa;
    }

    /// <summary>
    /// Draws a crossed frame box.
    /// </summary>
    public static void DrawFrame(Graphics graphics, Theme theme, Rectangle box, bool debug)
    {
      // Forwards the rectangle's components to the coordinate overload.
      DrawFrame(graphics, theme, box.X, box.Y, box.Width, box.Height, debug);
    }

    /// <summary>
    /// Draws a crossed frame box.
    /// </summary>
    public static void DrawFrame(Graphics graphics, Theme theme, int x, int y, int width, int height, bool debug)
    {
      using var pen = new Pen(debug ? Colors.Red : Colors.Black);
      // Diagonals run to x+width and y+height, one pixel past the rectangle outline drawn below.
      int right = x + width, bottom = y + height;
      graphics.DrawLine(pen, x, y, right, bottom);
      graphics.DrawLine(pen, x, bottom, right, y);
      graphics.DrawRectangle(pen, x, y, width - 1, height - 1);
    }

    /// <summary>
    /// Draws an antialiased rounded-rectangle outline.
    /// </summary>
    public static void DrawRoundedBox(Graphics graphics, Rectangle box, Color color)
    {
      // The corner radius is fixed at 4 for every rounded box.
      using var pen = new Pen(new SolidBrush(color)); using var path = CreateRoundedBox(box, 4);
      graphics.DrawPath(pen, path);
    }

    /// <summary>
    /// Draws an antialiased rounded-rectangle outline.
    /// </summary>
    public static void DrawRoundedBox(Graphics graphics, int x, int y, int width, int height, Color color)
    {
      using var pen = new Pen(new SolidBrush(color)); using var path = CreateRoundedBox(x, y, width, height, 4);
      graphics.DrawPath(pen, path);
    }

    /// <summary>
    /// Fills an antialiased rounded-rectangle.
    /// </summary>
    public static void DrawRoundedBoxFilled(Graphics graphics, Rectangle box, Color color)
    {
      using var fill = new SolidBrush(color); using var path = CreateRoundedBox(box, 4);
      graphics.FillPath(fill, path);
    }

    /// <summary>
    /// Fills an antialiased rounded-rectangle.
    /// </summary>
    public static void DrawRoundedBoxFilled(Graphics graphics, int x, int y, int width, int height, Color color)
    {
      using var fill = new SolidBrush(color); using var path = CreateRoundedBox(x, y, width, height, 4);
      graphics.FillPath(fill, path);
    }

    /// <summary>
    /// Creates a rounded-rectangle graphics path with uniform arc <paramref name="radius"/>.
    /// </summary>
    public static GraphicsPath CreateRoundedBox(Rectangle box, int radius)
      => CreateRoundedBox(box.X, box.Y, box.Width, box.Height, radius);

    /// <summary>
    /// Creates a rounded-rectangle graphics path with uniform arc <paramref name="radius"/>.
    /// </summary>
    public static GraphicsPath CreateRoundedBox(int x, int y, int width, int height, int radius)
    {
      var path = new GraphicsPath();
      // The arc box is twice the radius; a box smaller than that in either direction makes corner
      // arcs overlap.
      int diameter = radius << 1;
      var arc = new Rectangle(x, y, diameter, diameter);
      // Corners are added clockwise from top-left, each a 90 degree sweep, and CloseFigure joins
      // the last corner back to the first.
      path.AddArc(arc, 180f, 90f);
      // The right edge is x plus width, unlike the minus-one outlines drawn elsewhere in this
      // class.
      int right = x + width; arc.X = right - diameter; path.AddArc(arc, 270f, 90f);
      int bottom = y + height; arc.Y = bottom - diameter; path.AddArc(arc, 0f, 90f);
      arc.X = x; path.AddArc(arc, 90f, 90f);
      path.CloseFigure();
      return path;
    }
    #endregion
  }
}
