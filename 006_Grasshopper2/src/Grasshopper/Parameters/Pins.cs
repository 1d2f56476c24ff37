using System;
using System.Collections.Generic;
using Grasshopper.Collections;
using Grasshopper.Data;
using Grasshopper.Doc;
using Grasshopper.Doc.Attributes;
using Grasshopper.Extensions;
using Grasshopper.Types;
using GrasshopperIO;
using Eto.Drawing;
using Grasshopper.Parameters.Standard;
using Grasshopper.Properties;
using Grasshopper.SpecialObjects;
using Grasshopper.Undo;
using Grasshopper.Undo.Actions;

namespace Grasshopper.Parameters
{

  /// <summary>
  /// Represents the collection of pins attached to a document object.
  /// </summary>
  public sealed class Pins : IStorable
  {
    /// <summary>Initializes a new instance of the <see cref="Pins"/> class for the specified pin cushion.</summary>
    /// <param name="docObject">The parent object that will host this collection.</param>
    /// <exception cref="ArgumentNullException"><paramref name="docObject"/> is <c>null</c>.</exception>
    public Pins(IDocumentObject docObject)
    {
      Object = docObject ?? throw new ArgumentNullException(nameof(docObject));
      if (!(docObject is IPinCushion))
        throw new ArgumentException("The document object must implement the IPinCushion interface.");
    }

    /// <summary>
    /// Remaps the instance ids of attached pins using the given map, keeping each entry's type id;
    /// ids not in the map are left untouched.
    /// </summary>
    internal void ApplyIdMap(Dictionary<Guid, Guid> map)
    {
      // Re-wire the pin attachments:
      for (int i = 0; i < _above.Count; i++)
      {
        var found = map.ContainsKey(_above.B[i]);
        if (found)
          _above.Replace(i, _above.A[i], map[_above.B[i]]);
      }
      for (int i = 0; i < _below.Count; i++)
      {
        var found = map.ContainsKey(_below.B[i]);
        if (found)
          _below.Replace(i, _below.A[i], map[_below.B[i]]);
      }
    }

    /// <summary>Initializes a new instance of the <see cref="Pins"/> class.</summary>
    /// <param name="docObject">Docuemnt object to be affected.</param>
    /// <param name="reader">Read buffer.</param>
    public Pins(IDocumentObject docObject, IReader reader) : this(docObject)
    {
      // A missing key reads as an empty array, so an archive without above pins leaves the default
      // empty collection in place.
      var types = reader.HasItem("AboveTypes") ? reader.GuidArray("AboveTypes") : [];
      var guids = reader.HasItem("AboveGuids") ? reader.GuidArray("AboveGuids") : [];
      // The type array decides whether anything is loaded; the guid array is paired with it as
      // read.
      if (types != null && types.Length > 0)
        _above = new DualArray<Guid, Guid>(types, guids);
      types = reader.HasItem("BelowTypes") ? reader.GuidArray("BelowTypes") : [];
      guids = reader.HasItem("BelowGuids") ? reader.GuidArray("BelowGuids") : [];
      if (types != null && types.Length > 0)
        _below = new DualArray<Guid, Guid>(types, guids);
    }

    /// <inheritdoc/>
    public void Store(IWriter writer)
    {
      // Keys are written only when at least one valid pair remains, which matches the reader
      // treating a missing key as no pins.
      if (GetGuidArrays(_above, out var types, out var guids) > 0)
      {
        writer.GuidArray("AboveTypes", types);
        writer.GuidArray("AboveGuids", guids);
      }
      if (GetGuidArrays(_below, out types, out guids) > 0)
      {
        writer.GuidArray("BelowTypes", types);
        writer.GuidArray("BelowGuids", guids);
      }
    }

