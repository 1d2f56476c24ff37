/*
 * Represents a scoped plug-in location as a collapsed row named after its file, with one gray
 * Scoped button. AsIsolated returns this same instance.
 */
using System.IO;
using Grasshopper.UI.Icon;
using Eto.Drawing;

namespace Grasshopper.Framework
{
  internal sealed class PluginStoreScopedItem : PluginStoreStandardItem
  {
    private static readonly IIcon _scopedIcon = AbstractIcon.FromName("ScopedPlugin");

    public PluginStoreScopedItem(string location) : base(_scopedIcon, LocationToName(location), null)
    {
      Location = location;

      this.Values = new object[] { location };

      this.Expanded = false;

      this.CreateButtons(
        new PluginStoreButton("Scoped", "Scoped", Colors.Gray, location)
      );
    }

    #region properties

    public string Location { get; }

    #endregion

    /// <summary>
    /// If Path.GetFileName throws for the location, the full location is used as the name instead.
    /// </summary>
    internal static string LocationToName(string location)
    {
      try { return Path.GetFileName(location); }
      catch { return location; }
    }

    public override PluginStoreAbstractItem AsIsolated()
    {
      return this;
    }
  }
}
