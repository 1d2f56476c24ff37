using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Doc;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using Grasshopper2.UI.ColourPicker;
using Grasshopper2.UI.Icon;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using GrasshopperIO;
using System;
using System.Linq;

namespace Grasshopper2.Parameters.Standard
{
  /// <summary>
  /// Standard parameter for colour values.
  /// </summary>
  [IoId("00000000-EFC6-46C2-971C-ACE5C149EA14")]
  [Author("ObleDor")]
  public class ColourParameter : Parameter<Colour>
  {
    /// <summary>
    /// Initializes a new <see cref="ColourParameter"/> with default settings.
    /// </summary>
    public ColourParameter()
      : base(new Nomen(StandardNames.Colour, "Digital colour. Colours can be expressed in a variety of different models, including RGB, HSL, XYZ, and L*a*b*.", StandardCategories.Params, StandardCategories.Data, 2), Access.Tree)
    { }

    /// <summary>
    /// Initializes a new <see cref="ColourParameter"/> with a specified name and access.
    /// </summary>
    /// <param name="nomen">Instance naming parameters.</param>
    /// <param name="access">Value collection type.</param>
    public ColourParameter(Nomen nomen, Access access = Access.Tree)
      : base(nomen, access)
    { }

    /// <summary>
    /// Initializes a new <see cref="ColourParameter"/> with a specified name and access.
    /// </summary>
    public ColourParameter(string name, string userName, string info, Access access = Access.Tree)
      : base(name, userName, info, access)
    { }

    /// <summary>
    /// Initializes a new instance of the <see cref="ColourParameter"/> class with the information located in a specified reader.
    /// </summary>
    /// <param name="reader">Reader object containing construction information.</param>
    public ColourParameter(IReader reader)
      : base(reader)
    { }

    #region framework
    /// <inheritdoc/>
    protected override IIcon IconInternal => StandardIcons.Parameters.Colour;

    /// <inheritdoc/>
    public override Control CreateValueControl()
    {
      // If presets exist, then let the base class apply the dropdown.
      if (Presets is not null and {Count:>0})
        return base.CreateValueControl();

      // Make sure we have only one item or nothing at all.
      var tree = PersistentData;
      // A single picker cannot edit several stored colours, so no control is offered when there is
      // more than one.
      if (tree?.ItemCount > 1)
        return null!;

      // Extract an existing colour value or create a new one.
      var colour = tree?.NonNullItems.FirstOrDefault();
      // With no stored colour, the picker starts on a random opaque RGB colour. Nothing is written
      // to persistent data until the user changes it.
      if (colour is null)
      {
        var random = new Random();
        colour = Colour.FromRgb(random.NextDouble(),
                                random.NextDouble(),
                                random.NextDouble(),
                                1f);
      }

      // Create a colour picker.
      var runtimeId = Guid.NewGuid();
      // The control size is computed from the same layout flags, so the control fits exactly the
      // parts being shown.
      var layout = PickerLayout.ChannelSliders | PickerLayout.ModelButtons | PickerLayout.ModelName | PickerLayout.ColourCode;
      var size = ColourPicker.ComputeBounds(layout);
      var picker = new ColourPickerControl(colour, layout, colour.Space, "Standard Core", false)
      {
        Width = size.Width,
        Height = size.Height,
      };

      // Register for colour changes.
      picker.ColourChanged += (sender, e) =>
      {
        // Replace persistent data holdings with the changed item.
        // Add an undo action so we can revert the change.
        var pear = Garden.Pear((Colour)e.New, null);
        // The undo record is added before PersistentData is replaced, so it can capture the
        // previous value. Every change from this picker shares the same runtimeId.
        AddUndoRecord(
          new VerbNoun(StandardNames.Verbs.Set, StandardNames.Nouns.Integer),
          new PersistentDataAction(this, runtimeId));
        // Each change replaces the whole tree with the single picked colour.
        PersistentData = Garden.TreeFromPears(new[] { pear });
        // The parameter is expired before the solution starts, so the new colour is recomputed.
        Expire();

        // Initiate an asynchronous solution.
        Document?.Solution.Start(SolutionMode.Regular);
      };
      return picker;
    }
    #endregion
  }
}
