// Stand-in for the host scripting core (Rhino.Runtime.Code): answers the questions asked while something loads.

namespace Rhino.Runtime.Code.Languages;

public interface IProgressQueryResponderAsync
{
  Task<IProgressQueryChoice> QueryChoiceAsync(IProgressQuery query);
}
