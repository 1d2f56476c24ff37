/*
 * Draws a status message whose canvas color follows the notification kind, with a dismiss bar
 * shaded from that color. The dismiss area is laid out from the right edge: an optional icon
 * first, then the dismiss text to its left.
 */
using Rhino.Runtime.Code.Editor;
using Eto.Drawing;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.Extensions;

namespace RhinoCodeEditor.Editor.Panels
{
    sealed class StatusPanelNotification : ControlBoardMessage
    {
        readonly Notification _notif;

        private readonly string _dismissIconId;

        public override void UpdateTheme()
        {
            base.UpdateTheme();

            var theme = UI.ThemeRegistry.ActiveTheme;
            m_canvasColor = theme.GetKindColor(_notif.NotificationKind);

            // The dismiss bar is derived from the canvas color, adjusted by the theme appearance
            // with a factor of .85, so it stays tied to the message kind.
            m_dismissBarColor = m_canvasColor.AdjustByTheme(theme.Appearance, .85f);
        }

        protected override void DrawDismiss(Graphics graphics, RectangleF bounds, Padding padding, Padding border)
        {
            graphics.FillRectangle(m_dismissBarColor, bounds);

            // Text and icon are centered vertically inside the bounds height.
            var size = graphics.MeasureString(m_font, m_dismissMessage);
            var y = (bounds.Height - size.Height) / 2;
            // x moves leftward from the right padding edge. For example, with Right 300, padding
            // 8, a 16-wide icon, spacing 4 and text 60 wide, the icon is drawn at 276 and the text
            // at 212.
            var x = bounds.Right - padding.Right;

            if (UI.ThemeRegistry.ActiveTheme.TryGetIcon(_dismissIconId, out var icon,
                                                UI.IconStyle.Default, UI.IconSize.Compact))
            {
                var iconY = (bounds.Height - icon.Size.Height) / 2;
                x -= icon.Size.Width;

                graphics.DrawImage(icon, new PointF(x, iconY));

                x -= UI.Theme.LayoutSpacing;
            }

            x -= size.Width;
            graphics.DrawText(m_font, m_dismissTextColor, x, y, m_dismissMessage);
        }
    }
}
