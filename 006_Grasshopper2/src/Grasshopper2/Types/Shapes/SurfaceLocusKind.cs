namespace Grasshopper2.Types.Shapes;

/// <summary>Kind of locus coordinate to use with surfaces.</summary>
public enum SurfaceLocusKind
{
    /// <summary>No locus.</summary>
    None = -1,

    /// <summary>Locus of the nearest point on the surface.</summary>
    Point = 10,

    /// <summary>Intrinsic $[U,V]$ coordinates of the nearest valid point on the surface.</summary>
    IntrinsicUV = 20,

    /// <summary>Intrinsic $[Face, U,V]$ coordinates of the nearest valid point on a compound surface.</summary>
    IntrinsicUVFace = 21,

    /// <summary>Real $u,v$ interval between $[0,1]$ in 2D, including the endpoints.</summary>
    NormalisedUV = 30,

    /// <summary>Real $face, u,v$ interval with face in the range $[0,n]$ and $u,v$ in the range $[0,1]$.</summary>
    NormalisedUVFace = 31,

    /// <summary>Integer facet index from a Mesh.</summary>
    MeshFacet = 40,

    /// <summary>Integer face index from a SubD.</summary>
    SubDFace = 50,

    /// <summary>Integer edge index from a SubD.</summary>
    SubDEdge = 51,

    /// <summary>Integer vertex index from a SubD.</summary>
    SubDVertex = 52,

    /// <summary>Custom indexing type that implementers may use as they see fit.</summary>
    Custom = 100
}
