/*
 * An editor panel for one NamedColour. It shows the colour's name, adjectives, sRGB triple,
 * swatch, crystal preview, source and footnote in labelled rows. Assigning Colour copies the
 * colour's fields into the controls while the change handlers are detached, then reattaches them.
 * Every later edit to a text box or the swatch goes through SetApplyButtonState. That method
 * enables and highlights the apply button only while a colour is selected, the name is filled in,
 * and some control differs from the selected colour. Clicking the button raises ApplyColour, and
 * listeners can then call CreateColourFromState to build a new NamedColour from what the controls
 * hold.
 */
using System;
using System.Globalization;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI.ColourPicker;
using Grasshopper2.UI.Crystallography;
using Grasshopper2.UI.Flex;


namespace Grasshopper2.Testing
{
  public sealed class LinguisticColourEditor : TableLayout
  {
    private readonly TextBox _name;
    private readonly TextBox _rgb;
    private readonly TextBox _adjectives;
    private readonly TextBox _source;
    private readonly TextArea _footnote;
    private readonly ColourLabel _colour;
    private readonly CrystalControl _crystal;
    private readonly Button _apply;
    /// <summary>
    /// The colour being edited, or null when nothing is selected, in which case every editing
    /// control is disabled.
    /// </summary>
    private NamedColour _selected;

    #region events
    public event EventHandler ApplyColour;
    #endregion

    #region && constructors &&

    public LinguisticColourEditor()
    {
      this.Spacing = new Size(2, 1);

      _name        = new TextBox      { TextAlignment = TextAlignment.Center, PlaceholderText = "<unnamed>" };
      _rgb         = new TextBox      { TextAlignment = TextAlignment.Center, PlaceholderText = "R,G,B" };
      _colour      = new ColourLabel(Colors.Gray) { Height = 42 };
      _adjectives  = new TextBox      { TextAlignment = TextAlignment.Center, PlaceholderText = "<default>" };
      _source      = new TextBox      { TextAlignment = TextAlignment.Center, PlaceholderText = "<unset>" };
      _footnote    = new TextArea
        {
          TextAlignment = TextAlignment.Left,
          Height = 72,
          AcceptsReturn = true,
          AcceptsTab = false
        }; 
      _crystal     = new CrystalControl
        {
          Height = 250,
          Border = new ControlBorder(1, SystemColors.DisabledText),
        };

      _apply       = new Button
        {
          Text = "Apply Changes",
          Enabled = false,
          ToolTip = "Apply the changes to the colour database.",
        };


      #region layout

      _apply.Click += ApplyOnClick;

      this.Rows.Add(new TableRow(InfoLabel("Name"),       _name));
      this.Rows.Add(new TableRow(InfoLabel("Adjectives"), _adjectives));
      this.Rows.Add(new TableRow(InfoLabel("sRGB"),       _rgb));
      this.Rows.Add(new TableRow(InfoLabel("Colour"),     _colour));
      this.Rows.Add(new TableRow(InfoLabel("Preview"),    _crystal));
      this.Rows.Add(new TableRow(InfoLabel("Source"),     _source));
      this.Rows.Add(new TableRow(InfoLabel("Footnote"),   _footnote));
      this.Rows.Add(new TableRow(InfoLabel(string.Empty), _apply)); // The final button.

      // Row 6 is the footnote row, so the footnote area takes any extra vertical space.
      this.Rows[6].ScaleHeight = true;

      #endregion
      RegisterUiEvents();


      // A non-null placeholder is stored first so that the null assignment below passes the
      // reference check in the Colour setter and runs it fully: fields cleared, controls disabled
      // and button state set.
      _selected = new NamedColour("bogus", null, Colors.DeepPink, ColourImportance.Secondary, string.Empty, string.Empty);
      this.Colour = null;
    }

    #endregion

    #region layout

