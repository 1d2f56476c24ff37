/*
 * Parameter holding trees of Vector3d values, with two optional modifiers that unitise or reverse
 * them. The flags are saved only when on and are toggled from radio buttons in the input panel.
 * Each toggle adds an undo record and starts a fresh solution. Active flags show as modifier icons
 * and are applied to each solved tree in ProcessResult, while display draws every vector in the
 * tree.
 */
using GrasshopperIO;
using Grasshopper2.Doc;
using Grasshopper2.Display;
using Grasshopper2.UI;
using Rhino.Geometry;
using Grasshopper2.Undo;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Icon;
using Grasshopper2.Data;
using System.Threading;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Undo.Actions;
using Action=System.Action;

namespace Grasshopper2.Parameters.Standard
{
  [IoId("00000000-C5EA-463A-858D-80BB00893BAE"), Author("ObleDor")]
  public class VectorParameter : BakeAwareParameter<Vector3d>
  {
    public VectorParameter() : base(new Nomen("Vector", "Vector. A direction and a magnitude aligned with the world Cartesian axes in three-dimensional space.", "Params", "Geometric", 0, Rank.Vital, null), Access.Tree)
    {
    }

    public VectorParameter(Nomen nomen, Access access = Access.Tree) : base(nomen, access)
    {
    }

    public VectorParameter(string name, string userName, string info, Access access = Access.Tree) : base(name, userName, info, access)
    {
    }

    /// <summary>
    /// A missing key leaves its flag false, which matches Store writing a key only when its flag is
    /// on.
    /// </summary>
    public VectorParameter(IReader reader) : base(reader)
    {
      if (reader.HasItem("UnitiseVectors"))
        UnitiseVectors = reader.Boolean("UnitiseVectors");

      if (reader.HasItem("ReverseVectors"))
        ReverseVectors = reader.Boolean("ReverseVectors");
    }

    /// <summary>
    /// The flags are written before the base data, and only when true.
    /// </summary>
    public override void Store(IWriter writer)
    {
      if (UnitiseVectors)
        writer.Boolean("UnitiseVectors", true);
      if (ReverseVectors)
        writer.Boolean("ReverseVectors", true);

      base.Store(writer);
    }

    protected override IIcon IconInternal => StandardIcons.Parameters.Vector;

    public override bool DisplayCapable => true;

    protected override void CreateDisplayFromTree(Tree<Vector3d> tree, DisplayBag bag, CancellationToken token)
    {
      bag.AddVectors(tree.AllPears);
    }

    protected override void AppendCustomModifiers(InputPanel panel)
    {
      using (panel.BeginCategory("Modifiers"))
      {
        var bar = new Bar();
        bar.Style = bar.Style.WithoutCategories();
        var icon1 = StandardIcons.ModifierUnitise();
        var icon2 = StandardIcons.ModifierFlipVector();
        // Each toggle ignores clicks that leave the flag unchanged and records an undo step before
        // the assignment. It then expires the parameter and, if the parameter sits in a document,
        // starts a solution so the new setting takes effect.
        var btn1 = bar.AddRadioToggle(icon1, (Nomen)"Unitise//Unitise the length of all vectors in this parameter.", UnitiseVectors, arg =>
        {
          if (UnitiseVectors == arg)
            return;

          AddUndoRecord(new VerbNoun("Toggle", "Unitise Vectors"), new PropertyAction(this, nameof(UnitiseVectors), Effects.ExpireSolution, true));

          UnitiseVectors = arg;

          Expire();
          Document?.Solution.Start();
        });

        var btn2 = bar.AddRadioToggle(icon2, (Nomen)"Flip//Invert the direction of all vectors in this parameter.", ReverseVectors, arg =>
        {
          if (ReverseVectors == arg)
            return;

          AddUndoRecord(new VerbNoun("Toggle", "Flip Vectors"), new PropertyAction(this, nameof(ReverseVectors), Effects.ExpireSolution, true));

          ReverseVectors = arg;

          Expire();
          Document?.Solution.Start();
        });

        bar.AddSpacer(null, null);
        bar.AddSpacer(Nomen.Empty, 24, 0x3fffffff);
        bar.AddSpacer(Nomen.Empty, 24, 0x3fffffff);
        // The two toggles get neighbouring blue shades when on.
        btn1.OnColour = OpenColor.Blue7;
        btn2.OnColour = OpenColor.Blue6;

        panel.Add(new BarControl(bar));
      }
    }

    protected override ModifierIcons AppendModifierIcons(ModifierIcons icons)
    {
      // Adds one icon per active flag, unitise first.
      if (UnitiseVectors)
        icons = icons.Append(StandardIcons.ModifierUnitise(), "Unitise Vectors", "Scale all vectors in this parameter to have unit length.");
      if (ReverseVectors)
        icons = icons.Append(StandardIcons.ModifierFlipVector(), "Flip Vectors", "Reverse the direction of all vectors.");

      return icons;
    }

    public bool UnitiseVectors { get; set; }
    public bool ReverseVectors { get; set; }

    /// <summary>
    /// Rewrites the tree only when it is a vector tree and at least one flag is on; otherwise the
    /// intermediate result passes through unchanged. With both flags, each vector is unitised and
    /// then negated, so (3,0,4) becomes (0.6,0,0.8) and then (-0.6,0,-0.8).
    /// </summary>
    protected override SolutionData ProcessResult(Solution solution, SolutionData intermediateResult)
    {
      var tree = intermediateResult.Tree() as Tree<Vector3d>;
      if (tree != null)
      {
        if (UnitiseVectors && ReverseVectors)
        {
          tree = tree.ConvertItems(v =>
          {
            // Unitize changes the lambda's own copy of the struct, and that copy is what gets
            // returned.
            v.Unitize();
            return -v;
          }, null, solution.Token);

          intermediateResult.SetTree(tree);
        }
        else if (UnitiseVectors)
        {
          tree = tree.ConvertItems(v =>
          {
            v.Unitize();
            return v;
          }, null, solution.Token);

          intermediateResult.SetTree(tree);
        }
        else if (ReverseVectors)
        {
          // Reversing alone only negates and keeps the length, so (3,0,4) becomes (-3,0,-4).
          tree = tree.ConvertItems(v => -v, null, solution.Token);

          intermediateResult.SetTree(tree);
        }
      }

      return intermediateResult;
    }
  }
}
