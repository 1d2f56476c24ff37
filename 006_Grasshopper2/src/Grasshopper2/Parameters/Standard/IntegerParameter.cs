/*
 * Defines the integer parameter. Its inline value control is a numeric slider, and it offers
 * optional index modes with matching input-panel toggles and modifier icons. It can also seed its
 * data and presets from an enum. Hint gives the slider's default range and is filled in with 0 to
 * 1000 when attributes are created. Store writes Hint, IsIndex and Indexing, and the reader
 * constructor reads them back. A migrator maps the listed Grasshopper1Id to a new default integer
 * parameter.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Eto;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Interop;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Slider;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using GrasshopperIO;
using System;
using System.Collections.Generic;
using System.Linq;
using Math = System.Math;

namespace Grasshopper2.Parameters.Standard {

  [IoId("00000000-F9E1-49E0-ABD8-2E9F2778160F")]
  [Author("JohnS")]
  public class IntegerParameter : Parameter<int> {
    public IntegerParameter()
    : base(
        new Nomen(
          "Integer",
          "Integer number. A signed, whole number without a fractional part with a valid range from roughly -2 billion to +2 billion.",
          "Params",
          "Numeric",
          0,
          Rank.Vital))
    {
    }

    public IntegerParameter(Nomen nomen, Access access = Access.Tree) : base(nomen, access) {
    }

    public IntegerParameter(string name, string userName, string info, Access access = Access.Tree)
    : base(name, userName, info, access) {
    }

    /// <summary>
    /// Converts all enum values into integers and allows the user to select from them.
    /// </summary>
    /// <typeparam name="TEnum">Enum type.</typeparam>
    /// <param name="values">Values to assign as persistent data.</param>
    /// <returns>Updated parameter.</returns>
    /// <exception cref="ArgumentException">Enum type is not 32-bit integer compatible.</exception>
    public IntegerParameter SetEnum<TEnum>(params TEnum[] values) where TEnum : Enum {
      var type = typeof(TEnum).GetEnumUnderlyingType();
      // IsAssignableFrom does no numeric widening, so only enums whose underlying type is int
      // itself pass. Enums backed by byte, short, uint or long throw.
      if (!typeof(int).IsAssignableFrom(type)) {
        throw new ArgumentException("Only enumerations assignable to 32-bit integers are allowed.");
      }

      var lst = values.Convert(e => Convert.ToInt32(e));

      // All values go into a single branch at Path.Zero, replacing any existing data.
      PersistentData = Tree<int>.Empty.Add(Path.Zero, lst);
      // AddEnum is found by name and closed over TEnum through reflection, then invoked on Presets
      // with no arguments.
      typeof(Presets<int>).GetMethod("AddEnum")!.MakeGenericMethod(typeof(TEnum)).Invoke(Presets, []);

      return this;
    }

    protected override IAttributes CreateAttributes() {
      // Fills in a missing Hint only, with value 0 and range 0 to 1000, so an existing or loaded
      // Hint is kept.
      Hint ??= new UiInteger(0, 0, 1000);
      return base.CreateAttributes();
    }

    protected override IIcon IconInternal
      => StandardIcons.Parameters.Integer;

    public UiInteger? Hint { get; set; }

    public bool IsIndex { get; set; }

    public IndexModifier Indexing { get; set; }

    public override void AppendToInputPanel(InputPanel panel) {
      base.AppendToInputPanel(panel);
      AppendIndexModifierElements(panel);
    }

    private void AppendIndexModifierElements(InputPanel panel) {
      // The indexing category appears only for parameters flagged as indices.
      if (!IsIndex) { return; }

      using (panel.BeginCategory("Indexing")) {
        var bar = new Bar();

        var ctrl1 = bar.AddRadioToggle(_indexingNone, (Nomen) "Indexing.Indexing.None//Out of range integers result in an error.", Indexing == IndexModifier.None, arg => {
          // Acts only when the toggle turns on and the mode actually changes, so clicking the
          // active mode again does not expire and re-solve.
          if (arg && Indexing != IndexModifier.None) {
            Indexing = IndexModifier.None;
            Expire();
            Document?.Solution.Start();
          }
        });
        ctrl1.OnColour = OpenColor.Lime5;

        bar.AddSpacer("Indexing", "Indexing");

        var ctrl2 = bar.AddRadioToggle(_indexingClip, (Nomen) "Indexing.Indexing.Clip//Out of range integers are pulled to the nearest valid index.", Indexing == IndexModifier.Clip, arg => {
          if (arg && Indexing != IndexModifier.Clip) {
            Indexing = IndexModifier.Clip;
            Expire();
            Document?.Solution.Start();
          }
        });
        ctrl2.OnColour = OpenColor.Lime4;

        var ctrl3 = bar.AddRadioToggle(_indexingWrap, (Nomen) "Indexing.Indexing.Wrap//Out of range integers are wrapped into the valid range.", Indexing == IndexModifier.Wrap, arg => {
          if (arg && Indexing != IndexModifier.Wrap) {
            Indexing = IndexModifier.Wrap;
            Expire();
            Document?.Solution.Start();
          }
        });
        ctrl3.OnColour = OpenColor.Lime3;

        var ctrl4 = bar.AddRadioToggle(_indexingPing, (Nomen) "Indexing.Indexing.Ping//Out of range integers are ping-ponged into the valid range.", Indexing == IndexModifier.Ping, arg => {
          if (arg && Indexing != IndexModifier.Ping) {
            Indexing = IndexModifier.Ping;
            Expire();
            Document?.Solution.Start();
          }
        });
        ctrl4.OnColour = OpenColor.Lime2;

        panel.Add(new BarControl(bar));
      }
    }

    /// <summary>
    /// None, and any value outside the three named modes, adds no icon.
    /// </summary>
    protected override ModifierIcons AppendModifierIcons(ModifierIcons icons)
      => Indexing switch {
        IndexModifier.Clip => icons.Append(_indexingClip, "Index Clipping", "Out of range integers are pulled to the nearest valid index."),
        IndexModifier.Wrap => icons.Append(_indexingWrap, "Index Wrapping", "Out of range integers are wrapped into the valid range."),
        IndexModifier.Ping => icons.Append(_indexingPing, "Index Pinging", "Out of range integers are ping-ponged into the valid range."),
        _ => icons
      };

    private static readonly IIcon _indexingNone = AbstractIcon.FromName("IndexingNone");
    private static readonly IIcon _indexingClip = AbstractIcon.FromName("IndexingClip");
    private static readonly IIcon _indexingWrap = AbstractIcon.FromName("IndexingWrap");
    private static readonly IIcon _indexingPing = AbstractIcon.FromName("IndexingPing");

    public override Control? CreateValueControl() {
      // Presets take precedence over the slider; without a Hint no control is made.
      if (Presets is not null && Presets.Count > 0) { return base.CreateValueControl(); }
      var hint = Hint;
      if (hint is null) { return null; }

      var data = PersistentData;
      var path = Path.Zero;
      // Edits are written back to the first existing branch, or to Path.Zero when there is none.
      if (data is not null && data.PathCount > 0) { path = data.Paths[0]; }
      var ints = data is not null ? data.NonNullItems.ToArray() : null;

      if (ints.IsNullOrEmpty()) {
        // With no stored values, the slider gets three handles at lower, midpoint and upper; the
        // default hint gives 0, 500 and 1000.
        ints = [hint.Lower, (hint.Lower + hint.Upper) / 2, hint.Upper];
      } else {
        int min = ints.Min();
        int max = ints.Max();
        // The range widens to cover the data, and the first item becomes the value. Data 5 and
        // 1500 with a hint of 0 to 1000 gives value 5 and range 0 to 1500.
        hint = new UiInteger(ints[0], Math.Min(min, hint.Lower), Math.Max(max, hint.Upper));
      }

      // One id per control, shared by every undo record its slider makes.
      var runtimeId = Guid.NewGuid();
      var ctrl = new SliderControl(new UiNumber(0, hint.Value, hint.Lower, hint.Upper)) {
        Width = 200, Height = 24
      };
      ctrl.Values.Assign(ints.Convert(i => (decimal) i));

      ctrl.SliderValueChanged += (sender, e) => {
        // A slider with no handles leaves the data untouched.
        if (ctrl.Values.Count is 0) { return; }

        var pears = new List<Pear<int>>(ctrl.Values.Count);
        foreach (var value in ctrl.Values.AllValues) {
          // The decimal-to-int cast truncates toward zero, so 2.9 becomes 2.
          pears.Add(Garden.Pear((int) value));
        }

        AddUndoRecord(new VerbNoun("Set", "Integer"), new PersistentDataAction(this, runtimeId));
        PersistentData = Garden.TreeFromPears(path, pears);
        Expire();
        Document?.Solution.Start();
      };

      return ctrl;
    }

    public override void Store(IWriter writer) {
      if (Hint is not null) { writer.Storable("Hint", Hint); }
      // Indexing is saved only together with IsIndex, so a mode set while IsIndex is false is lost
      // on reload.
      if (IsIndex) {
        writer.Boolean("IsIndex", true);
        writer.Integer32("Indexing", (int) Indexing);
      }

      base.Store(writer);
    }

    public IntegerParameter(IReader reader) : base(reader) {
      Hint = reader.Storable<UiInteger>("Hint");

      // These defaults cover files written without the index keys. Indexing is read only when
      // IsIndex is present, mirroring Store.
      IsIndex = false;
      Indexing = IndexModifier.None;
      if (reader.HasItem("IsIndex")) {
        IsIndex = reader.Boolean("IsIndex");
        Indexing = (IndexModifier) reader.Integer32("Indexing");
      }
    }
  }

  public sealed class IntegerParameterMigrator : IMigrateParameter {
    Guid IMigrateBase.Grasshopper1Id
      => new("2e3ab970-8545-46bb-836c-1c11e5610bce");

    IDocumentObject IMigrateParameter.Migrate(IGH_Param wrapper)
      => new IntegerParameter();
  }
}
