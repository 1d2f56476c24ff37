using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using GrasshopperIO;

using Rhino.Geometry;

using System;
using System.Collections.Generic;

namespace Grasshopper2.Types.Graphs;

/// <summary>
/// Represents a collection of graph edges that connect pairs of nodes, supporting lookup, traversal, and
/// optional edge attributes.
/// </summary>
/// <remarks>Edges provides efficient access to its internal cache structures, allowing for fast enumeration
/// of outgoing, incoming, or bidirectional connections for a given node. All returned collections are read-only
/// views over the internal cache and should not be modified by consumers. Edges instances are thread-safe for
/// read operations after construction. This type is suitable for graph algorithms that require frequent adjacency
/// queries or visualization of graph structure.</remarks>
[IoId("00000000-51ec-4119-95bc-40ccf7b0142a")]
public sealed class Edges : IStorable, IEquatable<Edges>
{
	/// <summary>
	/// Each edge refers to its metadata by position in _attrs. A negative Attributes value means
	/// the edge has no metadata. The constructors reject any index at or beyond _attrs.Length.
	/// </summary>
	internal readonly Edge[] _edges;
	internal readonly MetaData[] _attrs;

	/// <summary>
	/// The three adjacency caches are built lazily and always together, in one pass over _edges.
	/// Each is indexed by node and holds the indices of the edges touching that node. A null entry
	/// means the node has no edge of that kind.
	/// </summary>
	int[][]? _2wayCache;
	int[][]? _1wayInCache;
	int[][]? _1wayOutCache;

	/// <summary>
	/// Initializes a new instance of the Edges class with the specified edges and attributes.
	/// </summary>
	/// <param name="nodes">An array of Edge objects. Each edge may refer to an element in the attributes array by index.</param>
	/// <param name="attributes">An array of MetaData objects referenced by the edges. It may not contain null or empty entries, and every edge attribute index must lie within it.</param>
	public Edges(Edge[]? nodes, MetaData[]? attributes)
	{
		// Null arguments become shared empty arrays, so no member needs a null check on _edges or
		// _attrs.
		this._edges = nodes ?? Array.Empty<Edge>();
		this._attrs = attributes ?? Array.Empty<MetaData>();

		for (int i = 0; i < _attrs.Length; i++)
		{
			if (_attrs[i].IsNullOrEmpty())
				throw new ArgumentException("Edge attribute list may not contain null or empty attributes.");
		}

		for (int i = 0; i < _edges.Length; i++)
		{
			// Only the upper bound is checked, because any negative index stands for "no
			// attributes" rather than an error.
			if (_edges[i].Attributes >= _attrs.Length)
				throw new ArgumentException("Edge attribute index exceeds the provided collection of attributes.");
		}
	}

	/// <summary>
	/// Initializes a new instance of the Edges class by reading edge and attribute data from the specified reader.
	/// </summary>
	/// <remarks>This constructor expects the reader to be positioned at the start of the edges data block.
	/// If the edge count is zero, the edge array will be initialized as empty.</remarks>
	/// <param name="reader">The reader instance used to deserialize edge and attribute information. Must not be null.</param>
	public Edges(IReader reader)
	{
		int count = reader.Integer32("Count");
		if (count < 0)
			throw new ArgumentException("Edge count may not be negative.");

		if (count == 0)
		{
			this._edges = Array.Empty<Edge>();
		}
		else
		{
			this._edges = new Edge[count];

			for (int i = 0; i < count; i++)
			{
				int a = reader.Integer32(new Name("a", i));
				int b = reader.Integer32(new Name("b", i));
				if (a < 0 || b < 0)
					throw new ArgumentException("Edge node index may not be negative.");

				var anam = new Name("α", i);
				var bnam = new Name("β", i);

				// A missing α item means the edge has no attributes (-1). Store writes α only for
				// non-negative indices, so the two sides agree.
				int a1 = reader.HasItem(anam) ? reader.Integer32(anam) : -1;
				// A missing β item means bidirectional. Store writes β only for one-way edges, so
				// the common two-way case costs nothing in the file.
				bool b1 = reader.HasItem(bnam) ? reader.Boolean(bnam) : true;
				_edges[i] = new Edge(a, b, b1, a1);
			}
		}

		// The attributes block is written only when non-empty, so a null result here is treated as
		// an empty list.
		_attrs = reader.StorableArray<MetaData>("Attributes") ?? Array.Empty<MetaData>();

		for (int i = 0; i < _edges.Length; i++)
		{
			if (_edges[i].Attributes >= _attrs.Length)
				throw new ArgumentException("Edge attribute index exceeds the provided collection of attributes.");
		}
	}

