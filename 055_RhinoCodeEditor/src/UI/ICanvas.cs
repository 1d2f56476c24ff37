/*
 * Describes something that draws itself inside bounds, sizes itself with Fit, and responds to raw
 * mouse events, raising property-change notifications.
 */
using System.ComponentModel;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Editor.UI;

namespace RhinoCodeEditor.UI;

public interface ICanvas : INotifyPropertyChanged
{
  Theme Theme { get; set; }
  bool HasFrames { get; }
  void Fit(Size size);
  void Draw(Graphics graphics, RectangleF bounds, Padding padding, Padding border);
  void HandleMouseEnter(MouseEventArgs e);
  void HandleMouseMove(MouseEventArgs e);
  void HandleMouseLeave(MouseEventArgs e);
  void HandleMouseDown(MouseEventArgs e);
  void HandleMouseUp(MouseEventArgs e);
}
