/*
 * An immutable set of 22 colours for drawing icons: six single colours from Selected to Error,
 * then four families (Analysis, Input, Output, Symbolic), each with a base, Dark, Light and Shine
 * shade. A palette is built from explicit colours, copied with changes through Modify, or read
 * from a GrasshopperIO reader using the same 22 names that Store writes. Equality compares every
 * colour. The hash is computed once at construction and cached, which stays valid only because no
 * colour can change afterwards. The static standard palettes share the first six colours and
 * differ in the four families, while Fallback returns whatever palette the current skin holds.
 */
using System;
using Eto.Drawing;
using GrasshopperIO;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Skinning;

using Colors = Grasshopper2.Eto.Drawing.StandardColours;

namespace Grasshopper2.UI.Icon
{
  /// <summary>
  /// All colour properties are get-only and _hash is fixed in each constructor, so an instance
  /// never changes once built.
  /// </summary>
  [IoId("00000000-f5a9-4003-87cf-189947912407")]
  public sealed class IconPalette : IEquatable<IconPalette>, IStorable
  {
    /// <summary>
    /// A palette with every one of the 22 slots set to black.
    /// </summary>
    public IconPalette()
      : this
      (
        global::Eto.Drawing.Colors.Black,
        global::Eto.Drawing.Colors.Black,
        global::Eto.Drawing.Colors.Black,
        global::Eto.Drawing.Colors.Black,
        global::Eto.Drawing.Colors.Black,
        global::Eto.Drawing.Colors.Black,
        global::Eto.Drawing.Colors.Black,
        global::Eto.Drawing.Colors.Black,
        global::Eto.Drawing.Colors.Black,
        global::Eto.Drawing.Colors.Black,
        global::Eto.Drawing.Colors.Black,
        global::Eto.Drawing.Colors.Black,
        global::Eto.Drawing.Colors.Black,
        global::Eto.Drawing.Colors.Black,
        global::Eto.Drawing.Colors.Black,
        global::Eto.Drawing.Colors.Black,
        global::Eto.Drawing.Colors.Black,
        global::Eto.Drawing.Colors.Black,
        global::Eto.Drawing.Colors.Black,
        global::Eto.Drawing.Colors.Black,
        global::Eto.Drawing.Colors.Black,
        global::Eto.Drawing.Colors.Black
      )
    { }

    /// <summary>
    /// The hash is taken from an equal palette built from colours, so a palette read from a reader
    /// hashes the same as one built directly.
    /// </summary>
    public IconPalette(IReader reader)
    {
      // Each key must match the name Store writes for the same property, or a stored palette comes
      // back with colours in the wrong slots.
      this.Selected = reader.EtoColor((Name)"Selected");
      this.Unselected = reader.EtoColor((Name)"Unselected");
      this.Hint = reader.EtoColor((Name)"Hint");
      this.Success = reader.EtoColor((Name)"Success");
      this.Warning = reader.EtoColor((Name)"Warning");
      this.Error = reader.EtoColor((Name)"Error");
      this.Analysis = reader.EtoColor((Name)"Analysis");
      this.AnalysisDark = reader.EtoColor((Name)"AnalysisDark");
      this.AnalysisLight = reader.EtoColor((Name)"AnalysisLight");
      this.AnalysisShine = reader.EtoColor((Name)"AnalysisShine");
      this.Input = reader.EtoColor((Name)"Input");
      this.InputDark = reader.EtoColor((Name)"InputDark");
      this.InputLight = reader.EtoColor((Name)"InputLight");
      this.InputShine = reader.EtoColor((Name)"InputShine");
      this.Output = reader.EtoColor((Name)"Output");
      this.OutputDark = reader.EtoColor((Name)"OutputDark");
      this.OutputLight = reader.EtoColor((Name)"OutputLight");
      this.OutputShine = reader.EtoColor((Name)"OutputShine");
      this.Symbolic = reader.EtoColor((Name)"Symbolic");
      this.SymbolicDark = reader.EtoColor((Name)"SymbolicDark");
      this.SymbolicLight = reader.EtoColor((Name)"SymbolicLight");
      this.SymbolicShine = reader.EtoColor((Name)"SymbolicShine");
      this._hash = this.Modify().GetHashCode();
    }

