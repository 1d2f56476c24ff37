namespace Grasshopper2.Types.Constraints.Consol;

/// <summary>How an error value is to be read.</summary>
enum ErrorUnit
{
    /// <summary>The value itself.</summary>
    Absolute,

    /// <summary>A fraction of the expected value.</summary>
    Relative
}
