// Stand-in for the host scripting core (Rhino.Runtime.Code): what a code may do with its storage.
namespace Rhino.Runtime.Code;

public sealed class CodePermissions
{
  /// <summary>Whether the code may be staged (written to a temporary copy before it runs).</summary>
  public bool AllowStage { get; set; } = true;
  /// <summary>Whether the code may be written back to its storage.</summary>
  public bool AllowStore { get; set; } = true;
}
