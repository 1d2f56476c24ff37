/*
 * Holds a list of context identities that callers add to, remove from, test for membership, or
 * clear with Reset, each acting directly on the underlying list aspect items.
 */
using System;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Execution;

namespace Rhino.Runtime.Code.Editor.Models
{
    public class ContextIdentityGroup : ListAspect<ContextIdentity>
    {
        public ContextIdentityGroup() { }

        public bool Contains(ContextIdentity contextId) => m_items.Contains(contextId);

        public void Add(ContextIdentity contextId) => m_items.Add(contextId);
        public void Remove(ContextIdentity contextId) => m_items.Remove(contextId);
        public void Reset() => m_items.RemoveAny();
    }
}
