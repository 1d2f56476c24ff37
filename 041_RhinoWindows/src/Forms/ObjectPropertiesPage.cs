using System;

namespace RhinoWindows.Forms
{
  /// <summary>
  /// Derive from this class to create Object Properties pages.
  /// </summary>
  [Obsolete("This provides a way to get a plug-in to compile in both V5 and V6, this will be removed in the next Rhino version.")]  
  public abstract class ObjectPropertiesPage : Rhino.UI.ObjectPropertiesPage
  {
    /// <summary>
    /// Subclasses supply the control as object, and PageControl forwards it unchanged.
    /// </summary>
    public abstract object PageControlAsObject { get;}
    public override object PageControl => PageControlAsObject;
  }
}
