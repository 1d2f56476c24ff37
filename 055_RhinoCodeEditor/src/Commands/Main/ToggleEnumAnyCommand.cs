/*
 * A toggle that shows or hides unknown files in a site file prompt by flipping the prompt's
 * EnumerateUnknowns filter. The mode flows both ways: Switch writes the toggle state into the
 * filter, and a binding on that filter property calls OnModelChanged to copy the current value
 * back into Mode.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.UI;
using Rhino.UI;
using Rhino.Runtime.Code.Editor;

namespace RhinoCodeEditor.Commands.Main
{
    [CommandIdentity("editor.toggleEnumAny", CommandExposure.Public)]
    public class ToggleEnumAnyCommand : AspectToggleCommand<ISitePromptAspect>
    {
        public ToggleEnumAnyCommand(ISitePromptAspect prompt) : base(prompt, false)
        {
            Title = Localization.LocalizeString("Include Others", 1364);
            Description = Localization.LocalizeString("Toggle showing or hiding unknown files", 1365);
            // The binding keeps Mode in step when EnumerateUnknowns changes anywhere, not only
            // through this command's Switch.
            Bind(OnModelChanged, prompt.FiltersAspect, "EnumerateUnknowns");
            CanExecute = true;
        }

        public override Task Switch(bool mode, CancellationToken token)
        {
            try
            {
                m_model.FiltersAspect.EnumerateUnknowns = mode;
            }
            catch (Exception ex)
            {
                // A failing setter is only logged; the method still returns a completed task, so a
                // failed switch does not fault the caller.
                RhinoCode.Logger.Error($"Error toggling enumerating unknowns in file prompt | {ex}");
            }

            return Task.CompletedTask;
        }

        protected virtual void OnModelChanged()
        {
            Mode = m_model.FiltersAspect.EnumerateUnknowns;
        }
    }
}
