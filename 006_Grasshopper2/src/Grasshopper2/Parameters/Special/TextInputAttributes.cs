/*
 * Draws a text input object as ruled paper with vertical scrolling, and edits its text through a
 * Rhino edit box. When OneEntryPerLine is set, each value gets a numbered row, and the rows below
 * the values get faint numbers only. Otherwise the whole contents are word-wrapped as one block.
 * Each draw pass resets ScrollFrame and ScrollContent, and the ScrollOffsetY getter uses them to
 * clamp the scroll value stored on the owner. Editing records a PropertyAction before the text is
 * assigned, then starts a regular solution.
 */
using Eto.Drawing;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Skinning;
using Rhino;
using Rhino.UI;

namespace Grasshopper2.Parameters.Special;

public sealed class TextInputAttributes : UserInputAttributes<TextInputObject>, INestedScroller
{
  /// <summary>
  /// DPI correction is needed on Windows but not macOS.
  /// </summary>
  private static readonly float _fontDpiFactor = Rhino.Runtime.HostUtils.RunningOnWindows ? 1.33333333f : 1.0f;

  public TextInputAttributes(TextInputObject owner)
    : base(owner, 2)
  {
    // These starting sizes hold only until the first draw pass replaces both with real bounds and
    // content size.
    ScrollFrame = new RectangleF(0, 0, 20, 100);
    ScrollContent = new SizeF(40, 100);
  }

  public override bool AllowVerticalResize => true;

  public override int MaximumHeightUnits => 50;

  protected override void ShowUi()
  {
    bool modal = true;
    var input = Rhino.UI.Dialogs.ShowEditBox($"Edit {Owner.DisplayName}", $"Edit the text data inside this object.", Owner.Contents, modal, out var text);

    // A cancelled dialog or an ordinally identical text returns early, so no empty undo record is
    // added.
    if (!input || string.Equals(text, Owner.Contents, StringComparison.Ordinal))
      return;

    // The undo action is created before Contents is assigned, so it can still see the old text.
    Owner.Document?.Undo.Do(("Edit", "Text"), new Grasshopper2.Undo.Actions.PropertyAction(Owner, nameof(Owner.Contents), Grasshopper2.Undo.Effects.ExpireSolution, true));
    Owner.Contents = text;
    Owner.Document?.Solution.Start(SolutionMode.Regular);
  }

  /// <summary>
  /// Horizontal scrolling is not offered: the getter reports NaN and the setter ignores its value.
  /// </summary>
  float INestedScroller.ScrollOffsetX { get => float.NaN; set { } }

  public float ScrollOffsetY
  {
    get
    {
      float contentHeight = ScrollContent.Height;
      float frameHeight = ScrollFrame.Height;
      // Example: content 300 and frame 100 give a maximum of 200, so a stored 250 reads back as
      // 200; content no taller than the frame always reads 0.
      float maxOffset = contentHeight - frameHeight;

      // Clip the value to be within valid scrolling range
      return (maxOffset <= 0) ? 0 : Owner.VerticalScroll.Clip(0, maxOffset);
    }
    set
    {
      // The raw value is stored as given; clamping happens only when it is read.
      Owner.VerticalScroll = value;
    }
  }

  public RectangleF ScrollFrame { get; private set; }

  public SizeF ScrollContent { get; private set; }

  protected override void DrawHostedControl(Context context, Skin skin, RectangleF bounds)
  {
    // The clip hides rows and text that scrolling moves outside the bounds.
    context.Graphics.SetClip(bounds);
    if (Owner.OneEntryPerLine)
      DrawMultiEntryContent(context, skin, bounds);
    else
      DrawSingleEntryContent(context, skin, bounds);

    context.Graphics.ResetClip();
  }

