/*
 * Shows search results in a popup list and keeps a floating preview window beside the indicated
 * row. OnPaint picks one of three modes: a table of query notations when ShowHints is set, a
 * scrolling ticker of tips when the list is empty, or the result rows otherwise. DrawItems records
 * each row's bounds, which the mouse handlers later hit-test, and for the indicated row it calls
 * UpdatePreview. UpdatePreview creates, updates or closes the PreviewForm. The _closing flag, set
 * on unload or when the parent window closes, stops any later paint from reopening the preview.
 */
using Eto.Forms;
using Eto.Drawing;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.Framework;
using Grasshopper.UI.Animation;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Skinning;
using Rhino.Runtime;
using System;
using Grasshopper.UI.Tooltip;

#nullable enable
namespace Grasshopper.UI.Canvas
{
  /// <summary>
  /// Displays search result in a self contained control.
  /// </summary>
  internal sealed class PopupSearchResults : FlexControl
  {
    /// <summary>
    /// Pixel height of one result row; DrawItems also uses it as the width of the square icon cell
    /// at the left of each row.
    /// </summary>
    public const int ItemHeight = 26;

    #region result type

    /// <summary>
    /// Wraps either a concrete document object (Valence fixed at int.MinValue) or a proxy with the
    /// valence of its search hit. Bounds stays empty until DrawItems paints the row, so hit tests
    /// miss any row not yet drawn.
    /// </summary>
    private sealed class Result
    {
      #region constructors

      public Result(IDocumentObject obj)
      {
        this.Bounds = RectangleF.Empty;
        this.Object = obj;
        this.Proxy = null;
        this.Icon = obj.Icon;
        this.Name = obj.Nomen;
        this.Valence = int.MinValue;
      }

      public Result(ObjectProxy proxy, int valence)
      {
        this.Bounds = RectangleF.Empty;
        this.Object = null;
        this.Proxy = proxy;
        this.Icon = proxy.Icon;
        this.Name = proxy.Nomen;
        this.Valence = valence;
      }

      #endregion

      public ObjectProxy? Proxy { get; }
      public IDocumentObject? Object { get; }
      public IIcon? Icon { get; }
      public Nomen Name { get; }
      public int Valence { get; }
      public RectangleF Bounds { get; set; }
    }

    #endregion

    #region preview form

    /// <summary>
    /// Borderless, topmost window that never takes focus. It draws a stack of objects that slide
    /// vertically; _objects, _bounds and _scrolls are parallel arrays and must always be inserted
    /// into and removed from together.
    /// </summary>
    private sealed class PreviewForm : Form
    {
      private Animated<float>[] _scrolls;
      private IDocumentObject[] _objects;
      private RectangleF[] _bounds;

      private Animated<float>? _uxW;
      private Animated<float>? _uxH;
      private Animated<float>? _uxX;
      private Animated<float>? _uxY;

      public PreviewForm(RectangleF region, IDocumentObject initialObject)
      {
        // Placeholder only; AnimateBounds below replaces it with a size and position derived from
        // the object.
        Bounds = new Rectangle(50, 50, 100, 60);
        Title = string.Empty;
        Padding = Padding.Empty;

        Topmost = true;
        AutoSize = true;
        CanFocus = false;

        Minimizable = false;
        Maximizable = false;
        ShowInTaskbar = false;
        ShowActivated = false;

        WindowStyle = WindowStyle.None;

        // Layout must run before Attributes.Bounds is read, or the stored bounds would not match
        // the drawn shape.
        initialObject.Attributes.Layout(Shape.Default);

        _objects = [initialObject];
        _bounds = [initialObject.Attributes.Bounds];
        // A finished animator at 0 means the first object is drawn centred with no slide-in.
        _scrolls = [Animators.Finished(0f, Duration.Fast, Motion.Linear)];

        var flexControl = new FlexControl()
        {
          IntegerOrigin = true,
          AllowPan = false,
          AllowZoom = false,
          AllowDrop = false,
          ResizeBehaviour = ContentResizeBehaviour.RetainOrigin,
        };

        flexControl.Draw += PaintHandler;
        // Any click closes the window; the Closing handler added in UpdatePreview then clears the
        // outer reference.
        flexControl.MouseDown += (_, __) => Close();

        Content = flexControl;

        AnimateBounds(region);
        UpdateBounds();
      }

