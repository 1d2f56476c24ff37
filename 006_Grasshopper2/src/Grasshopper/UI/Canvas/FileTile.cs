/*
 * Shows a recent or tutorial file as a canvas tile and opens it when clicked. The constructor
 * records a date and looks for a sibling autosave file, then loads a thumbnail on a background
 * task; when a thumbnail arrives it triggers a repaint on the UI thread. When an autosave exists,
 * the tile's face is split into three bands: open the normal file, open the autosave, and compare
 * the two. The same three rectangles drive highlighting, tooltips and click handling, so the bands
 * always agree.
 */
using Eto.Drawing;
using Eto.Forms;
using GrasshopperIO.DataBase;
using Rhino;
using System;
using System.IO;
using System.Threading.Tasks;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.Interop;
using Grasshopper.UI.Animation;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Tooltip;

namespace Grasshopper.UI.Canvas
{
    public sealed class FileTile : Tile
    {
        public static FileTile CreateRecent(string path) => new FileTile(TileKind.FileRecent, path);

        public static FileTile CreateTutorial(string path) => new FileTile(TileKind.FileTutorial, path);

        /// <summary>
        /// If the file does not exist, the defaults stay in place. A Date of DateTime.MinValue is
        /// the marker DrawFaceA uses for "no age to show", and without an autosave the three-band
        /// UI is never used.
        /// </summary>
        private FileTile(TileKind kind, string path) : base(kind)
        {
            Path = path;
            AutoSavePath = null;
            HasAutoSave = false;
            Date = DateTime.MinValue;

            if (File.Exists(path))
            {
                // A date from RecentFiles takes precedence. Only when none is found does the
                // file's last write time (UTC) stand in.
                if (RecentFiles.GetRelevantDate(path, out DateTime dt, out RecentFiles.State _))
                {
                    Date = dt;
                }
                else
                {
                    Date = File.GetLastWriteTimeUtc(path);
                }

                // The autosave is looked for next to the file, with only the extension swapped, so
                // "model.ghz" is paired with "model.ghautosave".
                AutoSavePath = System.IO.Path.ChangeExtension(path, ".ghautosave");
                HasAutoSave = File.Exists(AutoSavePath);
            }

            // This runs as a fire-and-forget task, so the constructor returns before any thumbnail
            // exists. Until one arrives, Thumb is null and DrawFaceB draws a dot motif instead.
            _ = Task.Run(() => HarvestThumbnail(path));
        }

        private void HarvestThumbnail(string path)
        {
            var ext = System.IO.Path.GetExtension(path);
            // The extension is matched case-insensitively. Any extension other than the three
            // listed leaves Thumb null, so no repaint is requested.
            switch (ext.ToLowerInvariant())
            {
                case ".gh": case ".ghx": Thumb = HarvestThumbnailFromGH1(path); break;
                case ".ghz": Thumb = HarvestThumbnailFromGH2(path); break;
            }

            // Invalidate is marshalled to the UI thread with Invoke because this method runs on a
            // worker thread.
            if (!(Thumb is null) && !(Invalidate is null))
            {
                Application.Instance.Invoke(Invalidate);
            }
        }

        /// <summary>
        /// Reads the "canvas.png" entry from the archive. Any exception, whether from reading the
        /// archive or decoding the image, produces null and therefore no thumbnail.
        /// </summary>
        private static Bitmap HarvestThumbnailFromGH2(string path)
        {
            try
            {
                var archive = Archive.Read(path);
                var data = archive.GetData("canvas.png");
                using (var stream = new MemoryStream(data))
                {
                    return new Bitmap(stream);
                }
            }
            catch { /* Eh ... */ }

            return null;
        }

        private static Bitmap HarvestThumbnailFromGH1(string path)
        {
            try
            {
                return Grasshopper1.HarvestThumbnail(path);
            }
            catch { /* Eh ... */ }

            return null;
        }

