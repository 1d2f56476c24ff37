/*
 * Callback type that receives the control list item that was selected.
 */
using Eto.Drawing;
using Eto.Forms;

using RhinoCodeEditor.UI;


using static System.Net.Mime.MediaTypeNames;

namespace RhinoCodeEditor.Controls
{
  delegate void ControlListItemSelected(ControlListItem item);
}
