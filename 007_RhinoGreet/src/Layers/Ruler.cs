#nullable enable
using System.Collections.Generic;
using System;

using Eto.Drawing;
using Eto.Forms;

using Rhino.Runtime;

namespace RhinoGreet.Layers
{
  /// <summary>
  /// Rhino Greet component-wise layout metrics 
  /// </summary>
  public static class Ruler
  {
    #region Constants

    /// <summary>
    /// These private paddings are not referenced by the members shown.
    /// </summary>
    const int PADDING_LARGE = 8;
    const int PADDING = 4;

    /// <summary>
    /// Default height for the Greet Dialog
    /// </summary>
    /// <remarks>
    /// Matches Dialoghost height - see also DialogHost.FormTopBarHeight for the visible portion below the normal
    /// Windows title bar container
    /// </remarks>
    public static readonly int FormDefaultHeight = 607;

    /// <summary>
    /// Default width for the Greet Dialog
    /// </summary>
    public static readonly int FormDefaultWidth = 828;

    /// <summary>
    /// Vertical inset from the top of the Rhino dialog's client edge to the near-left corner of
    /// the close button.
    /// </summary>
    public static readonly int FormCloseOffsetY = HostUtils.RunningOnOSX ? 8 : 8;

    /// <summary>
    /// Height of the dialog's top bar.
    /// </summary>
    public static int FormTopBarHeight { get; set; } = HostUtils.RunningOnOSX ? 32 : 24;

    /// <summary>
    /// Horizontal inset from the left edge of the Rhino dialog's client edge to the near-left corner of
    /// the close button.
    /// </summary>
    public static readonly int FormCloseOffsetX = HostUtils.RunningOnOSX ? 12 : 8;

    /// <summary>
    /// Thickness (or line width) of the close button.
    /// </summary>
    public static readonly int FormCloseThick = 2;

    /// <summary>
    /// Square dimension of the close button.
    /// </summary>
    public static readonly int FormCloseSize = 10;

    /// <summary>
    /// The Primary Panel width
    /// </summary>
    public static readonly int PrimaryPanelWidth = 522;

    /// <summary>
    /// Navbar Home tab pixel width.
    /// </summary>
    public static readonly int NavbarTabWidth = 118;

    /// <summary>
    /// Navbar Home tab pixel width.
    /// </summary>
    public static readonly int NavbarTabWidthSmall = 94;

    /// <summary>
    /// Navbar Home tab pixel height.
    /// </summary>
    public static readonly int NavbarHeight = 25;

    /// <summary>
    /// The pixel size of painted icons.
    /// </summary>
    public static readonly int IconSize = 16;

    /// <summary>
    /// Height of a <see cref="FlatProgressBar"/>.
    /// </summary>
    public static readonly int ProgressHeight = 12;
    #endregion
    #region Template

    /// <summary>
    /// Template <see cref="GreetForm"/> margin, a partition of space defined as the <see cref="Padding"/>
    /// that describes the distance between the outside of an element and its inside.
    /// May also be seen as the modular spacing of a user interface, as such a rewiew of this metric will
    /// appear in commonly shared <see cref="Margin"/>.
    /// </summary>
    public static readonly Padding TemplateMargin = new Padding(34, 42, 14, 0);

    /// <summary>
    /// The pixel width of the local file list.
    /// </summary>
    public static readonly int TemplateListWidth = 232;

    /// <summary>
    /// The Template process' multi-column gutter.
    /// </summary>
    public static readonly int TemplateGutter = 16;

    /// <summary>
    /// Height of a Template list row.
    /// </summary>
    public static readonly int TemplateRowHeight = 22;

    /// <summary>
    /// Height of the Template mouse-hover detail text.
    /// </summary>
    public static readonly int TemplateLabelHeight = 44;

    /// <summary>
    /// Left inset of Template mouse-hover detail text.
    /// </summary>
    public static readonly int TemplateLabelPaddingLeft = 4;

