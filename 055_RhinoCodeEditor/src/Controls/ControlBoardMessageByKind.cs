using RhinoCodeEditor.Extensions;
using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Controls
{
    /// <summary>
    /// Represents a message oriented control to use in a <see cref="ControlBoard"/>.
    /// It also can act as an animation and output based on the kind assigned.
    /// </summary>
    internal class ControlBoardMessageByKind : ControlBoardMessage
    {
        #region Members

        protected ControlBoardMessageKind m_kind;

        #endregion
        #region Constructors

        public ControlBoardMessageByKind(ControlBoardMessageKind kind, string message) : base(message)
        {
            m_kind = kind;

            // Called again because m_kind is assigned after the base constructor.
            UpdateTheme();
        }

        #endregion
        #region Themes

        public override void UpdateTheme()
        {
            base.UpdateTheme();
            // The kind colour is applied after base.UpdateTheme, so the dismiss bar keeps the
            // colour that base.UpdateTheme copied into it.
            m_progressBarColor = m_kind.GetKindColor(ThemeRegistry.ActiveTheme);
        }

        #endregion
    }
}