      /// <summary>
      /// Runs only on macOS, where AnimateBounds does not set Bounds directly. Each repaint
      /// evaluates the four animators and applies the rounded integer rectangle. Bounds is assigned
      /// only when it changed, so an unchanged frame does not trigger another invalidate.
      /// </summary>
      private void UpdateBounds()
      {
        if (IsDisposed)
          return;

        if (!(HostUtils.RunningOnOSX))
          return;

        var x = _uxX.Evaluate(DateTime.UtcNow);
        var y = _uxY.Evaluate(DateTime.UtcNow);
        var w = _uxW.Evaluate(DateTime.UtcNow);
        var h = _uxH.Evaluate(DateTime.UtcNow);

        var bounds = new RectangleF(x, y, w, h).Round().ToRectangle();
        if (Bounds != bounds)
        {
          Bounds = bounds;
          Invalidate();
        }
      }

      /// <summary>
      /// Sizes the window to the newest object plus margins and places it to the left of region
      /// with a 5px gap, centred vertically. Example: bounds 100.2×40.3 gives w = 20 + round(100.7)
      /// = 121 and h = 10 + round(40.8) = 51. With region.Left 500 and MiddleY 300 this gives x =
      /// 374 and y = 274.5.
      /// </summary>
      private void AnimateBounds(RectangleF region)
      {
        var b = _bounds[0];
        var w = 18 + 2f + (float)Math.Round(b.Width + 0.5f);
        var h = 10 + (float)Math.Round(b.Height + 0.5f);
        var x = region.Left - 5f - w;
        var y = region.MiddleY - h / 2f;

        // The first call creates animators already resting at the target; later calls update the
        // existing animators with += instead of replacing them.
        if (_uxW is null || _uxH is null)
        {
          _uxW = Animators.Finished(w, Duration.Normal, Motion.EaseInOut);
          _uxH = Animators.Finished(h, Duration.Normal, Motion.EaseInOut);
        }
        else
        {
          _uxW += w;
          _uxH += h;
        }

        if (_uxX is null || _uxY is null)
        {
          _uxX = Animators.Finished(x, Duration.Normal, Motion.EaseInOut);
          _uxY = Animators.Finished(y, Duration.Normal, Motion.EaseInOut);
        }
        else
        {
          _uxX += x;
          _uxY += y;
        }


        // this crashes on MacOS for some reason
        if (!(HostUtils.RunningOnOSX))
          Bounds = new RectangleF(x, y, w, h).ToRectangle();
      }

      /// <summary>
      /// If the front entry has the same runtime type and its scroll has settled at 0, it is
      /// swapped in place without motion. Otherwise the new object is inserted in front with a
      /// scroll running from 1 to 0, and every older entry is shifted by -1. Example: showing A and
      /// pushing B of another type, B slides in while A heads for -1; PaintHandler then drops A.
      /// </summary>
      public void PushObject(RectangleF region, IDocumentObject obj)
      {
        obj.Attributes.Layout(Shape.Default);

        if (_objects.Length >= 1 && _objects[0].GetType() == obj.GetType() && _scrolls[0].Value1 == 0f)
        {
          _objects[0] = obj;
          _bounds[0] = obj.Attributes.Bounds;
        }
        else
        {

          _objects = _objects.Insert(0, obj);
          _bounds = _bounds.Insert(0, obj.Attributes.Bounds);
          _scrolls = _scrolls.Insert(0, Animators.Unfinished(1f, 0f, Duration.Fast, Motion.EaseInOut));
        }

        for (var i = 1; i < _scrolls.Length; ++i)
          _scrolls[i] += -1f;

        AnimateBounds(region);

        Invalidate();
      }

