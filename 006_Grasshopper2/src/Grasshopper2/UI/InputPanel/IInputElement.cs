/*
 * Input panel element that reports a desired width and builds its Eto control.
 */
using Eto.Forms;
using Grasshopper2.Doc;
using Grasshopper2.Types;
using Grasshopper2.UI.Canvas.Shapes;

namespace Grasshopper2.UI.InputPanel;

///<summary>Can make an Eto.Forms.Control.</summary>
public interface IInputElement {
  int DesiredWidth { get; }

  Control ToEtoControl();
}
