/*
 * Shows the current editor's help card: its title goes in the header and its text in a read-only,
 * non-wrapping text area, both bound to an IEditor data context.
 */
using Eto.Drawing;
using Eto.Forms;
using System.Diagnostics.CodeAnalysis;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components;
public class EditorHelpCardTray : HeaderedPanel
{
  protected readonly PureTextArea m_description = new() { ReadOnly = true, Wrap = false };
  
  public EditorHelpCardTray()
  {
    m_header.Height = Theme.HeaderHeight - Theme.SplitterGrabBarWidth / 2;
    m_header.BorderTop = 0;
    m_header.BorderBottom = 0;
    // Both bindings go through DataContext, so the text and title follow whichever IEditor is set
    // on this tray or inherited from a parent.
    m_description.TextBinding.BindDataContext<IEditor>(m => m.HelpCard.Text);
    TitleBinding.BindDataContext<IEditor>(m => m.HelpCard.Title);
    m_container.Content = new TableLayout
    {
      Padding = new Padding(Theme.LayoutSpacing, Theme.LayoutSpacing),
      Rows = { m_description }
    };
  }
}
