using System;
using System.Collections.Generic;
using System.Linq;
using GrasshopperIO;

using Grasshopper2.SpecialObjects;

#nullable enable

namespace Grasshopper2.Doc
{
  /// <summary>
  /// Defines a group of objects.
  /// </summary>
  public sealed class ConnectiveGroup : ConnectiveObject
  {
    /// <summary>
    /// Create a new connective group object.
    /// </summary>
    /// <param name="owner">Group connectivity.</param>
    /// <param name="id">Group instance identifier.</param>
    /// <param name="inputs">Group input parameter id collection.</param>
    /// <param name="outputs">Group output parameter id collection.</param>
    /// <param name="pins">Group pin parameter id collection.</param>
    /// <param name="contents">Group contents id collection.</param>
    public ConnectiveGroup
    (
      Connectivity owner,
      Guid id,
      Guid[]? inputs,
      Guid[]? outputs,
      Guid[]? pins,
      Guid[]? contents
    )
    : base
    (
      owner,
      $"Group, {id}",
      GrasshopperIO.IO.GetIoId(typeof(GroupObject), false),
      id,
      inputs,
      outputs,
      pins
    )
    {
      // Null contents become an empty array, so Contents is never null.
      Contents = contents ?? Array.Empty<Guid>();
    }

    /// <summary>
    /// Collection of component identifiers in the group.
    /// </summary>
    public IEnumerable<Guid> Contents { get; }

    /// <summary>
    /// True if the group has no pins.
    /// </summary>
    public bool IsInert => !Pins.Any();
  }
}
