using System;
using System.Linq;
using System.Xml;

namespace Rhino.Toolbars.IO.Legacy
{
    /// <summary>
    /// Writes a LegacyRuiFile as a RhinoUI document in the form TryDeserialize reads. Bitmap strips
    /// are not written: the reader keeps only the icons it cut out of them, as images.
    /// </summary>
    internal partial class LegacyRuiFileSerializer
    {
        /// <summary>
        /// Returns false with doc null for a null file or any exception; the message is logged and
        /// the partly built document is dropped.
        /// </summary>
        public override bool TrySerialize(LegacyRuiFile file, out XmlDocument doc)
        {
            doc = null;
            if (file == null)
                return false;

            try
            {
                var document = new XmlDocument();
                // The declaration has to be the first child, before the root element.
                document.AppendChild(document.CreateXmlDeclaration("1.0", "utf-8", null));
                var root = document.AddElement("RhinoUI")
                    .Attr("major_ver", file.Version.Major)
                    .Attr("minor_ver", file.Version.Minor)
                    .Attr("guid", file.Id)
                    .Attr("localize", file.Localize)
                    .Attr("default_language_id", file.DefaultLanguage)
                    .Attr("dpi_scale", file.DpiScale);
                // Optional ids are written only when set, so an empty id leaves no attribute at
                // all.
                if (file.PlugInId != Guid.Empty)
                    root.Attr("plug_in_guid", file.PlugInId);
                if (file.SidebarOne != Guid.Empty)
                    root.Attr("sidebar_one", file.SidebarOne);

                // Each container element is written even when its register is empty.
                var extendedMenus = root.AddElement("extend_rhino_menus");
                foreach (var menu in file.ExtendedMenuRegister)
                    extendedMenus.AddMenu(menu);

                var menus = root.AddElement("menus");
                foreach (var menu in file.MenuRegister)
                    menus.AddMenu(menu);

                var toolbars = root.AddElement("tool_bars");
                foreach (var toolbar in file.ToolbarRegister)
                    WriteToolbar(toolbars, toolbar);

                var icons = root.AddElement("icons");
                // OfType keeps only SVG icons; any other icon in the register is left out of the
                // document.
                foreach (var icon in file.IconRegister.OfType<LegacyToolbarSvgIcon>())
                    icons.AddIcon(icon);

                var macros = root.AddElement("macros");
                foreach (var macro in file.MacroRegister)
                    WriteMacro(macros, macro);

                var groups = root.AddElement("tool_bar_groups");
                foreach (var group in file.ToolbarGroupsRegister)
                    WriteToolbarGroup(groups, group);

                // Assigned only once the whole tree is built, so a throw anywhere above leaves doc
                // null.
                doc = document;
                return true;
            }
            catch (Exception ex)
            {
                Log(ex.Message);
                return false;
            }
        }

        private static void WriteToolbar(XmlNode parent, LegacyToolbar toolbar)
        {
            var element = parent.AddElement("tool_bar")
                .Attr("guid", toolbar.Id)
                .Attr("modified", toolbar.Modified)
                .Attr("source_guid", toolbar.SourceGuid)
                .Attr("item_display_style", toolbar.ItemDisplayStyle)
                .Attr("platforms", toolbar.Platforms);
            // An empty size writes no attribute rather than "0,0".
            if (!toolbar.LastTornOffSize.IsEmpty)
                element.Attr("LastTornOffSize", toolbar.LastTornOffSize);
            if (!toolbar.Bitmap.IsEmpty())
                element.Attr("bitmap_id", toolbar.Bitmap.Id);
            if (toolbar.ImportedFromFileGuid != Guid.Empty)
                element.Attr("ImportedFromFileGuid", toolbar.ImportedFromFileGuid);
            if (toolbar.ImportedFromItemGuid != Guid.Empty)
                element.Attr("ImportedFromItemGuid", toolbar.ImportedFromItemGuid);
            // Written through AddLocaleText, so an empty name adds no text element.
            element.AddLocaleText("text", toolbar.Name);

            foreach (var item in toolbar)
            {
                var itemElement = element.AddElement("tool_bar_item")
                    .Attr("guid", item.Id)
                    .Attr("modified", item.Modified)
                    .Attr("source_guid", item.SourceGuid)
                    .Attr("display_style", item.DisplayStyle)
                    .Attr("display_style_from_parent", item.DisplayStyleFromParent)
                    .Attr("button_display_mode", item.DisplayMode)
                    .Attr("platforms", item.Platforms)
                    .Attr("button_style", item.ButtonStyle);
                itemElement.AddLocaleText("text", item.Name);
                // Macro ids go in as child element text, not attributes, in Format's invariant
                // form.
                if (!item.LeftMacro.IsEmpty())
                    itemElement.AddElement("left_macro_id", XmlWriteUtils.Format(item.LeftMacro.Id));
                if (!item.RightMacro.IsEmpty())
                    itemElement.AddElement("right_macro_id", XmlWriteUtils.Format(item.RightMacro.Id));
            }
        }

