using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;

namespace Grasshopper2.Components.Descriptive
{
  /// <summary>
  /// Modal dialog that asks the user a clarification question. The
  /// question is rendered above a vertical list of rounded-rectangle pill
  /// buttons, one per option. The user toggles pills on or off and the
  /// chosen option texts are returned to the caller verbatim.
  /// </summary>
  internal sealed class AiClarificationDialog : Dialog<string>
  {
    public AiClarificationDialog(string? question, string[] options, bool allowMultiple)
    {
      _pills = new List<OptionPill>();
      _allowMultiple = allowMultiple;

      Title             = "Clarification";
      MinimumSize       = new Size(300, 280);
      Size              = new Size(600, 400);
      Resizable         = true;
      Padding           = new Padding(16);

      Label header = new Label
      {
        Text  = question ?? string.Empty,
        Wrap  = WrapMode.Word,
        Font  = new global::Eto.Drawing.Font(SystemFont.Bold, 12)
      };

      // Each pill adjusts its own height to fit its wrapped text, so long
      // option strings wrap inside the pill rather than being clipped
      // horizontally.
      StackLayout pillsPanel = new StackLayout
      {
        Orientation   = Orientation.Vertical,
        Spacing       = 6,
        HorizontalContentAlignment = HorizontalAlignment.Stretch
      };
      // A null options array gives a dialog with no pills, where OK can never be enabled and only
      // Cancel closes it.
      foreach (string option in options ?? Array.Empty<string>())
      {
        OptionPill pill = new OptionPill(option);
        pill.Activated += OnPillClicked;
        pillsPanel.Items.Add(new StackLayoutItem(pill, expand: false));
        _pills.Add(pill);
      }

      // OK starts disabled and is re-enabled only once some pill is selected, so OK never returns
      // an empty selection while pills exist.
      _ok = new Button { Text = "OK", Enabled = false };
      // Cancel and closing without OK both yield null, so callers can tell an abandoned dialog
      // from one that returns an empty string.
      _ok.Click += (s, e) => Close(ReadSelection());

      Button cancel = new Button { Text = "Cancel" };
      cancel.Click   += (s, e) => Close(null);

      DefaultButton = _ok;
      AbortButton   = cancel;

      TableLayout buttonRow = new TableLayout
      {
        Spacing = new Size(8, 0),
        Rows =
        {
          new TableRow(null, cancel, _ok)
        }
      };

      TableLayout content = new TableLayout
      {
        Spacing = new Size(8, 10),
        Rows =
        {
          new TableRow(header),
          new TableRow(new TableCell(pillsPanel, scaleWidth: true)) { ScaleHeight = true },
          new TableRow(buttonRow)
        }
      };
      Content = content;
    }

    /// <summary>
    /// Called for every primary mouse press on a pill. In single-pick mode a second click on the
    /// selected pill leaves it selected, so the choice can be changed but never cleared.
    /// </summary>
    private void OnPillClicked(OptionPill clicked)
    {
      // Single-pick: deselect every other pill when the user picks a new
      // one. Multi-pick: toggle independently.
      if (!_allowMultiple)
      {
        foreach (OptionPill pill in _pills)
          pill.SetSelected(ReferenceEquals(pill, clicked));
      }
      else
      {
        clicked.SetSelected(!clicked.IsSelected);
      }

      // Recomputed after every click because a multi-pick toggle can remove the last selection.
      _ok.Enabled = _pills.Any(p => p.IsSelected);
    }

    /// <summary>
    /// Pill order follows the options array, so multi-pick results keep that order. For example,
    /// picking the first and third of three options gives "first; third". An option text that
    /// itself contains "; " cannot be told apart from two options after joining.
    /// </summary>
    private string ReadSelection()
    {
      if (_allowMultiple)
      {
        List<string> chosen = new List<string>();
        foreach (OptionPill pill in _pills)
        {
          if (pill.IsSelected)
            chosen.Add(pill.Text);
        }
        return string.Join("; ", chosen);
      }

      foreach (OptionPill pill in _pills)
      {
        if (pill.IsSelected)
          return pill.Text;
      }

      // Reached only if nothing is selected, which the disabled OK button normally prevents.
      return string.Empty;
    }

    /// <summary>
    /// Rounded-rectangle pill button rendered as a Drawable so we can
    /// own the visual state (selected/unselected).
    /// <para>
    /// The pill's height self-adjusts to fit its wrapped text: it measures
    /// the text at the current effective width and updates its Height
    /// accordingly, so longer labels just make the pill taller instead of
    /// being clipped at the dialog width.
    /// </para>
    /// </summary>
    private sealed class OptionPill : Drawable
    {
      private const int HorizontalPad = 14;
      private const int VerticalPad   = 7;
      private const int CornerRadius  = 8;
      private const int MinHeight     = 32;

