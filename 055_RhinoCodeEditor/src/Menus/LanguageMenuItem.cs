/*
 * A menu item for one language that shows the theme's icon for that language, when the theme has
 * one, and on click passes its stored spec to the callback given at construction.
 */
using Eto.Drawing;
using Eto.Forms;
using System.Linq.Expressions;
using Rhino.Runtime.Code.Languages;
using RhinoCodeEditor.UI;
using Rhino.Runtime.Code.Storage;

namespace RhinoCodeEditor.Menus;

public class LanguageMenuItem : BaseButtonMenuItem
{
    protected readonly LanguageIdentity m_id;
    protected readonly LanguageSpec m_spec;
    protected readonly Action<LanguageSpec> m_action;

    public LanguageMenuItem(LanguageIdentity id, LanguageSpec spec, Action<LanguageSpec> onClick)
    {
        (m_id, m_spec, m_action) = (id, spec, onClick);
    }

    protected override void OnThemeChanged()
    {
        base.OnThemeChanged();

        // If the theme has no icon for this language, the current image is kept.
        if (Theme.TryGetIcon(m_id, out var icon, IconStyle.Default, IconSize.Menu))
            Image = icon;
    }

    protected override void OnClick(EventArgs e)
    {
        base.OnClick(e);
        // The base click handling runs before the callback.
        m_action.Invoke(m_spec);
    }
}
