/*
 * Decides, after each solution, whether a looping cluster should stop. It tests every incoming
 * tree against the single chosen Condition and publishes one boolean. The condition, the numeric
 * Variable and the Skip flag are kept both in fields and in CustomValues, and the property setters
 * keep the two in step. The input panel builds six bars of toggles whose callbacks record undo,
 * change Condition or Variable, expire the object and restart the solution. Continuation then
 * turns the completed boolean into Continue, BreakAfter or BreakBefore.
 */
using System;
using System.Diagnostics;
using Eto.Drawing;
using Grasshopper2.Components.Standard;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Imaging;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.Undo;
using GrasshopperIO;
using Rhino.UI;

namespace Grasshopper2.SpecialObjects;

[IoId("00000000-31fd-4297-94d9-d25bbe825eb5")]
[Author("JaneQ")]
public sealed class BreakLoop : Parameter<bool>
{
  /// <summary>
  /// The active test. Only one is selected at a time, and it is chosen through the panel's toggles.
  /// </summary>
  private Condition _condition;
  /// <summary>
  /// Threshold for the numeric comparisons. Rounded to an int, it is also the threshold for the
  /// item, leaf and path count conditions.
  /// </summary>
  private double _variable;
  /// <summary>
  /// When set, a break is reported as BreakBefore instead of BreakAfter in Continuation. It does
  /// not affect the computed boolean.
  /// </summary>
  private bool _skip;

  /// <summary>
  /// A new instance breaks on a single true value, uses a variable of 1, and marks its input as
  /// allowed to be missing.
  /// </summary>
  public BreakLoop()
    : base(new Nomen("Loop Break", "Terminate a looping cluster. Place this object inside a looping cluster to stop iterations.", "Params", "Util",
      10, Rank.Obscure),
      Access.Tree)
  {
    _skip = false;
    _variable = 1;
    _condition = Condition.OneTrue;
    Requirement = Requirement.MayBeMissing;

    // Presets give quick false and true values for the parameter's own data.
    Presets.Add("Continue", "Continue to the next iteration.", false);
    Presets.Add("Break", "Break the iterative process.", true);
  }

  /// <summary>
  /// Restores the three settings from the CustomValues keys written by the property setters. When a
  /// key is absent it falls back to false, 1.0 and the integer 2. Condition is stored as an int and
  /// cast back. Requirement is not read back, so it is set again here.
  /// </summary>
  public BreakLoop(IReader reader)
    : base(reader)
  {
    _skip = CustomValues.Get("Skip", false);
    _variable = CustomValues.Get("Variable", 1.0);
    _condition = (Condition)CustomValues.Get("Condition", 2);
    Requirement = Requirement.MayBeMissing;
  }

  protected override IAttributes CreateAttributes()
  {
    return base.CreateAttributes();
  }

  /// <summary>
  /// Each setter also writes its value to CustomValues, which is what the reading constructor
  /// loads. Assigning the field alone would not carry the setting over.
  /// </summary>
  public Condition Condition
  {
    get => _condition;
    set { _condition = value; CustomValues.Set("Condition", (int)value); }
  }

  public double Variable
  {
    get => _variable;
    set { _variable = value; CustomValues.Set("Variable", value); }
  }

  public bool Skip
  {
    get => _skip;
    set { _skip = value; CustomValues.Set("Skip", value); }
  }

  public override void AppendToInputPanel(InputPanel panel)
  {
    AppendUserNameInput(panel);
    AppendStateInput(panel, enabledState: true, displayState: true);

    AppendConditionInput(panel);
  }

