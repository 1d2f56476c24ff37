// Stand-in for the host scripting core (Rhino.Runtime.Code): a language's editor support (completion, diagnostics...).

namespace Rhino.Runtime.Code.Languages;

public interface ISupport
{
  SupportCapabilities Capabilities { get; }
  LanguageSyntax Syntax { get; }
}
