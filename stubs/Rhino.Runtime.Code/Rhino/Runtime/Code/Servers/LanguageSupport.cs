// Stand-in for the host scripting core (Rhino.Runtime.Code): LanguageSupport<TCode>, base of the languages' editor support: offers nothing unless overridden.
using Rhino.Runtime.Code.Editing;

namespace Rhino.Runtime.Code.Servers;

public abstract class LanguageSupport<TCode> : ISupport where TCode : Code
{
  public virtual SupportCapabilities Capabilities => SupportCapabilities.None;
  public virtual LanguageSyntax Syntax { get; } = new LanguageSyntax(Array.Empty<string>());

  public virtual void BeginSupport(TCode code) { }
  public virtual void EndSupport(TCode code) { }

  /// <summary>The formatted text of the code (unchanged unless overridden).</summary>
  public virtual string Format(SupportRequest request, TCode code) => (string)code.Text;

  void ISupport.BeginSupport(Code code) { if (code is TCode typed) BeginSupport(typed); }
  void ISupport.EndSupport(Code code) { if (code is TCode typed) EndSupport(typed); }
  string ISupport.Format(SupportRequest request, Code code) => code is TCode typed ? Format(request, typed) : (string)code.Text;

  public virtual EditorLibrary GetLibrary() => null;
  public virtual EditorLibrary GetLibrary(string libraryName) => null;

  /// <summary>The characters that start a completion when typed (none unless overridden).</summary>
  public virtual IEnumerable<char> GetCompletionTriggers() => Array.Empty<char>();

  public virtual IEnumerable<Diagnostic> Diagnose(SupportRequest request, TCode code, DiagnoseOptions options) => Array.Empty<Diagnostic>();
  IEnumerable<Diagnostic> ISupport.Diagnose(SupportRequest request, Code code, DiagnoseOptions options)
    => code is TCode typed ? Diagnose(request, typed, options) : Array.Empty<Diagnostic>();
  public virtual IEnumerable<SignatureInfo> CompleteSignature(SupportRequest request, TCode code, int position, CompleteSignatureOptions options) => Array.Empty<SignatureInfo>();
}
