/*
 * Group-prompt variant of the unknown-files toggle. It takes an ISitePromptGroupsAspect but passes
 * it to a base typed on ISitePromptAspect, so the same FiltersAspect.EnumerateUnknowns path is
 * used. Switch writes the toggle into that filter, and OnModelChanged, triggered by the property
 * binding, copies the filter back into Mode.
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
    public class ToggleEnumAnyOfGroupCommand : AspectToggleCommand<ISitePromptAspect>
    {
        /// <summary>
        /// Apart from the constructor parameter type, the localization ids and the log text, this
        /// class matches ToggleEnumAnyCommand line for line.
        /// </summary>
        public ToggleEnumAnyOfGroupCommand(ISitePromptGroupsAspect prompt) : base(prompt, false)
        {
            Title = Localization.LocalizeString("Include Others", 1366);
            Description = Localization.LocalizeString("Toggle showing or hiding unknown files", 1367);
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
                // Errors are logged with a new-prompt tag and swallowed, so the returned task
                // still completes successfully.
                RhinoCode.Logger.Error($"Error toggling enumerating hidden in new prompt | {ex}");
            }

            return Task.CompletedTask;
        }

        protected virtual void OnModelChanged()
        {
            Mode = m_model.FiltersAspect.EnumerateUnknowns;
        }
    }
}
