/*
 * Reads PNGs back into the bitmap collections of loaded RUI files, using the layout
 * CommandExportRuiBitmaps writes. Each subfolder of the chosen folder is matched to a loaded file
 * by alias. Within it, each Small, Medium or Large folder supplies images whose file names parse
 * as non-empty GUIDs, and each becomes the bitmap for that ID at that size.
 */
#pragma warning disable 1591

using System;
using Rhino;
using Rhino.Commands;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using Rhino.UI;

namespace Toolbars.Commands
{
  [CommandStyle(Style.Hidden)]
  public class CommandImportRuiBitmaps : Command
  {
    public override string EnglishName => "ImportRuiBitmaps";

    string m_sDefaultFolder;
    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      if (string.IsNullOrWhiteSpace(m_sDefaultFolder))
        m_sDefaultFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

      Result rc = Result.Cancel;

      using (var dlg = new FolderBrowserDialog())
      {
        dlg.Description = "Folder to import images from";
        dlg.SelectedPath = m_sDefaultFolder;
        if (dlg.ShowDialog() == DialogResult.OK)
        {
          m_sDefaultFolder = dlg.SelectedPath;
          rc = Result.Success;
          var dirs = Directory.GetDirectories(m_sDefaultFolder);
          foreach (var d in dirs)
          {
            // Subfolder names that match no loaded file alias give null and are ignored.
            var file = RuiEnvironment.FileCollection.FileFrom(RuiEnvironment.FileCollection.FileAliasIndex(Path.GetFileName(d)));
            if (file != null)
            {
              foreach (var sourceImageSize in CommandExportRuiBitmaps.CollectionImageSizes)
              {
                string bitmapsFolder = Path.Combine(d, $"{sourceImageSize}");
                if (Directory.Exists(bitmapsFolder))
                {
                  var pngs = Directory.GetFiles(bitmapsFolder, "*.png");
                  foreach (var filePath in pngs)
                  {
                    // Only names such as <guid>.png are imported; other names and the empty GUID
                    // are skipped.
                    if (Guid.TryParse(Path.GetFileNameWithoutExtension(filePath), out Guid key) && key != Guid.Empty)
                    {
                      // The as-cast yields null for an image that is not a Bitmap, and that image
                      // is skipped.
                      var v = Image.FromFile(filePath) as Bitmap;
                      if (v != null)
                       file.Bitmaps.SetItemBitmap(sourceImageSize, key, v);
                    }
                  }
                }
              }
            }
          }
        }
      }
      return rc;
    }
  }
}