	/// <summary>
	/// Writes the current object's data to the specified writer for serialization purposes.
	/// </summary>
	/// <remarks>This method serializes the object's state, including count and attribute information, so
	/// that it can be reconstructed later using a corresponding read operation. The format and content of serialized
	/// data depend on the implementation of the writer provided.</remarks>
	/// <param name="writer">The writer used to store the object's data. Must not be null.</param>
	public void Store(IWriter writer)
	{
		// Count must come first, because the reading constructor sizes the edge array from it
		// before reading any per-edge items.
		writer.Integer32("Count", Count);
		for (int i = 0; i < _edges.Length; i++)
		{
			var edge = _edges[i];
			writer.Integer32(new Name("a", i), edge.A);
			writer.Integer32(new Name("b", i), edge.B);
			if (edge.Attributes >= 0)
				writer.Integer32(new Name("α", i), edge.Attributes);
			if (!edge.Bidirectional)
				writer.Boolean(new Name("β", i), edge.Bidirectional);
		}

		if (_attrs.Length > 0)
			writer.StorableArray("Attributes", _attrs);
	}

	/// <summary>
	/// Combines two <see cref="Edges"/> instances into a single collection, optionally offsetting node indices in the second collection.
	/// </summary>
	/// <param name="a">The first collection of edges to merge. May be null. If <paramref name="b"/> is null, this incoming instance is returned.</param>
	/// <param name="b">The second collection of edges to merge. May be null. If <paramref name="a"/> is null, this instance is returned.</param>
	/// <param name="indexBump">An offset to add to node indices in <paramref name="b"/> before merging, to avoid collisions with indices in <paramref name="a"/>. Use zero to merge without offsetting.</param>
	/// <returns>An <see cref="Edges"/> instance containing all edges from both <paramref name="a"/> and <paramref name="b"/>, with node indices and attributes appropriately merged. If either input is null or empty, the other input is returned as it is, unless the node indices of <paramref name="b"/> still need bumping.</returns>
	public static Edges Merge(Edges a, Edges b, int indexBump) {
		// With no first collection, b is still merged into an empty one when a bump is requested,
		// so its node indices get shifted. Otherwise b is returned as is, which may be null.
		if(a == null)
			return indexBump > 0 && b != null ? Merge(new Edges(null, null), b, indexBump) : b;
		if(b == null)
			return a;
		// Returning b unchanged is only valid with no bump. When a has no edges it has nothing to
		// shift against, apart from its attribute count.
		if(a.Count == 0 && indexBump <= 0)
			return b;
		// An empty b contributes no edges, and any attributes it carries are referenced by none of
		// them.
		if(b.Count == 0)
			return a;

		#region Bump indices
		var bb = b._edges;
		// b's attribute indices must move past a's attributes, because the attribute arrays are
		// concatenated a-first. For example, if a holds 3 attributes, b's attribute 1 becomes 4.
		// Node indices grow by indexBump, with negative bumps treated as zero. With indexBump 10,
		// edge (0,2) becomes (10,12).
		if(indexBump > 0 || a._attrs.Length > 0) {
#pragma warning disable IDE0299 // It's not, this won't compile otherwise
			bb = b._edges.Convert(edge =>
				new Edge(
					edge.A + Math.Max(indexBump, 0),
					edge.B + Math.Max(indexBump, 0),
					edge.Bidirectional,
					edge.Attributes < 0 ? -1 : edge.Attributes + a._attrs.Length
				));
#pragma warning restore IDE0299
		}
		// a's edges come first, so a's edge indices are unchanged and b's edge i becomes a.Count +
		// i.
		var nn = a._edges.Append(bb);
		#endregion

		#region Blend attributes
		// The order must match the attribute shift applied above: a's attributes first, then b's.
		var attrs = a._attrs.Append(b._attrs);
		#endregion

		// The constructor re-runs the attribute checks on the merged arrays.
		return new Edges(nn, attrs);
	}

