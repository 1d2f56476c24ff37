// Stand-in for the host scripting core (Rhino.Runtime.Code): the editing of one code in a code editor control: what the editor model asks it to show and do, and the events it raises.
using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code.Editing;

public interface ICodeEditContext : IEditContext, IDisposable
{
  event Action<EditorContextOpenCodeArgs> OpenCode;
  event Action ErrorClicked;
  event Action ErrorCleared;

  Task SetOptions(EditorOptions options);
  Task SetTheme(EditorTheme theme);
  Task SetReadOnly(bool readOnly);

  Task Find(TextSearchCriteria criteria);
  Task ClearFind();

  Task Format(FormatOptions options);
  Task Diagnose();

  Task Break(ExecFrame frame);
  Task BreakWithException(TextPosition position, string message, string details);
  Task ClearBreak();
}
