/*
 * Fills the Skin submenu and implements skin import and export, with skins identified by name
 * through SkinServer. The submenu is rebuilt on each opening; an empty name stands for the default
 * skin, and choosing an entry writes its name to the CanvasSkin setting.
 */
using System;

using Eto.Forms;

using Grasshopper2.Extensions;
using Grasshopper2.UI.Skinning;

namespace Grasshopper2.UI
{
  partial class EditorMainMenu
  {
    private void ViewSkinOpeningHandler(object sender, EventArgs e)
    {
      // Cleared first, because this handler runs on every opening and would otherwise append the
      // list again.
      ViewSkin.Items.Clear();

      string current = SkinServer.Current;
      ViewSkin.Items.Add(Check("Default", "Use the standard Grasshopper 2.0 skin.", current.Length == 0, () => Settings.CanvasSkin.Value = string.Empty));
      foreach ((string skin, string info, string author) in SkinServer.NamesAndInfos())
      {
        // Skins without a description get a tooltip built from their name.
        string toolTip = string.IsNullOrWhiteSpace(info) ? $@"Use the '{skin}' skin." : info;
        ViewSkin.Items.Add(Check(skin, toolTip, SkinServer.IsCurrent(skin), () => Settings.CanvasSkin.Value = skin));
      }

      ViewSkin.Items.AddSeparator();
      ViewSkin.Items.Add(ViewSkinEdit);
      ViewSkin.Items.Add(ViewSkinImport);
      ViewSkin.Items.Add(ViewSkinExport);
    }

    private static void ImportSkin()
    {
      var file = new OpenFileDialog() { Title = "Import a Grasshopper skin", MultiSelect = false };
      file.Filters.Add(new FileFilter("Grasshopper Skin", ".ghskin"));
      if (file.Show() != DialogResult.Ok)
        return;

      string name = System.IO.Path.GetFileNameWithoutExtension(file.FileName);
      // The file name, minus its extension, becomes the skin name and must pass SkinServer's name
      // check.
      if (!SkinServer.IsValidName(name))
      {
        MessageBox.Show($@"'{name}' cannot be used as a skin name.", "Import Skin", MessageBoxType.Warning);
        return;
      }

      // Replacing an existing skin of that name needs an explicit Yes; any other answer cancels
      // the import.
      if (SkinServer.Exists(name) && MessageBox.Show($@"A skin called '{name}' already exists. Replace it?", "Import Skin", MessageBoxButtons.YesNo, MessageBoxType.Question) != DialogResult.Yes)
        return;

      // Import reports the name it actually used through the out parameter, and only a successful
      // import switches the canvas to it.
      if (SkinServer.Import(file.FileName, true, out name))
        Settings.CanvasSkin.Value = name;
    }

    private static void ExportSkin()
    {
      // Falls back to the default definition when nothing can be loaded; an empty current name
      // gives the suggested file name 'Default.ghskin'.
      SkinDefinition current = SkinServer.LoadCurrent() ?? SkinDefinition.Default;
      string name = SkinServer.Current;

      var file = new SaveFileDialog()
      {
        Title = "Export the current canvas skin",
        FileName = $@"{(name.Length == 0 ? "Default" : name)}.ghskin",
      };
      file.Filters.Add(new FileFilter("Grasshopper Skin", ".ghskin"));
      if (file.Show() != DialogResult.Ok)
        return;

      SkinServer.Export(current, file.FileName);
    }
  }
}
