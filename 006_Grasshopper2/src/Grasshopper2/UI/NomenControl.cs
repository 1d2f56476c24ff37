/*
 * Edits a Nomen through a two-column table of labels and editors: name, sort key, info, chapter,
 * section, slot slider and rank slider. The Nomen getter builds a fresh Nomen from the current
 * field contents each time it is read, while the setter fills the fields with the change handlers
 * detached, reattaches them and raises NomenChanged once. Load pushes Original through the setter,
 * and UnLoad detaches the handlers. After that, every text or slider edit raises NomenChanged
 * carrying a newly built Nomen.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Slider;
using System;

namespace Grasshopper2.UI
{
    /// <summary>
    /// A control for editing a nomen.
    /// </summary>
    public sealed class NomenControl : TableLayout
    {
        private readonly TextBox _name = new TextBox()
        {
            TextAlignment = TextAlignment.Center
        };

        private readonly TextBox _sort = new TextBox()
        {
            TextAlignment = TextAlignment.Center
        };

        private readonly TextArea _info = new TextArea();

        private readonly TextBox _chapter = new TextBox()
        {
            TextAlignment = TextAlignment.Center
        };

        private readonly TextBox _section = new TextBox()
        {
            TextAlignment = TextAlignment.Center
        };

        /// <summary>
        /// The Nomen setter clips Slot to 0..12 before assigning it here, so a stored slot of 20 is
        /// shown, and read back, as 12.
        /// </summary>
        private readonly SliderControl _slot = new SliderControl(new UiNumber(0, 0m, 0m, 12m))
        {
            Slider =
            {
                GripDisplay = GripShape.Label,
                GripColour = Colors.MediumSeaGreen,
            }
        };

        /// <summary>
        /// Positions 0 to 3 map to Obscure, Normal, Important and Vital through the presets added
        /// in the constructor. Rank.Hidden has no position, so the setter shows it as 1 and the
        /// getter then returns Normal.
        /// </summary>
        private readonly SliderControl _rank = new SliderControl(new UiNumber(0, 0m, 0m, 3m))
        {
            Slider =
            {
                GripDisplay = GripShape.Label,
                GripColour = Colors.Gold
            }
        };

        /// <summary>
        /// Initializes a new instance of the <see cref="NomenControl"/> class.
        /// </summary>
        /// <param name="original">The original nomen.</param>
        public NomenControl(Nomen original = null)
            : base(2, 7)
        {
            // Handlers are not attached yet, so edits made before Load raise no event. Each Load
            // resets every field to this value, discarding earlier edits.
            Original = original ?? new Nomen(string.Empty, string.Empty);
            Padding = 3;
            Spacing = new Size(3, 3);

            Width = 250;
            Height = 450;

            _rank.Slider.AddPreset(0m, nameof(Rank.Obscure));
            _rank.Slider.AddPreset(1m, nameof(Rank.Normal));
            _rank.Slider.AddPreset(2m, nameof(Rank.Important));
            _rank.Slider.AddPreset(3m, nameof(Rank.Vital));

            Add(new Label { Text = "Name"}, 0, 0);
            Add(new Label { Text = "Sort" }, 0, 1);
            Add(new Label { Text = "Info" }, 0, 2);
            Add(new Label { Text = "Chapter" }, 0, 3);
            Add(new Label { Text = "Section" }, 0, 4);
            Add(new Label { Text = "Slot" }, 0, 5);
            Add(new Label { Text = "Rank" }, 0, 6);

            Add(_name, 1, 0);
            Add(_sort, 1, 1);
            Add(_info, 1, 2);
            Add(_chapter, 1, 3);
            Add(_section, 1, 4);
            Add(_slot, 1, 5);
            Add(_rank, 1, 6);

            // Only row 2, the multi-line info area, grows with the control's height.
            for (int i = 0; i < Rows.Count; ++i)
                SetRowScale(i, i == 2);

            Load += LoadHandler;
            UnLoad += delegate { RemoveHandlers(); };
        }

        private void LoadHandler(object sender, EventArgs e)
        {
            Nomen = Original;
        }

        /// <summary>
        /// Active nomen value has changed.
        /// </summary>
        public event EventHandler<NomenEventArgs> NomenChanged;

        /// <summary>
        /// Called only after RemoveHandlers in the setter, so each handler stays attached once and
        /// an edit raises a single event.
        /// </summary>
        private void AddHandlers()
        {
            _name.TextChanged += ControlChangedHandler;
            _sort.TextChanged += ControlChangedHandler;
            _info.TextChanged += ControlChangedHandler;
            _chapter.TextChanged += ControlChangedHandler;
            _section.TextChanged += ControlChangedHandler;

            _slot.SliderValueChanged += ControlChangedHandler;
            _rank.SliderValueChanged += ControlChangedHandler;
        }

        private void RemoveHandlers()
        {
            _name.TextChanged -= ControlChangedHandler;
            _sort.TextChanged -= ControlChangedHandler;
            _info.TextChanged -= ControlChangedHandler;
            _chapter.TextChanged -= ControlChangedHandler;
            _section.TextChanged -= ControlChangedHandler;

            _slot.SliderValueChanged -= ControlChangedHandler;
            _rank.SliderValueChanged -= ControlChangedHandler;
        }

        private void ControlChangedHandler(object sender, EventArgs e)
        {
            // The getter runs the Nomen constructor, which replaces double quotes and dots in the
            // name, chapter and section. For example, typing "A.B" yields a Name of "A·B".
            NomenChanged?.Invoke(this, new NomenEventArgs(Nomen));
        }

        /// <summary>
        /// Gets the original nomen.
        /// </summary>
        public Nomen Original { get; }

        /// <summary>
        /// Gets or sets the current nomen.
        /// </summary>
        public Nomen Nomen
        {
            get
            {
                // The slider average is rounded before mapping. For example, 2.4 rounds to 2 and
                // gives Important, and any value outside 0, 2 and 3 falls back to Normal.
                Rank rank = (int)Math.Round(_rank.Values.Average) switch
                {
                    0 => Rank.Obscure,
                    2 => Rank.Important,
                    3 => Rank.Vital,
                    _ => Rank.Normal
                };

                // An empty sort box passes an empty key, and the constructor then uses the name as
                // SortKey.
                return new Nomen(_name.Text, _info.Text, _chapter.Text, _section.Text, (int)Math.Round(_slot.Values.Average), rank, _sort.Text);
            }
            set
            {
                value ??= new Nomen(string.Empty, string.Empty);

                // Avoids triggering repeated NomenChanged events
                RemoveHandlers();

                _name.Text = value.Name;
                _sort.Text = value.SortKey;
                // The placeholder shows the name, because that is the key in effect whenever the
                // box is empty.
                _sort.PlaceholderText = value.Name;
                _info.Text = value.Info;
                _chapter.Text = value.Chapter;
                _section.Text = value.Section;

                // Clip to the slider range.
                _slot.TrySetValue(value.Slot.Clip(0, 12));
                _rank.TrySetValue(value.Rank switch
                {
                    Rank.Obscure => 0,
                    Rank.Important => 2,
                    Rank.Vital => 3,
                    _ => 1
                });

                // When the key equals the name, the box is left empty so the getter passes an
                // empty key. The key then keeps following later name edits instead of being frozen
                // as separate text.
                if (string.Equals(value.SortKey, value.Name))
                    _sort.Text = string.Empty;

                // Reattached before the final invoke, so a whole assignment produces exactly one
                // NomenChanged instead of one per field.
                AddHandlers();

                // Trigger event once for new original.
                NomenChanged?.Invoke(this, new NomenEventArgs(Nomen));
            }
        }
    }

    /// <summary>
    /// Carries a spesific nomen.
    /// </summary>
    public sealed class NomenEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NomenEventArgs"/> class.
        /// </summary>
        /// <param name="nomen">The nomen.</param>
        public NomenEventArgs(Nomen nomen)
        {
            Nomen = nomen;
        }

        /// <summary>
        /// Gets the nomen.
        /// </summary>
        public Nomen Nomen { get; }
    }
}
