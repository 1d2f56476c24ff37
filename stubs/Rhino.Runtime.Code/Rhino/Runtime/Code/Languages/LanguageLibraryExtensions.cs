// Stand-in for the host scripting core (Rhino.Runtime.Code): helpers of the language libraries.
using Rhino.Runtime.Code.Diagnostics;

namespace Rhino.Runtime.Code.Languages;

public static class LanguageLibraryExtensions
{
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
