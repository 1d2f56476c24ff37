using RhinoCodeEditor.Controls;

namespace RhinoCodeEditor.Editor.Controls;

/// <summary>
/// Validate never throws, so these optional fields accept any text, including empty.
/// </summary>
internal class PublisherTextBox : ValidatedTextBox, IStyledControl
{
    #region IStyledControl

    StyleScope IStyledControl.StyleScope { get; }

    #endregion

    public override void Validate()
    {
        // ignore, the validation is done per control
        // because section are not mandatory
    }

    void IStyledControl.UpdateStyle(RCE rce)
    {
        base.UpdateTheme();
    }
}
