/*
 * Builds a floating window for editing viewport display styles (Guises), plus the icon table its
 * rows use. The form wraps a GuiseEditorControl in a scroll panel and passes the control's change
 * notifications on as its own GuisesChanged event, carrying the current Guises. Menu items swap
 * the editor's Guises for a built-in preset or a `.ghstyle` file, or write the current Guises to a
 * file. The Custom submenu is rebuilt each time it opens, from a listing of the styles folder.
 * GuiseIcons keeps fourteen row icons in an array indexed by IconId cast to int, and finds a row
 * by vertical position using each icon's Box.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Grasshopper2.Documentation;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Extensions;
using GrasshopperIO;
using Rhino.Runtime;
using Eto.Drawing;
using Eto.Forms;
using DialogResult = Eto.Forms.DialogResult;

namespace Grasshopper2.Display.UI
{
    internal sealed class GuiseEditorForm : Form
    {
        /// <summary>
        /// The one editor that owns the Guises being edited; the Guises property and every load
        /// path read or write through it.
        /// </summary>
        private readonly GuiseEditorControl _editor;
        
        /// <summary>
        /// Opens the form without blocking, owned by parent when one is given, and returns it so
        /// the caller can subscribe to GuisesChanged or read Guises.
        /// </summary>
        public static GuiseEditorForm Show(Guises guises, Window? parent = null)
        {
            var form = new GuiseEditorForm(guises)
            {
                Title = "Grasshopper Display Styling", Width = 600,
                Owner = parent
            };
            form.Show();

            return form;
        }
        public GuiseEditorForm(Guises guises)
        {
            // CreateMenu runs before _editor is assigned; this only works because the Help lambda
            // reads _editor when the item is clicked, not when the menu is built.
            Menu = CreateMenu();
            ShowInTaskbar = false;
            Maximizable = false;
            Minimizable = false;
            MinimumSize = new Size(600, 200);

            _editor = new GuiseEditorControl(guises);
            // Raises the change again with the form as sender and the editor's current Guises as
            // argument, so listeners never need to touch the inner control.
            _editor.GuisesChanged += (_, _) =>
            {
                GuisesChanged?.Invoke(this, _editor.Guises);
            };
            // Width stretches with the window but height does not, so rows keep their natural
            // height and scroll vertically once taller than the window.
            Content = new Scrollable {Content = _editor, ExpandContentHeight = false, ExpandContentWidth = true};
        }

        /// <summary>
        /// Builds the Defaults, Custom and Help submenus, plus a Settings submenu that is only
        /// attached on macOS.
        /// </summary>
        private MenuBar CreateMenu()
        {
            var settingsMenu = new SubMenuItem {Text = "Settings"};
            settingsMenu.Items.Add(Cmd.Create("Chickens", "nobody here but us chickens.",
                (_, _) =>
                {

                }));
            
            var defaultsMenu = new SubMenuItem {Text = "Defaults", ToolTip = "Show the default Grasshopper 2.0 display styles."};
            // Each preset item replaces the editor's whole Guises with a value from Defaults; no
            // file is read.
            defaultsMenu.Items.Add(Cmd.Create("Grasshopper 2 Default", "Standard display style for Grasshopper 2.0",
                (_, _) => { LoadGuises(Defaults.GrasshopperDefault); }));
            defaultsMenu.Items.Add(Cmd.Create("Grasshopper 1 Default", "Standard display style for Grasshopper 1.0",
                (_, _) => { LoadGuises(Defaults.GrasshopperOne); }));
            
            defaultsMenu.Items.AddSeparator();
            
            defaultsMenu.Items.Add(Cmd.Create("Monet", "A very faint, foggy style with minimal colours and thicknesses.",
                (_, _) => { LoadGuises(Defaults.GrasshopperMonet); }));
            defaultsMenu.Items.Add(Cmd.Create("Matisse", "Modified standard style with a particular focus on natural vs. trimmed faces.",
                (_, _) => { LoadGuises(Defaults.GrasshopperMatisse); }));
            defaultsMenu.Items.Add(Cmd.Create("Bolyai", "Modified standard style with a particular focus on planar vs. curved faces.",
                (_, _) => { LoadGuises(Defaults.GrasshopperBolyai); }));
            defaultsMenu.Items.Add(Cmd.Create("Shannon", "An information dense style with many different colours and properties.",
                (_, _) => { LoadGuises(Defaults.GrasshopperShannon); }));
            defaultsMenu.Items.AddSeparator();
            
            defaultsMenu.Items.Add(Cmd.Create("Calm", "A style with a predominantly green palette",
                (_, _) => { LoadGuises(Defaults.GrasshopperCalm); }));
            defaultsMenu.Items.Add(Cmd.Create("Cool", "A style with a predominantly blue palette.",
                (_, _) => { LoadGuises(Defaults.GrasshopperCool); }));
            defaultsMenu.Items.Add(Cmd.Create("Cold", "A style with a predominantly cyan palette.",
                (_, _) => { LoadGuises(Defaults.GrasshopperCold); }));
            defaultsMenu.Items.Add(Cmd.Create("Cozy", "A style with a predominantly warm palette.",
                (_, _) => { LoadGuises(Defaults.GrasshopperCozy); }));
            
            var customMenu = new SubMenuItem {Text = "Custom", ToolTip = "Load previously saved, custom styles."};
            // Custom starts with no items; CustomOpeningHandler fills it on every opening, so
            // files added to the styles folder since the last opening are listed.
            customMenu.Opening += CustomOpeningHandler;

            var helpMenu = new SubMenuItem {Text = "Help"};
            helpMenu.Items.Add(Cmd.Create("Explanation", "Explain this interface to me.",
                (_, _) => _editor.ShowTips()));
            helpMenu.Items.Add(Cmd.Create("Documentation", "Show the documentation for display settings.",
                (_, _) => Docs.ShowTopicInNewWindow("Viewport Display")));
            
            MenuBar output = new MenuBar {IncludeSystemItems = MenuBarSystemItems.None};
            // On macOS four submenus are attached, Settings first; on other platforms Settings is
            // left out.
            if (HostUtils.RunningOnOSX)
            {
                output.Items.AddRange(new[] { settingsMenu, defaultsMenu, customMenu, helpMenu });
            }
            else
            {
                output.Items.AddRange(new[] { defaultsMenu, customMenu, helpMenu });
            }
            
            return output;
        }

        /// <summary>
        /// Needs the submenu as sender to rebuild it; any other sender is ignored. Clearing first
        /// keeps repeated openings from stacking duplicate items.
        /// </summary>
        private void CustomOpeningHandler(object? sender, EventArgs e)
        {
            if (sender is not SubMenuItem menu) return;
            menu.Items.Clear();
            
            menu.Items.Add(Cmd.Create("Import…", "Load a custom style from a file.",
                (_, _) =>
                {
                    ImportCustomStyle();
                }));
                    
            menu.Items.Add(Cmd.Create("Export…", "Save the current style to a file.",
                (_, _) =>
                {
                    ExportCustomStyle();
                }));
            
            menu.Items.AddSeparator();
            
            menu.Items.Add(Cmd.Create("Store…", "Store the currently loaded style.",
                (_, _) =>
                {
                    StoreCustomStyle();
                }));
            menu.Items.Add(Cmd.Create("Folder…", "Open the custo style folder.",
                (_, _) =>
                {
                    OpenStyleFolder();
                }));
            
            menu.Items.AddLabel("······································");
            // Lists only files ending in `.ghstyle` directly inside the styles folder; each
            // becomes one load item under the dotted label.
            var savedFiles = Directory.GetFiles(Folders.DisplayStylesFolder, "*.ghstyle");
            if (savedFiles.IsNullOrEmpty())
            {
                menu.Items.AddLabel("No styles yet…");
            }
            else
            {
                // Each item is named after its file name without the extension, e.g.
                // `Night.ghstyle` shows as `Night`. The foreach variable is fresh on each pass, so
                // every lambda loads its own file.
                foreach (var file in savedFiles)
                {
                    var name = Path.GetFileNameWithoutExtension(file);
                    menu.Items.Add(Cmd.Create(name, $"Load the '{name}' user style.",
                        (_, _) => { LoadGuises(file); }));
                }
            }
        }

        /// <summary>
        /// Raised with the editor's current Guises whenever the inner editor reports a change.
        /// </summary>
        public event EventHandler<Guises>? GuisesChanged;
        
        /// <summary>
        /// Passes straight through to the editor; setting it does the same as LoadGuises(Guises).
        /// </summary>
        public Guises Guises
        {
            get => _editor.Guises;
            set => _editor.Guises = value;
        }

        /// <summary>
        /// Asks for a single `.ghstyle` file; a cancelled dialog changes nothing, otherwise the
        /// file goes through LoadGuises(string).
        /// </summary>
        private void ImportCustomStyle()
        {
            var ofd = new OpenFileDialog
            {
                Title = "Select a Grasshopper display styling theme to load",
                MultiSelect = false
            };
            ofd.Filters.Add(new FileFilter("Grasshopper Styling", ".ghstyle"));
            if (ofd.Show() != DialogResult.Ok) return;
            LoadGuises(ofd.FileName);
        }
        
        /// <summary>
        /// Writes the current Guises to the chosen path; nothing is written if the dialog is not
        /// confirmed.
        /// </summary>
        private void ExportCustomStyle()
        {
            var sfd = new SaveFileDialog()
            {
                Title = "Export the current display styling theme"
            };
            sfd.Filters.Add(new FileFilter("Grasshopper Styling", ".ghstyle"));
            if (sfd.Show() != DialogResult.Ok) return;
            IO.WriteStorableToFile(Guises, sfd.FileName);
        }
        
        private void OpenStyleFolder()
        {
            Folders.ShowDirectoryInOsFileViewer(Folders.DisplayStylesFolder);
        }

        /// <summary>
        /// Suggests a free default name, lets the user edit it, and writes the current Guises into
        /// the styles folder, asking before replacing an existing file.
        /// </summary>
        private void StoreCustomStyle()
        {
            var folder = Folders.DisplayStylesFolder;
            var allFiles = Directory.GetFiles(folder, "*.ghstyle");

            // Picks the first `style N` with no matching file, counting N from 1. With `style
            // 1.ghstyle` and `style 2.ghstyle` present, N=1 and N=2 conflict and N=3 breaks out,
            // giving `style 3`.
            var styleName = "style 1";
            for (var i = 1; i < int.MaxValue; i++)
            {
                styleName = "style " + i;
                bool conflict = false;
                for (int j = 0; j < allFiles.Length; j++)
                {
                    // The match ignores case, so a file named `Style 1.ghstyle` also rules out
                    // `style 1`.
                    if (string.Equals(Path.GetFileNameWithoutExtension(allFiles[j]), styleName, 
                            StringComparison.InvariantCultureIgnoreCase))
                    {
                        conflict = true;
                        break;
                    }
                }
                if (!conflict) break;
            }
            
            // Returns true only when the user accepts, and writes the edited text back into
            // styleName, which then builds the store path.
            if (global::Rhino.UI.Dialogs.ShowEditBox("Custom Style Name", "Specify a name for this custom display style.", styleName, false,
                    out styleName))
            {
                var storePath = folder + styleName + ".ghstyle";
                // Only an existing file with the same path triggers the replace prompt; a new name
                // is written straight away.
                if (File.Exists(storePath))
                {
                    // Ok leaves the switch and writes. No or Retry starts StoreCustomStyle again
                    // with a fresh folder listing and default name, then returns so this call
                    // writes nothing. Cancel or Abort returns without writing. Any result not
                    // listed also leaves the switch and writes.
                    switch (MessageBox.Show("Style Conflict",
                                "A custom style with this name already exists. Do you wish to replace it?",
                                MessageBoxButtons.YesNoCancel, defaultButton:MessageBoxDefaultButton.Default))
                    {
                            case DialogResult.Ok:
                                break;
                            case DialogResult.No:
                            case DialogResult.Retry:
                                StoreCustomStyle();
                                return;
                            case DialogResult.Cancel:
                            case DialogResult.Abort:
                                return;
                    }
                }
                // Saves the Guises currently held by the editor, not a snapshot taken when the
                // method began.
                IO.WriteStorableToFile(Guises, storePath);
            }
        }
        
        /// <summary>
        /// Swaps the editor's Guises for the given object; the preset items and the file overload
        /// both end here.
        /// </summary>
        private void LoadGuises(Guises style) => _editor.Guises = style;
        /// <summary>
        /// Reads a Guises from the file; a null result leaves the current style as it was.
        /// </summary>
        private void LoadGuises(string file)
        {
            var style = IO.ReadStorableFromFile<Guises>(file);
            if (style is not null) LoadGuises(style);
        }
        
        private void dye(object? sender, EventArgs __) => GuisesChanged?.Invoke(this, _editor.Guises);
    }

    /// <summary>
    /// Pairs a row's IconId with its icon, looked up by name, and a Box holding the row's on-screen
    /// bounds.
    /// </summary>
    internal sealed class GuiseIcon(Rectangle box, IconId id, string iconName)
    {
        public readonly IconId Id = id;
        /// <summary>
        /// Left writable, unlike the other fields, so its bounds can be set after construction; it
        /// starts as an empty rectangle.
        /// </summary>
        public Rectangle Box = box;
        public readonly Grasshopper2.UI.Icon.IIcon Icon = Grasshopper2.UI.Icon.AbstractIcon.FromName(iconName);
    }

    /// <summary>
    /// Holds the fourteen row icons plus the shared point-symbol and stripe icons, each loaded once
    /// per instance.
    /// </summary>
    internal sealed class GuiseIcons
    {
        private readonly GuiseIcon[] _icons;
        /// <summary>
        /// Point marker shapes and the stripe icons below sit outside the row array and are reached
        /// only through these fields.
        /// </summary>
        public readonly Grasshopper2.UI.Icon.IIcon SymbolPlus = Grasshopper2.UI.Icon.AbstractIcon.FromName("PointSymbolPlus");
        public readonly Grasshopper2.UI.Icon.IIcon SymbolCross = Grasshopper2.UI.Icon.AbstractIcon.FromName("PointSymbolCross");
        
        public readonly Grasshopper2.UI.Icon.IIcon SymbolRound = Grasshopper2.UI.Icon.AbstractIcon.FromName("PointSymbolRound");
        public readonly Grasshopper2.UI.Icon.IIcon SymbolSquare = Grasshopper2.UI.Icon.AbstractIcon.FromName("PointSymbolSquare");
        public readonly Grasshopper2.UI.Icon.IIcon SymbolDiamond = Grasshopper2.UI.Icon.AbstractIcon.FromName("PointSymbolDiamond");

        public readonly Grasshopper2.UI.Icon.IIcon StripeFlat = Grasshopper2.UI.Icon.AbstractIcon.FromName("StripeFlat");
        public readonly Grasshopper2.UI.Icon.IIcon StripeThin = Grasshopper2.UI.Icon.AbstractIcon.FromName("StripeThin");
        public readonly Grasshopper2.UI.Icon.IIcon StripeWide = Grasshopper2.UI.Icon.AbstractIcon.FromName("StripeWide");

        public GuiseIcons()
        {
            // Array position must equal the IconId's integer value, because the indexer casts the
            // id straight to an index; slot 3, for example, must hold IsoCurves.
            _icons = new GuiseIcon[14];
            _icons[0] = new GuiseIcon(new Rectangle(), IconId.Points,        "PointSemblance");
            _icons[1] = new GuiseIcon(new Rectangle(), IconId.Planes,        "PlaneSemblance");
            _icons[2] = new GuiseIcon(new Rectangle(), IconId.Curves,        "CurveSemblance");
            _icons[3] = new GuiseIcon(new Rectangle(), IconId.IsoCurves,     "IsoCurveSemblance");
            _icons[4] = new GuiseIcon(new Rectangle(), IconId.NakedEdges,    "NakedEdgeSemblance");
            _icons[5] = new GuiseIcon(new Rectangle(), IconId.InnerEdges,    "InnerEdgeSemblance");
            _icons[6] = new GuiseIcon(new Rectangle(), IconId.NakedTrims,    "NakedTrimSemblance");
            _icons[7] = new GuiseIcon(new Rectangle(), IconId.InnerTrims,    "InnerTrimSemblance");
            _icons[8] = new GuiseIcon(new Rectangle(), IconId.NonManifolds,  "NonManifoldSemblance");
            _icons[9] = new GuiseIcon(new Rectangle(), IconId.MeshEdges,     "MeshEdgeSemblance");
            
            _icons[10] = new GuiseIcon(new Rectangle(), IconId.PlanarNatural, "PlanarNaturalSemblance");
            _icons[11] = new GuiseIcon(new Rectangle(), IconId.CurvedNatural, "CurvedNaturalSemblance");
            _icons[12] = new GuiseIcon(new Rectangle(), IconId.PlanarTrimmed, "PlanarTrimmedSemblance");
            _icons[13] = new GuiseIcon(new Rectangle(), IconId.CurvedTrimmed, "CurvedTrimmedSemblance");
        }

        /// <summary>
        /// An id whose integer value falls outside 0 to 13 throws IndexOutOfRangeException instead
        /// of returning null.
        /// </summary>
        public GuiseIcon this[IconId index] => _icons[(int)index];
        
        /// <summary>
        /// Enumerates the rows in array order, which TryFindRelevantIcon also relies on.
        /// </summary>
        public IEnumerable<GuiseIcon> All => _icons;

        /// <summary>
        /// Heading text for each row; any id not listed yields `????`.
        /// </summary>
        public static string Title(IconId id) => id switch
        {
            IconId.Points => "Point Display",
            IconId.Planes => "Plane Display",
            IconId.Curves => "Curve Display",
            IconId.IsoCurves => "Surface IsoCurve Display",
            IconId.NakedEdges => "Naked Edge Display",
            IconId.InnerEdges => "Interior Edge Display",
            IconId.NakedTrims => "Naked Trim Display",
            IconId.InnerTrims => "Interior Trim Display",
            IconId.NonManifolds => "Nonmanifold Edge Display",
            IconId.MeshEdges => "Mesh Edge Display",
            IconId.PlanarNatural => "Planar Surface Display",
            IconId.CurvedNatural => "Curved Surface Display",
            IconId.PlanarTrimmed => "Planar Trimmed Surface Display",
            IconId.CurvedTrimmed => "Curved Trimmed Surface Display",
            _ => "????",
        };

        /// <summary>
        /// Longer explanation of what each row controls; any id not listed also yields `????`.
        /// </summary>
        public static string Message(IconId id) => id switch
        {
            IconId.Points => "This row affects the display of points coordinates.",
            IconId.Planes => "This row affects the display of plane objects.",
            IconId.Curves => "This row affects the display of loose curve objects.",
            IconId.IsoCurves => "This row affects the display of surface isocurves.",
            IconId.NakedEdges => "This row affects the display of natural edges which are adjacent to exactly one surface.",
            IconId.InnerEdges => "This row affects the display of natural edges which are adjacent to exactly two surfaces.",
            IconId.NakedTrims => "This row affects the display of trimmed edges which are adjacent to exactly one surface.",
            IconId.InnerTrims => "This row affects the display of trimmed edges which are adjacent to exactly two surfaces.",
            IconId.NonManifolds => "This row affects the display of edges which are adjacent to three or more surfaces.",
            IconId.MeshEdges => "This row affects the display of the four kinds of mesh edges.",
            IconId.PlanarNatural => "This row affects the display of untrimmed flat surfaces.",
            IconId.CurvedNatural => "This row affects the display of untrimmed curved surfaces.",
            IconId.PlanarTrimmed => "This row affects the display of trimmed flat surfaces.",
            IconId.CurvedTrimmed => "This row affects the display of trimmed curved surfaces.",
            _ => "????",
        };

        /// <summary>
        /// Returns the first icon in array order whose Box spans y, with both edges inclusive, so
        /// where two boxes share an edge value the earlier row wins. X is ignored. Returns null
        /// when y is in no box, including while every Box is still empty.
        /// </summary>
        public GuiseIcon? TryFindRelevantIcon(float y)
        {
            foreach (var icon in _icons)
            {
                if (icon.Box.Top <= y && icon.Box.Bottom >= y)
                {
                    return icon;
                }
            }

            return null;
        }
    }
    
}
