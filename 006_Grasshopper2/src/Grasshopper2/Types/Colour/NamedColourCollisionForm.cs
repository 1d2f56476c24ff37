/*
 * Modal dialog that lays out one column control per colour in a collision, side by side, with
 * Merge and Cancel buttons that close it with true or false. After it closes, the caller reads the
 * ticked columns through SelectedCount, SelectedColours or SelectedCollision. All three rescan the
 * column controls in Content, so they reflect the checkboxes at the moment of the call.
 */
using System;

using Eto.Forms;
using Eto.Drawing;

namespace Grasshopper2.Types.Colour
{
  internal class NamedColourCollisionForm : Dialog<bool>
  {
    private readonly NamedColourCollision _collision;
    public NamedColourCollisionForm(NamedColourCollision collision)
    {
      // The collision is kept only so OnLoad can size the dialog from its Count; the selection
      // properties read the columns, not this list.
      _collision = collision  ?? throw new ArgumentNullException(nameof(collision));
      
      Resizable = true;
      Padding = new Padding(10);

      Load += OnLoad;

      StackLayout mainLayout = new StackLayout
      {
        VerticalContentAlignment = VerticalAlignment.Stretch,
        HorizontalContentAlignment = HorizontalAlignment.Stretch,
        Orientation = Orientation.Horizontal,
        Spacing = 10
      };

      for (int i = 0; i < collision.Count; i++)
      {
        var control = new NamedColourCollisionControl(collision.Colour(i), collision.Palette(i));
        // Every column is added with expand set to true, so all columns share the width equally
        // however many colours collide.
        mainLayout.Items.Add(new StackLayoutItem(control, true)); // > To scale up beyond 2 colliding colours.
      }

      StackLayout buttonLayout = new StackLayout
      {
        Width = 100,
        Spacing = 10,
        Orientation = Orientation.Vertical,
        VerticalContentAlignment = VerticalAlignment.Top,
        HorizontalContentAlignment = HorizontalAlignment.Stretch
      };

      Button merge = new Button(MergeClick)
      {
        Text = "Merge",
        ToolTip = "Combine all selected colours and put them in the merged palette."
      };

      Button cancel = new Button(CancelClick)
      {
        Text = "Cancel",
        ToolTip = "Omit all colliding colours from the merged palette."
      };

      buttonLayout.Items.Add(new StackLayoutItem(merge));
      buttonLayout.Items.Add(new StackLayoutItem(cancel));
      
      // The button column sits in the same horizontal layout as the colour columns. The selection
      // properties skip it because it is not a NamedColourCollisionControl.
      mainLayout.Items.Add(new StackLayoutItem(buttonLayout));

      Content = mainLayout;
    }

    private void MergeClick(object sender, EventArgs e)
    {
      Close(true);
    }
    private void CancelClick(object sender, EventArgs e)
    {
      Close(false);
    }

    /// <summary>
    /// The width grows by 350 per colliding colour, so two colours give 700 by 600 and three give
    /// 1050 by 600.
    /// </summary>
    private void OnLoad(object sender, EventArgs e)
    {
      // Make the dialog wider as more collisions come up.
      Size = new Size(_collision.Count * 350, 600);
    }

    /// <summary>
    /// Returns the number of colours that are marked to be included in the merge operation.
    /// </summary>
    public int SelectedCount
    {
      get
      {
        // This returns 0 if Content has been replaced by something other than the main stack
        // layout.
        if (!(Content is StackLayout layout))
          return 0;

        int count = 0;
        foreach (var item in layout.Items)
        {
          if (!(item.Control is NamedColourCollisionControl column))
            continue;
          if (column.IncludeInMerge)
            count++;
        }

        return count;
      }
    }

    /// <summary>
    /// All colours that are marked to be included in the merge operation.
    /// </summary>
    public System.Collections.Generic.IEnumerable<NamedColour> SelectedColours
    {
      get
      {
        if (!(Content is StackLayout layout))
          yield break;

        foreach (var item in layout.Items)
        {
          if (!(item.Control is NamedColourCollisionControl column))
            continue;
          // Each yield builds a new NamedColour through ModifiedColour, so enumerating twice gives
          // distinct instances with fresh timestamps.
          if (column.IncludeInMerge)
            yield return column.ModifiedColour;
        }
      }
    }

    /// <summary>
    /// Returns a new collission instance consisting of exactly those colours
    /// that are marked to be included in the merge operation.
    /// </summary>
    public NamedColourCollision SelectedCollision
    {
      get
      {
        var collision = new NamedColourCollision();
        if (!(Content is StackLayout layout))
          return collision;

        foreach (var item in layout.Items)
        {
          if (!(item.Control is NamedColourCollisionControl column))
            continue;
          // Each colour is added together with its palette, which keeps the one-to-one pairing in
          // column order. If nothing is ticked, an empty collision is returned.
          if (column.IncludeInMerge)
            collision.AddColour(column.ModifiedColour, column.Palette);
        }

        return collision;
      }
    }
  }
}
