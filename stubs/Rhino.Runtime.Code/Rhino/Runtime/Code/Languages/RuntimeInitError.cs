// Stand-in for the host scripting core (Rhino.Runtime.Code): an error initialising a language's runtime.

namespace Rhino.Runtime.Code.Languages;

public class RuntimeInitError : Exception
{
  public RuntimeInitError(string code, LanguageIdentity language, Exception innerException)
    : base($"{code}: error initializing {language?.Name}", innerException)
  {
    Code = code;
    Language = language;
  }

  public string Code { get; }
  public LanguageIdentity Language { get; }
}
