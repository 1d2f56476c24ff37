/*
 * Keeps the pins attached to one pin-cushion document object in two ordered lists, one stacked
 * above the object and one below, each slot pairing a pin type id with the pin's instance id. A
 * slot position travels through the API as a single int: a non-negative value indexes the above
 * list, and a negative value is the bitwise complement of an index into the below list, so -1
 * means below slot 0 and -2 means below slot 1. Only ids are stored, and they are looked up in the
 * owner's document on every read, so slots whose pin no longer exists are skipped by the counts
 * and enumerations and can be cleared by Repair. The static Pin and Unpin methods change the
 * cushion's lists and the pin's PinningTarget together and record undo actions, while ResolvePins
 * and GetPin search for pins outward from the owner through its enclosing groups to the document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Grasshopper2.Collections;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.SpecialObjects;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using GrasshopperIO;
using Name = GrasshopperIO.Name;

namespace Grasshopper2.Parameters
{
    /// <summary>
    /// A class that owns two lists of pins.
    /// </summary>
    public sealed class Pins : IStorable
    {
        /// <summary>
        /// Side A of each slot holds the pin type id and side B holds the pin instance id; slot
        /// order is the stacking order above the object.
        /// </summary>
        readonly DualArray<Guid, Guid> _above = new DualArray<Guid, Guid>();
        /// <summary>
        /// Same layout as the above list, for pins stacked under the object; public indices into it
        /// are complemented.
        /// </summary>
        readonly DualArray<Guid, Guid> _below = new DualArray<Guid, Guid>();

        /// <summary>
        /// The owner must be an IPinCushion, because the static helpers cast document objects to
        /// IPinCushion to reach their Pins.
        /// </summary>
        public Pins(IDocumentObject docObject)
        {
            Object = docObject ?? throw new ArgumentNullException(nameof(docObject));
            if (!(docObject is IPinCushion)) { throw new ArgumentException($"The document object must implement the {nameof(IPinCushion)} interface."); }
        }

        /// <summary>
        /// Missing keys read as empty arrays, and a list is only rebuilt when its type array has
        /// items, so an object saved with no pins keeps the empty lists from the field
        /// initialisers.
        /// </summary>
        public Pins(IDocumentObject docObject, IReader reader) : this(docObject)
        {
            Guid[] types = reader.HasItem("AboveTypes") ? reader.GuidArray("AboveTypes") : Array.Empty<Guid>();
            Guid[] ids = reader.HasItem("AboveGuids") ? reader.GuidArray("AboveGuids") : Array.Empty<Guid>();
            if (types != null && types.Length > 0) { _above = new DualArray<Guid, Guid>(types, ids); }

            types = reader.HasItem("BelowTypes") ? reader.GuidArray("BelowTypes") : Array.Empty<Guid>();
            ids = reader.HasItem("BelowGuids") ? reader.GuidArray("BelowGuids") : Array.Empty<Guid>();
            if (types != null && types.Length > 0) { _below = new DualArray<Guid, Guid>(types, ids); }
        }

        /// <summary>
        /// Each side is written only when it still has entries after empty ids are dropped, which
        /// is why the reader treats the keys as optional.
        /// </summary>
        public void Store(IWriter writer)
        {
            if (GetGuidArrays(_above, out var guidA, out var guidB) > 0)
            {
                writer.GuidArray("AboveTypes", guidA);
                writer.GuidArray("AboveGuids", guidB);
            }

            if (GetGuidArrays(_below, out guidA, out guidB) > 0)
            {
                writer.GuidArray("BelowTypes", guidA);
                writer.GuidArray("BelowGuids", guidB);
            }
        }

        /// <summary>
        /// Returns the number of kept slots and the two parallel arrays; an empty list gives null
        /// arrays and zero, so the caller writes nothing.
        /// </summary>
        static int GetGuidArrays(DualArray<Guid, Guid> array, out Guid[] types, out Guid[] guids)
        {
            if (array.Count == 0) { types = null; guids = null; return 0; }
            types = array.ToAArray();
            guids = array.ToBArray();

            // Remove invalid pin ids
            for (int i = types.Length - 1; i >= 0; i--)
            {
                // The loop runs backwards so that removing slot i leaves the indices still to be
                // visited unchanged. A slot is dropped when either its type id or its instance id
                // is empty.
                if (types[i] == Guid.Empty || guids[i] == Guid.Empty)
                {
                    types = types.RemoveAt(i);
                    guids = guids.RemoveAt(i);
                }
            }

            return types.Length;
        }

        /// <summary>Gets the document object to which the pin collection belongs.</summary>
        public IDocumentObject Object { get; }
        /// <summary>
        /// Decodes the combined index: 2 reads above slot 2, and -1 (which is ~0) reads below slot
        /// 0. It returns the stored instance id without checking that the pin still exists.
        /// </summary>
        public Guid this[int index]
        {
            get
            {
                return index >= 0
                    ? _above.B[index]
                    : _below.B[~index];
            }
        }
        /// <summary>
        /// Returns null when the owner has no document or the id does not resolve to an IPin.
        /// </summary>
        IPin FindPin(Guid instanceId) => Object.Document?.Objects.Find(instanceId) as IPin;
        /// <summary>
        /// True only when both sides point at each other: the pin's PinningTarget is the object's
        /// id and one of the object's two lists holds the pin's instance id.
        /// </summary>
        public static bool BothAgree(IPin pin, IDocumentObject obj)
        {
            if (pin == null || obj == null) { return false; }
            var target = pin.PinningTarget;
            if (target != obj.InstanceId) { return false; }
            if (obj is IPinCushion object2)
            {
                foreach (var id in object2.Pins._above.BItems)
                {
                    if (id == pin.InstanceId) { return true; }
                }
                foreach (var id in object2.Pins._below.BItems)
                {
                    if (id == pin.InstanceId) { return true; }
                }
            }
            return false;
        }

        /// <summary>
        /// Counts only slots whose pin resolves in the document, so it can be smaller than the
        /// number of stored slots.
        /// </summary>
        public int Count => AboveCount + BelowCount;
        public int AboveCount
        {
            get
            {
                int count = 0;
                foreach (var id in _above.BItems) { if (FindPin(id) != null) count++; }
                return count;
            }
        }
        public int BelowCount
        {
            get
            {
                int count = 0;
                foreach (var id in _below.BItems) { if (FindPin(id) != null) count++; }
                return count;
            }
        }
        /// <summary>
        /// Stops at the first live pin, so it avoids looking up every slot the way AboveCount does.
        /// </summary>
        internal bool AtLeastOneAbove
        {
            get
            {
                foreach (var id in _above.BItems)
                {
                    if (FindPin(id) != null) { return true; }
                }
                return false;
            }
        }
        internal bool AtLeastOneBelow
        {
            get
            {
                foreach (var id in _below.BItems)
                {
                    if (FindPin(id) != null) { return true; }
                }
                return false;
            }
        }

        public IEnumerable<IPin> Above             => EnumeratePins(_above);
        public IEnumerable<IPin> Below             => EnumeratePins(_below);
        /// <summary>
        /// Yields above pins first, in slot order, then below pins; the group and document searches
        /// below rely on this order.
        /// </summary>
        public IEnumerable<IPin> AboveAndBelow
        {
            get
            {
                foreach (var pin in Above) { yield return pin; }
                foreach (var pin in Below) { yield return pin; }
            }
        }

        /// <summary>
        /// Yields nothing when the list is empty or the owner is not in a document. Slots with an
        /// empty id or a pin that no longer resolves are skipped.
        /// </summary>
        IEnumerable<IPin> EnumeratePins(DualArray<Guid, Guid> pins)
        {
            if (pins.Count == 0) { yield break; }
            var doc = Object.Document;
            if (doc == null) { yield break; }
            var ids = pins.ToBArray();
            for (int i = 0; i < ids.Length; i++)
            {
                if (ids[i] == Guid.Empty) { continue; }
                var pin = FindPin(ids[i]);
                if (pin != null) { yield return pin; }
            }
        }

        /// <summary>
        /// Each index is the raw slot position encoded as the indexer expects, so skipped stale
        /// slots leave gaps; if above slot 0 is stale and slot 1 is live, the live pin comes with
        /// index 1.
        /// </summary>
        public IEnumerable<(IPin, int)> PinsAndIndices
        {
            get
            {
                var list = new List<(IPin, int)>(Count);
                for (int i = 0; i < _above.Count; i++) { add(_above.B[i], i); }
                for (int i = 0; i < _below.Count; i++) { add(_below.B[i], ~i); }
                return list;

                void add(Guid id, int i)
                {
                    var pin = FindPin(id);
                    if (pin != null) { list.Add((pin, i)); }
                }
            }
        }

        /// <summary>
        /// Finds the first slot of the given type on either side and reports its encoded index even
        /// when that slot's pin no longer resolves. The return value says whether the pin is live,
        /// so a stale slot gives a valid index but false; index is -1 only when no slot has that
        /// type.
        /// </summary>
        public bool IsPinned(Guid pinTypeId, out int index)
        {
            for (int i = 0; i < _above.Count; i++)
            {
                if (_above.A[i] == pinTypeId)
                {
                    index = i;
                    return FindPin(_above.B[i]) != null;
                }
            }
            for (int i = 0; i < _below.Count; i++)
            {
                if (_below.A[i] == pinTypeId)
                {
                    index = ~i;
                    return FindPin(_below.B[i]) != null;
                }
            }
            index = -1;
            return false;
        }

        /// <summary>
        /// Matches on instance id rather than type. A matching slot only counts as pinned when
        /// BothAgree also holds, so a slot whose pin now targets another object returns false with
        /// its index set.
        /// </summary>
        public bool IsPinned(IPin pin, out int index)
        {
            for (int i = 0; i < _above.Count; i++)
            {
                if (_above.B[i] == pin.InstanceId)
                {
                    index = i;
                    return BothAgree(pin, Object);
                }
            }
            for (int i = 0; i < _below.Count; i++)
            {
                if (_below.B[i] == pin.InstanceId)
                {
                    index = ~i;
                    return BothAgree(pin, Object);
                }
            }
            index = -1;
            return false;
        }

        /// <summary>
        /// Replaces each stored instance id that appears as a key in the map with the mapped id,
        /// keeping the slot's type id and position.
        /// </summary>
        internal void ApplyIdMap(Dictionary<Guid, Guid> map)
        {
            for (int i = 0; i < _above.Count; i++)
            {
                if (map.ContainsKey(_above.B[i])) { _above.Replace(i, _above.A[i], map[_above.B[i]]); }
            }

            for (int i = 0; i < _below.Count; i++)
            {
                if (map.ContainsKey(_below.B[i])) { _below.Replace(i, _below.A[i], map[_below.B[i]]); }
            }
        }

        /// <summary>Occurs when <see cref="Pin(IPin, IDocumentObject, int, ActionList)"/> has completed and the pin has been properly added to this collection.</summary>
        public event EventHandler<PinEventArgs> PinAdded;
        /// <summary>Occurs when <see cref="Unpin(IPin, ActionList)"/> has completed and the pin has been removed from this collection.</summary>
        public event EventHandler<PinEventArgs> PinRemoved;

        /// <summary>
        /// Both lists append to the same actions list, above entries first, so a caller can see
        /// every change made.
        /// </summary>
        internal void Repair(PinRepair methods, List<(PinRepair, Guid, Guid)> actions)
        {
            Repair(_above, methods, actions);
            Repair(_below, methods, actions);
        }
        /// <summary>
        /// Walks backwards so that removing slot i does not shift the slots still to be checked. A
        /// missing pin is forgotten. A pin with no target is divorced when DivorceFreePins is set
        /// and married otherwise. A pin whose target is another cushion that really holds it is
        /// divorced; otherwise it is married back to this owner. Targets that do not resolve to an
        /// IPinCushion are left alone.
        /// </summary>
        void Repair(DualArray<Guid, Guid> array, PinRepair methods, List<(PinRepair, Guid, Guid)> actions)
        {
            // Without a document no pin can be looked up, so nothing is changed or recorded.
            var document = Object.Document;
            if (document == null) { return; }
            for (int i = array.Count - 1; i >= 0; i--)
            {
                if (!(document.Objects.Find(array.B[i]) is IPin pin))
                {
                    forgetMissing(i);
                }
                else if (pin.PinningTarget != Object.InstanceId)
                {
                    if (pin.PinningTarget == Guid.Empty)
                    {
                        if (methods.HasFlag(PinRepair.DivorceFreePins)) { divorceFreePin(i, pin); }
                        else { marryFreePin(pin); }
                    }
                    else if (document.Objects.Find(pin.PinningTarget) is IPinCushion obj)
                    {
                        // IsPinned on the other cushion returns true only if BothAgree holds
                        // there, which means that cushion legitimately owns the pin.
                        if (obj.Pins.IsPinned(pin, out var _))
                        {
                            divorceTakenPin(i, pin);
                        }
                        else { marryFreePin(pin); }
                    }
                }
            }

            // Each helper records a (method, pin id, owner id) tuple and changes anything only
            // when its own flag is set in methods, so a disabled repair leaves the slot as it is.
            void divorceFreePin(int i, IPin p)
            {
                if (methods.HasFlag(PinRepair.DivorceFreePins))
                {
                    actions.Add((PinRepair.DivorceFreePins, p.InstanceId, Object.InstanceId));
                    array.Remove(i);
                }
            }
            void divorceTakenPin(int i, IPin p)
            {
                if (methods.HasFlag(PinRepair.DivorceTakenPins))
                {
                    actions.Add((PinRepair.DivorceTakenPins, p.InstanceId, Object.InstanceId));
                    array.Remove(i);
                }
            }
            // Marrying keeps the slot and points the pin's PinningTarget back at this owner, which
            // restores the two-way link that BothAgree checks.
            void marryFreePin(IPin p)
            {
                if (methods.HasFlag(PinRepair.MarryFreePins))
                {
                    actions.Add((PinRepair.MarryFreePins, p.InstanceId, Object.InstanceId));
                    p.PinningTarget = Object.InstanceId;
                }
            }
            void forgetMissing(int i)
            {
                if (methods.HasFlag(PinRepair.ForgetMissingPartners))
                {
                    actions.Add((PinRepair.ForgetMissingPartners, array.B[i], Object.InstanceId));
                    array.Remove(i);
                }
            }
        }

        /// <summary>
        /// Resolves <see cref="IPin.PinTypeId"/> exposed by the <see cref="IPinCushion.SupportedPins"/> contract.
        /// To gain deterministic stable results, resolves pin ids outwards starting at the IPinCushion object.
        /// The heirarchy of expansion: objects, contained in containing groups, contained on page, then parent (maybe) document pin
        /// </summary>
        /// <returns>Array of <see cref="IParameter"/> from <see cref="IPinCushion.SupportedPins"/></returns>

        public IParameter[] ResolvePins()
        {
            // The list of supported type ids is consumed as matches are found, so each supported
            // type is filled at most once, by the nearest pin found.
            var remainingIds = new List<Guid>(((IPinCushion)Object).SupportedPins);
            List<IParameter> pinList = new List<IParameter>();
            ResolvePins(pinList, remainingIds);
            return pinList.ToArray();
        }

        /// <summary>
        /// Fills pinList in search order: direct pins, then the groups containing the owner level
        /// by level outward, then the document's pins, then the parent document's owning object.
        /// The recursive call shares the same two lists, so ids already found are not searched
        /// again.
        /// </summary>
        void ResolvePins(List<IParameter> pinList, List<Guid> remainingIds)
        {
            // Linear search of the remaining ids; on a match with remove set, the id is taken out,
            // so later matches of the same type are ignored.
            bool IsSupported(Guid id, bool remove)
            {
                for (int i = 0; i < remainingIds.Count; i++)
                {
                    if (remainingIds[i] == id)
                    {
                        if (remove) { remainingIds.RemoveAt(i); }
                        return true;
                    }
                }
                return false;
            }
            // Accepts only pins that are enabled IParameters of a still-wanted type, and stops
            // early once every supported type has been found. It returns whether anything was
            // added.
            bool HarvestPins(IEnumerable<IPin> p)
            {
                bool found = false;
                foreach (var pin in p)
                {
                    if (pin is IParameter par && par.Activity == ObjectActivity.Enabled && IsSupported(pin.PinTypeId, true))
                    {
                        found = true;
                        pinList.Add(par);
                        if (remainingIds.Count == 0) { break; }
                    }
                }

                return found;
            }

            // Start with IPinCushion object directly pinned to.
            if (HarvestPins(AboveAndBelow))
            {
                if (remainingIds.Count == 0) { return; } // all done
            }

            var document = Object.Document;
            if (document == null) { return; } // give up

            // To resolve the remaining pins, work outwards from the item to document
            var containingGroupIds = new List<Guid>() { Object.InstanceId };
            // Each pass replaces the set with the groups that contain the current set, starting
            // from the owner itself, so nearer groups are searched before the groups that enclose
            // them; the loop ends when a level has no containing groups.
            while (containingGroupIds.Count > 0) // expand the set of containing groups
            {
                var at = new List<Guid>();
                foreach (var id in containingGroupIds)
                {
                    foreach (var group in document.Objects.ContainingGroups(id))
                    {
                        var pins = group.Pins;
                        // A group's own pin list is searched just like the owner's, skipping
                        // groups whose Count shows no live pins.
                        if (pins.Count > 0 && HarvestPins(pins.AboveAndBelow))
                        {
                            if (remainingIds.Count == 0) { return; } // all done
                        }

                        at.Add(group.InstanceId);
                    }
                }

                containingGroupIds = at;
            }

            // After all enclosing groups, pins registered with the document are considered.
            if (HarvestPins(document.Objects.Pins))
            {
                if (remainingIds.Count == 0) { return; } // all done
            }

            var parent = document.Parent;
            if (parent != null)
            {
                // Pins still unresolved are looked for from the object that hosts the parent
                // document, which repeats the whole outward search one document level up.
                if (parent.ParentObject is IPinCushion pc) { pc.Pins.ResolvePins(pinList, remainingIds); }
            }
        }

        /// <summary>
        /// Searches in the same outward order as ResolvePins but stops at the first enabled
        /// IParameter whose PinTypeId equals pinId. It does not continue into a parent document,
        /// and pin is null when nothing matches.
        /// </summary>
        public void GetPin(Guid pinId, out IParameter pin)
        {
            // First, look at directly attached pins for a match on pin type id.
            if (find(AboveAndBelow, out pin)) { return; }

            // Second, look outwards from the owning object
            var document = Object.Document;
            if (document != null)
            {
                // Expand the search through the heirarchy of enclosing groups
                var containingGroupIds = new List<Guid>() { Object.InstanceId };
                // The group id is queued before its pins are checked, so the next level would
                // still be built from it, but a match returns at once.
                while (containingGroupIds.Count > 0) // expand the set of containing groups
                {
                    var at = new List<Guid>();
                    foreach (var id in containingGroupIds)
                    {
                        foreach (var group in document.Objects.ContainingGroups(id))
                        {
                            at.Add(group.InstanceId);
                            if (find(group.Pins.AboveAndBelow, out pin)) { return; }
                        }
                    }

                    containingGroupIds = at;
                }

                // Lastly, look at document
                if (find(document.Objects.Pins, out pin)) { return; }
            }

            // The pin was not found.
            pin = null;
            return;

            // Shared matcher for every stage: it returns the first candidate that is an enabled
            // IParameter of the requested type.
            bool find(IEnumerable<IPin> γ, out IParameter π)
            {
                foreach (var candidate in γ)
                {
                    if (candidate is IParameter par && par.Activity == ObjectActivity.Enabled && candidate.PinTypeId == pinId)
                    {
                        π = par;
                        return true;
                    }
                }
                π = null;
                return false;
            }
        }

        /// <summary>
        /// Looks up the nearest DisplayGradientPin through GetPin and computes it under a call
        /// stack holding only the owner. It fails with a null tree when no such pin is found, and
        /// otherwise succeeds only if the computed data yields a tree.
        /// </summary>
        public bool GetTree(Solution solution, Guid pinId, out IParameter pin, out ITree tree)
        {
            // First look for a 'DisplayGradientPin' preview pin
            GetPin(Standard.DisplayGradientPin.Id, out pin);
            if (pin == null)
            {
                tree = null; // there's no preview pin at all
                return false;
            }

            // Compute, and we *must* be able to find a tree
            // NOTE: the goal here is to find in UI previews, etc... hence the callstack created.
            var data = pin.Compute(solution, CallStack.Empty + Object);

            // Get the tree
            tree = data.Tree();
            return tree != null;
        }
        /// <summary>
        /// Typed variant: it succeeds only when the found pin is an IParameter&lt;T&gt; and its
        /// computed tree is a Tree&lt;T&gt;; in every other case both outputs are null.
        /// </summary>
        public bool GetTree<T>(Solution solution, Guid pinId, out IParameter<T> pin, out Tree<T> tree)
        {
            // First look for a 'DisplayGradientPin' preview pin
            GetPin(Standard.DisplayGradientPin.Id, out var p);
            if (p is IParameter<T> par)
            {
                // Compute, and we *must* be able to find a tree
                // NOTE: the goal here is to find in UI previews, etc... hence the callstack created.
                var data = par.Compute(solution, CallStack.Empty + Object);
                var t = data.Tree() as Tree<T>;

                // Get the tree
                if (t != null)
                {
                    pin = par;
                    tree = t;
                    return true;
                }
            }
            pin = null;
            tree = null;
            return false;
        }

        /// <summary>
        /// Compatibility means the object is a pin cushion whose SupportedPins list contains the
        /// pin's type id; objects that are not cushions are never compatible.
        /// </summary>
        public static bool IsCompatibleWith(IPin pin, IDocumentObject obj)
        {
            if (obj is IPinCushion object2)
            {
                var ids = object2.SupportedPins;
                foreach (var id in ids)
                {
                    if (id == pin.PinTypeId) { return true; }
                }
            }
            return false;
        }

        /// <summary>
        /// A compatible pin can be attached when the object has no slots at all, when no live pin
        /// of that type is attached, or when the live pin of that type is this very pin. A stale
        /// slot of the same type does not block it, because IsPinned reports false for it.
        /// </summary>
        public static bool CanBeAttachedTo(IPin pin, IDocumentObject obj)
        {
            if (IsCompatibleWith(pin, obj))
            {
                var pins = ((IPinCushion)obj).Pins;
                if (pins._above.Count + pins._below.Count == 0) { return true; }
                if (!pins.IsPinned(pin.PinTypeId, out var existingIndex)) { return true; }
                return pins[existingIndex] == pin.InstanceId;
            }
            return false;
        }

        /// <summary>
        /// The document argument, when given, is used in place of pin.Document for the lookup.
        /// </summary>
        public static IDocumentObject FindObject(IPin pin, Document document = null)
        {
            var target = pin.PinningTarget;
            if (target == Guid.Empty) { return null; }
            var doc = document ?? pin.Document;
            if (doc == null) { return null; }
            return doc.Objects.Find(target);
        }

        public static bool Unpin(IPin pin, ActionList undo) => Unpin(pin, true, undo);
        /// <summary>
        /// Returns false without other changes when the pin has no target, the target is missing or
        /// not a cushion, or the cushion does not agree it holds the pin.
        /// </summary>
        static bool Unpin(IPin pin, bool expireObject, ActionList actions)
        {
            try
            {
                var id = pin.PinningTarget;
                if (id == Guid.Empty) { return false; }
                var obj = pin.Document?.Objects.Find(id);
                if (obj == null) { return false; }

                if (obj is IPinCushion object2)
                {
                    var pins = object2.Pins;
                    if (pins == null) { return false; }
                    // Lookup is by instance id, so the slot removed is this pin's own slot.
                    if (!pins.IsPinned(pin, out var index)) { return false; }
                    // The detach action is recorded with the encoded slot index before the slot is
                    // removed, so it describes where the pin sat.
                    actions?.Add(new PinDetachAction(pin.InstanceId, id, index));
                    // Decodes the index: -1 removes below slot 0.
                    if (index >= 0) { pins._above.Remove(index); }
                    else { pins._below.Remove(~index); }
                    pin.PinningTarget = Guid.Empty;
                    pin.PinAttributes.StackShape = PinStackShape.None;
                    pins.PinRemoved?.Invoke(pins, new PinEventArgs(pin, index));
                    // The internal move path in Pin passes false here so the object is not expired
                    // twice during a move, while the layout is refreshed in every case.
                    if (expireObject)
                    {
                        if (obj is GroupObject group) { group.ExpireDueToPin(pin.PinTypeId); }
                        obj.Expire();
                    }
                    obj.Attributes.InvalidateLayout();
                    return true;
                }

                return false;
            }
            finally
            {
                // Runs on every exit, including the early false returns and exceptions, so a pin
                // always ends up detached from its side of the link even when the cushion's list
                // was not touched.
                pin.PinningTarget = Guid.Empty;
                pin.PinAttributes.StackShape = PinStackShape.None;
            }
        }

        /// <summary>Attach an interactive widget to an object.</summary>
        public static bool Pin(IPin pin, IDocumentObject obj, int index, ActionList undo) => Pin(pin, obj, index, true, undo);
        /// <summary>
        /// Throws when the pin cannot be attached. The return value is true only for a fresh
        /// attachment; a pin already attached here returns false even when it has just been moved
        /// to another slot.
        /// </summary>
        static bool Pin(IPin pin, IDocumentObject obj, int index, bool expireObject, ActionList actions)
        {
            if (!CanBeAttachedTo(pin, obj))
            {
                throw new InvalidOperationException($"The pin '{pin.PinAttributes.Owner.Nomen.Name}' cannot be attached to the object '{obj.Nomen.Name}'.");
            }

            var pins = ((IPinCushion)obj).Pins;
            // IsPinned by type succeeds only for a live pin, so this branch handles a live pin of
            // the same type already on this object.
            if (pins.IsPinned(pin.PinTypeId, out var existingIndex))
            {
                if (pins[existingIndex] == pin.InstanceId)
                {
                    // Moving within the same object is done as an unpin followed by a re-pin, both
                    // with expiry turned off; the re-pin then takes the fresh-attach path, because
                    // Unpin has cleared PinningTarget.
                    if (index != existingIndex)
                    {
                        Unpin(pin, false, actions); // detach from previous location, don't expire object we're moving into
                        Pin(pin, obj, index, false, actions); // attach to new location, don't expire the old location
                    }
                    return false;
                }
                else if (obj.Document?.Objects.Find(pins[existingIndex]) is IPin)
                {
                    // Only one live pin of each type may sit on an object.
                    throw new ArgumentException($"Another pin with this same type id is already attached to object '{obj.Nomen.Name}'.");
                }

                // Connected pin was a 'ghost', so just clear the pin info so it will be replaced
                if (existingIndex >= 0)
                {
                    pins._above.A[existingIndex] = Guid.Empty;
                    pins._above.B[existingIndex] = Guid.Empty;
                }
                else
                {
                    pins._below.A[~existingIndex] = Guid.Empty;
                    pins._below.B[~existingIndex] = Guid.Empty;
                }

                // To preserve user data, do not replace, instead insert as a choice
            }

            // If connecting to a new object, disconnect from old one
            if (pin.PinningTarget != Guid.Empty) { Unpin(pin, actions); }

            // Connect to stated location
            actions?.Add(new PinAttachAction(pin.InstanceId, obj.InstanceId, index));

            // A non-negative index goes above. Clip with 0 and the current count keeps the slot
            // inside the list, where Count means append; for example, index 7 with two pins above
            // inserts at slot 2.
            if (index >= 0)
            {
                index = index.Clip(0, pins._above.Count);
                pins._above.Insert(index, pin.PinTypeId, pin.InstanceId);
                pins.PinAdded?.Invoke(pins, new PinEventArgs(pin, index));
            }
            else
            {
                // A negative index is decoded, kept within the below list and inserted there, and
                // the event gets it encoded again; -5 with one pin below becomes slot 1, reported
                // as -2.
                index = (~index).Clip(0, pins._below.Count);
                pins._below.Insert(index, pin.PinTypeId, pin.InstanceId);
                pins.PinAdded?.Invoke(pins, new PinEventArgs(pin, ~index));
            }

            // Setting the target after inserting completes the two-way link that BothAgree and
            // Repair check, and the Interior stack shape marks the pin as attached.
            pin.PinningTarget = obj.InstanceId;
            pin.PinAttributes.StackShape = PinStackShape.Interior;
            pin.PinAttributes.InvalidateLayout();
            obj.Attributes.InvalidateLayout();

            // Groups are told which pin type changed before the general expiry, matching Unpin.
            if (expireObject)
            {
                if (obj is GroupObject group) { group.ExpireDueToPin(pin.PinTypeId); }
                obj.Expire();
            }
            return true;
        }

        /// <summary>
        /// Yields candidate drop rectangles 20 units high, stacked outward from the object's top
        /// and bottom edges, one more per side than the number of live pins there, so a pin can
        /// also be dropped at either end. The dragged pin's own slot is not counted. For example,
        /// with two live pins above and a top edge at y 100, the slots start at y 80, 60 and 40,
        /// with indices 0, 1 and 2.
        /// </summary>
        public static IEnumerable<(RectangleF, int)> GetInsertionSlots(IDocumentObject obj, IPin pin)
        {
            if (!CanBeAttachedTo(pin, obj)) { yield break; } // pin not compatible with object
            int height = 20;
            var pins = ((IPinCushion)obj).Pins;
            int above = pins.AboveCount;
            int below = pins.BelowCount;

            // Exclude existing position of this pin from the list of possible locations
            if (above > 0 && pins._above.ContainsB(pin.InstanceId)) { above--; }
            if (below > 0 && pins._below.ContainsB(pin.InstanceId)) { below--; }

            var bounds = obj.Attributes.Bounds;
            // Above slot i sits (i + 1) heights over the top edge, so slot 0 touches the object.
            for (int i = 0; i <= above; i++)
            {
                var b = new RectangleF(bounds.X, bounds.Y - (i + 1) * height, bounds.Width, height);
                yield return (b, i);
            }
            // Below slots start at the bottom edge and carry complemented indices, so the first
            // one is -1.
            for (int i = 0; i <= below; i++)
            {
                var b = new RectangleF(bounds.X, bounds.Bottom + i * height, bounds.Width, height);
                yield return (b, ~i);
            }
        }

        /// <summary>
        /// Find an insertion point for a pin at a specific location in a document.
        /// </summary>
        internal static bool FindPinInsertion(Document doc, PointF at, IPin pin, out (IDocumentObject obj, int index) locus)
        {
            // On failure locus keeps its default value, a null object and index 0.
            locus = default;
            if (doc == null) { return false; }
            // Objects are tested in Backwards order and the first cushion with a slot under the
            // point wins, so where objects overlap the order of this enumeration decides which one
            // gets the pin.
            foreach (var irrelevant in doc.Objects.Backwards) // only need to test IPinCushion
            {
                if (!(irrelevant is IPinCushion)) { continue; }
                if (FindPinInsertion(irrelevant, at, pin, out var index))
                {
                    locus = (irrelevant, index);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Find an insertion point for a pin at a specific location within a component.
        /// </summary>
        internal static bool FindPinInsertion(IDocumentObject obj, PointF at, IPin pin, out int index)
        {
            // All slots span exactly the object's width, so a point outside that horizontal range
            // cannot hit any slot and is rejected before the slots are built.
            var bounds = obj.Attributes.Bounds;
            if (at.X < bounds.Left || at.X > bounds.Right)
            {
                index = -1;
                return false;
            }

            // Returns the first slot rectangle that contains the point, using the same encoded
            // index that Pin expects; objects the pin cannot attach to yield no slots and return
            // false with index -1.
            foreach (var slot in GetInsertionSlots(obj, pin))
            {
                var b = slot.Item1;
                if (b.Contains(at))
                {
                    index = slot.Item2;
                    return true;
                }
            }

            index = -1;
            return false;
        }


    }
}
