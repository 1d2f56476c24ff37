using System.Collections.Generic;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;
using RhinoCodeEditor.Editor.Commands;

namespace RhinoCodeEditor.Editor.Panels.Browsers;

/// <summary>
/// Provides UI access to the script templates library, allowing to browse available script templates by name,
/// all of which can be opened for review and use in the code editor's script document tabs,
/// which allows using template contents as templates for new scripts.
/// </summary>
internal sealed class TemplatesTray : BaseExplorerTray<
  TemplatesChangeDirectoryCommand,
  TemplatesOpenItemCommand,
  TemplatesAddItemCommand,
  TemplatesRenameItemCommand,
  TemplatesRemoveItemCommand>
{
  /// <inheritdoc/>
  public ICollection<Template> ScriptTemplates { get; set; } = new HashSet<Template>();

  private readonly BaseCommand _openTemplateCommand;


  public TemplatesTray(RCE rce, bool allowDirChange) :
    base(
      rce,
      Localization.LocalizeString("Templates", 388),
      rce.ActiveCommands.Find<TemplatesOpenItemCommand>(),
      rce.ActiveCommands.Find<TemplatesAddItemCommand>(),
      rce.ActiveCommands.Find<TemplatesRenameItemCommand>(),
      rce.ActiveCommands.Find<TemplatesRemoveItemCommand>(),
      allowDirChange ? rce.ActiveCommands.Find<TemplatesChangeDirectoryCommand>() : null
  )
  {
    _openTemplateCommand = rce.ActiveCommands.Find<TemplatesOpenTemplateItemCommand>();
    // The open-as-template button is added after the base tray is built, so it sits after the
    // standard explorer buttons.
    m_fullTray.AddToTray(_openTemplateCommand.CreateButton(true));

    // Adds the templates-directory change to the scope this tray reacts to, so UpdateState is
    // invoked when that folder changes and the list can reload.
    StateScope |= StateScope.TemplatesDirectoryChanged;
  }

  /// <inheritdoc/>
  public override void UpdateState(RCE rce)
  {
    base.UpdateState(rce);
    // In embedded mode the tray does not reload from the templates directory, even after it
    // changes.
    if (rce.LaunchOptions.Embedded)
    {
      return;
    }

    // Re-explores only when the current change includes the templates directory, so other state
    // updates leave the listed items as they are.
    if (rce.ActiveState.CurrentChange.TemplatesDirectoryChanged)
    {
      ExploreAsync(rce, rce.ActiveState.TemplatesDirectory);
    }
  }

  /// <inheritdoc/>
  protected override ILibrary CreateLibrary(IStorageSite site, System.Uri directory, LanguageSpec languageSpec) =>
    new StoredTemplateLibrary(site, directory, languageSpec);
}
