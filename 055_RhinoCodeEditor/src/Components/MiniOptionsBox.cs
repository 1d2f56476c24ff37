/*
 * Shows a titled group of five Toggle3 rows for a model type that implements IMiniGeneralOptions.
 * The constructor ties each toggle's Card, ShowTipDots and Theme to the box's own values, binds
 * the header text to the model's MiniOptionHeader and stacks the toggles in a table. When the
 * box's data context changes, each toggle is handed its own aspect from the model.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Aspects;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components
{
    /// <summary>
    /// Provides a template for mini dialog.
    /// </summary>
    public class MiniOptionsBox<TModel> : EditorGroupBox
        where TModel : IMiniGeneralOptions
    {
        /// <summary>
        /// Protected so that derived boxes can reach the toggles. Each one is created in the
        /// constructor and gets its data context in OnDataContextChanged.
        /// </summary>
        protected readonly Toggle3 m_showDashboard, m_compactDashboard,
            m_compactTabs, m_compactBrowser, m_compactConsole;

        public MiniOptionsBox()
        {
            // The three bindings are one-way, so every toggle follows the box's card, tip-dot
            // setting and theme, but nothing set on a toggle flows back to the box. The same three
            // bindings are repeated for each of the five toggles.
            m_showDashboard = new();
            m_showDashboard.CardBinding.Bind(this, c => c.Card, DualBindingMode.OneWay);
            m_showDashboard.ShowTipDotsBinding.Bind(this, c => c.ShowTipDots, DualBindingMode.OneWay);
            m_showDashboard.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);

            m_compactDashboard = new();
            m_compactDashboard.CardBinding.Bind(this, c => c.Card, DualBindingMode.OneWay);
            m_compactDashboard.ShowTipDotsBinding.Bind(this, c => c.ShowTipDots, DualBindingMode.OneWay);
            m_compactDashboard.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);

            m_compactTabs = new();
            m_compactTabs.CardBinding.Bind(this, c => c.Card, DualBindingMode.OneWay);
            m_compactTabs.ShowTipDotsBinding.Bind(this, c => c.ShowTipDots, DualBindingMode.OneWay);
            m_compactTabs.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);

            m_compactBrowser = new();
            m_compactBrowser.CardBinding.Bind(this, c => c.Card, DualBindingMode.OneWay);
            m_compactBrowser.ShowTipDotsBinding.Bind(this, c => c.ShowTipDots, DualBindingMode.OneWay);
            m_compactBrowser.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);

            m_compactConsole = new();
            m_compactConsole.CardBinding.Bind(this, c => c.Card, DualBindingMode.OneWay);
            m_compactConsole.ShowTipDotsBinding.Bind(this, c => c.ShowTipDots, DualBindingMode.OneWay);
            m_compactConsole.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);

            // Binding header via data context
            TextBinding.BindDataContext((TModel m) => m.MiniOptionHeader, DualBindingMode.OneWay);

            // Configure layout.
            var content = new TableLayout
            {
                Style = "dialogs.tableContent",
                Rows =
                {
                    m_showDashboard,
                    m_compactDashboard,
                    m_compactTabs,
                    m_compactBrowser,
                    m_compactConsole
                }
            };
            // The rows appear top to bottom in the order they are listed in the table.
            Content = content;
        }

        protected override void OnDataContextChanged(EventArgs e)
        {
            base.OnDataContextChanged(e);
            // The pattern match fails both for a null context and for an object of another type.
            if (DataContext is TModel model)
            {
                m_showDashboard.DataContext = model.ShowDashboardAspect;
                m_compactDashboard.DataContext = model.CompactDashboardAspect;
                m_compactTabs.DataContext = model.CompactTabsAspect;
                m_compactBrowser.DataContext = model.CompactBrowserAspect;
                m_compactConsole.DataContext = model.CompactConsoleAspect;
            }
            else
            {
                // Either case clears all five toggles, so none of them keeps showing an aspect of
                // a model that is no longer bound.
                m_showDashboard.DataContext = null;
                m_compactDashboard.DataContext = null;
                m_compactTabs.DataContext = null;
                m_compactBrowser.DataContext = null;
                m_compactConsole.DataContext = null;
            }
        }
    }
}
