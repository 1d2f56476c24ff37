using Eto.Drawing;
using Eto.Forms;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;

using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components
{
    public abstract partial class EditorSearch<TModel>
    {
        protected partial class ItemDrawable
        {
            /// <summary>
            /// A searched code: its icon and title, and while the row is hovered the replace-all button (the icon of
            /// the replace command), whose rectangle the mouse handlers test.
            /// </summary>
            protected void DrawCodesItem(PaintEventArgs e, ISearchCodesItem item)
            {
                var g = e.Graphics;
                int height = Size.Height;
                int width = Size.Width - Ruler.Padding;
                int left = Ruler.Padding;
                if (left >= width)
                    return;

                if (Theme.TryGetIcon(item.Code, out var icon))
                {
                    g.DrawImage(icon, left, (height - icon.Height) / 2);
                    left += icon.Width + Ruler.Spacing;
                }

                width = DrawReplaceButton(g, m_replaceMatchesCmd, width, height);

                var font = Theme.FontPrimary;
                var color = IsSelected ? Theme.TextAccentActiveColor : Theme.TextActiveColor;
                var title = item.Code.Title ?? string.Empty;
                if (left < width)
                    g.DrawText(font, color, left, font.GetVisuallyAlignedY(height), title.FitText(font, width - left));
            }

            /// <summary>
            /// A match: its line number, then the text before, the matched text on its highlight and the text after,
            /// each cut to the width left; while hovered, the replace button at the right.
            /// </summary>
            protected void DrawMatchItem(PaintEventArgs e, ISearchMatchItem item)
            {
                var g = e.Graphics;
                int height = Size.Height;
                int width = DrawReplaceButton(g, m_replaceMatchCmd, Size.Width - Ruler.Padding, height);
                float left = Ruler.Padding;
                if (left >= width)
                    return;

                var match = item.Match;
                var number = match.Range.Start.LineNumber.ToString();
                var numberSize = g.MeasureString(Theme.FontSmallMono, number);
                g.DrawText(Theme.FontSmallMono, Theme.TextColor, left, (height - numberSize.Height) / 2, number);
                left += numberSize.Width + Ruler.Spacing;

                var font = Theme.FontMedium;
                var textColor = IsSelected ? Theme.TextAccentActiveColor : Theme.TextActiveColor;
                var matchColor = IsSelected ? Theme.TextMatchAccentColor : Theme.TextMatchColor;
                var matchFill = IsSelected ? Theme.TextMatchAccentFillColor : Theme.TextMatchFillColor;
                foreach (var (text, isMatch) in new[] { (match.Before, false), (match.Text, true), (match.After, false) })
                {
                    if (left >= width)
                        return;
                    var part = (text ?? string.Empty).FitText(font, (int)(width - left));
                    var size = g.MeasureString(font, part);
                    if (isMatch)
                        g.FillRectangle(matchFill, left, 0, size.Width, height);
                    g.DrawText(font, isMatch ? matchColor : textColor, left, (height - size.Height) / 2, part);
                    left += size.Width;
                }
            }

            /// <summary>
            /// While the row is hovered, draws the replace command's icon at the right edge and keeps its rectangle;
            /// the width left for the row's text.
            /// </summary>
            int DrawReplaceButton(Graphics g, ICommand command, int width, int height)
            {
                m_replaceButtonHitbox = RectangleF.Empty;
                var style = m_replaceButtonHover ? IconStyle.Hover : IconStyle.Default;
                if (!m_itemHover || command is null || !Theme.TryGetIcon(command, out var icon, style, IconSize.Compact))
                    return width;

                m_replaceButtonHitbox = new RectangleF(width - icon.Width, (height - icon.Height) / 2, icon.Width, icon.Height);
                g.DrawImage(icon, m_replaceButtonHitbox);
                return width - icon.Width - Ruler.Padding;
            }
        }
    }
}
