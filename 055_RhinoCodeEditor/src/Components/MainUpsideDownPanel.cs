/*
 * Tracks the loading status of languages for an editor panel and holds the state its drawing uses:
 * a fixed table of keyed block rectangles, theme colors, one progress entry per language, and two
 * animations. ShowLanguages fills m_progresses and, when tracking, subscribes to status changes.
 * LanguageStatusChanged moves each change onto the UI thread, refreshes the matching entry and
 * calls CheckCompleted. Once every entry reaches full progress, CheckCompleted replaces the
 * looping caret animation with an error animation, or with none. Mouse and drag events use
 * m_isDismissable and each entry's Bounds to run the inspect or toggle commands, which the
 * constructor binds from an IMainEditor data context.
 */
using Eto.Drawing;
using Eto.Forms;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editor.UI;
using Rhino.Runtime.Code.Languages;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.UI;
using static RhinoCodeEditor.Extensions.RhinoCodeExtensions;

using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Color = Eto.Drawing.Color;
using Font = Eto.Drawing.Font;
using ICommand = Rhino.Runtime.Code.Editor.Commands.ICommand;
using PictureProcessor = RhinoCodeEditor.UI.PictureProcessor;

namespace RhinoCodeEditor.Components
{
  /// <summary>
  /// Implements IPicture so it can be handed to PictureProcessor.Instance.Draw, as ShowLanguages
  /// and CheckCompleted do.
  /// </summary>
  public class MainUpsideDownPanel : BaseDrawable, IPicture
  {
    #region Constants

    /// <summary>
    /// Reserves 50 units above and below, with no horizontal padding.
    /// </summary>
    protected static readonly Padding s_padding = new Padding(0, 50, 0, 50);
    protected static readonly int s_caretWidth = 6;
    /// <summary>
    /// Extent of the block picture: the farthest block reaches x 384 (372 + 12) and y 300 (288 +
    /// 12), so the whole table fits inside this size.
    /// </summary>
    protected static readonly Size s_blockSize = new Size(384, 300);
    /// <summary>
    /// Each entry pairs a rectangle with a BlockColor key rather than a color. GetRColor or
    /// GetLColor resolves the key, so a theme change recolors the blocks without rebuilding this
    /// table. Rows are 12 high and start on multiples of 18.
    /// </summary>
    protected static readonly B[] s_blocks = new B[]
    {
      new B { R = new Rectangle(66, 0, 66, 12), C = BlockColor.M}, // Top mid 1
      new B { R = new Rectangle(42, 18, 90, 12), C = BlockColor.D}, // Mid mid 1
      new B { R = new Rectangle(60, 36, 72, 12), C = BlockColor.D}, // Mid mid 2
      new B { R = new Rectangle(72, 54, 54, 12), C = BlockColor.D}, // Mid mid 3
      new B { R = new Rectangle(72, 72, 48, 12), C = BlockColor.D}, // Mid mid 4
      new B { R = new Rectangle(60, 90, 54, 12), C = BlockColor.D}, // Mid mid 5
      new B { R = new Rectangle(6, 108, 96, 12), C = BlockColor.M}, // Bottom mid 1
      new B { R = new Rectangle(0, 126, 174, 12), C = BlockColor.M}, // Bottom mid 2
      new B { R = new Rectangle(0, 144, 30, 12), C = BlockColor.D}, // Bottom dark 1
      new B { R = new Rectangle(42, 144, 90, 12), C = BlockColor.M}, // Bottom mid 3
      new B { R = new Rectangle(90, 162, 48, 12), C = BlockColor.D}, // Bottom dark 2
      new B { R = new Rectangle(108, 180, 30, 12), C = BlockColor.D}, // Bottom dark 3
      new B { R = new Rectangle(126, 198, 18, 12), C = BlockColor.D}, // Bottom dark 4
      new B { R = new Rectangle(138, 216, 12, 12), C = BlockColor.D}, // Bottom dark 5
      new B { R = new Rectangle(156, 18, 18, 12), C = BlockColor.M}, // Mid light 1
      new B { R = new Rectangle(156, 36, 30, 12), C = BlockColor.M}, // Mid light 2
      new B { R = new Rectangle(150, 54, 48, 12), C = BlockColor.M}, // Mid light 3
      new B { R = new Rectangle(144, 72, 66, 12), C = BlockColor.M}, // Mid light 4
      new B { R = new Rectangle(138, 90, 78, 12), C = BlockColor.M}, // Mid light 5
      new B { R = new Rectangle(126, 108, 72, 12), C = BlockColor.L}, // Bottom light 1
      new B { R = new Rectangle(192, 126, 36, 12), C = BlockColor.L}, // Bottom light 2
      new B { R = new Rectangle(150, 144, 84, 12), C = BlockColor.M}, // Bottom light 3
      new B { R = new Rectangle(156, 162, 132, 12), C = BlockColor.M}, // Bottom light 4
      new B { R = new Rectangle(156, 180, 6, 12), C = BlockColor.L}, // Bottom light 5
      new B { R = new Rectangle(156, 198, 12, 12), C = BlockColor.L}, // Bottom light 6
      new B { R = new Rectangle(156, 216, 36, 12), C = BlockColor.L}, // Bottom light 7
      new B { R = new Rectangle(180, 234, 120, 12), C = BlockColor.M}, // Bottom light 8
      new B { R = new Rectangle(210, 252, 48, 12), C = BlockColor.M}, // Bottom light 9
      new B { R = new Rectangle(228, 270, 54, 12), C = BlockColor.M}, // Bottom light 10
      new B { R = new Rectangle(246, 288, 12, 12), C = BlockColor.L}, // Bottom light 11
      new B { R = new Rectangle(174, 180, 18, 12), C = BlockColor.E}, // Bottom light 12
      new B { R = new Rectangle(198, 180, 78, 12), C = BlockColor.M}, // Bottom light 13
      new B { R = new Rectangle(210, 198, 126, 12), C = BlockColor.M}, // Bottom light 14
      new B { R = new Rectangle(204, 216, 108, 12), C = BlockColor.M}, // Bottom light 15
      new B { R = new Rectangle(270, 252, 24, 12), C = BlockColor.L}, // Bottom light 16
      new B { R = new Rectangle(282, 144, 12, 12), C = BlockColor.L}, // Bottom light 17
      new B { R = new Rectangle(300, 180, 48, 12), C = BlockColor.L}, // Bottom light 18
      new B { R = new Rectangle(324, 162, 36, 12), C = BlockColor.L}, // Bottom light 19
      new B { R = new Rectangle(348, 144, 30, 12), C = BlockColor.L}, // Bottom light 20
      new B { R = new Rectangle(372, 126, 12, 12), C = BlockColor.L}, // Bottom light 21
    };

