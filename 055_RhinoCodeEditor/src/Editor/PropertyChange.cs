using System;
using System.Linq;

namespace RhinoCodeEditor.Editor;

/// <summary>
/// TScope must have ulong as its underlying type. Unboxing 0UL or ulong.MaxValue into an enum with
/// another underlying type throws, so construction fails.
/// </summary>
internal abstract class PropertyChange<TScope> where TScope : Enum
{
    /// <summary>
    /// All possible <see cref="TScope">TScope</see> values.
    /// </summary>
    private readonly TScope[] _values =
        Enum.GetValues(typeof(TScope))
            .Cast<TScope>()
            .ToArray();
    
    /// <summary>
    /// Indicates that the change has no scope.
    /// </summary>
    private readonly TScope _noneScope = (TScope) (object) 0UL;
    
    /// <summary>
    /// Indicates that the change triggers on any scope.
    /// </summary>
    private readonly TScope _anyScope = (TScope) (object) ulong.MaxValue;

    /// <summary>
    /// The current scope of the change. 
    /// </summary>
    public abstract TScope Scope { get; protected set; }
    
    /// <summary>
    /// Changes the current scope of the change. 
    /// </summary>
    public abstract void SetScope(TScope scope);

    /// <summary>
    /// Unique identifier of this change.
    /// </summary>
    public Guid Id { get; protected set; }

    /// <summary>
    /// This calls the abstract Scope setter before the derived constructor body runs. A subclass
    /// can set a starting scope after it.
    /// </summary>
    public PropertyChange() => Reset();

    /// <summary>
    /// Indicates that this change is for the given scope.
    /// </summary>
    public virtual bool HasScope(TScope scope)
    {
        // A query that includes Any matches even when this change's own Scope is None.
        if (scope.HasFlag(_anyScope))
            return true;
        
        foreach (var x in _values)
        {
            // None has no bits, and HasFlag(0) is always true, so it would match every query.
            if (x.Equals(_noneScope))
                continue;

            // Matches when one named flag is set in both the query and Scope.
            if (scope.HasFlag(x))
                if (Scope.HasFlag(x))
                    return true;
        }
        
        return false;
    }

    /// <summary>
    /// Resets to a default state.
    /// </summary>
    public virtual void Reset()
    {
        // Each reset gets a new Id, so consumers can tell a reused change object from the earlier
        // one.
        Id = Guid.NewGuid();
        Scope = _noneScope;
    }
}
