/*
 * Tracks which of a modular component's input or output parameters are visible and which are
 * optional, keeping one boolean array pair per side, seeded from each parameter's CustomValues.
 * Show and Hide change one entry, record an undo action when an ActionList is supplied, and wire
 * the change through SetVisibility, which raises Shown or Hidden. Hiding stores the parameter's
 * current wires as a string under "__hiddenWires" and disconnects it. Showing reconnects from that
 * string and clears it. Store and Restore persist only the visibility array, under a side-specific
 * archive key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.UI.Icon;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using GrasshopperIO;
using Eto.Drawing;

namespace Grasshopper2.Components
{
  public sealed class ModularList
  {
    /// <summary>
    /// One flag per parameter, sized from the parameter count at construction; every visibility
    /// check and count reads this array rather than the component.
    /// </summary>
    readonly bool[] _visible;
    /// <summary>
    /// Only optional entries can be hidden through Hide. Nothing after the constructor changes this
    /// array.
    /// </summary>
    readonly bool[] _optional;
    readonly ModularComponent _component;

    /// <summary>
    /// The input flag picks the side once; IoKey, Count, the indexer and the wire direction all
    /// follow from it.
    /// </summary>
    public ModularList(ModularComponent component, bool input)
    {
      _component = component ?? throw new ArgumentNullException(nameof(component));
      AffectInput = input;

      if (AffectInput)
      {
        _visible = new bool[_component.Parameters.InputCount];
        _optional = new bool[_component.Parameters.InputCount];
        for (int i = 0; i < _visible.Length; i++)
        {
          var p = _component.Parameters.Input(i);
          _visible[i] = true;
          _optional[i] = false;
          // A parameter that is not optional is always visible. An optional one starts hidden only
          // when "__hideByDefault" is also set.
          if (p.CustomValues.Get("__optional", false)) {
            _optional[i] = true;
            _visible[i] = !p.CustomValues.Get("__hideByDefault", false);
          }
        }
      }
      else
      {
        _visible = new bool[_component.Parameters.OutputCount];
        _optional = new bool[_component.Parameters.OutputCount];
        for (int i = 0; i < _visible.Length; i++)
        {
          var p = _component.Parameters.Output(i);
          _visible[i] = true;
          _optional[i] = false;
          if (p.CustomValues.Get("__optional", false)) {
            _optional[i] = true;
            _visible[i] = !p.CustomValues.Get("__hideByDefault", false);
          }
        }
      }
    }

    /// <summary>
    /// Serializes the visibility list to the archive so that hidden parameters survive a save/reload cycle.
    /// </summary>
    public void Store(IWriter writer)
    {
      // Only visibility is written. Optional flags are rebuilt from CustomValues on construction,
      // and hidden wires travel with the parameter's own CustomValues.
      writer.BooleanArray(IoKey, _visible);
    }

    /// <summary>
    /// Restores the visibility list from the archive. The archived array length must match the
    /// freshly constructed one, otherwise nothing is restored.
    /// </summary>
    public bool Restore(IReader reader)
    {
      if (reader.HasItem(IoKey))
      {
        bool[] visible = reader.BooleanArray(IoKey);
        // A length mismatch leaves the constructor defaults in place and returns false. For
        // example, archiving three inputs and reloading with four keeps the fresh defaults.
        if (visible != null && visible.Length == _visible.Length)
        {
          Array.Copy(visible, _visible, visible.Length);
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Separate keys let the input and output lists be stored side by side in the same writer.
    /// </summary>
    string IoKey => AffectInput ? "InputVisibleList" : "OutputVisibleList";

    bool AffectInput { get; }
    
    public int Count
    {
      get
      {
        if (AffectInput)
          return _component.Parameters.InputCount;
        return _component.Parameters.OutputCount;
      }
    }

    /// <summary>
    /// Counts set flags in the stored array, so it reflects the size captured at construction.
    /// </summary>
    public int VisibleCount
    {
      get
      {
        int count = 0;
        for (int i = 0; i < _visible.Length; i++)
          if (_visible[i])
            count++;
        return count;
      }
    }
    
    public IParameter this[int index]
    {
      get
      {
        if (AffectInput)
          return _component.Parameters.Input(index);
        return _component.Parameters.Output(index);
      }
    }
    
    /// <summary>
    /// There is no range check here, so an index outside the array throws IndexOutOfRangeException,
    /// unlike Show, Hide and SetVisibility, which silently ignore bad indices.
    /// </summary>
    public bool IsVisible(int index)
    {
      return _visible[index];
    }
    
    public void Show(int index, ActionList undo = null)
    {
      if (index < 0 || index >= _visible.Length)
        return;
      if (_visible[index])
        return;

      // Undo handling: if the component isn't inside a document there is nothing observable to undo,
      // so we drop the undo parameter entirely and just apply the state change.
      if (_component.Document == null)
      {
        SetVisibility(index, true);
        return;
      }

      // Show does not check the optional flag, so any hidden entry, including one hidden via
      // SetVisibility, can be shown again.
      var param = this[index];
      string hiddenWires = param.CustomValues.Get("__hiddenWires", string.Empty);

      // The action records both the visibility flip and the wire string, so undo can restore the
      // stored wires along with the hidden state.
      undo?.Add(new ModularVisibilityAction(
        _component, AffectInput ? Side.Input : Side.Output, index,
        oldVisible: false, newVisible: true,
        oldHiddenWires: hiddenWires, newHiddenWires: string.Empty));
      // The string is cleared before reconnecting, so a later Hide starts from the live
      // connections and not from stale data.
      param.CustomValues.Set("__hiddenWires", string.Empty);

      SetVisibility(index, true);
      // Must run after SetVisibility so the parameter is shown before wires are re-attached to it.
      RestoreConnections(param, AffectInput, hiddenWires, undo);
    }

    public void Hide(int index, ActionList undo = null)
    {
      if (index < 0 || index >= _visible.Length)
        return;
      if (!_visible[index])
        return;
      // Non-optional parameters are never hidden through this path.
      if (!_optional[index])
        return;

      // Undo handling: if the component isn't inside a document there is nothing observable to undo,
      // so we drop the undo parameter entirely and just apply the state change.
      if (_component.Document == null)
      {
        SetVisibility(index, false);
        return;
      }

      var param = this[index];
      string oldWires = param.CustomValues.Get("__hiddenWires", string.Empty);
      // Wires are captured before the disconnect below, since afterwards the parameter would have
      // nothing left to serialise.
      string newWires = SerialiseConnections(param, AffectInput);

      undo?.Add(new ModularVisibilityAction(
        _component, AffectInput ? Side.Input : Side.Output, index,
        oldVisible: true, newVisible: false,
        oldHiddenWires: oldWires, newHiddenWires: newWires));
      param.CustomValues.Set("__hiddenWires", newWires);

      // Disconnecting passes the same undo list, so the removed wires are undone together with the
      // visibility change.
      if (AffectInput)
        Connections.DisconnectAllInputs(param, undo);
      else
        Connections.DisconnectAllOutputs(param, undo);

      SetVisibility(index, false);
    }

    /// <summary>
    /// Directly sets the visibility of a parameter without touching the undo stack.
    /// </summary>
    internal void SetVisibility(int index, bool value)
    {
      if (index < 0 || index >= _visible.Length)
        return;
      // Repeating the current value raises no event, so Shown and Hidden fire only on a real
      // change.
      if (_visible[index] == value)
        return;

      _visible[index] = value;

      if (value)
        OnShown(index);
      else
        OnHidden(index);
    }

    // ── Wire serialisation ─────────────────────────────────────────────
    // Format: semicolon-separated pairs "partnerGuid;slotIndex", joined by "|".
    // Example with two connections:  "aaaa-bbbb-…;0|cccc-dddd-…;1"
    // An empty string means no wires were serialised.

    static string SerialiseConnections(IParameter param, bool input)
    {
      // On the input side the number after the semicolon is just the position in this parameter's
      // own Inputs. Two sources A and B give "A;0|B;1".
      if (input)
      {
        var ids = param.Inputs.ToArray();
        if (ids.Length == 0) return string.Empty;
        var sb = new System.Text.StringBuilder();
        for (int i = 0; i < ids.Length; i++)
        {
          if (i > 0) sb.Append('|');
          sb.Append(ids[i]).Append(';').Append(i);
        }
        return sb.ToString();
      }
      else
      {
        var ids = param.Outputs.ToArray();
        if (ids.Length == 0) return string.Empty;
        var doc = param.Document;
        var sb = new System.Text.StringBuilder();
        bool first = true;
        for (int i = 0; i < ids.Length; i++)
        {
          var child = doc?.Objects.FindParameter(ids[i]);
          // On the output side the number is where this parameter sits in the child's Inputs. If
          // this parameter is a child's second source, that gives "child;1". A child missing from
          // the document gives -1.
          int slot = child == null ? -1 : child.Inputs.IndexOf(param.InstanceId);
          if (!first) sb.Append('|');
          sb.Append(ids[i]).Append(';').Append(slot);
          first = false;
        }
        return sb.ToString();
      }
    }

    /// <summary>
    /// A null or empty string, or a parameter outside any document, restores nothing. Entries whose
    /// GUID or number fail to parse, or whose partner is gone, are skipped one by one.
    /// </summary>
    static void RestoreConnections(IParameter param, bool input, string serialised, ActionList undo)
    {
      if (string.IsNullOrEmpty(serialised)) return;
      var doc = param.Document;
      if (doc == null) return;

      var pairs = serialised.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
      foreach (var pair in pairs)
      {
        // Format: "guid;slotIndex" — split at the FIRST semicolon only so the
        // guid (which contains no semicolons) is the left half.
        var kv = pair.Split(new[] { ';' }, 2);
        if (kv.Length != 2) continue;
        if (!Guid.TryParse(kv[0], out Guid partnerId)) continue;
        // int.TryParse accepts "-1", so a slot recorded for a missing child is passed to Connect
        // unchanged.
        if (!int.TryParse(kv[1], out int slot)) continue;

        var partner = doc.Objects.FindParameter(partnerId);
        if (partner == null) continue;

        // Source and target are swapped by side: inputs receive from the partner, while outputs
        // feed it. The parsed slot is the last-but-one argument in both cases.
        if (input)
          Connections.Connect(partner, param, int.MaxValue, slot, undo);
        else
          Connections.Connect(param, partner, int.MaxValue, slot, undo);
      }
    }
    
    /// <summary>
    /// Raised from SetVisibility with the index and the parameter as read from the live component
    /// at that moment.
    /// </summary>
    public event EventHandler<ModularParameterEventArgs> Shown;
    
    public event EventHandler<ModularParameterEventArgs> Hidden;

    void OnShown(int index)
    {
      Shown?.Invoke(this, new ModularParameterEventArgs(index, this[index]));
    }

    void OnHidden(int index)
    {
      Hidden?.Invoke(this, new ModularParameterEventArgs(index, this[index]));
    }

    public IEnumerable<IParameter> AllParameters
    {
      get
      {
        for (int i = 0; i < Count; i++)
          yield return this[i];
      }
    }
    
    public IEnumerable<IParameter> VisibleParameters
    {
      get
      {
        // Bounded by both the live count and the stored array, so neither the indexer nor
        // IsVisible is reached past either length.
        for (int i = 0; i < Math.Min(Count, _visible.Length); i++)
          if (IsVisible(i))
            yield return this[i];
      }
    }
    
    public IEnumerable<IParameter> HiddenParameters
    {
      get
      {
        for (int i = 0; i < Math.Min(Count, _visible.Length); i++)
          if (!IsVisible(i))
            yield return this[i];
      }
    }

    /// <summary>
    /// Yields all parameters that were registered as optional.
    /// Use this to enumerate toggle-able entries for a context menu.
    /// </summary>
    public IEnumerable<IParameter> OptionalParameters
    {
      get
      {
        for (int i = 0; i < Math.Min(Count, _optional.Length); i++)
          if (_optional[i])
            yield return this[i];
      }
    }

    public IEnumerable<IParameter[]> Categories
    {
      get
      {
        // This starting value is compared ordinally against real categories, so the first
        // categorised parameter normally opens a new group.
        string category = "hi, my name is, what? my name is, who?";
        List<IParameter> group = new List<IParameter>();
        foreach (var param in AllParameters)
        {
          // Parameters without a "__category" value are left out of every group. A category that
          // reappears after a different one starts a fresh group rather than joining the earlier
          // one.
          if (ResolveCategory(param, out string newCategory))
          {
            if (!string.Equals(newCategory, category, StringComparison.Ordinal))
            {
              if (group.Count > 0)
                yield return group.ToArray();
              category = newCategory;
              group.Clear();
            }
            group.Add(param);
          }
        }
        if (group.Count > 0)
          yield return group.ToArray();
      }
    }

    public int IndexOf(IParameter parameter)
    {
      for (int i = 0; i < Count; i++)
      {
        // Matching is by reference, so an equal but distinct parameter object gives -1.
        if (ReferenceEquals(parameter, this[i]))
          return i;
      }
      return -1;
    }

    /// <summary>
    /// Returns whether a parameter was registered as optional (i.e. can be hidden by the user).
    /// </summary>
    public static bool IsOptional(IParameter parameter)
    {
      return parameter.CustomValues.Get("__optional", false);
    }
    
    public static bool ResolveIcon(IParameter parameter, Type targetType, out IIcon icon)
    {
      // A missing, empty or whitespace-only name returns false without calling the resource
      // loader.
      string iconName = parameter.CustomValues.Get("__icon", (string)null);
      if (string.IsNullOrWhiteSpace(iconName))
      {
        icon = null;
        return false;
      }
      icon = AbstractIcon.FromResource(iconName, targetType);
      return icon != null;
    }

    public static bool ResolveName(IParameter parameter, out string name)
    {
      name = parameter.Nomen.Name;
      return !string.IsNullOrWhiteSpace(name);
    }

    public static bool ResolveColour(IParameter parameter, out Color colour)
    {
      colour = parameter.CustomValues.Get("__colour", Colors.Transparent);
      // Only fully opaque colours count. The Transparent default has zero alpha, so a parameter
      // with no "__colour" returns false.
      return colour.Ab == 255;
    }

    public static bool ResolveCategory(IParameter parameter, out string category)
    {
      category = parameter.CustomValues.Get("__category", string.Empty);
      return !string.IsNullOrEmpty(category);
    }
  }

  /// <summary>
  /// Carries the position in the list as well as the parameter, so handlers can index back into the
  /// same ModularList.
  /// </summary>
  public sealed class ModularParameterEventArgs : EventArgs
  {
    public ModularParameterEventArgs(int index, IParameter parameter)
    {
      Index = index;
      Parameter = parameter;
    }
    
    public int Index { get; }
    
    public IParameter Parameter { get; }
  }
}
