using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Models;
using RhinoCodeEditor.UI;


using static System.String;
using Theme = RhinoCodeEditor.UI.Theme;

namespace RhinoCodeEditor.Components;

/// <summary>
/// Abstract themed Eto dialog that records how it ended, either submitted or cancelled, and routes
/// every way of closing through one set of hooks. Submit and Cancel each set m_action once and then
/// Close. A close by Escape or by the window itself reaches OnClosing while m_action is still None,
/// so it is treated as a cancel and can be vetoed by OnCancelling. The constructor registers the
/// shared "dialogs.*" styles that subclasses use by name. SetSize, SetBounds and GetBounds read and
/// write the client size instead of the outer window size.
/// </summary>
public abstract class BaseDialog : Dialog, INotifyPropertyChanged
{
  protected enum Action
  {
    None,
    Submit,
    Cancel
  }
  /// <summary>
  /// None until a Submit or Cancel finishes, and reset to None on each show. Any value other than
  /// None blocks a second completion.
  /// </summary>
  protected Action m_action = Action.None;
  protected Theme  m_theme;

  #region Bindings
  public BindableBinding<BaseDialog, Theme> ThemeBinding
    => new(this, Binding.Property<Theme>(nameof(Theme)));
  public Theme Theme
  {
    get => m_theme;
    set
    {
      m_theme = value;
      OnPropertyChanged(nameof(Theme));
      if (m_theme is not null)
        OnThemeChanged();
    }
  }

  public BindableBinding<BaseDialog, Window> OwnerBinding
    => new(this, Binding.Property<Window>(nameof(Owner)));

  public BindableBinding<BaseDialog, bool> VisibleBinding
    => new(this, Binding.Property<bool>(nameof(Visible)));

  public BindableBinding<BaseDialog, string> TitleBinding
    => new(this, Binding.Property<string>(nameof(Title)));

  /// <summary>
  /// True only when the cancel path ran to the end, including an Escape or window close that
  /// OnCancelling did not veto.
  /// </summary>
  public bool Canceled => Action.Cancel == m_action;
  #endregion Bindings

  public BaseDialog(Window owner)
  {
    Owner = owner;
    // The dialog serves as the style provider for its own Styles, so the style names registered
    // below resolve for its child controls.
    StyleProvider = Styles;
    this.ApplySharedStyling();
    Styles.Add<TableLayout>("dialogs.tableContent", t =>
    {
      t.Padding = new Padding(Ruler.LargePadding, Ruler.LargePadding);
      t.Spacing = new Size(Ruler.Spacing, Ruler.Spacing);
    });
    Styles.Add<StackLayout>("dialogs.stackContent", cs =>
    {
      cs.Padding = new Padding(Ruler.LargePadding, Ruler.LargePadding);
      cs.Spacing = Ruler.Spacing;

    });
    Styles.Add<TableLayout>("dialogs.tableLayout", t =>
    {
      t.Spacing = new Size(Ruler.Spacing, Ruler.Spacing);
    });
    Styles.Add<StackLayout>("dialogs.horizStackLayout", s =>
    {
      s.Orientation = Orientation.Horizontal;
      s.HorizontalContentAlignment = HorizontalAlignment.Left;
      s.VerticalContentAlignment = VerticalAlignment.Center;
      s.AlignLabels = true;
      s.Spacing = Ruler.Spacing;
    });
    Styles.Add<StackLayout>("dialogs.horizRightStackLayout", s =>
    {
      s.Orientation = Orientation.Horizontal;
      s.HorizontalContentAlignment = HorizontalAlignment.Right;
      s.VerticalContentAlignment = VerticalAlignment.Center;
      s.AlignLabels = true;
      s.Spacing = Ruler.Spacing;
    });

    Styles.Add<Scrollable>("dialogs.scrollerLayout", t =>
    {
    });
    Styles.Add<DropDown>("dialogs.dropDown", dd =>
    {
      dd.Height = Ruler.ItemHeight;
    });
    Styles.Add<Button>("dialogs.button", b =>
    {
      b.MinimumSize = new Size(Ruler.ButtonWidth, Ruler.ButtonHeight);
    });
    Styles.Add<Button>("dialogs.smallButton", b =>
    {
      b.MinimumSize = new Size(Ruler.ButtonWidthSmall, Ruler.ButtonHeight);
    });

    Styles.Add<Label>("dialogs.leftLabel", l =>
    {
      l.TextAlignment = TextAlignment.Left;
      l.VerticalAlignment = VerticalAlignment.Center;
    });
    Styles.Add<Label>("dialogs.leftTopLabel", l =>
    {
      l.TextAlignment = TextAlignment.Left;
      l.VerticalAlignment = VerticalAlignment.Top;
    });
    Styles.Add<Label>("dialogs.rightLabel", l =>
    {
      l.TextAlignment = TextAlignment.Right;
      l.VerticalAlignment = VerticalAlignment.Center;
      l.Font = SystemFonts.Default();
    });

    Styles.Add<SafeTextBox>("dialogs.safeTextBox", tb =>
    {
      tb.Height = Ruler.ButtonHeight;
      tb.Font = SystemFonts.Default();
      tb.Padding = new Padding(4, 4, 4, 1);
    });
    Styles.Add<SafeTextArea>("dialogs.safeTextArea", tb =>
    {
      tb.Height = Ruler.ButtonHeight;
      tb.Font = SystemFonts.Default();
      tb.Padding = new Padding(4, 4, 4, 1);
    });
    Styles.Add<UriBox>("dialogs.safeUriBox", ub =>
    {
      ub.Height = Ruler.ButtonHeight;
      ub.Padding = new Padding(4, 4, 4, 1);
    });

    // The menu bar carries the platform's common system items.
    Menu = new MenuBar
    {
      IncludeSystemItems = MenuBarSystemItems.Common
    };
  }

