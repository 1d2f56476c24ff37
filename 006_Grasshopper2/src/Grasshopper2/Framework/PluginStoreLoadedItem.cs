using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Runtime.Versioning;
using System.Reflection;
using Grasshopper2.Diagnostics;
using Eto.Forms;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Framework
{
  /// <summary>
  /// One row per loaded plugin, whose children are built from the filter given: assembly details,
  /// plugin objects and storables appear only when their flag is set.
  /// </summary>
  sealed class PluginStoreLoadedItem : PluginStoreStandardItem
  {
    static readonly IIcon _loadedIcon = AbstractIcon.FromName("LoadedPlugin");
    static readonly IIcon _unsetIcon = AbstractIcon.FromName("Warning_16");
    public PluginStoreLoadedItem(Plugin plugin, PluginStoreFilter filter)
    : base(_loadedIcon, plugin.Name, null)
    {
      // Assigns the property rather than the parameter, so later uses of Plugin read this stored
      // value.
      this.Plugin = plugin ?? throw new ArgumentNullException();
      Location = plugin.Location;
      Values = new object[] { plugin.Name };

      // Read through a guard, so a plugin whose Icon getter throws still gets its Assembly row,
      // without an icon.
      var assembly = TryPluginIcon(plugin);
      var asObject = new PluginStoreKeyValueItem(assembly, "Assembly", plugin.Info);
      // The assembly rows are nested beneath the Assembly row rather than added to this item
      // directly.
      if (filter.HasFlag(PluginStoreFilter.AssemblyDetails))
      {
        var objectName = new PluginStoreKeyValueItem(null, "FullName", plugin.Assembly.FullName);
        var objectLocation = new PluginStoreKeyValueItem(null, "Location", plugin.Assembly.Location);
        var clr = new PluginStoreKeyValueItem(null, "Runtime", plugin.Assembly.ImageRuntimeVersion);
        var targeted = new PluginStoreKeyValueItem(null, "Framework", TargetFramework(plugin.Assembly));
        var dynamic = new PluginStoreKeyValueItem(null, "Dynamic", plugin.Assembly.IsDynamic ? "Yes" : "No");
        var trust = new PluginStoreKeyValueItem(null, "Trusted", plugin.Assembly.IsFullyTrusted ? "Yes" : "No");
        var security = new PluginStoreKeyValueItem(null, "Security", plugin.Assembly.SecurityRuleSet.ToString());
        asObject.Children.AddRange(new[] { objectName, objectLocation, clr, targeted, dynamic, trust, security });
      }

      // The trailing true is passed for the id row only among these metadata rows.
      var idObject = new PluginStoreKeyValueItem(null, "Plugin Id", plugin.Id.ToGrasshopperString(), true);
      var licenceObject = new PluginStoreKeyValueItem(null, "Licence Type", plugin.LicenceDescription);
      var textObject = new PluginStoreKeyValueItem(null, "Licence Text", plugin.LicenceAgreement);
      // The licence text is nested under the licence type, so it shows only when that row is
      // expanded.
      licenceObject.Children.Add(textObject);
      var authorObject = MetaItem(plugin, "Author", plugin.Author, Plugin.Metadatum.Author);
      var contactObject = MetaItem(plugin, "Contact", plugin.Contact, Plugin.Metadatum.Contact);
      var websiteObject = MetaItem(plugin, "Website", plugin.Website,Plugin.Metadatum.Website);
      // Contact and website hang beneath the author row, each independently showing guidance when
      // unset.
      authorObject.Children.AddRange(new[] { contactObject, websiteObject });
      var copyrightObject = MetaItem(plugin, "Copyright", plugin.Copyright, Plugin.Metadatum.Copyright);

      /// An unset metadatum reads as a warning row carrying the guidance of
      /// how to set it, beyond the jurisdiction of a defaulted value.
      if (!plugin.IsSpecified(Plugin.Metadatum.Name))
        Children.Add(new PluginStoreKeyValueItem(_unsetIcon, "Name", MetaGuidance(Plugin.Metadatum.Name)));
      // Name and description warnings are added before every other child, so unset ones lead the
      // list.
      if (!plugin.IsSpecified(Plugin.Metadatum.Info))
        Children.Add(new PluginStoreKeyValueItem(_unsetIcon, "Description", MetaGuidance(Plugin.Metadatum.Info)));

      // The order here is the display order beneath the plugin row.
      Children.AddRange(new[] { asObject, idObject, licenceObject, authorObject, copyrightObject });
      if (filter.HasFlag(PluginStoreFilter.PluginObjects))
      {
        var manyObjects = new PluginStoreObjectsItem(Plugin);
        Children.Add(manyObjects);
      }
      if (filter.HasFlag(PluginStoreFilter.PluginStorables))
      {
        var oneStorable = new PluginStoreIStorableItem(plugin.Assembly);
        Children.Add(oneStorable);
      }

      // Both status buttons carry the plugin itself as data, so a handler can act on it without a
      // lookup.
      CreateButtons(
        new PluginStoreButton("Loaded", "Loaded", Eto.Drawing.OpenColor.Teal6, plugin, 100),
        new PluginStoreButton("Version", plugin.Version.ToString(), Eto.Drawing.OpenColor.Teal4, plugin, 80));
      // The uninstall button carries the location string rather than the plugin.
      CreateButtons(new PluginStoreButton("Uninstall", "Uninstall", Eto.Drawing.OpenColor.Yellow6, Location, 100));
    }
    /// <summary>
    /// Describes an assembly's metadatum, or, where its author never stated it,
    /// how it may be stated.
    /// </summary>
    private static PluginStoreKeyValueItem MetaItem(Plugin plugin, string key, string value, Plugin.Metadatum item)
    {
      // An unspecified metadatum shows guidance even when a value is present, since the value may
      // be a default.
      if (!plugin.IsSpecified(item))
        return new PluginStoreKeyValueItem(_unsetIcon, key, MetaGuidance(item));

      return new PluginStoreKeyValueItem(null, key, value);
    }
    /// <summary>
    /// Maps each metadatum to advice on where to declare it; any other metadatum gets a bare "Not
    /// set.".
    /// </summary>
    private static string MetaGuidance(Plugin.Metadatum item)
    {
      switch (item)
      {
        case Plugin.Metadatum.Name:      return "Not set — add <AssemblyTitle> to the project file, or override Plugin.Name.";
        case Plugin.Metadatum.Info:      return "Not set — add <Description> to the project file, or override Plugin.Info.";
        case Plugin.Metadatum.Author:    return "Not set — add [assembly: PlugInDescription(DescriptionType.Organization, \"…\")], or override Plugin.Author.";
        case Plugin.Metadatum.Contact:   return "Not set — add [assembly: PlugInDescription(DescriptionType.Email, \"…\")], or override Plugin.Contact.";
        case Plugin.Metadatum.Website:   return "Not set — add [assembly: PlugInDescription(DescriptionType.WebSite, \"…\")], or override Plugin.Website.";
        case Plugin.Metadatum.Copyright: return "Not set — add [assembly: AssemblyCopyright(\"…\")], or override Plugin.Copyright.";
        default:                         return "Not set.";
      }
    }
    /// <summary>
    /// The target framework within which an assembly was built, read from its own
    /// metadata and described for presentation.
    /// </summary>
    static string TargetFramework(Assembly assembly)
    {
      try
      {
        // Reads the attribute from the assembly's own metadata; an assembly without one reports
        // "Not specified".
        var attribute = (TargetFrameworkAttribute)Attribute.GetCustomAttribute(
          assembly, typeof(TargetFrameworkAttribute));
        if (attribute is null)
          return "Not specified";

        // The framework name is parsed and described, so "Unknown" also covers names the parser
        // rejects.
        return PluginRuntime.Parse(attribute.FrameworkName).Describe();
      }
      /// Plugin metadata can be malformed in arbitrary ways, and getting the
      /// row wrong must not cost the user the rest of the plugin's details.
      catch (Exception)
      {
        return "Unknown";
      }
    }
    /// <summary>
    /// Creates a copy of this item.  This is used by the Plugin Store in order
    /// to avoid concurrent tree-structure modifications.
    /// </summary>
    public override PluginStoreAbstractItem AsIsolated()
    {
      return new PluginStoreLoadedItem(this);
    }
    /// <summary>
    /// Copies location and plugin only; the base constructor copies the rest of the item.
    /// </summary>
    public PluginStoreLoadedItem(PluginStoreLoadedItem source)
    : base(source)
    {
      Location = source.Location;
      Plugin = source.Plugin;
    }
    /// The icon which a plugin supplies, or null where it could not be read.
    static IIcon TryPluginIcon(Plugin plugin)
    {
      try { return plugin.Icon; }
      catch (Exception e)
      {
        /// Plugin.Icon is implementation supplied, and a plugin which cannot
        /// produce one must cost its own row an icon only.
        Logger.Add(e, $"{plugin.GetType().FullName}.Icon");
        return null;
      }
    }
    public string Location { get; }
    public Plugin Plugin { get; }
  }
}
