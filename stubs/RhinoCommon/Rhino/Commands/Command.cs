// Stand-in for the host SDK: Rhino.Commands.Command, the base of every command. A command registers
// itself when constructed (as the host does while it loads a plug-in) and is run by the host example.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Rhino.PlugIns;

namespace Rhino.Commands
{
  public abstract class Command
  {
    static readonly List<Command> g_commands = new List<Command>();
    static readonly List<Command> g_stack = new List<Command>();
    PersistentSettings m_settings;

    protected Command()
    {
      PlugIn = PlugIn.LoadingPlugIn;
      g_commands.Add(this);
    }

    public abstract string EnglishName { get; }
    public virtual string LocalName => EnglishName;

    public virtual Guid Id
    {
      get
      {
        var attr = GetType().GetCustomAttribute<GuidAttribute>();
        return attr != null ? new Guid(attr.Value) : GetType().GUID;
      }
    }

    public PlugIn PlugIn { get; internal set; }

    public PersistentSettings Settings
    {
      get
      {
        if (m_settings == null)
          m_settings = PlugIn != null ? PlugIn.Settings.AddChild("Commands").AddChild(EnglishName) : new PersistentSettings();
        return m_settings;
      }
    }

    protected virtual string CommandContextHelpUrl => string.Empty;

    protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);

    /// <summary>Runs the command again from recorded inputs; the host calls it when those inputs change.</summary>
    protected virtual bool ReplayHistory(Input.ReplayHistoryData replayData) => false;

    internal bool Replay(Input.ReplayHistoryData replayData) => ReplayHistory(replayData);

    public static event EventHandler<CommandEventArgs> BeginCommand;
    public static event EventHandler<CommandEventArgs> EndCommand;
    public static event EventHandler<UndoRedoEventArgs> UndoRedo;

    public static bool InCommand() => g_stack.Count > 0;

    public static Guid[] GetCommandStack() => g_stack.Select(c => c.Id).ToArray();

    public static bool IsCommand(string name) => Find(name) != null;

    /// <summary>Hook for the host example: finds a registered command by English name (leading "_", "-" or "!" ignored).</summary>
    public static Command Find(string name)
    {
      name = (name ?? string.Empty).TrimStart('_', '-', '!', ' ');
      return g_commands.LastOrDefault(c => string.Equals(c.EnglishName, name, StringComparison.OrdinalIgnoreCase));
    }

    internal static void Unregister(PlugIn plugIn) => g_commands.RemoveAll(c => c.PlugIn == plugIn);

    /// <summary>Hook for the host example: runs the command the way the host does (BeginCommand, RunCommand, EndCommand).</summary>
    public Result Execute(RhinoDoc doc, RunMode mode)
    {
      g_stack.Add(this);
      Result rc = Result.Failure;
      try
      {
        BeginCommand?.Invoke(this, new CommandEventArgs(this, doc, Result.Nothing));
        rc = RunCommand(doc, mode);
      }
      finally
      {
        g_stack.Remove(this);
        // Objects picked at its prompts are unselected when the command ends; those selected before it stay selected.
        if (g_stack.Count == 0)
        {
          Input.Custom.GetObject.g_picked.ForEach(o => o.Select(false));
          Input.Custom.GetObject.g_picked.Clear();
        }
        EndCommand?.Invoke(this, new CommandEventArgs(this, doc, rc));
      }
      return rc;
    }
  }
}
