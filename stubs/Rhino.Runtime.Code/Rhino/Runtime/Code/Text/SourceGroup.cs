// Stand-in for the host scripting core (Rhino.Runtime.Code): the groups of text transformers (which builds use them).

namespace Rhino.Runtime.Code.Text;

public enum SourceGroup
{
  /// <summary>Applied to every build (the transformers a host adds to a code).</summary>
  Default,
  /// <summary>Applied to every build.</summary>
  Core,
  /// <summary>Applied to every build, after the core transformers.</summary>
  Script,
  /// <summary>Applied to debug and profile builds only.</summary>
  ScriptTrace,
  /// <summary>All transformers (used to convert positions of the text as it ran).</summary>
  Modified,
}
