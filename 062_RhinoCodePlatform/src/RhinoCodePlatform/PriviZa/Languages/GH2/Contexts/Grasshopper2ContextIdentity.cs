/*
 * Identifies a script execution context either by solution, with Index -1, or as one run among
 * several, e.g. index 2 of 5 is titled "Run Script (3 of 5)". Two such identities are ordered by
 * Index, and equality also needs a matching Index.
 */
using System;
using System.Linq;

using Grasshopper2.Doc;

using Rhino.Runtime.Code.Execution;

namespace RhinoCodePlatform.PriviZa.Languages.GH2.Contexts;

class Grasshopper2ContextIdentity : ContextIdentity
{
  public int Index
  {
    get;
  }
  
  public Grasshopper2ContextIdentity(SolutionId solutionId) : base($"Solution {solutionId}")
  {
    Index = -1;
  }
  
  public Grasshopper2ContextIdentity(int index, int iterations) : base($"Run Script ({index + 1} of {iterations})")
  {
    Index = index;
  }

  public override int CompareTo(ContextIdentity? other)
  {
    if (other is Grasshopper2ContextIdentity other2)
    {
      return Index.CompareTo(other2.Index);
    }
    return base.CompareTo(other);
  }

  public override bool Equals(ContextIdentity? other)
  {
    if (other is Grasshopper2ContextIdentity other2)
    {
      return base.Equals(other) && Index.Equals(other2.Index);
    }
    return base.Equals(other);
  }
}
