/*
 * Progress canvas for a build whose color depends on the build kind. The constructor stores the
 * kind before calling UpdateTheme, because UpdateTheme reads it to pick the color, and the text is
 * always placed on the message.
 */
using Eto.Drawing;
using RhinoCodeEditor.UI;
using RhinoCodeEditor.Components;
using Rhino.Runtime.Code.Execution;

namespace RhinoCodeEditor.Editor.Panels
{
    sealed class StatusPanelProgress : ControlBoardCanvas
    {
        readonly BuildKind _buildKind;

        public StatusPanelProgress(BuildKind buildKind)
        {
            _buildKind = buildKind;
            UpdateTheme();
        }

        public override ControlBoardProgressTrayStyle GetTrayStyle(ControlBoardTraySide side)
        {
            return ControlBoardProgressTrayStyle.TextOnMessage;
        }

        public override void UpdateTheme()
        {
            base.UpdateTheme();

            var theme = UI.ThemeRegistry.ActiveTheme;
            m_canvasColor = GetBuildColor(theme, _buildKind);
        }

        /// <summary>
        /// Debug, Profile and Run map to their theme message colors; any other kind draws a
        /// transparent canvas.
        /// </summary>
        private static Color GetBuildColor(UI.Theme theme, BuildKind buildKind)
        {
            switch (buildKind)
            {
                case BuildKind.Debug:
                    return theme.MessageDebugColor;

                case BuildKind.Profile:
                    return theme.MessageProfileColor;

                case BuildKind.Run:
                    return theme.MessageRunColor;
            }

            return Colors.Transparent;
        }
    }
}
