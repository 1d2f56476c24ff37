/*
 * Shows a plug-in that failed to load as a collapsed row, named after the file part of its
 * location. Its children give the location and the failure reason, plus a "Primary exception"
 * subtree when the failure carries an exception. Red buttons hold the location and a short label
 * for the failure kind. An Uninstall button is added when the location matches a custom plug-in
 * entry. AsIsolated copies the location and failure info into a new item through the private
 * constructor.
 */
using Grasshopper.UI.Icon;
using Eto.Drawing;
using Grasshopper.UI.Icon.Vector;

namespace Grasshopper.Framework
{
  internal sealed class PluginStoreFailedItem : PluginStoreStandardItem
  {
    #region properties

    public string Location { get; }
    public FailureInfo Info { get; }

    #endregion

    public PluginStoreFailedItem(string location, FailureInfo info) : base(
      AbstractIcon.FromName("FailedPlugin"),
      PluginStoreScopedItem.LocationToName(location), 
      null)
    {
      Info = info;
      Location = location;

      this.Values = new object[] { location };

      // Starts collapsed, so the detail rows stay hidden until the row is expanded.
      this.Expanded = false;

      this.Children.Add(new PluginStoreKeyValueItem(null, "Location", location));
      this.Children.Add(new PluginStoreKeyValueItem(StandardIcons.Delete(SpecialColour.AnalysisEdge), "Failure Reason", info.Reason));

      if (info.Exception != null)
      {
        this.Children.Add(new PluginStoreExceptionItem("Primary", info.Exception));
      }

      this.CreateButtons(
        new PluginStoreButton("FailedLocation", "Failed", OpenColor.Red6, Location),
        new PluginStoreButton("FailedInfo", KindToText(Info.Kind), OpenColor.Red6, Info, 120)
      );

      // The comparison is ordinal, so a path that differs only in letter case gets no Uninstall
      // button. One button is added for each matching entry.
      foreach(var custom in PluginServer.CustomPlugins)
      {
        if(string.Equals(custom, location, System.StringComparison.Ordinal))
        {
          this.CreateButtons(new PluginStoreButton("Uninstall", "Uninstall", OpenColor.Yellow6, location));
        }
      }
    }

    /// <summary>
    /// The base copy carries the icon, name, hint and buttons, and the location and failure info
    /// are copied here.
    /// </summary>
    private PluginStoreFailedItem(PluginStoreFailedItem source) : base(source)
    {
      this.Location = source.Location;
      this.Info = source.Info;
    }

    #region static methods

    /// <summary>
    /// Maps each failure kind to the short label shown on the second button. Kinds without a case
    /// fall back to the enum member's name.
    /// </summary>
    private static string KindToText(FailureKind kind)
    {
      switch (kind)
      {
        case FailureKind.Unknown: return "Unknown";
        case FailureKind.NotYetScoped: return "Not Scoped";
        case FailureKind.AlreadyLoaded: return "Already Loaded";
        case FailureKind.AlreadyFailed: return "Already Failed";
        case FailureKind.ConflictingPluginId: return "ID conflict";
        case FailureKind.MissingFile: return "Missing File";
        case FailureKind.NoFileAccess: return "No File Access";
        case FailureKind.AssemblyNull: return "Null Assembly";
        case FailureKind.AssemblyReflectionOnly: return "Reflection Only";
        case FailureKind.MissingAssemblyManifest: return "No Manifest";
        case FailureKind.VersioningMismatch: return "Bad Versioning";
        case FailureKind.MissingPluginInfo: return "No Plugin Info";
        case FailureKind.NotAGrasshopperPlugin: return "Not A Plug-in";
        case FailureKind.ExceptedPluginInfo: return "Bad Plug-in Info";
        case FailureKind.ExceptedTypeHarvest: return "Load Exception";
        case FailureKind.ExpiredLicense: return "Expired License";
        default: return kind.ToString();
      }
    }

    #endregion

    public override PluginStoreAbstractItem AsIsolated()
    {
      return new PluginStoreFailedItem(this);
    }
  }
}
