/*
 * Entry point of the rhinocode CLI. It installs an assembly resolver, scans global options until
 * the first argument naming a known command, sets up a console logger at the derived level, and
 * hands the remaining arguments to that command. Without a match it prints the version or the
 * general usage. Missing assemblies are looked up by short name in the executable's directory, its
 * parent, and Grasshopper plug-in folders beneath both.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Collections.Generic;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Logging;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage.Local;

using RhinoCodePlatform.Projects;
using RhinoCodePlatform.Projects.Surrogates;

using RhinoCodePluginCLI.Commands;

namespace RhinoCodePluginCLI
{
  sealed class Program
  {
    static readonly Assembly s_assembly = typeof(Program).Assembly;
    public static Version Version { get; } = s_assembly.GetName().Version;

    /// <summary>
    /// One shared instance per command; this order is the order of the usage list, and the first
    /// name match in TryParse wins.
    /// </summary>
    static readonly Command[] s_commands = new Command[]
    {
      new ListCommand(),
      new RunCommand(),
      new ScriptCommand(),
      new ProjectCommand(),
    };

    static void Main(string[] args)
    {
      //register resolver for any additional managed assemblies 
      AppDomain.CurrentDomain.AssemblyResolve += ManagedAssemblyResolver;

      if (TryParse(args, out var command, out var execArgs, out var commandArgs))
      {
        RhinoCode.Logger = new ConsoleLogger { Level = execArgs.Level };

        RhinoCode.Logger.Trace($"Arguments: {string.Join(";", args)}");

        TryExecuteCommand(command, execArgs, commandArgs);
      }

      // The exit code here is 0 whether or not a command was found; only the project build exits
      // with its own code.
      Environment.Exit(0);
    }

    /// <summary>
    /// Options before the command name are global, and everything after it belongs to the command.
    /// For "-r abc list --json", -r sets abc, "abc" is scanned again, matches no command and is
    /// skipped, then "list" matches and receives ["--json"].
    /// </summary>
    static bool TryParse(
      string[] args,
      out Command command,
      out ExecArgs execArgs,
      out string[] commandArgs)
    {
      command = null;
      execArgs = null;
      commandArgs = null;

      bool version = false;

      string argRhinoId = string.Empty;
      bool argVerbose = false;
      bool argDebug = false;
      bool argTrace = false;

      for (int i = 0; i < args.Length; i++)
      {
        string arg = args[i];

        switch (arg)
        {
          case "-V":
          case "--version":
            version = true;
            continue;

          case "-v":
          case "--verbose":
            argVerbose = true;
            continue;

          case "-r":
          case "--rhino":
          {
            int k = i + 1;
          
            if (k >= args.Length)
              continue;
            
            argRhinoId = args[k];
            continue;
          }

          default:
            break;
        }

        // Unknown dashed options are skipped, as are words that match no command name.
        if (arg.Length > 0 && arg[0] == '-')
          continue;

        foreach (var cmd in s_commands)
        {
          if (arg == cmd.Name)
          {
            command = cmd;
            execArgs = new ExecArgs(argRhinoId, argVerbose, argDebug, argTrace);
            commandArgs = args.Skip(i + 1).ToArray();
            return true;
          }
        }
      }

      // The version is printed only when no command was found, so "-V list" runs list.
      if (version)
        PrintVersion();
      else
        PrintUsage();

      return false;
    }

    static void TryExecuteCommand(
      Command command,
      ExecArgs execArgs,
      string[] args)
    {
      if (command == null)
        return;

      // --help anywhere in the command's arguments shows that command's usage instead of running
      // it.
      if (args.Contains("--help"))
      {
        command.PrintUsage();
        return;
      }

      RhinoCode.Logger.Trace("Executing command: " + command.Name);
      command.Execute(execArgs, args);
    }


    static void PrintVersion()
    {
      // Prints major.minor.build of this assembly's version, leaving out the revision.
      Console.WriteLine($"{Version.Major}.{Version.Minor}.{Version.Build}");
    }

    static void PrintUsage()
    {
      var builder = new StringBuilder();
      builder.Append(@"Usage:  rhinocode [<OPTIONS>] <COMMAND> <ARGUMENTS>

RhinoCode command line interface
");
      builder.AppendLine();
      builder.AppendLine("Commands:");

      foreach (var command in s_commands)
      {
        string name = command.Name;

        // The 9 escape characters count toward the 32-character padding, so outside Windows the
        // visible gap before the description is 9 characters narrower.
        if (RhinoCode.TargetOS != TargetOS.Windows)
          name = $"\x1b[;1m{command.Name}\x1b[0m";

        builder.AppendLine($"  {name,-32}{command.Description}");
      }

      builder.Append(@"
Options:
  -V, --version                   Print version of this utility
  -v, --verbose                   Enable verbose reporting
  -r, --rhino <RHINO-ID>          Use this instance of PriviZa (get id from list command)
");

      builder.AppendLine();
      builder.Append(@"Run 'rhinocode COMMAND --help' for more information on a command");
      Console.WriteLine(builder.ToString());
    }

    /// <summary>
    /// Matches only the short name, so any version of the requested assembly is accepted; the first
    /// file found in search order is loaded, and returning null lets the runtime report the load
    /// failure.
    /// </summary>
    static Assembly ManagedAssemblyResolver(object sender, System.ResolveEventArgs args)
    {
      //grab the short name of requested assembly
      string name = new AssemblyName(args.Name).Name;
      foreach (string path in GetSearchPaths())
      {
        if (TryLoadAssembly(path, name, out var assembly))
          return assembly;
      }

      return null;
    }

    static IEnumerable<string> GetSearchPaths()
    {
      //Grab the standard paths and loop them...
      string path = Path.GetDirectoryName(s_assembly.Location);
      string systemPath = Path.GetDirectoryName(path);
      yield return path;
      yield return systemPath;
      // These subfolder names use backslashes, which act as path separators on Windows only.
      yield return Path.Combine(path, "Plug-ins\\Grasshopper");
      yield return Path.Combine(systemPath, "Plug-ins\\Grasshopper");
      yield return Path.Combine(path, "Plug-ins\\Grasshopper\\Components");
      yield return Path.Combine(systemPath, "Plug-ins\\Grasshopper\\Components");
    }

    private static bool TryLoadAssembly(string path, string name, out Assembly assembly)
    {
      assembly = null;
      var asmPath = Path.Combine(path, name + ".dll");
      if (File.Exists(asmPath))
      {
        //load the assembly into the current appdomain.
        assembly = Assembly.LoadFrom(asmPath);
        return true;
      }

      return false;
    }
  }
}
