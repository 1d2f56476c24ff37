/*
 * Saves each loaded RUI file's toolbar-size macro images as padded PNGs named after the macro
 * text. After the folder dialog the user enters four padding values. Each image is drawn into a
 * transparent canvas the size of the toolbar image plus padding, offset by the left and top
 * padding, and saved in a folder per file alias. Since the paddings are static, the values entered
 * become the defaults for the next run.
 */
#pragma warning disable 1591

using System;
using Rhino;
using Rhino.Commands;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using Rhino.Input;
using Rhino.UI;
using Rhino.UI.Controls;

namespace Toolbars.Commands
{
  [CommandStyle(Style.Hidden)]
  public class CommandExtractRuiBitmaps : Command
  {
    public override string EnglishName => "ExtractRuiBitmaps";

    /// <summary>
    /// Padding in pixels for left, top, right and bottom; right starts at 4 and the others at 0.
    /// Being static, the values persist across command instances.
    /// </summary>
    static int m_paddingL, m_paddingT, m_paddingR = 4, m_paddingB;
    string m_sDefaultFolder;
    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      if (string.IsNullOrWhiteSpace(m_sDefaultFolder))
        m_sDefaultFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

      Result rc = Result.Cancel;

      using (var dlg = new FolderBrowserDialog())
      {
        dlg.Description = "Folder to export bitmaps";
        dlg.SelectedPath = m_sDefaultFolder;
        // The short-circuiting && stops at the first cancelled prompt; any cancel leaves rc as
        // Cancel and exports nothing.
        if (dlg.ShowDialog() == DialogResult.OK
          && RhinoGet.GetInteger("Padding on left", true, ref m_paddingL) == Result.Success
          && RhinoGet.GetInteger("Padding on top", true, ref m_paddingT) == Result.Success
          && RhinoGet.GetInteger("Padding on right", true, ref m_paddingR) == Result.Success
          && RhinoGet.GetInteger("Padding on bottom ", true, ref m_paddingB) == Result.Success)
        {
          // Negative input is clamped to 0 so the canvas is never smaller than the image and the
          // offsets stay inside it.
          if (m_paddingL < 0)
            m_paddingL = 0;

          if (m_paddingT < 0)
            m_paddingT = 0;

          if (m_paddingR < 0)
            m_paddingR = 0;

          if (m_paddingB < 0)
            m_paddingB = 0;

          m_sDefaultFolder = dlg.SelectedPath;
          rc = Result.Success;
          var ainvalidChars = System.IO.Path.GetInvalidFileNameChars();
          foreach (var file in RuiEnvironment.FileCollection)
          {
            string sOutputFolder = dlg.SelectedPath + Path.DirectorySeparatorChar + file.FileAlias;
            if (!System.IO.Directory.Exists(sOutputFolder))
              System.IO.Directory.CreateDirectory(sOutputFolder);

            // Old PNGs are deleted so suffix numbering restarts.
            string[] chk_png_files = System.IO.Directory.GetFiles(sOutputFolder, "*.png");
            if (chk_png_files.Length > 0)
            {
              foreach (var s in chk_png_files)
                System.IO.File.Delete(s);
            }

            sOutputFolder += Path.DirectorySeparatorChar;
            var imageSize = BitmapCollections.BitmapSize(RuiSettings.ToolBar);
            // One canvas is reused for all macros; e.g. a 24x24 toolbar size with padding 0,0,4,0
            // gives a 28x24 canvas.
            using (var bitmap = new Bitmap(
              imageSize.Width + m_paddingL + m_paddingR,
              imageSize.Height + m_paddingT + m_paddingB,
              PixelFormat.Format32bppArgb))
            {
              using (var g = Graphics.FromImage(bitmap))
              {
                using (var ia = new ImageAttributes())
                {
                  // SourceCopy makes the drawn pixels, alpha included, replace the canvas instead
                  // of blending with it.
                  g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                  // Three points (upper-left, upper-right, lower-left) map the source to an
                  // unscaled rectangle offset by the left and top padding.
                  var destination = new Point[] {
                    new Point(m_paddingL, m_paddingT),
                    new Point(m_paddingL + imageSize.Width, m_paddingT),
                    new Point(m_paddingL, m_paddingT + imageSize.Height)
                  };
                  var source = Rectangle.FromLTRB(0, 0, imageSize.Width, imageSize.Height);
                  // TileFlipXY keeps edge pixels from blending with transparent samples outside
                  // the image while drawing.
                  ia.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);
                  foreach (var ruiMacro in file.Macros)
                  {
                    // Cleared for each macro so a previous image never shows through in the
                    // padding.
                    g.Clear(Color.Transparent);
                    var image = file.Bitmaps.CachedExtractedBitmap(RuiSettings.ToolBar, ruiMacro.BitmapId);
                    if (image != null)
                    {
                      g.DrawImage(image, destination, source, GraphicsUnit.Pixel, ia);
                      var name = ruiMacro.TextString;
                      foreach (var c in ainvalidChars)
                      {
                        name = name.Replace(c, '_');
                      }
                      var fullname = sOutputFolder + name;
                      var fileName = fullname + ".png";
                      var sufix = 0;
                      // Duplicate macro names get numeric suffixes: Name.png, Name1.png,
                      // Name2.png.
                      while (File.Exists(fileName))
                      {
                        fileName = fullname + (++sufix) + ".png";
                      }
                      // Saves the whole padded canvas, not the source image.
                      bitmap.Save(fileName, ImageFormat.Png);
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
