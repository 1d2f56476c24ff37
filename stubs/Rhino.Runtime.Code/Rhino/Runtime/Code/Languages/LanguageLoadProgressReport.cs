// Stand-in for the host scripting core (Rhino.Runtime.Code): the progress of loading a language.

namespace Rhino.Runtime.Code.Languages;

public class LanguageLoadProgressReport
{
  public LanguageLoadProgressReport() : this(LanguageSpec.Any, 0f) { }

  public LanguageLoadProgressReport(LanguageSpec spec, float value)
  {
    LanguageSpec = spec;
    Value = value;
  }

  /// <summary>The language being loaded.</summary>
  public LanguageSpec LanguageSpec { get; }

  /// <summary>What the load is doing.</summary>
  public LanguageLoadPhase Phase { get; set; }

  /// <summary>How far the load is (0 to 1).</summary>
  public float Value { get; }

  public bool IsComplete => Value >= 1f;
}
