// Stand-in for the host scripting core (Rhino.Runtime.Code): how code is formatted (e.g. indented with spaces or tabs).

namespace Rhino.Runtime.Code.Editing;

public sealed class FormatOptions
{
  /// <summary>No option set: the code is formatted as it is.</summary>
  public static FormatOptions Empty => new FormatOptions();

  /// <summary>Indent with spaces (true) or tabs (false); not set (null) leaves the indentation as it is.</summary>
  public bool? IndentWithSpaces { get; set; }

  /// <summary>The options both hold: a value stays where both have it, else it is not set.</summary>
  public static FormatOptions operator &(FormatOptions a, FormatOptions b)
    => new FormatOptions { IndentWithSpaces = a?.IndentWithSpaces == b?.IndentWithSpaces ? a?.IndentWithSpaces : null };

  public override bool Equals(object obj) => obj is FormatOptions other && IndentWithSpaces == other.IndentWithSpaces;
  public override int GetHashCode() => IndentWithSpaces.GetHashCode();
  public static bool operator ==(FormatOptions a, FormatOptions b) => a is null ? b is null : a.Equals(b);
  public static bool operator !=(FormatOptions a, FormatOptions b) => !(a == b);
}