      public OptionPill(string text)
      {
        Text        = text ?? string.Empty;
        Height      = MinHeight;
        Cursor      = global::Eto.Forms.Cursors.Pointer;
        Paint      += OnPaint;
        SizeChanged += OnPillSizeChanged;

        MouseDown += (s, e) =>
        {
          if (e.Buttons == MouseButtons.Primary)
            Activated?.Invoke(this);
        };
      }

      /// <summary>
      /// Both measuring here and painting use the same wrap width and font, so the height fits what
      /// is drawn. Measuring with the unselected colour is fine because colour does not affect
      /// layout.
      /// </summary>
      private void OnPillSizeChanged(object? sender, EventArgs e)
      {
        // Before the first layout pass the width can be zero or negative, and measuring then would
        // give a meaningless height.
        if (Width <= 0)
          return;

        // With a 300-pixel pill the text wraps at 300 - 28 = 272 pixels; the floor of 1 stops a
        // very narrow pill from passing zero or a negative width.
        int wrapWidth = Math.Max(1, Width - HorizontalPad * 2);
        SizeF size = BuildFormatted(wrapWidth, UnselectedFg).Measure();
        // For example, text measuring 37.2 pixels high becomes 38 + 14 = 52 pixels, while a single
        // short line is lifted to the 32-pixel minimum.
        int target = (int)Math.Ceiling(size.Height) + VerticalPad * 2;
        if (target < MinHeight)
          target = MinHeight;

        // Don't trigger an infinite layout loop if the height is already
        // where it wants to be.
        if (Height != target)
          Height = target;
      }

      private FormattedText BuildFormatted(float maxWidth, Color foreground)
      {
        return new FormattedText
        {
          Text           = Text,
          Font           = PillFont,
          ForegroundBrush = new SolidBrush(foreground),
          MaximumWidth   = maxWidth,
          Wrap           = FormattedTextWrapMode.Word,
          Alignment      = FormattedTextAlignment.Left
        };
      }

      public string Text { get; }
      public bool IsSelected { get; private set; }

      /// <summary>
      /// Hosting dialog subscribes here so it can sync its OK button
      /// enabled state, and (in single-pick mode) clear siblings.
      /// </summary>
      public event Action<OptionPill>? Activated;

      public void SetSelected(bool selected)
      {
        // Skipping an unchanged state avoids redundant repaints when single-pick mode resets every
        // sibling.
        if (IsSelected == selected)
          return;

        IsSelected = selected;
        Invalidate();
      }

      private void OnPaint(object? sender, PaintEventArgs e)
      {
        Graphics g      = e.Graphics;
        Color    fill   = IsSelected ? SelectedBg     : UnselectedBg;
        Color    text   = IsSelected ? SelectedFg     : UnselectedFg;
        Color    border = IsSelected ? SelectedBorder : UnselectedBorder;

        // Width and height are reduced by 1 so the one-pixel border stays inside the control
        // bounds.
        using (GraphicsPath path = new RectangleF(0, 0, Width - 1, Height - 1).ToRoundedRectangle(CornerRadius))
        {
          g.FillPath(fill, path);
          g.DrawPath(border, path);
        }

        int wrapWidth = Math.Max(1, Width - HorizontalPad * 2);
        FormattedText formatted = BuildFormatted(wrapWidth, text);
        SizeF          measured = formatted.Measure();
        // Vertically centres the text block. Because the height is sized to the text plus padding,
        // this normally places the text VerticalPad pixels from the top.
        float          textY    = (Height - measured.Height) / 2f;
        g.DrawText(formatted, new PointF(HorizontalPad, textY));
      }

      private static readonly Color UnselectedBg     = new Color(0.95f, 0.95f, 0.95f);
      private static readonly Color UnselectedFg     = new Color(0.20f, 0.20f, 0.20f); // dark gray
      private static readonly Color UnselectedBorder = new Color(0.82f, 0.82f, 0.82f);

      private static readonly Color SelectedBg       = new Color(0.29f, 0.43f, 0.69f); // medium blue
      private static readonly Color SelectedFg       = Colors.White;
      private static readonly Color SelectedBorder   = new Color(0.22f, 0.34f, 0.57f); // slightly darker than fill

      private static readonly global::Eto.Drawing.Font PillFont = OsFonts.Default();
    }

    private readonly List<OptionPill> _pills;
    private readonly bool             _allowMultiple;
    private readonly Button           _ok;
  }
}
