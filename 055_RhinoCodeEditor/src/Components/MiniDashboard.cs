/*
 * Builds the smaller toolbar for the mini editor: one left tray with Save, Add package, a
 * separator and the debug controls, and a right tray with browser and console toggles. Each item
 * binds its command to the IMiniEditor data context, its compact mode to
 * GeneralOptionsAspect.CompactDashboard and its theme to this dashboard. The constructor also
 * binds both the CompactDashboard and the ShowDashboard option to OnDashboardOptionsChanged, which
 * rereads both options and sets the dashboard's height and visibility. On Mac the control stays
 * visible and only its trays hide and its height drops; on other systems the whole control is
 * hidden.
 */
using System;
using Eto.Forms;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;
using Rhino.Runtime.Code;

namespace RhinoCodeEditor.Components
{
    /// <summary>
    /// Dashboard used in Mini application
    /// </summary>
    public class MiniDashboard : EditorDashboard<IMiniEditor>
    {
        /// <summary>
        /// Create new dashboard
        /// </summary>
        public MiniDashboard()
        {
            // Unlike MainDashboard, only one left tray is built here and it is never swapped, so
            // there are no New, Open, Save As, Save All or Publish buttons.
            CreateLButtons();
            CreateRButtons();

            // Both bindings call the same handler and ignore the pushed value c; the handler
            // rereads both options from the model, so a change to either one recomputes visibility
            // and height together.
            this.BindDataContext(
                Binding.Delegate<MiniDashboard, bool>(null, (ms, c) => ms.OnDashboardOptionsChanged()),
                Binding.Property((IMiniEditor m) => m.Options.GeneralOptionsAspect.CompactDashboard));
            this.BindDataContext(
                Binding.Delegate<MiniDashboard, bool>(null, (ms, c) => ms.OnDashboardOptionsChanged()),
                Binding.Property((IMiniEditor m) => m.Options.GeneralOptionsAspect.ShowDashboard));
        }

        /// <summary>
        /// Override theme change
        /// </summary>
        protected override void OnThemeChanged()
        {
            // Adds nothing beyond the base behaviour; each button already follows theme changes
            // through its own ThemeBinding.
            base.OnThemeChanged();
        }

        /// <summary>
        /// Create left buttons
        /// </summary>
        protected void CreateLButtons()
        {
            // Save
            PushButton pushButtonKey1 = new PushButton();
            pushButtonKey1.CommandBinding.BindDataContext((IMiniEditor m) => m.Commands.CodeSaveCommand);
            // Every item in this dashboard, buttons and separator alike, binds CompactBinding to
            // the same CompactDashboard option, so the items switch together with the height
            // chosen in OnDashboardOptionsChanged.
            pushButtonKey1.CompactBinding.BindDataContext((IMiniEditor m) => m.Options.GeneralOptionsAspect.CompactDashboard);
            pushButtonKey1.ThemeBinding.Bind(this, t => t.Theme);
            LeftTray.AddToTray(pushButtonKey1);

            // Add package
            PushButton pushButtonKey2 = new PushButton();
            pushButtonKey2.CommandBinding.BindDataContext((IMiniEditor m) => m.Commands.CodePackageAddCommand);
            pushButtonKey2.CompactBinding.BindDataContext((IMiniEditor m) => m.Options.GeneralOptionsAspect.CompactDashboard);
            pushButtonKey2.ThemeBinding.Bind(this, t => t.Theme);
            LeftTray.AddToTray(pushButtonKey2);

            // Separator
            var separator = LeftTray.AddSeparatorToTray();
            separator.CompactBinding.BindDataContext((IMiniEditor m) => m.Options.GeneralOptionsAspect.CompactDashboard);
            separator.ThemeBinding.Bind(this, t => t.Theme);

            // Debug Continue
            PushButton pushButtonDebugContinue = new PushButton();
            pushButtonDebugContinue.CommandBinding.BindDataContext((IMiniEditor m) => m.Commands.CodeRunDebugContinueCommand);
            pushButtonDebugContinue.CompactBinding.BindDataContext((IMiniEditor m) => m.Options.GeneralOptionsAspect.CompactDashboard);
            pushButtonDebugContinue.ThemeBinding.Bind(this, t => t.Theme);
            LeftTray.AddToTray(pushButtonDebugContinue);

            // Debug Step Over
            PushButton pushButtonDebugStepOver = new PushButton();
            pushButtonDebugStepOver.CommandBinding.BindDataContext((IMiniEditor m) => m.Commands.CodeDebugStepOverCommand);
            pushButtonDebugStepOver.CompactBinding.BindDataContext((IMiniEditor m) => m.Options.GeneralOptionsAspect.CompactDashboard);
            pushButtonDebugStepOver.ThemeBinding.Bind(this, t => t.Theme);
            LeftTray.AddToTray(pushButtonDebugStepOver);

            // Debug Step Into
            PushButton pushButtonDebugStepInto = new PushButton();
            pushButtonDebugStepInto.CommandBinding.BindDataContext((IMiniEditor m) => m.Commands.CodeDebugStepIntoCommand);
            pushButtonDebugStepInto.CompactBinding.BindDataContext((IMiniEditor m) => m.Options.GeneralOptionsAspect.CompactDashboard);
            pushButtonDebugStepInto.ThemeBinding.Bind(this, t => t.Theme);
            LeftTray.AddToTray(pushButtonDebugStepInto);

            // Debug Step Out
            PushButton pushButtonDebugStepOut = new PushButton();
            pushButtonDebugStepOut.CommandBinding.BindDataContext((IMiniEditor m) => m.Commands.CodeDebugStepOutCommand);
            pushButtonDebugStepOut.CompactBinding.BindDataContext((IMiniEditor m) => m.Options.GeneralOptionsAspect.CompactDashboard);
            pushButtonDebugStepOut.ThemeBinding.Bind(this, t => t.Theme);
            LeftTray.AddToTray(pushButtonDebugStepOut);

            // Debug Stop
            PushButton pushButtonDebugStop = new PushButton();
            pushButtonDebugStop.CommandBinding.BindDataContext((IMiniEditor m) => m.Commands.CodeDebugStopCommand);
            pushButtonDebugStop.CompactBinding.BindDataContext((IMiniEditor m) => m.Options.GeneralOptionsAspect.CompactDashboard);
            pushButtonDebugStop.ThemeBinding.Bind(this, t => t.Theme);
            LeftTray.AddToTray(pushButtonDebugStop);
        }

