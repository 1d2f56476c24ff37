using RhinoCodeEditor.Extensions;
using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Controls
{
    /// <summary>
    /// Represents a busy message oriented control to use in a <see cref="ControlBoard"/>.
    /// It also can act as an animation and output based on the kind assigned.
    /// </summary>
    internal class ControlBoardBusyProgressByKind : ControlBoardBusyProgress
    {
        #region Members

        protected ControlBoardMessageKind m_kind;
        #endregion
        #region Constructors

        public ControlBoardBusyProgressByKind(ControlBoardMessageKind kind, string message, ControlBoardProgressLocation location, int height, int width = 128, int spacing = 6, int speed = 4)
          : base(message, location, height, width, spacing, speed)
        {
            m_kind = kind;

            // Called again so the bar colour reflects m_kind, which was unset while the base
            // constructors ran.
            UpdateTheme();
        }

        #endregion
        #region Themes

        public override void UpdateTheme()
        {
            base.UpdateTheme();
            // The kind colour is applied after base.UpdateTheme, which also sets the text colour
            // from the theme.
            m_progressBarColor = m_kind.GetKindColor(ThemeRegistry.ActiveTheme);
        }

        #endregion
    }
}
