// Stand-in for the older node editor's SDK: a button of a script editor's tool bar: its box, icon and
// highlight, and its responses to the editor window and the mouse.
using System.Drawing;
using System.Windows.Forms;

namespace Grasshopper.GUI.Script
{
  public abstract class GH_ScriptEditorButton
  {
    public Rectangle Bounds { get; set; }
    public bool Highlight { get; set; }
    public virtual bool HighlightOnHover => true;
    public abstract Bitmap Icon { get; }

    public virtual void FormHandleCreated(GH_ScriptEditor editor) { }
    public virtual void FormHandleDestroyed(GH_ScriptEditor editor) { }
    public virtual void PopulateTooltip(object sender, GH_TooltipDisplayEventArgs e) { }
    public virtual void RespondToMouseDown(GH_ScriptEditor editor, MouseEventArgs e) { }
  }
}
