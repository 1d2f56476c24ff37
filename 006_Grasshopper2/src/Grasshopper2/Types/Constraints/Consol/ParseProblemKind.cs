namespace Grasshopper2.Types.Constraints.Consol;

/// <summary>What can be wrong with a line of Consol code.</summary>
enum ParseProblemKind
{
    /// <summary>The code carries no header.</summary>
    MissingHeader,

    /// <summary>The code is written in a newer version than this one.</summary>
    NewerVersion,

    /// <summary>The code carries property settings only.</summary>
    PropertiesOnly,

    /// <summary>The item is not one Consol writes.</summary>
    UnknownItem,

    /// <summary>The item is missing operands.</summary>
    MissingOperands,

    /// <summary>The item has operands to spare.</summary>
    ExtraOperands,

    /// <summary>The label is already taken.</summary>
    LabelTaken,

    /// <summary>The label names nothing.</summary>
    UnknownLabel,

    /// <summary>The label names the wrong kind of entity.</summary>
    WrongEntity,

    /// <summary>The value is not a number.</summary>
    NotANumber,

    /// <summary>The value is not a sign.</summary>
    NotASign,

    /// <summary>The word does not belong in an item.</summary>
    UnexpectedWord,

    /// <summary>The measure is not one Consol knows.</summary>
    UnknownMeasure,

    /// <summary>The property key is not one Consol knows.</summary>
    InvalidPropertyKey,

    /// <summary>A stray quote.</summary>
    StrayQuote,

    /// <summary>A quote never closes.</summary>
    UnclosedQuote,

    /// <summary>The item is invalid.</summary>
    InvalidItem
}