  /// <summary>
  /// Builds six bars: the boolean rules plus Skip, then item counts, leaf counts, path counts, tree
  /// state, and numeric comparisons with a button that shows Variable. The local functions below
  /// capture the bars array and walk every bar, so all six entries are expected to be set before
  /// any toggle callback runs.
  /// </summary>
  private void AppendConditionInput(InputPanel panel)
  {
    Bar[] bars = new Bar[6];
    using (panel.BeginCategory("Break Condition"))
    {
      #region Icons

      IIcon oneTrue = AbstractIcon.FromName("BreakOne");
      IIcon mostTrue = AbstractIcon.FromName("BreakMost");
      IIcon allTrue = AbstractIcon.FromName("BreakAll");
      IIcon skip = AbstractIcon.FromName("LoopSkip");

      #endregion

      #region Nomina

      Nomen nomenOneTrue = new Nomen("Break when One", "A single true value will break the loop.", "Values", "Values");
      Nomen nomenMostTrue = new Nomen("Break when Most", "Loop will break if the true values outnumber the false values.", "Values", "Values");
      Nomen nomenAllTrue = new Nomen("Break when All", "All values must be true for the loop to break.", "Values", "Values");
      Nomen nomenSkip = new Nomen("Skip", "Do not record values collected during a broken iteration.");

      #endregion

      #region Bar 0: Boolean Condition

      var boolOneTrue = BoolRadioElement(oneTrue, nomenOneTrue, Condition.OneTrue, OpenColor.Blue1);
      var boolMostTrue = BoolRadioElement(mostTrue, nomenMostTrue, Condition.MostTrue, OpenColor.Blue1);
      var boolAllTrue = BoolRadioElement(allTrue, nomenAllTrue, Condition.AllTrue, OpenColor.Blue1);
      // Skip is an independent toggle, outside the condition group. Its undo record only expires
      // layout, since Skip is read by Continuation and not by CollectFromSources.
      var boolSkip = new RadioToggle(skip, nomenSkip, Skip, bSkip =>
      {
        // Callbacks that leave the value unchanged return early, so no empty undo record is added.
        if (Skip == bSkip) return;
        AddUndoRecord(new VerbNoun("Toggle", "Break Skip"), new Undo.Actions.PropertyAction(this, nameof(Skip), Undo.Effects.ExpireLayout));
        Skip = bSkip;
      })
      { OnColour = OpenColor.Yellow8 };

      bars[0] = panel.AddBar(true, 24,
        boolOneTrue, boolMostTrue, boolAllTrue, Spacer.Default(), boolSkip
      );

      #endregion

      #region Bar 1: Item Count

      Nomen nomenItemsEqual = new Nomen("Exact Item Count", "The loop will break if there are exactly N items in the connected tree.", "Items",
        "Items");
      Nomen nomenItemsOther = new Nomen("Different Item Count", "The loop will break if there are not exactly N items in the connected tree.",
        "Items", "Items");
      Nomen nomenItemsFalter = new Nomen("Smaller Item Count", "The loop will break if there are fewer than N items in the connected tree.", "Items",
        "Items");
      Nomen nomenItemsExceed = new Nomen("Larger Item Count", "The loop will break if there are more than N items in the connected tree.", "Items",
        "Items");

      var itemsEqual =
        BoolRadioElement(AbstractIcon.FromName("BreakItemEqualY"), nomenItemsEqual, Condition.ItemsEqual,
          OpenColor.Blue1);
      var itemsDiffer =
        BoolRadioElement(AbstractIcon.FromName("BreakItemEqualN"), nomenItemsOther, Condition.ItemsOther,
          OpenColor.Blue1);
      var itemsSmaller =
        BoolRadioElement(AbstractIcon.FromName("BreakItemFalter"), nomenItemsFalter, Condition.ItemsFalter,
          OpenColor.Blue1);
      var itemsLarger =
        BoolRadioElement(AbstractIcon.FromName("BreakItemExceed"), nomenItemsExceed, Condition.ItemsExceed,
          OpenColor.Blue1);
      bars[1] = panel.AddBar(true, 24,
        itemsEqual,
        itemsDiffer,
        Spacer.Default("Items"),
        itemsSmaller,
        itemsLarger
      );

      #endregion

      #region Bar 2: Leaf Count

      Nomen nomenLeavesEqual = new Nomen("Exact Leaf Count", "The loop will break if there are exactly N leaves in the connected tree.", "Leaves",
        "Leaves");
      Nomen nomenLeavesOther = new Nomen("Different Leaf Count", "The loop will break if there are not exactly N leaves in the connected tree.",
        "Leaves", "Leaves");
      Nomen nomenLeavesFalter = new Nomen("Smaller Leaf Count", "The loop will break if there are fewer than N leaves in the connected tree.",
        "Leaves", "Leaves");
      Nomen nomenLeavesExceed = new Nomen("Larger Leaf Count", "The loop will break if there are more than N leaves in the connected tree.",
        "Leaves", "Leaves");

      var leafEqual =
        BoolRadioElement(AbstractIcon.FromName("BreakLeafEqualY"), nomenLeavesEqual, Condition.LeavesEqual,
          OpenColor.Blue1);
      var leafDiffer =
        BoolRadioElement(AbstractIcon.FromName("BreakLeafEqualN"), nomenLeavesOther, Condition.LeavesOther,
          OpenColor.Blue1);
      var leafSmaller =
        BoolRadioElement(AbstractIcon.FromName("BreakLeafFalter"), nomenLeavesFalter, Condition.LeavesFalter,
          OpenColor.Blue1);
      var leafLarger =
        BoolRadioElement(AbstractIcon.FromName("BreakLeafExceed"), nomenLeavesExceed, Condition.LeavesExceed,
          OpenColor.Blue1);
      bars[2] = panel.AddBar(true, 24,
        leafEqual,
        leafDiffer,
        Spacer.Default("Leaves"),
        leafSmaller,
        leafLarger
      );

      #endregion

      #region Bar 3: Path Count

      Nomen nomenPathsEqual = new Nomen("Exact Path Count", "The loop will break if there are exactly N paths in the connected tree.", "Paths",
        "Paths");
      Nomen nomenPathsOther = new Nomen("Different Path Count", "The loop will break if there are not exactly N paths in the connected tree.",
        "Paths", "Paths");
      Nomen nomenPathsFalter = new Nomen("Smaller Path Count", "The loop will break if there are fewer than N paths in the connected tree.", "Paths",
        "Paths");
      Nomen nomenPathsExceed = new Nomen("Larger Path Count", "The loop will break if there are more than N paths in the connected tree.", "Paths",
        "Paths");

      var pathEqual =
        BoolRadioElement(AbstractIcon.FromName("BreakPathEqualY"), nomenPathsEqual, Condition.PathsEqual,
          OpenColor.Blue1);
      var pathDiffer =
        BoolRadioElement(AbstractIcon.FromName("BreakPathEqualN"), nomenPathsOther, Condition.PathsOther,
          OpenColor.Blue1);
      var pathSmaller =
        BoolRadioElement(AbstractIcon.FromName("BreakPathFalter"), nomenPathsFalter, Condition.PathsFalter,
          OpenColor.Blue1);
      var pathLarger =
        BoolRadioElement(AbstractIcon.FromName("BreakPathExceed"), nomenPathsExceed, Condition.PathsExceed,
          OpenColor.Blue1);
      bars[3] = panel.AddBar(true, 24,
        pathEqual,
        pathDiffer,
        Spacer.Default("Paths"),
        pathSmaller,
        pathLarger
      );

      #endregion

      #region Bar 4: State Condition

      Nomen nomenEmptyTree = new Nomen("Empty Tree", "The loop will break if the connected tree is empty.", "State", "State");
      Nomen nomenEmptyTwig = new Nomen("Empty Twig", "The loop will break if the connected tree contains empty twigs.", "State", "State");
      Nomen nomenAnyNulls = new Nomen("Any Nulls", "The loop will break if the connected tree contains any null values.", "State", "State");
      Nomen nomenAnyInvalids = new Nomen("Any Invalids", "The loop will break if the connected tree contains any invalid values.", "State", "State");

      var stateEmptyTree = BoolRadioElement(AbstractIcon.FromName("BreakEmptyTree"), nomenEmptyTree, Condition.EmptyTree, OpenColor.Blue1);
      var stateEmptyTwig = BoolRadioElement(AbstractIcon.FromName("BreakEmptyTwig"), nomenEmptyTwig, Condition.EmptyTwig, OpenColor.Blue1);
      var stateAnyNulls = BoolRadioElement(AbstractIcon.FromName("BreakAnyNulls"), nomenAnyNulls, Condition.AnyNulls, OpenColor.Blue1);
      var stateAnyInvalids = BoolRadioElement(AbstractIcon.FromName("BreakAnyInvalids"), nomenAnyInvalids, Condition.AnyInvalids, OpenColor.Blue1);

      bars[4] = panel.AddBar(true, 24,
        stateEmptyTree,
        stateEmptyTwig,
        Spacer.Default("State"),
        stateAnyNulls,
        stateAnyInvalids
      );
      #endregion

      #region Bar 5: Numeric Condition

      #region Nomina

      Nomen nomenNumberFalters = new Nomen("Less Than", "The loop will break if the connected tree contains a number less than the variable.", "Numeric", "Numeric");
      Nomen nomenNumberExceeds = new Nomen("Greater Than", "The loop will break if the connected tree contains a number greater than the variable.", "Numeric", "Numeric");
      // The button caption is the current Variable with at most four decimals. For example, 2.5
      // shows as "2.5" and 1.23456 shows as "1.2346".
      Nomen nomenNumber = new Nomen(Variable.ToString("0.####"), "The value used in all numeric conditionals", "Numeric", "Numeric");
      #endregion

      var numberFalters = BoolRadioElement(AbstractIcon.FromName("BreakNumericFalter"), nomenNumberFalters, Condition.NumberFalters, OpenColor.Blue1);
      var numberExceeds = BoolRadioElement(AbstractIcon.FromName("BreakNumericExceed"), nomenNumberExceeds, Condition.NumberExceeds, OpenColor.Blue1);

      // Custom click handler for text button
      PushButton button = new PushButton(icon: null, nomenNumber, EnterNumber);
      // Gives the number button the same minimum width as a toggle.
      button.SetSizeLimits(numberExceeds.MinimumWidth, button.MaximumWidth);

      bars[5] = panel.AddBar(true, 24,
        numberFalters,
        numberExceeds,
        Spacer.Default("Numeric"),
        button
      );

      #endregion

      // Asks for a new Variable. Cancelling the dialog or entering the same value changes nothing.
      // The undo record is added before Variable is assigned so it can hold the old value. The
      // button caption is then refreshed, the object expired and a regular solution started.
      void EnterNumber()
      {
        double number = Variable;

        if (!Dialogs.ShowNumberBox("Numeric Conditional", "Set the numeric value used in conditionals involving numeric comparisons.", ref number))
          return;

        if (Variable.Equals(number)) return; // No change

        AddUndoRecord(new VerbNoun("Change", "Number"), new Undo.Actions.CustomValueAction(this, "Variable", Undo.Effects.ExpireSolution));

        Variable = number;
        // The PushButton in bar 5 carries the number, so its text is overridden in place rather
        // than rebuilding the panel.
        foreach (BarItem button in bars[5].Elements)
        {
          if (button is PushButton) // There is only one button we belive
            button.OverrideText(Variable.ToString("0.####"));
        }
        Expire();
        Document?.Solution.Start(SolutionMode.Regular);
      }

      // Makes the toggles of all bars act as one radio group. Every RadioToggle except Skip whose
      // icon instance differs from the clicked one is switched off. This visual reset runs even
      // when the condition is unchanged. Only a real change records undo, updates Condition and
      // restarts the solution.
      void RadioToggleAction(Condition condition, IIcon icon)
      {
        // Disable all other radio buttons
        foreach (Bar bar in bars)
        {
          foreach (BarItem element in bar.Elements)
          {
            // Skip is recognised by its name, so it keeps its own state.
            if (element.Nomen.Name == "Skip") continue;

            RadioToggle toggle = element as RadioToggle;
            if (toggle is not null && element.Icon != icon)
              toggle.SetState(false);
          }
        }

        if (Condition == condition) return;

        AddUndoRecord(new VerbNoun("Change", "Condition"), new Undo.Actions.CustomValueAction(this, "Condition", Undo.Effects.ExpireSolution));

        Condition = condition;
        Expire();
        Document?.Solution.Start(SolutionMode.Regular);
      }

      // Creates a toggle that starts on when it matches the current Condition. Turning a toggle
      // off is ignored, so the condition only changes when another toggle is switched on.
      RadioToggle BoolRadioElement(IIcon icon, Nomen nomen, Condition condition, Color colour)
      {
        return new RadioToggle(icon, nomen, Condition == condition, s =>
        {
          if (!s) return;
          RadioToggleAction(condition, icon);
        }) { OnColour = colour };
      }
    }
  }

