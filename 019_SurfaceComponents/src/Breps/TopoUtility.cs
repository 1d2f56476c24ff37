/*
 * Labels sorting edges into naked, interior or non-manifold, and faces into naked or interior.
 */
namespace SurfaceComponents.Breps
{
    public enum EdgeCategory { Naked, Interior, NonManifold }
    public enum FaceCategory { Naked, Interior }
}
