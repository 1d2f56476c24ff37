/*
 * Builds the common behaviour of every data parameter: it collects a tree from its connected
 * sources or from its persistent data, runs it through an optional expression, the modifier chain
 * and the strong and weak meta data, and then hands it to a subclass hook. Around that compute
 * path it keeps editor state such as the cached modifier icons, the data and meta data editor
 * windows, the preset dropdown and the input panel toolbars. Most of these editors record an undo
 * step, expire the parameter and restart the solution after a change. The expression text, its
 * compiled form and its failure text are guarded by one lock so that a late compile cannot attach
 * a stale result. Kind is worked out from the parent object, and it decides the connectivity,
 * which recipients get expired, and which warnings and quick actions appear when no data arrives.
 */
using Eto.Drawing;
using Eto.Forms;

using GrasshopperIO;

using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Expressions;
using Grasshopper2.Extensions;
using Grasshopper2.Framework;
using Grasshopper2.Parameters.Special;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using Grasshopper2.UI.EntryGrid;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;

using Rhino;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Grasshopper2.Parameters {
  /// <summary>
  /// Foundation for every parameter in Grasshopper, including inputs/outputs/floating parameters.
  /// </summary>
  public abstract class AbstractParameter :
    ActiveObject,
    IParameter,
    IReferenceAware {

    #region [Fields]

    /// <summary>
    /// Backing field for AccessVariability. The default value means access is fixed, so no access
    /// icon and no Iteration toolbar is shown.
    /// </summary>
    private AccessVariability _variability;
    /// <summary>
    /// A null value means there is no display colour override. The setter compares both by
    /// reference and by value before it replaces this.
    /// </summary>
    private Colour _colourOverride;
    /// <summary>
    /// Icon strip built lazily by the ModifierIcons getter. Null means it is rebuilt on the next
    /// read; ClearModifierIcons, InvalidateModifierIcons and ExpireAllRecipients all reset it.
    /// </summary>
    private ModifierIcons _modifierIcons;
    /// <summary>
    /// The open data entry window, or null. While it is set, EditPersistentValues returns without
    /// opening a second window; its Closed handler resets it.
    /// </summary>
    private Form _entryGridForm;
    /// <summary>
    /// The open meta data editor window, or null. It blocks a second EditMetaData window in the
    /// same way as the data entry form.
    /// </summary>
    private Form _metaGridForm;
    private bool _expressionEnabled;
    /// <summary>
    /// Raw expression source. Null or whitespace means there is no expression at all.
    /// </summary>
    private string _expressionText;
    /// <summary>
    /// Compiled form of the expression text, filled lazily by the Expression getter. It is reset to
    /// null whenever the text changes, so it never belongs to older text.
    /// </summary>
    private Expression _expression;
    /// <summary>
    /// Failure text from the last compile of the current expression text.
    /// AppendExpressionFailureMessage reads it when compiling produced no expression.
    /// </summary>
    private string _expressionFailure;
    /// <summary>
    /// Created on first use through PersistentCache, so parameters that are never serialised with
    /// the cache active do not allocate one.
    /// </summary>
    private Doc.PersistentDataCache _persistentDataCache;
    /// <summary>
    /// Starts as Modifiers.Empty, and the setter maps null back to Empty, so Modifiers never
    /// returns null.
    /// </summary>
    private Modifiers _modifiers = Modifiers.Empty;
    /// <summary>
    /// Guards the expression text, compiled expression and failure text as one unit, so a reader
    /// never sees new text paired with old compiled code.
    /// </summary>
    private readonly object _expressionLock = new object();

    internal const string X = "x";

    /// <summary>
    /// Character printed between an item index and its value in descriptions, and also part of the
    /// marker for skipped items.
    /// </summary>
    internal static char IndexSeparator = '┊';
    /// <summary>
    /// Marks the gap in item descriptions when a list is cut after its first sixteen entries.
    /// </summary>
    internal static char IndexSkipSymbol = '↓';

    #endregion
    #region [Abstract members]

    /// <summary>
    /// Preset values for this parameter. When this is null or empty there is no preset dropdown, no
    /// preset extraction and no Pick Preset quick action.
    /// </summary>
    public abstract IPresets PresetsWeak { get; }

    /// <summary>
    /// Untyped view of the locally stored tree. Several callers below read PathCount on it without
    /// a null check, and clearing goes through assigning null.
    /// </summary>
    public abstract ITree PersistentDataWeak { get; set; }

    /// <summary>
    /// Entry grid assistant for the stored type. When it is null, Edit falls back to a generic
    /// assistant only for plain Parameter types.
    /// </summary>
    public abstract ITypeAssistant TypeAssistantWeak { get; }

    /// <summary>
    /// Supplies a tree of the parameter's own type wherever a tree is missing.
    /// CreateAssignConstantAction also uses it as the type template for converting a constant.
    /// </summary>
    protected abstract ITree CreateEmptyTree();

    /// <summary>
    /// ComputeInternal calls this when the parameter has no input connections.
    /// </summary>
    protected abstract SolutionData CollectFromPersistent(SolutionId id);

    /// <summary>
    /// ComputeInternal calls this with the current input ids when at least one source is connected.
    /// GetAllSourceTrees is the shared helper for gathering their trees.
    /// </summary>
    protected abstract SolutionData CollectFromSources(Solution solution, CallStack stack, Guid[] inputs);

    #endregion
    #region [Constructors]

    /// <summary>
    /// Expressions start enabled. The warming handler is attached so that persistent data gets
    /// queued for preparation as soon as the object joins a document.
    /// </summary>
    protected AbstractParameter(Nomen nomen, Access access, TypeFlavour flavour) : base(nomen) {
      this.Inputs = new Connections();
      this.Outputs = new Connections();
      this.TypeFlavour = flavour;
      this.Access = access;
      this.ExpressionEnabled = true;
      this.DocumentChanged += this.PersistentWarmingHandler;
    }

    protected AbstractParameter(string name, string userName, string info, Access access, TypeFlavour flavour)
      : this(new Nomen(name, info), access, flavour) {
      // The user name is assigned after the main constructor has set up connections, access and
      // flavour.
      this.UserName = userName;
    }

    /// <summary>
    /// Without an override, parameters get floating-parameter attributes.
    /// </summary>
    protected override IAttributes CreateAttributes() {
      return new FloatingParameterAttributes(this);
    }

    /// <summary>
    /// Copies a number of properties from one parameter to the other.
    /// </summary>
    /// <param name="source"></param>
    /// <param name="target"></param>
    /// <param name="aspects">Aspects to copy.</param>
    public static void SiphonProperties(IParameter source, IParameter target, StateAspects aspects = StateAspects.All) {

      // Every aspect flag is tested on its own, so callers can combine them; passing Name and
      // Display, for example, copies only those two groups and leaves data, access and modifiers
      // alone.
      if (aspects.HasFlag(StateAspects.Name)) {
        target.UserName = source.UserName;
        // Name and info are applied through ModifyNameAndInfo rather than by assignment.
        target.ModifyNameAndInfo(source.Nomen.Name, source.Nomen.Info);
      }

      if (aspects.HasFlag(StateAspects.Data)) {
        target.PersistentDataWeak = source.PersistentDataWeak;
        target.HardMetaData = source.HardMetaData;
        target.SoftMetaData = source.SoftMetaData;
      }

      if (aspects.HasFlag(StateAspects.Access)) {
        // Access has a protected setter, so it can only be copied onto AbstractParameter targets.
        // Other IParameter implementations keep their own access.
        if (target is AbstractParameter child) {
          child.Access = source.Access;
        }
      }

      if (aspects.HasFlag(StateAspects.Display)) {
        target.Display = source.Display;
        target.DisplayStyle = source.DisplayStyle;
        target.ColourOverride = source.ColourOverride;
      }

      if (aspects.HasFlag(StateAspects.Requirement)) {
        target.Requirement = source.Requirement;
      }

      if (aspects.HasFlag(StateAspects.Variability)) {
        target.AccessVariability = source.AccessVariability;
      }

      if (aspects.HasFlag(StateAspects.Expression)) {
        // Copying the private fields keeps the cached compiled expression and failure text
        // together with the text. Going through the ExpressionText setter would reset them and
        // force a recompile on the target.
        if (source is AbstractParameter abs && target is AbstractParameter aat) {
          aat._expression = abs._expression;
          aat._expressionText = abs._expressionText;
          aat._expressionFailure = abs._expressionFailure;
          aat.ExpressionEnabled = abs.ExpressionEnabled;
        }
      }

      if (aspects.HasFlag(StateAspects.Modifiers)) {
        target.Modifiers = source.Modifiers;

        // Subclass modifier settings are copied only when source and target are of the same
        // parameter type. Each pair is checked separately, so a parameter matching several of
        // these types gets every matching group copied.
        if (source is BooleanParameter snp) {
          if (target is BooleanParameter tnp) {
            tnp.NegateValues = snp.NegateValues;
            tnp.ReplaceNullsWithTrue = snp.ReplaceNullsWithTrue;
            tnp.ReplaceNullsWithFalse = snp.ReplaceNullsWithFalse;
          }
        }

        if (source is IntegerParameter inp) {
          if (target is IntegerParameter inn) {
            inn.IsIndex = inp.IsIndex;
            inn.Indexing = inp.Indexing;
          }
        }

        if (source is NumberParameter dnp) {
          if (target is NumberParameter dnn) {
            dnn.Hint = dnp.Hint;
          }
        }

        if (source is NumericParameter nzp) {
          if (target is NumericParameter nzz) {
            nzz.ExoticFilter = nzp.ExoticFilter;
          }
        }

        if (source is TextParameter tnf) {
          if (target is TextParameter tnn) {
            tnn.Casing = tnf.Casing;
          }
        }

        if (source is VectorParameter vnp) {
          if (target is VectorParameter vnn) {
            vnn.UnitiseVectors = vnp.UnitiseVectors;
            vnn.ReverseVectors = vnp.ReverseVectors;
          }
        }

        if (source is FieldParameter fnp) {
          if (target is FieldParameter fnn) {
            fnn.UnitiseFields = fnp.UnitiseFields;
            fnn.ReverseFields = fnp.ReverseFields;
          }
        }

        if (source is CurveParameter cnp) {
          if (target is CurveParameter cnn) {
            cnn.NormaliseDomains = cnp.NormaliseDomains;
          }
        }
      }
    }

    /// <summary>
    /// Reverts all properties to their default states.
    /// </summary>
    /// <param name="target"></param>
    public static void RevertProperties(IParameter target, StateAspects aspects = StateAspects.Revertable) {

      // Unlike SiphonProperties, only the data, display, expression and modifier groups are reset
      // here. Name, access, requirement and variability are left alone even if their flags are
      // set.
      if (aspects.HasFlag(StateAspects.Data)) {
        target.PersistentDataWeak = null;
        target.HardMetaData = null;
        target.SoftMetaData = null;
      }

      if (aspects.HasFlag(StateAspects.Display)) {
        target.Display = ObjectDisplay.Visible;
        target.DisplayStyle = ObjectDisplayStyle.Viewport;
        target.ColourOverride = null;
      }

      if (aspects.HasFlag(StateAspects.Expression)) {
        if (target is AbstractParameter abs) {
          // Going through the ExpressionText setter clears the compiled expression and failure
          // text under the lock and invalidates the icons. The expression is re-enabled so that a
          // later text starts out active.
          abs.ExpressionText = null;
          abs.ExpressionEnabled = true;
        }
      }

      if (aspects.HasFlag(StateAspects.Modifiers)) {
        target.Modifiers = Modifiers.Empty;

        // Each subclass is reset to its neutral modifier state. As with the copy method, the type
        // tests are independent of one another.
        if (target is BooleanParameter tnp) {
          tnp.NegateValues = false;
          tnp.ReplaceNullsWithTrue = false;
          tnp.ReplaceNullsWithFalse = false;
        }

        if (target is IntegerParameter tni) {
          tni.IsIndex = false;
          tni.Indexing = IndexModifier.None;
        }

        if (target is NumericParameter tnn) {
          tnn.ExoticFilter = NumericFilter.All;
        }

        if (target is TextParameter tnf) {
          tnf.Casing = TextParameter.CasingBehaviour.None;
        }

        if (target is VectorParameter vnn) {
          vnn.UnitiseVectors = false;
          vnn.ReverseVectors = false;
        }

        if (target is FieldParameter fnn) {
          fnn.UnitiseFields = false;
          fnn.ReverseFields = false;
        }

        if (target is CurveParameter cnp) {
          cnp.FlipCurves = false;
          cnp.NormaliseDomains = CurveParameter.NormalisationMethod.None;
        }
      }
    }

    #endregion
    #region [Properties]

    /// <summary>
    /// Gets the current 'kind' of this parameter, which is pertinent to
    /// what it can and cannot do.
    /// </summary>
    public Kind Kind {
      // Derived anew on every read from the current parent, so it changes as soon as the parameter
      // is added to or removed from a component.
      get {

        // A parameter without a parent object is free floating on the canvas.
        if (ParentObject == null) {
          return Kind.Floating;
        }

        // The component's input list is checked before its output list. Anything that has a parent
        // but is neither an input nor an output of a founding component counts as a child.
        if (this.FoundingObject is Components.Component component) {

          if (component.Parameters.IsInput(this)) {
            return Kind.Input;
          }

          if (component.Parameters.IsOutput(this)) {
            return Kind.Output;
          }
        }

        return Kind.Child;
      }
    }

    public TypeFlavour TypeFlavour { get; }

    public string FallbackName { get; set; }

    /// <inheritdoc/>
    public override string DisplayName {
      // Precedence is: the full Nomen name when the CanvasDrawFullNames setting is on and the name
      // is not blank, then the user name, then FallbackName, and finally an empty string. For
      // example, with the setting off, a user name of "" and FallbackName "P", the result is "P".
      get {
        if (Settings.CanvasDrawFullNames.Value && !string.IsNullOrWhiteSpace(this.Nomen.Name)) {
          return this.Nomen.Name;
        }

        if (string.IsNullOrEmpty(this.UserName)) {
          return this.FallbackName ?? string.Empty;
        }

        return this.UserName;
      }
    }

    /// <summary>
    /// Ordered list of all input parameters for this one.
    /// </summary>
    public Connections Inputs { get; }

    /// <summary>
    /// Ordered list of all output parameters for this one.
    /// </summary>
    public Connections Outputs { get; }

    /// <inheritdoc/>
    public sealed override IObjectConnectivity Connectivity {
      // Inputs and outputs link through their owning object: an input reports its sources as
      // upstream and the parent as downstream, and an output reports the reverse. Floating and
      // child parameters report their own connection lists on both sides.
      get {
        switch (Kind) {
          case Kind.Input:
            // ParentObject is not null here, because Kind only returns Input or Output after
            // confirming a parent exists.
            return new ObjectConnectivity(this.InstanceId, Inputs.ToArray(), new Guid[] { ParentObject.InstanceId });

          case Kind.Output:
            return new ObjectConnectivity(this.InstanceId, new Guid[] { ParentObject.InstanceId }, Outputs.ToArray());

          case Kind.Floating:
          case Kind.Child:
            return new ObjectConnectivity(this.InstanceId, Inputs.ToArray(), Outputs.ToArray());

          default:
            // This is only reached if Kind yields an enum value other than the four handled above.
            throw new ArgumentOutOfRangeException("Unrecognised parameter Kind: " + Kind.ToString());
        }
      }
    }

    /// <summary>
    /// Gets the data requirement semantics of this parameter.
    /// </summary>
    public Requirement Requirement { get; set; }

    /// <summary>
    /// Gets the current data access method for this parameter.
    /// </summary>
    public Access Access { get; protected set; }

    /// <summary>
    /// ᵂᵃʳⁿⁱⁿᵍ: Changing external parameters without
    /// triggering proper recalculation or undo support.
    ///
    /// Modify the access property of a parameter **externally**.
    /// This method avoids any kind of recalculation on the solver, which may
    /// be required if the access class is set to be variant.
    /// </summary>
    /// <param name="access">New access. Need not be different from the old access.</param>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void OverrideAccess(Access access) {
      // The value is assigned with no change check, no expiry and no undo record, so callers must
      // handle any recalculation themselves.
      this.Access = access;
    }

    /// <summary>
    /// ᵂᵃʳⁿⁱⁿᵍ: Changing external parameters without
    /// triggering proper recalculation or undo support.
    ///
    /// Modify the access property of a parameter **externally**.
    /// This method avoids any kind of recalculation on the solver, which may
    /// be required if the access class is set to be variant.
    /// </summary>
    /// <param name="access">New access. Need not be different from the old access.</param>
    /// <param name="expire">True to expire if the access value changes.</param>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void OverrideAccess(Access access, bool expire) {

      // Assigning the same access is a no-op, so it causes no expiry.
      if (this.Access == access) {
        return;
      }

      this.Access = access;

      // Expiry only happens when the caller asks for it and the parameter is in a document, since
      // expiring a detached parameter has no solution to update.
      if (expire && Document != null) {
        Expire();
      }
    }

    /// <summary>
    /// Get or set the iteration variability for this parameter.
    /// This method ensures the value of <see cref="Access"/> always
    /// falls within the variable class.
    /// </summary>
    public AccessVariability AccessVariability {
      get { return _variability; }
      // After the new class is stored, Access is coerced into it: ItemsAndTwigs turns Tree into
      // Twig, ItemsAndTrees turns Twig into Item, and TwigsAndTrees turns Item into Twig. For
      // example, Access Tree with a new class of ItemsAndTwigs ends up as Twig.
      // ItemsAndTwigsAndTrees and the default class leave Access unchanged.
      set {
        if (_variability == value) {
          // No-op.
          return;
        }

        _variability = value;

        switch (_variability) {
          case AccessVariability.ItemsAndTwigs:
            if (Access == Access.Tree) {
              Access = Access.Twig;
            }
            break;

          case AccessVariability.ItemsAndTrees:
            if (Access == Access.Twig) {
              Access = Access.Item;
            }
            break;

          case AccessVariability.TwigsAndTrees:
            if (Access == Access.Item) {
              Access = Access.Twig;
            }
            break;

          default:
            break;
        }
      }
    }

    /// <summary>
    /// Gets the data modifiers attached to this parameter.
    /// </summary>
    public Modifiers Modifiers {
      get { return _modifiers; }
      set {
        // Null is normalised to Empty, so the getter never returns null and the equality test
        // below compares two real values.
        value ??= Modifiers.Empty;

        // Equal modifier sets skip the icon and layout invalidation, so reassigning an equivalent
        // value is cheap.
        if (Equals(_modifiers, value))
          return;

        _modifiers = value;
        InvalidateModifierIcons();
      }
    }

    /// <summary>
    /// Gets or sets the colour override for this parameter.
    /// </summary>
    public Colour ColourOverride {
      get { return _colourOverride; }
      set {
        // The reference check covers setting the same instance, and also null onto null.
        if (value == _colourOverride) {
          // We're setting _exactly_ the same property.
          return;
        }

        // A non-null value that is equal to the current colour is also treated as no change. Going
        // from a colour to null, or from null to a colour, always passes through.
        if (value != null)
        {
          if (value.Equals(_colourOverride))
          {
            // We're setting an equivalent of the current property.
            return;
          }
        }

        _colourOverride = value;

        // Only the icon cache is dropped here, without invalidating the layout, and then
        // subscribers are told through ColourOverrideModified after the field already holds the
        // new value.
        ClearModifierIcons();
        this.ColourOverrideModified?.Invoke(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// Raised whenever the colour override changes.
    /// </summary>
    protected event EventHandler ColourOverrideModified;

    /// <summary>
    /// Gets or sets the strong meta data attached to all values
    /// held by this parameter.
    /// </summary>
    public MetaData HardMetaData { get; set; }

    /// <summary>
    /// Gets or sets the weak meta data attached to all values
    /// held by this parameter.
    /// </summary>
    public MetaData SoftMetaData { get; set; }

    /// <summary>
    /// Gets the icons associated with this parameter.
    /// </summary>
    public ModifierIcons ModifierIcons
    {
      // The cached strip is returned until something clears it. Reading the field once into a
      // local means a concurrent clear cannot turn the return value into null halfway through.
      get {

        var icons = _modifierIcons;
        if (icons != null) {
          return icons;
        }

        // Build order sets the display order. The colour dot is prepended to the modifier icons
        // and the access icon is prepended in front of it; then meta data, expression, subclass
        // icons and the hidden icon are appended. The strip reads: access, colour, modifiers,
        // meta, expression, extras, hidden.
        icons = Modifiers.Icons;
        var colour = this.ColourOverride;
        if (colour != null) {
          icons = icons.Prepend(new ColourDotIcon(colour.ToEto()), "Display Override", "Unselected geometry is drawn in a custom colour.");
        }

        // An access icon is shown only when access can vary, since a fixed access has nothing to
        // signal.
        if (this.AccessVariability != default(AccessVariability)) {
          switch (this.Access) {
            default:
              break;

            case Access.Item:
              icons = icons.Prepend(_iconItemAccess, "Item", "This parameter treats data as individual items.");
              break;

            case Access.Twig:
              icons = icons.Prepend(_iconTwigAccess, "Twig", "This parameter treats data as lists of items.");
              break;

            case Access.Tree:
              icons = icons.Prepend(_iconTreeAccess, "Tree", "This parameter treats data as trees of items.");
              break;
          }
        }

        // One meta data icon stands for both kinds of meta data; only its caption and tooltip
        // change with which kinds are present.
        bool hasHard = !HardMetaData.IsNullOrEmpty();
        bool hasSoft = !SoftMetaData.IsNullOrEmpty();
        if (hasHard && hasSoft) {
          icons = icons.Append(StandardIcons.ModifierAssignMetas(), "Meta Data", "Strong and weak meta data are assigned to all values.");
        } else if (hasHard) {
          icons = icons.Append(StandardIcons.ModifierAssignMetas(), "Strong Meta Data", "Strong meta data are assigned to all values.");
        } else if (hasSoft) {
          icons = icons.Append(StandardIcons.ModifierAssignMetas(), "Weak Meta Data", "Weak meta data are assigned to all values.");
        }

        // The expression icon depends only on the enabled flag and non-blank text, not on whether
        // the expression compiled.
        if (this.ExpressionEnabled && !string.IsNullOrWhiteSpace(this.ExpressionText)) {
          icons = icons.Append(StandardIcons.ModifierExpression(), "Expression", "All data is post-processed by an expression.");
        }

        icons = AppendModifierIcons(icons);

        // Floating parameters never show the hidden icon. Only inputs, outputs and children that
        // are set to Hidden get it.
        switch (this.Kind) {
          case Kind.Input:
          case Kind.Output:
          case Kind.Child:
            switch(this.Display) {
              case ObjectDisplay.Hidden:
                icons = icons.Append(_iconHidden, "Hidden", "This parameter is hidden and will not draw its shapes in the viewports.");
                break;
            }
            break;
        }

        _modifierIcons = icons;
        return icons;
      }
    }

    /// <summary>
    /// Clears existing icons.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void ClearModifierIcons() {
      _modifierIcons = null;
    }

    void InvalidateModifierIcons() {
      ClearModifierIcons();
      this.InvalidateExistingLayout();
    }

    /// <summary>
    /// Subclass hook that receives the strip after the expression icon and before the hidden icon,
    /// and returns the extended strip.
    /// </summary>
    protected virtual ModifierIcons AppendModifierIcons(ModifierIcons icons) {
      return icons;
    }

    #region [Reimplementation]

    /// <summary>
    /// Allows the parameter to pick a single item from outside Grasshopper.
    /// </summary>
    protected virtual IPear PickOneItem() {
      // Returns null by default. Callers detect an override with IsReimplemented, so leaving this
      // method alone means single-item picking is not offered at all.
      return null;
    }

    /// <summary>
    /// Allows the parameter to pick multiple items from outside Grasshopper.
    /// </summary>
    protected virtual ITree PickManyItems() {
      // Returns null by default. When it is overridden, Pick and the empty-data quick actions
      // prefer this over PickOneItem.
      return null;
    }

    /// <summary>
    /// Allows the parameter to pick related items from outside Grasshopper.
    /// </summary>
    protected virtual ITree PickRelatedItems() {
      // Returns null by default. The related-items button needs both this override and a non-null
      // PickRelatedItemsNomen.
      return null;
    }

    /// <summary>
    /// Provides a nomenclature for the related items picker. You must implement both this and the
    /// picker method to have the picker appear.
    /// </summary>
    protected virtual Nomen PickRelatedItemsNomen {
      // A null nomen hides the related-items button even when PickRelatedItems is overridden.
      get { return null; }
    }
    #endregion

    /// <summary>
    /// ᴼᵛᵉʳʳᶦᵈᵉ.
    /// Create a <see cref="Control"/> which can be placed above this parameter
    /// on a <see cref="Components.Component"/> in a <see cref="Doc.Document"/>.
    /// </summary>
    public virtual Control CreateValueControl() {

      // A dropdown is offered only when the persistent data has at most one leaf and presets
      // exist. For example, with three stored values this returns null and no control is placed.
      var tree = this.PersistentDataWeak;
      if (tree != null && tree.LeafCount > 1) {
        return null;
      }

      var presets = this.PresetsWeak;
      if (presets == null || presets.Count == 0) {
        return null;
      }

      return CreatePresetDropdown(presets);
    }

    /// <summary>
    /// Creates a hoverable, clickable label which opens a list of name-value pairs.
    /// </summary>
    private Control CreatePresetDropdown(IPresets presets) {
      // Builds a link-styled label that shows the current preset name and opens a context menu of
      // all presets when clicked.
      var defaultFont = SystemFonts.Default();

      var drop = new Label {
        TextColor = SystemColors.LinkText,
        Font = new global::Eto.Drawing.Font(defaultFont.Typeface, defaultFont.Size, FontDecoration.Underline).WithStyleOf(defaultFont),
        Cursor = Cursors.Pointer,
        TextAlignment = TextAlignment.Center,
      };

      // The width is fixed to the widest of all preset names and the placeholder text, so the
      // label does not resize when its text changes. For example, a widest measure of 73.2 gives
      // ceil 74 plus 4, which is 78.
      float textWidth = 0f;
      var font = drop.Font;
      foreach (var item in presets.Names.Concat(new[] { "Choose preset…" })) {
        var size = font.MeasureString(item);
        textWidth = Maths.Max(textWidth, size.Width);
      }
      drop.Width = (int)Math.Ceiling(textWidth) + 4;
      // The shown name comes from the first non-null persistent item that matches a preset by
      // value. No data or no match shows the placeholder.
      var value = this.PersistentDataWeak?.NonNullItems.FirstOrDefault();
      var current = value is null ? null : presets.FindByValue(value);
      drop.Text = current?.Name ?? "Choose preset…";

      // One id is created per dropdown and shared by every preset click on it. The other editing
      // paths in this class pass Guid.Empty instead.
      var runtimeId = Guid.NewGuid();
      var menu = new ContextMenu();
      foreach (var preset in presets.AllPresets) {

        // Capture the preset in a local so each handler refers to its own preset.
        var captured = preset;
        var button = new ButtonMenuItem {
          Text = captured.Name,
          ToolTip = captured.Info,
          Image = captured.Tint != null ? MakeTintSwatch(captured.Tint.Value) : null,
        };

        // Clicking converts the preset value into a pear and does nothing if that fails. Otherwise
        // it records undo while the old data is still in place, replaces the data with a one-item
        // tree, expires and restarts the solution, and only then updates the label text.
        button.Click += (sender, e) => {
          var pear = Garden.IPear(captured.Value);
          if (pear == null)
            return;

          AddUndoRecord(new VerbNoun("Set", "Preset"), new PersistentDataAction(this, runtimeId));
          PersistentDataWeak = Garden.ITreeFromIPears(new[] { pear });
          Expire();
          Document?.Solution.Start(SolutionMode.Regular);

          drop.Text = captured.Name;
        };

        menu.Items.Add(button);
      }

      // The menu opens on any mouse-down over the label, anchored to the label.
      drop.MouseDown += (sender, e) => menu.Show(drop);

      return drop;
    }

    /// <summary>
    /// Builds a 16 by 16 swatch with a one-pixel black border; drawing the rectangle to 15 keeps
    /// the border inside the bitmap.
    /// </summary>
    private static global::Eto.Drawing.Image MakeTintSwatch(global::Eto.Drawing.Color tint) {
      var bitmap = new Bitmap(16, 16, PixelFormat.Format32bppRgba);
      using (var g = new global::Eto.Drawing.Graphics(bitmap)) {
        g.FillRectangle(tint, 0, 0, 16, 16);
        g.DrawRectangle(Colors.Black, 0, 0, 15, 15);
      }
      return bitmap;
    }

    /// <summary>
    /// ᴼᵛᵉʳʳᶦᵈᵉ.
    /// Edit the persistent values held by this parameter.
    /// </summary>
    /// <param name="preferPick">True if picking is preferred over editing.
    /// The value of this flag is overriden if pick is not implemented.</param>
    /// <param name="preferEdit">True if edit is preferred over picking.
    /// The value of this flag is overriden if edit is not implemented.</param>
    public virtual void EditPersistentValues(bool preferPick, bool preferEdit) {

      // Pick prefers PickManyItems over PickOneItem when both are overridden. It returns true
      // whenever some picker exists, even if the user cancels and gets null, so the caller does
      // not fall through to the editor. It returns false only when neither picker is overridden.
      bool Pick() {

        if (this.GetType().IsReimplemented(nameof(PickManyItems))) {

          var picked = PickManyItems();
          if (picked == null) {
            return true;
          }

          // Undo is recorded before the new tree is assigned, then the parameter expires and the
          // solution restarts, the same sequence the other setters in this class use.
          AddUndoRecord(new VerbNoun("Pick", "Items"), new PersistentDataAction(this, Guid.Empty));
          PersistentDataWeak = picked;
          Expire();
          Document?.Solution.Start(SolutionMode.Regular);

          return true;
        }

        if (this.GetType().IsReimplemented(nameof(PickOneItem))) {
          var item = PickOneItem();
          if (item == null) {
            return true;
          }

          AddUndoRecord(new VerbNoun("Pick", "Items"), new PersistentDataAction(this, Guid.Empty));
          PersistentDataWeak = Garden.ITreeFromIPears(new[] { item });
          Expire();
          Document?.Solution.Start(SolutionMode.Regular);

          return true;
        }

        return false;
      }

      // Edit opens a non-modal grid window over the persistent data and returns at once. Changes
      // arrive later through StateModified.
      bool Edit() {
        var assistant = this.TypeAssistantWeak;

        if (assistant == null) {
          // Only plain Parameter types get the generic assistant; other parameters without an
          // assistant pass null to the grid.
          if (this is Parameter || this is Parameter<object>) {
            assistant = new Grasshopper2.UI.EntryGrid.GenericAssistant(true);
          }
        }

        var grid = new Grasshopper2.UI.EntryGrid.GridControl(PersistentDataWeak, assistant, PresetsWeak);

        // Only the first modification in a window session records undo, so a whole editing session
        // becomes a single undo step.
        bool undo = true;
        grid.StateModified += (sender, e) => {
          if (undo) {
            undo = false;
            AddUndoRecord(new VerbNoun("Edit", "Data"), new PersistentDataAction(this, Guid.Empty));
          }

          PersistentDataWeak = grid.ModifiedTree;
          // Each grid change replaces the persistent tree and schedules a delayed expiry through
          // the solution instead of restarting it on every keystroke.
          Document?.Solution.DelayedExpire(this);
        };

        var size = grid.IdealSize;
        // The window is centred on the mouse: location equals the mouse position minus half the
        // size. For example, a 400 by 300 grid with the mouse at (1000, 800) opens at (800, 650).
        _entryGridForm = new Form {
          Location = Mouse.Position.Move((SizeF)(-size / 2)).ToPoint(),
          ClientSize = size,
          MinimumSize = new global::Eto.Drawing.Size(250, 250),
          ShowActivated = true,
          ShowInTaskbar = false,
          Title = "Data in '" + this.Nomen.Name + "'",
          Content = grid,
          WindowStyle = Rhino.Runtime.HostUtils.RunningOnWindows ? WindowStyle.Utility : WindowStyle.Default,
          Owner = Editor.ThisOrRhino,
        };

        // The Closed handler clears _entryGridForm so that a later call can open a new window.
        _entryGridForm.Closed += FormClosing;
        _entryGridForm.Show();
        return true;
      }

      // Detaches itself from the form and clears the field only if it still refers to this form.
      // Any exception during cleanup is swallowed.
      void FormClosing(object sender, EventArgs e) {
        try {

          // Decouple subscription.
          if (sender is Form form) {
            form.Closed -= FormClosing;
          }

          if (sender == _entryGridForm) {
            _entryGridForm = null;
          }
        } catch {
          // No-op.
        }
      }

      // Only execute this method if this is a floating parameter with no source.
      if (this.Inputs.Count > 0)
        return;

      // A window that is already open takes precedence, so a second request does nothing.
      if (_entryGridForm != null)
        return;

      // Decision order: preferEdit always opens the editor. Then preferPick tries a picker. Then
      // empty data tries a picker. Otherwise the editor opens. For example, with no flags, no
      // stored paths and PickManyItems overridden, the picker runs; with stored data the editor
      // opens instead.
      if (preferEdit) {
        Edit();
        return;
      }

      if (preferPick && Pick())
        return;

      if (this.PersistentDataWeak.PathCount == 0 && Pick())
        return;

      Edit();
    }

    /// <summary>
    /// ᴼᵛᵉʳʳᶦᵈᵉ.
    /// Edit the meta data attached to this parameter.
    /// </summary>
    public void EditMetaData() {

      // Only one meta data window can be open per parameter at a time.
      if (_metaGridForm != null)
        return;

      // Each meta data kind gets its own grid and tab. Edits write back straight to HardMetaData
      // and SoftMetaData.
      var gridHard = new GridControl(this.HardMetaData);
      var gridSoft = new GridControl(this.SoftMetaData);

      gridHard.SetTitle("Strong meta data", "Assign these meta data to every value, overriding existing data if necessary.");
      gridSoft.SetTitle("Weak meta data", "Assign these meta data to every value, unless they conflict with existing data.");

      var tabs = new TabControl {
        Pages = {
          new TabPage(gridHard) {
            Text = nameHard(),
            ToolTip = "Edit the strong data in this parameter.",
          },

          new TabPage(gridSoft) {
            Text = nameSoft(),
            ToolTip = "Edit the weak data in this parameter.",
          },
        }
      };

      // The tab caption includes the entry count when there is any; for example, three strong
      // entries give "Strong Data (3)".
      string nameHard() {
        if (!HardMetaData.IsNullOrEmpty()) {
          return $"Strong Data ({HardMetaData.Count})";
        }

        return "Strong Data";
      }

      string nameSoft() {
        if (!SoftMetaData.IsNullOrEmpty()) {
          return $"Weak Data ({SoftMetaData.Count})";
        }

        return "Weak Data";
      }

      // The selected tab is remembered in CustomValues under MetaTabIndex, so reopening the editor
      // shows the same tab.
      void metaChanged(object sender, EventArgs e) {
        this.CustomValues.Set("MetaTabIndex", tabs.SelectedIndex);
      }

      // Each edit replaces the strong meta data, refreshes the tab caption with the new count and
      // schedules a delayed expiry.
      void updatedHard(object sender, EventArgs e) {
        this.HardMetaData = gridHard.ModifiedMetaData;
        tabs.Pages[0].Text = nameHard();
        this.Document?.Solution.DelayedExpire(this);
      }

      void updatedSoft(object sender, EventArgs e) {
        this.SoftMetaData = gridSoft.ModifiedMetaData;
        tabs.Pages[1].Text = nameSoft();
        this.Document?.Solution.DelayedExpire(this);
      }

      void FormClosing(object sender, EventArgs e) {
        try {

          // Decouple subscription.
          if (sender is Form form) {
            form.Closed -= FormClosing;
          }

          if (sender == _metaGridForm) {
            _metaGridForm = null;
          }
        } catch {
          // No-op.
        }
      }

      // A stored index is clipped to 0 or 1. Without one, the weak tab opens whenever weak data
      // exists, even if strong data exists too; otherwise the strong tab opens. For example, with
      // no stored index, strong empty and weak holding two entries, tab 1 is selected.
      var metaTabIndex = this.CustomValues.Get("MetaTabIndex", -1);
      if (metaTabIndex == -1) {
        if (this.HardMetaData.IsNullOrEmpty() && this.SoftMetaData.IsNullOrEmpty()) {
          tabs.SelectedIndex = 0;
        } else if (this.SoftMetaData.IsNullOrEmpty()) {
          tabs.SelectedIndex = 0;
        } else {
          tabs.SelectedIndex = 1;
        }
      } else {
        tabs.SelectedIndex = metaTabIndex.Clip(0, 1);
      }

      // The handler is attached after the first selection, so the initial choice is not written
      // back into CustomValues.
      tabs.SelectedIndexChanged += metaChanged;

      var idealHard = gridHard.IdealSize;
      var idealSoft = gridSoft.IdealSize;

      // The window takes the larger of the two grids' ideal sizes, but never less than 400 by 300.
      var size = new global::Eto.Drawing.Size(
        Maths.Max(idealHard.Width, idealSoft.Width, 400),
        Maths.Max(idealHard.Height, idealSoft.Height, 300)
        );

      gridHard.StateModified += updatedHard;
      gridSoft.StateModified += updatedSoft;

      _metaGridForm = new Form {
        Location = Mouse.Position.Move((SizeF)(-size / 2)).ToPoint(),
        ClientSize = size,
        MinimumSize = new global::Eto.Drawing.Size(400, 300),
        ShowActivated = true,
        ShowInTaskbar = false,
        Title = "Meta data in '" + this.Nomen.Name + "'",
        Content = tabs,
        WindowStyle = Rhino.Runtime.HostUtils.RunningOnWindows ? WindowStyle.Utility : WindowStyle.Default,
        Owner = Editor.ThisOrRhino,
      };

      _metaGridForm.Closed += FormClosing;
      _metaGridForm.Show();
    }

    /// <summary>
    /// ᴼᵛᵉʳʳᶦᵈᵉ.
    /// Expires any reference to any Rhino object as determined by the filter predicate.
    /// </summary>
    /// <param name="filter">Gets the id of an object and returns true if that object qualifies for expiration.</param>
    /// <param name="document">The active document.</param>
    /// <param name="retainReferences">False if the references should be deleted, true if the references
    /// should be left where they are even though they are obsolete.</param>
    /// <returns>True if any reference was modified, false otherwise.</returns>
    public virtual bool ExpireReferences(
      Func<Guid, bool> filter,
      RhinoDoc document,
      bool retainReferences
      )
    {
      // References are stored as meta data on the pears, so a tree with no meta at all cannot hold
      // any and returns false straight away.
      var tree = this.PersistentDataWeak;
      if (tree == null || tree.MetaCount == 0) {
        return false;
      }

      bool changed = false;
      bool modified = false;
      // The computed tree is fetched lazily, and only once, the first time a missing reference
      // needs to be checked against the current output.
      ITree currentVolatile = null;

      // Returns true when the computed data holds a non-null value at the same twig and item
      // index. Positions beyond the computed tree count as absent.
      bool IsValueInCurrentTree(int twigIndex, int itemIndex) {
        if (currentVolatile == null) {
          currentVolatile = this.State?.Data?.Tree();
          if (currentVolatile == null) {
            currentVolatile = Garden.ITreeEmpty();
          }
        }

        if (twigIndex >= currentVolatile.PathCount)
          return false;

        var twig = currentVolatile.Twigs[twigIndex];
        if (itemIndex >= twig.LeafCount)
          return false;

        return !twig.NullAt(itemIndex);
      }

      // Twigs without meta data are reused as they are; only twigs that contain changed pears are
      // rebuilt.
      var newTwigs = new ITwig[tree.PathCount];
      for (int i = 0; i < tree.PathCount; ++i) {

        var twig = tree.Twigs[i];
        if (twig.MetaCount == 0) {
          newTwigs[i] = twig;
          continue;
        }

        // The pear array is copied only on the first relinked change in this twig, so untouched
        // twigs allocate nothing.
        var newPears = default(IPear[]);

        for (int j = 0; j < twig.LeafCount; ++j) {
          var pear = twig[j];
          // Only pears whose reference id passes the caller's filter are considered.
          if (pear.TryMeta(StandardNames.Rhino.Id, out Guid refId) && filter(refId)) {
            // For a missing object, the stored data is never rewritten. The parameter is flagged
            // as modified when the value still shows in the output and references are not
            // retained, or when it no longer shows and they are retained.
            if (!ReferencedObjects.ReferenceExists(document, refId)) {
              if (IsValueInCurrentTree(i, j)) {
                if (!retainReferences) {
                  modified = true;
                }
              } else {
                if (retainReferences) {
                  modified = true;
                }
              }
            } else {
              // For an existing object, a relink that changes neither item nor meta is ignored. A
              // real change replaces the pear and marks the tree as both changed and modified.
              if (Relink(pear, filter, document, out var relinkedPear) == LinkResult.Relinked) {
                if (!IsUnchangedByRelink(pear, relinkedPear)) {
                  newPears ??= twig.ToPearArray(ToArrayMethod.Always);
                  newPears[j] = relinkedPear;
                  changed = true;
                  modified = true;
                }
              }
            }
          }
        }

        if (newPears == null) {
          newTwigs[i] = tree.Twigs[i];
        } else {
          newTwigs[i] = Garden.ITwigFromPears(newPears);
        }
      }

      // The persistent tree is rebuilt only when a pear actually changed. Expiry happens only for
      // parameters without sources, and the return value reports any modification.
      if (modified) {
        if (changed) {
          this.PersistentDataWeak = Garden.ITreeFromITwigs(tree.Paths, newTwigs);
        }

        if (this.Inputs.Count == 0) {
          this.Expire();
        }
      }
      return modified;
    }

    /// <summary>
    /// Determines if relinking a pear produced a pear with the same item and meta as the original,
    /// i.e. whether the pear still references the same object and the relink changed none of its
    /// properties.
    /// </summary>
    protected internal static bool IsUnchangedByRelink(IPear existing, IPear linked) {
      // A null on either side counts as changed, so the caller treats the relink as producing a
      // new pear.
      if (existing == null || linked == null) {
        return false;
      }
      return Grasshopper2.Types.Assistant.Relinking.IsUnchanged(existing.Item, existing.Meta, linked.Item, linked.Meta);
    }

    /// <summary>
    /// Returns Relinked with a new pear only when the reference id passes the filter, the object
    /// exists, the type's assistant supports linking, and Link succeeds. Every other path hands
    /// back the original pear as linked, so callers can always use the out value.
    /// </summary>
    protected internal static LinkResult Relink(IPear pear, Func<Guid, bool> filter, RhinoDoc document, out IPear linked) {
      if (pear.HasMeta() && pear.Meta.HasReferenceId(out var refId) && filter(refId)) {
        if (!ReferencedObjects.ReferenceExists(document, refId)) {
          linked = pear;
          return LinkResult.Failed;
        }

        var assistant = TypeAssistantServer.FindByType(pear.Type);
        if (assistant == null || !assistant.ZupportsLink) {
          linked = pear;
          return LinkResult.Failed;
        }

        var result = assistant.Link(pear, out linked, document);
        // Any result other than Relinked discards whatever Link wrote out and restores the
        // original pear.
        if (result != LinkResult.Relinked) {
          linked = pear;
        }
        return result;
      }

      linked = pear;
      return LinkResult.Failed;
    }

    #endregion
    #region [Descriptions]

    /// <summary>
    /// Describes the volatile data held by this parameter.
    /// </summary>
    public LazyStrings[] VolatileDataDescription() {
      // Describes the computed data, not the persistent data. A missing or pathless tree produces
      // a sentence about where data would have come from.
      var tree = this.State.Data.Tree();
      if (tree == null || tree.PathCount == 0) {
        return NoDataDescription();
      }

      return SomeDataDescription(tree, PresetsWeak);
    }

    /// <summary>
    /// The wording depends on the source count: none gives "No internal data.", and two sources
    /// give "No data inherited from 2 sources."
    /// </summary>
    private LazyStrings[] NoDataDescription() {

      if (this.Inputs.Count == 0) {
        return new[] {
          new LazyStrings("No internal data."),
        };
      }

      if (this.Inputs.Count == 1) {
        return new[] {
          new LazyStrings("No data inherited from 1 source."),
        };
      }

      return new[] {
        new LazyStrings($"No data inherited from {Inputs.Count} sources."),
      };
    }

    /// <summary>
    /// Produces a one-line summary followed by the per-item or per-twig lines. For example, five
    /// leaves, one source, two metas and no nulls give "5 items inherited from 1 source (2
    /// metas).".
    /// </summary>
    private LazyStrings[] SomeDataDescription(ITree tree, IPresets presets) {
      int channels = tree.LeafCount;
      int metas = tree.MetaCount;
      int nulls = tree.NullCount;

      string lChannels;
      if (channels == 0) {
        lChannels = "No items";
      } else if (channels == 1) {
        lChannels = "One item";
      } else {
        lChannels = channels.ToString() + " items";
      }

      string lBranches;
      if (this.Inputs.Count == 0) {
        lBranches = "defined internally";
      } else if (this.Inputs.Count == 1) {
        lBranches = "inherited from 1 source";
      } else {
        lBranches = $"inherited from {Inputs.Count} sources";
      }

      string lMeta;
      if (metas == 0) {
        lMeta = null;
      } else if (metas == 1) {
        lMeta = $"{metas} meta";
      } else {
        lMeta = $"{metas} metas";
      }

      string lNull;
      if (nulls == 0) {
        lNull = null;
      } else if (nulls == 1) {
        lNull = $"{nulls} null";
      } else {
        lNull = $"{nulls} nulls";
      }

      // Meta and null counts appear in parentheses only when they are non-zero; when both are
      // present they are joined with a comma.
      string line;
      if (lMeta == null && lNull == null) {
        line = string.Empty;
      } else if (lMeta != null && lNull != null) {
        line = $" ({lMeta}, {lNull})";
      } else if (lMeta != null) {
        line = " (" + lMeta + ")";
      } else {
        line = " (" + lNull + ")";
      }

      var lines = new List<LazyStrings>();
      lines.Add(new LazyStrings($"{lChannels} {lBranches}{line}."));
      lines.AddRange(TreeDescription(tree, presets));
      return lines.ToArray();
    }

    /// <summary>
    /// An empty tree adds nothing. A single path lists its items one by one. More paths list one
    /// summary line per twig.
    /// </summary>
    internal static LazyStrings[] TreeDescription(ITree tree, IPresets presets) {

      if (tree.PathCount == 0) {
        return Array.Empty<LazyStrings>();
      }

      if (tree.PathCount == 1) {
        return ItemsDescription(tree, presets);
      }

      return TwigsDescription(tree);
    }

    /// <summary>
    /// Lists items 0 to 15, then a skip marker, then the last item. With 40 items the lines are 0
    /// to 15, the marker, then 39. With exactly 16 items every item is listed and no marker is
    /// added.
    /// </summary>
    private static LazyStrings[] ItemsDescription(ITree tree, IPresets presets) {

      var list = new List<LazyStrings>();
      var twig = tree.Twigs[0];
      int max = twig.LeafCount - 1;
      for (int i = 0; i < twig.LeafCount; ++i) {
        list.Add(ItemDescription(i, max, twig[i], presets));
        if (i == 15 && twig.LeafCount > 16) {
          // The marker is padded to the index width plus one, so its separator lines up with the
          // separators of the index lines. For example, with a highest index of 39 it is padded to
          // three characters.
          list.Add(new LazyStrings(new string(new[] { IndexSkipSymbol, IndexSeparator }).PadLeft(max.ToString().Length + 1)));
          list.Add(ItemDescription(max, max, twig[max], presets));
          break;
        }
      }

      return list.ToArray();
    }

    /// <summary>
    /// Lists twigs 0 to 15, then a gap, then the last twig, when there are more than 17 twigs.
    /// Setting i to max minus 1 makes the loop increment land on the last twig. For example, 30
    /// twigs list 0 to 15, the gap, and 29; 17 twigs are all listed.
    /// </summary>
    private static LazyStrings[] TwigsDescription(ITree tree) {

      var paths = new List<Path>();
      var twigs = new List<ITwig>();
      int leafColumn = 0;
      int nullColumn = 0;
      int metaColumn = 0;

      int max = tree.PathCount - 1;
      for (int i = 0; i <= max; ++i) {
        var twig = tree.Twigs[i];
        paths.Add(tree.Paths[i]);
        twigs.Add(twig);

        // The column widths are measured only over the listed twigs, so a skipped twig with a
        // large count does not widen the columns.
        leafColumn = Maths.Max(leafColumn, twig.LeafCount);
        nullColumn = Maths.Max(nullColumn, twig.NullCount);
        metaColumn = Maths.Max(metaColumn, twig.MetaCount);

        if (max > 16 && i == 15) {
          paths.Add(null);
          twigs.Add(null);
          i = max - 1;
        }
      }

      // The largest counts are turned into digit widths. A zero null or meta maximum gives width
      // 0, which hides that field on every line. For example, a largest item count of 120 gives
      // width 3.
      leafColumn = leafColumn.ToString().Length;
      nullColumn = nullColumn == 0 ? 0 : nullColumn.ToString().Length;
      metaColumn = metaColumn == 0 ? 0 : metaColumn.ToString().Length;

      var list = new List<LazyStrings>();
      for (int i = 0; i < twigs.Count; ++i) {
        if (twigs[i] == null) {
          list.Add(new LazyStrings(" ⁞"));
        } else {
          list.Add(TwigDescription(paths[i], twigs[i], leafColumn, metaColumn, nullColumn));
        }
      }
      return list.ToArray();
    }

    /// <summary>
    /// The index is right-aligned to the width of the highest index. For example, i of 3 with n of
    /// 120 becomes two spaces, "3", the separator and a space.
    /// </summary>
    private static LazyStrings ItemDescription(int i, int n, IPear pear, IPresets presets) {
      string index = i.ToString();
      index = index.PadLeft(n.ToString().Length);
      index = index + IndexSeparator.ToString() + " ";

      if (pear == null) {
        return new LazyStrings(index + "null");
      }

      // A value that matches a preset is shown by the preset's name. Integer values also get the
      // raw number as a second string.
      if (presets != null) {

        var preset = presets.FindByValue(pear.Item);
        if (preset != null) {
          if (pear.Type == typeof(int)) {
            return new LazyStrings(index + preset.Name, $"({pear.Item})");
          }

          return new LazyStrings(index + preset.Name);
        }
      }

      // The assistant is looked up first by the declared type, then by the runtime value. Without
      // one, a lazy string shows a placeholder until the item's ToString result is requested.
      var assistant = TypeAssistantServer.FindByType(pear.Type) ?? TypeAssistantServer.FindByValue(pear.Item);
      if (assistant == null) {
        return new LazyStrings(new LazyString(index + "formatting…", () => index + pear.Item.ToString()));
      }

      return assistant.DescribeLazyBoth(pear, index);
    }

    /// <summary>
    /// Produces the path and a counts column, with meta before nulls. For example, widths of 3, 1
    /// and 0 with 7 items and 2 metas give "items:  7 m:2".
    /// </summary>
    private static LazyStrings TwigDescription(Path path, ITwig twig, int leafColumn, int metaColumn, int nullColumn) {
      string lLeaf = "items:" + twig.LeafCount.ToString().PadLeft(leafColumn);
      string lMeta = string.Empty;
      string lNull = string.Empty;

      if (nullColumn > 0) {
        lNull = " n:" + twig.NullCount.ToString().PadLeft(nullColumn);
      }

      if (metaColumn > 0) {
        lMeta = " m:" + twig.MetaCount.ToString().PadLeft(metaColumn);
      }

      return new LazyStrings(
        path.ToString(),
        lLeaf + lMeta + lNull);
    }

    #endregion
    #region [Expressions]

    /// <summary>
    /// Toggling only invalidates the icons. Callers are responsible for expiring the parameter so
    /// the change takes effect.
    /// </summary>
    public bool ExpressionEnabled {
      get { return _expressionEnabled; }
      set {
        if (_expressionEnabled == value) {
          return;
        }

        _expressionEnabled = value;
        InvalidateModifierIcons();
      }
    }

    /// <summary>
    /// The text swap and the reset of the compiled expression and failure text happen together
    /// under the lock. Compiling is deferred to the next Expression read.
    /// </summary>
    public string ExpressionText {
      get { return _expressionText; }
      set {
        lock (_expressionLock) {
          if (Equals(_expressionText, value)) {
            return;
          }

          _expressionText = value;
          _expression = null;
          _expressionFailure = null;
        }

        // Icon invalidation runs outside the lock so that layout work never holds it.
        InvalidateModifierIcons();
      }
    }

    /// <summary>
    /// Cache hits are read under the lock, and compiling happens outside it. The result is stored
    /// only if the text is unchanged, so a newer text set during compiling keeps its own reset
    /// state. Two concurrent readers may each compile; the cache keeps whichever stores last.
    /// </summary>
    public Expression Expression {
      get {
        string code;
        Expression expression;

        lock (_expressionLock) {
          code = _expressionText;
          if (string.IsNullOrWhiteSpace(code)) {
            return null;
          }

          expression = _expression;
          if (expression != null) {
            return expression;
          }
        }

        expression = Expression.TryCreate(code, out string failure);
        lock (_expressionLock) {
          if (string.Equals(_expressionText, code)) {
            _expression = expression;
            _expressionFailure = failure;
          }
        }

        return expression;
      }
    }

    #endregion
    #region [Computing]

    /// <summary>
    /// Clears the icon cache and expires every downstream object that can still be found by id. A
    /// parameter owned by a component or parent object also expires that owner.
    /// </summary>
    protected override void ExpireAllRecipients() {
      _modifierIcons = null;
      if (Document is Document document) {
        foreach (var guid in Outputs.Forwards) {
          document.Objects.Find(guid)?.Expire();
        }
      }

      switch (this.Kind) {
        case Kind.Input:
        case Kind.Output:
        case Kind.Child:
          ParentObject?.Expire();
          break;
      }
    }

    /// <summary>
    /// The token is checked before any work, so a cancelled solution stops here without touching
    /// sources.
    /// </summary>
    protected override SolutionData ComputeInternal(Solution solution, CallStack stack) {
      var token = solution.Token;
      token.ThrowIfCancellationRequested();

      var kind = this.Kind;
      // An output takes the tree its parent produced under this parameter's InstanceId, and an
      // empty tree if there is none. The pass-through data reports zero duration.
      if (kind == Kind.Output) {
        var tree = ParentObject.Compute(solution, stack).Tree(this.InstanceId) ?? CreateEmptyTree();
        var pass = SolutionData.FromData(solution.Id, TimeSpan.Zero, tree);
        return ModifyAndProcessResult(solution, stack, pass);
      }

      var inputs = Inputs.ToArray();
      SolutionData result;
      // Connected sources take precedence; persistent data is used only when nothing is connected.
      if (inputs.Length > 0) {
        result = CollectFromSources(solution, stack, inputs);
      } else {
        result = CollectFromPersistent(solution.Id);
      }

      // Guarantees a tree before modifiers run, so ModifyAndProcessResult never sees a missing
      // tree from these collectors.
      if (result.Tree() == null) {
        result.SetTree(CreateEmptyTree());
      }

      // The emptiness test looks at the tree after the expression and modifiers, so a parameter
      // whose data was, for example, removed entirely as nulls also gets the warning.
      var final = ModifyAndProcessResult(solution, stack, result);
      var compute = final.Tree();
      if (compute.PathCount == 0) {
        // MayBeMissing suppresses the empty-data warning and all of its quick actions.
        if (this.Requirement != Requirement.MayBeMissing) {
          MessageAction[] actions = null;

          // A source-less input or floating parameter offers one data action: Pick Values when
          // PickManyItems is overridden, otherwise Pick Value when PickOneItem is, otherwise Edit
          // Values.
          if (kind == Kind.Input || kind == Kind.Floating) {
            if (this.Inputs.Count == 0) {

              if (this.GetType().IsReimplemented(nameof(PickManyItems))) {
                actions = new[] { new MessageAction(
                  (a,b) => SetManyHandler(),
                  "Pick Values",
                  "Pick many values to assign to this parameter.")
                };
              } else if (this.GetType().IsReimplemented(nameof(PickOneItem))) {
                actions = new[] {
                  new MessageAction(
                    (a,b) => SetOneHandler(),
                    "Pick Value",
                    "Pick one value to assign to this parameter."),
                };
              } else {
                actions = new[] {
                  new MessageAction(
                    (a,b) => EditHandler(),
                    "Edit Values",
                    "Edit the values assigned to this parameter."),
                };
              }

            }
          }

          // Only inputs with no sources get helper objects offered. The actions array was already
          // filled above for this case, so Append extends it.
          if (kind == Kind.Input && Inputs.Count == 0) {

            [UiName("Pick Preset")]
            [UiInfo("Attach a preset picker to this input.")]
            void pickPresetAction(IDocumentObject obj, Message message) {
              var uta = new ActionList();
              var picker = new PresetPickerObject();

              // Each helper is dropped 150 units left of the inlet and connected, all inside one
              // action list that becomes a single undo record. The helper is then expired and the
              // solution restarted.
              var location = ((IParameterAttributes)this.Attributes).Inlet.Move(-150.0F, 0.0F);
              this.Document.Methods.DropObject(picker, location, uta);
              Connections.Connect(picker, this, uta);

              this.AddUndoRecord(uta.ToRecord(new VerbNoun("Connect", "Preset Picker")));

              picker.Expire();
              this.Document.Solution.Start(SolutionMode.Regular);
            }

            var presets = this.PresetsWeak;
            if (presets != null && presets.Count > 0) {
              actions = actions.Append(new MessageAction(pickPresetAction));
            }

            // At most one slider or picker is offered, chosen by the first matching parameter
            // type. Number, integer and field parameters need a hint.
            if (this is NumberParameter numberParameter && numberParameter.Hint != null) {

              [UiName("Add Slider")]
              [UiInfo("Attach a unmber slider to this input.")]
              void addSliderAction(IDocumentObject obj, Message message) {
                var uta = new ActionList();
                var slider = new NumberSliderObject(numberParameter.Nomen.Name, numberParameter.Hint);

                var location = ((IParameterAttributes)this.Attributes).Inlet.Move(-150.0F, 0.0F);
                this.Document.Methods.DropObject(slider, location, uta);
                Connections.Connect(slider, this, uta);

                this.AddUndoRecord(uta.ToRecord(new VerbNoun("Connect", "Slider")));

                slider.Expire();
                this.Document.Solution.Start(SolutionMode.Regular);
              }

              actions = actions.Append(new MessageAction(addSliderAction));

            } else if (this is IntegerParameter integerParameter && integerParameter.Hint != null) {

              [UiName("Add Slider")]
              [UiInfo("Attach a unmber slider to this input.")]
              void addSliderAction(IDocumentObject obj, Message message) {

                // If building the slider from the integer hint throws, a fixed default slider
                // setup is used instead.
                UiNumber number = null;
                try {
                  number = new UiNumber(0, integerParameter.Hint.Value, integerParameter.Hint.Lower, integerParameter.Hint.Upper);

                } catch {
                  number = new UiNumber(0, 0, 100, 1000);
                }

                var uta = new ActionList();
                var slider = new NumberSliderObject(integerParameter.Nomen.Name, number);

                var location = ((IParameterAttributes)this.Attributes).Inlet.Move(-150.0F, 0.0F);
                this.Document.Methods.DropObject(slider, location, uta);
                Connections.Connect(slider, this, uta);

                this.AddUndoRecord(uta.ToRecord(new VerbNoun("Connect", "Slider")));

                slider.Expire();
                this.Document.Solution.Start(SolutionMode.Regular);
              }

              actions = actions.Append(new MessageAction(addSliderAction));

            } else if (this is FieldParameter fieldParameter && fieldParameter.Hint != null) {

              [UiName("Add Slider")]
              [UiInfo("Attach a number slider to this input.")]
              void addSliderAction(IDocumentObject obj, Message message) {
                var uta = new ActionList();
                var slider = new NumberSliderObject(fieldParameter.Nomen.Name, fieldParameter.Hint);

                var location = ((IParameterAttributes)this.Attributes).Inlet.Move(-150.0F, 0.0F);
                this.Document.Methods.DropObject(slider, location, uta);
                Connections.Connect(slider, this, uta);

                this.AddUndoRecord(uta.ToRecord(new VerbNoun("Connect", "Slider")));

                slider.Expire();
                this.Document.Solution.Start(SolutionMode.Regular);
              }

              actions = actions.Append(new MessageAction(addSliderAction));

            } else if (this is AngleParameter) {

              [UiName("Add Protractor")]
              [UiInfo("Attach an angle protractor to this input.")]
              void protractorAction(IDocumentObject obj, Message message) {
                var uta = new ActionList();
                var picker = new ProtractorObject();

                var location = ((IParameterAttributes)this.Attributes).Inlet.Move(-150.0F, 0.0F);
                this.Document.Methods.DropObject(picker, location, uta);
                Connections.Connect(picker, this, uta);

                this.AddUndoRecord(uta.ToRecord(new VerbNoun("Connect", "Protractor")));

                picker.Expire();
                this.Document.Solution.Start(SolutionMode.Regular);
              }

              actions = actions.Append(new MessageAction(protractorAction));

            } else if (this is ComplexParameter) {

              [UiName("Add Complex Picker")]
              [UiInfo("Attach a complex number picker to this input.")]
              void complexPickerAction(IDocumentObject obj, Message message) {
                var uta = new ActionList();
                var picker = new ComplexPickerObject();

                var location = ((IParameterAttributes)this.Attributes).Inlet.Move(-150.0F, 0.0F);
                this.Document.Methods.DropObject(picker, location, uta);
                Connections.Connect(picker, this, uta);

                this.AddUndoRecord(uta.ToRecord(new VerbNoun("Connect", "Complex Picker")));

                picker.Expire();
                this.Document.Solution.Start(SolutionMode.Regular);
              }

              actions = actions.Append(new MessageAction(complexPickerAction));

            } else if (this is ColourParameter) {

              [UiName("Add Colour Swatch")]
              [UiInfo("Attach a colour picker to this input.")]
              void colourPickerAction(IDocumentObject obj, Message message) {
                var uta = new ActionList();
                var picker = new ColourSwatchObject();

                var location = ((IParameterAttributes)this.Attributes).Inlet.Move(-150.0F, 0.0F);
                this.Document.Methods.DropObject(picker, location, uta);
                Connections.Connect(picker, this, uta);

                this.AddUndoRecord(uta.ToRecord(new VerbNoun("Connect", "Colour Swatch")));

                picker.Expire();
                this.Document.Solution.Start(SolutionMode.Regular);
              }

              actions = actions.Append(new MessageAction(colourPickerAction));
            }

          }

          // Inputs use the common info text for local or remote absence. Other kinds get a fixed
          // note that empty parameters play no role.
          if (kind == Kind.Input) {
            if (this.Inputs.Count == 0) {
              result.AddMessage(Message.Warning(CommonMessages.NoLocalDataText(this), CommonMessages.NoLocalDataInfo(this), actions));
            } else {
              result.AddMessage(Message.Warning(CommonMessages.NoRemoteDataText(this), CommonMessages.NoRemoteDataInfo(this), actions));
            }
          } else {
            if (this.Inputs.Count == 0) {
              result.AddMessage(Message.Warning(CommonMessages.NoLocalDataText(this), "Empty parameters play no role in the computation.", actions));
            } else {
              result.AddMessage(Message.Warning(CommonMessages.NoRemoteDataText(this), "Empty parameters play no role in the computation.", actions));
            }
          }
        }
      }

      // With DuplicateInputs on, trees of any flavour other than sealed or struct are replaced by
      // a deep copy when one can be made; a failed copy keeps the original tree.
      if (Settings.DuplicateInputs.Value) {
        var tree = result.Tree();
        switch (tree.TypeFlavour) {
          case TypeFlavour.Sealed:
          case TypeFlavour.Struct:
            break;

          default:
            var copy = Garden.TryCreateDeepCopy(tree);
            if (copy != null) {
              result.SetTree(copy);
            }
            break;
        }
      }

      return final;
    }

    /// <summary>Collect all sources and gathers all their returned trees into an array.
    /// A null or empty response does not gather.</summary>
    /// <param name="solution">Solution context.</param>
    /// <param name="stack">Call stack context.</param>
    /// <param name="inputs">Identities of the objects to collect.</param>
    protected ITree[] GetAllSourceTrees(Solution solution, CallStack stack, Guid[] inputs) {
      // A null or empty id list returns an empty array without requiring a document.
      if (inputs.IsNullOrEmpty()) {
        return Array.Empty<ITree>();
      }

      // The parameter's own document is preferred, then the solution's; with neither, collecting
      // cannot look up sources and throws.
      var doc = this.Document ?? solution.Document;
      if (doc == null) {
        throw new Exception("Parameters cannot collect source data unless they are part of a document.");
      }

      var document = doc;
      // This parameter is added to the call stack that is passed to every source's Compute call.
      stack += this;

      var trees = new List<ITree>(inputs.Length);
      for (int i = 0; i < inputs.Length; ++i) {
        // Cancellation is checked before each source, so a long list of sources stops promptly.
        solution.Token.ThrowIfCancellationRequested();

        // Ids that no longer resolve, and sources returning null or pathless trees, are skipped.
        // The result keeps the input order of the remaining trees.
        var other = document.Objects.Find(inputs[i]);
        if (other == null)
          continue;

        var data = other.Compute(solution, stack);
        var tree = data?.Tree();
        if (tree == null || tree.PathCount == 0)
          continue;

        trees.Add(tree);
      }

      if (trees.Count == 0) {
        return Array.Empty<ITree>();
      }

      return trees.ToArray();
    }

    public Action<ITree[]> PostProcessInputTrees { get; set; }

    /// <summary>
    /// Pipeline order: expression, then modifiers, then strong and weak meta data, then
    /// ProcessResult. Because modifiers run after the expression, a remove-nulls modifier also
    /// drops values that the expression turned into nulls.
    /// </summary>
    protected SolutionData ModifyAndProcessResult(Solution solution, CallStack stack, SolutionData result) {

      var computed = result.Tree();
      if (computed == null) {
        return result;
      }

      if (this.ExpressionEnabled) {
        var expression = this.Expression;
        // A missing compiled expression is reported only when there is text, since empty text just
        // means no expression.
        if (expression == null) {
          if (!string.IsNullOrWhiteSpace(this.ExpressionText)) {
            AppendExpressionFailureMessage(result);
          }
        } else {
          var resolver = Resolver.Empty;
          // When HasUndeclareds is true for "x", a resolver from the document globals is used.
          // Otherwise, or without a document, the empty resolver is used.
          if (expression.HasUndeclareds("x")) {
            resolver = this.Document?.Globals.CreateResolver(this, solution, stack) ?? Resolver.Empty;
          }

          // Records whether there were no values before evaluation; this is passed on as the
          // 'empty' flag that picks the inert-expression warning.
          var trivial = computed.LeafCount == 0;
          computed = Garden.ApplyExpression(computed, expression, resolver, out var failures);
          Diagnostics.Logger.Add(Diagnostics.Level.Info, "Expression '" + expression.UserCode + "' applied to volatile data.");

          // Each failure line becomes its own error message on the result.
          if (!failures.IsNullOrEmpty()) {
            foreach (var line in failures) {
              result.AddMessage(Message.Error(line, $"This happened while applying the expression '{expression}'.{Environment.NewLine}" +
                $"Values which could not be processed have been replaced with nulls."));
            }
          }

          // The evaluated tree is converted back to the type of the tree that entered the
          // expression, so the parameter keeps its own value type.
          computed = Garden.MakeTreeTypeLikeOtherTreeType(computed, result.Tree(), out _);
          AppendExpressionMessages(result, expression, trivial);
        }
      }

      // Modifiers get the solution token so that long modifier work can stop on cancellation.
      computed = this.Modifiers.Apply(computed, solution.Token);

      computed = computed.WithMetaData(this.HardMetaData, this.SoftMetaData);

      // The tree is replaced only when some step produced a new instance.
      if (!ReferenceEquals(computed, result.Tree())) {
        result.SetTree(computed);
      }

      result = ProcessResult(solution, result);
      // ProcessResult may swap the data object but must never return null; a null throws here
      // instead of failing further downstream.
      if (result == null) {
        throw new NullReferenceException("The ProcessResult() method may not return a null instance.");
      }
      return result;
    }

    /// <summary>
    /// Final subclass hook, called with data that has already been through the expression,
    /// modifiers and meta data. The default passes it through.
    /// </summary>
    protected virtual SolutionData ProcessResult(Solution solution, SolutionData intermediateResult)
      => intermediateResult;

    #endregion
    #region [Input Blueprint]

    /// <summary>
    /// Static icon instances shared by every parameter's icon strip.
    /// </summary>
    private static readonly IIcon _iconItemAccess = StandardIcons.AccessItem();
    private static readonly IIcon _iconTwigAccess = StandardIcons.AccessTwig();
    private static readonly IIcon _iconTreeAccess = StandardIcons.AccessTree();
    private static readonly IIcon _iconHidden = AbstractIcon.FromName("ParameterHidden");

    /// <summary>
    /// The call order here is the order of the sections in the input panel.
    /// </summary>
    public override void AppendToInputPanel(InputPanel panel) {

      this.AppendUserNameInput(panel);
      this.AppendStateInput(panel, true, true);

      this.AppendDataElements(panel);
      AppendTopologyModifierElements(panel);
      AppendOrderingModifierElements(panel);
      AppendCleaningModifiers(panel);
      AppendCustomModifiers(panel);
      AppendExpressionModifier(panel);
      AppendVariableAccessElements(panel);
      AppendBakeInput(panel);
    }

    /// <summary>
    /// Records an <see cref="ParameterModifierAction"/> on the document undo history for a raw input panel
    /// change to a topology, cleaning or sorting modifier button (so undo restores <see cref="Modifiers"/>).
    /// </summary>
    private void RecordModifierUndo(string verb, string noun) {
      // Each toggle handler calls this before replacing Modifiers, so the action is created while
      // the old modifiers are still in place.
      Document?.Undo.Do(new VerbNoun(verb, noun), new ParameterModifierAction(this));
    }

    protected void AppendVariableAccessElements(InputPanel panel) {

      // Parameters with fixed access get no Iteration section.
      if (this.AccessVariability == default(AccessVariability))
        return;

      using (panel.BeginCategory("Iteration")) {
        var bar = new Grasshopper2.UI.Toolbar.Bar();

        // Three switches decide which access toggles appear. ItemsAndTwigsAndTrees shows all
        // three, while for example ItemsAndTrees shows only item and tree.
        switch (this.AccessVariability) {
          case AccessVariability.ItemsAndTwigs:
          case AccessVariability.ItemsAndTrees:
          case AccessVariability.ItemsAndTwigsAndTrees:
            bar.AddRadioToggle(StandardIcons.AccessItem(),
              "Access.Access.Item//Treat data inside this parameter on a per-item basis.",
              this.Access == Access.Item,
              arg => BarAccessHandler(arg, Access.Item)).OnColour = OpenColor.Orange5;

            break;
        }

        switch (this.AccessVariability) {
          case AccessVariability.ItemsAndTwigs:
          case AccessVariability.TwigsAndTrees:
          case AccessVariability.ItemsAndTwigsAndTrees:

            bar.AddRadioToggle(StandardIcons.AccessTwig(),
              "Access.Access.Twig//Treat data inside this parameter on a per-twig basis.",
              this.Access == Access.Twig,
              arg => BarAccessHandler(arg, Access.Twig)).OnColour = OpenColor.Orange5;

            break;
        }

        switch (this.AccessVariability) {
          case AccessVariability.ItemsAndTwigsAndTrees:
          case AccessVariability.ItemsAndTrees:
          case AccessVariability.TwigsAndTrees:

            bar.AddRadioToggle(StandardIcons.AccessTree(),
              "Access.Access.Tree//Treat data inside this parameter on a per-tree basis.",
              this.Access == Access.Tree,
              arg => BarAccessHandler(arg, Access.Tree)).OnColour = OpenColor.Orange5;

            break;
        }

        panel.Add(new Grasshopper2.UI.Toolbar.BarControl(bar));
      }
    }

    /// <summary>
    /// Radio toggles also report being switched off, so false is ignored. Re-selecting the current
    /// access records nothing either.
    /// </summary>
    private void BarAccessHandler(bool arg, Access newAccess) {
      if (!arg)
        return;

      if (newAccess == this.Access)
        return;

      // Undo is recorded before Access changes, then the parameter expires and the solution
      // restarts.
      AddUndoRecord(new VerbNoun("Modify", "Access"), new PropertyAction(this, "Access", Effects.ExpireSolution, true));
      this.Access = newAccess;
      Expire();
      Document?.Solution.Start(SolutionMode.Regular);
    }

    protected void AppendTopologyModifierElements(InputPanel panel) {

      using (panel.BeginCategory("Modifiers")) {
        var bar = new Grasshopper2.UI.Toolbar.Bar();
        bar.Style = bar.Style.WithoutCategories();

        // Every topology toggle records undo, swaps in a new Modifiers value via With or Without,
        // then expires and restarts the solution.
        bar.AddRadioToggle(StandardIcons.ModifierFlatten(),
          "Topology.Flatten//Flatten all data inside this parameter by moving all items into a single list.",
          Modifiers.Flatten,
          (arg) => {
            if (arg) {
              RecordModifierUndo("enable", "flatten");
              Modifiers = Modifiers.WithFlatten();
            } else {
              RecordModifierUndo("disable", "flatten");
              Modifiers = Modifiers.WithoutFlatten();
            }

            Expire();
            Document?.Solution.Start(SolutionMode.Regular);
          },
          new BarShortcut(Keys.F, "Toggle the 'Flatten' modifier.")
          ).OnColour = OpenColor.Cyan5;

        bar.AddRadioToggle(StandardIcons.ModifierGraft(),
          "Topology.Graft//Graft all data inside this parameter by moving each item into its own list.",
          Modifiers.Graft,
          (arg) => {
            if (arg) {
              RecordModifierUndo("enable", "graft");
              Modifiers = Modifiers.WithGrafting();
            } else {
              RecordModifierUndo("disable", "graft");
              Modifiers = Modifiers.WithoutGrafting();
            }

            Expire();
            Document?.Solution.Start(SolutionMode.Regular);
          },
          new BarShortcut(Keys.G, "Toggle the 'Graft' modifier.")
          ).OnColour = OpenColor.Cyan4;

        bar.AddRadioToggle(StandardIcons.ModifierSimplify(),
          "Topology.Simplify//Simplify all paths inside this parameter by removing all shared path elements.",
          Modifiers.Simplify,
          (arg) => {
            if (arg) {
              RecordModifierUndo("enable", "simplify");
              Modifiers = Modifiers.WithSimplify();
            } else {
              RecordModifierUndo("disable", "simplify");
              Modifiers = Modifiers.WithoutSimplify();
            }

            Expire();
            Document?.Solution.Start(SolutionMode.Regular);
          },
          new BarShortcut(Keys.Y, "Toggle the 'Simplify' modifier.")
          ).OnColour = OpenColor.Cyan3;

        bar.AddSpacer("Topology", "Spacer");

        bar.AddRadioToggle(StandardIcons.ModifierRenumber(),
          "Topology.Renumber//Renumber all paths inside this parameter.",
          Modifiers.Renumber,
          (arg) => {
            if (arg) {
              RecordModifierUndo("enable", "renumbering");
              Modifiers = Modifiers.WithRenumber();
            } else {
              RecordModifierUndo("disable", "renumbering");
              Modifiers = Modifiers.WithoutRenumber();
            }

            Expire();
            Document?.Solution.Start(SolutionMode.Regular);
          }).OnColour = OpenColor.Cyan2;
        // The renumber shortcut is assigned to the last added element after the toggle has been
        // created.
        bar.Elements.Last().KeyCode = new BarShortcut('#', "Toggle the 'Renumber' modifier.");

        panel.Add(new Grasshopper2.UI.Toolbar.BarControl(bar));
      }
    }

    protected void AppendOrderingModifierElements(InputPanel panel) {

      using (panel.BeginCategory("Modifiers")) {
        var bar = new Grasshopper2.UI.Toolbar.Bar();
        bar.Style = bar.Style.WithoutCategories();

        bar.AddRadioToggle(StandardIcons.ModifierSort(),
          "Ordering.Sort//Sort the items in each list in ascending order.",
          Modifiers.Sort,
          (arg) => {
            if (arg) {
              RecordModifierUndo("enable", "sort");
              Modifiers = Modifiers.WithSorting();
            } else {
              RecordModifierUndo("disable", "sort");
              Modifiers = Modifiers.WithoutSorting();
            }

            Expire();
            Document?.Solution.Start(SolutionMode.Regular);
          },
          new BarShortcut(Keys.S, "Toggle the 'Sort' modifier.")
          ).OnColour = OpenColor.Teal5;

        bar.AddRadioToggle(StandardIcons.ModifierRandomise(),
          "Ordering.Randomise//Randomise the order of items within each list.",
          Modifiers.Randomise,
          (arg) => {
            if (arg) {
              RecordModifierUndo("enable", "randomise");
              Modifiers = Modifiers.WithRandomise();
            } else {
              RecordModifierUndo("disable", "randomise");
              Modifiers = Modifiers.WithoutRandomise();
            }

            Expire();
            Document?.Solution.Start(SolutionMode.Regular);
          }).OnColour = OpenColor.Teal4;

        bar.AddRadioToggle(StandardIcons.ModifierReverse(),
          "Ordering.Reverse//Reverse the order of all lists.",
          Modifiers.Reverse,
          (arg) => {
            if (arg) {
              RecordModifierUndo("enable", "reverse");
              Modifiers = Modifiers.WithReverse();
            } else {
              RecordModifierUndo("disable", "reverse");
              Modifiers = Modifiers.WithoutReverse();
            }

            Expire();
            Document?.Solution.Start(SolutionMode.Regular);
          },
          new BarShortcut(Keys.R, "Toggle the 'Reverse' modifier.")
          ).OnColour = OpenColor.Teal3;

        bar.AddSpacer("Ordering", "Spacer");

        // This push button only opens the meta data editor. It is tinted through OffColour
        // whenever any strong or weak meta data exists.
        var meta = bar.AddPushButton(StandardIcons.ModifierAssignMetas(),
          "Meta.Meta data//Edit the strong and weak meta data in this parameter.",
          () => EditMetaData(),
          new BarShortcut(Keys.M, "Open the meta data editor."));

        if (!this.HardMetaData.IsNullOrEmpty() || !this.SoftMetaData.IsNullOrEmpty()) {
          meta.OffColour = OpenColor.Teal2;
        }

        panel.Add(new Grasshopper2.UI.Toolbar.BarControl(bar));
      }
    }

    protected void AppendCleaningModifiers(InputPanel panel) {

      using (panel.BeginCategory("Modifiers")) {
        var bar = new Grasshopper2.UI.Toolbar.Bar();
        bar.Style = bar.Style.WithoutCategories();

        // The cleaning toggles follow the same undo, assign, expire and restart sequence, with
        // remove or retain as the undo verb.
        bar.AddRadioToggle(StandardIcons.ModifierRemoveMetas(),
          "Cleaning.Remove Metas//Remove the meta data from all items in this parameter.",
          Modifiers.RemoveMetaData,
          (arg) => {
            if (arg) {
              RecordModifierUndo("remove", "metadata");
              Modifiers = Modifiers.WithMetaDataRemoval();
            } else {
              RecordModifierUndo("retain", "metadata");
              Modifiers = Modifiers.WithoutMetaDataRemoval();
            }

            Expire();
            Document?.Solution.Start(SolutionMode.Regular);
          }).OnColour = OpenColor.Yellow9;

        bar.AddRadioToggle(StandardIcons.ModifierRemoveNulls(),
          "Cleaning.Remove Nulls//Remove all null values in this parameter.",
          Modifiers.RemoveNullItems,
          (arg) => {
            if (arg) {
              RecordModifierUndo("remove", "nulls");
              Modifiers = Modifiers.WithNullItemRemoval();
            } else {
              RecordModifierUndo("retain", "nulls");
              Modifiers = Modifiers.WithoutNullItemRemoval();
            }

            Expire();
            Document?.Solution.Start(SolutionMode.Regular);
          }).OnColour = OpenColor.Yellow8;

        bar.AddRadioToggle(StandardIcons.ModifierRemoveInvalid(),
          "Cleaning.Remove Invalids//Remove all invalid values in this parameter.",
          Modifiers.RemoveInvalidItems,
          (arg) => {
            if (arg) {
              RecordModifierUndo("remove", "invalids");
              Modifiers = Modifiers.WithInvalidItemRemoval();
            } else {
              RecordModifierUndo("retain", "invalids");
              Modifiers = Modifiers.WithoutInvalidItemRemoval();
            }

            Expire();
            Document?.Solution.Start(SolutionMode.Regular);
          }).OnColour = OpenColor.Yellow7;

        bar.AddSpacer("Cleaning", "Spacer");

        bar.AddRadioToggle(StandardIcons.ModifierRemoveEmpty(),
          "Cleaning.Remove Empty Twigs//Remove all empty lists in this parameter.",
          Modifiers.RemoveEmptyTwigs,
          (arg) => {
            if (arg) {
              RecordModifierUndo("remove", "empty Twigs");
              Modifiers = Modifiers.WithEmptyTwigRemoval();
            } else {
              RecordModifierUndo("retain", "empty Twigs");
              Modifiers = Modifiers.WithoutEmptyTwigRemoval();
            }

            Expire();
            Document?.Solution.Start(SolutionMode.Regular);
          }).OnColour = OpenColor.Yellow6;

        panel.Add(new Grasshopper2.UI.Toolbar.BarControl(bar));
      }
    }

    /// <summary>
    /// Subclass hook placed between the cleaning toolbar and the expression field. It adds nothing
    /// by default.
    /// </summary>
    protected virtual void AppendCustomModifiers(Grasshopper2.UI.InputPanel.InputPanel panel) {
      // No-op.
    }

    /// <summary>
    /// Builds an optional expression text field whose edits and toggles record undo and schedule a
    /// delayed expiry, plus a delayed squiggle refresh that shows problems with the expression as
    /// typed.
    /// </summary>
    protected virtual void AppendExpressionModifier(InputPanel panel) {

      using (panel.BeginCategory("Modifiers")) {

        const string textId = "expression";
        BarControl control = null;
        TextField text = null;

        {
          var bar = new Grasshopper2.UI.Toolbar.Bar();
          bar.Style = bar.Style.WithoutCategories();

          text = bar.AddTextField(null,
            new Nomen("Expression", "Expression code.", "Expression", "Expression"),
            this.ExpressionText,
            textId);
          text.Active = this.ExpressionEnabled;

          text.ActiveChanged += (sender, e) => {
            if (sender is TextField textField) {
              // The handler returns when the field reports the state the parameter already has, so
              // no undo step is recorded without a real change.
              if (textField.Active == this.ExpressionEnabled)
                return;

              this.Document?.Undo.Do(new VerbNoun("Toggle", "Expression"), new ExpressionEnabledAction(this));
              this.ExpressionEnabled = textField.Active;
              this.Document?.Solution.DelayedExpire(this);
            }
          };

          text.TextChanged += (sender, newExpression) => {
            // Identical text records no undo and causes no expiry.
            if (string.Equals(this.ExpressionText, newExpression))
              return;

            this.Document?.Undo.Do(new VerbNoun("Edit", "Expression"), new ExpressionTextAction(this));
            this.ExpressionText = newExpression;
            this.Document?.Solution.DelayedExpire(this);
          };

          text.MakeOptional("Enable Expression", "Enable or disable the expression within this parameter.");

          control = new Grasshopper2.UI.Toolbar.BarControl(bar);
          panel.Add(control);
        }

        // The squiggle refresh runs 300 ms after it is kicked, so typing does not recheck and
        // recompile on every keystroke.
        DelayedMethod squiggle = new DelayedMethod(() => UpdateExpressionSquiggle(control, text), TimeSpan.FromMilliseconds(300), int.MaxValue, false);

        // The first check runs immediately, so a saved problem shows as soon as the panel opens.
        UpdateExpressionSquiggle(control, text);
        text.TextChanged += (sender, newExpression) => {
          squiggle.Kick();
        };

        text.ActiveChanged += (sender, args) => {
          squiggle.Kick();
        };

        // Use BarControl.UnLoad because TextField.Unloaded is not triggered.
        control.UnLoad += (o, args) => {
          squiggle.Stop();
        };
      }
    }

    /// <summary>
    /// Lays out two bars: one with clear and set actions, one with extract, internalise or
    /// dereference, and edit. EnableButtons keeps them in step with the connection and data state.
    /// </summary>
    protected void AppendDataElements(InputPanel panel) {
      using (panel.BeginCategory("Data")) {
        var barPrimary = panel.AddBar();
        barPrimary.ElementHeight = 32;
        var icoClear = AbstractIcon.FromName("ClearPersistent");
        var icoSetOne = AbstractIcon.FromName("SetOnePersistent");
        var icoSetMany = AbstractIcon.FromName("SetManyPersistent");
        var icoSetRelated = AbstractIcon.FromName("SetManyPersistentRelated");
        var nomClear = (Nomen)"Assign.Assign.Clear Values//Remove all values from the data in this parameter.";
        var nomSetOne = (Nomen)"Assign.Assign.Set One Value//Replace the data in this parameter with a single value.";
        var nomSetMany = (Nomen)$"Assign.Assign.Set Many Values//Replace the data in this parameter with multiple values.{Environment.NewLine}" +
          $"Double click this parameter to run the 'Set Many' function directly.";
        var btnSet0 = barPrimary.AddPushButton(icoClear, nomClear, ClearHandler, new BarShortcut(Keys.X, "Clear all locally defined values."));
        var btnSet1 = barPrimary.AddPushButton(icoSetOne, nomSetOne, SetOneHandler, new BarShortcut(Keys.V, "Pick a single value."));
        var btnSet2 = barPrimary.AddPushButton(icoSetMany, nomSetMany, SetManyHandler, new BarShortcut(Keys.W, "Pick a collection of values."));
        PushButton btnSet3 = null;
        // The related-items button appears only when a nomen is supplied and PickRelatedItems is
        // overridden.
        if (this.PickRelatedItemsNomen is Nomen nomSetRelated) {
          if (this.GetType().IsReimplemented(nameof(PickRelatedItems))) {
            btnSet3 = barPrimary.AddPushButton(icoSetRelated, nomSetRelated, SetRelatedHandler);
          }
        }

        var barSecondary = panel.AddBar();
        var icoExtract = AbstractIcon.FromName("ExtractPersistent");
        var icoInternalise = AbstractIcon.FromName("InternalisePersistent");
        var icoEdit = AbstractIcon.FromName("EditPersistent");
        string editName;
        string editInfo;
        // The second button internalises when sources exist. Without sources it dereferences when
        // any stored value carries a reference id; otherwise it is labelled for both and is
        // disabled.
        if (this.canInternalise()) {
          editName = "Internalise";
          editInfo = "Internalise the values coming into this parameter and disconnect it from its sources.";
        } else if (this.canDereference()) {
          editName = "Dereference";
          editInfo = "Disassociate the values in this parameter from the Rhino objects.";
        } else {
          editName = "Internalise/Dereference";
          editInfo = "This parameter can neither be internalised nor dereferenced.";
        }
        var nomExtract = (Nomen)("Modify.Modify.Extract Data//Extract the persistent data in this parameter to a free floating one.");
        var nomInternalise = (Nomen)("Modify.Modify." + editName + "//" + editInfo);
        var nomEdit = (Nomen)("Modify.Modify.Edit//Edit the values in the persistent data in this parameter." +
          $"{Environment.NewLine}{(Rhino.Runtime.HostUtils.RunningOnOSX ? "Command" : "Control")} + Double Click this parameter to run the 'Edit' function directly.");
        PushButton btnData0 = null;
        PushButton btnData1 = null;
        PushButton btnData2 = null;

        // Extract and internalise change the connections or data, so they re-run EnableButtons
        // after acting.
        btnData0 = barSecondary.AddPushButton(icoExtract, nomExtract, () => {
          ExtractHandler();
          EnableButtons();
        });

        btnData1 = barSecondary.AddPushButton(icoInternalise, nomInternalise, () => {
          InternaliseHandler();
          EnableButtons();
        }, new BarShortcut(Keys.I, "Internalise the current data."));

        btnData2 = barSecondary.AddPushButton(icoEdit, nomEdit, EditHandler, new BarShortcut(Keys.F2, "Edit the locally defined values."));

        EnableButtons();
        // An output's data comes from its component, so both bars are disabled.
        if (this != null && this.Kind == Kind.Output) {
          barPrimary.Enabled = false;
          barSecondary.Enabled = false;
        }

        // Most buttons need the parameter to have no sources. Clear also needs stored paths, and
        // the internalise button follows canInternalise or canDereference.
        void EnableButtons() {
          var inputs = Inputs.Count == 0;
          if (btnSet0 != null) {
            btnSet0.Enabled = inputs && this.PersistentDataWeak.PathCount > 0;
          }

          if (btnSet1 != null) {
            btnSet1.Enabled = inputs;
          }

          if (btnSet2 != null) {
            btnSet2.Enabled = inputs;
          }

          if (btnSet3 != null) {
            btnSet3.Enabled = inputs;
          }

          if (btnData0 != null) {
            btnData0.Enabled = inputs;
          }

          if (btnData2 != null) {
            btnData2.Enabled = inputs;
          }

          if (btnData1 != null) {
            btnData1.Enabled = canInternalise() || canDereference();
          }
          barPrimary.Invalidate();
          barSecondary.Invalidate();
        }
      }
    }

    /// <summary>
    /// Picker exceptions are logged instead of reaching the toolbar, and a null pick changes
    /// nothing.
    /// </summary>
    private void SetOneHandler() {

      try {
        var pick = this.PickOneItem();
        if (pick != null) {
          this.AddUndoRecord(new VerbNoun("Set", "One"), new PersistentDataAction(this, Guid.Empty));
          this.PersistentDataWeak = Garden.ITreeFromIPears(new[] { pick });
          this.Expire();
          this.Document?.Solution.Start(SolutionMode.Regular);
        }
      } catch (Exception e) {
        Diagnostics.Logger.Add(e, "AbstractParameter.PickOneItem()");
      }
    }

    /// <summary>
    /// Unlike a single pick, a pick of many items that returns a tree without paths is ignored as
    /// well as null.
    /// </summary>
    private void SetManyHandler() {

      try {
        var pick = this.PickManyItems();
        if (pick != null && pick.PathCount > 0) {
          this.AddUndoRecord(new VerbNoun("Set", "Many"), new PersistentDataAction(this, Guid.Empty));
          this.PersistentDataWeak = pick;
          this.Expire();
          this.Document?.Solution.Start(SolutionMode.Regular);
        }
      } catch (Exception e) {
        Diagnostics.Logger.Add(e, "AbstractParameter.PickManyItems()");
      }
    }

    private void SetRelatedHandler () {
      try {
        var pick = this.PickRelatedItems();
        if (pick != null && pick.PathCount > 0) {
          this.AddUndoRecord(new VerbNoun("Set", "Related"), new PersistentDataAction(this, Guid.Empty));
          this.PersistentDataWeak = pick;
          this.Expire();
          this.Document?.Solution.Start(SolutionMode.Regular);
        }
      } catch (Exception e) {
        Diagnostics.Logger.Add(e, "AbstractParameter.PickRelatedItems()");
      }
    }

    /// <summary>
    /// Tries a preset picker first and falls back to a plain parameter of the same type. All
    /// created objects and connections go into one undo record.
    /// </summary>
    private void ExtractHandler() {

      if (Inputs.Count > 0)
        return;

      var doc = this.Document;
      if (doc == null)
        return;

      var actions = new ActionList();

      IParameter extracted = this.ExtractAsPresetPicker(doc, actions);
      extracted = extracted ?? this.ExtractAsParameter(doc, actions);

      if (extracted == null) {
        Diagnostics.Logger.Add(Diagnostics.Level.Error, "Extraction failed, no parameter created.");
        return;
      }

      this.Expire();

      this.AddUndoRecord(actions.ToRecord(new VerbNoun("Extract", this.DisplayName)));
      doc.Solution.Start(SolutionMode.Regular);
    }

    /// <summary>
    /// A preset picker qualifies only if presets exist, the data has no path or only Path.Zero, and
    /// every item is non-null and matches a preset. Multi-select is enabled unless there is exactly
    /// one item.
    /// </summary>
    private IParameter ExtractAsPresetPicker(Document doc, ActionList actions) {

      var persistent = this.PersistentDataWeak;

      if (this.PresetsWeak == null || this.PresetsWeak.Count == 0) {
        return null;
      }

      if (persistent.PathCount > 1)
        return null;

      if (persistent.PathCount == 1) {
        if (persistent.Paths[0] != Path.Zero) {
          return null;
        }
      }

      foreach (var pear in this.PersistentDataWeak.AllPears) {

        if (pear == null)
          return null;

        var found = this.PresetsWeak.FindByValue(pear.Item);
        if (found == null)
          return null;
      }

      var eto = new PresetPickerObject() {
        UserName = this.DisplayName,
        MultiSelect = persistent.ItemCount != 1,
      };
      // The picker is placed 200 units left of the inlet, recorded as created, and connected as
      // this parameter's source.
      doc.Objects.Add(eto, ((IParameterAttributes)this.Attributes).Inlet.Move(-200.0F, 0.0F));
      actions.Add(new CreateObjectAction(eto));

      Connections.Connect(eto, this, actions);

      return eto;
    }

    /// <summary>
    /// A fresh instance of the same type is created through its object proxy and handed the current
    /// persistent tree. It is placed 120 units left and connected as the source.
    /// </summary>
    private IParameter ExtractAsParameter(Document doc, ActionList actions) {

      var proxy = ObjectProxies.FindByType(this.GetType());
      if (proxy?.Emit() is AbstractParameter parameter) {
        parameter.PersistentDataWeak = this.PersistentDataWeak;

        doc.Objects.Add(parameter, ((IParameterAttributes)this.Attributes).Inlet.Move(-120.0F, 0.0F));
        actions.Add(new CreateObjectAction(parameter));

        Connections.Connect(parameter, this, actions);
        return parameter;
      }

      return null;
    }

    private void EditHandler() {

      try {
        this.EditPersistentValues(false, true);
      } catch (Exception e) {
        Diagnostics.Logger.Add(e, "AbstractParameter.EditPersistentValues()");
      }
    }

    /// <summary>
    /// Nothing is recorded when there are no paths to clear.
    /// </summary>
    private void ClearHandler() {

      if (this.PersistentDataWeak.PathCount == 0)
        return;

      this.AddUndoRecord(new VerbNoun("Clear", "Data"), new PersistentDataAction(this, Guid.Empty));
      this.PersistentDataWeak = null;
      this.Expire();
      this.Document?.Solution.Start(SolutionMode.Regular);
    }

    /// <summary>
    /// With sources, the current computed tree is taken only when the state is neither expired nor
    /// computing, and each source is disconnected; ids that can no longer be found are just
    /// dropped. Without sources the persistent tree is used as is.
    /// </summary>
    private void InternaliseHandler() {

      var actions = new ActionList();
      var tree = this.PersistentDataWeak;

      if (this.Inputs.Count > 0) {
        var state = this.State;
        if (state == null)
          return;

        switch (state.Phase) {
          case Phase.Expired:
          case Phase.Computing:
            return;
        }

        var current = state.Data.Tree();
        if (current == null)
          return;

        foreach (var guid in this.Inputs.ToArray()) {
          var other = this.Document?.Objects.FindParameter(guid);
          if (other == null) {
            this.Inputs.Remove(guid);
            continue;
          }

          Connections.Disconnect(other, this, actions);
        }

        tree = current;
      }

      // Strips both the reference id and the id origin meta. If that returns the very same tree
      // instance, there was nothing to change and no undo is recorded.
      tree = Grasshopper2.Data.Garden.RemoveMeta(tree, StandardNames.Rhino.Id, StandardNames.Rhino.IdOrigin);
      if (ReferenceEquals(this.PersistentDataWeak, tree))
        return;

      actions.Add(new PersistentDataAction(this, Guid.Empty));
      this.PersistentDataWeak = tree;
      this.Expire();

      this.AddUndoRecord(actions.ToRecord(new VerbNoun("internalise", this.DisplayName)));
      this.Document?.Solution.Start(SolutionMode.Regular);
    }

    private bool canInternalise() {
      return this.Inputs.Count > 0;
    }

    /// <summary>
    /// Dereferencing is offered only for parameters without sources whose non-null values carry a
    /// reference id.
    /// </summary>
    private bool canDereference() {
      if (!canInternalise()) {
        foreach (var pear in this.PersistentDataWeak.NonNullPears) {
          if (pear.HasMeta() && pear.Meta.HasReferenceId()) {
            return true;
          }
        }
      }

      return false;
    }

    #endregion
    #region [Serialisation]

    /// <summary>
    /// Creates a new instance of this type.
    /// This constructor is not part of the SDK.
    /// </summary>
    /// <param name="reader"></param>
    protected AbstractParameter(IReader reader) : base(reader) {

      // Subscribe to document changed event early on so persistent data can be precooked.
      this.DocumentChanged += this.PersistentWarmingHandler;

      // Access is read before AccessVariability, so the variability setter coerces a stored access
      // that falls outside its class; for example, Tree with ItemsAndTwigs loads as Twig.
      this.Access = (Access)reader.Integer32("Access");
      this.AccessVariability = (AccessVariability)reader.Integer32("AccessVariability");
      this.Requirement = (Requirement)reader.Integer32("Requirement");
      // Missing connection lists and modifiers fall back to empty values, so the rest of the class
      // never sees them as null.
      this.Inputs = reader.Storable<Connections>("Inputs") ?? new Connections();
      this.Outputs = reader.Storable<Connections>("Outputs") ?? new Connections();
      this.Modifiers = reader.Storable<Modifiers>("Modifiers") ?? Modifiers.Empty;
      this.HardMetaData = reader.Storable<MetaData>("HardMetaData");
      this.SoftMetaData = reader.Storable<MetaData>("SoftMetaData");
      // The colour goes through its setter, which clears the icon cache and raises
      // ColourOverrideModified.
      this.ColourOverride = reader.Storable<Colour>("ColourOverride");

      if (reader.HasItem("FallbackName")) {
        this.FallbackName = reader.String("FallbackName");
      } else {
        this.FallbackName = null;
      }

      // Files without the flag load with expressions enabled, the same default the other
      // constructor sets.
      if (reader.HasItem("ExpressionEnabled")) {
        this.ExpressionEnabled = reader.Boolean("ExpressionEnabled");
      } else {
        // Expressions are enabled by default.
        this.ExpressionEnabled = true;
      }

      if (reader.HasItem("ExpressionText")) {
        this.ExpressionText = reader.String("ExpressionText");
      } else {
        this.ExpressionText = null;
      }

      // Persistent data is read only when its node is present; otherwise the subclass's own
      // default stays in place.
      var persistent = reader.FindReader("PersistentData");
      if (persistent != null) {
        this.PersistentDataWeak = Garden.ReadITree(persistent);
      }
    }

    /// <summary>
    /// Created lazily. CompareExchange makes every racing first caller use the single instance that
    /// wins; the losing instances are discarded.
    /// </summary>
    internal Doc.PersistentDataCache PersistentCache {
      get {
        if (_persistentDataCache == null) {
          Interlocked.CompareExchange(ref _persistentDataCache, new Doc.PersistentDataCache(), null);
        }

        return _persistentDataCache;
      }
    }

    /// <summary>
    /// Only joining a document with persistent paths queues warming; leaving a document, or having
    /// no data, queues nothing.
    /// </summary>
    private void PersistentWarmingHandler(object sender, ObjectDocumentEventArgs e) {
      if (e.NewDocument != null) {
        if (this.PersistentDataWeak?.PathCount > 0) {
          Doc.PersistentDataWarmer.Enqueue(this);
        }
      }
    }

    /// <summary>
    /// Lets other code know the <see cref="IParameter.PersistentDataWeak"/> was changed.
    /// </summary>
    private protected void OnPersistentDataReplaced() {
      // The cached serialised form is dropped before re-queueing, so the next warming pass works
      // from the replacement data.
      _persistentDataCache?.Forget();
      Doc.PersistentDataWarmer.Enqueue(this);
    }

    /// <summary>
    /// Optional items are written only when they are not empty, matching the defaults the reader
    /// applies when they are missing. ExpressionEnabled is always written.
    /// </summary>
    public override void Store(IWriter writer) {
      base.Store(writer);

      writer.Integer32("Access", (int)this.Access);
      writer.Integer32("AccessVariability", (int)this.AccessVariability);
      writer.Integer32("Requirement", (int)this.Requirement);
      writer.Storable("Inputs", this.Inputs);
      writer.Storable("Outputs", this.Outputs);
      writer.Storable("Modifiers", this.Modifiers);

      if (this.ColourOverride != null) {
        writer.Storable("ColourOverride", this.ColourOverride);
      }

      if (!this.HardMetaData.IsNullOrEmpty()) {
        writer.Storable("HardMetaData", this.HardMetaData);
      }

      if (!this.SoftMetaData.IsNullOrEmpty()) {
        writer.Storable("SoftMetaData", this.SoftMetaData);
      }

      if (!string.IsNullOrEmpty(this.FallbackName)) {
        writer.String("FallbackName", this.FallbackName);
      }

      writer.Boolean("ExpressionEnabled", this.ExpressionEnabled);
      if (!string.IsNullOrWhiteSpace(this.ExpressionText)) {
        writer.String("ExpressionText", this.ExpressionText);
      }

      var tree = this.PersistentDataWeak;
      if (tree != null && tree.PathCount > 0) {
        // When the cache is active and can write this tree, its output is used; otherwise the tree
        // is written directly into a child node.
        if (PersistentDataCache.Active && PersistentCache.TryWrite(writer, tree, this)) {
          return;
        }

        Grasshopper2.Data.Garden.WriteITree(writer.CreateWriter(PersistentDataCache.NodeName), tree);
      }
    }

    #endregion
    #region [Expression diagnostics]

    /// <summary>
    /// Looks for an undeclared name equal to "x" using an ordinal, case-sensitive match.
    /// </summary>
    private static bool UsesValueVariable(Expression expression) {
      foreach (var name in expression.Undeclareds) {
        if (string.Equals(name, "x", StringComparison.Ordinal)) {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Uses the failure text saved by the last compile of the current text, and a generic line when
    /// there is none. The message offers clear and disable actions.
    /// </summary>
    private void AppendExpressionFailureMessage(SolutionData data) {
      string details = this._expressionFailure;
      if (string.IsNullOrWhiteSpace(details)) {
        details = "Expression could not be compiled.";
      }

      data.AddMessage(Message.Error(
        "Invalid Expression",
        details,
        this.ClearExpressionAction(),
        this.DisableExpressionAction()));
    }

    /// <summary>
    /// Expressions that use x need no advice. Outputs and children get a constant-overwrite
    /// warning; a parameter that had no values gets the inert warning; the rest get a milder
    /// remark.
    /// </summary>
    private void AppendExpressionMessages(SolutionData data, Expression expression, bool empty) {
      if (UsesValueVariable(expression)) {
        return;
      }

      var globals = new List<string>(expression.Undeclareds).ToArray();
      string code = expression.ToString();

      if (this.Kind == Kind.Output || this.Kind == Kind.Child) {
        data.AddMessage(Message.Warning(
          "Constant Expression" + this.DescribeSelf,
          $"The expression '{code}' does not reference 'x', meaning every value in this parameter gets overwritten by a constant.",
          this.DisableExpressionAction(),
          this.ClearExpressionAction()));
        return;
      }

      if (empty) {
        AppendUnusedExpressionWarning(data, expression, globals, code);
        return;
      }

      AppendOverwritingExpressionMessage(data, expression, globals, code);
    }

    /// <summary>
    /// Each global that resolves to a Shout object gets a Listen action, and unresolved names are
    /// collected for a note. A constant expression with no globals on a parameter without sources
    /// also offers Use As Value.
    /// </summary>
    private void AppendUnusedExpressionWarning(SolutionData data, Expression expression, string[] globals, string code) {
      int resolved = 0;
      var unresolved = Array.Empty<string>();
      var actions = Array.Empty<MessageAction>();

      foreach (var name in globals) {
        if (TryResolveGlobal(name, out var shout)) {
          resolved++;
          actions = actions.Append(CreateListenAction(expression, name, shout, globals.Length == 1));
        } else {
          unresolved = unresolved.Append(name);
        }
      }

      if (globals.Length == 0 && this.Inputs.Count == 0) {
        var assign = CreateAssignConstantAction(expression, code);
        actions = actions.Append(assign);
      }

      actions = actions.Append(this.ClearExpressionAction());

      // The message is assembled in blocks. For example, unresolved names "a" and "b" give "Note
      // that 'a' and 'b' do not match any known Shout objects."
      var text = new StringBuilder();
      text.AppendLine("Expressions modify existing values, they do not insert new values. The expression in this parameter lacks an 'x' variable and thus always equals either a constant or a global value.");
      text.AppendLine();
      if (globals.IsNullOrEmpty()) {
        text.AppendLine("If this expression was meant to assign a value to this parameter, use the value pickers rather than the expression field.");
        text.AppendLine();
      } else if (resolved > 0) {
        text.AppendLine(resolved == 1
          ? "If this expression was meant to reference a global value, connect a Listen object to this parameter."
          : "If this expression was meant to reference global values, connect Listen objects to this parameter.");
        text.AppendLine();
      }

      if (unresolved.Length != 0) {
        text.AppendLine(unresolved.Length == 1
          ? $"Note that '{unresolved[0]}' does not match any known Shout object."
          : $"Note that {NameList(unresolved)} do not match any known Shout objects.");
        text.AppendLine();
      }

      data.AddMessage(Message.Warning("Inert Expression" + this.DescribeSelf, text.ToString().TrimEnd(), actions));
    }

    private void AppendOverwritingExpressionMessage(SolutionData data, Expression expression, string[] globals, string code) {
      var actions = Array.Empty<MessageAction>();

      // A Listen action is offered here only for a single global on a parameter without sources
      // that holds exactly one stored value, and only when that global resolves.
      if (globals.Length == 1 && this.Inputs.Count == 0 && this.PersistentDataWeak?.LeafCount == 1
        && TryResolveGlobal(globals[0], out var shout)) {
        actions = actions.Append(CreateListenAction(expression, globals[0], shout, true));
      }

      actions = actions.Append(this.DisableExpressionAction());
      actions = actions.Append(this.ClearExpressionAction());

      data.AddMessage(Message.Remark(
        "Constant Expression" + this.DescribeSelf,
        $"The expression '{code}' does not reference 'x', so all values are overwritten by the same global or constant. A meaningful expression modifies existing values by specifying a computation containing 'x' as a placeholder for the current value.",
        actions));
    }

    /// <summary>
    /// Checks the text alone, without compiling it. It returns false when the expression is
    /// disabled or blank, or contains x as a whole identifier. It gives Inert for source-less
    /// non-output, non-child parameters without stored values, and Constant otherwise.
    /// </summary>
    private bool DescribeExpressionProblem(
      string expressionText,
      bool enabled,
      out string caption,
      out string detail)
    {
      caption = null;
      detail = null;

      if (!enabled)
        return false;

      if (string.IsNullOrWhiteSpace(expressionText))
        return false;

      if (ContainsIdentifier(expressionText, "x"))
        return false;

      if (this.Kind != Kind.Output && this.Kind != Kind.Child && this.Inputs.Count == 0) {
        if ((PersistentDataWeak?.LeafCount ?? 0) == 0) {
          caption = "Inert Expression";
          detail = "Expressions modify existing values, they do not insert new values. " +
                   "Since this expression lacks an 'x' variable, and since there are no values here " +
                   "for it to modify, it is never evaluated. Use the value pickers to assign a value, " +
                   "or connect a Listen object to reference a global.";
          return true;
        }
      }

      caption = "Constant Expression";
      detail = "Expressions modify existing values, and 'x' is the placeholder for the value being modified. " +
               "Since this expression lacks an 'x', every value in this parameter is overwritten by the same global or constant.";
      return true;
    }

    /// <summary>
    /// Sets the warning squiggle right away from DescribeExpressionProblem, then compiles in the
    /// background and replaces it with an error only if compiling fails.
    /// </summary>
    internal void UpdateExpressionSquiggle(BarControl control, TextField field) {

      var code = field.Text.Text;
      void squiggle(MessageLevel level, string caption, string detail) {

        // Ignore results for text that is no longer current, for example when a
        // background compilation finishes after the user kept typing.
        if (!string.Equals(field.Text.Text, code, StringComparison.Ordinal)) {
          return;
        }

        if (level == MessageLevel.None) {
          field.ClearSquiggle();
        } else {
          field.SetSquiggle(level, caption, detail);
        }

        if (control.Loaded)
          control.Invalidate();
      }

      if (this.DescribeExpressionProblem(code, field.Active, out var caption, out var detail)) {
        squiggle(MessageLevel.Warning, caption, detail);
      } else {
        squiggle(MessageLevel.None, null, null);
      }

      if (!field.Active || string.IsNullOrWhiteSpace(code))
        return;

      // In sandbox mode there is no background compile, so only text-based warnings are shown.
      if (Settings.SandBox)
        return;

      // Compile the expression in the background to report compilation failures.
      Task.Run(() => {
        var compileFailure = string.Empty;
        var compiled = Expression.TryCreate(code, out compileFailure);
        if (compiled != null)
          return;

        if (string.IsNullOrWhiteSpace(compileFailure)) {
          compileFailure = "This expression could not be compiled.";
        }

        // The error is posted back to the UI thread. When there is no application instance,
        // nothing is shown.
        global::Eto.Forms.Application.Instance?.AsyncInvoke(() => {
          squiggle(MessageLevel.Error, "Invalid Expression", compileFailure);
        });
      });
    }

    /// <summary>
    /// Suffix added to message captions to name the parameter, with "??" for a blank name. Floating
    /// parameters get no suffix.
    /// </summary>
    private string DescribeSelf {
      get {
        string name = this.DisplayName;
        if (string.IsNullOrWhiteSpace(name)) {
          name = "??";
        }

        switch (this.Kind) {
          case Kind.Input: return ", Input '" + name + "'";
          case Kind.Output: return ", Output '" + name + "'";
          case Kind.Child: return ", Parameter '" + name + "'";
          default: return string.Empty;
        }
      }
    }

    /// <summary>
    /// Builds a message action that records undo, turns the expression off while keeping its text,
    /// then expires and restarts the solution.
    /// </summary>
    private MessageAction DisableExpressionAction() {
      return new MessageAction(
        (_, __) => {
          this.Document?.Undo.Do(new VerbNoun("Disable", "Expression"), new ExpressionEnabledAction(this));
          this.ExpressionEnabled = false;
          this.Expire();
          this.Document?.Solution.Start(SolutionMode.Regular);
        },
        "Disable Expression",
        "Stop applying the expression, but keep the text around for later.");
    }

    /// <summary>
    /// Builds a message action that records undo, removes the expression text, then expires and
    /// restarts the solution.
    /// </summary>
    private MessageAction ClearExpressionAction() {
      return new MessageAction(
        (_, __) => {
          this.Document?.Undo.Do(new VerbNoun("Clear", "Expression"), new ExpressionTextAction(this));
          this.ExpressionText = null;
          this.Expire();
          this.Document?.Solution.Start(SolutionMode.Regular);
        },
        "Clear Expression",
        "Remove the expression from this parameter.");
    }

    /// <summary>
    /// Evaluates the expression without any input value and converts the result into a one-leaf
    /// tree of this parameter's type. It returns no action if the value is null, the conversion
    /// does not give exactly one non-null leaf, or anything throws.
    /// </summary>
    private MessageAction CreateAssignConstantAction(Expression expression, string code) {
      try {
        var value = expression.Evaluate();
        if (value == null) {
          return null;
        }

        var tree = Garden.ITreeFromITwigs(new[] { Garden.ITwigFromOneValue(value) });
        tree = Garden.MakeTreeTypeLikeOtherTreeType(tree, this.CreateEmptyTree(), out _);
        if (tree == null || tree.LeafCount != 1) {
          return null;
        }

        if (tree.Twigs[0].NullAt(0)) {
          return null;
        }

        // The action records the old data and the old expression text in one undo record, then
        // stores the value and removes the expression.
        return new MessageAction(
          (_, __) => {
            var actions = new ActionList();
            actions.Add(new PersistentDataAction(this, Guid.Empty));
            actions.Add(new ExpressionTextAction(this));

            this.AddUndoRecord(actions.ToRecord(new VerbNoun("Assign", "Value")));
            this.PersistentDataWeak = tree;
            this.ExpressionText = null;
            this.Expire();
            this.Document?.Solution.Start(SolutionMode.Regular);
          },
          "Use As Value",
          $"Assign the result of '{code}' to this parameter and remove the expression.");
      } catch {
        return null;
      }
    }

    /// <summary>
    /// Rewrites the expression with the global replaced by x. For example, "radius * 2" with global
    /// radius becomes "x * 2", labelled "Feed radius Through x". If the rewrite is just "x", the
    /// expression is removed instead.
    /// </summary>
    private MessageAction CreateListenAction(Expression expression, string global, Shout shout, bool sole) {
      string rewritten = SubstituteIdentifier(expression.UserCode, global, "x");
      bool identity = string.Equals(rewritten.Trim(), "x", StringComparison.Ordinal);

      string name;
      string info;
      if (identity) {
        name = "Listen To " + global;
        info = $"Connect a Listen object for '{global}' and remove the expression.";
      } else {
        name = "Feed " + global + " Through x";
        info = $"Connect a Listen object for '{global}' and rewrite the expression as '{Flatten(rewritten)}'."
          + (sole ? string.Empty : $" The remaining globals are matched against '{global}' by branch and item index.");
      }

      return new MessageAction(
        (_, __) => {
          var actions = new ActionList();
          var listen = new Listen();
          // When a single local Shout was found, the Listen object is named by that Shout's
          // InstanceId; otherwise it is named by the global's text.
          listen.UserName = shout == null ? global : shout.InstanceId.ToString();

          var location = ((IParameterAttributes)this.Attributes).Inlet.Move(-150.0F, 0.0F);
          this.Document.Methods.DropObject(listen, location, actions);
          Connections.Connect(listen, this, actions);

          actions.Add(new ExpressionTextAction(this));

          this.AddUndoRecord(actions.ToRecord(new VerbNoun("Connect", "Listen")));
          this.ExpressionText = identity ? null : rewritten;

          listen.Expire();
          this.Expire();
          this.Document.Solution.Start(SolutionMode.Regular);
        },
        name,
        info);
    }

    /// <summary>
    /// Searches this document first, then each parent document in turn. A Shout object is returned
    /// only for a unique match in the local document; a match found only in a parent returns true
    /// with shout left null.
    /// </summary>
    private bool TryResolveGlobal(string name, out Shout shout) {
      shout = null;

      var document = this.Document;
      bool local = true;
      while (document != null) {
        var found = document.Globals.FindShouts(name);
        if (!found.IsNullOrEmpty()) {
          if (local && found.Length == 1) {
            shout = found[0];
          }
          return true;
        }

        document = document.Parent?.ParentObject?.Document;
        local = false;
      }

      return false;
    }

    /// <summary>
    /// Masks the code with MaskCsCode, replacing the masked characters with spaces, and then scans
    /// for whole-identifier hits. For example, "max + x" finds x and returns true, while "xy" and
    /// "box.x" return false.
    /// </summary>
    private static bool ContainsIdentifier(string code, string name) {
      if (string.IsNullOrEmpty(code) || string.IsNullOrEmpty(name)) {
        return false;
      }

      var masker = Prose.MaskCsCode(code);
      string masked = masker.Apply(code, ' ');

      for (int i = 0; i < masked.Length; ) {
        int hit = masked.IndexOf(name, i, StringComparison.Ordinal);
        if (hit < 0) {
          return false;
        }

        int end = hit + name.Length;
        // A hit counts only if it is not preceded or followed by a letter, digit or underscore,
        // and does not follow a dot, so member names are excluded.
        bool left = hit > 0 && IsIdentifierCharacter(masked[hit - 1]);
        bool right = end < masked.Length && IsIdentifierCharacter(masked[end]);
        bool member = hit > 0 && masked[hit - 1] == '.';
        if (!left && !right && !member) {
          return true;
        }

        i = end;
      }

      return false;
    }

    /// <summary>
    /// Applies the same whole-identifier rules as ContainsIdentifier but copies the original code
    /// around each hit. The offsets found in the masked text are used to index the original code.
    /// For example, "r + r2" with name r and replacement x gives "x + r2".
    /// </summary>
    private static string SubstituteIdentifier(string code, string name, string replacement) {
      if (string.IsNullOrEmpty(code) || string.IsNullOrEmpty(name)) {
        return code;
      }

      var masker = Prose.MaskCsCode(code);
      string masked = masker.Apply(code, ' ');

      var builder = new StringBuilder(code.Length);
      int last = 0;
      for (int i = 0; i < masked.Length; ) {
        int hit = masked.IndexOf(name, i, StringComparison.Ordinal);
        if (hit < 0) {
          break;
        }

        int end = hit + name.Length;
        bool left = hit > 0 && IsIdentifierCharacter(masked[hit - 1]);
        bool right = end < masked.Length && IsIdentifierCharacter(masked[end]);
        bool member = hit > 0 && masked[hit - 1] == '.';

        builder.Append(code, last, hit - last);
        if (!left && !right && !member) {
          builder.Append(replacement);
        } else {
          builder.Append(code, hit, name.Length);
        }

        last = end;
        i = end;
      }

      builder.Append(code, last, code.Length - last);
      return builder.ToString();
    }

    private static bool IsIdentifierCharacter(char character) {
      return char.IsLetterOrDigit(character) || character == '_';
    }

    /// <summary>
    /// Environment.NewLine is replaced first, so a two-character line break becomes a single mark
    /// before any lone carriage returns or line feeds are handled.
    /// </summary>
    private static string Flatten(string code) {
      if (string.IsNullOrEmpty(code)) {
        return code;
      }

      return code.Replace(Environment.NewLine, "¶").Replace('\n', '¶').Replace('\r', '¶');
    }

    /// <summary>
    /// Quotes every name and joins the last pair with "and"; for example, a, b and c give "'a', 'b'
    /// and 'c'".
    /// </summary>
    private static string NameList(string[] names) {
      var builder = new StringBuilder();
      for (int i = 0; i < names.Length; i++) {
        if (i > 0) {
          builder.Append(i == names.Length - 1 ? " and " : ", ");
        }

        builder.Append('\'').Append(names[i]).Append('\'');
      }

      return builder.ToString();
    }

    #endregion
    #region [Icons]

    /// <summary>
    /// Draws the colour-override dot shown in the icon strip: a filled circle with a darker outline
    /// and a translucent white highlight arc.
    /// </summary>
    internal sealed class ColourDotIcon : AbstractIcon {
      readonly global::Eto.Drawing.Color _colour;

      public ColourDotIcon(global::Eto.Drawing.Color colour) : base(IconType.Code) {
        _colour = colour;
      }

      protected override void DrawInternal(IconContext context) {
        var frame = context.Frame.ToInnerSquare();
        // The pen width scales with the icon at one sixteenth of the frame width, rounded and at
        // least 1; a 32-unit frame gives 2.
        float size = Maths.Max(1.0F, (float)Math.Round(frame.Width / 16.0F));
        // The frame is shrunk by half a pen width, so the outline stroke stays inside the icon
        // frame.
        frame = frame.AdjustSides(-0.5F * size);
        var darkened = _colour.Darken(0.5F);
        using (var pen = new global::Eto.Drawing.Pen(darkened, size)) {
          context.Context.Graphics.FillEllipse(_colour, frame);
          context.Context.Graphics.DrawEllipse(pen, frame);
        }

        using (var pen = new global::Eto.Drawing.Pen(new global::Eto.Drawing.Color(1.0F, 1.0F, 1.0F, 0.5F), size)) {
          pen.LineCap = global::Eto.Drawing.PenLineCap.Round;
          var shell = frame.AdjustSides(-1.5F * size);
          // The highlight arc starts at 200 degrees and spans 50 degrees, drawn inside a frame
          // inset further so it sits within the filled disc.
          context.Context.Graphics.DrawArc(pen, shell, 200.0F, 50.0F);
        }
      }
    }

    #endregion
  }
}
