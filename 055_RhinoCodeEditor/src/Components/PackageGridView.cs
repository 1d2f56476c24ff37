/*
 * Lists packages in a single-column grid with no header, whose rows are custom painted. It exposes
 * bindable properties for the "installed" and "upgrade available" label texts and an environment
 * choice. Selection follows focus: gaining focus selects the first row when none is selected, and
 * losing focus clears the selection. DrawTag draws a text label on a rounded, filled background,
 * centred vertically within a given height.
 */
using System;
using System.Runtime.CompilerServices;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components;

public partial class PackageGridView : BaseGridView
{
  #region Properties

  protected          string         m_installed   = string.Empty;
  protected          string         m_upgrade     = string.Empty;
  protected          EnvironsChoice m_choice      = null!;

  public BindableBinding<PackageGridView, string>
    InstalledTextBinding
      => new (this, Binding.Property<string>(nameof(InstalledText)));
  public string InstalledText
  {
    get => m_installed;
    set
    {
      // Null is stored as an empty string, and PropertyChanged is raised only when the text
      // actually differs, so repeated identical assignments stay silent.
      var current = value ?? string.Empty;

      if (m_installed != current)
      {
        m_installed  = current;
        OnPropertyChanged();
      }
    }
  }

  public BindableBinding<PackageGridView, string>
    UpgradeAvailableTextBinding
      => new(this, Binding.Property<string>(nameof(UpgradeAvailableText)));
  public string UpgradeAvailableText
  {
    get => m_upgrade;
    set
    {
      var current = value ?? string.Empty;

      if (m_upgrade != current)
      {
        m_upgrade  = current;
        OnPropertyChanged();
      }
    }
  }

  public BindableBinding<PackageGridView, EnvironsChoice>
    EnvironsChoiceBinding
      => new(this, Binding.Property<EnvironsChoice>(nameof(EnvironsChoice)));
  public EnvironsChoice EnvironsChoice
  {
    get => m_choice;
    set
    {
      // The choice is compared by reference, so assigning a different instance that is otherwise
      // equal still raises PropertyChanged.
      if (ReferenceEquals(m_choice, value))
        return;

      m_choice = value;
      OnPropertyChanged();
    }
  }

  public PackageGridView()
  {
    ShowHeader          = false;
    GridLines           = GridLines.None;
    // Each row is two item heights less one spacing. For example, an item height of 20 and a
    // spacing of 4 would give a row height of 36.
    RowHeight           = Ruler.ItemHeight * 2 - Ruler.Spacing;
    AllowEmptySelection = true;
    AllowMultipleSelection = false;
    AllowColumnReordering = false;

    var cell = new DrawableCell();
    // PaintItem draws every row through this one drawable cell, and the single column expands to
    // fill the grid's width.
    cell.Paint += PaintItem;

    Columns.Add(new GridColumn()
    {
      DataCell          = cell,
      Resizable         = false,
      Editable          = false,
      Expand            = true,
    });
  }
  #endregion

  #region Methods

  protected override void OnGotFocus(System.EventArgs e)
  {
    base.OnGotFocus(e);

    // SelectedRow is negative when nothing is selected, which is the only case where focus selects
    // the first row.
    if (SelectedRow < 0)
      this.SelectRow(0);
  }

  protected override void OnLostFocus(EventArgs e)
  {
    base.OnLostFocus(e);
    this.UnselectAll();
  }
  #endregion

  #region Implementation

  /// <summary>
  /// Space around tag text: 4 on the left and right, 1 on top and 2 at the bottom. Horizontal is
  /// therefore 8 and Vertical is 3.
  /// </summary>
  protected static readonly Padding s_localPadding = new Padding(4, 1, 4, 2);


  protected static void DrawTag(Graphics g,
                                Font font,
                                Color fieldColor,
                                Color textColor,
                                int x, int y, int yFit,
                                string tagText)
  {
    using var fieldBrush = new SolidBrush(fieldColor);
    using var textBrush  = new SolidBrush(textColor);

    var textSize = (Size)g.MeasureString(font, tagText);
    var x_text   = x + Ruler.Spacing * 3;
    // The text is centred within yFit using float division. With yFit 40 and a text height of 14,
    // y_text is y + 13. With yFit 41 the midpoint is 13.5, which Convert.ToInt32 rounds to the
    // even 14.
    var y_text   = y + Convert.ToInt32((yFit - textSize.Height) / 2f);

    // The background grows the measured text by the padding. For example, text measuring 50 by 14
    // gets a 58 by 17 rectangle starting 4 left of and 1 above the text, and 3 is passed as the
    // corner argument.
    using var bgPath   = Extensions.CreateRoundedRectanglePath(
                         new  Rectangle(x_text - s_localPadding.Left,
                                        y_text - s_localPadding.Top,
                                        textSize.Width  + s_localPadding.Horizontal,
                                        textSize.Height + s_localPadding.Vertical),
                                   3);

    // The background is filled before the text is drawn, so the text stays on top.
    g.FillPath(fieldBrush, bgPath  );
    g.DrawText(font, textBrush, x_text, y_text, tagText);
  }

  #endregion
}
