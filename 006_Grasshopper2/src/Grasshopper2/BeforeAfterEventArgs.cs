/*
 * Event data carrying an owner along with the old and new values of a change.
 */
using System;

#pragma warning disable CA1002

namespace Grasshopper2;


public class BeforeAfterEventArgs<TOwner, TData> : EventArgs
{
    public BeforeAfterEventArgs(TOwner owner, TData before, TData after)
    {
        // Owner must be non-null, while Old and New may be null.
        Owner = owner ?? throw new ArgumentNullException(nameof(owner));
        Old = before;
        New = after;
    }
    public TOwner Owner { get; }

    public TData Old { get; }
    public TData New { get; }
}
