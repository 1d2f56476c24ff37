/*
 * A drawable panel shows a logo built from shaded blocks above a list of language entries while
 * those languages initialize. ShowLanguages builds one Progress entry per matching language and
 * can subscribe to status events. Each status change refreshes the entry's status and calls
 * CheckCompleted, which swaps the caret animation for an error animation or for none once every
 * entry reaches full progress. Mouse clicks either ask for error details on an errored entry or
 * dismiss the panel. Drag and drop is forwarded to the editor's commands only while the panel is
 * dismissable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.UI;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Registry;
using Rhino.UI;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Extensions;
using RhinoCodeEditor.UI;
using Color = Eto.Drawing.Color;
using Font = Eto.Drawing.Font;
using Binding = Eto.Forms.Binding;
using IEditor = RhinoCodeEditor.Aspects.IEditor;
using PictureProcessor = RhinoCodeEditor.UI.PictureProcessor;

namespace RhinoCodeEditor.Components;

public class UpsideDownPanel : BaseDrawable, IPicture
{
  protected const int PBAR_HEIGHT = 6;
  protected const int ERRORBAR_HEIGHT = 24;
  /// <summary>
  /// Durations handed to the Loop caret animation and the Pong error animation.
  /// </summary>
  protected const ulong CARET_ANIM_DURATION = 10000U;
  protected const ulong ERROR_ANIM_DURATION = 200U;

  protected static readonly Padding s_padding = new(0, 50, 0, 50);
  protected static readonly string s_readyMessage = Localization.LocalizeString("Ready", 910);
  protected static readonly string s_errorMessage = Localization.LocalizeString("Failed Initializing {0}", 911);
  protected static readonly string s_inspectMessage = Localization.LocalizeString("Inspect Error Message", 912);
  protected static readonly int s_caretWidth = 6;
  protected static readonly Size s_blockSize = new(384, 300);
  /// <summary>
  /// Each logo block is 12 high, and rows step by 18 in y. The extents fill s_blockSize exactly:
  /// for example, 372+12 gives a width of 384 and 288+12 gives a height of 300.
  /// </summary>
  protected static readonly B[] s_blocks =
  [
    new() { R = new Rectangle(66, 0, 66, 12), C = BlockColor.M },
    new() { R = new Rectangle(42, 18, 90, 12), C = BlockColor.D },
    new() { R = new Rectangle(60, 36, 72, 12), C = BlockColor.D },
    new() { R = new Rectangle(72, 54, 54, 12), C = BlockColor.D },
    new() { R = new Rectangle(72, 72, 48, 12), C = BlockColor.D },
    new() { R = new Rectangle(60, 90, 54, 12), C = BlockColor.D },
    new() { R = new Rectangle(6, 108, 96, 12), C = BlockColor.M },
    new() { R = new Rectangle(0, 126, 174, 12), C = BlockColor.M },
    new() { R = new Rectangle(0, 144, 30, 12), C = BlockColor.D },
    new() { R = new Rectangle(42, 144, 90, 12), C = BlockColor.M },
    new() { R = new Rectangle(90, 162, 48, 12), C = BlockColor.D },
    new() { R = new Rectangle(108, 180, 30, 12), C = BlockColor.D },
    new() { R = new Rectangle(126, 198, 18, 12), C = BlockColor.D },
    new() { R = new Rectangle(138, 216, 12, 12), C = BlockColor.D },
    new() { R = new Rectangle(156, 18, 18, 12), C = BlockColor.M },
    new() { R = new Rectangle(156, 36, 30, 12), C = BlockColor.M },
    new() { R = new Rectangle(150, 54, 48, 12), C = BlockColor.M },
    new() { R = new Rectangle(144, 72, 66, 12), C = BlockColor.M },
    new() { R = new Rectangle(138, 90, 78, 12), C = BlockColor.M },
    new() { R = new Rectangle(126, 108, 72, 12), C = BlockColor.L },
    new() { R = new Rectangle(192, 126, 36, 12), C = BlockColor.L },
    new() { R = new Rectangle(150, 144, 84, 12), C = BlockColor.M },
    new() { R = new Rectangle(156, 162, 132, 12), C = BlockColor.M },
    new() { R = new Rectangle(156, 180, 6, 12), C = BlockColor.L },
    new() { R = new Rectangle(156, 198, 12, 12), C = BlockColor.L },
    new() { R = new Rectangle(156, 216, 36, 12), C = BlockColor.L },
    new() { R = new Rectangle(180, 234, 120, 12), C = BlockColor.M },
    new() { R = new Rectangle(210, 252, 48, 12), C = BlockColor.M },
    new() { R = new Rectangle(228, 270, 54, 12), C = BlockColor.M },
    new() { R = new Rectangle(246, 288, 12, 12), C = BlockColor.L },
    new() { R = new Rectangle(174, 180, 18, 12), C = BlockColor.E },
    new() { R = new Rectangle(198, 180, 78, 12), C = BlockColor.M },
    new() { R = new Rectangle(210, 198, 126, 12), C = BlockColor.M },
    new() { R = new Rectangle(204, 216, 108, 12), C = BlockColor.M },
    new() { R = new Rectangle(270, 252, 24, 12), C = BlockColor.L },
    new() { R = new Rectangle(282, 144, 12, 12), C = BlockColor.L },
    new() { R = new Rectangle(300, 180, 48, 12), C = BlockColor.L },
    new() { R = new Rectangle(324, 162, 36, 12), C = BlockColor.L },

    new() { R = new Rectangle(348, 144, 30, 12), C = BlockColor.L },
    new() { R = new Rectangle(372, 126, 12, 12), C = BlockColor.L }
  ];

  /// <summary>
  /// One entry per shown language. OnMouseUp hit-tests Bounds for clicks on errored entries.
  /// </summary>
  protected sealed class Progress
  {
    public Rectangle Bounds;

    public ILanguage Language;

    public string Header;

    public ILanguageStatus Status;
  }

  /// <summary>
  /// Identities in the same family are ordered by Version. Across families, x sorts after y when x
  /// is python and before it otherwise, so a python identity lands after a csharp one.
  /// </summary>
  protected sealed class LanguageIdentityComparer : IComparer<LanguageIdentity>
  {
    public int Compare(LanguageIdentity x, LanguageIdentity y)
    {
      if (x.Taxon.Family == y.Taxon.Family) return x.Version.CompareTo(y.Version);

      return x.Taxon.Family == "python" ? 1 : -1;
    }
  }

  /// <summary>
  /// Logo block: rectangle R in logo coordinates and shade C.
  /// </summary>
  protected sealed class B {
    public Rectangle R;

    public BlockColor C;
  }

  /// <summary>
  /// E resolves to the light shade on both sides, the same as L.
  /// </summary>
  protected enum BlockColor { D, M, L, E }

  protected readonly List<Progress> m_progresses = [];
  /// <summary>
  /// Holds the sum of all block widths once the constructor has run.
  /// </summary>
  protected readonly int m_totalBocksWidth = 1;

  /// <summary>
  /// These placeholder colors are replaced in OnThemeChanged.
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
  protected Point m_mouse = Point.Empty;

  protected bool m_isDragDrapping;
  protected Icon m_inspectIcon;
  protected Font m_font;
  protected Font m_errFont;
  protected Loop m_caretAnim;
  protected Pong m_errorAnim;
  /// <summary>
  /// Set by ShowLanguages and cleared by a dismissal click or HideLanguages. It gates drag-drop
  /// forwarding and the Dismissed event.
  /// </summary>
  protected bool m_isDismissable;

  public UpsideDownPanel()
  {
    m_totalBocksWidth = s_blocks.Sum(b => b.R.Width);
    AllowDrop = true;
  }

  /// <summary>
  /// While the caret animation exists, only its steps count. Otherwise the error animation's steps
  /// count, and the result is false when neither animation exists.
  /// </summary>
  public bool HasFrames => m_caretAnim is not null ? m_caretAnim.HasSteps : m_errorAnim?.HasSteps == true;
  public void NextFrame()
  {
    Invalidate();
  }

  public BindableBinding<UpsideDownPanel, bool> IsDragDroppingBinding => new(this, Binding.Property<bool>(nameof(IsDragDropping)));

  /// <summary>
  /// Raises the change notification and repaints only on an actual change, so repeated drag-enter
  /// events do nothing extra.
  /// </summary>
  public bool IsDragDropping {
    get => m_isDragDrapping;
    set {
      if (m_isDragDrapping != value) {
        m_isDragDrapping = value;
        OnPropertyChanged(nameof(IsDragDropping));
        Invalidate();
      }
    }
  }

  public event EventHandler Dismissed;
  public event EventHandler ErrorDetailsRequested;

  /// <summary>
  /// Entries are appended to any existing ones, so HideLanguages is needed to reset. With
  /// trackProgress, only languages that are neither ready nor errored get a status handler. The
  /// wait on RhinoCode.Languages is started but not awaited, and CheckCompleted runs at once in
  /// case every language has already finished.
  /// </summary>
  public void ShowLanguages(IEnumerable<LanguageSpec> specs, bool trackProgress, bool allowDismiss)
  {
    foreach (var l in GetLanguages(specs)) {
      if (trackProgress && !l.Status.IsReady && !l.Status.IsErrored)
        l.Status.StatusChanged += LanguageStatusChanged;

      var progress = new Progress {
        Language = l,
        Header = l.Id.GetNameWithMajorMinor(),
        Status = l.Status
      };

      m_progresses.Add(progress);
    }

    if (trackProgress && m_progresses.Count > 0) {
      RhinoCode.Languages.WaitStatusCompleteAsync(specs);

      m_caretAnim = new(CARET_ANIM_DURATION);

      PictureProcessor.Instance.Draw(this);

      CheckCompleted();
    }

    // Dismissability is set last, regardless of trackProgress.
    m_isDismissable = allowDismiss;
  }

  /// <summary>
  /// Status handlers already subscribed stay attached until their language completes. After that,
  /// LanguageStatusChanged finds no entry and only rechecks the now-empty list.
  /// </summary>
  public void HideLanguages()
  {
    m_isDismissable = false;
    m_progresses.Clear();
    m_caretAnim = null;
  }

  /// <summary>
  /// Returns null when DataContext is not an IEditor, which is why callers use ?.
  /// </summary>
  protected IEditor GetModel()
  {
    return DataContext as IEditor;
  }

  protected override void OnThemeChanged() {
    base.OnThemeChanged();

    var isLight = Theme.Appearance == Appearance.Light;

    m_dropColor = Theme.DropColor;

    m_bdark = Theme.LogoDark;
    m_bmedium = Theme.LogoMedium;
    m_blight = Theme.LogoLight;
    // In the light appearance the line and busy-progress base use the dark shade; otherwise they
    // use the light shade.
    m_bline = isLight ? m_bdark : m_blight;
    m_caret = Theme.LogoAccent;
    m_text = Theme.TextColor;
    m_errText = Theme.MessageTextColor;

    m_busyProgressBase = isLight ? m_bdark : m_blight;
    m_busyProgress = Theme.MessageBusyColor;
    m_success = Theme.MessageOkColor;
    m_error = Theme.MessageErrorColor;
    // The error color is adjusted by 0.65 for the current appearance.
    m_errorDark = m_error.AdjustByTheme(Theme.Appearance, 0.65f);

    m_font = Theme.FontMedium;
    m_errFont = Theme.FontMedium;

    // If the icon lookup fails, the previous m_inspectIcon is kept.
    if (Theme.TryGetIcon("editor.controls.inspect", out var icon, IconStyle.Default, IconSize.Compact))
      m_inspectIcon = icon;

    BackgroundColor = Theme.FieldColor;
  }

  protected override void OnDragEnter(DragEventArgs e)
  {
    base.OnDragEnter(e);
    if (m_isDismissable) {
      IsDragDropping = true;
      // Lets the editor's commands inspect the drag arguments.
      GetModel()?.Commands.UpdateFromDragArgs(e);
    }
  }

  protected override void OnDragLeave(DragEventArgs e)
  {
    base.OnDragLeave(e);
    // Cleared unconditionally, even when the panel is not dismissable.
    IsDragDropping = false;
  }

  protected override void OnDragDrop(DragEventArgs e)
  {
    base.OnDragDrop(e);
    if (m_isDismissable) {
      IsDragDropping = false;
      GetModel()?.Commands.OpenFromDragArgs(e);
    }
  }

  /// <summary>
  /// A click on an errored entry takes priority and returns before any dismissal. The flag is
  /// cleared before Dismissed is raised, so a second click does not raise it again.
  /// </summary>
  protected override void OnMouseUp(MouseEventArgs e)
  {
    base.OnMouseUp(e);
    foreach (var p in m_progresses) {
      if (p.Status.IsErrored && p.Bounds.Contains(e.Location)) {
        ErrorDetailsRequested?.Invoke(this, new());
        return;
      }
    }

    if (m_isDismissable) {
      m_isDismissable = false;
      Dismissed?.Invoke(this, new());
    }
  }

  protected override void OnMouseMove(MouseEventArgs e)
  {
    base.OnMouseMove(e);
    // Every move stores the location and forces a repaint.
    m_mouse = e.Location;
    Invalidate();
  }

  /// <summary>
  /// Right-side shading. M uses medium here, while GetLColor swaps M and L, so the two sides of a
  /// block contrast.
  /// </summary>
  private Color GetRColor(BlockColor blockColor)
  {
    return blockColor switch {
      BlockColor.D => m_bdark,
      BlockColor.M => m_bmedium,
      BlockColor.L or BlockColor.E => m_blight,
      _ => Colors.Transparent,
    };
  }

  private Color GetLColor(BlockColor blockColor)
  {
    return blockColor switch {
      BlockColor.D => m_bdark,
      BlockColor.M => m_blight,
      BlockColor.L or BlockColor.E => m_bmedium,
      _ => Colors.Transparent,
    };
  }

  private void LanguageStatusChanged(ILanguage i, ProgressChangedEventArgs b)
  {
    // Status events can arrive off the UI thread, so the entry update, unsubscription and repaint
    // are marshalled through Application.Instance.Invoke.
    Application.Instance.Invoke(() => {
      var p = m_progresses.FirstOrDefault(p => p.Language.Equals(i));

      if (p != null)
        p.Status = i.Status;

      // A language stops being tracked once it is complete or errored.
      if (i.Status.IsComplete || i.Status.IsErrored)
        i.Status.StatusChanged -= LanguageStatusChanged;

      CheckCompleted();
      Invalidate();
    });
  }

  /// <summary>
  /// Does nothing until every entry's progress value reaches 1; an empty list counts as complete.
  /// The error animation then runs only if some entry errored, the caret animation is stopped, and
  /// the panel is queued for drawing.
  /// </summary>
  private void CheckCompleted()
  {
    if (m_progresses.Any(p => p.Status.Progress.Value < 1))
      return;

    if (m_progresses.Any(p => p.Status.IsErrored))
      m_errorAnim = new(ERROR_ANIM_DURATION);
    else m_errorAnim = null;

    m_caretAnim = null;

    PictureProcessor.Instance.Draw(this);
  }

  /// <summary>
  /// The HashSet drops languages matched by more than one spec before they are sorted with
  /// LanguageIdentityComparer.
  /// </summary>
  private static IEnumerable<ILanguage> GetLanguages(IEnumerable<LanguageSpec> specs)
  {
    var languages = new HashSet<ILanguage>();

    foreach (var spec in specs)
      languages.UnionWith(RhinoCode.Languages.WherePasses(spec));

    return languages.OrderBy(l => l.Id, new LanguageIdentityComparer());
  }

  protected override void Dispose(bool disposing)
  {
    if (disposing) {
      // Drops the animations so HasFrames reports no frames for a disposed panel.
      m_caretAnim = null;
      m_errorAnim = null;
      Content = null;
    }

    base.Dispose(disposing);
  }
}
