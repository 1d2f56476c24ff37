using Rhino.Runtime.Code.Execution;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Contexts
{
  /// <inheritdoc />
  /// <summary>
  /// Special context identity, that holds index of execution, for activities
  /// run during loops.
  /// </summary>
  public sealed class Grasshopper1ContextIdentity : ContextIdentity
  {
    /// <summary>
    /// Index of current execution, in loops, otherwise <c>-1</c>.
    /// </summary>
    public int Index { get; }

    public Grasshopper1ContextIdentity() : base("<scope>")
    {
      // -1 marks a run outside a loop.
      Index = -1;
    }

    public Grasshopper1ContextIdentity(string name, int index) : base(name)
    {
      Index = index;
    }

    /// <summary>
    /// The display name is one-based while Index is zero-based, for example index 0 of 3 shows as
    /// "Run Script (1 of 3)".
    /// </summary>
    public Grasshopper1ContextIdentity(int index, int iterations) : base($"Run Script ({index + 1} of {iterations})")
    {
      Index = index;
    }

    public override int CompareTo(ContextIdentity other)
    {
      // Identities of this type are ordered by Index, so loop runs sort by iteration order and not
      // by name.
      if( other is Grasshopper1ContextIdentity identity )
        return Index.CompareTo( identity.Index );

      return base.CompareTo( other );
    }
  }
}
