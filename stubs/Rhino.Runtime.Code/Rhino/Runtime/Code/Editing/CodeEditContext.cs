// Stand-in for the host scripting core (Rhino.Runtime.Code): CodeEditContext<TWidget, TCode>, base of the edit contexts a language
// gives for its own codes (a control of its own instead of the code editor's text control). A text editor of the
// code whose tab size is its indent size and which offers no ruler or completion.
using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code.Editing;

public abstract class CodeEditContext<TWidget, TCode> : TextEditor<TWidget> where TWidget : class where TCode : Code
{
  protected CodeEditContext(TCode code, EditorOptions options, EditorTheme theme) : base(code, options, theme) { Code = code; }

  public new TCode Code { get; }

  protected abstract Task SetWhiteSpaceIndentSize(int indentSize);

  protected override Task SetTabSize(int tabSize) => SetWhiteSpaceIndentSize(tabSize);
  protected override Task SetRuler(int ruler) => Task.CompletedTask;
  protected override Task SetCompletion(bool completion) => Task.CompletedTask;
  protected override Task CompleteOptionsChanged() => Task.CompletedTask;

  /// <summary>The context asks the editor to open a code.</summary>
  protected void OnOpenCode(EditorContextOpenCodeArgs args) => OnOpenCode(new TextEditorOpenCodeArgs(args.Template));
}
