using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Eto.Drawing;
using Grasshopper2.Diagnostics;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Localisation;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Skinning;
using Grasshopper2.UI.Typography;

namespace Grasshopper2.UI.Tooltip;

/// <summary>
/// A tooltip's content, split into a caption, a message and a set of details.
/// </summary>
sealed class Content
{
  internal const string LogPrefix = "Tooltip: ";

  public Content(IIcon icon, string caption, string message, params LazyStrings[] items)
  {
    Icon = icon;

    Caption = caption;
    Message = message;
    Items = items;

    Painter = null;
    PaintingSize = Size.Empty;

    // The task is discarded on purpose. BeginTranslate catches every exception, so none goes
    // unobserved, and the tooltip first lays out with the untranslated text.
    _ = BeginTranslate();
    PerformLayout();
  }

  public Content(IIcon icon, string caption, string message, Action<Context, Rectangle> painter, Size paintingSize)
  {
    Icon = icon;

    Caption = caption;
    Message = message;
    Items = null;

    // The painter constructor requires a painter. The list constructor leaves Painter null and may
    // receive an empty item array, which gives no details pane.
    Painter = painter ?? throw new ArgumentNullException(nameof(painter));
    PaintingSize = paintingSize;

    _ = BeginTranslate();
    PerformLayout();
  }

  // Translation may complete late and edit this object, so the panes are laid out again then.
  async Task<bool> BeginTranslate()
  {
    try { return await Translate(); }
    catch (System.Exception ex) { LogFailure("Content.Translate()", ex); return false; }
  }

  async Task<bool> Translate()
  {
    var language = Settings.PrimaryUiLanguage;
    if (language == Language.English)
      return false;

    // The originals are captured before any await, so the caption comparison and the logging refer
    // to the text that was sent for translation.
    var caption = Caption;
    var message = Message;

    var captionTask = Translation.Translate(caption, language);
    var messageTask = Translation.Translate(message, language);

    // Finished tasks are applied at once, without suspending.
    bool captionReady = captionTask.IsCompleted;
    if (captionReady)
      CompleteCaption();

    bool messageReady = messageTask.IsCompleted;
    if (messageReady)
      CompleteMessage();

    // If both translations finished at once, the layout in the constructor has not run yet and
    // will see the new text, so no relayout or repaint is needed here.
    if (captionReady && messageReady)
      return true;

    if (!captionReady)
    {
      await captionTask;
      CompleteCaption();
    }

    if (!messageReady)
    {
      await messageTask;
      CompleteMessage();
    }

    // This runs only after a suspension, when the tooltip may already be measured and showing. The
    // panes must be remeasured for the translated text.
    PerformLayout();

    // Repaints only when this exact content is still the one being shown, since the frame may have
    // moved on to another tooltip.
    if (Frame.Visible && ReferenceEquals(Frame.Content, this))
      Frame.Invalidate();

    return true;

    void CompleteCaption()
    {
      var translated = captionTask.Result;
      if (string.IsNullOrWhiteSpace(translated))
        return;
      // A translation that differs only in letter case is treated as no translation, so the
      // caption is not shown twice.
      if (string.Equals(caption, translated, StringComparison.OrdinalIgnoreCase))
        return;

      CaptionLocalised = translated;
    }

    void CompleteMessage()
    {
      var translated = messageTask.Result;
      // An empty or blank translation keeps the original message. Unlike the caption, the message
      // is replaced outright, not shown beside the original.
      if (!string.IsNullOrWhiteSpace(translated))
        Message = translated;
    }
  }

  public static Color CaptionForeground => OpenColor.Gray9;
  public static Color CaptionBackground => new Color(0.9f, 0.9f, 0.9f);

  public static Color MessageForeground => OpenColor.Gray9;
  public static Color MessageCodeForeground => OpenColor.Blue9;
  public static Color MessageMathForeground => OpenColor.Lime9;
  public static Color MessageBackground => new Color(0.85f, 0.85f, 0.85f);

