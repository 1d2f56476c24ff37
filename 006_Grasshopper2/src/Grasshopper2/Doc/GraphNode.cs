/*
 * Represents one document object as a node with its own id, a root id and fixed arrays of in-edge
 * and out-edge ids. The three factory methods choose the edges by object type. An input parameter
 * points to its parent, an output parameter is pointed to by its parent, and a component connects
 * from its inputs and to its outputs. All other objects get no edges.
 */
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using System;
using System.Collections.Generic;

namespace Grasshopper2.Doc;

internal class GraphNode
{
  readonly Guid[] _in;
  readonly Guid[] _out;

  private GraphNode(Guid objectId, Guid rootId, Guid[] inIds, Guid[] outIds)
  {
    ObjectId = objectId;
    RootId = rootId;
    _in = inIds;
    _out = outIds;

    // Null arrays become empty, so the count and edge members never have to check for null.
    if (_in is null)
      _in = Array.Empty<Guid>();
    if (_out is null)
      _out = Array.Empty<Guid>();
  }


  public static GraphNode CreateFromParameter(IParameter parameter)
  {
    if (parameter is null)
      throw new ArgumentNullException(nameof(parameter));

    Guid[] inIds, outIds;
    // The root of a parameter is its founding object, while the edges go to its parent object.
    switch (parameter.Kind)
    {
      case Kind.Input:
        inIds = Array.Empty<Guid>();
        outIds = new Guid[1] { parameter.ParentObject.InstanceId };
        break;
      case Kind.Output:
        inIds = new Guid[1] { parameter.ParentObject.InstanceId };
        outIds = Array.Empty<Guid>();
        break;
      case Kind.Floating:
      // Floating and child parameters get no edges; any other Kind value throws.
      case Kind.Child:
        inIds = Array.Empty<Guid>();
        outIds = Array.Empty<Guid>();
        break;
      default: throw new ArgumentOutOfRangeException();
    }
      
    return new GraphNode(parameter.InstanceId, parameter.FoundingObject.InstanceId, inIds, outIds);
  }

  public static GraphNode CreateFromComponent(Component? component)
  {
    if (component is null)
      throw new ArgumentNullException(nameof(component));

    // The arrays are sized from InputCount and OutputCount and filled in enumeration order, so an
    // enumeration longer than the count would overrun the array.
    var inIds = new Guid[component.Parameters.InputCount];
    var outIds = new Guid[component.Parameters.OutputCount];
    int index = -1;
    foreach (var input in component.Parameters.Inputs)
    {
      ++index;
      inIds[index] = input.InstanceId;
    }
    index = -1;
    foreach (var output in component.Parameters.Outputs)
    {
      ++index;
      outIds[index] = output.InstanceId;
    }

    // A component is its own root.
    return new GraphNode(component.InstanceId, component.InstanceId, inIds, outIds);
  }

  public static GraphNode CreateFromDocumentObject(IDocumentObject? docObject)
  {
    if (docObject is null)
      throw new ArgumentNullException(nameof(docObject));

    var inIds = Array.Empty<Guid>();
    var outIds = Array.Empty<Guid>();
    return new GraphNode(docObject.InstanceId, docObject.FoundingObject.InstanceId, inIds, outIds);
  }



  public Guid ObjectId { get; }
  public Guid RootId { get; }
  public int InCount => _in.Length;
  public int OutCount => _out.Length;

  public Guid InEdge(int index) => _in[index];
  public Guid OutEdge(int index) => _out[index];
  public IEnumerable<Guid> InEdges => _in;
  public IEnumerable<Guid> OutEdges => _out;
}
