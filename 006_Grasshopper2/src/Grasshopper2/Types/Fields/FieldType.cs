namespace Grasshopper2.Types.Fields;

/// <summary>Which components of a field are available for reading.</summary>
[System.Flags]
public enum FieldType
{
    /// <summary>No field components are available.</summary>
    None = 0,

    /// <summary>Only the scalar components are available.</summary>
    Scalar = 0b01,

    /// <summary>Only the vector component is available.</summary>
    Vector = 0b10,

    /// <summary>Both the scalar and the vector component are available.</summary>
    Both = Scalar | Vector,
}
