/*
 * Pads every connected tree so that branches at the same index, across all inputs, end up with the
 * same number of paths and the same leaf counts. Inputs and outputs come in pairs at the same
 * index: they are created and removed together and renamed by VariableParameterMaintenance. The
 * chosen expansion mechanism lives in _mechanism and is mirrored into CustomValues under
 * "ExpandMethod", so both constructors can restore it. The eight radio toggles in the input panel
 * change it through the Mechanism property, which expires the solution. Process reads all trees,
 * computes a target leaf count for each branch index, and writes each tree back expanded with that
 * mechanism.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Eto.Drawing;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;

using GrasshopperIO;

namespace DataComponents.List
{
  [IoId("00000000-360e-41f5-bf4b-b5331275ebd1")]
  [Author("JaneDoe")]
  public sealed class LongestList : Component
  {
    public LongestList()
      : base(new Nomen(
               "Longest List",
               "Expand lists in a collection until they are all equally long.",
               "Data", "List",
               5,
               Rank.Normal))
    {
      // Reads the stored mechanism as an int under the same key the Mechanism setter writes,
      // falling back to RepeatTrailing when nothing is stored.
      _mechanism = (ExpandMethod)CustomValues.Get("ExpandMethod", (int)ExpandMethod.RepeatTrailing);
    }
    public LongestList(IReader reader)
      : base(reader)
    {
      _mechanism = (ExpandMethod)CustomValues.Get("ExpandMethod", (int)ExpandMethod.RepeatTrailing);

      // Restored parameters are forced back to tree access, matching AddInputs and
      // DoCreateParameter, because Process reads and writes whole trees. Parameters that are not
      // an AbstractParameter keep whatever access they were read with.
      foreach (IParameter p in Parameters.Inputs)
        if (p is AbstractParameter abP)
          abP.OverrideAccess(Access.Tree);
      foreach (IParameter p in Parameters.Outputs)
        if (p is AbstractParameter abP)
          abP.OverrideAccess(Access.Tree);
    }

    /// <summary>
    /// Starts with two unnamed pairs; VariableParameterMaintenance fills in their names,
    /// descriptions and fallback letters.
    /// </summary>
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric(
        string.Empty,
        string.Empty,
        string.Empty,
        Access.Tree);
      inputs.AddGeneric(
        string.Empty,
        string.Empty,
        string.Empty,
        Access.Tree);
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric(
        string.Empty,
        string.Empty,
        string.Empty,
        Access.Tree);
      outputs.AddGeneric(
        string.Empty,
        string.Empty,
        string.Empty,
        Access.Tree);
    }

    /// <summary>
    /// Any side and index may gain a parameter, because DoCreateParameter always adds an input and
    /// an output together at the same index.
    /// </summary>
    public override bool CanCreateParameter(Side side, int index)
    {
      return true;
    }
    /// <summary>
    /// Removal is allowed while at least one input exists, whatever the side. With no inputs left,
    /// CountIn is zero and Process produces nothing.
    /// </summary>
    public override bool CanRemoveParameter(Side side, int index)
    {
      return Parameters.InputCount > 0;
    }
    /// <summary>
    /// The side argument is ignored. The input and the output are inserted at the same index and
    /// recorded into the same undo list, so input i stays paired with output i.
    /// </summary>
    public override void DoCreateParameter(Side side, int index, ActionList undo)
    {
      Parameters.AddInput(new GenericParameter(string.Empty, string.Empty, string.Empty, Access.Tree), index, undo);
      Parameters.AddOutput(new GenericParameter(string.Empty, string.Empty, string.Empty, Access.Tree), index, undo);
    }
    public override void DoRemoveParameter(Side side, int index, ActionList undo)
    {
      // Both sides lose the entry at index, so the pairing stays aligned and both removals undo
      // together.
      Parameters.RemoveInput(index, undo);
      Parameters.RemoveOutput(index, undo);
    }

    /// <summary>
    /// Renames every pair by its position, so the ordinal names stay consecutive after a pair is
    /// inserted or removed in the middle.
    /// </summary>
    public override void VariableParameterMaintenance()
    {
      int count = Parameters.InputCount;

      // Builds one letter label per pair; indexing alpha[i] below relies on the sequence yielding
      // at least count labels.
      string[] alpha = Prose.LabelSequence("{0}", "ABCDEFGHIJKLMNOPQRSTUVWXYZ").Take(count).ToArray();

      for (int i = 0; i < count; ++i)
      {
        string list = (i + 1).ToEnglishOrdinal();
        Parameters.Input(i).ModifyNameAndInfo(list + " List", list + " list to expand.");
        Parameters.Output(i).ModifyNameAndInfo(list + " List", list + " expanded list.");

        Parameters.Input(i).FallbackName = alpha[i];
        Parameters.Output(i).FallbackName = alpha[i];
        // Inputs may be left unconnected. Process then receives a null tree for that index and
        // sets no data on the matching output.
        Parameters.Input(i).Requirement = Requirement.MayBeMissing;
      }
    }

    public override void AppendToInputPanel(InputPanel panel)
    {
      base.AppendToInputPanel(panel);

      AppendExpansionToPanel(panel);
    }

    void AppendExpansionToPanel(InputPanel panel)
    {
      // All eight toggles are declared before any is built, so every callback and SetOthersFalse
      // can capture all eight variables, including those assigned later.
      var optRepeat1 = default(RadioToggle);
      var optRepeat2 = default(RadioToggle);
      var optRepeat3 = default(RadioToggle);
      var optRepeat4 = default(RadioToggle);

      var optOther1 = default(RadioToggle);
      var optOther2 = default(RadioToggle);
      var optOther3 = default(RadioToggle);
      var optOther4 = default(RadioToggle);

      // The icons are embedded resources, looked up in the assembly that defines Arithmetic.
      var iconLeading = AbstractIcon.FromResource("RepeatLeading", System.Reflection.Assembly.GetAssembly(typeof(Arithmetic)));
      var iconInner = AbstractIcon.FromResource("RepeatInner", System.Reflection.Assembly.GetAssembly(typeof(Arithmetic)));
      var iconTrailing = AbstractIcon.FromResource("RepeatTrailing", System.Reflection.Assembly.GetAssembly(typeof(Arithmetic)));
      var iconExtremes = AbstractIcon.FromResource("RepeatExtremes", System.Reflection.Assembly.GetAssembly(typeof(Arithmetic)));
      var iconInterpolate = AbstractIcon.FromResource("RepeatInterpolate", System.Reflection.Assembly.GetAssembly(typeof(Arithmetic)));
      var iconWrap = AbstractIcon.FromResource("RepeatWrap", System.Reflection.Assembly.GetAssembly(typeof(Arithmetic)));
      var iconFlip = AbstractIcon.FromResource("RepeatFlip", System.Reflection.Assembly.GetAssembly(typeof(Arithmetic)));
      var iconZigZag = AbstractIcon.FromResource("RepeatZigZag", System.Reflection.Assembly.GetAssembly(typeof(Arithmetic)));

      var nameLeading = new Nomen("Repeat Leading", "Repeat the first item of the list as often as necessary.");
      var nameInner = new Nomen("Repeat Inner", "Repeat the innermost item of the list as often as necessary.");
      var nameTrailing = new Nomen("Repeat Trailing", "Repeat the last item of the list as often as necessary.");
      var nameExtremes = new Nomen("Repeat Extemes", "Repeat both the first and last items of the list in conjunction.");
      var nameInterpolate = new Nomen("Interpolate", "Repeat all items of the list as equally as possible.");
      var nameWrap = new Nomen("Wrap", "Repeat the entire list over and over again as often as necessary.");
      var nameFlip = new Nomen("Flip", "Repeat the list in its entirety, with every second repetion reversed.");
      var nameZigZag = new Nomen("Zig-Zag", "Similar to Flip, but without repeated values where repetitions meet.");

      // Each toggle starts on only when it matches the current mechanism. Its callback ignores
      // being switched off and ignores reselecting the current choice. Otherwise it adds an undo
      // record while Mechanism still holds the old value, assigns the new value, then switches the
      // other seven off, which gives radio-button behaviour.
      optRepeat1 = new RadioToggle(
        iconLeading, nameLeading,
        Mechanism == ExpandMethod.RepeatLeading,
        (state) =>
        {
          if (state && Mechanism != ExpandMethod.RepeatLeading)
          {
            AddUndoRecord(
              new VerbNoun("Repeat", "Leading"),
              new PropertyAction(this, nameof(Mechanism)));
            Mechanism = ExpandMethod.RepeatLeading;
            SetOthersFalse(optRepeat1);
          }
        });
      optRepeat2 = new RadioToggle(
        iconInner, nameInner,
        Mechanism == ExpandMethod.RepeatInner,
        (state) =>
        {
          if (state && Mechanism != ExpandMethod.RepeatInner)
          {
            AddUndoRecord(
              new VerbNoun("Repeat", "Inner"),
              new PropertyAction(this, nameof(Mechanism)));
            Mechanism = ExpandMethod.RepeatInner;
            SetOthersFalse(optRepeat2);
          }
        });
      optRepeat3 = new RadioToggle(
        iconTrailing, nameTrailing,
        Mechanism == ExpandMethod.RepeatTrailing,
        (state) =>
        {
          if (state && Mechanism != ExpandMethod.RepeatTrailing)
          {
            AddUndoRecord(
              new VerbNoun("Repeat", "Trailing"),
              new PropertyAction(this, nameof(Mechanism)));
            Mechanism = ExpandMethod.RepeatTrailing;
            SetOthersFalse(optRepeat3);
          }
        });
      optRepeat4 = new RadioToggle(
        iconExtremes, nameExtremes,
        Mechanism == ExpandMethod.RepeatExtremes,
        (state) =>
        {
          if (state && Mechanism != ExpandMethod.RepeatExtremes)
          {
            AddUndoRecord(
              new VerbNoun("Repeat", "Extremes"),
              new PropertyAction(this, nameof(Mechanism)));
            Mechanism = ExpandMethod.RepeatExtremes;
            SetOthersFalse(optRepeat4);
          }
        });

      optOther1 = new RadioToggle(
        iconInterpolate, nameInterpolate,
        Mechanism == ExpandMethod.Interpolate,
        (state) =>
        {
          if (state && Mechanism != ExpandMethod.Interpolate)
          {
            AddUndoRecord(
              new VerbNoun("Interpolate", "List"),
              new PropertyAction(this, nameof(Mechanism)));
            Mechanism = ExpandMethod.Interpolate;
            SetOthersFalse(optOther1);
          }
        });
      optOther2 = new RadioToggle(
        iconWrap, nameWrap,
        Mechanism == ExpandMethod.Wrap,
        (state) =>
        {
          if (state && Mechanism != ExpandMethod.Wrap)
          {
            AddUndoRecord(
              new VerbNoun("Wrap", "List"),
              new PropertyAction(this, nameof(Mechanism)));
            Mechanism = ExpandMethod.Wrap;
            SetOthersFalse(optOther2);
          }
        });
      optOther3 = new RadioToggle(
        iconFlip, nameFlip,
        Mechanism == ExpandMethod.Flip,
        (state) =>
        {
          if (state && Mechanism != ExpandMethod.Flip)
          {
            AddUndoRecord(
              new VerbNoun("Flip", "List"),
              new PropertyAction(this, nameof(Mechanism)));
            Mechanism = ExpandMethod.Flip;
            SetOthersFalse(optOther3);
          }
        });
      optOther4 = new RadioToggle(
        iconZigZag, nameZigZag,
        Mechanism == ExpandMethod.ZigZag,
        (state) =>
        {
          if (state && Mechanism != ExpandMethod.ZigZag)
          {
            AddUndoRecord(
              new VerbNoun("Zig-zag", "List"),
              new PropertyAction(this, nameof(Mechanism)));
            Mechanism = ExpandMethod.ZigZag;
            SetOthersFalse(optOther4);
          }
        });

      // Turns off every toggle except the one passed in, comparing by reference.
      void SetOthersFalse(RadioToggle ignore)
      {
        if (optRepeat1 != ignore) optRepeat1.SetState(false);
        if (optRepeat2 != ignore) optRepeat2.SetState(false);
        if (optRepeat3 != ignore) optRepeat3.SetState(false);
        if (optRepeat4 != ignore) optRepeat4.SetState(false);
        if (optOther1 != ignore) optOther1.SetState(false);
        if (optOther2 != ignore) optOther2.SetState(false);
        if (optOther3 != ignore) optOther3.SetState(false);
        if (optOther4 != ignore) optOther4.SetState(false);
      }


      // Teal shades mark the four repeat variants on the top row; yellow shades mark the other
      // four on the bottom row.
      optRepeat1.OnColour = OpenColor.Teal2;
      optRepeat2.OnColour = OpenColor.Teal3;
      optRepeat3.OnColour = OpenColor.Teal4;
      optRepeat4.OnColour = OpenColor.Teal5;

      optOther1.OnColour = OpenColor.Yellow2;
      optOther2.OnColour = OpenColor.Yellow3;
      optOther3.OnColour = OpenColor.Yellow4;
      optOther4.OnColour = OpenColor.Yellow5;

      using (panel.BeginCategory("Mechanism"))
      {
        var topRow = panel.AddBar(
          false,
          optRepeat1, optRepeat2, optRepeat3, optRepeat4);
        var bottomRow = panel.AddBar(
          false,
          optOther1, optOther2, optOther3, optOther4);

        topRow.ElementHeight = 24;
        bottomRow.ElementHeight = 24;
      }
      // Places the new category under the panel's "State" category.
      panel.MoveCategoryBelow("Mechanism", "State");
    }

    public ExpandMethod Mechanism
    {
      get
      {
        return _mechanism;
      }
      // Only a real change persists the value and schedules a delayed expiry, so setting the same
      // mechanism again triggers no recompute. Document is null-checked for a component that is
      // not placed in a document.
      set
      {
        if (_mechanism != value)
        {
          _mechanism = value;
          CustomValues.Set("ExpandMethod", (int)value);
          Document?.Solution.DelayedExpire(this);
        }
      }
    }
    /// <summary>
    /// Backing store for Mechanism; the same value is kept in CustomValues, from which the reader
    /// constructor restores it.
    /// </summary>
    ExpandMethod _mechanism;

    protected override void Process(IDataAccess access)
    {
      // First pass: collects each input tree (null for a missing input) and the largest path
      // count, which sets how many branches every output gets.
      var trees = new ITree[access.CountIn];
      int maxPathCount = 0;
      for (int i = 0; i < access.CountIn; ++i)
      {
        access.GetITree(i, out ITree tree);
        trees[i] = tree;
        if (tree != null)
          maxPathCount = Math.Max(maxPathCount, tree.PathCount);
      }

      // Second pass: counts[p] becomes the largest leaf count at branch index p over all non-empty
      // trees. A tree with fewer paths contributes its last twig for every higher p. For example,
      // tree A with branches of 3 and 1 leaves and tree B with one branch of 5 leaves give counts
      // {5, 5}.
      int[] counts = new int[maxPathCount];
      for (int i = 0; i < trees.Length; ++i)
      {
        ITree tree = trees[i];
        if (tree != null && tree.PathCount > 0)
          for (int p = 0; p < counts.Length; ++p)
          {
            ITwig twig = tree.Twigs[Math.Min(p, tree.PathCount - 1)];
            counts[p] = Math.Max(counts[p], twig.LeafCount);
          }
      }

      for (int i = 0; i < trees.Length; ++i)
      {
        ITree tree = trees[i];
        if (tree != null)
        {
          if (tree.PathCount == 0)
          {
            // If the input is empty, don't modify it.
            access.SetTree(i, tree);
          }
          else
          {
            // Third pass: every non-empty tree is rebuilt with counts.Length branches. Branches
            // the tree already has keep their own path and twig. Each missing branch reuses the
            // last twig and takes a path made by Increment on the previous path. Continuing the
            // example, B's second branch gets B's first path incremented and 5 leaves, while A's
            // branches grow from 3 and 1 leaves to 5 each.
            var paths = new List<Path>();
            var twigs = new List<ITwig>();
            // This value is replaced at p = 0, since PathCount is at least 1 here. Later missing
            // branches increment whatever path the previous step produced.
            Path path = tree.Paths[0];
            for (int p = 0; p < counts.Length; ++p)
            {
              ITwig twig;
              if (p >= tree.PathCount)
              {
                path = path.Increment();
                twig = tree.Twigs[tree.PathCount - 1];
              }
              else
              {
                path = tree.Paths[p];
                twig = tree.Twigs[p];
              }
              paths.Add(path);
              // Expand stretches the twig to the shared count using the selected mechanism, so
              // branches at the same index end up equally long across all outputs.
              twigs.Add(twig.Expand(counts[p], Mechanism));
            }
            access.SetTree(i, Garden.ITreeFromITwigs(new Paths(paths), twigs));
          }
        }
      }
    }
  }
}
