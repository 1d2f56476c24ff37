/*
 * Keeps the process-wide set of themes and the one currently active, and derives light or dark
 * appearance from the host's dark-mode flag. Themes enter through RegisterTheme, are found by Id,
 * and become active through Activate, which raises ActiveThemeChanged. Changes announced by a
 * registered theme are forwarded on that same event only when it is the active one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Runtime;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Storage;

namespace RhinoCodeEditor.Themes;

internal static class ThemeRegistry
{
  public static Appearance Appearance => HostUtils.RunningInDarkMode
    ? Appearance.Dark
    : Appearance.Light;

  public static StorageSiteTheme StorageSiteTheme => new()
  {
    Appearance = Appearance
  };

  public static bool IsLight => Appearance is Appearance.Light;
  public static bool IsDark => Appearance is Appearance.Dark;

  public static event ThemeRegistryActiveThemeHandler ActiveThemeChanged;

  private static readonly HashSet<Theme> s_themes = new();

  public static Theme ActiveTheme { get; private set; }
  public static IEnumerable<Theme> Themes => s_themes.AsEnumerable();

  public static bool RegisterTheme(Theme theme, bool activate = true)
  {
    if (theme is null)
    {
      throw new ArgumentNullException(nameof(theme));
    }

    // When the Id is already present, the stored instance is kept: the new one is neither added
    // nor subscribed, activating by Id selects the existing theme, and the call still returns
    // true.
    if (s_themes.FirstOrDefault(t => t.Id == theme.Id) is { } existingTheme)
    {
      if (activate)
      {
        Activate(theme.Id);
      }

      return true;
    }

    if (s_themes.Add(theme))
    {
      if (activate)
      {
        Activate(theme.Id);
      }

      theme.Changed += OnThemeChanged;
      return true;
    }

    return false;
  }

  public static Theme OfIdentity(string id)
  {
    if (!string.IsNullOrEmpty(id))
    {
      var theme = s_themes.FirstOrDefault(t => t.Id == id);

      if (theme is not null)
      {
        return theme;
      }
    }

    // Unknown, null or empty ids fall back to the first theme in HashSet enumeration order, which
    // is not guaranteed to be registration order. With no themes registered, First throws
    // InvalidOperationException.
    return s_themes.First();
  }

  public static bool Activate(string id)
  {
    var theme = s_themes.FirstOrDefault(t => t.Id == id);

    if (theme is not null)
    {
      // Re-activating the current theme returns true without raising ActiveThemeChanged.
      if (ActiveTheme is not null && ActiveTheme.Id == id)
      {
        return true;
      }

      Activate(theme);

      return true;
    }

    return false;
  }

  private static void OnThemeChanged(Theme theme)
  {
    if (ActiveTheme is not null && ActiveTheme.Id == theme.Id)
    {
      ActiveThemeChanged?.Invoke();
    }
  }

  /// <summary>
  /// The event carries no arguments; handlers read ActiveTheme for the new value.
  /// </summary>
  private static void Activate(Theme theme)
  {
    ActiveTheme = theme;
    ActiveThemeChanged?.Invoke();
  }
}
