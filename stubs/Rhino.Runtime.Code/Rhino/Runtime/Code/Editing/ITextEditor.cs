// Stand-in for the host scripting core (Rhino.Runtime.Code): a text editor control of a code: what the editor model asks it to show and do, and the events it raises.
using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code.Editing;

public interface ITextEditor : IEditContext, IDisposable
{
  event TextEditorHandler<TextEditorOpenCodeArgs> OpenCode;
  event TextEditorHandler<TextEditorMenuArgs> ContextMenu;
  event Action ErrorClicked;
  event Action ErrorCleared;

  Task SetOptions(EditorOptions options);
  Task SetTheme(EditorTheme theme);
  Task SetReadOnly(bool readOnly);

  Task Goto(TextPosition position);
  Task<TextPosition> GetPosition();
  Task<string> GetSelected();
  Task<string> CutSelected();
  Task ReplaceSelected(string text);
  Task SelectAll();
  Task TransformSelectedToCase(TextCasing casing);

  Task Find(TextSearchCriteria criteria);
  Task ClearFind();

  Task Format(FormatOptions options);

  /// <summary>Formats the text with the editor's own options.</summary>
  Task Format();
  Task Diagnose();

  Task Break(TextPosition position, bool focus);
  Task ClearBreak();
  Task Error(TextPosition position, string message, bool focus);
  Task ClearError();
  Task ToggleBreakpoint();

  Task ZoomIn();
  Task ZoomOut();
  Task ZoomReset();

  Task FoldAll();
  Task UnfoldAll();
  Task FoldLevel(int level);
  Task FoldRegions();
  Task UnfoldRegions();
}
