using Eto.Drawing;
using Eto.Forms;
using Grasshopper2;
using Grasshopper2.Diagnostics;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Framework;
using Grasshopper2.UI;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Icon;
using Rhino.Runtime;
using Rhino.UI;
using System;

namespace GrasshopperPlugin
{
  public sealed class Banner : Form
  {
    private readonly Drawable _content;
    private readonly string _build;
    private readonly string _version;
    private readonly Bitmap _image;
    private readonly Bitmap _signature;
    private readonly FontFamily _font;
    /// <summary>
    /// Eto colour components are fractions, so these byte values become 0..1 channels used by the
    /// blend in the constructor.
    /// </summary>
    private readonly Color _back = Color.FromArgb(234, 230, 227, 255);
    private readonly Color _fore = Color.FromArgb(50, 55, 35, 255);
    private readonly Color _mean;
    private bool _closing;
    private bool _dragging;
    private PointF _dragOffset;
    /// <summary>
    /// Latest plugin loading snapshot; it is replaced by each plugin event and read by the icon and
    /// progress drawing during paint.
    /// </summary>
    private Plugins _state;
    private static readonly TimeSpan ViewDuration = TimeSpan.FromSeconds(30);
    /// <summary>
    /// Each view is a circle in bitmap pixel space plus a rotation in degrees; the circle is mapped
    /// onto the fixed on-screen canvas circle. A radius of 1020 shows most of the image, while 300
    /// zooms in on a detail.
    /// </summary>
    private readonly (CircleF box, float rot)[] _views =
    {
        (new CircleF( 930f, 670f, 1020f), +20f),
        (new CircleF( 690f, 280f,  400f), +10f),
        (new CircleF( 310f, 410f,  400f),   0f),
        (new CircleF( 670f, 500f,  300f), -10f),
        (new CircleF( 870f, 700f,  300f), -30f),
        (new CircleF(1310f, 970f,  400f),   0f),
        (new CircleF(1130f, 340f,  300f),  +5f)
    };
    private int _viewIndex;
    /// <summary>
    /// Label opacity in 0..1, derived from the current view radius by ImageMapping and read by
    /// DrawAnatomicalLabels in the same paint.
    /// </summary>
    private float _animationFade;
    /// <summary>
    /// MinValue marks that no transition has started yet; ViewProgress then reports 1.0, so the
    /// first non-auto-close paint immediately starts a transition.
    /// </summary>
    private DateTime _viewStart = DateTime.MinValue;
    private (CircleF box, float rot) _viewA;
    private (CircleF box, float rot) _viewB;
    private RectangleF _signatureFrame;
    /// <summary>
    /// Icon slots as (col, row), ordered along anti-diagonals where col+row is constant, so icons
    /// fill the grid from one corner outward. There are 45 slots; any further plugins get no icon.
    /// </summary>
    private readonly (int col, int row)[] _iconGrid =
    {
        (0,0),(0,1),(1,0),(2,0),(1,1),
        (0,2),(0,3),(1,2),(2,1),(3,0),
        (4,0),(3,1),(2,2),(1,3),(0,4),
        (0,5),(1,4),(2,3),(3,2),(4,1),
        (4,2),(3,3),(2,4),(1,5),(0,6),
        (0,7),(1,6),(2,5),(3,4),(4,3),
        (4,4),(3,5),(2,6),(1,7),(0,8),
        (1,8),(2,7),(3,6),(4,5),(4,6),
        (3,7),(2,8),(3,8),(4,7),(4,8),
    };
    public Banner(bool autoClose, Window window)
    {
      // With no owner window and no Rhino main window, the banner is centred on the primary screen
      // instead. Subtracting BannerHeight on X works because it equals half of BannerWidth.
      window ??= RhinoEtoApp.MainWindow;
      if (window is null)
      {
        var screen = Screen.PrimaryScreen;
        if (screen is not null)
          Location = new Point(
            (int)screen.Bounds.Center.X - BannerHeight,
            (int)screen.Bounds.Center.Y - (int)(BannerHeight / 2.0));
      }
      else
      {
        Location = new Point(
          window.Bounds.Center.X - BannerHeight,
          window.Bounds.Center.Y - (int)(BannerHeight / 2.0));
      }

      Padding = 0;
      Width = BannerWidth;
      Height = BannerHeight;
      AutoClose = autoClose;
      Topmost = true;
      Resizable = false;
      ShowActivated = false;
      ShowInTaskbar = false;
      WindowStyle = WindowStyle.None;
      _content = new Drawable();
      _content.Paint += ContentPaintHandler;
      Content = _content;

      // The initial state is read before events are attached, so the first paint can draw progress
      // even if no event ever fires.
      _state = PluginServer.State;
      if (autoClose)
      {
        // Only auto-close banners listen for plugin events; CloseBanner detaches these same
        // handlers again.
        PluginServer.PluginScoped += PluginStateChangedHandler;
        PluginServer.PluginLoaded += PluginStateChangedHandler;
        PluginServer.PluginFailed += PluginStateChangedHandler;
        _ = StatusBar.ShowProgressMeter(0, 100, "GH2 Loading", true, true);
      }

      _font = LoadFont();
      _build = LoadBuild();
      // Version text and signature are only loaded for a banner opened manually, so an auto-close
      // banner never shows them and _signature stays null.
      _version = AutoClose ? string.Empty : LoadVersion();
      _image = LoadBannerImage();
      _signature = AutoClose ? null : LoadSignature();
      _mean = new Color(0.4f * _back.R + 0.6f * _fore.R, 0.4f * _back.G + 0.6f * _fore.G, 0.4f * _back.B + 0.6f * _fore.B);
      // Both ends start at the first view, so any blend before the first transition yields that
      // view unchanged.
      _viewA = _views[0];
      _viewB = _views[0];
      MouseDown += MouseDownHandler;
      MouseMove += MouseMoveHandler;
      MouseUp += MouseUpHandler;
      // Unsubscribes painting and frees the bitmaps once the window closes, so a pending delayed
      // invalidate cannot paint with disposed images.
      Closed += (sender, e) => DisposeImages();
    }

