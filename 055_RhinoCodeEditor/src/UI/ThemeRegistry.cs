/*
 * Keeps a single registry of themes and re-announces appearance and zen mode changes of the active
 * theme as a change of CurrentTheme.
 */
using System.ComponentModel;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editor.UI;
using Rhino.Runtime.Code.Storage;

namespace RhinoCodeEditor.UI
{
  public class ThemeRegistry : ThemeService<Theme>
  {
    static public ThemeRegistry Service { get; } = new ThemeRegistry();

    /// <summary>
    /// Builds a new object on each call from the current theme's appearance.
    /// </summary>
    public StorageSiteTheme GetStorageSiteTheme()
    {
      return new StorageSiteTheme()
      {
        Appearance = CurrentTheme.Appearance
      };
    }

    /// <inheritdoc />
    protected override void OnThemeActivating(Theme theme)
    {
      // Subscribing after base activation and unsubscribing before base deactivation means a
      // deactivated theme's changes no longer reach the registry.
      base.OnThemeActivating(theme);
      theme.PropertyChanged += OnPropertyChanged;
    }

    /// <inheritdoc />
    protected override void OnThemeDeactivating(Theme theme)
    {
      theme.PropertyChanged -= OnPropertyChanged;
      base.OnThemeDeactivating(theme);
    }

    /// <inheritdoc />
    protected void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == nameof(Theme.Appearance)
       || e.PropertyName == nameof(Theme.ZenMode))
      {
        OnPropertyChanged(nameof(CurrentTheme));
      }
    }
  }
}
