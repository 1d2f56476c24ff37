/*
 * Supplies two abstract parameter bases, one untyped and one generic over T, that implement
 * IBakeAware in the same way. A parameter counts as bakeable only when its current data tree
 * exists and holds at least one item. Baking passes that tree and the update mode to the
 * BakeContext and returns the strings it produces.
 */
#pragma warning disable CS0618

using Grasshopper.Bake;
using Grasshopper.Data;
using GrasshopperIO;

namespace Grasshopper.Parameters {

  public abstract class BakeAwareParameter : Parameter, IBakeAware {
    public BakeAwareParameter (UI.Nomen nomen, Access access = Access.Tree)
      : base (nomen, access) { }

    public BakeAwareParameter (string name, string userName, string info, Access access = Access.Tree)
      : base (name, userName, info, access) { }

    public BakeAwareParameter (IReader reader)
      : base (reader) { }

    /// <summary>
    /// Both a null tree and a tree with zero items give false; subclasses may override this to add
    /// further conditions.
    /// </summary>
    public virtual bool BakeCapable {
      get {
        var tree = State.Data.Tree ();
        if (tree == null)
          return false;
        if (tree.ItemCount == 0)
          return false;
        return true;
      }
    }

    /// <summary>
    /// Does not check BakeCapable itself, so whatever tree the state holds, even an empty one, goes
    /// to context.BakeTree.
    /// </summary>
    public string[] BakeShapes (BakeContext context, BakeUpdateMode mode) {
      return context.BakeTree (State?.Data.Tree (), mode);
    }
  }


  public abstract class BakeAwareParameter<T> : Parameter<T>, IBakeAware {

    public BakeAwareParameter (UI.Nomen nomen, Access access = Access.Tree) 
      : base (nomen, access) { }

    public BakeAwareParameter (string name, string userName, string info, Access access = Access.Tree) 
      : base (name, userName, info, access) { }

    public BakeAwareParameter (IReader reader) 
      : base (reader) { }

    /// <summary>
    /// Same rule as the untyped base: no tree or an empty tree means nothing to bake.
    /// </summary>
    public virtual bool BakeCapable {
      get {
        var tree = State.Data.Tree ();
        if (tree == null)
          return false;
        if (tree.ItemCount == 0)
          return false;
        return true;
      }
    }

    public string[] BakeShapes (BakeContext context, BakeUpdateMode mode) {
      return context.BakeTree (State?.Data.Tree (), mode);
    }
  }
}
