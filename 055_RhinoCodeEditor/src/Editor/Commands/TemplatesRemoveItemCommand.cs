/*
 * Removes the selected template from its templates library through the inherited RemoveItem.
 * ExecuteWith needs both a selected code and a mutable library, and does nothing if either is
 * missing.
 */
using System.Threading.Tasks;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Editor.Panels.Browsers;

namespace RhinoCodeEditor.Editor.Commands;

/// <summary>
/// Removes the selected template from templates.
/// </summary>
[CommandId("editor.templatesRemoveItem")]
internal sealed class TemplatesRemoveItemCommand : WithExplorerCommand
{
  public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange | StateScope.BrowserSelectionChanged;

  public TemplatesRemoveItemCommand()
  {
    Title = Localization.LocalizeString("Remove Selected Template", 116);
    Description = Localization.LocalizeString("Remove selected template", 117);
  }

  public override Task ExecuteWith(RCE rce)
  {
    if (rce.Browser.Templates.TryGetSelectedCode(out var selected) &&
      rce.Browser.Templates.TryGetLibrary<IStorageSiteMutableLibrary>(out var deleteLib))
    {
      RemoveItem(rce, deleteLib, selected);
    }

    return Task.CompletedTask;
  }

  public override void UpdateState(RCE rce)
  {
    base.UpdateState(rce);

    // Enabled only for a mutable, writable library with a selected template, which matches the two
    // conditions ExecuteWith checks.
    Enabled &=
      rce.Browser.Templates.IsStorageSiteMutableLibrary &&
      !rce.Browser.Templates.IsReadOnly &&
      rce.Browser.Templates.HasSelectedCode;
  }
}
