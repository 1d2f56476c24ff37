// Stand-in for the host scripting core (Rhino.Runtime.Code): the editing of one code in an editor control (the control is the editor UI's; no control is created in the stand-in).

namespace Rhino.Runtime.Code.Editing;

public interface IEditContext
{
  /// <summary>The code being edited.</summary>
  Code Code { get; }

  /// <summary>The editor's control, when it is of the type (null otherwise).</summary>
  TWidget GetWidget<TWidget>() where TWidget : class;
}