    #endregion

    #region Enum

    /// <summary>
    /// Keys that GetRColor and GetLColor turn into theme colors; in both mappings E resolves to the
    /// same color as L.
    /// </summary>
    protected enum BlockColor
    {
      D,
      M,
      L,
      E,
    }

    #endregion

    #region IPicture

    /// <summary>
    /// The caret animation takes precedence: when m_caretAnim exists, its HasSteps is returned even
    /// if false. m_errorAnim is consulted only when the caret animation is null, and with neither
    /// there are no frames.
    /// </summary>
    public bool HasFrames => m_caretAnim?.HasSteps ?? m_errorAnim?.HasSteps ?? false;

    public void NextFrame()
    {
      // Each frame only schedules a repaint of the panel.
      Invalidate();
    }

    #endregion

    #region Binding

    public BindableBinding<MainUpsideDownPanel, bool> IsDragDroppingBinding =>
      new BindableBinding<MainUpsideDownPanel, bool>(this, Binding.Property((MainUpsideDownPanel p) => p.IsDragDropping));
    /// <summary>
    /// Raises the change and repaints only when the value differs, so repeated drag-enter events
    /// cause no extra redraws.
    /// </summary>
    public bool IsDragDropping
    {
      get => m_isDragDrapping;
      set
      {
        if (m_isDragDrapping != value)
        {
          m_isDragDrapping = value;
          OnPropertyChanged(nameof(IsDragDropping));
          Invalidate();
        }
      }
    }

    public BindableBinding<MainUpsideDownPanel, ICommand> ToggleCommandBinding =>
      new BindableBinding<MainUpsideDownPanel, ICommand>(this, Binding.Property((MainUpsideDownPanel p) => p.ToggleCommand));
    public ICommand ToggleCommand
    {
      get => m_toggleUpsideDownCmd;
      set
      {
        if (m_toggleUpsideDownCmd == value)
          return;
        m_toggleUpsideDownCmd = value;
        OnPropertyChanged(nameof(ToggleCommand));
      }
    }

