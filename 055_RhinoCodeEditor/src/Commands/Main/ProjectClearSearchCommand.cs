/*
 * Clears the Project panel's search box by giving the shared clear-search command the editor's
 * Projects aspect and its filters. GetLibraryAspect maps the editor to its Projects aspect, and
 * GetFilters maps that aspect to its FiltersAspect. Together they give the base class a path from
 * the editor to the filter state it resets.
 */
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;
using Rhino.Runtime.Code.Editor.Aspects;
using RhinoCodeEditor.Commands.Main;
using Rhino.UI;

namespace RhinoCodeEditor.Commands.Main
{
    /// <summary>
    /// This can only be exposed in menus---not on command bar.
    /// </summary>
    [CommandIdentity("editor.projectClearSearch", CommandExposure.Public)]
    public class ProjectClearSearchCommand<TEditor> : 
        LibraryClearSearchCommand<TEditor, IMainProjects>
        where TEditor : IMainEditor
    {
        public ProjectClearSearchCommand()
        {
            Title = Localization.LocalizeString("Clear Search (Project)", 1218);
            Description = Localization.LocalizeString("Clear search box and show all scripts in Project panel", 1219);
        }

        protected override IMainProjects GetLibraryAspect(TEditor editor)
        {
            return editor.Projects;
        }

        protected override ILibraryFiltersAspect GetFilters(IMainProjects aspect)
        {
            return aspect.FiltersAspect;
        }

        protected override string GetErrorMessage()
        {
            return Localization.LocalizeString("Error Clearing Search", 1220);
        }
    }
}
