namespace Grasshopper2.Types.Constraints.Consol.Constraints;

/// <summary>A constraint which has a single dimension to be adjusted.</summary>
interface IDimension
{
    /// <summary>The value of the dimension.</summary>
    double Value { get; }

    /// <summary>Returns a copy of the constraint with another value.</summary>
    Constraint WithValue(double value);
}
