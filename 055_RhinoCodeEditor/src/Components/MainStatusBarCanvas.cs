/*
 * Draws a status-bar control centred between two side trays. At rest it shows a small dot, and
 * hovering near the centre animates a board opening outward from the middle; leaving the control
 * closes it again. The board's size is computed once by Layout from the number of registered
 * languages and platforms plus the measured host version text. That result is cached in
 * m_boardLayout until Fit or a theme change resets it. A linear tween (T over TL) supplies the
 * current half-width on each Draw, and releasing the mouse near the centre runs the assigned
 * Command.
 */
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.UI;
using Rhino.Runtime.Code.Platform;
using System;
using System.Linq;
using Ruler = RhinoCodeEditor.UI.Ruler;

namespace RhinoCodeEditor.Components
{
  public partial class MainStatusBarCanvas : ControlBoardCanvas
  {
    #region types

    /// <summary>
    /// Half-width in pixels of the hover and click zone around the centre; IsMarkerHitBox checks
    /// only the X coordinate against it.
    /// </summary>
    protected const ushort STATBOARD_TRIGGER_RANGE = 16;
    protected const ushort STATBOARD_WIDTH_MARKER = 3;
    protected const short ICON_SPACING = 2;

    /// <summary>
    /// Cached layout result; the shared Empty instance marks "not yet computed", and Draw compares
    /// against it by reference.
    /// </summary>
    protected sealed class L
    {
      public Rectangle BoardBox;
      public Size HostInfoSize;
      public short XPadding, YPadding;

      public L(Rectangle box, Size hiSize, short xpad, short ypad)
      {
        BoardBox = box;
        HostInfoSize = hiSize;
        XPadding = xpad;
        YPadding = ypad;
      }

      public static L Empty
      { get; } = new L(Rectangle.Empty, Size.Empty, 0, 0);
    }

    /// <summary>
    /// Straight-line tween from m_min to m_max: with duration 100, min 0 and max 60 the slope is
    /// 0.6, so delta 50 gives 30 and any delta past 100 is clamped to give 60.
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
        delta = delta > m_duration ? m_duration : delta;
        return _slope * delta + m_min;
      }

