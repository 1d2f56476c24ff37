/*
 * A toggle that includes or excludes projects in a site file prompt through the three-state
 * EnumerateProjectsKind filter. Switch maps true to Include and false to Exclude. A binding on
 * that filter property calls OnModelChanged, so Mode follows changes made by any writer.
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
    [CommandIdentity("editor.toggleEnumProjects", CommandExposure.Public)]
    public class ToggleEnumProjectsCommand : AspectToggleCommand<ISitePromptAspect>
    {
        public ToggleEnumProjectsCommand(ISitePromptAspect prompt) : base(prompt, false)
        {
            Title = Localization.LocalizeString("Include Projects", 1362);
            Description = Localization.LocalizeString("Toggle showing or hiding projects", 1363);
            Bind(OnModelChanged, prompt.FiltersAspect, "EnumerateProjectsKind");
            CanExecute = true;
        }

        public override Task Switch(bool mode, CancellationToken token)
        {
            try
            {
                // Only two of the three kinds are written here; Only is set by the projects-only
                // toggle.
                m_model.FiltersAspect.EnumerateProjectsKind = mode ? EnumerateProjectKind.Include : EnumerateProjectKind.Exclude;
            }
            catch (Exception ex)
            {
                RhinoCode.Logger.Error($"Error toggling enumerating projects in file prompt | {ex}");
            }

            return Task.CompletedTask;
        }

        protected virtual void OnModelChanged()
        {
            // Mode is true only for Include, so when the filter is Only this toggle reads as off;
            // switching it then writes Include or Exclude and leaves Only.
            Mode = m_model.FiltersAspect.EnumerateProjectsKind == EnumerateProjectKind.Include;
        }
    }
}