	/// <summary>
	/// Gets the number of elements contained in the collection.
	/// </summary>
	public int Count => _edges.Length;

	/// <summary>
	/// Gets the <see cref="Edge"/> at the specified index.
	/// </summary>
	/// <param name="index">The zero-based index of the edge to retrieve. Must be greater than or equal to 0 and less than the number of
	/// edges.</param>
	/// <returns>The <see cref="Edge"/> at the specified index.</returns>
	public Edge this[int index] => _edges[index];

	/// <summary>
	/// Gets a tuple containing the edge at the specified index and, if requested, its associated attributes.
	/// </summary>
	/// <param name="index">The index of the edge to retrieve.</param>
	/// <param name="lookupAttributes">true to include the edge's attributes in the returned tuple; otherwise, false.</param>
	/// <returns>A tuple containing the edge at the specified index and its attributes if <paramref name="lookupAttributes"/> is
	/// true; otherwise, the edge and null for attributes.</returns>
	public (Edge Edge, MetaData Attributes) this[int index, bool lookupAttributes] => lookupAttributes
		? (_edges[index], Attributes(_edges[index].Attributes))
		: (_edges[index], null)!;

	/// <summary>
	/// Gets the <see cref="MetaData"/> associated with a given attribute index.
	/// </summary>
	/// <param name="index">The index of the attribute. A negative value is used to indicate that there are no attributes.</param>
	/// <returns>The <see cref="MetaData"/> at the given index, or <see langword="null"/> when the index is negative.</returns>
	public MetaData? Attributes(int index) {
		if(index < 0)
			return null;
		// The constructors guarantee every stored edge index is below _attrs.Length. An arbitrary
		// caller-supplied index can still fall outside the array and throw.
		return _attrs[index];
	}

	/// <summary>
	/// Converts the internal collection of meta-data attributes to an array.
	/// </summary>
	/// <returns>An array containing the meta-data attributes currently stored in the internal collection. If the collection is null or empty, the internal array is returned directly; otherwise, a copy of the internal array is returned.</returns>
	public MetaData[] ToAttributeArray() {
		// An empty array has nothing to protect, so it is returned without a copy.
		if(ArrayEx.IsNullOrEmpty(_attrs))
			return _attrs;

		return _attrs.Duplicate();
	}


