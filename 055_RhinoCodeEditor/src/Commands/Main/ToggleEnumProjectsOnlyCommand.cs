/*
 * A toggle that limits a site file prompt to project files only, sharing the EnumerateProjectsKind
 * filter with the include-projects toggle. Switch maps true to Only and false to Include.
 * OnModelChanged, run by the property binding, turns Mode on only when the filter is Only.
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
    [CommandIdentity("editor.toggleEnumProjectsOnly", CommandExposure.Public)]
    public class ToggleEnumProjectsOnlyCommand : AspectToggleCommand<ISitePromptAspect>
    {
        public ToggleEnumProjectsOnlyCommand(ISitePromptAspect prompt) : base(prompt, false)
        {
            Title = Localization.LocalizeString("Show Projects Only", 1201);
            Description = Localization.LocalizeString("Toggle showing or hiding projects files only", 1202);
            Bind(OnModelChanged, prompt.FiltersAspect, "EnumerateProjectsKind");
            CanExecute = true;
        }

        public override Task Switch(bool mode, CancellationToken token)
        {
            try
            {
                // Turning this off returns to Include, not Exclude: for example, Only then off
                // gives Include, which the include-projects toggle then shows as on.
                m_model.FiltersAspect.EnumerateProjectsKind = mode ? EnumerateProjectKind.Only : EnumerateProjectKind.Include;
            }
            catch (Exception ex)
            {
                // Setter failures are logged and swallowed, so the completed task is returned in
                // every case.
                RhinoCode.Logger.Error($"Error toggling enumerating projects-only in file prompt | {ex}");
            }

            return Task.CompletedTask;
        }

        protected virtual void OnModelChanged()
        {
            // Exclude and Include both read as off here; only Only turns the toggle on.
            Mode = m_model.FiltersAspect.EnumerateProjectsKind == EnumerateProjectKind.Only;
        }
    }
}
