/*
 * Options tab for general editor settings: a font picker, plus five three-way layout toggles that
 * appear only when the editor is embedded. The constructor fills the controls from
 * RCE.DefaultOptions and RCE.SharedOptions. UpdateOptions writes new option objects back into the
 * shared options, and ResetOptions puts the controls back to their defaults. The embedded flag is
 * read once in the constructor. The same flag decides whether the layout group is shown, saved and
 * reset, so the three methods stay consistent with each other.
 */
using Eto.Forms;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.Extensions;
using RhinoCodeEditor.Models;
using RhinoCodeEditor.UI;
using RhinoCodeEditor.Utilities;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editing;
using Rhino.UI;

namespace RhinoCodeEditor.Editor.Controls;

internal class TabPageGeneral : BaseTabPage, IEditorOptionsTab
{
  protected readonly bool m_embedded;
  protected readonly ThreeWayToggle m_showDashboard;
  protected readonly ThreeWayToggle m_compactDashboard;
  protected readonly ThreeWayToggle m_compactTabs;
  protected readonly ThreeWayToggle m_compactBrowsers;
  protected readonly ThreeWayToggle m_compactConsoles;

  protected readonly FontPicker m_fontPicker = new FontPicker();

  public TabPageGeneral(RCE rce, TipCard tipCard)
  {
    m_embedded = rce.LaunchOptions.Embedded;
    // Each toggle gets the shared tip card, a title and a hint, and its theme is bound to this
    // page's Theme so that it follows the page's look.
    m_showDashboard = new ThreeWayToggle(tipCard, Localization.LocalizeString("Show Dashboard", 147), Localization.LocalizeString("Show or hide the main script editor toolbar", 148));
    m_showDashboard.ThemeBinding.Bind(this, c => c.Theme);
    m_compactDashboard = new ThreeWayToggle(tipCard, Localization.LocalizeString("Compact Dashboard", 149), Localization.LocalizeString("By using smaller icons on main toolbar", 152));
    m_compactDashboard.ThemeBinding.Bind(this, c => c.Theme);
    m_compactTabs = new ThreeWayToggle(tipCard, Localization.LocalizeString("Compact Script Tabs", 153), Localization.LocalizeString("By only showing script tabs when there is more than one script open", 262));
    m_compactTabs.ThemeBinding.Bind(this, c => c.Theme);
    m_compactBrowsers = new ThreeWayToggle(tipCard, Localization.LocalizeString("Compact Browser", 263), Localization.LocalizeString("By moving the browser selector tabs to status tray area", 264));
    m_compactBrowsers.ThemeBinding.Bind(this, c => c.Theme);
    m_compactConsoles = new ThreeWayToggle(tipCard, Localization.LocalizeString("Compact Console", 265), Localization.LocalizeString("By moving the console selector tabs to status tray area", 324));
    m_compactConsoles.ThemeBinding.Bind(this, c => c.Theme);

    Text = Localization.LocalizeString("General", 392);

    // Only the font of the ^ result is read; if it has no font, the picker keeps its own initial
    // value and is disabled.
    var shared = RCE.DefaultOptions ^ RCE.SharedOptions;
    if (shared.EditorTheme.Font.HasValue)
    {
      m_fontPicker.Value = shared.EditorTheme.Font.Value.ToEtoFont();
    }
    else
    {
      m_fontPicker.Enabled = false;
    }

    // The trailing null row takes the leftover height, which keeps the groups at the top of the
    // page.
    var layout = new TableLayout
    {
      Style = "dialogs.tableContent",
      Rows =
      {
        new GroupBox
        {
          Text = Localization.LocalizeString("Editor Options", 495),
          Content = new TableLayout
          {
            Style = "dialogs.tableContent",
            Rows =
            {
              new StackLayout
              {
                Style = "dialogs.horizStackLayout",
                Items =
                {
                  new Label
                  {
                    Text = Localization.LocalizeString("Font", 496),
                    VerticalAlignment = VerticalAlignment.Center
                  },
                  m_fontPicker
                }
              }
            }
          }
        },
        null
      }
    };

    if (m_embedded)
    {
      var vdefs = RCE.DefaultOptions.EmbeddedOptions;
      var vopts = RCE.SharedOptions.EmbeddedOptions;

      // Each toggle's DefaultValue comes from the default embedded layout, and its current state
      // comes from the shared embedded layout.
      m_showDashboard.DefaultValue = vdefs.EditorLayout.ShowDashboard;
      m_showDashboard.Set(vopts.EditorLayout.ShowDashboard);

      m_compactDashboard.DefaultValue = vdefs.EditorLayout.CompactDashboard;
      m_compactDashboard.Set(vopts.EditorLayout.CompactDashboard);

      m_compactTabs.DefaultValue = vdefs.EditorLayout.CompactTabs;
      m_compactTabs.Set(vopts.EditorLayout.CompactTabs);

      m_compactBrowsers.DefaultValue = vdefs.EditorLayout.CompactBrowser;
      m_compactBrowsers.Set(vopts.EditorLayout.CompactBrowser);

      m_compactConsoles.DefaultValue = vdefs.EditorLayout.CompactConsole;
      m_compactConsoles.Set(vopts.EditorLayout.CompactConsole);

      // The layout group is inserted before the trailing null row so that it sits under the font
      // group and above the spacer.
      var idx = layout.Rows.Count - 1;
      layout.Rows.Insert(idx, new GroupBox
      {
        Text = $"{Localization.LocalizeString("Layout Options", 325)} ({rce.LaunchOptions.EditorHost.Name})",
        Content = new TableLayout
        {
          Style = "dialogs.tableContent",
          Rows =
          {
            m_showDashboard,
            m_compactDashboard,
            m_compactTabs,
            m_compactBrowsers,
            m_compactConsoles
          }
        }
      });
    }

    Content = layout;
  }

