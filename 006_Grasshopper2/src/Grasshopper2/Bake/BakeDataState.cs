using System;

namespace Grasshopper2.Bake
{
  /// <summary>
  /// Describes the state of the persistent data the Grasshopper object has
  /// created.
  /// <para>There are three basic elements to this description: Validity, Expiration,
  /// and Divorce.  Missing or invalid data is bad - you should notify the user.
  /// Expired data hasn't been recalculated for some reason or another, and is
  /// going to be invalid shortly.  Divorced data is data for which no mechanism
  /// is present to ensure proper validity and expiration.</para>
  /// </summary>
  [Flags]
  public enum BakeDataState
  {
    /// <summary>No state could be determined.
    /// </summary>
    None = 0,

    /// <summary>There is no data, or the data is invalid and can't be used.
    /// </summary>
    Invalid = (1 << 0),

    /// <summary>The data is valid and ready for use.
    /// </summary>
    Valid = (1 << 1),

    /// <summary>The data is expired and will need to be recalculated.
    /// </summary>
    Expired = (1 << 2),

    /// <summary>The data has been divorced from its parent and cannot be updated.
    /// </summary>
    Divorced = (1 << 3)
  }
}