  public static Color DetailsForeground => Colors.DimGray;
  public static Color DetailsBackground => new Color(0.8f, 0.8f, 0.8f);

  public bool ContainsErrors { get; set; }

  public bool ContainsWarnings { get; set; }

  public IIcon Icon { get; }

  public string Caption { get; }

  public string CaptionLocalised { get; private set; }

  public string Message { get; private set; }

  public LazyStrings[] Items { get; }

  public Action<Context, Rectangle> Painter { get; }

  public Size PaintingSize { get; }

  public Layout Layout { get; private set; }

  /// <summary>
  /// The shared font for the detail rows.
  /// </summary>
  static void DetailsFont(out Font font, out int lineHeight)
  {
    font = StandardFonts.Mono(FontSize.Normal, FontStyle.None);

    // The 2 px adds spacing between detail rows. Layout and drawing both use this value, so their
    // rows line up.
    lineHeight = 2 + (int)font.ComputeLineHeight();
  }

  /// <summary>
  /// Measure each pane. Must run again whenever the content changes, including when a
  /// translation arrives after the tooltip has opened.
  /// </summary>
  void PerformLayout()
  {
    // Layout is reset first because each step builds on the previous result. A pane that throws is
    // left absent rather than stale.
    Layout = Layout.Empty;

    // The icon must be laid out before the caption, because the caption width depends on HasIcon.
    PerformLayoutStep(LayoutIcon, nameof(LayoutIcon));
    PerformLayoutStep(LayoutCaption, nameof(LayoutCaption));
    PerformLayoutStep(LayoutMessage, nameof(LayoutMessage));
    PerformLayoutStep(LayoutDetails, nameof(LayoutDetails));
  }

  /// <summary>
  /// One failing pane is dropped rather than losing the whole tooltip.
  /// </summary>
  void PerformLayoutStep(Action step, string name)
  {
    try { step(); }
    catch (System.Exception ex) { LogFailure("Content." + name + "()", ex); }
  }

  void LayoutIcon()
  {
    if (Icon is null)
      return;

    Layout = Layout.WithIcon();
  }

  void LayoutCaption()
  {
    if (Caption is null)
      return;

    // The caption gets 592 px, or 536 px when an icon takes 56 px of the row.
    int width = 592;
    if (Layout.HasIcon)
      width -= 56;

    var font = StandardFonts.Sans(FontSize.Large, FontStyle.Italic);

    var size = FitString(Caption, font, width);
    // A translated caption is stacked above the original with a 4 px gap, as drawn.
    if (!string.IsNullOrWhiteSpace(CaptionLocalised))
    {
      var localised = FitString(CaptionLocalised, font, width);
      size = new Size(Math.Max(size.Width, localised.Width), size.Height + localised.Height + 4);
    }
    if (size.Height < 1 && !string.IsNullOrWhiteSpace(Caption))
      LogEmptyPane("caption", Caption);

    Layout = Layout.WithCaptionSize(size);
  }

  /// <summary>
  /// Typeset the message once and keep the text boxes. Drawing renders the cached
  /// text boxes instead of typesetting again.
  /// </summary>
  void LayoutMessage()
  {
    // The cache is cleared before the early return and before typesetting. A null message or a
    // failed typeset then never leaves an old cache for DrawMessage to render.
    _messageCache = null;

    if (Message is null)
      return;

    int width = 592;

    Size size;
    try
    {
      _messageCache = TypesetMessage(Message, width);
    }
    catch (System.Exception ex)
    {
      // Typesetting failure is fully contained: only the message pane is lost.
      // The markup shown here is the EXPANDED form, which is what reaches the engine.
      LogFailure("message typesetting", ex);
      Logger.Add(Level.Error, $"  the message pane is dropped, line width was {width}.");
      Logger.Add(Level.Error, $"  markup: {LogQuote(SafeExpandInlineMarkup(Message))}");
      LogMessageFontMetrics();
      _messageCache = null;
      return;
    }

    // The bounds are rounded up so that fractional text heights are not clipped.
    size = _messageCache.Bounds.Size.Ceiling().ToSize();
    if (size.Height < 1 && !string.IsNullOrWhiteSpace(Message))
      LogEmptyPane("message", Message);

    Layout = Layout.WithMessageSize(size);
  }

