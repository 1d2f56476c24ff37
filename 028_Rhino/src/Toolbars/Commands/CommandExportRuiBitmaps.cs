#pragma warning disable 1591

using System;
using Rhino;
using Rhino.Commands;
using System.Windows.Forms;
using System.IO;
using System.Drawing.Imaging;
using Rhino.UI;

namespace Toolbars.Commands
{
  [CommandStyle(Style.Hidden)]
  public class CommandExportRuiBitmaps : Command
  {
    public override string EnglishName => "ExportRuiBitmaps";

    string m_sDefaultFolder;

    /// <summary>
    /// The three exported sizes; CommandImportRuiBitmaps walks the same list, so both agree on
    /// folder names. A new array is built on each access.
    /// </summary>
    internal static BitmapCollections.CollectionImageSize[] CollectionImageSizes
      => new BitmapCollections.CollectionImageSize[]
      { BitmapCollections.CollectionImageSize.Small,
        BitmapCollections.CollectionImageSize.Medium,
        BitmapCollections.CollectionImageSize.Large
      };

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      if (string.IsNullOrWhiteSpace(m_sDefaultFolder))
        m_sDefaultFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

      Result rc = Result.Cancel;

      using (var dlg = new FolderBrowserDialog())
      {
        dlg.Description = "Folder to export images";
        dlg.SelectedPath = m_sDefaultFolder;
        if (dlg.ShowDialog() == DialogResult.OK)
        {
          m_sDefaultFolder = dlg.SelectedPath;
          rc = Result.Success;
          foreach(var file in RuiEnvironment.FileCollection)
          {
            // Each RUI file gets its own subfolder named by its alias, emptied of old PNGs by
            // SetupFolder.
            var sOutputFolder = SetupFolder(dlg.SelectedPath + Path.DirectorySeparatorChar + file.FileAlias);
            var idMapFile = System.IO.Path.Combine(sOutputFolder, "IdMap.csv");
            // Removed first because it is rewritten during the Small pass.
            if (System.IO.File.Exists(idMapFile))
              System.IO.File.Delete(idMapFile);

            foreach (var sourceImageSize in CollectionImageSizes)
            {
              var imageSize = sourceImageSize.ToString();
              var cisDir = SetupFolder(System.IO.Path.Combine(sOutputFolder, imageSize));
              // Only the Small pass opens the CSV writer, so the map gets one row per macro
              // instead of three; the other sizes leave it null.
              StreamWriter idWriter = (sourceImageSize == BitmapCollections.CollectionImageSize.Small) ? new StreamWriter(idMapFile) : null;
              if (idWriter != null)
                idWriter.WriteLine("Macro Id, Bitmap Id, Macro text");
              foreach (var ruiMacro in file.Macros)
              {
                if (idWriter != null)
                  idWriter.WriteLine($"{ruiMacro.ID},{ruiMacro.BitmapId},\"{ruiMacro.TextString}\"");

                var image = file.Bitmaps.CachedExtractedBitmap(sourceImageSize, ruiMacro.BitmapId);
                if (image != null)
                {
                  // The file name is the bitmap ID, e.g. <Small folder>/<guid>.png, which is the
                  // name the import command parses back.
                  string exportPath = $"{System.IO.Path.Combine(cisDir, $"{ruiMacro.BitmapId}")}.png";
                  image.Save(exportPath, ImageFormat.Png);
                }
              }
              if (idWriter != null)
                idWriter.Flush();
              idWriter?.Dispose();
            }
          }
        }
      }
      return rc;
    }

    /// <summary>
    /// Creates the folder if needed, deletes its PNGs and returns the path with a trailing
    /// separator; subfolders and other files are left alone.
    /// </summary>
    string SetupFolder(string sOutputFolder)
    {
      if (!System.IO.Directory.Exists(sOutputFolder))
        System.IO.Directory.CreateDirectory(sOutputFolder);

      string[] chk_png_files = System.IO.Directory.GetFiles(sOutputFolder, "*.png");
      if (chk_png_files.Length > 0)
      {
        foreach (var s in chk_png_files)
          System.IO.File.Delete(s);
      }

      return sOutputFolder + Path.DirectorySeparatorChar;
    }
  }
}