    private void RegisterUiEvents()
    {
      // Detaching first means a repeated call does not attach each handler a second time.
      UnregisterUiEvents();
      _rgb.TextChanged        += RgbOnTextChanged;
      _rgb.LostFocus          += RgbOnLostFocus;
      _name.TextChanged       += GenericChanged;
      _source.TextChanged     += GenericChanged;
      _footnote.TextChanged   += GenericChanged;
      _adjectives.TextChanged += GenericChanged;
      _colour.ColourChanged   += ColourChanged;
    }
    private void UnregisterUiEvents()
    {
      _rgb.TextChanged        -= RgbOnTextChanged;
      _rgb.LostFocus          -= RgbOnLostFocus;
      _name.TextChanged       -= GenericChanged;
      _source.TextChanged     -= GenericChanged;
      _footnote.TextChanged   -= GenericChanged;
      _adjectives.TextChanged -= GenericChanged;
      _colour.ColourChanged   -= ColourChanged;
    }
    private void RgbOnTextChanged(object sender, EventArgs eventArgs)
    {
      // Only text the user types is parsed. When ColourChanged writes this box while it lacks
      // focus, the method returns here, so the swatch is not updated back from its own value.
      if (!_rgb.HasFocus)
        return;

      // Incomplete or invalid input leaves the swatch as it was; the box is rewritten from the
      // swatch once focus leaves.
      if (TryParseRgb(_rgb.Text, out var col))
      {
        _colour.Values.Assign(col);
        SetApplyButtonState();
      }
    }
    /// <summary>
    /// Accepts "#rgb", "#rrggbb", or three decimal values from 0 to 255 separated by commas,
    /// semicolons, spaces or tabs. Examples: "#f80" becomes (255,136,0), "12; 34 56" becomes
    /// (12,34,56), and "256,0,0" fails because 256 does not fit in a byte. No alpha is read.
    /// </summary>
    private static bool TryParseRgb(string text, out Color colour)
    {
      colour = default;

      if (string.IsNullOrWhiteSpace(text))
        return false;

      text = text.Trim();

      if (text.StartsWith("#", StringComparison.Ordinal))
      {
        // Hex parser.
        var digits = text.Substring(1);
        if (digits.Length == 3)
        {
          // Each shorthand digit is doubled, so "f" becomes "ff" (255) and "8" becomes "88" (136).
          if (!byte.TryParse($"{digits[0]}{digits[0]}", NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var r)) return false;
          if (!byte.TryParse($"{digits[1]}{digits[1]}", NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var g)) return false;
          if (!byte.TryParse($"{digits[2]}{digits[2]}", NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var b)) return false;

          colour = Color.FromArgb(r, g, b);
          return true;
        }
        else if (digits.Length == 6)
        {
          if (!byte.TryParse(digits.Substring(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var r)) return false;
          if (!byte.TryParse(digits.Substring(2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var g)) return false;
          if (!byte.TryParse(digits.Substring(4, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var b)) return false;

          colour = Color.FromArgb(r, g, b);
          return true;
        }
        else
          return false;
      }
      else
      {
        // RemoveEmptyEntries lets "10, 20, 30" yield three parts even though a comma and a space
        // sit together.
        var split = text.Split(new[] { ',', ';', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        if (split.Length != 3) 
          return false;


        if (!byte.TryParse(split[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out var r)) return false;
        if (!byte.TryParse(split[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var g)) return false;
        if (!byte.TryParse(split[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out var b)) return false;

        colour = Color.FromArgb(r, g, b);
        return true;
      }

    }
    /// <summary>
    /// On losing focus the box is normalised to the swatch's average colour in "R, G, B" form,
    /// replacing any unparsed or differently formatted text.
    /// </summary>
    private void RgbOnLostFocus(object sender, EventArgs eventArgs) => _rgb.Text = $"{_colour.Values.Average.Rb}, {_colour.Values.Average.Gb}, {_colour.Values.Average.Bb}";
    private void GenericChanged(object sender, EventArgs e) => SetApplyButtonState();

    private static Label InfoLabel(string text) => new() { Text = text, TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Top };

    private void SetApplyButtonState()
    {
      // The button stays disabled when nothing is selected, when the name is blank, or when the
      // name is exactly "…".
      var shouldBeDisabled = Colour == null;

      if (!shouldBeDisabled)
      {
        if (string.IsNullOrWhiteSpace(_name.Text) || _name.Text == "…") 
          shouldBeDisabled = true;
      }


      if (shouldBeDisabled)
      {
        _apply.BackgroundColor = SystemColors.Control; // Default colour.
        _apply.TextColor = _apply.BackgroundColor.Darken(0.3f);
        _apply.Font = SystemFonts.Default();
        _apply.Enabled = false;

        return;
      }


      // First check if any of the controls differ from the colour.
      var hasChanged = !_colour.Values.Average.Equals(Colour.Colour);
      if (!hasChanged)
      {
        if (!_rgb.Text.Equals(ColourRgb, StringComparison.Ordinal)) hasChanged = true;
        if (!_name.Text.Equals(ColourName, StringComparison.Ordinal)) hasChanged = true;
        if (!_source.Text.Equals(ColourSource, StringComparison.Ordinal)) hasChanged = true;
        if (!_footnote.Text.Equals(ColourFootnote, StringComparison.Ordinal)) hasChanged = true;
        if (!_adjectives.Text.Equals(ColourAdjectives, StringComparison.Ordinal)) hasChanged = true;
        if (!_name.Text.Equals(ColourName, StringComparison.Ordinal)) hasChanged = true;
      }


      if (hasChanged)
      {
        // Colour has changed.
        _apply.TextColor = Colors.White;
        _apply.BackgroundColor = Colors.MediumVioletRed;
        _apply.Font = SystemFonts.Bold();

        _apply.Enabled = true;
      }
      else
      {
        _apply.BackgroundColor = SystemColors.Control;
        _apply.TextColor = _apply.BackgroundColor.Darken(0.3f);
        _apply.Font = SystemFonts.Default();
        
        _apply.Enabled = false;
      }
    }

    #endregion

    #region properties

    public NamedColour Colour
    {
      get => _selected;
      set
      {
        // Assigning the instance already shown does nothing, so pending edits in the controls are
        // kept.
        if (ReferenceEquals(value, _selected)) 
          return;


        _selected = value;


        // Handlers are off while the fields are written, so no parsing, swatch update or button
        // refresh runs halfway through; the button state is computed once at the end.
        UnregisterUiEvents();

        _rgb.Text = ColourRgb;
        _name.Text = ColourName;
        _source.Text = ColourSource;
        _footnote.Text = ColourFootnote;
        _adjectives.Text = ColourAdjectives;

        if (_selected is null)
        {
          // With nothing selected, the swatch and preview show the system control colour.
          _colour.Values.Assign(SystemColors.Control);
          _crystal.CrystalColour = SystemColors.Control;
        }
        else
        {
          _colour.Values.Assign(_selected.Colour);
          _crystal.CrystalColour = _selected.Colour;
        }


        // Every editor follows _name.Enabled, which is true only while a colour is selected.
        _name.Enabled = _selected != null;
        _rgb.Enabled = _name.Enabled;
        _colour.Enabled = _name.Enabled;
        _source.Enabled = _name.Enabled;
        _footnote.Enabled = _name.Enabled;
        _adjectives.Enabled = _name.Enabled;
        _crystal.Enabled = _name.Enabled;

        RegisterUiEvents();
        SetApplyButtonState();
      }
    }

    /// <summary>
    /// Builds a new NamedColour from the current text and the swatch's average colour, leaving the
    /// selected colour untouched. Importance cannot be edited here, so it comes from the selected
    /// colour, or is Secondary when none is selected.
    /// </summary>
    public NamedColour CreateColourFromState()
    {
      var colour = _colour.Values.Average;
      var importance = _selected?.Importance ?? ColourImportance.Secondary;
      var created = new NamedColour(
        _name.Text,
        _adjectives.Text,
        colour,
        importance, 
        _source.Text,
        _footnote.Text);

      return created;
    }

    /// <summary>
    /// These strings are the baseline that SetApplyButtonState compares the controls against, and
    /// each is empty when nothing is selected. The "R, G, B" format matches what RgbOnLostFocus and
    /// ColourChanged write, so an untouched colour does not count as changed.
    /// </summary>
    private string ColourRgb => _selected == null ? string.Empty : $"{_selected.Colour.Rb}, {_selected.Colour.Gb}, {_selected.Colour.Bb}";
    private string ColourName => _selected == null ? string.Empty : _selected.ToNamesString();
    private string ColourSource => _selected == null ? string.Empty : _selected.Source;
    private string ColourFootnote => _selected == null ? string.Empty : _selected.Footnote;
    private string ColourAdjectives => _selected == null ? string.Empty : _selected.ToAdjectivesString();
    #endregion

    #region evemt handlers
    /// <summary>
    /// Raises ApplyColour with empty arguments; handlers read the edited values through
    /// CreateColourFromState.
    /// </summary>
    private void ApplyOnClick(object sender, EventArgs eventArgs) => this.ApplyColour?.Invoke(this, EventArgs.Empty);


    /// <summary>
    /// Keeps the RGB text and the crystal preview in step with the swatch's average colour, then
    /// refreshes the apply button.
    /// </summary>
    private void ColourChanged(object sender, ColourPickerColourChangedEventArgs e)
    {
      var colour = e.Label.Values.Average;

      // While the RGB box has focus its text is left alone so typing is not overwritten; it is
      // normalised when focus leaves.
      if (!_rgb.HasFocus)
        _rgb.Text = $"{colour.Rb}, {colour.Gb}, {colour.Bb}";

      _crystal.CrystalColour = colour;
      SetApplyButtonState();
    }

    #endregion
  }
}
