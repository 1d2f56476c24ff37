using Rhino.Runtime.Code;

using RhinoCodeEditor.Components;
using RhinoCodeEditor.Debugger;
using RhinoCodeEditor.Debugger.Panels;
using RhinoCodeEditor.Debugger.Views;
using RhinoCodeEditor.UI;

using System.Linq.Expressions;

namespace RhinoCodeEditor.Editor.Panels
{
}