    /// <summary>
    /// Returns the number of pairs to store; entries whose type or instance id is empty are
    /// dropped, so a cleared slot is never persisted.
    /// </summary>
    static int GetGuidArrays(DualArray<Guid, Guid> array, out Guid[] types, out Guid[] guids)
    {
      if (array.Count == 0)
      {
        types = null;
        guids = null;
        return 0;
      }
      types = array.ToAArray();
      guids = array.ToBArray();
      // Remove potential zero guids:
      for (int i = types.Length - 1; i >= 0; i--)
      {
        if (types[i] == Guid.Empty || guids[i] == Guid.Empty)
        {
          types = types.RemoveAt(i);
          guids = guids.RemoveAt(i);
        }
      }
      return types.Length;
    }

    readonly DualArray<Guid, Guid> _above = new();
    readonly DualArray<Guid, Guid> _below = new();

    /// <summary>The owner of these pins.</summary>
    public IDocumentObject Object { get; }

    IPin FindPin(Guid instanceId) => Object.Document?.Objects.Find(instanceId) as IPin;

    /// <summary>Gets the instance GUID of the pin at the specified index.</summary>
    /// <param name="index">Zero-based index of the instance GUID to retrieve. Negative indices refer to below pins.</param>
    /// <value>The instance GUID at the specified index.</value>
    public Guid this[int index] => index < 0 ? _below.B[~index] : _above.B[index];

    /// <summary>
    /// Returns true if <paramref name="pin"/> references <paramref name="obj"/> as its pinning target
    /// and <paramref name="obj"/> lists <paramref name="pin"/> among its pins.
    /// </summary>
    /// <param name="pin">Pin being checked.</param>
    /// <param name="obj">Object being checked for pinned parameters</param>
    public static bool BothAgree(IPin pin, IDocumentObject obj)
    {
      // Both sides must be present and must point at each other; a one-sided link counts as
      // disagreement.
      if (pin == null || obj == null) return false;

      // If the pin uses us, check if the pin is on the list of pinned objects:
      if (pin.PinningTarget == obj.InstanceId)
      {
        if (obj is IPinCushion cushion)
        {
          foreach (var pin_id in cushion.Pins._above.BItems)
            if (pin_id == pin.InstanceId) return true;
          foreach (var pin_id in cushion.Pins._below.BItems)
            if (pin_id == pin.InstanceId) return true;
        }
      }

      // Otherwise the connection if faulty, maybe the pin is a bit confused if it uses us.
      return false;
    }



    /// <summary>Returns the total number of pins referenced by this collection.</summary>
    public int Count => AboveCount + BelowCount;
    /// <summary>Returns the total number of above pins referenced by this collection.</summary>
    public int AboveCount
    {
      get
      {
        int count = 0;
        // Only ids that still resolve to a pin in the owner's document are counted, so stale or
        // empty entries are ignored.
        foreach (var pin_id in _above.BItems) if (FindPin(pin_id) != null)
          count++;
        return count;
      }
    }
    /// <summary>Returns the total number of below pins referenced by this collection.</summary>
    public int BelowCount
    {
      get
      {
        int count = 0;
        foreach (var pin_id in _below.BItems) if (FindPin(pin_id) != null)
          count++;
        return count;
      }
    }

    /// <summary>Returns <c>true</c> if there is at least one parameter above this object.</summary>
    internal bool AtLeastOneAbove
    {
      get
      {
        foreach (var pin_id in _above.BItems) if (FindPin(pin_id) != null)
          return true;
        return false;
      }
    }
    /// <summary>Returns <c>true</c> if there is at least one parameter below this object.</summary>
    internal bool AtLeastOneBelow
    {
      get
      {
        foreach (var pin_id in _below.BItems) if (FindPin(pin_id) != null)
          return true;
        return false;
      }
    }