    public const int BannerWidth = 500;
    public const int BannerHeight = 250;

    /// <summary>
    /// Loads the embedded font from the assembly resources and falls back to the small standard
    /// serif family when the stream is missing or cannot be read as a font. The stream is disposed
    /// right after the family is built from it.
    /// </summary>
    private static FontFamily LoadFont()
    {
      var assembly = typeof(Banner).Assembly;
      var uri = Folders.TryFindResourceUri(assembly, "Alice-Regular.ttf");
      var stream = Folders.GetResourceAsStream(assembly, uri);
      if (stream is not null)
      {
        var family = FontFamily.FromStreams(stream);
        stream.Dispose();
        if (family != null)
          return family;
        Logger.Add(Level.Warning, "Alice embedded font failed to load. Reverting to default.");
      }

      return StandardFonts.Serif(FontSize.Small).Family;
    }

    private static string LoadBuild()
    {
      return Instances.BuildDate.ToString("yyyy-MM-dd, HH:mm").ToLowerInvariant();
    }

    private static string LoadVersion()
    {
      var ver = Instances.FileVersion;
      // The major part is fixed at 2; only minor, build and revision come from the file version.
      return $"2.{ver.Minor}.{ver.Build}.{ver.Revision}";
    }

    internal static Bitmap LoadBannerImage()
    {
      var assembly = typeof(Banner).Assembly;
      var uri = Folders.TryFindResourceUri(assembly, "Grasshopper.png");
      return Folders.GetResourceAsBitmap(assembly, uri);
    }

    /// <summary>
    /// Loads the signature bitmap and halves the alpha of every pixel so it appears
    /// semi-transparent. The loop locks the bitmap once and edits pixels in place.
    /// </summary>
    private static Bitmap LoadSignature()
    {
      var assembly = typeof(Banner).Assembly;
      var uri = Folders.TryFindResourceUri(assembly, "Signature_Illustrator.png");
      var bitmap = Folders.GetResourceAsBitmap(assembly, uri);

      // apply a uniform alpha to the entire bitmap
      using var data = bitmap.Lock();
      for (int x = 0; x < bitmap.Width; x++)
      {
        for (int y = 0; y < bitmap.Height; y++)
        {
          var col = data.GetPixel(x, y);
          col.A *= 0.5f;
          data.SetPixel(x, y, col);
        }
      }

      return bitmap;
    }