      /// <summary>
      /// Walks the arrays backwards so RemoveAt does not shift indices still to be visited. An
      /// entry is dropped once its scroll reaches -1. Otherwise it is centred and moved down by f ×
      /// (h/2 + object height/2 + 4). For example, h 51 and object height 41 give 50px per unit of
      /// f.
      /// </summary>
      private void PaintHandler(object? sender, ControlDrawEventArgs e)
      {
        if (IsDisposed)
          return;

        var context = e.Graphics.ContentContext;
        var w = e.Control.OuterBounds.Width;
        var h = e.Control.OuterBounds.Height;

        context.Graphics.Clear(SystemColors.Control.MoveTo(SystemColors.ControlText, 0.3f, useSaturation: true));

        for (var i = _objects.Length - 1; i >= 0; --i)
        {
          var f = context.Animate(_scrolls[i]);
          if (f <= -1f)
          {
            _bounds = _bounds.RemoveAt(i);
            _objects = _objects.RemoveAt(i);
            _scrolls = _scrolls.RemoveAt(i);
          }
          else
          {
            var o = _objects[i];
            var b = _bounds[i];
            var r = RectangleF.FromCenter(new PointF(w / 2f, h / 2f), _bounds[i].Size);

            if (f != 0f)
              r = r.Move(xOffset: 0f, yOffset: f * (h / 2f + b.Height / 2f + 4f));

            ObjectProxy.DrawDirect(o, context.Graphics, r, null, null, null);
          }
        }

        // Runs after drawing so that on macOS the window follows its size and position animation
        // once per repaint.
        UpdateBounds();
      }
    }

    #endregion


    #region fields

    /// <summary>
    /// Can point past the list after Clear or reload, or be -1 after SelectNext on an empty list.
    /// IndicatedObject clips it, and DrawItems simply finds no matching row.
    /// </summary>
    private int _indicated = 0;           // <-- index of current selection

    /// <summary>
    /// Results in insertion order; index 0 is drawn at the bottom of the control.
    /// </summary>
    private Result[] _list = new Result[0];
    private PreviewForm? _previewForm;

    /// <summary>
    /// Once true, UpdatePreview may still close the preview but never creates or updates one.
    /// </summary>
    private bool _closing;

    #region inear, dumbass info search area fields

    private int _infoIndex = 0;           // <-- index of current info string.
    /// <summary>
    /// Set during the crossfade part of the cycle and consumed on the first frame back in the
    /// scroll part, so _infoIndex advances once per six-second cycle.
    /// </summary>
    private bool _switch = false;         // <-- true, once after every animation running from left to right.
    private readonly DateTime _start = DateTime.UtcNow;
    private readonly string[] _info 
      = [
        "Search by full name, partial name, or name initials.",
        "For example the query 'LNP' will yield 'Line N Points'.",
        "Select adjacent results using the up and down arrow keys.",
        "Hold the '?' key to see a list of special notations.",
        "Hover over results for one second to see more details."
        ];

    /// <summary>
    /// Each tuple is drawn as left in solid colour, right faded directly after it, and info
    /// right-aligned in italics. The first tuple is drawn on the bottom line.
    /// </summary>
    private readonly (string left, string right, string? info)[] _hints =
      [
        ("any number", "", "slider"),
        ("min < max", "", "slider"),
        ("min < val < max", "", "slider"),
        ("a..b", "..#c", "numeric range"),
        ("+/-/*", " argument", "operator"),
        ("\"", "pqr\"", "text input"),
        ("//", " xyz", "single value"),
        ("{a, b", ", … }", "value list"),
        ("(x, y, z)", "", "point"),
        ("[x, y, z]", "", "vector"),
        ("angle deg/rad/°", "", "protractor"),
        ("sin", "/cos/tan/…", "trig component"),
        ("colour name", "", "swatch"),
        ("colour code", "", "swatch")
      ];

    #endregion

    #endregion

    #region init

