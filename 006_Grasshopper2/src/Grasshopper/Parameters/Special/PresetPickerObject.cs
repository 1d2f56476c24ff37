/*
 * Exposes a parameter that lets the user pick one or several named presets offered by the
 * parameters wired to its outputs, and emits the chosen preset values as its data. The nested
 * PresetCollection takes a snapshot of those parameters' presets, reports name collisions, and
 * records which presets match their current persistent data as a fallback selection.
 * AvailablePresets rebuilds that snapshot lazily, and the selection resolved from UserNames
 * against it is cached under _resolutionLock until names, mode, outputs or presets change. Menu
 * and navigation actions set UserNames, expire the object and start a new solution, after which
 * ProcessResult reads the cached selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Data;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.UI;
using Grasshopper.UI.Icon;
using Grasshopper.UI.InputPanel;
using Grasshopper.UI.Toolbar;
using GrasshopperIO;

namespace Grasshopper.Parameters.Special
{
  [IoId("00000000-E0CF-4B05-8593-87C92B14D2C1")]
  public sealed class PresetPickerObject : Parameter, ISolutionPriority
  {
    /// <summary>
    /// Snapshot built from the connected outputs, created on first access to AvailablePresets and
    /// replaced once the output GUID list no longer matches.
    /// </summary>
    private PresetCollection _availablePresets;
    public EventHandler<EventArgs> AvailablePresetsChanged;
    public EventHandler<EventArgs> SelectedPresetsChanged;
    /// <summary>
    /// Names the user picked; null means no explicit choice, in which case SelectedNames falls back
    /// to presets whose values match the connected parameters' persistent data.
    /// </summary>
    private string[] _userNames;
    private bool _multiSelect;
    /// <summary>
    /// Guards the two resolved-selection fields below, which SelectedPresets reads and fills and
    /// WipeCachedPresets clears.
    /// </summary>
    private readonly object _resolutionLock = new object();
    /// <summary>
    /// Cached resolution of the selected names; SelectedPresets treats the pair as valid only when
    /// both arrays are non-null and equal in length, and WipeCachedPresets nulls both.
    /// </summary>
    private int[] _resolvedIndices;
    private IPreset[] _resolvedPresets;
    
    public PresetPickerObject()
      : this(@"pre")
    {
    }

    public PresetPickerObject(string userName)
      : base(
        new Nomen(
          @"Preset Picker",
          "A picker for presets defined by objects connected to it.",
          @"Params",
          @"Input"
        ),
        Access.Item
      )
    {
      UserName = userName;
      Requirement = Requirement.MayBeMissing;
      // Adding or removing an output changes which presets exist, so the cached selection is
      // dropped and the object expired.
      Outputs.ParameterAdded += OutputChangedHandler;
      Outputs.ParameterRemoved += OutputChangedHandler;
    }

    private void OutputChangedHandler(Object sender, ConnectionEventArgs e)
    {
      WipeCachedPresets();
      Expire();
    }

    protected override IAttributes CreateAttributes()
    {
      return new PresetPickerAttributes(this);
    }

    public float Scroll0
    {
      // Stored in CustomValues as a double and clipped to 0..1 on set, so 1.4 is stored as 1.0 and
      // -0.2 as 0.0.
      get => (float) CustomValues.Get(@"Scroll0", 0.0);
      set => CustomValues.Set(@"Scroll0", (double) value.Clip(0F, 1F));
    }

    public float Scroll1
    {
      get => (float) CustomValues.Get(@"Scroll1", 0.0);
      set => CustomValues.Set(@"Scroll1", (double) value.Clip(0F, 1F));
    }

    public override void AppendToInputPanel(InputPanel panel)
    {
      AppendUserNameInput(panel);
      AppendSelectionModes(panel);
    }

    private void AppendSelectionModes(InputPanel panel)
    {
      using (panel.BeginCategory(@"Selection"))
      {
        var toolbar = new Bar
        {
          ElementHeight = 48
        };
        toolbar.Style = toolbar.Style.WithCategories();

        var singleIcon = AbstractIcon.FromName(@"SinglePresetSelect");
        var multiIcon = AbstractIcon.FromName(@"MultiPresetSelect");
        // The two options act as a radio pair: each handler ignores being switched off and only
        // applies its own mode when switched on.
        toolbar.AddPushOption(
          singleIcon,
          @"Selection.Selection.Single//Only a single preset may be selected at any one time.",
          !MultiSelect,
          set =>
          {
            if (!set) return;
            MultiSelect = false;
            Attributes?.Invalidate();
            OnDisplayChanged();
          }
        ).OnColour = OpenColor.Lime3;
        toolbar.AddPushOption(
          multiIcon,
          @"Selection.Selection.Multiple//Any amount of presets may be selected at once.",
          MultiSelect,
          set =>
          {
            if (!set) return;
            MultiSelect = true;
            Attributes?.Invalidate();
            OnDisplayChanged();
          }
        ).OnColour = OpenColor.Lime3;

        panel.Add(new BarControl(toolbar));
      }
    }
    
    public PresetCollection AvailablePresets
    {
      // The collection is rebuilt when missing or when its output GUIDs no longer match; a rebuilt
      // collection equal to the old one keeps the cache and raises no event, so listeners only
      // hear about real content changes.
      get
      {
        var presets = _availablePresets;
        if (presets is null)
        {
          presets = new PresetCollection(this);
          _availablePresets = presets;
          WipeCachedPresets();
          AvailablePresetsChanged?.Invoke(this, new EventArgs());
        }
        else if (!presets.IsStillValid())
        {
          var newPresets = new PresetCollection(this);
          var areSame = newPresets.Equals(presets);
          presets = newPresets;
          _availablePresets = newPresets;
          if (!areSame)
          {
            WipeCachedPresets();
            AvailablePresetsChanged?.Invoke(this, new EventArgs());
          }
        }
        return presets;
      }
    }

    public string[] UserNames
    {
      get => _userNames;
      // Always wipes the cache and raises SelectedPresetsChanged, even for the same array; it does
      // not expire the object, so callers follow it with Expire and a solution start.
      set
      {
        _userNames = value;
        WipeCachedPresets();
        SelectedPresetsChanged?.Invoke(this, EventArgs.Empty);
      }
    }

    public string[] SelectedNames
    {
      // With UserNames null and a Fallback of ["A"], this yields ["A"]; with neither, an empty
      // array.
      get => _userNames ?? AvailablePresets.Fallback ?? new string[0];
    }
    
    public bool MultiSelect
    {
      get => _multiSelect;
      set
      {
        // Changing the mode wipes the cache because single and multi resolution give different
        // results for the same names; a new solution is only started when the selected name count
        // is not exactly one.
        if (value == _multiSelect)
          return;

        _multiSelect = value;

        WipeCachedPresets();
        if (Attributes is PresetPickerAttributes myAttr)
          myAttr.UpdateLayoutMode();
        if (SelectedNames.Length != 1)
        {
          Expire();
          Document?.Solution.Start();
        }
      }
    }

    internal void SelectPrev()
    {
      // Single-select only; moves to the preset before the resolved one, e.g. resolved index 2
      // selects Presets[1], and does nothing when the resolution is already at index 0.
      if (MultiSelect) return;
      var presets = AvailablePresets;
      if (presets is null) return;
      if (presets.Presets.Length == 0) return;
      SelectedPresets(out var indices, out _);
      if (indices.Length != 1) return;
      var selIdx = indices[0];
      if (selIdx <= 0) return;
      UserNames = new[] { presets.Presets[selIdx - 1].Name };
      Expire();
      Document?.Solution.Start();
    }

    internal void SelectNext()
    {
      if (MultiSelect) return;      
      var presets = AvailablePresets;
      if (presets is null) return;
      if (presets.Presets.Length == 0) return;
      SelectedPresets(out var indices, out _);
      if (indices.Length != 1) return;
      var selIdx = indices[0];
      // At the last preset, e.g. index 2 of 3, there is nothing to advance to.
      if (selIdx >= presets.Presets.Length - 1) return;
      UserNames = new[] { presets.Presets[selIdx + 1].Name };
      Expire();
      Document?.Solution.Start();
    }
    
    internal bool CanSelectPrev
    {
      get
      {
        // True only in single-select mode with at least two presets and a first selected name that
        // differs from the first preset's name.
        if (MultiSelect) return false;
        var presets = AvailablePresets;
        if (presets is null) return false;
        if (presets.Presets.Length <= 1) return false;
        var sel = SelectedNames;
        if (sel.IsNullOrEmpty()) return false;
        return !string.Equals(presets.Presets[0].Name, sel[0], StringComparison.Ordinal);
      }
    }
    
    internal bool CanSelectNext
    {
      get
      {
        if (MultiSelect) return false;
        var presets = AvailablePresets;
        if (presets is null) return false;
        if (presets.Presets.Length <= 1) return false;
        var sel = SelectedNames;
        if (sel.IsNullOrEmpty()) return false;
        return !string.Equals(presets.Presets.Last().Name, sel[0], StringComparison.Ordinal);
      }
    }

    /// <summary>
    /// Returns the cached pair when valid; otherwise resolves outside the lock and stores the
    /// result, caching empty arrays when there are no presets or nothing resolves so later calls
    /// hit the cache.
    /// </summary>
    public void SelectedPresets(out int[] indices, out IPreset[] presets)
    {
      lock (_resolutionLock)
      {
        indices = _resolvedIndices;
        presets = _resolvedPresets;
        if (indices is not null && presets is not null && indices.Length == presets.Length)
        {
          return; // Cached results are valid
        }
      }

      if (AvailablePresets.Presets.Length == 0)
      {
        indices = new int[] { };
        presets = new IPreset[] { };
        lock (_resolutionLock)
        {
          _resolvedIndices = indices;
          _resolvedPresets = presets;
        }
        return;
      }

      var resolvedSelection = ResolveSelection();
      if (resolvedSelection.Item1 is null)
      {
        indices = new int[] { };
        presets = new IPreset[] { };
        lock (_resolutionLock)
        {
          _resolvedIndices = indices;
          _resolvedPresets = presets;
        }
        return;
      }

      lock (_resolutionLock)
      {
        indices = resolvedSelection.Item1;
        presets = resolvedSelection.Item2;
        _resolvedIndices = indices;
        _resolvedPresets = presets;
      }
    }

    /// <summary>
    /// Invalidates cache.
    /// </summary>
    private void WipeCachedPresets()
    {
      lock (_resolutionLock)
      {
        _resolvedIndices = null;
        _resolvedPresets = null;
      }
    }

    private (int[], IPreset[]) ResolveSelection()
    {
      if (!MultiSelect)
        return ResolveSelectionSingle();
      return ResolveSelectionMulti();
    }

    private (int[], IPreset[]) ResolveSelectionSingle()
    {
      var presets = AvailablePresets;
      if (presets is null || presets.Presets.Length == 0)
        return (null, null);
      
      var selectedNames = SelectedNames;

      // Scans from the last name backwards so the most recently added name wins: with names
      // ["A","B"] both present, B is chosen.
      for (var i = selectedNames.Length - 1; i >= 0; i--)
      {
        var selectedIdx = presets.IndexOf(selectedNames[i]);
        if (selectedIdx < 0) continue;
        return (new []{ selectedIdx }, new [] { presets.Presets[selectedIdx] });
      }
      
      // When no name matches, new int[1] is {0}, so the first preset is selected by default.
      return (new int[1], new [] { presets.Presets[0] });
    }

    private (int[], IPreset[]) ResolveSelectionMulti()
    {
      var presets = AvailablePresets;
      if (presets is null || presets.Presets.Length == 0)
        return (null, null);
      
      var selectedNames = SelectedNames;
      // Collate keeps the order of the names and drops those that match no preset.
      return presets.Collate(selectedNames);
    }

    public bool IsSelected(string name)
    {
      // Compares the name ordinally against the resolved presets, so the cached selection is
      // filled if needed.
      SelectedPresets(out _, out var presets);
      if (presets.IsNullOrEmpty())
        return false;
      for (var i = 0; i < presets.Length; i++)
      {
        if (string.Equals(name, presets[i].Name, StringComparison.Ordinal))
          return true;
      }
      return false;
    }

    public void ShowPresetMenu()
    {
      var presets = AvailablePresets;
      if (presets is null || presets.Presets.Length == 0)
        return;
      
      SelectedPresets(out var indices, out _);
      // The resolved indices decide which menu entries are checked; each entry carries its preset
      // name as CommandParameter for the click handler.
      indices ??= new int[] { };

      var menu = new ContextMenu();
      lock (_resolutionLock)
      {
        for (var i = 0; i < presets.Presets.Length; ++i)
        {
          var preset = presets.Presets[i];
          var isActive = indices.Contains(i);
          var mItem = Cmd.CreateCheck(
            preset.Name,
            preset.Info,
            isActive,
            MenuPresetClickedHandled
          );
          mItem.CommandParameter = preset.Name;
          menu.AddItem(mItem);
        }
      }
      menu.Show();
    }

    private void MenuPresetClickedHandled(object sender, EventArgs e)
    {
      if (!(sender is Command cmd)) return;
      if (!(cmd.CommandParameter is string name)) return;

      // Multi-select toggles the clicked name in UserNames: removed if present, appended
      // otherwise. It starts from UserNames rather than SelectedNames, so with no explicit names
      // the fallback is not carried over.
      if (MultiSelect)
      {
        var names = UserNames ?? new string[] { };
        for (var i = 0; i < names.Length; ++i)
          if (names[i] == name)
          {
            names = names.RemoveAt(i);
            UserNames = names;
            Expire();
            Document?.Solution.Start();
            return;
          }

        names = names.Append(name);
        UserNames = names;
        Expire();
        Document?.Solution.Start();
        return;
      }

      // Single-select replaces the selection with the clicked name, and skips the re-solve when
      // that name is already the sole entry.
      var cur = UserNames ?? new string[] { };
      if (cur.Length == 1)
      {
        if (cur[0] != name)
        {
          UserNames = new string[] { name };
          Expire();
          Document?.Solution.Start();
        }
      }
      else
      {
        UserNames = new string[] { name };
        Expire();
        Document?.Solution.Start();
      }
    }

    protected override SolutionData ProcessResult(Solution solution, SolutionData intermediateResult)
    {
      // Collection messages such as collisions or a missing document are passed on to the solution
      // result.
      var messages = AvailablePresets.Messages;
      if (messages is not null)
        intermediateResult.AddMessages(messages);

      SelectedPresets(out _, out var presets);
      // Each selected preset value is added at Path.Zero in resolution order; no selection
      // produces an empty tree.
      var concrete = Tree<object>.Empty;
      if (presets is not null)
        foreach (var preset in presets)
          concrete = concrete.Add(Path.Zero, preset.Value);
      intermediateResult.SetTree(concrete);
      return intermediateResult;
    }

    #region Serialisation
    public PresetPickerObject(IReader reader)
      : base(reader)
    {
      // This constructor does not run the default one, so the output handlers must be subscribed
      // here too.
      Outputs.ParameterAdded += OutputChangedHandler;
      Outputs.ParameterRemoved += OutputChangedHandler;
      if (reader.HasItem(@"MultiSelect"))
        _multiSelect = reader.Boolean(@"MultiSelect");
      else
        _multiSelect = false;

      // A missing UserNames item restores null, which makes SelectedNames use the fallback again.
      if (reader.HasItem(@"UserNames"))
        _userNames = reader.StringArray(@"UserNames");
      else
        _userNames = null;

      // An older single index is kept in CustomValues under LegacySelection.
      if (reader.HasItem(@"SingleSelectedIndex"))
        CustomValues.Set(@"LegacySelection", reader.Integer32(@"SingleSelectedIndex"));
      else
        CustomValues.Delete(@"SingleSelectedIndex");
    }

    public override void Store(IWriter writer)
    {
      writer.Boolean(@"MultiSelect", MultiSelect);
      lock (_resolutionLock)
      {
        // UserNames is only written when set, so a null selection is stored as a missing item and
        // read back as null.
        if (_userNames is not null)
          writer.StringArray(@"UserNames", UserNames);
      }

      base.Store(writer);
    }
    #endregion

    /// <summary>
    /// Immutable snapshot of the presets from the owner's connected parameters, together with the
    /// fallback names and any warnings or errors raised while collecting them.
    /// </summary>
    public sealed class PresetCollection : IEquatable<PresetCollection>
    {
      /// <summary>
      /// The GUIDs of the parameters that were used to build this collection.
      /// </summary>
      public Guid[] Outputs { get; }
      
      /// <summary>
      /// The presets defined by connected parameters.
      /// </summary>
      public IPreset[] Presets { get; }

      /// <summary>
      /// The names of the presets whose values match the persistent data of connected parameters (unique).
      /// </summary>
      public string[] Fallback { get; }

      public Message[] Messages { get; }

      private PresetPickerObject Owner { get; }

      internal PresetCollection(PresetPickerObject owner)
      {
        // Without a document no parameters can be looked up, so the collection is empty apart from
        // a warning.
        Owner = owner ?? throw new ArgumentNullException(nameof(owner));

        var document = owner.Document;
        if (document is null)
        {
          Messages = new Message[]
          {
            Message.Warning(@"No Document", @"This Preset Picker is not part of a document.")
          };
          Outputs = new Guid[] { };
          Presets = new IPreset[] { };
          Fallback = new string[] { };
          return;
        }

        var result = new ResultObject {presets = new List<IPreset>(), messages = new List<Message>()};

        var fallback = new List<string>();

        // The output GUIDs are captured here so IsStillValid can later compare them with the
        // owner's current outputs.
        Outputs = owner.Outputs.ToArray();
        foreach (var output in Outputs)
        {
          var parameter = document.Objects.FindParameter(output);
          // Outputs that resolve to no parameter, or to one without presets, are skipped.
          var presets = parameter?.PresetsWeak;
          if (presets is null) continue;
          if (presets.Count == 0) continue;
          foreach (var p in presets.AllPresets)
            AddAsNecessary(p, ref result);
          // For each non-empty persistent item, the first preset with an equal value whose name is
          // not yet in the fallback list is added, so the fallback holds unique names in discovery
          // order.
          foreach (var pear in parameter.PersistentDataWeak.AllPears)
          {
            if (pear.IsEmpty) continue;
            foreach (var p in presets.AllPresets)
            {
              if (fallback.Contains(p.Name)) continue;
              if (!Equals(pear.Item, p.Value)) continue;
              fallback.Add(p.Name);
              break;
            }
          }
        }

        // The warning is raised when no connected parameter contributed any preset.
        if (result.presets.Count == 0)
          result.messages.Add(Message.Warning(
            @"No Presets",
            @"The preset picker is only meaningful when it's connected to a parameter with named presets."
          ));

        Presets = result.presets.ToArray();
        Messages = result.messages.ToArray();
        Fallback = fallback.ToArray();
      }

      [StructLayout(LayoutKind.Auto)]
      internal struct ResultObject
      {
        public List<IPreset> presets;
        public List<Message> messages;
      }

      public bool IsStillValid()
      {
        // The comparison is order-sensitive: reordering the same outputs also counts as a change.
        var newOutputs = Owner.Outputs.ToArray();
        if (Outputs.Length != newOutputs.Length)
          return false;

        for (var i = 0; i < Outputs.Length; ++i)
          if (Outputs[i] != newOutputs[i])
            return false;

        return true;
      }

      public IPreset Get(int index)
      {
        if (Presets.Length == 0) return null;
        // The index is clamped, so 5 with three presets returns Presets[2] and -1 returns
        // Presets[0].
        return Presets[index.Clip(0, Presets.Length - 1)];
      }

      public IPreset Get(string name)
      {
        for (var i = 0; i < Presets.Length; ++i)
          if (string.Equals(Presets[i].Name, name, StringComparison.Ordinal))
            return Presets[i];
        return null;
      }

      public int IndexOf(string name)
      {
        for (var i = 0; i < Presets.Length; ++i)
          if (string.Equals(Presets[i].Name, name, StringComparison.Ordinal))
            return i;
        return -1;
      }

      internal (int[], IPreset[]) Collate(string[] names)
      {
        // Returns nulls when there are no presets or no names. With presets [A,B] and names
        // ["B","X","A"], the result is indices [1,0] holding B then A.
        if (Presets.Length == 0 || names.IsNullOrEmpty())
          return (null, null);
        
        var indices = new int [names.Length];
        var presets = new IPreset[names.Length];

        var n = 0;
        for (var i = 0; i < names.Length; i++)
        {
          var idx = IndexOf(names[i]);
          if (idx < 0) continue;
          indices[n] = idx;
          presets[n] = Presets[idx];
          n++;
        }

        if (n > 0)
        {
          Array.Resize(ref indices, n);
          Array.Resize(ref presets, n);
          return (indices, presets);
        }

        // When names were given but none matched, empty arrays are returned rather than nulls.
        return (new int[] { }, new IPreset[] { });
      }

      public override int GetHashCode()
      {
        // Mixes the output GUID hashes, each weighted by its position plus 17, starting from the
        // output count.
        var h = Outputs.Length;
        for (var i = 0; i < Outputs.Length; ++i)
          h ^= (i + 17) * Outputs[i].GetHashCode();
        return h;
      }

      public override bool Equals(object obj)
      {
        return obj is PresetCollection other && Equals(other);
      }

      public bool Equals(PresetCollection other)
      {
        // Compares fallback names and preset name/value pairs position by position; Outputs are
        // not compared.
        if (ReferenceEquals(this, other))
          return true;
        if (Presets.Length != other.Presets.Length)
          return false;
        if (Fallback.Length != other.Fallback.Length)
          return false;
        for (var i = 0; i < Fallback.Length; ++i)
        {
          if (!string.Equals(Fallback[i], other.Fallback[i]))
            return false;
        }
        for (var i = 0; i < Presets.Length; ++i)
        {
          if (!string.Equals(Presets[i].Name, other.Presets[i].Name))
            return false;
          if (!Presets[i].Value.Equals(other.Presets[i].Value))
            return false;
        }
        return true;
      }

      internal static int IsUnique(IPreset p, ref ResultObject accumulator)
      {
        // Returns -1 when a preset with the same name but a different value exists, 1 when an
        // identical name and value exists, and 0 when the name is new.
        foreach (var q in accumulator.presets)
        {
          if (string.Equals(q.Name, p.Name, StringComparison.Ordinal))
          {
            if (!Equals(q.Value, p.Value))
              return -1; // Collision
            return 1; // Duplicate
          }
        }
        return 0; // Unique
      }


      internal static void AddAsNecessary(IPreset p, ref ResultObject acc)
      {
        // On a collision the first preset with that name stays and an error is recorded once; a
        // duplicate with an equal value is silently dropped, and only new names are appended.
        switch (IsUnique(p, ref acc))
        {
          case -1:
            var msg = Message.Error(@"Preset Collision",
              $@"Two presets named '{p.Name}' define different values and cannot co-exist.");
            if (!acc.messages.Contains(msg))
              acc.messages.Add(msg);
            return;

          case 0:
            acc.presets.Add(p);
            break;
        }
      }
    }
  }
}
