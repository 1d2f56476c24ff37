/*
 * Exception for objects that Grasshopper Python scripts cannot create, with a message pointing
 * users to the Rhino document instead.
 */
using System;


namespace RhinoCodePlatform.GH.Context
{
  public sealed class NotSupportedInGHException : NotSupportedException
  {
    /// <summary>
    /// Takes no arguments, so every instance carries the same fixed message.
    /// </summary>
    public NotSupportedInGHException() :
      base("This type of object is not supported in Grasshopper, " +
           "so this Python script cannot create it. " +
           "You might want to use 'scriptcontext.doc = Rhino.RhinoDoc.ActiveDoc' to use the Rhino doc, instead? " +
           "If you do, remember to restore it: 'scriptcontext.doc = ghdoc'.")
    {
    }
  }
}