      /// <summary>
      /// An opening tween (max above min) moves its end value, a closing one (max below min) moves
      /// its start value, and an equal pair is left alone; the slope is then rebuilt so the
      /// remaining steps follow the new range.
      /// </summary>
      public void SetTarget(float value)
      {
        if (m_max > m_min)
          m_max = value;
        else if (m_max < m_min)
          m_min = value;

        _slope = (m_max - m_min) / m_duration; // re-calculate
      }
    }


    protected sealed class T : Tween1F_Once<float, TL>
    {
      private const ushort ANIM_MSECS = 100;

      public T(float from, float to) : base(new TL(ANIM_MSECS, from, to)) { }

      public void SetTarget(float target)
      {
        m_func.SetTarget(target);
      }
    }

    #endregion

    #region members

    protected Size m_size = Size.Empty;
    protected Host m_host = Host.None;
    protected string m_hostInfo = string.Empty;

    protected readonly ControlBoardTray m_left;
    protected readonly ControlBoardTray m_right;
    protected IEditorLanguages m_languages;
    protected L m_boardLayout = L.Empty;
    protected Color m_sbBackground = Colors.Transparent;
    protected Color m_sbText = Colors.Black;
    protected Font m_font = SystemFonts.Default();
    protected ICommand m_command;
    protected T m_tween;

    #endregion

    #region properties

    /// <summary>
    /// Asks for frames only while an open or close animation still has steps.
    /// </summary>
    public override bool HasFrames => m_tween?.HasSteps ?? false;

    public Host Host
    {
      get => m_host;
      set
      {
        var platform = value ?? Host.None;

        if (m_host != platform)
        {
          m_host = platform;
          // The cached text reads major.minor.patch with the architecture in parentheses, and
          // Layout measures it.
          var arch = Host.Architecture == TargetArchitecture.Arm64 ? "arm64" : "x64";
          m_hostInfo = $"{m_host.Version.Major}.{m_host.Version.Minor}.{m_host.Version.Patch} ({arch})";

          OnPropertyChanged();
        }
      }
    }

    public virtual ICommand Command
    {
      get => m_command;
      set
      {
        if (m_command == value)
          return;

        m_command = value;

        OnPropertyChanged();
      }
    }

    public IEditorLanguages Languages
    {
      get => m_languages;
      set
      {
        if (m_languages == value)
          return;

        m_languages = value;

        OnPropertyChanged();
      }
    }

    #endregion


    public MainStatusBarCanvas(ControlBoardTray left, ControlBoardTray right)
    {
      m_left = left;
      m_right = right;
    }

    public override void Fit(Size size)
    {
      base.Fit(size);

      m_size = size;

      // A new size changes the open space, so the layout is rebuilt on the next Draw.
      ResetLayout();
    }

    public void ResetLayout()
    {
      m_boardLayout = L.Empty;
    }

    public override void Draw(Graphics graphics, RectangleF bounds, Padding padding, Padding border)
    {
      // Current animated half-width, or 0 when no tween is running.
      var animate = m_tween?.NextStep() ?? 0;
      var middle = bounds.Width / 2f;

      m_size = (Size)bounds.Size;

      // Layout needs the Graphics to measure text, so it runs on the first draw after a reset.
      if (L.Empty == m_boardLayout)
        m_boardLayout = Layout(graphics, bounds, padding, border);

      // Keeps an opening animation aimed at the cached half-width, and a closing one starting from
      // it.
      m_tween?.SetTarget(m_boardLayout.BoardBox.Width / 2f);

      // Only borders are drawn when the trays leave less open space than the board needs.
      if (GetOpenSpace(padding) > m_boardLayout.BoardBox.Width)
      {
        if (animate > 0)
        {
          // The box grows out from the middle: with width 800 and an animated value of 30 it spans
          // 370 to 430.
          var l = Convert.ToInt16(middle - animate);
          var r = Convert.ToInt16(animate * 2f);

          var box = new Rectangle(
            l,
            border.Top,
            r,
            Convert.ToInt16(bounds.Height - border.Vertical)
            );

          graphics.FillRectangle(m_sbBackground, box);

          graphics.SetClip(box);

          DrawL(graphics);
          DrawR(graphics);

          graphics.ResetClip();

          var x = box.Left - 1;
          var y = box.Bottom - 1;

          graphics.DrawLine(m_borderColor, x, box.Top, x, y);
          graphics.DrawLine(m_borderColor, box.Right, box.Top, box.Right, y);
        }
        else
        {
          // Clearing the finished tween lets the next hover start a fresh opening.
          m_tween = null; // done

          var l = middle - STATBOARD_WIDTH_MARKER;
          var y = (m_size.Height - STATBOARD_WIDTH_MARKER) / 2f;

          var c = new RectangleF(l, y, STATBOARD_WIDTH_MARKER, STATBOARD_WIDTH_MARKER);
          graphics.FillEllipse(m_borderColor, c);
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

      // A new font and colours change text size and fill, so the cached layout is dropped.
      ResetLayout();
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);

      // A new opening starts only when no tween exists, so moving within the zone does not restart
      // it.
      if (IsMarkerHitBox(e.Location) && m_tween == null)
        m_tween = new T(0f, m_boardLayout.BoardBox.Width / 2f);
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
      base.OnMouseLeave(e);

      // Closes from the full half-width whenever a tween exists, even if the opening had not
      // finished.
      if (m_tween != null)
        m_tween = new T(m_boardLayout.BoardBox.Width / 2f, 0f);
    }

    protected override async void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);

      // The release must also fall within the centre zone; exceptions from the command are caught
      // and ignored inside this async void handler.
      if (IsMarkerHitBox(e.Location))
      {
        try
        {
          if (m_command != null)
            await m_command.Execute();
        }
        catch { }
      }
    }


    #region helpers

    /// <summary>
    /// Reserves the wider side twice so the centre stays symmetric: width 800 with sides 214 and
    /// 164 leaves 800 - 428 = 372.
    /// </summary>
    protected int GetOpenSpace(Padding padding)
    {
      var l = padding.Left + m_left.Width + m_left.Spacing;
      var r = m_right.Spacing + m_right.Width + padding.Right;
      return m_size.Width - Math.Max(l, r) * 2;
    }

    protected L Layout(Graphics graphics, RectangleF bounds, Padding padding, Padding border)
    {
      var space = GetOpenSpace(padding);

      var iconSize = Ruler.IconCompact;
      var iconSpacing = Ruler.IconSlim;

      var hiSize = (Size)graphics.MeasureString(m_font, m_hostInfo);
      // Counts are floored at 1, so an empty registry still reserves one slot.
      var languages = Math.Max(1, RhinoCode.Languages.QueryRegistered().Count());
      var platforms = Math.Max(1, RhinoCode.Platforms.Count);

      // default (everything present)

      var lB = (languages * 4) + ((languages + 1) * ICON_SPACING);
      // With 3 languages lB is 12 + 8 = 20; with 2 platforms and host text 60 wide, rC is 8 + 6 +
      // 60 = 74. For a 16-wide icon the width is then 74 * 2 + 16 + 36 = 200, doubling the wider
      // side to keep the board centred.
      var rC = (platforms * 4) + ((platforms + 1) * ICON_SPACING) + hiSize.Width;
      var width = (Math.Max(rC, lB) * 2) + iconSize.Width + ((iconSize.Width + ICON_SPACING) * 2);

      // When that does not fit, the host text is dropped: rC becomes 74 - 58 + 16 = 32 and the
      // sides are summed, giving 104. hiSize is emptied to record this.
      if (width > space)
      {
        rC -= hiSize.Width - ICON_SPACING;
        rC += iconSize.Width;

        // default (without host info)

        width = rC + lB + iconSize.Width + ((iconSize.Width + ICON_SPACING) * 2);

        hiSize = Size.Empty;
      }

      var x = Convert.ToInt16((bounds.Width - width) / 2f);
      var box = new Rectangle(
        x,
        border.Top,
        width,
        Convert.ToInt16(bounds.Height - border.Vertical)
        );

      // Offset that vertically centres an icon-spacing-tall item in the box; it is stored as both
      // the X and Y padding.
      var yCenter = Convert.ToInt16(Math.Floor((double)(box.Height - iconSpacing.Height) / 2));
      var yPadding = yCenter;

      return new L(box, hiSize, yPadding, yCenter);
    }

    protected bool IsMarkerHitBox(PointF point)
    {
      var x = m_size.Width / 2f;
      var min = x - STATBOARD_TRIGGER_RANGE;
      var max = x + STATBOARD_TRIGGER_RANGE;
      var pos = point.X;

      // Strict bounds: with width 800, only X values strictly between 384 and 416 count as a hit.
      return (pos > min) && (pos < max);
    }

    #endregion
  }
}
