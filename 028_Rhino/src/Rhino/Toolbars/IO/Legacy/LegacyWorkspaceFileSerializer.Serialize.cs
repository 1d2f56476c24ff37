using System;
using System.Linq;
using System.Xml;

namespace Rhino.Toolbars.IO.Legacy
{
    /// <summary>
    /// Writes a LegacyWorkspaceFile as a RhinoUI document in the form TryDeserialize reads. The
    /// last-collection-panel register is not written: it hands out no ids.
    /// </summary>
    internal partial class LegacyWorkspaceFileSerializer
    {
        /// <summary>
        /// Same contract as the toolbar file: false with doc null on null input or any exception,
        /// the message logged.
        /// </summary>
        public override bool TrySerialize(LegacyWorkspaceFile workspaceFile, out XmlDocument doc)
        {
            doc = null;
            if (workspaceFile == null)
                return false;

            try
            {
                var document = new XmlDocument();
                document.AppendChild(document.CreateXmlDeclaration("1.0", "utf-8", null));
                var root = document.AddElement("RhinoUI")
                    .Attr("major_ver", workspaceFile.Version.Major)
                    .Attr("minor_ver", workspaceFile.Version.Minor)
                    .Attr("guid", workspaceFile.Id)
                    .Attr("created_on_rhino_version", workspaceFile.CreatedOnRhinoVersion)
                    .Attr("created_on_platform", workspaceFile.PlatformCreatedOn);
                // The name is locale text under the root, written before the registers.
                root.AddLocaleText("name", workspaceFile.Name);

                var extendedMenus = root.AddElement("extend_rhino_menus");
                foreach (var menu in workspaceFile.ExtendedMenuRegister)
                    extendedMenus.AddMenu(menu);

                var menus = root.AddElement("menus");
                foreach (var menu in workspaceFile.MenuRegister)
                    menus.AddMenu(menu);

                var icons = root.AddElement("icons");
                foreach (var icon in workspaceFile.IconRegister.OfType<LegacyToolbarSvgIcon>())
                    icons.AddIcon(icon);

                var dockBars = root.AddElement("dock_bars");
                foreach (var bar in workspaceFile.DockBarRegister)
                    WriteDockBar(dockBars, bar);

                var files = root.AddElement("files");
                foreach (var file in workspaceFile.Files)
                    files.AddElement("file", file.Path).Attr("guid", file.Id).Attr("source", file.Source);

                var sites = root.AddElement("dock_sites");
                foreach (var site in workspaceFile.DockSites)
                {
                    // Location and auto_hide go through Format, so an enum location is written as
                    // its number.
                    var siteElement = sites.AddElement("dock_site").Attr("location", site.Location).Attr("auto_hide", site.AutoHide);
                    foreach (var band in site.Bands)
                    {
                        var bandElement = siteElement.AddElement("band").Attr("size", band.Size);
                        foreach (var docked in band.Docked)
                            bandElement.AddElement("dock_bar").Attr("size", (float)docked.Size).Attr("guid", docked.Ref.Id);
                    }
                }

                doc = document;
                return true;
            }
            catch (Exception e)
            {
                Log(e.Message);
                return false;
            }
        }

        private static void WriteDockBar(XmlNode parent, LegacyDockBar bar)
        {
            // The name is written as a plain attribute through ToString, not as locale-text
            // children like other items.
            var element = parent.AddElement("dock_bar")
                .Attr("guid", bar.Id)
                .Attr("modified", bar.Modified)
                .Attr("source_guid", bar.SourceGuid)
                .Attr("source_group_file", bar.SourceGroupFile)
                .Attr("source_group", bar.SourceGroup)
                .Attr("unmanaged", bar.Unmanaged)
                .Attr("text", bar.Name)
                .Attr("dock_style", bar.DockStyle);

            var placement = bar.Placement;
            // Placement and tabs elements appear only when the bar has them.
            if (placement != null)
                element.AddElement("placement")
                    .Attr("dock_location", placement.DockLocation)
                    .Attr("recent_dock_location", placement.RecentDockLocation)
                    .Attr("float_point", placement.FloatPoint)
                    .Attr("float_size", placement.FloatSize)
                    .Attr("dock_band_size", placement.DockBandSize)
                    .Attr("dock_band_item_size", placement.DockBandItemSize)
                    .Attr("docked_placement", placement.DockedPlacement)
                    .Attr("visible", placement.Visible)
                    .Attr("dock_style", placement.DockStyle);

            var tab = bar.Tabs;
            if (tab != null)
                element.AddElement("tabs")
                    .Attr("name", tab.Name)
                    .Attr("selected_item", tab.SelectedItem)
                    .Attr("type", tab.Type)
                    .Attr("display_style", tab.DisplayStyle)
                    .Attr("can_be_empty", tab.CanBeEmpty);
        }
    }
}
