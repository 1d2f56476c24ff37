using System;
using System.Collections;
using System.Collections.Generic;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Doc
{
  /// <summary>
  /// Interface to expose the connections of an object to other objects,
  /// in terms of the guide that defines that assoications.
  /// </summary>
  public interface IObjectConnectivity
  {
    /// <summary>
    /// Gets the reference to the object that owns these connections.
    /// </summary>
    Guid Owner { get; }

    /// <summary>
    /// Gets the number of connections entering this object.
    /// </summary>
    int InputCount { get; }

    /// <summary>
    /// Gets the number of connections exiting this object.
    /// </summary>
    int OutputCount { get; }

    /// <summary>
    /// Gets the ID of the <see cref="InstanceId"/> of the object on the other end of the connection
    /// at the <paramref name="index"/> on this object's input.
    /// </summary>
    Guid Input(int index);

    /// <summary>
    /// Gets the ID of the <see cref="InstanceId"/> of the object on the other end of the connection
    /// at the <paramref name="index"/> on this object's output.
    /// </summary>
    Guid Output(int index);

    /// <summary>
    /// Gets the IDs of <see cref="InstanceId"/> of the object on the other end of the connection for each connection.
    /// This collection may include nulled references (see <see cref="Guid.Empty"/>)
    /// </summary>
    IEnumerable<Guid> Inputs { get; }

    /// <summary>
    /// Gets the IDs of <see cref="InstanceId"/> of the object on the other end of the connection for each connection.
    /// This collection may include nulled references (see <see cref="Guid.Empty"/>).
    /// </summary>
    IEnumerable<Guid> Outputs { get; }

  }
}
