/*
 * Covers aligning text on a decimal point, a single-colour hatch fill, clearing a slider control's
 * slider, storing a colour property undo action, and redo and pruning in a branching undo history.
 * LogAction is an action with no effects that writes each undo and redo into a shared list, so
 * tests can see which steps ran and in what order. Swatch is a minimal document object with a
 * colour property and null or empty members, used as the target of a property action.
 */
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Skinning;
using Grasshopper2.UI.Slider;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using GrasshopperIO;

namespace Grasshopper2Tests
{
  /// <summary>Alignment, fills, sliders and the undo history.</summary>
  public class ToolbarAndUndoTests
  {
    public ToolbarAndUndoTests() => Core.Start();

    [Fact]
    public void AlignedWholeNumberEndsWhereThePointIs()
    {
      var whole = new StringSequence("12");
      var fraction = new StringSequence("1.5");

      StringSequence.Align('.', ' ', whole, fraction);

      // Both become four characters wide with the dot column aligned: 12 has no dot, so it is
      // placed as if one followed it and padded on the right, while 1.5 is padded on the left.
      Assert.Equal("12  ", whole[0]);
      Assert.Equal(" 1.5", fraction[0]);
    }

    [Fact]
    public void SingleColourHatchIsAssigned()
    {
      Assert.True(FillDescription.Hatched(Colors.Red, 0.5f).IsAssigned);
    }

    [Fact]
    public void DetachingTheSliderOfASliderControlDoesNotThrow()
    {
      var control = new SliderControl();

      control.Slider = null;

      Assert.Null(control.Slider);
    }

    [Fact]
    public void ColourPropertyUndoStoresAndReadsBack()
    {
      var swatch = new Swatch { Tint = Colors.Red };
      var action = new PropertyAction(swatch, nameof(Swatch.Tint));

      var node = GrasshopperIO.DataBase.Node.Create();
      // The colour is stored into a node, then a second action rebuilt from that node stores
      // again; red must survive both round trips under the UndoValue key.
      action.Store(node);
      var again = GrasshopperIO.DataBase.Node.Create();
      new PropertyAction(node).Store(again);

      Assert.Equal(Colors.Red, again.EtoColor("UndoValue"));
    }

    [Fact]
    public void RedoingASideBranchWithEverythingUndoneRedoesOnlyThatBranch()
    {
      var log = new List<string>();
      var history = Document.NewInactiveDocument().Undo;
      // Doing B after undoing A leaves A as a side branch of the root; B is then undone too, so
      // nothing is applied, and the log is cleared so only the redo shows.
      history.Do(("Step", "A"), new LogAction("A", log));
      history.Undo();
      history.Do(("Step", "B"), new LogAction("B", log));
      history.Undo();
      log.Clear();

      var a = history.Root.SecondaryChildren.Single();
      // Redoing side branch A must run A's redo alone, with no other undo or redo.
      history.Redo(a);

      Assert.Equal(new[] { "redo A" }, log);
    }

    [Fact]
    public void PruningRemovesSideBranchesBelowASingleChildRoot()
    {
      var log = new List<string>();
      var history = Document.NewInactiveDocument().Undo;
      history.Do(("Step", "A"), new LogAction("A", log));
      // After A, B, undo and C, both B and C hang below A, which is the root's only child; pruning
      // must leave A with a single child.
      history.Do(("Step", "B"), new LogAction("B", log));
      history.Undo();
      history.Do(("Step", "C"), new LogAction("C", log));

      history.Prune();

      Assert.Single(history.Root.PrimaryChild.Children);
    }

    private sealed class LogAction : Action
    {
      private readonly string _name;
      private readonly List<string> _log;

      public LogAction(string name, List<string> log) : base(Effects.None)
      {
        _name = name;
        _log = log;
      }

      protected override void PerformUndoInternal(Document doc) => _log.Add("undo " + _name);
      protected override void PerformRedoInternal(Document doc) => _log.Add("redo " + _name);
    }

    private sealed class Swatch : DocumentObject
    {
      public Swatch() : base(new Nomen("Swatch", "A colour for the undo test.")) { }

      public Color Tint { get; set; }

      /// <summary>
      /// Null attributes, state and connectivity are all these tests need, since they only read and
      /// write Tint through property actions.
      /// </summary>
      protected override IAttributes CreateAttributes() => null;
      public override ObjectSolutionState State => null;
      public override void Expire() { }
      public override SolutionData Compute(Solution solution, CallStack stack) => null;
      public override IObjectConnectivity Connectivity => null;
    }
  }
}
