namespace Grasshopper2.Types.Conversion;

/// <summary>Formats in which a hash can be represented.</summary>
public enum HashFormat
{
    /// <summary>Individual bits.</summary>
    Bits = 0,

    /// <summary>Individual bytes.</summary>
    Bytes = 1,

    /// <summary>Base64 encoded string.</summary>
    Base64String = 2,

    /// <summary>Hexadecimal string.</summary>
    HexString = 3,

    /// <summary>Individual characters.</summary>
    Chars = 4,

    /// <summary>Text.</summary>
    Text = 5,
}