        private static void WriteMacro(XmlNode parent, LegacyToolbarMacro macro)
        {
            var element = parent.AddElement("macro_item")
                .Attr("guid", macro.Id)
                .Attr("modified", macro.Modified)
                .Attr("source_guid", macro.SourceGuid)
                .Attr("platforms", macro.Platforms);
            if (!macro.Bitmap.IsEmpty())
                element.Attr("bitmap_id", macro.Bitmap.Id);
            if (macro.ImportedFromFileGuid != Guid.Empty)
                element.Attr("ImportedFromFileGuid", macro.ImportedFromFileGuid);
            if (macro.ImportedFromItemGuid != Guid.Empty)
                element.Attr("ImportedFromItemGuid", macro.ImportedFromItemGuid);
            element.AddLocaleText("text", macro.Name);
            // An empty script writes no element.
            if (!string.IsNullOrEmpty(macro.Script))
                element.AddElement("script", macro.Script);
            element.AddLocaleText("tooltip", macro.ToolTip);
            element.AddLocaleText("help_text", macro.HelpText);
            element.AddLocaleText("menu_text", macro.MenuText);
            element.AddLocaleText("button_text", macro.ButtonText);
        }

        private static void WriteToolbarGroup(XmlNode parent, LegacyToolbarGroup group)
        {
            var element = parent.AddElement("tool_bar_group")
                .Attr("guid", group.Id)
                .Attr("modified", group.Modified)
                .Attr("source_guid", group.SourceGuid)
                .Attr("dock_bar_guid32", group.DockBar32)
                .Attr("dock_bar_guid64", group.DockBar64)
                .Attr("active_tool_bar_group", group.ActiveToolbarGroup)
                .Attr("single_file", group.SingleFile)
                .Attr("hide_single_tab", group.HideSingleTab)
                .Attr("point_floating", group.PointFloating);
            element.AddLocaleText("text", group.Name);

            foreach (var item in group.Children)
            {
                var itemElement = element.AddElement("tool_bar_group_item")
                    .Attr("guid", item.Id)
                    .Attr("modified", item.Modified)
                    .Attr("source_guid", item.SourceGuid);
                itemElement.AddLocaleText("text", item.Name);
                // Every group item is written with a tool_bar_id; the sidebar element follows only
                // when its id is set.
                itemElement.AddElement("tool_bar_id", XmlWriteUtils.Format(item.Toolbar.Id));
                if (item.Sidebar != Guid.Empty)
                    itemElement.AddElement("sidebar").Attr("guid", item.Sidebar);
            }

            // Always written, after the group items; enums go out as numbers and points, sizes and
            // bounds as comma-separated invariant numbers.
            var info = group.DockBarInfo;
            element.AddElement("dock_bar_info")
                .Attr("dpi_scale", info.DpiScale)
                .Attr("dock_bar", info.DockBar)
                .Attr("docking", info.Docking)
                .Attr("horz", info.Horizontal)
                .Attr("visible", info.Visible)
                .Attr("floating", info.Floating)
                .Attr("mru_float_style", info.MruFloatStyle)
                .Attr("bar_id", info.BarId)
                .Attr("mru_width", info.MruWidth)
                .Attr("point_pos", info.PointPosition)
                .Attr("float_point", info.FloatPoint)
                .Attr("rect_mru_dock_pos", info.MruDockBounds)
                .Attr("dock_location_u", info.DockLocationU)
                .Attr("dock_location", info.DockLocation)
                .Attr("float_size", info.FloatSize);
        }
    }
}