  /// <summary>
  /// The expanded (engine) form of message markup, for diagnostics only.
  /// Never throws, because it runs on a failure path that is reporting something else.
  /// </summary>
  static string SafeExpandInlineMarkup(string message)
  {
    try { return TeXMarkup.ExpandInlineMarkup(message); }
    catch { return null; }
  }

  void LayoutDetails()
  {
    // A non-empty item list takes precedence. The painter is used only when there are no items.
    if (Items.IsNullOrEmpty())
    {
      if (Painter is not null)
        LayoutDetailsPainter();
    }
    else
    {
      LayoutDetailsList();
    }
  }

  void LayoutDetailsList()
  {
    DetailsFont(out var font, out int lineHeight);

    var width = 300;
    foreach (var item in Items)
    {
      width = Math.Max(width, item.Width(font));
      // Stops measuring once past 600, because the width is clamped to 600 anyway. The width is
      // always between 300 and 600.
      if (width > 600)
        break;
    }
    width = Math.Min(width, 600);

    // There is one row per item, for example 5 items at a line height of 16 give 80 px.
    Layout = Layout.WithDetailsSize(new Size(width, lineHeight * Items.Length));
  }

  void LayoutDetailsPainter()
  {
    // A custom painting is authored at a fixed size, so shrink rather than distort it,
    // but never enlarge it past its natural size.
    float ratio = 592f / PaintingSize.Width;
    // A zero width gives an infinite ratio, which also keeps the natural size.
    if (ratio >= 1f)
      Layout = Layout.WithDetailsSize(PaintingSize);
    else
      Layout = Layout.WithDetailsSize((PaintingSize * ratio).ToSize());
  }

  static TeXFonts MessageFonts()
  {
    var body = StandardFonts.Sans(FontSize.Normal, FontStyle.None);

    // The code font is matched to the body's x-height.
    var math = StandardFonts.Sans(FontSize.Normal, FontStyle.Italic);
    var code = TeX.FontMatchXHeight(StandardFonts.Mono(FontSize.Normal, FontStyle.None), body.XHeight);

    return new TeXFonts(
      math: math,
      mathTint: MessageMathForeground,
      body: body,
      bodyTint: MessageForeground,
      code: code,
      codeTint: MessageCodeForeground);
  }

  /// <summary>
  /// Typeset the message once, for both measuring and drawing.
  /// The expanded form, which is what retains the inline math, reaches the engine.
  /// </summary>
  static TeXCache TypesetMessage(string message, int width) =>
    TeXCache.CreateFromTeXText(
      text: TeXMarkup.ExpandInlineMarkup(message),             // expanded message form
      frame: new RectangleF(0, 0, width, 0),                  // unbounded height
      fonts: MessageFonts(),
      layout: TeXLayout.Create(width, 0d, 0d),                // no first line indent
      justify: false);

  Size FitString(string text, Font font, int maximum)
  {
    var formatted = new FormattedText
    {
      Font = font,
      Text = text,
      ForegroundBrush = Brushes.Black,
      MaximumWidth = maximum,

      // Wrapped, top aligned: a long caption takes two lines rather than being trimmed.
      Wrap = FormattedTextWrapMode.Word,
      Alignment = FormattedTextAlignment.Left,
    };

    return formatted.Measure().Ceiling().ToSize();
  }

