/*
 * Builds the main editor's toolbar: two left trays of command buttons, one without and one with a
 * Publish button, plus a right tray of two toggles. The constructor fills LeftTray first and a
 * second tray from CreateLeftTray after it, using the same CreateLButtons routine with a different
 * withPublish flag. A binding to Projects.HasLibrary then calls OnHasProjectChanged, which
 * switches the visible left tray by index. Every button gets its command from the IMainEditor data
 * context and its theme from this dashboard, so the class only assembles and wires controls and
 * holds no state of its own.
 */
using System;
using Eto.Forms;
using RhinoCodeEditor.UI;
using RhinoCodeEditor.Aspects;
using Rhino.Runtime.Code;

namespace RhinoCodeEditor.Components
{
    /// <summary>
    /// Dashboard used for Main application
    /// </summary>
    public class MainDashboard : EditorDashboard<IMainEditor>
    {
        /// <summary>
        /// Create new dashboard
        /// </summary>
        public MainDashboard()
        {
            // LeftTray is filled without Publish and the CreateLeftTray copy with it, so both
            // trays exist from construction on and switching between them later only changes which
            // one is shown.
            ControlBoardTray leftTrayNew = LeftTray;
            CreateLButtons(leftTrayNew, false);
            var leftTrayCopy = CreateLeftTray();
            CreateLButtons(leftTrayCopy, true);
            CreateRButtons();

            // With a null getter, Binding.Delegate only pushes values one way: each time
            // Projects.HasLibrary changes on the IMainEditor data context, the setter lambda
            // passes the new bool to OnHasProjectChanged, and nothing is written back.
            this.BindDataContext(
                Binding.Delegate<MainDashboard, bool>(null, (ms, p) => ms.OnHasProjectChanged(p)),
                Binding.Property((IMainEditor m) => m.Projects.HasLibrary));
        }

