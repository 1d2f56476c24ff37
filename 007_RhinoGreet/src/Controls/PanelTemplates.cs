/*
 * Draws the template chooser: a header, a scrolling list of template files on the left, and a box
 * on the right with the name and notes of the hovered file, or else of the preferred one. Resizing
 * recomputes both regions and then clamps the scroll. Wheel scrolling, painting, hit-testing and
 * refreshing the list all share m_scroll and the fixed row height, so a row's top is always the
 * list top plus index times row height minus the scroll. The base file panel supplies the file
 * list and calls Activate, which opens the chosen file as a template.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using RhinoGreet.Layers;
using RhinoGreet.Models;

namespace RhinoGreet.Controls;

class PanelTemplates : PanelFiles
{
  // Vertical scroll offset of the template list, in pixels. Only the left file list scrolls.
  protected int m_scroll;

  // Bold derivative of a theme font, cached together with the font it was made from.
  protected Font m_bold;
  protected Font m_boldSource;

  // The scrolling file list on the left and the text region on the right.
  protected Rectangle m_fileBox = Rectangle.Empty;
  protected Rectangle m_hintBox = Rectangle.Empty;

  // Index of the preferred template, or -1 when there is none.
  protected int m_preferred = -1;

  protected override GreetFiles GetFiles(RhinoGreetModel vm)
  {
    return vm.Templates;
  }

  protected override void Activate(RhinoGreetModel vm, GreetFile file)
  {
    vm.OpenTemplate(file);
  }

  /// <summary>
  /// Only the first file flagged preferred is kept. The scroll is clamped again because a shorter
  /// list can lower the largest allowed offset.
  /// </summary>
  protected override void OnFilesRefreshed()
  {
    m_preferred = -1;
    for (int i = 0; i < m_files.Count; i++)
    {
      if (m_files[i].IsPreferred)
      {
        m_preferred = i;
        break;
      }
    }
    ClampScroll();
  }

  protected override void OnSizeChanged(EventArgs e)
  {
    base.OnSizeChanged(e);
    LayoutRegions();
    ClampScroll();
    Invalidate();
  }

  protected override void OnMouseWheel(MouseEventArgs e)
  {
    base.OnMouseWheel(e);
    int max = MaxScroll();
    if (max <= 0)
      return;

    // A positive delta (wheel up) lowers the offset. With a row height of 24, one notch gives a
    // delta of 24, so a scroll of 50 becomes 26, and the result is clamped to the range 0 to max.
    int delta = (int)Math.Round(e.Delta.Height * Ruler.TemplateRowHeight);
    int scroll = Math.Min(max, Math.Max(0, m_scroll - delta));
    if (scroll != m_scroll)
    {
      m_scroll = scroll;
      // The rows moved under a cursor that stayed still, so the hovered index is recomputed from
      // the cursor position.
      m_hover = HitTest((Point)e.Location);
      Invalidate();
    }
  }

  protected override void OnPaint(PaintEventArgs e)
  {
    base.OnPaint(e);

    if (m_theme is null)
      return;

    Graphics graphics = e.Graphics;

    using SolidBrush ink = new SolidBrush(m_theme.TemplateHeaderInk);

    string header = m_vm?.Legacy.TemplateHeader ?? string.Empty;
    graphics.DrawText(m_theme.FontLargeBold, ink, 14, 14, header);

    if (m_fileBox.Width > 0 && m_fileBox.Height > 0)
    {
      graphics.SetClip(m_fileBox);
      for (int i = 0; i < m_files.Count; i++)
      {
        // For example, with a list top of 40, index 3, rows 24 high and a scroll of 30, the row's
        // top is 40 + 72 - 30 = 82. Rows wholly outside the box are skipped, and the clip trims
        // rows that are only partly visible.
        int top = m_fileBox.Y + (i * Ruler.TemplateRowHeight) - m_scroll;
        Rectangle row = new Rectangle(m_fileBox.X, top, m_fileBox.Width, Ruler.TemplateRowHeight);
        if (row.Bottom < m_fileBox.Top || row.Top > m_fileBox.Bottom)
          continue;

        DrawRow(graphics, row, m_files[i], i == m_hover);
      }
      graphics.ResetClip();
    }

    if (m_hintBox.Width > 0 && m_hintBox.Height > 0)
    {
      graphics.SetClip(m_hintBox);
      GreetFile active = GetActiveFile();
      // When no file is hovered or preferred, the model's general hint title and notes fill the
      // box.
      if (active is not null)
        DrawHint(graphics, m_hintBox, active.FileName, active.Description ?? string.Empty);
      else if (m_vm is not null)
        DrawHint(graphics, m_hintBox, m_vm.Legacy.TemplateHintTitle, m_vm.Legacy.TemplateHintNotes);
      graphics.ResetClip();
    }
  }

  // Hit-tests the left column only, accounting for the current scroll. The header and the hint box are
  // not clickable.
  protected override int HitTest(Point pt)
  {
    if (!m_fileBox.Contains(pt))
      return -1;

    // Converts the point to list coordinates. With a list top of 40, a point at 100 and a scroll
    // of 30, y is 90, which gives index 3 when rows are 24 high.
    int y = pt.Y - m_fileBox.Y + m_scroll;
    if (y < 0)
      return -1;

    int index = y / Ruler.TemplateRowHeight;
    if (index < 0 || index >= m_files.Count)
      return -1;

    return index;
  }

  // Splits the surface into the scrolling left file list and the right text region.
  protected void LayoutRegions()
  {
    // A zero-sized surface empties both regions, which makes painting skip them.
    if (Width <= 0 || Height <= 0)
    {
      m_fileBox = Rectangle.Empty;
      m_hintBox = Rectangle.Empty;
      return;
    }

    int height = Math.Max(0, Height - Ruler.TemplateMargin.Vertical);
    // The list width is capped at TemplateListWidth and shrinks to whatever fits inside the
    // horizontal margins.
    int list = Math.Min(Ruler.TemplateListWidth, Math.Max(0, Width - Ruler.TemplateMargin.Horizontal));

    m_fileBox = new Rectangle(Ruler.TemplateMargin.Left, Ruler.TemplateMargin.Top, list, height);

    int hintLeft = Ruler.TemplateMargin.Left + list + Ruler.TemplateGutter;
    // The hint box takes the remaining width after the gutter, less the hint padding, and never
    // goes below zero.
    int hintWidth = Math.Max(0, Width - hintLeft - Ruler.TemplateHintPadding.Horizontal);
    m_hintBox = new Rectangle(hintLeft, Ruler.TemplateMargin.Top, hintWidth, height);
  }

  // The file whose name and notes the hint box shows: the hovered file, or when the cursor is not over a
  // file, the preferred one.
  protected GreetFile GetActiveFile()
  {
    if (m_hover >= 0 && m_hover < m_files.Count)
      return m_files[m_hover];
    if (m_preferred >= 0 && m_preferred < m_files.Count)
      return m_files[m_preferred];
    return null;
  }

  protected void DrawRow(Graphics graphics, Rectangle row, GreetFile file, bool hover)
  {
    int icon = Ruler.IconSize;
    int iconTop = Convert.ToInt32((row.Height - icon) / 2f);
    Artist.DrawFileImage(graphics, m_theme, file, row.X, row.Y + iconTop);

    bool preferred = file.IsPreferred;
    Font font = preferred ? GetBoldFont(m_theme.FontMedium) : m_theme.FontMedium;

    int textLeft = row.X + Ruler.IconSize + Ruler.TemplateLabelPaddingLeft;
    int maxWidth = row.Right - textLeft;

    // The name is fitted to the space after the icon. The measured labelSize also sets the
    // position and length of the hover underline.
    string label = Ruler.FitPath(font, file.FileName, maxWidth, out Size labelSize, out int chars);
    float textTop = row.Y + Ruler.CenterTextY(font, row.Height, out float lineHeight);

    using SolidBrush ink = new SolidBrush(m_theme.Ink);
    graphics.DrawText(font, ink, textLeft, textTop, label);

    if (!hover)
      return;

    // The underline sits one pixel above the bottom of the label's measured height and spans
    // exactly the label's width.
    float underlineY = textTop + labelSize.Height - 1;
    using Pen pen = new Pen(m_theme.Ink, 1);
    graphics.DrawLine(pen, textLeft, underlineY, textLeft + labelSize.Width, underlineY);
  }

  protected void DrawHint(Graphics graphics, Rectangle area, string title, string notes)
  {
    using SolidBrush fill = new SolidBrush(m_theme.TemplateHintFill);
    using Pen border = new Pen(m_theme.TemplateHintBorder, 1);

    graphics.FillRectangle(fill, area);
    // The border is drawn one pixel short in width and height so that its right and bottom edges
    // stay inside the area.
    graphics.DrawRectangle(border, area.X, area.Y, area.Width - 1, area.Height - 1);

    int left = area.X + Ruler.TemplateHintPadding.Left;
    int maxWidth = area.Width - Ruler.TemplateHintPadding.Horizontal;
    if (maxWidth <= 0)
      return;

    using SolidBrush ink = new SolidBrush(m_theme.Ink);

    // The file name spans a bounded title band reserved at the top.
    Font bold = GetBoldFont(m_theme.FontPrimary);
    float boldLineHeight = Ruler.MeasureHeight(bold, null);
    int titleBottom = area.Y + Ruler.TemplateHintPadding.Top + Ruler.TemplateLabelHeight;
    float y = area.Y + Ruler.TemplateHintPadding.Top;

    foreach (string line in Ruler.WrapText(bold, title, maxWidth))
    {
      // Title lines that would cross titleBottom are dropped. The notes still begin at
      // titleBottom, however many title lines fitted.
      if (y + boldLineHeight > titleBottom)
        break;
      graphics.DrawText(bold, ink, left, y, line);
      y += boldLineHeight;
    }

    // The notes start below the title band and run to the bottom padding.
    Font font = m_theme.FontPrimary;
    float lineHeight = Ruler.MeasureHeight(font, null);
    int bottom = area.Bottom - Ruler.TemplateHintPadding.Bottom;
    y = titleBottom;

    foreach (string line in Ruler.WrapText(font, notes, maxWidth))
    {
      // Drawing stops at the first notes line that would pass the bottom padding.
      if (y + lineHeight > bottom)
        return;
      graphics.DrawText(font, ink, left, y, line);
      y += lineHeight;
    }
  }

  protected Font GetBoldFont(Font source)
  {
    // Only one source font is cached at a time, so asking for a different source replaces the
    // cached bold font.
    if (!ReferenceEquals(m_boldSource, source) || m_bold is null)
    {
      m_boldSource = source;
      m_bold = new Font(source.Family, source.Size, FontStyle.Bold, FontDecoration.None);
    }
    return m_bold;
  }

  protected int MaxScroll()
  {
    // For example, 10 rows of 24 make 240 pixels, and in a 200-pixel box the largest scroll is 40.
    // It is 0 when the whole list fits.
    int height = m_files.Count * Ruler.TemplateRowHeight;
    return Math.Max(0, height - m_fileBox.Height);
  }

  protected void ClampScroll()
  {
    int max = MaxScroll();
    if (m_scroll > max)
      m_scroll = max;
    else if (m_scroll < 0)
      m_scroll = 0;
  }
}
