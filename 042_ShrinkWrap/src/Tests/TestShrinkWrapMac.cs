/*
 * Hidden command that shows an On/Off "Mac" option and saves its value as the plug-in's "MacMode"
 * setting.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Input.Custom;

namespace ShrinkWrap.Tests
{
    [CommandStyle(Style.Hidden)]
    public class TestShrinkWrapMac : Command
    {
        public override string EnglishName => "TestShrinkWrapMac";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            var mac_mode = new OptionToggle(false, "Off", "On");

            var go = new GetOption();
            go.SetCommandPromptDefault("Select option");
            go.AddOptionToggle("Mac", ref mac_mode);
            // The result is discarded, so the toggle's current value is saved whether the user
            // clicks the option, presses Enter or cancels.
            _ = go.Get();

            ShrinkWrapPlugin.Instance.Settings.SetBool("MacMode", mac_mode.CurrentValue);
            return Result.Success;
        }
    }
}
