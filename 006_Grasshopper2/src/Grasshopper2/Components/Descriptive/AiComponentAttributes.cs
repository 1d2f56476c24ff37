using Eto.Drawing;

using Grasshopper2.Doc;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Primitives;
using Grasshopper2.UI.Skinning;

using System.Text;

namespace Grasshopper2.Components.Descriptive;

/// <summary>
/// Adds the mood icon, a progress panel and a provider thought bubble to the standard component
/// drawing, all driven by the owning AiComponent's state.
/// </summary>
public sealed class AiComponentAttributes : ComponentAttributes
{
  readonly IIcon _iconNormal = AbstractIcon.FromName("AiComponent");
  readonly IIcon _iconBusy = AbstractIcon.FromName("AiComponentBusy");
  readonly IIcon _iconSad = AbstractIcon.FromName("AiComponentSad");
  readonly IIcon _iconHappy = AbstractIcon.FromName("AiComponentHappy");
  readonly IIcon _iconDead = AbstractIcon.FromName("AiComponentDead");

  IIcon _bubble;

  // ---------------------------------------------------------------------
  // Construction
  // ---------------------------------------------------------------------

  public AiComponentAttributes(AiComponent owner)
  : base(owner)
  {
    Responder.MouseDoubleClickHook += MouseDoubleClickHook;
  }

  Response MouseDoubleClickHook(ResponseMouseArgs args)
  {
    // Only double-clicks inside the central box start an interactive run, so clicks on parameter
    // grips keep their normal behaviour.
    if (!CentralBox.Contains(args.ContentLocation)) return Response.Ignored;
    if (Owner is AiComponent ai) { ai.RunInteractive(); return Response.Handled; }
    return Response.Ignored;
  }

  protected override void DrawIcon(Context context, Skin skin, Capsule capsule, Shade shade)
  {
    var icon = SelectIcon();
    if (icon is null || skin.Fades.Icon <= 0.0f) return;

    var contentBox = ContentBox;

    // While text is fading out the icon box blends towards a square inside the capsule, so at Text
    // fade 0 the icon fills that square.
    if (skin.Fades.Text < 1.0f)
    {
      var squarified = capsule.Slab.Apex.ToInnerSquare().AdjustSides(-1f);
      contentBox = contentBox.Interpolate(squarified, skin.Fades.Text);
    }

    // Icon fade also shrinks the box, so a fade of 0.5 draws the icon at half size.
    contentBox = contentBox.Scale(skin.Fades.Icon);
    icon.Draw(new IconContext(context, contentBox, shade.Apex));
  }

  IIcon SelectIcon()
  {
    if (Owner is AiComponent ai)
    {
      // Order matters: busy wins over everything, a built logic means success, leftover prompt or
      // code without logic means a failed attempt, and nothing at all means not yet asked.
      if (ai.Statistics.IsBusy) return _iconBusy;
      else if (ai.Logic is not null) return _iconHappy;

      else if (!string.IsNullOrWhiteSpace(ai.UserPrompt) || !string.IsNullOrEmpty(ai.SourceCode)) return _iconDead;

      else return _iconSad;
    }
    else return _iconNormal;
  }

  protected override void DrawBackground(Context context, Skin skin, Capsule capsule, Shade shade)
  {
    base.DrawBackground(context, skin, capsule, shade);
    DrawStatistics(context, capsule, shade, skin.Shape);
    DrawThoughtBubble(context, capsule);
  }

  void DrawStatistics(Context context, Capsule capsule, Shade shade, Shape shape)
  {
    // Grab ourselves an AI instance with accessible statistics
    var ai = Owner as AiComponent;
    var stats = ai?.Statistics;
    if (stats is null) return;

    // Once we have finished the AI interaction, calm down and stop printing these cries into the void
    if (!stats.IsBusy) return;

    // Align and pad the strings
    var exchangeString = stats.ModelCalls.ToString().PadLeft(3);
    // Symbol and example lookups are shown together as one code-query count.
    var codeString = (stats.SymbolLookups + stats.ExampleLookups).ToString().PadLeft(3);
    var clarificationString = stats.Clarifications.ToString().PadLeft(3);
    var compileAttemptString = stats.CompilationAttempts.ToString().PadLeft(3);

    var sb = new StringBuilder();
    sb.AppendLine("LLM Exchanges:" + exchangeString);
    // Note: We are going over the limit of characters per line just to align the colon characters.
    sb.AppendLine($" User Queries:{clarificationString}/{3}");
    sb.AppendLine($" Code Queries:{codeString}/{125}");
    sb.Append($"Code Attempts:{compileAttemptString}/{10}");

    // Format the string as a text block in a text area, and add some dashes around it.
    var stringBlock = new FormattedText()
    {
      Text = sb.ToString(),
      Alignment = FormattedTextAlignment.Left,
      Font = StandardFonts.Mono(FontSize.Small),
      ForegroundBrush = new SolidBrush(shade.Text)
    };

    var measure = stringBlock.Measure();
    // The panel hangs 5 units below the capsule, centred horizontally on it.
    var pos = capsule.Bounds.MiddleBottom.Move(-0.5f * measure.Width, 5);
    
    // The border grows the text rectangle by 3 on each side, so the dashed line never touches the
    // text.
    using (var borderBox = new RectangleF(pos, measure).AdjustSides(3).ToRoundedRectangle(shape.Corners))
    {
      // Draw a background-balance textbox around the text area
      context.Graphics.FillPath(shade.Apex, borderBox);

      // Draw a dashed border around the box
      using var pen = new Pen(shade.Edge, 1f);
      pen.SetDash(2, 1);
      pen.LineCap = PenLineCap.Square;
      context.Graphics.DrawPath(pen, borderBox);
    }

    // Draw the text on top of the dashed line
    context.Graphics.DrawText(stringBlock, pos);
  }

  void DrawThoughtBubble(Context context, Capsule capsule)
  {
    var ai = Owner as AiComponent;
    if (ai is null) return;
    // The bubble is only drawn during a run and only when a provider with a display icon is known.
    if (!ai.Statistics.IsBusy) return;

    var provider = ai.Backend?.Provider;
    if (!provider.HasValue) return;

    var providerIcon = AiProviderInfo.DisplayIcon(provider.Value);
    if (providerIcon is null) return;

    // The bubble icon is looked up once and cached; a failed lookup is retried on the next draw.
    if (_bubble is null)
    {
      _bubble = AbstractIcon.FromName("ThoughtBubble48");
      if (_bubble is null) return;
    }

    var bubbleBox = new RectangleF(capsule.Bounds.TopRight, new SizeF(48f, 48f));
    // Shifting by -12, -48 lets the 48-unit bubble sit above the capsule and overlap its top-right
    // corner by 12.
    bubbleBox.Offset(-12f, -48f);
    var bubbleContext = new IconContext(context, bubbleBox, Colors.White);
    _bubble.Draw(bubbleContext);

    // Draw the icon inside the circular part at the top of the thought bubble.
    var innerBox = new RectangleF(bubbleBox.Left + 10, bubbleBox.Top + 6, 24, 24);
    var iconContext = new IconContext(context, innerBox, Color.FromArgb(240, 240, 240, 255));
    providerIcon.Draw(iconContext);
  }
}