    /// <summary>Enumerates all parameters that are pinned above an object.</summary>
    public IEnumerable<IPin> Above => EnumeratePins(_above);
    /// <summary>Enumerates all parameters that are pinned below an object.</summary>
    public IEnumerable<IPin> Below => EnumeratePins(_below);
    /// <summary>
    /// Enumerates all parameters that are pinned either above or below an object.
    /// Upstream parameters are returned first.
    /// </summary>
    public IEnumerable<IPin> AboveAndBelow
    {
      get
      {
        foreach (var p in Above)
          yield return p;
        foreach (var p in Below)
          yield return p;
      }
    }
    /// <summary>
    /// Yields nothing when the owner has no document, because ids cannot be resolved without one.
    /// </summary>
    IEnumerable<IPin> EnumeratePins(DualArray<Guid, Guid> pins)
    {
      if (pins.Count == 0)
        yield break;
      if (Object.Document == null)
        yield break;

      var pin_ids = pins.ToBArray();
      for (int i = 0; i < pin_ids.Length; i++)
      {
        if (pin_ids[i] == Guid.Empty) continue; // Skip empty slots.
        var pin = FindPin(pin_ids[i]);
        if (pin != null) yield return pin;
      }
    }





    /// <summary>Enumerates parameter/assignment index pairs for all parameters that are pinned to an object.</summary>
    /// <remarks>Parameters above the object have a positive index, parameters below it have a negative one.</remarks>
    public IEnumerable<(IPin, int)> PinsAndIndices
    {
      get
      {
        var list = new List<(IPin, int)>(Count);
        // Above pins get their plain index and below pins the complement (~i), the same encoding
        // the indexer uses.
        for (int i = 0; i < _above.Count; i++)
          Pin_Action(_above.B[i], i);
        for (int i = 0; i < _below.Count; i++)
          Pin_Action(_below.B[i], ~i);
        return list;

        void Pin_Action(Guid id, int i)
        {
          var pin = FindPin(id);
          if (pin != null)
            list.Add((pin, i));
        }
      }
    }



    /// <summary>Determines if an object has a pin with the specified type id.</summary>
    /// <param name="pinTypeId">Type id of pin.</param>
    /// <param name="index">Zero based index where the pin is pinned. Pins above the object return a positive index. Pins below the object return negative indices.</param>
    /// <returns><c>true</c> if the specified pin is pinned to the object, otherwise <c>false</c>.</returns>
    public bool IsPinned(Guid pinTypeId, out int index)
    {
      // Above pins are searched first, so a type present in both lists reports the above slot. The
      // index is set even when the stored id no longer resolves, in which case the result is
      // false.
      for (int i = 0; i < _above.Count; i++)
        if (_above.A[i] == pinTypeId)
        {
          index = i;
          return FindPin(_above.B[i]) != null;
        }
      for (int i = 0; i < _below.Count; i++)
        if (_below.A[i] == pinTypeId)
        {
          index = ~i;
          return FindPin(_below.B[i]) != null;
        }

      // A miss also yields -1, which is the same value as ~0; callers must check the return value
      // before using the index.
      index = -1;
      return false;
    }

    /// <summary>Determines if an object has a pin with the specified type id.</summary>
    /// <param name="pin">Pin to check.</param>
    /// <param name="index">Zero based index where the pin is pinned. Pins above the object return a positive index. Pins below the object return negative indices.</param>
    /// <returns><c>true</c> if the specified pin is pinned to the object, otherwise <c>false</c>.</returns>
    public bool IsPinned(IPin pin, out int index)
    {
      for (int i = 0; i < _above.Count; i++)
        if (_above.B[i] == pin.InstanceId)
        {
          index = i;
          // Matching by instance id is not enough; the pin's target must also point back at this
          // owner.
          return BothAgree(pin, Object);
        }
      for (int i = 0; i < _below.Count; i++)
        if (_below.B[i] == pin.InstanceId)
        {
          index = ~i;
          return BothAgree(pin, Object);
        }

      index = -1;
      return false;
    }





    /// <summary>Raised when a pin is attached to the owner object.</summary>
    /// <remarks>This event is not raised when loading pins from an archive, but with for example <see cref="Pin(IPin, IDocumentObject, int, ActionList)"/>.</remarks>
    public event EventHandler<PinEventArgs> PinAdded;

    /// <summary>Raised when a pin is detached from the owner object.</summary>
    public event EventHandler<PinEventArgs> PinRemoved;





