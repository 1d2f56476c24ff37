/*
 * Opens a single Grasshopper source file by adding a storage entry for the path's URI to the
 * editor's codes with this command's options. Any exception is logged with its details and shown
 * to the user as an error message rather than being rethrown.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Eto.Forms;

using RhinoCodeEditor.Aspects;
using RhinoCodePlatform.GH;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Registry;
using Rhino.Runtime.Code.Storage;

namespace RhinoCodePlatform.PriviZa.Editor;

/// <summary>
/// Command to open a Grasshopper source files.
/// This can be a single file.
/// </summary>
public partial class R3DOpenOneCommand : ProjectOpenOneCodeCommand<IMainEditor>
{
  /// <inheritdoc />
  protected virtual async Task Execute(Rhino.Runtime.Code.Projects.ProjectPath? path, CancellationToken token)
  {
    try
    {
      await m_editor.Codes.TryAdd(new StorageEntry(path.Uri), m_options);
    }
    catch (Exception ex)
    {
      RhinoCode.Logger.Error($"Error opening grasshopper source file | {ex}");
      m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
    }
  }
}
