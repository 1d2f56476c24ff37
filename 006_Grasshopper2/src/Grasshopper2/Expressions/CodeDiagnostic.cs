using System;
using Microsoft.CodeAnalysis.Text;


namespace Grasshopper2.Expressions
{
  /// <summary>
  /// Models a problem encountered while processing an expression.
  /// </summary>
  public sealed class CodeDiagnostic
  {
    #region constructors
    private CodeDiagnostic(string description, int location, int length, int lineNumber, int columnIndex, bool isWarning, bool isError)
    {
      // -1 is the only allowed negative location. It marks a diagnostic with no source position.
      if (location < -1)
        throw new ArgumentException("Location may not be less than -1.");
      if (length < 0)
        throw new ArgumentException("Length may not be negative.");

      // Description must not be null. A null value throws before any property is set.
      Description = description ?? throw new ArgumentNullException(nameof(description));
      Location = location;
      Length = length;
      // Line and column are clamped so that anything below -1 becomes -1, the "unknown" value,
      // instead of throwing.
      Line = Math.Max(-1, lineNumber);
      Column = Math.Max(-1, columnIndex);
      // At most one of IsWarning and IsError is set by the factory methods. If neither is set, the
      // instance is a hint.
      IsWarning = isWarning;
      IsError = isError;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CodeDiagnostic"/> class which represents a hint for remediation.
    /// </summary>
    /// <param name="description">Description of the situation.</param>
    /// <param name="location">Source code character index.</param>
    /// <param name="length">Source code character length.</param>
    /// <param name="line">Source line number.</param>
    /// <param name="column">Source character.</param>
    /// <returns>The created instance.</returns>
    public static CodeDiagnostic CreateHint(string description, int location, int length, int line = -1, int column = -1)
    { return new CodeDiagnostic(description, location, length, line, column, false, false); }
    /// <summary>
    /// Initializes a new instance of the <see cref="CodeDiagnostic"/> class which represents a
    /// warning that may need investigation but will not obstruct compilation.
    /// </summary>
    /// <param name="description">Description of the situation.</param>
    /// <param name="location">Source code character index.</param>
    /// <param name="length">Source code character length.</param>
    /// <param name="line">Source line number.</param>
    /// <param name="column">Source character.</param>
    /// <returns>The created instance.</returns>
    public static CodeDiagnostic CreateWarning(string description, int location, int length, int line = -1, int column = -1)
    { return new CodeDiagnostic(description, location, length, line, column, true, false); }
    /// <summary>
    /// Initializes a new instance of the <see cref="CodeDiagnostic"/> class which represents an
    /// error/problem that will obstruct compilation and prevent the issued code from being used.
    /// </summary>
    /// <param name="description">Description of the situation.</param>
    /// <param name="location">Source code character index.</param>
    /// <param name="length">Source code character length.</param>
    /// <param name="line">Source line number.</param>
    /// <param name="column">Source character.</param>
    /// <returns>The created instance.</returns>
    public static CodeDiagnostic CreateError(string description, int location, int length, int line = -1, int column = -1)
    { return new CodeDiagnostic(description, location, length, line, column, false, true); }
    #endregion

    #region properties
    /// <summary>
    /// Gets the diagnostic message.
    /// </summary>
    public string Description { get; }
    /// <summary>
    /// Gets the source location start index.
    /// </summary>
    public int Location { get; }
    /// <summary>
    /// Gets the source location total length.
    /// </summary>
    public int Length { get; }
    /// <summary>
    /// Gets a value indicating whether this instance is a warning.
    /// </summary>
    public bool IsWarning { get; }
    /// <summary>
    /// Gets a value indicating whether this instance is an error.
    /// </summary>
    public bool IsError { get; }
    /// <summary>
    /// Gets the source line number.
    /// </summary>
    public int Line { get; }
    /// <summary>
    /// Gets the source column number.
    /// </summary>
    public int Column { get; }
    #endregion
  }
}