  protected override void ExpireAllRecipients()
  {
    base.ExpireAllRecipients();
  }

  /// <summary>
  /// Tests each source tree against the current Condition and Variable, which are read once into
  /// locals. It emits a one-item boolean tree that becomes true as soon as any source meets the
  /// condition. With no sources, a single empty tree is tested instead. For example, EmptyTree then
  /// gives true, and ItemsFalter with Variable 1 gives true because 0 &lt; 1.
  /// </summary>
  protected override SolutionData CollectFromSources(Solution solution, CallStack stack, Guid[] inputs)
  {
    ITree[] sources = GetAllSourceTrees(solution, stack, inputs);

    // The elapsed time is handed to SolutionData along with the result.
    Stopwatch sw = Stopwatch.StartNew();

    if (sources.IsNullOrEmpty()) sources = [Garden.ITreeEmpty()];

    bool state = false;
    double variable = Variable;
    Condition condition = Condition;

    foreach (ITree tree in sources)
    {
      if (BreakOnCondition(tree, condition, variable))
      {
        state = true;
        break;
      }
    }

    Tree<bool> result = Garden.TreeFromList<bool>([state]);
    
    return SolutionData.FromData(solution.Id, sw.Elapsed, result);
  }

  /// <summary>
  /// Ensures a single boolean even when the intermediate tree is null or has no paths. EmptyTree
  /// gives true, and every other condition gives false, because new bool[1] holds false.
  /// </summary>
  protected override SolutionData ProcessResult(Solution solution, SolutionData intermediateResult)
  {
    ITree tree = intermediateResult.Tree();
    if (tree is null || tree.PathCount == 0)
    {
      // Special case - if we're checking for an empty tree, report a true value.
      if (Condition == Condition.EmptyTree)
        intermediateResult.SetTree(Garden.TreeFromList<bool>([true]));
      else
        intermediateResult.SetTree(Garden.TreeFromList<bool>(new bool[1]));
    }

    return intermediateResult;
  }

