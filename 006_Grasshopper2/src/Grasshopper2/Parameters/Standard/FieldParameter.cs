/*
 * Holds field values and, after the solution has produced data, can rewrite every field in the
 * tree: vector fields are unitised first, then fields are negated, so with both flags set a vector
 * ends up as a reversed unit vector. The value hint and the two flags are written by Store and
 * read back by the reader constructor. Toggles in the input panel change a flag, add an undo
 * record, expire the parameter and restart the solution so that ProcessResult applies the change.
 * When a hint exists and the persistent data is empty or holds a single constant scalar field in
 * one leaf, a slider edits that data as a constant scalar field. A migrator maps one Grasshopper
 * 1.0 parameter id to a new default instance.
 */
using GrasshopperIO;
using Grasshopper2.Data;
using Grasshopper2.Parameters.Pickers;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Undo.Actions;
using Grasshopper2.Undo;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Slider;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.UI.Icon;
using System;
using System.Linq;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;
namespace Grasshopper2.Parameters.Standard
{
    /// <summary>
    /// A field parameter.
    /// </summary>
    [IoId("00000000-DC9E-4C92-9EB7-93E06DA50FEF")]
    [Author("ObleDor")]
    public class FieldParameter
      : Parameter<Field>
    {
        /// <summary>
        /// Initialise a new FieldParameter.
        /// </summary>
        public FieldParameter()
          : base(new Nomen("Field", "Scalar or vector field. A three-dimensional, volumetric entity with locally differing values.", "Params", "Geometric", 0, Rank.Obscure))
        {
        }
        /// <summary>
        /// Initialise a new FieldParameter.
        /// </summary>
        public FieldParameter(Nomen nomen, Access access = Access.Tree)
          : base(nomen, access)
        {
        }
        /// <summary>
        /// Initialise a new FieldParameter.
        /// </summary>
        public FieldParameter(string name, string userName, string info, Access access = Access.Tree)
          : base(name, userName, info, access)
        {
        }
        /// <summary>
        /// Initialise a new FieldParameter.
        /// </summary>
        public FieldParameter(IReader reader)
          : base(reader)
        {
            Hint = reader.Storable<UiNumber>(nameof(Hint));
            // Each flag is written only when true, so a missing item leaves the flag at its
            // default of false.
            if (reader.HasItem(nameof(UnitiseFields)))
                UnitiseFields = reader.Boolean(nameof(UnitiseFields));
            if (reader.HasItem(nameof(ReverseFields)))
                ReverseFields = reader.Boolean(nameof(ReverseFields));
        }

        /// <summary>
        /// Gets or sets the value hint.
        /// </summary>
        public UiNumber? Hint { get; set; }

        /// <inheritdoc/>
        public override void Store(IWriter writer)
        {
            // Each optional value is written only when it is set, which matches the HasItem checks
            // in the reader constructor. The base state is stored after them.
            if (Hint != null)
                writer.Storable(nameof(Hint), Hint);
            if (UnitiseFields)
                writer.Boolean(nameof(UnitiseFields), true);
            if (ReverseFields)
                writer.Boolean(nameof(ReverseFields), true);
            base.Store(writer);
        }

        /// <inheritdoc/>
        protected override IPear? PickOneItem()
        {
            // Picking runs only if the Rhino getter can start. Any picker result other than
            // Success yields no item.
            if (!Editor.BeginRhinoGetter(null))
                return null;
            var r = StandardPickers.GetField(out var field);
            return r == Rhino.Commands.Result.Success ? Garden.Pear(field, null) : null;
        }
        /// <inheritdoc/>
        public override void EditPersistentValues(bool preferPick, bool preferEdit)
        {
            // The arguments are ignored: persistent values are always edited, never picked.
            base.EditPersistentValues(false, true);
        }
        /// <inheritdoc/>
        protected override IIcon IconInternal => StandardIcons.Parameters.Field;
        #region Modifiers

        /// <inheritdoc/>
        protected override void AppendCustomModifiers(UI.InputPanel.InputPanel panel)
        {
            using (panel.BeginCategory("Modifiers"))
            {
                var bar = new Bar();
                bar.Style = bar.Style.WithoutCategories();
                var unitiseIcon = StandardIcons.ModifierUnitise();
                var reverseIcon = StandardIcons.ModifierFlipVector();
                // Both toggles start from the current flag values. Their callbacks get the new
                // state as arg.
                var unitise = bar.AddRadioToggle(unitiseIcon,
                  "Unitise//Unitise the vectors in all fields.",
                  UnitiseFields, (arg) =>
                  {
                      // If the state did not change, the callback returns early, so no undo record
                      // is added and no solution is started.
                      if (UnitiseFields == arg)
                          return;

                      // The undo record is added before the flag is assigned. The parameter is
                      // then expired and a regular solution is started, so ProcessResult reapplies
                      // the modifier to the data.
                      AddUndoRecord(new VerbNoun("Toggle", "Unitise Fields"),
                        new PropertyAction(this, nameof(UnitiseFields), Effects.ExpireSolution, true));
                      UnitiseFields = arg;
                      Expire();
                      Document?.Solution.Start(SolutionMode.Regular);
                  });
                var reverse = bar.AddRadioToggle(reverseIcon,
                  "Reverse//Reverse the direction or magnitude of all fields.",
                  ReverseFields, (arg) =>
                  {
                      // Same sequence as the unitise toggle: return on no change, add the undo
                      // record, assign, expire, re-solve.
                      if (ReverseFields == arg)
                          return;

                      AddUndoRecord(new VerbNoun("Toggle", "Reverse Fields"),
                        new PropertyAction(this, nameof(ReverseFields), Effects.ExpireSolution, true));
                      ReverseFields = arg;
                      Expire();
                      Document?.Solution.Start(SolutionMode.Regular);
                  });

                bar.AddSpacer();
                bar.AddSpacer(Nomen.Empty, 24, 0x3fffffff);
                bar.AddSpacer(Nomen.Empty, 24, 0x3fffffff);
                // The two toggles use different blue shades when switched on.
                unitise.OnColour = OpenColor.Blue7;
                reverse.OnColour = OpenColor.Blue6;

                panel.Add(new BarControl(bar));
            }
        }
        /// <inheritdoc/>
        protected override ModifierIcons AppendModifierIcons(ModifierIcons icons)
        {
            // Only active flags add an icon, so with both flags off the icons pass through
            // unchanged.
            if (UnitiseFields)
                icons = icons.Append(StandardIcons.ModifierUnitise(), "Unitise Fields", "Unitise the vectors in all fields.");
            if (ReverseFields)
                icons = icons.Append(StandardIcons.ModifierFlipVector(), "Reverse Fields", "Reverse the direction or magnitude of all fields.");

            return icons;
        }
        /// <summary>
        /// Gets or sets the unitising state for this parameter.
        /// </summary>
        public bool UnitiseFields { get; set; } = false;
        /// <summary>
        /// Gets or sets the reverse state for this parameter.
        /// </summary>
        public bool ReverseFields { get; set; } = false;

        /// <inheritdoc />
        protected override SolutionData ProcessResult(Solution solution, SolutionData intermediateResult)
        {
            // Only a tree of Field items is rewritten. Any other data is returned untouched.
            if (intermediateResult.Tree() is Tree<Field> fields)
            {
                if (UnitiseFields)
                {
                    fields = fields.ConvertItems((f) =>
                    {
                        // Scalar fields have no direction and pass through unchanged. A constant
                        // vector field is replaced by a new constant field holding the unitised
                        // vector, rather than being wrapped.
                        if (f.Type == FieldType.Scalar)
                            return f;

                        if (f is ConstantVectorField cvf)
                        {
                            var v = cvf.Constant;
                            v.Unitize();
                            return new ConstantVectorField(v);
                        }
                        // A field that is already a magnitude field with constant magnitude 1 is
                        // returned as is, so unitising twice does not stack wrappers. Any other
                        // vector field is wrapped in a magnitude field of 1.
                        if (f is MagnitudeField mf && mf[1] is ConstantScalarField csf && csf.Constant == 1.0)
                            return f;

                        return new MagnitudeField(f, 1);
                    }, null, solution.Token);
                }
                if (ReverseFields)
                {
                    fields = fields.ConvertItems<Field>((f) =>
                    {
                        // Constants are negated directly, so a constant 2.5 becomes -2.5. All
                        // other fields, scalar or vector, are wrapped in a multiplication by -1.
                        if (f is ConstantScalarField sf)
                            return new ConstantScalarField(-sf.Constant);
                        if (f is ConstantVectorField vf)
                            return new ConstantVectorField(-vf.Constant);

                        return new MultiplicationField(f, -1);
                    }, null, solution.Token);

                }
                // The rewritten tree replaces the data in the result.
                intermediateResult.SetTree(fields);
            }
            return intermediateResult;
        }
        #endregion Modifiers
        /// <summary>
        /// Create a control that we can use to tweak the value of this parameter.
        /// </summary>
        /// <returns>A control instance or null if none could be created.</returns>
        public override global::Eto.Forms.Control? CreateValueControl()
        {
            // If presets exist, the base control is used instead of the slider.
            if ((Presets?.Count ?? 0) > 0)
                return base.CreateValueControl();

            // Without a hint there are no slider bounds, so no control is made.
            var hint = Hint;
            if (hint == null)
                return null;

            // Check if we have valid persistent data.
            var tree = this.PersistentData;
            if (tree != null && tree.LeafCount > 1)
                return null; // Persistent data tree must have at most one leaf.

            // The slider writes back to the first path of the persistent tree, or to Path.Zero
            // when that tree is empty or null.
            var path = Data.Path.Zero;
            if ((tree?.PathCount ?? 0) > 0)
                path = tree!.Paths[0];

            // With no stored items, the slider starts at the hint value.
            var values = tree?.NonNullItems.ToArray();
            var value = (decimal)hint.Value;
            if (!values.IsNullOrEmpty())
            {
                if (values[0] is not ConstantScalarField sf)
                    return null; // Persistent data is not a constant scalar field.

                if (!TryConvertToDecimal(sf.Constant, out value))
                    return null; // Persistent data is not a valid number.
                // The slider range is widened to include the stored value. For example, a hint of
                // 0 to 10 with a stored 15 gives a range of 0 to 15.
                hint = new UiNumber(hint.Decimals, value, Math.Min(value, hint.Lower), Math.Max(value, hint.Upper));
            }

            // One id is created per control and passed to every undo record this slider adds.
            var id = Guid.NewGuid();
            var slider = new SliderControl(hint) { Width = 200, Height = 24 };
            slider.Values.Assign(new[] { value });
            slider.SliderValueChanged += (sender, e) =>
            {
                // Changes that leave the slider with no values are ignored.
                if (slider.Values.Count == 0)
                    return;

                var number = (double)slider.Values.AllValues.First();
                AddUndoRecord(new VerbNoun("Set", nameof(Field)),
                  new PersistentDataAction(this, id));

                // Each change replaces all persistent data with a single constant scalar field at
                // the chosen path. It then expires the parameter and re-solves.
                Field field = new ConstantScalarField(number);
                PersistentData = Data.Garden.TreeFromPears(path, new[] { Data.Garden.Pear(field, null) });
                Expire();
                Document?.Solution.Start(SolutionMode.Regular);
            };
            return slider;
        }

        /// <summary>
        /// NaN and infinities are rejected before the cast. Finite values beyond the decimal range,
        /// such as 1e30, make the cast throw OverflowException, which is caught and reported as
        /// false.
        /// </summary>
        private static bool TryConvertToDecimal(double value, out decimal result)
        {
            result = default;
            if (double.IsNaN(value) || double.IsInfinity(value))
                return false;
            try
            {
                result = (decimal)value;
                return true;
            }
            catch (OverflowException)
            {
                return false;
            }
        }

        /// <inheritdoc/>
        public override bool DisplayCapable => true;
    }

    /// <summary>
    /// Machinery for migrating from Grasshopper 1.0.
    /// </summary>
    public sealed class FieldParameterMigrator
      : Doc.Migration.IMigrateParameter
    {
        Guid Doc.Migration.IMigrateBase.Grasshopper1Id => new("3175e3eb-1ae0-4d0b-9395-53fd3e8f8a28");
        IDocumentObject Doc.Migration.IMigrateParameter.Migrate(Interop.IGH_Param wrapper)
        {
            // The wrapper is not read: migration always produces a default FieldParameter.
            return new FieldParameter();
        }
    }
}
