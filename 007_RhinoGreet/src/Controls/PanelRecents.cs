/*
 * Shows the model's recent files as a grid of cells, each with a thumbnail above the file name; a
 * click opens a file through OpenRecent. LayoutCells computes the cell rectangles on each size
 * change. OnPaint and HitTest pair m_cells with m_files by index. Cells beyond the file count are
 * drawn as empty placeholders and never hit. While IsOpening is set and the model has an
 * OpeningFile, the grid is replaced by that file's preview with an "Opening" caption pill.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Rhino.UI;
using RhinoGreet.Layers;
using RhinoGreet.Models;

namespace RhinoGreet.Controls
{
    internal class PanelRecents : PanelFiles
    {
        /// <summary>
        /// Cell rectangles in row-major order, matching file order. The array is empty when no grid
        /// fits.
        /// </summary>
        protected Rectangle[] m_cells = Array.Empty<Rectangle>();

        protected override GreetFiles GetFiles(RhinoGreetModel vm) => vm.Recents;

        protected override void Activate(RhinoGreetModel vm, GreetFile file) => vm.OpenRecent(file);

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            LayoutCells();
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (m_theme == null)
                return;

            var gx = e.Graphics;
            var opening = m_vm?.OpeningFile;
            // The opening view replaces the whole grid, so no cells are drawn.
            if (IsOpening && opening != null)
            {
                DrawOpening(gx, opening);
                return;
            }

            for (var i = 0; i < m_cells.Length; i++)
            {
                // Cells without a file get null and are drawn as placeholders.
                var file = (i < m_files.Count) ? m_files[i] : null;
                DrawCell(gx, m_cells[i], file, hover: i == m_hover);
            }
        }

        protected override int HitTest(Point pt)
        {
            // Limited to the smaller count, so placeholder cells never report a hit.
            var count = Math.Min(m_cells.Length, m_files.Count);
            for (var i = 0; i < count; i++)
            {
                if (m_cells[i].Contains(pt))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Splits the area into RecentColumns by RecentRows cells with RecentGutter between them.
        /// Positions and sizes are kept fractional and each value is rounded separately, so
        /// rounding error does not build up across columns.
        /// </summary>
        protected void LayoutCells()
        {
            var columns = Ruler.RecentColumns;
            var rows = Ruler.RecentRows;
            if (Width <= 0 || Height <= 0 || columns <= 0 || rows <= 0)
            {
                m_cells = Array.Empty<Rectangle>();
                return;
            }

            var top = Ruler.RecentMargin.Top;
            var gutter = Ruler.RecentGutter;

            // Fractional layout with rounding at the end.
            var left = (float)Ruler.RecentMargin.Left;
            var rTop = (float)top;
            // right and bottom are the available width and height, not edge coordinates. The
            // height is Height - top, so the last row ends exactly at Height with no bottom
            // margin.
            var right = (float)Width - Ruler.RecentMargin.Horizontal;
            var bottom = (float)Height - top;
            if (right <= 0 || bottom <= 0)
            {
                m_cells = Array.Empty<Rectangle>();
                return;
            }

            var totalGutterW = gutter * (columns - 1);
            var totalGutterH = gutter * (rows - 1);
            // For example, Width 620 with margins 10 and 10 gives 600. Three columns with gutter
            // 15 give cellW (600 - 30) / 3 = 190 and x at 10, 215 and 420.
            var cellW = (right - totalGutterW) / columns;
            var cellH = (bottom - totalGutterH) / rows;

            var cells = new Rectangle[columns * rows];
            for (var r = 0; r < rows; r++)
            {
                for (var c = 0; c < columns; c++)
                {
                    var x = left + (c * (cellW + gutter));
                    var y = rTop + (r * (cellH + gutter));
                    cells[(r * columns) + c] = new Rectangle(
                        (int)Math.Round(x),
                        (int)Math.Round(y),
                        (int)Math.Round(cellW),
                        (int)Math.Round(cellH));
                }
            }
            m_cells = cells;
        }

        protected void DrawOpening(Graphics graphics, GreetFile file)
        {
            var margin = Ruler.RecentMargin;
            var availW = (float)Width - margin.Horizontal;
            // As in the grid, only the top margin is taken from the height.
            var availH = (float)Height - margin.Top;
            if (availW <= 0 || availH <= 0)
                return;

            // Letterbox: fit the preview inside the available area preserving aspect, centered.
            var available = new RectangleF(margin.Left, margin.Top, availW, availH);
            var preview = file.Preview;
            // Without a preview, the whole available area is used and filled with the cell fill
            // colour.
            var dest = (preview == null) ? available : Ruler.FitCenter(new RectangleF(0, 0, preview.Width, preview.Height), available);

            if (preview == null)
            {
                using (var brush = new SolidBrush(m_theme.RecentCellFill))
                    graphics.FillRectangle(brush, dest);
            }
            else
            {
                graphics.DrawImage(preview, dest);
            }

            using (var border = new Pen(m_theme.RecentCellBorder, 2))
            {
                graphics.DrawRectangle(border, dest.X, dest.Y, dest.Width, dest.Height);
                // The caption is drawn after the border so the pill lies over it.
                DrawOpeningCaption(graphics, dest, file);
            }
        }

        protected void DrawOpeningCaption(Graphics graphics, RectangleF picture, GreetFile file)
        {
            var padding = Ruler.RecentOpeningPadding;
            var margin = Ruler.RecentOpeningMargin;
            // Margin and padding are taken off both sides. With no room left, the caption is
            // skipped.
            var innerWidth = Convert.ToInt32(picture.Width) - ((margin + padding) * 2);
            if (innerWidth <= 0)
                return;

            var font = m_theme.FontPrimary;
            var text = string.Format(Localization.LocalizeString("Opening {0}", 1), file.FileName);
            var fitted = Ruler.FitPath(font, text, innerWidth, out var textSize, out _);
            if (string.IsNullOrEmpty(fitted))
                return;

            // Pill size is the fitted text width plus padding on both sides, by the font height
            // rounded up plus padding.
            var size = new Size(textSize.Width + (padding * 2), Convert.ToInt32(Math.Ceiling(Ruler.MeasureHeight(font))) + (padding * 2));
            var x = Convert.ToInt32(picture.X + (picture.Width - size.Width) / 2);
            // The pill is centred horizontally and set margin pixels above the picture bottom. It
            // is skipped if it would reach above the picture top.
            var y = Convert.ToInt32(picture.Bottom) - margin - size.Height;
            if (y < picture.Y)
                return;

            var pill = new Rectangle(x, y, size.Width, size.Height);
            // Antialiasing is enabled just for the rounded pill and then restored, so later
            // drawing uses the previous setting.
            var save = graphics.AntiAlias;
            graphics.AntiAlias = true;
            Artist.DrawRoundedBoxFilled(graphics, pill, m_theme.RecentOpeningFill);
            graphics.AntiAlias = save;
            using (var inkBrush = new SolidBrush(m_theme.RecentOpeningInk))
                graphics.DrawText(font, inkBrush, x + padding, y + padding, fitted);
        }

        protected void DrawCell(Graphics graphics, Rectangle cell, GreetFile file, bool hover)
        {
            if (cell.Width <= 0 || cell.Height <= 0)
                return;

            // The hover wash is drawn only for cells holding a file.
            if (hover && file != null)
            {
                // Subtle wash behind the whole cell, slightly larger than the cell so it bleeds at the edges.
                using var wash = new SolidBrush(m_theme.RecentCellHover);
                // The wash grows by the offset on the left, right and top. The height adds only
                // one offset, so its bottom lines up with the cell bottom.
                var washRect = new Rectangle(
                    cell.X - Ruler.RecentHoverOffset,
                    cell.Y - Ruler.RecentHoverOffset,
                    cell.Width + (Ruler.RecentHoverOffset * 2),
                    cell.Height + Ruler.RecentHoverOffset);
                graphics.FillRectangle(wash, washRect);
            }

            // The label strip is capped at the cell height; the thumbnail gets the rest, which can
            // be zero.
            var labelHeight = Math.Min(Ruler.RecentLabelHeight, cell.Height);
            var thumb = new RectangleF(cell.X, cell.Y, cell.Width, cell.Height - labelHeight);
            var label = new RectangleF(cell.X, thumb.Bottom, cell.Width, labelHeight);

            // A placeholder gets a fill and a 1-pixel border but no label.
            if (file == null)
            {
                using var fillBrush = new SolidBrush(m_theme.RecentCellFill);
                using var borderPen = new Pen(m_theme.RecentEmptyCellBorder, 1);
                graphics.FillRectangle(fillBrush, thumb);
                graphics.DrawRectangle(borderPen, thumb.X, thumb.Y, thumb.Width, thumb.Height);
                return;
            }

            var preview = file.Preview;
            // A zero-height thumbnail falls back to the plain fill instead of drawing the image.
            if (preview != null && thumb.Height > 0)
                graphics.DrawImage(preview, PanelFiles.FillCrop(preview, thumb), thumb);
            else
            {
                using var fillBrush = new SolidBrush(m_theme.RecentCellFill);
                graphics.FillRectangle(fillBrush, thumb);
            }

            using var b = new Pen(m_theme.RecentCellBorder, 2);
            graphics.DrawRectangle(b, thumb.X, thumb.Y, thumb.Width, thumb.Height);

            var font = m_theme.FontMedium;
            var maxTextWidth = Convert.ToInt32(label.Width);
            var fitted = Ruler.FitPath(font, file.FileName, maxTextWidth, out var _, out var _);
            var x = label.X;
            // The text is vertically centred in the label strip using the offset from CenterTextY.
            var y = label.Y + Ruler.CenterTextY(font, (int)label.Height, out var fontY);
            // The text colour depends on the hover state.
            using var textBrush = new SolidBrush(m_theme.RecentCellText(hover));
            graphics.DrawText(font, textBrush, x, y, fitted);
        }
    }
}
