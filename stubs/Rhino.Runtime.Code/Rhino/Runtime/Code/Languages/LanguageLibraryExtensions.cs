// Stand-in for the host scripting core (Rhino.Runtime.Code): helpers of the language libraries.
using Rhino.Runtime.Code.Diagnostics;

namespace Rhino.Runtime.Code.Languages;

public static class LanguageLibraryExtensions
{
  /// <summary>Builds the library into an assembly; only compiled libraries (ICompiledLanguageLibrary) can be built.</summary>
  public static bool TryBuild(this ILanguageLibrary library, LibraryBuildContext context, out CompileReference compiled, out Diagnosis diagnosis)
  {
    if (library is ICompiledLanguageLibrary compiledLibrary)
      return compiledLibrary.TryCompile(context, out compiled, out diagnosis);
    compiled = null;
    diagnosis = new Diagnosis(new Diagnostic(DiagnosticSeverity.Error, $"Library \"{library.Name}\" is not built into an assembly"));
    return false;
  }

  /// <summary>Writes the library's codes (by title) into a zip archive named after the library in <paramref name="path"/>.</summary>
  public static bool TryArchive(this ILanguageLibrary library, string path, out string archive)
  {
    archive = System.IO.Path.Combine(path, library.Name + ".zip");
    try
    {
      using var zip = System.IO.Compression.ZipFile.Open(archive, System.IO.Compression.ZipArchiveMode.Create);
      foreach (var code in library.GetCodes())
      {
        using var writer = new StreamWriter(zip.CreateEntry(code.Uri?.GetName() is { Length: > 0 } name ? name : code.Title).Open());
        writer.Write(code.Text);
      }
      return true;
    }
    catch (IOException)
    {
      archive = null;
      return false;
    }
  }

  /// <summary>Compiles the library; a compile error becomes the diagnosis.</summary>
  public static bool TryCompile(this ICompiledLanguageLibrary library, LibraryBuildContext context, out CompileReference compiled, out Diagnosis diagnosis)
  {
    try
    {
      compiled = library.Compile(context);
      diagnosis = Diagnosis.Empty;
      return true;
    }
    catch (CompileException ex)
    {
      compiled = null;
      diagnosis = ex.Diagnosis;
      return false;
    }
    catch (Exception ex)
    {
      compiled = null;
      diagnosis = new Diagnosis(new Diagnostic(DiagnosticSeverity.Error, ex.Message));
      return false;
    }
  }
}
