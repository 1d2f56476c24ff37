namespace RhinoCodeEditor.Editor.Dialogs;

/// <summary>
/// Represents a tab page in the UI for editing language settings.
/// </summary>
sealed class TabPageLanguage : BaseTabPageOptions
{
    private readonly LanguageOptionsPanel _opts;

    /// <summary>
    /// Gets the identity of the language associated with the tab page.
    /// </summary>
    public LanguageIdentity LanguageId { get; }

    /// <summary>
    /// Represents a tab page in the UI for editing language settings.
    /// </summary>
    public TabPageLanguage(RCE rce, TipCard tipCard, LanguageIdentity identity)
    {
        // The panel is built before LanguageId is set, since the panel takes the identity
        // directly.
        _opts = new(tipCard, identity);

        LanguageId = identity;
        // The tab title includes the major version, matching the major spec the panel uses.
        Text = identity.GetNameWithMajor();

        Content = new TableLayout
        {
            Style = "dialogs.tableContent",
            Rows = { _opts }
        };
    }

    /// <summary>
    /// Updates the style of the options.
    /// </summary>
    public override void UpdateStyle(RCE rce)
    {
        base.UpdateStyle(rce);
        _opts.UpdateStyle(rce);
    }

    /// <summary>
    /// Updates the options for language.
    /// </summary>
    public override void UpdateOptions()
    {
        _opts.UpdateOptions();
    }

    /// <summary>
    /// Resets the options to their default values.
    /// </summary>
    public override void ResetOptions()
    {
        _opts.ResetOptions();
    }
}
