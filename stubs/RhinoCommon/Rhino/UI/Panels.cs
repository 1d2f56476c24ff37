// Stand-in for the host SDK: Rhino.UI.Panels, the registry of dockable panels. There is no dock bar:
// opening a panel creates its Eto control (per document for PerDoc panels) and tells it it is shown;
// closing tells it it is closing and raises Closed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Rhino.PlugIns;

namespace Rhino.UI
{
  public static class Panels
  {
    /// <summary>The Eto style name of controls shown in panels.</summary>
    public const string EtoPanelStyleName = "rhino-panel-style";

    public enum FloatPanelMode
    {
      Show = 1
    }

    sealed class Registration
    {
      public Type PanelType;
      public string Caption;
      public PanelType Kind;
      public readonly Dictionary<uint, object> Instances = new Dictionary<uint, object>();
    }

    static readonly Dictionary<Guid, Registration> g_panels = new Dictionary<Guid, Registration>();

    public static event EventHandler<PanelEventArgs> Closed;

    /// <summary>
    /// The plug-in and icon arguments are ignored in this stub, unlike the host, which shows the
    /// icon on the panel's tab.
    /// </summary>
    public static void RegisterPanel(PlugIn plugin, Type panelType, string caption, System.Drawing.Icon icon, PanelType panelKind) =>
      g_panels[panelType.GUID] = new Registration { PanelType = panelType, Caption = caption, Kind = panelKind };

    public static void RegisterPanel(PlugIn plugIn, Type panelType, string caption, Assembly iconAssembly, string iconResourceId, PanelType panelKind) =>
      g_panels[panelType.GUID] = new Registration { PanelType = panelType, Caption = caption, Kind = panelKind };

    static uint SerialNumberFor(Registration r) => r.Kind == PanelType.PerDoc ? RhinoDoc.ActiveDoc?.RuntimeSerialNumber ?? 0 : 0;

    static object Create(Registration r, uint serialNumber)
    {
      var with_serial = r.PanelType.GetConstructor(new[] { typeof(uint) });
      return with_serial != null ? with_serial.Invoke(new object[] { serialNumber }) : Activator.CreateInstance(r.PanelType);
    }

    public static void OpenPanel(Guid panelId) => OpenPanel(panelId, true);

    public static void OpenPanel(Guid panelId, bool makeSelectedPanel)
    {
      if (!g_panels.TryGetValue(panelId, out var r))
        return;
      uint sn = SerialNumberFor(r);
      if (r.Instances.ContainsKey(sn))
        return;
      var panel = Create(r, sn);
      r.Instances[sn] = panel;
      (panel as IPanel)?.PanelShown(sn, ShowPanelReason.Show);
    }

    public static void OpenPanel(Type panelType) => OpenPanel(panelType.GUID, true);
    public static void OpenPanel(Type panelType, bool makeSelectedPanel) => OpenPanel(panelType.GUID, makeSelectedPanel);

    /// <summary>
    /// The mode is ignored: the panel is only opened, not floated as the host would.
    /// </summary>
    public static void FloatPanel(Guid panelId, FloatPanelMode mode) => OpenPanel(panelId, true);

    public static void ClosePanel(Guid panelId)
    {
      if (!g_panels.TryGetValue(panelId, out var r))
        return;
      foreach (var kv in r.Instances.ToArray())
      {
        (kv.Value as IPanel)?.PanelClosing(kv.Key, false);
        r.Instances.Remove(kv.Key);
        Closed?.Invoke(null, new PanelEventArgs(panelId, kv.Key));
      }
    }

    public static void ClosePanel(Type panelType) => ClosePanel(panelType.GUID);

    public static bool IsPanelVisible(Guid panelId) => g_panels.TryGetValue(panelId, out var r) && r.Instances.Count > 0;
    public static bool IsPanelVisible(Type panelType) => IsPanelVisible(panelType.GUID);
    /// <summary>
    /// isSelectedTab is ignored here, so any open instance counts, whereas the host can also
    /// require the panel to be the selected tab.
    /// </summary>
    public static bool IsPanelVisible(Type panelType, bool isSelectedTab) => IsPanelVisible(panelType.GUID);

    public static T GetPanel<T>(uint documentSerialNumber) where T : class =>
      g_panels.TryGetValue(typeof(T).GUID, out var r) && r.Instances.TryGetValue(r.Kind == PanelType.PerDoc ? documentSerialNumber : 0, out var p) ? p as T : null;

    public static T GetPanel<T>(RhinoDoc doc) where T : class => GetPanel<T>(doc?.RuntimeSerialNumber ?? 0);

    /// <summary>The open panels of the type for the document (at most one here: there is one dock bar).</summary>
    public static T[] GetPanels<T>(RhinoDoc doc) where T : class
    {
      var panel = GetPanel<T>(doc);
      return panel != null ? new[] { panel } : new T[0];
    }
  }
}
