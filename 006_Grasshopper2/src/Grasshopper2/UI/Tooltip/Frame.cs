/*
 * Shows one borderless, topmost tooltip window next to the mouse and removes it again. The public
 * Show overloads build a Content object into the shared static Content property, and ShowContent
 * then creates or reuses the single form. It sizes the form to the content's layout, places it
 * beside the cursor and starts a polling timer that hides it when the mouse moves, a button is
 * pressed or a modifier is held. The form's paint handler draws whatever Content holds at paint
 * time, so Content must be set before the form is shown. Helper methods build painter delegates
 * that lay out a row of text and icons for shortcut hints.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Diagnostics;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Framework;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Icon.Vector;
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Font = Eto.Drawing.Font;
using Point = Eto.Drawing.Point;
using PointF = Eto.Drawing.PointF;
using Rectangle = Eto.Drawing.Rectangle;
using RectangleF = Eto.Drawing.RectangleF;
using SizeF = Eto.Drawing.SizeF;

namespace Grasshopper2.UI.Tooltip
{
  /// <summary>
  /// Handles drawing and disposing of tooltips (via a visible/hide system).
  /// </summary>
  public static class Frame
  {
    /// <summary>
    /// Default size of the painter area when using a delegate to paint a tooltip.
    /// </summary>
    public const int DefaultPainterWidth = 300;
    public const int DefaultPainterHeight = 150;
    /// <summary>
    /// Guards the form field in Visible, Invalidate, HideChecked and ShowContent; Content itself is
    /// read and written outside this lock.
    /// </summary>
    static readonly object _lock = new object();

    /// <summary>
    /// Null whenever no tooltip exists. Otherwise it is the one window reused by every Show until
    /// HideChecked disposes it and sets the field back to null.
    /// </summary>
    private static Form _form = null;
    /// <summary>
    /// Created on the first show and then kept. HideChecked stops it and each ShowContent starts it
    /// again.
    /// </summary>
    private static UITimer _timer = null;
    /// <summary>
    /// Makes the disabled-tooltips warning appear only once. Later suppressed shows log a
    /// lower-level event instead.
    /// </summary>
    private static bool _suppressionLogged;

    /// <summary>
    /// Indicates whether there is a currently visible tooltip in the form.
    /// </summary>
    public static bool Visible
    {
      get
      {
        lock (_lock)
        {
          if (_form == null)
            return false;
          // Reports false after a hide, because HideChecked clears the field rather than leaving a
          // hidden form behind.
          return _form.Visible;
        }
      }
    }

    /// <summary>
    /// Chases the visibility of a tooltip, modifying its size and redrawing its contents appropriately.
    /// </summary>
    public static void Invalidate()
    {
      lock (_lock)
      {
        if (_form == null)
          return;
        if (!_form.Visible)
          return;

        // Resize
        var content = Content;
        if (content != null)
        {
          // The form and its Drawable are sized separately, so both are set whenever the layout
          // size has changed.
          if (_form.Width != content.Layout.Width ||
            _form.Height != content.Layout.Height)
          {
            _form.Width = content.Layout.Width;
            _form.Height = content.Layout.Height;
            _form.Content.Width = _form.Width;
            _form.Content.Height = _form.Height;
          }
        }

        // Repaints even when the size is unchanged, so edits made to the current Content show up.
        _form.Content.Invalidate();
      }
    }

    /// <summary>
    /// The cursor position at show time. TimerOnElapsed measures mouse movement from this point.
    /// </summary>
    static PointF MouseLocationWhenShown
    {
      get;
      set;
    }

    /// <summary>
    /// Replaced by every Show, set to null when building content fails, and cleared by a successful
    /// close in HideChecked.
    /// </summary>
    internal static Content Content
    {
      get;
      set;
    }

    /// <summary>
    /// Hides the tooltip, if it was visible.
    /// </summary>
    public static void Hide()
    {
      try
      {
        // Passing true lets HideChecked move the work to the UI thread if needed.
        HideChecked(true);
      }
      catch (Exception ex)
      {
        Logger.Add(ex, "Frame.Hide()");
      }
    }

    static void HideChecked(bool check)
    {
      if (check && RhinoApp.InvokeRequired)
      {
        // Re-posts itself on the UI thread with check set to false, so that call skips the thread
        // test and goes straight to the teardown.
        RhinoApp.InvokeOnUiThread(new Action<bool>(HideChecked), false);
        return;
      }

      lock (_lock)
      {
        _timer?.Stop();

        var form = _form;
        // The field is cleared before Close and Dispose run. If they throw, Visible reads false
        // and the next show builds a fresh form instead of reusing this one.
        _form = null;

        if (form == null)
          return;

        // A form that was already disposed is dropped without touching it. Like the null case
        // above, this return leaves Content as it was.
        if (form.IsDisposed)
          return;

        try
        {
          form.Visible = false;
          form.Close();
          form.Dispose();
        }
        catch (Exception ex)
        {
          Logger.Add(ex, $"{nameof(Tooltip)}.{nameof(Frame)}.{nameof(HideChecked)}({check})");
        }
        finally
        {
          // Runs whether closing succeeded or threw, so the next paint cannot draw the old
          // content.
          Content = null;
        }
      }
    }

    /// <summary>
    /// Polled every 0.05 s while a tooltip shows. Example: with a show position of (100,100), a
    /// mouse at (105,104) is about 6.4 away, which exceeds 6 and hides the tooltip. Several tests
    /// can call Hide in the same tick; the later calls find the field null and return.
    /// </summary>
    private static void TimerOnElapsed(object sender, EventArgs e)
    {
      try
      {
        // Auto-hide when the user moves or clicks the mouse,
        // or uses the keyboard
        if (Mouse.Position.Distance(MouseLocationWhenShown) > 6)
          Hide();
        if (Mouse.Buttons != MouseButtons.None)
          Hide();
        if (Keyboard.Modifiers != Keys.None)
          Hide();
      }
      catch (Exception ex)
      {
        Logger.Add(ex, "Frame.TimerOnElapsed()");
      }
    }

    /// <summary>
    /// Creates a new tooltip and shows it.
    /// </summary>
    public static void Show(IIcon? icon, string? caption, string? message, bool warnings = false, bool errors = false)
    {
      // The cast picks the array overload, because a bare null would fit the single-item, array
      // and painter overloads alike.
      Show(icon, caption, message, (LazyStrings[]?)null, warnings, errors);
    }

    /// <summary>
    /// Creates a new tooltip and shows it.
    /// </summary>
    public static void Show(IIcon? icon, string? caption, string? message, LazyStrings? item, bool warnings = false, bool errors = false)
    {
      // An item without a Primary value counts as no item and falls back to the overload with no
      // items.
      if (item == null || item.Primary == null)
      {
        Show(icon, caption, message, warnings, errors);
        return;
      }

      Show(icon, caption, message, new[] { item }, warnings, errors);
    }

    /// <summary>
    /// Creates a new tooltip and shows it.
    /// </summary>
    public static void Show(IIcon? icon, string? caption, string? message, LazyStrings[]? items, bool warnings = false, bool errors = false)
    {
      try
      {
        // If construction throws, Content becomes null and the form is left alone. A form already
        // on screen then paints the no-content fallback on its next paint.
        Content = new Content(icon, caption, message, items)
        {
          ContainsErrors = errors,
          ContainsWarnings = warnings
        };
      }
      catch (Exception ex)
      {
        Content = null;
        LogContentFailure("Frame.Show(items)", ex, caption, message);
        return;
      }

      Show();
    }

    /// <summary>
    /// Creates a new tooltip and shows it.
    /// </summary>
    public static void Show(IIcon? icon, string? caption, string? message, Action<Context, global::Eto.Drawing.Rectangle> painter, Size paintingSize = new Size(),
      bool warnings = false, bool errors = false)
    {
      // A default 0x0 size means no size was given and becomes 300x150.
      if (paintingSize == new Size())
        paintingSize = new Size(DefaultPainterWidth, DefaultPainterHeight);

      try
      {
        Content = new Content(icon, caption, message, painter, paintingSize)
        {
          ContainsErrors = errors,
          ContainsWarnings = warnings
        };
      }
      catch (Exception ex)
      {
        Content = null;
        LogContentFailure("Frame.Show(painter)", ex, caption, message);
        return;
      }

      Show();
    }

    /// <summary>
    /// Creates a new tooltip and shows it.
    /// </summary>
    private static void Show()
    {
      try
      {
        ShowContent();
      }
      catch (Exception ex)
      {
        // Passing Content lets the failure log describe what was being shown.
        LogFailure("Frame.Show()", ex, Content);
      }
    }

    /// <summary>
    /// Window positioning, placement and event handling.
    /// </summary>
    static void ShowContent()
    {
      // Checked first, so a disabled setting returns before any form is created. Content keeps the
      // value the caller just assigned.
      if (!Settings.TooltipEnabled)
      {
        if (_suppressionLogged)
        {
          LogEntry(Level.Event, "suppressed, tooltips are disabled.");
          return;
        }

        _suppressionLogged = true;
        LogEntry(Level.Warning, "suppressed. TooltipEnabled is false, so no tooltips will");
        Logger.Add(Level.Warning, "  appear until they are switched back on via View > Show Tooltips.");
        return;
      }

      var content = Content;
      if (content == null)
      {
        LogEntry(Level.Error, "no content at ShowContent(), nothing will be shown.");
        return;
      }

      // Being off the UI thread is only logged; the method carries on.
      if (RhinoApp.InvokeRequired)
        LogEntry(Level.Warning, "ShowContent() called off the UI thread.");

      // A zero-area layout is logged with its description, and the form is still shown.
      if (content.Layout.Width < 1 || content.Layout.Height < 1)
      {
        LogEntry(Level.Error, "degenerate layout, the form has no area to draw in.");
        content.LogDescription(Level.Error);
      }

      lock (_lock)
      {
        // The form and its Drawable are made once, so ControlOnPaint is attached only once.
        if (_form == null)
        {
          var ctrl = new Drawable();
          ctrl.Paint += ControlOnPaint;

          // Create a frameless dialog with no borders
          _form = new Form
          {
            Padding = 0,
            Topmost = true,
            CanFocus = false,
            AllowDrop = false,
            Resizable = false,
            Maximizable = false,
            Minimizable = false,
            ShowInTaskbar = false,
            ShowActivated = false,
            WindowStyle = WindowStyle.None,
            WindowState = WindowState.Normal,
            Title = "Grasshopper 2.0 Tooltip",
            Content = ctrl
          };
        }

        // Update form sizes
        _form.Width = content.Layout.Width;
        _form.Height = content.Layout.Height;
        _form.Content.Width = _form.Width;
        _form.Content.Height = _form.Height;

        _form.SizeChanged += FormOnSizeChanged;

        // Recorded on every show, including a repositioned reuse, so auto-hide measures from the
        // latest position.
        MouseLocationWhenShown = global::Eto.Forms.Mouse.Position;

        // Calculate offsets
        int x = 20, y = 20;
        // The default offset puts the form 20 right of and 20 below the cursor. Example: on a
        // screen whose right edge is 1920, a form 300 wide and a cursor at x 1700 (past 1620) give
        // x = -320, so the form ends 20 left of the cursor. The vertical flip keeps a further 50
        // margin: with bottom 1080 and height 150 it flips once y passes 880.
        var screen = Screen.FromPoint(global::Eto.Forms.Mouse.Position);
        // With no screen found at the cursor, the default offsets are used unchanged.
        if (screen != null)
        {
          var box = screen.Bounds;
          if (global::Eto.Forms.Mouse.Position.X > box.Right - _form.Width)
            x = -_form.Width - 20;
          if (global::Eto.Forms.Mouse.Position.Y > box.Bottom - _form.Height - 50)
            y = -_form.Height - 20;
        }

        // Set form position relative to mouse
        _form.Location = global::Eto.Forms.Mouse.Position.Move(x, y).ToPoint();

        // Force update of the form
        _form.Content.Invalidate();

        // A form that is already visible is only moved and repainted. Show and the screen capture
        // run only when it was hidden.
        if (!_form.Visible)
        {
          _form.Show();

          if (!_form.Visible)
          {
            LogEntry(Level.Warning, "the form reports Visible=false straight after Show().");
            content.LogDescription(Level.Warning);
          }

          // Capture the tooltip to the screencap folder if one is set, once it's on screen
          CaptureTooltip();
        }

        // Setup the timer
        if (_timer == null)
        {
          // UITimer intervals are in seconds, so this polls 20 times a second.
          _timer = new UITimer { Interval = 0.05 };
          _timer.Elapsed += TimerOnElapsed;
        }
        _timer.Start();

        // Read after showing and used only for diagnostics; nothing here corrects the size or
        // position.
        var bounds = _form.Bounds;
        if (bounds.Width != content.Layout.Width || bounds.Height != content.Layout.Height)
        {
          LogEntry(Level.Warning, $"the form measures {bounds.Width}x{bounds.Height}, " +
            $"but the layout asked for {content.Layout.Width}x{content.Layout.Height}.");
        }
        if (!OnAnyScreen(bounds))
        {
          LogEntry(Level.Warning, $"the form at {bounds.X},{bounds.Y} ({bounds.Width}x{bounds.Height}) " +
            $"does not intersect any screen.");
        }

        // This success entry is written only at verbose logging density.
        if (Logger.Density == Density.Verbose)
        {
          LogEntry(Level.Event, $"shown at {bounds.X},{bounds.Y}, {bounds.Width}x{bounds.Height}, " +
            $"caption {Content.LogQuote(content.Caption)}.");
        }
      }
    }

    /// <summary>
    /// Returns false when the screen list is empty.
    /// </summary>
    static bool OnAnyScreen(global::Eto.Drawing.Rectangle bounds)
    {
      var screens = Screen.Screens;

      foreach (var screen in screens)
      {
        if (screen.Bounds.Intersects(bounds))
          return true;
      }

      return false;
    }

    static void LogEntry(Level level, string message)
    {
      Logger.Add(level, $"{nameof(Tooltip)}: {message}");
    }

    /// <summary>
    /// Content that exists describes itself in the log. Without content, only the stage, the
    /// exception type and the exception are logged.
    /// </summary>
    static void LogFailure(string stage, Exception? exception, Content? content)
    {
      if (content != null)
      {
        content.LogFailure(stage, exception);
        return;
      }

      LogEntry(Level.Error, $"{stage} failed with {exception?.GetType().Name}, without any content to describe.");
      Logger.Add(exception, $"{nameof(Tooltip)}: {stage}");
    }

    static void LogContentFailure(string stage, Exception exception, string? caption, string? message)
    {
      LogEntry(Level.Error, $"{stage} could not build its content ({exception?.GetType().Name}), nothing will be shown.");
      Logger.Add(Level.Error, $"  caption: {Content.LogQuote(caption)}");
      Logger.Add(Level.Error, $"  message: {Content.LogQuote(message)}");
      Logger.Add(exception, $"{nameof(Tooltip)}: {stage}");
    }

    /// <summary>
    /// When set to an existing folder, each tooltip that is shown is captured to that folder as "Tooltip.png".
    /// Leave it null for normal use, where the tooltip is only rendered to the screen.
    /// </summary>
    public static string? ScreencapFolder
    {
      get;
      set;
    }

    /// <summary>
    /// Captures the current tooltip to <see cref="ScreencapFolder"/>, as "Tooltip.png".
    /// The content is drawn afresh into the bitmap, so only the tooltip itself is captured.
    /// </summary>
    static void CaptureTooltip()
    {
      // Each capture overwrites the same Tooltip.png. Every error is logged here, so a failed
      // capture never stops ShowContent.
      try
      {
        var folder = ScreencapFolder;
        if (string.IsNullOrWhiteSpace(folder))
          return;
        if (!System.IO.Directory.Exists(folder))
          return;

        var content = Content;
        if (content == null)
          return;

        int width = content.Layout.Width;
        int height = content.Layout.Height;
        if (width < 1 || height < 1)
          return;

        // Supersample at two pixels to the layout unit, so the text in the
        // screenshot isn't visibly chunky.
        using (var bitmap = new global::Eto.Drawing.Bitmap((int)(width * 2), (int)(height * 2), PixelFormat.Format32bppRgb))
        {
          // The bitmap is twice the layout size, for example 300x120 becomes 600x240 pixels.
          using (var graphics = new Graphics(bitmap))
          {
            graphics.Clear(OsColours.WindowBackground);
            // Scaling after Clear lets Draw work in layout units while filling the doubled bitmap.
            graphics.ScaleTransform(2);

            var context = Context.CreateFromBitmap(bitmap, graphics);
            context.BackColour = OsColours.WindowBackground;

            content.Draw(context);
          }

          // Saved after the Graphics block has ended, once drawing into the bitmap is finished.
          bitmap.Save(System.IO.Path.Combine(folder, "Tooltip.png"), ImageFormat.Png);
        }
      }
      catch (Exception ex)
      {
        Logger.Add(ex, "Frame.CaptureTooltip()");
      }
    }

    /// <summary>
    /// Keeps the Drawable matching the form when the form's size changes, and repaints it.
    /// </summary>
    static void FormOnSizeChanged(object sender, EventArgs eventArgs)
    {
      var form = sender as Form;
      if (form != null)
      {
        form.Content.Width = form.Width;
        form.Content.Height = form.Height;
        form.Content.Invalidate();
      }
    }

    /// <summary>
    /// Draws whatever Content holds when the paint happens. A missing Content is filled with a
    /// vivid colour so the blank tooltip stands out.
    /// </summary>
    static void ControlOnPaint(object sender, PaintEventArgs e)
    {
      var content = Content;
      if (content == null)
      {
        LogEntry(Level.Error, "no content at ControlOnPaint(), the tooltip will be blank.");
        e.Graphics.Clear(Colors.DeepPink);
        return;
      }

      try
      {
        var context = Context.CreateFromGraphics(e.Graphics, OsColours.WindowBackground);
        content.Draw(context);

        // Wait ~20ms before redrawing.
        if (context.RedrawRequired)
        {
          // Content that asks for a redraw gets another invalidate 20 ms later, which comes back
          // into this handler. The loop runs while RedrawRequired stays set, and stops once the
          // form is gone because the call then hits null.
          _ = new DelayedMethod(() => _form?.Content?.Invalidate(), TimeSpan.FromMilliseconds(20));
        }
      }
      catch (Exception ex)
      {
        LogFailure("Frame.ControlOnPaint()", ex, content);
      }
    }

    /// <summary>
    /// Creates elements and a size for painting a keyboard shortcut hint.
    /// </summary>
    public static (Action<Context, global::Eto.Drawing.Rectangle> painter, Size size) CreateShortcutPainter(string? prefix, Keys keys, string? suffix)
    {
      // Elements go in a fixed order: prefix, Shift, Control, Application, Alt, the remaining key,
      // then suffix. Each modifier is stripped from keys once it is added, so the final lookup
      // sees only the main key. Example: Ctrl+Shift+S with prefix "Press" gives "Press", a Shift
      // icon, a Control icon, then an icon or the text "S".
      var elements = new List<object?>();

      if (!string.IsNullOrEmpty(prefix))
        elements.Add(prefix);

      // Break out shift
      if (keys.HasShift())
      {
        keys &= ~Keys.Shift;
        elements.Add(StandardIcons.Key(Keys.Shift));
      }

      // Break out ctrl
      if (keys.HasFlag(Keys.Control))
      {
        keys &= ~Keys.Control;
        elements.Add(StandardIcons.Key(Keys.Control));
      }

      // Break out meta
      if (keys.HasFlag(Keys.Application))
      {
        keys &= ~Keys.Application;
        elements.Add(StandardIcons.Key(Keys.Application));
      }

      // Break out alt
      if (keys.HasFlag(Keys.Alt))
      {
        keys &= ~Keys.Alt;
        elements.Add(StandardIcons.Key(Keys.Alt));
      }

      // When no icon exists for the remaining key, its enum name is shown as text.
      var text = StandardIcons.Key(keys);
      if (text == null)
        elements.Add(keys.ToString());
      else
        elements.Add(text);

      if (!string.IsNullOrEmpty(suffix))
        elements.Add(suffix);

      return CreateTextAndIconPainter(elements.ToArray());
    }

    /// <summary>
    /// Creates elements and a size for painting a keyboard shortcut hint.
    /// </summary>
    public static (Action<Context, global::Eto.Drawing.Rectangle> painter, Size size) CreateShortcutPainter(string? prefix, char key, string? suffix)
    {
      var elements = new List<object?>();

      if (!string.IsNullOrEmpty(prefix))
        elements.Add(prefix);

      // A single character carries no modifiers, so only the key itself sits between prefix and
      // suffix.
      var text = StandardIcons.Key(key);
      if (text == null)
        elements.Add(key.ToString());
      else
        elements.Add(text);

      if (!string.IsNullOrEmpty(suffix))
        elements.Add(suffix);

      return CreateTextAndIconPainter(elements.ToArray());
    }

    /// <summary>
    /// Lays elements left to right from x 3, one space width apart. Text sits at y 2 at its
    /// measured size, VectorIcons at y 3 at 1.5 times their size, and other icons at y 3 as a
    /// square the height of the font ascent. Example: "Press" measuring 30x14 gets box (3,2,30,14);
    /// with a space of 4, an 11-ascent icon follows at (37,3,11,11). The result is 49 wide (48 + 1)
    /// and 19 high (bottom 16 + 3).
    /// </summary>
    public static (Action<Context, global::Eto.Drawing.Rectangle> painter, Size size) CreateTextAndIconPainter(object[] elements)
    {
      var font = StandardFonts.Sans();
      float space = font.MeasureString(" ").Width;
      float ascent = font.Ascent;

      var icons = new IIcon[elements.Length];
      var texts = new string[elements.Length];
      var boxes = new RectangleF[elements.Length];

      float x = 3;
      float bottom = 0;

      for (int i = 0; i < elements.Length; i++)
      {
        // Draw text
        if (elements[i] is string text)
        {
          var textSize = font.MeasureString(text);
          texts[i] = text;
          boxes[i] = new RectangleF(x, 2, textSize.Width, textSize.Height);
          x += textSize.Width + space;
        }
        // Draw greyscale icon
        else if (elements[i] is VectorIcon monoIcon)
        {
          var monoSize = (SizeF)monoIcon.Size;
          monoSize *= 1.5f;
          icons[i] = monoIcon;
          boxes[i] = new RectangleF(x, 3, monoSize.Width, monoSize.Height);
          x += monoSize.Width + space;
        }
        // Draw normal icon
        else if (elements[i] is IIcon badIcon)
        {
          icons[i] = badIcon;
          boxes[i] = new RectangleF(x, 3, ascent, ascent);
          x += ascent + space;
        }
        else
        {
          // Anything else is turned into a string (null becomes empty), and the same index runs
          // again so the text branch handles it.
          elements[i] = elements[i] == null ? string.Empty : elements[i].ToString();
          // Re-run loop
          i--;
          continue;
        }

        bottom = Math.Max(bottom, boxes[i].Bottom);
      }

      return (new ElementPainter(font, texts, icons, boxes).Paint, new Size((int)boxes.Last().Right + 1, (int)bottom + 3));
    }

    /// <summary>
    /// Holds parallel arrays in which each index has either a text or an icon. Boxes are relative
    /// to the painting origin.
    /// </summary>
    sealed class ElementPainter
    {
      readonly Font _font;
      readonly string[] _texts;
      readonly IIcon[] _icons;
      readonly RectangleF[] _boxes;

      public ElementPainter(Font font, string[] texts, IIcon[] icons, RectangleF[] boxes)
      {
        _font = font;
        _texts = texts;
        _icons = icons;
        _boxes = boxes;
      }

      public void Paint(Context context, global::Eto.Drawing.Rectangle bounds)
      {
        var back = context.BackColour;
        // A background with alpha below 1 is replaced by the control colour, so the text contrast
        // and icon backgrounds are based on a real colour.
        if (back.A < 1f)
          back = SystemColors.Control;

        for (int i = 0; i < _boxes.Length; i++)
        {
          if (_texts[i] != null)
          {
            // Boxes are shifted by the bounds position, so one painter can draw anywhere.
            var loc = _boxes[i].Location.Move(bounds.X, bounds.Y);
            context.Graphics.DrawText(_font, back.Contrast(0.8f), loc, _texts[i]);
          }
          else if (_icons[i] != null)
          {
            var box = _boxes[i].Move(bounds.X, bounds.Y);

            var icoContext = new UI.Icon.IconContext(context, box, back);
            _icons[i].Draw(icoContext);
          }
        }
      }
    }
  }
}
