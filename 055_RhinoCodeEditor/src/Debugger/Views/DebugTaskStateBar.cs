using RhinoCodeEditor.UI;

using Eto.Drawing;
using Eto.Forms;


using System.Linq.Expressions;

namespace RhinoCodeEditor.Debugger.Views
{
}
