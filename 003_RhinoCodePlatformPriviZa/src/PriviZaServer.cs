/*
 * Adds Rhino-specific handling to the pipe server. Script requests start the scripting languages
 * before the base class runs them. Jobs sent to the "command" endpoint run their payload as a
 * Rhino command script, and every other job goes to the base class. Run contexts come from the
 * project server.
 */
using System;
using Rhino;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Remote.Requests;
using Rhino.Runtime.Code.Remote.Server;
using Rhino.Runtime.Code.Serialization;
using RhinoCodePlatform.PriviZa.Projects;

namespace RhinoCodePlatform.PriviZa;

/// <summary>
/// Provides a pipe server that can execute requests
/// from a controlling pipe client.
/// </summary>
public sealed class PriviZaServer : PipeServer
{
  public PriviZaServer(IPlatform platform)
    : base(platform, RhinoCode.Logger)
  { }

  protected override void ExecScriptRequest(ScriptExecRequest script)
  {
    // The languages are started before the base class executes the script, so the script's
    // language is available when it runs.
    Registrar.StartScriptingLanguages(LanguageSpec.Any, true);
    try
    {
      base.ExecScriptRequest(script);
    }
    catch (Exception x)
    {
      // The error is written to the Rhino command line and then rethrown, so the pipe server still
      // sees the failure.
      RhinoApp.WriteLine($"Script server execute error:\n{x}");
      throw;
    }
  }

  protected override void ExecJob(JobRequest job)
  {
    // The endpoint is matched exactly, and a null payload runs as an empty script.
    if (job.Endpoint == "command")
    {
      try
      {
        // Execute the payload as a script
        RhinoApp.RunScript(job.Payload ?? "", true);
      }
      catch (Exception x)
      {
        RhinoApp.WriteLine($"Script server execute error:\n{x}");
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
    // Every request's context is created by the shared project server instance, passing null.
    return PriviZaProjectServer.Instance.CreateContext(null);
  }
}