    /// <summary>
    /// Repairs are recorded in the actions list as (method, pin id, owner id) triples so the caller
    /// can report them.
    /// </summary>
    internal void Repair(PinRepair methods, List<(PinRepair, Guid, Guid)> actions)
    {
      Repair(_above, methods, actions);
      Repair(_below, methods, actions);
    }
    void Repair(DualArray<Guid, Guid> array, PinRepair methods, List<(PinRepair, Guid, Guid)> actions)
    {
      // Simple helper functions, to make writing down conditional statements easier below.
      void DivorceFreePin(int i, IPin p)
      {
        if (methods.HasFlag(PinRepair.DivorceFreePins))
        {
          actions.Add((PinRepair.DivorceFreePins, p.InstanceId, Object.InstanceId));
          array.Remove(i);
        }
      }
      void DivorceTakenPin(int i, IPin p)
      {
        if (methods.HasFlag(PinRepair.DivorceTakenPins))
        {
          actions.Add((PinRepair.DivorceTakenPins, p.InstanceId, Object.InstanceId));
          array.Remove(i);
        }
      }
      void MarryFreePin(IPin p)
      {
        if (methods.HasFlag(PinRepair.MarryFreePins))
        {
          actions.Add((PinRepair.MarryFreePins, p.InstanceId, Object.InstanceId));
          p.PinningTarget = Object.InstanceId;
        }
      }
      void ForgetMissing(int i)
      {
        if (methods.HasFlag(PinRepair.ForgetMissingPartners))
        {
          actions.Add((PinRepair.ForgetMissingPartners, array.B[i], Object.InstanceId));
          array.Remove(i);
        }
      }

      var doc = Object.Document;
      if (doc == null)
        return; // Can't repair detached pins.

      // Iterates backwards because the helpers may remove the entry at the current index.
      for (int i = array.Count - 1; i >= 0; i--)
      {
        var pin = doc.Objects.Find(array.B[i]) as IPin;
        if (pin != null)
        {
          // The pin is here. Check if our love is requited...

          if (pin.PinningTarget == Object.InstanceId)
          {
            // Marriage intact. Nothing to do!
          }
          else if (pin.PinningTarget == Guid.Empty)
          {
            // Pin is free.
            if (methods.HasFlag(PinRepair.DivorceFreePins))
              DivorceFreePin(i, pin);
            else MarryFreePin(pin);
          }
          else
          {
            // The pin points at another object. If that object also lists the pin, this side's
            // entry is dropped; otherwise the pin is taken back here when marrying is enabled. If
            // the other object cannot be found, nothing is done.
            var partner = doc.Objects.Find(pin.PinningTarget) as IPinCushion;
            if (partner != null)
            {
              // Pin is taken. Remove this parameter for good.
              if (partner.Pins.IsPinned(pin, out _))
              {
                DivorceTakenPin(i, pin);
              }
              else
              {
                MarryFreePin(pin);
              }
            }
          }
        }
        else
        {
          // Nothing is here. Pin must have been deleted. ColleagueDeleted.
          ForgetMissing(i);
        }
      }
    }



