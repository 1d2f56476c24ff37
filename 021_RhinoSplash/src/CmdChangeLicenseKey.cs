/*
 * Splash command that prompts for a Rhino license over the main window.
 */
using Rhino;

namespace RhinoSplash
{

    internal class CmdChangeLicenseKey : ISplashCommand
    {
        public void Execute()
        {
            RhinoApp.AskUserForRhinoLicense(true, RhinoApp.MainWindowHandle());
        }
    }
}
