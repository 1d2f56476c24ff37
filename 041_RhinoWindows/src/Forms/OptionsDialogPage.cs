using System.Linq;

namespace RhinoWindows.Forms
{
  /// <summary>
  /// Derive from this class to create your own custom options dialog page.
  /// </summary>
  public abstract class OptionsDialogPage : Rhino.UI.OptionsDialogPage
  {
    protected OptionsDialogPage(string englishPageTitle) : base(englishPageTitle)
    {
    }
    
    public abstract object PageControlAsObject { get;}
    /// <summary>
    /// Only a Windows Forms Control passes through. Any other object makes PageControl null.
    /// </summary>
    public override object PageControl => PageControlAsObject as System.Windows.Forms.Control;

  }
}
