// Stand-in for the host scripting core (Rhino.Runtime.Code): a language's editor support (completion, diagnostics...).

namespace Rhino.Runtime.Code.Languages;

public interface ISupport
{
  SupportCapabilities Capabilities { get; }
  LanguageSyntax Syntax { get; }

  /// <summary>Starts supporting <paramref name="code"/> (e.g. loads it into a workspace).</summary>
  void BeginSupport(Code code);

  /// <summary>Ends supporting <paramref name="code"/>.</summary>
  void EndSupport(Code code);

  /// <summary>The formatted text of <paramref name="code"/> (its text when the language can not format).</summary>
  string Format(SupportRequest request, Code code);

  /// <summary>The help library of the language (null when it has none).</summary>
  Rhino.Runtime.Code.Editing.EditorLibrary GetLibrary();

  /// <summary>The help library of the named module (null when it has none).</summary>
  Rhino.Runtime.Code.Editing.EditorLibrary GetLibrary(string libraryName);

  /// <summary>The characters that start a completion when typed.</summary>
  IEnumerable<char> GetCompletionTriggers();

  /// <summary>The problems the language finds in <paramref name="code"/> (none when it can not diagnose).</summary>
  IEnumerable<Rhino.Runtime.Code.Diagnostics.Diagnostic> Diagnose(SupportRequest request, Code code, DiagnoseOptions options);
}
