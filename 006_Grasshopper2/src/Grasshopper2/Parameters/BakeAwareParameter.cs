/*
 * Two abstract parameter bases, one untyped and one generic over the item type, add the same bake
 * support to a parameter. BakeCapable reports whether the parameter's current state holds a data
 * tree with at least one item. BakeShapes hands that same tree and the chosen update mode to the
 * given BakeContext and returns the strings BakeTree produces. The classes share no state, and
 * each reads its own State on every call.
 */
using Grasshopper2.Bake;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using GrasshopperIO;
using System;

namespace Grasshopper2.Parameters
{
  public abstract class BakeAwareParameter : Parameter, IBakeAware
  {
    #region constructors
    public BakeAwareParameter(UI.Nomen nomen, Access access = Access.Tree)
      : base(nomen, access)
    {
    }
    public BakeAwareParameter(string name, string userName, string info, Access access = Access.Tree)
      : base(name, userName, info, access)
    {
    }
    public BakeAwareParameter(IReader reader)
      : base(reader)
    {
    }
    #endregion

    #region properties
    /// <summary>
    /// False when State.Data.Tree() yields no tree or a tree with zero items. It is virtual, so a
    /// subclass can add its own conditions.
    /// </summary>
    public virtual Boolean BakeCapable
    {
      get
      {
        var tree = State.Data.Tree();
        if (tree is null) return false;
        if (tree.ItemCount == 0) return false;
        return true;
      }
    }
    #endregion

    #region methods
    public String[] BakeShapes(BakeContext context, BakeUpdateMode mode)
    {
      // A null State passes a null tree to BakeTree instead of throwing here.
      return context.BakeTree(State?.Data.Tree(), mode);
    }
    #endregion
  }

  public abstract class BakeAwareParameter<T> : Parameter<T>, IBakeAware
  {
    #region constructors
    public BakeAwareParameter(UI.Nomen nomen, Access access = Access.Tree)
      : base(nomen, access)
    {
    }
    public BakeAwareParameter(string name, string userName, string info, Access access = Access.Tree)
      : base(name, userName, info, access)
    {
    }
    public BakeAwareParameter(IReader reader)
      : base(reader)
    {
    }
    #endregion

    #region properties
    /// <summary>
    /// Same rule as the untyped base: no tree or an empty tree means nothing can be baked.
    /// </summary>
    public virtual Boolean BakeCapable
    {
      get
      {
        var tree = State.Data.Tree();
        if (tree is null) return false;
        if (tree.ItemCount == 0) return false;
        return true;
      }
    }
    #endregion

    #region methods
    public String[] BakeShapes(BakeContext context, BakeUpdateMode mode)
    {
      return context.BakeTree(State?.Data.Tree(), mode);
    }
    #endregion
  }
}
