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

  /// <summary>The language can trace runs (debug or profile).</summary>
  public bool CanTrace { get; }

  /// <summary>The language runs test codes with test cases.</summary>
  public bool CanTest { get; }

  /// <summary>The language has package environments.</summary>
  public bool HasEnviron { get; }

  /// <summary>The titles of the language's codes may hold dots (not only an extension).</summary>
  public bool? HasDotTitles { get; }

  /// <summary>What the language's editor support offers.</summary>
  public SupportCapabilities Support { get; } = SupportCapabilities.None;

  public LanguageCapabilities WithEditor(EditorKind editorKind) => new LanguageCapabilities(CanExecute, editorKind);
}
