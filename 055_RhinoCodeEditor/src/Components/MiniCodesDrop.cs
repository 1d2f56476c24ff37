/*
 * Stacks a tabs control above a contexts control in a two-row table, with no drop handling, and
 * disposes both along with the panel.
 */
using Eto.Drawing;
using Eto.Forms;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components
{
    public class MiniCodesDrop : SimplePanel
    {
        protected readonly Control m_tabs;
        protected readonly Control m_contexts;

        public MiniCodesDrop(Control tabs, Control contexts)
        {
            m_tabs = tabs;
            m_contexts = contexts;

            Content = new TableLayout()
            {
                Rows =
                {
                    tabs,
                    contexts
                }
            };
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Content is detached first, then both controls given to the constructor are
                // disposed.
                Content = null;

                m_tabs.Dispose();
                m_contexts.Dispose();
            };

            base.Dispose(disposing);
        }
    }
}