    /// <summary>
    /// The interface is implemented explicitly, so this method is reachable only through IStorable.
    /// It writes all 22 colours, each under its property name, which is what the reader constructor
    /// expects.
    /// </summary>
    void IStorable.Store(IWriter writer)
    {
      writer.EtoColor((Name)"Selected", this.Selected);
      writer.EtoColor((Name)"Unselected", this.Unselected);
      writer.EtoColor((Name)"Hint", this.Hint);
      writer.EtoColor((Name)"Success", this.Success);
      writer.EtoColor((Name)"Warning", this.Warning);
      writer.EtoColor((Name)"Error", this.Error);
      writer.EtoColor((Name)"Analysis", this.Analysis);
      writer.EtoColor((Name)"AnalysisDark", this.AnalysisDark);
      writer.EtoColor((Name)"AnalysisLight", this.AnalysisLight);
      writer.EtoColor((Name)"AnalysisShine", this.AnalysisShine);
      writer.EtoColor((Name)"Input", this.Input);
      writer.EtoColor((Name)"InputDark", this.InputDark);
      writer.EtoColor((Name)"InputLight", this.InputLight);
      writer.EtoColor((Name)"InputShine", this.InputShine);
      writer.EtoColor((Name)"Output", this.Output);
      writer.EtoColor((Name)"OutputDark", this.OutputDark);
      writer.EtoColor((Name)"OutputLight", this.OutputLight);
      writer.EtoColor((Name)"OutputShine", this.OutputShine);
      writer.EtoColor((Name)"Symbolic", this.Symbolic);
      writer.EtoColor((Name)"SymbolicDark", this.SymbolicDark);
      writer.EtoColor((Name)"SymbolicLight", this.SymbolicLight);
      writer.EtoColor((Name)"SymbolicShine", this.SymbolicShine);
    }

    /// <summary>
    /// The arguments follow the property order from Selected to SymbolicShine. The named-argument
    /// form of Modify is less error-prone for changing single colours.
    /// </summary>
    public IconPalette(
      Color selected, Color unselected, Color hint, Color success, Color warning, Color error, Color analysis,
      Color analysisDark, Color analysisLight, Color analysisShine, Color input, Color inputDark, Color inputLight,
      Color inputShine, Color output, Color outputDark, Color outputLight, Color outputShine, Color symbolic,
      Color symbolicDark, Color symbolicLight, Color symbolicShine)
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
      // Each colour's hash is multiplied by a prime from Maths.NthPrime, cycling through indices 1
      // to 9, and the products are folded together with XOR. The result depends only on the colour
      // values, so palettes that Equals judges equal also get equal hashes.
      this._hash =
        Maths.NthPrime(1) * this.Selected.GetHashCode() ^
        Maths.NthPrime(2) * this.Selected.GetHashCode() ^
        Maths.NthPrime(3) * this.Unselected.GetHashCode() ^
        Maths.NthPrime(4) * this.Hint.GetHashCode() ^
        Maths.NthPrime(5) * this.Success.GetHashCode() ^
        Maths.NthPrime(6) * this.Warning.GetHashCode() ^
        Maths.NthPrime(7) * this.Error.GetHashCode() ^
        Maths.NthPrime(8) * this.Analysis.GetHashCode() ^
        Maths.NthPrime(9) * this.AnalysisDark.GetHashCode() ^
        Maths.NthPrime(1) * this.AnalysisLight.GetHashCode() ^
        Maths.NthPrime(2) * this.AnalysisShine.GetHashCode() ^
        Maths.NthPrime(3) * this.Input.GetHashCode() ^
        Maths.NthPrime(4) * this.InputDark.GetHashCode() ^
        Maths.NthPrime(5) * this.InputLight.GetHashCode() ^
        Maths.NthPrime(6) * this.InputShine.GetHashCode() ^
        Maths.NthPrime(7) * this.Output.GetHashCode() ^
        Maths.NthPrime(8) * this.OutputDark.GetHashCode() ^
        Maths.NthPrime(9) * this.OutputLight.GetHashCode() ^
        Maths.NthPrime(1) * this.OutputShine.GetHashCode() ^
        Maths.NthPrime(2) * this.Symbolic.GetHashCode() ^
        Maths.NthPrime(3) * this.SymbolicDark.GetHashCode() ^
        Maths.NthPrime(4) * this.SymbolicLight.GetHashCode() ^
        Maths.NthPrime(5) * this.SymbolicShine.GetHashCode();
    }

    /// <summary>
    /// The skin is read on every access, so a caller sees a change of skin the next time it reads
    /// this property.
    /// </summary>
    public static IconPalette Fallback => Skin.Current.Icons.Palette;

