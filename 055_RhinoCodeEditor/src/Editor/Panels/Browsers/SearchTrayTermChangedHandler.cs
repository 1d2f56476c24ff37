/*
 * Declares a callback type that takes a SearchTrayCriteria and returns nothing, so handlers
 * receive the whole set of search options in one value.
 */
using System.ComponentModel;

using Eto.Drawing;
using Eto.Forms;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Text;
using Rhino.UI;
using Rhino.UI.Controls;

using RhinoCodeEditor.Components;

namespace RhinoCodeEditor.Editor.Panels.Browsers
{
  internal delegate void SearchTrayTermChangedHandler(SearchTrayCriteria criteria);
}
