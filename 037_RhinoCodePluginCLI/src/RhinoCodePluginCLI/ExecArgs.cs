/*
 * Holds the global options for one command run and derives the log level from the debug and trace
 * flags.
 */
using Rhino.Runtime.Code.Logging;

namespace RhinoCodePluginCLI
{

  sealed class ExecArgs
  {
    public string RhinoId { get; }
    public bool Verbose { get; }
    public LogLevel Level
    { get; }
      = LogLevel.Info;

    public ExecArgs(
      string rhinoId,
      bool verbose,
      bool debug,
      bool trace)
    {
      RhinoId = rhinoId ?? string.Empty;
      Verbose = verbose && !debug && !trace;

      var standard = debug ? LogLevel.Debug : LogLevel.Info;

      // Trace wins over debug: with both set, the level is Trace and Verbose is false.
      Level = trace ? LogLevel.Trace : standard;
    }
  }
}
