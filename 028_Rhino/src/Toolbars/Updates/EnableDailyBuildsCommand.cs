/*
 * A hidden command that flips the daily-build download setting each time it runs and reports the
 * new state on the command line.
 */
using Rhino;
using Rhino.Commands;
using UpdatesAndStatistics.Updates;

namespace Toolbars.Updates
{
  [CommandStyle(Style.Hidden)]
  public class EnableDailyBuildsCommand : Rhino.Commands.Command
  {
    public override string EnglishName
    {
      get { return "TestEnableDailyBuilds"; }
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // This toggles rather than sets, so running the command twice restores the original value.
      CheckForUpdates.DailyBuildsEnabled = !CheckForUpdates.DailyBuildsEnabled;
      RhinoApp.WriteLine(CheckForUpdates.DailyBuildsEnabled ? "Daily build downloads enabled." : "Daily build downloads disabled.");
      return Result.Success;
    }
  }
}
