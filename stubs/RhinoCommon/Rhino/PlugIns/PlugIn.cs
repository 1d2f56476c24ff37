// Stand-in for the host SDK: Rhino.PlugIns.PlugIn, the base of every plug-in. The host example
// loads a plug-in assembly through HostLoad, which constructs the plug-in and its commands and
// calls OnLoad, as the host does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Rhino.Commands;
using Rhino.FileIO;
using Rhino.UI;

namespace Rhino.PlugIns
{
  public abstract class PlugIn
  {
    static readonly List<PlugIn> g_loaded = new List<PlugIn>();
    internal static PlugIn LoadingPlugIn { get; private set; }
    readonly List<Command> m_commands = new List<Command>();

    protected PlugIn() { }

    public Assembly Assembly => GetType().Assembly;
    public string Name => Assembly.GetName().Name;
    public string Version => Assembly.GetName().Version?.ToString() ?? string.Empty;

    public Guid Id
    {
      get
      {
        var attr = Assembly.GetCustomAttribute<GuidAttribute>();
        if (attr != null)
          return new Guid(attr.Value);
        // No assembly Guid: a stable id from the assembly name.
        using (var md5 = MD5.Create())
          return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(Name)));
      }
    }

    public PersistentSettings Settings => PersistentSettings.FromPlugInId(Id);
    /// <summary>The plug-in's settings folder: "settings" in its folder under the user's data folder.</summary>
    public string SettingsDirectory => System.IO.Path.Combine(RhinoApp.GetDataDirectory(true, false), "Plug-ins", Name, "settings");
    public PersistentSettings WindowPositionSettings => Settings.AddChild("WindowPositions");
    public void SaveSettings() { }

    public virtual PlugInLoadTime LoadTime => PlugInLoadTime.WhenNeeded;

    protected virtual LoadReturnCode OnLoad(ref string errorMessage) => LoadReturnCode.Success;
    protected virtual void OnShutdown() { }
    public virtual object GetPlugInObject() => null;
    protected virtual void OptionsDialogPages(List<OptionsDialogPage> pages) { }
    protected virtual void ObjectPropertiesPages(ObjectPropertiesPageCollection collection) { }

    protected virtual bool ShouldCallWriteDocument(FileWriteOptions options) => false;
    protected virtual void WriteDocument(RhinoDoc doc, BinaryArchiveWriter archive, FileWriteOptions options) { }
    protected virtual void ReadDocument(RhinoDoc doc, BinaryArchiveReader archive, FileReadOptions options) { }

    public Command[] GetCommands() => m_commands.ToArray();

    /// <summary>Adds a command made after loading (it is already in the host's list) to this plug-in's commands.</summary>
    protected bool RegisterCommand(Command command)
    {
      if (command == null || m_commands.Contains(command))
        return false;
      command.PlugIn = this;
      m_commands.Add(command);
      return true;
    }

    public static PlugIn Find(Guid plugInId) => g_loaded.FirstOrDefault(p => p.Id == plugInId);
    public static PlugIn Find(Assembly pluginAssembly) => g_loaded.FirstOrDefault(p => p.Assembly == pluginAssembly);

    // The installed plug-ins are the ones the host example has loaded.
    public static Dictionary<Guid, string> GetInstalledPlugIns() => g_loaded.ToDictionary(p => p.Id, p => p.Name);
    public static string[] GetInstalledPlugInNames() => g_loaded.Select(p => p.Name).ToArray();
    public static string PathFromId(Guid pluginId) => Find(pluginId)?.Assembly.Location;
    public static string PathFromName(string pluginName) => g_loaded.FirstOrDefault(p => p.Name == pluginName)?.Assembly.Location;
    public static bool LoadPlugIn(Guid pluginId) => Find(pluginId) != null;

    public static bool PlugInExists(Guid id, out bool loaded, out bool loadProtected)
    {
      loaded = Find(id) != null;
      loadProtected = false;
      return loaded;
    }

    public static PlugInInfo GetPlugInInfo(Guid pluginId)
    {
      var plugin = Find(pluginId);
      if (plugin == null)
        return null;
      var info = new PlugInInfo { FileName = plugin.Assembly.Location, PlugInType = PlugInType.Utility };
      FileTypeList types = null;
      if (plugin is FileImportPlugIn import)
      {
        info.PlugInType = PlugInType.FileImport;
        types = import.HostFileTypes(new FileReadOptions());
      }
      else if (plugin is FileExportPlugIn export)
      {
        info.PlugInType = PlugInType.FileExport;
        types = export.HostFileTypes(new FileWriteOptions());
      }
      if (types != null)
      {
        info.FileTypeDescriptions = types.Descriptions;
        info.FileTypeExtensions = types.AllExtensions;
      }
      return info;
    }

    /// <summary>Loads the plug-in assembly at the path, as HostLoad does.</summary>
    public static LoadPlugInResult LoadPlugIn(string path, out Guid plugInId)
    {
      plugInId = Guid.Empty;
      var assembly = Assembly.LoadFrom(path);
      var loaded = Find(assembly);
      if (loaded != null)
      {
        plugInId = loaded.Id;
        return LoadPlugInResult.SuccessAlreadyLoaded;
      }
      if (HostLoad(assembly, out var plugin, out _) != LoadReturnCode.Success)
        return LoadPlugInResult.ErrorUnknown;
      plugInId = plugin.Id;
      return LoadPlugInResult.Success;
    }

    /// <summary>
    /// Hook for the host example: constructs the one PlugIn subclass of the assembly and its
    /// commands, then calls OnLoad; a plug-in that fails to load keeps no commands.
    /// </summary>
    public static LoadReturnCode HostLoad(Assembly assembly, out PlugIn plugIn, out string errorMessage)
    {
      errorMessage = string.Empty;
      plugIn = null;
      var types = assembly.GetTypes().Where(t => !t.IsAbstract && t.IsClass).ToArray();
      var plugin_type = types.SingleOrDefault(t => typeof(PlugIn).IsAssignableFrom(t));
      if (plugin_type == null)
      {
        errorMessage = "The assembly holds no plug-in class.";
        return LoadReturnCode.ErrorShowDialog;
      }
      plugIn = (PlugIn)Activator.CreateInstance(plugin_type);
      LoadingPlugIn = plugIn;
      try
      {
        foreach (var t in types.Where(t => typeof(Command).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null))
          plugIn.m_commands.Add((Command)Activator.CreateInstance(t));
      }
      finally
      {
        LoadingPlugIn = null;
      }
      LoadReturnCode rc;
      try
      {
        rc = plugIn.OnLoad(ref errorMessage);
      }
      catch
      {
        // A plug-in whose OnLoad throws is not loaded: it keeps no commands.
        Command.Unregister(plugIn);
        throw;
      }
      if (rc == LoadReturnCode.Success)
        g_loaded.Add(plugIn);
      else
        Command.Unregister(plugIn);
      return rc;
    }

    const uint PlugInDataChunk = 0x20000001;

    /// <summary>
    /// Hook for the host example: writes the document data of every loaded plug-in that asks for it
    /// (ShouldCallWriteDocument, then WriteDocument), each in a chunk tagged with the plug-in's id.
    /// </summary>
    public static void HostWriteDocuments(RhinoDoc doc, BinaryArchiveWriter archive, FileWriteOptions options)
    {
      foreach (var p in g_loaded.Where(p => p.ShouldCallWriteDocument(options)))
      {
        archive.BeginWrite3dmChunk(PlugInDataChunk, 1, 0);
        archive.WriteGuid(p.Id);
        p.WriteDocument(doc, archive, options);
        archive.EndWrite3dmChunk();
      }
    }

    /// <summary>Hook for the host example: gives each chunk written by HostWriteDocuments to its plug-in's ReadDocument.</summary>
    public static void HostReadDocuments(RhinoDoc doc, BinaryArchiveReader archive, FileReadOptions options)
    {
      while (archive.BeginRead3dmChunk(PlugInDataChunk, out _, out _))
      {
        Find(archive.ReadGuid())?.ReadDocument(doc, archive, options);
        archive.EndRead3dmChunk(true);
      }
    }

    /// <summary>Hook for the host example: the pages the plug-in adds to the host's Options dialog, as the host asks when it opens it.</summary>
    public List<OptionsDialogPage> HostOptionsPages()
    {
      var pages = new List<OptionsDialogPage>();
      OptionsDialogPages(pages);
      return pages;
    }

    /// <summary>Hook for the host example: calls OnShutdown of every loaded plug-in, as the host does on exit;
    /// an exception one of them throws is reported and the others still shut down.</summary>
    public static void HostShutdown()
    {
      foreach (var p in g_loaded)
      {
        try { p.OnShutdown(); }
        catch (Exception e) { RhinoApp.WriteLine($"{p.GetType().Name}.OnShutdown failed: {e.Message}"); }
      }
      g_loaded.Clear();
    }
  }
}