    private void DisposeImages()
    {
      _content.Paint -= ContentPaintHandler;
      _image?.Dispose();
      _signature?.Dispose();
    }

    public bool AutoClose
    {
      get;
    }

    /// <summary>
    /// Detaches the plugin handlers before closing so no further state changes reach a closed
    /// window.
    /// </summary>
    private void CloseBanner()
    {
      PluginServer.PluginScoped -= PluginStateChangedHandler;
      PluginServer.PluginLoaded -= PluginStateChangedHandler;
      PluginServer.PluginFailed -= PluginStateChangedHandler;
      Close();
    }

    private void MouseDownHandler(object sender, MouseEventArgs e)
    {
      if (e.Buttons == MouseButtons.Middle)
      {
        _dragging = true;
        // Stores the offset from the cursor to the window corner in screen coordinates, so
        // MouseMoveHandler can keep that offset while dragging.
        _dragOffset = Location - Mouse.Position;
        return;
      }

      // Any non-middle click closes the banner; a click inside the last drawn signature rectangle
      // first opens a link in the OS browser.
      if (_signatureFrame.Contains(e.Location, 0f))
        Folders.ShowUrlInOsBrowser("http://www.illustrator.example/");
      Close();
    }

    private void MouseMoveHandler(object sender, MouseEventArgs e)
    {
      if (_dragging)
      {
        var pnt = Mouse.Position;
        pnt.X += _dragOffset.X;
        pnt.Y += _dragOffset.Y;
        // Coordinates are truncated to whole pixels, and Location is only written when it actually
        // changes, to avoid needless window moves.
        var loc = new Point((int)pnt.X, (int)pnt.Y);
        if (Location != loc)
          Location = loc;
      }
    }

    private void MouseUpHandler(object sender, MouseEventArgs e)
    {
      _dragging = false;
    }

    private void PluginStateChangedHandler(object sender, PluginEventArgs e)
    {
      _state = e.State;
      // LoadingProgress is a 0..1 fraction, so 0.37 becomes 37 for the status bar meter; the meter
      // is hidden once it reaches 100.
      int pct = (int)(_state.LoadingProgress * 100);
      if (pct >= 100)
        StatusBar.HideProgressMeter();
      else
        _ = StatusBar.UpdateProgressMeter(pct, true);
      _content.Invalidate();
      // Runs one iteration of the UI event loop so the invalidated banner can repaint before the
      // event handler returns.
      Application.Instance?.RunIteration();
    }

    /// <summary>
    /// Linearly interpolates centre, radius and rotation. A factor of 0 returns a and 1 returns b;
    /// for example, 0.25 between radii 400 and 300 gives 375.
    /// </summary>
    private static (CircleF box, float rot) Blend((CircleF box, float rot) a, (CircleF box, float rot) b, float factor)
    {
      float inverted = 1.0f - factor;
      float complete = 0.0f + factor;
      float x = inverted * a.box.Centre.X + complete * b.box.Centre.X;
      float y = inverted * a.box.Centre.Y + complete * b.box.Centre.Y;
      float r = inverted * a.box.Radius + complete * b.box.Radius;
      float rot = inverted * a.rot + complete * b.rot;
      return (new CircleF(x, y, r), rot);
    }

    private void ContentPaintHandler(object sender, PaintEventArgs e)
    {
      var rect = new Rectangle(0, 0, _content.Width - 1, _content.Height - 1);
      e.Graphics.Clear(_back);
      e.Graphics.AddNoise(default(NoiseFlavour), 0.02f, rect);
      DrawCopyrightMessage(e.Graphics);
      DrawZoologicalImage(e.Graphics);
      DrawSignature(e.Graphics);
      DrawNameAndVersion(e.Graphics);
      DrawPluginIcons(e.Graphics);
      DrawLoadingProgress(e.Graphics);
      e.Graphics.DrawRectangle(_fore, rect);
      // Each paint schedules the next invalidate, forming a continuous redraw loop that drives the
      // view animation until the window closes.
      _ = new DelayedMethod(_content.Invalidate, TimeSpan.FromMilliseconds(30));
    }