    /// <summary>
    /// The first six colours are single values with no Dark, Light or Shine variants.
    /// </summary>
    public Color Selected { get; }
    public Color Unselected { get; }
    public Color Hint { get; }
    public Color Success { get; }
    public Color Warning { get; }
    public Color Error { get; }

    /// <summary>
    /// Each of the four families below has four shades, stored and compared independently.
    /// </summary>
    public Color Analysis { get; }
    public Color AnalysisDark { get; }
    public Color AnalysisLight { get; }
    public Color AnalysisShine { get; }

    public Color Input { get; }
    public Color InputDark { get; }
    public Color InputLight { get; }
    public Color InputShine { get; }

    public Color Output { get; }
    public Color OutputDark { get; }
    public Color OutputLight { get; }
    public Color OutputShine { get; }

    public Color Symbolic { get; }
    public Color SymbolicDark { get; }
    public Color SymbolicLight { get; }
    public Color SymbolicShine { get; }

    /// <summary>
    /// Every argument left null keeps this palette's colour, so palette.Modify(error: red) returns
    /// a new palette that differs only in Error. This palette is not changed. With no arguments the
    /// result is an equal copy built through the colour constructor.
    /// </summary>
    public IconPalette Modify(
      Color? selected = null, Color? unselected = null, Color? hint = null, Color? success = null,
      Color? warning = null, Color? error = null, Color? analysis = null, Color? analysisDark = null,
      Color? analysisLight = null, Color? analysisShine = null, Color? input = null, Color? inputDark = null,
      Color? inputLight = null, Color? inputShine = null, Color? output = null, Color? outputDark = null,
      Color? outputLight = null, Color? outputShine = null, Color? symbolic = null, Color? symbolicDark = null,
      Color? symbolicLight = null, Color? symbolicShine = null)
      => new IconPalette
      (
        selected ?? this.Selected,
        unselected ?? this.Unselected,
        hint ?? this.Hint,
        success ?? this.Success,
        warning ?? this.Warning,
        error ?? this.Error,
        analysis ?? this.Analysis,
        analysisDark ?? this.AnalysisDark,
        analysisLight ?? this.AnalysisLight,
        analysisShine ?? this.AnalysisShine,
        input ?? this.Input,
        inputDark ?? this.InputDark,
        inputLight ?? this.InputLight,
        inputShine ?? this.InputShine,
        output ?? this.Output,
        outputDark ?? this.OutputDark,
        outputLight ?? this.OutputLight,
        outputShine ?? this.OutputShine,
        symbolic ?? this.Symbolic,
        symbolicDark ?? this.SymbolicDark,
        symbolicLight ?? this.SymbolicLight,
        symbolicShine ?? this.SymbolicShine
      );

    /// <summary>
    /// Set once in each constructor and returned by GetHashCode.
    /// </summary>
    private readonly int _hash;

    public override int GetHashCode() => this._hash;

    /// <summary>
    /// Returns false for null and for objects of other types; otherwise defers to the typed Equals.
    /// </summary>
    public override bool Equals(object? obj)
    {
      return obj is IconPalette other && Equals(other);
    }

    public bool Equals(IconPalette other)
    {
      if (other is null)
        return false;

      // Equal only when all 22 colours match; the cached hashes are not used here as a shortcut.
      return
        this.Selected == other.Selected &&
        this.Unselected == other.Unselected &&
        this.Hint == other.Hint &&
        this.Success == other.Success &&
        this.Warning == other.Warning &&
        this.Error == other.Error &&
        this.Analysis == other.Analysis &&
        this.AnalysisDark == other.AnalysisDark &&
        this.AnalysisLight == other.AnalysisLight &&
        this.AnalysisShine == other.AnalysisShine &&
        this.Input == other.Input &&
        this.InputDark == other.InputDark &&
        this.InputLight == other.InputLight &&
        this.InputShine == other.InputShine &&
        this.Output == other.Output &&
        this.OutputDark == other.OutputDark &&
        this.OutputLight == other.OutputLight &&
        this.OutputShine == other.OutputShine &&
        this.Symbolic == other.Symbolic &&
        this.SymbolicDark == other.SymbolicDark &&
        this.SymbolicLight == other.SymbolicLight &&
        this.SymbolicShine == other.SymbolicShine;
    }

    /// <summary>
    /// Static readonly fields are initialised in textual order, so these six must stay above the
    /// palettes that use them; moved below, those palettes would get default colours.
    /// </summary>
    private static readonly Color _Selected = Colors.SelectiveYellow;
    private static readonly Color _Standard = Colors.SpanishGrey;
    private static readonly Color _Hint = Colors.MotmotBlue;
    private static readonly Color _Success = Colors.AndroidGreen;
    private static readonly Color _Warning = Colors.NordicYellow;
    private static readonly Color _Error = Colors.SpanishRed;

