using System;

using Eto.Drawing;
using Eto.Forms;

using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;

namespace Grasshopper2.UI
{
  internal sealed class ChoiceEventArgs : EventArgs
  {
    public ChoiceEventArgs(int choice)
    {
      Choice = choice;
    }

    public int Choice { get; }
  }

  /// <summary>
  /// One full-width click target inside <see cref="ChoiceRegions"/>: a glyph, a title and an
  /// optional tag. The row only describes the action, the dialog translates its
  /// <see cref="ChoiceEventArgs.Choice"/> into what should happen.
  /// </summary>
  internal sealed class ChoiceRegion
  {
    /// <summary>
    /// Describes one action.
    /// </summary>
    public ChoiceRegion(int choice, string glyph, string title, OpenColor.Family palette)
    {
      Choice = choice;
      Glyph = glyph;
      Title = title;
      Palette = palette;
      Detail = string.Empty;
      Enabled = true;
    }

    /// <summary>
    /// The result value this action stands for.
    /// </summary>
    public int Choice { get; }

    /// <summary>
    /// The leading mark.
    /// </summary>
    public string Glyph { get; }

    /// <summary>
    /// The action name.
    /// </summary>
    public string Title { get; }

    /// <summary>
    /// Free-form information drawn at the right end of the row.
    /// </summary>
    public string Tag { get; set; } = string.Empty;

    /// <summary>
    /// The palette the fill, outline and text take on while the action has <see cref="ChoiceRegions.Focused"/>
    /// and is enabled.
    /// </summary>
    public OpenColor.Family Palette { get; }

    /// <summary>
    /// What happens — say, what will be committed, so there is no surprise.
    /// </summary>
    public string Detail { get; set; }

    /// <summary>
    /// Whether the action works. The dialog decides. A region may be focused while disabled,
    /// it is then drawn in grey and does not respond to clicks.
    /// </summary>
    public bool Enabled { get; set; }
  }

  /// <summary>
  /// A vertical stack of clickable action rows, drawn by hand.
  /// One focusable tab stop: Tab reaches the group, not each region.
  /// </summary>
  internal sealed class ChoiceRegions : Drawable
  {
    private const int RegionHeight = 30;
    private const int GlyphWidth = 28; // The glyph column.
    private const int Inset = 10;      // Left and right margin.
    private const int Gap = 4;
    private const float Radius = 5f;
    /// <summary>
    /// One region plus the gap below it; the control height drops the last gap, so 3 rows give
    /// 3*34-4 = 98.
    /// </summary>
    private const int Pitch = RegionHeight + Gap;
    private readonly ChoiceRegion[] _actions;
    private int _focus;
    private bool _busy;

    // Open Color shades used for the focused region.
    private const int FillOnPale = 8;
    private const int EdgeOnPale = 9;
    private const int TextOnPale = 0;
    private const int TagOnPale = 3;
    private const int FillOnDark = 2;
    private const int EdgeOnDark = 0;
    private const int TextOnDark = 9;
    private const int TagOnDark = 7;

    public ChoiceRegions(ChoiceRegion[] actions)
    {
      // A null list becomes empty, giving height zero and a Focused of null.
      _actions = actions ?? Array.Empty<ChoiceRegion>();
      this.CanFocus = true;
      // The outer Max keeps the height from going negative when there are no actions.
      this.Height = Math.Max(0, _actions.Length * Pitch - Gap);
      this.MouseMove += this.OnMouseMove;
      this.MouseDown += this.OnMouseDown;
      this.KeyDown += this.OnKeyDown;
      this.GotFocus += (s, e) => this.Invalidate();
      this.LostFocus += (s, e) => this.Invalidate();
    }

    /// <summary>
    /// The actions, in order.
    /// </summary>
    public ChoiceRegion[] Actions => _actions;