    private Font Font(float sizeInWinPoints, FontStyle style)
    {
      if (HostUtils.RunningOnOSX)
        sizeInWinPoints *= 4.0f / 3.0f; // the alice font just needs to be bigger on mac
      return new Font(_font, sizeInWinPoints, style);
    }

    private void DrawCopyrightMessage(Graphics graphics)
    {
      var font = Font(10f, FontStyle.None);
      var year = Math.Max(2021, DateTime.UtcNow.Year);
      var msg = $"Copyright © 2009-{year} Robert TelteRa & Associates";
      var size = font.MeasureString(msg);
      graphics.DrawText(font, _mean, new PointF(_content.Width - size.Width - 5, _content.Height - size.Height - 6), msg);
    }

    private void DrawSignature(Graphics graphics)
    {
      if (_signature is null) return;
      // The signature is drawn at one sixteenth of its pixel size, with integer division, and this
      // rectangle is remembered for hit-testing clicks.
      _signatureFrame = new RectangleF(5, 5, _signature.Width / 16, _signature.Height / 16);
      graphics.DrawImage(_signature, new RectangleF(0, 0, _signature.Width, _signature.Height), _signatureFrame);
    }

    private void DrawZoologicalImage(Graphics graphics)
    {
      if (_image is null) return;
      // The view is computed before a transition is advanced, so the frame on which progress
      // reaches 1 still shows the end of the old transition.
      var view = ImageMapping();
      if (!AutoClose && ViewProgress() >= 1.0)
      {
        // Advancing wraps around the view list. The new transition starts from the previous
        // target, so consecutive transitions join without a jump.
        _viewIndex = (_viewIndex + 1) % _views.Length;
        _viewA = _viewB;
        _viewB = _views[_viewIndex];
        _viewStart = DateTime.UtcNow;
      }

      var canvas = new CircleF(90f, 125f, 125f);
      DrawImageAndLabels(graphics, _image, view.box, canvas, view.rot);
    }

    private (CircleF box, float rot) ImageMapping()
    {
      var view = _views[0];
      if (AutoClose)
        return view;

      // The linear progress is eased out, so each transition moves quickly at first and slows
      // toward the target view.
      float x = (float)MotionEquations.Blend(Motion.EaseOut, ViewProgress());
      view = Blend(_viewA, _viewB, x);

      _animationFade = view.box.Radius;
      // Radius 400 or smaller gives full label opacity, 600 or larger gives none, and values in
      // between fade linearly; for example, radius 500 gives 0.5. Zoomed-out views therefore hide
      // the labels.
      _animationFade = _animationFade.Map(400, 600, 1, 0).Clip(0, 1);

      return view;
    }

    private double ViewProgress()
    {
      if (_viewStart == DateTime.MinValue)
        return 1.0;
      else
        return (double)(DateTime.UtcNow - _viewStart).Ticks / (double)ViewDuration.Ticks;
    }

    private void DrawNameAndVersion(Graphics graphics)
    {
      using var font1 = Font(35f, FontStyle.Bold);
      var ver = Instances.FileVersion;
      var msg = $"Grasshopper 2.{ver.Minor}";
      var size1 = font1.MeasureString(msg);
      graphics.DrawText(font1, _fore, new PointF(_content.Width - size1.Width - 10, 0), msg);

      // The build line starts below the title's ascent plus its own height, with a fixed 12 pixel
      // lift on macOS.
      int y = (int)font1.Ascent;

      // The build text font is rescaled so the build string is as wide as the sample "er 2a" in
      // the title font. For example, if the sample is 80 pixels wide and the build text 100, the
      // ratio is 0.8 and the font shrinks to 80%. Differences within 1% are ignored.
      var timeSize2 = font1.MeasureString("er 2a");
      var font2 = Font(10f, FontStyle.Bold);
      var size2 = font2.MeasureString(_build);
      float ratio = timeSize2.Width / size2.Width;
      if (ratio < 0.99f || ratio > 1.01f)
      {
        font2 = new Font(font2.Family, font2.Size * ratio, font2.FontStyle);
        size2 = font2.MeasureString(_build);
      }

      y += (int)size2.Height;

      if (HostUtils.RunningOnOSX)
        y -= 12;
      // The X position uses the sample width, so after rescaling the build text's right edge lines
      // up with the title.
      graphics.DrawText(font2, _fore, new PointF(_content.Width - timeSize2.Width - 10, y), _build);

      if (!string.IsNullOrWhiteSpace(_version))
      {
        // draw version on second row
        var size = font2.MeasureString(_version);
        y += (int)size.Height;
        graphics.DrawText(font2, _fore, new PointF(_content.Width - size.Width - 10, y), _version);
      }
    }

