using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Eto.Drawing;
using Grasshopper.Data.Meta;
using Grasshopper.Extensions;
using Grasshopper.Types.Conversion;
using Grasshopper.Types.Hashing;
using GrasshopperIO;
using Rhino.Display;
using Rhino.Geometry;

namespace Grasshopper.Types.Graphs {

    [IoId("00000000-51ec-4119-95bc-40ccf7b0142a")]
    public sealed class Edges:IStorable, IEquatable<Edges> {

        internal static readonly Edge[] _emptyEdges=new Edge[0];
        internal readonly Edge[] _edges;
        internal readonly MetaData[] _attrs;

        #region construction

        public Edges(Edge[] nodes, MetaData[] attributes) {
            _edges=nodes??_emptyEdges;
            // Every edge attribute index must be below the attribute count; -1 means none. An
            // empty list is kept as a shared empty array.
            _attrs=attributes??Nodes._emptyAttrs;
            for(int i = 0; i<_attrs.Length; i++)
                if(_attrs[i].IsNullOrEmpty())
                    throw new ArgumentException(@"Edge attribute list may not contain null or empty attributes.");
            for(int i = 0; i<_edges.Length; i++)
                if(_edges[i].Attributes>=_attrs.Length)
                    throw new ArgumentException("Edge attribute index exceeds the provided collection of attributes.");
        }

        public Edges(IReader reader) {
            int count=reader.Integer32("Count");
            if(count<0)
                throw new IOException(@"Edge count may not be negative.");
            var edges=new List<Edge>();
            for(int i = 0; i<count; i++) {
                int a=reader.Integer32(new Name("a", i));
                int b=reader.Integer32(new Name("b", i));
                var aAttrKey=new Name("α", i);
                var bidiKey=new Name("β", i);
                // Missing keys fall back to the defaults Store leaves out: -1 for no attributes,
                // true for bidirectional.
                int aAttr=reader.HasItem(aAttrKey) ? reader.Integer32(aAttrKey) : -1;
                bool bidirectional=reader.HasItem(bidiKey) ? reader.Boolean(bidiKey) : true;
                edges.Add(new Edge(a, b, bidirectional, aAttr));
            }
            _edges=edges.ToArray();
            _attrs=reader.StorableArray<MetaData>("Attributes")??Nodes._emptyAttrs;
            for(int i = 0; i<_edges.Length; i++)
                if(_edges[i].Attributes>=_attrs.Length)
                    throw new IOException("Edge attribute index exceeds the stored collection of attributes.");
        }

        public void Store(IWriter writer) {
            writer.Integer32("Count", Count);
            for(int i = 0; i<_edges.Length; i++) {
                var e = _edges[i];
                writer.Integer32(new Name("a", i), e.A);
                writer.Integer32(new Name("b", i), e.B);
                if(e.Attributes>=0)
                    writer.Integer32(new Name("α", i), e.Attributes);
                if(!e.Bidirectional)
                    writer.Boolean(new Name("β", i), e.Bidirectional);
            }
            // With no attributes the key is left out; the reader then gets null and uses the
            // shared empty array.
            if(_attrs.Length!=0)
                writer.StorableArray("Attributes", _attrs);
        }

        /// <summary>Merge two sets of edges. Any explicit node index beyond the length of the edges list gets adjusted by the indexBump amount.</summary>
        public static Edges Merge(Edges a, Edges b, int indexBump) {
            // A null or empty side returns the other instance itself, not a copy, unless the
            // second set's node indices still need bumping.
            if(a is null)
                return indexBump>0 && !(b is null) ? Merge(new Edges(null, null), b, indexBump) : b;
            if(b is null)
                return a;
            if(a.Count==0 && indexBump<=0)
                return b;
            if(b.Count==0)
                return a;

            Edge[] eL = b._edges;

            // well, first do the index bump
            if(indexBump>0 || a._attrs.Length>0)
                eL=b._edges.Convert(edge => new Edge(edge.A+Math.Max(indexBump, 0), edge.B+Math.Max(indexBump, 0), edge.Bidirectional, edge.Attributes<0?-1:edge.Attributes+a._attrs.Length));

            var e = a._edges.Append(eL);
            var n = a._attrs.Append(b._attrs);

            // woo, just need to make sure explicit indices are updated...
            return new Edges(e, n);
        }

        #endregion

        /// <summary>Gets the total amount of edges in the set.</summary>
        public int Count => _edges.Length;

        /// <summary>Gets an edge by numeric index.</summary>
        public Edge this[int index] => _edges[index];

        public (Edge, MetaData) this[int index, bool lookupAttributes]
            => lookupAttributes ? (_edges[index], Attributes(_edges[index].Attributes)) : (_edges[index], null);

        /// <summary>
        /// A negative index means the edge has no attributes and gives null.
        /// </summary>
        public MetaData Attributes(int index) => index<0 ? null : _attrs[index];

        /// <summary>Edges in their native order, index ² (length-i-1).</summary>
        public IEnumerable<Edge> Forwards {
            get {
                for(int i = 0; i<_edges.Length; i++)
                    yield return _edges[i];
            }
        }

        /// <summary>Edges in reverse order, index ² 0.</summary>
        public IEnumerable<Edge> Backwards {
            get {
                for(int i = _edges.Length-1; i>=0; i--)
                    yield return _edges[i];
            }
        }

        /// <summary>Edges in their native order, index ² (length-i-1).</summary>
        public IEnumerable<(Edge, MetaData)> ForwardsWithAttributes {
            get {
                for(int i = 0; i<_edges.Length; i++)
                    yield return (_edges[i], Attributes(_edges[i].Attributes));
            }
        }