    /// <summary>Returns all attached pin parameters from this object and nested groups.</summary>
    /// <remarks>Do not store references to the resulting objects, they are likely to be deleted or changed later.</remarks>
    /// <param name="pins">Resulting pins.</param>
    public void GetPins(out IParameter[] pins)
    {
      var fullSet = new HashSet<Guid>();
      var parameters = new List<IParameter>();
      var cushion = (IPinCushion)Object;

      void HarvestPinData(IEnumerable<IPin> p)
      {
        foreach (var pin in p)
        {
          if (pin is not IParameter param) continue;
          if (param.Activity != ObjectActivity.Enabled) continue;
          if (!IsSupported(pin.PinTypeId)) continue;
          // The first enabled pin of each type wins. The owner's own pins come first, then
          // enclosing groups level by level outward, then the document-level pins.
          if (!fullSet.Add(pin.PinTypeId)) continue;

          parameters.Add(param);
          // This add is redundant, because the check above has already inserted the type.
          fullSet.Add(pin.PinTypeId);
        }

        bool IsSupported(Guid PinTypeId)
        {
          foreach (var id in cushion.SupportedPins)
            if (id == PinTypeId) return true;
          return false;
        }
      }
      HarvestPinData(AboveAndBelow);

      // Look for Z-Pins in surrounding groups by going upstream. Don't look in this group itself.
      // Don't mind looking for 'this' object (will bail out quickly because we know it has no document)
      var doc = Object.Document;
      if (doc != null)
      {
        // Breadth-first walk over containing groups, starting with the owner; each level's group
        // ids become the next level's lookup keys.
        var activeIds = new List<Guid> { Object.InstanceId };
        while (activeIds.Count > 0)
        {
          var nextIds = new List<Guid>();
          foreach (var guid in activeIds)
          {
            var groups = doc.Objects.ContainingGroups(guid);
            foreach (var group in groups)
            {
              nextIds.Add(group.InstanceId);
              HarvestPinData(group.Pins.AboveAndBelow);
            }
          }
          activeIds = nextIds;
        }
        HarvestPinData(doc.Objects.Pins);
      }

      pins = parameters.ToArray();
    }

    /// <summary>Finds a pin based on pin type identification.</summary>
    /// <param name="pinId">Pin type identification to look for.</param>
    /// <param name="pin">Resulting pin.</param>
    public void GetPin(Guid pinId, out IParameter pin)
    {
      // Uses the same search order as GetPins and stops at the first enabled match.
      if (FindEnabledPin(AboveAndBelow, pinId, out pin)) return;

      // Look for Z-Pins in surrounding groups by going upstream. Don't look in this group itself.
      // Don't mind looking for 'this' object (will bail out quickly because we know it has no document)
      var doc = Object.Document;
      if (doc != null)
      {
        var activeIds = new List<Guid> { Object.InstanceId };
        while (activeIds.Count > 0)
        {
          var nextIds = new List<Guid>();
          foreach (var guid in activeIds)
          {
            var groups = doc.Objects.ContainingGroups(guid);
            foreach (var group in groups)
            {
              nextIds.Add(group.InstanceId);
              if (FindEnabledPin(group.Pins.AboveAndBelow, pinId, out pin)) return;
            }
          }
          activeIds = nextIds;
        }
        if (FindEnabledPin(doc.Objects.Pins, pinId, out pin)) return;
      }

      pin = null;
    }

    static bool FindEnabledPin(IEnumerable<IPin> candidates, Guid pinId, out IParameter pin)
    {
      foreach (var candidate in candidates)
      {
        if (candidate is IParameter param && param.Activity == ObjectActivity.Enabled && candidate.PinTypeId == pinId)
        {
          pin = param;
          return true;
        }
      }
      pin = null;
      return false;
    }

    /// <summary>Finds a data tree from a pin.</summary>
    /// <param name="solution">Solution to compute pin for.</param>
    /// <param name="pinId">Pin identification to look for.</param>
    /// <param name="pin">Resulting pin.</param>
    /// <param name="tree">Resulting tree.</param>
    public bool GetTree(Solution solution, Guid pinId, out IParameter pin, out ITree tree)
    {
      GetPin(pinId, out pin);
      if (pin == null)
      {
        tree = null;
        return false;
      }
      // The call stack starts with the owner so the pin is computed in the context of the object
      // it serves.
      var o = pin.Compute(solution, CallStack.Empty + Object);
      tree = o.Tree();
      return tree != null;
    }

    /// <summary>Finds a data tree from a pin.</summary>
    /// <typeparam name="T">Specific pin type to look for.</typeparam>
    /// <param name="solution">Solution to compute pin for.</param>
    /// <param name="pinId">Pin identification to look for.</param>
    /// <param name="pin">Resulting pin.</param>
    /// <param name="tree">Resulting tree.</param>
    public bool GetTree<T>(Solution solution, Guid pinId, out IParameter<T> pin, out Tree<T> tree)
    {
      GetPin(pinId, out var p);
      // Returns false both when no pin is found and when the pin or its computed tree is not of
      // type T.
      if (p is IParameter<T> p_t)
      {
        var o = p_t.Compute(solution, CallStack.Empty + Object);
        if (o.Tree() is Tree<T> tree_t)
        {
          pin = p_t;
          tree = tree_t;
          return true;
        }
      }
      pin = null;
      tree = null;
      return false;
    }