  public virtual void Submit()
  {
    // Only the first completion counts. A second call, or a call after Cancel, does nothing.
    if (Action.None != m_action)
      return;
    // The action is set before Close, so OnClosing sees a finished action and does not also fire
    // the cancel hooks.
    m_action = Action.Submit;
    OnSubmitted();
    Close();
  }

  public virtual void Cancel()
  {
    if (Action.None != m_action)
      return;

    CancelEventArgs args = new();
    OnCancelling(args);
    // A veto leaves m_action at None and keeps the dialog open, so the user can still submit or
    // cancel later.
    if (args.Cancel)
      return;

    m_action = Action.Cancel;
    OnCancelled();
    Close();
  }

  /// <summary>
  /// <para>
  /// This is a curse of Eto.Forms: we need an override for each dimension
  /// because when setting a single value, the other dimension is auto-resized.
  /// It is important we set both, always.
  /// </para>
  /// Furthermore, since we need to always have both in mind, it makes sense
  /// making this a cummulative instead of two separate helper methods.
  /// </summary>
  /// <param name="size"></param>
  /// <param name="minSize"></param>
  public void SetSize(Size size, Size minSize)
  {
    // The requested client size is clamped to the screen working area. For example, 2000×900 on a
    // 1920×1040 area becomes 1920×900. The minimum size is not clamped.
    var w = Convert.ToInt16(Screen.WorkingArea.Width);
    var h = Convert.ToInt16(Screen.WorkingArea.Height);
    ClientSize = new Size(Math.Min(size.Width, w), Math.Min(size.Height, h));
    MinimumSize = minSize;
  }

  public void SetBounds(Bounds bounds)
  {
    // A null argument leaves the position and size unchanged. Unlike SetSize, this method does no
    // clamping to the screen.
    if (bounds is null)
      return;

    Location = new Point(bounds.X, bounds.Y);
    ClientSize = new Size(bounds.Width, bounds.Height);
  }
  /// <summary>
  /// Returns the same shape that SetBounds accepts, so a saved placement can be restored by a round
  /// trip.
  /// </summary>
  public Bounds GetBounds()
  {
    var l = Location;
    var s = ClientSize;
    return new Bounds(l.X, l.Y, s.Width, s.Height);
  }

  protected override void OnShown(EventArgs e)
  {
    // Resetting here lets a dialog instance be shown again and completed again after an earlier
    // submit or cancel.
    m_action = Action.None;
    base.OnShown(e);
  }
  protected override void OnKeyDown(KeyEventArgs e)
  {
    // Implements what is generally assumed behavior of dialogs
    //  meaning: escape to close this dialog without executing.
    base.OnKeyDown(e);
    if (Keys.Escape == e.Key)
    {
      // Escape goes through Close rather than Cancel, so OnClosing below runs the cancelling and
      // cancelled hooks.
      e.Handled = true;
      Close();
    }
  }
  protected override void OnClosing(CancelEventArgs e)
  {
    // If the user closes the window we should still send 'cancel' event
    // instead of letting this vanish without all the proper cleanup having
    // been handled.
    if (Action.None == m_action)
    {
      OnCancelling(e);
      if (e.Cancel)
      {
        // The base handler still sees e.Cancel set, so the window stays open and m_action stays
        // None for the next attempt.
        base.OnClosing(e);
        return;
      }
      m_action = Action.Cancel;
      OnCancelled();
    }
    base.OnClosing(e);
  }

  /// <summary>
  /// Empty default hooks. OnCancelling may set args.Cancel to keep the dialog open.
  /// </summary>
  protected virtual void OnSubmitted() {/* ABSTRACT */}
  protected virtual void OnCancelling(CancelEventArgs args) {/* ABSTRACT */}
  protected virtual void OnCancelled() {/* ABSTRACT */}

  protected virtual void OnThemeChanged() { /* Abstract */ }
  #region INPC
  public event PropertyChangedEventHandler PropertyChanged;
  protected void OnPropertyChanged([CallerMemberName] string memberName = null)
  {
    if (IsNullOrEmpty(memberName))
      return;

    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
  }
  #endregion INPC 
}
