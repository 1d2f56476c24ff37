using System;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;

namespace RhinoCodePlatform.PriviZa.Editor
{
  /// <summary>
  /// The path overload that R3DOpenOneCommand.cs routes Grasshopper component source paths to: the file
  /// the source is linked to opens in the editor, as the base opens a project resource.
  /// </summary>
  public partial class R3DOpenOneCommand
  {
    protected virtual async Task Execute(ProjectPath path, CancellationToken token)
    {
      try
      {
        var entry = new StorageEntry(path.Uri);
        if (m_index.HasValue)
          await m_editor.Codes.TryInsert(m_index.Value, entry, m_options);
        else
          await m_editor.Codes.TryAddAfterCurrent(entry, m_options);
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error opening one project component source | {e}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }
  }
}
