/*
 * Angle parameter with two optional modifiers: EnforceKind, which converts every angle to degrees,
 * radians or turns, and ReduceAngles. Both are saved only when set, and are edited through toggles
 * in the input panel that record undo steps and restart the solution. They are shown as modifier
 * icons and applied in ProcessResult through AngleModifiers. Without presets, the value control is
 * a 0 to 360 degree slider that writes its handles back into persistent data.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Slider;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.Undo;
using GrasshopperIO;
using System;
using System.Linq;
using Math = System.Math;

namespace Grasshopper2.Parameters.Standard {
  [IoId("00000000-07D2-4C6E-8614-6F6AAB46ACA9")]
  [Author("ObleDor")]
  public class AngleParameter : Parameter<Types.Numeric.Angle> {
    public AngleParameter()
      : base(new Nomen("Angle", "Angle value. Angles may be expressed in various units, including degrees, radians, turns and grades.", "Params", "Numeric", 0, Rank.Normal)) { }

    public AngleParameter(Nomen nomen, Access access = Access.Tree)
      : base(nomen, access) { }

    public AngleParameter(string name, string userName, string info, Access access = Access.Tree)
      : base(name, userName, info, access) { }

    #region I/O
    /// <summary>
    /// Only non-default modifier values are written. The reading constructor checks HasItem for
    /// each one, so a missing key leaves 0 or false.
    /// </summary>
    public override void Store(IWriter writer) {
      base.Store(writer);

      if (EnforceKind != 0)
        writer.Integer32("EnforceKind", EnforceKind);

      if (ReduceAngles)
        writer.Boolean("ReduceAngles", true);
    }

    public AngleParameter(IReader reader)
      : base(reader) {
      if (reader.HasItem("EnforceKind"))
        EnforceKind = reader.Integer32("EnforceKind");

      if (reader.HasItem("ReduceAngles"))
        ReduceAngles = reader.Boolean("ReduceAngles");
    }
    #endregion

    #region Modifiers
    protected override void AppendCustomModifiers(InputPanel panel) {
      using (panel.BeginCategory("Modifiers")) {
        var modifierBar = new Bar();
        modifierBar.Style = modifierBar.Style.WithoutCategories();

        var degreesIcon = StandardIcons.ModifierAngleDegrees();
        var radiansIcon = StandardIcons.ModifierAngleRadians();
        var turnsIcon = StandardIcons.ModifierAngleTurns();
        var reduceIcon = StandardIcons.ModifierReduceAngles();

        // The three unit toggles share one pattern. On enable they do nothing if their kind is
        // already active; otherwise they record an undo of EnforceKind first, then set it.
        var toolDegrees = modifierBar.AddRadioToggle(
          degreesIcon, "Convert.Convert.Degrees//Convert all angles to degrees.",
          EnforceKind == 1, arg => {
            if (arg) {
              if (EnforceKind == 1) return;
              AddUndoRecord(new VerbNoun("Enable", "Degrees"),
                new Undo.Actions.PropertyAction(this, nameof(EnforceKind),
                  Undo.Effects.ExpireSolution, true));
              EnforceKind = 1;
            } else {
              // Disabling resets EnforceKind to 0 only when this toggle's own kind is active.
              // Turning degrees off while radians is active therefore leaves radians in place.
              if (EnforceKind != 1) return;
              AddUndoRecord(new VerbNoun("Disable", "Degrees"),
                new Undo.Actions.PropertyAction(this, nameof(EnforceKind),
                  Undo.Effects.ExpireSolution, true));
              EnforceKind = 0;
            }
            // Expiring and restarting the solution makes the new modifier take effect. Document
            // may be null, in which case no solution is started.
            Expire();
            Document?.Solution.Start();
          });

        var toolRadians = modifierBar.AddRadioToggle(
          radiansIcon, "Convert.Convert.Radians//Convert all angles to radians.",
          EnforceKind == 2, arg => {
            if (arg) {
              if (EnforceKind == 2) return;
              AddUndoRecord(new VerbNoun("Enable", "Radians"),
                new Undo.Actions.PropertyAction(this, nameof(EnforceKind),
                  Undo.Effects.ExpireSolution, true));
              EnforceKind = 2;
            } else {
              if (EnforceKind != 2) return;
              AddUndoRecord(new VerbNoun("Disable", "Radians"),
                new Undo.Actions.PropertyAction(this, nameof(EnforceKind),
                  Undo.Effects.ExpireSolution, true));
              EnforceKind = 0;
            }
            Expire();
            Document?.Solution.Start();
          });

        var toolTurns = modifierBar.AddRadioToggle(
          turnsIcon, "Convert.Convert.Turns//Convert all angles to turns.",
          EnforceKind == 3, arg => {
            if (arg) {
              if (EnforceKind == 3) return;
              AddUndoRecord(new VerbNoun("Enable", "Turns"),
                new Undo.Actions.PropertyAction(this, nameof(EnforceKind),
                  Undo.Effects.ExpireSolution, true));
              EnforceKind = 3;
            } else {
              if (EnforceKind != 3) return;
              AddUndoRecord(new VerbNoun("Disable", "Turns"),
                new Undo.Actions.PropertyAction(this, nameof(EnforceKind),
                  Undo.Effects.ExpireSolution, true));
              EnforceKind = 0;
            }
            Expire();
            Document?.Solution.Start();
          });

        modifierBar.AddSpacer();

        // Reduction is independent of the unit kind. The early return skips the undo record when
        // the toggle reports the value already held.
        var toolReduceAngles = modifierBar.AddRadioToggle(
          reduceIcon, "Reduce Angles//Reduce all angles to at most one full turn.",
          ReduceAngles, arg => {
            if (ReduceAngles == arg) return;
            AddUndoRecord(new VerbNoun("Toggle", "Reduce Angles"),
              new Undo.Actions.PropertyAction(this, nameof(ReduceAngles),
                Undo.Effects.ExpireSolution, true));
            ReduceAngles = arg;
            Expire();
            Document?.Solution.Start();
          });

        toolDegrees.OnColour = OpenColor.Blue7;
        toolRadians.OnColour = OpenColor.Blue6;
        toolTurns.OnColour = OpenColor.Blue5;
        toolReduceAngles.OnColour = OpenColor.Blue4;

        toolDegrees.Optional = true;
        toolRadians.Optional = true;
        toolTurns.Optional = true;
        toolReduceAngles.Optional = true;

        panel.Add(new BarControl(modifierBar));
      }
    }

    /// <summary>
    /// At most one unit icon is appended, chosen by EnforceKind, followed by the reduce icon when
    /// ReduceAngles is set.
    /// </summary>
    protected override ModifierIcons AppendModifierIcons(ModifierIcons icons) {
      switch (EnforceKind) {
        case 1:
          icons = icons.Append(StandardIcons.ModifierAngleDegrees(),
            "Degrees", "Convert all angles in this parameter to degrees.");
          break;
        case 2:
          icons = icons.Append(StandardIcons.ModifierAngleRadians(),
            "Radians", "Convert all angles in this parameter to radians.");
          break;
        case 3:
          icons = icons.Append(StandardIcons.ModifierAngleTurns(),
            "Turns", "Convert all angles in this parameter to turns.");
          break;
      }
      if (ReduceAngles)
        icons = icons.Append(StandardIcons.ModifierReduceAngles(),
          "Reduce Angles", "Reduce all angles to at most one full turn.");
      return icons;
    }
    #endregion

    protected override IIcon IconInternal => StandardIcons.Parameters.Angle;

    /// <summary>
    /// 0 = none
    /// 1 = degrees
    /// 2 = radians
    /// 3 = turns
    /// </summary>
    public int EnforceKind { get; set; } = 0;

    public bool ReduceAngles { get; set; } = false;

    /// <summary>
    /// The tree is only rebuilt when it holds Angles and at least one modifier is active. In every
    /// case the same intermediate result object is returned.
    /// </summary>
    protected override SolutionData ProcessResult(Solution solution, SolutionData intermediateResult) {
      if (intermediateResult.Tree() is Tree<Angle> tree) {
        if (ReduceAngles || EnforceKind != 0) {
          var mods = new AngleModifiers(ReduceAngles, EnforceKind);
          // AngleModifiers.Modify is applied to each twig, converting every angle in it.
          tree = tree.ModifyTwigs(null, mods.Modify);

          intermediateResult.SetTree(tree);
        }
      }
      return intermediateResult;
    }

    /// <summary>
    /// Existing presets take priority. Otherwise a slider with one handle per non-null persistent
    /// angle is built.
    /// </summary>
    public override Control CreateValueControl() {
      if (Presets is not null && Presets.Count > 0)
        return base.CreateValueControl();

      var tree = PersistentData;
      // Edits are written back under the first persistent path, or under Path.Zero when there is
      // none.
      var path = Path.Zero;
      if (tree is not null && tree.PathCount > 0)
        path = tree.Paths[0];

      var first = tree?.NonNullItems.ToArray();
      decimal[] vals;
      if (first.IsNullOrEmpty()) {
        // With no persistent angles, the slider starts with four handles at 0, 45, 90 and 180
        // degrees.
        vals = new decimal[] { 0m, 45m, 90m, 180m };
      } else {
        // Angles are rounded to whole degrees with Math.Round's default half-to-even rule, then
        // passed through Maths.Wrap with bounds 0 and 360. For example, 90.5 becomes 90 and 91.5
        // becomes 92.
        vals = first.Convert(a => Maths.Wrap((decimal)Math.Round(a.Degrees), 0m, 360m));
      }

      // One id is created per control and shared by every undo record this slider makes.
      var runtimeId = Guid.NewGuid();

      // We create a custom value control for Angles that go from 0 to 360 degrees.
      var slider = new SliderControl(new UiNumber(0, 0m, 0m, 360m)) {
        Width = 200,
        Height = 24
      };
      slider.Slider.Format = "{0}°";

      slider.Values.Assign(vals);
      slider.SliderValueChanged += (sender, e) => {
        // With no handles, nothing is written.
        if (slider.Values.Count == 0) return;

        var pears = new System.Collections.Generic.List<Pear<Angle>>(slider.Values.Count);

        foreach (decimal val in slider.Values.AllValues)
          pears.Add(Garden.Pear(Angle.FromDegrees((double)val)));

        // The undo record is added before PersistentData is replaced, so the previous data can be
        // restored.
        AddUndoRecord(new VerbNoun("Set", "Angle"),
          new Undo.Actions.PersistentDataAction(this, runtimeId));

        // The new tree holds only the single chosen path. Persistent data on any other path is not
        // carried over.
        PersistentData = Garden.TreeFromPears(path, pears);

        Expire();
        Document?.Solution.Start();
      };

      return slider;
    }

    /// <summary>
    /// Holds the modifier settings captured at solve time, so later changes to the parameter's
    /// properties do not affect a running conversion.
    /// </summary>
    private sealed class AngleModifiers {
      private readonly bool _reduce;
      private readonly int _kind;

      public AngleModifiers(bool reduce, int kind) {
        _reduce = reduce;
        _kind = kind;
      }

      public Twig<Angle> Modify(Twig<Angle> twig) {
        return twig.Apply(Modify, null, CancellationToken.None);
      }

      /// <summary>
      /// Conversion happens only when the angle's kind differs from the target. Kind 0 leaves the
      /// unit unchanged, and reduction runs after any conversion.
      /// </summary>
      private Angle Modify(Angle angle) {
        switch (_kind) {
          case 1:
            if (angle.Kind != AngleKind.Degree)
              angle = Angle.FromDegrees(angle.Degrees);
            break;

          case 2:
            if (angle.Kind != AngleKind.Radian)
              angle = Angle.FromRadians(angle.Radians);
            break;

          case 3:
            if (angle.Kind != AngleKind.Turn)
              angle = Angle.FromTurns(angle.Turns);
            break;
        }

        if (_reduce)
          angle = angle.ReduceToFull();

        return angle;
      }
    }
  }
}
