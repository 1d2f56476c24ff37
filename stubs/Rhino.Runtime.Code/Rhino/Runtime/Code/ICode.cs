// Stand-in for the host scripting core (Rhino.Runtime.Code): a piece of code: text, language and parameters.

namespace Rhino.Runtime.Code;

public interface ICode
{
  Guid Id { get; }
  Uri Uri { get; }
  string Title { get; }
  string Description { get; }
  string Text { get; }
  LanguageSpec LanguageSpec { get; }
  IEnumerable<Param> Inputs { get; }
  IEnumerable<Param> Outputs { get; }

  Code CreateCode();
}
