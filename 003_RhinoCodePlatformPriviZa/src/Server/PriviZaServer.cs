/*
 * Handles remote pipe requests inside Rhino: script requests start the scripting languages before
 * running, jobs for the "command" endpoint run their payload as a Rhino command script, and other
 * jobs go to the base server. Failures are printed to the Rhino command line and then rethrown.
 */
using System;
using Rhino;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Remote.Requests;
using Rhino.Runtime.Code.Remote.Server;
using RhinoCodePlatform.PriviZa.Projects;

namespace RhinoCodePlatform.PriviZa.Server
{
    public sealed class PriviZaServer : PipeServer
    {
        public PriviZaServer(IPlatform platform) : base(platform, RhinoCode.Logger)
        {
        }

        protected override void ExecScriptRequest(ScriptExecRequest script)
        {
            // The languages are started on every request, before the base class runs the script.
            Registrar.StartScriptingLanguages(LanguageSpec.Any, true);

            try
            {
                base.ExecScriptRequest(script);
            }
            catch (Exception e)
            {
                RhinoApp.WriteLine($"Script server execute error:\n{e}");
                // Rethrowing lets the base server still see the failure after it has been printed.
                throw;
            }
        }

        protected override void ExecJob(JobRequest job)
        {
            if (job.Endpoint == "command")
            {
                try
                {
                    // A null payload runs as an empty command script.
                    var script = job.Payload ?? string.Empty;
                    RhinoApp.RunScript(script, true);
                }
                catch (Exception e)
                {
                    RhinoApp.WriteLine($"Script server execute error:\n{e}");
                    throw;
                }
            }
            else
            {
                base.ExecJob(job);
            }
        }

        protected override RunContext CreateContext()
        {
            // Run contexts come from the shared project server instance, passing a null string.
            return PriviZaProjectServer.Instance.CreateContext((string)null);
        }
    }
}
