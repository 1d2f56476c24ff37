/*
 * Handles a paused script under the debugger by asking the user, on the Rhino command line, what
 * to do next, and returns that choice as a DebugAction. Pause runs on the UI thread and blocks
 * inside a GetOption loop until an option is picked. Proceed offers a second route: it stores an
 * action in _proceedWith and runs the "Proceed" command, which selects the hidden Proceed option
 * of an open prompt. Stored actions are taken once through TryProceedWith, either at the start of
 * Pause or when that option is picked.
 */
using Eto.Forms;

using Rhino;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.UI;

using System;
using System.Runtime.CompilerServices;

namespace RhinoCodePlatform.PriviZa
{
    /// <summary>
    /// Pausing only happens on the UI thread, and the choice comes from a command-line option
    /// prompt rather than a dialog.
    /// </summary>
    sealed class PriviZaDebugControls : DebugControls
    {
        /// <summary>
        /// A pending action from Proceed that no prompt has taken yet; null means none is waiting.
        /// </summary>
        DebugAction? _proceedWith;

        /// <summary>
        /// The action must be stored before the command runs, because the prompt's Proceed branch
        /// reads it as soon as that option is selected.
        /// </summary>
        public override void Proceed(DebugAction action)
        {
            _proceedWith = action;
            RhinoApp.RunScript("Proceed", echo: false);
        }

        /// <summary>
        /// Pausing is reported only for the UI thread.
        /// </summary>
        protected override bool IsPausingThread()
        {
            return Application.Instance.IsUIThread;
        }

        // OPTIMIZATION
        // for intellisense we use a command to prompt for next steps.
        // Since we may/maynot be within an active command (we need to check and wait for end in called script command),
        // we need to withstand tail-call-optimization in that check and avoid it. Otherwise, we may not see the promt.
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        protected override DebugAction Pause()
        {
            // If Proceed was called before this pause, its action is used straight away and no
            // prompt is shown.
            if (TryProceedWith(out var action))
                return action;

            _proceedWith = null;
            // Invoke runs the prompt on the UI thread and waits for the chosen action.
            return Application.Instance.Invoke(() => AskForOptionsOnRhinoPrompt());
        }

        /// <summary>
        /// Shows the option prompt and keeps asking until an option that maps to an action is
        /// chosen, then returns that action.
        /// </summary>
        DebugAction AskForOptionsOnRhinoPrompt()
        {
            // Lets pending work on the Rhino message loop run before the prompt opens.
            RhinoApp.Wait();

            using (var gp = new GetOption())
            {
                // Other commands cannot run transparently while the script is paused.
                gp.EnableTransparentCommands(false);
                gp.SetCommandPrompt(Localization.LocalizeString("Select Action", 543));
                // The "Proceed" command sent by Proceed selects this option; it is added as
                // hidden, so users do not see it among the choices.
                var proceedIndx = gp.AddOption("Proceed", "P", true);
                var continueIndx = gp.AddOption(Localization.LocalizeString("Continue", 544));
                var stepIntoIndx = gp.AddOption(Localization.LocalizeString("StepIn", 546));
                var stepOverIndx = gp.AddOption(Localization.LocalizeString("StepOver", 545));
                var stepOutIndx = gp.AddOption(Localization.LocalizeString("StepOut", 547));
                var runToEndIndx = gp.AddOption(Localization.LocalizeCommandOptionName("RunToEnd", 12));
                var stopIndx = gp.AddOption(Localization.LocalizeString("Stop", 548));


                while (true)
                {
                    var result = gp.Get();
                    // Any result other than an option, including cancel, shows the prompt again,
                    // so the pause cannot be left without choosing an action.
                    if (result != GetResult.Option)
                        continue;

                    var index = gp.Option().Index;
                    if (proceedIndx == index)
                    {
                        // If Proceed stored no action, the prompt is shown again.
                        if (TryProceedWith(out var act))
                            return act;

                        continue;
                    }

                    if (continueIndx == index)
                        return DebugAction.Continue;

                    if (stepIntoIndx == index)
                        return DebugAction.StepInto;

                    if (stepOverIndx == index)
                        return DebugAction.StepOver;

                    if (stepOutIndx == index)
                        return DebugAction.StepOut;

                    if (runToEndIndx == index)
                        return DebugAction.RunToEnd;

                    if (stopIndx == index)
                        return DebugAction.Stop;
                }
            }
        }

        /// <summary>
        /// Returns a stored action once and clears it, so a second call returns false; on false,
        /// action is set to Continue only to fill the out parameter.
        /// </summary>
        bool TryProceedWith(out DebugAction action)
        {
            action = DebugAction.Continue;
            if (_proceedWith is not null)
            {
                action = _proceedWith.Value;
                _proceedWith = null;
                return true;
            }
            return false;
        }
    }
}
