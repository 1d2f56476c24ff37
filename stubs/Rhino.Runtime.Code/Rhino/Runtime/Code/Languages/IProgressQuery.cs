// Stand-in for the host scripting core (Rhino.Runtime.Code): a question asked while something loads, with the choice it prefers.

namespace Rhino.Runtime.Code.Languages;

public interface IProgressQuery
{
  IProgressQueryChoice GetPreferredChoice();
}
