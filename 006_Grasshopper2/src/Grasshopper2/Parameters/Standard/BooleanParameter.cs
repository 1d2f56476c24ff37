/*
 * Holds booleans with three stored modifiers: negate, replace nulls with true and replace nulls
 * with false. The reader constructor reads the flags and Store writes them under the same names.
 * The flags appear as modifier icons, are edited with toggles in the input panel and are applied
 * in ProcessResult after each solution. Every toggle sets its flag, expires the parameter and
 * starts a regular solution so the change reaches downstream objects. CreateValueControl offers a
 * checkbox for a single value, which writes a one-item persistent tree and records an undo step.
 */
using Rhino.Display;
using System;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.Undo.Actions;
using Grasshopper2.Undo;
using GrasshopperIO;
using Rhino.Geometry;
using System.Linq;
using Grasshopper2.UI;

namespace Grasshopper2.Parameters.Standard
{
  /// <summary>
  /// Parameter that holds boolean data.
  /// </summary>
  [IoId("00000000-2188-4AD6-BF77-E46A358DDAEA")]
  [Author("ObleDor")]
  public class BooleanParameter : Parameter<bool>
  {
    #region constructors
    public BooleanParameter() :
      base(new Nomen("Boolean", "Boolean value. A boolean can only be either false or true.",
                     "Params", "Numeric", 0, Rank.Important))
    {
      NegateValues = false;
    }

    public BooleanParameter(Nomen nomen, Access access = Access.Tree)
      : base(nomen, access) { }

    public BooleanParameter(string name, string userName, string info, Access access = Access.Tree)
      : base(name, userName, info, access) { }

    public BooleanParameter(IReader reader)
      : base(reader)
    {
      // The names read here must match the ones Store writes, or saved flags come back false or
      // fail to load.
      NegateValues = reader.Boolean(nameof(NegateValues));
      ReplaceNullsWithTrue = reader.Boolean(nameof(ReplaceNullsWithTrue));
      ReplaceNullsWithFalse = reader.Boolean(nameof(ReplaceNullsWithFalse));
    }
    #endregion

    #region serialization
    public override void Store(IWriter writer)
    {
      writer.Boolean(nameof(NegateValues), NegateValues);
      writer.Boolean(nameof(ReplaceNullsWithTrue), ReplaceNullsWithTrue);
      writer.Boolean(nameof(ReplaceNullsWithFalse), ReplaceNullsWithFalse);
      // The flags are written before the base data.
      base.Store(writer);
    }
    #endregion

    #region properties

    public bool NegateValues { get; set; }

    public bool ReplaceNullsWithTrue { get; set; }

    public bool ReplaceNullsWithFalse { get; set; }

    /// <summary>
    /// Adds one icon per active flag, so an unmodified parameter shows no modifier icons.
    /// </summary>
    protected override ModifierIcons AppendModifierIcons(ModifierIcons icons)
    {
      if (NegateValues)
        icons = icons.Append(StandardIcons.ModifierNegate(), "Negate", "Boolean values are negated.");

      if (ReplaceNullsWithFalse)
        icons = icons.Append(StandardIcons.ModifierNullToFalse(), "Null → False", "Nulls are replaced with 'false' values.");
      else if (ReplaceNullsWithTrue)
        icons = icons.Append(StandardIcons.ModifierNullToTrue(), "Null → True", "Nulls are replaced with 'true' values.");

      return icons;
    }

