namespace RhinoCodeEditor.Components
{
    /// <summary>
    /// The plain themed text box that PaddedTextBox wraps (its border and selection are set there),
    /// the single-line counterpart of PureTextArea.
    /// </summary>
    public class PureTextBox : BaseTextBox
    {
    }
}
