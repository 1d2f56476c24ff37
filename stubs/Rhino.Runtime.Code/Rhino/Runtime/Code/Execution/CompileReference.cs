// Stand-in for the host scripting core (Rhino.Runtime.Code): an assembly reference of a build.

namespace Rhino.Runtime.Code.Execution;

public sealed class CompileReference : IEquatable<CompileReference>
{
  CompileReference(string path, System.Reflection.Assembly assembly)
  {
    Path = path;
    m_assembly = assembly;
  }

  System.Reflection.Assembly m_assembly;

  public static CompileReference FromAssembly(Type type) => FromAssembly(type.Assembly);
  public static CompileReference FromAssembly(System.Reflection.Assembly assembly) => new CompileReference(assembly.Location, assembly);
  public static CompileReference FromPath(string path) => new CompileReference(path, null);

  public string Path { get; }
  public string Name => m_assembly?.GetName().Name ?? System.IO.Path.GetFileNameWithoutExtension(Path);
  public bool PathExists => File.Exists(Path);

  /// <summary>True for assemblies (.dll), false for folders or other files.</summary>
  public bool IsLibrary => string.Equals(System.IO.Path.GetExtension(Path), ".dll", StringComparison.OrdinalIgnoreCase);

  public bool TryLoad() => TryLoad(out _);

  public bool TryLoad(out System.Reflection.Assembly assembly)
  {
    try
    {
      assembly = m_assembly ??= System.Reflection.Assembly.LoadFrom(Path);
      return true;
    }
    catch (Exception ex)
    {
      RhinoCode.Logger.Error($"Error loading reference {Path} | {ex.Message}");
      assembly = null;
      return false;
    }
  }

  public bool Equals(CompileReference other) => other is not null && string.Equals(Path, other.Path, StringComparison.OrdinalIgnoreCase);
  public override bool Equals(object obj) => Equals(obj as CompileReference);
  public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(Path ?? string.Empty);
  public override string ToString() => Path;
}
