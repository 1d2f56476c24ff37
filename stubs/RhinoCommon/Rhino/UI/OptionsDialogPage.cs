// Stand-in for the host SDK: Rhino.UI.OptionsDialogPage, a page a plug-in adds to the host's Options dialog.
namespace Rhino.UI
{
  public abstract class OptionsDialogPage
  {
    protected OptionsDialogPage(string englishPageTitle)
    {
      EnglishPageTitle = englishPageTitle;
    }

    public string EnglishPageTitle { get; }
    public virtual string LocalPageTitle => EnglishPageTitle;
    public abstract object PageControl { get; }
    public virtual System.Drawing.Image PageImage => null;
    public virtual bool ShowDefaultsButton => false;

    /// <summary>The kinds of Options pages, which a platform sizes differently.</summary>
    public enum PageType
    {
      General,
      General2,
    }

    public virtual PageType OptionsPageType => PageType.General;

    public virtual bool OnActivate(bool active) => true;
    public virtual bool OnApply() => true;
    public virtual void OnCancel() { }
    public virtual void OnDefaults() { }
    public virtual void OnHelp() { }
  }
}
