// Stand-in for the host scripting core (Rhino.Runtime.Code): options of a completion request.

namespace Rhino.Runtime.Code.Languages;

public sealed class CompleteOptions
{
  public bool? Snippets { get; set; }
  public bool? BeforeTyping { get; set; }
}