  public void Draw(Context context)
  {
    // Each pane is independent, so one exception does not carry the whole tooltip down
    // with it. The log keeps what was lost.
    DrawStep(context, DrawBackground, nameof(DrawBackground));
    DrawStep(context, DrawIcon, nameof(DrawIcon));
    DrawStep(context, DrawCaption, nameof(DrawCaption));
    DrawStep(context, DrawMessage, nameof(DrawMessage));
    DrawStep(context, DrawDetails, nameof(DrawDetails));

    // One pixel is subtracted so the outline stays inside the layout bounds.
    context.Graphics.DrawRectangle(Colors.Black, 0, 0, Layout.Width - 1, Layout.Height - 1);
  }

  void DrawStep(Context context, Action<Context> step, string name)
  {
    try { step(context); }
    catch (System.Exception ex) { LogFailure("Content." + name + "()", ex); }
  }

  void DrawBackground(Context context)
  {
    var upper = Rectangle.Union(Layout.IconFrame, Layout.CaptionFrame);
    if (!upper.IsEmpty)
      context.Graphics.FillRectangle(CaptionBackground, upper);

    var middle = Layout.MessageFrame;
    if (!middle.IsEmpty)
      context.Graphics.FillRectangle(MessageBackground, middle);

    var lower = Layout.DetailsFrame;
    if (!lower.IsEmpty)
      context.Graphics.FillRectangle(DetailsBackground, lower);

    // A zigzag warning band along the top of the tooltip.
    if (ContainsWarnings || ContainsErrors)
    {
      // The band spans the full tooltip width and is 5 px tall, anchored at the icon frame origin.
      var band = new Rectangle(Layout.IconFrame.X, Layout.IconFrame.Y, Layout.Width, 5);

      using var brush = MessagingSkin.Default.GetBrush(false, ContainsWarnings, ContainsErrors, band.TopLeft);

      var points = new List<PointF>
      {
        band.BottomRight,
        band.TopRight,
        band.TopLeft,
        band.BottomLeft
      };

      // The teeth are 6 px apart and hang 3 px below the band, sharing the polygon with the four
      // corners added above.
      for (int x = band.BottomLeft.X; x <= band.BottomRight.X; x += 6)
      {
        points.Add(new PointF(x, band.Bottom));
        points.Add(new PointF(x + 3, band.Bottom + 3));
      }

      context.Graphics.FillPolygon(brush, points.ToArray());
    }
  }

  void DrawIcon(Context context)
  {
    if (Icon is null)
      return;

    if (!Layout.HasIcon)
      return;

    var iconContext = new IconContext(context, Layout.IconBox, CaptionBackground);

    Icon.Draw(iconContext);
  }

  // The localised caption, with the original faded beneath it.
  void DrawCaption(Context context)
  {
    if (!Layout.HasCaption)
      return;

    if (string.IsNullOrWhiteSpace(Caption))
      return;

    var box = Layout.CaptionBox;
    var font = StandardFonts.Sans(FontSize.Large, FontStyle.Italic);

    FormattedText CreateText(string text, Color colour) =>
      new FormattedText
      {
        Font = font,
        Text = text,
        MaximumSize = box.Size,
        ForegroundBrush = new SolidBrush(colour),
        Wrap = FormattedTextWrapMode.Word,
        Alignment = FormattedTextAlignment.Left,

        // Trimmed rather than overflowed.
        Trimming = FormattedTextTrimming.CharacterEllipsis,
      };

    FormattedText[] texts;
    if (string.IsNullOrWhiteSpace(CaptionLocalised))
    {
      texts = [CreateText(Caption, CaptionForeground)];
    }
    else
    {
      texts = [
        CreateText(CaptionLocalised, CaptionForeground),
        CreateText(Caption, CaptionForeground.WithA(0.25f))];
    }

    var sizes = texts.Convert(c => c.Measure().Ceiling().ToSize());

    int height = sizes[0].Height;
    // The translated and original captions are separated by a 4 px gap.
    if (sizes.Length > 1)
      height += sizes[1].Height + 4;

    // When the two captions together exceed the box, only the translated caption is drawn and the
    // faded original is dropped.
    if (sizes.Length == 1 || height > box.Height)
    {
      // Text is centred vertically but never drawn above the top of the box.
      int y = Math.Max(box.Y, box.MiddleY - sizes[0].Height / 2);
      context.Graphics.DrawText(texts[0], new PointF(box.X, y));
    }
    else
    {
      int y = Math.Max(box.Y, box.MiddleY - height / 2);
      context.Graphics.DrawText(texts[0], new PointF(box.X, y));

      y += sizes[0].Height + 4;

      context.Graphics.DrawText(texts[1], new PointF(box.X, y));
    }
  }

