using System;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper.Doc
{
  /// <summary>
  /// Represents connectivity of a document object.
  /// </summary>
  public class ObjectConnectivity : IObjectConnectivity
  {
    /// <summary>
    /// One shared empty array serves every instance without connections. That is fine because the
    /// arrays are never written to.
    /// </summary>
    private static readonly Guid[] _empty = new Guid[0];
    private readonly Guid[] _in;
    private readonly Guid[] _out;

    /// <summary>
    /// Initializes an object with no connections.
    /// </summary>
    /// <param name="owner">Unique Id of document object owning this connectivity.</param>
    public ObjectConnectivity(Guid owner)
    {
      Owner = owner;
      _in = _empty;
      _out = _empty;
      InputCount = 0;
      OutputCount = 0;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ObjectConnectivity"/> class.
    /// </summary>
    /// <param name="owner">Unique Id of document object owning this connectivity.</param>
    /// <param name="inputs">Unique Ids of input objects that provide data for this object.</param>
    /// <param name="outputs">Unique Ids of output objects that receive data from this object.</param>
    public ObjectConnectivity(Guid owner, IEnumerable<Guid> inputs, IEnumerable<Guid> outputs)
    {
      Owner = owner;

      if (inputs is null) { _in = _empty; } else { _in = inputs.ToArray(); }
      if (outputs is null) { _out = _empty; } else { _out = outputs.ToArray(); }

      InputCount = _in.Length;
      OutputCount = _out.Length;
    }

    /// <summary>
    ///  Gets the unique ID of the object owning this data.
    /// </summary>
    public Guid Owner { get; }

    /// <summary>
    /// Gets the number of items connected as inputs to this object
    /// </summary>
    public int InputCount { get; }

    /// <summary>
    /// Gets the number of items connected as outputs from this object
    /// </summary>
    public int OutputCount { get; }

    /// <summary>
    /// Gets the unique IDs of the objects providing input data to this object
    /// </summary>
    /// <param name="index">Index of the item to get</param>
    /// <returns>Guid of the object</returns>
    public Guid Input(int index)
    {
      return _in[index];
    }

    /// <summary>
    /// Gets the unique IDs of the object receiving data from this data instance's owner
    /// </summary>
    /// <param name="index">Index of the item to get</param>
    /// <returns>Guid of the object</returns>
    public Guid Output(int index)
    {
      return _out[index];
    }


    /// <summary>
    /// Gets all the unique IDs of the objects providing input data to this data instance's owner
    /// </summary>
    /// <returns>Enumeration of Guid</returns>
    public IEnumerable<Guid> Inputs => _in;

    /// <summary>
    /// Gets all the unique IDs of the objects receiving data from this data instance's owner
    /// </summary>
    /// <returns>Enumeration of Guid</returns>
    public IEnumerable<Guid> Outputs => _out;
  }
}
