/*
 * A 52-pixel-high strip that draws one icon three times side by side (plain, through the disabled
 * filter and through the greyscale filter) and hosts an Open button for replacing that icon with
 * one loaded from a .ghicon or .png file. OriginalIcon keeps the constructor's icon. CurrentIcon
 * and SourceFolder change only when a load yields an icon. After either kind of load the control
 * is invalidated so PaintHandler redraws, and SourceFolder becomes the dialog's starting directory
 * next time.
 */
using System;
using System.IO;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Diagnostics;
using Grasshopper2.Extensions;
using Grasshopper2.Eto.Drawing;

namespace Grasshopper2.UI.Icon
{
  public sealed class IconHostingControl : Drawable
  {
    public IconHostingControl(IIcon originalIcon, string originalFolder)
    {
      OriginalIcon = originalIcon;
      CurrentIcon = originalIcon;
      SourceFolder = originalFolder;

      // Frame sizes come from this height: each frame is 52 by 52 and each 48 by 48 box is centred
      // in it, leaving 2 pixels on every side.
      Height = 52;
      Paint += PaintHandler;
      var button = new Button(OpenHandler) { Text = "Open…", ToolTip = "Load a new icon file." };
      // The 250-pixel left padding keeps the button clear of the previews, whose frames sit at x
      // 0, 56 and 112 and so end at 164; 12 above and below leave 28 of the 52 pixels for the
      // button.
      Padding = new Padding(250, 12, 5, 12);
      Content = button;
    }

    private void OpenHandler(object sender, EventArgs e)
    {
      var dialog = new OpenFileDialog { Title = "Load a new icon" };
      // The starting directory is set only when a folder is known, so a blank SourceFolder leaves
      // the dialog at its own default.
      if (!string.IsNullOrWhiteSpace(this.SourceFolder))
        dialog.Directory = new Uri(this.SourceFolder);

      dialog.Filters.Add(new FileFilter("Grasshopper Icons", ".ghicon"));
      dialog.Filters.Add(new FileFilter("Stupid Images", ".png"));
      if (dialog.ShowDialog(this) != DialogResult.Ok)
        return;

      string fileName = dialog.FileName;
      if (!File.Exists(fileName))
        return;

      // The extension is lower-cased so ".PNG" matches too; any other extension falls through the
      // switch and nothing changes.
      switch (Path.GetExtension(fileName)!.ToLowerInvariant())
      {
        case ".ghicon":
          // When FromFile gives no icon, CurrentIcon and SourceFolder keep their values, but the
          // control still repaints.
          if (AbstractIcon.FromFile(fileName) is { } newIcon)
          {
            CurrentIcon = newIcon;
            SourceFolder = Path.GetDirectoryName(dialog.FileName);
          }
          Invalidate();
          return;

        case ".png":
          // Failures while reading the bitmap or building the icon are logged, and the previous
          // icon stays in place.
          try
          {
            var bitmap = new Bitmap(fileName);
            if (AbstractIcon.FromBitmap(bitmap) is { } newIconFromBitmap)
            {
              CurrentIcon = newIconFromBitmap;
              SourceFolder = Path.GetDirectoryName(dialog.FileName);
            }

            Invalidate();
          }
          catch (Exception exception)
          {
            Logger.Add(exception);
          }
          return;
      }
    }

    public IIcon OriginalIcon { get; }

    public IIcon CurrentIcon { get; private set; }

    public string SourceFolder { get; private set; }

    private Rectangle FrameNormal => new Rectangle(0, 0, Height, Height);
    private Rectangle BoxNormal => Rectangle.FromCenter(FrameNormal.Center, new Size(48, 48));

    /// <summary>
    /// Each frame is shifted by one height plus a 4-pixel gap, so with Height 52 the locked frame
    /// starts at 56 and the grey frame at 112.
    /// </summary>
    private Rectangle FrameLocked => FrameNormal.Move(Height + 4, 0);
    private Rectangle BoxLocked => Rectangle.FromCenter(FrameLocked.Center, new Size(48, 48));

    private Rectangle FrameGrey => FrameNormal.Move((2 * Height) + 8, 0);
    private Rectangle BoxGrey => Rectangle.FromCenter(FrameGrey.Center, new Size(48, 48));

    private void PaintHandler(object sender, PaintEventArgs e)
    {
      var parent = OsColours.WindowBackground;
      // A null CurrentIcon is drawn as a lettered disc, so the three previews always show
      // something.
      var icon = CurrentIcon ?? StandardIcons.LetterDisc("X");
      // One drawing context serves all three previews; only the target box and the filter change
      // between the Draw calls, and each filter is applied to a fresh IconContext.
      var context = Context.CreateFromGraphics(e.Graphics, parent);
      var iconContext = new IconContext(context, BoxNormal, parent);
      icon.Draw(iconContext);

      iconContext = new IconContext(context, BoxLocked, parent);
      iconContext = iconContext.WithDisabledFilter();
      icon.Draw(iconContext);

      iconContext = new IconContext(context, BoxGrey, parent);
      iconContext = iconContext.WithGreyscaleFilter();
      icon.Draw(iconContext);
    }
  }
}