	/// <summary>
	/// Gets an enumerable collection of the edges in their original order.
	/// </summary>
	public IEnumerable<Edge> Forwards {
		get {
			for(int i = 0; i < _edges.Length; i++)
				yield return _edges[i];
		}
	}
	/// <summary>
	/// Gets an enumerable sequence of edges in reverse order.
	/// </summary>
	/// <remarks>Use this property to iterate over edges starting from the last edge to the first. The
	/// enumeration is lazy; edges are returned as needed during iteration.</remarks>
	public IEnumerable<Edge> Backwards {
		get {
			for(int i = _edges.Length - 1; i >= 0; i--)
				yield return _edges[i];
		}
	}
	/// <summary>
	/// Gets an enumerable collection of tuples containing each edge and its associated attributes in forward order.
	/// </summary>
	/// <remarks>The enumeration processes edges in forward order and supplements each with attribute information
	/// using the Attributes method.</remarks>
	public IEnumerable<(Edge Edge, MetaData Attributes)> ForwardsWithAttributes {
		get {
			for(int i = 0; i < _edges.Length; i++)
				yield return (_edges[i], this.Attributes(_edges[i].Attributes));
		}
	}
	/// <summary>
	/// Gets an enumerable collection of edges and their associated attributes, ordered from the last edge to the first.
	/// </summary>
	/// <remarks>Use this property to iterate over edges in reverse order, accessing both the edge data and its
	/// attributes. The returned sequence is generated on demand and reflects the current state of the underlying edge
	/// collection.</remarks>
	public IEnumerable<(Edge Edge, MetaData Attributes)> BackwardsWithAttributes {
		get {
			for(int i = _edges.Length - 1; i >= 0; i--)
				yield return (_edges[i], Attributes(_edges[i].Attributes));
		}
	}

	/// <summary>
	/// Returns a sequence of line segments and associated attributes that represent the edges of the graph using the
	/// specified node positions.
	/// </summary>
	/// <param name="nodes">The collection of nodes providing the spatial locations for the start and end points of each edge. Each edge must
	/// reference valid node indices within this collection.</param>
	/// <returns>An enumerable sequence of tuples, where each tuple contains a Line representing an edge between two nodes and
	/// the attributes associated with that edge.</returns>
	public IEnumerable<(Line Line, MetaData Attributes)> EdgeLines(Nodes nodes) {
		// Edge ends are node indices into the supplied collection, so these nodes must be the ones
		// the edges were built against.
		foreach(var edge in _edges) {
			var p0 = nodes[edge.A].Location;
			var p1 = nodes[edge.B].Location;
			yield return (new Line(p0, p1), Attributes(edge.Attributes));
		}
	}



	#region Cache lookups
	/// <summary>
	/// Double-checked locking. The field is read once without the lock, then re-read inside it, so
	/// only one thread builds the caches. Whichever getter wins fills all three fields.
	/// </summary>
	int[][] Get2WayCache() {
		var c = _2wayCache;
		if(c is null) {
			// The lock is on the readonly _edges array, which every cache getter on this instance
			// shares.
			lock(_edges) {
				c = _2wayCache;
				if(c is null) {
					BuildTopologyCache(out var in1, out var out1, out var two);
					_1wayInCache = in1;
					_1wayOutCache = out1;
					_2wayCache = two;
				}
				c = _2wayCache;
			}
		}
		return c ?? Array.Empty<int[]>();
	}
	int[][] Get1WayInCache() {
		var c = _1wayInCache;
		if(c is null) {
			lock(_edges) {
				c = _1wayInCache;
				if(c is null) {
					BuildTopologyCache(out var in1, out var out1, out var two);
					_1wayInCache = in1;
					_1wayOutCache = out1;
					_2wayCache = two;
				}
				c = _1wayInCache;
			}
		}
		return c ?? Array.Empty<int[]>();
	}
	int[][] Get1WayOutCache() {
		var c = _1wayOutCache;
		if(c is null) {
			lock(_edges) {
				c = _1wayOutCache;
				if(c is null) {
					BuildTopologyCache(out var in1, out var out1, out var two);
					_1wayInCache = in1;
					_1wayOutCache = out1;
					_2wayCache = two;
				}
				c = _1wayOutCache;
			}
		}
		return c ?? Array.Empty<int[]>();
	}

	/// <summary>
	/// Each maximum stays -1 when no edge of that kind exists, which yields a zero-length cache.
	/// For example, one-way edges 0→5 and 2→3 give an outgoing maximum of 2 (length 3) and an
	/// incoming maximum of 5 (length 6).
	/// </summary>
	void MaximumIndexedNode(out int way2, out int way1In, out int way1Out) {
		way2 = -1;
		way1In = -1;
		way1Out = -1;
		foreach(var edge in _edges) {
			if(edge.Bidirectional)
				way2 = Math.Max(way2, Math.Max(edge.A, edge.B));
			else {
				way1Out = Math.Max(way1Out, edge.A);
				way1In = Math.Max(way1In, edge.B);
			}
		}
	}

