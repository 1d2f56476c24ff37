using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;

namespace RhinoCodeEditor.Aspects;

/// <summary>
///   <para>A mini code editor which doesn't declare scripts, html, etc.</para>
/// </summary>
public interface IMiniEditor : IEditor
{
  bool ShowSearchBar { get; set; }
  bool ShowReplaceBar { get; set; }

  new IMiniOptions Options { get; }
  new IMiniCommands Commands { get; }

  /// <summary>
  /// Moves keyboard focus to the search bar.
  /// </summary>
  void FocusSearchBar();
}