    /// <summary>Checks if this pin is supported by the target object host.</summary>
    /// <remarks>
    /// Compatible pins are supported pins, not necessarily empty pins.
    /// Use this method to find out if certain type of pin can be attached
    /// to the same host along with others, not in lieu of them.
    /// <para>To check for an empty pin location only, use <see cref="CanBeAttachedTo"/>.</para>.
    /// </remarks>
    /// <param name="pin"></param>
    /// <param name="obj">Host</param>
    public static bool IsCompatibleWith(IPin pin, IDocumentObject obj)
    {
      if (obj is IPinCushion cushion)
      {
        foreach (var type_id in cushion.SupportedPins)
          if (type_id == pin.PinTypeId)
            return true;
      }
      return false;
    }

    /// <summary>Checks if this pin can be attached to the target object host.</summary>
    /// <remarks><para>This means that this pin is supported by the host and that there is not another instance pinned already.</para></remarks>
    /// <param name="pin"></param>
    /// <param name="obj">Host</param>
    public static bool CanBeAttachedTo(IPin pin, IDocumentObject obj)
    {
      if (IsCompatibleWith(pin, obj))
      {
        var pins = ((IPinCushion)obj).Pins;
        // A host with no entries at all accepts any supported pin.
        if (pins._above.Count + pins._below.Count == 0)
          return true;
        if (!pins.IsPinned(pin.PinTypeId, out var index))
          return true;
        // When a pin of this type is already recorded, only that same instance may be attached
        // again. A stale entry whose id no longer resolves makes IsPinned return false, so the
        // type can be taken over.
        return pins[index] == pin.InstanceId;
      }
      return false;
    }

    /// <summary>Returns a reference to the object that host this pin.</summary>
    public static IDocumentObject FindObject(IPin pin, Document document = null)
    {
      if (pin.PinningTarget == Guid.Empty)
        return null;
      var doc = document ?? pin.Document;
      if (doc == null)
        return null;
      return doc.Objects.Find(pin.PinningTarget);
    }

    /// <summary>Unpins the Z-Pin from whatever it is pinned on.</summary>
    /// <param name="pin"></param>
    /// <param name="actions"></param>
    /// <returns>
    /// <c>true</c> if the pin was pinned and has been unpinned.
    /// <c>false</c> if the pin was not pinned in the first place, and no unpinning occurred.
    /// </returns>
    public static bool Unpin(IPin pin, ActionList actions)
    {
      return Unpin(pin, true, actions);
    }

    /// <summary>
    /// The finally block always clears the pin's target and stack shape, even on an early return,
    /// so the pin never keeps a half-detached link.
    /// </summary>
    static bool Unpin(IPin pin, bool expireObject, ActionList actions)
    {
      try
      {
        var pinned_to_id = pin.PinningTarget;
        if (pinned_to_id == Guid.Empty)
          return false;

        var pinned_obj = pin.Document?.Objects.Find(pinned_to_id);
        if (pinned_obj == null)
          return false;

        if (pinned_obj is not IPinCushion cushion)
          return false;

        var pins = cushion.Pins ?? null;
        if (pins == null)
          return false;

        if (!pins.IsPinned(pin, out var index))
          return false;

        // The undo action is recorded before the entry is removed, while the index still describes
        // the pre-removal slot.
        actions?.Add(new PinDetachAction(pin.InstanceId, pinned_to_id, index));

        if (index >= 0)
          pins._above.Remove(index);
        else
          pins._below.Remove(~index);

        pin.PinningTarget = Guid.Empty;
        pin.PinAttributes.StackShape = PinStackShape.None;

        // The event carries the encoded index, non-negative for above and negative for below.
        pins.PinRemoved?.Invoke(pins, new PinEventArgs(pin, index));

        // Internal moves pass false so that expiry is not triggered during the intermediate detach
        // step.
        if (expireObject)
        {
          if (pinned_obj is Group group)
            group.ExpireDueToPin(pin.PinTypeId);
          pinned_obj.Expire();
        }
        pinned_obj.Attributes.Invalidate();

        return true;
      }
      finally
      {
        pin.PinningTarget = Guid.Empty;
        pin.PinAttributes.StackShape = PinStackShape.None;
      }
    }

