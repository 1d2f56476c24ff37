/*
 * Draws a status board centred in a status bar between a left and a right tray. Until the pointer
 * comes near the middle, only a small dot marks the centre. Hovering there starts a tween that
 * opens a clipped panel outward from the centre, and leaving runs it back to zero. The left half
 * of the panel shows one icon per platform and the host version text, and the right half shows one
 * icon per known language spec. A cached layout is rebuilt on the next draw after a resize or
 * theme change, and clicking the marker runs the assigned command.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.UI;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Platform;
using RhinoCodeEditor.UI;
using Theme = RhinoCodeEditor.UI.Theme;

namespace RhinoCodeEditor.Components;

public class EditorStatusBarCanvas : ControlBoardCanvas
{
  /// <summary>
  /// Half-width in pixels of the hover and click zone around the centre.
  /// </summary>
  protected const ushort STATBOARD_TRIGGER_RANGE = 16;
  /// <summary>
  /// Side length of the dot drawn at the centre while the board is closed.
  /// </summary>
  protected const ushort STATBOARD_WIDTH_MARKER = 3;
  protected const short ICON_SPACING = 2;

  #region fields

  protected readonly ControlBoardTray m_left;
  protected readonly ControlBoardTray m_right;
  /// <summary>
  /// Maps each language spec to the icon set drawn for it on the right half; its count sets the
  /// board's minimum icon capacity.
  /// </summary>
  protected readonly IDictionary<LanguageSpec, IconSet> m_specs;
  protected readonly IconSet m_py3Icons = new ("editor.status.py3", IconSize.Compact);
  protected readonly IconSet m_py2Icons = new ("editor.status.py2", IconSize.Compact);
  protected readonly IconSet m_csharpIcons = new ("editor.status.csharp", IconSize.Compact);
  protected readonly IconSet m_gh1Icons = new ("editor.status.gh1", IconSize.Compact);
  protected readonly IconSet m_markdownIcons = new ("editor.status.markdown", IconSize.Compact);
  protected readonly IconSet m_jsonIcons = new ("editor.status.json", IconSize.Compact);
  protected readonly IconSet m_yamlIcons = new ("editor.status.yaml", IconSize.Compact);
  protected readonly IconSet m_iniIcons = new ("editor.status.ini", IconSize.Compact);
  protected readonly IconSet m_textIcons = new ("editor.status.text", IconSize.Compact);
  protected readonly IconSet m_gitdotfileIcons = new ("editor.status.gitdotfile", IconSize.Compact);
  protected ICommand? m_command;
  protected Size m_size = Size.Empty;
  protected Host m_host = Host.None;
  protected string m_hostInfo = string.Empty;
  /// <summary>
  /// Active open or close animation, or null when the board is at rest.
  /// </summary>
  protected T? m_tween = null;
  /// <summary>
  /// Cached layout; holding the L.Empty instance means it must be rebuilt on the next Draw.
  /// </summary>
  protected L m_boardLayout = L.Empty;
  protected Size m_statIconSize = Size.Empty;
  protected Size m_iconSize = Size.Empty;
  protected Color m_sbBackground = Colors.Transparent;
  protected Color m_sbText = Colors.Black;
  protected Font m_font = SystemFonts.Default();

  #endregion

  public EditorStatusBarCanvas(ControlBoardTray left, ControlBoardTray right)
  {
    m_left = left;
    m_right = right;
    m_specs = new Dictionary<LanguageSpec, IconSet>
    {
      [LanguageSpec.GitDotFile] = m_gitdotfileIcons,
      [LanguageSpec.PlainText] = m_textIcons,
      [LanguageSpec.Ini] = m_iniIcons,
      [LanguageSpec.Yaml] = m_yamlIcons,
      [LanguageSpec.JSON] = m_jsonIcons,
      [LanguageSpec.Markdown] = m_markdownIcons,
      [new LanguageSpec("*.*.grasshopper", "1")] = m_gh1Icons,
      [LanguageSpec.CSharp] = m_csharpIcons,
      [LanguageSpec.Python2] = m_py2Icons,
      [LanguageSpec.Python3] = m_py3Icons
    };
  }

  /// <summary>
  /// True while the tween still has steps to play.
  /// </summary>
  public override bool HasFrames => m_tween?.HasSteps ?? false;

  public Host Host
  {
    get => m_host;
    set
    {
      // A null host is stored as Host.None, and the text is rebuilt only on an actual change.
      var val = value ?? Host.None;
      if (m_host == val)
      {
        return;
      }

      m_host = val;
      var arch = TargetArchitecture.Arm64 == m_host.Architecture ? "arm64" : "x64";

      // For example, version 8.4.1 on Arm64 gives "8.4.1 (arm64)"; any other architecture is shown
      // as x64.
      m_hostInfo = $"{m_host.Version.Major}.{m_host.Version.Minor}.{m_host.Version.Patch} ({arch})";
      OnPropertyChanged();
    }
  }

  public virtual ICommand? Command
  {
    get => m_command;
    set
    {
      if (m_command == value)
      {
        return;
      }

      m_command = value;
      OnPropertyChanged();
    }
  }

  public override void Fit(Size size)
  {
    base.Fit(size);

    m_size = size;
    ResetLayout();
  }

  public void ResetLayout()
  {
    m_boardLayout = L.Empty;
  }

  public override void Draw(Graphics graphics, RectangleF bounds, Padding padding, Padding border)
  {
    var elapsed = m_tween?.NextStep() ?? 0;
    var center = bounds.Width / 2f;
    m_size = (Size)bounds.Size;

    // L has no value equality, so this is a reference check against the shared sentinel set by
    // ResetLayout.
    if(L.Empty == m_boardLayout)
    {
      m_boardLayout = Layout(graphics, bounds, padding, border);
    }

    // Keeps the tween's wide end in step with the current layout, so a resize mid-animation lands
    // on the new half-width.
    m_tween?.SetTarget(m_boardLayout.BoardBox.Width / 2f);

    var openSpace = GetOpenSpace(padding);
    // The board is drawn only when it fits in the space between the trays.
    if(openSpace > m_boardLayout.BoardBox.Width)
    {
      // Elapsed is the current half-width, so the revealed rectangle spans center ± elapsed and
      // grows outward symmetrically.
      if(elapsed > 0)
      {
        var right = Convert.ToInt16(center - elapsed);
        var rectangle = new Rectangle(right, border.Top, Convert.ToInt16(elapsed * 2), Convert.ToInt16(bounds.Height - border.Vertical));
        graphics.FillRectangle(m_sbBackground, rectangle);
        // Clipping lets the full-size contents be drawn while only the revealed part shows.
        graphics.SetClip(rectangle);
        DrawL(graphics);
        DrawR(graphics);
        graphics.ResetClip();
        var xl = rectangle.Left - 1;
        var yb = rectangle.Bottom - 1;
        graphics.DrawLine(m_borderColor, xl, rectangle.Top, xl, yb);
        graphics.DrawLine(m_borderColor, rectangle.Right, rectangle.Top, rectangle.Right, yb);
      }
      else
      {
        // At zero width the animation is dropped and only the centre dot is shown.
        m_tween = null;
        var x = center - STATBOARD_WIDTH_MARKER;
        var y = (m_size.Height - STATBOARD_WIDTH_MARKER) / 2f;
        var rect = new RectangleF(x, y, STATBOARD_WIDTH_MARKER, STATBOARD_WIDTH_MARKER);
        graphics.FillEllipse(m_borderColor, rect);
      }
    }

    DrawBorders(graphics, bounds, border);
  }

  protected override void OnThemeChanged()
  {
    base.OnThemeChanged();
    m_font = Theme.FontSmall;
    m_sbText = Theme.StatusPanelTextColor;
    m_sbBackground = Theme.StatusPanelColor;
    m_iconSize = Theme.GetIconSize(IconSize.Compact);
    // Language icons are half as wide as compact icons; for example, 16x16 gives 8x16.
    m_statIconSize = new Size(Convert.ToInt16(m_iconSize.Width / 2f), m_iconSize.Height);
    ResetLayout();
  }

  protected override void OnMouseMove(MouseEventArgs e)
  {
    base.OnMouseMove(e);

    // A tween is created only when none exists, so further moves inside the zone do not restart
    // it.
    if(IsMarkerHitBox(e.Location) && null == m_tween)
    {
      m_tween = new T(0f, m_boardLayout.BoardBox.Width / 2f);
    }
  }

  protected override void OnMouseLeave(MouseEventArgs e)
  {
    base.OnMouseLeave(e);

    if(null == m_tween)
    {
      return;
    }

    // The close animation always starts from the full half-width, even if the open animation had
    // not finished.
    m_tween = new T(m_boardLayout.BoardBox.Width / 2f, 0f);
  }

  protected override async void OnMouseUp(MouseEventArgs e)
  {
    base.OnMouseUp(e);

    if(IsMarkerHitBox(e.Location))
    {
      try
      {
        // Any exception from the command, including awaiting the null result when no command is
        // set, is swallowed by the empty catch.
        await m_command?.Execute()!;
      }
      catch
      { }
    }
  }

  protected int GetOpenSpace(Padding padding)
  {
    // Each side's extent is measured from its outer edge to the inner end of its tray plus
    // spacing.
    var left = padding.Left + m_left.Width + m_left.Spacing;
    var right = m_right.Spacing + m_right.Width + padding.Right;

    // The wider side is doubled, so a board centred on the middle stays clear of both trays.
    return m_size.Width - Math.Max(left, right) * 2;
  }

  protected L Layout(Graphics graphics, RectangleF bounds, Padding padding, Padding border)
  {
    var openspace = GetOpenSpace(padding);
    var statwidth = Convert.ToInt16(m_statIconSize.Width);
    var hiSize = (Size)graphics.MeasureString(m_font, m_hostInfo);
    // Room is reserved for at least every mapped spec, or every registered language if there are
    // more.
    var statics = Math.Max(m_specs.Values.Count, RhinoCode.Languages.Count);
    var dynamics = Math.Max(1, RhinoCode.Platforms.Count);
    // For example, 10 slots of width 8 with spacing 2 give 10*8 + 11*2 = 102.
    var staticwidth =
      statics *
      statwidth +
      (statics + 1) * ICON_SPACING;

    var hostiwidth = dynamics * m_iconSize.Width + (dynamics + 1) * ICON_SPACING + hiSize.Width;
    // Both halves are sized to the larger of the two, plus room for the middle and its margins.
    var totalwidth = (Math.Max(hostiwidth, staticwidth) * 2) + m_iconSize.Width + ((m_iconSize.Width + ICON_SPACING) * 2);
    if(totalwidth > openspace)
    {
      // If the board is too wide, the host text is dropped: its width comes off, one spacing goes
      // back, and one icon width is added. The halves are then summed rather than doubled.
      hostiwidth -= hiSize.Width - ICON_SPACING;
      hostiwidth += m_iconSize.Width;
      totalwidth = hostiwidth + staticwidth + m_iconSize.Width + ((m_iconSize.Width + ICON_SPACING) * 2);
      // An empty text size tells DrawL to skip the host text.
      hiSize = Size.Empty;
    }

    var left = Convert.ToInt16((bounds.Width - totalwidth) / 2f);
    var boardBox = new Rectangle(left, border.Top, totalwidth, Convert.ToInt16(bounds.Height - border.Vertical));
    // Icons are centred vertically, and the same margin is used horizontally.
    var ypad = Convert.ToInt16(Math.Floor((double)(boardBox.Height - m_statIconSize.Height) / 2f));
    var xpad = ypad;

    return new L(boardBox, hiSize, xpad, ypad);
  }

  protected bool IsMarkerHitBox(PointF point)
  {
    var center = m_size.Width / 2f;
    var left = center - STATBOARD_TRIGGER_RANGE;
    var right = center + STATBOARD_TRIGGER_RANGE;
    var px = point.X;

    // Only the x coordinate is tested, so any height along the bar counts as a hit.
    return (px > left) && (px < right);
  }

  protected void DrawL(Graphics graphics)
  {
    var x = m_boardLayout.BoardBox.Left + m_boardLayout.XPadding;
    var y = m_boardLayout.BoardBox.Top + m_boardLayout.YPadding;

    // Each platform gets the same icon, and x advances even if the icon cannot be found, so the
    // slots keep their positions.
    foreach(var _ in RhinoCode.Platforms)
    {
      if(Theme.TryGetIcon("editor.status.platform", out var icon, IconStyle.Default, IconSize.Compact))
      {
        graphics.DrawImage(icon, x, y);
      }

      x += m_iconSize.Width + ICON_SPACING;
    }

    if(Size.Empty == m_boardLayout.HostInfoSize)
    {
      return;
    }

    x += ICON_SPACING;
    // The text is centred vertically on its own measured height.
    y = Convert.ToInt16((m_boardLayout.BoardBox.Height - m_boardLayout.HostInfoSize.Height) / 2f) + m_boardLayout.BoardBox.Top;
    graphics.DrawText(m_font, m_sbText, x, y, m_hostInfo);
  }

  protected void DrawR(Graphics graphics)
  {
    // Language icons are laid out from the right edge of the board toward the centre.
    var x = m_boardLayout.BoardBox.Right - m_boardLayout.XPadding - m_statIconSize.Width;
    var y = m_boardLayout.BoardBox.Top + m_boardLayout.YPadding;

    foreach(var spec in m_specs.Keys)
    {
      var iconset = m_specs[spec];
      // A spec is highlighted when at least one registered language matches it; otherwise its
      // default icon is used.
      if(RhinoCode.Languages.WherePasses(spec).Any() && iconset.TryGetIcon(Theme, IconStyle.Highlighted, m_statIconSize, out var icon))
      {
        graphics.DrawImage(icon, x, y);
      }
      else if(iconset.TryGetIcon(Theme, IconStyle.Default, m_statIconSize, out icon))
      {
        graphics.DrawImage(icon, x, y);
      }

      x -= m_statIconSize.Width + ICON_SPACING;
    }
  }

  /// <summary>
  /// Snapshot of a computed board layout; Empty is a shared sentinel that means no layout has been
  /// computed yet.
  /// </summary>
  protected sealed class L
  {
    public static L Empty { get; } = new (Rectangle.Empty, Size.Empty, 0, 0);

    public Rectangle BoardBox;
    public Size HostInfoSize;
    public short XPadding;
    public short YPadding;

    public L(Rectangle box, Size hiSize, short xpad, short ypad)
    {
      BoardBox = box;
      HostInfoSize = hiSize;
      XPadding = xpad;
      YPadding = ypad;
    }
  }

  /// <summary>
  /// Linear interpolation from min to max over the duration; a closing tween stores a min larger
  /// than its max.
  /// </summary>
  protected sealed class TL : TweenFunction<float>
  {
    private float _slope;

    public TL(ulong duration, float min, float max) : base(duration, min, max)
    {
      _slope = (m_max - m_min) / m_duration;
    }

    public override float Compute(ulong delta)
    {
      // Delta is clamped, so the value holds at the end point once the duration has passed.
      delta = delta > m_duration ? m_duration : delta;
      return _slope * delta + m_min;
    }

    /// <summary>
    /// Moves whichever end is the larger one: max when opening, min when closing. The slope is then
    /// recomputed, and an equal min and max leave both ends unchanged.
    /// </summary>
    public void SetTarget(float value)
    {
      if(m_max > m_min)
      {
        m_max = value;
      }
      else if(m_max < m_min)
      {
        m_min = value;
      }

      _slope = (m_max - m_min) / m_duration;
    }
  }

  /// <summary>
  /// One-shot 100 ms linear tween over the board's half-width.
  /// </summary>
  protected sealed class T : Tween1F_Once<float, TL>
  {
    private const ushort ANIM_MSECS = 100;

    public T(float from, float to) : base(new TL(ANIM_MSECS, from, to))
    { }

    public void SetTarget(float target)
    {
      m_func.SetTarget(target);
    }
  }
}
