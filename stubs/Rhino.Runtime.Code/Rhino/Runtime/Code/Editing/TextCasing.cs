// Stand-in for the host scripting core (Rhino.Runtime.Code): the letter case text is changed to.

namespace Rhino.Runtime.Code.Editing;

public enum TextCasing
{
}