    /// <summary>
    /// Glyph inset details.
    /// </summary>
    public static readonly Padding TemplateHintPadding = new Padding(6, 10, 6, 6);

    /// <summary>
    /// Count of columns for the Templates Process Card list.
    /// </summary>
    public static readonly int RecentColumns = 3;

    /// <summary>
    /// Count of rows for the Templates Process Card list.
    /// </summary>
    public static readonly int RecentRows = 3;

    /// <summary>
    /// Template <see cref="GreetForm"/> margin, a partition of space defined as the <see cref="Padding"/>
    /// that describes the distance between the outside of an element and its inside.
    /// May also be seen as the modular spacing of a user interface, as such a rewiew of this metric will
    /// appear in commonly shared <see cref="Margin"/>.
    /// </summary>
    public static readonly Padding RecentMargin = new Padding(20, 20, 20, 0);

    /// <summary>
    /// The Recent Template process' multi-column gutter.
    /// </summary>
    public static readonly int RecentGutter = 16;

    /// <summary>
    /// Height of the text below the Card thumbnail.
    /// </summary>
    public static readonly int RecentLabelHeight = 28;

    /// <summary>
    /// Pixel offset for <see cref="RecencyCard(int, int)"/> on mouse glow.
    /// </summary>
    public static readonly int RecentHoverOffset = 4;

    /// <summary>
    /// The Card <see cref="Padding"/> around the thumbnail.
    /// </summary>
    public static readonly int RecentOpeningPadding = 8;

    /// <summary>
    /// Width of margin around the <see cref="RecencyCard"/>, total width of the
    /// Panel is thumbnail + margin * 2.
    /// </summary>
    public static readonly int RecentOpeningMargin = 12;
    #endregion
    #region License

    /// <summary>
    /// The back/left space of the License content.
    /// </summary>
    public static readonly Padding LicenseMargin = new Padding(24, 20, 24, 16);

    /// <summary>
    /// The license badge image diameter.
    /// </summary>
    public static readonly int LicenseBadgeSize = 99;

    /// <summary>
    /// The license clock image diameter.
    /// </summary>
    public static readonly int LicenseClockSize = 56;

    /// <summary>
    /// Height of the title "Expiration Status" and "Usage Type" blocks.
    /// </summary>
    public static readonly int LicenseTitleHeight = 30;

    /// <summary>
    /// Column gutter used in the side-by-side top row of the License dialog.
    /// </summary>
    public static readonly int LicenseColumnSpacing = 16;

    /// <summary>
    /// Vertical space given between License Manager sections.
    /// </summary>
    public static readonly int LicenseSectionSpacing = 12;

    /// <summary>
    /// Vertical space given within a License Manager section.
    /// </summary>
    public static readonly int LicenseLineSpacing = 3;

    /// <summary>
    /// Height of the License Manager action buttons in the Buy screen.
    /// </summary>
    public static readonly int LicenseButtonHeight = 40, LicenseButtonWidth = 260, LicenseButtonSpacing = 8;

    /// <summary>
    /// Optional icon size inside of Purchase or Activate push buttons.
    /// </summary>
    public static readonly int LicenseButtonIconSize = 22;

    /// <summary>
    /// Left padding for inset precision within Purchase or Activate push buttons.
    /// </summary>
    public static readonly int LicenseButtonPadding = 12;
    #endregion
    #region Prompts

    /// <summary>
    /// Height of the Prompt layer on the Search and Install screens.
    /// </summary>
    public static readonly int PromptHeight = 182, PromptBoxMarginY = 16, PromptBoxPadding = 8;

    /// <summary>
    /// Size of Prompt Box layer on the Install/Search screens.
    /// </summary>
    public static readonly int PromptBoxHeight = 87, PromptBoxWidth = 367;

    /// <summary>
    /// Inset of the Prompt button on the Search screen.
    /// </summary>
    public static readonly int PromptButtonPadding = 10;

