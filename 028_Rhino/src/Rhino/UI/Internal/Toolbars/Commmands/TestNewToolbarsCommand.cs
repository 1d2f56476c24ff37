/*
 * Hidden command "TestNewToolBars" sets Initialization.UseNewToolBars to true and succeeds. After
 * it runs, RebuildToolBars and TestReloadToolBars return Success.
 */
using Rhino.Commands;
using Rhino.UI.Runtime;

namespace Rhino.UI.Internal.Toolbars.Commmands
{
    [CommandStyle(Style.Hidden)]
    public class TestNewToolbarsCommand : Command
    {
        public override string EnglishName => "TestNewToolBars";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            Initialization.UseNewToolBars = true;
            return Result.Success;
        }
    }
}
