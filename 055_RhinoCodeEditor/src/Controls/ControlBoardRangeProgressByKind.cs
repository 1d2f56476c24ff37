using RhinoCodeEditor.Extensions;
using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Controls
{
    /// <summary>
    /// Represents a range based (0.0% - 100.0%) message oriented control to use in a <see cref="ControlBoard"/>.
    /// It also can act as an animation and output based on the kind assigned.
    /// </summary>
    internal class ControlBoardRangeProgressByKind : ControlBoardRangeProgress
    {
        #region Members

        protected ControlBoardMessageKind m_kind;

        #endregion
        #region Constructors

        public ControlBoardRangeProgressByKind(ControlBoardMessageKind kind, float position, string message)
          : base(position, message)
        {
            m_kind = kind;

            // Called again because m_kind is assigned after the base constructor has already run
            // UpdateTheme.
            UpdateTheme();
        }

        #endregion
        #region Themes

        public override void UpdateTheme()
        {
            base.UpdateTheme();
            // The kind's colour replaces the base bar colour after the base theme update.
            m_progressBarColor = m_kind.GetKindColor(ThemeRegistry.ActiveTheme);
        }

        #endregion
    }
}