    /// <summary>
    /// Size of the Prompt button on the Search screen.
    /// </summary>
    public static readonly int PromptButtonHeight = 32, PromptButtonWidth = 138;
    #endregion
    #region Splash Screen

    /// <summary>
    /// General insets of <see cref="GreetForm"/> elements.
    /// </summary>
    public static readonly Padding SplashMargin = new Padding(24, 24, 24, 24);

    /// <summary>
    /// Splashscreen - Logotype dimensions
    /// </summary>
    public static readonly int SplashLogoTypeWidth = 360, SplashLogoTypeHeight = 80;

    /// <summary>
    /// Gutter between logotype and user controls.
    /// </summary>
    public static readonly int SplashHeadGutter = 24;

    /// <summary>
    /// Interstitial vertical space between splash elements.
    /// </summary>
    public static readonly int SplashSectionSpacing = 18;

    /// <summary>
    /// Line spacing of splash verbiage.
    /// </summary>
    public static readonly int SplashLineSpacing = 2;

    /// <summary>
    /// Splashscreen - Opening button dimensions.
    /// </summary>
    public static readonly int SplashButtonHeight = 32, SplashButtonWidth = 120, SplashButtonPadding = 16, SplashButtonSpacing = 12;

    /// <summary>
    /// Interstitial vertical space to account for the <see cref="PromptPanel"/> and its
    /// visible <see cref="Renderer.PromptBox"/>.
    /// </summary>
    public static readonly int SplashPromptGutter = 12;
    #endregion
    #region Cards

    /// <summary>
    /// Height of the Mol/Step process' Card header.
    /// </summary>
    public static readonly int TemplateCardHeaderHeight = 26;

    /// <summary>
    /// The local file Mol/Step thumbnail width.
    /// </summary>
    public static readonly int TemplateCardHeight = 70,
      TemplateCardThumbWidth = 64,
      TemplateCardThumbHeight = 64,
      TemplateCardPlaceholderHeight = 36,
      TemplateCardSubGap = 6,
      TemplateCardPadding = 10,
      TemplateCardGutter = 10,
      TemplateCardButtonHeight = 20,
      TemplateCardButtonPadding = 8;

    /// <summary>
    /// General dimension of a Marketing Card.
    /// </summary>
    public static readonly int MarcomCardHeight = 425,
      MarcomCardWidth = 298,
      MarcomButtonHeight = 24,
      MarcomButtonWidth = 187,
      MarcomCardBorderThick = 1;

    /// <summary>
    /// The avatar thumbnail width.
    /// </summary>
    public static readonly int AvatarSize = 50;

    /// <summary>
    /// The icon height must be the same as the logoType logo
    /// </summary>
    public static readonly int RhinoHeight = 100;

    /// <summary>
    /// The Card vertical <see cref="Padding"/> around the logotype.
    /// </summary>
    public static readonly int LogoTypeHeight = 64, LogoTypeWidth = 288, LogoPadding = 20;

    /// <summary>
    ///  The Card vertical <see cref="Padding"/> around the Logo.
    /// </summary>
    public static readonly int LogoHeight = 178, LogoWidth = 211;
    #endregion
    #region Tile Widgets

    /// <summary>
    /// <see cref="TileOfLight"/> margin.
    /// </summary>
    public static readonly Padding NewsTipsMargin = new Padding(4, 8, 10, 8);

    /// <summary>
    /// <see cref="TileOfLight"/> heading verticality.
    /// </summary>
    public static readonly int NewsTipsHeadingGap = 6;

    /// <summary>
    /// <see cref="TileOfLight"/> row verticality.
    /// </summary>
    public static readonly int NewsTipsRowGap = 4;

    /// <summary>
    /// A ruler for tooltip positioning and geometry.
    /// </summary>
    public static readonly int ToolTipMargin = 4, ToolTipPadding = 6;

