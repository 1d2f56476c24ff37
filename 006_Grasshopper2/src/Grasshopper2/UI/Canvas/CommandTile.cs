/*
 * Start-screen tiles for three file commands: open, open in sandbox mode, and restore the files
 * open last time. The static factories build each tile with its kind, label and info, and the kind
 * then selects both the tooltip content and the click action. Clicks respond only to the primary
 * button and go through the editor's main menu, so nothing happens when no editor or menu of that
 * type exists. Only the label is drawn; the second face stays blank.
 */
using Eto.Forms;
using System.Collections.Generic;
using Eto.Drawing;
using Grasshopper2.UI.Tooltip;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Flex;
using Grasshopper2.Eto.Drawing;

namespace Grasshopper2.UI.Canvas
{
    public sealed class CommandTile : Tile
    {
        public static CommandTile CreateOpen()
        {
            return new CommandTile(TileKind.CommandOpen, "Open…", "Open an existing file.");
        }

        public static CommandTile CreateOpenSandBox()
        {
            return new CommandTile(TileKind.CommandSandbox, "Sandbox…", "Open an existing file in sandbox mode.");
        }

        /// <summary>
        /// When an editor exists, the label shows how many recent files it holds, for example
        /// "Restore (3)"; without one it reads just "Restore".
        /// </summary>
        public static CommandTile CreateRestore()
        {
            var editor = Editor.Instance;
            if (editor == null)
                return new CommandTile(TileKind.CommandRestore, "Restore", "Restore all files that were open last time.");
            else
                return new CommandTile(TileKind.CommandRestore, $"Restore ({editor.MostRecentCount})", "Restore all files that were open last time.");
        }

        /// <summary>
        /// The constructor is private, so the three factories are the only way to create a tile.
        /// </summary>
        CommandTile(TileKind kind, string text, string info) : base(kind)
        {
            Text = text;
            Info = info;
        }

        public string Text { get; }

        public string Info { get; }

        public override void ShowTooltip(PointF point)
        {
            switch (Kind)
            {
                case TileKind.CommandOpen:
                    Frame.Show(null, "Open File", "Open a file manually");
                    break;
                case TileKind.CommandSandbox:
                    Frame.Show(null, "Open In Sandbox", "Open a file manually in Sandbox mode.");
                    break;
                case TileKind.CommandRestore:
                    // The list puts the last active document first, skipping it if blank, then
                    // each loaded document, and falls back to a single apology line when both are
                    // empty.
                    var restore = new List<LazyStrings>();
                    var mostRecentActive = Editor.Instance.MostRecentActiveDocument;
                    if (!string.IsNullOrWhiteSpace(mostRecentActive))
                        restore.Add(new LazyStrings(mostRecentActive));

                    foreach (var doc in Editor.Instance.MostRecentLoadedDocuments)
                        restore.Add(new LazyStrings(doc));

                    if (restore.Count == 0)
                        restore.Add(new LazyStrings("Actually no files were open last time, sorry."));

                    Frame.Show(null, "Restore Files", "Restore all files that were open the last time Grasshopper was closed.", restore.ToArray());
                    break;
            }
        }

        public override void Click(Canvas canvas, DocumentBag bag, MouseEventArgs e)
        {
            if (e.Buttons != MouseButtons.Primary)
                return;

            if (!(Editor.Instance?.Menu is EditorMainMenu menu))
                return;

            switch (Kind)
            {
                case TileKind.CommandRestore:
                    var editor = Editor.Instance;
                    if (editor != null)
                        editor.Documents.OpenLastUsedDocuments(editor.MostRecentActiveDocument, editor.MostRecentLoadedDocuments);
                    break;
                case TileKind.CommandOpen:
                    menu.FileOpen.PerformClick();
                    break;
                case TileKind.CommandSandbox:
                    // The previous sandbox flag is captured, then forced on for the open command.
                    // It is put back only if the canvas document is still empty afterwards, so a
                    // sandbox session that loaded content keeps the flag set.
                    var setting = Settings.SandBox;
                    Settings.SandBox = true;
                    menu.FileOpen.PerformClick();
                    if (canvas.Document.IsEmpty)
                        Settings.SandBox = setting;
                    break;
            }
        }

        /// <summary>
        /// The label is drawn bold in the normal sans font, centred in the frame; the back colour
        /// is unused.
        /// </summary>
        protected override void DrawFaceA(Graphics graphics, RectangleF frame, Color back, Color fore)
        {
            graphics.DrawTextInFrame(StandardFonts.Sans(FontSize.Normal, FontStyle.Bold),
                fore, Text, frame, TextAlignment.Center);
        }

        protected override void DrawFaceB(Graphics graphics, RectangleF frame, Color back, Color fore)
        {
        }
    }
}
