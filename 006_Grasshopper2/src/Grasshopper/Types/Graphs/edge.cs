/*
 * Edge is an immutable pair of distinct, non-negative node indices that carries its direction in
 * the sign of the stored fields. A and B always return the plain indices. WithAttributes, Reverse,
 * MakeUnidirectional and MakeBidirectional each return a new value, except that the Make methods
 * return the same edge when it is already in the requested mode.
 */
using System;

namespace Grasshopper.Types.Graphs {
    public readonly struct Edge:IEquatable<Edge> {
        public Edge(int a, int b) : this(a, b, true, -1) {
        }

        public Edge(int a, int b, bool bidirectional, int attributes) {
            if(a==b)
                throw new ArgumentException(@"Edge indices may not be identical.");
            if(a<0 || b<0)
                throw new ArgumentException(@"Edge indices may not be negative.");

            // A unidirectional edge stores both indices negated. Since a and b must differ, at
            // most one is zero, so Edge(0, 3, false, -1) stores 0 and -3 and Bidirectional still
            // reads false.
            _a=bidirectional ? a : -a;
            _b=bidirectional ? b : -b;
            // An attribute value below -1 is clamped to -1, which stands for no attribute.
            Attributes=Math.Max(-1, attributes);
        }

        readonly int _a;
        readonly int _b;

        public int A => Math.Abs(_a);

        public int B => Math.Abs(_b);

        public int Attributes { get; }

        public bool Bidirectional => _a>=0 && _b>=0;

        public Edge WithAttributes(int attributes) => new Edge(A, B, Bidirectional, attributes);

        public Edge Reverse() => new Edge(B, A, Bidirectional, Attributes);

        public Edge MakeUnidirectional() {
            if(!Bidirectional)
                return this;
            return new Edge(A, B, false, Attributes);
        }

        public Edge MakeBidirectional() {
            if(Bidirectional)
                return this;
            return new Edge(A, B, true, Attributes);
        }

        public override bool Equals(object obj)
            => obj is Edge e && Equals(e);

        /// <summary>
        /// Equality compares the signed fields, so the same pair in a different direction is
        /// unequal, and Attributes is ignored.
        /// </summary>
        public bool Equals(Edge other)
            => _a==other._a && _b==other._b;

        public override int GetHashCode()
            => 17*A.GetHashCode()^-29*B.GetHashCode();

    }
}
