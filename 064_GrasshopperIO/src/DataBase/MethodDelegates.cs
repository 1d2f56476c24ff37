using System.Linq;

namespace GrasshopperIO.DataBase
{
  /// <summary>
  /// Represents a method that is called at every single chunk, at every single level, of the tree.
  /// </summary>
  /// <param name="chunk">The current chunk.</param>
  /// <param name="parentToken">Any state information tokens from the current parent.</param>
  /// <param name="childToken">An optional token can be provided (out variable) if an update of the tokens are required for the child chunks.</param>
  /// <returns>True if the method should recurse further into the tree, false if the current branch should be aborted.</returns>
  public delegate bool ChunkMethod(Chunk chunk, object parentToken, out object childToken);
  /// <summary>
  /// Represents a method that is called for every single value entry in the database hierarchy.
  /// </summary>
  /// <param name="entry">Entry being iterated.</param>
  /// <param name="parentToken">Any state information tokens from the current parent chunk.</param>
  public delegate void EntryMethod(Entry entry, object parentToken);
}
