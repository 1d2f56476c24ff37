// Stand-in for the host scripting core (Rhino.Runtime.Code): initialising a language's runtime was declined.

namespace Rhino.Runtime.Code.Languages;

public class RuntimeInitCancelledError : Exception
{
  public RuntimeInitCancelledError(string code, LanguageIdentity language)
    : base($"{code}: initializing {language?.Name} was cancelled")
  {
    Code = code;
    Language = language;
  }

  public string Code { get; }
  public LanguageIdentity Language { get; }
}
