// Stand-in for the host scripting core (Rhino.Runtime.Code): a host program the scripting core runs in.

namespace Rhino.Runtime.Code.Platform;

public interface IPlatform
{
  PlatformIdentity Id { get; }
  IPlatformDocument ActiveDocument { get; }

  /// <summary>Raised when the host is idle.</summary>
  event Action<IPlatform> Idle;

#if NET
  // Default implementations keep existing platforms (which do not raise them) compiling.

  /// <summary>Raised when the host unloads the platform.</summary>
  event Action<IPlatform> Unloaded { add { } remove { } }

  /// <summary>Raised when the host reports an error (e.g. from a script).</summary>
  event Action<IPlatform, PlatformErrorArgs> Errored { add { } remove { } }

  /// <summary>Help libraries the platform adds to the editor.</summary>
  IEnumerable<Rhino.Runtime.Code.Editing.EditorLibrary> GetEditorLibraries() => Array.Empty<Rhino.Runtime.Code.Editing.EditorLibrary>();

  /// <summary>The assemblies the platform gives scripts to reference for <paramref name="framework"/> (none unless the platform has them).</summary>
  IEnumerable<CompileReference> GetReferences(TargetFramework framework) => Array.Empty<CompileReference>();
#endif
}
