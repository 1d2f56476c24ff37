/*
 * Builds a plain-text report of the reference assembly paths that each scripting platform provides
 * for the preferred target framework. It then logs the report and shows it in a console window
 * over the parent. The platforms are queried again on every run.
 */
using System.Text;
using Eto.Forms;
using RhinoCodeEditor.Aspects;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Commands;
using System.Threading.Tasks;
using System.Threading;
using Rhino.UI;

namespace RhinoCodeEditor.Commands.Main;

[CommandIdentity("editor.listPlatformAssemblies", CommandExposure.Public)]
public class ListPlatformAssembliesCommand<TEditor> : EditorCommand<TEditor, Window>, IWindowCommand where TEditor : IMainEditor
{
    /// <summary>
    /// Console window title, localized once in the constructor.
    /// </summary>
    protected string m_header;

    public ListPlatformAssembliesCommand()
    {
        m_header = Localization.LocalizeString("Platform Assemblies", 962);
        Title = Localization.LocalizeString("List Platform Assemblies", 963);
        Description = Localization.LocalizeString("List assemblies provided by each scripting platform", 964);
        // Always enabled, since listing needs no editor state.
        CanExecute = true;
    }

    public override Task Execute(Window parent, CancellationToken token)
    {
        var sb = new StringBuilder();
        // The framework is resolved once before the loop, so every platform section lists
        // references for the same target.
        var targetFw = RhinoCode.GetPreferredTargetFramework();
        foreach (var platform in RhinoCode.Platforms)
        {
            // A blank line precedes each section header; with no platforms the message ends up an
            // empty string.
            sb.AppendLine();
            sb.AppendLine($"> Platform reference assemblies ({platform.Id})");
            foreach (var reference in platform.GetReferences(targetFw))
                sb.AppendLine(reference.Path);
        }

        var msg = sb.ToString();
        RhinoCode.Logger.Info(msg);
        Console.Open(parent, m_header, msg);
        return Task.CompletedTask;
    }

    protected override string GetErrorMessage() => Localization.LocalizeString("Error Listing Generated Assemblies", 965);
}
