using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// Represents an aspect that captures user input not as <see cref="CodeEditing.CodeTextEditing"/>
/// but as ad-hoc text evaluated as an expression.
/// </summary>
public interface IGetterAspect<V> : IAspect
{
    /// <summary>
    /// Gets or sets whether <see cref="Editor"/> editing is a sane frame of reference.
    /// </summary>
    string Input { get; set; }

    /// <summary>
    /// Gets the <see cref="MessageStack"/> which collects informational messages.
    /// </summary>
    MessageStack Messages { get; }

    /// <summary>
    /// Asynchronously attempts to evaluate the <see cref="Editor"/> instance
    /// and marshal it into a primitive, enumeration, or structure.
    /// </summary>
    /// <param name="value">An informational result, if successful; otherwise <c>null</c>. </param>
    /// <returns><c>true</c> if this instance was evaluated; otherwise, <c>false</c>.</returns>
    bool TryGetValue(out V value);
}
