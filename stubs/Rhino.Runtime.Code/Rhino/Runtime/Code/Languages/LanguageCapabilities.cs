// Stand-in for the host scripting core (Rhino.Runtime.Code): what a language offers: running code and which editor.

namespace Rhino.Runtime.Code.Languages;

public sealed class LanguageCapabilities
{
  public static LanguageCapabilities Execution { get; } = new LanguageCapabilities(true, EditorKind.None);
  public static LanguageCapabilities ExecutableText { get; } = new LanguageCapabilities(true, EditorKind.Code);

  /// <summary>Code that runs and can be traced (debugged, profiled) in a code editor.</summary>
  public static LanguageCapabilities ExecutableTracableText { get; } = new LanguageCapabilities(true, EditorKind.Code) { CanTrace = true, CanTest = true };

  /// <summary>Text that is edited and not run (plain text, data files, markdown).</summary>
  public static LanguageCapabilities NonExecutableText { get; } = new LanguageCapabilities(false, EditorKind.Code);

  LanguageCapabilities(bool canExecute, EditorKind editorKind)
  {
    CanExecute = canExecute;
    EditorKind = editorKind;
  }

  public bool CanExecute { get; }
  public EditorKind EditorKind { get; }

  public bool CanTrace { get; private set; }

  public bool CanTest { get; private set; }

  public bool HasEnviron { get; private set; }

  public bool? HasDotTitles { get; private set; }

  public SupportCapabilities Support { get; private set; } = SupportCapabilities.None;

  LanguageCapabilities With(Action<LanguageCapabilities> set)
  {
    var copy = new LanguageCapabilities(CanExecute, EditorKind) { CanTrace = CanTrace, CanTest = CanTest, HasEnviron = HasEnviron, HasDotTitles = HasDotTitles, Support = Support };
    set(copy);
    return copy;
  }

  public LanguageCapabilities WithEditor(EditorKind editorKind)
    => new LanguageCapabilities(CanExecute, editorKind) { CanTrace = CanTrace, CanTest = CanTest, HasEnviron = HasEnviron, HasDotTitles = HasDotTitles, Support = Support };

  /// <summary>The same, with the editor support <paramref name="support"/>.</summary>
  public LanguageCapabilities WithSupport(SupportCapabilities support) => With(c => c.Support = support);

  /// <summary>The same, for a language with a package environment.</summary>
  public LanguageCapabilities WithEnviron() => With(c => c.HasEnviron = true);

  /// <summary>The same, for files named with a leading dot and no extension (".gitignore").</summary>
  public LanguageCapabilities WithDotTitles() => With(c => c.HasDotTitles = true);
}