  /// <summary>
  /// Cached here during layout so measuring and drawing see the same typesetting.
  /// </summary>
  TeXCache _messageCache;

  void DrawMessage(Context context)
  {
    if (!Layout.HasMessage)
      return;

    if (_messageCache is null)
      return;

    var box = Layout.MessageBox;

    float height = _messageCache.Bounds.Height;
    // The message is centred vertically within its box but never placed above the box top.
    float y = Math.Max(box.Y, box.MiddleY - height / 2f);

    _messageCache
      .Move(box.X, (int)y)
      .RenderTextBoxes(context);
  }

  void DrawDetails(Context context)
  {
    // The back colour is set before branching so a painter draws against the details background.
    context.BackColour = DetailsBackground;

    if (Items.IsNullOrEmpty())
    {
      if (Painter is not null)
        DrawDetailsPainter(context);
    }
    else
    {
      DrawDetailsList(context);
    }
  }

  void DrawDetailsList(Context context)
  {
    DetailsFont(out var font, out int lineheight);

    var left = Layout.DetailsBox.Left;
    var top = (float)Layout.DetailsBox.Top;
    var width = Layout.DetailsBox.Width;

    using var foreground = new SolidBrush(DetailsForeground);
    using var background = new SolidBrush(DetailsForeground.WithA(0.5f));
    using var edge = new Pen(DetailsForeground.WithA(0.2f), 1f);
    edge.SetDash(new float[] { 3f, 5f });

    for (int i = 0; i < Items.Length; i++)
    {
      var item = new RectangleF(left, top, width, lineheight);

      Items[i].Draw(context, font, item, foreground, background, out var drawn_name, out var drawn_value);

      // A dashed divider joins a name to its value where the gap between them allows.
      if (!drawn_name.IsEmpty && !drawn_value.IsEmpty)
      {
        // Snaps the divider to an 8 px grid, starting on the step just past the name and ending 2
        // px short of the step at the value. For example, a name ending at 37.5 and a value
        // starting at 90 give a line from 40 to 86.
        int left2 = 8 * (int)(drawn_name.Right / 8 + 1);
        int right2 = 8 * (int)(drawn_value.Left / 8 - 0) - 2;

        // The divider is drawn only when it would be longer than 17 px, so a name and value that
        // nearly touch get no divider.
        if (right2 > left2 + 17)
          context.Graphics.DrawLine(edge, left2, drawn_name.MiddleY, right2, drawn_name.MiddleY);
      }

      top += lineheight;
    }
  }

  void DrawDetailsPainter(Context context)
  {
    var box = Layout.DetailsBox;

    // Painter failures are caught inside the clip, so ResetClip always runs and later panes are
    // not clipped.
    context.Graphics.SetClip(box);

    try { Painter(context, box); }
    catch (System.Exception ex) { LogFailure("Content.Painter()", ex); }

    context.Graphics.ResetClip();

    context.Graphics.DrawRectangle(DetailsForeground, box);
  }

  /// <summary>
  /// Logs a content failure as an error, together with a description of the tooltip
  /// and the exception itself.
  /// </summary>
  internal void LogFailure(string stage, System.Exception exception)
  {
    // The exception may be null, in which case its type name is left blank.
    Logger.Add(Level.Error, $"{LogPrefix}{stage} failed with {exception?.GetType().Name}.");

    LogDescription(Level.Error);

    Logger.Add(exception, $"{LogPrefix}{stage}");
  }