    /// <summary>
    /// A ruler for tooltip positioning and geometry.
    /// </summary>
    public static readonly int ToolTipGap = 4;

    #endregion
    #region Primitives

    /// <summary>
    /// Returns the template cards padding.
    /// </summary>
    public static Padding GetTemplateCardsPadding() => new Padding(8, NavbarHeight, 0, 4);

    /// <summary>
    /// Returns the tool padding.
    /// </summary>
    public static Padding GetToolPadding() => new Padding(0, NavbarHeight + MarcomCardBorderThick, 0, 0);

    /// <summary>
    /// Returns the prompt padding.
    /// </summary>
    public static Padding GetPromptPadding() => new Padding(0, 0, 0, 0);

    /// <summary>
    /// Returns the program padding.
    /// </summary>
    public static Padding GetProgPadding() => new Padding(HostUtils.RunningOnOSX ? 8 : 0, 0, HostUtils.RunningOnOSX ? 8 : 0, HostUtils.RunningOnOSX ? 4 : 0);

    /// <summary>
    /// Returns the marcom padding.
    /// </summary>
    public static Padding GetMarcomPadding() => new Padding(8, NavbarHeight, 0, 0);

    /// <summary>
    /// Returns the account padding.
    /// </summary>
    public static Padding GetAccountPadding() => new Padding(8, 8, 4, 0);

    /// <summary>
    /// Returns the Rhino padding.
    /// </summary>
    public static Padding GetRhinoPadding() => new Padding(8, 0, 0, 8);

    /// <summary>
    /// Returns the center width and font width.
    /// </summary>
    public static float CenterTextX(Font font, int width, string text, out float fontWidth)
      => (width - (fontWidth = font.MeasureString(text).Width)) / 2f;

    /// <summary>
    /// Returns the center height and line height.
    /// </summary>
    public static float CenterTextY(Font font, int height, out float lineheight)
      => (height - (lineheight = MeasureHeight(font))) / 2f;

    #endregion
    #region Eto Helpers

    /// <summary>
    /// Ensures the L/R/T/B 0 point of an <see cref="Image"/> is at the removed 0 on <see cref="Graphics.DrawImage(Image, float, float)"/>
    /// so that when the image is fit into a given <see cref="RectangleF"/>, it is centered and allows any
    /// right/bottom overlay to be trimmed of edge shims.
    /// </summary>
    /// <param name="inner">
    /// This will map the inside W/H of the native Rhino Icons or Bitmaps
    /// so that they can 'grow' into a given <paramref name="outer"/>
    /// </param>
    /// <param name="outer">
    /// The desired maximum 0 -> W/H of an <see cref="Image"/>.
    /// </param>
    /// <returns>
    /// A modified <paramref name="outer"/> <see cref="RectangleF"/> that is
    /// centered with the rendered
    /// </returns>
    public static RectangleF FitCenter(RectangleF inner, RectangleF outer)
    {
      // A degenerate inner or outer size returns outer unchanged, which avoids dividing by a zero
      // height or ratio.
      if (inner.Width <= 0 || inner.Height <= 0 || outer.Width <= 0 || outer.Height <= 0)
        return outer;

      float ratio, height, width, y, x;
      // When outer is relatively wider than inner, height is the limit and width follows from the
      // ratio; otherwise width is the limit.
      if ((outer.Width / outer.Height) > (ratio = inner.Width / inner.Height))
      {
        height = outer.Height;
        width = height * ratio;
      }
      else
      {
        width = outer.Width;
        height = width / ratio;
      }
      // The leftover space is split evenly; for example, inner 200x100 in outer 0,0,100,100 gives
      // 0,25,100,50.
      x = outer.X + ((outer.Width - width) / 2);
      y = outer.Y + ((outer.Height - height) / 2);
      return new RectangleF(x, y, width, height);
    }


