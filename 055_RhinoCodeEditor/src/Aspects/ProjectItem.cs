/*
 * Specialises the projects aspect item for the main projects view model with one extra step at
 * construction. After the base constructor has run, if the project identity carries a valid
 * publisher, that publisher is registered with RCE.Publishers.
 */
using Rhino;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Git;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Testing;
using Rhino.UI.Controls;
using Rhino.UI.Controls.Models;
using RhinoCodeEditor.Editor;

namespace RhinoCodeEditor.Aspects
{
    public sealed class ProjectItem : ProjectsAspect<ProjectItem, IProjectItem>.ProjectItem
    {
        #region Construction

        public ProjectItem(MainProjectsVM model, IProject project, bool readOnly) : base(model, project, readOnly)
        {
            // Register publisher before everything else when first loaded
            if (project.Identity.Publisher.IsValid)
                RCE.Publishers.Register(project.Identity.Publisher);
        }

        #endregion
    }
}
