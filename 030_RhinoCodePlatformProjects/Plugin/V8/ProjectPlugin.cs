using System;
using System.Collections;
using System.Collections.Generic;
using System.Resources;
using Rhino;
using Rhino.Commands;
using Rhino.PlugIns;

namespace RhinoCodePlatform.PriviZa.Projects.Plugin
{
  /// <summary>
  /// The plug-in of script project [[PROJECT-UUID]]. The project, with the scripts of its commands, is
  /// embedded in Plugin.Data.resources (PROJECT-DATA); the scripting platform's project server reads it
  /// and runs the commands. The commands run through the static members, so they also run when only
  /// the commands are bound (as a proxy plug-in binds them) and this plug-in is not constructed.
  /// </summary>
  public sealed class ProjectPlugin : PlugIn
  {
    static readonly Guid s_projectId = new Guid("[[PROJECT-UUID]]");

    static object s_project;

    /// <summary>
    /// Runs the command's script through the project server; the result is the script's command
    /// result, Failure when the server cannot run it.
    /// </summary>
    public static Result RunCommand(Command command, Guid commandId, RhinoDoc doc, RunMode mode)
    {
      if (s_project == null && !TryReadProject(out s_project))
      {
        RhinoApp.WriteLine("Command \"" + command.EnglishName + "\" can not run: no script project server reads project [[PROJECT-UUID]]");
        return Result.Failure;
      }

      var inputs = new Dictionary<string, object>
      {
        { "command", command },
        { "project", s_project },
        { "projectId", commandId },
        { "doc", doc },
        { "runMode", mode },
      };
      if (!ProjectInterop.TryInvoke("plugins/v1/run", inputs, out var output))
      {
        RhinoApp.WriteLine("Command \"" + command.EnglishName + "\" can not run: the script project server did not run it");
        return Result.Failure;
      }

      return output("[[COMMAND-RESULT-PARAM]]") is Result result ? result : Result.Failure;
    }

    static bool TryReadProject(out object project)
    {
      project = null;
      string data = null;
      using (var stream = typeof(ProjectPlugin).Assembly.GetManifestResourceStream("Plugin.Data.resources"))
      {
        if (stream == null)
          return false;
        using (var reader = new ResourceReader(stream))
        {
          foreach (DictionaryEntry entry in reader)
          {
            if ((string)entry.Key == "PROJECT-DATA")
              data = entry.Value as string;
          }
        }
      }

      var inputs = new Dictionary<string, object>
      {
        { "projectAssembly", typeof(ProjectPlugin).Assembly },
        { "projectId", s_projectId },
        { "projectData", data },
      };
      if (data == null || !ProjectInterop.TryInvoke("plugins/v1/deserialize", inputs, out var output))
        return false;
      project = output("project");
      return project != null;
    }
  }
}
