/*
 * An Eto table of seven labelled editors for the parts of a Nomen. On Load, the Original is
 * written into the editors through the Nomen setter. After that, every edit raises NomenChanged
 * with a Nomen rebuilt from the editors. Handlers are detached while the setter fills the fields,
 * so one assignment raises one event, and they are detached again on UnLoad.
 */
using System;
using System.Linq;

using GrasshopperIO;
using Grasshopper.Extensions;
using Eto.Forms;
using Eto.Drawing;
using Grasshopper.UI.Slider;

namespace Grasshopper.UI
{
  public sealed class NomenEventArgs : EventArgs
  {
    public NomenEventArgs(Nomen nomen)
    {
      Nomen = nomen;
    }

    public Nomen Nomen { get; }
  }

  public sealed class NomenControl : TableLayout
  {
    private readonly TextBox _name;
    private readonly TextBox _sort;
    private readonly TextArea _info;

    private readonly TextBox _chapter;
    private readonly TextBox _section;
    private readonly SliderControl _slot;
    private readonly SliderControl _rank;

    public NomenControl(Nomen original = null) :
      base(2, 7)
    {
      // A null original becomes an empty Nomen, so Load always has something to show.
      Original = original ?? new Nomen(string.Empty, string.Empty);

      Padding = new Padding(3);
      Spacing = new Size(3, 3);

      Width = 250;
      Height = 450;

      _name = new TextBox() { TextAlignment = TextAlignment.Left, };
      _sort = new TextBox() { TextAlignment = TextAlignment.Left, };
      _info = new TextArea();

      _chapter = new TextBox() { TextAlignment = TextAlignment.Left, };
      _section = new TextBox() { TextAlignment = TextAlignment.Left, };
      _slot = new SliderControl(new UiNumber(0, 0, 0, 12));
      _slot.Slider.GripDisplay = GripShape.Label;
      _slot.Slider.GripColour = Colors.MediumSeaGreen;

      _rank = new SliderControl(new UiNumber(0, 0, 0, 3));
      _rank.Slider.GripDisplay = GripShape.Label;
      _rank.Slider.GripColour = Colors.Gold;
      // Slider positions 0 to 3 carry these labels, and the Nomen getter maps the same positions
      // back to ranks.
      _rank.Slider.AddPreset(0, "Obscure");
      _rank.Slider.AddPreset(1, "Normal");
      _rank.Slider.AddPreset(2, "Important");
      _rank.Slider.AddPreset(3, "Vital");

      Add(new Label() { Text = "Name" }, 0, 0);
      Add(new Label() { Text = "Sort" }, 0, 1);
      Add(new Label() { Text = "Info" }, 0, 2);

      Add(new Label() { Text = "Chapter" }, 0, 3);
      Add(new Label() { Text = "Section" }, 0, 4);
      Add(new Label() { Text = "Slot" }, 0, 5);
      Add(new Label() { Text = "Rank" }, 0, 6);

      Add(_name, 1, 0);
      Add(_sort, 1, 1);
      Add(_info, 1, 2);

      Add(_chapter, 1, 3);
      Add(_section, 1, 4);
      Add(_slot, 1, 5);
      Add(_rank, 1, 6);

      // Only the Info row (row 2) takes extra height when the control grows.
      for (int i = 0; i < Rows.Count; i++)
        SetRowScale(i, i == 2);

      Load += LoadHandler;
      UnLoad += (object sender, EventArgs e) => { RemoveHandlers(); };
    }

    private void LoadHandler(object sender, EventArgs e)
    {
      Nomen = Original;
    }

    public event EventHandler<NomenEventArgs> NomenChanged;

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

    /// <summary>
    /// Builds a fresh Nomen from all editors on each edit, so subscribers get the whole current
    /// state.
    /// </summary>
    private void ControlChangedHandler(object sender, EventArgs e)
    {
      NomenChanged?.Invoke(this, new NomenEventArgs(Nomen));
    }

    public Nomen Original { get; }
    
    public Nomen Nomen
    {
      get
      {
        // Rounded positions 0 to 3 map to Obscure, Normal, Important and Vital. Any other value
        // falls back to Normal, so Hidden never comes out of this getter.
        int rankValue = (int)Math.Round(_rank.Values.Average);
        Rank rank = Rank.Normal;
        switch (rankValue)
        {
          case 0:
            rank = Rank.Obscure;
            break;
          case 1:
            rank = Rank.Normal;
            break;
          case 2:
            rank = Rank.Important;
            break;
          case 3:
            rank = Rank.Vital;
            break;
        }

        // The text goes through Nomen's cleaning, so a dot typed into Name, Chapter or Section
        // comes back as a middle dot.
        return new Nomen
        (
          _name.Text,
          _info.Text,
          _chapter.Text,
          _section.Text,
          (int)Math.Round(_slot.Values.Average),
          rank,
          _sort.Text
        );
      }

      set
      {
        if (value == null)
          value = new Nomen(string.Empty, string.Empty);

        // Detaching first keeps each field assignment below from raising its own NomenChanged.
        RemoveHandlers();

        _name.Text = value.Name;
        _sort.Text = value.SortKey;
        _sort.PlaceholderText = value.Name;
        _info.Text = value.Info;
        _chapter.Text = value.Chapter;
        _section.Text = value.Section;
        _slot.TrySetValue(value.Slot.Clip(0, 12));
        _rank.TrySetValue((int)value.Rank);

        // When the sort key is just the name, the box is cleared so the name placeholder shows
        // instead.
        if (string.Equals(value.SortKey, value.Name))
          _sort.Text = string.Empty;

        AddHandlers();
        // Raised once, carrying the Nomen read back from the editors, which can differ from value.
        NomenChanged?.Invoke(this, new NomenEventArgs(Nomen));
      }
    }
  }
}