    /// <summary>
    /// The choice that stands for backing out — what Escape chooses.
    /// </summary>
    public int? CancelChoice { get; set; }
    /// <summary>
    /// The keyboard cursor.
    /// </summary>
    public int FocusedIndex
    {
      get => _focus;
      set
      {
        // The index is clamped to the valid range; with no actions it becomes 0 even though
        // nothing exists there.
        int index = Math.Max(0, Math.Min(_actions.Length - 1, value));
        // The event only fires on an actual change, so clamped moves past either end raise
        // nothing.
        if (index == _focus)
          return;
        _focus = index;
        this.Invalidate();
        FocusedChanged?.Invoke(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// The focused action, or null while there are none.
    /// </summary>
    public ChoiceRegion Focused => _focus >= 0 && _focus < _actions.Length ? _actions[_focus] : null;

    /// <summary>
    /// Whether the dialog has work in flight: mouse and keyboard input is ignored while it is set
    /// and all actions are drawn as disabled.
    /// </summary>
    public bool Busy
    {
      get => _busy;
      set
      {
        if (_busy == value)
          return;
        _busy = value;
        this.Invalidate();
      }
    }

    /// <summary>
    /// Fired when the focused action changes.
    /// </summary>
    public event EventHandler FocusedChanged;

    /// <summary>
    /// Fired when an action is committed by a click or Space, or when Escape picks the cancel choice.
    /// </summary>
    public event EventHandler<ChoiceEventArgs> Activated;

    /// <summary>
    /// Puts the cursor on the region holding <paramref name="choice"/>; nothing happens when there
    /// is no such region.
    /// </summary>
    public void FocusOn(int choice)
    {
      for (int i = 0; i < _actions.Length; i++)
      {
        if (_actions[i].Choice != choice) continue;
        FocusedIndex = i;
        return;
      }
    }

    // The index of the region under the point, or -1 in a gap between regions.
    private int IndexAt(PointF point)
    {
      if (point.Y < 0) return -1;
      // E.g. Y = 40 gives row 1, offset 6, inside the region; Y = 32 gives row 0, offset 32,
      // inside the gap.
      int index = (int)(point.Y / Pitch);
      if (index < 0 || index >= _actions.Length) return -1;
      if (point.Y - index * Pitch >= RegionHeight) return -1; // The dead gap strip.
      return index;
    }

    private RectangleF RegionAt(int index)
    {
      return new RectangleF(0, index * Pitch, this.Width, RegionHeight);
    }

    private void OnMouseMove(object sender, MouseEventArgs e)
    {
      // Hovering moves the cursor, but gaps leave it where it was.
      if (_busy) return;
      int hit = this.IndexAt(e.Location);
      if (hit >= 0) this.FocusedIndex = hit;
    }

    private void OnMouseDown(object sender, MouseEventArgs e)
    {
      if (_busy) return;
      int hit = this.IndexAt(e.Location);
      if (hit < 0) return;
      // Focus is taken before activation so keyboard input continues from the clicked row.
      this.Focus();
      this.FocusedIndex = hit;
      // Disabled rows still take focus but raise no Activated event.
      this.Activate(_actions[hit]);
      e.Handled = true;
    }

    // Space activates; Right, Left and Tab move the cursor; Escape backs out.
    private void OnKeyDown(object sender, KeyEventArgs e)
    {
      if (_busy)
        return;

      switch (e.Key)
      {
        case Keys.Space:
          // Space is marked handled even when no action is focused, so it never falls through.
          if (this.Focused != null)
            this.Activate(this.Focused);
          e.Handled = true;
          break;

        case Keys.Right:
          this.FocusedIndex = _focus + 1;
          e.Handled = true;
          break;

        case Keys.Left:
          this.FocusedIndex = _focus - 1;
          e.Handled = true;
          break;

        case Keys.Tab:
          // Tab wraps at both ends, unlike Right and Left, which stop at the first and last rows.
          int direction = e.Shift ? -1 : 1;
          // Adding the length keeps the value positive for Shift+Tab from row 0, e.g. (0 - 1 + 3)
          // % 3 = 2.
          int wrapped = _actions.Length == 0 ? 0 : (_focus + direction + _actions.Length) % _actions.Length;
          this.FocusedIndex = wrapped;
          e.Handled = true;
          break;

        case Keys.Escape:
          if (this.CancelChoice.HasValue)
          {
            // Escape raises the cancel choice even when its region is disabled or absent.
            this.Choose(this.CancelChoice.Value);
            e.Handled = true;
          }
          break;
      }
    }

    // A click on an action that does not work is no click at all.
    private void Activate(ChoiceRegion action)
    {
      if (action == null || !action.Enabled)
        return;
      Activated?.Invoke(this, new ChoiceEventArgs(action.Choice));
    }

    // Raises the choice without checking whether its region is enabled.
    private void Choose(int choice)
    {
      // Used only for Escape, where the cancel choice has to go through in every case.
      Activated?.Invoke(this, new ChoiceEventArgs(choice));
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);
      var graphics = e.Graphics;
      var font = OsFonts.Default();
      var titleFont = OsFonts.Bold();
      bool pale = PaleBackground;

      for (int i = 0; i < _actions.Length; i++)
      {
        var action = _actions[i];
        bool focused = i == _focus;
        // While busy every row is drawn as disabled, whatever its own Enabled state.
        bool operable = action.Enabled && !_busy;

        var bounds = this.RegionAt(i);

        // Unfocused regions use the system text colours.
        var text = operable ? SystemColors.ControlText : SystemColors.DisabledText;
        var quiet = SystemColors.DisabledText;

        if (focused)
        {
          // The outline is inset half a pixel so the stroke stays inside the bounds.
          var family = operable ? action.Palette : OpenColor.Family.Gray;

          using (var path = RectangleF.Inflate(bounds, -0.5f, -0.5f).ToRoundedRectangle(Radius))
          {
            // Pale backgrounds take dark shades and dark backgrounds pale ones, so the focused row
            // stands out either way.
            graphics.FillPath(OpenColor.Create(family, pale ? FillOnPale : FillOnDark), path);
            graphics.DrawPath(OpenColor.Create(family, pale ? EdgeOnPale : EdgeOnDark), path);
          }

          // Labels take colours from the same palette as the fill.
          text = OpenColor.Create(family, pale ? TextOnPale : TextOnDark);
          quiet = OpenColor.Create(family, pale ? TagOnPale : TagOnDark);
        }
        else
        {
          // Unfocused regions get a faint tint of the text colour.
          using (var path = bounds.ToRoundedRectangle(Radius))
            graphics.FillPath(Tint(SystemColors.ControlText, 0.05f), path);
        }

        // Glyph and labels are centred vertically within the row by their line height.
        var glyphOrigin = new PointF(Inset, bounds.Y + (RegionHeight - font.LineHeight) / 2f);
        graphics.DrawText(font, text, glyphOrigin, action.Glyph);

        // The title starts after the glyph column.
        var titleOrigin = new PointF(Inset + GlyphWidth, bounds.Y + (RegionHeight - titleFont.LineHeight) / 2f);
        // Only the focused row uses the bold title font.
        graphics.DrawText(focused ? titleFont : font, text, titleOrigin, action.Title);

        if (string.IsNullOrEmpty(action.Tag)) continue;

        // The tag is right-aligned in the quieter colour.
        var tagSize = graphics.MeasureString(font, action.Tag);
        // The tag's right edge sits Inset pixels from the control edge; long titles may run
        // underneath it.
        var tagOrigin = new PointF(this.Width - Inset - tagSize.Width, bounds.Y + (RegionHeight - font.LineHeight) / 2f);
        graphics.DrawText(font, quiet, tagOrigin, action.Tag);
      }
    }

    private static bool PaleBackground
    {
      get
      {
        var fill = SystemColors.ControlBackground;
        const float BT709R = 0.299f;
        const float BT709G = 0.587f;
        const float BT709B = 0.114f;
        // Brightness is weighted by luma coefficients; channels are compared as fractions against
        // 0.5.
        float light = BT709R * fill.R + BT709G * fill.G + BT709B * fill.B;
        return light > 0.5f;
      }
    }

    private static Color Tint(Color colour, float alpha)
    {
      return new Color(colour.R, colour.G, colour.B, alpha);
    }
  }
}
