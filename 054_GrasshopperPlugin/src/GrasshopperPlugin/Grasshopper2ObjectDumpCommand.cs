/*
 * Saves two png images for each registered object proxy, its drawn object and its icon at 128 by
 * 128, into a chosen folder. It also collects each proxy's name and info texts into _infos.txt in
 * that folder.
 */
using System.Runtime.InteropServices;
using System.Text;


using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Framework;
using Grasshopper2.UI.Skinning;

using Eto.Drawing;
using Eto.Forms;

using Rhino;
using Rhino.Commands;
using Rhino.UI;

namespace GrasshopperPlugin;

[Guid("320952C8-1FF1-4D29-9FD8-D94F0B931B20")]
[CommandStyle(Style.ScriptRunner)]
public class Grasshopper2ObjectDumpCommand : Grasshopper2AbstractCommand
{
  public override string EnglishName => "GH2ObjectDump";

  protected override Result Run(RhinoDoc doc, RunMode mode)
  {
    var folder_dialog = new SelectFolderDialog{ Title = "Folder for object dump" };
    if (folder_dialog.ShowDialog(RhinoEtoApp.MainWindow) != DialogResult.Ok)
    {
      return Result.Cancel;
    }

    var root = folder_dialog.Directory + Path.DirectorySeparatorChar;

    var sb = new StringBuilder();

    foreach (var proxy in ObjectProxies.Proxies)
    {
      try
      {
        // If anything throws for one proxy, the exception is caught below, printed, and the loop
        // moves on; that proxy's info text is then missing.
        var bmp = proxy.Draw(1f, 10);
        var bmp_ico = proxy.Icon.DrawToBitmap(new Size(128, 128), 8, Colors.LightGrey);

        var filename = $"{proxy.Nomen.Chapter}_{proxy.Nomen.Section}_{proxy.Nomen.Name}";
        // Swaps characters that Windows forbids in file names for look-alikes; for example,
        // Maths_Ops_A/B becomes Maths_Ops_A‴B.
        filename = filename.Replace("*", "ʺ");
        filename = filename.Replace("/", "‴");
        filename = filename.Replace("\\", "‴");
        filename = filename.Replace(":", ";");
        filename = filename.Replace("?", "¿");

        // Save them too
        bmp_ico?.Save(root + filename + "_icon.png");
        bmp?.Save(root + filename + "_object.png");

        // Store meta info
        sb.AppendLine($"{proxy.Nomen.Name}:");
        sb.AppendLine($"  info  → {proxy.Nomen.Info}");
        sb.AppendLine($"  clean → {proxy.SearchableNomen.Info}");
        sb.AppendLine();
      }
      catch (Exception ex)
      {
        RhinoApp.WriteLine("Exception for " + proxy.Nomen.Name + ": " + ex.Message);
      }
    }

    // Written once after the loop, replacing any earlier _infos.txt in that folder.
    File.WriteAllText(root + "_infos.txt", sb.ToString());

    return Result.Success;
  }
}