    private void DrawLoadingProgress(Graphics graphics)
    {
      if (_state is null) return;
      float progress = _state.LoadingProgress;
      graphics.FillRectangle(_fore, 0, _content.Height - 5, _content.Width * progress, 5);

      // The close is scheduled only once, guarded by _closing, and runs 250 ms later so the full
      // bar is visible briefly. The 0.999 threshold tolerates rounding below exactly 1.
      if (AutoClose && !_closing && progress >= 0.999)
      {
        _closing = true;
        _ = new DelayedMethod(CloseBanner, TimeSpan.FromMilliseconds(250));
      }
    }


    /// <summary>
    /// Only auto-close banners show icons. Slot (col, row) maps col to Y and row to X leftward from
    /// the right edge in 28 pixel steps, so slot (1,2) lands at (408, 98). Icons are 24 pixels,
    /// leaving a 4 pixel gap.
    /// </summary>
    private void DrawPluginIcons(Graphics graphics)
    {
      if (!AutoClose)
        return;

      var plugins = _state;
      if (plugins is null)
        return;

      const int SF = 28;
      int right = 464;
      int top   = 70;

      var context = new IconContext(Context.CreateFromGraphics(graphics, _back), Rectangle.Empty, _back);
      int x = 0;
      foreach (var plugin in plugins.LoadedPlugins)
      {
        if (x >= _iconGrid.Length)
          break;

        try
        {
          var icon = plugin.Icon;
          if (icon is not null)
          {
            var (c, r) = _iconGrid[x];
            int loc_x = right - r * SF;
            int loc_y = top + c * SF;
            icon.Draw(context.Modify(new Rectangle(loc_x, loc_y, 24, 24)));
            // The slot counter only advances when an icon is drawn, so plugins without an icon or
            // whose drawing throws leave no gap.
            x++;
          }
        }
        catch (Exception e)
        {
          // A failing plugin icon is logged with the plugin type name and skipped, so one plugin
          // cannot stop the banner from painting.
          Logger.Add(e, $"{nameof(Banner)}.{nameof(DrawPluginIcons)}({plugin.GetType().FullName})");
        }
      }
    }

    private void DrawImageAndLabels(Graphics graphics, Bitmap bitmap, CircleF from, CircleF to, float angle)
    {
      // The transform is saved and restored around the image, so the labels, which use bitmap
      // pixel coordinates, follow the same pan, zoom and rotation.
      graphics.SaveTransform();

      var combinedTransform = TransformedMatrix(from, to, angle);
      graphics.MultiplyTransform(combinedTransform);

      graphics.DrawImage(bitmap, new PointF(0, 0));

      DrawAnatomicalLabels(graphics);

      graphics.RestoreTransform();
    }

    /// <summary>
    /// Builds a matrix that scales about the source circle's centre by the radius ratio, moves that
    /// centre onto the target centre, then rotates about the target centre. For the first view, 125
    /// / 1020 gives a scale of about 0.12.
    /// </summary>
    private static IMatrix TransformedMatrix(CircleF from, CircleF to, float angle)
    {
      float scaleFactor = to.Radius / from.Radius;
      var scaleAtOriginalCenter = Matrix.FromScaleAt(new SizeF(scaleFactor, scaleFactor), from.Centre);
      var translation = Matrix.FromTranslation(to.Centre.X - from.Centre.X, to.Centre.Y - from.Centre.Y);
      var rotationAtTargetCenter
        = Matrix.FromRotationAt(angle, to.Centre);

      var combinedMatrix = Matrix.Create();
      combinedMatrix.Append(scaleAtOriginalCenter);
      combinedMatrix.Append(translation);
      combinedMatrix.Append(rotationAtTargetCenter);
      return combinedMatrix;
    }

