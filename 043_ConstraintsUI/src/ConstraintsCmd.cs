/*
 * Registers the command that opens the constraints panel. The constructor stores the command in
 * Instance. Interactive runs just open the panel. Scripted runs instead loop on a Yes/No/Toggle
 * option that shows, hides or flips the panel, and they end with success on Enter or with cancel
 * on Escape.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using ConstraintsUIPanel = ConstraintsUI.ConstraintsManager.ConstraintsPanel;
using KangarooSolver;
using ConstraintsUI.ConstraintsSDK;
using Rhino.Display;

namespace ConstraintsUI
{
  public class ConstraintsCmd : Command
  {
    public ConstraintsCmd()
    {
      Instance = this;
    }
    public static ConstraintsCmd Instance { get; private set; }

    public override string EnglishName => LOC.COMMANDNAME("Constraints");
    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // Only scripted runs prompt for an option; every other run mode falls to the else branch and
      // opens the panel.
      if (mode == RunMode.Scripted)
      {
        var panelVisible = Panels.IsPanelVisible(typeof(ConstraintsUIPanel), false);
        var get = new GetOption();
        get.SetCommandPrompt("Choose constraints option");
        get.AcceptNothing(true);

        // The list starts on Yes when the panel is already visible and on No otherwise, so the
        // prompt reflects the current state.
        int currentOption = panelVisible ? 0 : 1;
        get.AddOptionList(LOC.CON("ShowPanel"), new LocalizeStringPair[] { LOC.COV("Yes"), LOC.COV("No"), LOC.COV("Toggle") }, currentOption);

        while (true)
        {
          var res = get.Get();
          if (res == GetResult.Nothing) return Result.Success;
          if (res == GetResult.Cancel) return Result.Cancel;
          // Any other result is ignored and the prompt is shown again.
          if (res != GetResult.Option) continue;

          var opt = get.Option();
          if (opt != null)
          {
            currentOption = opt.CurrentListOptionIndex;
          }

          if (currentOption == 0)// show
          {
            Panels.OpenPanel(typeof(ConstraintsUIPanel));
          }
          else if (currentOption == 1)
          {
            Panels.ClosePanel(typeof(ConstraintsUIPanel));
          }
          else if (currentOption == 2)
          {
            // Toggle decides using the visibility read before the loop: a panel hidden at the
            // start is opened, and a visible one is closed.
            if (panelVisible)
            {
              Panels.ClosePanel(typeof(ConstraintsUIPanel));
            }
            else
            {
              Panels.OpenPanel(typeof(ConstraintsUIPanel));
            }
          }
        }
      }
      else
      {
        Panels.OpenPanel(typeof(ConstraintsUIPanel));
      }
      return Result.Success;
    }
  }
}
