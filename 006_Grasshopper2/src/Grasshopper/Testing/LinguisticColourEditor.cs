/*
 * Edits one NamedColour in a table of labelled fields: name, adjectives, sRGB text, a colour
 * swatch, a crystal preview, source and footnote, plus an Apply button. Setting Colour fills every
 * field with the handlers unhooked, then hooks them again and recomputes the button. Each later
 * edit calls SetApplyButtonState, which compares the fields with the selected colour and enables
 * Apply only when something differs. The sRGB box and the swatch keep each other in step, and each
 * side checks focus so that neither write echoes back. Apply raises ApplyColour, and the listener
 * can then read CreateColourFromState.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using Grasshopper.Types.Colour;
using Grasshopper.UI.ColourPicker;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Preview;


namespace Grasshopper.Testing
{
    public sealed class LinguisticColourEditor : TableLayout
    {
        /// <summary>
        /// Fields are hooked up in RegisterUiEvents, and the Colour setter unhooks them while it
        /// writes text in.
        /// </summary>
        private readonly TextBox _name;
        private readonly TextBox _rgb;
        private readonly TextBox _adjectives;
        private readonly TextBox _source;
        private readonly TextArea _footnote;
        private readonly ColourLabel _colour;
        private readonly CrystalControl _crystal;
        private readonly Button _apply;
        /// <summary>
        /// The colour whose values fill the fields and that edits are compared against; null means
        /// nothing is selected.
        /// </summary>
        private NamedColour _selected;

        public event EventHandler ApplyColour;

        public LinguisticColourEditor()
        {
            Spacing = new Size(2, 1);
            _name = new TextBox
            {
                TextAlignment = TextAlignment.Center,
                PlaceholderText = "<unnamed>",
            };
            _rgb = new TextBox
            {
                TextAlignment = TextAlignment.Center,
                PlaceholderText = "R,G,B",
            };
            _colour = new ColourLabel(Colors.Gray)
            {
                Height = 42,
            };
            _adjectives = new TextBox
            {
                TextAlignment = TextAlignment.Center,
                PlaceholderText = "<default>",
            };
            _source = new TextBox
            {
                TextAlignment = TextAlignment.Center,
                PlaceholderText = "<unset>",
            };
            _footnote = new TextArea
            {
                TextAlignment = TextAlignment.Left,
                Height = 72,
                AcceptsReturn = true,
                AcceptsTab = false,
            };

            _crystal = new CrystalControl
            {
                Height = 250,
                Border = new ControlBorder(1, SystemColors.DisabledText),
            };
            _apply = new Button
            {
                Text = "Apply Changes",
                Enabled = false,
                ToolTip = "Apply the changes to the colour database.",
            };
            _apply.Click += ApplyOnClick;

            Rows.Add(new TableRow(InfoLabel("Name"), _name));
            Rows.Add(new TableRow(InfoLabel("Adjectives"), _adjectives));
            Rows.Add(new TableRow(InfoLabel("sRGB"), _rgb));
            Rows.Add(new TableRow(InfoLabel("Colour"), _colour));
            Rows.Add(new TableRow(InfoLabel("Preview"), _crystal));
            Rows.Add(new TableRow(InfoLabel("Source"), _source));
            Rows.Add(new TableRow(InfoLabel("Footnote"), _footnote));
            Rows.Add(new TableRow(InfoLabel(string.Empty), _apply));
            // Row 6 is the footnote row, so the multi-line footnote box takes any extra height the
            // table gets.
            Rows[6].ScaleHeight = true;

            RegisterUiEvents();

            // A throwaway colour goes here first so that the null assignment below is not a
            // same-reference no-op; the setter then runs, blanking and disabling every field.
            _selected = new NamedColour("bogus", null, Colors.DeepPink, ColourImportance.Secondary, string.Empty, string.Empty);
            Colour = null;
        }

        private void RegisterUiEvents()
        {
            // Handlers are removed first, so calling this more than once never attaches a handler
            // twice.
            UnregisterUiEvents();

            _rgb.TextChanged += RgbOnTextChanged;
            _rgb.LostFocus += RgbOnLostFocus;
            _name.TextChanged += GenericChanged;
            _source.TextChanged += GenericChanged;
            _footnote.TextChanged += GenericChanged;
            _adjectives.TextChanged += GenericChanged;
            _colour.ColourChanged += ColourChanged;
        }

        private void UnregisterUiEvents()
        {
            _rgb.TextChanged -= RgbOnTextChanged;
            _rgb.LostFocus -= RgbOnLostFocus;
            _name.TextChanged -= GenericChanged;
            _source.TextChanged -= GenericChanged;
            _footnote.TextChanged -= GenericChanged;
            _adjectives.TextChanged -= GenericChanged;
            _colour.ColourChanged -= ColourChanged;
        }

        /// <summary>
        /// Turns typed text into a swatch colour while the user is typing.
        /// </summary>
        private void RgbOnTextChanged(object sender, EventArgs eventArgs)
        {
            // Only user typing counts: text written by code, while the box lacks focus, is
            // ignored, so those writes don't loop back into the swatch.
            if (_rgb.HasFocus)
            {
                string text = _rgb.Text.Trim();
                if (!string.IsNullOrWhiteSpace(text))
                {
                    // Text that does not parse is ignored and the swatch keeps its last colour
                    // until the user types something that does parse.
                    if (text.TryParseColour(out var results) is ColourParseResult.Success)
                    {
                        // Forces the colour opaque and clamps each channel to 0–1 before it
                        // reaches the swatch.
                        results.A = 1.0f;
                        results.R = results.R.Clip(0f, 1f);
                        results.G = results.G.Clip(0f, 1f);
                        results.B = results.B.Clip(0f, 1f);

                        // If this raises ColourChanged, that handler leaves the text alone because
                        // the box still has focus.
                        _colour.Values.Assign(results);
                        SetApplyButtonState();
                    }
                }
            }
        }

        private void RgbOnLostFocus(object sender, EventArgs eventArgs)
        {
            // Rewrites whatever was typed in the same "R, G, B" byte format that ColourRgb uses,
            // so a text that never parsed falls back to the swatch's current colour.
            _rgb.Text = string.Format("{0}, {1}, {2}", _colour.Values.Average.Rb, _colour.Values.Average.Gb, _colour.Values.Average.Bb);
        }

        private void GenericChanged(object sender, EventArgs e)
        {
            SetApplyButtonState();
        }

        private static Label InfoLabel(string text)
        {
            return new Label
            {
                Text = text,
                TextAlignment = TextAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top,
            };
        }

        /// <summary>
        /// Apply stays disabled when nothing is selected or the name is blank or "…"; otherwise it
        /// is enabled only when some field differs from the selected colour.
        /// </summary>
        private void SetApplyButtonState()
        {
            bool hasChanges = Colour == null;
            if (!hasChanges)
            {
                hasChanges = string.IsNullOrWhiteSpace(_name.Text) || _name.Text == "…";
            }
            if (hasChanges)
            {
                _apply.BackgroundColor = SystemColors.Control;
                _apply.TextColor = _apply.BackgroundColor.Darken(0.3f);
                _apply.Font = SystemFonts.Default();
                _apply.Enabled = false;
            }
            else
            {
                // The swatch colour is checked first; the text fields are compared only when the
                // colour matches.
                hasChanges = _colour.Values.Average.Equals(Colour.Colour) is false;
                if (!hasChanges)
                {
                    // Ordinal comparisons against the selected colour's formatted strings, so a
                    // difference in case or spacing alone still counts as a change.
                    if (!_rgb.Text.Equals(ColourRgb, StringComparison.Ordinal)) hasChanges = true;
                    else if (!_name.Text.Equals(ColourName, StringComparison.Ordinal)) hasChanges = true;
                    else if (!_source.Text.Equals(ColourSource, StringComparison.Ordinal)) hasChanges = true;
                    else if (!_footnote.Text.Equals(ColourFootnote, StringComparison.Ordinal)) hasChanges = true;
                    else if (!_adjectives.Text.Equals(ColourAdjectives, StringComparison.Ordinal)) hasChanges = true;
                    else if (!_name.Text.Equals(ColourName, StringComparison.Ordinal)) hasChanges = true;
                }

                if (hasChanges)
                {
                    // A set of changes that can be applied gets the highlighted look: white bold
                    // text on MediumVioletRed.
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
        }

        public NamedColour Colour
        {
            get => _selected;
            set
            {
                // Assigning the instance already selected changes nothing, so the fields are not
                // reloaded.
                if (ReferenceEquals(value, _selected)) return;

                _selected = value;

                // Handlers are off while the fields are filled, so these writes are not taken as
                // user edits and don't change the swatch or the button partway through.
                UnregisterUiEvents();

                _rgb.Text = ColourRgb;
                _name.Text = ColourName;
                _source.Text = ColourSource;
                _footnote.Text = ColourFootnote;
                _adjectives.Text = ColourAdjectives;
                if (_selected == null)
                {
                    // With no colour selected the swatch and preview show the system control
                    // colour.
                    _colour.Values.Assign(SystemColors.Control);
                    _crystal.CrystalColour = SystemColors.Control;
                }
                else
                {
                    _colour.Values.Assign(_selected.Colour);
                    _crystal.CrystalColour = _selected.Colour;
                }

                // Every input is enabled only when a colour is selected.
                _name.Enabled = _selected != null;
                _rgb.Enabled = _name.Enabled;
                _colour.Enabled = _name.Enabled;
                _source.Enabled = _name.Enabled;
                _footnote.Enabled = _name.Enabled;
                _adjectives.Enabled = _name.Enabled;
                _crystal.Enabled = _name.Enabled;

                RegisterUiEvents();
                // Runs after the handlers are back, so the button matches the freshly loaded
                // fields; with no changes yet it is disabled.
                SetApplyButtonState();
            }
        }

        /// <summary>
        /// Builds a new NamedColour from the raw field text and the swatch colour; importance is
        /// not editable here, so it comes from the selected colour, or Secondary when none is
        /// selected.
        /// </summary>
        public NamedColour CreateColourFromState()
        {
            Color colour = _colour.Values.Average;
            ColourImportance importance = _selected?.Importance ?? ColourImportance.Secondary;
            return new NamedColour(_name.Text, _adjectives.Text, colour, importance, _source.Text, _footnote.Text);
        }

        /// <summary>
        /// Byte components in the same "R, G, B" format as RgbOnLostFocus and ColourChanged, so an
        /// unedited box compares equal in SetApplyButtonState.
        /// </summary>
        private string ColourRgb
        {
            get
            {
                if (_selected is null)
                {
                    return string.Empty;
                }

                Color x = _selected.Colour;
                return string.Format("{0}, {1}, {2}", x.Rb, x.Gb, x.Bb);
            }
        }

        private string ColourName
        {
            get
            {
                if (_selected is not null)
                {
                    return _selected.ToNamesString();
                }

                return string.Empty;
            }
        }

        private string ColourSource
        {
            get
            {
                if (_selected is not null)
                {
                    return _selected.Source;
                }

                return string.Empty;
            }
        }

        private string ColourFootnote
        {
            get
            {
                if (_selected is not null)
                {
                    return _selected.Footnote;
                }

                return string.Empty;
            }
        }

        private string ColourAdjectives
        {
            get
            {
                if (_selected is not null)
                {
                    return _selected.ToAdjectivesString();
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Only raises the event; reading the edited state and storing it is up to the listener.
        /// </summary>
        private void ApplyOnClick(object sender, EventArgs eventArgs)
        {
            ApplyColour?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Keeps the sRGB text and the preview in step when the swatch changes.
        /// </summary>
        private void ColourChanged(object sender, ColourPickerColourChangedEventArgs e)
        {
            Color c = e.Label.Values.Average;
            // While the user is typing in the sRGB box its text is left alone, so their typing is
            // not replaced in mid-edit.
            if (!_rgb.HasFocus)
            {
                _rgb.Text = string.Format("{0}, {1}, {2}", c.Rb, c.Gb, c.Bb);
            }

            _crystal.CrystalColour = c;
            SetApplyButtonState();
        }
    }
}
