/*
 * Reveals the project file in the operating system's file browser through the shared reveal
 * command, naming that browser by platform. RhinoCode.TargetOS is checked once in the constructor,
 * so a Mac target shows Finder text and any other target shows File Explorer text. The overrides
 * give the error text for a missing storage site and for other failures.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Commands.Main;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Storage;
using RhinoCodeEditor.UI;
using Rhino.UI;

namespace RhinoCodeEditor.Commands.Main
{
    [CommandIdentity("editor.projectReveal", CommandExposure.Public)]
    public class ProjectRevealCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.ProjectRevealCommand<
        TEditor,
        Window>, IWindowCommand where TEditor : IMainEditor
    {
        public ProjectRevealCommand()
        {
            // The title and the description share this one check, so they always name the same
            // browser.
            var isMac = RhinoCode.TargetOS == TargetOS.Mac;
            Title = isMac ?
                Localization.LocalizeString("Reveal Project in Finder", 1189)
                : Localization.LocalizeString("Reveal Project in File Explorer", 1190);

            Description = isMac ?
                Localization.LocalizeString("Reveal project file in finder", 1191)
                : Localization.LocalizeString("Reveal project in file explorer", 1192);
        }

        protected override string GetMissingStorageSiteErrorMessage()
        {
            return Localization.LocalizeString("Storage Site Missing", 1193);
        }

        protected override string GetErrorMessage()
        {
            return Localization.LocalizeString("Error Revealing Project Path", 1194);
        }
    }
}
