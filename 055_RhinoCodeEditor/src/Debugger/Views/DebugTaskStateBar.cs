using RhinoCodeEditor.UI;
using RhinoCodeEditor.Util;

using Eto.Drawing;
using Eto.Forms;

using Rhino.Runtime.Code.Debugging;

using System.Linq.Expressions;

namespace RhinoCodeEditor.Debugger.Views
{
}
