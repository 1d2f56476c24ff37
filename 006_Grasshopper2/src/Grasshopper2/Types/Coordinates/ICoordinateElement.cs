using GrasshopperIO;

namespace Grasshopper2.Types.Coordinates;

/// <summary>A single element of a coordinate system.</summary>
public interface ICoordinateElement : IStorable
{
    /// <summary>Type of the element.</summary>
    ElementType Type { get; }

    /// <summary>Name of the element.</summary>
    string Name { get; }

    /// <summary>Information about the element.</summary>
    string Info { get; }

    /// <summary>Symbol of the element.</summary>
    string Symbol { get; }

    /// <summary>Whether the element is optional.</summary>
    bool Optional { get; }

    /// <summary>Default value of the element.</summary>
    object Default { get; }
}
