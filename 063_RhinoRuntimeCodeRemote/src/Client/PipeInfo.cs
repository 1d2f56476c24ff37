/*
 * Names and locates the named pipes that servers listen on and clients connect to. A pipe name is
 * a fixed prefix, an underscore and a process id. On Windows the pipe sits in the pipe namespace;
 * elsewhere it appears as a CoreFxPipe_-prefixed file in the temp directory. The parameterless
 * constructor describes the current process's pipe, while the path constructor parses the id back
 * out of a discovered path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace Rhino.Runtime.Code.Remote.Client
{
  public class PipeInfo
  {
    private static string s_namePrefix { get; } = "rhinocode_remotepipe";
    /// <summary>
    /// Captures the digits after the prefix and underscore; for example, a path ending in
    /// rhinocode_remotepipe_4120 gives pid 4120.
    /// </summary>
    private static Regex s_pipeNameParser { get; } = new Regex($"{s_namePrefix}_(?<pid>\\d+)");

    /// <summary>
    /// The wildcard can match entries without digits after the prefix, so the regex filters them
    /// out before the path constructor could throw on them.
    /// </summary>
    public static IEnumerable<PipeInfo> GetPipes()
    {
      var filter = RhinoCode.TargetOS != TargetOS.Windows ? $"CoreFxPipe_{s_namePrefix}*" : $"{s_namePrefix}*";
      var dir = GetPipesDirectory();
      var files = Directory.GetFiles(dir, filter);
      var pipes = new List<PipeInfo>();
      foreach (var path in files)
      {
        if (s_pipeNameParser.IsMatch(path))
          pipes.Add(new PipeInfo(path));
      }

      return pipes;
    }

    public string Name { get; }
    public int ProcessId { get; }
    public string Location { get; }

    public PipeInfo()
    {
      ProcessId = Process.GetCurrentProcess().Id;
      this.Name = $"{s_namePrefix}_{this.ProcessId}";
      this.Location = GetPipePath(this.Name);
    }

    public PipeInfo(string pipePath)
    {
      var match = s_pipeNameParser.Match(pipePath);
      if(match.Success)
      {
        // If the digits overflow an int, TryParse fails and ProcessId stays 0, so Name ends in _0
        // while Location keeps the real path.
        if(int.TryParse(match.Groups["pid"].Value, out var pid))
          this.ProcessId = pid;
        // Name is rebuilt from the parsed id in the same form the parameterless constructor uses,
        // with no directory or CoreFxPipe_ part.
        this.Name = $"{s_namePrefix}_{this.ProcessId}";
        this.Location = pipePath;

        return;
      }

      throw new Exception($"Incompatible pipe at \"{pipePath}\"");
    }

    private static string GetPipePath(string pipeName)
    {
      var name = RhinoCode.TargetOS != TargetOS.Windows ? $"CoreFxPipe_{pipeName}" : pipeName;
      return Path.Combine(GetPipesDirectory(), name);
    }

    private static string GetPipesDirectory()
    {
      if (RhinoCode.TargetOS == TargetOS.Windows)
        return @"\\.\pipe\";

      return Path.GetTempPath();
    }
  }
}