    public PopupSearchResults()
      : base()
    {
      this.MouseLeave += MouseLeaveHandler;
      this.MouseMove += MouseMoveHandler;
      this.MouseHover += MouseHoverHandler;
      this.MouseHoverDelay = TimeSpan.FromMilliseconds(1000);
      // Starts the tip ticker at a random tip.
      _infoIndex = new Random().Next(_info.Length);

      // Both unload and the parent window closing set _closing before closing the preview, so a
      // paint that arrives late cannot open it again.
      UnLoad += (_, __) =>
      {
        _closing = true;
        UpdatePreview(RectangleF.Empty, null);
      };

      Shown += (_, __) => 
      {
        if (ParentWindow != null)
        {
          ParentWindow.Closing += (c, b) =>
          {
            _closing = true;
            UpdatePreview(RectangleF.Empty, null);
          };
        }
      };
    }

    #endregion

    /// <summary>
    /// Gets the number of results currently displayed.
    /// </summary>
    public int Count => _list.Length;

    /// <summary>
    /// Leaves _indicated untouched and does not repaint.
    /// </summary>
    public void Clear()
    {
      _list = new Result[0];
    }
    /// <summary>
    /// Appends to the current results; call Clear first to replace them.
    /// </summary>
    public void LoadObjects(params IDocumentObject[] objects)
    {
      _list = _list.Append(objects.Convert(o => new Result(o)));
      Invalidate();
    }
    public void LoadProxies (SearchResult<ObjectProxy>[] proxies)
    {
      for (var i = 0; i < proxies.Length; ++i) 
        _list = _list.Append(new Result(proxies[i].Contents, proxies[i].Valence));

      Invalidate();
    }
    /// <summary>
    /// On an empty list Math.Min yields -1.
    /// </summary>
    public void SelectNext()
    {
      _indicated = Math.Min(_list.Length - 1, _indicated + 1);
      Invalidate();
    }
    public void SelectPrev()
    {
      _indicated = Math.Max(0, _indicated - 1);
      Invalidate();
    }
    public void SelectFirst()
    {
      _indicated = 0;
      Invalidate();
    }
    public void SelectLast()
    {
      _indicated = Math.Max(0, _list.Length - 1);
      Invalidate();
    }
    public bool ShowHints { get; set; } = false;

    /// <summary>
    /// Pixel height the hints table needs. The per-line height is rounded up before it is
    /// multiplied, e.g. 18.4 + 2 + 4 = 24.4 → 25 × 14 hints = 350. DrawHints steps by the unrounded
    /// height, so the table fits inside this value.
    /// </summary>
    public int HintHeight {
      get {
        var f = HintFont;
        return (int)Math.Ceiling(f.LineHeight + f.Leading + 4f) * _hints.Length;
      }
    }

    /// <summary>
    /// Null when there are no results. For a proxy result the object comes from Emit on every
    /// access.
    /// </summary>
    public IDocumentObject? IndicatedObject
    {
      get
      {
        if (_list.Length == 0)
          return null;

        var r = _list[_indicated.Clip(0, Count - 1)];

        return r.Object ?? r.Proxy?.Emit();
      }
    }

    private void MouseLeaveHandler(object? sender, MouseEventArgs e)
    {
      Invalidate();
    }
    /// <summary>
    /// Selects the first row whose recorded bounds contain the pointer, repainting only when the
    /// selection changes. A pointer outside every row leaves the selection as it was.
    /// </summary>
    private void MouseMoveHandler(object? sender, MouseEventArgs e)
    {
      for (var i = 0; i < _list.Length; ++i)
      {
        if (_list[i].Bounds.Contains(e.Location, 0f))
        {
          if (_indicated != i)
          {
            _indicated = i;
            Invalidate();
          }
          return;
        }
      }
    }

