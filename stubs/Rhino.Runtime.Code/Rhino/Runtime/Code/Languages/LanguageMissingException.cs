// Stand-in for the host scripting core (Rhino.Runtime.Code): thrown when no registered language fits a spec.

namespace Rhino.Runtime.Code.Languages;

public class LanguageMissingException : Exception
{
  public LanguageMissingException(LanguageSpec spec) : base($"No language is registered for {spec}") { Spec = spec; }

  public LanguageSpec Spec { get; }
}
