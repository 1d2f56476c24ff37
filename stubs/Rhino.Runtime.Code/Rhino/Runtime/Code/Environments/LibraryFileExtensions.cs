// Stand-in for the host scripting core (Rhino.Runtime.Code): tells library files (.dll, .rhp, .gha) and managed
// assemblies apart, reading an assembly's metadata with Mono.Cecil.
using Mono.Cecil;

namespace Rhino.Runtime.Code.Environments;

public static class LibraryFileExtensions
{
  static readonly string[] s_libraryExtensions = { ".dll", ".rhp", ".gha" };

  public static bool IsLibraryFile(this string path)
    => s_libraryExtensions.Contains(Path.GetExtension(path ?? string.Empty), StringComparer.OrdinalIgnoreCase);

  /// <summary>True when the file is a .NET assembly; <paramref name="module"/> is its main module (the caller disposes it).</summary>
  public static bool IsManagedAssembly(this string path, out ModuleDefinition module)
  {
    module = null;
    try
    {
      module = ModuleDefinition.ReadModule(path);
      return module.Assembly is not null;
    }
    catch (Exception ex) when (ex is BadImageFormatException or IOException or UnauthorizedAccessException)
    {
      return false;
    }
  }

  /// <summary>True when the file is a .NET assembly, with its version and target framework (empty when it names none).</summary>
  public static bool IsManagedAssembly(this string path, out Version version, out string framework)
  {
    version = null;
    framework = string.Empty;
    if (!path.IsManagedAssembly(out ModuleDefinition module))
      return false;
    using (module)
    {
      version = module.Assembly.Name.Version;
      framework = module.Assembly.CustomAttributes
        .FirstOrDefault(a => a.AttributeType.FullName == "System.Runtime.Versioning.TargetFrameworkAttribute")?
        .ConstructorArguments[0].Value as string ?? string.Empty;
    }
    return true;
  }
}
