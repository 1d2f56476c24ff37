/*
 * Shows, hides or toggles the Rhino panel whose id is ScriptGaragePanel.PanelId. An interactive
 * run only opens the panel. Any other run mode asks for Hide, Show or Toggle, and the prompt
 * states whether the panel is visible now.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;

using RhinoCodePlugin.Components;

namespace RhinoCodePlugin.Commands;

/// <summary>
/// Toggles whether the script garage panel is visible or not.
/// </summary>
[CommandStyle(Style.Hidden)]
public class ScriptGarageCommand : Command
{
  /// <summary>
  /// Gets the command instance of the current plugin.
  /// </summary>
  public static ScriptGarageCommand Instance { get; private set; }

  /// <summary>
  /// Initializes a new <see cref="ScriptGarageCommand"/> instance.
  /// </summary>
  public ScriptGarageCommand() { Instance = this; }

  /// <inheritdoc/>
  public override string EnglishName { get { return "ScriptGarage"; } }

  /// <inheritdoc/>
  protected override Result RunCommand(RhinoDoc doc, RunMode mode)
  {
    var id = ScriptGaragePanel.PanelId;

    // Interactive mode opens the panel without a prompt, even if it is already open.
    if (mode == RunMode.Interactive)
    {
      Panels.OpenPanel(id);
      return Result.Success;
    }

    // Visibility is read once, before the prompt, and every option below acts on that snapshot.
    bool visible = Panels.IsPanelVisible(id);
    string msg = (visible ? EnglishName + " panel is visible" : EnglishName + " panel is hidden") + ". New value";

    var go = new GetOption();
    go.SetCommandPrompt(msg);
    int index_hide = go.AddOption("Hide");
    int index_show = go.AddOption("Show");
    int index_toggle = go.AddOption("Toggle");

    // A cancelled or failed prompt returns the non-success result from GetOption unchanged.
    go.Get();
    if (go.CommandResult() != Result.Success)
      return go.CommandResult();

    var option = go.Option();
    if (option is null)
      return Result.Failure;

    int selected_index = option.Index;

    // Hide and Show do nothing when the panel is already in the chosen state. Toggle always flips
    // it.
    if (selected_index == index_hide)
    {
      if (visible)
      {
        Panels.ClosePanel(id);
      }
    }
    else if (selected_index == index_show)
    {
      if (!visible)
      {
        Panels.OpenPanel(id);
      }
    }
    else if (selected_index == index_toggle)
    {
      if (visible)
      {
        Panels.ClosePanel(id);
      }
      else
      {
        Panels.OpenPanel(id);
      }
    }

    return Result.Success;
  }
}
