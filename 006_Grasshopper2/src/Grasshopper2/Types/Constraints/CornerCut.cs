namespace Grasshopper2.Types.Constraints;

/// <summary>How an output cuts the corners of a shape.</summary>
internal enum CornerCut
{
    /// <summary>With an arc.</summary>
    Arc,

    /// <summary>With a bend.</summary>
    Bend,

    /// <summary>With a chamfer.</summary>
    Chamfer
}
