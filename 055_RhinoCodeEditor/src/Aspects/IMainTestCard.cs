/*
 * Describes a card that shows one test item's outcome with its message kind, header, description
 * and optional traceback, placed at a point.
 */
using Eto.Drawing;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using IBinder = Rhino.Runtime.Code.Editor.IBinder;


namespace RhinoCodeEditor.Aspects;

public interface IMainTestCard : IEditorCard
{
  ITestItem TestItem { get; }
  MessageKind Kind { get; }
  string Header { get; }
  string Description { get; }
  string Traceback { get; }
  bool HasTraceback { get; }

  void Show(Point position, ITestItem item);
  void Hide();
}
