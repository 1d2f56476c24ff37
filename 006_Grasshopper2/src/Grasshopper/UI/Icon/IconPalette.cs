/*
 * Defines an immutable set of twenty-two colours for icons. Six are status colours: selected,
 * unselected, hint, success, warning and error. The other sixteen form four families (analysis,
 * input, output, symbolic), each with a base, dark, light and shine shade. Two preset palettes are
 * built at type initialisation. `Fallback` returns whichever palette was assigned to it, or
 * `GrasshopperDefault` while none is assigned.
 */
using Eto.Drawing;
using Grasshopper.Extensions;


namespace Grasshopper.UI.Icon
{
  /// <summary>
  /// Describes a collection of colours that can be used by icon implementations.
  /// </summary>
  public sealed class IconPalette
  {
    /// <summary>
    /// Stays null until `Fallback` is assigned; while it is null, the getter returns
    /// `GrasshopperDefault`.
    /// </summary>
    static IconPalette _fallback;

    /// <summary>
    /// Gets or sets the fallback palette for all icon rendering operations.
    /// This property is by default assigned to <see cref="GrasshopperDefault"/>.
    /// </summary>
    public static IconPalette Fallback { get => _fallback ?? GrasshopperDefault; set => _fallback = value; }

    /// <summary>
    /// Sets all twenty-two colours to black.
    /// </summary>
    public IconPalette() : this(
      Colors.Black, Colors.Black, Colors.Black, Colors.Black, Colors.Black, Colors.Black, Colors.Black, Colors.Black,
      Colors.Black, Colors.Black, Colors.Black, Colors.Black, Colors.Black, Colors.Black, Colors.Black, Colors.Black,
      Colors.Black, Colors.Black, Colors.Black, Colors.Black, Colors.Black, Colors.Black)
    { }

    /// <summary>
    /// Arguments are positional and all of type `Color`, so swapping two of them compiles fine but
    /// silently gives a colour the wrong role.
    /// </summary>
    public IconPalette(
      Color selected,
      Color unselected,
      Color hint,
      Color success,
      Color warning,
      Color error,
      Color analysis,
      Color analysisDark,
      Color analysisLight,
      Color analysisShine,
      Color input,
      Color inputDark,
      Color inputLight,
      Color inputShine,
      Color output,
      Color outputDark,
      Color outputLight,
      Color outputShine,
      Color symbolic,
      Color symbolicDark,
      Color symbolicLight,
      Color symbolicShine)
    {
      this.Selected = selected;
      this.Unselected = unselected;
      this.Hint = hint;
      this.Success = success;
      this.Warning = warning;
      this.Error = error;

      this.Analysis = analysis;
      this.AnalysisDark = analysisDark;
      this.AnalysisLight = analysisLight;
      this.AnalysisShine = analysisShine;

      this.Input = input;
      this.InputDark = inputDark;
      this.InputLight = inputLight;
      this.InputShine = inputShine;

      this.Output = output;
      this.OutputDark = outputDark;
      this.OutputLight = outputLight;
      this.OutputShine = outputShine;

      this.Symbolic = symbolic;
      this.SymbolicDark = symbolicDark;
      this.SymbolicLight = symbolicLight;
      this.SymbolicShine = symbolicShine;
    }

    #region Selection, Failures

    public Color Selected { get; }

    public Color Unselected { get; }

    public Color Hint { get; }

    public Color Success { get; }

    public Color Warning { get; }

    public Color Error { get; }

    #endregion

    #region Analysis

    public Color Analysis { get; }

    public Color AnalysisDark { get; }

    public Color AnalysisLight { get; }

    public Color AnalysisShine { get; }

    #endregion

    #region Input

    public Color Input { get; }

    public Color InputDark { get; }

    public Color InputLight { get; }

    public Color InputShine { get; }

    #endregion

    #region Output

    public Color Output { get; }

    public Color OutputDark { get; }

    public Color OutputLight { get; }

    public Color OutputShine { get; }

    #endregion

    #region Symbolic

    public Color Symbolic { get; }

    public Color SymbolicDark { get; }

    public Color SymbolicLight { get; }

    public Color SymbolicShine { get; }

    #endregion

    /// <summary>
    /// Uses the same six status colours as `RhinoDefault`, with pink, cyan, yellow and teal
    /// families for analysis, input, output and symbolic.
    /// </summary>
    public static readonly IconPalette GrasshopperDefault = new IconPalette(
      StandardColours.SelectiveYellow,
      StandardColours.SpanishGrey,
      StandardColours.MotmotBlue,
      StandardColours.AndroidGreen,
      StandardColours.NordicYellow,
      StandardColours.SpanishRed,
      OpenColor.Pink6,
      OpenColor.Pink9,
      OpenColor.Pink3,
      OpenColor.Pink1,
      OpenColor.Cyan5,
      OpenColor.Cyan9,
      OpenColor.Cyan3,
      OpenColor.Cyan1,
      OpenColor.Yellow5,
      OpenColor.YellowX,
      OpenColor.Yellow3,
      OpenColor.Yellow1,
      OpenColor.Teal6,
      OpenColor.Teal9,
      OpenColor.Teal3,
      OpenColor.Teal1
    );

    /// <summary>
    /// Analysis and input get the identical grey shades, so they look the same. Output uses blue,
    /// with its dark shade darkened further by 0.4, and symbolic uses lime.
    /// </summary>
    public static readonly IconPalette RhinoDefault = new IconPalette(
      StandardColours.SelectiveYellow,
      StandardColours.SpanishGrey,
      StandardColours.MotmotBlue,
      StandardColours.AndroidGreen,
      StandardColours.NordicYellow,
      StandardColours.SpanishRed,
      OpenColor.Gray5,
      OpenColor.Gray9,
      OpenColor.Gray3,
      OpenColor.Gray0,
      OpenColor.Gray5,
      OpenColor.Gray9,
      OpenColor.Gray3,
      OpenColor.Gray0,
      OpenColor.Blue5,
      OpenColor.Blue9.Darken(0.4f),
      OpenColor.Blue3,
      OpenColor.Blue1,
      OpenColor.Lime6,
      OpenColor.Lime9,
      OpenColor.Lime3,
      OpenColor.Lime1
    );
  }
}
