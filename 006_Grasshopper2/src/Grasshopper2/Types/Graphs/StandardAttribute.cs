namespace Grasshopper2.Types.Graphs;

/// <summary>Well known attributes. These types of attributes have an implied meaning.</summary>
public enum StandardAttribute
{
    /// <summary>Scaling of shaded graph nodes. 100% should be default size.</summary>
    Size = 0,

    /// <summary>Tint of a graph node.</summary>
    Tint = 1,

    /// <summary>Icon of a graph node.</summary>
    Icon = 2,

    /// <summary>Dashing of shaded graph node.</summary>
    Dash = 3,

    /// <summary>Cost of shaded graph node.</summary>
    Cost = 4,

    /// <summary>Millisecond wait of shaded graph node.</summary>
    Wait = 5
}