    /// <summary>Pins a Z-Pin to something.</summary>
    /// <param name="pin">Pin to attach.</param>
    /// <param name="obj">Object to be pinned to.</param>
    /// <param name="index">The location of the pin (zero or positive numbers for pinning above the object, and negative for below)</param>
    ///                     The pins (both above and below) will appear in the order that they are attached in.
    ///                     No sorting or distinction between Z-Pins and other typed pins occurs.
    /// <param name="actions">
    /// Undo actions list. Pass <c>null</c> to avoid generating undo operations.
    /// </param>
    /// <returns>
    /// <c>true</c> if the pin was attached to the object.
    /// <c>false</c> if the pin was already attached to the object.
    /// </returns>
    /// <exception cref="InvalidOperationException">If the pin cannot be attached to the host.</exception>
    /// <exception cref="ArgumentException">If another instance with the same type id is already pinned to the host.</exception>
    public static bool Pin(IPin pin, IDocumentObject obj, int index, ActionList actions)
    {
      return Pin(pin, obj, index, true, actions);
    }

    static bool Pin(IPin pin, IDocumentObject obj, int index, bool expireObject, ActionList actions)
    {
      if (!CanBeAttachedTo(pin, obj))
        throw new InvalidOperationException($"The pin '{pin.PinAttributes.Owner.Nomen.Name}' cannot be attached to the object '{obj.Nomen.Name}'.");

      var pins = ((IPinCushion)obj).Pins;
      var was_found = pins.IsPinned(pin.PinTypeId, out var final_index);
      if (was_found)
      {
        var cur_pin_id = pins[final_index];
        if (cur_pin_id == pin.InstanceId)
        {
          // Operation should move the existing pin.
          if (index != final_index)
          {
            Unpin(pin, false, actions);
            Pin(pin, obj, index, false, actions);
          }
          return false;
        }
        // A stale entry of the same type whose instance no longer resolves to a pin is cleared
        // instead of rejected.
        if (obj.Document?.Objects.Find(cur_pin_id) is IPin)
          throw new ArgumentException($"Another pin with this same type id is already attached to object '{obj.Nomen.Name}'.");

        // Unpin the old pin on the object that had the same type id but a different instance.
        if (final_index < 0)
        {
          pins._above.A[final_index] = Guid.Empty;
          pins._above.B[final_index] = Guid.Empty;
        }
        else
        {
          pins._below.A[~final_index] = Guid.Empty;
          pins._below.B[~final_index] = Guid.Empty;
        }
      }

      // If the pin is already attached somewhere else then detach it from there:
      if (pin.PinningTarget != Guid.Empty)
        Unpin(pin, actions);

      // The requested index is recorded before clipping, so the undo data may differ from the
      // final slot.
      actions?.Add(new PinAttachAction(pin.InstanceId, obj.InstanceId, index));

      if (index >= 0)
      {
        // Out-of-range indices are clamped, so a large positive index appends to the end of the
        // above stack.
        index = index.Clip(0, pins._above.Count);
        pins._above.Insert(index, pin.PinTypeId, pin.InstanceId);
        pins.PinAdded?.Invoke(pins, new PinEventArgs(pin, index));
      }
      else
      {
        // A below index is decoded by complement and clamped; ~index turns it back into the
        // encoded value for the event.
        index = (~index).Clip(0, pins._below.Count);
        pins._below.Insert(index, pin.PinTypeId, pin.InstanceId);
        pins.PinAdded?.Invoke(pins, new PinEventArgs(pin, ~index));
      }

      pin.PinningTarget = obj.InstanceId;
      pin.PinAttributes.StackShape = PinStackShape.Interior;
      pin.PinAttributes.Invalidate();

      obj.Attributes.Invalidate();
      if (expireObject)
      {
        if (obj is Group group)
          group.ExpireDueToPin(pin.PinTypeId);
        obj.Expire();
      }
      return true;
    }