    /// <summary>
    /// Shows the tooltip frame for the hovered row after the one-second hover delay; it is
    /// suppressed while the hints table is shown.
    /// </summary>
    private void MouseHoverHandler(object? sender, MouseHoverEventArgs e)
    {
      if (ShowHints)
        return;

      var it = _list;
      var ns = it.Length;

      for (var i = 0; i < ns; ++i) 
      {
        var resulti = it[i];
        if (resulti.Bounds.Contains(e.ContentPoint))
        {
          if (resulti.Object != null)
          {
            Frame.Show(resulti.Object.Icon, resulti.Object.Nomen.Name, resulti.Object.Nomen.Info, false, false);
          }
          else if (resulti.Proxy != null)
          {
            Frame.Show(resulti.Proxy.Icon, resulti.Proxy.Nomen.Name, resulti.Proxy.Nomen.Info, false, false);
          }
          break;
        }
      }
    }
    /// <summary>
    /// Hints take priority over both the tip ticker and the results.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
      if (ShowHints)
        DrawHints(e.Graphics);
      else if (_list.Length == 0)
        DrawInfo(e.Graphics);
      else
        DrawItems(e.Graphics);
    }

    /// <summary>
    /// Starts with the bottom row and moves up one ItemHeight per result, so later results sit
    /// higher and may end up at negative Y. The indicated row's rectangle is converted to screen
    /// coordinates so the preview can sit beside it. If no row matches _indicated, the preview is
    /// closed after the loop.
    /// </summary>
    private void DrawItems(Graphics graphics)
    {
      var context = Context.CreateFromGraphics(graphics);
      bool lastSelecteValid = false;
      var r = new RectangleF(0, Height - ItemHeight, Width, ItemHeight);
      for (var i = 0; i < _list.Length; ++i)
      {
        var result = _list[i];

        var font = SystemFonts.Menu();
        var back = SystemColors.Control;
        var text = SystemColors.ControlText;

        // Alternating shading makes adjacent rows distinguishable.
        if (i % 2 == 0)
          back = back.Darken(0.05f);
        else
          back = back.Lighten(0.05f);

        if (i == _indicated)
        {
          back = back.MoveTo(SystemColors.Highlight, 0.3f);
          font = SystemFonts.Bold();
          var boundsInScreen = RectangleToScreen(r);
          var obj = result.Object ?? result.Proxy?.Emit();
          UpdatePreview(boundsInScreen, obj); 
          lastSelecteValid = true;
        }

        graphics.FillRectangle(back, r);
        r.SplitHorizontal(ItemHeight, out var icon, out var text_);
        if (result.Icon != null)
        {
          icon = icon.AdjustSides(-2f);
          var icx = new IconContext(context, icon, back);
          result.Icon.Draw(icx);
        }
        text_ = text_.AdjustSides(-5, 0, 0, 0);
        graphics.DrawAnchoredText(font, text, result.Name.Name, TextAnchor.CentreLeft, text_.MiddleLeft);

        // Stored for the mouse handlers' hit tests.
        _list[i].Bounds = r;
        r.Y -= ItemHeight;
      }

      if (lastSelecteValid == false)
      {
        UpdatePreview(RectangleF.Empty, null);
      }
    }

    private Font InfoFont => StandardFonts.Sans(FontSize.Large, FontStyle.Italic);
    private Font HintFont => StandardFonts.Sans(FontSize.Large);
    private Font HintFontItalic => StandardFonts.Sans(FontSize.Large, FontStyle.Italic);

