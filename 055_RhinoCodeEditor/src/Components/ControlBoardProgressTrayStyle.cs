/*
 * Display styles for a control board progress tray: default, text on message, or hidden.
 */
using RhinoCodeEditor.UI;

using Eto.Drawing;
using Eto.Forms;

using System.Linq.Expressions;

namespace RhinoCodeEditor.Components
{
  public enum ControlBoardProgressTrayStyle
  {
    Default,
    TextOnMessage,
    Hidden
  }
}
