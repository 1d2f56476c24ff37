/*
 * Registers a script-runner command named 'MockCommand' that does nothing and reports success,
 * with an empty Guid as its id. Each new object replaces the static Instance.
 */
using Rhino;
using Rhino.Commands;

namespace RhinoCodePlatform.PriviZa.Projects.Plugin
{
    [CommandStyle(Style.ScriptRunner)]
    public sealed class ProjectCommand_00000000 : Command
    {
        public Guid CommandId { get; }

        public ProjectCommand_00000000()
        {
            CommandId = Guid.Empty;
            Instance = this;
        }

        public static ProjectCommand_00000000 Instance { get; private set; }

        public override string EnglishName => "MockCommand";

        protected override string CommandContextHelpUrl => "https://developer.priviza.com/guides/scripting/projects-create/#special-variables";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode) => Result.Success;
    }
}