    public BindableBinding<MainUpsideDownPanel, ICommand> InspectCommandBinding =>
      new BindableBinding<MainUpsideDownPanel, ICommand>(this, Binding.Property((MainUpsideDownPanel p) => p.InspectCommand));
    public ICommand InspectCommand
    {
      get => m_inspectCmd;
      set
      {
        if (m_inspectCmd == value)
          return;
        m_inspectCmd = value;
        OnPropertyChanged(nameof(InspectCommand));
      }
    }

    public BindableBinding<MainUpsideDownPanel, string> ReadyMessageBinding =>
      new BindableBinding<MainUpsideDownPanel, string>(this, Binding.Property((MainUpsideDownPanel p) => p.ReadyMessage));
    /// <summary>
    /// Null is stored as an empty string, so the message is never null; ErrorMessage and
    /// InspectMessage below follow the same rule.
    /// </summary>
    public string ReadyMessage
    {
      get => m_readyMessage;
      set {
        var v = value ?? string.Empty;
        if (m_readyMessage != v)
        {
          m_readyMessage = v;
          OnPropertyChanged(nameof(ReadyMessage));
        }
      }
    }

    public BindableBinding<MainUpsideDownPanel, string> ErrorMessageBinding =>
      new BindableBinding<MainUpsideDownPanel, string>(this, Binding.Property((MainUpsideDownPanel p) => p.ErrorMessage));
    public string ErrorMessage
    {
      get => m_errorMessage;
      set {
        var v = value ?? string.Empty;
        if (m_errorMessage != v)
        {
          m_errorMessage = v;
          OnPropertyChanged(nameof(ErrorMessage));
        }
      }
    }

    public BindableBinding<MainUpsideDownPanel, string> InspectMessageBinding =>
      new BindableBinding<MainUpsideDownPanel, string>(this, Binding.Property((MainUpsideDownPanel p) => p.InspectMessage));
    public string InspectMessage
    {
      get => m_inspectMessage;
      set {
        var v = value ?? string.Empty;
        if (m_inspectMessage != v)
        {
          m_inspectMessage = v;
          OnPropertyChanged(nameof(InspectMessage));
        }
      }
    }

    #endregion

    #region Privates

    /// <summary>
    /// One entry per shown language. Bounds is the hit area OnMouseUp checks, and Status is
    /// reassigned from the language on each status change.
    /// </summary>
    protected sealed class Progress
    {
      public Rectangle Bounds;
      public ILanguage Language;
      public string Header;
      public ILanguageStatus Status;
    }

    protected sealed class B
    {
      public Rectangle R;
      public BlockColor C;
    }

    protected const int PBAR_HEIGHT = 6;
    protected const int ERRORBAR_HEIGHT = 24;

    /// <summary>
    /// Durations passed to Loop for the busy caret and to Pong for the error animation.
    /// </summary>
    protected const ulong CARET_ANIM_DURATION = 10000;
    protected const ulong ERROR_ANIM_DURATION = 200;

    protected bool m_isDragDrapping;
    protected Font m_font;
    protected Font m_errFont;
    protected readonly List<Progress> m_progresses = new List<Progress>();
    /// <summary>
    /// Starts at 1 and is replaced in the constructor by the sum of all block widths.
    /// </summary>
    protected readonly int m_totalBocksWidth = 1;
    protected Loop m_caretAnim;
    protected Pong m_errorAnim;
    /// <summary>
    /// True while a click should dismiss the panel. It is cleared on the first dismissing click so
    /// the toggle command runs once.
    /// </summary>
    protected bool m_isDismissable;

    protected ICommand m_toggleUpsideDownCmd;
    protected ICommand m_inspectCmd;

    protected string m_readyMessage = string.Empty;
    protected string m_errorMessage = string.Empty;
    protected string m_inspectMessage = string.Empty;

    /// <summary>
    /// Placeholder colors until OnThemeChanged assigns theme values.
    /// </summary>
    protected Color m_dropColor = Colors.Transparent;
    protected Color m_bdark = Colors.Black;
    protected Color m_bmedium = Colors.Black;
    protected Color m_blight = Colors.Black;
    protected Color m_bline = Colors.Black;
    protected Color m_caret = Colors.Red;
    protected Color m_text = Colors.White;
    protected Color m_errText = Colors.White;
    protected Color m_busyProgressBase = Colors.White;
    protected Color m_busyProgress = Colors.Black;
    protected Color m_success = Colors.Red;
    protected Color m_error = Colors.Red;
    protected Color m_errorDark = Colors.Red;

