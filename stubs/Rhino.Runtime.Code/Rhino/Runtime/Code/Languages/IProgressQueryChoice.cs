// Stand-in for the host scripting core (Rhino.Runtime.Code): one answer to a progress question.

namespace Rhino.Runtime.Code.Languages;

public interface IProgressQueryChoice
{
}
