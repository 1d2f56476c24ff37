/*
 * Reads a legacy Rhino workspace XML document into a LegacyWorkspaceFile. TryDeserialize finds the
 * RhinoUI root and passes its attributes and child sections to table-driven handlers. Each call to
 * DeserializeWithInstructions pairs attribute names and child element names with lambdas that fill
 * one object. Section handlers for menus, icons, dock bars and dock sites recurse through loader
 * methods, which build menus, items, icons, sites, bands and bars and add them to registers on the
 * one shared workspace object. A failed registration is logged and reading goes on, but an
 * exception anywhere ends the read with false.
 */
using Eto.Drawing;
using Rhino.Toolbars.IO.Legacy;
using Rhino.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace Rhino.Toolbars.IO.Legacy
{
    internal partial class LegacyWorkspaceFileSerializer : LegacyRhinoXmlFileSerializer<LegacyWorkspaceFile>
    {
        /// <summary>
        /// Returns true with a filled workspace, or false with workspaceFile left null. This
        /// happens when the document is null, the root is missing, or any handler throws.
        /// </summary>
        public override bool TryDeserialize(XmlDocument doc, out LegacyWorkspaceFile workspaceFile)
        {
            // The out value must be set on every path, so it starts as null and is only replaced
            // on success.
            workspaceFile = null;

            if (doc == null)
                return false;

            // Every handler below writes into this one instance, and it is published only after
            // the whole walk completes.
            var workspace = new LegacyWorkspaceFile() { OriginalPath = FilePath };

            try
            {
                // SelectSingleNode on the document matches only a top-level RhinoUI element, so a
                // file with another root name is rejected.
                var root = doc.SelectSingleNode("RhinoUI");
                if(root == null)
                {
                    Log("RhinoUI XmlNode could not be found in Workspace File");
                    return false;
                }

                // The first table handles root attributes and the second handles child sections.
                // Name can be set both by a name attribute and by a name child element, and
                // whichever handler runs last keeps its value.
                DeserializeWithInstructions(root, new()
                {
                    {"major_ver", (n) => { workspace.Version = GetMajorVersion(workspace, n); } },
                    {"minor_ver", (n) => { workspace.Version = GetMinorVersion(workspace, n); } },
                    {"guid", (n)=>{ workspace.Id = n.GetGuid(); } },
                    {"name", (n)=>{ workspace.Name = n.GetLocaleText(); } },
                    {"created_on_rhino_version", (n)=>{ workspace.CreatedOnRhinoVersion = n.GetVersion(); } },
                    {"created_on_platform", (n)=>{ workspace.PlatformCreatedOn = n.GetEnum(LegacyXmlFilePlatform.None); } },
                },
                new()
                {
                    {"extend_rhino_menus",(n)=> { ExtendedMenuRegister(workspace, n); } },
                    {"menus",(n)=> { MenuRegister(workspace, n); } },
                    {"icons",(n)=> { IconRegister(workspace, n); } },
                    {"dock_bars",(n)=> { DockBarRegister(workspace, n); } },
                    {"name",(n)=> { workspace.Name = n.GetLocaleText(); } },
                    {"files",(n)=> { AddFiles(n, workspace); } },
                    {"last_collection_panel_was_in",(n)=> { LastCollectionPanelWasInRegister(workspace, n); } },
                    {"dock_sites",(n)=> { DockSitesRegister(workspace, n); } },
                },
                "bitmaps", "macros");

                // Assigns the out parameter and reports success in one step. Workspace is never
                // null here, so reaching this line always returns true.
                return (workspaceFile = workspace) != null;
            }
            catch (Exception e)
            {
                // Only the message is kept, and the partly built workspace is discarded because
                // workspaceFile is still null.
                Log(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Each child of the files section becomes one LegacyRuiFileReference. The path comes from
        /// the element's own text, and guid and source come from its attributes.
        /// </summary>
        private void AddFiles(XmlNode node, LegacyWorkspaceFile workspace)
        {
            // An empty files element adds nothing, so Files keeps whatever it held before.
            if (!node.HasChildNodes)
                return;

            foreach (var item in node.ChildNodes.OfType<XmlNode>())
            {
                // A reference is added even when no attribute matched. Its Id and Source then keep
                // their initial values.
                var fileReference = new LegacyRuiFileReference();
                DeserializeWithInstructions(item,
                    new()
                    {
                        {"guid", (n)=> { fileReference.Id = n.GetGuid(); } },
                        {"source", (n)=>fileReference.Source = n.GetEnum(LegacySource.None) }
                    },
                    new()
                    {
                        {"#text",(n)=> { fileReference.Path = n.InnerText; } }
                    });

                workspace.Files.Add(fileReference);
            }
        }

        /// <summary>
        /// Rebuilds Version with a new minor part and keeps major, build and revision. The major
        /// and minor handlers therefore give the same result in either order. For example,
        /// major_ver 7 then minor_ver 3 yields 7.3, and so does the reverse order.
        /// </summary>
        private Version GetMinorVersion(LegacyWorkspaceFile file, XmlAttribute attribute)
        {
            // A missing attribute gives a minor part of 0.
            var minor = 0;

            if (attribute != null)
                minor = attribute.GetInt();


            return new Version(file.Version.Major, minor, file.Version.Build, file.Version.Revision);
        }

        /// <summary>
        /// Mirror of GetMinorVersion: it replaces only the major part, and a missing attribute
        /// gives 0.
        /// </summary>
        private Version GetMajorVersion(LegacyWorkspaceFile file, XmlAttribute attribute)
        {
            var major = 0;

            if (attribute != null)
                major = attribute.GetInt();

            return new Version(major, file.Version.Minor, file.Version.Build, file.Version.Revision);
        }

        /// <summary>
        /// Menus under extend_rhino_menus go to ExtendedMenuRegister, kept apart from the ordinary
        /// MenuRegister, although both use the same DeserializeMenu parser.
        /// </summary>
        private void ExtendedMenuRegister(LegacyWorkspaceFile workspaceFile, XmlNode manyMenusNode)
        {
            DeserializeWithInstructions(manyMenusNode, null,
                new()
                {
                    { "menu", (n) => { LoadExtendedMenu(n, workspaceFile); } }
                });
        }

        private void LoadExtendedMenu(XmlNode menuNode, LegacyWorkspaceFile workspaceFile)
        {
            var menu = DeserializeMenu(menuNode);
            // The TryAdd result is ignored, so a menu that fails to register is dropped without a
            // log entry.
            workspaceFile.ExtendedMenuRegister.TryAdd(menu);
        }

        private void MenuRegister(LegacyWorkspaceFile workspaceFile, XmlNode manyMenusNode)
        {
            DeserializeWithInstructions(manyMenusNode, null,
                new()
                {
                    { "menu", (n) => { LoadMenu(n, workspaceFile); } }
                });
        }

        private void LoadMenu(XmlNode menuNode, LegacyWorkspaceFile workspaceFile)
        {
            var menu = DeserializeMenu(menuNode);
            workspaceFile.MenuRegister.TryAdd(menu);
        }

        /// <summary>
        /// Builds one menu from its attributes and children. It calls itself for a nested menu
        /// element, so the depth of the tree follows the XML.
        /// </summary>
        private LegacyMenu DeserializeMenu(XmlNode menuNode)
        {
            var menu = new LegacyMenu();

            // A missing ExtendRhinoMenu value becomes an empty string rather than null. Each
            // nested menu child overwrites Menu, so only the last one is kept.
            DeserializeWithInstructions(menuNode,
                new()
                {
                    {"guid",(a)=>menu.Id = a.GetGuid("guid") },
                    {"platforms",(a)=>menu.Platforms = a.GetEnum(LegacyXmlFilePlatform.None) },
                    {"ExtendRhinoMenu",(a)=>menu.ExtendRhinoMenu = a.Value?.ToString() ?? string.Empty },
                },
                new()
                {
                    {"text",(a)=> { menu.Name = a.GetLocaleText(); } },
                    {"menu",(a)=> { menu.Menu = DeserializeMenu(a); } },
                    {"menu_item",(a)=> { LoadMenuItem(a, menu); } },
                }
            );

            return menu;
        }

        private void LoadMenuItem(XmlNode itemNode, LegacyMenu menu)
        {
            var item = DeserializeMenuItem(itemNode);
            // Items are added through TryAdd on the owning menu, and a rejected item is dropped
            // without a log entry.
            menu.TryAdd(item);
        }

        /// <summary>
        /// Menu items link to macros only by guid (macro_id and macro_lib_id). The macro bodies are
        /// read separately by LoadMacro.
        /// </summary>
        private LegacyMenuItem DeserializeMenuItem(XmlNode itemNode)
        {
            var item = new LegacyMenuItem();

            DeserializeWithInstructions(itemNode,
                new()
                {
                    {"guid",(a)=>item.Id = a.GetGuid("guid") },
                    {"platforms",(a)=>item.Platforms = a.GetEnum(LegacyXmlFilePlatform.None) },
                    {"item_type",(a)=>item.ItemType = a.GetEnum(LegacyToolbarMenuItemType.None) },
                    {"ExtendRhinoMenu",(a)=>item.ExtendRhinoMenu = a.Value?.ToString() ?? string.Empty },
                },
                new()
                {
                    {"text",(a)=> { item.Name = a.GetLocaleText(); } },
                    {"macro_id",(a)=> { item.Macro = a.GetGuid(); } },
                    {"macro_lib_id",(a)=> { item.MacroLib = a.GetGuid(); } },
                }
            );

            return item;
        }

        private void IconRegister(LegacyWorkspaceFile workspaceFile, XmlNode manyIconsNode)
        {
            DeserializeWithInstructions(manyIconsNode, null,
                new()
                {
                    { "icon", (n) =>
                        {
                            LoadIcon(n, workspaceFile);
                        }}
                });
        }

        /// <summary>
        /// Builds one icon from attributes plus SVG and PNG child elements, then adds it to the
        /// workspace icon register.
        /// </summary>
        private void LoadIcon(XmlNode iconNode, LegacyWorkspaceFile workspaceFile)
        {
            var icon = new LegacyToolbarSvgIcon();

            // dark_svg and light_svg take the element's text, while dark and light take its inner
            // XML so embedded SVG markup is kept. When both forms are present, the handler that
            // runs last sets the value. Each png child appends one more bitmap to PngBytes.
            DeserializeWithInstructions(iconNode,
                new()
                {
                    {"guid",(a)=>icon.Id = a.GetGuid("guid") },
                    {"source_guid",(a)=>icon.SourceGuid = a.GetGuid("guid") },
                    {"modified",(a)=>icon.Modified = a.GetBool("modified") },
                    {"name",(a)=>icon.SvgName = a.InnerText },
                },
                new()
                {
                    {"dark_svg",(a)=>icon.DarkSvg = a.InnerText ?? string.Empty },
                    {"light_svg",(a)=>icon.LightSvg = a.InnerText ?? string.Empty },
                    {"dark",(a)=>icon.DarkSvg = a.InnerXml ?? string.Empty },
                    {"light",(a)=>icon.LightSvg = a.InnerXml ?? string.Empty },
                    {"svg_name",(a)=>icon.SvgName = a.InnerText },
                    {"png",(a)=>icon.PngBytes.Add(new LegacyRBitmap(a.InnerText)) }
                });

            // On a failed registration the icon's text and Id are logged, and loading continues
            // with the next icon.
            if (!workspaceFile.IconRegister.TryAdd(icon))
            {
                workspaceFile.IconRegister.TryAdd(icon);

                Log($"Could not register Icon {icon} : {icon.Id}");
            }
        }

        /// <summary>
        /// Fills the register that pairs an id with a dock bar reference, one pair per item child.
        /// </summary>
        private void LastCollectionPanelWasInRegister(LegacyWorkspaceFile workspaceFile, XmlNode node)    // node = "last_collection_panel_was_in"
        {
            DeserializeWithInstructions(node, null, new()
            {
                { "item", (n) => LoadItem(n, workspaceFile.LastCollectionPanelWasInRegister) }
            });
        }

        private void LoadItem(XmlNode node, LegacyLastCollectionPanelWasInRegister register)           // node = "item"
        {
            // Missing attributes leave Guid.Empty and LegacyRefResource.None, and the pair is
            // still added with these defaults.
            var id = Guid.Empty;
            var dockBar = LegacyRefResource<LegacyDockBar>.None;

            DeserializeWithInstructions(node,
                new()
                {
                    {"guid",(n)=>{ id = n.GetGuid(); } },
                    {"dock_bar",(n)=>{ dockBar = n.GetGuid(); } },
                }, null);

            // The TryAdd result is ignored, so a rejected pair is dropped without a log entry.
            register.TryAdd(id, dockBar);
        }

        /// <summary>
        /// Routes each macro child of the given node to LoadMacro, which adds it to the workspace
        /// macro register.
        /// </summary>
        private void MacroRegister(LegacyWorkspaceFile workspaceFile, XmlNode macrosNode)
        {
            DeserializeWithInstructions(macrosNode, null, new()
                {
                    { "macro", (macroNode) =>
                        {
                            LoadMacro(macroNode, workspaceFile);
                        }}
                });
        }

        /// <summary>
        /// Each dock_site child becomes one LegacyDockSite in workspaceFile.DockSites. The
        /// section's version attributes are matched but ignored.
        /// </summary>
        private void DockSitesRegister(LegacyWorkspaceFile workspaceFile, XmlNode node)     // Node = "dock_sites"
        {
            DeserializeWithInstructions(node,
                new()
                {
                    {"major_ver", (a) => { } },     // the section's own version, not the file's
                    {"minor_ver", (a) => { } },
                }, new()
                {
                    {"dock_site", (n) => { LoadDockSite(n, workspaceFile); } }
                });
        }

        private void LoadDockSite(XmlNode node, LegacyWorkspaceFile workspaceFile)      // Node = "dock_site"
        {
            // A site holds its location, its auto-hide flag and an ordered list of bands, and each
            // band holds the bars docked in it.
            var site = new LegacyDockSite();

            DeserializeWithInstructions(node,
                new()
                {
                    {"location",(a)=>site.Location = a.GetEnum(LegacyDockSiteLocation.None) },
                    {"auto_hide",(a)=>site.AutoHide = a.GetBool() },
                },
                new()
                {
                    {"band", (n)=> { LoadBands(n, site); } }
                });

            // A site that cannot be added is logged with its location and skipped. Its bands are
            // lost with it.
            if (!workspaceFile.DockSites.TryAdd(site))
            {
                Log($"Could not register Dock Site {site} : {site.Location}");
            }
        }

        private void LoadBands(XmlNode node, LegacyDockSite site)                           // node = "band"
        {
            var band = new LegacyDockedBand();

            // -1 is passed to GetInt as the fallback for size.
            DeserializeWithInstructions(node,
                new()
                {
                    {"size",(a)=>band.Size = a.GetInt(-1) },
                },
                new()
                {
                    { "dock_bar", (n)=> { LoadBandDockBar(n, band); } }
                });

            // Bands are appended in the order their handlers run, and every band is added even
            // when it has no dock_bar children.
            site.Bands.Add(band);
        }

        private void LoadBandDockBar(XmlNode node, LegacyDockedBand band)       // node = dock_bar
        {
            var dockBar = new LegacyDockedBarInBand();

            // The percentage is read as a double and narrowed to float, so "0.25" becomes
            // LegacyPercent(0.25f). The empty child table means no child elements are read.
            DeserializeWithInstructions(node,
                new()
                {
                    {"size",(a)=>dockBar.Size = new LegacyPercent((float)a.GetDouble()) },
                    {"guid",(a)=>dockBar.Ref = a.GetGuid() },
                },
                new());

            band.Docked.Add(dockBar);
        }

        /// <summary>
        /// Despite the parameter name, this receives the dock_bars section and sends each dock_bar
        /// child to LoadDockBar. The section's version attributes are matched but ignored.
        /// </summary>
        private void DockBarRegister(LegacyWorkspaceFile workspaceFile, XmlNode macrosNode)
        {
            DeserializeWithInstructions(macrosNode,
                new()
                {
                    {"major_ver", (a) => { } },     // the section's own version, not the file's
                    {"minor_ver", (a) => { } },
                },
                new()
                {
                    {"dock_bar", (node) => LoadDockBar(node, workspaceFile) }
                });
        }

        private void LoadDockBar(XmlNode node, LegacyWorkspaceFile workspaceFile)
        {
            var bar = new LegacyDockBar();

            // The text attribute is taken as its raw value, not through GetLocaleText. Placement
            // and Tabs each hold one object, so a repeated child element replaces the earlier one.
            DeserializeWithInstructions(node,
                new()
                {
                    {"guid",(a)=>bar.Id = a.GetGuid() },
                    {"modified",(a)=>bar.Modified = a.GetBool() },
                    {"source_guid",(a)=>bar.SourceGuid = a.GetGuid() },
                    {"source_group_file",(a)=>bar.SourceGroupFile = a.GetGuid() },
                    {"source_group",(a)=>bar.SourceGroup = a.GetGuid() },
                    {"unmanaged",(a)=>bar.Unmanaged = a.GetBool() },
                    {"text",(a)=>bar.Name = a.Value },
                    {"dock_style",(a)=>bar.DockStyle = a.GetEnum(LegacyDockStyle.None) },
                },
                new()
                {
                    {"placement", (n) => { bar.Placement = LoadPlacement(n); } },
                    {"tabs", (n) => { bar.Tabs = LoadTab(n); } }
                });

            // A bar that cannot be added to DockBarRegister is logged with its Id and skipped.
            if (!workspaceFile.DockBarRegister.TryAdd(bar))
            {
                Log($"Could not register Macro {bar} : {bar.Id}");
            }
        }

        /// <summary>
        /// Reads only attributes of the placement element. Points are parsed with GetPointF, sizes
        /// with GetSize, and the enum attributes fall back to None.
        /// </summary>
        private LegacyDockBarPlacement LoadPlacement(XmlNode node)
        {
            var placement = new LegacyDockBarPlacement();

            DeserializeWithInstructions(node,
                new()
                {
                    {"dock_location",(a)=>placement.DockLocation = a.GetEnum(LegacyDockSiteLocation.None) },
                    {"recent_dock_location",(a)=>placement.RecentDockLocation = a.GetEnum(LegacyDockSiteLocation.None) },
                    {"float_point",(a)=>placement.FloatPoint = a.GetPointF() },
                    {"float_size",(a)=>placement.FloatSize = a.GetSize() },
                    {"dock_band_size",(a)=>placement.DockBandSize = a.GetSize() },
                    {"dock_band_item_size",(a)=>placement.DockBandItemSize = a.GetSize() },
                    {"docked_placement",(a)=>placement.DockedPlacement = a.GetPointF() },
                    {"visible",(a)=>placement.Visible = a.GetBool() },
                    {"dock_style",(a)=>placement.DockStyle = a.GetEnum(LegacyDockStyle.None) },
                });

            return placement;
        }

        /// <summary>
        /// The whole tabs element is read as a single tab described by its attributes. Any children
        /// it has are not read.
        /// </summary>
        private LegacyDockBarTab LoadTab(XmlNode node)      // Node = "tabs"
        {
            var tab = new LegacyDockBarTab();

            DeserializeWithInstructions(node,
                new()
                {
                    {"name",(a)=>tab.Name = a.Value },
                    {"selected_item",(a)=>tab.SelectedItem = a.GetGuid() },
                    {"type",(a)=>tab.Type = a.GetEnum(LegacyTabType.None) },
                    {"display_style",(a)=>tab.DisplayStyle = a.GetEnum(LegacyItemDisplayStyle.None) },
                    {"can_be_empty",(a)=>tab.CanBeEmpty = a.GetBool() },
                });

            return tab;
        }

        /// <summary>
        /// Builds one toolbar macro. Its display texts go through GetLocaleText, while the script
        /// is kept as the element's raw inner text.
        /// </summary>
        private void LoadMacro(XmlNode macroNode, LegacyWorkspaceFile workspaceFile)
        {
            var macroElement = new LegacyToolbarMacro();

            DeserializeWithInstructions(macroNode,
                new()
                {
                    {"guid",(a)=>macroElement.Id = a.GetGuid() },
                    {"modified",(a)=>macroElement.Modified = a.GetBool() },
                    {"source_guid",(a)=>macroElement.SourceGuid = a.GetGuid() },
                    {"bitmap_guid",(a)=>macroElement.Bitmap = a.GetGuid() }
                },
                new()
                {
                    { "text", (n) => { macroElement.Name = n.GetLocaleText(); } },
                    { "script", (n) => { macroElement.Script = n.InnerText; } },
                    { "tooltip", (n) => { macroElement.ToolTip = n.GetLocaleText(); } },
                    { "help_text", (n) => { macroElement.HelpText = n.GetLocaleText(); } },
                    { "menu_text", (n) => { macroElement.MenuText = n.GetLocaleText(); } },
                    { "button_text", (n) => { macroElement.ButtonText = n.GetLocaleText(); } },
                });

            // A macro that cannot be added is logged with its Id, and loading continues.
            if (!workspaceFile.MacroRegister.TryAdd(macroElement))
            {
                Log($"Could not register Macro {macroElement} : {macroElement.Id}");
            }
        }
    }
}
