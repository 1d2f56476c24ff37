using System;

namespace SurfaceComponents.SubDs;

/// <summary>
/// Reads the tag words of the Grasshopper 1 SubD component.
/// </summary>
internal static class SubDTagWords
{
    
    /// <summary>The lower case first letter of the trimmed tag word, or a null character when there is none.</summary>
    internal static char FirstLetter(string? tag) => string.IsNullOrEmpty(tag = tag?.Trim()) ? '\0' : char.ToLowerInvariant(tag![0]);
    
    /// <summary>
    /// The kind of vertex a Grasshopper 1 tag word names: <c>l</c> for a word starting with <c>corner</c>,
    /// otherwise its first letter.
    /// </summary>
    internal static char VertexKind(string? tag)
    {
        // Trimmed first so leading spaces do not defeat the corner prefix check.
        tag = tag?.Trim();
        // The 'l' code keeps corner apart from crease, which also starts with c; "CORNER" matches
        // since the test ignores case.
        return !string.IsNullOrEmpty(tag) && tag.StartsWith("corner", StringComparison.OrdinalIgnoreCase) ? 'l' : FirstLetter(tag);
    }
}
