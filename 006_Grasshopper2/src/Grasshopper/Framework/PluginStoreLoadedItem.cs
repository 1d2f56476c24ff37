using System;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using Grasshopper.Framework.DataTrees;
using Grasshopper.UI.Icon;

namespace Grasshopper.Framework
{
  internal sealed class PluginStoreLoadedItem : PluginStoreStandardItem
  {
    static readonly IIcon _loadedIcon = AbstractIcon.FromName("LoadedPlugin");

    public PluginStoreLoadedItem(Plugin plugin, PluginStoreFilter filter) : base(_loadedIcon, plugin.Nomen.Name, null)
    {
      this.Plugin = plugin ?? throw new ArgumentNullException();

      this.Location = plugin.Location;

      this.Values = new object[] { plugin.Nomen.Name };


      var assembly = new PluginStoreKeyValueItem(plugin.Icon, "Assembly", plugin.Nomen.Info);

      // With AssemblyDetails set, seven reflection rows (full name, location, codebase, runtime,
      // dynamic, trusted and security rule set) become children of the Assembly row rather than of
      // this item.
      if (filter.HasFlag(PluginStoreFilter.AssemblyDetails))
      {
        var fullName = new PluginStoreKeyValueItem(null, "FullName", plugin.Assembly.FullName);
        var location = new PluginStoreKeyValueItem(null, "Location", plugin.Assembly.Location);
        var codeBase = new PluginStoreKeyValueItem(null, "Codebase", plugin.Assembly.CodeBase);
        var runtime = new PluginStoreKeyValueItem(null, "Runtime", plugin.Assembly.ImageRuntimeVersion);
        var dynamic = new PluginStoreKeyValueItem(null, "Dynamic", plugin.Assembly.IsDynamic ? "Yes" : "No");
        var trusted = new PluginStoreKeyValueItem(null, "Trusted", plugin.Assembly.IsFullyTrusted ? "Yes" : "No");
        var security = new PluginStoreKeyValueItem(null, "Security", plugin.Assembly.SecurityRuleSet.ToString());

        assembly.Children.AddRange(new ITreeGridItem[] { fullName, location, codeBase, runtime, dynamic, trusted, security });
      }

      var id = new PluginStoreKeyValueItem(null, "Plugin Id", plugin.Id.ToGrasshopperString(), true);
      var licenceType = new PluginStoreKeyValueItem(null, "Licence Type", plugin.LicenceDescription);
      var licenceText = new PluginStoreKeyValueItem(null, "Licence Text", plugin.LicenceAgreement);
      licenceType.Children.Add(licenceText);
      var author = new PluginStoreKeyValueItem(null, "Author", plugin.Author);
      var contact = new PluginStoreKeyValueItem(null, "Contact", plugin.Contact);
      var website = new PluginStoreKeyValueItem(null, "Website", plugin.Website);
      author.Children.AddRange(new PluginStoreKeyValueItem[] { contact, website });
      var copyright = new PluginStoreKeyValueItem(null, "Copyright", plugin.Copyright);

      this.Children.AddRange(new PluginStoreKeyValueItem[] { assembly, id, licenceType, author, copyright });

      // Each optional subtree scans data as it is built. The objects row walks every registered
      // object proxy, and the storables row reflects over every exported type, so each is built
      // only when its flag is set.
      if (filter.HasFlag(PluginStoreFilter.PluginObjects))
      {
        var objects = new PluginStoreObjectsItem(this.Plugin);
        this.Children.Add(objects);
      }

      if (filter.HasFlag(PluginStoreFilter.PluginStorables))
      {
        var storables = new PluginStoreIStorableItem(plugin.Assembly);
        this.Children.Add(storables);
      }

      this.CreateButtons(
        new PluginStoreButton("Loaded", "Loaded", OpenColor.Teal6, plugin),
        new PluginStoreButton("Version", plugin.Version.ToString(), OpenColor.Teal4, plugin, 80)
      );

      // A second CreateButtons call adds Uninstall after the two status buttons. The buttons are
      // painted left to right in array order.
      this.CreateButtons(
        new PluginStoreButton("Uninstall", "Uninstall", OpenColor.Yellow6, Location)
      );

    }

    /// <summary>
    /// Used by AsIsolated. It copies the location and the plug-in reference on top of what the base
    /// copy carries.
    /// </summary>
    public PluginStoreLoadedItem(PluginStoreLoadedItem source) : base(source)
    {
      this.Location = source.Location;
      this.Plugin = source.Plugin;
    }

    #region properties

    public string Location { get; }

    public Plugin Plugin { get; }

    #endregion

    public override PluginStoreAbstractItem AsIsolated()
    {
      return new PluginStoreLoadedItem(this);
    }
  }
}
