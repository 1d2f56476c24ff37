// Stand-in for the host scripting core (Rhino.Runtime.Code): which diagnostics a check reports; a value not set falls back to the default (errors and warnings on).

namespace Rhino.Runtime.Code.Languages;

public sealed class DiagnoseOptions : IEquatable<DiagnoseOptions>
{
  public DiagnoseOptions() { }

  public DiagnoseOptions(DiagnoseOptions other)
  {
    Errors = other?.Errors;
    Warnings = other?.Warnings;
    Infos = other?.Infos;
    Hints = other?.Hints;
  }

  public bool? Errors { get; set; }
  public bool? Warnings { get; set; }
  public bool? Infos { get; set; }
  public bool? Hints { get; set; }

  /// <summary>The options of <paramref name="a"/>, with the values set in <paramref name="b"/> over them.</summary>
  public static DiagnoseOptions operator ^(DiagnoseOptions a, DiagnoseOptions b)
    => new DiagnoseOptions
    {
      Errors = b?.Errors ?? a?.Errors,
      Warnings = b?.Warnings ?? a?.Warnings,
      Infos = b?.Infos ?? a?.Infos,
      Hints = b?.Hints ?? a?.Hints,
    };

  public bool Equals(DiagnoseOptions other)
    => other is not null && Errors == other.Errors && Warnings == other.Warnings && Infos == other.Infos && Hints == other.Hints;
  public override bool Equals(object obj) => Equals(obj as DiagnoseOptions);
  public override int GetHashCode() => (Errors, Warnings, Infos, Hints).GetHashCode();
}
