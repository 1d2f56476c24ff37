/*
 * Gives editor windows a shared macOS window behavior. The constructor sets the owner and style,
 * then SetFloating reaches the native NSWindow so the window floats above other windows while the
 * application is active. It drops to the normal level when the application is inactive or the
 * window is full screen. GetDesiredLevel recomputes the level on full-screen transitions and on
 * the application's activate and resign notifications. The two observer tokens for those
 * notifications are held in fields until Dispose releases them.
 */
using System;
using AppKit;
using Eto.Drawing;
using Eto.Forms;
using Foundation;
using RhinoCodeEditor.Themes;
using Rhino.UI;

namespace RhinoCodeEditor.Forms;

public abstract class BaseForm : Form, IThemeable
{
  private bool _largeTitleBar;
  private bool _transparentTitleBar;
  private IDisposable baObserver;
  private IDisposable raObserver;
  
  public BaseForm(Window owner)
  {
    Owner = owner;
    StyleProvider = Styles;
    this.UseRhinoStyle();
    SetFloating();
  }

  /// <summary>
  /// Setting true switches the native window to the compact unified toolbar style, removes the
  /// title bar separator and disallows window tabbing. Setting false only stores the flag and
  /// leaves the native settings as they were.
  /// </summary>
  public bool CompactTitleBar
  {
    get => _largeTitleBar;
    set
    {
      _largeTitleBar = value;

      if (_largeTitleBar)
      {
        var native = this.ToNative();
        native.ToolbarStyle = NSWindowToolbarStyle.UnifiedCompact;
        native.TitlebarSeparatorStyle = NSTitlebarSeparatorStyle.None;
        native.TabbingMode = NSWindowTabbingMode.Disallowed;
      }
    }
  }

  /// <summary>
  /// Only a true value touches the native window; false is stored without resetting
  /// TitlebarAppearsTransparent.
  /// </summary>
  public bool TransparentTitleBar
  {
    get => _transparentTitleBar;
    set
    {
      _transparentTitleBar = value;

      if (_transparentTitleBar)
      {
        this.ToNative().TitlebarAppearsTransparent = true;
      }
    }
  }

  public virtual void UpdateTheme()
  {
  }

  /// <summary>
  /// Clamps each dimension to the screen's working area. For example, a requested 1600x1200 on a
  /// 1440x900 working area gives a 1440x900 client size.
  /// </summary>
  public void SetClientSize(Size size)
  {
    var width = Convert.ToInt16(Screen.WorkingArea.Width);
    var height = Convert.ToInt16(Screen.WorkingArea.Height);

    ClientSize = new Size(Math.Min(size.Width, width), Math.Min(size.Height, height));
  }

  public void SetClientSize(Size size, Size minSize)
  {
    SetClientSize(size);
    MinimumSize = minSize;
  }

  private void SetFloating()
  {
    var window = this.ToNative();
    window.Level = GetDesiredLevel();

    window.CollectionBehavior = NSWindowCollectionBehavior.Managed
                              | NSWindowCollectionBehavior.ParticipatesInCycle
                              | NSWindowCollectionBehavior.FullScreenPrimary
                              | NSWindowCollectionBehavior.FullScreenAllowsTiling;

    // Entering or leaving full screen changes which level GetDesiredLevel returns, so the level is
    // recomputed after each transition.
    window.DidEnterFullScreen += (sender, e) => window.Level = GetDesiredLevel();
    window.DidExitFullScreen += (sender, e) => window.Level = GetDesiredLevel();

    // The returned tokens are kept so Dispose can unregister both observers. The handlers still
    // check IsDisposed and a null native window before touching the window.
    baObserver = NSNotificationCenter.DefaultCenter.AddObserver(
      NSApplication.WillBecomeActiveNotification, BecameActive);
    raObserver = NSNotificationCenter.DefaultCenter.AddObserver(
      NSApplication.DidResignActiveNotification, DidResignActive);
  }

  /// <summary>
  /// Returns Floating only while the app is active and the window is not full screen, and Normal
  /// otherwise. A non-null argument replaces the query of NSApplication's Active state, letting
  /// each notification handler pass the state its notification signals.
  /// </summary>
  private NSWindowLevel GetDesiredLevel(bool? active = null)
  {
    if (!(active ?? NSApplication.SharedApplication.Active))
    {
      return NSWindowLevel.Normal;
    }

    if (!IsFullScreen)
    {
      return NSWindowLevel.Floating;
    }

    return NSWindowLevel.Normal;
  }

  private bool IsFullScreen => this.ToNative()?.StyleMask.HasFlag(NSWindowStyle.FullScreenWindow) ?? false;

  private void BecameActive(NSNotification obj)
  {
    if (IsDisposed)
    {
      return;
    }

    var window = this.ToNative();

    if (window == null)
    {
      return;
    }

    window.Level = GetDesiredLevel(true);
  }

  private void DidResignActive(NSNotification obj)
  {
    if (IsDisposed)
    {
      return;
    }

    var window = this.ToNative();

    if (window == null)
    {
      return;
    }

    // A full-screen window is left alone. Otherwise the window drops to Normal and, if visible, is
    // ordered to the front of that level.
    if (!IsFullScreen)
    {
      window.Level = GetDesiredLevel(false);

      if (window.IsVisible)
      {
        window.OrderFront(window);
      }
    }
  }

  /// <summary>
  /// Releasing the observer tokens stops BecameActive and DidResignActive from being called for
  /// this form.
  /// </summary>
  protected override void Dispose(bool disposing)
  {
    if (disposing)
    {
      baObserver?.Dispose();
      baObserver = null;
      raObserver?.Dispose();
      raObserver = null;
    }

    base.Dispose(disposing);
  }
}
