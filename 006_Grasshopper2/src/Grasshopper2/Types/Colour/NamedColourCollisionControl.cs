/*
 * Shows one colliding colour as a vertical column: read-only name and source boxes, an RGB swatch,
 * the name of the palette's file, an editable footnote and an include checkbox. The collision
 * dialog puts one column per colour side by side and, once it closes, reads IncludeInMerge,
 * ModifiedColour and Palette back from each column.
 */
using System;
using System.IO;

using Eto.Forms;
using Grasshopper2.Extensions;
using Eto.Drawing; // For Color.

namespace Grasshopper2.Types.Colour
{
  internal class NamedColourCollisionControl : StackLayout
  {
    public NamedColourCollisionControl(NamedColour colour, NamedPalette palette)
    {
      Orientation = Orientation.Vertical;
      VerticalContentAlignment = VerticalAlignment.Stretch;
      HorizontalContentAlignment = HorizontalAlignment.Stretch;

      // A null palette is allowed and is shown as an unknown file, but a null colour throws, since
      // every control below reads from it.
      OriginalColour = colour ?? throw new ArgumentNullException(nameof(colour));
      Palette = palette;
      _name = new TextBox
      {
        Text = colour.Name,
        TextAlignment = TextAlignment.Center,
        Enabled = false
      };

      var c = colour.Colour;
      // The label is filled with the colour itself, and its text colour comes from Contrast so the
      // triplet stays readable on the swatch.
      _rgb = new Label
      {
        Text = $"{c.Rb},{c.Gb},{c.Bb}",
        BackgroundColor = c,
        TextColor = c.Contrast(1.0f),
        TextAlignment = TextAlignment.Center
      };

      _source = new TextBox
      {
        Text = colour.Source,
        TextAlignment = TextAlignment.Center,
        Enabled = false
      };

      _file = new Label
      {
        TextAlignment = TextAlignment.Center
      };
      // Only the bare file name is shown, so "greys.txt" is displayed as "greys".
      if (palette is null || string.IsNullOrWhiteSpace(palette.File))
        _file.Text = "unknown file";
      else
        _file.Text = Path.GetFileNameWithoutExtension(palette.File);

      _footnote = new TextArea
      {
        Text = colour.Footnote,
        Wrap = true
      };

      _include = new CheckBox
      {
        Text = "Include in merge",
        Checked = true
      };

      LayoutControls();
    }

    private void LayoutControls()
    {
      Items.Add(_name);
      Items.Add(_rgb);
      Items.Add(_source);
      Items.Add(_file);
      // Only the footnote item expands, so any extra column height goes to the one editable field.
      Items.Add(new StackLayoutItem(_footnote, true));
      Items.Add(_include);
    }
    
    /// <summary>
    /// A null (indeterminate) check state counts as excluded.
    /// </summary>
    public bool IncludeInMerge => _include.Checked.GetValueOrDefault();

    public NamedColour OriginalColour { get; }
    public NamedColour ModifiedColour
    {
      get
      {
        // This is rebuilt on every read from the original plus the current footnote text. The
        // constructor sets a fresh UTC timestamp, so the original Timestamp is not carried over,
        // and a blank footnote becomes empty.
        return new NamedColour(
          OriginalColour.Name, OriginalColour.Colour, OriginalColour.Alternates, OriginalColour.Adjectives,
          OriginalColour.Importance, OriginalColour.Source, _footnote.Text);
      }
    }
    public NamedPalette Palette { get; }

    #region Active controls
    private readonly TextBox _name;
    private readonly Label _rgb;
    private readonly TextBox _source;
    private readonly Label _file;
    private readonly TextArea _footnote;
    private readonly CheckBox _include;
    #endregion
  }
}
