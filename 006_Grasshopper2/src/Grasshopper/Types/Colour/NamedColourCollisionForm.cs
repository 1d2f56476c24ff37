/*
 * Presents a modal choice for a set of colliding colours. Each entry gets one column showing its
 * name, swatch, source and file, with an editable footnote and an include box, and a further
 * column holds Merge and Cancel. The dialog result is true for Merge and false for Cancel.
 * Afterwards callers read the checked entries through SelectedCount, SelectedColours or
 * SelectedCollision. Each of these walks the layout's items and keeps only checked collision
 * controls, so the action column is skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using Rhino;
using Rhino.UI;

namespace Grasshopper.Types.Colour
{
  internal class NamedColourCollisionForm: Dialog<bool>
  {
    private readonly NamedColourCollision _collision;
    public NamedColourCollisionForm(NamedColourCollision collision)
    {
      if (collision == null)
        throw new ArgumentNullException(nameof(collision));
      _collision = collision;

      Resizable = true;
      Padding = new Padding(10);
      Load += OnLoad;

      var stack = new StackLayout
      {
        VerticalContentAlignment = VerticalAlignment.Stretch,
        HorizontalContentAlignment = HorizontalAlignment.Stretch,
        Orientation = Orientation.Horizontal,
        Spacing = 10
      };
      // Controls are added in the collision's order, so the selected results keep that order.
      for (int i = 0; i < collision.Count; i++)
      {
        var collisionControl = new NamedColourCollisionControl(collision.Colour(i), collision.Palette(i));
        stack.Items.Add(new StackLayoutItem(collisionControl, true));
      }

      var actionsStack = new StackLayout
      {
        Width = 100, Spacing = 10,
        Orientation = Orientation.Vertical,
        VerticalContentAlignment = VerticalAlignment.Top,
        HorizontalContentAlignment = HorizontalAlignment.Stretch
      };
      var merge = new Button(MergeClick) { Text = "Merge", ToolTip = "Combine all selected colours and put them in the merged palette." };
      var cancel = new Button(CancelClick) { Text = "Cancel", ToolTip = "Omit all colliding colours from the merged palette." };
      actionsStack.Items.Add(new StackLayoutItem(merge));
      actionsStack.Items.Add(new StackLayoutItem(cancel));

      stack.Items.Add(new StackLayoutItem(actionsStack));

      Content = stack;
    }

    private void MergeClick(object sender, EventArgs e)
    {
      Close(true);
    }
    private void CancelClick(object sender, EventArgs e)
    {
      Close(false);
    }
    
    private void OnLoad(object sender, EventArgs e)
    {
      // Width grows by 350 per column, so three colliding entries open the dialog at 1050 by 600.
      Size = new Size(_collision.Count * 350, 600);
    }

    public int SelectedCount
    {
      get
      {
        if (!(Content is StackLayout stack))
          return 0;

        int count = 0;
        foreach (StackLayoutItem item in stack.Items)
          if (item.Control is NamedColourCollisionControl control && control.IncludeInMerge)
            count++;

        return count;
      }
    }

    public IEnumerable<NamedColour> SelectedColours
    {
      get
      {
        if (!(Content is StackLayout stack))
          yield break;

        foreach (StackLayoutItem item in stack.Items)
          if (item.Control is NamedColourCollisionControl control && control.IncludeInMerge)
            yield return control.ModifiedColour;
      }
    }

    /// <summary>
    /// Each access builds a new collision from the checked controls, pairing every edited colour
    /// with its original palette.
    /// </summary>
    public NamedColourCollision SelectedCollision
    {
      get
      {
        var result = new NamedColourCollision();
        if (Content is StackLayout stack)
          foreach (StackLayoutItem item in stack.Items)
            if (item.Control is NamedColourCollisionControl control && control.IncludeInMerge)
              result.AddColour(control.ModifiedColour, control.Palette);
        return result;
      }
    }
  }
  internal class NamedColourCollisionControl: StackLayout
  {
    private readonly TextBox _name, _source;
    private readonly Label _rgb, _file;
    private readonly TextArea _footnote;
    private readonly CheckBox _include;
    public NamedColourCollisionControl(NamedColour colour, NamedPalette palette)
    {
      Orientation = Orientation.Vertical;
      VerticalContentAlignment = VerticalAlignment.Stretch;
      HorizontalContentAlignment = HorizontalAlignment.Stretch;

      OriginalColour = colour ?? throw new ArgumentNullException(nameof(colour));
      Palette = palette;

      // Name and source are shown disabled, so the footnote is the only field a user can edit.
      _name = new TextBox { Text = colour.Name, Enabled = false, TextAlignment = TextAlignment.Center };
      var backColour = (Color)colour.Colour;
      // The swatch shows the RGB bytes on the colour itself, with the text colour taken from the
      // Contrast extension.
      _rgb = new Label
      {
        Text = string.Format("{0},{1},{2}", backColour.Rb, backColour.Gb, backColour.Bb),
        BackgroundColor = backColour,
        TextColor = backColour.Contrast(1f),
        TextAlignment = TextAlignment.Center
      };
      _source = new TextBox { Text = colour.Source, Enabled = false, TextAlignment = TextAlignment.Center };
      _file = new Label { TextAlignment = TextAlignment.Center  };
      // Shows only the file name without folder or extension, so a path ending in "reds.txt" shows
      // "reds".
      if (palette != null && !string.IsNullOrWhiteSpace(palette.File))
        _file.Text = System.IO.Path.GetFileNameWithoutExtension(palette.File);
      else
        _file.Text = "unknown file";
      _footnote = new TextArea { Text = colour.Footnote, Wrap = true };
      _include = new CheckBox { Text = "Include in merge", Checked = true };
      LayoutControls();
    }

    /// <summary>
    /// An indeterminate checkbox counts as unchecked.
    /// </summary>
    public bool IncludeInMerge => _include.Checked.GetValueOrDefault(false);
    public NamedColour OriginalColour { get; }
    /// <summary>
    /// Rebuilt on every access from the original's data with the current footnote text. Because it
    /// is constructed anew, it carries a fresh timestamp, and a blank footnote collapses to an
    /// empty string.
    /// </summary>
    public NamedColour ModifiedColour =>
      new NamedColour(OriginalColour.Name, OriginalColour.Colour, OriginalColour.Alternates, OriginalColour.Adjectives,
        OriginalColour.Importance, OriginalColour.Source, _footnote.Text);
    public NamedPalette Palette { get; }

    private void LayoutControls()
    {
      Items.Add(_name);
      Items.Add(_rgb);
      Items.Add(_source);
      Items.Add(_file);
      Items.Add(new StackLayoutItem(_footnote, true));
      Items.Add(_include);
    }
  }
}
