/*
 * Adds a new script to a writable templates library. ExecuteWith shows an ExplorerAddMenu aimed at
 * the selected path, or at the library's first path when none is selected, and passes AddCodeAsync
 * as the callback that creates the script. AddCodeAsync runs a modal create dialog, waits for the
 * chosen language, wraps the script as a StoredTemplate on the library base and opens it as a
 * temporary code. UpdateState enables the command only for a mutable, non-read-only templates
 * library.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.Editor.Panels.Browsers;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Editor.Commands;

/// <summary>
/// Adds new template script to templates.
/// </summary>
[CommandId("editor.templatesAddItem")]
internal sealed class TemplatesAddItemCommand : WithExplorerCommand
{
  /// <summary>
  /// One id shared by every error message this command pushes, generated once per process.
  /// </summary>
  private static readonly Guid s_errId = Guid.NewGuid();

  public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange | StateScope.BrowserSelectionChanged;

  public TemplatesAddItemCommand()
  {
    Title = Localization.LocalizeString("Add New Template", 108);
    Description = Localization.LocalizeString("Add new template script", 109);
  }

  public override Task ExecuteWith(RCE rce)
  {
    if (rce.Browser.Templates.TryGetLibrary(out IStorageSiteMutableLibrary? targetNode))
    {
      var selected = rce.Browser.Templates.TryGetSelectedPath(out var path);
      var targetPath = selected ? path! : targetNode.GetPaths().First();
      var explorerAdd = new ExplorerAddMenu(rce, targetNode, targetPath, AddCodeAsync);
      explorerAdd.Show();
    }

    return Task.CompletedTask;
  }

  public override void UpdateState(RCE rce)
  {
    base.UpdateState(rce);

    Enabled &=
      rce.Browser.Templates.IsStorageSiteMutableLibrary &&
      !rce.Browser.Templates.IsReadOnly;
  }

  private static async Task AddCodeAsync(
    RCE rce,
    IStorageSiteMutableLibrary storedLib,
    ILibraryPath path,
    LanguageIdentity identity)
  {
    var vm = rce.GetModel();

    if (vm == null)
    {
      return;
    }

    try
    {
      // The VM is disposed when the method leaves, after the script has been read from it. It is
      // created with an empty template list.
      using var createVM = new ScriptCreateVM(identity, storedLib, path, Enumerable.Empty<TemplateScript>());
      var createModal = new EditorCreateDialog(rce, createVM);
      createModal.ThemeBinding.Bind(ThemeRegistry.Service, s => s.CurrentTheme);
      createModal.ShowModal();

      // Don't create the code block if the user canceled the dialog.
      if (createModal.Canceled)
      {
        return;
      }

      await vm.Prompts.WaitLanguageReadyAsync(createVM.LanguageId);

      var templateScript = new StoredTemplate(createVM.GetScript(), storedLib.Base);
      vm.Codes.TryAdd(templateScript, AddOptions.Temporary());
    }
    catch (Exception ex)
    {
      // Any failure in the dialog or during creation is logged and pushed as an error message
      // under s_errId, not rethrown.
      RhinoCode.Logger.Error($"Error creating new template | {ex}");
      vm.Prompts.Messages.Push(new Message(
        s_errId,
        Localization.LocalizeString("Error Creating Template Script", 22),
        MessageKind.Error));
    }
  }
}