  private void DrawMultiEntryContent(Context context, Skin skin, RectangleF bounds)
  {
    var fontWord = skin.Shape.FontWord;
    var content = Owner.Values;

    // The column fits the widest index: 123 values measure "888" plus 6. The width is then clipped
    // to between 20 and half the bounds width, truncated to an int, and turned into an absolute x
    // by adding bounds.X.
    float indexColumnWidth = fontWord.MeasureString(new string('8', Grasshopper2.Extensions.IntegerExtensionMethods.Digits(Owner.Values.Length))).Width + 6;
    indexColumnWidth = bounds.X + (int)indexColumnWidth.Clip(20, bounds.Width / 2);
    var textColour = skin.Shades[Owner].Text;
    var lineHeight = (_fontDpiFactor * fontWord.LineHeight) + 2;

    ScrollFrame = bounds;
    // One extra line beyond the values leaves room below the last entry when scrolled to the end.
    ScrollContent = new SizeF(1, ((content.Length + 1) * lineHeight));

    var wrapMode = FormattedTextWrapMode.None;
    var trimMode = FormattedTextTrimming.CharacterEllipsis;
    using var textBrush = new SolidBrush(textColour);
    using var indexBrush = new SolidBrush(textColour.WithA(0.6f));
    using var highlightIndexBrush = new SolidBrush(textColour.WithA(0.1f));
    // The first rule sits one line below the top, shifted up by the current scroll offset.
    foreach (var line in context.Graphics.DrawRuledPaper(bounds, indexColumnWidth, bounds.Top - ScrollOffsetY + lineHeight, lineHeight))
    {
      // Rows above the visible area are skipped, and the first row below it ends the loop.
      if (line.ContentBox.Bottom < bounds.Top)
        continue;

      if (line.ContentBox.Top > bounds.Bottom)
        break;

      var indexBox = line.MarginBox.Move(-2, (_fontDpiFactor * fontWord.Descent) + 1.5f);
      var contentBox = line.ContentBox.Move(2, (_fontDpiFactor * fontWord.Descent) + 1.5f);

      var contentText = line.Index.ToString();
      // Indexes at or past the value count have no text, so only a faint index is drawn for them.
      if (line.Index < content.Length)
      {
        context.Graphics.DrawText(fontWord, indexBrush, indexBox, contentText, wrapMode, alignment: FormattedTextAlignment.Right, trimming: trimMode);
        context.Graphics.DrawText(fontWord, textBrush, contentBox, content[line.Index], wrapMode, FormattedTextAlignment.Left, trimMode);
        continue;
      }

      context.Graphics.DrawText(fontWord, highlightIndexBrush, indexBox, contentText, wrapMode, alignment: FormattedTextAlignment.Right, trimming: trimMode);
    }
  }

  private void DrawSingleEntryContent(Context context, Skin skin, RectangleF bounds)
  {
    var fontWord = skin.Shape.FontWord;
    var brush = skin.Shades[Owner];

    // Text handling
    var text = new FormattedText()
    {
      Font = fontWord,
      Text = Owner.Contents ?? string.Empty,
      MaximumWidth = bounds.Width - 16,
      MaximumHeight = float.PositiveInfinity,
      Wrap = FormattedTextWrapMode.Word,
      Alignment = FormattedTextAlignment.Left,
      Trimming = FormattedTextTrimming.CharacterEllipsis,
    };

    ScrollFrame = bounds;
    // The measured wrapped height plus one extra line gives the scrollable content height.
    ScrollContent = new SizeF(1, text.Measure().Height + (_fontDpiFactor * fontWord.LineHeight));

    var rectLeft = bounds.X + 4;
    foreach (var line in context.Graphics.DrawRuledPaper(bounds, rectLeft, bounds.Top - ScrollOffsetY + (_fontDpiFactor * fontWord.Ascent + 0.5f), _fontDpiFactor * fontWord.LineHeight))
    {
    }

    // The text starts at the top of the bounds, moved up by the scroll offset; the clip set by the
    // caller hides what falls outside.
    var point = new PointF(rectLeft + 2, bounds.Top - ScrollOffsetY);

    using var textBrush = new SolidBrush(brush.Text);
    text.ForegroundBrush = textBrush;
    context.Graphics.DrawText(text, point);
  }
}
