/*
 * Forwards its input tree unchanged and can be frozen to replay a cached tree instead. Freezing
 * takes a snapshot of the current state data. While frozen, CollectFromSources returns that
 * snapshot, and an expiry only marks the data stale instead of reaching downstream objects, so
 * thawing expires the relay only if something changed in the meantime. The display name is the
 * user name or else the sorted, de-duplicated names gathered from upstream relays, and any change
 * is pushed on to downstream relays. Removing a relay rewires its targets straight to its sources,
 * with each step recorded for undo.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.Undo;
using GrasshopperIO;

namespace Grasshopper2.Parameters.Special
{
  /// <summary>
  /// A Relay is a special case parameter; one whose only job is to forward data from its input to all of its outputs.
  /// A frozen relay keeps repeating the data from the moment of freezing.
  /// </summary>
  [IoId("00000000-d237-4592-bb5c-682ce98c9dce")]
  [Author("QuateNex")]
  public sealed class Relay : Parameter, IRemovalAware
  {
      /// <summary>Default constructor.</summary>
  public Relay()
  : base(_nomen, Access.Tree)
  {
    
    Access = Access.Tree;
    Requirement = Requirement.MayBeMissing;

    // Renames, document changes and input changes can each alter the name gathered from upstream,
    // so each one re-resolves it.
    NameChanged += GenericEventHandler;
    DocumentChanged += GenericEventHandler;
    Inputs.ParameterAdded += GenericEventHandler;
    Inputs.ParameterRemoved += GenericEventHandler;
  }

    public Relay(IReader reader)
      : base(reader)
    {
      // The reading constructor does not run the default constructor's body, so the same handlers
      // are hooked up here again.
      NameChanged += GenericEventHandler;
      DocumentChanged += GenericEventHandler;
      Inputs.ParameterAdded += GenericEventHandler;
      Inputs.ParameterRemoved += GenericEventHandler;
      
      // The Frozen key is written only for frozen relays, so its absence means thawed with no
      // cache.
      if (reader.HasItem("Frozen"))
      {
        // Assigning through the property runs the setter's snapshot, which the stored stale flag
        // and, when present, the stored tree then replace.
        Frozen = reader.Boolean("Frozen");
        FrozenDataIsStale = reader.Boolean("FrozenDataIsStale");

        if (reader.HasItemOrNode("FrozenCachedData"))
        {
          FrozenCachedData= Garden.ReadITree(reader.FindReader("FrozenCachedData"));
        }
      }
      else
      {
        _frozen = false;
        FrozenDataIsStale = true;
        FrozenCachedData = null;
      }
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);

      // Matches the reader: a thawed relay writes none of these keys.
      if (Frozen)
      {
        writer.Boolean("Frozen", Frozen);
        writer.Boolean("FrozenDataIsStale", FrozenDataIsStale);

        ITree data = FrozenCachedData;

        if (data is not null)
        {
          Garden.WriteITree(writer.CreateWriter("FrozenCachedData"), data);
        }

      }
    }

    private void GenericEventHandler(object sender, EventArgs e)
    {
      ResolveDisplayName();
    }

    protected override IAttributes CreateAttributes()
    {
      return new RelayAttributes(this);
    }

    public override Types.Assistant.ITypeAssistant TypeAssistantWeak => null;

    public override string DisplayName
    {
      get
      {
        return _displayName ?? String.Empty;
      }
    }

    public void ResolveDisplayName()
    {
      if (Document == null)
        return;

      // Resolving asks upstream relays and then pushes changes downstream, so a chain of relays
      // that loops back here would recurse forever without this re-entry guard.
      if (_resolving)
        return;

      _resolving = true;

      bool changed;
      string displayName;
      string[] displayNames;

      if (!String.IsNullOrWhiteSpace(UserName))
      {
        displayName = UserName;
        displayNames = new string[] { UserName };
      }
      else
      {
        string[] names = CollectNames();
        if (names.IsNullOrEmpty())
        {
          displayName = String.Empty;
          displayNames = Array.Empty<string>();
        }
        else
        {
          // Example: upstream names {"A", "B"} give "A•B".
          displayName = String.Join("•", names);
          displayNames = names;
        }
      }

      changed = !String.Equals(_displayName, displayName, StringComparison.Ordinal);

      // With the same joined text, the fields are refreshed but there is no relayout and no
      // downstream propagation.
      if (!changed)
      {
        _displayName = displayName;
        _displayNames = displayNames;
        _resolving = false;
        return;
      }

      _displayName = displayName;
      _displayNames = displayNames;
      Attributes?.InvalidateLayout();
      OnLayoutChanged();

      // Downstream relays may have built their names from this one, so they re-resolve after it
      // changes.
      foreach (Relay relay in TargetRelays)
        relay.ResolveDisplayName();

      _resolving = false;
    }

    private string[] CollectNames()
    {
      if (!String.IsNullOrWhiteSpace(UserName))
        return new string[] { UserName };

      var init = new List<string>();

      foreach (Relay relay in SourceRelays)
      {
        relay.ResolveDisplayName();
        if (relay._displayNames != null)
          init.AddRange(relay._displayNames);
      }

      if (init.Count == 0)
        return Array.Empty<string>();

      // Sorting puts duplicates next to each other, and the backward loop removes them without
      // disturbing the indices it has yet to visit: {"B", "A", "B"} sorts to {"A", "B", "B"} and
      // ends as {"A", "B"}.
      init.Sort();
      for (int i = init.Count - 1; i > 0; i--)
      {
        if (String.Equals(init[i], init[i - 1], StringComparison.Ordinal))
          init.RemoveAt(i);
      }

      return init.ToArray();
    }

    /// <summary>
    /// Only inputs that resolve to Relay objects in the current document are yielded, so other
    /// sources add no names.
    /// </summary>
    private IEnumerable<Relay> SourceRelays
    {
      get
      {
        var doc = Document;
        if (doc != null)
        {
          foreach (Guid id in Inputs.Forwards)
          {
            if (doc.Objects.FindParameter(id) is Relay sourceRelay)
              yield return sourceRelay;
          }
        }
      }
    }

    private IEnumerable<Relay> TargetRelays
    {
      get
      {
        var doc = Document;
        if (doc != null)
        {
          foreach (Guid id in Outputs.Forwards)
          {
            if (doc.Objects.FindParameter(id) is Relay targetRelay)
              yield return targetRelay;
          }
        }
      }
    }

    void IRemovalAware.PrepareForRemoval(ActionList undo)
    {
      undo.Add(SafeDisconnect());
    }

    /// <summary>
    /// The targets copy this relay's inputs before it is disconnected, so after removal the sources
    /// feed the targets directly. Without a document the returned undo list is empty.
    /// </summary>
    public ActionList SafeDisconnect()
    {
      var undo = new ActionList();

      var doc = Document;
      if (doc == null)
        return undo;

      var sources = new List<IParameter>();
      foreach (Guid id in Inputs.Forwards)
      {
        IParameter source = doc.Objects.FindParameter(id);
        if (source != null)
          sources.Add(source);
      }

      var targets = new List<IParameter>();
      foreach (Guid id in Outputs.Forwards)
      {
        IParameter target = doc.Objects.FindParameter(id);
        if (target != null)
          targets.Add(target);
      }

      foreach (IParameter target in targets)
        Connections.CopyAllInputs(this, target, undo);

      Connections.DisconnectAllInputs(this, undo);
      Connections.DisconnectAllOutputs(this, undo);

      // Each target has new sources, so target relays re-resolve their names and every target is
      // expired so it recomputes.
      foreach (IParameter target in targets)
      {
        var targetObj = (IDocumentObject)target;
        (targetObj as Relay)?.ResolveDisplayName();
        targetObj.Expire();
      }

      return undo;
    }

    public override void AppendToInputPanel(InputPanel panel)
    {
      AppendUserNameInput(panel);
      AppendStateInput(panel, true, false);
      AppendFrozenInput(panel);
    }

    private void AppendFrozenInput(InputPanel panel)
    {
      using (panel.BeginCategory("State"))
      {
        var help = new Nomen("Phase", 
          "Specify the phase of this object. Thawed relays operate like normal objects, frozen relays repeat the data from the moment of freezing.");

        // Uses the same Frozen setter as the double-click, so the toggle also caches or releases
        // the snapshot.
        var item= new RadioToggle(null, help, Frozen, (state) =>
        {
          Frozen= state;

          if (!state)
          {
            // Thawing starts a new solution so live data flows out again.
            Document?.Solution.Start(SolutionMode.Regular);
          }

          // The attributes draw an icon when frozen and the name otherwise, so the layout is
          // refreshed on every switch.
          OnLayoutChanged();
        }) 
        { OnText="Frozen", OnColour=OpenColor.Cyan3, OffText="Thawed"};

        item.SetSizeLimits(DocumentObject.SharedOptionWidth + 20, 1000);
        panel.AddBar(
          false,
          item);
      }
    }

    public bool Frozen
    {
      get
      {
        return _frozen;
      }

      set
      {
        if (_frozen == value)
          return;

        if (value)
        {
          _frozen= true;

          // Cache
          FrozenDataIsStale= false;
          // The snapshot is the tree currently held in State, so freezing before a solution has
          // run can cache whatever State holds at that moment.
          FrozenCachedData = State.Data.Tree();
        }
        else
        {
          _frozen= false;
          FrozenCachedData=null;

          // ExpireAllRecipients sets the stale flag while the relay is frozen, so this expiry
          // happens only when upstream data changed during the freeze.
          if (FrozenDataIsStale)
            Expire();

          FrozenDataIsStale = false;
        }
      }
    }

    public bool FrozenDataIsStale { get; private set; }

    public ITree FrozenCachedData { get; private set; }

    /// <summary>
    /// Collect all sources, or repeat the cached data when frozen.
    /// </summary>
    protected override SolutionData CollectFromSources(Solution solution, CallStack stack, Guid[] inputs)
    {
      if (Frozen)
      {
        // No sources are read while frozen; the cached tree is returned with zero elapsed time.
        return SolutionData.FromData(solution.Id, TimeSpan.Zero, FrozenCachedData);
      }
      else
      {
        return base.CollectFromSources(solution, stack, inputs);
      }
    }

    protected override void ExpireAllRecipients()
    {
      // The flag is set on every expiry, but only a thawed relay goes on to expire its recipients,
      // so downstream data stays fixed while frozen.
      FrozenDataIsStale= true;

      if (_frozen)
      {
        return;
      }

      base.ExpireAllRecipients();
    }

    private string _displayName;
    private string[] _displayNames;
    private bool _resolving;
    private bool _frozen;

    private static readonly Nomen _nomen = new Nomen(
      "Relay", "A wire relay with additional organisational features. Double click a relay to freeze or thaw it.",
      "Params", "Util", 
      1, 
      Rank.Obscure);
  }
}