  /// <summary>
  /// Returns Continue until the solution has completed and holds exactly one item in a
  /// Tree&lt;bool&gt;. After that, a true value breaks: BreakBefore when Skip is set, BreakAfter
  /// otherwise. Any other data shape or an unfinished phase yields Continue.
  /// </summary>
  public LoopContinuation Continuation
  {
    get
    {
      ObjectSolutionState state = State;
      if (state is null || state.Phase != Phase.Completed) return LoopContinuation.Continue;

      // Make sure the solution result is the right type, should be a single boolean value in the tree
      if (state.Data?.Tree() is not Tree<bool> { ItemCount: 1 } bTree) return LoopContinuation.Continue;

      return bTree.Twigs[0][0].Item ? (Skip ? LoopContinuation.BreakBefore : LoopContinuation.BreakAfter) : LoopContinuation.Continue;
    }
  }

  /// <summary>
  /// A null tree is treated as empty. Count conditions compare against Variable rounded by
  /// Math.Round's default to-even rule, so 2.5 becomes 2 and 3.5 becomes 4. ItemsFalter with
  /// Variable 2.5 therefore breaks only for 0 or 1 items. The numeric comparisons use the unrounded
  /// value, and an unlisted condition never breaks.
  /// </summary>
  private static bool BreakOnCondition(ITree tree, Condition condition, double number)
  {
    if (tree is null) tree = Garden.ITreeEmpty();
    int num = (int)Math.Round(number);

    switch (condition)
    {
      case Condition.OneTrue:
      case Condition.AllTrue:
      case Condition.MostTrue:
        return BreakOnBooleanTree(tree, condition);

      case Condition.EmptyTree:
        return tree.PathCount == 0;

      // Breaks if at least one twig has no leaves. A tree with no twigs returns false.
      case Condition.EmptyTwig:
        foreach (ITwig twig in tree.AllTwigs)
        {
          if (twig.LeafCount == 0) return true;
        }

        return false;

      case Condition.AnyNulls:
        return tree.NullCount > 0;

      // Items whose type has no assistant are never counted as invalid. Only an assistant whose
      // Test fails causes a break.
      case Condition.AnyInvalids:
        foreach (object item in tree.NonNullItems)
        {
          ITypeAssistant guide = TypeAssistantServer.FindByValue(item);
          if (guide is not null && !guide.Test(item)) return true;
        }

        return false;

      // Only int and double items are compared, and other item types are ignored. For example,
      // with Variable 2.5 an int 2 breaks, while a float 1 does not.
      case Condition.NumberFalters:
        foreach (object item in tree.NonNullItems)
        {
          if (item is int i && i < number) return true;
          if (item is double d && d < number) return true;
        }

        return false;

      // Same rules as NumberFalters, with the comparison reversed.
      case Condition.NumberExceeds:
        foreach (object item in tree.NonNullItems)
        {
          if (item is int i && i > number) return true;
          if (item is double d && d > number) return true;
        }

        return false;

      case Condition.ItemsEqual:
        return tree.ItemCount == num;
      case Condition.ItemsOther:
        return tree.ItemCount != num;
      case Condition.ItemsFalter:
        return tree.ItemCount < num;
      case Condition.ItemsExceed:
        return tree.ItemCount > num;

      case Condition.LeavesEqual:
        return tree.LeafCount == num;
      case Condition.LeavesOther:
        return tree.LeafCount != num;
      case Condition.LeavesFalter:
        return tree.LeafCount < num;
      case Condition.LeavesExceed:
        return tree.LeafCount > num;

      case Condition.PathsEqual:
        return tree.PathCount == num;
      case Condition.PathsOther:
        return tree.PathCount != num;
      case Condition.PathsFalter:
        return tree.PathCount < num;
      case Condition.PathsExceed:
        return tree.PathCount > num;

      default:
        return false;
    }
  }

  /// <summary>
  /// Returns false when the tree cannot be converted to booleans. Null items are skipped by all
  /// three rules.
  /// </summary>
  private static bool BreakOnBooleanTree(ITree tree, Condition condition)
  {
    Tree<bool> bools = tree.TryConvert<bool>();
    if (bools is null) return false;
    switch (condition)
    {
      // An empty or all-null tree gives false here.
      case Condition.OneTrue:
        foreach (bool b in bools.NonNullItems)
        {
          if (b) return true;
        }

        return false;
      // An empty or all-null tree gives true here, because no false value is found.
      case Condition.AllTrue:
        foreach (bool b in bools.NonNullItems)
        {
          if (!b) return false;
        }

        return true;
      case Condition.MostTrue:
        int trueCount = 0;
        int falseCount = 0;
        foreach (bool b in bools.NonNullItems)
        {
          if (b) trueCount++;
          else falseCount++;
        }

        // Ties break, and an empty tree breaks too (0 >= 0). For example, 2 true and 2 false
        // returns true, while 1 true and 2 false returns false.
        return trueCount >= falseCount;
      default:
        return false;
    }
  }
}