        public override void ShowTooltip(PointF point)
        {
            var nPath = new LazyStrings(Path);
            var nSize = new LazyStrings("Size:", "————————");
            var nCreated = new LazyStrings("Created:", "————————");
            var nModified = new LazyStrings("Modified:", "————————");

            // When the file is missing, the dash placeholders stay. The size is scaled up through
            // kB, MB and GB: for example, 3,500,000 bytes is 3418.0 kB, which is at least 1024, so
            // it becomes "3.3 MB".
            if (File.Exists(Path))
            {
                var info = new FileInfo(Path);

                double size = (double)info.Length / 1024.0; // KB.
                string unit = "kB";
                if (size >= 1024.0) { size /= 1024.0; unit = "MB"; }
                if (size >= 1024.0) { size /= 1024.0; unit = "GB"; }
                nSize = new LazyStrings(nSize.Primary, string.Format("{0:0.0} {1}", size, unit));

                var nCreat = info.CreationTime;
                var nModif = info.LastWriteTime;
                nCreated = new LazyStrings(nCreated.Primary, nCreat.ToShortDateString() + " " + nCreat.ToShortTimeString());
                nModified = new LazyStrings(nModified.Primary, nModif.ToShortDateString() + " " + nModif.ToShortTimeString());
            }

            // Tutorials get a fixed tooltip before any band test. The three autosave bands are
            // then checked in the same order that DrawFaceB highlights them.
            if (Kind == TileKind.FileTutorial)
            {
                Frame.Show(null, "Open Tutorial", "Open this tutorial file.", new LazyStrings(System.IO.Path.GetFileNameWithoutExtension(Path)), false, false);
                return;
            }

            if (HasAutoSave && OpenNormalFile.Contains(point))
            {
                Frame.Show(null, "Autosave Conflict", "Open the regular file and ignore the autosave data." + Environment.NewLine + "First time you make a change to the file, the autosave data will be overwritten and lost.", new LazyStrings(Path), false, false);
                return;
            }
            if (HasAutoSave && OpenAutoSaveFile.Contains(point))
            {
                Frame.Show(null, "Autosave Conflict", "Open the autosave file in lieu of the regular file." + Environment.NewLine + "First time you save this file, the regular file will be overwritten and lost.", new LazyStrings(Path), false, false);
                return;
            }
            if (HasAutoSave && CompareFiles.Contains(point))
            {
                Frame.Show(null, "Autosave Conflict", "Compare the regular and autosave files.", new LazyStrings(Path), false, false);
                return;
            }

            Frame.Show(null, "Open File", "Open this recently used file.", new[] { nPath, nSize, nCreated, nModified }, false, false);
        }

        public override void Click(Grasshopper.UI.Canvas.Canvas canvas, MouseEventArgs e)
        {
            if (e.Buttons != MouseButtons.Primary) { return; } // Only primary mouse click on tile at point.

            // The canvas document is captured before loading, so the code can tell afterwards
            // whether a load actually replaced it. If the load fails or leaves the canvas
            // unchanged, no fix-up is done.
            Document was = canvas.Document;
            if (Kind == TileKind.FileRecent)
            {
                if (HasAutoSave)
                {
                    if (OpenAutoSaveFile.Contains(e.Location))
                    {
                        // The autosave is loaded from its own path. The block below then re-points
                        // the new document at the regular file path.
                        _ = canvas.TryLoadDocument(AutoSavePath, true, true);
                    }
                    else if (CompareFiles.Contains(e.Location))
                    {
                        DiffCanvas.ShowFileCompareForm(Path, AutoSavePath, true);
                    }
                    else // Open BASE (normal) file:
                    {
                        _ = canvas.TryLoadDocument(Path, true, true);
                    }
                }
                else // Normal file doesn't have autosave alternative.
                {
                    _ = canvas.TryLoadDocument(Path, true, true);
                }
            }
            else // File is a tutorial!
            {
                _ = canvas.TryLoadDocument(Path, true, true);
            }

            Document now = canvas.Document;
            if (now != was)
            {
                if (Kind == TileKind.FileTutorial)
                {
                    // Clearing the file association leaves the tutorial as an untitled document,
                    // so saving it cannot overwrite the tutorial file.
                    now.File.Clear(); // Tutorial files are always new and "unsaved", no file path!
                }
                else if (HasAutoSave)
                {
                    // This runs whichever band produced the new document. A document loaded from
                    // AutoSavePath therefore saves over the regular file, as the tooltip warns.
                    now.File.Path = Path; // Recent file "with" autosave file, the document must be associated with original file path (NOT autosave path!).
                }
            }
        }

        public string Path { get; }
        public string AutoSavePath { get; }
        public bool HasAutoSave { get; private set; }
        public DateTime Date { get; private set; }
        public Bitmap Thumb { get; private set; }

