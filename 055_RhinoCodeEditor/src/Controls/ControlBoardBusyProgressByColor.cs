namespace RhinoCodeEditor.Controls
{
    /// <summary>
    /// Represents a busy message oriented control to use in a <see cref="ControlBoard"/>.
    /// It also can act as an animation and output based on the colors defined.
    /// </summary>
    internal class ControlBoardBusyProgressByColor : ControlBoardBusyProgress
    {
        public ControlBoardBusyProgressByColor(Eto.Drawing.Color color, string message, ControlBoardProgressLocation location, int height, int width = 128, int spacing = 6, int speed = 4)
          : base(message, location, height, width, spacing, speed)
        {
            // The colour is set after the base constructor and is not re-derived on theme change,
            // so it survives UpdateTheme.
            m_progressBarColor = color;
            UpdateTheme();
        }
    }
}
