/*
 * Callback type that receives a search box and its search term.
 */
using RhinoCodeEditor.UI;

using Eto.Drawing;
using Eto.Forms;

using System.Linq.Expressions;

namespace RhinoCodeEditor.Controls
{
  delegate void SearchBoxHandler (SearchBox box, string term);
}
