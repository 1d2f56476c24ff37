// Stand-in for the host SDK: Rhino.Display.ViewEventArgs, what the view events pass: the view concerned.
using System;

namespace Rhino.Display
{
  public class ViewEventArgs : EventArgs
  {
    internal ViewEventArgs(RhinoView view)
    {
      View = view;
    }

    public RhinoView View { get; }
  }
}
