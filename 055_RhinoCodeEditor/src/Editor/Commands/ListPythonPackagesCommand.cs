/*
 * For each language matching the Python spec, collects the packages installed in each of its
 * environments. The report goes to the log and opens in a console titled with the localized
 * "Python Packages" header. The command is enabled only while at least one such language exists,
 * and this is rechecked when the current state or language readiness changes.
 */
using System.Linq;
using System.Text;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Environments;
using Rhino.UI;
using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.listInstalledPythonPackages", Keys.None, inEditor: true)]
    internal sealed class ListPythonPackagesCommand : WithInitCommand
    {
        static readonly string s_header
            = Localization.LocalizeString("Python Packages", 32);

        public override StateScope StateScope { get; protected set; }
            = StateScope.CurrentStateChange
            | StateScope.LanguagesReadyChanged;

        public ListPythonPackagesCommand()
        {
            Title = Localization.LocalizeString("List Python Packages", 220);
            Description = Localization.LocalizeString("List installed python packages", 221);
        }

        public override Task ExecuteWith(RCE rce)
        {
            StringBuilder builder = new();
            foreach (var python in
                RhinoCode.Languages.WherePasses(Rhino.Runtime.Code.Languages.LanguageSpec.Python))
            {
                builder.AppendLine($"========> Installed packages: \"{python.Id}\"");
                builder.AppendLine();
                // A language with no environment provider contributes only its heading and a blank
                // line.
                foreach (var environ in python.Environs?.QueryEnvirons() ?? Enumerable.Empty<IEnviron>())
                {
                    builder.AppendLine($"=> Environment: \"{environ.Id}\"");
                    foreach (var package in environ.QueryPackages())
                    {
                        // Each package gets one line in id==version form, and each environment
                        // ends with a blank line.
                        builder.AppendLine($"{package.Id}=={package.Version}");
                    }
                    builder.AppendLine();
                }
            }

            string text = builder.ToString();
            RhinoCode.Logger.Info(text);
            // The same text goes to both the log and the console. The work is synchronous, so a
            // completed task is returned.
            Console.Open(rce, s_header, text);
            return Task.CompletedTask;
        }

        public override void UpdateState(RCE rce)
        {
            base.UpdateState(rce);
            Enabled &= RhinoCode.Languages.WherePasses(Rhino.Runtime.Code.Languages.LanguageSpec.Python).Any();
        }
    }
}
