namespace Grasshopper2.Types.Conversion;

/// <summary>Converts a source value into a target value.</summary>
public delegate void ConversionDelegate<in TSource, TTarget>(TSource source, out TTarget target);
