/*
 * Defines a movable, showable editor card that combines the aspect, binder, notifier,
 * property-change, bindings and serialization contracts with an Eto location point and a
 * visibility flag.
 */
using System.ComponentModel;
using Eto.Drawing;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Serialization;

namespace RhinoCodeEditor.Aspects
{
  public interface IEditorCard
    : IAspect, IBinder, INotifier, INotifyPropertyChanged,
      IBinderBindings, ISerializable
  {
    Point Location { get; set; }

    bool Visible { get; set; }
  }
}
