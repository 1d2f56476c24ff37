// Stand-in for the host scripting core (Rhino.Runtime.Code): the base of a host platform (the program the scripting core runs in). It
// keeps the platform's status and raises its events when the host calls OnLoaded/OnIdle/OnUnloaded/OnErrored;
// what a platform offers (references, packages, converters, debug controls) comes from its overrides.
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Platform;

public abstract class Platform : IPlatform
{
  public abstract PlatformIdentity Id { get; }

  /// <summary>The initialisation status of the platform.</summary>
  public ProgressStatus<IPlatform> Status { get; } = new ProgressStatus<IPlatform>();

  public virtual PlatformOptions Options => new PlatformOptions();

  public virtual IPlatformDocument ActiveDocument => null;

  public event Action<IPlatform> Loaded;
  public event Action<IPlatform> Idle;
  public event Action<IPlatform> Unloaded;
  public event Action<IPlatform, PlatformErrorArgs> Errored;

  /// <summary>The host finished loading: the platform is ready.</summary>
  public virtual void OnLoaded()
  {
    Status.EndInit();
    Loaded?.Invoke(this);
  }

  public virtual void OnIdle() => Idle?.Invoke(this);
  public virtual void OnUnloaded() => Unloaded?.Invoke(this);
  public virtual void OnErrored(PlatformErrorArgs args) => Errored?.Invoke(this, args);

  public virtual void Write(string text) => Console.Write(text);
  public virtual void WriteError(string text) => Console.Error.Write(text);

  /// <summary>Offered an error of a script; true when the platform took it over (shows it).</summary>
  public virtual bool InspectError(CodeReference reference, Exception exception) => false;

  public virtual void Pause(PauseContext context) { }
  public virtual void Resume() { }

  public virtual IDebugControls CreateDebugControls() => new DebugControls();

  public virtual bool TryGetPackage(PackageSpec pkgSpec, out PlatformPackage package)
  {
    package = GetPackages().FirstOrDefault(p => string.Equals(p.Id, pkgSpec?.Id, StringComparison.OrdinalIgnoreCase));
    return package is not null;
  }

  public virtual IEnumerable<PlatformPackage> GetPackages() => Array.Empty<PlatformPackage>();
  public virtual IEnumerable<CompileGuard> GetCompileGuards(TargetFramework framework, BuildKind buildKind) => Array.Empty<CompileGuard>();
  public virtual IEnumerable<CompileReference> GetReferences(TargetFramework framework) => Array.Empty<CompileReference>();
  public virtual IEnumerable<IStorageExtensionFilter> GetReferenceFilters() => Array.Empty<IStorageExtensionFilter>();
  public virtual IEnumerable<EditorLibrary> GetEditorLibraries() => Array.Empty<EditorLibrary>();
  public virtual IEnumerable<IParamValueConverter> GetConverters() => Array.Empty<IParamValueConverter>();

  public override string ToString() => Id?.ToString() ?? base.ToString();
}
