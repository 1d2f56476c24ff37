// Stand-in for the host SDK: Rhino.UI.ObjectPropertiesPage, a page a plug-in adds to the host's object properties panel.
namespace Rhino.UI
{
  public abstract class ObjectPropertiesPage
  {
    protected ObjectPropertiesPage() { }

    public abstract string EnglishPageTitle { get; }
    public abstract object PageControl { get; }
    public virtual bool SupportsSubObjects => false;
    public virtual bool AllObjectsMustBeSupported => false;
    public virtual System.Drawing.Icon PageIcon(System.Drawing.Size sizeInPixels) => null;
    public virtual bool ShouldDisplay(ObjectPropertiesPageEventArgs e) => true;
    public virtual void UpdatePage(ObjectPropertiesPageEventArgs e) { }
  }
}
