/*
 * Defines a boolean parameter with three stored switches: negation and two null-replacement flags.
 * The switches are saved by Store and read back by the reader constructor, appear as mode icons,
 * and are toggled from a bar in the input panel. Each toggle expires the parameter and restarts
 * the document's solution. ProcessResult applies negation only; in this class the null-replacement
 * flags affect only storage, icons and panel state.
 */
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Data;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.Parameters.Special;
using Grasshopper.UI;
using Grasshopper.UI.Icon;
using Grasshopper.UI.InputPanel;
using Grasshopper.UI.Toolbar;
using GrasshopperIO;
using Bar = Grasshopper.UI.Toolbar.Bar;

namespace Grasshopper.Parameters.Standard {
  [IoId ("00000000-2188-4AD6-BF77-E46A358DDAEA")]
  public class BooleanParameter : Parameter<bool> {
    public BooleanParameter () : base (
      new Nomen ("Boolean", "Boolean value. A boolean can only be either false or true.",
        "Params", "Numeric", 0, Rank.Important)) {

      NegateValues = false;
    }

    public BooleanParameter (Nomen nomen, Access access = Access.Tree) : base (nomen, access) { }

    public BooleanParameter (string name, string userName, string info, Access access = Access.Tree)
      : base (name, userName, info, access) {
    }

    public BooleanParameter (IReader reader) : base (reader) {
      // These keys must match those written by Store.
      NegateValues = reader.Boolean ("NegateValues");
      ReplaceNullsWithTrue = reader.Boolean ("ReplaceNullsWithTrue");
      ReplaceNullsWithFalse = reader.Boolean ("ReplaceNullsWithFalse");
    }

    public override void Store (IWriter writer) {
      writer.Boolean ("NegateValues", NegateValues);
      writer.Boolean ("ReplaceNullsWithTrue", ReplaceNullsWithTrue);
      writer.Boolean ("ReplaceNullsWithFalse", ReplaceNullsWithFalse);

      base.Store (writer);
    }

    protected override bool TryParseTypedValue (string text, out bool value) {

      // Succeeds only when Interpret reports the Booleans parser as the match; any other
      // interpretation gives false and returns false.
      if (ValueObject.Interpret (text, Parser.Booleans, out object vo) == Parser.Booleans) {
        value = (bool) vo;
        return true;
      }

      value = false;
      return false;
    }

    public bool NegateValues { get; set; }
    public bool ReplaceNullsWithTrue { get; set; }
    public bool ReplaceNullsWithFalse { get; set; }

    public override ModeIcon[] ModeIcons {
      get {
        var icons = base.ModeIcons;

        if (NegateValues)
          icons = icons.Append (new ModeIcon (StandardIcons.ModifierNegate (),
            "Negate", "Boolean values are negated."));
        // When both null flags are set, only the "false" icon is shown, because it is checked
        // first.
        if (ReplaceNullsWithFalse) {
          icons = icons.Append (new ModeIcon (StandardIcons.ModifierNullToFalse (),
            "Null → False", "Nulls are replaced with 'false' values."));
        }
        else if (ReplaceNullsWithTrue)
          icons = icons.Append (new ModeIcon (StandardIcons.ModifierNullToTrue (),
            "Null → True", "Nulls are replaced with 'true' values."));

        return icons;
      }
    }
    protected override void AppendCustomModifiers (InputPanel panel) {

      using (panel.BeginCategory ("Modifiers")) {

        var bar = new Bar ();
        bar.Style = bar.Style.WithoutCategories ();

        // Each callback stores the new state, expires the parameter, and starts a solution when
        // the parameter belongs to a document; without a document it only expires.
        bar.AddPushOption (StandardIcons.ModifierNegate (),
            "Process.Negate//Boolean values are negated.", NegateValues, arg => {
              NegateValues = arg;
              Expire ();
              Document?.Solution.Start ();
            }).OnColour = OpenColor.Yellow9;

        bar.AddSpacer ("Process.Spacer", 26, 104);
        bar.AddSpacer ("Process", "Spacer");

        var optionNullToFalse = bar.AddPushOption (StandardIcons.ModifierNullToFalse (),
            "Process.Replace.Null → False//Nulls are replaced with 'false' values.",
              ReplaceNullsWithFalse, arg => {
              ReplaceNullsWithFalse = arg;
              Expire ();
              Document?.Solution.Start ();
            });

        var optionNullToTrue = bar.AddPushOption (StandardIcons.ModifierNullToTrue (),
            "Process.Replace.Null → True//Nulls are replaced with 'true' values.",
              ReplaceNullsWithTrue, arg => {
                ReplaceNullsWithTrue = arg;
                Expire ();
                Document?.Solution.Start ();
              });

        optionNullToFalse.OnColour = OpenColor.Yellow7;
        optionNullToTrue.OnColour = OpenColor.Yellow6;
        optionNullToFalse.Optional = true;
        optionNullToTrue.Optional = true;

        panel.Add (new BarControl (bar));
      }
    }
    /// <summary>
    /// Data that is not a Tree&lt;bool&gt; passes through unchanged. Otherwise every item is
    /// flipped by b =&gt; !b, and the solution token can cancel the work.
    /// </summary>
    protected override SolutionData ProcessResult (Solution solution, SolutionData intermediateResult) {
      if (NegateValues) {
        if (intermediateResult.Tree () is Tree<bool> tree) {
          tree = tree.ModifyItems (null, _ => true, b => !b, null, solution.Token);
          intermediateResult.SetTree (tree);
        }
      }
      return intermediateResult;
    }
    protected override IIcon IconInternal => StandardIcons.Parameters.Boolean ();
  }


}