        /// <summary>
        /// Create right buttons
        /// </summary>
        protected void CreateRButtons()
        {
            // Toggle Browser
            ToggleButton pushButtonKey1 = new ToggleButton();
            pushButtonKey1.CommandBinding.BindDataContext((IMiniEditor m) => m.Commands.ToggleBrowserCommand);
            pushButtonKey1.CompactBinding.BindDataContext((IMiniEditor m) => m.Options.GeneralOptionsAspect.CompactDashboard);
            pushButtonKey1.ThemeBinding.Bind(this, t => t.Theme);
            RightTray.AddToTray(pushButtonKey1);

            // Toggle Console
            ToggleButton pushButtonKey2 = new ToggleButton();
            pushButtonKey2.CommandBinding.BindDataContext((IMiniEditor m) => m.Commands.ToggleConsoleCommand);
            pushButtonKey2.CompactBinding.BindDataContext((IMiniEditor m) => m.Options.GeneralOptionsAspect.CompactDashboard);
            pushButtonKey2.ThemeBinding.Bind(this, t => t.Theme);
            RightTray.AddToTray(pushButtonKey2);
        }

        /// <summary>
        /// Called upon change of dashboard options. Adjusts the size.
        /// </summary>
        protected void OnDashboardOptionsChanged()
        {
            // With no model there are no options to read, so the current height and visibility are
            // left as they are.
            var model = GetModel();
            if (model is null) return;

            bool show = model.Options.GeneralOptionsAspect.ShowDashboard;
            // The height starts from the compact or full ruler value. For example,
            // CompactDashboard true gives Ruler.DashboardHeightCompact, and false gives
            // Ruler.DashboardHeight.
            int height = model.Options.GeneralOptionsAspect.CompactDashboard ? Ruler.DashboardHeightCompact : Ruler.DashboardHeight;
            // On Mac the dashboard itself is never hidden: when ShowDashboard is false, the two
            // trays are hidden and the height drops to Ruler.DashboardHeightHidden instead of the
            // compact or full value.
            if (RhinoCode.TargetOS == TargetOS.Mac)
            {
                height = show ? height : Ruler.DashboardHeightHidden;
                LeftTray.Visible = show;
                RightTray.Visible = show;
            }
            else
            {
                // Elsewhere the whole control is hidden or shown, and the height keeps its compact
                // or full value even while hidden, so the control already has the right size when
                // it is shown again.
                Visible = show;
            }
            
            // Height is set on both paths. For example, on Windows with ShowDashboard false and
            // CompactDashboard true, the control ends up with Visible false and Height equal to
            // DashboardHeightCompact.
            Height = height;
        }
    }
}
