/*
 * Hidden command "RebuildToolBars" returns Failure until Initialization.UseNewToolBars is true.
 * Once that flag is set, it returns Success and does nothing more.
 */
using Rhino.Commands;
using Rhino.UI.Runtime;

namespace Rhino.UI.Internal.Toolbars.Commmands
{
    [CommandStyle(Style.Hidden)]
    public class RebuildToolbarsCommand : Command
    {
        public override string EnglishName => "RebuildToolBars";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (!Initialization.UseNewToolBars)
                return Result.Failure;

            return Result.Success;
        }
    }
}