    /// <summary>
    /// Each toggle's callback updates its flag and then triggers a new solution.
    /// </summary>
    protected override void AppendCustomModifiers(InputPanel panel)
    {
      using (panel.BeginCategory("Modifiers"))
      {
        var bar = new Bar();
        bar.Style = bar.Style.WithoutCategories();

        bar.AddRadioToggle(StandardIcons.ModifierNegate(), "Process.Negate//Boolean values are negated.", NegateValues, arg =>
        {
          NegateValues = arg;
          Expire();
          Document?.Solution.Start(SolutionMode.Regular);
        }, null).OnColour = OpenColor.Yellow9;
        bar.AddSpacer("Process.Spacer", 24);

        bar.AddSpacer("Process", "Spacer");

        var falseToggle = bar.AddRadioToggle(StandardIcons.ModifierNullToFalse(), "Process.Replace.Null → False//Nulls are replaced with 'false' values.", ReplaceNullsWithFalse, arg =>
        {
          ReplaceNullsWithFalse = arg;
          Expire();
          Document?.Solution.Start(SolutionMode.Regular);
        }, null);

        var trueToggle = bar.AddRadioToggle(StandardIcons.ModifierNullToTrue(), "Process.Replace.Null → True//Nulls are replaced with 'true' values.", ReplaceNullsWithTrue, arg =>
        {
          ReplaceNullsWithTrue = arg;
          Expire();
          Document?.Solution.Start(SolutionMode.Regular);
        }, null);

        falseToggle.OnColour = OpenColor.Yellow7;
        trueToggle.OnColour = OpenColor.Yellow6;

        falseToggle.Optional = true;
        trueToggle.Optional = true;

        panel.Add(new BarControl(bar));
      }
    }

    /// <summary>
    /// Acts only when the intermediate result holds a Tree&lt;bool&gt;; any other result is
    /// returned unchanged.
    /// </summary>
    protected override SolutionData ProcessResult(Solution solution, SolutionData intermediateResult)
    {
      if (intermediateResult.Tree() is Tree<bool> tree)
      {
        // Nulls are replaced before negation. With ReplaceNullsWithFalse and NegateValues both on,
        // a null comes out true.
        if (tree.NullCount > 0)
        {
          if (ReplaceNullsWithTrue)
          {
            // Only the final delegate is passed. It yields true for the items this call fills, and
            // it runs only when the tree contains nulls.
            tree = tree.ModifyItems(null, null, null,
              () => true, solution.Token);
          }
          else if (ReplaceNullsWithFalse)
          {
            tree = tree.ModifyItems(null, null, null,
              () => false, solution.Token);
          }
        }

        if (NegateValues)
          tree = tree.ConvertItems(b => !b, null, solution.Token);

        // The changed tree is written back into the same SolutionData that is returned.
        intermediateResult.SetTree(tree);
      }

      return intermediateResult;
    }
    #endregion

    #region methods
    protected override IIcon IconInternal => StandardIcons.Parameters.Boolean;

    /// <summary>
    /// Returns no control when the persistent data has more than one leaf, because one checkbox
    /// shows one value.
    /// </summary>
    public override Control CreateValueControl()
    {
      var tree = PersistentData;
      if (tree is not null && tree.LeafCount > 1)
        return null;

      // b is null when there is no tree or no non-null item. The checkbox then starts in the
      // three-state, indeterminate look.
      bool? b = tree?.NonNullItems.FirstOrDefault();

      var check = new CheckBox()
      {
        Text = Nomen.Name,
        ThreeState = !b.HasValue,
        Checked = b,
      };

      // One updateId is shared by every undo record this checkbox creates.
      var updateId = Guid.NewGuid();
      check.CheckedChanged += (sender, e) =>
      {
        // Indeterminate states are ignored. After the first real choice ThreeState is turned off,
        // so the box cannot return to indeterminate.
        if (!check.Checked.HasValue)
          return;

        check.ThreeState = false;

        var pear = Garden.Pear(check.Checked.Value);
        if (pear is null)
          return;

        // The undo record is made before PersistentData changes.
        AddUndoRecord(new VerbNoun("Set", "Boolean"),
          new PersistentDataAction(this, updateId));

        PersistentData = Garden.TreeFromPears(new[] { pear });
        Expire();
        Document?.Solution.Start(SolutionMode.Regular);
      };

      return check;
    }
    #endregion
  }
}
