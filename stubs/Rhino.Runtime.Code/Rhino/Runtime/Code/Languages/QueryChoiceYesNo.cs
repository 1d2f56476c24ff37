// Stand-in for the host scripting core (Rhino.Runtime.Code): the answer to a yes/no question.

namespace Rhino.Runtime.Code.Languages;

public sealed class QueryChoiceYesNo : IProgressQueryChoice
{
  public QueryChoiceYesNo(bool isYes) { IsYes = isYes; }

  public bool IsYes { get; }
}
