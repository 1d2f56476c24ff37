/*
 * Describes an icon by its theme identifier and size class and resolves it from a Theme. Both
 * lookups try the requested style first, then fall back to simpler styles until one is found. A
 * null theme yields false with no icon. Changes to IconId or Size raise PropertyChanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Eto.Drawing;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components;

public class IconSet : INotifyPropertyChanged
{
  #region fields 

  protected IconSize m_size;
  protected string m_iconId = string.Empty;

  #endregion

  public IconSet()
  { }

  public IconSet(IconSize size)
  {
    m_size = size;
  }

  public IconSet(string iconId, IconSize size)
  {
    m_iconId = iconId;
    m_size = size;
  }

  public string IconId
  {
    get => m_iconId;
    set
    {
      // Null is stored as the empty string, and the event fires only on a real change.
      var val = value ?? string.Empty;
      if(!(m_iconId == val))
      {
        m_iconId = val;
        OnPropertyChanged();
      }
    }
  }

  public IconSize Size
  {
    get => m_size;
    set
    {
      if(m_size != value)
      {
        m_size = value;
        OnPropertyChanged();
      }
    }
  }

  public bool TryGetIcon(Theme theme, IconStyle iconStyle, out Icon? icon)
  {
    if(null == theme)
    {
      icon = null;
      return false;
    }

    // Each fallback chain ends with Default. The combined Highlighted|Hover style tries the
    // combination first, then Highlighted, then Hover.
    switch(iconStyle)
    {
      case IconStyle.Default:
        return theme.TryGetIcon(IconId, out icon, IconStyle.Default, Size);

      case IconStyle.Hover:
        return theme.TryGetIcon(IconId, out icon, IconStyle.Hover, Size) ||
               theme.TryGetIcon(IconId, out icon, IconStyle.Default, Size);

      case IconStyle.Highlighted:
        return theme.TryGetIcon(IconId, out icon, IconStyle.Highlighted, Size) ||
               theme.TryGetIcon(IconId, out icon, IconStyle.Default, Size);

      case IconStyle.Highlighted | IconStyle.Hover:
        return
          theme.TryGetIcon(IconId, out icon, IconStyle.Highlighted | IconStyle.Hover, Size) ||
          theme.TryGetIcon(IconId, out icon, IconStyle.Highlighted, Size) ||
          theme.TryGetIcon(IconId, out icon, IconStyle.Hover, Size) ||
          theme.TryGetIcon(IconId, out icon, IconStyle.Default, Size);
      case IconStyle.Disabled:
        return theme.TryGetIcon(IconId, out icon, IconStyle.Disabled, Size) ||
               theme.TryGetIcon(IconId, out icon, IconStyle.Default, Size);
      default:
        // Any other style, including other flag combinations, is looked up exactly, with no
        // fallback.
        return theme.TryGetIcon(IconId, out icon, iconStyle, Size);
    }
  }

  /// <summary>
  /// Same resolution as the overload above, but also passes renderSize so the theme can give the
  /// icon at that pixel size.
  /// </summary>
  public bool TryGetIcon(Theme theme, IconStyle iconStyle, Size renderSize, out Icon? icon)
  {
    if(null == theme)
    {
      icon = null;
      return false;
    }

    switch(iconStyle)
    {
      case IconStyle.Default:
        return theme.TryGetIcon(IconId, renderSize, out icon, IconStyle.Default, Size);

      case IconStyle.Hover:
        return theme.TryGetIcon(IconId, renderSize, out icon, IconStyle.Hover, Size) ||
               theme.TryGetIcon(IconId, renderSize, out icon, IconStyle.Default, Size);

      case IconStyle.Highlighted:
        return theme.TryGetIcon(IconId, renderSize, out icon, IconStyle.Highlighted, Size) ||
               theme.TryGetIcon(IconId, renderSize, out icon, IconStyle.Default, Size);

      case IconStyle.Highlighted | IconStyle.Hover:
        return
          theme.TryGetIcon(IconId, renderSize, out icon, IconStyle.Highlighted | IconStyle.Hover, Size) ||
          theme.TryGetIcon(IconId, renderSize, out icon, IconStyle.Highlighted, Size) ||
          theme.TryGetIcon(IconId, renderSize, out icon, IconStyle.Hover, Size) ||
          theme.TryGetIcon(IconId, renderSize, out icon, IconStyle.Default, Size);
      case IconStyle.Disabled:
        return theme.TryGetIcon(IconId, renderSize, out icon, IconStyle.Disabled, Size) ||
               theme.TryGetIcon(IconId, renderSize, out icon, IconStyle.Default, Size);
      default:
        return theme.TryGetIcon(IconId, renderSize, out icon, iconStyle, Size);
    }
  }

  public Icon? GetIcon(Theme theme, IconStyle iconStyle)
  {
    return TryGetIcon(theme, iconStyle, out var icon) ? icon : null;
  }

  #region INotifyPropertyChanged implementation

  public event PropertyChangedEventHandler? PropertyChanged;

  protected void OnPropertyChanged([CallerMemberName] string? memberName = null)
  {
    // Calls without a member name raise no event.
    if(string.IsNullOrEmpty(memberName))
    {
      return;
    }

    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
  }

  #endregion
}
