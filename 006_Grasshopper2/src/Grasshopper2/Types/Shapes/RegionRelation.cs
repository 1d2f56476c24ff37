namespace Grasshopper2.Types.Shapes;

/// <summary>Location relation with respect to region boundaries.</summary>
public enum RegionRelation
{
    /// <summary>Outside the entire region.</summary>
    Outside = 0,

    /// <summary>Inside the outermost contour of the region.</summary>
    Inside = 1,

    /// <summary>On the outermost contour of the region.</summary>
    OnOuter = 2,

    /// <summary>On any of the innermost holes of the region.</summary>
    OnInner = 3,

    /// <summary>Inside of any holes of the region.</summary>
    InHole = 4
}
