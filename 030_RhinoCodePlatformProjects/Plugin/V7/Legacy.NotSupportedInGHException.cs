using System;

namespace RhinoCodePlatform.PriviZa.Projects.Plugin.Legacy
{
  /// <summary>
  /// Thrown when a component's script adds to its document (ghdoc) what a component can not output.
  /// </summary>
  public sealed class NotSupportedInGHException : NotSupportedException
  {
    public NotSupportedInGHException() :
      base("This type of object is not supported in Grasshopper, " +
           "so this Python script cannot create it. " +
           "You might want to use 'scriptcontext.doc = Rhino.RhinoDoc.ActiveDoc' to use the Rhino doc, instead? " +
           "If you do, remember to restore it: 'scriptcontext.doc = ghdoc'.")
    {
    }
  }
}
