// Stand-in for the host scripting core (Rhino.Runtime.Code): a yes/no question a language asks before it initialises.

namespace Rhino.Runtime.Code.Languages;

public sealed class QueryYesNo : Query<QueryChoiceYesNo>
{
  public QueryYesNo(string message, Action<QueryChoiceYesNo> answered) : base(message, answered) { }

  /// <summary>Yes: the language initialises its runtime.</summary>
  public override IProgressQueryChoice GetPreferredChoice() => new QueryChoiceYesNo(true);
}
