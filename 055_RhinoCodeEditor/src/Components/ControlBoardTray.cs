/*
 * Lays controls out as cells of one row in one TableLayout to form a tray; adding, inserting and
 * removing all work on that row, and Items reads the controls back. SetStyle recolours every
 * ControlBoardLabel and shows or hides the tray. The width helpers measure visible items so a
 * label's text can be cut to the room left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Runtime.Code.Text;
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.UI;
using Control = Eto.Forms.Control;

namespace RhinoCodeEditor.Components
{
  public class ControlBoardTray : BasePanel
  {
    public int Spacing
    {
      // Spacing is kept square, so reading it returns only the width.
      get => m_trayContainer.Spacing.Width;
      set => m_trayContainer.Spacing = new Size(value, value);
    }

    /// <summary>
    /// Separators are cells too, so they appear here and count toward the indexes used by
    /// InsertToTray and RemoveAt.
    /// </summary>
    public IEnumerable<Control> Items => m_tray.Cells.Select(i => i.Control);

    protected readonly TableLayout m_trayContainer = new TableLayout(){Padding = Padding.Empty, Spacing = Size.Empty};
    protected readonly TableRow m_tray = new TableRow();

    public ControlBoardTray()
    {
      m_trayContainer.Rows.Add(m_tray);
      this.Content = m_trayContainer;
    }

    public void SetStyle(ControlBoardTrayStyle style)
    {
      // Only TextOnMessage switches labels to the message colour; any style but Hidden shows the
      // tray.
      bool onMessage = ControlBoardTrayStyle.TextOnMessage == style;
      foreach (var label in Items.OfType<ControlBoardLabel>())
        label.ToggleOnMessage(onMessage);

      this.Visible = ControlBoardTrayStyle.Hidden != style;
    }

    /// <summary>
    /// With fit true the cell takes spare width; otherwise it keeps its natural size.
    /// </summary>
    public virtual void AddToTray(Control control, bool fit = false) => m_tray.Cells.Add(new TableCell(control, false){ScaleWidth = fit});

    public virtual Separator AddSeparatorToTray(bool compact = true)
    {
      var separator = new Separator(compact, Orientation.Vertical);
      m_tray.Cells.Add(separator);
      return separator;
    }

    public virtual void InsertToTray(int index, Control control, bool fit = false) => m_tray.Cells.Insert(index, new TableCell(control, false){ScaleWidth = fit});

    public virtual Separator InsertSeparatorToTray(int index, bool compact = true)
    {
      var separator = new Separator(compact, Orientation.Vertical);
      m_tray.Cells.Insert(index, separator);
      return separator;
    }

    public virtual void RemoveAt(int index) => m_tray.Cells.RemoveAt(index);

    /// <summary>
    /// First line of the text, shortened to the width left by the other visible items
    /// </summary>
    public string FitTextToLabel(int width, string text, Label label)
    {
      if (string.IsNullOrWhiteSpace(text))
        return string.Empty;

      text = text.FirstLine();
      // Example: width 400, Spacing 4, and other visible items 120 and 80 wide leave 196 for the
      // text. Hidden items and the label itself are not subtracted.
      int spacc = width - Spacing;
      foreach (var c in Items)
      {
        if (!c.Visible)
          continue;

        if (c != label)
          spacc -= c.Width;
      }
      return text.FitText(label.Font, spacc, 3, "...");
    }

    /// <summary>
    /// Get the items total width
    /// </summary>
    public int GetItemsWidth()
    {
      var width = 0;
      foreach (var c in Items)
      {
        if (!c.Visible)
          continue;

        // A trailing gap is counted: items 50 and 30 wide with Spacing 4 total 88.
        width += c.Width + Spacing;
      }
      return width;
    }

    /// <summary>
    /// Clears the tray
    /// </summary>
    public void ClearTray() => m_tray.Cells.Clear();
  }
}
