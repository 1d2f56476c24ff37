/*
 * Extends the generic editor commands aspect and registers two extra commands when it is built:
 * installing a package and opening logs.
 */
using RhinoCodeEditor.Commands;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;

namespace RhinoCodeEditor.Aspects
{
  public class EditorCommandsVM : CommandsAspect<EditorVM>
  {
    public EditorCommandsVM() : base()
    {
      m_commands.Add(new PackageAddCommand());
      m_commands.Add(new OpenLogsCommand());
    }
  }
}
