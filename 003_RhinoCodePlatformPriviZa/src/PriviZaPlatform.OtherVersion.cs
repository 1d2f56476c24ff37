// Another version of PriviZaPlatform's TryShowErrorInEditor (moved out of PriviZaPlatform.cs): it shows a script error through a documents server and a task dialog of another version (namespace RhinoCodePlatform.Documents, which exists nowhere); PriviZaPlatform.2.cs declares the built one, which shows it in the script editor.
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Versioning;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Eto.Forms;
using Rhino;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.PlugIns;
using Rhino.Runtime;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;
using RhinoCodePlatform.PriviZa.Languages;
using RhinoCodePlatform.PriviZa.Languages.GH1;
using RhinoCodePlatform.PriviZa.Models;
using RhinoCodePlatform.PriviZa.Projects;

namespace RhinoCodePlatform.PriviZa
{
  public partial class PriviZaPlatform : Platform
  {
    static async Task<bool> TryShowErrorInEditor(CodeReference reference, Exception exception)
    {
      // Try to focus an editor for this problem
      string path = reference.Uri.LocalPath;
      var documentsServer = DocumentsServer.Instance;

      // The loop reopens the document and the error each time the user picks Retry, and it ends
      // only on Cancel or when something other than the code editor takes the document.
      while (true)
      {
        var editorId = await documentsServer.ShowAsync(new DocumentInfo(path));
        if ("code-editor" != editorId)
          return false;

        editorId = await documentsServer.ShowAsync(reference, exception);
        if ("code-editor" != editorId)
          return false;

        var dialog = new TaskDialog()
        {
          Title = "Error",
          Text = $"Error while running {reference.Language.Name}:\n\n{exception.Message}",
          MainIcon = TaskDialogIcon.Error,
          Buttons = { new TaskDialogButton("Retry", true) },
          ShowCancel = true,
          AllowCancel = true,
          DefaultButton = 0,
        };

        var result = dialog.Show();
        if (TaskDialogResult.Cancel == result)
          break;
      }

      return true;
    }

  }
}