    /// <summary>
    /// Runs a six-second cycle. For 5.5 s the current tip slides from x = 10 until it is
    /// right-aligned, with smootherstep easing between 25% and 75% of that span so it rests at both
    /// ends. The last 0.5 s crossfades to the next tip. Example: at 2.75 s the phase is 0.5, giving
    /// x = 10 − 0.5·(text width − w).
    /// </summary>
    private void DrawInfo(Graphics graphics)
    {
      var col1 = SystemColors.Control.MoveTo(SystemColors.ControlText, 0.8f, true);
      var col2 = SystemColors.Control.MoveTo(SystemColors.ControlText, 0.1f, true);

      graphics.Clear(col2);

      var w = Width - 20;
      var sp = DateTime.UtcNow - _start;
      var ms = sp.TotalSeconds % 6;

      if (ms <= 5.5 && _switch)
      {
        _switch = false;
        _infoIndex = (_infoIndex + 1) % _info.Length;
      }

      var font = InfoFont;

      var text = _info[_infoIndex];
      var size = font.MeasureString(text);

      if (ms <= 5.5)
      {
        var phase = Maths.SmootherStep(ms / 5.5, edge1: 0.25, edge2: 0.75);
        var x = 10 - (phase * (size.Width - w));
        graphics.DrawText(font, col1, new PointF((float)x, 0.5f * Height - 0.5f * size.Height), text);
      }
      else
      {
        _switch = true;
        var phase = (float) ((ms - 5.5) / 0.5);

        graphics.DrawText(font, col1.WithA(1f - phase), new PointF(10 + w - size.Width, 0.5f * Height - 0.5f * size.Height), text);

        var nextIndex = (_infoIndex + 1) % _info.Length;
        text = _info[nextIndex];
        size = font.MeasureString(text);

        graphics.DrawText(font, col1.WithA(phase), new PointF(10, 0.5f * Height - 0.5f * size.Height), text);
      }

      // 10px gradients at both edges fade out text that runs past the margins.
      var rct_0 = new Rectangle(0, 0, 10, Height);
      var rct_1 = new Rectangle(Width - 10, 0, 10, Height);
      using (var fade_0 = new LinearGradientBrush(rct_0, col2, col2.WithA(0), 0))
        graphics.FillRectangle(fade_0, rct_0);

      using (var fade_1 = new LinearGradientBrush(rct_1, col2.WithA(0), col2, 0))
        graphics.FillRectangle(fade_1, rct_1);

      // Schedules another repaint so the ticker keeps moving while this mode is shown.
      new DelayedMethod(() => this.InvalidateSafe(), 10, -1);

      // Nothing is selected in this mode, so any open preview is closed.
      UpdatePreview(RectangleF.Empty, null);
    }

    /// <summary>
    /// Draws the hints bottom-up, one line per tuple, moving upward by the line height each time.
    /// </summary>
    private void DrawHints(Graphics graphics)
    {
      graphics.Clear(SystemColors.Control.MoveTo(SystemColors.ControlText, fraction: 0.1f, useSaturation: true));

      var fleft = HintFont;
      var fmain = HintFontItalic;
      var color = SystemColors.ControlText;

      var ascent = fleft.LineHeight + fleft.Leading + 4f;

      using var brush0 = new SolidBrush(color);
      using var brush1 = new SolidBrush(color.WithA(0.5f));

      var uy = Height - ascent;

      foreach (var (left, right, main) in _hints) 
      {
        var s0 = fleft.MeasureString(left);
        var s2 = fmain.MeasureString(main);

        if (!string.IsNullOrEmpty(left))
          graphics.DrawText(fleft, brush0, new PointF(4, uy), left);

        if (!string.IsNullOrEmpty(right))
          graphics.DrawText(fleft, brush1, new PointF(4 + s0.Width, uy), right);

        if (!string.IsNullOrEmpty(main))
          graphics.DrawText(fmain, brush0, new PointF(Width - s2.Width - 4, uy), main);

        uy -= ascent;
      }
    }

    /// <summary>
    /// A null object always closes the preview, even while _closing is set; a non-null object
    /// either creates the form or pushes into it. Because the Closing handler clears the field, a
    /// form the user closed by clicking is recreated on the next paint of a selected row.
    /// </summary>
    private void UpdatePreview(RectangleF region, IDocumentObject? obj)
    {
      if (obj is null)
      {
        _previewForm?.Close();
        _previewForm = null;
        return;
      }

      if (_closing)
        return;

      if (_previewForm is null)
      {
        _previewForm = new PreviewForm(region, obj);
        _previewForm.Closing += (_, __) => _previewForm = null;
        _previewForm?.Show();
      }
      else
      {
        _previewForm?.PushObject(region, obj);
      }
    }
  }
}
