/*
 * Base class for graph parameters that gather a data tree, either from upstream objects or from
 * their own persistent tree, and pass it through an optional expression, the modifier set, strong
 * and weak meta data and a subclass hook. ComputeInternal chooses the source by Kind, and every
 * path ends in ModifyAndProcessResult. Input-panel bars record an undo action, change Modifiers,
 * Access or persistent data, then expire the parameter and restart the solution. The reader
 * constructor and Store round-trip this state. SiphonProperties and RevertProperties copy or reset
 * chosen state aspects between parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Forms;
using Grasshopper.Data;
using Grasshopper.Data.Meta;
using Grasshopper.Diagnostics;
using Grasshopper.Doc;
using Grasshopper.Doc.Attributes;
using Grasshopper.Expressions;
using Grasshopper.Extensions;
using Grasshopper.Framework;
using Grasshopper.Framework.Preferences;
using Grasshopper.Parameters.Standard;
using Grasshopper.Types;
using Grasshopper.Types.Assistant;
using Grasshopper.Types.Colour;
using Grasshopper.Types.Expressions;
using Grasshopper.UI;
using Grasshopper.UI.Bubbles;
using Grasshopper.UI.EntryGrid;
using Grasshopper.UI.Icon;
using Grasshopper.UI.InputPanel;
using Grasshopper.UI.Toolbar;
using Grasshopper.Undo;
using Grasshopper.Undo.Actions;
using GrasshopperIO;
using Rhino;
using Rhino.Runtime;
using static Grasshopper.Extensions.ReflectionExtensionMethods;
using Colour = Grasshopper.Types.Colour.Colour;

namespace Grasshopper.Parameters
{
  /// <summary>
  /// Base class for all modern <see cref="IParameter"/> instances.
  /// A parameter can manage data and keep track of it and push it forward to recipients.
  /// </summary>
  public abstract class AbstractParameter : ActiveObject, IParameter
  {
    #region icons

    /// <summary>
    /// Built once and shared by every parameter instance; AccessIcon wraps these in a fresh
    /// ModeIcon on each read.
    /// </summary>
    static readonly IIcon _iconItemAccess = StandardIcons.AccessItem();
    static readonly IIcon _iconTwigAccess = StandardIcons.AccessTwig();
    static readonly IIcon _iconTreeAccess = StandardIcons.AccessTree();
    /// <summary>
    /// ModeIcons shows this for any non-input parameter whose Preview is Hidden.
    /// </summary>
    static readonly ModeIcon _iconHidden = new ModeIcon(AbstractIcon.FromName("ParameterHidden"), "Hidden", "This parameter is hidden and will not draw its values to the viewport.");

    #endregion

    #region boilerplate code

    /// <summary>
    /// Raw stored access. The Access getter may report a different mode when AccessVariability does
    /// not allow the stored one.
    /// </summary>
    private Access _access;
    private AccessVariability _variability;
    private Modifiers _modifiers = Modifiers.Empty;
    /// <summary>
    /// Non-null while an editing window is open. EditPersistentValues and EditMetaData return early
    /// while it is set, so only one window of each kind exists; the form's Closed handler clears
    /// it.
    /// </summary>
    private Form _entryGridForm;
    private Form _metaGridForm;

    #endregion

    #region wip properties

    // Generics have not eradicated the ITree/Tree split yet. This will be a lot of work, here and everywhere else where
    // people are currently implementing AbstractParameter<T>.
    public abstract IPresets PresetsWeak { get; }
    /// <summary>
    /// Read by ClearHandler, Store and the editors. Assigning it does not expire the parameter, so
    /// each caller that changes it calls Expire itself.
    /// </summary>
    public abstract ITree PersistentDataWeak { get; set; }
    public abstract Types.Assistant.ITypeAssistant TypeAssistantWeak { get; }

    #endregion

    #region abstract implementation

    /// <summary>
    /// ComputeInternal falls back to this whenever collection or the parent yields no tree, so
    /// ModifyAndProcessResult always receives a tree.
    /// </summary>
    protected abstract ITree CreateEmptyTree();

    /// <summary>
    /// When necessary, retrieves a solution data instance that represents any persistent data the parameter might
    /// have assigned. This will always return a non-empty data instance, though there might not be any actual 
    /// data in the
    /// instance.
    /// </summary>
    /// <returns>A non-null, yet potentially empty solution data instance.</returns>
    protected abstract SolutionData CollectFromPersistent(SolutionId id);

    /// <summary>
    /// When necessary, retrieves a solution data instance that represents all the stuff
    /// flowing into this parameter, in the current solution or from older solutions.
    /// Call e.g. <see cref="GetAllSourceTrees"/> to retrieve all input data from the upstream objects.
    /// </summary>
    /// <returns>A non-null, yet potentially empty, solution data instance.</returns>
    /// <remarks>
    /// Note that this method is <b>not</b> called if Kind equals <see cref="Parameters.Kind.Output"/>.
    /// </remarks>
    protected abstract SolutionData CollectFromSources(Solution solution, CallStack stack, Guid[] inputs);

    #endregion

    /// <summary>
    /// Initialises the class.
    /// </summary>
    protected AbstractParameter(UI.Nomen nomen, Access access, TypeFlavour flavour)
      : base(nomen)
    {
      // Starts with no connections; the reader constructor loads stored connections instead.
      Inputs = new Connections();
      Outputs = new Connections();
      TypeFlavour = flavour;
      // Goes through the internal setter, which only expires when the object already belongs to a
      // Document.
      Access = access;
      // Expressions default to enabled; the reader constructor and RevertProperties use the same
      // default.
      ExpressionEnabled = true;
    }

    /// <summary>
    /// Initialises the class.
    /// </summary>
    protected AbstractParameter(string name, string userName, string info, Access access, TypeFlavour flavour)
    : this(new UI.Nomen(name, info, string.Empty, string.Empty), access, flavour)
    {
      // The info string becomes the Nomen info, and the two remaining Nomen fields are empty
      // strings.
      UserName = userName;
    }

    /// <summary>
    /// <inheritdoc/>
    /// </summary>
    protected override IAttributes CreateAttributes()
    {
      // ExtractHandler later casts Attributes to IParameterAttributes to read the inlet position,
      // so any override must return attributes of that kind.
      return new FloatingParameterAttributes(this);
    }

    /// <inheritdoc/>
    public Kind Kind
    {
      get
      {
        // No parent means Floating. A founding component that lists this parameter gives Input or
        // Output. Any other parented case, including a non-component founder, is Child.
        if (ParentObject == null)
          return Kind.Floating;
        if (FoundingObject is Components.Component comp)
        {
          if (comp.Parameters.IsInput(this))
            return Kind.Input;
          if (comp.Parameters.IsOutput(this))
            return Kind.Output;
        }
        return Kind.Child;
      }
    }

    /// <inheritdoc/>
    public TypeFlavour TypeFlavour { get; }

    /// <inheritdoc/>
    public string FallbackName { get; set; }
    ///<inheritdoc/>
    public override string DisplayName
    {
      get
      {
        // With the full-names setting on, a non-blank Nomen.Name wins. Otherwise UserName is used,
        // then FallbackName, then an empty string. For example, UserName "" and FallbackName null
        // give "".
        if (Settings.CanvasDrawFullNames.Value && !string.IsNullOrWhiteSpace(Nomen.Name))
          return Nomen.Name;
        return string.IsNullOrEmpty(UserName) ? FallbackName ?? string.Empty : UserName;
      }
    }
    /// <inheritdoc/>
    public Connections Inputs { get; }
    /// <inheritdoc/>
    public Connections Outputs { get; }
    /// <inheritdoc/>
    public sealed override IObjectConnectivity Connectivity
    {
      get
      {
        // Input parameters report their parent as the only downstream link, and output parameters
        // report it as the only upstream link, so graph walks pass through the owning component.
        return Kind switch
        {
          Kind.Input => new ObjectConnectivity(InstanceId, Inputs.ToArray(), new[] { ParentObject.InstanceId }),
          Kind.Output => new ObjectConnectivity(InstanceId, new[] { ParentObject.InstanceId }, Outputs.ToArray()),
          Kind.Floating or Kind.Child => new ObjectConnectivity(InstanceId, Inputs.ToArray(), Outputs.ToArray()),
          _ => throw new ArgumentOutOfRangeException("Unrecognised parameter Kind: " + Kind),
        };
      }
    }
    /// <inheritdoc/>
    public Requirement Requirement { get; set; }
    /// <inheritdoc cref="IParameter.Access" />
    public Access Access
    {
      get
      {
        // Clamps the stored value into the allowed set. Stored Tree under ItemsAndTwigs reads as
        // Twig, Twig under ItemsAndTrees reads as Item, and Item under TwigsAndTrees reads as
        // Twig. None and ItemsAndTwigsAndTrees return the stored value.
        var access = _access;
        if (AccessVariability == AccessVariability.ItemsAndTwigs && access == Access.Tree)
          access = Access.Twig;
        else if (AccessVariability == AccessVariability.ItemsAndTrees && access == Access.Twig)
          access = Access.Item;
        else if (AccessVariability == AccessVariability.TwigsAndTrees && access == Access.Item)
          access = Access.Twig;
        return access;
      }
      internal set
      {
        // The comparison is against the raw field, so setting the current value neither stores nor
        // expires anything.
        if (_access == value) return;
        _access = value;

        // Objects outside a document only store the new value; inside one, the solution must
        // recompute with the new iteration mode.
        if (Document != null) Expire();
      }
    }

    /// <summary>
    /// Only revisions should use this method to override lists.
    /// Normal code should not muck around with parameter access during revisions.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public void OverrideAccess(Access access)
    {
      // Uses the internal setter, so the value is stored unclamped and the parameter expires when
      // it is in a document.
      Access = access;
    }


    /// <inheritdoc/>
    public AccessVariability AccessVariability
    {
      get => _variability;
      set
      {
        // An unchanged variability is a no-op, so the Access checks below run only on a real
        // change.
        if (_variability == value) return;
        _variability = value;

        // None and ItemsAndTwigsAndTrees have no case here and leave the access as it is. The
        // listed cases compare through the Access getter, which already uses the new _variability.
        switch (_variability)
        {
          case AccessVariability.ItemsAndTwigs:
            if (Access == Access.Tree)
              Access = Access.Twig;
            break;
          case AccessVariability.ItemsAndTrees:
            if (Access == Access.Twig)
              Access = Access.Item;
            break;
          case AccessVariability.TwigsAndTrees:
            if (Access == Access.Item)
              Access = Access.Twig;
            break;
        }
      }
    }
    /// <inheritdoc/>
    public Modifiers Modifiers
    {
      get { return _modifiers; }
      // A null assignment becomes Modifiers.Empty, and the field starts as Modifiers.Empty, so the
      // code here calls members on Modifiers without null checks.
      set { _modifiers = value ?? Modifiers.Empty; }
    }
    /// <inheritdoc/>
    public MetaData HardMetaData { get; set; }
    /// <inheritdoc/>
    public MetaData SoftMetaData { get; set; }
    /// <inheritdoc/>
    public virtual ModeIcon[] ModeIcons
    {
      get
      {
        // Starts from the modifier icons and prepends each extra icon. The final order is the
        // reverse of the checks: access, hidden, colour, expression, meta, then the modifier
        // icons.
        var icons = Modifiers.Icons;

        var hasHard = !HardMetaData.IsNullOrEmpty();
        var hasSoft = !SoftMetaData.IsNullOrEmpty();
        if (hasHard | hasSoft)
        {
          ModeIcon mi;
          // Strong and weak meta data share a single icon; only the tooltip text depends on which
          // of the two sets has entries.
          if (hasHard && hasSoft)
            mi = new ModeIcon(StandardIcons.ModifierAssignMetas(), "Assign Meta Data", "Strong and weak meta data are assigned to all values.");
          else if (hasHard)
            mi = new ModeIcon(StandardIcons.ModifierAssignMetas(), "Assign Strong Meta Data", "Strong meta data are assigned to all values.");
          else
            mi = new ModeIcon(StandardIcons.ModifierAssignMetas(), "Assign Weak Meta Data", "Weak meta data are assigned to all values.");
          // An empty array is replaced by a one-element array; otherwise the new icon is inserted
          // at index 0.
          icons = icons.Length == 0 ? new[] { mi } : icons.Insert(0, mi);
        }

        if (!string.IsNullOrWhiteSpace(ExpressionText))
        {
          var mi = new ModeIcon(StandardIcons.ModifierExpression(), "Expression", "All data is post-processed by an expression.");
          icons = icons.Length == 0 ? new[] { mi } : icons.Insert(0, mi);
        }

        var co = ColourOverride;
        if (co != null)
          icons = icons.Length == 0 ? new[] { ColourIcon(co.ToEto()) } : icons.Insert(0, ColourIcon(co.ToEto()));

        // Input parameters never show the hidden icon, whatever their Preview value.
        if (Kind != Kind.Input && Preview == ObjectPreview.Hidden)
          icons = icons.Length == 0 ? new[] { _iconHidden } : icons.Insert(0, _iconHidden);

        if (AccessVariability != AccessVariability.None)
          icons = icons.Length == 0 ? new[] { AccessIcon } : icons.Insert(0, AccessIcon);

        return icons;
      }
    }

    /// <summary>Gets an icon that represents the current <see cref="Access"/> mode.</summary>
    protected ModeIcon AccessIcon
    {
      get
      {
        // Reads the clamped Access. Any value outside the three modes throws.
        return Access switch
        {
          Access.Item => new ModeIcon(_iconItemAccess, "Item", "This parameter treats data as individual items."),
          Access.Twig => new ModeIcon(_iconTwigAccess, "Twig", "This parameter treats data as lists of items."),
          Access.Tree => new ModeIcon(_iconTreeAccess, "Tree", "This parameter treats data as trees of items."),
          _ => throw new ArgumentOutOfRangeException()
        };
      }
    }

    /// <summary>
    /// Builds the preview-override badge from the Eto colour of ColourOverride.
    /// </summary>
    private ModeIcon ColourIcon(Eto.Drawing.Color colour)
    {
      return new ModeIcon(new ColourDotIcon(colour), "Preview Override", "Unselected preview geometry is drawn in a special colour rather than the standard.");
    }

    /// <summary>
    /// An icon drawn in code rather than loaded by name. It draws a filled disc in the given colour
    /// with an outline at half brightness, plus a translucent white arc highlight.
    /// </summary>
    internal sealed class ColourDotIcon : AbstractIcon
    {
      private readonly Eto.Drawing.Color _colour;

      public ColourDotIcon(Eto.Drawing.Color colour)
        : base(IconType.Code)
      {
        _colour = colour;
      }

      protected override void DrawInternal(IconContext context)
      {
        var frame = context.Frame.ToInnerSquare();
        // The stroke width scales with the icon, at 1/16 of the frame width, rounded, with a
        // minimum of 1. A 32-pixel frame gives 2; a 12-pixel frame gives round(0.75) = 1.
        var bw = Math.Max(1.0f, (float)Math.Round(frame.Width / 16.0f));
        // Shrinking by half the stroke width keeps the outline inside the frame instead of
        // clipping at the edges.
        frame = frame.AdjustSides(-0.5f * bw);
        using (var p1 = new Eto.Drawing.Pen(_colour.Darken(0.5f), bw))
        {
          context.Context.Graphics.FillEllipse(_colour, frame);
          context.Context.Graphics.DrawEllipse(p1, frame);
        }
        using (var p2 = new Eto.Drawing.Pen(new Eto.Drawing.Color(1.0f, 1.0f, 1.0f, 0.5f), bw))
        {
          p2.LineCap = Eto.Drawing.PenLineCap.Round;
          // The arc sits 1.5 stroke widths further in, starting at 200 degrees and sweeping 50, in
          // white at half alpha with round caps.
          context.Context.Graphics.DrawArc(p2, frame.AdjustSides(-1.5f * bw), 200.0f, 50.0f);
        }
      }
    }

    /// <summary>
    /// Attempts to retrieve a list of new items to be used as internal data.
    /// </summary>
    /// <returns>
    /// A tree whose first branch is null in case of an abort. Otherwise you
    /// can return an entirely empty tree to delete all data.
    /// </returns>
    protected virtual IPear PickOneItem() => null;
    /// <summary>
    /// Attempts to retrieve a tree of new items to be used as internal data.
    /// </summary>
    /// <returns>A null tree in case of an abort.</returns>
    protected virtual ITree PickManyItems() => null;
    /// <summary>
    /// Attempts to retrieve a tree of new items to be used as internal data.
    /// </summary>
    /// <returns>A null tree in case of an abort.</returns>
    protected virtual ITree PickRelatedItems() => null;
    /// <summary>
    /// Gets the nomen to be used in the PickRelateItems() flow.
    /// </summary>
    protected virtual UI.Nomen PickRelatedItemsNomen => null;

    /// <inheritdoc/>
    public virtual void EditPersistentValues(bool preferPick, bool preferEdit)
    {
      // Prefers PickManyItems over PickOneItem when both are overridden. It returns true whenever
      // an override exists, even if the user aborted with null, so the caller does not fall
      // through to Edit; it returns false only when neither is overridden.
      bool Pick()
      {
        if (GetType().IsReimplemented(nameof(PickManyItems)))
        {
          var tree = PickManyItems();
          if (tree == null) return true;
          // The undo action is created before the data is replaced, so it captures the previous
          // tree.
          AddUndoRecord(new VerbNoun("Pick", "Items"), new PersistentDataAction(this));
          PersistentDataWeak = tree;
          Expire();
          Document?.Solution.Start();
          return true;
        }
        if (GetType().IsReimplemented(nameof(PickOneItem)))
        {
          var pear = PickOneItem();
          if (pear == null) return true;
          AddUndoRecord(new VerbNoun("Pick", "Items"), new PersistentDataAction(this));
          // The single picked pear becomes a one-item tree.
          PersistentDataWeak = Garden.ITreeFromIPears(new[] { pear });
          Expire();
          Document?.Solution.Start();
          return true;
        }
        return false;
      }

      // Opens a non-modal grid window. Edits are applied live, on every state change, not when the
      // window closes.
      bool Edit()
      {
        var grid = new GridControl(PersistentDataWeak, TypeAssistantWeak, PresetsWeak);
        // Only the first modification in a window adds an undo record, so one undo restores the
        // data from before the window opened.
        var undo = true;
        grid.StateModified += (_, _) =>
        {
          if (undo)
          {
            undo = false;
            AddUndoRecord(new VerbNoun("Edit", "Data"), new PersistentDataAction(this));
          }
          PersistentDataWeak = grid.ModifiedTree;
          // Unlike the pick path, which expires and starts the solution at once, each grid edit
          // goes through DelayedExpire.
          Document?.Solution.DelayedExpire(this);
        };
        var size = grid.IdealSize;

        // Centres the window on the mouse: the location is the mouse position minus half the
        // grid's ideal size.
        _entryGridForm = new Form
        {
          Location = Mouse.Position.Move(-size / 2).ToPoint(),
          ClientSize = size,
          MinimumSize = new Eto.Drawing.Size(200, 300),
          ShowActivated = true,
          ShowInTaskbar = false,
          Title = "Data in '" + Nomen.Name + "'",
          Content = grid,
          WindowStyle = HostUtils.RunningOnWindows ? WindowStyle.Utility : WindowStyle.Default,
          Owner = UI.Editor.ThisOrRhino,
        };

        _entryGridForm.Closed += FormClosing;
        _entryGridForm.Show();
        return true;
      }

      // Unsubscribes itself and clears the tracking field only when the closing form is the one
      // being tracked; any exception here is swallowed.
      void FormClosing(object sender, EventArgs e)
      {
        try
        {
          if (sender is Form f) f.Closed -= FormClosing;
          if (sender == _entryGridForm) _entryGridForm = null;
        }
        catch
        {
          // ignore
        }
      }

      // Wired parameters get no persistent-data editor, and a second call while the grid is open
      // does nothing.
      if (Inputs.Count > 0) return;
      if (_entryGridForm != null) return;

      // Decision order: preferEdit opens the grid; preferPick tries Pick; empty persistent data
      // tries Pick; otherwise the grid. For example, with both flags false and data holding 3
      // paths, Pick is skipped and Edit runs.
      if (preferEdit)
      {
        Edit();
        return;
      }

      if (preferPick && Pick())
        return;

      if (PersistentDataWeak.PathCount == 0 && Pick())
        return;

      Edit();
    }

    /// <inheritdoc/>
    public void EditMetaData()
    {
      // Only one meta data window per parameter; repeated calls while it is open return at once.
      if (_metaGridForm != null) return;
      var gridHard = new GridControl(HardMetaData);
      var gridSoft = new GridControl(SoftMetaData);

      gridHard.SetTitle("Strong meta data", "Assign these meta data to every value, overriding existing data if necessary.");
      gridSoft.SetTitle("Weak meta data", "Assign these meta data to every value, unless they conflict with existing data.");


      var tabs = new TabControl();

      // Tab titles show the entry count when the set has content, for example "Strong Data (3)";
      // each grid edit recomputes them.
      string HardText() => HardMetaData.IsNullOrEmpty() ? "Strong Data" : $"Strong Data ({HardMetaData.Count})";
      string SoftText() => SoftMetaData.IsNullOrEmpty() ? "Weak Data" : $"Weak Data ({SoftMetaData.Count})";
      tabs.Pages.Add(new TabPage(gridHard) { Text = HardText(), ToolTip = "Edit the strong data in this parameter." });
      tabs.Pages.Add(new TabPage(gridSoft) { Text = SoftText(), ToolTip = "Edit the weak data in this parameter." });

      // The last chosen tab is remembered in CustomValues under "MetaTabIndex"; -1 means no choice
      // has been stored yet.
      var index = CustomValues.Get("MetaTabIndex", -1);

      // -1 - Auto pick a suitable tab
      if (index == -1)
      {
        // The automatic choice opens the weak tab only when weak data exist; both sets empty, or
        // only strong data, select the strong tab.
        if (HardMetaData.IsNullOrEmpty() && SoftMetaData.IsNullOrEmpty())
          tabs.SelectedIndex = 0;
        else if (SoftMetaData.IsNullOrEmpty())
          tabs.SelectedIndex = 0;
        else
          tabs.SelectedIndex = 1;
      }
      // Use a specific tab
      else
      {
        // The stored index is clipped to 0..1, so an out-of-range stored value still selects an
        // existing tab.
        tabs.SelectedIndex = index.Clip(0, 1);
      }

      tabs.SelectedIndexChanged += (_, _) => CustomValues.Set("MetaTabIndex", tabs.SelectedIndex);

      var sizeHard = gridHard.IdealSize;
      var sizeSoft = gridSoft.IdealSize;
      // The window is large enough for the larger grid in each dimension, with a floor of 400 by
      // 300. A 350x500 strong grid and a 420x200 weak grid give 420x500.
      var size = new Eto.Drawing.Size(Maths.Max(sizeHard.Width, sizeSoft.Width, 400), Maths.Max(sizeHard.Height, sizeSoft.Height, 300));

      gridHard.StateModified += (_, _) =>
      {
        // Each grid writes back only its own set and refreshes its own tab title. Unlike the
        // persistent-data grid, no undo record is added here.
        HardMetaData = gridHard.ModifiedMetaData;
        tabs.Pages[0].Text = HardText();
        Document?.Solution.DelayedExpire(this);
      };

      gridSoft.StateModified += (_, _) =>
      {
        SoftMetaData = gridSoft.ModifiedMetaData;
        tabs.Pages[1].Text = SoftText();
        Document?.Solution.DelayedExpire(this);
      };

      _metaGridForm = new Form
      {
        Location = Mouse.Position.Move(-size / 2).ToPoint(),
        ClientSize = size,
        MinimumSize = new Eto.Drawing.Size(400, 300),
        ShowActivated = true,
        ShowInTaskbar = false,
        Title = "Meta data in '" + Nomen.Name + "'",
        Content = tabs,
        WindowStyle = HostUtils.RunningOnWindows ? WindowStyle.Utility : WindowStyle.Default,
        Owner = UI.Editor.ThisOrRhino,
      };

      void FormClosing(object sender, EventArgs e)
      {
        try
        {
          if (sender is Form f) f.Closed -= FormClosing;
          if (sender == _metaGridForm) _metaGridForm = null;
        }
        catch
        {
          // ignore
        }
      }

      _metaGridForm.Closed += FormClosing;
      _metaGridForm.Show();
    }

    /// <inheritdoc/>
    public virtual int ExpireReferences(Func<Guid, bool> filter, RhinoDoc document)
    {
      // Quick test to see if all is well.
      var tree = PersistentDataWeak;
      // Returns the number of relinked items. Only items that carry meta data can hold a reference
      // id, so a tree without meta data returns 0 with no work.
      if (tree == null || tree.MetaCount == 0) return 0;

      // Unhappily we need to start checking things.
      var count = 0;
      // Parallel to tree.Paths; twigs that need no change are placed here as they are.
      var twigs = new ITwig[tree.PathCount];

      for (var i = 0; i < tree.PathCount; i++)
      {
        var twig = tree.Twigs[i];
        // A twig without meta data cannot contain a referenced item, so it is kept whole.
        if (twig.MetaCount == 0)
        {
          twigs[i] = twig;
          continue;
        }

        var count2 = 0;
        IPear[] pears = null;

        for (var k = 0; k < twig.LeafCount; k++)
        {
          var leaf = twig[k];
          if (Relink(leaf, filter, document, out var linked))
          {
            // The pear array is copied only on the first successful relink in a twig, so twigs
            // with no matches are never copied.
            pears ??= twig.ToPearArray(ToArrayMethod.Always);
            pears[k] = linked;
            count2++;
          }
        }

        if (count2 == 0)
        {
          // No item in this twig relinked, so the original twig instance is kept.
          twigs[i] = tree.Twigs[i];
        }
        else
        {
          twigs[i] = Garden.ITwigFromPears(pears);
          count += count2;
        }
      }

      if (count > 0)
      {
        // Rebuilds the tree from the original paths and the mixed old and new twigs, keeping the
        // path order.
        PersistentDataWeak = Garden.ITreeFromITwigs(tree.Paths, twigs);

        // Expires only when the persistent data actually feeds the output. With inputs,
        // ComputeInternal reads sources and ignores this tree.
        if (Inputs.Count == 0)
          Expire();
      }

      return count;
    }
    /// <summary>
    /// An item relinks only when it has a reference id that passes the filter and its type
    /// assistant supports linking. On success the original and linked meta data are merged with
    /// MergeBehaviour.Overwrite and put on the linked item. Every failure returns false with linked
    /// set to the original pear.
    /// </summary>
    protected internal static bool Relink(IPear pear, Func<Guid, bool> filter, RhinoDoc document, out IPear linked)
    {
      if (pear.Meta.HasReferenceId(out var refId) && filter(refId))
      {
        var assistant = TypeAssistantServer.FindByType(pear.Type);
        if (assistant == null || !assistant.ZupportsLink)
        {
          linked = pear;
          return false;
        }

        if (assistant.Link(pear, out linked, document))
        {
          var meta = MetaData.Merge(MergeBehaviour.Overwrite, pear.Meta, linked.Meta);
          linked = linked.WithMeta(meta);
          return true;
        }

        linked = pear;
        return false;
      }

      linked = pear;
      return false;
    }

    /// <inheritdoc/>
    public LazyStrings[] VolatileDataDescription()
    {
      // Describes the current computed state, not the persistent data. A null or pathless tree
      // gives the one-line no-data text.
      var tree = State.Data.Tree();
      if (tree == null || tree.PathCount == 0)
      {
        return NoDataDescription();
      }

      return SomeDataDescription(tree, PresetsWeak);
    }

    private LazyStrings[] NoDataDescription()
    {
      // The wording depends on the wire count: none gives "No internal data.", one or more gives
      // the "inherited" form.
      if (Inputs.Count == 0)
        return new[] { new LazyStrings("No internal data.") };
      if (Inputs.Count == 1)
        return new[] { new LazyStrings("No data inherited from 1 source.") };
      return new[] { new LazyStrings($"No data inherited from {Inputs.Count} sources.") };
    }

    private LazyStrings[] SomeDataDescription(ITree tree, IPresets presets)
    {
      // Builds the headline from counts. For 12 items, 2 inputs, 3 metas and 0 nulls it reads "12
      // items inherited from 2 sources (3 metas)."
      var items = tree.LeafCount;
      var metas = tree.MetaCount;
      var nulls = tree.NullCount;

      string i1;
      if (items == 0) i1 = "No items";
      else if (items == 1) i1 = "One item";
      else i1 = items + " items";

      string s1;
      if (Inputs.Count == 0) s1 = "defined internally";
      else if (Inputs.Count == 1) s1 = "inherited from 1 source";
      else s1 = $"inherited from {Inputs.Count} sources";

      var m1 = metas == 0 ? null : metas + " " + (metas == 1 ? "meta" : "metas");
      var m2 = nulls == 0 ? null : nulls + " " + (nulls == 1 ? "null" : "nulls");

      string m3;
      if (m1 != null && m2 != null) m3 = " (" + m1 + ", " + m2 + ")";
      else if (m1 != null) m3 = " (" + m1 + ")";
      else if (m2 != null) m3 = " (" + m2 + ")";
      else m3 = string.Empty;

      var rows = new List<LazyStrings>();
      rows.Add(new LazyStrings(i1 + " " + s1 + m3 + "."));
      rows.AddRange(TreeDescription(tree, presets));

      return rows.ToArray();
    }

    internal static LazyStrings[] TreeDescription(ITree tree, IPresets presets)
    {
      // A single path lists items one per row; more paths list one summary row per twig.
      if (tree.PathCount == 0) return Array.Empty<LazyStrings>();

      if (tree.PathCount == 1)
        return ItemsDescription(tree, presets);

      return TwigsDescription(tree);
    }

    private static LazyStrings[] ItemsDescription(ITree tree, IPresets presets)
    {
      var rows = new List<LazyStrings>();

      var twig = tree.Twigs[0];
      // The last index sets the pad width of every index and locates the final item after a cut.
      var max = twig.LeafCount - 1;
      for (int i = 0; i < twig.LeafCount; i++)
      {
        rows.Add(ItemDescription(i, max, twig[i], presets));
        // After rows 0..15, a twig with more than 16 items gets a gap marker and then its last
        // item. For 40 items: rows 0-15, the marker, then 39, which is 18 rows. Exactly 16 items
        // are all listed.
        if (i == 15 && twig.LeafCount > 16)
        {
          // The marker is padded to the index width plus one, so it lines up under the index
          // column.
          rows.Add(new LazyStrings("⁞".PadLeft(max.ToString().Length + 1)));
          rows.Add(ItemDescription(max, max, twig[max], presets));
          break;
        }
      }

      return rows.ToArray();
    }

    private static LazyStrings[] TwigsDescription(ITree tree)
    {
      var max = tree.PathCount - 1;

      var paths = new List<Path>();
      var twigs = new List<ITwig>();
      var columnItems = 0;
      var columnNulls = 0;
      var columnMetas = 0;

      for (var i = 0; i < tree.PathCount; i++)
      {
        var twig = tree.Twigs[i];
        paths.Add(tree.Paths[i]);
        twigs.Add(twig);

        // Column widths take the largest counts among the listed twigs only; skipped middle twigs
        // do not widen the columns.
        columnItems = Math.Max(columnItems, twig.LeafCount);
        columnNulls = Math.Max(columnNulls, twig.NullCount);
        columnMetas = Math.Max(columnMetas, twig.MetaCount);

        // At index 15, with more than 16 paths, a null placeholder marks the gap and i jumps to
        // max-1, so the loop's increment visits only the last path. For 100 paths: 0-15, the gap,
        // then 99.
        if (i == 15 && tree.PathCount > 16)
        {
          paths.Add(null);
          twigs.Add(null);
          i = max - 1;
        }
      }

      // Largest counts become digit widths, for example 120 items gives 3. A width is never below
      // 1, so TwigDescription always prints the meta and null columns.
      columnItems = columnItems.ToString().Length;
      columnNulls = columnNulls.ToString().Length;
      columnMetas = columnMetas.ToString().Length;

      var rows = new List<LazyStrings>();
      for (var i = 0; i < twigs.Count; i++)
      {
        // The null placeholder added during collection becomes the gap row.
        if (twigs[i] == null) rows.Add(new LazyStrings(" ⁞"));
        else
        {
          rows.Add(TwigDescription(paths[i], twigs[i], columnItems, columnMetas, columnNulls));
        }
      }

      return rows.ToArray();
    }

    private static LazyStrings ItemDescription(int i, int n, IPear pear, IPresets presets)
    {
      // The index is right-aligned to the width of n. For i=3 and n=120, the prefix is "  3. ".
      var index = i.ToString();
      index = index.PadLeft(n.ToString().Length);
      index += ". ";

      //If the pear is a null pear, express the null value and return
      if (pear.IsEmpty)
      {
        return new LazyStrings(index + "null");
      }

      // A matching preset replaces the value with its name. Integer values also show the raw
      // number as a second string.
      if (presets != null)
      {
        // Handle preset values as specific parameter inputs
        var preset = presets.FindByValue(pear.Item);
        if (preset != null)
        {
          if (pear.Type == typeof(int))
            return new LazyStrings(index + preset.Name, $"({pear.Item})");

          return new LazyStrings(index + preset.Name);
        }
      }

      //Find a TypeAssistant matching the pear
      var assistant = TypeAssistantServer.FindByType(pear.Type) ?? TypeAssistantServer.FindByValue(pear.Item);

      //If no assistant is found, give back a default response and return
      if (assistant == null)
      {
        // Without an assistant, the row shows a "formatting…" placeholder, and its lazy producer
        // yields the index plus the item's string form.
        return new LazyStrings(new LazyString(index + "formatting…", () => index + pear.Item));
      }

      //Otherwise use the assistant to give back the lazy descriptions
      return assistant.DescribeLazyBoth(pear, index);
    }

    private static LazyStrings TwigDescription(Path path, ITwig twig, int leafColumn, int metaColumn, int nullColumn)
    {

      // Column order is items, then metas, then nulls. With widths 2, 1 and 1, a twig of 5 items,
      // 0 metas and 1 null reads "items: 5 m:0 n:1".
      const string sL = "items:";
      const string sM = " m:";
      const string sN = " n:";

      var value1 = sL + twig.LeafCount.ToString().PadLeft(leafColumn);
      var value2 = string.Empty;
      var value3 = string.Empty;
      if (nullColumn > 0) value3 = sN + twig.NullCount.ToString().PadLeft(nullColumn);
      if (metaColumn > 0) value2 = sM + twig.MetaCount.ToString().PadLeft(metaColumn);

      // The path string forms the first column, so rows align by path.
      return new LazyStrings(path.ToString(), value1 + value2 + value3);
    }

    #region expressions

    /// <summary>
    /// Expressions are enabled. Internal only—do NEVER use this in your C# component code!
    /// </summary>
    public bool ExpressionEnabled { get; set; }
    /// <summary>
    /// Persistent user expression code. Internal only—do NEVER use this in your C# component code!
    /// </summary>
    public string ExpressionText
    {
      get
      {
        return _expressionText;
      }
      set
      {
        // Changing the text under the lock drops the compiled expression and failure text, so the
        // next Expression read compiles the new code.
        lock (_expressionLock)
        {
          if (Equals(_expressionText, value)) return;
          _expressionText = value;
          _expression = null;
          _expressionFailure = null;
        }
      }
    }
    private string _expressionText;

    /// <summary>
    /// The lazily compiled expression.
    /// </summary>
    public Expression Expression
    {
      // Reads the text and the cache under the lock, compiles outside it, then stores the result
      // only if the text did not change meanwhile. A newer concurrent assignment is therefore
      // never overwritten by an older compile; the caller still gets what it compiled. Blank text
      // gives null.
      get
      {
        var testCode = string.Empty;
        lock (_expressionLock)
        {
          testCode = _expressionText;
          if (string.IsNullOrWhiteSpace(testCode))
            return null;
          if (_expression != null)
            return _expression;
        }

        var testExpr = Expression.TryCreate(testCode, out var testFail);
        lock (_expressionLock)
        {
          if (string.Equals(_expressionText, testCode))
          {
            _expression = testExpr;
            _expressionFailure = testFail;
          }
        }

        return testExpr;
      }
    }
    private Expression _expression;
    /// <summary>
    /// Set only here and copied by SiphonProperties; compile failures are kept alongside the cached
    /// expression.
    /// </summary>
    private string _expressionFailure;
    private readonly object _expressionLock = new object();

    /// <inheritdoc/>
    protected override void ExpireAllRecipients()
    {
      // Expires each downstream object found by id; ids missing from the document are skipped. Any
      // parameter with a parent also expires that parent, so the owning component recomputes.
      var doc = Document;
      if (doc != null)
      {
        foreach (var id in Outputs.Forwards)
        {
          doc.Objects.Find(id)?.Expire();
        }
      }
      if (Kind is Kind.Input or Kind.Output or Kind.Child)
        ParentObject?.Expire();
    }

    /// <summary>
    /// The main workhorse method for solution data flowing through the component.
    /// Here it is responsible for collecting all the data from all the inputs/outputs and 
    /// building a <see cref="Data.ITree"/> that all recipients get to inherit from.
    /// </summary>
    protected override SolutionData ComputeInternal(Solution solution, CallStack stack)
    {
      // Little shortcut in case we're cancelled 
      solution.Token.ThrowIfCancellationRequested();

      switch (Kind)
      {
        case Kind.Output:
          // Forward the upstream object data to the outputs of this parameter.
          // All parameter outputs receive the same data. We can't retrieve the
          // output data from the parent object if the parameter has no inputs.
          var data = ParentObject.Compute(solution, stack).Tree(InstanceId) ?? CreateEmptyTree();
          var output1 = SolutionData.FromData(solution.Id, TimeSpan.Zero, data);
          return ModifyAndProcessResult(solution, stack, output1);
      }

      // In all other cases we need to collect data from the parameter inputs 
      // and the parameter struct and the modifiers and the data processing flow.
      var inputs = Inputs.ToArray();
      SolutionData output;
      if (inputs.Length > 0)
        //Collects the data from all sources
        output = CollectFromSources(solution, stack, inputs);
      else
        //Collects the persistent data of the parameter
        output = CollectFromPersistent(solution.Id);
      // ModifyAndProcessResult returns early on a null tree, so an empty tree is supplied here to
      // make sure modifiers and meta data run.
      if (output.Tree() == null)
        output.SetTree(CreateEmptyTree());
      //Apply expression, modifiers and meta data
      var result = ModifyAndProcessResult(solution, stack, output);

      // Warns when no paths remain after processing, unless the requirement is MayBeMissing.
      // Messages go on output; with the base ProcessResult, that is the same instance as result.
      if (result.Tree().PathCount == 0 && Requirement != Requirement.MayBeMissing)
      {
        // Component checks its input parameters and puts together
        // warning messages and such.
        if (Kind == Kind.Input)
        {
          if (Inputs.Count == 0)
            output.AddMessage(Message.Warning(CommonMessages.NoLocalDataText(this), CommonMessages.NoLocalDataInfo(this)));
          else
            output.AddMessage(Message.Warning(CommonMessages.NoRemoteDataText(this), CommonMessages.NoRemoteDataInfo(this)));
        }
        else
        {
          if (Inputs.Count == 0)
            output.AddMessage(Message.Warning(CommonMessages.NoLocalDataText(this), "Empty parameters play no role in the computation."));
          else
            output.AddMessage(Message.Warning(CommonMessages.NoRemoteDataText(this), "Empty parameters play no role in the computation."));
        }
      }

      return result;
    }
    /// <summary>
    /// Collect all inputs from various sources.
    /// Unknown sources and empty input trees will be silently skipped.
    /// </summary>
    protected Data.ITree[] GetAllSourceTrees(Solution solution, CallStack stack, Guid[] inputs)
    {
      // Null or empty inputs give an empty array before any document lookup.
      if (inputs.IsNullOrEmpty()) return new Data.ITree[0];

      // The parameter's own document comes first, then the solution's; without either, collection
      // throws.
      var doc = Document ?? solution.Document ?? throw new Exception("Parameters cannot collect source data unless they are part of a document.");
      // The stack passed upstream includes this parameter.
      var stack2 = stack + this;
      var buffer = new List<Data.ITree>(inputs.Length);

      for (int i = 0; i < inputs.Length; i++)
      {
        solution.Token.ThrowIfCancellationRequested();

        // Ids with no object in the document are skipped without a message.
        var obj = doc.Objects.Find(inputs[i]);
        if (obj == null) continue;

        var tree = obj.Compute(solution, stack2)?.Tree();

        // Empty trees are skipped, so the result can be shorter than inputs and indices need not
        // line up with connection order.
        if (tree == null || tree.PathCount == 0)
          continue;

        // When the source is an unwired input parameter whose persistent tree matches the computed
        // tree in path and leaf counts, and the tree carries meta data, the StandardNames.Rhino.Id
        // entries are removed.
        if (obj is IParameter srcParam
            && srcParam.Kind == Kind.Input
            && srcParam.Inputs.Count == 0
            && srcParam.PersistentDataWeak is { } persisted
            && persisted.PathCount == tree.PathCount
            && persisted.LeafCount == tree.LeafCount
            && tree.MetaCount > 0)
        {
          tree = Garden.RemoveMeta(tree, StandardNames.Rhino.Id);
        }

        buffer.Add(tree);
      }

      // With every source skipped, a fresh empty array is returned.
      if (buffer.Count == 0)
        return new Data.ITree[0];

      return buffer.ToArray();
    }

    /// <summary>
    /// Gets or sets an optional action that processes input trees.
    /// </summary>
    public Action<Data.ITree[]> PostProcessInputTrees { get; set; }

    

    /// <summary>
    /// Modifiers and expressions are always post-processing tasks, 
    /// only executed when a parameter has a compatible data-flow paradigm.
    /// <para>Standalone expressions will assume that an <see cref="ITree"/>
    /// is the primary dataset, and will be tested for conversion viability.</para>
    /// </summary>
    protected Doc.SolutionData ModifyAndProcessResult(Solution solution, CallStack stack, SolutionData result)
    {
      // Fixed order: expression, then modifiers, then strong and weak meta data, then the
      // ProcessResult hook. A null tree returns the input unchanged.
      var tree = result.Tree();
      if (tree == null)
        return result;

      // 1. Expression
      if (ExpressionEnabled)
      {
        var expression = Expression;
        if (expression != null)
        {
          // The document globals resolver is built only when HasUndeclareds("x") is true;
          // otherwise, or without a document, Resolver.Empty is used.
          var resolver = Resolver.Empty;

          if (expression.HasUndeclareds("x"))
          {
            resolver = Document?.Globals.CreateResolver(this, solution, stack) ?? Resolver.Empty;
          }
          
          tree = Garden.ApplyExpression(tree, expression, resolver, out var failures);
          Logger.Add(Level.Info, $"Expression '{expression.UserCode}' applied to volatile data.");

          // Attempt to coerce the expression result to the data-type
          // of the input tree.
          tree = Garden.MakeTreeTypeLikeOtherTreeType(tree, result.Tree(), out var record);
        }
      }

      // 2. Modifiers
      tree = Modifiers.Apply(tree, solution.Token);

      // 3. Meta Data
      tree = tree.WithMetaData(HardMetaData, SoftMetaData);

      // SetTree runs only when some step produced a new tree instance.
      if (tree != result.Tree())
        result.SetTree(tree);

      // 4. Custom
      result = ProcessResult(solution, result);
      // A null from the hook is rejected immediately, so callers always receive a SolutionData.
      if (result == null)
        throw new NullReferenceException("The ProcessResult() method may not return a null instance.");

      return result;
    }

    /// <summary>
    /// Additional data processing tasks are injected here, by sub-classes.
    /// </summary>
    protected virtual SolutionData ProcessResult(Solution solution, SolutionData intermediateResult)
    {
      // The base hook passes the data through unchanged.
      return intermediateResult;
    }

    #endregion

    /// <inheritdoc/>
    public override void AppendToInputPanel(InputPanel panel)
    {
      // The order of these calls sets the order of the panel sections.
      AppendUserNameInput(panel);
      AppendStateInput(panel, true, true);
      AppendDataElements(panel);
      AppendTopologyModifierElements(panel);
      AppendOrderingModifierElements(panel);
      AppendCleaningModifiers(panel);
      AppendCustomModifiers(panel);
      AppendExpressionModifier(panel);
      AppendVariableAccessElements(panel);
      AppendBakeInput(panel);
    }
    /// <summary>
    /// Every toggle below calls this before assigning Modifiers, so the action captures the old
    /// modifier state.
    /// </summary>
    private void RecordModifierUndo(string verb, string noun)
    {
      Document?.Undo.Do(new VerbNoun(verb, noun), new ParameterModifierAction(this));
    }

    /// <summary>
    /// Allows users to set non-trivial <see cref="Access"/> instances with the toolbar control.
    /// </summary>
    protected void AppendVariableAccessElements(InputPanel panel)
    {
      // Fixed-access parameters show no iteration bar.
      if (AccessVariability == AccessVariability.None) return;

      //Push options for item, twig and tree access, depending on the access variability.
      using (panel.BeginCategory("Iteration"))
      {
        var bar = new Bar();
        // Ignores deselection events and reselection of the current mode. The undo action uses
        // ExpireSolution, and the Access setter expires the parameter before the solution starts.
        void Action(bool arg, Access newAccess)
        {
          if (!arg) return;
          if (newAccess == Access) return;
          Document?.Undo.Do(("Modify", "Access"), new PropertyAction(this, nameof(Access), Effects.ExpireSolution));
          Access = newAccess;
          Document?.Solution.Start();
        }

        // Buttons appear only for modes that variability allows. ItemsAndTrees, for example, shows
        // Item and Tree but not Twig.
        if (AccessVariability is AccessVariability.ItemsAndTwigs or AccessVariability.ItemsAndTrees or AccessVariability.ItemsAndTwigsAndTrees)
          bar.AddPushOption(StandardIcons.AccessItem(), (UI.Nomen)"Access.Access.Item//Treat data inside this parameter on a per-item basis.", Access == Access.Item, arg => Action(arg, Access.Item)).OnColour = Eto.Drawing.OpenColor.Orange5;

        if (AccessVariability is AccessVariability.ItemsAndTwigs or AccessVariability.TwigsAndTrees or AccessVariability.ItemsAndTwigsAndTrees)
          bar.AddPushOption(StandardIcons.AccessTwig(), (UI.Nomen)"Access.Access.Twig//Treat data inside this parameter on a per-twig basis.", Access == Access.Twig, arg => Action(arg, Access.Twig)).OnColour = Eto.Drawing.OpenColor.Orange5;

        if (AccessVariability is AccessVariability.ItemsAndTrees or AccessVariability.TwigsAndTrees or AccessVariability.ItemsAndTwigsAndTrees)
          bar.AddPushOption(StandardIcons.AccessTree(), (UI.Nomen)"Access.Access.Tree//Treat data inside this parameter on a per-tree basis.", Access == Access.Tree, arg => Action(arg, Access.Tree)).OnColour = Eto.Drawing.OpenColor.Orange5;

        panel.Add(new BarControl(bar));
      }
    }

    /// <summary>
    /// Defines how data gets arranged as it flows through the parameterdata. This bar
    /// take care of the what changes are made with the topology state in the parameters 
    /// trees and paths.
    /// </summary>
    protected void AppendTopologyModifierElements(InputPanel panel)
    {
      // Every toggle follows the same steps: record undo, assign the With or Without modifier set,
      // expire, restart the solution.
      using (panel.BeginCategory("Modifiers"))
      {
        var bar = new Bar();
        bar.Style = bar.Style.WithoutCategories();

        //Option to flatten the data, puts everything into one single branch.
        bar.AddPushOption(StandardIcons.ModifierFlatten(), (UI.Nomen)"Topology.Flatten//Flatten all data inside this parameter.", Modifiers.Flatten, arg =>
        {
          if (arg)
          {
            RecordModifierUndo("enable", "flatten");
            Modifiers = Modifiers.WithFlatten();
          }
          else
          {
            RecordModifierUndo("disable", "flatten");
            Modifiers = Modifiers.WithoutFlatten();
          }
          Expire();
          Document?.Solution.Start();
        }, Keys.F).OnColour = Eto.Drawing.OpenColor.Cyan5;

        //Option to graft the data, putting every item into its own branch.
        bar.AddPushOption(StandardIcons.ModifierGraft(), (UI.Nomen)"Topology.Graft//Graft all data inside this parameter.", Modifiers.Graft, arg =>
        {
          if (arg)
          {
            RecordModifierUndo("enable", "graft");
            Modifiers = Modifiers.WithGrafting();
          }
          else
          {
            RecordModifierUndo("disable", "graft");
            Modifiers = Modifiers.WithoutGrafting();
          }
          Expire();
          Document?.Solution.Start();
        }, Keys.G).OnColour = Eto.Drawing.OpenColor.Cyan4;

        //Spacer for just UI design.
        bar.AddSpacer("Topology", "Spacer");

        //Option that simplifies the paths.
        bar.AddPushOption(StandardIcons.ModifierSimplify(), (UI.Nomen)"Topology.Simplify//Simplify all paths inside this parameter.", Modifiers.Simplify, arg =>
        {
          if (arg)
          {
            RecordModifierUndo("enable", "simplify");
            Modifiers = Modifiers.WithSimplify();
          }
          else
          {
            RecordModifierUndo("disable", "simplify");
            Modifiers = Modifiers.WithoutSimplify();
          }
          Expire();
          Document?.Solution.Start();
        }, Keys.Y).OnColour = Eto.Drawing.OpenColor.Cyan3;

        //Option that renumbers the paths.
        bar.AddPushOption(StandardIcons.ModifierRenumber(), (UI.Nomen)"Topology.Renumber//Renumber all paths inside this parameter.", Modifiers.Renumber, arg =>
        {
          if (arg)
          {
            RecordModifierUndo("enable", "renumbering");
            Modifiers = Modifiers.WithRenumber();
          }
          else
          {
            RecordModifierUndo("disable", "renumbering");
            Modifiers = Modifiers.WithoutRenumber();
          }
          Expire();
          Document?.Solution.Start();
        }).OnColour = Eto.Drawing.OpenColor.Cyan2;

        //Set the shortcut character of the last option.
        bar.Elements.Last().KeyChar = '#';
        panel.Add(new BarControl(bar));
      }
    }

    /// <summary>
    /// Defines how data gets arranged as it flows through the parameter datas
    /// internally. This bar takes care of the what changes are made with 
    /// the ordering or sequence of the items in the parameters tree and paths.
    /// </summary>
    protected void AppendOrderingModifierElements(InputPanel panel)
    {
      // The ordering bar also hosts the meta data button after a spacer.
      using (panel.BeginCategory("Modifiers"))
      {
        var bar = new Bar();
        bar.Style = bar.Style.WithoutCategories();

        //Option that sorts the data.
        bar.AddPushOption(StandardIcons.ModifierSort(), (UI.Nomen)"Ordering.Sort//Sort the order of all data inside this parameter.", Modifiers.Sort, arg =>
        {
          if (arg)
          {
            RecordModifierUndo("enable", "sort");
            Modifiers = Modifiers.WithSorting();
          }
          else
          {
            RecordModifierUndo("disable", "sort");
            Modifiers = Modifiers.WithoutSorting();
          }
          Expire();
          Document?.Solution.Start();
        }, Keys.S).OnColour = Eto.Drawing.OpenColor.Teal5;

        //Option that randomises the tree data.
        bar.AddPushOption(StandardIcons.ModifierRandomise(), (UI.Nomen)"Ordering.Randomise//Randomise the order of all paths inside this parameter.", Modifiers.Randomise, arg =>
        {
          if (arg)
          {
            RecordModifierUndo("enable", "randomise");
            Modifiers = Modifiers.WithRandomise();
          }
          else
          {
            RecordModifierUndo("disable", "randomise");
            Modifiers = Modifiers.WithoutRandomise();
          }
          Expire();
          Document?.Solution.Start();
        }).OnColour = Eto.Drawing.OpenColor.Teal4;

        //Option that reverses the data.
        bar.AddPushOption(StandardIcons.ModifierReverse(), (UI.Nomen)"Ordering.Reverse//Reverse the order of all data inside this parameter.", Modifiers.Reverse, arg =>
        {
          if (arg)
          {
            RecordModifierUndo("enable", "reverse");
            Modifiers = Modifiers.WithReverse();
          }
          else
          {
            RecordModifierUndo("disable", "reverse");
            Modifiers = Modifiers.WithoutReverse();
          }
          Expire();
          Document?.Solution.Start();
        }, Keys.R).OnColour = Eto.Drawing.OpenColor.Teal3;

        //Spacer for UI design.
        bar.AddSpacer("Ordering", "Spacer");

        //Option for user to specify metadata to be assigned to all items in the data.
        var bb = bar.AddPushButton(StandardIcons.ModifierAssignMetas(), (UI.Nomen)"Meta.Meta data//Edit the strong and weak meta data in this parameter.", EditMetaData, Keys.M);
        // When meta data exist, the off colour matches the on colour, so the button looks active.
        if (!HardMetaData.IsNullOrEmpty()|| !SoftMetaData.IsNullOrEmpty())
          bb.OffColour = Eto.Drawing.OpenColor.Teal2;
        bb.OnColour = Eto.Drawing.OpenColor.Teal2;
        panel.Add(new BarControl(bar));
      }
    }

    /// <summary>
    /// aids in the removal of particular elements of of the data that are either not important or 
    /// no longer considered valid.
    /// </summary>
    protected void AppendCleaningModifiers(InputPanel panel)
    {
      // Cleaning toggles follow the same undo, assign, expire and restart steps as the other
      // modifier bars.
      using (panel.BeginCategory("Modifiers"))
      {
        var bar = new Bar();
        bar.Style = bar.Style.WithoutCategories();

        //Option for the user to set that all current metadata asigned to items will be removed
        bar.AddPushOption(StandardIcons.ModifierRemoveMetas(), (UI.Nomen)"Cleaning.Remove Metas//Remove all meta data from this parameter.", Modifiers.RemoveMetaData, arg =>
        {
          if (arg)
          {
            RecordModifierUndo("remove", "metadata");
            Modifiers = Modifiers.WithMetaDataRemoval();
          }
          else
          {
            RecordModifierUndo("retain", "metadata");
            Modifiers = Modifiers.WithoutMetaDataRemoval();
          }
          Expire();
          Document?.Solution.Start();
        }).OnColour = Eto.Drawing.OpenColor.Yellow9;

        //Option for user to specify that all items assigned as NULL will be removed.
        bar.AddPushOption(StandardIcons.ModifierRemoveNulls(), (UI.Nomen)"Cleaning.Remove Nulls//Remove all null data from this parameter.", Modifiers.RemoveNullItems, arg =>
        {
          if (arg)
          {
            RecordModifierUndo("remove", "nulls");
            Modifiers = Modifiers.WithNullItemRemoval();
          }
          else
          {
            RecordModifierUndo("retain", "nulls");
            Modifiers = Modifiers.WithoutNullItemRemoval();
          }
          Expire();
          Document?.Solution.Start();
        }).OnColour = Eto.Drawing.OpenColor.Yellow8;

        //Option for user to state that all items assigned as invalid will be removed.
        bar.AddPushOption(StandardIcons.ModifierRemoveInvalid(), (UI.Nomen)"Cleaning.Remove Invalids//Remove all invalid data from this parameter.", Modifiers.RemoveInvalidItems, arg =>
        {
          if (arg)
          {
            RecordModifierUndo("remove", "invalids");
            Modifiers = Modifiers.WithInvalidItemRemoval();
          }
          else
          {
            RecordModifierUndo("retain", "invalids");
            Modifiers = Modifiers.WithoutInvalidItemRemoval();
          }
          Expire();
          Document?.Solution.Start();
        }).OnColour = Eto.Drawing.OpenColor.Yellow7;
        
        bar.AddSpacer("Cleaning", "Spacer");

        //Option that specifies that empty branches will be removed.
        bar.AddPushOption(StandardIcons.ModifierRemoveEmpty(), (UI.Nomen)"Cleaning.Remove Empty Twigs//Remove all empty twigs from this parameter.", Modifiers.RemoveEmptyTwigs, arg =>
        {
          if (arg)
          {
            RecordModifierUndo("remove", "empty Twigs");
            Modifiers = Modifiers.WithEmptyTwigRemoval();
          }
          else
          {
            RecordModifierUndo("retain", "empty Twigs");
            Modifiers = Modifiers.WithoutEmptyTwigRemoval();
          }
          Expire();
          Document?.Solution.Start();
        }).OnColour = Eto.Drawing.OpenColor.Yellow6;
        panel.Add(new BarControl(bar));
      }
    }

    /// <summary>
    /// Allows for customised modifiers to be added to a specific parameter.
    /// </summary>
    protected virtual void AppendCustomModifiers(InputPanel panel)
    { }

    /// <summary>
    /// presents the code to enter an expression for the parameter.
    /// </summary>
    protected virtual void AppendExpressionModifier(InputPanel panel)
    {
      using (panel.BeginCategory("Modifiers"))
      {
        var bar = new Bar();
        bar.Style = bar.Style.WithoutCategories();

        var optExp = bar.AddToggle(new UI.Nomen("Enable", "Enable the specified expression.", "Expression", "Expression"), ExpressionEnabled);
        var fldExp = bar.AddTextField(null, new UI.Nomen("Expression", "Expression code.", "Expression", "Expression"), ExpressionText, "expression");
        bar.AddPushButton(null, new UI.Nomen("Editor…", "Show the code editor.", "Expression", "Expression"), () =>
        {
          RhinoApp.WriteLine("TODO: Show editor…");
        });

        // The toggle expires and restarts at once, while each text change only schedules
        // DelayedExpire.
        optExp.StateChanged += (_, _) =>
        {
          ExpressionEnabled = optExp.State;
          Expire();
          Document?.Solution.Start();
        };

        fldExp.TextChanged += (_, newExpression) =>
        {
          ExpressionText = newExpression;
          Document?.Solution.DelayedExpire(this);
        };

        panel.Add(new BarControl(bar));
      }
    }

    /// <summary>
    /// At the data part of the UI sit the data panel: two larger options to set data from various places,
    /// and some tools to move data around between parameters.
    /// </summary>
    protected void AppendDataElements(InputPanel panel)
    {
      using (panel.BeginCategory("Data"))
      {
        // The primary bar holds clear and set buttons; the secondary bar holds extract,
        // internalise and edit.
        var barPrimary = panel.AddBar(false);
        barPrimary.ElementHeight = 32;
        Grasshopper.UI.Icon.IIcon buttonIcon0 = Grasshopper.UI.Icon.AbstractIcon.FromName("ClearPersistent");
        Grasshopper.UI.Icon.IIcon buttonIcon1 = Grasshopper.UI.Icon.AbstractIcon.FromName("SetOnePersistent");
        Grasshopper.UI.Icon.IIcon buttonIcon2 = Grasshopper.UI.Icon.AbstractIcon.FromName("SetManyPersistent");
        Grasshopper.UI.Icon.IIcon buttonIcon3 = Grasshopper.UI.Icon.AbstractIcon.FromName("SetManyPersistentRelated");
        Grasshopper.UI.Nomen buttonTooltip0 = (Grasshopper.UI.Nomen)"Assign.Assign.Clear Values//Remove all values from the data in this parameter.";
        Grasshopper.UI.Nomen buttonTooltip1 = (Grasshopper.UI.Nomen)"Assign.Assign.Set One Value//Replace the data in this parameter with a single value.";
        Grasshopper.UI.Nomen buttonTooltip2 = (Grasshopper.UI.Nomen)("Assign.Assign.Set Many Values//Replace the data in this parameter with multiple values." + Environment.NewLine + "Double click this parameter to run the 'Set Many' function directly.");
        var btnSet0 = barPrimary.AddPushButton(buttonIcon0, buttonTooltip0, ClearHandler, Keys.X);
        var btnSet1 = barPrimary.AddPushButton(buttonIcon1, buttonTooltip1, SetOneHandler, Keys.V);
        var btnSet2 = barPrimary.AddPushButton(buttonIcon2, buttonTooltip2, SetManyHandler, Keys.W);
        PushButton btnSet3 = null;
        // The related-items button appears only when a nomen is supplied and PickRelatedItems is
        // overridden.
        var nomen = PickRelatedItemsNomen;
        if (nomen != null && GetType().IsReimplemented(nameof(PickRelatedItems)))
          btnSet3 = barPrimary.AddPushButton(buttonIcon3, nomen, SetRelatedHandler);

          var barSecondary = panel.AddBar(false);
        Grasshopper.UI.Icon.IIcon buttonIcon4 = Grasshopper.UI.Icon.AbstractIcon.FromName("ExtractPersistent");
        Grasshopper.UI.Icon.IIcon buttonIcon5 = Grasshopper.UI.Icon.AbstractIcon.FromName("InternalisePersistent");
        Grasshopper.UI.Icon.IIcon buttonIcon6 = Grasshopper.UI.Icon.AbstractIcon.FromName("EditPersistent");


        Grasshopper.UI.Nomen buttonTooltip3 = (Grasshopper.UI.Nomen)"Modify.Modify.Extract Data//Extract the persistent data in this parameter to a free floating one.";
        Grasshopper.UI.Nomen buttonTooltip4 = (Grasshopper.UI.Nomen)"Modify.Modify.Internalise Data//Internalise the data flowing through this parameter as persistent values.";
        Grasshopper.UI.Nomen buttonTooltip5 = (Grasshopper.UI.Nomen)("Modify.Modify.Edit//Edit the values in the persistent data in this parameter." + Environment.NewLine + (HostUtils.RunningOnOSX ? "Command" : "Control") + " + Double Click this parameter to run the 'Edit' function directly.");
        PushButton btnData0 = null, btnData1 = null, btnData2 = null;

        // Set, extract and edit buttons need an unwired parameter; internalise needs wires. Both
        // bars are invalidated so they redraw.
        void Update()
        {
          var inputless = Inputs.Count == 0;

          if (btnSet0 != null) btnSet0.Enabled = inputless;
          if (btnSet1 != null) btnSet1.Enabled = inputless;
          if (btnSet2 != null) btnSet2.Enabled = inputless;
          if (btnSet3 != null) btnSet3.Enabled = inputless;
          if (btnData0 != null) btnData0.Enabled = inputless;
          if (btnData1 != null) btnData1.Enabled = !inputless;
          if (btnData2 != null) btnData2.Enabled = inputless;
          barPrimary.InvalidateCallback?.Invoke();
          barSecondary.InvalidateCallback?.Invoke();
        }

        // Extract and internalise change the wires, so button states are refreshed after each one.
        void Extract()
        {
          ExtractHandler();
          Update();
        }
        void Internalise()
        {
          InternaliseHandler();
          Update();
        }

        btnData0 = barSecondary.AddPushButton(buttonIcon4, buttonTooltip3, Extract);

        btnData1 = barSecondary.AddPushButton(buttonIcon5, buttonTooltip4, Internalise, Keys.I);

        btnData2 = barSecondary.AddPushButton(buttonIcon6, buttonTooltip5, EditHandler, Keys.D2);
        Update();

        // Output parameters show both bars disabled, since their data come from the parent.
        if (Kind == Kind.Output)
        {
          barPrimary.Enabled = false;
          barSecondary.Enabled = false;
        }
      }
    }

    /// <summary>
    /// A null or empty pear counts as an abort. Exceptions from the picker are logged, not
    /// rethrown.
    /// </summary>
    private void SetOneHandler()
    {
      try
      {
        var pear = PickOneItem();
        if (pear != null && !pear.IsEmpty)
        {
          AddUndoRecord(new VerbNoun("set", "one"), new PersistentDataAction(this));
          PersistentDataWeak = Garden.ITreeFromIPears(new[] { pear });
          Expire();
          Document?.Solution.Start();
        }
      }
      catch (Exception e)
      {
        Logger.Add(e, "AbstractParameter.PickOneItem()");
      }
    }
    private void SetManyHandler()
    {
      try
      {
        var tree = PickManyItems();
        // A null or pathless tree counts as an abort, so Set Many cannot clear data; ClearHandler
        // does that.
        if (tree != null && tree.PathCount > 0)
        {
          AddUndoRecord(new VerbNoun("set", "many"), new PersistentDataAction(this));
          PersistentDataWeak = tree;
          Expire();
          Document?.Solution.Start();
        }
      }
      catch (Exception e)
      {
        Logger.Add(e, "AbstractParameter.PickManyItems()");
      }
    }
    private void SetRelatedHandler()
    {
      try
      {
        var tree = PickRelatedItems();
        if (tree != null && tree.PathCount > 0)
        {
          AddUndoRecord(new VerbNoun("set", "related"), new PersistentDataAction(this));
          PersistentDataWeak = tree;
          Expire();
          Document?.Solution.Start();
        }
      }
      catch (Exception e)
      {
        Logger.Add(e, "AbstractParameter.PickRelatedItems()");
      }
    }

    /// <summary>
    /// Only for unwired parameters in a document. A new parameter of the same type receives the
    /// persistent tree, is placed 120 units left of the inlet, and is wired in. This parameter
    /// keeps its tree, but ComputeInternal then reads the new source.
    /// </summary>
    private void ExtractHandler()
    {
      if (Inputs.Count > 0) return;
      var doc = Document;
      if (doc == null) return;

      var actions = new ActionList();

      // If no proxy emits an AbstractParameter, only the persistent-data undo action and the
      // expiry remain.
      if (ObjectProxies.FindByType(GetType())?.Emit(null) is AbstractParameter param)
      {
        param.PersistentDataWeak = PersistentDataWeak;
        doc.Objects.Add(param, ((IParameterAttributes)Attributes).Inlet.Move(-120.0f, 0.0f));
        actions.Add(new CreateObjectAction(param));
        Connections.Connect(param, this, actions);
      }

      actions.Add(new PersistentDataAction(this));
      Expire();
      // Creation, connection and data actions form one undo record.
      AddUndoRecord(actions.ToRecord(new VerbNoun("Extract", DisplayName)));
      doc.Solution.Start();
    }
    private void EditHandler()
    {
      try
      {
        // Forces the grid editor, skipping any picker.
        EditPersistentValues(false, true);
      }
      catch (Exception e)
      {
        Logger.Add(e, "AbstractParameter.EditPersistentValues()");
      }
    }
    private void ClearHandler()
    {
      // Nothing to clear when there are no paths, so no undo record is added.
      if (PersistentDataWeak.PathCount == 0) return;
      AddUndoRecord(new VerbNoun("clear", "persistent"), new PersistentDataAction(this));
      PersistentDataWeak = null;
      Expire();
      Document?.Solution.Start();
    }
    /// <summary>
    /// Wired: needs a state that is neither blank nor failed and has a tree, disconnects every
    /// input, and drops ids with no parameter in the document. Unwired: keeps the persistent data.
    /// </summary>
    private void InternaliseHandler()
    {
      var actions = new ActionList();

      var data = PersistentDataWeak;
      if (Inputs.Count > 0)
      {
        var state = State;
        if (state == null) return;
        switch (state.Phase)
        {
          case Phase.Blank:
          case Phase.Failed:
            return;
        }
        var newData = state.Data.Tree();
        if (newData == null) return;

        var inputs = Inputs.ToArray();
        foreach (var connection in inputs)
        {
          var other = Document?.Objects.FindParameter(connection);
          if (other == null)
          {
            Inputs.Remove(connection);
            continue;
          }

          Connections.Disconnect(other, this, actions);
        }

        data = newData;
      }

      // Either way, StandardNames.Rhino.Id meta entries are removed before storing.
      data = Garden.RemoveMeta(data, StandardNames.Rhino.Id);

      // Returns when removal hands back the same instance as the current persistent data.
      if (ReferenceEquals(PersistentDataWeak, data)) return;
      actions.Add(new PersistentDataAction(this));
      PersistentDataWeak = data;
      Expire();
      AddUndoRecord(actions.ToRecord(new VerbNoun("internalise", DisplayName)));
      Document?.Solution.Start();
    }


    protected AbstractParameter(IReader reader)
      : base(reader)
    {
      // Access is read before AccessVariability, so the variability setter runs its adjustments
      // against the loaded access.
      Access = (Access)reader.Integer32("Access");
      AccessVariability = (AccessVariability)reader.Integer32("AccessVariability");
      Requirement = (Requirement)reader.Integer32("Requirement");

      Inputs = reader.Storable<Connections>("Inputs");
      Outputs = reader.Storable<Connections>("Outputs");
      Modifiers = reader.Storable<Modifiers>("Modifiers");
      HardMetaData = reader.Storable<MetaData>("HardMetaData");
      SoftMetaData = reader.Storable<MetaData>("SoftMetaData");

      // Optional keys get defaults: FallbackName null, ExpressionEnabled true, ExpressionText
      // null.
      if (reader.HasItem("FallbackName"))
        FallbackName = reader.String("FallbackName");
      else
        FallbackName = null;

      if (reader.HasItem("ExpressionEnabled"))
        ExpressionEnabled = reader.Boolean("ExpressionEnabled");
      else
        ExpressionEnabled = true;
      if (reader.HasItem("ExpressionText"))
        ExpressionText = reader.String("ExpressionText");
      else
        ExpressionText = null;

      // Persistent data load only when a child reader exists; Store writes one only for a
      // non-empty tree.
      var persistent = reader.FindReader("PersistentData");
      if (persistent != null)
        PersistentDataWeak = Garden.ReadITree(persistent);
    }
    /// <inheritdoc/>
    public override void Store(IWriter writer)
    {
      // Access is written through its getter, so the clamped mode is what gets saved.
      base.Store(writer);

      writer.Integer32("Access", (int)Access);
      writer.Integer32("AccessVariability", (int)AccessVariability);
      writer.Integer32("Requirement", (int)Requirement);

      writer.Storable("Inputs", Inputs);
      writer.Storable("Outputs", Outputs);
      writer.Storable("Modifiers", Modifiers);
      // Empty meta data, names and expressions are left out, matching the optional keys the reader
      // constructor checks.
      if (!HardMetaData.IsNullOrEmpty()) writer.Storable("HardMetaData", HardMetaData);
      if (!SoftMetaData.IsNullOrEmpty()) writer.Storable("SoftMetaData", SoftMetaData);

      if (!string.IsNullOrEmpty(FallbackName))
        writer.String("FallbackName", FallbackName);

      writer.Boolean("ExpressionEnabled", ExpressionEnabled);
      if (!string.IsNullOrWhiteSpace(ExpressionText))
        writer.String("ExpressionText", ExpressionText);

      var persistent = PersistentDataWeak;
      if (persistent != null && persistent.PathCount > 0)
        Garden.WriteITree(writer.CreateWriter("PersistentData"), persistent);
    }

    #region proxy

    /// <summary>
    /// Copies the selected aspects of the source parameter onto the target parameter.
    /// </summary>
    public static void SiphonProperties(IParameter source, IParameter target, StateAspects aspects = StateAspects.All)
    {
      // Each flag is handled independently; StateAspects.All copies every group.
      if (aspects.HasFlag(StateAspects.Name))
      {
        target.UserName = source.UserName;
        target.ModifyNameAndInfo(source.Nomen.Name, source.Nomen.Info);
      }

      if (aspects.HasFlag(StateAspects.Data))
      {
        target.PersistentDataWeak = source.PersistentDataWeak;
        target.HardMetaData = source.HardMetaData;
        target.SoftMetaData = source.SoftMetaData;
      }

      if (aspects.HasFlag(StateAspects.Access))
      {
        // Access is copied only onto AbstractParameter targets, using the source's clamped value.
        if (target is AbstractParameter ap)
          ap.Access = source.Access;
      }

      if (aspects.HasFlag(StateAspects.Preview))
      {
        target.Preview = source.Preview;
        target.PreviewStyle = source.PreviewStyle;

        if (source is ActiveObject so)
        {
          if (target is ActiveObject to)
            to.ColourOverride = so.ColourOverride;
        }
      }

      if (aspects.HasFlag(StateAspects.Requirement))
      {
        target.Requirement = source.Requirement;
      }

      if (aspects.HasFlag(StateAspects.Variability))
      {
        target.AccessVariability = source.AccessVariability;
      }

      if (aspects.HasFlag(StateAspects.Expression))
      {
        if (source is AbstractParameter sap)
          if (target is AbstractParameter tap)
          {
            // Fields are copied directly, bypassing the setter's lock and cache reset, so the
            // target shares the source's compiled expression.
            tap._expression = sap._expression;
            tap._expressionText = sap._expressionText;
            tap._expressionFailure = sap._expressionFailure;
            tap.ExpressionEnabled = sap.ExpressionEnabled;
          }
      }

      if (aspects.HasFlag(StateAspects.Modifiers))
      {
        target.Modifiers = source.Modifiers;

        // Type-specific settings are copied only when source and target are the same parameter
        // type.
        if (source is BooleanParameter sBoolParameter)
          if (target is BooleanParameter tBoolParameter)
          {
            tBoolParameter.NegateValues = sBoolParameter.NegateValues;
            tBoolParameter.ReplaceNullsWithTrue = sBoolParameter.ReplaceNullsWithTrue;
            tBoolParameter.ReplaceNullsWithFalse = sBoolParameter.ReplaceNullsWithFalse;
          }

        if (source is IntegerParameter sIntegerParameter)
          if (target is IntegerParameter tIntegerParameter)
          {
            tIntegerParameter.IsIndex = sIntegerParameter.IsIndex;
            tIntegerParameter.Indexing = sIntegerParameter.Indexing;
          }

        if (source is NumberParameter sNumberParameter)
          if (target is NumberParameter tNumberParameter)
            tNumberParameter.Hint = sNumberParameter.Hint;

        if (source is NumericParameter sNumericParameter)
          if (target is NumericParameter tNumericParameter)
            tNumericParameter.ExoticFilter = sNumericParameter.ExoticFilter;

        if (source is TextParameter sTextParameter)
          if (target is TextParameter tTextParameter)
            tTextParameter.Casing = sTextParameter.Casing;

        if (source is VectorParameter sVectorParameter)
          if (target is VectorParameter tVectorParameter)
            tVectorParameter.NormaliseValues = sVectorParameter.NormaliseValues;

        if (source is CurveParameter sCurveParameter)
          if (target is CurveParameter tCurveParameter)
            tCurveParameter.NormaliseDomains = sCurveParameter.NormaliseDomains;
      }
    }

    /// <summary>
    /// Resets the selected aspects of the target parameter to their default values.
    /// </summary>
    public static void RevertProperties(IParameter target, StateAspects aspects = StateAspects.Revertable)
    {
      // Name, access, requirement and variability are not reset by this method.
      if (aspects.HasFlag(StateAspects.Data))
      {
        target.PersistentDataWeak = null;
        target.HardMetaData = null;
        target.SoftMetaData = null;
      }

      if (aspects.HasFlag(StateAspects.Preview))
      {
        target.Preview = ObjectPreview.Visible;
        target.PreviewStyle = ObjectPreviewStyle.Viewport;

        if (target is ActiveObject to)
          to.ColourOverride = null;
      }

      if (aspects.HasFlag(StateAspects.Expression))
      {
        if (target is AbstractParameter tap)
        {
          tap.ExpressionText = null;
          // Expressions return to enabled, matching the constructor default.
          tap.ExpressionEnabled = true;
        }
      }

      if (aspects.HasFlag(StateAspects.Modifiers))
      {
        target.Modifiers = Modifiers.Empty;

        if (target is BooleanParameter tBoolParameter)
        {
          tBoolParameter.NegateValues = false;
          tBoolParameter.ReplaceNullsWithTrue = false;
          tBoolParameter.ReplaceNullsWithFalse = false;
        }

        if (target is IntegerParameter tIntegerParameter)
        {
          tIntegerParameter.IsIndex = false;
          tIntegerParameter.Indexing = IndexModifier.None;
        }

        if (target is NumericParameter tNumericParameter)
          tNumericParameter.ExoticFilter = NumericFilter.All;

        if (target is TextParameter tTextParameter)
          tTextParameter.Casing = TextParameter.CasingBehaviour.None;

        if (target is VectorParameter tVectorParameter)
          tVectorParameter.NormaliseValues = false;

        if (target is CurveParameter tCurveParameter)
          tCurveParameter.NormaliseDomains = false;
      }
    }
    #endregion
  }

}
