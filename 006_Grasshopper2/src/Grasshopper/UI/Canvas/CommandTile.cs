/*
 * Creates the command tiles for opening a file, opening a file in sandbox mode and restoring the
 * last session, and handles their tooltips and primary clicks by TileKind. The constructor is
 * private, so tiles come only from the static factories, and the Kind passed to the base Tile
 * picks the branch in both ShowTooltip and Click. A click works through the editor's
 * EditorMainMenu FileOpen item or through the canvas restore routine. It does nothing when the
 * editor's menu is not an EditorMainMenu. Only face A draws anything, which is the tile's Text,
 * bold and centred.
 */
using Eto.Drawing;
using Eto.Forms;

using Grasshopper.Extensions;
using Grasshopper.UI.Skinning;
using Grasshopper.UI.Tooltip;

using System.Collections.Generic;

namespace Grasshopper.UI.Canvas {
  public sealed class CommandTile : Tile {
    public static CommandTile CreateOpen() {
      return new CommandTile(TileKind.CommandOpen, "Open…", "Open an existing file.");
    }

    public static CommandTile CreateOpenSandBox() {
      return new CommandTile(TileKind.CommandSandbox, "Sandbox…", "Open an existing file in sandbox mode.");
    }

    /// <summary>
    /// When an editor exists, the label shows how many recent documents it holds, e.g. "Restore
    /// (3)". Without an editor the plain "Restore" label is used.
    /// </summary>
    public static CommandTile CreateRestore() {
      var editor = Editor.Instance;
      if (editor is null)
        return new CommandTile(TileKind.CommandRestore, "Restore", "Restore all files that were open last time.");
      else
        return new CommandTile(TileKind.CommandRestore, $"Restore ({editor.MostRecentCount})", "Restore all files that were open last time.");
    }

    private CommandTile(TileKind kind, string text, string info) : base(kind) {
      Text = text;
      Info = info;
    }

    public string Text { get; }
    public string Info { get; }

    public override void ShowTooltip(PointF point) {
      switch (Kind) {
        case TileKind.CommandOpen:
          Frame.Show(null, "Open File", "Open a file manually");
          break;

        case TileKind.CommandSandbox:
          Frame.Show(null, "Open In Sandbox", "Open a file manually in Sandbox mode.");
          break;

        // The last active document is listed first, but only if it is not blank, followed by every
        // loaded document. When both are missing, an apology line is added so the tooltip never
        // shows an empty list.
        case TileKind.CommandRestore:
          var texts = new List<LazyStrings>();

          var current = Editor.Instance.MostRecentActiveDocument;
          if (!string.IsNullOrWhiteSpace(current))
            texts.Add(current.ToLazyStrings());

          var history = Editor.Instance.MostRecentLoadedDocuments;
          foreach (var document in history)
            texts.Add(document.ToLazyStrings());

          if (texts.Count == 0)
            texts.Add("Actually no files were open last time, sorry.".ToLazyStrings());

          Frame.Show(null, "Restore Files", "Restore all files that were open the last time Grasshopper was closed.", texts.ToArray());
          break;
      }
    }

    public override void Click(Canvas canvas, MouseEventArgs e) {
      // Every button other than the primary one is ignored.
      if (e.Buttons != MouseButtons.Primary)
        return;

      if (Editor.Instance?.Menu is EditorMainMenu menu) {
        switch (Kind) {
          case TileKind.CommandRestore:
            var editor = Editor.Instance;
            if (editor != null)
              canvas.LoadLastUsedDocuments(editor.MostRecentActiveDocument, editor.MostRecentLoadedDocuments);
            break;

          case TileKind.CommandOpen:
            menu.FileOpen.PerformClick();
            break;

          // Sandbox is forced on around the FileOpen click. The previous setting comes back only
          // if the canvas document is still empty afterwards. When the document is not empty,
          // sandbox stays on.
          case TileKind.CommandSandbox:
            var mode = Settings.SandBox;
            Settings.SandBox = true;
            menu.FileOpen.PerformClick();
            if (canvas.Document.IsEmpty)
              Settings.SandBox = mode;
            break;
        }
      }
    }

    protected override void DrawFaceA(Eto.Drawing.Graphics graphics, RectangleF frame, Color back, Color fore) {
      var font = StandardFonts.Sans(FontSize.Normal, FontStyle.Bold);
      graphics.DrawTextInFrame(font, fore, Text, frame, TextAlignment.Center);
    }
    /// <summary>
    /// Face B draws nothing.
    /// </summary>
    protected override void DrawFaceB(Eto.Drawing.Graphics graphics, RectangleF frame, Color back, Color fore) {

    }
  }
}
