/*
 * Shows one recent or tutorial file as a flipping canvas tile. The constructor records the path
 * and a date, taken from the recent-files record or else the file's UTC write time. It also notes
 * whether a sibling .ghautosave file exists, then starts a background task that loads a thumbnail,
 * plus a viewport image for .ghz files. When that task gets an image, it runs Invalidate on the UI
 * thread so the tile redraws. With an autosave present, the back face becomes three stacked bands;
 * tooltip, click and drawing code all hit-test the same three rectangles.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using Grasshopper2.UI.Animation;
using Eto.Drawing;
using Grasshopper2.UI.Flex;
using Grasshopper2.Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Icon;
using Grasshopper2.Interop;
using Grasshopper2.UI.Tooltip;

namespace Grasshopper2.UI.Canvas
{
    public sealed class FileTile : Tile
    {
        public static FileTile CreateRecent(string path) => new FileTile(TileKind.FileRecent, path);
        public static FileTile CreateTutorial(string path) => new FileTile(TileKind.FileTutorial, path);

        private FileTile(TileKind kind, string path) : base(kind)
        {
            Path = path;
            AutoSavePath = null;
            HasAutoSave = false;
            // DateTime.MinValue means no date is known, and DrawFaceA then skips the age line. A
            // missing file keeps this value, a null AutoSavePath and HasAutoSave false.
            Date = DateTime.MinValue;

            if (File.Exists(path))
            {
                if (RecentFiles.GetRelevantDate(path, out var date, out _))
                    Date = date;
                else
                    Date = File.GetLastWriteTimeUtc(path);

                // ChangeExtension swaps only the last extension, so a file named b.gh gets the
                // sibling b.ghautosave in the same folder.
                AutoSavePath = System.IO.Path.ChangeExtension(path, ".ghautosave");
                HasAutoSave = File.Exists(AutoSavePath);
            }

            // The task is not awaited, so Thumb and Viewport start out null and are filled later
            // from a worker thread; drawing must cope with either being null.
            _ = Task.Run(() => HarvestThumbnail(path));
        }

        private void HarvestThumbnail(string path)
        {
            // The extension is lower-cased first, so ".GHX" also matches. Any other extension
            // leaves both images null and triggers no redraw.
            switch (System.IO.Path.GetExtension(path).ToLowerInvariant())
            {
                case ".gh":
                case ".ghx":
                    Thumb = HarvestThumbnailFromGH1(path);
                    break;
                case ".ghz":
                    // The returned success flag is ignored; whatever the out values hold is
                    // stored, including nulls.
                    DocumentIO.TryHarvestThumbnails(path, out var thumb, out var view);
                    Thumb = thumb;
                    Viewport = view;
                    break;
            }

            // Invoke runs the redraw on the UI thread. It only happens when at least one image was
            // found and a handler is attached.
            if (Thumb is not null || Viewport is not null)
                if (Invalidate is not null)
                    global::Eto.Forms.Application.Instance.Invoke(Invalidate);
        }

        /// <summary>
        /// Any exception from the older-format reader is swallowed and gives null, so that tile
        /// simply has no canvas back face.
        /// </summary>
        private static Bitmap? HarvestThumbnailFromGH1(string path)
        {
            try
            {
                return Grasshopper1.HarvestThumbnail(path);
            }
            catch { }
            return null;
        }

        public override void ShowTooltip(PointF point)
        {
            // Four label/value rows start with dash placeholders, and these are replaced only when
            // the file still exists on disk.
            var p1 = new LazyStrings(Path, null);
            var p2 = new LazyStrings("Size:", "————————");
            var p3 = new LazyStrings("Created:", "————————");
            var p4 = new LazyStrings("Modified:", "————————");

            if (File.Exists(Path))
            {
                var info = new FileInfo(Path);
                // The size climbs one unit per division while it stays at or above 1024. For
                // example, 3,145,728 bytes gives 3072 kB, then 3.0 MB.
                var size = info.Length / 1024d;
                var unit = "kB";
                if (size >= 1024)
                {
                    size /= 1024d;
                    unit = "MB";
                }

                if (size >= 1024)
                {
                    size /= 1024d;
                    unit = "GB";
                }

                p2 = new LazyStrings(p2.Primary, $"{size:0.0} {unit}");
                p3 = new LazyStrings(p3.Primary, $"{info.CreationTime.ToShortDateString()} {info.CreationTime.ToShortTimeString()}");
                p4 = new LazyStrings(p4.Primary, $"{info.LastWriteTime.ToShortDateString()} {info.LastWriteTime.ToShortTimeString()}");
            }

            // Order matters here: tutorials win even when an autosave exists, and the band checks
            // come before the generic tooltip. A point in the 6-pixel margin outside all three
            // bands falls through to the generic file tooltip.
            if (Kind == TileKind.FileTutorial)
                Frame.Show(null, "Open Tutorial", "Open this tutorial file.", new LazyStrings(System.IO.Path.GetFileNameWithoutExtension(Path), null), false, false);
            else if (HasAutoSave && OpenNormalFile.Contains(point))
                Frame.Show(null, "Autosave Conflict", "Open the regular file and ignore the autosave data." + Environment.NewLine + "First time you make a change to the file, the autosave data will be overwritten and lost.", new LazyStrings(Path, null), false, false);
            else if (HasAutoSave && OpenAutoSaveFile.Contains(point))
                Frame.Show(null, "Autosave Conflict", "Open the autosave file in lieu of the regular file." + Environment.NewLine + "First time you save this file, the regular file will be overwritten and lost.", new LazyStrings(Path, null), false, false);
            else if (HasAutoSave && CompareFiles.Contains(point))
                Frame.Show(null, "Autosave Conflict", "Compare the regular and autosave files.", new LazyStrings(Path, null), false, false);
            else
                Frame.Show(null, "Open File", "Open this recently used file.", new[] { p1, p2, p3, p4 }, false, false);
        }

        public override void Click(Canvas canvas, DocumentBag bag, global::Eto.Forms.MouseEventArgs e)
        {
            if (e.Buttons != MouseButtons.Primary)
                return;

            // The document is captured before opening so the code can tell afterwards whether the
            // canvas switched to a new document. If it did not, the follow-up steps are skipped.
            var initial = canvas.Document;

            // Autosave choices apply only to recent files. A click in the top band or the margin
            // opens the regular file, and a tutorial always opens its own path.
            if (Kind == TileKind.FileRecent && HasAutoSave)
            {
                if (OpenAutoSaveFile.Contains(e.Location))
                    bag.TryOpenDocument(AutoSavePath!, OpenDocumentOptions.Default);
                else if (CompareFiles.Contains(e.Location))
                    DiffCanvas.ShowFileCompareForm(Path, AutoSavePath!, true);
                else
                    bag.TryOpenDocument(Path, OpenDocumentOptions.Default);
            }
            else
                bag.TryOpenDocument(Path, OpenDocumentOptions.Default);

            var current = canvas.Document;
            if (initial == current)
                return;

            // A newly opened tutorial has its file record cleared, so it is not bound to the
            // tutorial's path.
            if (Kind == TileKind.FileTutorial)
                current.File.Clear();

            else if (HasAutoSave)
                current.File.Path = Path;
        }

        public string Path { get; }
        public string? AutoSavePath { get; }
        public bool HasAutoSave { get; private set; }

        public DateTime Date { get; private set; }
        public Bitmap? Thumb { get; private set; }
        public Bitmap? Viewport { get; private set; }

        private const int CanvasFace = 1;
        private const int ViewportFace = 2;
        /// <summary>
        /// Picks the back face from the cursor's horizontal half: right gives viewport, left gives
        /// canvas, falling back to whichever image exists. For example, a right-half point with no
        /// Viewport returns CanvasFace. An autosave always forces the canvas face, which holds the
        /// three bands.
        /// </summary>
        protected override int BackFaceAt(PointF point)
        {
            if (HasAutoSave)
                return CanvasFace;

            var face = point.X > Bounds.MiddleX ? ViewportFace : CanvasFace;

            if (face == ViewportFace && Viewport is null)
                return CanvasFace;

            if (face == CanvasFace && Thumb is null)
                return ViewportFace;

            return face;
        }

        /// <summary>
        /// With an autosave the back face always exists, because it shows the bands rather than an
        /// image.
        /// </summary>
        protected override bool HasBackFace(int face)
        {
            if (HasAutoSave)
                return true;

            return face switch
            {
                ViewportFace => Viewport is not null,

                _ /* canvas */ => Thumb is not null,
            };
        }

        protected override void DrawFaceA(Graphics graphics, RectangleF frame, Color back, Color fore)
        {
            // The frame is halved; the file name goes in the upper half.
            frame.SplitVertical(frame.MiddleY, out var upper, out var lower);

            graphics.DrawTextInFrame(StandardFonts.Sans(FontSize.Normal, FontStyle.Bold), fore, System.IO.Path.GetFileName(Path), upper, TextAlignment.Center);

            if (HasAutoSave)
            {
                graphics.DrawTextInFrame(StandardFonts.Sans(FontSize.Normal, FontStyle.Italic), fore.WithA(0.5f), "Autosave Conflict", lower, TextAlignment.Center);
                return;
            }

            if (Date != DateTime.MinValue)
            {
                var age = DateTime.UtcNow - Date;
                // Non-positive ages, such as a date in the future, draw no age text.
                if (age.Ticks > 0)
                {
                    // The lower half is split again, and the age goes in its bottom quarter of the
                    // tile.
                    lower.SplitVertical(lower.MiddleY, out upper, out lower);
                    graphics.DrawTextInFrame(StandardFonts.Sans(FontSize.Normal, FontStyle.Italic), fore.WithA(0.5f), age.ToAgeString(true, true, false, true), lower, TextAlignment.Center);
                }
            }
        }

        protected override void DrawFaceB(Graphics graphics, RectangleF frame, Color back, Color fore)
        {
            if (HasAutoSave)
            {
                var mp = Editor.Instance.Canvas.PointFromScreen(global::Eto.Forms.Mouse.Position);

                // While the banded face is visible, a redraw is scheduled every 100 ms so the
                // highlight follows the mouse without any mouse events on the tile.
                Editor.Instance.Canvas.ScheduleRedraw(TimeSpan.FromMilliseconds(100));
                if (OpenNormalFile.Contains(mp))
                    graphics.FillRectangle(back.Lighten(0.3f), OpenNormalFile);
                else if (OpenAutoSaveFile.Contains(mp))
                    graphics.FillRectangle(back.Lighten(0.3f), OpenAutoSaveFile);
                else if (CompareFiles.Contains(mp))
                    graphics.FillRectangle(back.Lighten(0.3f), CompareFiles);
                
                graphics.DrawTextInFrame(StandardFonts.Sans(FontSize.Normal, FontStyle.Bold), fore, System.IO.Path.GetFileName(Path), OpenNormalFile, TextAlignment.Center);
                graphics.DrawTextInFrame(StandardFonts.Sans(FontSize.Normal, FontStyle.None), fore, "Open Autosave", OpenAutoSaveFile, TextAlignment.Center);
                graphics.DrawTextInFrame(StandardFonts.Sans(FontSize.Normal, FontStyle.None), fore, "Compare…", CompareFiles, TextAlignment.Center);
                return;
            }

            // BackFace picks which image to draw; if that image has not loaded yet, the face stays
            // blank.
            var bitmap = BackFace == ViewportFace ? Viewport : Thumb;
            if (bitmap is null)
                return;

            frame = frame.ToOuterRectangle(bitmap.Size);
            graphics.DrawImage(bitmap, frame);

            var angle = RotationAngle;
            if (angle >= 1f)
                return;

            // The white wash peaks mid-flip and fades at both ends. An angle of 0.5 gives t 0.5
            // and alpha 0.25, while 0.9 gives t 0.9 and alpha 0.05.
            var t = angle <= 0.5f ? 1 - angle : angle;
            var overlay = new Color(1, 1, 1, 0.5f * (1 - t));
            graphics.FillRectangle(overlay, frame);
        }

        /// <summary>
        /// The three bands split the bounds, inset by 6, into consecutive fractions 0–0.333,
        /// 0.333–0.666 and 0.666–1 along one axis, spanning the whole other axis.
        /// </summary>
        public RectangleF OpenNormalFile => Bounds.AdjustSides(-6).RectangleAt(0, 1, 0, 0.333f);
        public RectangleF OpenAutoSaveFile => Bounds.AdjustSides(-6).RectangleAt(0, 1, 0.333f, 0.666f);
        public RectangleF CompareFiles => Bounds.AdjustSides(-6).RectangleAt(0, 1, 0.666f, 1f);
    }
}
