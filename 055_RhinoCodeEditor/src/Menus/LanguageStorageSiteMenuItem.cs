/*
 * A menu item for one language at one storage site that shows the theme's icon for the language,
 * when there is one, and on click hands the site and the spec to the callback given at
 * construction.
 */
using Eto.Drawing;
using Eto.Forms;
using System.Linq.Expressions;
using Rhino.Runtime.Code.Languages;
using RhinoCodeEditor.UI;
using Rhino.Runtime.Code.Storage;

namespace RhinoCodeEditor.Menus;

public class LanguageStorageSiteMenuItem : BaseButtonMenuItem
{
    protected readonly LanguageIdentity m_id;
    protected readonly LanguageSpec m_spec;
    protected readonly IStorageSite m_site;
    protected readonly Action<IStorageSite, LanguageSpec> m_action;

    public LanguageStorageSiteMenuItem(LanguageIdentity id, LanguageSpec spec, IStorageSite site, Action<IStorageSite, LanguageSpec> onClick)
    {
        (m_id, m_spec, m_site, m_action) = (id, spec, site, onClick);
    }

    protected override void OnThemeChanged()
    {
        base.OnThemeChanged();

        // If the theme has no icon for this language, the current image stays as it is.
        if (Theme.TryGetIcon(m_id, out var icon, IconStyle.Default, IconSize.Menu))
            Image = icon;
    }

    protected override void OnClick(EventArgs e)
    {
        base.OnClick(e);
        // The site and the spec are the ones captured at construction, and they go to the callback
        // after the base click handling.
        m_action.Invoke(m_site, m_spec);
    }
}
