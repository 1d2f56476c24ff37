// Stand-in for the host scripting core (Rhino.Runtime.Code): an error of a language.

namespace Rhino.Runtime.Code.Languages;

public class LanguageException : Exception
{
  public LanguageException(string message) : base(message) { }
}
