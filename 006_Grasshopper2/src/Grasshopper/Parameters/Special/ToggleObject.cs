/*
 * A Boolean parameter that outputs a one-item tree holding ToggleState. It takes the display names
 * and info for its two states from the presets of connected Boolean parameters. Whenever an output
 * is added or removed, it recomputes those names and may adopt, as its own state, the majority
 * value already held by those targets. StateNamesChanged fires when either name differs from
 * before.
 */
using System;
using Grasshopper.Data;
using Grasshopper.Doc;
using Grasshopper.Graphics;
using Grasshopper.Serialization;
using Grasshopper.UI;
using Grasshopper.UI.Skinning;
using Eto.Drawing;
using Grasshopper.Parameters.Hints;
using Grasshopper.Types;
using Grasshopper.UI.InputPanel;
using GrasshopperIO;

namespace Grasshopper.Parameters.Special
{
  [IoId("00000000-cc5d-450c-b4cd-15407551aaf6")]
  public sealed class ToggleObject : Parameter<bool>, ISolutionPriority
  {
    #region Constructor 

    public ToggleObject()
      : this(true)
    {
    }
    public ToggleObject(bool state)
      : base(new Nomen("Toggle", "A very simple boolean toggle. Double click to switch between states.", "Params", "Input", 0, Rank.Obscure), Access.Item)
    {
      UserName = string.Empty;
      ToggleState = state;
      // These handlers are attached here and again in the reader constructor, because that path
      // does not chain to this one.
      Outputs.ParameterAdded += UpdatePresets;
      Outputs.ParameterRemoved += UpdatePresets;
    }

    private void UpdatePresets(object sender, ConnectionEventArgs e)
    {
      UpdatePresets();
      HarvestState();
    }

    /// <summary>
    /// Every call starts from the defaults "True" and "False" with empty info, so a missing
    /// document or conflicting presets leave the defaults in place.
    /// </summary>
    internal void UpdatePresets()
    {
      var priorTrueName = TrueName;
      var priorFalseName = FalseName;

      try
      {
        TrueName = "True";
        FalseName = "False";
        TrueInfo = string.Empty;
        FalseInfo = string.Empty;

        if (Document is not { } doc) return;

        string tName = null;
        string tInfo = null;
        string fName = null;
        string fInfo = null;

        for (var i = 0; i < Outputs.Count; i++)
        {
          var oid = Outputs[i];

          // Only Boolean parameters with exactly two presets contribute; all others are skipped.
          if (doc.Objects.Find(oid) is Parameter<bool> bp && bp.Presets.Count == 2)
          {
            foreach (var preset in bp.Presets.AllPresets)
            {
              if (preset.Value)
              {
                // The first conflict returns at once. For example, if one target names its true
                // preset "On" and another "Yes", all names stay at their defaults. The finally
                // block still runs on that early return.
                if (!TryDeduce(preset.Name, ref tName)) return;
                if (!TryDeduce(preset.Info, ref tInfo)) return;
              }
              else
              {
                if (!TryDeduce(preset.Name, ref fName)) return;
                if (!TryDeduce(preset.Info, ref fInfo)) return;
              }
            }
          }
        }

        // A value that no target supplied keeps its default.
        TrueName = tName ?? TrueName;
        TrueInfo = tInfo ?? TrueInfo;
        FalseName = fName ?? FalseName;
        FalseInfo = fInfo ?? FalseInfo;
      }
      finally
      {
        // Only a change in either name raises the event; a change in info alone does not.
        if (!string.Equals(priorTrueName, TrueName, StringComparison.Ordinal) ||
            !string.Equals(priorFalseName, FalseName, StringComparison.Ordinal))
        {
          StateNamesChanged?.Invoke(this, EventArgs.Empty);
        }
      }
    }

    private void HarvestState()
    {
      // All non-null Boolean items in every connected target are counted. For example, three true
      // and one false makes the state true; a tie, including no data at all, leaves the state
      // unchanged.
      if (Document is not { } doc) return;

      var trueCount = 0;
      var falseCount = 0;

      for (var i = 0; i < Outputs.Count; i++)
      {
        var oid = Outputs[i];

        if (doc.Objects.Find(oid) is not Parameter<bool> bp) continue;
        if (bp.State.Data.Tree() is not Tree<bool> tree) continue;

        foreach (var b in tree.NonNullItems)
        {
          if (b) trueCount++;
          else falseCount++;
        }
      }

      if (trueCount == falseCount) return;

      var defaultState = trueCount > falseCount;
      // The parameter is expired only when its state actually changes.
      if (ToggleState != defaultState)
      {
        ToggleState = defaultState;
        Expire();
      }
    }
    #endregion

    #region Methods  

    protected override IAttributes CreateAttributes()
    {
      return new ToggleAttributes(this);
    }

    public string TrueName { get; private set; }
    public string FalseName { get; private set; }

    public string TrueInfo { get; private set; }
    public string FalseInfo { get; private set; }

    public event EventHandler StateNamesChanged;

    #endregion

    #region Properties 
    public override void AppendToInputPanel(InputPanel panel)
    {
      // Hide user name area
    }
    /// <summary>
    /// Setting this expires nothing by itself; callers such as the double-click handler expire and
    /// start the solution.
    /// </summary>
    public bool ToggleState { get; set; }

    protected override SolutionData ProcessResult(Solution solution, SolutionData intermediateResult)
    {
      // Names are null until UpdatePresets first runs, so they are filled in lazily here.
      if (string.IsNullOrEmpty(TrueName))
      {
        UpdatePresets();
      }

      // The output is always a single item at Path.Zero.
      var results = Tree<bool>.Empty.Add(Path.Zero, new[] { ToggleState });
      intermediateResult.SetTree(results);
      return intermediateResult;
    }

    #endregion

    #region Reading and Writing 

    public ToggleObject(IReader reader)
      : base(reader)
    {
      ToggleState = reader.Boolean("ToggleState");
      Outputs.ParameterAdded += UpdatePresets;
      Outputs.ParameterRemoved += UpdatePresets;
    }

    public override void Store(IWriter writer)
    {
      // ToggleState is written before the base data; the reader constructor reads it only after
      // the base reader has run.
      writer.Boolean("ToggleState", ToggleState);
      base.Store(writer);
    }

    /// <summary>
    /// An empty target takes the text; otherwise the text must match it, ignoring case. For
    /// example, target "On" accepts "on" and keeps "On", but rejects "Off".
    /// </summary>
    internal static bool TryDeduce(string text, ref string target)
    {
      if (string.IsNullOrEmpty(target)) { target = text; return true; }
      if (string.Equals(text, target, StringComparison.OrdinalIgnoreCase)) return true;
      return false;
    }
    #endregion
  }
}
