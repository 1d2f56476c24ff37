/*
 * Publisher website URL field whose validation comes from ValidatedUrlBox; restyling reapplies the
 * theme.
 */
using RhinoCodeEditor.Controls;

namespace RhinoCodeEditor.Editor.Controls;

internal sealed class PublisherWebsiteBox : ValidatedUrlBox, IStyledControl
{
    #region IStyledControl

    StyleScope IStyledControl.StyleScope { get; }

    void IStyledControl.UpdateStyle(RCE rce)
    {
        base.UpdateTheme();
    }

    #endregion
}