  public virtual void UpdateOptions()
  {
    // New copies are built and then assigned, so the shared options get new objects rather than
    // being edited in place.
    var options = new EditorOptions(RCE.SharedOptions.EditorOptions);
    var theme = new EditorTheme(RCE.SharedOptions.EditorTheme);

    // This needs the default theme to have a font; if it has none, Value throws
    // InvalidOperationException.
    var defFont = RCE.DefaultOptions.EditorTheme.Font!.Value.ToEtoFont();
    if (!m_fontPicker.Value.Equals(defFont))
    {
      // Only a font that differs from the default is stored; choosing the default font stores
      // null, so the theme carries no font override.
      theme.Font = m_fontPicker.Value.ToDisplayFont();
    }
    else
    {
      theme.Font = null;
    }

    RCE.SharedOptions.EditorOptions = options;
    RCE.SharedOptions.EditorTheme = theme;

    if (m_embedded)
    {
      // The other layout fields are copied from SharedOptions.EditorLayout, and only the five
      // toggle values are replaced.
      RCE.SharedOptions.EmbeddedOptions.EditorLayout = new LayoutOptions(RCE.SharedOptions.EditorLayout)
      {
        ShowDashboard = m_showDashboard.Get(),
        CompactDashboard = m_compactDashboard.Get(),
        CompactTabs = m_compactTabs.Get(),
        CompactBrowser = m_compactBrowsers.Get(),
        CompactConsole = m_compactConsoles.Get()
      };
    }
  }

  public virtual void ResetOptions()
  {
    // The font is reset only when the default theme has one; otherwise the picker keeps its
    // current value.
    if (RCE.DefaultOptions.EditorTheme.Font is { } value)
    {
      m_fontPicker.Value = value.ToEtoFont();
    }

    if (m_embedded)
    {
      // Set is called with no argument for each toggle in turn; nothing reaches the shared options
      // until UpdateOptions runs.
      m_showDashboard.Set();
      m_compactDashboard.Set();
      m_compactTabs.Set();
      m_compactBrowsers.Set();
      m_compactConsoles.Set();
    }
  }
}
