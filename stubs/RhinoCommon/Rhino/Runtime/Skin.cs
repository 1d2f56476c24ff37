// Stand-in for the host SDK: Rhino.Runtime.Skin, the base of a skin (the host's own splash and start
// screen). The host creates the one Skin subclass of a skin assembly before it starts, then calls its
// members as start-up goes on: ShowSplash, the main window, the licence check, the built-in commands,
// the plug-ins loaded at start, and HideSplash once its main window shows; later ShowHelp, ShowChooseTemplate and
// ShowChooseRecent when the user asks for help, a template or a recent file. HostLoad and the Host* hooks let the
// host example do so. The host example shows no boot splash of its own.
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Rhino.Runtime
{
  public abstract class Skin
  {
    protected Skin() { }

    /// <summary>The host example shows no boot splash before the skin.</summary>
    protected bool HasBootSplash => false;
    protected void DismissBootSplash() { }
    protected void SetBootSplashProgress(int progress) { }

    public PersistentSettings Settings { get; } = new PersistentSettings();

    /// <summary>The skin's settings folder: "settings" in its folder under the user's data folder.</summary>
    public string SettingsDirectory => Path.Combine(RhinoApp.GetDataDirectory(true, false), "Plug-ins", GetType().Assembly.GetName().Name, "settings");

    /// <summary>
    /// A new document from the template file, made active. The template's contents are not read (that needs
    /// the host's file reader).
    /// </summary>
    protected static RhinoDoc OpenNewDocument(string templateFileName) => RhinoDoc.CreateNew();

    protected virtual void ShowSplash() { }
    protected virtual void HideSplash() { }
    protected virtual void ShowHelp() { }
    protected virtual void ShowChooseTemplate() { }
    protected virtual void ShowChooseRecent() { }
    protected virtual void OnMainFrameWindowCreated() { }
    protected virtual void OnLicenseCheckCompleted() { }
    protected virtual void OnBuiltInCommandsRegistered() { }
    protected virtual void OnBeginLoadAtStartPlugIns(int expectedCount) { }
    protected virtual void OnEndLoadAtStartPlugIns() { }
    protected virtual void OnBeginLoadPlugIn(string description) { }
    protected virtual void OnEndLoadPlugIn() { }

    /// <summary>Hook for the host example: constructs the one Skin subclass of the assembly (null when it holds none).</summary>
    public static Skin HostLoad(Assembly assembly)
    {
      var type = assembly.GetTypes().SingleOrDefault(t => t.IsClass && !t.IsAbstract && typeof(Skin).IsAssignableFrom(t));
      return type == null ? null : (Skin)Activator.CreateInstance(type);
    }

    // Hooks for the host example: the host's start-up calls, in the order it makes them.
    public void HostShowSplash() => ShowSplash();
    public void HostMainFrameWindowCreated() => OnMainFrameWindowCreated();
    public void HostLicenseCheckCompleted() => OnLicenseCheckCompleted();
    public void HostBuiltInCommandsRegistered() => OnBuiltInCommandsRegistered();
    public void HostBeginLoadAtStartPlugIns(int expectedCount) => OnBeginLoadAtStartPlugIns(expectedCount);
    public void HostBeginLoadPlugIn(string description) => OnBeginLoadPlugIn(description);
    public void HostEndLoadPlugIn() => OnEndLoadPlugIn();
    public void HostEndLoadAtStartPlugIns() => OnEndLoadAtStartPlugIns();
    public void HostHideSplash() => HideSplash();

    // Hooks for the host example: the user asks for help (About), a template (New) or a recent file (Recent).
    public void HostShowHelp() => ShowHelp();
    public void HostShowChooseTemplate() => ShowChooseTemplate();
    public void HostShowChooseRecent() => ShowChooseRecent();
  }
}
