using System.Linq.Expressions;

using Eto.Forms;

using Rhino.Runtime.Code.Languages;

using RhinoCodeEditor.Components;
using RhinoCodeEditor.Extensions;

namespace RhinoCodeEditor.Editor.Controls;

/// <summary>
/// Represents a tab page for language options.
/// </summary>
internal class TabPageLanguage : BaseTabPage, IEditorOptionsTab
{
    protected readonly LanguageOptionsPanel m_options;

    /// <summary>
    /// Gets the identity of the language.
    /// </summary>
    public LanguageIdentity LanguageId { get; }

    /// <summary>
    /// Binds the options panel's theme to this page, so the panel follows the page's theme.
    /// </summary>
    public TabPageLanguage(TipCard tipCard, LanguageIdentity identity)
    {
        m_options = new LanguageOptionsPanel(tipCard, identity);
        m_options.ThemeBinding.Bind(this, c => c.Theme);
        LanguageId = identity;
        // The tab is titled with the language name and its major version.
        Text = identity.GetNameWithMajor();
        Content = new TableLayout
        {
            Style = "dialogs.tableContent",
            Rows = { m_options }
        };
    }

    /// <summary>
    /// Updates the current options.
    /// </summary>
    public virtual void UpdateOptions()
    {
        m_options.UpdateOptions();
    }

    /// <summary>
    /// Resets the language options to default state.
    /// </summary>
    public virtual void ResetOptions()
    {
        m_options.ResetOptions();
    }
}
