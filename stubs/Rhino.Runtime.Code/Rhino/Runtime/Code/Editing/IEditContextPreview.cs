// Stand-in for the host scripting core (Rhino.Runtime.Code): an edit context that can show a preview of its code instead of the editor.

namespace Rhino.Runtime.Code.Editing;

public interface IEditContextPreview
{
  /// <summary>True while the editor (not the preview) is shown.</summary>
  bool IsEditing { get; }

  /// <summary>Shows the editor.</summary>
  void Edit();

  /// <summary>Shows the preview.</summary>
  void Preview();
}
