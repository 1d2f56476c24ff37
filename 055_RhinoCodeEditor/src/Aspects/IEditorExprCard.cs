/*
 * Adds an expression card on top of the editor card. Show takes a point and an execution
 * expression item, Hide takes nothing, and ExprItem and Header are read-only.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Serialization;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Aspects
{
  public interface IEditorExprCard
    : IEditorCard
  {
    IExecExprItem ExprItem { get; }
    string Header { get; }
    void Show(Point position, IExecExprItem item);
    void Hide();
  }
}