    /// <summary>
    /// Last pointer position, updated and repainted on every mouse move.
    /// </summary>
    protected Point m_mouse = Point.Empty;

    #endregion

    #region ctor

    /// <summary>
    /// The bindings resolve against an IMainEditor data context, so the commands and messages
    /// follow whichever editor is assigned as DataContext.
    /// </summary>
    public MainUpsideDownPanel()
    {
      InspectCommandBinding.BindDataContext((IMainEditor m) => m.Commands.InspectUpsideDownCommand);
      ToggleCommandBinding.BindDataContext((IMainEditor m) => m.Commands.ToggleUpsideDownCommand);
      ReadyMessageBinding.BindDataContext((IMainEditor m) => m.UpsideDownReadyMessage);
      ErrorMessageBinding.BindDataContext((IMainEditor m) => m.UpsideDownErrorMessage);
      InspectMessageBinding.BindDataContext((IMainEditor m) => m.UpsideDownInspectMessage);

      m_totalBocksWidth = s_blocks.Sum(b => b.R.Width);

      // Drops are always accepted, but OnDragEnter and OnDragDrop act only while the panel is
      // dismissable.
      AllowDrop = true;
    }

    /// <summary>
    /// Appends one entry per language without clearing earlier ones, so HideLanguages is needed to
    /// reset. With trackProgress, only languages that are neither ready nor errored get a
    /// StatusChanged handler, but every language still gets an entry.
    /// </summary>
    public void ShowLanguages(IEnumerable<ILanguage> languages, bool trackProgress, bool allowDismiss)
    {
      foreach (var language in languages)
      {
        if (trackProgress && !language.Status.IsReady && !language.Status.IsErrored)
          language.Status.StatusChanged += LanguageStatusChanged;

        Progress progress = new Progress
        {
          Language = language,
          Header = language.Id.GetNameWithMajorMinor(),
          Status = language.Status
        };
        m_progresses.Add(progress);
      }

      // Starts the looping caret and registers the panel for frame drawing, then runs
      // CheckCompleted at once. If every language is already at full progress, the caret is
      // dropped immediately and, when any language has errored, the error animation takes over.
      if (trackProgress && m_progresses.Count > 0)
      {
        m_caretAnim = new Loop(CARET_ANIM_DURATION);
        PictureProcessor.Instance.Draw(this);
        CheckCompleted();
      }

      m_isDismissable = allowDismiss;
      // The pointer cursor marks the panel as clickable while it can be dismissed.
      Cursor = allowDismiss ? Cursors.Pointer : Cursors.Default;
    }

    /// <summary>
    /// Resets the dismiss state, the entries, the caret animation and the cursor.
    /// </summary>
    public void HideLanguages()
    {
      m_isDismissable = false;
      m_progresses.Clear();
      m_caretAnim = null;
      Cursor = Cursors.Default;
    }

    protected IMainEditor GetModel() =>
      DataContext as IMainEditor;

    #endregion

    #region BaseDrawable

    protected override void OnThemeChanged()
    {
      base.OnThemeChanged();

      var dark = Theme.Appearance == Appearance.Dark;

      m_dropColor = Theme.TrayDropColor;
      m_bdark = Theme.LogoDark;
      m_bmedium = Theme.LogoMedium;
      m_blight = Theme.LogoLight;
      // In dark appearance the line color and busy-bar base take the dark logo tone; otherwise
      // they take the light tone.
      m_bline = dark ? m_bdark : m_blight;
      m_caret = Theme.LogoAccent;
      m_text = Theme.TextColor;
      m_errText = Theme.MessageTextColor;
      m_busyProgressBase = dark ? m_bdark : m_blight;
      m_busyProgress = Theme.GetMessageColor(ProgressMessageKind.LoadingLanguage);
      m_success = Theme.GetMessageColor(MessageKind.Ok);
      m_error = Theme.GetMessageColor(MessageKind.Error);
      // A tone of the error color adjusted for the current appearance by a factor of 0.65.
      m_errorDark = m_error.AdjustByTheme(Theme.Appearance, .65f);

      m_font = Theme.FontMedium;
      m_errFont = Theme.FontMedium;

      BackgroundColor = Theme.FieldColor;
    }

