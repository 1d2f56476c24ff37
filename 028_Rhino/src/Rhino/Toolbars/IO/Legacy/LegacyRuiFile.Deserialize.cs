/*
 * Builds a LegacyRuiFile from a legacy RUI XML document. TryDeserialize maps the root's attributes
 * and child sections onto the file through per-section handler tables. Those handlers fill the
 * file's registers with menus, icons, bitmaps, toolbars, macros and groups. Three resolve passes
 * then run in a fixed order: cut bitmap strips into per-icon images, attach 32x32 images to
 * macros, and swap toolbar macro references for the registered macro objects. The two size-keyed
 * caches are shared serializer state, so they are cleared at the start of each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Eto.Drawing;
using Rhino.UI;

namespace Rhino.Toolbars.IO.Legacy
{
    internal partial class LegacyRuiFileSerializer : LegacyRhinoXmlFileSerializer<LegacyRuiFile>
    {
        /// <summary>
        /// Cache of decoded strip images keyed by tile size, so each strip is decoded once and
        /// reused for every icon cut from it.
        /// </summary>
        private Dictionary<Size, Bitmap> Textures { get; } = new Dictionary<Size, Bitmap>();

        /// <summary>
        /// Raw strip bytes keyed by tile size, filled while the bitmaps section is read and
        /// consumed later by ResolveBitmapTexture; only one strip per size can be held.
        /// </summary>
        private Dictionary<Size, LegacyRBitmap> BitmapBits { get; } = new Dictionary<Size, LegacyRBitmap>();

        /// <summary>
        /// Returns true with a populated file, or false with toolbar left null when the document is
        /// null, the RhinoUI root is missing, or any step throws; the exception message is logged
        /// rather than rethrown.
        /// </summary>
        public override bool TryDeserialize(XmlDocument doc, out LegacyRuiFile toolbar)
        {
            toolbar = null;
            // Clearing both caches first keeps strips from a previously deserialized document from
            // being used to cut this document's icons.
            BitmapBits.Clear();
            Textures.Clear();

            if (doc == null)
            {
                return false;
            }

            var file = new LegacyRuiFile
            {
                OriginalPath = FilePath,
            };

            try
            {
                var toolbarNode = doc.SelectSingleNode("RhinoUI");
                if (toolbarNode == null)
                {
                    Log("RhinoUI XmlNode could not be found on RUI File");
                    return false;
                }

                // Each attribute and child element name maps to a handler that writes into file;
                // the ordered list names bitmaps and macros, the two sections the resolve passes
                // below read from.
                DeserializeWithInstructions(toolbarNode,
                    attribs: new Dictionary<string, Action<XmlAttribute>>
                    {
                        { "major_ver", n => { file.Version = GetMajorVersion(file, n); } },
                        { "minor_ver", n => { file.Version = GetMinorVersion(file, n); } },
                        { "plug_in_guid", n => { file.PlugInId = n.GetGuid(); } },
                        { "guid", n => { file.Id = n.GetGuid(Guid.Empty); } },
                        { "localize", n => { file.Localize = n.GetBool(); } },
                        { "default_language_id", n => { file.DefaultLanguage = n.GetEnum<LegacyLocale>(); } },
                        { "sidebar_one", n => { file.SidebarOne = n.GetGuid(Guid.Empty); } },
                        { "dpi_scale", n => { file.DpiScale = n.GetInt(100); } },
                    },

                    properties: new Dictionary<string, Action<XmlNode>>
                    {
                        { "extend_rhino_menus", n => ExtendedMenuRegister(file, n) },
                        { "menus", n => MenuRegister(file, n) },
                        { "tool_bars", n => ToolbarRegister(file, n) },
                        { "icons", n => IconRegister(file, n) },
                        { "bitmaps", n => BitmapRegister(file, n) },
                        { "macros", n => MacroRegister(file, n) },
                        { "scripts", n => ScriptRegister(file, n) },
                        { "tool_bar_groups", n => ToolbarGroupRegister(file, n) },
                    },

                    ordered: new[] { "bitmaps", "macros" });

                // Order matters: macro images are taken from tiles this pass produces, and toolbar
                // macros are matched against the macro register that the macros section filled.
                ResolveBitmapTexture(file);
                ResolveMacroBitmaps(file);
                ResolveToolbarMacros(file);

                toolbar = file;

                return toolbar != null;
            }
            catch (Exception ex)
            {
                Log(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Rebuilds the version with only the minor component replaced, keeping major, build and
        /// revision; a missing attribute gives minor 0. Example: version 7.0 with minor_ver="3"
        /// becomes 7.3. A negative value makes the Version constructor throw.
        /// </summary>
        private Version GetMinorVersion(LegacyRuiFile toolbar, XmlAttribute attribute)
        {
            int minor = 0;
            if (attribute != null)
            {
                minor = attribute.GetInt();
            }

            return new Version(toolbar.Version.Major, minor, toolbar.Version.Build, toolbar.Version.Revision);
        }

        /// <summary>
        /// Mirror of GetMinorVersion for the major component; since each call copies the other
        /// parts from the current version, major_ver and minor_ver can be applied in either order
        /// without losing each other's value.
        /// </summary>
        private Version GetMajorVersion(LegacyRuiFile toolbar, XmlAttribute attribute)
        {
            int major = 0;
            if (attribute != null)
            {
                major = attribute.GetInt();
            }

            return new Version(major, toolbar.Version.Minor, toolbar.Version.Build, toolbar.Version.Revision);
        }

        public Version GetVersionFromDocument(XmlDocument doc)
        {
            if (!doc.HasChildNodes)
            { 
                return new Version(0,0,0,0);
            }

            var toolbar = new LegacyRuiFile();
            foreach (var node in doc.ChildNodes.OfType<XmlNode>())
            {
                if (node.Name.Equals("RhinoUI"))
                {
                    // Major first, then minor; each call reads the version the previous call
                    // stored, so both values end up in the result.
                    toolbar.Version = GetMajorVersion(toolbar, node.Attributes?.GetNamedItem("major_ver") as XmlAttribute);
                    toolbar.Version = GetMinorVersion(toolbar, node.Attributes?.GetNamedItem("minor_ver") as XmlAttribute);
                    return toolbar.Version;
                }
            }

            return new Version(0, 0, 0, 0);
        }

        /// <summary>
        /// Gives each macro the 32x32 tile image of the icon its bitmap id points to; the icon is
        /// looked up by id in the icon register. Macros whose id has no icon, no 32x32 size, or no
        /// cut image keep their reference unchanged. ResolveBitmapTexture must have run first,
        /// because it is what sets the Image values read here.
        /// </summary>
        private void ResolveMacroBitmaps(LegacyRuiFile file)
        {
            foreach (var macro in file.MacroRegister)
            {
                if(!file.IconRegister.TryGet(macro.Bitmap.Id, out LegacyToolbarBitmap item))
                { continue; }

                if (!item.TryGet(new Eto.Drawing.Size(32, 32), out LegacyToolbarBitmapSize bitmapSize))
                { continue; }

                if (bitmapSize?.Image == null)
                { continue; }

                // The new reference carries the image together with the icon's id, so the link
                // back to the icon survives.
                macro.Bitmap = new LegacyRefResource<Bitmap>(bitmapSize.Image, item.Id);
            }
        }

        /// <summary>
        /// Replaces each toolbar item's left and right macro references, which hold only an id or
        /// an inline stub after parsing, with the full macro registered under that id. Ids not
        /// found in the register leave the reference as it was. A failure on one item is logged and
        /// the loop moves on to the next item.
        /// </summary>
        private void ResolveToolbarMacros(LegacyRuiFile file)
        {
            foreach (var toolbar in file.ToolbarRegister)
            {
                foreach (var toolbarItem in toolbar)
                {
                    try
                    {
                        var left = toolbarItem.LeftMacro.Id;
                        if (file.MacroRegister.TryGet(left, out var leftMacro))
                        {
                            toolbarItem.LeftMacro = new LegacyRefResource<LegacyToolbarMacro>(leftMacro, leftMacro.Id);
                        }

                        var right = toolbarItem.RightMacro.Id;
                        if (file.MacroRegister.TryGet(right, out var rightMacro))
                        {
                            toolbarItem.RightMacro = new LegacyRefResource<LegacyToolbarMacro>(rightMacro, rightMacro.Id);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log(ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Cuts each bitmap icon's image out of the strip for its tile size. Strips are decoded
        /// lazily and cached in Textures. Sizes with no strip bytes are skipped, leaving Image
        /// unset. Each size entry runs inside its own try, so a bad entry is logged without
        /// stopping the others.
        /// </summary>
        private void ResolveBitmapTexture(LegacyRuiFile file)
        {
            var bitmaps = file.IconRegister.OfType<LegacyToolbarBitmap>();
            foreach (var bitmapItem in bitmaps)
            {
                foreach(var sizebitmapItem in bitmapItem)
                {
                    try
                    {
                        if(!Textures.TryGetValue(sizebitmapItem.Size, out var texture))
                        {
                            if (!BitmapBits.TryGetValue(sizebitmapItem.Size, out var btm))
                            { continue; }

                            // Decodes the stored bytes into an image; a decode failure is caught
                            // below and only this size entry is skipped.
                            texture = new Bitmap(btm.Bytes);

                            if (Textures.ContainsKey(sizebitmapItem.Size))
                            { continue; }

                            Textures.Add(sizebitmapItem.Size, texture);
                        }

                        // Tiles are treated as square using the width alone, and laid out left to
                        // right and then top to bottom. Example: a 16 px tile in a 160 px wide
                        // strip gives 10 columns, so index 23 maps to column 3, row 2, and the
                        // copy starts at pixel (48, 32).
                        var width = sizebitmapItem.Size.Width;
                        // A strip narrower than one tile gives zero columns, and the modulo below
                        // then throws DivideByZeroException, which the catch logs.
                        var columns = texture.Width / width;
                        // A negative index, such as the -1 recorded when an item has no usable
                        // index, gives negative source coordinates.
                        var space = sizebitmapItem.Index;

                        var col = space % columns;
                        var row = space / columns;

                        var stx = col * width;
                        var sty = row * width;

                        // Each tile is copied pixel by pixel into a fresh 32-bit RGBA bitmap, so
                        // the result owns its pixels and no longer refers to the shared strip.
                        var bitmap = new Bitmap(width, width, PixelFormat.Format32bppRgba);
                        using (var destination = bitmap.Lock())
                        {
                            using (var source = texture.Lock())
                            {
                                for (var y = 0; y < width; y++)
                                {
                                    for (var x = 0; x < width; x++)
                                    {
                                        var color = source.GetPixel(stx + x, sty + y);
                                        destination.SetPixel(x, y, color);
                                    }
                                }
                            }

                            sizebitmapItem.Image = bitmap;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log(ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a LegacyLink from a node's guid, modified, source_guid and style attributes,
        /// using the same handler-table pattern as the other loaders.
        /// </summary>
        private LegacyLink GetLink(XmlNode node)
        {
            var link = new LegacyLink();

            DeserializeWithInstructions(node,
                attribs: new Dictionary<string, Action<XmlAttribute>>()
                {
                    { "guid", a => { link.Id = a.GetGuid("guid"); } },
                    { "modified", a => { link.Modified = a.GetBool("modified"); } },
                    { "source_guid", a => { link.SourceGuid = a.GetGuid("source_guid"); } },
                    { "style", a => { link.Style = a.GetEnum<LegacyLinkStyle>("link_style"); } },
                });

            return link;
        }

        /// <summary>
        /// Reads each menu child of extend_rhino_menus into the extended-menu register, which is
        /// kept apart from the regular menu register.
        /// </summary>
        private void ExtendedMenuRegister(LegacyRuiFile ruiFile, XmlNode manyMenusNode)
        {
            DeserializeWithInstructions(manyMenusNode,
                properties: new Dictionary<string, Action<XmlNode>>
                {
                    { "menu", n => LoadExtendedMenu(n, ruiFile) },
                });
        }

        private void LoadExtendedMenu(XmlNode menuNode, LegacyRuiFile ruiFile)
        {
            var menu = DeserializeMenu(menuNode);

            // TryAdd's result is ignored here, so a menu the register refuses is dropped without a
            // log entry.
            ruiFile.ExtendedMenuRegister.TryAdd(menu);
        }

        /// <summary>
        /// Reads each menu child of the menus section into the file's regular menu register.
        /// </summary>
        private void MenuRegister(LegacyRuiFile ruiFile, XmlNode manyMenusNode)
        {
            DeserializeWithInstructions(manyMenusNode,
                properties: new Dictionary<string, Action<XmlNode>>
                {
                    { "menu", n => LoadMenu(n, ruiFile) },
                });
        }

        private void LoadMenu(XmlNode menuNode, LegacyRuiFile ruiFile)
        {
            var menu = DeserializeMenu(menuNode);

            ruiFile.MenuRegister.TryAdd(menu);
        }

        /// <summary>
        /// Parses one menu element. A nested menu child is parsed recursively by this same method
        /// and stored in Menu, and menu_item children are added to this menu. ExtendRhinoMenu
        /// stores the raw attribute text, or an empty string.
        /// </summary>
        private LegacyMenu DeserializeMenu(XmlNode menuNode)
        {
            var menu = new LegacyMenu();
            DeserializeWithInstructions(menuNode,
                        attribs: new Dictionary<string, Action<XmlAttribute>>
                        {
                            { "guid", a => { menu.Id = a.GetGuid("guid"); } },
                            { "platforms", a => { menu.Platforms = a.GetEnum<LegacyXmlFilePlatform>(); } },
                            { "ExtendRhinoMenu", a => { menu.ExtendRhinoMenu = a.Value?.ToString() ?? string.Empty; } },
                        },

                        properties: new Dictionary<string, Action<XmlNode>>
                        {
                            { "text", a => { menu.Name = a.GetLocaleText(); } },
                            { "menu", a => { menu.Menu = DeserializeMenu(a); } },
                            { "menu_item", a => LoadMenuItem(a, menu)},
                        });
            return menu;
        }

        /// <summary>
        /// Parses one menu_item and adds it to the menu; the result of TryAdd is not checked.
        /// </summary>
        private void LoadMenuItem(XmlNode itemNode, LegacyMenu menu)
        {
            var item = DeserializeMenuItem(itemNode);
            menu.TryAdd(item);
        }

        /// <summary>
        /// Menu items keep only macro and macro library ids; nothing in this file resolves them to
        /// macro objects.
        /// </summary>
        private LegacyMenuItem DeserializeMenuItem(XmlNode itemNode)
        {
            var item = new LegacyMenuItem();

            DeserializeWithInstructions(itemNode,
                        attribs: new Dictionary<string, Action<XmlAttribute>>
                        {
                            { "guid", a => { item.Id = a.GetGuid("guid"); } },
                            { "platforms", a => { item.Platforms = a.GetEnum<LegacyXmlFilePlatform>(); } },
                            { "item_type", a => { item.ItemType = a.GetEnum<LegacyToolbarMenuItemType>(); } },
                            { "ExtendRhinoMenu", a => { item.ExtendRhinoMenu = a.Value?.ToString() ?? string.Empty; } },
                        },
                        properties: new Dictionary<string, Action<XmlNode>>
                        {
                            { "text", a => { item.Name = a.GetLocaleText(); } },
                            { "macro_id", a => { item.Macro = a.GetGuid(); } },
                            { "macro_lib_id", a => { item.MacroLib = a.GetGuid(); } },
                        });

            return item;
        }

        /// <summary>
        /// Reads each icon child of the icons section into the icon register as an SVG icon.
        /// </summary>
        private void IconRegister(LegacyRuiFile ruiFile, XmlNode manyIconsNode)
        {
            DeserializeWithInstructions(manyIconsNode,
                properties: new Dictionary<string, Action<XmlNode>>
                {
                    { "icon", n => LoadIcon(n, ruiFile) },
                });
        }

        /// <summary>
        /// Accepts both element forms for the dark and light images. dark_svg and light_svg take
        /// the element's text, while dark and light take InnerXml, which keeps embedded markup such
        /// as an inline svg element that InnerText would strip to bare text. Every png child adds
        /// one more entry to PngBytes.
        /// </summary>
        private void LoadIcon(XmlNode iconNode, LegacyRuiFile ruiFile)
        {
            var icon = new LegacyToolbarSvgIcon();
            DeserializeWithInstructions(iconNode,
                attribs: new Dictionary<string, Action<XmlAttribute>>
                {
                    { "guid", a => { icon.Id = a.GetGuid("guid"); } },
                    { "source_guid", a => { icon.SourceGuid = a.GetGuid("guid"); } },
                    { "modified", a => { icon.Modified = a.GetBool("modified"); } },
                    { "name", a => { icon.SvgName = a.InnerText; } },
                },

                properties: new Dictionary<string, Action<XmlNode>>
                {
                    { "dark_svg", a => { icon.DarkSvg = a.InnerText ?? string.Empty; } },
                    { "light_svg", a => { icon.LightSvg = a.InnerText ?? string.Empty; } },

                    { "dark", a => { icon.DarkSvg = a.InnerXml ?? string.Empty; } },
                    { "light", a => { icon.LightSvg = a.InnerXml ?? string.Empty; } },

                    { "svg_name", a =>  { icon.SvgName = a.InnerText; } },

                    { "png", a =>  
                        {
                            var png = new LegacyRBitmap(a.InnerText);
                            icon.PngBytes.Add(png);
                        }
                    },
                });

            // First Pass
            if (!ruiFile.IconRegister.TryAdd(icon))
            {
                ruiFile.IconRegister.TryAdd(icon);
                Log($"Could not register Icon {icon} : {icon.Id}");
            }
        }

        /// <summary>
        /// Maps each bitmap size section to a square tile size. medium_bitmap and normal_bitmap
        /// both map to 24 px, so they share one strip slot in BitmapBits.
        /// </summary>
        private void BitmapRegister(LegacyRuiFile ruiFile, XmlNode node)
        {
            DeserializeWithInstructions(node,
                properties: new Dictionary<string, Action<XmlNode>>
                {
                    { "small_bitmap", n => DeserializeBitmaps(ruiFile, n, 16, 16) },
                    { "medium_bitmap", n => DeserializeBitmaps(ruiFile, n, 24, 24) },
                    { "normal_bitmap", n => DeserializeBitmaps(ruiFile, n, 24, 24) },
                    { "large_bitmap", n => DeserializeBitmaps(ruiFile, n, 32, 32) },
                });
        }

        /// <summary>
        /// A size section holds bitmap_item entries, which place an icon in the strip, and a bitmap
        /// entry holding that size's strip image bytes.
        /// </summary>
        private void DeserializeBitmaps(LegacyRuiFile file, XmlNode iconNode, int width, int height)
        {
            DeserializeWithInstructions(iconNode,
                properties: new Dictionary<string, Action<XmlNode>>
                {
                    { "bitmap_item", n => LoadBitmapItem(file, n, width, height) },
                    { "bitmap", n => LoadBitmapBytes(file, n, width, height) },
                });
        }

        /// <summary>
        /// Each bitmap_item produces an icon with exactly one size entry, recording where in the
        /// strip its tile sits; ResolveBitmapTexture later fills that entry's image.
        /// </summary>
        private void LoadBitmapItem(LegacyRuiFile file, XmlNode bitmapItemNode, int width, int height)
        {
            var icon = new LegacyToolbarBitmap();
            var size = new LegacyToolbarBitmapSize
            {
                Width = width,
                Height = height,
            };

            DeserializeWithInstructions(bitmapItemNode,
                attribs: new Dictionary<string, Action<XmlAttribute>>
                {
                    { "guid", a => { icon.Id = a.GetGuid("guid"); } },
                    { "index", a => { size.Index = a.GetInt("index", -1); } },
                });

            icon.AddIcon(size);

            // First Pass
            if (!file.IconRegister.TryAdd(icon))
            {
                file.IconRegister.TryAdd(icon);
                Log($"Could not register Bitmap {icon} : {icon.Id}");
            }
        }

        /// <summary>
        /// Dictionary.Add throws on a size already present, so only the first strip for a size is
        /// kept; later ones, including a normal strip after a medium one, are logged and ignored.
        /// </summary>
        private void LoadBitmapBytes(LegacyRuiFile file, XmlNode bitmapNode, int width, int height)
        {
            try
            {
                BitmapBits.Add(new Eto.Drawing.Size(width, height), new LegacyRBitmap(bitmapNode.InnerText));
            }
            catch (Exception ex)
            {
                Log(ex.Message);
            }
        }

        /// <summary>
        /// Reads each tool_bar child of the tool_bars section into the toolbar register.
        /// </summary>
        private void ToolbarRegister(LegacyRuiFile ruiFile, XmlNode toolbarsNode)
        {
            DeserializeWithInstructions(toolbarsNode,
                properties: new Dictionary<string, Action<XmlNode>>
                {
                    { "tool_bar", toolbarNode => LoadToolbar(ruiFile, toolbarNode) },
                });
        }

        /// <summary>
        /// bitmap_guid and bitmap_id both set Bitmap, so either spelling works. Items may appear
        /// directly under the toolbar or wrapped in tool_bar_items, and both routes go through
        /// LoadToolbarItem. deleted_items is mapped to an empty action, so its contents are never
        /// read.
        /// </summary>
        private void LoadToolbar(LegacyRuiFile ruiFile, XmlNode toolbarNode)
        {
            var toolbarElement = new LegacyToolbar();
            DeserializeWithInstructions(toolbarNode,
                attribs: new Dictionary<string, Action<XmlAttribute>>
                {
                    { "guid", a => { toolbarElement.Id = a.GetGuid(); } },
                    { "modified", a => { toolbarElement.Modified = a.GetBool(); } },
                    { "source_guid", a => { toolbarElement.SourceGuid = a.GetGuid(); } },
                    { "LastTornOffSize", a => { toolbarElement.LastTornOffSize = a.GetSize(); } },
                    { "bitmap_guid", a => { toolbarElement.Bitmap = a.GetGuid(); } },
                    { "bitmap_id", a => { toolbarElement.Bitmap = a.GetGuid(); } },
                    { "platforms", a => { toolbarElement.Platforms = a.GetEnum<LegacyXmlFilePlatform>(); } },
                    { "item_display_style", a => { toolbarElement.ItemDisplayStyle = a.GetEnum<LegacyItemDisplayStyle>(); } },
                    { "ImportedFromFileGuid", a => { toolbarElement.ImportedFromFileGuid = a.GetGuid(); } },
                    { "ImportedFromItemGuid", a => { toolbarElement.ImportedFromItemGuid = a.GetGuid(); } },
                },
                properties: new Dictionary<string, Action<XmlNode>>
                {
                    { "text", toolbarItemNode => { toolbarElement.Name = toolbarItemNode.GetLocaleText(); } },
                    { "deleted_items", n => { } },
                    { "tool_bar_items", toolbarItemNode => LoadToolbarItems(toolbarElement, toolbarItemNode) },
                    { "tool_bar_item", toolbarItemNode => LoadToolbarItem(toolbarElement, toolbarItemNode) },
                });

            // First Pass
            if (!ruiFile.ToolbarRegister.TryAdd(toolbarElement))
            {
                ruiFile.ToolbarRegister.TryAdd(toolbarElement);
                Log($"Could not register Toolbar {toolbarElement} : {toolbarElement.Id}");
            }
        }

        /// <summary>
        /// Unwraps a tool_bar_items container and passes each tool_bar_item it holds to
        /// LoadToolbarItem.
        /// </summary>
        private void LoadToolbarItems(LegacyToolbar toolbar, XmlNode toolbarItemsNode)
        {
            DeserializeWithInstructions(toolbarItemsNode,
                properties: new Dictionary<string, Action<XmlNode>>
                {
                    { "tool_bar_item", toolbarItemNode => LoadToolbarItem(toolbar, toolbarItemNode) },
                });
        }

        /// <summary>
        /// Macros arrive either as left_macro/right_macro elements, parsed into stub macros that
        /// carry an id, or as left_macro_id/right_macro_id elements that carry only a guid.
        /// ResolveToolbarMacros later swaps either form for the registered macro with that id. link
        /// children are read by an empty action and ignored.
        /// </summary>
        private void LoadToolbarItem(LegacyToolbar toolbar, XmlNode toolbarItemNode)
        {
            var toolbarItem = new LegacyToolbarItem();

            DeserializeWithInstructions(toolbarItemNode,
                attribs: new Dictionary<string, Action<XmlAttribute>>
                {
                    { "guid", a => { toolbarItem.Id = a.GetGuid("guid"); } },
                    { "modified", a => { toolbarItem.Modified = a.GetBool("modified"); } },
                    { "source_guid", a => { toolbarItem.SourceGuid = a.GetGuid("source_guid"); } },
                    { "display_style", a => { toolbarItem.DisplayStyle = a.GetEnum<LegacyItemDisplayStyle>(); } },
                    { "display_style_from_parent", a => { toolbarItem.DisplayStyleFromParent = a.GetBool(); } },
                    { "button_display_mode", a => { toolbarItem.DisplayMode = a.GetEnum<LegacyButtonDisplayMode>(); } },
                    { "platforms", a => { toolbarItem.Platforms = a.GetEnum<LegacyXmlFilePlatform>(); } },
                    { "button_style", a => { toolbarItem.ButtonStyle = a.GetEnum<LegacyButtonStyle>(); } },
                },
                properties: new Dictionary<string, Action<XmlNode>>
                {
                    { "left_macro", toolbarItemMacro => LoadToolbarMacro(toolbarItem, toolbarItemMacro, left: true) },
                    { "right_macro", toolbarItemMacro => LoadToolbarMacro(toolbarItem, toolbarItemMacro, left: false) },
                    { "left_macro_id", toolbarItemMacroId => { toolbarItem.LeftMacro = toolbarItemMacroId.GetGuid(); } },
                    { "right_macro_id", toolbarItemMacroId => { toolbarItem.RightMacro = toolbarItemMacroId.GetGuid(); } },
                    { "link", n => { } },
                    { "text", textNode => { toolbarItem.Name = textNode.GetLocaleText(); } },
                });

            // Items are appended without any duplicate check, in the order they are handed over.
            toolbar.Add(toolbarItem);
        }

        /// <summary>
        /// Builds a stub macro from just guid, modified and source_guid; script, text and tooltips
        /// come only from the registered macro that replaces this stub after parsing.
        /// </summary>
        private void LoadToolbarMacro(LegacyToolbarItem toolbarItem, XmlNode toolbarItemMacro, bool left)
        {
            var macroItem = new LegacyToolbarMacro();
            DeserializeWithInstructions(toolbarItemMacro,
                attribs: new Dictionary<string, Action<XmlAttribute>>
                {
                    { "guid", a => { macroItem.Id = a.GetGuid("guid"); } },
                    { "modified", a => { macroItem.Modified = a.GetBool("modified"); } },
                    { "source_guid", a => { macroItem.SourceGuid = a.GetGuid("source_guid"); } },
                });
            if (left) toolbarItem.LeftMacro = new LegacyRefResource<LegacyToolbarMacro>(macroItem, macroItem.Id);
            else toolbarItem.RightMacro = new LegacyRefResource<LegacyToolbarMacro>(macroItem, macroItem.Id);
        }

        /// <summary>
        /// macro_item and macro are two accepted spellings for the same element; both go through
        /// LoadMacro into the macro register.
        /// </summary>
        private void MacroRegister(LegacyRuiFile ruiFile, XmlNode macrosNode)
        {
            DeserializeWithInstructions(macrosNode,
                properties: new Dictionary<string, Action<XmlNode>>
                {
                    { "macro_item", n => LoadMacro(n, ruiFile) },
                    { "macro", n => LoadMacro(n, ruiFile) },
                });
        }

        /// <summary>
        /// The scripts section is visited with empty handler tables, so none of its contents are
        /// stored on the file.
        /// </summary>
        private void ScriptRegister(LegacyRuiFile file, XmlNode macrosNode)
        {
            DeserializeWithInstructions(macrosNode,
                properties: new Dictionary<string, Action<XmlNode>>
                {
                });
        }

        private void ToolbarGroupRegister(LegacyRuiFile ruiFile, XmlNode registerNode)
        {
            DeserializeWithInstructions(registerNode,
                attribs: new Dictionary<string, Action<XmlAttribute>>
                {
                },
                properties: new Dictionary<string, Action<XmlNode>>
                {
                    { "tool_bar_group", n => ToolbarGroup(ruiFile, n) },
                });
        }

        /// <summary>
        /// Builds one toolbar group from its attributes, its items and its dock bar info.
        /// single_file passes true to GetBool while the other flags pass nothing. A group the
        /// register refuses is logged and dropped.
        /// </summary>
        private void ToolbarGroup(LegacyRuiFile ruiFile, XmlNode groupNode)
        {
            var groupElement = new LegacyToolbarGroup();
            DeserializeWithInstructions(groupNode,
                attribs: new Dictionary<string, Action<XmlAttribute>>
                {
                    { "guid", a => { groupElement.Id = a.GetGuid(); } },
                    { "modified", a => { groupElement.Modified = a.GetBool(); } },
                    { "source_guid", a => { groupElement.SourceGuid = a.GetGuid(); } },
                    { "dock_bar_guid32", a => { groupElement.DockBar32 = a.GetGuid(); } },
                    { "dock_bar_guid64", a => { groupElement.DockBar64 = a.GetGuid(); } },
                    { "active_tool_bar_group", a => { groupElement.ActiveToolbarGroup = a.GetGuid(); } },
                    { "single_file", a => { groupElement.SingleFile = a.GetBool(true); } },
                    { "hide_single_tab", a => { groupElement.HideSingleTab = a.GetBool(); } },
                    { "point_floating", a => { groupElement.PointFloating = a.GetPointF(); } },
                },
                properties: new Dictionary<string, Action<XmlNode>>
                {
                    { "text", n => { groupElement.Name = n.GetLocaleText(); } },
                    { "tool_bar_group_item", n => LoadToolbarGroupItem(groupElement, n) },
                    { "dock_bar_info", n => { groupElement.DockBarInfo = LoadInfo(n); } },
                });

            if (!ruiFile.ToolbarGroupsRegister.TryAdd(groupElement))
            {
                Log($"Could not register ToolbarGroup {groupElement} : {groupElement.Id}");
            }
        }

        /// <summary>
        /// Collects dock bar layout values into a new LegacyDockBarInfo. The integer fields pass -1
        /// to GetInt, and points, rectangles and sizes go through their own attribute readers.
        /// </summary>
        private LegacyDockBarInfo LoadInfo(XmlNode infoNode)
        {
            var dockBarInfo = new LegacyDockBarInfo();

            DeserializeWithInstructions(infoNode,
                attribs: new Dictionary<string, Action<XmlAttribute>>
                {
                    { "dpi_scale", n => { dockBarInfo.DpiScale = n.GetInt(-1); } },
                    { "dock_bar", n => { dockBarInfo.DockBar = n.GetBool(); } },
                    { "docking", n => { dockBarInfo.Docking = n.GetBool(); } },
                    { "horz", n => { dockBarInfo.Horizontal = n.GetBool(); } },
                    { "visible", n => { dockBarInfo.Visible = n.GetBool(); } },
                    { "floating", n => { dockBarInfo.Floating = n.GetBool(); } },
                    { "mru_float_style", n => { dockBarInfo.MruFloatStyle = n.GetEnum<LegacyMruFloatStyle>(); } },
                    { "bar_id", n => { dockBarInfo.BarId = n.GetInt(-1); } },
                    { "mru_width", n => { dockBarInfo.MruWidth = n.GetInt(-1); } },
                    { "point_pos", n => { dockBarInfo.PointPosition = n.GetPointF(); } },
                    { "float_point", n => { dockBarInfo.FloatPoint = n.GetPointF(); } },
                    { "rect_mru_dock_pos", n => { dockBarInfo.MruDockBounds = n.GetRectangleF(); } },
                    { "dock_location_u", n => { dockBarInfo.DockLocationU = n.GetInt(-1); } },
                    { "dock_location", n => { dockBarInfo.DockLocation = n.GetPointF(); } },
                    { "float_size", n => { dockBarInfo.FloatSize = n.GetSize(); } },
                },
                properties: new Dictionary<string, Action<XmlNode>>
                {
                });

            return dockBarInfo;
        }

        /// <summary>
        /// major_version and minor_version both overwrite the whole Version through GetVersion, so
        /// whichever is handled last decides the stored value. tool_bar_id links the item to a
        /// toolbar only by guid.
        /// </summary>
        private void LoadToolbarGroupItem(LegacyToolbarGroup groupElement, XmlNode itemNode)
        {
            var groupItem = new LegacyToolbarGroupItem();

            DeserializeWithInstructions(itemNode,
                attribs: new Dictionary<string, Action<XmlAttribute>>
                {
                    { "guid", a => { groupItem.Id = a.GetGuid(); } },
                    { "modified", a => { groupItem.Modified = a.GetBool(); } },
                    { "source_guid", a => { groupItem.SourceGuid = a.GetGuid(); } },
                    { "major_version", a => { groupItem.Version = a.GetVersion(); } },
                    { "minor_version", a => { groupItem.Version = a.GetVersion(); } },
                },
                properties: new Dictionary<string, Action<XmlNode>>
                {
                    { "text", n => { groupItem.Name = n.GetLocaleText(); } },
                    { "tool_bar_id", n => { groupItem.Toolbar = n.GetGuid(); } },
                    { "sidebar", n => { groupItem.Sidebar = n.GetGuid("guid"); } },
                });

            if (!groupElement.TryAdd(groupItem))
            {
                Log($"Could not register ToolbarGroup {groupItem}: {groupItem.Id}");
            }
        }

        /// <summary>
        /// Builds a full macro from its attributes and localized text children, then adds it to the
        /// macro register. bitmap_guid and bitmap_id both set the bitmap reference that
        /// ResolveMacroBitmaps later turns into an image. A macro whose register add fails is
        /// logged and dropped, so toolbar references to its id stay unresolved.
        /// </summary>
        private void LoadMacro(XmlNode macroNode, LegacyRuiFile ruiFile)
        {
            var macroElement = new LegacyToolbarMacro();
            DeserializeWithInstructions(macroNode,
                attribs: new Dictionary<string, Action<XmlAttribute>>
                {
                    { "guid", a => { macroElement.Id = a.GetGuid(); } },
                    { "modified", a => { macroElement.Modified = a.GetBool(); } },
                    { "source_guid", a => { macroElement.SourceGuid = a.GetGuid(); } },
                    { "bitmap_guid", a => { macroElement.Bitmap = a.GetGuid(); } },
                    { "bitmap_id", a => { macroElement.Bitmap = a.GetGuid(); } },
                    { "platforms", a => { macroElement.Platforms = a.GetEnum<LegacyXmlFilePlatform>(); } },
                    { "ImportedFromFileGuid", a => { macroElement.ImportedFromFileGuid = a.GetGuid(); } },
                    { "ImportedFromItemGuid", a => { macroElement.ImportedFromItemGuid = a.GetGuid(); } },
                },
                properties: new Dictionary<string, Action<XmlNode>>
                {
                    { "text", n => { macroElement.Name = n.GetLocaleText(); } },
                    { "script", n => { macroElement.Script = n.InnerText; } },
                    { "tooltip", n => { macroElement.ToolTip = n.GetLocaleText(); } },
                    { "help_text", n => { macroElement.HelpText = n.GetLocaleText(); } },
                    { "menu_text", n => { macroElement.MenuText = n.GetLocaleText(); } },
                    { "button_text", n => { macroElement.ButtonText = n.GetLocaleText(); } },
                });

            if(!ruiFile.MacroRegister.TryAdd(macroElement))
            {
                Log($"Could not register Macro {macroElement} : {macroElement.Id}");
            }
        }
    }
}