	void BuildTopologyCache(out int[][] way1In, out int[][] way1Out, out int[][] way2) {
		// Cache tangle for quick lookup
		if(_edges.Length == 0) {
			way2 = Array.Empty<int[]>();
			way1In = Array.Empty<int[]>();
			way1Out = Array.Empty<int[]>();
			return;
		}
		MaximumIndexedNode(out int way2Maximum, out int way1InMaximum, out int way1OutMaximum);
		// Caches are sized by the highest node index seen among edges, not by the node count.
		// Lookups must therefore treat indices past the end as "no edges".
		way2 = new int[way2Maximum + 1][];
		way1In = new int[way1InMaximum + 1][];
		way1Out = new int[way1OutMaximum + 1][];

		for(int i = 0; i < _edges.Length; i++) {
			var edge = _edges[i];
			if(edge.Bidirectional) {
				// A bidirectional edge is listed at both of its ends. A self-loop (A == B) is
				// therefore listed twice at the same node and counted twice.
				PushIndex(way2, edge.A, i);
				PushIndex(way2, edge.B, i);
			} else {
				// A one-way edge A→B is incoming at B and outgoing at A. A one-way self-loop
				// appears in both lists.
				PushIndex(way1In, edge.B, i);
				PushIndex(way1Out, edge.A, i);
			}
		}
	}
	/// <summary>
	/// Each push grows the array by one. Since edges are visited in ascending order, every list
	/// holds its edge indices in ascending order.
	/// </summary>
	static void PushIndex(int[][] map, int i0, int i1) {
		if(map[i0] is null)
			map[i0] = new int[] { i1 };
		else
			map[i0] = map[i0].Append(i1);
	}
	#endregion

	#region Topological info
	/// <summary>
	/// Returns the total number of edges incident to the specified node in either direction.
	/// </summary>
	/// <remarks>This method considers incoming, outgoing and bidirectional edges, providing a comprehensive count of all
	/// connections for the given node.</remarks>
	/// <param name="nodeIndex">The zero-based index of the node for which to count incoming and outgoing edges. Must be a valid node index;
	/// invalid indices are treated as having no edges.</param>
	/// <returns>The total number of edges connected to the specified node, counting both incoming and outgoing edges.
	/// Returns zero if the node has no edges or the index is out of range.</returns>
	public int TotalCount(int nodeIndex) {
		int count = 0;
		var cache = Get1WayInCache();
		// The range and null checks cover nodes beyond the cache length, or without edges of this
		// kind, and count them as zero.
		if(nodeIndex >= 0 && nodeIndex < cache.Length && cache[nodeIndex] != null)
			count += cache[nodeIndex].Length;
		cache = Get1WayOutCache();
		if(nodeIndex >= 0 && nodeIndex < cache.Length && cache[nodeIndex] != null)
			count += cache[nodeIndex].Length;
		cache = Get2WayCache();
		if(nodeIndex >= 0 && nodeIndex < cache.Length && cache[nodeIndex] != null)
			count += cache[nodeIndex].Length;
		return count;
	}

