/*
 * Validates a publisher email. Empty text fails with a required message, and any text the
 * MailAddress constructor rejects fails with a single localized invalid-address message.
 */
using System.Net.Mail;

using RhinoCodeEditor.Controls;

namespace RhinoCodeEditor.Editor.Controls;

/// <summary>
/// Email validation field.
/// </summary>
internal sealed class PublisherEmailBox : ValidatedTextBox, IStyledControl
{
    #region IStyledControl

    StyleScope IStyledControl.StyleScope { get; }

    void IStyledControl.UpdateStyle(RCE rce)
    {
        base.UpdateTheme();
    }

    #endregion

    public override void Validate()
    {
        if (String.IsNullOrEmpty(Text))
        {
            throw new Exception(Localization.LocalizeString("Email is required", 463));
        }

        try
        {
            // Only the constructor's success matters; its exception is discarded so callers get
            // the localized message instead.
            _ = new MailAddress(Text);
            return;
        }
        catch
        {
            // ignore
        }

        throw new Exception(Localization.LocalizeString("Invalid email address", 464));
    }
}