    private void DrawAnatomicalLabels(Graphics graphics)
    {
      float alpha = 0.5f * _animationFade;

      // Labels are skipped entirely when nearly invisible.
      if (alpha < 0.01f) return;

      var color = _fore.WithA(alpha);

      var font = Eto.Drawing.Fonts.Serif(20, FontStyle.Italic, FontDecoration.None);

      foreach (var (text, point, anchor) in AnatomicalLabels())
      {
        // Each anchor point is nudged 5 pixels away from its leader line so the text does not
        // touch the line end.
        var p = point;
        switch (anchor)
        {
          case TextAnchor.UpperLeft:
            p = p.Move(5, 0);
            break;
          case TextAnchor.UpperRight:
            p = p.Move(-5, 0);
            break;
          case TextAnchor.LowerMiddle:
            p = p.Move(0, -5);
            break;
        }
        graphics.DrawAnchoredText(font, color, text, anchor, p);
      }

      using var pen = new Pen(color, 2);
      foreach (var pointsArr in AnatomicalLines())
        graphics.DrawLines(pen, pointsArr);
    }

    /// <summary>
    /// Label points are in bitmap pixel coordinates and coincide with the first point of the
    /// matching leader polylines in AnatomicalLines.
    /// </summary>
    private static (string text, Point point, TextAnchor anchor)[] AnatomicalLabels()
    {
      return new[]
      {
        ("1a. Compound eye",        new Point(760, 160), TextAnchor.UpperLeft),
        ("1b. Ocellus",             new Point(760,  60), TextAnchor.UpperLeft),
        ("2. Antenna",              new Point(300, 340), TextAnchor.UpperRight),
        ("3. Palp",                 new Point(580, 500), TextAnchor.UpperRight),
        ("4a. Femur",               new Point(790, 660), TextAnchor.UpperRight),
        ("4b. Tibia",               new Point(860, 780), TextAnchor.UpperRight),
        ("4c. Tarsus",              new Point(940, 840), TextAnchor.UpperRight),
        ("5. Spiracles",            new Point(1040,920), TextAnchor.UpperRight),
        ("6a. Sternite",            new Point(1140,1100), TextAnchor.UpperRight),
        ("6b. Tergite",             new Point(1430, 790), TextAnchor.UpperLeft),
        ("7. Ovipositor",           new Point(1470, 920), TextAnchor.LowerMiddle),
        ("8. Tympanum",             new Point(1090, 140), TextAnchor.UpperLeft),
      };
    }

    /// <summary>
    /// Leader polylines in bitmap pixel coordinates, drawn with the same faded colour as the
    /// labels; several labels have more than one line.
    /// </summary>
    private static PointF[][] AnatomicalLines()
    {
      return new[]
      {
        new[] { new PointF(760, 160), new Point(720, 160), new Point(660, 250)  },
        new[] { new PointF(760,  60), new Point(720,  60), new Point(600, 240)  },
        new[] { new PointF(300, 340), new Point(340, 340), new Point(400, 430)  },
        new[] { new PointF(580, 500), new Point(670, 500)                       },
        new[] { new PointF(790, 660), new Point(900, 660)                       },
        new[] { new PointF(860, 780), new Point(930, 780), new Point(980, 730)  },
        new[] { new PointF(940, 840), new Point(990, 840), new Point(1020, 820) },
        new[] { new PointF(1000, 770), new Point(990, 780), new Point(1050,860), new Point(1070,860) },
        new[] { new PointF(1040, 920), new Point(1250, 920)                     },
        new[] { new PointF(1080, 920), new Point(1240, 840)                     },
        new[] { new PointF(1080, 920), new Point(1220, 780)                     },
        new[] { new PointF(1140, 1100), new Point(1190, 1100), new Point(1280, 1030) },
        new[] { new PointF(1430, 790), new Point(1300, 790)                     },
        new[] { new PointF(1470, 920), new Point(1470, 970), new Point(1360, 1050) },
        new[] { new PointF(1090, 140), new Point(1050, 140), new Point(960, 440) },
      };
    }
  }
}
