/*
 * Boolean parameter that outputs one switchable state and takes its labels from the boolean
 * parameters it feeds. Adding or removing an output connection recomputes the true and false names
 * and infos from the targets' two-entry presets. It then adopts the majority value those targets
 * currently hold. StateNamesChanged fires when the names change, so the attributes measure again.
 * A solution yields a one-item tree at path zero, and storing writes only the state.
 */
using System;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.UI;
using GrasshopperIO;
using Grasshopper2.UI.InputPanel;

namespace Grasshopper2.Parameters.Special;

[IoId("00000000-cc5d-450c-b4cd-15407551aaf6")]
[Author("AlexP")]
public sealed class ToggleObject : Parameter<bool>, ISolutionPriority
{
  public ToggleObject() : this(true)
  { }

  public ToggleObject(bool state) : base(new Nomen("Toggle", "A simple boolean toggle. Double click to switch between states.", "Params", "Input", 40, Rank.Obscure, null), Access.Item)
  {
    UserName = string.Empty;
    ToggleState = state;
    // Both the regular and reader constructors hook these events, so loaded toggles also react to
    // new connections.
    Outputs.ParameterAdded += this.UpdatePresets;
    Outputs.ParameterRemoved += this.UpdatePresets;
  }

  private void UpdatePresets(object? sender, ConnectionEventArgs e)
  {
    UpdatePresets();
    HarvestState();
  }

  /// <summary>
  /// Resets to "True"/"False" with empty info, then merges the presets of every target. Any name or
  /// info conflict between targets returns early and leaves those defaults. The finally block still
  /// runs on that early return.
  /// </summary>
  internal void UpdatePresets()
  {
    string? tName = TrueName;
    string? fName = FalseName;

    try
    {
      TrueName = "True";
      FalseName = "False";

      TrueInfo = string.Empty;
      FalseInfo = string.Empty;

      var document = Document;
      if (document is null) return;

      string? true_name = null;
      string? true_info = null;
      string? false_name = null;
      string? false_info = null;

      for (int i = 0; i < Outputs.Count; i++)
      {
        var id = Outputs[i];
        if (document.Objects.Find(id) is not Parameter<bool> parameter) continue;
        // Only targets with exactly two presets contribute labels.
        if (parameter.Presets.Count != 2) continue;

        foreach (Preset<bool> preset in parameter.Presets.AllPresets)
        {
          if (preset.Value == true)
          {
            if (!MatchOrAssign(preset.Name, ref true_name)) return;
            if (!MatchOrAssign(preset.Info, ref true_info)) return;
          }
          else
          {
            if (!MatchOrAssign(preset.Name, ref false_name)) return;
            if (!MatchOrAssign(preset.Info, ref false_info)) return;
          }
        }
      }

      // Labels no target supplied keep the defaults set above.
      TrueName = true_name ?? TrueName;
      TrueInfo = true_info ?? TrueInfo;
      FalseName = false_name ?? FalseName;
      FalseInfo = false_info ?? FalseInfo;
    }
    finally
    {
      // Compares against the names captured on entry, so the event fires only on a real change.
      if (!string.Equals(tName, TrueName, StringComparison.Ordinal) || !string.Equals(fName, FalseName, StringComparison.Ordinal))
      {
        StateNamesChanged?.Invoke(this, EventArgs.Empty);
      }
    }
  }

  /// <summary>
  /// Counts true and false items across the targets' data trees and switches to the majority.
  /// Example: 3 true and 1 false sets the state to true. A tie, including no data at all, leaves
  /// the state unchanged.
  /// </summary>
  private void HarvestState()
  {
    var document = Document;
    if (document is null) return;

    int t = 0;
    int f = 0;

    for (int i = 0; i < Outputs.Count; i++)
    {
      var id = Outputs[i];
      if (document.Objects.Find(id) is not Parameter<bool> parameter) continue;
      if (parameter.State.Data.Tree() is not Tree<bool> branches) continue;

      foreach (bool value in branches.NonNullItems)
      {
        if (value) t++;
        else f++;
      }
    }

    if (t == f) return;
    bool state = t > f;

    if (ToggleState != state)
    {
      ToggleState = state;
      Expire();
    }
  }

  protected override IAttributes CreateAttributes()
  {
    return new ToggleAttributes(this);
  }

  public string? TrueName { get; private set; }
  public string? FalseName { get; private set; }
  public string? TrueInfo { get; private set; }
  public string? FalseInfo { get; private set; }

  public event EventHandler? StateNamesChanged;

  public override void AppendToInputPanel(InputPanel panel)
  { }

  public bool ToggleState { get; set; }

  protected override SolutionData ProcessResult(Solution solution, SolutionData intermediateResult)
  {
    if (string.IsNullOrEmpty(TrueName))
    {
      UpdatePresets();
    }

    // The output is always a single item at path zero, whatever the targets' structure.
    var canvas = Tree<bool>.Empty.Add(Path.Zero, ToggleState);
    intermediateResult.SetTree(canvas);
    return intermediateResult;
  }

  public ToggleObject(IReader reader) : base(reader)
  {
    // Only the state is read here. Names are rebuilt later from the connected targets.
    ToggleState = reader.Boolean("ToggleState");
    
    Outputs.ParameterAdded += this.UpdatePresets;
    Outputs.ParameterRemoved += this.UpdatePresets;
  }

  public override void Store(IWriter writer)
  {
    writer.Boolean("ToggleState", ToggleState);
    base.Store(writer);
  }

  /// <summary>
  /// The first non-empty value claims the target, and later values must match it ignoring case.
  /// Example: null then "On" assigns "On", "on" then matches, and "Yes" returns false.
  /// </summary>
  internal static bool MatchOrAssign(string? text, ref string? target)
  {
    if (string.IsNullOrEmpty(target))
    {
      target = text;
      return true;
    }

    if (string.Equals(text, target, StringComparison.OrdinalIgnoreCase))
      return true;

    return false;
  }
}
