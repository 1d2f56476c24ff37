// Stand-in for the host scripting core (Rhino.Runtime.Code): how code is formatted (e.g. indented with spaces or tabs).

namespace Rhino.Runtime.Code.Editing;

public sealed class FormatOptions
{
  public bool IndentWithSpaces { get; set; } = true;
}