        protected override void DrawFaceA(Graphics graphics, RectangleF frame, Color back, Color fore)
        {
            // The upper half always shows the file name. The lower half shows either the autosave
            // warning or the file's age.
            frame.SplitVertical(frame.MiddleY, out RectangleF upper, out RectangleF lower);
            graphics.DrawTextInFrame(StandardFonts.Sans(FontSize.Normal, FontStyle.Bold), fore, System.IO.Path.GetFileName(Path), upper, TextAlignment.Center);

            if (HasAutoSave)
            {
                graphics.DrawTextInFrame(StandardFonts.Sans(FontSize.Normal, FontStyle.Italic), fore.WithA(0.5f), "Autosave Conflict", lower, TextAlignment.Center);
            }
            else if (Date != DateTime.MinValue)
            {
                var age = DateTime.UtcNow - Date;
                // Dates in the future give a non-positive age, and no age is drawn for them. The
                // lower half is split again, so the age sits in the bottom quarter of the frame.
                if (age.Ticks > 0)
                {
                    lower.SplitVertical(lower.MiddleY, out upper, out lower);
                    graphics.DrawTextInFrame(StandardFonts.Sans(FontSize.Normal, FontStyle.Italic), fore.WithA(0.5f), age.ToAgeString(true), lower, TextAlignment.Center);
                }
            }
        }

        protected override void DrawFaceB(Graphics graphics, RectangleF frame, Color back, Color fore)
        {
            if (HasAutoSave)
            {
                // Mouse hover is polled on every paint rather than tracked through events.
                // Scheduling a redraw 100 ms ahead keeps the highlight current for as long as this
                // face keeps being painted.
                var mouse = Editor.Instance.Canvas.PointFromScreen(Mouse.Position);
                Editor.Instance.Canvas.ScheduleRedraw(TimeSpan.FromMilliseconds(100));

                if (OpenNormalFile.Contains(mouse)) { graphics.FillRectangle(back.Lighten(0.30f), OpenNormalFile); }
                else if (OpenAutoSaveFile.Contains(mouse)) { graphics.FillRectangle(back.Lighten(0.30f), OpenAutoSaveFile); }
                else if (CompareFiles.Contains(mouse)) { graphics.FillRectangle(back.Lighten(0.30f), CompareFiles); }

                graphics.DrawTextInFrame(StandardFonts.Sans(FontSize.Normal, FontStyle.Bold), fore, System.IO.Path.GetFileName(Path), OpenNormalFile, TextAlignment.Center);
                graphics.DrawTextInFrame(StandardFonts.Sans(FontSize.Normal, FontStyle.None), fore, "Open Autosave", OpenAutoSaveFile, TextAlignment.Center);
                graphics.DrawTextInFrame(StandardFonts.Sans(FontSize.Normal, FontStyle.None), fore, "Compare…", CompareFiles, TextAlignment.Center);
            }
            else // Simple GUI or Thumbnail:
            {
                var thumb = Thumb;
                if (thumb is null) { graphics.FillMotif(frame, MotifFlavour.Dots, MotifStrength.Medium, fore); return; }

                // The frame is replaced by a rectangle derived from the thumbnail's size, so the
                // image keeps its own proportions.
                frame = frame.ToOuterRectangle(thumb.Size);
                graphics.DrawImage(thumb, frame);

                var angle = RotationAngle;
                // A RotationAngle of zero or less, or of 1 or more, draws no overlay. Between
                // those values, a white veil fades from alpha 0.5 toward 0; for example, an angle
                // of 0.4 gives alpha 0.3.
                if (angle <= 0f) { return; }

                if (angle < 1f)
                {
                    Color hue = new Color(1f, 1f, 1f, 0.5f - 0.5f * angle);
                    graphics.FillRectangle(hue, frame);
                }
            }
        }

        /// <summary>
        /// Each band is computed from Bounds adjusted by -6. The bands cover the fractions 0–0.333,
        /// 0.333–0.666 and 0.666–1, so the boundaries match the order of the hit tests.
        /// </summary>
        public RectangleF OpenNormalFile => Bounds.AdjustSides(-6).RectangleAt(0.0f, 1.0f, 0.0f, 0.333f);
        public RectangleF OpenAutoSaveFile => Bounds.AdjustSides(-6).RectangleAt(0.0f, 1.0f, 0.333f, 0.666f);
        public RectangleF CompareFiles => Bounds.AdjustSides(-6).RectangleAt(0.0f, 1.0f, 0.666f, 1.0f);
    }
}