  /// <summary>
  /// Names one sub-pane that measured to nothing although it has text.
  /// </summary>
  static void LogEmptyPane(string pane, string text)
  {
    Logger.Add(Level.Warning, $"{LogPrefix}the {pane} measured to zero height despite having text.");
    Logger.Add(Level.Warning, $"  text: {LogQuote(text)}");
  }

  /// <summary>
  /// What the tooltip contains and how its panes were measured.
  /// </summary>
  internal void LogDescription(Level level)
  {
    Logger.Add(level, $"  caption: {LogQuote(Caption)}");

    if (!string.IsNullOrEmpty(CaptionLocalised))
      Logger.Add(level, $"  translated caption: {LogQuote(CaptionLocalised)}");

    Logger.Add(level, $"  message: {LogQuote(Message)}");

    // An empty item array still logs as "0 item(s)", not as a painter.
    if (Items is not null)
      Logger.Add(level, $"  details: {Items.Length} item(s)");
    else if (Painter is not null)
      Logger.Add(level, $"  details: painter, requested {PaintingSize.Width}x{PaintingSize.Height}");
    else
      Logger.Add(level, "  details: none");

    Logger.Add(level, $"  layout: {Layout.Width}x{Layout.Height} in total");

    Logger.Add(level, $"    icon    {(Layout.HasIcon ? "yes" : "no")}");
    Logger.Add(level, $"    caption {Layout.CaptionSize.Width}x{Layout.CaptionSize.Height}");
    Logger.Add(level, $"    message {Layout.MessageSize.Width}x{Layout.MessageSize.Height}");
    Logger.Add(level, $"    details {Layout.DetailsSize.Width}x{Layout.DetailsSize.Height}");
  }

  /// <summary>
  /// The fonts behind a message, in case the message font is the thing that failed.
  /// </summary>
  static void LogMessageFontMetrics()
  {
    try
    {
      var body = StandardFonts.Sans(FontSize.Normal, FontStyle.None);
      var code = StandardFonts.Mono(FontSize.Normal, FontStyle.None);

      Logger.Add(Level.Error, $"  body font: {body.FamilyName}, size {body.Size}, x-height {body.XHeight}");
      Logger.Add(Level.Error, $"  code font: {code.FamilyName}, size {code.Size}, x-height {code.XHeight}");
    }
    catch (System.Exception ex)
    {
      // Even describing the fonts may fail on this path. That failure is logged, never rethrown,
      // so the original error report still completes.
      Logger.Add(Level.Error, "  the message fonts cannot even be described: " + ex.Message);
    }
  }

  /// <summary>
  /// A message fragment as it will appear in a log, cut short and on one line.
  /// </summary>
  internal static string LogQuote(string text)
  {
    if (text is null)
      return "<null>";
    if (text.Length == 0)
      return "<empty>";

    const int Keep = 300;

    // The extra 24 characters leave room for the quotes, the "[...]" marker and the length suffix.
    var builder = new System.Text.StringBuilder(Math.Min(text.Length, Keep) + 24);

    builder.Append('"');

    for (int i = 0; i < text.Length; i++)
    {
      // A 1000-character text keeps its first 300 characters, then "[...]", the closing quote and
      // " (1000 characters)".
      if (i == Keep)
      {
        builder.Append("[...]");
        break;
      }

      char c = text[i];
      // A carriage return is dropped so that CRLF becomes a single space, keeping each log entry
      // on one line.
      if (c == '\r')
        continue;

      builder.Append(c == '\n' || c == '\t' ? ' ' : c);
    }

    builder.Append('"');

    if (text.Length > Keep)
      builder.Append($" ({text.Length} characters)");

    return builder.ToString();
  }
}