    /// <summary>
    /// The first six colours are the same in every standard palette, so switching between them
    /// changes only the Analysis, Input, Output and Symbolic families.
    /// </summary>
    public static readonly IconPalette GrasshopperDefault = new IconPalette(
      _Selected, _Standard, _Hint, _Success, _Warning, _Error,
      OpenColor.Pink6, OpenColor.Pink9, OpenColor.Pink3, OpenColor.Pink1,
      OpenColor.Cyan5, OpenColor.Cyan9, OpenColor.Cyan3, OpenColor.Cyan1,
      OpenColor.Yellow5, OpenColor.YellowX, OpenColor.Yellow3, OpenColor.Yellow1,
      OpenColor.Teal6, OpenColor.Teal9, OpenColor.Teal3, OpenColor.Teal1
    );

    public static readonly IconPalette GrasshopperWarm = new IconPalette(
      _Selected, _Standard, _Hint, _Success, _Warning, _Error,
      OpenColor.Red6, OpenColor.Red9, OpenColor.Red3, OpenColor.Red1,
      OpenColor.Gray5, OpenColor.Gray9, OpenColor.Gray3, OpenColor.Gray1,
      OpenColor.Yellow5, OpenColor.YellowX, OpenColor.Yellow3, OpenColor.Yellow1,
      OpenColor.Gray6, OpenColor.Gray9, OpenColor.Gray3, OpenColor.Gray1
    );

    public static readonly IconPalette GrasshopperCool = new IconPalette(
      _Selected, _Standard, _Hint, _Success, _Warning, _Error,
      OpenColor.Teal6, OpenColor.Teal9, OpenColor.Teal3, OpenColor.Teal1,
      OpenColor.Blue5, OpenColor.Blue9, OpenColor.Blue3, OpenColor.Blue1,
      OpenColor.Gray5, OpenColor.Gray9, OpenColor.Gray3, OpenColor.Gray1,
      OpenColor.Gray6, OpenColor.Gray9, OpenColor.Gray3, OpenColor.Gray1
    );

    public static readonly IconPalette GrasshopperCalm = new IconPalette(
      _Selected, _Standard, _Hint, _Success, _Warning, _Error,
      OpenColor.Gray6, OpenColor.Gray9, OpenColor.Gray3, OpenColor.Gray1,
      OpenColor.Cyan5, OpenColor.Cyan9, OpenColor.Cyan3, OpenColor.Cyan1,
      OpenColor.Lime5, OpenColor.Lime9, OpenColor.Lime3, OpenColor.Lime1,
      OpenColor.Gray6, OpenColor.Gray9, OpenColor.Gray3, OpenColor.Gray1
    );

    /// <summary>
    /// Analysis and Input use the same grey shades here. OutputDark is Blue9 darkened by 0.4 rather
    /// than a plain OpenColor entry.
    /// </summary>
    public static readonly IconPalette Rhino8Default = new IconPalette(
      _Selected, _Standard, _Hint, _Success, _Warning, _Error,
      OpenColor.Gray5, OpenColor.Gray9, OpenColor.Gray3, OpenColor.Gray0,
      OpenColor.Gray5, OpenColor.Gray9, OpenColor.Gray3, OpenColor.Gray0,
      OpenColor.Blue5, OpenColor.Blue9.Darken(0.4f), OpenColor.Blue3, OpenColor.Blue1,
      OpenColor.Lime6, OpenColor.Lime9, OpenColor.Lime3, OpenColor.Lime1
    );

    /// <summary>
    /// A new array is built on each access, so a caller may reorder or edit its copy without
    /// affecting others. The palette objects inside are the shared static instances.
    /// </summary>
    public static (string Name, string Description, IconPalette Palette)[] StandardPalettes => new[]
    {
      ("Grasshopper Default", "The default Grasshopper 2 colours for icons.", GrasshopperDefault),
      ("Grasshopper Warm", "Warm colours for icons.", GrasshopperWarm),
      ("Grasshopper Cool", "Cool colours for icons.", GrasshopperCool),
      ("Grasshopper Calm", "Calm colours for icons.", GrasshopperCalm),
      ("Rhinoceros 8", "Rhino 8 style colours for icons.", Rhino8Default)
    };
  }
}
