// Stand-in for the host scripting core (Rhino.Runtime.Code): the letter case selected text is changed to.

namespace Rhino.Runtime.Code.Editing;

public enum TextCasing
{
  Lower,
  Upper,
  Title,
  Camel,
  Snake,
  Kebab,
}
