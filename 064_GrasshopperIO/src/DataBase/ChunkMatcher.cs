using System.Collections.Generic;
using System.Linq;

namespace GrasshopperIO.DataBase
{
  /// <summary>
  /// Can be used to provide additional filtering on "duplicate" sub-chunks within the database.
  /// Methods in this class are called during the JoinChunk method as well as when a database is added to a GHFile.
  /// </summary>
  public abstract class ChunkMatcher
  {
    /// <summary>
    /// A method to find matching children between a base, and a collection of child chunks.
    /// This method is used when 2 databases are combined, as well as when a key collection is updated.
    /// </summary>
    /// <param name="baseChunk">The base chunk, this is the new chunk that should be joined with the appropriate child chunks.</param>
    /// <param name="potentialMatches">Child chunks from the base set that might match, typically they have the same name or serve the same general purpose.</param>
    /// <param name="matchingIndex">If a match is found, this is it's index in the potential matches.</param>
    /// <returns>True if a match was found, false otherwise.</returns>
    public virtual bool Find(Chunk baseChunk, IReadOnlyList<Chunk> potentialMatches, out int matchingIndex)
    {
      // Overrides can narrow matching beyond the location comparison that the default makes.
      return FindDefault(baseChunk, potentialMatches, out matchingIndex);
    }
    internal static bool FindDefault(Chunk baseChunk, IReadOnlyList<Chunk> potentialMatches, out int matchingIndex)
    { 
      // Returns the first chunk with an equal location, so later chunks at the same location are
      // never reported.
      for (int i=0; i<potentialMatches.Count; i++)
      {
        if (baseChunk.Location == potentialMatches[i].Location)
        {
          matchingIndex = i;
          return true;
        }
      }
      // No match still returns true, with an index of -1, so callers must check the index rather
      // than the result alone.
      matchingIndex = -1;
      return true;// Returning true here, since we're overwriting child chunks with the same chunk path;
    }
  }
}
