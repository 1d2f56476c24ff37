using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Models;
using RhinoCodeEditor.UI;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Theme = RhinoCodeEditor.UI.Theme;

namespace RhinoCodeEditor.Components
{
  /// <summary>
  /// Base for editor windows: holds a theme, clamps its size to the screen, saves and restores
  /// bounds, and stays above its owner while StayOnTop is true.
  /// </summary>
  public abstract class BaseForm : Form, INotifyPropertyChanged
  {
    protected Theme m_theme;
    /// <summary>
    /// Starts true, so a new window keeps the owner given to the constructor.
    /// </summary>
    protected bool m_stayOnTop = true;
    protected bool m_largeTitleBar;
    protected bool m_transparentTitleBar;

    /// <summary>
    /// Remembers the owner so it can be restored after StayOnTop is turned off and on again.
    /// </summary>
    protected Window m_cachedOwner;

    public BindableBinding<BaseForm, Theme> ThemeBinding => new BindableBinding<BaseForm, Theme>(this, Binding.Property((BaseForm r) => r.Theme));
    public Theme Theme
    {
      get { return m_theme; }
      set
      {
        m_theme = value;
        OnPropertyChanged();

        if (m_theme != null)
          OnThemeChanged();
      }
    }

    public BindableBinding<BaseForm, Window> OwnerBinding => new BindableBinding<BaseForm, Window>(this, Binding.Property((BaseForm r) => r.Owner));
    public BindableBinding<BaseForm, bool> VisibleBinding => new BindableBinding<BaseForm, bool>(this, Binding.Property((BaseForm r) => r.Visible));
    public BindableBinding<BaseForm, string> TitleBinding => new BindableBinding<BaseForm, string>(this, Binding.Property((BaseForm r) => r.Title));
    public BindableBinding<BaseForm, bool> StayOnTopBinding => new BindableBinding<BaseForm, bool>(this, Binding.Property((BaseForm r) => r.StayOnTop));

    public bool StayOnTop
    {
      get { return m_stayOnTop; }
      set
      {
        // Only a real change raises PropertyChanged and re-parents the window.
        if (m_stayOnTop != value)
        {
          m_stayOnTop = value;
          OnPropertyChanged();
          ResetOwner();
        }
      }
    }

    public BaseForm(Window owner)
    {
      // Setting Owner here runs OnOwnerChanged, which fills m_cachedOwner.
      Owner = owner;
      StyleProvider = Styles;
      UI.Extensions.ApplySharedStyling(this);
    }

    /// <summary>
    /// Only stores the flag; nothing in this class reads it back.
    /// </summary>
    public bool CompactTitleBar
    {
      get { return m_largeTitleBar; }
      set
      {
        m_largeTitleBar = value;
      }
    }

    public bool TransparentTitleBar
    {
      get { return m_transparentTitleBar; }
      set
      {
        m_transparentTitleBar = value;
      }
    }

    /// <summary>
    /// Use this function to ensure the size is not bigger than the screen
    /// </summary>
    public void SetClientSize(Size size)
    {
      // Convert.ToInt16 throws OverflowException if the working area is wider or taller than
      // 32767.
      var w = System.Convert.ToInt16(Screen.WorkingArea.Width);
      var h = System.Convert.ToInt16(Screen.WorkingArea.Height);
      // Each side is clamped on its own; a 3000x900 request on a 1920x1080 area gives 1920x900.
      ClientSize = new Size(Math.Min(size.Width, w), Math.Min(size.Height, h));
    }

    public void SetClientSize(Size size, Size minSize)
    {
      SetClientSize(size);
      // The minimum is applied after the size, so a minimum larger than the clamped size can still
      // enlarge the window.
      MinimumSize = minSize;
    }

    /// <summary>
    /// Sets the Window Location and Size
    /// </summary>
    public void SetBounds(Bounds bounds)
    {
      // A null bounds leaves the window as it is, so a missing saved position is harmless.
      if (bounds == null) return;
      Location = new Point(bounds.X, bounds.Y);
      // Unlike SetClientSize, restored bounds are not clamped to the screen.
      ClientSize = new Size(bounds.Width, bounds.Height);
    }

    /// <summary>
    /// Gets the Window Location and Size
    /// </summary>
    public Bounds GetBounds()
    {
      var location = Location;
      var bounds = ClientSize;
      // Uses client size, not outer size, so SetBounds can restore the same values.
      return new Bounds(location.X, location.Y, bounds.Width, bounds.Height);
    }

    protected override void OnOwnerChanged(EventArgs e)
    {
      base.OnOwnerChanged(e);
      // Every owner change is cached, including one to null.
      m_cachedOwner = Owner;
    }

    protected void ResetOwner()
    {
      // Turning StayOnTop on restores the owner cached when it was turned off.
      if (m_stayOnTop) Owner = m_cachedOwner;
      else
      {
        // Clearing Owner runs OnOwnerChanged and caches null, so the old owner is kept aside first
        // and written back after.
        var owner = Owner;
        Owner = null;
        m_cachedOwner = owner;
      }
    }

    protected virtual void OnThemeChanged()
    {
      // do stuff when theme gets changed
    }

    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged([CallerMemberName] string memberName = null)
    {
      if (string.IsNullOrEmpty(memberName)) return;
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Owner is cleared so the window no longer holds its owner once disposed.
        StyleProvider = null;
        Owner = null;
        // The merged WPF resource dictionaries are cleared before the native window is released.
#if WINDOWS
        WpfHelpers.ToNative(this)?.Resources.MergedDictionaries.Clear();
#endif
      }
      base.Dispose(disposing);
    }
  }
}