    protected override void OnDragEnter(DragEventArgs e)
    {
      base.OnDragEnter(e);

      // Drag feedback and the model update happen only while dismissable; otherwise the drag is
      // ignored here.
      if (m_isDismissable)
      {
        IsDragDropping = true;
        GetModel()?.UpdateDragArgs(e);
      }
    }

    protected override void OnDragLeave(DragEventArgs e)
    {
      base.OnDragLeave(e);

      // Cleared unconditionally, so the flag cannot stay set after a drag leaves, even if
      // dismissal was turned off meanwhile.
      IsDragDropping = false;
    }

    protected override void OnDragDrop(DragEventArgs e)
    {
      base.OnDragDrop(e);

      if (m_isDismissable)
      {
        IsDragDropping = false;
        GetModel()?.OpenDragArgs(e);
      }
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);

      m_mouse = (Point)e.Location;
      Invalidate();
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);

      // A click inside an errored entry runs InspectCommand and returns, so it never also
      // dismisses the panel. The first matching entry wins.
      foreach (Progress progress in m_progresses)
      {
        if (progress.Status.IsErrored && progress.Bounds.Contains((Point)e.Location))
        {
          CommandHelpers.ExecuteCommand(InspectCommand, FindParent<Window>(), CancellationToken.None);
          return;
        }
      }

      if (m_isDismissable)
      {
        // Cleared before the toggle runs, so later clicks do not toggle again.
        m_isDismissable = false;
        CommandHelpers.ExecuteCommand(ToggleCommand, FindParent<Window>(), CancellationToken.None);
      }
    }

    #endregion

    #region Rendering

    /// <summary>
    /// Both mappings share D. Here M maps to medium and L and E to light, while GetLColor swaps
    /// those two, so one block table yields two color schemes. For example, a block keyed M gets
    /// m_bmedium here and m_blight from GetLColor.
    /// </summary>
    protected Color GetRColor(BlockColor blockColor)
    {
      switch (blockColor)
      {
        case BlockColor.D: return m_bdark;
        case BlockColor.M: return m_bmedium;
        case BlockColor.L: return m_blight;
        case BlockColor.E: return m_blight;
        // Reached only by a value outside the four defined keys.
        default: return Colors.Transparent;
      }
    }

    protected Color GetLColor(BlockColor blockColor)
    {
      switch (blockColor)
      {
        case BlockColor.D: return m_bdark;
        case BlockColor.M: return m_blight;
        case BlockColor.L: return m_bmedium;
        case BlockColor.E: return m_bmedium;
        default: return Colors.Transparent;
      }
    }

    /// <summary>
    /// The work runs through Application.Instance.Invoke, so the entry list and the animations are
    /// touched on the UI thread.
    /// </summary>
    protected void LanguageStatusChanged(ILanguage i, ProgressChangedEventArgs a)
    {
      Application.Instance.Invoke(() =>
      {
        // Matching uses Equals on the language. If no entry matches, for example after
        // HideLanguages, only the unsubscribe, the completion check and the repaint happen.
        Progress p = m_progresses.FirstOrDefault(x => x.Language.Equals(i));
        if (p != null)
          p.Status = i.Status;

        // Unsubscribes once the language is complete or errored, so a finished language stops
        // delivering updates.
        if (i.Status.IsComplete || i.Status.IsErrored)
          i.Status.StatusChanged -= LanguageStatusChanged;

        CheckCompleted();

        Invalidate();
      });
    }

    protected void CheckCompleted()
    {
      // Waits until every entry reaches a progress value of 1. For example, values 1 and 0.4
      // return here and keep the caret running. With no entries, Any is false and the code falls
      // through.
      if (m_progresses.Any(p => p.Status.Progress.Value < 1))
        return;

      // For example, two entries at 1 with one errored start a Pong of 200. With none errored, any
      // earlier error animation is dropped.
      if (m_progresses.Any(p => p.Status.IsErrored))
        m_errorAnim = new Pong(ERROR_ANIM_DURATION);
      else
        m_errorAnim = null;
      
      // Dropping the caret lets HasFrames fall back to the error animation.
      m_caretAnim = null;

      PictureProcessor.Instance.Draw(this);
    }

    #endregion

    #region IDisposable Support

    /// <summary>
    /// When disposing, releases both animations and the content before base disposal.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        m_caretAnim = null;
        m_errorAnim = null;
        Content = null;
      }

      base.Dispose(disposing);
    }

    #endregion
  }
}