	/// <summary>
	/// Returns a sequence containing all edge indices connected to the specified node, including both incoming and
	/// outgoing edges.
	/// </summary>
	/// <remarks>The method combines edges from the incoming, outgoing and bidirectional caches to provide a complete view
	/// of connections for the node. The enumeration is deferred and evaluated as the sequence is consumed.</remarks>
	/// <param name="nodeIndex">The zero-based index of the node for which to retrieve connected edges. Must be a valid index of an existing
	/// node.</param>
	/// <returns>An enumerable sequence of integers representing the indices of edges connected to the specified node. The
	/// sequence may be empty if the node has no connected edges.</returns>
	public IEnumerable<int> TotalEdges(int nodeIndex) {
		int[][] cache = Get1WayInCache();
		if(nodeIndex >= 0 && nodeIndex < cache.Length && cache[nodeIndex] != null)
			for(int i = 0; i < cache[nodeIndex].Length; i++)
				yield return cache[nodeIndex][i];
		cache = Get1WayOutCache();
		if(nodeIndex >= 0 && nodeIndex < cache.Length && cache[nodeIndex] != null)
			for(int i = 0; i < cache[nodeIndex].Length; i++)
				yield return cache[nodeIndex][i];
		cache = Get2WayCache();
		if(nodeIndex >= 0 && nodeIndex < cache.Length && cache[nodeIndex] != null)
			for(int i = 0; i < cache[nodeIndex].Length; i++)
				yield return cache[nodeIndex][i];
	}

	/// <summary>
	/// Gets an enumerable collection of edge indices for all incoming edges connected to the specified node.
	/// </summary>
	/// <param name="nodeIndex">The index of the node for which to retrieve incoming edge indices.</param>
	/// <returns>A read-only enumerable collection of integers representing the indices of incoming edges for the specified node. Returns an empty collection if the node has no incoming edges.</returns>
	public IEnumerable<int> IncomingEdges(int nodeIndex) {
		// The cached array itself is returned without a copy, and callers share it with every
		// later query.
		var cache = Get1WayInCache();
		if(nodeIndex >= 0 && nodeIndex < cache.Length && cache[nodeIndex] != null)
			return cache[nodeIndex];
		return Array.Empty<int>();
	}
	/// <summary>
	/// Returns the number of incoming edges for the specified node.
	/// </summary>
	/// <param name="nodeIndex">The index of the node for which to count incoming edges. Must be a valid node index.</param>
	/// <returns>The number of incoming edges connected to the specified node. Returns 0 if the node has no incoming edges.</returns>
	public int IncomingCount(int nodeIndex) {
		var cache = Get1WayInCache();
		if(nodeIndex >= 0 && nodeIndex < cache.Length && cache[nodeIndex] != null)
			return cache[nodeIndex].Length;
		return 0;
	}

	/// <summary>
	/// Gets an enumerable collection of edge indices that extend from the specified node to other nodes.
	/// </summary>
	/// <param name="nodeIndex">The zero-based index of the node for which to retrieve outgoing edge indices.</param>
	/// <returns>A read-only collection of integers representing the indices of connected edges. Returns an empty collection if
	/// the node has no outgoing edges.</returns>
	public IEnumerable<int> OutgoingEdges(int nodeIndex) {
		var cache = Get1WayOutCache();
		if(nodeIndex >= 0 && nodeIndex < cache.Length && cache[nodeIndex] != null)
			return cache[nodeIndex];
		return Array.Empty<int>();
	}
	/// <summary>
	/// Returns the number of outgoing edges for the specified node.
	/// </summary>
	/// <param name="nodeIndex">The index of the node for which to count outgoing edges. Must be a valid node index.</param>
	/// <returns>The number of outgoing edges from the specified node. Returns 0 if the node has no outgoing edges.</returns>
	public int OutgoingCount(int nodeIndex) {
		var cache = Get1WayOutCache();
		if(nodeIndex >= 0 && nodeIndex < cache.Length && cache[nodeIndex] != null)
			return cache[nodeIndex].Length;
		return 0;
	}