    /// <summary>Gets pin stack insertion point candidates for the target object.</summary>
    /// <remarks>If the pin is already attached to the object, it is not counted.</remarks>
    /// <param name="obj">Object that you want to insert a pin into.</param>
    /// <param name="pin">Pin to be inserted.</param>
    /// <returns>State of current attempt at inserting a pin. Keys are target rectangles and values are insertion indices.</returns>
    public static IEnumerable<(RectangleF, int)> GetInsertionSlots(IDocumentObject obj, IPin pin)
    {
      if (!CanBeAttachedTo(pin, obj))
        yield break;

      const int pinHeight = 20;
      var pins = ((IPinCushion)obj).Pins;
      int above = pins.AboveCount;
      int below = pins.BelowCount;

      // The pin being dragged is not counted, so moving it within its own stack does not add an
      // extra slot.
      if (above > 0 && pins._above.ContainsB(pin.InstanceId)) above--;
      if (below > 0 && pins._below.ContainsB(pin.InstanceId)) below--;

      var bounds = obj.Attributes.Bounds;
      // There are count+1 slots per side, each 20 units high. Above slot i sits at Y-(i+1)*20 and
      // below slot i at Bottom+i*20; for example, with Y=100, above slot 0 spans 80 to 100.
      for (int i=0;i<=above;i++)
        yield return (new RectangleF(bounds.X, bounds.Y - (i+1) * pinHeight, bounds.Width, pinHeight), +i);
      for (int i = 0; i <= below; i++)
        yield return (new RectangleF(bounds.X, bounds.Bottom + i * pinHeight, bounds.Width, pinHeight), ~i);
    }

    /// <summary>
    /// Locates an insertion index and returns true if any object is hosting an insertion point slot at that point.
    /// </summary>
    /// <param name="obj">Host to look for slots on</param>
    /// <param name="at">Point to hit</param>
    /// <param name="pin">Pin being moved</param>
    /// <param name="index">Found index, or -1 if miss</param>
    internal static bool FindPinInsertion(IDocumentObject obj, PointF at, IPin pin, out int index)
    {
      var bounds = obj.Attributes.Bounds;
      // A horizontal bounds check is done first to skip slot generation for points outside the
      // object's width.
      if (at.X >= bounds.Left && at.X <= bounds.Right)
      {
        foreach (var (area, slot) in GetInsertionSlots(obj, pin))
        {
          if (area.Contains(at))
          {
            index = slot;
            return true;
          }
        }
      }
      index = -1;
      return false;
    }

    /// <summary>
    /// Searches the current document and returns true if there is an insertion slot under
    /// the specified coordinate that a parameter can fit into.
    /// </summary>
    /// <param name="doc">Document to search. If <c>null</c> this method returns <c>false</c></param>
    /// <param name="at">Point to hit</param>
    /// <param name="pin">Pin being moved</param>
    /// <param name="locus">Insertion locus in case of success, undefined otherwise.</param>
    internal static bool FindPinInsertion(Document doc, PointF at, IPin pin, out (IDocumentObject, int) locus)
    {
      locus = default;

      if (doc == null)
        return false;

      // Topmost objects are tested first, so when objects overlap the visually frontmost one
      // receives the drop.
      foreach (var obj in doc.Objects.ObjectsReversed)
      {
        if (obj is IPinCushion && FindPinInsertion(obj, at, pin, out var index))
        {
          locus = (obj, index);
          return true;
        }
      }

      return false;
    }
  }
}
