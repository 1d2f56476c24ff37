/*
 * Holds the decimal-number parameter, its stored slider hint and the value control shown for it.
 * The hint is read from the file when present, written back only when set, and filled with a
 * default the first time attributes are created. The value control is either the base preset
 * control or a slider whose edits replace the persistent data, record an undo step and restart the
 * solution.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Eto.Forms;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Slider;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using GrasshopperIO;

namespace Grasshopper2.Parameters.Standard
{
  /// <summary>
  /// Represents a sequence of decimal values, allows storing of presets and displaying of sliders.
  /// </summary>
  [SuppressMessage("ReSharper", "PossibleMultipleEnumeration")]
  [Author("JaneQ"), IoId("00000000-46CC-48D0-8F88-B9B346DC3F5D")]
  public class NumberParameter : Parameter<double>
  {
    public NumberParameter() : base(new Nomen("Number",
      $"Decimal number. A signed number with a fractional part. " +
      $"Numbers can represent both very small and very large values, " +
      $"but are limited to about 16 significant digits regardless of their magnitude.", StandardCategories.Params,
      StandardCategories.Numeric, 0,
      Rank.Vital))
    { }

    public NumberParameter(Nomen nomen, Access access = Access.Tree) : base(nomen, access)
    {}
    
    public NumberParameter(string name, string userName, string info, Access access = Access.Tree) :
      base(name, userName, info, access)
    {}

    public NumberParameter(IReader reader) : base(reader)
    {
      // Files written without a hint load with Hint left as whatever the reader returns for a
      // missing entry; CreateAttributes later fills it if it is null.
      Hint = reader.Storable<UiNumber>("Hint");
    }

    public override void Store(IWriter writer)
    {
      // Writing is skipped for a null hint, so a parameter that never got attributes stores no
      // "Hint" entry.
      if (this.Hint is { } hint)
      {
        writer.Storable("Hint", hint);
      }
      base.Store(writer);
    }

    protected override IAttributes CreateAttributes()
    {
      if (this.Hint == null)
      {
        // Default slider hint with 2 decimals and a range of -10 to 10.
        this.Hint = new UiNumber(2, decimal.Zero, decimal.MinusOne * 10, decimal.One * 10);
      }

      return base.CreateAttributes();
    }

    protected override IIcon IconInternal => StandardIcons.Parameters.Number;

    public UiNumber? Hint { get; set; }

    /// <inheritdoc />
    public override Control? CreateValueControl()
    {
      // Presets take priority, so a slider is only built when no presets exist.
      if (this.Presets is { Count: > 0 })
      {
        return base.CreateValueControl();
      }

      var hint = this.Hint;
      if (hint == null) return null;

      var data = this.PersistentData;
      var path = Path.Zero;
      if (data is { PathCount: > 0 })
        path = data.Paths[0];

      // With no stored values the slider gets three handles: lower, midpoint and upper, e.g. -10,
      // 0 and 10 for the default hint.
      var values = data?.NonNullItems.ToArray();
      decimal[] decValues = null;
      if (values.IsNullOrEmpty())
        decValues = new[] {hint.Lower, (hint.Lower + hint.Upper) / 2, hint.Upper};
      else
      {
        decValues = values.Convert(n => (decimal)n);
        // We are storing something, and we must push the range out to make it fit.
        var min = decValues.Min();
        var max = decValues.Max();
        // The range only ever grows: with a hint of -10 to 10 and a stored value of 25, the slider
        // range becomes -10 to 25.
        hint = new UiNumber(hint.Decimals, min, Math.Min(min, hint.Lower), Math.Max(max, hint.Upper));
      }

      // One id per control, passed to every undo record this slider produces.
      var runtimeId = Guid.NewGuid();

      var slider = new SliderControl(hint){ Width = 200, Height = 24, };
      slider.Values.Assign(decValues);
      slider.SliderValueChanged += (sender, e) =>
      {
        if (slider.Values.Count == 0) return;

        var vals = new List<Pear<double>>(slider.Values.Count);
        foreach (var val in slider.Values.AllValues)
          vals.Add(Garden.Pear<double>((double) val, null));

        // The undo action is created before PersistentData is replaced, while the old data is
        // still in place.
        AddUndoRecord(new VerbNoun("Set", "Number"), new PersistentDataAction(this, runtimeId));

        // All slider values go into a single branch at the first existing path, or Path.Zero when
        // there was no data.
        PersistentData = Garden.TreeFromPears(path, vals);
        Expire();
        Document?.Solution.Start(SolutionMode.Regular);
      };

      return slider;
    }
  }

  /// <summary>
  /// Migrate parameters from Grasshopper1 to Grasshopper2.
  /// </summary>
  public sealed class NumberParameterMigrator : IMigrateParameter
  {
    /// <inheritdoc />
    Guid IMigrateBase.Grasshopper1Id => new Guid("3e8ca6be-fda8-4aaf-b5c0-3c54c8bb7312");
    /// <inheritdoc />
    IDocumentObject IMigrateParameter.Migrate(Interop.IGH_Param wrapper) => new NumberParameter();
  }
}
