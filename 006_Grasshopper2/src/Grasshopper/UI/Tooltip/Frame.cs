/*
 * Shows one borderless, topmost, non-focusable tooltip window near the mouse cursor, and hides it
 * again. Each public Show overload stores a new Content object in the shared static Content
 * property. The private Show then sizes the form from content.Layout, places it beside the cursor
 * and starts a 20 ms timer. That timer hides the tooltip once the cursor moves more than 6 units
 * away or a mouse button is pressed. The form and the timer are guarded by one lock, and painting
 * reads Content again on every repaint.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Diagnostics;
using Grasshopper.Extensions;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Icon.Vector;
using Rhino;
using RectangleF = Eto.Drawing.RectangleF;

namespace Grasshopper.UI.Tooltip
{
  public static class Frame
  {
    /// <summary>
    /// Guards _form, Content teardown and timer changes, which are touched from both the UI thread
    /// and the timer's callback.
    /// </summary>
    private static readonly object _lock  = new object();
    /// <summary>
    /// Created disarmed, with an infinite due time and period. Show arms it and Hide disarms it,
    /// and its callback runs on thread-pool threads.
    /// </summary>
    private static readonly Timer  _timer = new Timer(TimerOnElapsed, null, Timeout.Infinite, Timeout.Infinite);

    /// <summary>
    /// Null until the first Show. Hide disposes the form and clears this field, so the next Show
    /// builds a fresh form.
    /// </summary>
    private static Form? _form;

    /// <summary>
    /// Reports false when no form exists, and reads visibility under the lock.
    /// </summary>
    public static bool Visible
    {
      get
      {
        lock (_lock)
        {
          if (_form is null) return false;
          return _form.Visible;
        }
      }
    }

    /// <summary>
    /// Does nothing unless a form exists and is currently visible.
    /// </summary>
    public static void Invalidate()
    {
      lock (_lock)
      {
        if (_form is not null && _form.Visible)
          _form.Content.Invalidate();
      }
    }

    /// <summary>
    /// Records the mouse location when the tooltip is displayed.
    /// </summary>
    private static PointF MouseLocationWhenShown { get; set; }
    /// <summary>
    /// Holds the content of the tooltip currently being displayed.
    /// </summary>
    internal static Content? Content { get; set; }

    /// <summary>
    /// Always goes through the thread check, so callers on any thread, including the timer, can use
    /// it.
    /// </summary>
    public static void Hide()
    {
      Hide(true);
    }

    /// <summary>
    /// Hides the tooltip being displayed.
    /// </summary>
    private static void Hide(bool check)
    {
      // Off the UI thread, this re-invokes itself on the UI thread with check set to false, so the
      // nested call skips this test and tears down the form directly.
      if (check && RhinoApp.InvokeRequired)
      {
        RhinoApp.InvokeOnUiThread(new Action<bool>(Hide), false);
        return;
      }

      lock (_lock)
      {
        // Disarms the timer first, so no further ticks call Hide while the form is being torn
        // down.
        _timer.Change(Timeout.Infinite, Timeout.Infinite);

        try
        {
          if (_form is not null && !_form.IsDisposed)
          {
            _form.Visible = false;
            _form.Close();
            _form.Dispose();
          }
        }
        catch (Exception ex)
        {
          // Failures while closing or disposing are logged and swallowed, so Hide never throws
          // from here.
          Logger.Add(ex, $"Tooltip.Frame.Hide('form')");
        }
        finally
        {
          // Clearing the field in finally makes the next Show recreate the form even when disposal
          // threw.
          _form = null;
        }

        Content = null;
      }
    }

    /// <summary>
    /// Runs every 20 ms while a tooltip is up. Both checks may fire in one tick, and the second
    /// Hide then meets a null form and only clears state again. Example: shown at (100,100) with
    /// the cursor now at (104,105) gives a distance of about 6.4, which is over 6, so the tooltip
    /// hides.
    /// </summary>
    private static void TimerOnElapsed(
#pragma warning disable IDE0060 // Remove unused parameter
      object state
#pragma warning restore IDE0060 // Remove unused parameter
      )
    {
      // NOTE: Since tooltips are assumed to be spawing when mouse keys are
      //       pressed the current heuristic is to hide as soon as a mouse key
      //       is pressed, as well as hiding when the mouse cursor moves more
      //       than a few pixels.

      if (Mouse.Position.Distance(MouseLocationWhenShown) > 6.0f)
      {
        Hide();
      }

      if (Mouse.Buttons != MouseButtons.None)
      {
        Hide();
      }
    }

    public static void Show(
      IIcon? icon, string? caption, string? message,
      bool warnings = false, bool errors = false)
    {
      // Forwards a null items array, giving content with only icon, caption and message.
      Show(icon, caption, message, (LazyStrings[]?)null, warnings, errors);
    }

    public static void Show(
      IIcon? icon, string? caption, string? message, LazyStrings? item,
      bool warnings = false, bool errors = false)
    {
      // An item whose Primary is null is treated the same as no item at all.
      if (item is null || item.Primary is null)
      {
        Show(icon, caption, message, warnings, errors);
      }
      else
      {
        Show(icon, caption, message, new[] { item }, warnings, errors);
      }
    }

    public static void Show(
      IIcon? icon, string? caption, string? message, LazyStrings[]? items,
      bool warnings = false, bool errors = false)
    {
      // Replaces the shared Content before calling Show, so the paint handler draws this content.
      Content = new Content(icon, caption, message, items)
      {
        ContainsErrors   = errors,
        ContainsWarnings = warnings
      };

      Show();
    }

    public static void Show(
      IIcon? icon, string? caption, string? message, Action<Context, Rectangle> painter, Size paintingSize = default,
      bool warnings = false, bool errors = false)
    {
      // A default (0×0) painting size falls back to 300×150.
      if (paintingSize == default) paintingSize = new Size(300, 150);
      Content = new Content(icon, caption, message, painter, paintingSize)
      {
        ContainsErrors   = errors,
        ContainsWarnings = warnings
      };

      Show();
    }

    /// <summary>
    /// Returns without effect when tooltips are disabled or no content is set. Content is copied to
    /// a local because Hide may clear the property from another call.
    /// </summary>
    private static void Show()
    {
      // First off, are we supposed to be showing tooltips?
      if (!Settings.TooltipEnabled) return;

      // Do we have any content to draw?
      var content = Content;
      if (content is null) return;

      // OK - let's get cracking.
      lock (_lock)
      {
        // The form is created lazily and reused by later Show calls until Hide disposes it.
        if (_form is null)
        {
          var control = new Drawable();
          // The paint handler reads the shared Content instead of a captured value, so updating
          // Content and invalidating is enough to redraw.
          control.Paint += ControlOnPaint;

          _form = new Form
          {
            Padding             = 0,
            Topmost             = true,
            CanFocus            = false,
            AllowDrop           = false,
            Resizable           = false,
            Maximizable         = false,
            Minimizable         = false,
            ShowInTaskbar       = false,
            ShowActivated       = false,
            WindowStyle         = WindowStyle.None,
            WindowState         = WindowState.Normal,
            Title               = "Grasshopper 2.0 Tooltip",
            Content             = control
          };
        }

        _form.Width          = content.Layout.Width;
        _form.Height         = content.Layout.Height;
        _form.Content.Width  = _form.Width;
        _form.Content.Height = _form.Height;
        _form.SizeChanged   += FormOnSizeChanged;

        // Anchor for the timer's 6-unit movement check.
        MouseLocationWhenShown = Mouse.Position;

        // Default placement is 20 to the right of and 20 below the cursor.
        var x = +20;
        var y = +20;

        // When no screen contains the cursor, the default offsets stay.
        var screen = Screen.FromPoint(Mouse.Position);
        if (screen is not null)
        {
          var bounds = screen.Bounds;

          // Flips to the left side near the right edge. Example: with Right 1920, width 300 and
          // cursor X 1700, 1700 > 1620, so x = -320 and the form ends 20 left of the cursor.
          if (Mouse.Position.X > bounds.Right - _form.Width)
            x = -_form.Width - 20;

          // The vertical test adds a 50 margin, so the tooltip moves above the cursor when it
          // would come within 50 of the bottom edge.
          if (Mouse.Position.Y > bounds.Bottom - _form.Height - 50.0f)
            y = -_form.Height - 20;
        }

        _form.Location = Mouse.Position.Move(x, y).ToPoint();
        _form.Content.Invalidate();

        // An already visible form is only moved, resized and repainted, and is not shown or
        // captured again.
        if (!_form.Visible)
        {
          _form.Show();
          CaptureTooltip();
        }

        // Starts polling after 20 ms, repeating every 20 ms.
        _timer.Change(20, 20);
      }
    }

    /// <summary>
    /// When set to an existing directory, each newly shown tooltip is saved there as Tooltip.png,
    /// overwriting the previous file.
    /// </summary>
    public static string? ScreencapFolder { get; set; }

    /// <summary>
    /// Called under the lock from Show. It returns quietly if the folder, form, bounds or screen is
    /// missing, and it swallows any exception so a failed capture never stops the tooltip.
    /// </summary>
    private static void CaptureTooltip()
    {
      try
      {
        // Skip capture if there's no folder setup
        var path = ScreencapFolder;
        if (string.IsNullOrWhiteSpace(path))
          return;

        if (!Directory.Exists(path))
          return;

        if (_form is null) return;
        var bounds = _form.Bounds;
        if (bounds.IsEmpty) return;

        // Falls back to the primary screen when no screen contains the form's corner.
        var screen = Screen.FromPoint(bounds.Location);
        if (screen is null)
          screen = Screen.PrimaryScreen;
        if (screen is null)
          return;

        if (Directory.Exists(path))
        {
          var screenshot = screen.GetImage(bounds);
          // GetImage may return a Bitmap or an Icon. For an Icon, the frame matching the screen's
          // logical pixel size supplies the bitmap.
          var bitmap     = screenshot as Bitmap ?? (screenshot as Eto.Drawing.Icon)?.GetFrame(screen.LogicalPixelSize).Bitmap;
          if (bitmap is null)
            return;

          bitmap.Save(path + Path.DirectorySeparatorChar + "Tooltip.png", ImageFormat.Png);
        }
      }
      catch
      {
        // ignored
      }
    }

    /// <summary>
    /// Keeps the drawable's size equal to the form's size and repaints it after each resize.
    /// </summary>
    private static void FormOnSizeChanged(
      object? sender, EventArgs eventArgs)
    {
      if (sender is Form form)
      {
        form.Content.Width  = form.Width;
        form.Content.Height = form.Height;
        form.Content.Invalidate();
      }
    }

    private static void ControlOnPaint(
      object? sender, PaintEventArgs e)
    {
      var content = Content;
      if (content is null)
      {
        // A DeepPink fill marks a paint that arrived with no content set.
        e.Graphics.Clear(Colors.DeepPink);
        return;
      }

      var context = Context.CreateFromGraphics(e.Graphics);

      content.Draw(context);

      // When the content asks for another redraw, an invalidation is scheduled through
      // DelayedMethod with a delay argument of 20.
      if (context.RedrawRequired)
      {
        // Null-conditional access because Hide may have cleared the form before the delayed call
        // runs.
        new DelayedMethod(() => _form?.Content?.Invalidate(), 20);
      }
    }

    #region helper painters

    /// <summary>
    /// Builds the element row as: prefix, modifier icons in the fixed order Shift, Control,
    /// Application, Alt, then the remaining key and the suffix. Each modifier found is removed from
    /// keys, so the last lookup sees only the main key. Example: Control|S gives the prefix, a
    /// Control icon, an S icon (or the text "S"), then the suffix.
    /// </summary>
    public static (Action<Context, Rectangle>, Size) CreateShortcutPainter(string prefix, Keys keys, string suffix)
    {
      var l = new List<object>();

      if (!string.IsNullOrEmpty(prefix))
        l.Add(prefix);

      if (keys.HasShift())
      {
        keys &= ~Keys.Shift;
        l.Add(StandardIcons.Key(Keys.Shift));
      }

      if (keys.HasFlag(Keys.Control))
      {
        keys &= ~Keys.Control;
        l.Add(StandardIcons.Key(Keys.Control));
      }

      if (keys.HasFlag(Keys.Application))
      {
        keys &= ~Keys.Application;
        l.Add(StandardIcons.Key(Keys.Application));
      }

      if (keys.HasFlag(Keys.Alt))
      {
        keys &= ~Keys.Alt;
        l.Add(StandardIcons.Key(Keys.Alt));
      }

      // When no icon exists for the remaining key, its enum name is added as text.
      var icon = StandardIcons.Key(keys);
      if (icon is null)
        l.Add(keys.ToString());
      else
        l.Add(icon);

      if (!string.IsNullOrEmpty(suffix))
        l.Add(suffix);

      var args = l.ToArray();
      return CreateTextAndIconPainter(args);
    }

    /// <summary>
    /// Same row as the Keys overload, but for a single character with no modifiers.
    /// </summary>
    public static (Action<Context, Rectangle>, Size) CreateShortcutPainter(string prefix, char key, string suffix)
    {
      var l = new List<object>();

      if (!string.IsNullOrEmpty(prefix))
        l.Add(prefix);

      var icon = StandardIcons.Key(key);
      if (icon is null)
        l.Add(key.ToString());
      else
        l.Add(icon);

      if (!string.IsNullOrEmpty(suffix))
        l.Add(suffix);

      var args = l.ToArray();
      return CreateTextAndIconPainter(args);
    }

    /// <summary>
    /// Lays elements out left to right from x = 3, with a space width after each. Strings sit at y
    /// = 2 at their measured size, vector icons at y = 3 scaled by 1.5, and other icons at y = 3 as
    /// squares the size of the font ascent. Example: texts 40 and 30 wide with a space of 4 place
    /// boxes at x = 3 and 47, so the width is 47 + 30 + 1 = 78.
    /// </summary>
    public static (Action<Context, Rectangle>, Size) CreateTextAndIconPainter(params object[] elements)
    {
      var font      = StandardFonts.Sans();
      var spaceSize = font.MeasureString(" ").Width;
      // Generic icons take the font's ascent as their size, so they match the text height.
      var iconSize  = font.Ascent;

      var icons = new IIcon[elements.Length];
      var texts = new string[elements.Length];
      var boxes = new RectangleF[elements.Length];

      float x = 3;
      float b = 0;
      for (var i = 0; i < elements.Length; i++)
      {
        if (
          elements[i] is string text)
        {
          var size = font.MeasureString(text);
          texts[i] = text;
          boxes[i] = new RectangleF(x, 2, size.Width, size.Height);
          x += size.Width + spaceSize;
        }
        else if (
          elements[i] is VectorIcon icon)
        {
          var size = (SizeF)icon.Size;
          size *= 1.5f;
          icons[i] = icon;
          boxes[i] = new RectangleF(x, 3, size.Width, size.Height);
          x += size.Width + spaceSize;
        }
        else if (
          elements[i] is IIcon generic)
        {
          icons[i] = generic;
          boxes[i] = new RectangleF(x, 3, iconSize, iconSize);
          x += iconSize + spaceSize;
        }
        else
        {
          // Any other element is replaced by its string (null becomes empty), and i-- makes the
          // loop process the same index again as text.
          elements[i] = elements[i] == null ? string.Empty : elements[i].ToString();
          i--;
          continue;
        }

        // b tracks the lowest box bottom, and the returned height is b plus 3.
        b = Math.Max(b, boxes[i].Bottom);
      }

      Action<Context, Rectangle> painter = new ElementPainter(font, texts, icons, boxes).Paint;
      return (painter, new Size((int)boxes.Last().Right + 1, (int)b + 3));
    }

    #region ElementPainter

    /// <summary>
    /// Holds parallel arrays in which each index carries either a text or an icon, plus its box
    /// relative to the paint origin.
    /// </summary>
    private sealed class ElementPainter
    {
      private readonly Font _font;
      private readonly string[] _texts;
      private readonly IIcon[] _icons;
      private readonly RectangleF[] _boxes;

      public ElementPainter(Font font, string[] texts, IIcon[] icons, RectangleF[] boxes)
      {
        _font  = font;
        _texts = texts;
        _icons = icons;
        _boxes = boxes;
      }

      /// <summary>
      /// Offsets every box by the bounds origin. A background that is not fully opaque is replaced
      /// by the system control colour, so the text colour from Contrast(0.8f) is taken against a
      /// solid colour.
      /// </summary>
      public void Paint(Context context, Rectangle bounds)
      {
        var back = context.BackColour;
        if (back.A < 1.0f)
          back = SystemColors.Control;

        for (var i = 0; i < _boxes.Length; i++)
        {
          if (
            _texts[i] is string text)
          {
            var position = _boxes[i].Location.Move(bounds.X, bounds.Y);
            context.Graphics.DrawText(_font, back.Contrast(0.8f), position, text);
          }
          else if (
            _icons[i] is { } generic)
          {
            var box  = _boxes[i].Move(bounds.X, bounds.Y);
            var icon = new IconContext(context, box, back);
            generic.Draw(icon);
          }
        }
      }
    }

    #endregion

    #endregion
  }
}
