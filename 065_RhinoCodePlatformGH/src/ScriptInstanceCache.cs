using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;

// ReSharper disable once CheckNamespace
namespace RhinoCodePlatform.GH;

/// <summary>
/// Represents a cached script instance.
/// </summary>
/// <remarks>
/// Creates a new instance of script cache.
/// </remarks>
/// <param name="code">The associated code.</param>
/// <param name="instance">The cached associated instance.</param>
/// <param name="framework">The required framework it was built for.</param>
/// <param name="buildKind">The kind of build.</param>
public sealed class ScriptInstanceCache(Code code, object instance,
  TargetFramework framework, BuildKind buildKind)
  : CompileCache<object>(code, instance, framework, buildKind)
{
  /// <inheritdoc/>
  public override bool IsValid(Code code, TargetFramework framework, BuildContext? context)
  {
    // A null code is rejected before base validation, and the cache counts as invalid.
    if (code is null) return false;
    return base.IsValid(code, framework, context);
  }

  /// <inheritdoc/>
  protected override void Dispose(bool disposing)
  {
    if (disposing && CachedObject is { } instance)
    {
      ((dynamic)instance).InvokeDispose();
    }

    base.Dispose(disposing);
  }
}
