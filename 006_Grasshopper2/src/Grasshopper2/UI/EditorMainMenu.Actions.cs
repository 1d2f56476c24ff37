/*
 * Helpers that the menu item handlers call. They open a path through the editor's document
 * collection, phrase a past UTC time relative to now, check whether a path is already loaded, and
 * move Recent-menu filling into a nested 'Older Files' submenu. They also bake every selected
 * bake-capable object into a Rhino document and delete the files under a folder.
 */
using System;
using System.IO;
using System.Linq;

using Eto.Forms;
using Rhino;

using Grasshopper2.Bake;
using Grasshopper2.Doc;
using Grasshopper2.Documentation;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Conversion;
using Grasshopper2.UI.Canvas;

namespace Grasshopper2.UI
{
  partial class EditorMainMenu
  {
    private static void OpenFile(string path)
    {
      Editor.Instance.Documents.TryOpenDocument(path, OpenDocumentOptions.Default);
    }
    /// <summary>
    /// Expects a UTC time because it is compared with DateTime.UtcNow; a time later than now gets a
    /// fixed phrase instead of a negative age.
    /// </summary>
    private static string PrintAgo(DateTime time)
    {
      DateTime now = DateTime.UtcNow;
      if (time > now)
        return $"from the future?";

      return $"{(now - time).ToAgeString(true, true, true, true)} ago";
    }
    /// <summary>
    /// Takes the menu by ref so the caller's variable is redirected: afterwards, entries the caller
    /// adds land inside the new 'Older Files' submenu rather than the one that overflowed.
    /// </summary>
    private static void MakeSubList(ref SubMenuItem menu)
    {
      menu.Items.AddSeparator();
      SubMenuItem subMenu = new SubMenuItem() { Text = "Older Files" };
      menu.Items.Add(subMenu);
      menu = subMenu;
    }
    internal static bool IsOpen(string path)
    {
      // Without a canvas nothing is reported as open, so no Recent entry gets the ' (open)'
      // marker.
      if (Canvas is null)
        return false;
      return (Editor.Instance.Documents.Contains(path));
    }
    /// <summary>
    /// With a null context, each object bakes with its own stored user and meta patterns into the
    /// active Rhino document. With a context, each object gets a copy of it that carries that
    /// object's instance id.
    /// </summary>
    private static void BakeSelected(BakeContext context = null)
    {
      Document document = Document;
      if (document is null)
        return;

      RhinoDoc targetDoc = context?.TargetDocument ?? RhinoDoc.ActiveDoc;

      if (targetDoc is null)
        return;

      // All bakes share one Rhino undo record, so a single undo in Rhino removes every shape baked
      // by this call.
      uint undoRecord = targetDoc.BeginUndoRecord("Bake Selected");

      foreach (IDocumentObject obj in document.Objects.SelectedObjects)
      {
        if (obj is IBakeAware ba && ba.BakeCapable)
        {
          if (context is null)
          {
            UserPattern userPat = obj.CustomValues.Get("UserBakePattern", default(UserPattern));
            MetaPattern metaPat = obj.CustomValues.Get("MetaBakePattern", new MetaPattern(true, false));
            var autoContext = new BakeContext(string.Empty, obj.InstanceId, RhinoDoc.ActiveDoc, null, userPat, metaPat);
            ba.BakeShapes(autoContext, BakeUpdateMode.Add);
          }
          else
            ba.BakeShapes(context.WithProcess(context.ProcessName, obj.InstanceId), BakeUpdateMode.Add);
        }
      }

      targetDoc.EndUndoRecord(undoRecord);
      targetDoc.RedrawAndReturnImmediately();
    }

    /// <summary>
    /// Only files are deleted; subfolders stay. A file that fails to delete is skipped so the rest
    /// are still removed, and a failure to list the folder ends the method silently.
    /// </summary>
    private static void WipeFolder(string folder)
    {
      try
      {
        foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
        {
          try
          {
            System.IO.File.Delete(file);
          }
          catch
          {
          }
        }
      }
      catch
      {
      }
    }
  }
}