        /// <summary>Edges in reverse order, index ² 0.</summary>
        public IEnumerable<(Edge, MetaData)> BackwardsWithAttributes {
            get {
                for(int i = _edges.Length-1; i>=0; i--)
                    yield return (_edges[i], Attributes(_edges[i].Attributes));
            }
        }

        public IEnumerable<(Line, MetaData)> EdgeLines(Nodes nodes)
            => from e in _edges
               let n0 = nodes[e.A].Location
               let n1 = nodes[e.B].Location
               select (new Line(n0, n1), Attributes(e.Attributes));

        #region connectivity

        [NonSerialized] int[][] _outgoing;
        [NonSerialized] int[][] _incoming;

        /// <summary>Gets an iterator of the outgoing edge indices for a given node.</summary>
        public IEnumerable<int> OutgoingEdges(int nodeIndex) {
            // Double-checked lazy build. The cache is read once into a local so that a concurrent
            // build can't swap the array under this iteration.
            var map = _outgoing; // small amount of locking to ensure the array is ready
            if(map is null)
                lock(_edges)
                    if((map=_outgoing) is null)
                        _outgoing=map=BuildOutgoingCache();
            // Nodes beyond the largest indexed node, and negative ones, have no edges and give an
            // empty sequence.
            if(nodeIndex<0 || nodeIndex>=map.Length)
                yield break;
            var outgoing = map[nodeIndex];
            if(outgoing is null)
                yield break;
            for(int i = 0; i<outgoing.Length; i++)
                yield return outgoing[i];
        }

        /// <summary>Gets an iterator of the incoming edge indices for a given node.</summary>
        public IEnumerable<int> IncomingEdges(int nodeIndex) {
            var map = _incoming; // small amount of locking to ensure the array is ready
            if(map is null)
                lock(_edges)
                    if((map=_incoming) is null)
                        _incoming=map=BuildIncomingCache();
            if(nodeIndex<0 || nodeIndex>=map.Length)
                yield break;
            var incoming = map[nodeIndex];
            if(incoming is null)
                yield break;
            for(int i = 0; i<incoming.Length; i++)
                yield return incoming[i];
        }

        int MaximumIndexedNode(bool incoming, bool outgoing) {
            int maximum = -1;
            foreach(var e in _edges) {
                if(e.Bidirectional) {
                    maximum=Math.Max(maximum, e.A);
                    maximum=Math.Max(maximum, e.B);
                } else {
                    if(outgoing)
                        maximum=Math.Max(maximum, e.A);
                    if(incoming)
                        maximum=Math.Max(maximum, e.B);
                }
            }
            return maximum;
        }

        /// <summary>
        /// Each push copies the row, so building is quadratic in a node's degree. Rows stay null
        /// for nodes with no edges.
        /// </summary>
        void PushIndex(int[][] map, int i0, int i1) {
            if(map[i0] is null)
                map[i0]=new[] {i1};
            else
                map[i0]=map[i0].Append(i1);
        }

        int[][] BuildOutgoingCache() {
            if(_edges.Length==0)
                return new int[0][];
            // Size comes from the largest node that can have outgoing edges. A one-way edge only
            // adds its start node A.
            var map = new int[MaximumIndexedNode(false, true)+1][];
            for(int i = 0; i<_edges.Length; i++) {
                var e = _edges[i];
                // pushing twice constitutes a self-referential edge, which causes all manner of problems
                // (besides being a waste of a loop iteration). Audits need to happen at the
                // edge-addition routines.
                PushIndex(map, e.A, i);
                if(e.Bidirectional)
                    PushIndex(map, e.B, i);
            }
            return map;
        }

        int[][] BuildIncomingCache() {
            if(_edges.Length==0)
                return new int[0][];
            // For incoming edges a one-way edge only adds its end node B. Bidirectional edges
            // count both ends in both caches.
            var map = new int[MaximumIndexedNode(true, false)+1][];
            for(int i = 0; i<_edges.Length; i++) {
                var e = _edges[i];
                // pushing twice constitutes a self-referential edge, which causes all manner of problems
                // (besides being a waste of a loop iteration). Audits need to happen at the
                // edge-addition routines.
                PushIndex(map, e.B, i);
                if(e.Bidirectional)
                    PushIndex(map, e.A, i);
            }
            return map;
        }

        public Edges Clean() {
            return this;
        }

        public Edges WithoutAttributes()
            => new Edges(_edges.Convert(e => e.WithAttributes(-1)), null);

        #endregion

        #region equality
        public override bool Equals(object obj)
            => obj is Edges edges && Equals(edges);

        /// <summary>
        /// A null argument throws here. Attributes are compared by content, not by index, so the
        /// same data at different indices still counts as equal.
        /// </summary>
        public bool Equals(Edges other) {
            if(_edges.Length!=other._edges.Length)
                return false;
            for(int i = 0; i<_edges.Length; i++) {
                if(!_edges[i].Equals(other._edges[i]))
                    return false;
                if(!MetaData.Equals(Attributes(_edges[i].Attributes), other.Attributes(other._edges[i].Attributes)))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Based only on Count, so it stays consistent with Equals, which needs equal lengths.
        /// </summary>
        public override int GetHashCode() => Count.GetHashCode();

        #endregion
    }

    public static class AttributeExtensionMethods {

        public static MetaName ToName(this StandardAttribute attribute)
            => attribute.ToString();

        public static MetaData SetGraphSize(this MetaData meta, double size)
            => meta.Add(StandardAttribute.Size.ToName(), size);

        public static MetaData SetGraphTint(this MetaData meta, Color tint)
            => meta.Add(StandardAttribute.Tint.ToName(), tint);

        public static MetaData SetGraphIcon(this MetaData meta, PointStyle icon)
            => meta.Add(StandardAttribute.Icon.ToName(), icon.ToString());

    }
}
