// Stand-in for the host scripting core (Rhino.Runtime.Code): the editor support of a language that has none.

namespace Rhino.Runtime.Code.Languages;

public sealed class NoSupport : ISupport
{
  public static NoSupport None { get; } = new NoSupport();

  NoSupport() { }

  public SupportCapabilities Capabilities => SupportCapabilities.None;
  public LanguageSyntax Syntax { get; } = new LanguageSyntax(Array.Empty<string>());

  public void BeginSupport(Code code) { }
  public void EndSupport(Code code) { }
  public string Format(SupportRequest request, Code code) => (string)code.Text;
  public Rhino.Runtime.Code.Editing.EditorLibrary GetLibrary() => null;
  public Rhino.Runtime.Code.Editing.EditorLibrary GetLibrary(string libraryName) => null;
  public IEnumerable<char> GetCompletionTriggers() => Array.Empty<char>();
  public IEnumerable<Rhino.Runtime.Code.Diagnostics.Diagnostic> Diagnose(SupportRequest request, Code code, DiagnoseOptions options)
    => Array.Empty<Rhino.Runtime.Code.Diagnostics.Diagnostic>();
}
