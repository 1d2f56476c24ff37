// Stand-in for the host SDK: Rhino.UI.RhinoLayout, the sizes the host's panels and dialogs are laid out with.
namespace Rhino.UI
{
  public static class RhinoLayout
  {
    public static int SplitterWidth => 5;

    /// <summary>Which of the theme's colours a panel keeps off a control.</summary>
    [System.Flags]
    public enum DisablePanelColorStylingProperty
    {
      Foreground = 1,
      Background = 2,
      All = Foreground | Background,
    }

    static readonly object DisablePanelColorStylingKey = new object();

    /// <summary>The theme colours turned off for the control, if any were.</summary>
    public static bool TryGetDisablePanelColorStyling(Eto.Forms.Control control, out DisablePanelColorStylingProperty value)
    {
      var set = control?.Properties.Get<DisablePanelColorStylingProperty?>(DisablePanelColorStylingKey);
      value = set ?? 0;
      return set.HasValue;
    }
  }
}