        /// <summary>
        /// Create left buttons
        /// </summary>
        protected void CreateLButtons(ControlBoardTray tray, bool withPublish)
        {
            // New
            PushButton pushButtonKey1 = new PushButton();
            // What each button does comes from a command on the data context's Commands object, so
            // its behaviour is decided there and not in this class.
            pushButtonKey1.CommandBinding.BindDataContext((IMainEditor m) => m.Commands.CodeNewCommand);
            // Every button follows the dashboard's own Theme through this binding, so a theme
            // change on the dashboard reaches each button without walking the trays.
            pushButtonKey1.ThemeBinding.Bind(this, t => t.Theme);
            tray.AddToTray(pushButtonKey1);
            // Open
            PushButton pushButtonKey2 = new PushButton();
            pushButtonKey2.CommandBinding.BindDataContext((IMainEditor m) => m.Commands.CodeOpenCommand);
            pushButtonKey2.ThemeBinding.Bind(this, t => t.Theme);
            tray.AddToTray(pushButtonKey2);
            // Save
            PushButton pushButtonKey3 = new PushButton();
            pushButtonKey3.CommandBinding.BindDataContext((IMainEditor m) => m.Commands.CodeSaveCommand);
            pushButtonKey3.ThemeBinding.Bind(this, t => t.Theme);
            tray.AddToTray(pushButtonKey3);
            // Save As
            PushButton pushButtonKey4 = new PushButton();
            pushButtonKey4.CommandBinding.BindDataContext((IMainEditor m) => m.Commands.CodeSaveAsCommand);
            pushButtonKey4.ThemeBinding.Bind(this, t => t.Theme);
            tray.AddToTray(pushButtonKey4);
            // Save All
            PushButton pushButtonKey5 = new PushButton();
            pushButtonKey5.CommandBinding.BindDataContext((IMainEditor m) => m.Commands.CodesSaveAllCommand);
            pushButtonKey5.ThemeBinding.Bind(this, t => t.Theme);
            tray.AddToTray(pushButtonKey5);
            // Add package
            PushButton pushButtonKey7 = new PushButton();
            pushButtonKey7.CommandBinding.BindDataContext((IMainEditor m) => m.Commands.CodePackageAddCommand);
            pushButtonKey7.ThemeBinding.Bind(this, t => t.Theme);
            tray.AddToTray(pushButtonKey7);

            // Only the tray built with withPublish true, the CreateLeftTray copy, gets Publish;
            // LeftTray never does.
            if (withPublish)
            {
                // Publish
                PushButton pushButtonKey8 = new PushButton();
                pushButtonKey8.CommandBinding.BindDataContext((IMainEditor m) => m.Commands.ProjectPublishCommand);
                pushButtonKey8.ThemeBinding.Bind(this, t => t.Theme);
                tray.AddToTray(pushButtonKey8);
            }

            // Separator
            var separator = tray.AddSeparatorToTray();
            // The separator's compact state follows GeneralOptionsAspect.CompactDashboard through
            // an IMiniEditor-typed binding; the push buttons in this method get no compact
            // binding.
            separator.CompactBinding.BindDataContext((IMiniEditor m) => m.Options.GeneralOptionsAspect.CompactDashboard);
            separator.ThemeBinding.Bind(this, t => t.Theme);

            // Debug Continue
            PushButton pushButtonKey9 = new PushButton();
            // The debug buttons come after the separator in both trays, so the two left trays
            // differ only in the Publish button.
            pushButtonKey9.CommandBinding.BindDataContext((IMainEditor m) => m.Commands.CodeRunDebugContinueCommand);
            pushButtonKey9.ThemeBinding.Bind(this, t => t.Theme);
            tray.AddToTray(pushButtonKey9);
            // Debug Step Over
            PushButton pushButtonKey11 = new PushButton();
            pushButtonKey11.CommandBinding.BindDataContext((IMainEditor m) => m.Commands.CodeDebugStepOverCommand);
            pushButtonKey11.ThemeBinding.Bind(this, t => t.Theme);
            tray.AddToTray(pushButtonKey11);
            // Debug Step Into
            PushButton pushButtonKey12 = new PushButton();
            pushButtonKey12.CommandBinding.BindDataContext((IMainEditor m) => m.Commands.CodeDebugStepIntoCommand);
            pushButtonKey12.ThemeBinding.Bind(this, t => t.Theme);
            tray.AddToTray(pushButtonKey12);
            // Debug Step Out
            PushButton pushButtonKey13 = new PushButton();
            pushButtonKey13.CommandBinding.BindDataContext((IMainEditor m) => m.Commands.CodeDebugStepOutCommand);
            pushButtonKey13.ThemeBinding.Bind(this, t => t.Theme);
            tray.AddToTray(pushButtonKey13);
            // Debug Stop
            PushButton pushButtonKey14 = new PushButton();
            pushButtonKey14.CommandBinding.BindDataContext((IMainEditor m) => m.Commands.CodeDebugStopCommand);
            pushButtonKey14.ThemeBinding.Bind(this, t => t.Theme);
            tray.AddToTray(pushButtonKey14);
        }

        /// <summary>
        /// Create right buttons
        /// </summary>
        protected void CreateRButtons()
        {
            // Toggle Browser
            ToggleButton pushButtonKey1 = new ToggleButton();
            // RightTray is built once and never swapped, so these two toggles stay in place
            // whichever left tray is active.
            pushButtonKey1.CommandBinding.BindDataContext((IMainEditor m) => m.Commands.ToggleBrowserCommand);
            pushButtonKey1.ThemeBinding.Bind(this, t => t.Theme);
            RightTray.AddToTray(pushButtonKey1);

            // Toggle Console
            ToggleButton pushButtonKey2 = new ToggleButton();
            pushButtonKey2.CommandBinding.BindDataContext((IMainEditor m) => m.Commands.ToggleConsoleCommand);
            pushButtonKey2.ThemeBinding.Bind(this, t => t.Theme);
            RightTray.AddToTray(pushButtonKey2);
        }

        /// <summary>
        /// Update accordingly
        /// </summary>
        protected void OnHasProjectChanged(bool hasProject)
        {
            // True maps to index 1 and false to 0, in the order the constructor built the trays:
            // LeftTray first, without Publish, then the CreateLeftTray copy, with Publish. So a
            // true HasLibrary shows the tray that has Publish.
            SetLeftTray(hasProject ? 1 : 0);
        }
    }
}
