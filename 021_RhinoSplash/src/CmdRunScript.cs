/*
 * Stores one Rhino command line and runs it through RhinoApp.RunScript when the scheduler executes
 * it.
 */
using Rhino;

namespace RhinoSplash
{
    internal class CmdRunScript : ISplashCommand
    {
        public CmdRunScript(string commandLine)
        {
            CommandLine = commandLine;
        }

        string CommandLine { get; set; }

        public void Execute()
        {
            RhinoApp.RunScript(CommandLine, true);
        }
    }
}
