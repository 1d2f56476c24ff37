/*
 * Concrete examples panel that keeps all of the base panel's bindings and behavior, and ignores
 * tree expand and collapse events by giving both handlers empty bodies.
 */
using System.Linq.Expressions;

using Eto.Forms;
using Eto.Drawing;

using RhinoCodeEditor.Aspects;

using Rhino;

namespace RhinoCodeEditor.Components
{
  internal class MiniExamplesPanel : ExamplesPanel
  {
    #region Construction

    public MiniExamplesPanel(Window owner) : base(owner)
    {   
    }

    #endregion

    #region Event Handlers

    protected override void OnTreeItemCollapsed(object sender, TreeGridViewItemEventArgs e)
    {
    }

    protected override void OnTreeItemExpanded(object sender, TreeGridViewItemEventArgs e)
    {
    }

    #endregion
  }
}
