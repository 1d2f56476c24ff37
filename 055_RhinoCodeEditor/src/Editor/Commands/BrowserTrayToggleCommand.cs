/*
 * Base for commands that make one browser tray active and show or hide the browser side panel.
 * Execute wraps base.Execute in an ArgsProvider scope with the given arguments, and ExecuteWith,
 * when Arguments is set, uses its Show value instead of flipping visibility. UpdateOptions and
 * UpdateState recompute Enabled and Highlighted, so the button is highlighted only while its tray
 * is active and the browser is shown.
 */
using Rhino.UI;
using System.Threading.Tasks;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Editor.Commands
{
  internal abstract class BrowserTrayToggleCommand : BaseCommand, ICommandWithArgs<EditorLayoutToggleArgs>
  {
    EditorLayoutToggleArgs? ICommandWithArgs<EditorLayoutToggleArgs>.Arguments { get; set; }

    public void Execute(EditorLayoutToggleArgs args)
    {
      using var _ = new ArgsProvider<EditorLayoutToggleArgs>(this, args);
      base.Execute();
    }

    public Panels.BrowsersTray Tray { get; }
    public override OptionsScope OptionsScope { get; protected set; } = OptionsScope.Any;
    public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange | StateScope.ActiveBrowserChanged;

    public BrowserTrayToggleCommand(Panels.BrowsersTray tray)
    {
      Tray = tray;
    }

    public override Task ExecuteWith(RCE rce)
    {
      var state = rce.ActiveState;
      var options = rce.ActiveOptions;

      var show = !options.ShowBrowser;
      if (((ICommandWithArgs<EditorLayoutToggleArgs>)this).Arguments is { } args)
        show = args.Show;

      // Switching to another tray can only open the browser, never hide it; the flip or forced
      // value applies only when this tray is already active. E.g. browser hidden, Search active,
      // Help pressed: ShowBrowser becomes true and Help becomes active.
      if (state.ActiveBrowser != Tray)
      {
        if (!options.ShowBrowser)
        {
          options.ShowBrowser = true;
        }
      }
      else
      {
        options.ShowBrowser = show;
      }

      state.ActiveBrowser = Tray;
      return Task.CompletedTask;
    }

    public override void UpdateOptions(RCE rce)
    {
      Highlighted = Tray == rce.Browser.ActiveTray && rce.ActiveOptions.ShowBrowser;
    }

    public override void UpdateState(RCE rce)
    {
      var state = rce.ActiveState;
      var change = state.CurrentChange;


      if (state.CurrentState == RCEState.NoCode)
      {
        Enabled = false;
      }
      else
      {
        Enabled = rce.Browser.CanActivateTray(Tray);
      }

      // While the active browser is changing, the check uses the state's new value rather than the
      // tray the browser panel currently shows.
      if (change.ActiveBrowserChanged)
      {
        Highlighted = Tray == state.ActiveBrowser;
      }
      else
      {
        Highlighted = Tray == rce.Browser.ActiveTray;
      }

      Highlighted &= rce.ActiveOptions.ShowBrowser;
    }
  }
}