	/// <summary>
	/// Gets an enumerable collection of edges that are bidirectionally connected to the specified node.
	/// </summary>
	/// <param name="nodeIndex">The zero-based index of the node for which to retrieve bidirectional edges.</param>
	/// <returns>A read-only collection of integers representing the identifiers of edges that are bidirectionally connected to
	/// the specified node. Returns an empty collection if the node has no bidirectional edges.</returns>
	public IEnumerable<int> BothWaysEdges(int nodeIndex) {
		var cache = Get2WayCache();
		if(nodeIndex >= 0 && nodeIndex < cache.Length && cache[nodeIndex] != null)
			return cache[nodeIndex];
		return Array.Empty<int>();
	}
	/// <summary>
	/// Returns the number of bidirectional edges connected to the specified node.
	/// </summary>
	/// <param name="nodeIndex">The index of the node for which to count bidirectional edges.</param>
	/// <returns>The number of bidirectional edges connected to the specified node. Returns 0 if the node has no
	/// bidirectional edges.</returns>
	public int BothWaysCount(int nodeIndex) {
		var cache = Get2WayCache();
		if(nodeIndex >= 0 && nodeIndex < cache.Length && cache[nodeIndex] != null)
			return cache[nodeIndex].Length;
		return 0;
	}

	/// <summary>
	/// Enumerates indices of nodes that are reachable from the specified node within a given number of steps.
	/// </summary>
	/// <remarks>The method follows outgoing and bidirectional edges from the specified node within the allowed number of
	/// steps. The enumeration is performed in a breadth-first manner, ensuring that nodes
	/// at increasing steps away from the starting node are processed in order. The starting node itself is not returned.</remarks>
	/// <param name="nodeIndex">The index of the starting node from which to enumerate reachable nodes.</param>
	/// <param name="steps">The maximum number of edge traversals allowed when exploring from the starting node. A value of zero
	/// or less returns no nodes.</param>
	/// <returns>An enumerable sequence of node indices that can be reached from the specified node by traversing up to the
	/// given number of steps. The sequence may be empty if no nodes are reachable within the specified number of
	/// steps.</returns>
	public IEnumerable<int> LocalReach(int nodeIndex, int steps) {
		// The start node is seeded into the visited set, so it is never yielded, even when reached
		// again through a cycle.
		var group = new HashSet<int>() { nodeIndex };
		var frontA = new List<int>() { nodeIndex };
		var frontB = new List<int>();
		int step = 1;
		while(step <= steps) {
			frontB.Clear();
			foreach(int ni in frontA) {
				// Only outgoing and bidirectional edges are followed. Incoming one-way edges do
				// not extend the reach.
				foreach(int i in OutgoingEdges(ni).Chain(BothWaysEdges(ni))) {
					var edge = _edges[i];
					// For an outgoing edge, A is always the current node. For a bidirectional
					// edge, the far end is whichever endpoint is not the current node.
					if(edge.A == ni) {
						// HashSet.Add returns false for nodes already seen. Each node is therefore
						// yielded at most once, at the first step that reaches it.
						if(group.Add(edge.B)) {
							frontB.Add(edge.B);
							yield return edge.B;
						}
					} else {
						if(group.Add(edge.A)) {
							frontB.Add(edge.A);
							yield return edge.A;
						}
					}
				}
			}
			// Swapping reuses the two lists; the new frontier is cleared at the top of the next
			// step. With steps of zero or less, the loop never runs and nothing is yielded.
			Maths.Swap(ref frontA, ref frontB);
			step++;
		}
	}
	#endregion

	/// <summary>
	/// Returns this instance unchanged.
	/// </summary>
	/// <returns>The current instance.</returns>
	public Edges Clean() {
		return this;
	}

	/// <summary>
	/// Gets a copy of the collection of edges with all attributes removed.
	/// </summary>
	/// <returns>An instance of Edges that contains the same edge geometry but no attributes. If the current collection has no
	/// attributes, returns the current instance.</returns>
	public Edges WithoutAttributes() {
		if(_attrs.IsNullOrEmpty()) return this;
		// The caches are carried over because they depend only on edge ends and direction, which
		// removing attributes leaves unchanged.
		return new Edges(_edges.Convert(e => e.WithAttributes(-1)), null) { _2wayCache = _2wayCache, _1wayInCache = _1wayInCache, _1wayOutCache = _1wayOutCache };
	}

