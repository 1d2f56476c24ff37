// Stand-in for the host scripting core (Rhino.Runtime.Code): what a language offers: running code and which editor.

namespace Rhino.Runtime.Code.Languages;

public sealed class LanguageCapabilities
{
  public static LanguageCapabilities Execution { get; } = new LanguageCapabilities(true, EditorKind.None);
  public static LanguageCapabilities ExecutableText { get; } = new LanguageCapabilities(true, EditorKind.Code);

  LanguageCapabilities(bool canExecute, EditorKind editorKind)
  {
    CanExecute = canExecute;
    EditorKind = editorKind;
  }

  public bool CanExecute { get; }
  public EditorKind EditorKind { get; }

  public LanguageCapabilities WithEditor(EditorKind editorKind) => new LanguageCapabilities(CanExecute, editorKind);
}
