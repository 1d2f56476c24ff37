using System;
using System.Collections;
using System.Collections.Generic;

namespace ConstraintsUI.ConstraintsSDK
{
    /// <summary>
    /// Provides a list of ConstraintObjectIdentifier values.
    /// </summary>
    public class ConstraintObjectIdentifierList : IEnumerable<ConstraintObjectIdentifier>
    {
        /// <summary>
        /// Storage lives on the native side; this wrapper only forwards calls through the
        /// provider's list pointers and holds no copy of the identifiers.
        /// </summary>
        IConstraintObjectIdentifierListProvider provider;
        public ConstraintObjectIdentifierList(IConstraintObjectIdentifierListProvider provider)
        {
            this.provider = provider;
        }

        /// <summary>
        /// Returns the number of ConstraintObjectIdentifier objects in this list.
        /// </summary>
        public int Count
        {
            get
            {
                // A null provider acts as an empty list, so Count is zero, Add and Remove return
                // false and TryGet fails.
                if (provider != null)
                {
                    return UnsafeNativeMethods.ConstraintObjectIdentifierListCount(provider.ListConstPtr());
                }
                return 0;
            }
        }
        /// <summary>
        /// Adds a new ConstraintObjectIdentifier to the end of the list.
        /// There are no safeguards placed here to prevent duplicates from being
        /// added. If such validation logic is necessary, then it will be up to
        /// the user of this list to implement.
        /// </summary>
        /// <returns></returns>
        public bool Add(ConstraintObjectIdentifier identifier)
        {
            if (provider != null)
            {
                // The component index is passed by reference, so the identifier's ComponentIndex
                // field is handed to native code rather than a copy of it.
                UnsafeNativeMethods.ConstraintObjectIdentifierListAdd(provider.ListNonConstPtr(), identifier.ObjectId, ref identifier.ComponentIndex);
                return true;
            }
            return false;
        }

        public bool Remove(int index)
        {
            if (provider == null) return false;
            // The result of removing an out-of-range index is whatever the native call reports; no
            // range check is made here.
            return UnsafeNativeMethods.ConstraintObjectIdentifierListRemoveAt(provider.ListNonConstPtr(), index);
        }

        /// <summary>
        /// Access an identifier at the given index. Identifier passed to this
        /// function is not guaranteed to be valid on exit. Check the bool return
        /// value for success.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="identifier"></param>
        /// <returns></returns>
        public bool TryGet(int index, out ConstraintObjectIdentifier identifier)
        {
            if (provider != null)
            {
                // Both out values start as Empty and Unset so a failed native lookup never leaves
                // stale data in them.
                Guid objId = Guid.Empty;
                Rhino.Geometry.ComponentIndex cIndex = Rhino.Geometry.ComponentIndex.Unset;
                if (UnsafeNativeMethods.ConstraintObjectIdentifierListTryGetAtIndex(provider.ListConstPtr(), index, ref objId, ref cIndex))
                {
                    identifier = new ConstraintObjectIdentifier(objId, cIndex);
                    return true;
                }
            }
            // On failure the out value is always the Empty/Unset identifier, never a default
            // struct with a zero component index.
            identifier = new ConstraintObjectIdentifier(Guid.Empty, Rhino.Geometry.ComponentIndex.Unset);
            return false;
        }

        public IEnumerator<ConstraintObjectIdentifier> GetEnumerator()
        {
            // Count is read again on every pass, so items added or removed during enumeration
            // change how far the loop runs.
            for (int i = 0; i < Count; i++)
            {
                ConstraintObjectIdentifier constObjId;
                // Indices that fail to resolve are skipped, so the enumerator can yield fewer
                // items than Count.
                if (TryGet(i, out constObjId))
                {
                    yield return constObjId;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public ConstraintObjectIdentifier this[int index]
        {
            get
            {
                ConstraintObjectIdentifier constObjId;
                if (TryGet(index, out constObjId))
                {
                    return constObjId;
                }
                // The indexer never throws; a bad index returns ConstraintObjectIdentifier.Unset,
                // so callers must test for it.
                return ConstraintObjectIdentifier.Unset;
            }
        }
    }
}