    /// <summary>
    /// Measures the height of the <see cref="Font"/> in context of the supplied
    /// the current <see cref="Screen"/>#PrimaryScreen
    /// </summary>
    /// <remarks>
    /// Use this for smarter vertical centering.
    /// </remarks>
    public static float MeasureHeight(Font font, Screen? screen = default)
    {
      // Falls back to the primary screen when no screen is given.
      if (screen is null) screen = Screen.PrimaryScreen;
      var scalar = screen.Scale;
      // The line height is already in logical units, like MeasureString, so the screen scale is
      // not applied.
      return font.LineHeight;
    }

    /// <summary>
    /// Measures the text <see cref="Size"/> of the supplied text content with its font.
    /// </summary>
    public static Size MeasureSize(Font font, string text) => (Size)font.MeasureString(text ?? string.Empty);

    /// <summary>
    /// Trims trailing characters and appends an ellipsis so the text fits.
    /// Uses <see cref="Font.MeasureString(string)"/> to fit to <paramref name="width"/>.
    /// <param name="droppedFromEnd"><see cref="string.Length"/> of dropped tail when truncated; otherwise 0.</param>
    /// </summary>
    public static string FitPath(Font font, string text, int width, out Size size, out int droppedFromEnd)
    {
      // size stays default on the empty-return path.
      size = default;
      string result = text ?? string.Empty;
      // For null, empty or non-positive width input, droppedFromEnd gets the full length, 0 for
      // null, even though an empty string is returned.
      droppedFromEnd = text?.Length ?? 0;

      if (string.IsNullOrEmpty(result) || width <= 0)
        return string.Empty;

      // Full path fits — keep leading context
      size = MeasureSize(font, result);
      // Text that already fits is returned unchanged, with no ellipsis.
      if (size.Width <= width) { droppedFromEnd = 0; return result; }

      // Start truncated from the end and add the horizontal ellipsis at the tail
      int cut = result.Length;
      string ellipsis = "…";

      // Each pass drops one more trailing character and re-measures with the ellipsis attached, so
      // the cost is linear in the length.
      while (cut > 0)
      {
        cut--;
        ellipsis = result.Substring(0, cut) + "…";
        size = MeasureSize(font, ellipsis);
        if (size.Width <= width) break;
      }

      // For example, "abcdef" that fits as "abc…" reports 3 dropped; when even "…" alone is too
      // wide, the loop ends at cut 0 and returns just the ellipsis, which may still overflow.
      droppedFromEnd = result.Length - cut;
      return ellipsis;
    }

    /// <summary>
    /// Yields word-wrapped lines of <paramref name="text"/> so each fits within
    /// <paramref name="width"/> when measured with <paramref name="font"/>.
    /// <para/>
    /// Existing newlines are preserved and empty paragraphs are kept as empty
    /// lines.
    /// <para/>
    /// Words that are wider than <paramref name="width"/> are placed alone on a
    /// line and will overflow; no character-level breaking is performed.
    /// </summary>
    public static IEnumerable<string> WrapText(Font font, string text, int width)
    {
      // Null or empty text, or a non-positive width, yields no lines at all.
      if (string.IsNullOrEmpty(text) || width <= 0) yield break;
      // Splitting on '\n' only, so a '\r' before each newline stays at the end of its line and is
      // measured with it.
      foreach (var paragraph in text.Split('\n'))
      {
        if (paragraph.Length == 0) { yield return string.Empty; continue; }
        var current = string.Empty;
        // Splitting on single spaces means consecutive spaces produce empty words, which are kept
        // as extra spaces.
        foreach (var word in paragraph.Split(' '))
        {
          var candidate = current.Length == 0 ? word : current + " " + word;
          // A line is only broken when it is non-empty, so a word wider than width is placed alone
          // on its line.
          if (current.Length > 0 && MeasureSize(font, candidate).Width > width)
          {
            yield return current; current = word; continue;
          }
          current = candidate;
        }
        // The last line of each paragraph is always emitted, even when it is empty.
        yield return current;
      }
    }
    #endregion
  }
}