	/// <summary>
	/// Converts all bidirectional edges in the collection to one-way edges.
	/// </summary>
	/// <remarks>This method creates a new instance of Edges with all edges marked as one-way, preserving their
	/// attributes. If the collection contains no bidirectional edges, the method returns the current instance.</remarks>
	/// <returns>A new Edges instance in which all previously bidirectional edges are one-way; if no edges are bidirectional,
	/// returns the current instance.</returns>
	public Edges MakeAllOneWay() {
		// The scan finds the first edge that would change. When none does, no new instance or
		// cache is created.
		for(int i = 0; i < _edges.Length; i++) {
			if(_edges[i].Bidirectional)
				return new Edges(_edges.Convert(e => new Edge(e.A, e.B, false, e.Attributes)), _attrs);
		}
		return this;
	}

	/// <summary>
	/// Returns a new Edges instance where all edges that are not bidirectional are converted to be bidirectional.
	/// </summary>
	/// <remarks>If the collection already contains only bidirectional edges, this method returns the current
	/// instance without creating a new one.</remarks>
	/// <returns>A new Edges instance with every edge marked as bidirectional. If the collection contains no unidirectional
	/// edges, returns the current instance.</returns>
	public Edges MakeAllTwoWay() {
		for(int i = 0; i < _edges.Length; i++) {
			if(!_edges[i].Bidirectional)
				return new Edges(_edges.Convert(e => new Edge(e.A, e.B, true, e.Attributes)), _attrs);
		}
		return this;
	}

	/// <summary>
	/// Creates a new instance of Edges with the direction of the specified edges reversed.
	/// </summary>
	/// <param name="flipOneWay">true to reverse the direction of edges that are not bidirectional; otherwise, false.</param>
	/// <param name="flipTwoWay">true to reverse the direction of bidirectional edges; otherwise, false.</param>
	/// <returns>A new Edges instance with the direction of the edges reversed according to the specified parameters. If an edge
	/// does not meet the criteria for flipping, it is included unchanged.</returns>
	public Edges FlipAll(bool flipOneWay = true, bool flipTwoWay = true) {
		// A new instance is always created, even when both flags are false.
		return new Edges(_edges.Convert(e =>
			(e.Bidirectional ? flipTwoWay : flipOneWay) ? new Edge(e.B, e.A, e.Bidirectional, e.Attributes) : e
		), _attrs);
	}

	/// <summary>
	/// Determines whether the specified object is equal to the current instance.
	/// </summary>
	/// <param name="obj">The object to compare with the current instance. May be <see langword="null"/>.</param>
	/// <returns><see langword="true"/> if the specified object is equal to the current instance; otherwise, <see
	/// langword="false"/>.</returns>
	public override bool Equals(object? obj) => obj is Edges e && Equals(e);

	/// <summary>
	/// Determines whether the specified Edges instance contains the same edges with the same attributes as this instance.
	/// </summary>
	/// <param name="other">The Edges instance to compare with the current instance.</param>
	/// <returns>true if both Edges instances contain equal edges with equal attributes in the same order; otherwise, false.</returns>
	public bool Equals(Edges other) {
		if(other is null)
			return false;
		if(_edges.Length != other._edges.Length)
			return false;
		for(int i = 0; i < _edges.Length; i++) {
			if(!_edges[i].Equals(other._edges[i]))
				return false;
			// Attributes are compared by the metadata each index resolves to in its own
			// collection, not by raw attribute positions alone.
			if(!MetaData.Equals(Attributes(_edges[i].Attributes), other.Attributes(other._edges[i].Attributes)))
				return false;
		}
		return true;
	}

	/// <summary>
	/// Returns a hash code for the edge collection based on the number of edges it contains.
	/// </summary>
	/// <returns>An integer hash code that represents the number of edges in the collection.</returns>
	public override int GetHashCode() => Count.GetHashCode();
}
