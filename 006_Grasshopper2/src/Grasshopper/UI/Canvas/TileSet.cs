/*
 * Manages the start-up tiles that appear on an empty canvas: three command tiles followed by up to
 * nine file tiles, addressed by one index. The constructor shows or hides the set from the canvas
 * document and then follows document changes. Each Draw retargets the shared State animation, lays
 * every tile out again with the current animated value so the set slides up from below the canvas,
 * and disposes the set once it has fully slid away. Mouse, tooltip and context-menu calls hit-test
 * the same tile bounds that the last Draw produced.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.UI.Animation;
using Eto.Drawing;
using System.Linq;
using RC = Rhino.Commands;
using Eto.Forms;
using Grasshopper.UI.Flex;
using Grasshopper.Extensions.Forms;

namespace Grasshopper.UI.Canvas
{
    /// <summary>
    /// Provides a convenient tile container.
    /// </summary>
    public sealed partial class TileSet : IDisposable
    {
        #region Private Fields

        /// <summary>
        /// File tiles occupy indexer positions 3 and higher. Layout places them in a nine-cell
        /// grid, so this list may hold at most nine entries.
        /// </summary>
        private readonly List<FileTile> _tiles = new List<FileTile>();
        /// <summary>
        /// Used only by Layout to colour tiles. It is compared case-insensitively to the
        /// lower-cased tile path.
        /// </summary>
        private readonly string MostRecentActiveDoc;
        private readonly string[] MostRecentLoadedDocs;

        internal const Int32 RotateMargin = 6;

        #endregion

        /// <summary>
        /// Constructs a new tile set on a particular canvas.
        /// </summary>
        /// <param name="canvas">Current canvas.</param>
        public TileSet(Canvas canvas)
        {
            Canvas = canvas ?? throw new ArgumentNullException(nameof(canvas));
            State = Animators.Finished<Single>(0.0f, Duration.Normal, Motion.EaseInOut);

            // Runs before the handlers are attached so the set starts in the right state. It only
            // sets the animation target; nothing is laid out until Draw runs.
            EvaluateState(canvas, EventArgs.Empty);

            Canvas.DocumentChanged += EvaluateState;
            Canvas.DocumentModified += EvaluateState;

            // The command tiles take indexer positions 0, 1 and 2 in this order, ahead of any file
            // tiles.
            TileRestore = CommandTile.CreateRestore();
            TileOpen    = CommandTile.CreateOpen();
            TileSand    = CommandTile.CreateOpenSandBox();

            CreateFileTiles();

            // Without an editor instance these fall back to an empty string and an empty array, so
            // Layout's comparisons never see null.
            MostRecentActiveDoc    = Editor.Instance?.MostRecentActiveDocument ?? string.Empty;
            MostRecentLoadedDocs   = Editor.Instance?.MostRecentLoadedDocuments ?? new string[] { };
        }

        private void EvaluateState(Object sender, EventArgs e)
        {
            // Only reachable after Dispose has cleared Canvas.
            if (Canvas is null)
            {
                Hide();
                return;
            }
            
            var doc = Canvas.Document;
            // Tiles are wanted only while there is nothing in the document. Any content starts the
            // slide-away animation.
            if (doc is null || doc.IsEmpty)
            {
                Show();
            }
            else
            {
                Hide();
            }
        }

        /// <summary>
        /// Dispose unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Unattach canvas.
            if (!(Canvas is null))
            {
                // Detaching here stops document events from reviving a disposed set. Once Canvas
                // is null, Draw and Layout return early.
                Canvas.DocumentChanged -= EvaluateState;
                Canvas.DocumentModified -= EvaluateState;
                Canvas = null;
            }

            State = 0.0f;
            // With the list cleared, Count drops to 3 and the indexer serves only the command
            // tiles.
            _tiles.Clear();
        }

        /// <summary>
        /// Gets the owner canvas.
        /// </summary>
        public Canvas Canvas { get; private set; }

        /// <summary>
        /// Gets the restore tile.
        /// </summary>
        public CommandTile TileRestore { get; }

        /// <summary>
        /// Gets the open tile.
        /// </summary>
        public CommandTile TileOpen { get; }

        /// <summary>
        /// Gets the sandbox tile.
        /// </summary>
        public CommandTile TileSand { get; }

        /// <summary>
        /// Gets the number of tiles in this set.
        /// </summary>
        public Int32 Count => FileCount + 3;

        /// <summary>
        /// Gets the number of file tiles in this set.
        /// </summary>
        public Int32 FileCount => _tiles.Count;

        /// <summary>
        /// Gets a particular tile
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public Tile this[int index]
        {
            // Maps a flat index onto the tiles. For example, index 5 returns _tiles[2]. An index
            // below 0 also reaches the default branch and fails on the list.
            get
            {
                switch (index)
                {
                    case 0: return TileRestore;
                    case 1: return TileOpen;
                    case 2: return TileSand;
                    default: return _tiles[index - 3];
                }
            }
        }

        private Int32 TileAt(PointF point)
        {
            // Returns the first tile in index order whose bounds hold the point, or -1 if none
            // does. Layout insets each tile by one unit, which keeps neighbours from sharing
            // edges.
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Bounds.Contains(point))
                {
                    return i;
                }
            }

            return -1;
        }
        
        /// <summary>
        /// Responds to <see cref="ToolTipEvent"/>.
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public Boolean ShowTooltip(PointF point)
        {
            // True tells the caller that a tile handled the tooltip.
            int index    = TileAt(point);
            if (index >= 0)
            {
                this[index].ShowTooltip(point);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Responds to <see cref="MouseMoveEvent"/>.
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public Response RespondToMouseMove(MouseEventArgs e)
        {
            var result = false;

            // Every tile is visited, not just the hit one, so a tile the pointer has left flips
            // back. Rotate and Unrotate do nothing for kinds other than Restore and File.
            for (int i = 0; i < Count; i++)
            {
                Tile tile = this[i];

                // Only the area six units inside the edges counts as hover, so the pointer must
                // move well onto a tile before it flips.
                if (tile.Bounds.AdjustSides(-6).Contains(e.Location))
                {
                    result = true;
                    tile.Rotate();
                }
                else
                {
                    tile.Unrotate();
                }
            }

            return result ? Response.Handled : Response.Ignored;
        }

        /// <summary>
        /// Responds to <see cref="MouseDownEvent"/>.
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public Response RespondToMouseDown(MouseEventArgs e)
        {
            int index = TileAt(e.Location);
            if (index >= 0)
            {
                this[index].Click(Canvas, e);
                // Marks the event consumed so the canvas does not act on the same click.
                e.Handled = true;
                return Response.Handled;
            }
            
            return Response.Ignored;
        }



        /* Context Menus */

        public void PopulateMenu(ContextMenu menu, PointF location)
        {
            int index = TileAt(location);
            if (index >= 0)
            {
                // Only file tiles add items. A click on a command tile or on empty space leaves
                // the menu untouched.
                PopulateTileMenu(menu, this[index]);
            }
        }

        private void PopulateTileMenu(ContextMenu menu, Tile tile)
        {
            switch (tile.Kind)
            {
                case TileKind.File:
                    if (tile is FileTile t)
                    {
                        menu.AddItem(Cmd.Create("Sandbox", "Switch to Sandbox mode before opening this file.", (sender, e) =>
                        {
                            // The setting is switched before loading, so the file opens in sandbox
                            // mode.
                            Settings.SandBox = true;
                            Canvas.TryLoadDocument(t.Path, true, true);
                        }));
                        menu.AddItem(Cmd.Create("Examine…", "Examine the contents of this file.", (sender, e) =>
                        {
                            DocumentIO io = new DocumentIO(null, true, true, false);
                            io.Examine(t.Path, false);
                        }));
                        menu.AddItem(Cmd.Create("Compare…", "Compare this file to another.", (sender, e) =>
                        {
                            string other = DocumentIO.ShowOpenDialog(null, "File to compare to", t.Path);
                            // A blank result means the dialog was dismissed. Picking the same path
                            // is also ignored, using a case-sensitive comparison.
                            if (string.IsNullOrWhiteSpace(other))
                                return;
                            if (string.Equals(t.Path, other))
                                return;
                            DiffCanvas.ShowFileCompareForm(t.Path, other, true);
                        }));
                        menu.AddItem(Cmd.Create("Show In Folder…", "Open the folder which contains this file.", (sender, e) =>
                        {
                            Folders.ShowFileInOsFileViewer(t.Path);
                        }));

                        menu.AddSeparator();

                        menu.AddItem(Cmd.Create("Purge", "Remove this file from the history records.", (sender, e) =>
                        {
                            RecentFiles.PurgeFile(t.Path);

                            // The tiles are rebuilt so the purged file disappears, and the canvas
                            // is redrawn to show the new set.
                            CreateFileTiles();
                            Canvas.Invalidate();
                        }));
                    }
                    break;
            }
        }

        private void Layout(Single state)
        {
            var canvas = Canvas;

            if (canvas is null)
                return;

            // ideal sizes.
            var idealW = System.Math.Min(150, (canvas.Width - 48) / 3);
            // Three rows fit after a 72-unit reserve, capped at 80. On a 600×400 canvas this gives
            // idealW = min(150, 184) = 150 and idealH = min(80, 109) = 80.
            var idealH = System.Math.Min(80, (canvas.Height - 72) / 3);

            // Determine central location.
            var central = new Point(canvas.Width / 2, (canvas.Height / 2) + 12);

            // Offset by state.
            central.Y += (Int32)((1f - state) * canvas.Height);

            // Determine origin.
            var origin = central.Move((Int32)(-1.5 * idealW), (Int32)(-1.5 * idealH) - 24);

            // Layout command tiles.
            TileRestore.Bounds = new RectangleF(origin.X + (idealW * 0), origin.Y, idealW, 24).AdjustSides(-1.0f);
            // The three command tiles form a 24-unit strip above the file grid. Their colours are
            // set again on every layout.
            TileOpen.Bounds = new RectangleF(origin.X + (idealW * 1), origin.Y, idealW, 24).AdjustSides(-1.0f);
            TileSand.Bounds = new RectangleF(origin.X + (idealW * 2), origin.Y, idealW, 24).AdjustSides(-1.0f);

            TileRestore.Colour = OpenColor.Yellow8;
            TileOpen.Colour = OpenColor.Orange8;
            TileSand.Colour = OpenColor.Red8;

            // The file grid starts directly below the command strip. In the 600×400 example at
            // state 1, the origin is (75, 68) and the grid starts at y = 92.
            origin.Y += 24;

            // Define grid positions.
            var grid = new (Int32, Int32)[]
            {
                (0,0), (1,0), (2,0),
                (0,1), (1,1), (2,1),
                (0,2), (1,2), (2,2),               
            };

            // Layout and colour file tiles.
            for(int i = 0; i < _tiles.Count; i++)
            {
                // The path is lower-cased for the comparisons below. Those comparisons ignore case
                // anyway.
                var lower = _tiles[i].Path.ToLowerInvariant();
                var (x, y) = grid[i];

                // Colour precedence: autosave pink, then the most recent active document in
                // indigo, then any recently loaded document in blue, otherwise cyan. Tiles whose
                // kind is not File stay gray.
                var family = OpenColor.Family.Gray;
                if (_tiles[i].Kind == TileKind.File)
                {
                    if (_tiles[i].HasAutoSave)
                    {
                        family = OpenColor.Family.Pink;
                    }
                    else if (string.Equals(MostRecentActiveDoc, lower, StringComparison.OrdinalIgnoreCase))
                    {
                        family = OpenColor.Family.Indigo;
                    }
                    else if (MostRecentLoadedDocs.Contains(lower, StringComparer.OrdinalIgnoreCase))
                    {
                        family = OpenColor.Family.Blue;
                    }
                    else
                    {
                        family = OpenColor.Family.Cyan;
                    }
                }

                // Each cell is idealW×idealH, offset from the origin by its grid column and row,
                // then inset by one unit.
                _tiles[i].Bounds = new RectangleF(origin.X + (idealW * x), origin.Y + (idealH * y), idealW, idealH).AdjustSides(-1.0f);
                _tiles[i].Colour = OpenColor.Create(family, 7);
            }
        }

        /// <summary>
        /// Gets the current animation value.
        /// </summary>
        public Animated<Single> State { get; private set; }

        /// <summary>
        /// Show tiles.
        /// </summary>
        public void Show()
        {
            // With no animation yet, the set starts fully shown and skips the redraw request.
            if (State is null)
            {
                State = Animators.Finished<Single>(1.0f, Duration.Normal, Motion.EaseInOut);
                return;
            }

            // Value1 is compared as the target. Retargeting only when it differs avoids restarting
            // a running animation and avoids needless redraws.
            if (State.Value1 != 1.0f)
            {
                State += 1.0f;
                Canvas?.InvalidateSafe();
            }
        }

        /// <summary>
        /// Hides tiles.
        /// </summary>
        public void Hide()
        {
            if (State is null)
            {
                State = Animators.Finished<Single>(0.0f, Duration.Normal, Motion.EaseInOut);
                return;
            }

            // A target of 0 lets Draw dispose the set once the animation reaches it.
            if (State.Value1 != 0.0f)
            {
                State += 0.0f;
                Canvas?.InvalidateSafe();
            }
        }

        /// <summary>
        /// Pushes tiles deeper into background.
        /// </summary>
        public void Bury()
        {
            // Unlike Show and Hide, this creates nothing when State is null.
            if (State is null)
                return;
            // A small positive target keeps the set nearly off-screen but alive, because Draw
            // disposes only when both the current value and the target are at or below 0. On a
            // 400-unit canvas the offset is (1 - 0.003) × 400, truncated to 398.
            if (State.Value1 != 0.003f)
            {
                State += 0.003f;
                Canvas?.InvalidateSafe();
            }
        }

        /// <summary>
        /// Draw all tiles.
        /// </summary>
        /// <param name="context"></param>
        public void Draw(Context context)
        {
            // The canvas is read once so that a Dispose triggered during this call does not affect
            // the early check.
            var canvas = Canvas;

            if (canvas is null)
                return;

            // To be safe, make sure the document is not empty.
            if (!(canvas.Document is null) && !canvas.Document.IsEmpty)
                Hide();

            // Check state.
            var state = context.Animate(State);
            // Both the current value and the target must be 0, so a set that is still sliding away
            // or is being shown again survives.
            if (state <= 0.0f && State.Value1 <= 0.0f)
            {
                // The canvas reference is cleared only when it still points at this set, so a
                // newer set is never detached.
                if (canvas.Tiles == this)
                    canvas.Tiles = null;

                Dispose();
                return;
            }

            // Perform layout.
            Layout(state);

            // Draw command prompts.
            TileRestore.Draw(context);
            // Command tiles are drawn first and never rotate here, so they lie beneath any file
            // tile drawn after them.
            TileOpen.Draw(context);
            TileSand.Draw(context);

            // Draw rotating file tiles later.
            var rotating = _tiles.ToArray();

            // Draw non-rotating tiles first.
            for(int i = 0; i < rotating.Length; i++)
            {
                // Entries drawn in this pass are nulled, so the array then holds only the rotating
                // tiles.
                var tile = rotating[i];

                if (!tile.IsRotating)
                {
                    // Rotating tiles are drawn last so their flipping outline paints over
                    // neighbouring tiles and is never covered by them.
                    rotating[i] = null;
                    tile.Draw(context);
                }
            }

            // And draw rotating tiles last.
            foreach (var tile in rotating)
                tile?.Draw(context);
        }
    }
}
